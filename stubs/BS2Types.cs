// Stand-in for the structures, enums and constants of Suprema's BioStar 2 SDK binding: the sizes, layouts and
// codes of the real SDK, with only the fields that the connector and the stand-in terminal use.
using System;
using System.Runtime.InteropServices;

namespace SupremaFirmware2DeviceConnector
{
    public static class BS2Environment
    {
        public const int BS2_USER_ID_SIZE = 32;
        public const int BS2_USER_NAME_LEN = 48 * 4;
        public const int BS2_PIN_HASH_SIZE = 32;
        public const int BS2_USER_PHOTO_SIZE = 16384;
        public const int BS2_CARD_DATA_SIZE = 32;
        public const int BS2_FINGER_TEMPLATE_SIZE = 384;
        public const int BS2_TEMPLATE_PER_FINGER = 2;
        public const int BS2_FACE_IMAGE_SIZE = 16384;
        public const int BS2_FACE_TEMPLATE_LENGTH = 3008;
        public const int BS2_TEMPLATE_PER_FACE = 30;
        public const int BS2_MAX_DEVICE_NAME_LEN = 48 * 3;
        public const int BS2_MAX_DOOR_ALARM = 5;
        public const int BS2_MAX_NUM_OF_ACCESS_GROUP_PER_USER = 16;
        public const int BS2_NUM_OF_AUTH_MODE = 11;
    }

    public enum BS2ErrorCode
    {
        BS_SDK_SUCCESS = 1,
        BS_SDK_ERROR_CANNOT_CONNECT_SOCKET = -102,
        BS_SDK_ERROR_SOCKET_IS_NOT_CONNECTED = -107,
        BS_SDK_ERROR_INVALID_PARAM = -200,
        BS_SDK_ERROR_INVALID_DEVICE_ID = -202,
        BS_SDK_ERROR_FINGERPRINT_SCAN_TIMEOUT = -305,
        BS_SDK_ERROR_NOT_SAME_FINGERPRINT = -307,
        BS_SDK_ERROR_EXTRACTION_LOW_QUALITY = -308,
        BS_SDK_ERROR_CAPTURE_LOW_QUALITY = -309,
        BS_SDK_ERROR_NOT_SUPPORTED = -600,
        BS_SDK_ERROR_TIMEOUT = -601,
        BS_SDK_ERROR_DUPLICATE_ID = -705,
        BS_SDK_ERROR_CANNOT_FIND_USER = -714,
        BS_SDK_ERROR_USER_IMAGE_SIZE_TOO_BIG = -720,
        BS_SDK_ERROR_CARD_READ_TIMEOUT = -1306,
        BS_SDK_ERROR_NULL_POINTER = -10000,
        BS_SDK_ERROR_UNINITIALIZED = -10001,
    }

    public enum BS2CodeEnum : ushort
    {
        GROUP_EVENT = 0xFF00,
    }

    public enum BS2EventCodeEnum : ushort
    {
        VERIFY_SUCCESS = 0x1000,
        VERIFY_SUCCESS_ID_PIN,
        VERIFY_SUCCESS_ID_FINGER,
        VERIFY_SUCCESS_ID_FINGER_PIN,
        VERIFY_SUCCESS_ID_FACE,
        VERIFY_SUCCESS_ID_FACE_PIN,
        VERIFY_SUCCESS_CARD,
        VERIFY_SUCCESS_CARD_PIN,
        VERIFY_SUCCESS_CARD_FINGER,
        VERIFY_SUCCESS_CARD_FINGER_PIN,
        VERIFY_SUCCESS_CARD_FACE,
        VERIFY_SUCCESS_CARD_FACE_PIN,
        VERIFY_SUCCESS_AOC,
        VERIFY_SUCCESS_AOC_PIN,
        VERIFY_SUCCESS_AOC_FINGER,
        VERIFY_SUCCESS_AOC_FINGER_PIN,
        VERIFY_FAIL = 0x1100,
        VERIFY_FAIL_CARD = 0x1102,
        VERIFY_FAIL_FINGER = 0x1104,
        VERIFY_DURESS = 0x1200,
        VERIFY_DURESS_ID_PIN,
        VERIFY_DURESS_ID_FINGER,
        VERIFY_DURESS_ID_FINGER_PIN,
        VERIFY_DURESS_ID_FACE,
        VERIFY_DURESS_ID_FACE_PIN,
        VERIFY_DURESS_CARD,
        VERIFY_DURESS_CARD_PIN,
        VERIFY_DURESS_CARD_FINGER,
        VERIFY_DURESS_CARD_FINGER_PIN,
        VERIFY_DURESS_CARD_FACCE,
        VERIFY_DURESS_CARD_FACE_PIN,
        VERIFY_DURESS_AOC,
        VERIFY_DURESS_AOC_PIN,
        VERIFY_DURESS_AOC_FINGER,
        VERIFY_DURESS_AOC_FINGER_PIN,
        IDENTIFY_SUCCESS = 0x1300,
        IDENTIFY_SUCCESS_FINGER,
        IDENTIFY_SUCCESS_FINGER_PIN,
        IDENTIFY_SUCCESS_FACE,
        IDENTIFY_SUCCESS_FACE_PIN,
        IDENTIFY_FAIL = 0x1400,
        IDENTIFY_FAIL_FINGER = 0x1404,
        IDENTIFY_FAIL_FACE = 0x1405,
        IDENTIFY_DURESS = 0x1500,
        IDENTIFY_DURESS_FINGER,
        IDENTIFY_DURESS_FINGER_PIN,
        IDENTIFY_DURESS_FACE,
        IDENTIFY_DURESS_FACE_PIN,
        USER_ENROLL_SUCCESS = 0x2000,
        USER_ENROLL_FAIL = 0x2100,
        USER_UPDATE_SUCCESS = 0x2200,
        USER_UPDATE_FAIL = 0x2300,
        USER_DELETE_SUCCESS = 0x2400,
        USER_DELETE_FAIL = 0x2500,
        DEVICE_INPUT_DETECTED = 0x3F00,
        SUPERVISED_INPUT_SHORT = 0x4600,
        SUPERVISED_INPUT_OPEN = 0x4700,
        DOOR_UNLOCKED = 0x5000,
        DOOR_LOCKED = 0x5100,
        DOOR_OPENED = 0x5200,
        DOOR_CLOSED = 0x5300,
        DOOR_FORCED_OPEN = 0x5400,
        DOOR_HELD_OPEN = 0x5500,
        DOOR_FORCED_OPEN_ALARM = 0x5600,
        DOOR_FORCED_OPEN_ALARM_CLEAR = 0x5700,
        DOOR_HELD_OPEN_ALARM = 0x5800,
        DOOR_HELD_OPEN_ALARM_CLEAR = 0x5900,
        DOOR_APB_ALARM = 0x5A00,
        DOOR_APB_ALARM_CLEAR = 0x5B00,
        ZONE_APB_ALARM = 0x6100,
        ZONE_APB_ALARM_CLEAR = 0x6200,
        ZONE_TIMED_APB_ALARM = 0x6400,
        ZONE_TIMED_APB_ALARM_CLEAR = 0x6500,
        ZONE_FIRE_ALARM = 0x6700,
        ZONE_FIRE_ALARM_CLEAR = 0x6800,
        ZONE_SCHEDULED_LOCK_VIOLATION = 0x6900,
        ZONE_SCHEDULED_LOCK_START = 0x6A00,
        ZONE_SCHEDULED_LOCK_END = 0x6B00,
        ZONE_SCHEDULED_UNLOCK_START = 0x6C00,
        ZONE_SCHEDULED_UNLOCK_END = 0x6D00,
        ZONE_SCHEDULED_LOCK_ALARM = 0x6E00,
        ZONE_SCHEDULED_LOCK_ALARM_CLEAR = 0x6F00,
    }

    public enum BS2TNAKeyEnum : byte
    {
        UNSPECIFIED = 0,
        KEY1, KEY2, KEY3, KEY4, KEY5, KEY6, KEY7, KEY8,
        KEY9, KEY10, KEY11, KEY12, KEY13, KEY14, KEY15, KEY16,
    }

    public enum BS2CardTypeEnum : byte
    {
        CSN = 0x01,
    }

    public enum BS2CardAuthModeEnum : byte
    {
        CSN_ONLY = 2,
        NONE = 255,
    }

    public enum BS2FingerAuthModeEnum : byte
    {
        FINGERPRINT_ONLY = 0,
        NONE = 255,
    }

    public enum BS2IDAuthModeEnum : byte
    {
        PIN_ONLY = 1,
    }

    public enum BS2FingerprintFlagEnum : byte
    {
        NORMAL_FINGER = 0x00,
    }

    public enum BS2FingerprintTemplateFormatEnum : byte
    {
        FORMAT_SUPREMA = 0,
        FORMAT_ISO = 1,
        FORMAT_ANSI = 2,
    }

    public enum BS2FaceExFlag : byte
    {
        NONE = 0x00,
    }

    [Flags]
    public enum BS2DeviceSupports : uint
    {
        UseUnwarpedPhoto = 0x01,
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2SimpleDeviceInfo
    {
        public byte userNameSupported;
        public byte pinSupported;
        public byte cardSupported;
        public byte fingerSupported;
        public byte faceSupported;
        public byte userPhotoSupported;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2SimpleDeviceInfoEx
    {
        public uint supported;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2User
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_USER_ID_SIZE)]
        public byte[] userID;
        public byte formatVersion;
        public byte flag;
        public ushort version;
        public byte numCards;
        public byte numFingers;
        public byte numFaces;
        public byte reserved;
        public uint authGroupID;
        public uint faceChecksum;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2UserSetting
    {
        public uint startTime;
        public uint endTime;
        public byte idAuthMode;
        public byte securityLevel;
        public byte fingerAuthMode;
        public byte cardAuthMode;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2UserSettingEx
    {
        public byte faceAuthMode;
        public byte fingerprintAuthMode;
        public byte cardAuthMode;
        public byte idAuthMode;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2UserPhoto
    {
        public uint size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_USER_PHOTO_SIZE)]
        public byte[] data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2UserBlob
    {
        public BS2User user;
        public BS2UserSetting setting;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_USER_NAME_LEN)]
        public byte[] name;
        public BS2UserPhoto photo;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_PIN_HASH_SIZE)]
        public byte[] pin;
        public IntPtr cardObjs;
        public IntPtr fingerObjs;
        public IntPtr faceObjs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_MAX_NUM_OF_ACCESS_GROUP_PER_USER)]
        public uint[] accessGroupId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2UserFaceExBlob
    {
        public BS2User user;
        public BS2UserSetting setting;
        public BS2UserSettingEx settingEx;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_USER_NAME_LEN)]
        public byte[] name;
        public IntPtr user_photo_obj;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_PIN_HASH_SIZE)]
        public byte[] pin;
        public IntPtr cardObjs;
        public IntPtr fingerObjs;
        public IntPtr faceObjs;
        public IntPtr faceExObjs;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_MAX_NUM_OF_ACCESS_GROUP_PER_USER)]
        public uint[] accessGroupId;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2CSNCard
    {
        public byte type;
        public byte size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_CARD_DATA_SIZE)]
        public byte[] data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Card
    {
        public byte isSmartCard;
        //holds a BS2CSNCard when isSmartCard is 0
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2 + BS2Environment.BS2_CARD_DATA_SIZE)]
        public byte[] cardUnion;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Fingerprint
    {
        public byte index;
        public byte flag;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] reserved;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_FINGER_TEMPLATE_SIZE * BS2Environment.BS2_TEMPLATE_PER_FINGER)]
        public byte[] data;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2FingerprintConfig
    {
        public byte templateFormat;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Face
    {
        public byte faceIndex;
        public byte numOfTemplate;
        public byte flag;
        public byte reserved;
        public ushort imageLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] reserved2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_FACE_IMAGE_SIZE)]
        public byte[] imageData;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_FACE_TEMPLATE_LENGTH * BS2Environment.BS2_TEMPLATE_PER_FACE)]
        public byte[] templateData;
    }

    //followed in the same allocation by imageLen bytes of the image
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2FaceExUnwarped
    {
        public byte faceIndex;
        public byte numOfTemplate;
        public byte flag;
        public byte reserved;
        public uint imageLen;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2FaceExWarped
    {
        public byte faceIndex;
        public byte numOfTemplate;
        public byte flag;
        public byte reserved;
        public uint imageLen;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_FACE_IMAGE_SIZE)]
        public byte[] imageData;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Event
    {
        public uint id;
        public uint dateTime;
        public uint deviceID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_USER_ID_SIZE)]
        public byte[] userID;
        public ushort code;
        //the T&A key
        public byte param;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2DoorRelay
    {
        public uint deviceID;
        public byte port;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2DoorSensor
    {
        public uint deviceID;
        public byte port;
        public byte switchType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Action
    {
        public byte type;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2Door
    {
        public uint doorID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_MAX_DEVICE_NAME_LEN)]
        public byte[] name;
        public uint entryDeviceID;
        public uint exitDeviceID;
        public BS2DoorRelay relay;
        public BS2DoorSensor button;
        public uint autoLockTimeout;
        public uint heldOpenTimeout;
        public byte instantLock;
        public byte unlockFlags;
        public byte lockFlags;
        public byte unconditionalLock;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_MAX_DOOR_ALARM)]
        public BS2Action[] forcedOpenAlarm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_MAX_DOOR_ALARM)]
        public BS2Action[] heldOpenAlarm;
        public uint dualAuthScheduleID;
        public byte dualAuthDevice;
        public byte dualAuthApprovalType;
        public uint dualAuthTimeout;
        public byte numDualAuthApprovalGroups;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2AuthConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_NUM_OF_AUTH_MODE)]
        public uint[] authSchedule;
        public byte useGlobalAPB;
        public byte globalAPBFailAction;
        public byte useServerMatching;
        public byte useFullAccess;
        public byte matchTimeout;
        public byte authTimeout;
        public byte numOperators;
        public byte usePrivateAuth;
        public byte faceDetectionLevel;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BS2SystemConfig
    {
        public int timezone;
        public byte syncTime;
        public byte useInterphone;
        public byte keyEncrypted;
        public byte useJobCode;
        public byte useAlphanumericID;
        public uint cameraFrequency;
        public byte secureTamper;
        public uint useCardOperationMask;
    }
}

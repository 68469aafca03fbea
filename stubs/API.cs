// Stand-in for Suprema's BioStar 2 SDK (its C# binding and its native library): each function the connector calls,
// in the form it calls it, working on the stand-in terminals (BioStarTerminal) of this process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace SupremaFirmware2DeviceConnector
{
    public static class API
    {
        public delegate void OnLogReceived(uint deviceId, IntPtr log);
        public delegate void OnReadyToScan(uint deviceId, uint sequence);
        public delegate int IsAcceptableUserID(string uid);

        private const int SUCCESS = (int)BS2ErrorCode.BS_SDK_SUCCESS;
        private static readonly HashSet<IntPtr> contexts = new HashSet<IntPtr>();

        /// <summary>
        /// The real SDK returns its own context object. This stub allocates a one-byte block that
        /// the other functions recognise only after BS2_Initialize has registered it.
        /// </summary>
        public static IntPtr BS2_AllocateContext()
        {
            return Marshal.AllocHGlobal(1);
        }

        public static int BS2_Initialize(IntPtr context)
        {
            lock (contexts)
            {
                contexts.Add(context);
            }
            return SUCCESS;
        }

        public static void BS2_ReleaseContext(IntPtr context)
        {
            lock (contexts)
            {
                contexts.Remove(context);
            }
            Marshal.FreeHGlobal(context);
        }

        public static void BS2_ReleaseObject(IntPtr obj)
        {
            if (obj != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(obj);
            }
        }

        public static int BS2_ConnectDeviceViaIP(IntPtr context, IntPtr deviceAddress, ushort port, out uint deviceId)
        {
            deviceId = 0;
            if (!Initialized(context))
            {
                return (int)BS2ErrorCode.BS_SDK_ERROR_UNINITIALIZED;
            }
            string ip = Marshal.PtrToStringAnsi(deviceAddress);
            BioStarTerminal terminal = BioStarTerminal.Find(t => t.IP == ip && t.Port == port);
            if (terminal == null)
            {
                return (int)BS2ErrorCode.BS_SDK_ERROR_CANNOT_CONNECT_SOCKET;
            }
            terminal.Connected = true;
            deviceId = terminal.TerminalID;
            return SUCCESS;
        }

        public static int BS2_DisconnectDevice(IntPtr context, uint deviceId)
        {
            return Call(context, deviceId, t => { t.Drop(); return SUCCESS; });
        }

        public static int BS2_RebootDevice(IntPtr context, uint deviceId)
        {
            return Call(context, deviceId, t => { t.Drop(); return SUCCESS; });
        }

        public static int BS2_GetDeviceInfo(IntPtr context, uint deviceId, out BS2SimpleDeviceInfo deviceInfo)
        {
            return BS2_GetDeviceInfoEx(context, deviceId, out deviceInfo, out _);
        }

        /// <summary>
        /// This stub fills only the user-data support flags and the unwarped-photo bit and leaves
        /// every other field at its default. The real SDK reports the device's actual values for
        /// those fields.
        /// </summary>
        public static int BS2_GetDeviceInfoEx(IntPtr context, uint deviceId, out BS2SimpleDeviceInfo deviceInfo, out BS2SimpleDeviceInfoEx deviceInfoEx)
        {
            BS2SimpleDeviceInfo info = new BS2SimpleDeviceInfo();
            BS2SimpleDeviceInfoEx infoEx = new BS2SimpleDeviceInfoEx();
            int result = Call(context, deviceId, t =>
            {
                info.userNameSupported = Flag(t.UserNameSupported);
                info.pinSupported = Flag(t.PinSupported);
                info.cardSupported = Flag(t.CardSupported);
                info.fingerSupported = Flag(t.FingerSupported);
                info.faceSupported = Flag(t.FaceSupported);
                info.userPhotoSupported = Flag(t.PhotoSupported);
                infoEx.supported = t.UnwarpedFaceSupported ? (uint)BS2DeviceSupports.UseUnwarpedPhoto : 0;
                return SUCCESS;
            });
            deviceInfo = info;
            deviceInfoEx = infoEx;
            return result;
        }

        public static int BS2_GetDeviceTime(IntPtr context, uint deviceId, out uint gmtTime)
        {
            uint clock = 0;
            int result = Call(context, deviceId, t => { clock = t.Clock; return SUCCESS; });
            gmtTime = clock;
            return result;
        }

        public static int BS2_SetDeviceTime(IntPtr context, uint deviceId, uint gmtTime)
        {
            return Call(context, deviceId, t => { t.Clock = gmtTime; return SUCCESS; });
        }

        public static int BS2_ClearLog(IntPtr context, uint deviceId)
        {
            return Call(context, deviceId, t => { t.Log.Clear(); return SUCCESS; });
        }

        //the events after eventId, at most amount of them
        public static int BS2_GetLog(IntPtr context, uint deviceId, uint eventId, uint amount, out IntPtr logObjs, out uint numLog)
        {
            BS2Event[] events = new BS2Event[0];
            int result = Call(context, deviceId, t =>
            {
                events = t.Log.Where(e => e.id > eventId).Take((int)amount).ToArray();
                return SUCCESS;
            });
            logObjs = WriteArray(events);
            numLog = (uint)events.Length;
            return result;
        }

        public static int BS2_StartMonitoringLog(IntPtr context, uint deviceId, OnLogReceived cbOnLogReceived)
        {
            return Call(context, deviceId, t => { t.Monitor = cbOnLogReceived; return SUCCESS; });
        }

        public static int BS2_StopMonitoringLog(IntPtr context, uint deviceId)
        {
            return Call(context, deviceId, t => { t.Monitor = null; return SUCCESS; });
        }

        //a SHA-256 hash of the PIN
        public static int BS2_MakePinCode(IntPtr context, IntPtr plaintext, IntPtr ciphertext)
        {
            byte[] hash = SHA256.HashData(Encoding.ASCII.GetBytes(Marshal.PtrToStringAnsi(plaintext)));
            Marshal.Copy(hash, 0, ciphertext, BS2Environment.BS2_PIN_HASH_SIZE);
            return SUCCESS;
        }

        public static int BS2_EnrolUser(IntPtr context, uint deviceId, BS2UserBlob[] userBlob, uint userCount, byte overwrite)
        {
            return Call(context, deviceId, t =>
            {
                for (int i = 0; i < userCount; i++)
                {
                    BS2UserBlob blob = userBlob[i];
                    int result = Enrol(t, blob.user, blob.setting, blob.name, blob.pin, blob.cardObjs, blob.fingerObjs, blob.faceObjs, overwrite, out BioStarUser user);
                    if (result != SUCCESS)
                    {
                        return result;
                    }
                    if (blob.faceObjs != IntPtr.Zero)
                    {
                        user.Faces = ReadArray<BS2Face>(blob.faceObjs, blob.user.numFaces);
                    }
                    t.Users[user.UserID] = user;
                }
                return SUCCESS;
            });
        }

        public static int BS2_EnrollUserFaceEx(IntPtr context, uint deviceId, BS2UserFaceExBlob[] userBlob, uint userCount, byte overwrite)
        {
            return Call(context, deviceId, t =>
            {
                for (int i = 0; i < userCount; i++)
                {
                    BS2UserFaceExBlob blob = userBlob[i];
                    int result = Enrol(t, blob.user, blob.setting, blob.name, blob.pin, blob.cardObjs, blob.fingerObjs, blob.faceExObjs, overwrite, out BioStarUser user);
                    if (result != SUCCESS)
                    {
                        return result;
                    }
                    //each face: a BS2FaceExUnwarped followed by its image
                    IntPtr p = blob.faceExObjs;
                    for (int f = 0; f < blob.user.numFaces; f++)
                    {
                        BS2FaceExUnwarped face = Marshal.PtrToStructure<BS2FaceExUnwarped>(p);
                        if (face.imageLen > BS2Environment.BS2_FACE_IMAGE_SIZE)
                        {
                            return (int)BS2ErrorCode.BS_SDK_ERROR_USER_IMAGE_SIZE_TOO_BIG;
                        }
                        p += Marshal.SizeOf(typeof(BS2FaceExUnwarped));
                        byte[] image = new byte[face.imageLen];
                        Marshal.Copy(p, image, 0, image.Length);
                        user.FaceImages.Add(image);
                        p += image.Length;
                    }
                    t.Users[user.UserID] = user;
                }
                return SUCCESS;
            });
        }

        //the IDs of the terminal's users, BS2_USER_ID_SIZE bytes each
        public static int BS2_GetUserList(IntPtr context, uint deviceId, out IntPtr outUidObjs, out uint outNumUids, IsAcceptableUserID cbIsAcceptableUserID)
        {
            // cbIsAcceptableUserID is ignored, so every stored ID is returned. The real SDK uses
            // that callback to filter the IDs.
            string[] ids = new string[0];
            int result = Call(context, deviceId, t => { ids = t.Users.Keys.ToArray(); return SUCCESS; });
            outUidObjs = IntPtr.Zero;
            outNumUids = (uint)ids.Length;
            if (ids.Length > 0)
            {
                outUidObjs = Marshal.AllocHGlobal(ids.Length * BS2Environment.BS2_USER_ID_SIZE);
                for (int i = 0; i < ids.Length; i++)
                {
                    Marshal.Copy(UserID(ids[i]), 0, outUidObjs + i * BS2Environment.BS2_USER_ID_SIZE, BS2Environment.BS2_USER_ID_SIZE);
                }
            }
            return result;
        }

        /// <summary>
        /// userMask is ignored, so name, PIN, cards, fingerprints and faces are always filled in.
        /// The real SDK returns only the parts the mask selects.
        /// </summary>
        public static int BS2_GetUserDatas(IntPtr context, uint deviceId, IntPtr uids, uint uidCount, BS2UserBlob[] userBlobs, uint userMask)
        {
            return Call(context, deviceId, t => ForEachUser(t, uids, uidCount, (i, user) =>
            {
                BS2UserBlob blob = Util.AllocateStructure<BS2UserBlob>();
                blob.user = UserHeader(user, user.Faces.Count);
                blob.setting = user.Setting;
                Encoding.UTF8.GetBytes(user.Name).CopyTo(blob.name, 0);
                user.Pin.CopyTo(blob.pin, 0);
                blob.cardObjs = WriteArray(user.Cards.ToArray());
                blob.fingerObjs = WriteArray(user.Fingerprints.ToArray());
                blob.faceObjs = WriteArray(user.Faces.ToArray());
                userBlobs[i] = blob;
            }));
        }

        public static int BS2_GetUserDatasFaceEx(IntPtr context, uint deviceId, IntPtr uids, uint uidCount, BS2UserFaceExBlob[] userBlobs, uint userMask)
        {
            return Call(context, deviceId, t => ForEachUser(t, uids, uidCount, (i, user) =>
            {
                BS2UserFaceExBlob blob = Util.AllocateStructure<BS2UserFaceExBlob>();
                blob.user = UserHeader(user, user.FaceImages.Count);
                blob.setting = user.Setting;
                Encoding.UTF8.GetBytes(user.Name).CopyTo(blob.name, 0);
                user.Pin.CopyTo(blob.pin, 0);
                blob.cardObjs = WriteArray(user.Cards.ToArray());
                blob.fingerObjs = WriteArray(user.Fingerprints.ToArray());
                blob.faceExObjs = WriteArray(user.FaceImages.Select((image, index) =>
                {
                    BS2FaceExWarped face = Util.AllocateStructure<BS2FaceExWarped>();
                    face.faceIndex = (byte)index;
                    face.imageLen = (uint)image.Length;
                    image.CopyTo(face.imageData, 0);
                    return face;
                }).ToArray());
                userBlobs[i] = blob;
            }));
        }

        public static int BS2_RemoveUser(IntPtr context, uint deviceId, IntPtr uids, uint uidCount)
        {
            return Call(context, deviceId, t => ForEachUser(t, uids, uidCount, (i, user) => t.Users.Remove(user.UserID)));
        }

        public static int BS2_RemoveAllUser(IntPtr context, uint deviceId)
        {
            return Call(context, deviceId, t => { t.Users.Clear(); return SUCCESS; });
        }

        //waits for a card held to the terminal
        public static int BS2_ScanCard(IntPtr context, uint deviceId, out BS2Card card, OnReadyToScan cbReadyToScan)
        {
            card = Util.AllocateStructure<BS2Card>();
            int result = Reach(context, deviceId, out BioStarTerminal terminal);
            if (result != SUCCESS)
            {
                return result;
            }
            cbReadyToScan?.Invoke(deviceId, 0);
            if (!terminal.WaitForCard(out ulong number))
            {
                return (int)BS2ErrorCode.BS_SDK_ERROR_CARD_READ_TIMEOUT;
            }
            // This stub always reports a CSN card, whereas the real SDK reports the type of the
            // card actually read.
            card.cardUnion[0] = (byte)BS2CardTypeEnum.CSN;
            card.cardUnion[1] = BS2Environment.BS2_CARD_DATA_SIZE;
            BioStarTerminal.CardData(number).CopyTo(card.cardUnion, 2);
            return SUCCESS;
        }

        public static int BS2_GetFingerprintConfig(IntPtr context, uint deviceId, out BS2FingerprintConfig config)
        {
            BS2FingerprintConfig fingerprintConfig = new BS2FingerprintConfig();
            int result = Call(context, deviceId, t => { fingerprintConfig.templateFormat = (byte)t.TemplateFormat; return SUCCESS; });
            config = fingerprintConfig;
            return result;
        }

        //waits for a finger; its template goes into the templateIndex-th template of the fingerprint
        public static int BS2_ScanFingerprint(IntPtr context, uint deviceId, ref BS2Fingerprint finger, uint templateIndex, uint quality, byte templateFormat, OnReadyToScan cbReadyToScan)
        {
            int result = Reach(context, deviceId, out BioStarTerminal terminal);
            if (result != SUCCESS)
            {
                return result;
            }
            cbReadyToScan?.Invoke(deviceId, templateIndex);
            if (!terminal.WaitForFinger(out Tuple<byte[], int> placed))
            {
                return (int)BS2ErrorCode.BS_SDK_ERROR_FINGERPRINT_SCAN_TIMEOUT;
            }
            if (placed.Item2 < quality)
            {
                return (int)BS2ErrorCode.BS_SDK_ERROR_CAPTURE_LOW_QUALITY;
            }
            Array.Copy(placed.Item1, 0, finger.data, templateIndex * BS2Environment.BS2_FINGER_TEMPLATE_SIZE, BS2Environment.BS2_FINGER_TEMPLATE_SIZE);
            return SUCCESS;
        }

        //the fingerprint's two templates are of one finger
        public static int BS2_VerifyFingerprint(IntPtr context, uint deviceId, ref BS2Fingerprint finger)
        {
            int result = Reach(context, deviceId, out _);
            if (result != SUCCESS)
            {
                return result;
            }
            int size = BS2Environment.BS2_FINGER_TEMPLATE_SIZE;
            // This compares the two templates byte for byte. The real SDK matches them
            // biometrically, so two differing scans of one finger pass there but fail here.
            return finger.data.Take(size).SequenceEqual(finger.data.Skip(size)) ? SUCCESS : (int)BS2ErrorCode.BS_SDK_ERROR_NOT_SAME_FINGERPRINT;
        }

        public static int BS2_RemoveAllDoor(IntPtr context, uint deviceId)
        {
            return Call(context, deviceId, t => { t.Doors.Clear(); return SUCCESS; });
        }

        public static int BS2_SetDoor(IntPtr context, uint deviceId, IntPtr doorObjs, uint doorCount)
        {
            return Call(context, deviceId, t =>
            {
                foreach (BS2Door door in ReadArray<BS2Door>(doorObjs, (int)doorCount))
                {
                    t.Doors[door.doorID] = door;
                }
                return SUCCESS;
            });
        }

        public static int BS2_SetAuthConfig(IntPtr context, uint deviceId, ref BS2AuthConfig config)
        {
            BS2AuthConfig authConfig = config;
            return Call(context, deviceId, t => { t.AuthConfig = authConfig; return SUCCESS; });
        }

        public static int BS2_SetSystemConfig(IntPtr context, uint deviceId, ref BS2SystemConfig config)
        {
            BS2SystemConfig systemConfig = config;
            return Call(context, deviceId, t => { t.SystemConfig = systemConfig; return SUCCESS; });
        }

        private static bool Initialized(IntPtr context)
        {
            lock (contexts)
            {
                return contexts.Contains(context);
            }
        }

        //the connected terminal with that ID
        private static int Reach(IntPtr context, uint deviceId, out BioStarTerminal terminal)
        {
            terminal = null;
            if (!Initialized(context))
            {
                return (int)BS2ErrorCode.BS_SDK_ERROR_UNINITIALIZED;
            }
            terminal = BioStarTerminal.Find(t => t.Connected && t.TerminalID == deviceId);
            return terminal == null ? (int)BS2ErrorCode.BS_SDK_ERROR_SOCKET_IS_NOT_CONNECTED : SUCCESS;
        }

        private static int Call(IntPtr context, uint deviceId, Func<BioStarTerminal, int> work)
        {
            int result = Reach(context, deviceId, out BioStarTerminal terminal);
            if (result != SUCCESS)
            {
                return result;
            }
            lock (terminal)
            {
                return work(terminal);
            }
        }

        private static int Enrol(BioStarTerminal terminal, BS2User header, BS2UserSetting setting, byte[] name, byte[] pin, IntPtr cardObjs, IntPtr fingerObjs, IntPtr faceObjs, byte overwrite, out BioStarUser user)
        {
            user = new BioStarUser
            {
                UserID = Encoding.ASCII.GetString(header.userID).TrimEnd('\0'),
                Name = Encoding.UTF8.GetString(name).TrimEnd('\0'),
                Pin = (byte[])pin.Clone(),
                Setting = setting,
            };
            if (terminal.Users.ContainsKey(user.UserID) && overwrite == 0)
            {
                return (int)BS2ErrorCode.BS_SDK_ERROR_DUPLICATE_ID;
            }
            if ((header.numCards > 0 && cardObjs == IntPtr.Zero) || (header.numFingers > 0 && fingerObjs == IntPtr.Zero) || (header.numFaces > 0 && faceObjs == IntPtr.Zero))
            {
                return (int)BS2ErrorCode.BS_SDK_ERROR_NULL_POINTER;
            }
            user.Cards = ReadArray<BS2CSNCard>(cardObjs, header.numCards);
            user.Fingerprints = ReadArray<BS2Fingerprint>(fingerObjs, header.numFingers);
            return SUCCESS;
        }

        private static BS2User UserHeader(BioStarUser user, int numFaces)
        {
            BS2User header = Util.AllocateStructure<BS2User>();
            header.userID = UserID(user.UserID);
            header.numCards = (byte)user.Cards.Count;
            header.numFingers = (byte)user.Fingerprints.Count;
            header.numFaces = (byte)numFaces;
            return header;
        }

        //runs work on each user whose ID is in uids; BS_SDK_ERROR_CANNOT_FIND_USER for an ID the terminal does not hold
        private static int ForEachUser(BioStarTerminal terminal, IntPtr uids, uint uidCount, Action<int, BioStarUser> work)
        {
            for (int i = 0; i < uidCount; i++)
            {
                byte[] id = new byte[BS2Environment.BS2_USER_ID_SIZE];
                Marshal.Copy(uids + i * BS2Environment.BS2_USER_ID_SIZE, id, 0, id.Length);
                if (!terminal.Users.TryGetValue(Encoding.ASCII.GetString(id).TrimEnd('\0'), out BioStarUser user))
                {
                    return (int)BS2ErrorCode.BS_SDK_ERROR_CANNOT_FIND_USER;
                }
                work(i, user);
            }
            return SUCCESS;
        }

        private static byte[] UserID(string id)
        {
            byte[] bytes = new byte[BS2Environment.BS2_USER_ID_SIZE];
            Encoding.ASCII.GetBytes(id).CopyTo(bytes, 0);
            return bytes;
        }

        private static byte Flag(bool value)
        {
            return value ? (byte)1 : (byte)0;
        }

        private static List<T> ReadArray<T>(IntPtr p, int count)
        {
            List<T> list = new List<T>();
            for (int i = 0; i < count; i++)
            {
                list.Add(Marshal.PtrToStructure<T>(p + i * Marshal.SizeOf(typeof(T))));
            }
            return list;
        }

        //the structures in unmanaged memory that BS2_ReleaseObject frees; IntPtr.Zero for none
        private static IntPtr WriteArray<T>(T[] items)
        {
            if (items.Length == 0)
            {
                return IntPtr.Zero;
            }
            int size = Marshal.SizeOf(typeof(T));
            IntPtr p = Marshal.AllocHGlobal(size * items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                Marshal.StructureToPtr(items[i], p + i * size, false);
            }
            return p;
        }
    }
}

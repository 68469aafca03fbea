/*
 * Connects a device driven by the BS2 native SDK to the DeviceConnection base class. It sets up an
 * SDK context, connects by IP, and keeps the deviceID the SDK returns; every later call is
 * addressed with that context and deviceID. Through them it enrols, reads and deletes users, reads
 * the event log, sets the clock, scans cards and fingerprints, and writes door, auth and system
 * settings. The FaceEx flag picks between two user formats: the FaceEx blob with an unwarped face
 * image, and the plain blob with raw face records. Live log monitoring is stopped around the user,
 * log, clock and card-scan operations and started again before they return. Failures are logged,
 * stored in _lastError and _lastErrorString, and raised through ErrorConnectingDevice.
 */
using DeviceConnections;
using SupremaServer;
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using static SupremaFirmware2DeviceConnector.API;

namespace SupremaFirmware2DeviceConnector
{
    /// <summary>
    /// One device connection. deviceID and the two capability structs are filled by ConnectEthernet
    /// and read by the enrol and read paths. realTimeStarted and cbOnLogReceived record whether log
    /// monitoring is currently registered with the SDK.
    /// </summary>
    public class SupremaFirmware2DeviceConnector : DeviceConnection
    {
        /// <summary>
        /// Device handle returned by BS2_ConnectDeviceViaIP in ConnectEthernet and passed to every
        /// later per-device SDK call. It keeps the default 0 until a connect succeeds.
        /// </summary>
        private uint deviceID;
        /// <summary>
        /// Capability flags read on connect (card, fingerprint, face, PIN, user name, photo
        /// support). PerformSetUserInfo uses them to decide which parts of a user record it fills.
        /// </summary>
        protected BS2SimpleDeviceInfo deviceInfo;
        /// <summary>
        /// Extended capabilities, filled only on the FaceEx path. PerformSetUserInfo tests its
        /// supported mask for the UseUnwarpedPhoto bit when it decides whether to send faces.
        /// </summary>
        protected BS2SimpleDeviceInfoEx deviceInfoEx;

        #region [APIVars]
        /// <summary>
        /// Also the page size for BS2_GetLog in GetGeneralLogData, where a page shorter than this
        /// ends the loop. It also sizes the plain user array in BuildAllUserInfoTable.
        /// </summary>
        private const int USER_PAGE_SIZE = 1024;//maximo que pode ser pedido e usado pela API de uma vez
        /// <summary>
        /// Number of successful captures StartEnrollWithReturn waits for. Low-quality captures are
        /// retried and do not count toward it.
        /// </summary>
        private const int NUMBER_OF_SCANS = 2;
        /// <summary>
        /// Result of the last StartEnrollWithReturn call. It is set to an empty array on each
        /// failure path and to the scanned template on success.
        /// </summary>
        private byte[] _templateFinal;
        /// <summary>
        /// The delegate is kept in a field so the garbage collector cannot collect it while the
        /// native SDK holds the callback pointer. StartRealTimeReads sets it and StopRealTimeReads
        /// clears it.
        /// </summary>
        API.OnLogReceived cbOnLogReceived = null;
        /// <summary>
        /// Keeps the card-scan ready callback reachable while BS2_ScanCard runs in
        /// ReadCardWithReturn.
        /// </summary>
        API.OnReadyToScan cbCardOnReadyToScan = null;
        API.OnReadyToScan cbFingerOnReadyToScan = null;
        private const String ACCESS_GROUP_NAME = "AccessGroup";
        private const String ACCESS_TZ_NAME = "AccessTZ";
        /// <summary>
        /// Guards the monitoring calls. StartRealTimeReads calls the SDK only while this is false
        /// and StopRealTimeReads only while it is true, so repeated Stop/Start pairs around
        /// operations never register twice.
        /// </summary>
        private bool realTimeStarted = false;
        /// <summary>
        /// Set once in the constructor. It chooses the FaceEx SDK calls and blob types for the
        /// device-info read on connect, for enrolment and for the user-list read.
        /// </summary>
        private bool FaceEx = false;

        #endregion 

        /// <summary>
        /// Native write used by GetFacesExTemplates. It copies an unmanaged image buffer to the
        /// file behind a FileStream handle, with no managed byte array in between.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "WriteFile")]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool WriteFile(IntPtr hFile, IntPtr lpBuffer,
       int NumberOfBytesToWrite, out int lpNumberOfBytesWritten,
       IntPtr lpOverlapped);

        /// <summary>
        /// Passes every setting except faceEx on to the base class, tags both device-type fields,
        /// and starts the SDK at once. No connection is made until ConnectEthernet runs.
        /// </summary>
        public SupremaFirmware2DeviceConnector(string idDevice, string name, string location, uint serialNumber, string ip, int port, int intervalRealTime, int supremaMode, SupremaServer.SupremaServer supremaServer, bool faceEx, bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int deviceTimeZone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs) 
            : base(idDevice, name, location, serialNumber, ip, port, intervalRealTime, supremaMode, supremaServer, timeDevice, accessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, deviceTimeZone, valueAddInSummerTime, timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, secondsToIgnoreMovementsFromIntegrationDevice, realTimeMovs)
        {
            this._timeTrackDeviceType = TimeTrackDevicesType.SupremaFirmware2;
            this._deviceType = DevicesType.SupremaFirmware2;
            this.FaceEx = faceEx;

            // The result is not kept. If initialisation fails, _supremaInitSDKv2 stays false, so
            // the next InitSDK call tries the whole setup again.
            this.InitSDK();
        }

        /// <summary>
        /// Allocates and initialises the SDK context only while _supremaInitSDKv2 is false. After
        /// the first success every call returns true at once, and the existing context stays in
        /// use.
        /// </summary>
        public override bool InitSDK()
        {
            try
            {
                if (_supremaInitSDKv2) return true;

                //Allocate and Initialize SDK Context
                _sdkContext = BS2_AllocateContext();
                // A zero handle means allocation failed. Nothing was created, so there is nothing
                // to release before returning false.
                if (_sdkContext == IntPtr.Zero)
                {
                    return false;
                }

                // The int status from the native call is cast to BS2ErrorCode so it can be
                // compared with BS_SDK_SUCCESS.
                BS2ErrorCode result = (BS2ErrorCode)BS2_Initialize(_sdkContext);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    // The context is released when initialising fails, so no half-set-up handle is
                    // kept. The flag stays false, so a later call allocates a fresh context.
                    BS2_ReleaseContext(_sdkContext);
                    return false;
                }
                else
                {
                    // From here on, other calls may use _sdkContext.
                    _supremaInitSDKv2 = true;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("Error InitSDK Suprema 2: " + ex.Message, ex);
            }

            return false;
        }

        /// <summary>
        /// Connects over TCP with _ip and _port, keeps the deviceID, reads the capability structs,
        /// marks the connection, notifies the base class and starts monitoring. Any exception
        /// becomes a Connection error: it is raised through ErrorConnectingDevice and the method
        /// returns false.
        /// </summary>
        public override bool ConnectEthernet()
        {
            try 
            {
                this.LogMessage("this._ip:  " + this._ip);
                this.LogMessage("this._port:  " + this._port);
                // ANSI copy of the IP string in unmanaged memory, in the form the native connect
                // call takes.
                IntPtr intPtrIP = Marshal.StringToHGlobalAnsi(this._ip);

                //Connect a device by IP address
                BS2ErrorCode result = (BS2ErrorCode)BS2_ConnectDeviceViaIP(_sdkContext, intPtrIP, (ushort)this._port, out deviceID);
                // A failed connect is thrown so that the catch below records LastError.Connection
                // and raises the error event, as for any other exception.
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    this.LogMessage("API.BS2_ConnectDeviceViaIP:  " + result);
                    throw new Exception("BS_SetDeviceID");
                }

                //Get Device infos
                if (FaceEx)
                {
                    // FaceEx devices also fill deviceInfoEx, whose unwarped-photo bit
                    // PerformSetUserInfo checks.
                    result = (BS2ErrorCode)BS2_GetDeviceInfoEx(_sdkContext, deviceID, out deviceInfo, out deviceInfoEx);
                }
                else
                {
                    result = (BS2ErrorCode)BS2_GetDeviceInfo(_sdkContext, deviceID, out deviceInfo);
                }


                // The connection is marked and announced before monitoring starts, so the base
                // class knows about the device even if StartRealTimeReads later fails.
                this._connected = true;
                base.ConnectedDevice(this, this._idDevice);

                // Monitoring needs the deviceID from the connect call above, so it has to come
                // last. With RealTimeMovs off this call does nothing.
                this.StartRealTimeReads();

                return true;
            }
            catch (Exception ex)
            {
                this._connected = false;
                this.LogMessage("ConnectEthernet: " + ex.Message, ex);
                this._lastError = LastError.Connection;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Serial connection is not offered by this connector; this method always returns false.
        /// </summary>
        public override bool ConnectCOM()
        {
            return false;
        }

        /// <summary>
        /// Ends the link with the device. Monitoring is stopped before BS2_DisconnectDevice, while
        /// the deviceID still names a live connection. The base DisconnectedDevice notification is
        /// raised only when the SDK reports success. A non-success code is logged and returns
        /// false, without an error event.
        /// </summary>
        public override bool Disconnect()
        {
            try
            {
                // Cleared first, so the connector reads as disconnected even when the SDK call
                // below fails or throws.
                this._connected = false;
                this.StopRealTimeReads();

                BS2ErrorCode result = (BS2ErrorCode)BS2_DisconnectDevice(_sdkContext, deviceID);
                if (result == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    base.DisconnectedDevice(this, this._idDevice);
                    return true;
                }
                this.LogMessage("Error disconnect from suprema2, result:" + result);
                return false;
            }
            catch (Exception ex)
            {
                this.LogMessage("Disconnect: " + ex.Message, ex);
                this._lastError = LastError.Disconnection;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                this._connected = false;
                return false;
            }
        }

        /// <summary>
        /// Sends nothing to the device; every call returns true.
        /// </summary>
        public override bool EnableDevice(bool enable)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("EnableDevice: " + ex.Message, ex);
                this._lastError = LastError.EnableDevice;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Clears the whole device log in one SDK call. A non-success code is logged and returns
        /// false without raising ErrorConnectingDevice; only an exception does that.
        /// </summary>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                BS2ErrorCode result = (BS2ErrorCode)BS2_ClearLog(_sdkContext, deviceID);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    this.LogMessage("BS2_ClearLog: " + result);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("ClearLog: " + ex.Message, ex);
                this._lastError = LastError.ClearLog;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Clears the log and then removes every user. It stops at the first failing step, so a
        /// failed log clear leaves the users on the device.
        /// </summary>
        public override bool ClearAllData()
        {
            try
            {
                BS2ErrorCode result = (BS2ErrorCode)BS2_ClearLog(_sdkContext, deviceID);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    this.LogMessage("BS2_ClearLog: " + result);
                    return false;
                }

                result = (BS2ErrorCode)BS2_RemoveAllUser(_sdkContext, deviceID);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    this.LogMessage("BS2_RemoveAllUser: " + result);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("ClearAllData: " + ex.Message, ex);
                this._lastError = LastError.ClearAllData;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Sets the device clock from this machine's local time, shifted by timeZoneGMT hours and,
        /// during local daylight saving, by ValueAddInSummerTime. Example: local 10:00, timeZoneGMT
        /// 1, summer time active and ValueAddInSummerTime 1 gives 12:00, sent as Unix seconds.
        /// </summary>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {
                this.StopRealTimeReads();
                System.Threading.Thread.Sleep(200);

                DateTime time = DateTime.Now;
                // Offsets outside -12..12 are not applied, and local time is sent unchanged.
                if(timeZoneGMT <= 12 && timeZoneGMT >= -12)
                {
                    time = time.AddHours(timeZoneGMT);
                }

                //se estiver em tempo de hora de verao soma as horas respectivas
                if (this.ValueAddInSummerTime != 0)
                {
                    // Daylight saving is judged by this machine's local zone at the current
                    // moment, not by the device's zone.
                    if (TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now)) //verificar se esta em hora de verao
                    {
                        time = time.AddHours(this.ValueAddInSummerTime);
                    }
                }


                // The timestamp must fit an unsigned 32-bit value. Otherwise Convert.ToUInt32
                // throws OverflowException, and the catch reports it as SetDeviceTime.
                UInt32 t = Convert.ToUInt32(Util.ConvertToUnixTimestamp(time));
                BS2ErrorCode result = (BS2ErrorCode)BS2_SetDeviceTime(_sdkContext, deviceID, t);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    this.LogMessage("BS2_SetDeviceTime: " + result);
                    // Monitoring is restarted on each way out: this failure, the success path and
                    // the catch.
                    this.StartRealTimeReads();
                    return false;
                }

                this.StartRealTimeReads();

                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("SetDeviceTime: " + ex.Message, ex);
                this.StartRealTimeReads();

                this._lastError = LastError.SetDeviceTime;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Numeric-card overload. The card goes on as decimal text, with schedule group 255 and an
        /// empty face table; faceTemplates is not passed on.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, UInt32 RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, byte[] faceTemplates)
        {
            return this.PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber.ToString(), numberOfFingers, templates, cardCustomID, 255, new DataTable());
        }

        /// <summary>
        /// Same as the overload above, but passes on the caller's scheduleGroup.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            return this.PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber.ToString(), numberOfFingers, templates, cardCustomID, scheduleGroup, new DataTable());
        }

        /// <summary>
        /// String-card overload. dtFaces reaches PerformSetUserInfo as given, and its rows drive
        /// face enrolment there.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            return this.PerformSetUserInfo(enrollNumber, name, password, enabled, privilege, RFIDCardnumber, numberOfFingers, templates, cardCustomID, scheduleGroup, dtFaces);
        }

        /// <summary>
        /// Builds one user record and enrols it with a single SDK call. The FaceEx flag picks the
        /// FaceEx blob (unwarped face image) or the plain blob (raw face records). Card,
        /// fingerprint and face data go into separate unmanaged buffers; the blob holds pointers to
        /// them, and they are freed right after the enrol call. The user ID is the decimal
        /// enrollNumber in UTF-8. Monitoring is stopped for the whole method and restarted before
        /// it returns.
        /// </summary>
        private bool PerformSetUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            try
            {
                this.StopRealTimeReads();

                if (FaceEx)
                {
                    // All pointer members start at zero, so the free block after enrolment
                    // releases only the buffers actually allocated below.
                    BS2UserFaceExBlob[] users = Util.AllocateStructureArray<BS2UserFaceExBlob>(1);
                    users[0].cardObjs = IntPtr.Zero;
                    users[0].fingerObjs = IntPtr.Zero;
                    users[0].faceObjs = IntPtr.Zero;
                    users[0].user_photo_obj = IntPtr.Zero;
                    users[0].faceExObjs = IntPtr.Zero;

                    byte[] bUserID = Encoding.UTF8.GetBytes(enrollNumber.ToString());
                    // The whole ID field is cleared, so the digits are followed by zero bytes.
                    // Example: enrollNumber 42 gives the bytes '4' and '2', then zeros.
                    Array.Clear(users[0].user.userID, 0, BS2Environment.BS2_USER_ID_SIZE);
                    Array.Copy(bUserID, users[0].user.userID, bUserID.Length);

                    Array.Clear(users[0].name, 0, BS2Environment.BS2_USER_NAME_LEN);
                    if (Convert.ToBoolean(deviceInfo.userNameSupported))
                    {
                        // Names longer than the field are cut to BS2_USER_NAME_LEN - 1 characters.
                        // The length is counted in characters, so if the UTF-8 bytes still overrun
                        // the field, Array.Copy throws and the catch reports SetUserInfo.
                        if (name.Length > BS2Environment.BS2_USER_NAME_LEN)
                        {
                            name = name.Substring(0, (BS2Environment.BS2_USER_NAME_LEN - 1));
                        }
                        byte[] bName = Encoding.UTF8.GetBytes(name);
                        Array.Copy(bName, users[0].name, bName.Length);
                    }

                    // Validity window: from one day before now to ten years after now, both as
                    // Unix seconds.
                    users[0].setting.startTime = Convert.ToUInt32(Util.ConvertToUnixTimestamp(DateTime.Now.AddDays(-1)));
                    users[0].setting.endTime = Convert.ToUInt32(Util.ConvertToUnixTimestamp(DateTime.Now.AddYears(10)));

                    Array.Clear(users[0].pin, 0, BS2Environment.BS2_PIN_HASH_SIZE);
                    if (Convert.ToBoolean(deviceInfo.pinSupported))
                    {
                        String sPassword = password.ToString();
                        // Only PINs whose decimal text fits in BS2_PIN_HASH_SIZE characters are
                        // hashed. The SDK fills the unmanaged hash buffer, which is then copied
                        // into pin. Longer PINs leave pin all zero.
                        if (sPassword.Length <= BS2Environment.BS2_PIN_HASH_SIZE)
                        {
                            IntPtr str = Marshal.StringToHGlobalAnsi(sPassword);
                            IntPtr hash = Marshal.AllocHGlobal(BS2Environment.BS2_PIN_HASH_SIZE);
                            BS2ErrorCode pinResult = (BS2ErrorCode)BS2_MakePinCode(_sdkContext, str, hash);
                            if (BS2ErrorCode.BS_SDK_SUCCESS == pinResult)
                            {
                                Marshal.Copy(hash, users[0].pin, 0, BS2Environment.BS2_PIN_HASH_SIZE);
                                Marshal.FreeHGlobal(str);
                                Marshal.FreeHGlobal(hash);
                            }
                        }
                    }

                    // Every auth-mode field starts at 255. A card added below overwrites
                    // setting.cardAuthMode, and a fingerprint overwrites setting.fingerAuthMode.
                    users[0].setting.fingerAuthMode = 255;
                    users[0].setting.cardAuthMode = 255;
                    users[0].setting.idAuthMode = 255;

                    users[0].settingEx.faceAuthMode = 255;
                    users[0].settingEx.fingerprintAuthMode = 255;
                    users[0].settingEx.cardAuthMode = 255;
                    users[0].settingEx.idAuthMode = 255;

                    users[0].setting.securityLevel = Convert.ToByte(3);
                    Array.Clear(users[0].accessGroupId, 0, BS2Environment.BS2_MAX_NUM_OF_ACCESS_GROUP_PER_USER);
                    users[0].user.authGroupID = 0;

                    users[0].user.flag = 0;
                    users[0].user.numCards = 0;
                    users[0].user.numFingers = 0;
                    users[0].user.numFaces = 0;

                    // Only logged; the card decision below repeats the capability check itself.
                    if (Convert.ToBoolean(deviceInfo.cardSupported))
                    {
                        LogMessage("Device card supported");
                    }
                    else
                    {
                        LogMessage("Device card NOT supported");
                    }

                    //Card
                    if (Convert.ToBoolean(deviceInfo.cardSupported) && RFIDCardnumber != "0" && RFIDCardnumber != "" )
                    {
                        // A card is sent only when the device supports cards and the number text
                        // is neither "0" nor empty.
                        users[0].user.numCards = Convert.ToByte(1);
                    }
                    else
                    {
                        users[0].user.numCards = Convert.ToByte(0);
                    }

                    //Finger
                    if (Convert.ToBoolean(deviceInfo.fingerSupported))
                    {
                        users[0].user.numFingers = Convert.ToByte(0);
                    }
                    else
                    {
                        users[0].user.numFingers = Convert.ToByte(0);
                    }

                    //Face
                    if (Convert.ToBoolean(deviceInfo.faceSupported) || Convert.ToBoolean(deviceInfoEx.supported & (uint)BS2DeviceSupports.UseUnwarpedPhoto))
                    {
                        // The face count is the number of dtFaces rows when the device reports
                        // face support or the unwarped-photo bit. Convert.ToByte throws for more
                        // than 255 rows.
                        users[0].user.numFaces = Convert.ToByte(dtFaces.Rows.Count);
                    }
                    else
                    {
                        users[0].user.numFaces = Convert.ToByte(0);
                    }

                    // One CSN card record, written byte by byte: a type byte, a size byte, then
                    // BS2_CARD_DATA_SIZE data bytes. The decimal number is turned into hex,
                    // left-padded with zeros to twice the data size, and split into byte pairs, so
                    // the value sits big-endian at the end. Example: 4660 becomes hex 1234; the
                    // last two data bytes are 0x12 and 0x34, and all earlier ones are zero.
                    if (users[0].user.numCards > 0)
                    {
                        users[0].setting.cardAuthMode = Convert.ToByte(BS2CardAuthModeEnum.CSN_ONLY);
                        users[0].cardObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2CSNCard)) * users[0].user.numCards);
                        IntPtr pCard = users[0].cardObjs;
                        // Int64.Parse throws on card text that is not a decimal number, and the
                        // catch reports the enrolment as failed.
                        Int64 _cardId = Int64.Parse(RFIDCardnumber);
                        string cardNumberHex = _cardId.ToString("X");
                        for (; cardNumberHex.Length < (BS2Environment.BS2_CARD_DATA_SIZE * 2); cardNumberHex = "0" + cardNumberHex) ;

                        int NumberChars = cardNumberHex.Length;
                        byte[] csnData = new byte[NumberChars / 2];
                        for (int i = 0; i < NumberChars; i += 2)
                            csnData[i / 2] = Convert.ToByte(cardNumberHex.Substring(i, 2), 16);

                        byte tmpCSN = Convert.ToByte(BS2CardTypeEnum.CSN);
                        byte tmpSize = Convert.ToByte(csnData.Length);
                        Marshal.WriteByte(pCard, tmpCSN);
                        pCard += 1;
                        Marshal.WriteByte(pCard, tmpSize);
                        pCard += 1;
                        Marshal.Copy(csnData, 0, pCard, BS2Environment.BS2_CARD_DATA_SIZE);
                        pCard += BS2Environment.BS2_CARD_DATA_SIZE;
                    }
                    else
                    {
                        users[0].cardObjs = System.IntPtr.Zero;
                    }

                    // Fingerprint records are packed one after another: an index byte, a flag
                    // byte, two skipped bytes, then a 768-byte slice of templates taken from
                    // offset i × 768. templates must therefore hold at least numFingers × 768
                    // bytes, or Marshal.Copy throws.
                    if (users[0].user.numFingers > 0)
                    {
                        users[0].setting.fingerAuthMode = Convert.ToByte(BS2FingerAuthModeEnum.FINGERPRINT_ONLY);
                        users[0].fingerObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Fingerprint)) * users[0].user.numFingers);
                        IntPtr pFinger = users[0].fingerObjs;

                        for (int i = 0; i < users[0].user.numFingers; i++)
                        {
                            byte fingerIdx = Convert.ToByte(i);
                            byte fingerFlag = Convert.ToByte(BS2FingerprintFlagEnum.NORMAL_FINGER);

                            Marshal.WriteByte(pFinger, fingerIdx);
                            pFinger += 1;
                            Marshal.WriteByte(pFinger, fingerFlag);
                            pFinger += 3;
                            Marshal.Copy(templates, (i * 768), pFinger, 768);
                            pFinger += 768;
                        }
                    }
                    else
                    {
                        users[0].fingerObjs = System.IntPtr.Zero;
                    }

                    // Each row's templateBytes are written to a JPEG file in the working
                    // directory, named from IdDevice, enrollNumber and the row index.
                    // Util.LoadBinary then loads the file into an unmanaged buffer. The face
                    // buffer is one BS2FaceExUnwarped header (flag NONE, imageLen) followed
                    // directly by the image bytes. Each loaded row replaces faceExObjs and sets
                    // numFaces to 1, so the enrol call carries the image of the last row that
                    // loaded.
                    if (users[0].user.numFaces > 0)
                    {
                        for (int i = 0; i < dtFaces.Rows.Count; i++)
                        {
                            byte[] imgdet = (byte[])dtFaces.Rows[i]["templateBytes"];
                            string pathOfImage = $"{IdDevice}-{enrollNumber}-{i}.jpg";
                            File.WriteAllBytes(pathOfImage, imgdet);
                            // Checked right after writing. A missing file only prints to the
                            // console, and that row is skipped.
                            if (!File.Exists(pathOfImage))
                            {
                                Console.WriteLine("Invalid file path");
                            }
                            else
                            {
                                IntPtr ptr = IntPtr.Zero;
                                uint imgsize = 0;

                                // Load the face image
                                if (Util.LoadBinary(pathOfImage, out ptr, out imgsize))
                                {
                                    // An empty file is skipped the same way, and faceExObjs is
                                    // left as it was for this row.
                                    if (imgsize == 0)
                                    {
                                        Console.WriteLine("Empty image file");
                                    }
                                    else
                                    {
                                        // Header size from the marshalled struct layout. Adding
                                        // imgsize lets the image sit right behind the header in
                                        // the same allocation.
                                        int unitSize = Marshal.SizeOf(typeof(BS2FaceExUnwarped));

                                        // Allocate a struct and a pointee
                                        int nSize = unitSize + (int)imgsize;
                                        users[0].faceExObjs = Marshal.AllocHGlobal(nSize);
                                        IntPtr faceex = users[0].faceExObjs;

                                        // Write the face structure
                                        BS2FaceExUnwarped bS2Face = Util.AllocateStructure<BS2FaceExUnwarped>();
                                        bS2Face.flag = Convert.ToByte(BS2FaceExFlag.NONE);
                                        bS2Face.imageLen = imgsize;
                                        // fDeleteOld is false because the target is fresh
                                        // unmanaged memory with nothing in it to release.
                                        Marshal.StructureToPtr(bS2Face, faceex, false);

                                        // Write the unwarped face image
                                        faceex += unitSize;
                                        Util.CopyMemory(faceex, ptr, imgsize);
                                        users[0].user.numFaces = 1;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // faceObjs is the plain-face pointer. This path sends faces through
                        // faceExObjs, so it stays zero.
                        users[0].faceObjs = System.IntPtr.Zero;
                    }

                    Array.Clear(users[0].accessGroupId, 0, BS2Environment.BS2_MAX_NUM_OF_ACCESS_GROUP_PER_USER);
                    // Enrols the single user built above. The unmanaged card, finger and face
                    // buffers are freed right after, whatever the result, so they live only across
                    // this call.
                    BS2ErrorCode result = (BS2ErrorCode)API.BS2_EnrollUserFaceEx(this._sdkContext, this.deviceID, users, 1, 1);

                    // Free pointers for user data
                    if (users[0].cardObjs != System.IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(users[0].cardObjs);
                    }
                    if (users[0].fingerObjs != System.IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(users[0].fingerObjs);
                    }
                    if (users[0].faceObjs != System.IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(users[0].faceObjs);
                    }
                    if (users[0].faceExObjs != System.IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(users[0].faceExObjs);
                    }

                    // On this path a failure returns false directly and restarts monitoring
                    // itself. It does not set _lastError or raise ErrorConnectingDevice as the
                    // plain path's exception does.
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        this.LogMessage("result API.BS2_EnrolUser : " + result);
                        this.StartRealTimeReads();
                        return false;
                    }
                }
                else
                {

                    // Plain path. The BS2User header is filled separately and copied into the blob
                    // once its counts are set.
                    BS2User bS2User = Util.AllocateStructure<BS2User>();
                    BS2UserBlob[] users = Util.AllocateStructureArray<BS2UserBlob>(1);
                    Array.Clear(bS2User.userID, 0, BS2Environment.BS2_USER_ID_SIZE);
                    String sEnrollNumber = enrollNumber.ToString();
                    byte[] bStr = Encoding.UTF8.GetBytes(sEnrollNumber);
                    Array.Copy(bStr, 0, bS2User.userID, 0, bStr.Length);
                    bS2User.formatVersion = Convert.ToByte(0);
                    bS2User.flag = Convert.ToByte(0); //0 means that the user info will be added
                    bS2User.version = Convert.ToUInt16(0);
                    bS2User.authGroupID = Convert.ToUInt32(0);
                    bS2User.faceChecksum = Convert.ToUInt32(0);

                    if (Convert.ToBoolean(deviceInfo.cardSupported))
                    {
                        LogMessage("Device card supported");
                    }
                    else
                    {
                        LogMessage("Device card NOT supported");
                    }
                    // Here the card count depends only on the number text; cardSupported is only
                    // logged above.
                    if (RFIDCardnumber != "0" && RFIDCardnumber != "")
                    {
                        bS2User.numCards = Convert.ToByte(1);
                    }
                    else
                    {
                        bS2User.numCards = Convert.ToByte(0);
                    }

                    // The caller's numberOfFingers is used only on devices that support
                    // fingerprints. Convert.ToByte throws above 255.
                    if (Convert.ToBoolean(deviceInfo.fingerSupported))
                    {
                        bS2User.numFingers = Convert.ToByte(numberOfFingers);
                    }
                    else
                    {
                        bS2User.numFingers = 0;
                    }

                    // The face count is the number of dtFaces rows when the device reports face
                    // support, otherwise zero.
                    if (Convert.ToBoolean(deviceInfo.faceSupported))
                    {
                        bS2User.numFaces = Convert.ToByte(dtFaces.Rows.Count);
                    }
                    else
                    {
                        bS2User.numFaces = 0;
                    }

                    // Struct assignment copies the header into the blob. The blocks below still
                    // read the counts from bS2User, which no longer changes.
                    users[0].user = bS2User;
                    users[0].setting.startTime = Convert.ToUInt32(Util.ConvertToUnixTimestamp(DateTime.Now.AddDays(-1)));
                    users[0].setting.endTime = Convert.ToUInt32(Util.ConvertToUnixTimestamp(DateTime.Now.AddYears(10)));
                    // Starting modes: the card and finger blocks below switch their modes when
                    // they add data, and idAuthMode stays PIN_ONLY.
                    users[0].setting.fingerAuthMode = Convert.ToByte(BS2FingerAuthModeEnum.NONE);
                    users[0].setting.cardAuthMode = Convert.ToByte(BS2CardAuthModeEnum.NONE);
                    users[0].setting.idAuthMode = Convert.ToByte(BS2IDAuthModeEnum.PIN_ONLY);
                    users[0].setting.securityLevel = Convert.ToByte(3);
                    Array.Clear(users[0].name, 0, BS2Environment.BS2_USER_NAME_LEN);
                    if (Convert.ToBoolean(deviceInfo.userNameSupported))
                    {
                        // This path does not truncate. A UTF-8 name longer than BS2_USER_NAME_LEN
                        // bytes makes Array.Copy throw, and the enrol is reported as failed.
                        byte[] bname = Encoding.UTF8.GetBytes(name);
                        Array.Copy(bname, 0, users[0].name, 0, bname.Length);
                    }
                    // The photo is left empty with size 0, whether or not the device supports
                    // photos.
                    users[0].photo.size = 0;
                    Array.Clear(users[0].photo.data, 0, BS2Environment.BS2_USER_PHOTO_SIZE);
                    if (Convert.ToBoolean(deviceInfo.userPhotoSupported))
                    {
                    }

                    Array.Clear(users[0].pin, 0, BS2Environment.BS2_PIN_HASH_SIZE);
                    // The PIN text is hashed by the SDK into an unmanaged buffer and copied into
                    // pin. Both buffers are freed whether or not hashing succeeded; on failure pin
                    // stays zeroed.
                    if (Convert.ToBoolean(deviceInfo.pinSupported))
                    {
                        IntPtr str = Marshal.StringToHGlobalAnsi(password.ToString());
                        IntPtr hash = Marshal.AllocHGlobal(BS2Environment.BS2_PIN_HASH_SIZE);
                        if (BS2ErrorCode.BS_SDK_SUCCESS == (BS2ErrorCode)BS2_MakePinCode(this._sdkContext, str, hash))
                        {
                            Marshal.Copy(hash, users[0].pin, 0, BS2Environment.BS2_PIN_HASH_SIZE);
                        }
                        Marshal.FreeHGlobal(str);
                        Marshal.FreeHGlobal(hash);
                    }

                    // Same card encoding as on the FaceEx path: type byte, size byte, then the
                    // zero-padded big-endian card number.
                    if (bS2User.numCards > 0)
                    {
                        users[0].setting.cardAuthMode = Convert.ToByte(BS2CardAuthModeEnum.CSN_ONLY);
                        users[0].cardObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2CSNCard)) * bS2User.numCards);
                        IntPtr p1 = users[0].cardObjs;

                        Int64 _cardId = Int64.Parse(RFIDCardnumber);
                        string cardNumberHex = _cardId.ToString("X");
                        for (; cardNumberHex.Length < (BS2Environment.BS2_CARD_DATA_SIZE * 2); cardNumberHex = "0" + cardNumberHex) ;

                        int NumberChars = cardNumberHex.Length;
                        byte[] csnData = new byte[NumberChars / 2];
                        for (int i = 0; i < NumberChars; i += 2)
                            csnData[i / 2] = Convert.ToByte(cardNumberHex.Substring(i, 2), 16);

                        byte tmpCSN = Convert.ToByte(BS2CardTypeEnum.CSN);
                        byte tmpSize = Convert.ToByte(csnData.Length);
                        Marshal.WriteByte(p1, tmpCSN);
                        p1 += 1;
                        Marshal.WriteByte(p1, tmpSize);
                        p1 += 1;
                        Marshal.Copy(csnData, 0, p1, BS2Environment.BS2_CARD_DATA_SIZE);
                        p1 += BS2Environment.BS2_CARD_DATA_SIZE;
                    }
                    else
                    {
                        users[0].cardObjs = IntPtr.Zero;
                    }

                    // Same fingerprint packing as on the FaceEx path: index, flag, two skipped
                    // bytes, then 768 template bytes from templates at offset i × 768.
                    if (bS2User.numFingers > 0)
                    {
                        users[0].setting.fingerAuthMode = Convert.ToByte(BS2FingerAuthModeEnum.FINGERPRINT_ONLY);
                        users[0].fingerObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Fingerprint)) * bS2User.numFingers);
                        IntPtr p1 = users[0].fingerObjs;

                        for (int i = 0; i < bS2User.numFingers; i++)
                        {
                            byte fingerIdx = Convert.ToByte(i);
                            byte fingerFlag = Convert.ToByte(BS2FingerprintFlagEnum.NORMAL_FINGER);

                            Marshal.WriteByte(p1, fingerIdx);
                            p1 += 1;
                            Marshal.WriteByte(p1, fingerFlag);
                            p1 += 3;
                            Marshal.Copy(templates, (i * 768), p1, 768);
                            p1 += 768;
                        }
                    }
                    else
                    {
                        users[0].fingerObjs = System.IntPtr.Zero;
                    }

                    // Each dtFaces row becomes one face record: index, template count, flag, one
                    // skipped byte, the image length as 16 bits, two more skipped bytes, then
                    // BS2_FACE_IMAGE_SIZE image bytes and 90240 template bytes. Rows need the
                    // columns index, numOfTemplate, flag, imageLen, imageData and templateBytes.
                    // imageData must have at least BS2_FACE_IMAGE_SIZE bytes and templateBytes at
                    // least 90240, or Marshal.Copy throws.
                    if (bS2User.numFaces > 0)
                    {
                        users[0].faceObjs = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(BS2Face)) * bS2User.numFaces);
                        IntPtr p1 = users[0].faceObjs;

                        for (int i = 0; i < dtFaces.Rows.Count; i++)
                        {
                            byte faceIdx = Convert.ToByte(dtFaces.Rows[i]["index"]);
                            byte faceNumTemplates = Convert.ToByte(dtFaces.Rows[i]["numOfTemplate"]);
                            byte faceFlag = Convert.ToByte(dtFaces.Rows[i]["flag"]);
                            UInt16 faceImageLen = Convert.ToUInt16(dtFaces.Rows[i]["imageLen"]);
                            byte[] faceimageData = (byte[])dtFaces.Rows[i]["imageData"];
                            byte[] templatesData = (byte[])dtFaces.Rows[i]["templateBytes"];

                            Marshal.WriteByte(p1, faceIdx);
                            p1 += 1;
                            Marshal.WriteByte(p1, faceNumTemplates);
                            p1 += 1;
                            Marshal.WriteByte(p1, faceFlag);
                            p1 += 2;
                            // The cast to short keeps the same 16 bits, so lengths up to 65535 are
                            // written unchanged.
                            Marshal.WriteInt16(p1, (short)faceImageLen);
                            p1 += 4;
                            Marshal.Copy(faceimageData, 0, p1, BS2Environment.BS2_FACE_IMAGE_SIZE); // According to the SDK specification user can enroll face with only one image.
                            p1 += BS2Environment.BS2_FACE_IMAGE_SIZE;
                            Marshal.Copy(templatesData, 0, p1, 90240);
                            p1 += 90240;
                        }
                    }
                    else
                    {
                        users[0].faceObjs = System.IntPtr.Zero;
                    }

                    Array.Clear(users[0].accessGroupId, 0, BS2Environment.BS2_MAX_NUM_OF_ACCESS_GROUP_PER_USER);
                    // Enrols the single user. The buffers are freed below before the result is
                    // checked, so they are released on success and on a failure code alike.
                    BS2ErrorCode result = (BS2ErrorCode)API.BS2_EnrolUser(this._sdkContext, this.deviceID, users, 1, 1);


                    // Free pointers for user data
                    if (users[0].cardObjs != System.IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(users[0].cardObjs);
                    }

                    if (users[0].fingerObjs != System.IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(users[0].fingerObjs);
                    }

                    if (users[0].faceObjs != System.IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(users[0].faceObjs);
                    }

                    // A failure is thrown so the catch records SetUserInfo, restarts monitoring
                    // and raises ErrorConnectingDevice.
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        this.LogMessage("result API.BS2_EnrolUser : " + result);
                        throw new Exception();
                    }

                }


                this.StartRealTimeReads();
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("PerfomSetUserInfo: " + ex.Message, ex);
                this.StartRealTimeReads();

                this._lastError = LastError.SetUserInfo;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns the rows of the full user table whose EnrollNumber matches. An unknown ID gives
        /// an empty table. If the read fails, ReadUser throws and this method returns null.
        /// </summary>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            try
            {
                // Stopped here and again inside BuildAllUserInfoTable. Stopping twice is harmless
                // because realTimeStarted is already false the second time.
                this.StopRealTimeReads();

                DataTable userTable = this.ReadUser((uint)dwEnrollNumber);
                this.StartRealTimeReads();
                return userTable;
            }
            catch (Exception ex)
            {
                this.LogMessage("GetUserInfo: " + ex.Message, ex);
                this.StartRealTimeReads();

                this._lastError = LastError.GetUserInfo;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Reads the device's user-ID list, then fetches full records in pages of at most
        /// USER_PAGE_SIZE and adds one row per user. Each row holds ID, name, PIN text, privilege
        /// 0, enabled, card number, a copy of the finger table, a password flag of 1 and the face
        /// table. If fetching the list fails, it raises GetAllUserInfo and returns null. If a page
        /// fails, paging stops and the rows read so far are returned.
        /// </summary>
        private DataTable BuildAllUserInfoTable(bool getFingerPrints, bool getFaces)
        {
            try
            {
                this.StopRealTimeReads();

                DataTable table = AccessUtils.AccessUtils.GenerateUserInformationTable();
                DataTable fingerTable = new DataTable();
                DataTable facesTable = new DataTable();

                IntPtr ptr = IntPtr.Zero;
                uint numUsers = 0;
                IsAcceptableUserID filter = null;

                // With a null filter every user ID is listed. ptr points at numUsers IDs packed in
                // BS2_USER_ID_SIZE-byte slots; the SDK owns that block until BS2_ReleaseObject
                // below.
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_GetUserList(this._sdkContext, this.deviceID, out ptr, out numUsers, filter);
                if (result == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    if (numUsers > 0)
                    {
                        IntPtr p1 = ptr;
                        // Allocated once at full page size and reused. On the FaceEx path only
                        // user, pin and cardObjs are copied into it from usersEx, so the shared
                        // code below can read PIN and card the same way on both paths.
                        BS2UserBlob[] users = new BS2UserBlob[USER_PAGE_SIZE];
                        Console.WriteLine("Number of users : ({0}).", numUsers);
                        for (uint uId = 0; uId < numUsers;)
                        {
                            // The page size is capped at USER_PAGE_SIZE. Example: 2500 users give
                            // pages of 1024, 1024 and 452.
                            uint remaining = numUsers - uId;
                            if (remaining > USER_PAGE_SIZE)
                                remaining = USER_PAGE_SIZE;

                            BS2UserFaceExBlob[] usersEx = new BS2UserFaceExBlob[remaining];

                            if (FaceEx)
                            {
                                result = (BS2ErrorCode)API.BS2_GetUserDatasFaceEx(this._sdkContext, this.deviceID, p1, remaining, usersEx, 0xffff);
                            }
                            else
                            {
                                result = (BS2ErrorCode)API.BS2_GetUserDatas(this._sdkContext, this.deviceID, p1, remaining, users, 0xffff);
                            }

                            if (result == BS2ErrorCode.BS_SDK_SUCCESS)
                            {
                                for (uint id = 0; id < remaining; id++)
                                {
                                    String sIDUser = "";
                                    String sName = "";
                                    if (FaceEx)
                                    {
                                        // ID and name are fixed-size byte fields, decoded as ASCII
                                        // with trailing zero bytes trimmed.
                                        sIDUser = System.Text.Encoding.ASCII.GetString(usersEx[id].user.userID).TrimEnd('\0');
                                        sName = System.Text.Encoding.ASCII.GetString(usersEx[id].name).TrimEnd('\0');
                                        fingerTable = this.GetUserExTemplates(usersEx[id], usersEx[id].user.numFingers);
                                        facesTable = this.GetFacesExTemplates(usersEx[id], usersEx[id].user.numFaces);
                                        users[id].user = usersEx[id].user;
                                        users[id].pin = usersEx[id].pin;
                                        users[id].cardObjs = usersEx[id].cardObjs;
                                    }
                                    else
                                    {
                                        sIDUser = System.Text.Encoding.ASCII.GetString(users[id].user.userID).TrimEnd('\0');
                                        sName = System.Text.Encoding.ASCII.GetString(users[id].name).TrimEnd('\0');
                                        fingerTable = this.GetUserTemplates(users[id], users[id].user.numFingers);
                                        facesTable = this.GetFacesTemplates(users[id], users[id].user.numFaces);
                                    }

                                    int privilege = 0;
                                    int password = 1;//para forçar a ter senha

                                    // Decoded as ASCII with every zero byte removed. A null pin
                                    // array gives an empty string.
                                    string sPassword = users[id].pin != null ? System.Text.Encoding.ASCII.GetString(users[id].pin).TrimEnd('\0') : "";
                                    sPassword = sPassword.Replace("\0", string.Empty);
                                    string rfid = "";
                                    try
                                    {
                                        // Reverses the enrolment encoding: the card bytes are read
                                        // as hex and parsed as a 64-bit number, so data ending
                                        // 0x12 0x34 gives 4660. With several cards only the last
                                        // number is kept. A parse error leaves the card empty
                                        // instead of dropping the user.
                                        if (users[id].user.numCards > 0)
                                        {
                                            int struct_size = Marshal.SizeOf(typeof(BS2CSNCard));
                                            Type type = typeof(BS2CSNCard);
                                            IntPtr p = users[id].cardObjs;

                                            for (byte i = 0; i < users[id].user.numCards; i++)
                                            {
                                                BS2CSNCard s = (BS2CSNCard)Marshal.PtrToStructure(p, type);
                                                // convert card number in hex format
                                                var hexString = BitConverter.ToString(s.data).Replace("-", "");
                                                rfid = Int64.Parse(hexString, System.Globalization.NumberStyles.HexNumber).ToString();
                                                p += struct_size;
                                            }
                                            LogMessage("userId: " + sIDUser + ", card: " + rfid);
                                        }

                                    }
                                    catch
                                    {
                                        rfid = "";
                                    }

                                    // The finger table is copied into the row. facesTable is a new
                                    // table from the face reader for each user, so it is stored as
                                    // it is.
                                    table.Rows.Add(new object[] { sIDUser, sName, sPassword, privilege, true, rfid, fingerTable.Copy(), true, password, facesTable, new DataTable() });
                                }
                                // p1 moves past the IDs just fetched, one BS2_USER_ID_SIZE slot
                                // per user, so the next page starts at the next ID.
                                uId += remaining;
                                p1 += (int)remaining * BS2Environment.BS2_USER_ID_SIZE;
                            }
                            else
                            {
                                Console.WriteLine("Got error({0}).", result);
                                break;
                            }
                        }

                        // Releases the ID list from BS2_GetUserList once all pages are read or
                        // paging stopped on an error.
                        API.BS2_ReleaseObject(ptr);
                    }
                }
                else
                {
                    this.LogMessage("Got error." + result);
                    // Thrown so the catch records GetAllUserInfo, restarts monitoring and returns
                    // null.
                    throw new Exception();
                }
                this.StartRealTimeReads();
                return table;
            }
            catch (Exception ex)
            {
                this.LogMessage("BuildAllUserInfoTable: " + ex.Message, ex);
                this.StartRealTimeReads();

                this._lastError = LastError.GetAllUserInfo;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        public override DataTable GetAllUserInfo()
        {
            return this.BuildAllUserInfoTable(true, true);
        }

        /// <summary>
        /// Unpacks the blob's BS2Fingerprint records from fingerObjs into finger-table rows: an
        /// index counting from 0, empty text, the template length and the template bytes.
        /// numberOfFingers only decides whether the loop runs; the loop itself counts to the blob's
        /// own numFingers. Marshalling errors are swallowed, and the rows read so far are returned.
        /// </summary>
        private DataTable GetUserTemplates(BS2UserBlob userBlob, ushort numberOfFingers)
        {
            DataTable table = AccessUtils.AccessUtils.GenerateFingerTable();
            try
            {
                if (numberOfFingers > 0)
                {

                    Int32 struct_size = Marshal.SizeOf(typeof(BS2Fingerprint));
                    Type type = typeof(BS2Fingerprint);
                    IntPtr p = userBlob.fingerObjs;
                    int index = 0;
                    for (byte i = 0; i < userBlob.user.numFingers; i++)
                    {
                        BS2Fingerprint s = (BS2Fingerprint)Marshal.PtrToStructure(p, type);
                        table.Rows.Add(new object[] { index, string.Empty, s.data.Length, s.data});
                        index++;
                        p += struct_size;

                    }
                }
            }
            catch
            { }
            return table;
        }

        /// <summary>
        /// Same unpacking as GetUserTemplates, reading from the FaceEx blob's fingerObjs.
        /// </summary>
        private DataTable GetUserExTemplates(BS2UserFaceExBlob userBlob, ushort numberOfFingers)
        {
            DataTable table = AccessUtils.AccessUtils.GenerateFingerTable();
            try
            {
                if (numberOfFingers > 0)
                {

                    Int32 struct_size = Marshal.SizeOf(typeof(BS2Fingerprint));
                    Type type = typeof(BS2Fingerprint);
                    IntPtr p = userBlob.fingerObjs;
                    int index = 0;
                    for (byte i = 0; i < userBlob.user.numFingers; i++)
                    {
                        BS2Fingerprint s = (BS2Fingerprint)Marshal.PtrToStructure(p, type);
                        table.Rows.Add(new object[] { index, string.Empty, s.data.Length, s.data});
                        index++;
                        p += struct_size;

                    }
                }
            }
            catch
            { }
            return table;
        }

        /// <summary>
        /// Unpacks BS2Face records from faceObjs into face-table rows: index, empty text, image
        /// length, image, template count, flag, template data. It returns an empty table when the
        /// count is zero or the pointer is zero, and swallows marshalling errors.
        /// </summary>
        private DataTable GetFacesTemplates(BS2UserBlob userBlob, ushort numberOfFaces)
        {
            DataTable table = AccessUtils.AccessUtils.GenerateFacesTable();
            try
            {
                if (numberOfFaces > 0 && userBlob.faceObjs != IntPtr.Zero)
                {

                    Type type = typeof(BS2Face);
                    Int32 struct_size = Marshal.SizeOf(type);
                    IntPtr p = userBlob.faceObjs;
                    for (int i = 0; i < numberOfFaces; i++)
                    {
                        BS2Face s = (BS2Face)Marshal.PtrToStructure(p, type);
                        table.Rows.Add(new object[] { s.faceIndex, "", s.imageLen, s.imageData, s.numOfTemplate, s.flag, s.templateData });
                        p += struct_size;

                    }
                }
            }
            catch
            { }
            return table;
        }

        /// <summary>
        /// For each BS2FaceExWarped record, copies imageLen bytes of its image to a JPEG file and
        /// reads that file back as the row's last column. The file is named from IdDevice, the user
        /// ID made file-name safe, and the index, and it is left in the working directory. The row
        /// therefore carries imageData and also its first imageLen bytes as file contents. Errors
        /// are logged, and the rows read so far are returned.
        /// </summary>
        private DataTable GetFacesExTemplates(BS2UserFaceExBlob userBlob, ushort numberOfFaces)
        {
            DataTable table = AccessUtils.AccessUtils.GenerateFacesTable();
            try
            {
                LogMessage("FacesEx numberOfFaces: " + numberOfFaces);
                if (numberOfFaces > 0 && userBlob.faceExObjs != IntPtr.Zero)
                {

                    Type type = typeof(BS2FaceExWarped);
                    Int32 struct_size = Marshal.SizeOf(type);
                    IntPtr p = userBlob.faceExObjs;
                    for (int i = 0; i < numberOfFaces; i++)
                    {
                        BS2FaceExWarped s = (BS2FaceExWarped)Marshal.PtrToStructure(p, type);
                        int position = 0; 
                        // Marshal.Copy throws if imageLen is larger than the imageData array, and
                        // the catch then logs and stops the loop.
                        int length = (int)s.imageLen;
                        //dynamic template
                        IntPtr template = Marshal.AllocHGlobal(length);
                        //place the template in memory to it can be used
                        Marshal.Copy(s.imageData, 0, template, length); 
                        //create filename path for image
                        string pathOfImage = $"{IdDevice}-{ToFileNamePart(System.Text.Encoding.ASCII.GetString(userBlob.user.userID).TrimEnd('\0'))}-{i}.jpg";
                        LogMessage("pathOfImage: " + pathOfImage);

                        FileStream fileStream = new FileStream(pathOfImage, FileMode.Create, FileAccess.Write);  //create file stream
                        // Writes imageLen bytes from unmanaged memory through the stream's OS
                        // handle instead of FileStream.Write; the count written goes into
                        // position.
                        WriteFile(fileStream.Handle, template, (int)s.imageLen, out position, IntPtr.Zero);  //write to file
                        fileStream.Close();  //close filestream
                        Marshal.FreeHGlobal(template);  //free the in-memory template

                        // The file is read back after the stream is closed, so the bytes stored
                        // are exactly what reached the disk.
                        table.Rows.Add(new object[] { s.faceIndex, "", s.imageLen, s.imageData, s.numOfTemplate, s.flag, File.ReadAllBytes(pathOfImage)});

                        p += struct_size;
                    }
                }
            }
            catch(Exception ex)
            { 
                LogMessage(ex.Message, ex);
            }
            return table;
        }

        /// <summary>
        /// Replaces each character listed by Path.GetInvalidFileNameChars with '_', keeping the
        /// length. Example: "a:b" becomes "a_b" on Windows.
        /// </summary>
        private static string ToFileNamePart(string value)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Filters the full user table by EnrollNumber, compared as text in a DataTable expression.
        /// If BuildAllUserInfoTable returns null, Select throws and GetUserInfo's catch reports it.
        /// </summary>
        private DataTable ReadUser(uint ID)
        {
            DataTable table = AccessUtils.AccessUtils.GenerateUserInformationTable();
            foreach (DataRow row in this.BuildAllUserInfoTable(true, true).Select("EnrollNumber = '" + ID + "'"))
            {
                // ImportRow copies the row, including its nested tables, into the new table with
                // the same schema.
                table.ImportRow(row);
            }
            return table;
        }

        /// <summary>
        /// getFingerPrint and getFaces are handed to BuildAllUserInfoTable; getPalm is not passed
        /// on.
        /// </summary>
        public override DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm)
        {
            return this.BuildAllUserInfoTable(getFingerPrint, getFaces);
        }

        /// <summary>
        /// Returns an empty string without asking the device.
        /// </summary>
        public override string FirmwareVersion()
        {
            try
            {
                return "";
            }
            catch (Exception ex)
            {
                this.LogMessage("FirmwareVersion: " + ex.Message, ex);
                this._lastError = LastError.FirmwareVersion;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Pages through the device log with BS2_GetLog, USER_PAGE_SIZE events at a time. Each page
        /// is requested with the id of the last event read as its offset. A row is added for each
        /// successful or duress verify and identify event that has a user ID. Paging ends on an SDK
        /// error or when a page is shorter than USER_PAGE_SIZE. Rows read before an error are still
        /// returned.
        /// </summary>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                this.StopRealTimeReads();

                Type type = typeof(BS2Event);
                Int32 eventSize = Marshal.SizeOf(type);
                bool loop = true;
                UInt32 offset = 0;
                // Page size asked of BS2_GetLog each round.
                UInt32 remaining = USER_PAGE_SIZE;
                IntPtr logs = IntPtr.Zero;
                UInt32 nLogCount = 0;

                DataTable table = AccessUtils.AccessUtils.GenerateGeneralLogTable();

                do
                {
                    logs = IntPtr.Zero;
                    BS2ErrorCode result = (BS2ErrorCode)API.BS2_GetLog(this._sdkContext, this.deviceID, offset, remaining, out logs, out nLogCount);
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        Console.WriteLine("Got error({0}).", result);
                        break;
                    }

                    if (nLogCount > 0)
                    {
                        IntPtr realptr = logs;

                        for (uint index = 0; index < nLogCount; index++)
                        {
                            BS2Event s = (BS2Event)Marshal.PtrToStructure(realptr, type);

                            // The code is masked with GROUP_EVENT before matching, so each case
                            // label matches every code that shares its group bits.
                            switch ((BS2EventCodeEnum)(s.code & (ushort)BS2CodeEnum.GROUP_EVENT))
                            {
                                case BS2EventCodeEnum.DOOR_UNLOCKED:
                                case BS2EventCodeEnum.DOOR_LOCKED:
                                case BS2EventCodeEnum.DOOR_OPENED:
                                case BS2EventCodeEnum.DOOR_CLOSED:
                                case BS2EventCodeEnum.DOOR_FORCED_OPEN:
                                case BS2EventCodeEnum.DOOR_HELD_OPEN:
                                case BS2EventCodeEnum.DOOR_FORCED_OPEN_ALARM:
                                case BS2EventCodeEnum.DOOR_FORCED_OPEN_ALARM_CLEAR:
                                case BS2EventCodeEnum.DOOR_HELD_OPEN_ALARM:
                                case BS2EventCodeEnum.DOOR_HELD_OPEN_ALARM_CLEAR:
                                case BS2EventCodeEnum.DOOR_APB_ALARM:
                                case BS2EventCodeEnum.DOOR_APB_ALARM_CLEAR:
                                    //DOOR EVENTS
                                    break;
                                case BS2EventCodeEnum.ZONE_APB_ALARM:
                                case BS2EventCodeEnum.ZONE_APB_ALARM_CLEAR:
                                case BS2EventCodeEnum.ZONE_TIMED_APB_ALARM:
                                case BS2EventCodeEnum.ZONE_TIMED_APB_ALARM_CLEAR:
                                case BS2EventCodeEnum.ZONE_FIRE_ALARM:
                                case BS2EventCodeEnum.ZONE_FIRE_ALARM_CLEAR:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_VIOLATION:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_START:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_END:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_UNLOCK_START:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_UNLOCK_END:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_ALARM:
                                case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_ALARM_CLEAR:
                                    //ZONE EVENTS
                                    break;
                                case BS2EventCodeEnum.DEVICE_INPUT_DETECTED:
                                case BS2EventCodeEnum.SUPERVISED_INPUT_SHORT:
                                case BS2EventCodeEnum.SUPERVISED_INPUT_OPEN:
                                    //DEVICE EVENTS
                                    break;
                                case BS2EventCodeEnum.USER_ENROLL_SUCCESS:
                                case BS2EventCodeEnum.USER_ENROLL_FAIL:
                                case BS2EventCodeEnum.USER_UPDATE_SUCCESS:
                                case BS2EventCodeEnum.USER_UPDATE_FAIL:
                                case BS2EventCodeEnum.USER_DELETE_SUCCESS:
                                case BS2EventCodeEnum.USER_DELETE_FAIL:
                                    //EMPLOYEE EVENTS
                                    break;
                                // Only this group of labels produces rows. Door, zone, device and
                                // user-management events, and failed verify or identify events,
                                // are read and skipped.
                                case BS2EventCodeEnum.VERIFY_SUCCESS:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_ID_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FINGER:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FINGER_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FACE:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FACE_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FINGER:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FINGER_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FACE:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FACE_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_AOC:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_PIN:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_FINGER:
                                case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_FINGER_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS:
                                case BS2EventCodeEnum.VERIFY_DURESS_ID_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_ID_FINGER:
                                case BS2EventCodeEnum.VERIFY_DURESS_ID_FINGER_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_ID_FACE:
                                case BS2EventCodeEnum.VERIFY_DURESS_ID_FACE_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD_FINGER:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD_FINGER_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD_FACCE:
                                case BS2EventCodeEnum.VERIFY_DURESS_CARD_FACE_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_AOC:
                                case BS2EventCodeEnum.VERIFY_DURESS_AOC_PIN:
                                case BS2EventCodeEnum.VERIFY_DURESS_AOC_FINGER:
                                case BS2EventCodeEnum.VERIFY_DURESS_AOC_FINGER_PIN:
                                case BS2EventCodeEnum.IDENTIFY_SUCCESS:
                                case BS2EventCodeEnum.IDENTIFY_SUCCESS_FINGER:
                                case BS2EventCodeEnum.IDENTIFY_SUCCESS_FINGER_PIN:
                                case BS2EventCodeEnum.IDENTIFY_SUCCESS_FACE:
                                case BS2EventCodeEnum.IDENTIFY_SUCCESS_FACE_PIN:

                                case BS2EventCodeEnum.IDENTIFY_DURESS:
                                case BS2EventCodeEnum.IDENTIFY_DURESS_FINGER:
                                case BS2EventCodeEnum.IDENTIFY_DURESS_FINGER_PIN:
                                case BS2EventCodeEnum.IDENTIFY_DURESS_FACE:
                                case BS2EventCodeEnum.IDENTIFY_DURESS_FACE_PIN:
                                    //AUTH EVENTS
                                    DateTime dateTime = Util.ConvertFromUnixTimestamp(s.dateTime);

                                    //Pegar o fuso horario configurado na maquina do cliente
                                    TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
                                    //verificar se a data/hora do movimento esta em hora de verao
                                    bool isDaylightSavingsTime = tzi.IsDaylightSavingTime(dateTime);

                                    // The daylight check uses the fixed "GMT Standard Time" zone,
                                    // not this machine's zone. When the event time falls in that
                                    // zone's summer period and AddHoursInDaylightSavings is
                                    // non-zero, that many hours are added. Example: an event at
                                    // 10:00 in July with a setting of 1 becomes 11:00.
                                    if (this.AddHoursInDaylightSavings != 0 & isDaylightSavingsTime == true)
                                    {
                                        dateTime = dateTime.AddHours(this.AddHoursInDaylightSavings); //adiciona 1h ao movimento se estiver em hora de verao
                                    }

                                    String sIDUser = System.Text.Encoding.ASCII.GetString(s.userID).TrimEnd('\0');
                                    if (sIDUser.Length > 0)
                                    {
                                        // Row: user ID, three zeros, the event time, "-1" and -1.
                                        // Events with an empty user ID are dropped.
                                        table.Rows.Add(new object[] { sIDUser, 0, 0, 0, dateTime, "-1", -1 });
                                    }
                                    break;
                                case BS2EventCodeEnum.VERIFY_FAIL:
                                case BS2EventCodeEnum.IDENTIFY_FAIL:
                                    //AUTH EVENTS FAIL
                                    break;
                            }

                            // Moves to the next packed event. offset ends up as the id of the last
                            // event on the page, which is the starting point for the next
                            // BS2_GetLog call.
                            realptr += eventSize;
                            offset = s.id;
                        }

                        // Releases the SDK-owned event array of this page before the next request.
                        API.BS2_ReleaseObject(logs);
                    }

                    // A short page means the end of the log. A full page of USER_PAGE_SIZE events
                    // asks for another.
                    if (nLogCount < USER_PAGE_SIZE)
                        break;
                } while (loop);
                this.StartRealTimeReads();
                return table;
            }
            catch (Exception ex)
            {
                this.StartRealTimeReads();
                this.LogMessage("Error Getting all movs from dev : " + this._name, ex);
                this._lastError = LastError.GetGeneralLogData;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// With RealTimeMovs off, does nothing and returns true. Otherwise it registers
        /// RealtimeLogReceived with the SDK once, keeping the delegate in cbOnLogReceived. An SDK
        /// error code is only logged: it leaves realTimeStarted false and still returns true. Only
        /// an exception returns false and raises StartMonitoring.
        /// </summary>
        public override bool StartRealTimeReads()
        {
            if (!this.RealTimeMovs)
                return true;

            try
            {
                if (!this.realTimeStarted)
                {
                    this.LogMessage("starting real time, suprema 2");

                    this.cbOnLogReceived = new OnLogReceived(RealtimeLogReceived);
                    BS2ErrorCode result = (BS2ErrorCode)API.BS2_StartMonitoringLog(this._sdkContext, deviceID, cbOnLogReceived);
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        this.realTimeStarted = false;
                        this.LogMessage("Got error: " + result);
                    }
                    else
                    {
                        this.realTimeStarted = true;
                    }
                }
                return true;

            }
            catch (Exception ex)
            {
                this.realTimeStarted = false;
                this.LogMessage("StartRealTimeReads: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// SDK callback for each live event. Verify and identify events with a user ID are raised
        /// through UserVerify with the full event code and the T&amp;A key; other groups are
        /// ignored. Unlike GetGeneralLogData, failed verify and identify events are passed on here
        /// too.
        /// </summary>
        void RealtimeLogReceived(uint deviceID, IntPtr log)
        {
            if (log != IntPtr.Zero)
            {
                BS2Event s = (BS2Event)Marshal.PtrToStructure(log, typeof(BS2Event));
                // param is read as a T&A key; its numeric value goes into the event args.
                BS2TNAKeyEnum key = (BS2TNAKeyEnum)s.param;
                // The full code is kept for the event args, while the switch below matches the
                // masked group code.
                BS2EventCodeEnum eventCode = (BS2EventCodeEnum)s.code;

                switch ((BS2EventCodeEnum)(s.code & (ushort)BS2CodeEnum.GROUP_EVENT))
                {
                    case BS2EventCodeEnum.DOOR_UNLOCKED:
                    case BS2EventCodeEnum.DOOR_LOCKED:
                    case BS2EventCodeEnum.DOOR_OPENED:
                    case BS2EventCodeEnum.DOOR_CLOSED:
                    case BS2EventCodeEnum.DOOR_FORCED_OPEN:
                    case BS2EventCodeEnum.DOOR_HELD_OPEN:
                    case BS2EventCodeEnum.DOOR_FORCED_OPEN_ALARM:
                    case BS2EventCodeEnum.DOOR_FORCED_OPEN_ALARM_CLEAR:
                    case BS2EventCodeEnum.DOOR_HELD_OPEN_ALARM:
                    case BS2EventCodeEnum.DOOR_HELD_OPEN_ALARM_CLEAR:
                    case BS2EventCodeEnum.DOOR_APB_ALARM:
                    case BS2EventCodeEnum.DOOR_APB_ALARM_CLEAR:
                        //DOOR EVENTS
                        break;
                    case BS2EventCodeEnum.ZONE_APB_ALARM:
                    case BS2EventCodeEnum.ZONE_APB_ALARM_CLEAR:
                    case BS2EventCodeEnum.ZONE_TIMED_APB_ALARM:
                    case BS2EventCodeEnum.ZONE_TIMED_APB_ALARM_CLEAR:
                    case BS2EventCodeEnum.ZONE_FIRE_ALARM:
                    case BS2EventCodeEnum.ZONE_FIRE_ALARM_CLEAR:
                    case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_VIOLATION:
                    case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_START:
                    case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_END:
                    case BS2EventCodeEnum.ZONE_SCHEDULED_UNLOCK_START:
                    case BS2EventCodeEnum.ZONE_SCHEDULED_UNLOCK_END:
                    case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_ALARM:
                    case BS2EventCodeEnum.ZONE_SCHEDULED_LOCK_ALARM_CLEAR:
                        //ZONE EVENTS
                        break;
                    case BS2EventCodeEnum.DEVICE_INPUT_DETECTED:
                    case BS2EventCodeEnum.SUPERVISED_INPUT_SHORT:
                    case BS2EventCodeEnum.SUPERVISED_INPUT_OPEN:
                        //DEVICE EVENTS
                        break;
                    case BS2EventCodeEnum.USER_ENROLL_SUCCESS:
                    case BS2EventCodeEnum.USER_ENROLL_FAIL:
                    case BS2EventCodeEnum.USER_UPDATE_SUCCESS:
                    case BS2EventCodeEnum.USER_UPDATE_FAIL:
                    case BS2EventCodeEnum.USER_DELETE_SUCCESS:
                    case BS2EventCodeEnum.USER_DELETE_FAIL:
                        //EMPLOYEE EVENTS
                        break;
                    case BS2EventCodeEnum.VERIFY_SUCCESS:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_ID_PIN:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FINGER:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FINGER_PIN:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FACE:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_ID_FACE_PIN:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_CARD:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_PIN:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FINGER:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FINGER_PIN:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FACE:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_CARD_FACE_PIN:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_AOC:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_PIN:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_FINGER:
                    case BS2EventCodeEnum.VERIFY_SUCCESS_AOC_FINGER_PIN:
                    case BS2EventCodeEnum.VERIFY_FAIL:
                    case BS2EventCodeEnum.VERIFY_DURESS:
                    case BS2EventCodeEnum.VERIFY_DURESS_ID_PIN:
                    case BS2EventCodeEnum.VERIFY_DURESS_ID_FINGER:
                    case BS2EventCodeEnum.VERIFY_DURESS_ID_FINGER_PIN:
                    case BS2EventCodeEnum.VERIFY_DURESS_ID_FACE:
                    case BS2EventCodeEnum.VERIFY_DURESS_ID_FACE_PIN:
                    case BS2EventCodeEnum.VERIFY_DURESS_CARD:
                    case BS2EventCodeEnum.VERIFY_DURESS_CARD_PIN:
                    case BS2EventCodeEnum.VERIFY_DURESS_CARD_FINGER:
                    case BS2EventCodeEnum.VERIFY_DURESS_CARD_FINGER_PIN:
                    case BS2EventCodeEnum.VERIFY_DURESS_CARD_FACCE:
                    case BS2EventCodeEnum.VERIFY_DURESS_CARD_FACE_PIN:
                    case BS2EventCodeEnum.VERIFY_DURESS_AOC:
                    case BS2EventCodeEnum.VERIFY_DURESS_AOC_PIN:
                    case BS2EventCodeEnum.VERIFY_DURESS_AOC_FINGER:
                    case BS2EventCodeEnum.VERIFY_DURESS_AOC_FINGER_PIN:
                    case BS2EventCodeEnum.IDENTIFY_SUCCESS:
                    case BS2EventCodeEnum.IDENTIFY_SUCCESS_FINGER:
                    case BS2EventCodeEnum.IDENTIFY_SUCCESS_FINGER_PIN:
                    case BS2EventCodeEnum.IDENTIFY_SUCCESS_FACE:
                    case BS2EventCodeEnum.IDENTIFY_SUCCESS_FACE_PIN:
                    case BS2EventCodeEnum.IDENTIFY_FAIL:
                    case BS2EventCodeEnum.IDENTIFY_DURESS:
                    case BS2EventCodeEnum.IDENTIFY_DURESS_FINGER:
                    case BS2EventCodeEnum.IDENTIFY_DURESS_FINGER_PIN:
                    case BS2EventCodeEnum.IDENTIFY_DURESS_FACE:
                    case BS2EventCodeEnum.IDENTIFY_DURESS_FACE_PIN:
                        //AUTH EVENTS

                        LogMessage($"RealtimeLogReceived, code: {eventCode}, dateTime: {Util.ConvertFromUnixTimestamp(s.dateTime)}, deviceID: {s.deviceID}, id: {s.id}, param: {key}, userID: {System.Text.Encoding.ASCII.GetString(s.userID).TrimEnd('\0')}");

                        DateTime dateTime = Util.ConvertFromUnixTimestamp(s.dateTime);

                        //Pegar o fuso horario configurado na maquina do cliente
                        TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById("GMT Standard Time");
                        //verificar se a data/hora do movimento esta em hora de verao
                        bool isDaylightSavingsTime = tzi.IsDaylightSavingTime(dateTime);

                        // Same daylight shift as in GetGeneralLogData, based on the fixed "GMT
                        // Standard Time" zone and AddHoursInDaylightSavings.
                        if (this.AddHoursInDaylightSavings != 0 & isDaylightSavingsTime == true)
                        {
                            dateTime = dateTime.AddHours(this.AddHoursInDaylightSavings); //adiciona 1h ao movimento se estiver em hora de verao
                        }

                        String sIDUser = System.Text.Encoding.ASCII.GetString(s.userID).TrimEnd('\0');
                        if (sIDUser.Length > 0)
                        {
                            // The user ID must be decimal text that fits an int, or
                            // Convert.ToInt32 throws inside this callback.
                            base.UserVerify(this, new DeviceConnVerifyEventArgs(this._idDevice, this._name, this._ip, Convert.ToInt32(sIDUser), Convert.ToInt32(eventCode), dateTime, 1, "-1", "-1", Convert.ToInt32(key), -1));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// With RealTimeMovs off, does nothing. Otherwise it stops monitoring if this connector
        /// started it. The flag and delegate are cleared even when the SDK reports an error, so the
        /// next StartRealTimeReads registers again.
        /// </summary>
        public override bool StopRealTimeReads()
        {
            if (!this.RealTimeMovs)
                return true;

            try
            {
                if (this.realTimeStarted)
                {
                    BS2ErrorCode result = (BS2ErrorCode)API.BS2_StopMonitoringLog(this._sdkContext, deviceID);
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        this.LogMessage("Got error: " + result);
                    }
                    this.cbOnLogReceived = null;
                    this.realTimeStarted = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.realTimeStarted = false;
                this.LogMessage("StopRealTimeReads: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without contacting the device.
        /// </summary>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            return true;
        }

        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {

            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("SetTZInfo: " + ex.Message, ex);
                this.StartRealTimeReads();

                this._lastError = LastError.SetWeekZone;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }

        }

        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {

            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("SetGroupTZ: " + ex.Message, ex);
                this.StartRealTimeReads();

                this._lastError = LastError.SetWeekZone;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }

        }

        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("SetUserGroup: " + ex.Message, ex);
                this.StartRealTimeReads();

                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without scanning; ReadCardWithReturn performs the actual card scan.
        /// </summary>
        public override bool ReadCard()
        {

            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.StartRealTimeReads();
                this.LogMessage("Read card error!!", ex);
                this._lastError = LastError.ReadCard;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Has the device scan one card and returns its number as decimal text followed by ";0".
        /// Any SDK error or exception gives "-1". The card union is read as CSN data and its bytes
        /// parsed as hex, so data ending 0x12 0x34 returns "4660;0". Monitoring is stopped during
        /// the scan and restarted on each way out.
        /// </summary>
        public override string ReadCardWithReturn()
        {
            try
            {
                this.StopRealTimeReads();

                String cardNumber = "";
                int iCode = 0;//codigo do erro

                // Kept in a field so the delegate stays reachable for the whole native scan.
                this.cbCardOnReadyToScan = new OnReadyToScan(ReadyToScanForCard);
                BS2Card card;
                this.LogMessage("Trying to scan card.");
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_ScanCard(this._sdkContext, this.deviceID, out card, cbCardOnReadyToScan);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    this.LogMessage("Read card error: " + result);
                    this.StartRealTimeReads();
                    return "-1";
                }
                else
                {
                    // The card union is read as a CSN card whatever type was scanned.
                    BS2CSNCard csnCard = Util.ConvertTo<BS2CSNCard>(card.cardUnion);

                    // convert card number in hex format
                    var hexString = BitConverter.ToString(csnCard.data).Replace("-", "");
                    this.LogMessage("number: " + hexString);

                    // Int64.Parse overflows if the hex has more than 16 significant digits, and
                    // the catch then returns "-1".
                    long number = Int64.Parse(hexString, System.Globalization.NumberStyles.HexNumber);
                    cardNumber = number.ToString();
                }
                this.LogMessage("card_id: " + cardNumber);
                this.StartRealTimeReads();
                return cardNumber + ";" + iCode;
            }
            catch (Exception ex)
            {
                this.StartRealTimeReads();
                this.LogMessage("Read card error: " + ex.Message, ex);
                return "-1";
            }
        }

        /// <summary>
        /// Ready callback passed to BS2_ScanCard; it only logs that the device is waiting.
        /// </summary>
        void ReadyToScanForCard(uint deviceID, uint sequence)
        {
            LogMessage("Place your card on the device.");
        }

        /// <summary>
        /// Each call goes straight to the catch: it logs, records a Connection error, raises
        /// ErrorConnectingDevice and returns an empty string.
        /// </summary>
        public override string ReadFingerPrint()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("ReadFingerPrint: " + ex.Message, ex);
                this._lastError = LastError.Connection;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return string.Empty;
            }
        }

        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.Connection;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return new DataTable();
            }
        }

        public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
        {

            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("SwitchRelay: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }

        }


        public override bool SetAccessPeriodOfTime(System.DateTime startTime1, System.DateTime stopTime1, System.DateTime startTime2, System.DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("SetAccessPeriodOfTime: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool Beep(int delayMS)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("Beep: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool PlaySound(int index)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("PlaySound: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool ClearLCD()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("ClearLCD: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("WriteToLCD: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override string ProductCode()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("ProductCode: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Removes one user. The decimal dwEnrollnumber is UTF-8 encoded into a zero-padded
        /// BS2_USER_ID_SIZE buffer in unmanaged memory, passed with a count of 1, and then freed. A
        /// failure code raises ErrorConnectingDevice with a fixed message and returns false.
        /// Monitoring is not stopped, and an exception from the SDK call reaches the caller.
        /// </summary>
        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            byte[] bId = new byte[BS2Environment.BS2_USER_ID_SIZE];
            byte[] bStr = Encoding.UTF8.GetBytes(dwEnrollnumber.ToString());
            IntPtr indexUser = Marshal.AllocHGlobal(BS2Environment.BS2_USER_ID_SIZE);

            Array.Clear(bId, 0, BS2Environment.BS2_USER_ID_SIZE);
            Array.Copy(bStr, 0, bId, 0, bStr.Length);

            // The whole padded buffer is copied, so the native side sees the ID followed by zero
            // bytes up to BS2_USER_ID_SIZE.
            Marshal.Copy(bId, 0, indexUser, BS2Environment.BS2_USER_ID_SIZE);
            BS2ErrorCode result = (BS2ErrorCode)API.BS2_RemoveUser(_sdkContext, deviceID, indexUser, 1);

            Marshal.FreeHGlobal(indexUser);

            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                this.LogMessage($"Error delete user {dwEnrollnumber}, error code: {result}");
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, "Nao foi possivel apagar o utilizador " + dwEnrollnumber));
                return false;
            }

            return true;
        }

        public override int GetDeviceStatus(int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("GetDeviceStatus: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return -1;
            }
        }

        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("GetEnrollDataStr: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Returns true without sending anything; enrolment goes through the SetCompleteUserInfo
        /// overloads.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            return true;
        }

        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {

            return true;
        }

        public override bool StartIdentifyMode()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("StartIdentifyMode: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool StartEnroll(int userId, int fingerID)
        {

            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("Suprema BionEntry:  StartEnroll  ", ex);
                this._lastError = LastError.StartEnroll;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Captures a fingerprint template. It reads the device's template format, scans until
        /// NUMBER_OF_SCANS captures succeed, verifies the result and returns fp.data. Low-quality
        /// captures are retried with no limit. Other scan errors, a config error or a failed verify
        /// return an empty array, and an exception returns null. Monitoring is not stopped here.
        /// </summary>
        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                BS2FingerprintTemplateFormatEnum dataType = BS2FingerprintTemplateFormatEnum.FORMAT_SUPREMA;

                // Preset to 768 bytes, then replaced by fp.data on success or by an empty array on
                // failure.
                _templateFinal = new byte[768];

                BS2FingerprintConfig finger;
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_GetFingerprintConfig(this._sdkContext, deviceID, out finger);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    this.LogMessage("Got error, " + result);
                    _templateFinal = new byte[0];
                    return _templateFinal;
                }
                // The device's configured format replaces the FORMAT_SUPREMA default.
                dataType = (BS2FingerprintTemplateFormatEnum)finger.templateFormat;

                BS2Fingerprint fp = Util.AllocateStructure<BS2Fingerprint>();

                // i counts successful captures, is passed to each scan as its index argument, and
                // advances only on success.
                for (uint i = 0; i < NUMBER_OF_SCANS;)
                {
                    this.LogMessage("Trying to scan finger.");
                    result = (BS2ErrorCode)API.BS2_ScanFingerprint(this._sdkContext, this.deviceID, ref fp, i, 40, (byte)dataType, cbFingerOnReadyToScan);
                    if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        // Low-quality capture or extraction is only logged, and the same index is
                        // scanned again.
                        if (result == BS2ErrorCode.BS_SDK_ERROR_EXTRACTION_LOW_QUALITY || result == BS2ErrorCode.BS_SDK_ERROR_CAPTURE_LOW_QUALITY)
                        {
                            this.LogMessage("Bad fingerprint quality. Try again");
                        }
                        else
                        {
                            this.LogMessage("Got error, " + result);
                            _templateFinal = new byte[0];
                            return _templateFinal;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }

                result = (BS2ErrorCode)API.BS2_VerifyFingerprint(this._sdkContext, this.deviceID, ref fp);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    this.LogMessage("Error getting fingerprint");
                    _templateFinal = new byte[0];
                    return _templateFinal;
                }

                // _templateFinal refers to fp's data array itself; no copy is made.
                _templateFinal = fp.data;

                return _templateFinal;

            }
            catch (Exception ex)
            {
                this.LogMessage("Suprema Biolite:  StartEnroll  ", ex);
                this._lastError = LastError.StartEnroll;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return null;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("SetEnrollData: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            return false;
        }

        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            return false;

        }

        /// <summary>
        /// Reboots the device. It returns true only for BS_SDK_SUCCESS; an error code is logged but
        /// not raised as an error event, unlike Restart(string).
        /// </summary>
        public override bool Restart()
        {

            try
            {
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_RebootDevice(this._sdkContext, this.deviceID);
                LogMessage("Restart result: " + result);
                return result == BS2ErrorCode.BS_SDK_SUCCESS;
            }
            catch (Exception ex)
            {
                this.LogMessage("Restart: " + ex.Message, ex);
                this._lastError = LastError.ClearLog;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override void SetCardNumber(int index, uint cardNumber)
        {
        }

        /// <summary>
        /// Returns false without contacting the device.
        /// </summary>
        public override bool RefreshData()
        {
            return false;
        }


        public override bool ReleaseMovimentsOnBuffer()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("ReleaseMovimentsOnBuffer: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("RemoveIDFromHashTable: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool CancelOperation()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("CancelOperation: " + ex.Message, ex);
                this._lastError = LastError.CancelOperation;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool ClearAdministrators()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("ClearAdministrators: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override int GetDeviceInfo(int dwInfo)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("GetDeviceInfo: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return -1;
            }
        }

        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {

            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("SetUserTZ: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }

        }

        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("EnableUser: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }

        }


        /// <summary>
        /// Each call takes the catch path: it records a StartMonitoring error, raises
        /// ErrorConnectingDevice, and then returns the whole log from GetGeneralLogData. Callers
        /// still get every log row along with the error event.
        /// </summary>
        public override DataTable GetNewRecords()
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("GetNewRecords: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return this.GetGeneralLogData(false, DateTime.Now, DateTime.Now);
            }
        }

        /// <summary>
        /// Reboots this connector's device. A non-success code is thrown so the catch records the
        /// error, raises ErrorConnectingDevice and returns false.
        /// </summary>
        public override bool Restart(string idDevice)
        {
            try
            {
                BS2ErrorCode result = (BS2ErrorCode)API.BS2_RebootDevice(this._sdkContext, this.deviceID);
                if (result != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    throw new Exception();
                }
                return true;
            }
            catch (Exception ex)
            {
                this.LogMessage("Restart: " + ex.Message, ex);
                this._lastError = LastError.ClearLog;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("UnlockDoor: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }
        }

        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("SetTimeZone: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }
        }

        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception ex)
            {
                this.LogMessage("SetUserAuthorize: " + ex.Message, ex);
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }
        }

        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.Connection;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// In server mode the check goes to the SupremaServer, whose service is started first if
        /// needed, and is keyed by IP. Otherwise a device-time read is the probe: success means the
        /// device answered, and the time itself is thrown away.
        /// </summary>
        public override bool CheckConnection()
        {
            if (_supremaMode == (int)SupremaMode.ModeServer)
            {
                if (!_supremaServer.startServer)
                {
                    _supremaServer.startService();
                }
                return _supremaServer.checkConnect(_ip);
            }
            else
            {
                UInt32 t = 0;

                BS2ErrorCode result = (BS2ErrorCode)BS2_GetDeviceTime(_sdkContext, deviceID, out t);
                if (result == BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    return true;
                }
                else
                    return false;
            }
        }

        public override string ReadTag()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return "";
            }
        }

        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override string ReadSystemInfo()
        {
            try
            {
                return "";
            }
            catch
            {
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return "";
            }
        }

        public override string ReadConfig()
        {
            try
            {
                return "";
            }
            catch
            {
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return "";
            }
        }

        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                return true;
            }
            catch
            {
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }
        }

        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }
        }

        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return true;
            }
        }

        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            strResult = "";
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.StartMonitoring;
                this._lastErrorString = GetStringFromLastError();
                this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        public override bool SendInbioInformation()
        {
            return true;
        }

        public override string ScreenShot(string path)
        {
            return "";
        }

        public override bool SendTextLedPanel(int window, string text, string color, int font)
        {
            return true;
        }

        public override bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height)
        {
            return true;
        }

        public override bool SendPictureLedPanel(int window, int width, int height, string picture)
        {
            return true;
        }

        /// <summary>
        /// Removes every door on the device; true only for BS_SDK_SUCCESS.
        /// </summary>
        public override bool SupremaRemoveDoor()
        {
            BS2ErrorCode result = (BS2ErrorCode)BS2_RemoveAllDoor(this._sdkContext, this.deviceID);
            return result == BS2ErrorCode.BS_SDK_SUCCESS;
        }

        /// <summary>
        /// Writes one door with ID 1 whose entry and exit devices, relay and button all point at
        /// this device. timeout is used for both the auto-lock and held-open timeouts. Alarms, lock
        /// flags and dual-auth settings are all zeroed. Exceptions from the conversions or copies
        /// below reach the caller.
        /// </summary>
        public override bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType)
        {
            BS2Door door = Util.AllocateStructure<BS2Door>();
            door.doorID = 1;
            byte[] name = System.Text.Encoding.UTF8.GetBytes(doorName);
            // The name field is zero-padded. Array.Copy throws for a UTF-8 name longer than
            // BS2_MAX_DEVICE_NAME_LEN bytes.
            Array.Clear(door.name, 0, BS2Environment.BS2_MAX_DEVICE_NAME_LEN);
            Array.Copy(name, door.name, name.Length);
            door.entryDeviceID = this.deviceID;
            door.exitDeviceID = this.deviceID;
            door.autoLockTimeout = (uint)timeout;
            door.heldOpenTimeout = (uint)timeout;
            door.instantLock = 1;
            door.relay.deviceID = this.deviceID;
            // Going through decimal text, Convert.ToByte throws for values outside 0..255.
            door.relay.port = Convert.ToByte(relay.ToString());
            door.button.deviceID = this.deviceID;
            door.button.port = Convert.ToByte(doorPort.ToString());
            door.button.switchType = Convert.ToByte(doorSwitchType.ToString());
            door.lockFlags = 0;
            door.unlockFlags = 0;
            for (int i = 0; i < BS2Environment.BS2_MAX_DOOR_ALARM; i++)
            {
                door.forcedOpenAlarm[i].type = 0;
            }
            for (int i = 0; i < BS2Environment.BS2_MAX_DOOR_ALARM; i++)
            {
                door.heldOpenAlarm[i].type = 0;
            }
            door.unconditionalLock = 0;
            door.dualAuthDevice = 0;
            door.dualAuthScheduleID = 0;
            door.dualAuthTimeout = 0;
            door.dualAuthApprovalType = 0;
            door.numDualAuthApprovalGroups = 0;

            int size = Marshal.SizeOf(typeof(BS2Door));
            // The struct is marshalled into unmanaged memory for the native call, and that memory
            // is freed once the result is known.
            IntPtr p1 = Marshal.AllocHGlobal(size);

            Marshal.StructureToPtr(door, p1, false);

            BS2ErrorCode result = (BS2ErrorCode)BS2_SetDoor(this._sdkContext, this.deviceID, p1, 1);
            LogMessage("SupremaAddDoor result: " + result);
            Marshal.FreeHGlobal(p1);


            return result == BS2ErrorCode.BS_SDK_SUCCESS;
        }

        /// <summary>
        /// authMode is a ';'-separated list of indexes into authSchedule; each listed entry is set
        /// to 1 and the rest stay zero. Example: "1;3" sets entries 1 and 3. An empty or
        /// non-numeric entry throws FormatException, and an index past the array throws
        /// IndexOutOfRangeException, both to the caller.
        /// </summary>
        public override bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            BS2AuthConfig authConfig = Util.AllocateStructure<BS2AuthConfig>();
            string[] authSchedules = authMode.Split(';');
            foreach (var t in authSchedules)
            {
                uint scheduleId = Convert.ToUInt32(t);
                authConfig.authSchedule[scheduleId] = 1;
            }
            authConfig.useGlobalAPB = 0;
            authConfig.globalAPBFailAction = 0;
            authConfig.usePrivateAuth = 0;
            authConfig.faceDetectionLevel = 0;
            authConfig.useServerMatching = useServerMatching ? Convert.ToByte(1) : Convert.ToByte(0);
            authConfig.useFullAccess = useFullAccess ? Convert.ToByte(1) : Convert.ToByte(0);
            authConfig.matchTimeout = 5; //default
            // authTimeout must fit in a byte, or Convert.ToByte throws OverflowException.
            authConfig.authTimeout = Convert.ToByte(authTimeout);
            authConfig.numOperators = 0;

            BS2ErrorCode result = (BS2ErrorCode)BS2_SetAuthConfig(this._sdkContext, this.deviceID, ref authConfig);
            LogMessage("SupremaAuthConfig result: " + result);
            return result == BS2ErrorCode.BS_SDK_SUCCESS;

        }

        /// <summary>
        /// timezone is given in hours and stored in seconds; values outside -12..12 become 0.
        /// Example: 2 becomes 7200. Each bool becomes a 1 or 0 byte.
        /// </summary>
        public override bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            if (timezone > 12 || timezone < -12)
                timezone = 0;
            BS2SystemConfig systemConfig = Util.AllocateStructure<BS2SystemConfig>();

            systemConfig.timezone = timezone * 60 * 60;
            systemConfig.syncTime = (syncTime ? (byte)1 : (byte)0);
            systemConfig.useInterphone = (useInterphone ? (byte)1 : (byte)0);
            systemConfig.keyEncrypted = (keyEncrypted ? (byte)1 : (byte)0);
            systemConfig.useJobCode = (useJobCode ? (byte)1 : (byte)0);
            systemConfig.useAlphanumericID = (useAlphanumericID ? (byte)1 : (byte)0);
            systemConfig.cameraFrequency = (uint)cameraFrequency;
            systemConfig.secureTamper = (secureTamper ? (byte)1 : (byte)0);
            // All 32 bits of the card-operation mask are set.
            systemConfig.useCardOperationMask = 0xffffffff;

            BS2ErrorCode result = (BS2ErrorCode)BS2_SetSystemConfig(this._sdkContext, this.deviceID, ref systemConfig);
            LogMessage("SupremSystemConfig result: " + result);
            return result == BS2ErrorCode.BS_SDK_SUCCESS;
        }

        /// <summary>
        /// Returns true without contacting the device.
        /// </summary>
        public override bool ClearCountPeople()
        {
            return true;
        }
    }
}

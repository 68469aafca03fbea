/*
 * Abstract base for every device driver. It stores the connection settings given to its
 * constructor and exposes connect, disconnect, connection-error and user-verification events. It
 * also declares the full set of device operations as abstract members that return bool, string,
 * int or DataTable. Derived classes raise events through the protected helpers, record failures in
 * _lastError, and turn them into text with GetStringFromLastError. The SDK context and its init
 * flag are static fields reached through the _sdkContext and _supremaInitSDKv2 properties, so
 * every connection in the process reads and writes the same two values.
 */
using System;
using System.Collections;
using System.Data;

namespace DeviceConnections
{
    /// <summary>
    /// Signature shared by the connect and disconnect events. idDevice is whatever the caller of
    /// ConnectedDevice or DisconnectedDevice passes in, not necessarily this connection's own
    /// _idDevice.
    /// </summary>
    public delegate void DeviceEventHandler(object sender, string idDevice);

    public abstract class DeviceConnection
    {
        //the SDK context is shared by every connection of the process
        private static IntPtr sdkContext = IntPtr.Zero;
        /// <summary>
        /// Like sdkContext, this static flag is shared by all connections: once any instance sets
        /// it through _supremaInitSDKv2, every instance reads the new value. Being private, it
        /// changes only through that property.
        /// </summary>
        private static bool supremaInitSDKv2 = false;

        /// <summary>
        /// This is returned by IdDevice. The event helpers never read it; they forward the idDevice
        /// argument their caller supplies.
        /// </summary>
        protected string _idDevice;
        protected string _name;
        protected string _ip;
        protected int _port;
        protected bool _connected;
        /// <summary>
        /// Until a derived class assigns _lastError, it holds the enum's default,
        /// LastError.Connection (value 0). GetStringFromLastError therefore reports a connection
        /// failure even when no operation has failed yet.
        /// </summary>
        protected LastError _lastError;
        protected string _lastErrorString;
        /// <summary>
        /// Neither type field is set by the constructor, so both keep their default,
        /// SupremaFirmware2, the only member of each enum, until a derived class assigns them.
        /// </summary>
        protected TimeTrackDevicesType _timeTrackDeviceType;
        protected DevicesType _deviceType;
        /// <summary>
        /// This is kept as a raw int. SupremaMode names only ModeServer = 1, so casting any other
        /// value gives an unnamed SupremaMode value.
        /// </summary>
        protected int _supremaMode;
        protected SupremaServer.SupremaServer _supremaServer;

        /// <summary>
        /// Handlers run synchronously on whatever thread calls the raising helper, so a slow
        /// subscriber holds up the driver code that raised the event.
        /// </summary>
        public event DeviceEventHandler OnConnectedDevice;
        public event DeviceEventHandler OnDisconnectedDevice;
        public event EventHandler<DeviceConnErrorEventArgs> OnErrorConnectingDevice;
        public event EventHandler<DeviceConnVerifyEventArgs> OnUserVerify;

        /// <summary>
        /// Stores the identity, address, Suprema mode and server, and the daylight-saving and
        /// real-time settings. The three getter-only properties can be given values only here, so
        /// they are fixed for the object's lifetime.
        /// </summary>
        protected DeviceConnection(string idDevice, string name, string location, uint serialNumber, string ip, int port, int intervalRealTime, int supremaMode, SupremaServer.SupremaServer supremaServer, bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards, bool useGroups, int addHoursInDaylightSavings, int deviceTimeZone, int valueAddInSummerTime, bool timeAndAccessMovementDefinedInDevice, bool exclusiveTaskDevice, int secondsToIgnoreMovementsFromIntegrationDevice, bool realTimeMovs)
        {
            this._idDevice = idDevice;
            this._name = name;
            this._ip = ip;
            this._port = port;
            this._supremaMode = supremaMode;
            this._supremaServer = supremaServer;
            this.AddHoursInDaylightSavings = addHoursInDaylightSavings;
            this.ValueAddInSummerTime = valueAddInSummerTime;
            this.RealTimeMovs = realTimeMovs;
        }

        /// <summary>
        /// This property is backed by a static field. Assigning it from one connection replaces the
        /// context seen by all other connections, so initialization and release must be coordinated
        /// across instances.
        /// </summary>
        protected IntPtr _sdkContext
        {
            get { return sdkContext; }
            set { sdkContext = value; }
        }

        /// <summary>
        /// The same sharing rule as _sdkContext applies: this reads and writes the single static
        /// flag, not per-instance state.
        /// </summary>
        protected bool _supremaInitSDKv2
        {
            get { return supremaInitSDKv2; }
            set { supremaInitSDKv2 = value; }
        }

        /// <summary>
        /// IdDevice is read-only from outside. No code in this class changes _idDevice after the
        /// constructor sets it.
        /// </summary>
        public string IdDevice
        {
            get { return this._idDevice; }
        }

        public bool RealTimeMovs { get; }

        /// <summary>
        /// Both daylight-saving values are plain ints copied from the constructor. This class does
        /// not apply them to any time; derived classes decide how to use them.
        /// </summary>
        public int AddHoursInDaylightSavings { get; }

        public int ValueAddInSummerTime { get; }

        /// <summary>
        /// Writes one console line made of the local time (24-hour clock), the connection name in
        /// brackets, and then the message. For example, a connection named Door1 logging
        /// "connected" prints the timestamp followed by "[Door1] connected".
        /// </summary>
        protected void LogMessage(string message)
        {
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + this._name + "] " + message);
        }

        /// <summary>
        /// Only ex.Message is appended, inside parentheses. The stack trace and inner exceptions
        /// are dropped, and a null ex throws NullReferenceException.
        /// </summary>
        protected void LogMessage(string message, Exception ex)
        {
            this.LogMessage(message + " (" + ex.Message + ")");
        }

        /// <summary>
        /// Every one of the 16 LastError members has a fixed message, so the default branch is
        /// reached only for values outside the enum, and then returns the number as text. For
        /// example, (LastError)99 gives "99".
        /// </summary>
        protected string GetStringFromLastError()
        {
            switch (this._lastError)
            {
                case LastError.Connection: return "Could not connect to the device";
                case LastError.Disconnection: return "Could not disconnect from the device";
                case LastError.EnableDevice: return "Could not enable the device";
                case LastError.ClearLog: return "Could not clear the device's log";
                case LastError.ClearAllData: return "Could not clear the device's data";
                case LastError.SetDeviceTime: return "Could not set the device's time";
                case LastError.SetUserInfo: return "Could not send the user to the device";
                case LastError.GetUserInfo: return "Could not read the user from the device";
                case LastError.GetAllUserInfo: return "Could not read the users from the device";
                case LastError.FirmwareVersion: return "Could not read the device's firmware version";
                case LastError.GetGeneralLogData: return "Could not read the device's log";
                case LastError.StartMonitoring: return "Could not monitor the device";
                case LastError.SetWeekZone: return "Could not set the device's time zones";
                case LastError.ReadCard: return "Could not read a card on the device";
                case LastError.StartEnroll: return "Could not enroll on the device";
                case LastError.CancelOperation: return "Could not cancel the device's operation";
                default: return this._lastError.ToString();
            }
        }

        /// <summary>
        /// Each helper reads the event's handler list once. With no subscribers, the
        /// null-conditional invoke does nothing instead of throwing.
        /// </summary>
        protected void ConnectedDevice(object sender, string idDevice)
        {
            this.OnConnectedDevice?.Invoke(sender, idDevice);
        }

        protected void DisconnectedDevice(object sender, string idDevice)
        {
            this.OnDisconnectedDevice?.Invoke(sender, idDevice);
        }

        /// <summary>
        /// The caller builds the error payload in full; this helper adds no timestamp or text of
        /// its own.
        /// </summary>
        protected void ErrorConnectingDevice(object sender, DeviceConnErrorEventArgs e)
        {
            this.OnErrorConnectingDevice?.Invoke(sender, e);
        }

        protected void UserVerify(object sender, DeviceConnVerifyEventArgs e)
        {
            this.OnUserVerify?.Invoke(sender, e);
        }

        /// <summary>
        /// Every concrete driver must override every member below, including operations its device
        /// lacks, because the base class supplies no default bodies.
        /// </summary>
        public abstract bool InitSDK();
        public abstract bool ConnectEthernet();
        public abstract bool ConnectCOM();
        public abstract bool Disconnect();
        public abstract bool EnableDevice(bool enable);
        public abstract bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool SetDeviceTime(int timeZoneGMT);
        /// <summary>
        /// UInt32 and uint are the same type, so the first two overloads differ only by the extra
        /// scheduleGroup parameter. The third takes the card number as a string and faces as a
        /// DataTable instead of raw bytes.
        /// </summary>
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, UInt32 RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces);
        /// <summary>
        /// The enroll number arrives as an int here, while the user table built in AccessUtils
        /// stores EnrollNumber as a string, so drivers convert when filling rows.
        /// </summary>
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        public abstract DataTable GetAllUserInfo();
        public abstract DataTable GetAllUserInfo(bool getFingerPrint, bool getFaces, bool getPalm);
        public abstract string FirmwareVersion();
        public abstract DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        public abstract bool UnlockDoor(int delay, int doorNumber);
        /// <summary>
        /// Hashtable and ArrayList carry untyped elements, so the element types are agreed only
        /// between caller and driver. A wrong element type fails at run time inside the driver, not
        /// at compile time.
        /// </summary>
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        public abstract bool ReadCard();
        public abstract string ReadCardWithReturn();
        public abstract string ReadFingerPrint();
        public abstract DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SwitchRelay(string idDevice, int doorNumber, bool activate);
        public abstract bool SetAccessPeriodOfTime(System.DateTime startTime1, System.DateTime stopTime1, System.DateTime startTime2, System.DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, string text);
        public abstract string ProductCode();
        public abstract bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber);
        public abstract int GetDeviceStatus(int dwInfo);
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        public abstract bool Restart();
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool RefreshData();
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool CancelOperation();
        public abstract bool ClearAdministrators();
        public abstract int GetDeviceInfo(int dwInfo);
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        public abstract DataTable GetNewRecords();
        /// <summary>
        /// Restart and UnlockDoor each have a second abstract overload that adds an idDevice
        /// parameter, and drivers must implement both forms.
        /// </summary>
        public abstract bool Restart(string idDevice);
        public abstract bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing);
        public abstract bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        public abstract bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId);
        /// <summary>
        /// This is the third SetEnrollData overload; it adds versionFingerPrint to the
        /// byte-template form.
        /// </summary>
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        public abstract bool CheckConnection();
        public abstract string ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        /// <summary>
        /// Because strResult is an out parameter, every implementation must assign it on every
        /// return path, including failures, or it will not compile.
        /// </summary>
        public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
        public abstract bool SendInbioInformation();
        public abstract string ScreenShot(string path);
        public abstract bool SendTextLedPanel(int window, string text, string color, int font);
        public abstract bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height);
        public abstract bool SendPictureLedPanel(int window, int width, int height, string picture);
        public abstract bool SupremaRemoveDoor();
        public abstract bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType);
        public abstract bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout);
        public abstract bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper);
        public abstract bool ClearCountPeople();
    }
}

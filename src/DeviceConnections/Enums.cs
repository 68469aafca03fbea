/*
 * Declares the error codes GetStringFromLastError translates, the device-type tags a connection
 * holds, and the Suprema connection mode.
 */
namespace DeviceConnections
{
    public enum LastError
    {
        Connection,
        Disconnection,
        EnableDevice,
        ClearLog,
        ClearAllData,
        SetDeviceTime,
        SetUserInfo,
        GetUserInfo,
        GetAllUserInfo,
        FirmwareVersion,
        GetGeneralLogData,
        StartMonitoring,
        SetWeekZone,
        ReadCard,
        StartEnroll,
        CancelOperation
    }

    public enum TimeTrackDevicesType
    {
        SupremaFirmware2
    }

    public enum DevicesType
    {
        SupremaFirmware2
    }

    //any other mode connects to the device directly
    public enum SupremaMode
    {
        /// <summary>
        /// ModeServer is pinned to 1, so an unset int or enum value of 0 never means server mode.
        /// </summary>
        ModeServer = 1
    }
}

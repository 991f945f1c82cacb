namespace EVNEBEX.Utility.CF.Win32
{
    /// <summary>
    /// Device events an application can be run at (CeRunAppAtEvent's NOTIFICATION_EVENT_* codes).
    /// None removes the application's registrations.
    /// </summary>
    public enum NotificationEvent
    {
        None = 0,
        TimeChange = 1,
        SyncEnd = 2,
        OnACPower = 3,
        OffACPower = 4,
        NetConnect = 5,
        NetDisconnect = 6,
        DeviceChange = 7,
        IRDiscovered = 8,
        RS232Detected = 9,
        RestoreEnd = 10,
        Wakeup = 11,
        TimeZoneChange = 12,
        MachineNameChange = 13
    }
}

namespace BluetoothWrappers
{
    /// <summary>
    /// State of a service of the remote device, as its link shows it.
    /// </summary>
    public enum ServiceState
    {
        Idle,
        InUse,
        Busy,
        Error,
        Starting,
        Stopping,
        Disabled,
        VDPEnabled
    }
}

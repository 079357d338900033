namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// A device the SDK holds a connection to.
/// </summary>
public abstract class ConnectedDevice : Device
{
    protected ConnectedDevice()
    {
    }

    /// <summary>
    /// The lifecycle is the one the device is created for; a device keeps it itself where it needs it.
    /// </summary>
    protected ConnectedDevice(ILifecycle lifecycle)
    {
    }

    public DateTimeOffset ConnectTime { get; set; }

    public abstract Task<bool> Connect();

    public abstract Task<bool> Disconnect();
}

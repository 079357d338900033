using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// Base of the scanners of each device class: keeps the scan's identifier and filter and leaves
/// the scanning itself to the device class.
/// </summary>
public abstract class DeviceScanner : IDeviceScanner
{
    protected DeviceScanner()
    {
    }

    /// <summary>
    /// The lifecycle is the one the scanner is created for; a scanner keeps it itself where it needs it.
    /// </summary>
    protected DeviceScanner(ILifecycle lifecycle)
    {
    }

    /// <summary>
    /// The identifier of the scan this scanner runs for; events are matched to the scan by it.
    /// </summary>
    public string ScanIdentifier { get; private set; } = string.Empty;

    public ScanFilter ScanFilter { get; private set; } = null!;

    public abstract event EventHandler<AvailableDevice>? DeviceFound;
    public abstract event EventHandler<AvailableDevice>? DeviceLost;
    public abstract event EventHandler<DeviceScanStatus>? StatusChanged;
    public abstract event EventHandler? ScanTerminated;

    public Task<bool> StartScan(string scanIdentifier, ScanFilter filter)
    {
        ScanIdentifier = scanIdentifier;
        ScanFilter = filter;
        return StartScanProcess();
    }

    public Task<bool> StopScan()
    {
        return StopScanProcess();
    }

    protected abstract Task<bool> StartScanProcess();

    protected abstract Task<bool> StopScanProcess();
}

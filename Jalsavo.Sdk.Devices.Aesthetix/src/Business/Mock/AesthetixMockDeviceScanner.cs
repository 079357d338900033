using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Mock;

/// <summary>
/// Scanner that reports one simulated Aesthetix instrument as soon as scanning starts, without
/// starting the kernel.
/// </summary>
public class AesthetixMockDeviceScanner : DeviceScanner
{
    public AesthetixMockDeviceScanner(ILifecycle lifecycle) : base(lifecycle)
    {
    }

    public override event EventHandler<AvailableDevice>? DeviceFound;
    public override event EventHandler<AvailableDevice>? DeviceLost;
    public override event EventHandler<DeviceScanStatus>? StatusChanged;
    public override event EventHandler? ScanTerminated;

    private void UpdateStatus(DeviceScanStatus status)
    {
        StatusChanged?.Invoke(this, status);
    }

    protected override Task<bool> StartScanProcess()
    {
        UpdateStatus(DeviceScanStatus.Running);

        // The serial number the real scanner falls back to when the kernel reports none.
        DeviceFound?.Invoke(this, new AvailableDevice
        {
            Discovered = DateTime.UtcNow,
            DeviceClass = ScanFilter.DeviceClass,
            SerialNumber = "AEX8000000",
        });

        return Task.FromResult(true);
    }

    protected override Task<bool> StopScanProcess()
    {
        UpdateStatus(DeviceScanStatus.Finished);
        ScanTerminated?.Invoke(this, EventArgs.Empty);
        return Task.FromResult(true);
    }
}

/*
 * Simulates device discovery. Starting a scan raises StatusChanged with Running, then a single
 * DeviceFound for an "id-inline" device with serial "12345". Stopping raises StatusChanged with
 * Finished, followed by ScanTerminated.
 */
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.Sdk.Devices.Id.Business.Mock;

public class IdInlineMockDeviceScanner : DeviceScanner
{
    public IdInlineMockDeviceScanner(ILifecycle lifecycle)
    {
    }
    public override event EventHandler<AvailableDevice>? DeviceFound;
    public override event EventHandler<AvailableDevice>? DeviceLost;
    public override event EventHandler<DeviceScanStatus>? StatusChanged;
    public override event EventHandler? ScanTerminated;
    /// <summary>
    /// Raises StatusChanged only when a handler is attached; with none, the status change is
    /// dropped silently.
    /// </summary>
    private void UpdateStatus(DeviceScanStatus status)
    {
        StatusChanged?.Invoke(this, status);
    }

    protected override Task<bool> StartScanProcess()
    {
        UpdateStatus(DeviceScanStatus.Running);

        // Discovered is stamped with the current UTC time on each start, so repeated scans report
        // the same serial with a new timestamp.
        var device = new AvailableDevice()
        {
            Discovered = DateTime.UtcNow,
            DeviceClass = "id-inline",
            SerialNumber = "12345",
        };

        DeviceFound?.Invoke(this, device);

        return Task.FromResult(true);
    }
    protected override Task<bool> StopScanProcess()
    {
        UpdateStatus(DeviceScanStatus.Finished);
        ScanTerminated?.Invoke(this, EventArgs.Empty);
        return Task.FromResult(true);
    }
}

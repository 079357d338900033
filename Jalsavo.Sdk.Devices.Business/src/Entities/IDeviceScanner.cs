/*
 * Scanner contract: StartScan begins a scan under an identifier and filter, and events report
 * found and lost devices, status changes and the end.
 */
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.Sdk.Devices.Business.Entities;

public interface IDeviceScanner
{
    string ScanIdentifier { get; }

    event EventHandler<AvailableDevice>? DeviceFound;
    event EventHandler<AvailableDevice>? DeviceLost;
    event EventHandler<DeviceScanStatus>? StatusChanged;
    event EventHandler? ScanTerminated;

    Task<bool> StartScan(string scanIdentifier, ScanFilter filter);

    Task<bool> StopScan();
}

using System.CodeDom.Compiler;
using Jalsavo.SeltaVex.Events;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Jalsavo.Sdk.Devices.Business.Services.SdkManager.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

[GeneratedCode("AutomaticInterface", "")]
public interface IDevicesScanService
{
    event AsyncEventHandler? Shutdown;

    ServiceSettings ServiceSettings { get; }

    Task InitializeService(ServiceSettings settings);

    void RegisterDeviceScanner<TScanner>(string className) where TScanner : IDeviceScanner;

    Task<ActiveDeviceScan> StartScan(StartScanRequest request);

    Task<ActiveDeviceScan?> StopScan(string identifier);

    ActiveDeviceScan? GetScan(string identifier);

    List<ActiveDeviceScan> GetActiveScans();

    bool ChangeStatus(string identifier, DeviceScanStatus status);

    bool AddFoundDevice(string scanIdentifier, string serialNumber);

    Task<bool> ShutdownService();
}

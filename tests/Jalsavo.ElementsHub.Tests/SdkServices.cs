using Jalsavo.ElementsHub.Base.AppUpdate;
using Jalsavo.ElementsHub.Business.Core;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;

namespace Jalsavo.ElementsHub.Tests;

/// <summary>
/// The device SDK services with the device classes registered as the hub registers them.
/// </summary>
internal sealed class SdkServices
{
    public DevicesService Devices { get; } = new();
    public DevicesScanService Scans { get; }
    public DevicesCommandsService Commands { get; } = new();

    public SdkServices()
    {
        Scans = new DevicesScanService(Devices);
        new AppService(new AppUpdateService(), Scans, Devices).RegisterDeviceClasses();
    }
}

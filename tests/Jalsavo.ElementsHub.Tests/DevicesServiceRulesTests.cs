using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.ElementsHub.Tests;

public class DevicesServiceRulesTests
{
    private readonly DevicesService _devicesService = new();

    [Fact]
    public async Task ScanForAnUnregisteredDeviceClassThrowsE12()
    {
        var scanService = new DevicesScanService(_devicesService);

        var error = await Assert.ThrowsAsync<DeviceConnectException>(() => scanService.StartScan(new StartScanRequest { DeviceClass = "unknown" }));

        Assert.Equal("E12", error.ErrorCode);
        Assert.Null(await scanService.StopScan("unknown"));
    }

    [Fact]
    public async Task ConnectAndDisconnectOfAnUnknownIdThrowE6AndE10()
    {
        Assert.Equal("E6", (await Assert.ThrowsAsync<DeviceConnectException>(() => _devicesService.ConnectDevice("unknown"))).ErrorCode);
        Assert.Equal("E10", (await Assert.ThrowsAsync<DeviceDisconnectException>(() => _devicesService.DisconnectDevice("unknown"))).ErrorCode);
    }
}

using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.ElementsHub.Tests;

public class IdInlineDeviceTests
{
    private readonly DevicesService _devicesService;
    private readonly DevicesScanService _scanService;
    private readonly DevicesCommandsService _commandsService;

    public IdInlineDeviceTests()
    {
        var services = new SdkServices();
        (_devicesService, _scanService, _commandsService) = (services.Devices, services.Scans, services.Commands);
    }

    [Fact]
    public async Task MockIsScannedConnectedMeasuredAndDisconnected()
    {
        var scan = await _scanService.StartScan(new StartScanRequest { DeviceClass = "id-inline-mock" });
        Assert.Equal(["12345"], _scanService.GetScan(scan.Identifier)!.FoundDevices);
        var available = Assert.Single(_devicesService.GetAvailableDevices());
        Assert.Equal("id-inline-mock", available.DeviceClass);

        var device = await _devicesService.ConnectDevice(available.Identifier);
        Assert.Equal(["tare", "measure"], (await device.GetMeasurementTriggers()).Select(t => t.Identifier));
        Assert.Empty(await device.GetCommands());

        var measurement = await _commandsService.ExecuteMeasurement(device, "measure");
        Assert.Equal(11, measurement.Components!.Count);
        Assert.Equal(0.9, (double)measurement.Components.Single(c => c.Name == "haze.id:avg").Data!.Value!);

        Assert.True(await _devicesService.DisconnectDevice(available.Identifier));
        Assert.Equal(scan.Identifier, (await _scanService.StopScan(scan.Identifier))!.Identifier);
        Assert.Empty(_scanService.GetActiveScans());
    }

    [Fact]
    public async Task DeviceFoundAgainByALaterScanStaysOneAvailableDevice()
    {
        var first = await _scanService.StartScan(new StartScanRequest { DeviceClass = "id-inline-mock" });
        await _scanService.StopScan(first.Identifier);
        await _scanService.StartScan(new StartScanRequest { DeviceClass = "id-inline-mock" });

        Assert.Equal("id-inline-mock-12345", Assert.Single(_devicesService.GetAvailableDevices()).Identifier);
    }

    [Fact]
    public async Task CameraIsScannedConnectedTaredAndDisconnected()
    {
        await _scanService.StartScan(new StartScanRequest { DeviceClass = "id-inline" });
        var available = Assert.Single(_devicesService.GetAvailableDevices());

        var device = await _devicesService.ConnectDevice(available.Identifier);
        var tare = await _commandsService.ExecuteMeasurement(device, "tare");

        Assert.Equal(MeasurementTypes.DeviceInformation, tare.Type);
        Assert.True(await _devicesService.DisconnectDevice(available.Identifier));
    }
}

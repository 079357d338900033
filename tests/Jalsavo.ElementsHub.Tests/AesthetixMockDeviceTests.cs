using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.ElementsHub.Tests;

public class AesthetixMockDeviceTests
{
    private readonly DevicesService _devicesService;
    private readonly DevicesScanService _scanService;
    private readonly DevicesCommandsService _commandsService;

    public AesthetixMockDeviceTests()
    {
        var services = new SdkServices();
        (_devicesService, _scanService, _commandsService) = (services.Devices, services.Scans, services.Commands);
    }

    private async Task<ConnectedDevice> ConnectScannedDevice()
    {
        await _scanService.StartScan(new StartScanRequest { DeviceClass = "aesthetix-mock" });
        return await _devicesService.ConnectDevice(Assert.Single(_devicesService.GetAvailableDevices()).Identifier);
    }

    [Fact]
    public async Task MockIsScannedConnectedAndDisconnected()
    {
        var scan = await _scanService.StartScan(new StartScanRequest { DeviceClass = "aesthetix-mock" });
        var available = Assert.Single(_devicesService.GetAvailableDevices());
        Assert.Equal("aesthetix-mock-aex8000000", available.Identifier);

        var device = await _devicesService.ConnectDevice(available.Identifier);
        Assert.Same(device, Assert.Single(_devicesService.GetConnectedDevices()));

        Assert.True(await _devicesService.DisconnectDevice(available.Identifier));
        Assert.Empty(_devicesService.GetConnectedDevices());
        Assert.Equal(DeviceScanStatus.Finished, (await _scanService.StopScan(scan.Identifier))!.Status);
    }

    [Fact]
    public async Task MockPublishesTheTriggersAndCommandsItReads()
    {
        var device = await ConnectScannedDevice();

        var measure = Assert.Single(await device.GetMeasurementTriggers());
        Assert.Equal(["include-attachments", "metricIds"], measure.Parameters.Select(p => p.Key));
        Assert.Equal(["calibrate", "updateCalibrationValues", "linearize"], (await device.GetCommands()).Select(c => c.Identifier));
    }

    [Fact]
    public async Task MeasureWithMetricIdsGivesTheirResultFields()
    {
        var device = await ConnectScannedDevice();

        var result = await _commandsService.ExecuteMeasurement(device, "measure", [new DeviceCommandParameter { Key = "metricIds", Value = new object[] { "gloss", "Haze" } }]);

        Assert.Equal(MeasurementTypes.Container, result.Type);
        Assert.Equal(["gloss", "haze"], result.Components!.Select(c => c.Name));
        var gloss = Assert.Single(result.Components![0].Components!);
        Assert.Equal(("Dbl0006", "glossValue"), (gloss.SourceIdentifier, gloss.Name));
        Assert.IsType<double>(gloss.Data!.Value);
    }

    [Fact]
    public async Task MeasureWithoutMetricIdsThrowsE27()
    {
        var device = await ConnectScannedDevice();

        var error = await Assert.ThrowsAsync<DeviceMeasureException>(() => _commandsService.ExecuteMeasurement(device, "measure"));

        Assert.Equal("E27", error.ErrorCode);
    }

    [Fact]
    public async Task ImageIsABitmap()
    {
        var device = await ConnectScannedDevice();

        var (data, mime) = await _commandsService.GetImage(device, "aspec", 50);

        Assert.Equal("image/bmp", mime);
        Assert.Equal("BM"u8.ToArray(), data[..2]);
    }
}

using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.ElementsHub.Tests;

public class IdInlineDeviceTests
{
    private readonly SdkServices _sdk = new();

    [Fact]
    public async Task MockIsScannedConnectedMeasuredAndDisconnected()
    {
        var scan = await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "id-inline-mock" });
        Assert.Equal(["12345"], _sdk.Scans.GetScan(scan.Identifier)!.FoundDevices);
        var available = Assert.Single(_sdk.Devices.GetAvailableDevices());
        Assert.Equal("id-inline-mock", available.DeviceClass);

        var device = await _sdk.Devices.ConnectDevice(available.Identifier);
        Assert.Equal(["tare", "measure"], (await device.GetMeasurementTriggers()).Select(t => t.Identifier));
        Assert.Empty(await device.GetCommands());

        var measurement = await _sdk.Commands.ExecuteMeasurement(device, "measure");
        Assert.Equal(11, measurement.Components!.Count);
        Assert.Equal(0.9, (double)measurement.Components.Single(c => c.Name == "haze.id:avg").Data!.Value!);

        Assert.True(await _sdk.Devices.DisconnectDevice(available.Identifier));
        Assert.Equal(scan.Identifier, (await _sdk.Scans.StopScan(scan.Identifier))!.Identifier);
        Assert.Empty(_sdk.Scans.GetActiveScans());
    }

    [Fact]
    public async Task DeviceFoundAgainByALaterScanStaysOneAvailableDevice()
    {
        var first = await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "id-inline-mock" });
        await _sdk.Scans.StopScan(first.Identifier);
        await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "id-inline-mock" });

        Assert.Equal("id-inline-mock-12345", Assert.Single(_sdk.Devices.GetAvailableDevices()).Identifier);
    }

    [Fact]
    public async Task CameraIsScannedConnectedTaredAndDisconnected()
    {
        await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "id-inline" });
        var available = Assert.Single(_sdk.Devices.GetAvailableDevices());

        var device = await _sdk.Devices.ConnectDevice(available.Identifier);
        var tare = await _sdk.Commands.ExecuteMeasurement(device, "tare");

        Assert.Equal(MeasurementTypes.DeviceInformation, tare.Type);
        Assert.True(await _sdk.Devices.DisconnectDevice(available.Identifier));
    }
}

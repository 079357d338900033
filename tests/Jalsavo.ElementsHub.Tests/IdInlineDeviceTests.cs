/*
 * Covers the IdInline family. The mock class goes through scan, connect, measure and disconnect,
 * and the camera class goes through tare against the simulated camera. The frame and region
 * helpers of IdInlineProcessing and IdInlineCalculations are called directly. The static
 * RoiTransmittanceMeasurementData must be sized by the test before GatherTransmissionData writes
 * into it.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Id.Business;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.ElementsHub.Tests;

public class IdInlineDeviceTests
{
    private readonly SdkServices _sdk = new();

    [Fact]
    public async Task MockIsScannedConnectedMeasuredAndDisconnected()
    {
        var scan = await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "id-inline-mock" });
        // The scan reports the serial number, while the available device carries the class and an
        // identifier built from class and serial.
        Assert.Equal(["12345"], _sdk.Scans.GetScan(scan.Identifier)!.FoundDevices);
        var available = Assert.Single(_sdk.Devices.GetAvailableDevices());
        Assert.Equal("id-inline-mock", available.DeviceClass);

        var device = await _sdk.Devices.ConnectDevice(available.Identifier);
        // The mock has exactly these two triggers, in this order, and no commands.
        Assert.Equal(["tare", "measure"], (await device.GetMeasurementTriggers()).Select(t => t.Identifier));
        Assert.Empty(await device.GetCommands());

        var measurement = await _sdk.Commands.ExecuteMeasurement(device, "measure");
        Assert.Equal(11, measurement.Components!.Count);
        // Only haze.id:avg is checked by value; the count fixes how many top-level components a
        // mock measurement has.
        Assert.Equal(0.9, (double)measurement.Components.Single(c => c.Name == "haze.id:avg").Data!.Value!);

        Assert.True(await _sdk.Devices.DisconnectDevice(available.Identifier));
        // Stopping returns the stopped scan and removes it from the active list.
        Assert.Equal(scan.Identifier, (await _sdk.Scans.StopScan(scan.Identifier))!.Identifier);
        Assert.Empty(_sdk.Scans.GetActiveScans());
    }

    [Fact]
    public async Task DeviceFoundAgainByALaterScanStaysOneAvailableDevice()
    {
        var first = await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "id-inline-mock" });
        await _sdk.Scans.StopScan(first.Identifier);
        await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "id-inline-mock" });

        // The later scan finds the same serial again, and the device stays a single entry with the
        // same identifier rather than a duplicate.
        Assert.Equal("id-inline-mock-12345", Assert.Single(_sdk.Devices.GetAvailableDevices()).Identifier);
    }

    [Fact]
    public async Task CameraIsScannedConnectedTaredAndDisconnected()
    {
        await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "id-inline" });
        var available = Assert.Single(_sdk.Devices.GetAvailableDevices());

        var device = await _sdk.Devices.ConnectDevice(available.Identifier);
        // Tare returns device information rather than measured values.
        var tare = await _sdk.Commands.ExecuteMeasurement(device, "tare");

        Assert.Equal(MeasurementTypes.DeviceInformation, tare.Type);
        Assert.True(await _sdk.Devices.DisconnectDevice(available.Identifier));
    }

    [Fact]
    public void FramesAreReadAsUnsignedPixelsAndTheMeasurementAreaRowByRow()
    {
        // Pixels are read as 16-bit little-endian unsigned values: bytes FF FF give 65535 rather
        // than -1, and 01 00 give 1.
        Assert.Equal([65535, 1], IdInlineProcessing.Process_the_Image([0xFF, 0xFF, 0x01, 0x00]));

        var width = IdInlineProcessing.CameraWidth;
        var frame = Enumerable.Range(0, width * IdInlineProcessing.CameraHeight).ToArray();
        // MeasurementAreaSizeData reads as x 10, y 20, width 30, height 5, as the expected area
        // below shows. The seven ROI locations are all at the origin.
        var device = new IdtxDevice { TransmissionRoiLocations = [.. Enumerable.Repeat(new[] { 0, 0 }, 7)], MeasurementAreaSizeData = [10, 20, 30, 5] };
        // Room for one frame, and the call with frame index 0 fills that slot.
        IdInlineProcessing.RoiTransmittanceMeasurementData = new int[1][][];

        IdInlineCalculations.GatherTransmissionData(frame, 0, device);

        // Rows 20 to 24, each starting at column 10 and running for 30 pixels. Each frame value
        // equals its own index, so row 20 starts with the value 20 * width + 10.
        var area = Enumerable.Range(20, 5).SelectMany(row => Enumerable.Range(row * width + 10, 30));
        Assert.Equal(area, IdInlineProcessing.RoiTransmittanceMeasurementData[0][6]);
    }

    [Fact]
    public void LinearizationPointNamesTheChangedProperty()
    {
        var point = new LinearizationPoint();
        var changed = new List<string?>();
        point.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // Each setter raises PropertyChanged with its own property name, in the order the
        // properties are set.
        point.AstmValue = "1.5";
        point.RawIdValue = "1.4";

        Assert.Equal([nameof(LinearizationPoint.AstmValue), nameof(LinearizationPoint.RawIdValue)], changed);
    }
}

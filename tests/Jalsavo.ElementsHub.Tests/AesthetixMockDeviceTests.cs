/*
 * Exercises the Aesthetix device family through the SDK services. The mock class is scanned,
 * connected, measured, imaged and disconnected. The real class cannot start its kernel link here,
 * so it is checked for how failed starts are dropped and how the link recovers. Each test gets its
 * own SdkServices, so scans and connections do not carry over between tests. Most tests go through
 * ConnectScannedDevice, which needs the mock scan to list exactly one device before it connects.
 */
using System.Net;
using System.Net.Sockets;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Aesthetix.Business;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.ElementsHub.Tests;

public class AesthetixMockDeviceTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test starts with an empty set of
    /// scans and connected devices.
    /// </summary>
    private readonly SdkServices _sdk = new();

    /// <summary>
    /// Assert.Single fails the test if the mock scan lists zero devices or more than one, so the
    /// connect only runs on a single, known device.
    /// </summary>
    private async Task<ConnectedDevice> ConnectScannedDevice()
    {
        await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "aesthetix-mock" });
        return await _sdk.Devices.ConnectDevice(Assert.Single(_sdk.Devices.GetAvailableDevices()).Identifier);
    }

    [Fact]
    public async Task MockIsScannedConnectedAndDisconnected()
    {
        var scan = await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "aesthetix-mock" });
        var available = Assert.Single(_sdk.Devices.GetAvailableDevices());
        // The identifier is the device class followed by the serial number in lower case. The HTTP
        // tests read the same serial as AEX8000000.
        Assert.Equal("aesthetix-mock-aex8000000", available.Identifier);

        var device = await _sdk.Devices.ConnectDevice(available.Identifier);
        Assert.Same(device, Assert.Single(_sdk.Devices.GetConnectedDevices()));

        // Disconnect returns true and empties the connected list. Stopping the scan afterwards
        // still finds it and marks it Finished, so the scan outlives the connection made from it.
        Assert.True(await _sdk.Devices.DisconnectDevice(available.Identifier));
        Assert.Empty(_sdk.Devices.GetConnectedDevices());
        Assert.Equal(DeviceScanStatus.Finished, (await _sdk.Scans.StopScan(scan.Identifier))!.Status);
    }

    [Fact]
    public async Task MockPublishesTheTriggersAndCommandsItReads()
    {
        var device = await ConnectScannedDevice();

        var measure = Assert.Single(await device.GetMeasurementTriggers());
        // Assert.Equal compares the sequences item by item, so the parameters and commands must
        // come back in exactly this order.
        Assert.Equal(["include-attachments", "metricIds"], measure.Parameters.Select(p => p.Key));
        Assert.Equal(["calibrate", "updateCalibrationValues", "linearize"], (await device.GetCommands()).Select(c => c.Identifier));
    }

    [Fact]
    public async Task MeasureWithMetricIdsGivesTheirResultFields()
    {
        var device = await ConnectScannedDevice();

        // metricIds is passed as an object array. The mixed-case "Haze" comes back as "haze"
        // below, so ids are reported in lower case.
        var result = await _sdk.Commands.ExecuteMeasurement(device, "measure", [new DeviceCommandParameter { Key = "metricIds", Value = new object[] { "gloss", "Haze" } }]);

        Assert.Equal(MeasurementTypes.Container, result.Type);
        Assert.Equal(["gloss", "haze"], result.Components!.Select(c => c.Name));
        // Each requested metric becomes a container holding a single field. For gloss, that field
        // carries the source identifier Dbl0006 and the name glossValue.
        var gloss = Assert.Single(result.Components![0].Components!);
        Assert.Equal(("Dbl0006", "glossValue"), (gloss.SourceIdentifier, gloss.Name));
        Assert.IsType<double>(gloss.Data!.Value);
    }

    [Fact]
    public async Task MeasureWithoutMetricIdsThrowsE27()
    {
        var device = await ConnectScannedDevice();

        // Without metricIds the measure trigger throws a DeviceMeasureException coded E27 instead
        // of returning a result.
        var error = await Assert.ThrowsAsync<DeviceMeasureException>(() => _sdk.Commands.ExecuteMeasurement(device, "measure"));

        Assert.Equal("E27", error.ErrorCode);
    }

    [Fact]
    public async Task ImageIsABitmap()
    {
        var device = await ConnectScannedDevice();

        var (data, mime) = await _sdk.Commands.GetImage(device, "aspec", 50);

        Assert.Equal("image/bmp", mime);
        // A bitmap file starts with the two bytes "BM", so only the header is compared and the
        // pixel data is not checked.
        Assert.Equal("BM"u8.ToArray(), data[..2]);
    }

    [Fact]
    public async Task FailedKernelScanDoesNotBlockTheNextScan()
    {
        // Here the kernel cannot start, so each scan fails and is dropped.
        await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "aesthetix" });
        // The second start with the same class must not be refused. Both failed scans are removed,
        // so none stays active.
        await _sdk.Scans.StartScan(new StartScanRequest { DeviceClass = "aesthetix" });

        Assert.Empty(_sdk.Scans.GetActiveScans());
    }

    [Fact]
    public async Task KernelLinkStartsAfterAFailedStart()
    {
        var kernel = AesthetixKernelCommunications.Instance;
        // Nothing listens on the kernel ports yet, so this first start returns false. The
        // listeners opened next show that the shared Instance can still start after that failure.
        Assert.False(await kernel.StartCommunications());

        var main = new TcpListener(IPAddress.Loopback, kernel.KernelMainPort);
        var image = new TcpListener(IPAddress.Loopback, 45680);
        main.Start();
        image.Start();
        try
        {
            Assert.True(await kernel.StartCommunications());
            // Stops the link so the process-wide Instance is not left running for other tests.
            await kernel.Stop_Communications(false);
        }
        finally
        {
            // The listeners are stopped in finally, so a failing assertion does not leave the
            // ports bound for later tests.
            main.Stop();
            image.Stop();
        }
    }

    [Fact]
    public async Task CalibrationTargetsAreReadUnderTheAdvertisedKeys()
    {
        // The device is built directly, with no scan or connect. The command only has to store the
        // three targets on its KernelCommunications.
        var device = new AesthetixDevice(_sdk.Scans);

        await _sdk.Commands.ExecuteCommand(device, "updateCalibrationValues",
            [new DeviceCommandParameter { Key = "glossCalibrationTarget", Value = 92.5 }, new DeviceCommandParameter { Key = "visualContrastCalibrationTarget", Value = 1.5 }, new DeviceCommandParameter { Key = "heightCalibrationTarget", Value = 0.25 }]);

        // Each key sets one target, and the three values differ, so a key read into the wrong
        // target would fail this comparison.
        Assert.Equal((92.5, 1.5, 0.25), (device.KernelCommunications.GlossCalTarget, device.KernelCommunications.VisualContrastCalTarget, device.KernelCommunications.HeightCalTarget));
    }
}

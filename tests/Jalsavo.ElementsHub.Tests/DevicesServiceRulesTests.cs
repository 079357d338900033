/*
 * Checks the error codes and cleanup rules of the devices and scan services without any real
 * device. It covers unknown device classes, unknown device ids, and a scanner whose start throws.
 * Each test gets its own DevicesService, and any scan service is built on it, so registrations and
 * found devices stay within that test.
 */
using Jalsavo.Sdk.Devices.Business.Entities;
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
        // Stopping a scan that was never created returns null rather than throwing.
        Assert.Null(await scanService.StopScan("unknown"));
    }

    [Fact]
    public async Task ConnectAndDisconnectOfAnUnknownIdThrowE6AndE10()
    {
        // For the same unknown id, connect and disconnect throw different exception types, coded
        // E6 and E10.
        Assert.Equal("E6", (await Assert.ThrowsAsync<DeviceConnectException>(() => _devicesService.ConnectDevice("unknown"))).ErrorCode);
        Assert.Equal("E10", (await Assert.ThrowsAsync<DeviceDisconnectException>(() => _devicesService.DisconnectDevice("unknown"))).ErrorCode);
    }

    [Fact]
    public async Task ScanWhoseStartThrowsIsNotKeptAsActive()
    {
        var scanService = new DevicesScanService(_devicesService);
        // Registers the scanner type under "failing", the device class that StartScan asks for
        // below.
        scanService.RegisterDeviceScanner<FailingScanner>("failing");

        // The scanner's own exception reaches the caller, and the failed scan is not kept among
        // the active ones.
        await Assert.ThrowsAsync<InvalidOperationException>(() => scanService.StartScan(new StartScanRequest { DeviceClass = "failing" }));

        Assert.Empty(scanService.GetActiveScans());
    }

    /// <summary>
    /// A scanner whose start fails.
    /// </summary>
    public class FailingScanner(ILifecycle lifecycle) : DeviceScanner(lifecycle)
    {
        /// <summary>
        /// The event accessors are empty, so any handler the scan service attaches is dropped and
        /// no event is ever raised.
        /// </summary>
        public override event EventHandler<AvailableDevice>? DeviceFound { add { } remove { } }
        public override event EventHandler<AvailableDevice>? DeviceLost { add { } remove { } }
        public override event EventHandler<DeviceScanStatus>? StatusChanged { add { } remove { } }
        public override event EventHandler? ScanTerminated { add { } remove { } }

        /// <summary>
        /// The method is not async, so the exception is thrown at the call itself rather than
        /// stored in a returned task.
        /// </summary>
        protected override Task<bool> StartScanProcess() => throw new InvalidOperationException("No port.");

        protected override Task<bool> StopScanProcess() => Task.FromResult(true);
    }
}

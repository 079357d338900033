using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using AutomaticInterface;
using Jalsavo.SeltaVex.Events;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using Jalsavo.Sdk.Devices.Business.Services.SdkManager.Entities;


namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan;


[GenerateAutomaticInterface]
public class DevicesScanService : IDevicesScanService, ILifecycle
{
    private readonly IDevicesService _devicesService;

    private const int _mockDelay = 1000;

    private ImmutableDictionary<string, ActiveDeviceScan> _activeScans;

    private readonly DevicesScanFactory _devicesScanFactory;


    public DevicesScanService(IDevicesService deviceService)
    {
        _devicesService = deviceService;
        _activeScans = ImmutableDictionary<string, ActiveDeviceScan>.Empty;
        _devicesScanFactory = new DevicesScanFactory();
    }


    public event AsyncEventHandler? Shutdown;

    public ServiceSettings ServiceSettings { get; private set; } = null!;

    public Task InitializeService(ServiceSettings settings)
    {
        ServiceSettings = settings;
        return Task.CompletedTask;
    }

    public void RegisterDeviceScanner<TScanner>(string className)
        where TScanner : IDeviceScanner
    {
        _devicesScanFactory.Register<TScanner>(className);
    }
    /// <summary>
    ///     Starts a device scan.
    /// </summary>
    /// <param name="request">The request to start a scan.</param>
    /// <returns>The monitored scan.</returns>
    /// <exception cref="DeviceScanException">If a scan cannot be started.</exception>
    public async Task<ActiveDeviceScan> StartScan(StartScanRequest request)
    {
        IDeviceScanner scanner = _devicesScanFactory.CreateScanner(request.DeviceClass, this);
        // Handlers are attached and the scan is stored before the scanner starts. Events raised
        // while it starts therefore already resolve to this scan through the scanner's
        // ScanIdentifier.
        RegisterScannerEvents(scanner);

        ActiveDeviceScan newScan = new ActiveDeviceScan
        {
            ScanFilter = new ScanFilter
            {
                DeviceClass = request.DeviceClass,
                SerialNumberFilter = request.SerialNumberFilter,
            },
            Status = DeviceScanStatus.Idle,
            DeviceScanner = scanner,
        };
        _activeScans = _activeScans.Add(newScan.Identifier, newScan);

        bool started;
        try
        {
            // The scanner must adopt this identifier as its ScanIdentifier, or its events will
            // match no scan.
            started = await scanner.StartScan(newScan.Identifier, newScan.ScanFilter);
        }
        catch (Exception)
        {
            // A scan whose start throws is detached and dropped from tracking before the error
            // reaches the caller.
            UnregisterScannerEvents(scanner);
            _activeScans = _activeScans.Remove(newScan.Identifier);
            throw;
        }

        // A scan that did not start is detached and dropped from tracking but still returned to
        // the caller.
        if (started == false)
        {
            UnregisterScannerEvents(scanner);
            _activeScans = _activeScans.Remove(newScan.Identifier);
        }

        return newScan;
    }

    private void RegisterScannerEvents(IDeviceScanner scanner)
    {
        // The ! covers the non-nullable sender in the handlers. Each handler still copes with a
        // null or foreign sender through "as".
        scanner.StatusChanged += ScannerStatusChanged!;
        scanner.DeviceFound += ScannerDeviceFound!;
        scanner.DeviceLost += ScannerDeviceLost!;
        scanner.ScanTerminated += ScannerScanTerminated!;
    }

    private void UnregisterScannerEvents(IDeviceScanner scanner)
    {
        scanner.StatusChanged -= ScannerStatusChanged;
        scanner.DeviceFound -= ScannerDeviceFound;
        scanner.DeviceLost -= ScannerDeviceLost;
        scanner.ScanTerminated -= ScannerScanTerminated;
    }


    /// <summary>
    ///     Stops an already running device scan.
    /// </summary>
    /// <param name="identifier">The scan identifier to stop.</param>
    /// <returns>The stopped device scan.</returns>
    /// <exception cref="DeviceScanException">If a scan cannot be stopped.</exception>
    public async Task<ActiveDeviceScan?> StopScan(string identifier)
    {
        // An unknown identifier returns null rather than throwing.
        ActiveDeviceScan? scan = _activeScans.GetValueOrDefault(identifier);
        if (scan == null)
        {
            return null;
        }

        // Handlers are detached in finally, so they are removed even if StopScan throws. A
        // ScanTerminated raised during StopScan is still handled and removes the scan.
        try
        {
            await scan.DeviceScanner.StopScan();
            return scan;
        }
        finally
        {
            UnregisterScannerEvents(scan.DeviceScanner);
        }
    }


    private void ScannerDeviceFound(object sender, AvailableDevice availableDevice)
    {
        ActiveDeviceScan? scan = GetScanFromScanner(sender as IDeviceScanner);
        if (scan != null)
        {
            // Only the serial number is used. The device class comes from the scan's filter, not
            // from the reported device.
            AddFoundDevice(scan.Identifier, availableDevice.SerialNumber);
        }
    }

    private void ScannerDeviceLost(object sender, AvailableDevice _)
    {
        // Transfer a device lost to the mobile site, ignore it on local event.
        GetScanFromScanner(sender as IDeviceScanner);
    }

    private void ScannerStatusChanged(object sender, DeviceScanStatus status)
    {
        ActiveDeviceScan? scan = GetScanFromScanner(sender as IDeviceScanner);
        if (scan != null)
        {
            // This mutates the stored record in place, so references handed out earlier see the
            // new status.
            scan.Status = status;
        }
    }

    private void ScannerScanTerminated(object sender, EventArgs __)
    {
        ActiveDeviceScan? scan = GetScanFromScanner(sender as IDeviceScanner);
        if (scan != null)
        {
            _activeScans = _activeScans.Remove(scan.Identifier);
        }
    }

    private ActiveDeviceScan? GetScanFromScanner(IDeviceScanner? scanner)
    {
        if (scanner != null)
        {
            // The match relies on the scanner reporting the same identifier it was started with.
            return _activeScans.GetValueOrDefault(scanner.ScanIdentifier);
        }

        return null;
    }


    /// <summary>
    ///     Gets an known and monitored scan.
    /// </summary>
    /// <param name="identifier">The scan identifier.</param>
    /// <returns>The monitored scan.</returns>
    public ActiveDeviceScan? GetScan(string identifier)
    {
        return _activeScans.GetValueOrDefault(identifier);
    }

    /// <summary>
    ///     Gets all known and monitored scans.
    /// </summary>
    /// <returns>All known and monitored scans.</returns>
    public List<ActiveDeviceScan> GetActiveScans()
    {
        return _activeScans.Values.ToList();
    }



    /// <summary>
    ///     Modifies the status of an already running device scan.
    /// </summary>
    /// <param name="identifier">The scan identifier to stop.</param>
    /// <param name="status">The new status of the scan.</param>
    /// <returns>True if the status was changed, otherwise false.</returns>
    public bool ChangeStatus(string identifier, DeviceScanStatus status)
    {
        ActiveDeviceScan? scan = _activeScans.GetValueOrDefault(identifier);
        if (scan == null)
        {
            return false;
        }

        // "with" creates a new record. References handed out earlier, such as the one StartScan
        // returned, keep the old status. Identifier is copied, not regenerated.
        ActiveDeviceScan newScan = scan with
        {
            Status = status
        };
        _activeScans = _activeScans.SetItem(identifier, newScan);

        return true;
    }

    /// <summary>
    /// Adds a found device to the available devices list.
    /// We do not send a notification, as we are inside the SDK, not to a connected device.
    /// </summary>
    /// <param name="scanIdentifier">The scan to correlate the device to, which os used to get the className.</param>
    /// <param name="serialNumber">The serial number of hte device.</param>
    /// <returns>True if found, false otherwise.</returns>
    public bool AddFoundDevice(string scanIdentifier, string serialNumber)
    {
        ActiveDeviceScan? scan = _activeScans.GetValueOrDefault(scanIdentifier);
        if (scan == null)
        {
            return false;
        }

        ActiveDeviceScan newScan = scan with
        {
            FoundDevices = scan.FoundDevices.Add(serialNumber)
        };
        _activeScans = _activeScans.SetItem(scanIdentifier, newScan);

        // The device's class is taken from the scan filter.
        _devicesService.AddAvailableDevice(scan.ScanFilter.DeviceClass, serialNumber);

        return true;
    }

    public async Task<bool> ShutdownService()
    {
        if (Shutdown != null)
        {
            await Shutdown.InvokeAsync(this);
        }

        // Iterates over a snapshot, so changes to _activeScans during StopScan do not affect the
        // loop.
        List<ActiveDeviceScan> scans = GetActiveScans();
        foreach (ActiveDeviceScan scan in scans)
        {
            try
            {
                // Each failure is logged so one failing scanner does not keep the others from
                // being stopped.
                await StopScan(scan.Identifier);
            }
            catch (Exception ex)
            {
                RLog.Error(ex, "Unable to stop scan.");
            }
        }

        // The map is cleared unconditionally, because StopScan itself does not remove entries.
        _activeScans = ImmutableDictionary<string, ActiveDeviceScan>.Empty;
        return true;
    }
}

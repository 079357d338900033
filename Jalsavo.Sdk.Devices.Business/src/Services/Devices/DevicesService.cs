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
using Jalsavo.Sdk.Devices.Business.Services.SdkManager.Entities;


namespace Jalsavo.Sdk.Devices.Business.Services.Devices;


[GenerateAutomaticInterface]
public class DevicesService : IDevicesService, ILifecycle
{
    public event AsyncEventHandler? Shutdown;

    public ServiceSettings ServiceSettings { get; private set; } = null!;


    public Task InitializeService(ServiceSettings settings)
    {
        ServiceSettings = settings;
        return Task.CompletedTask;
    }

    public async Task<bool> ShutdownService()
    {
        // Handlers are awaited before any state is cleared, so they can still look up available
        // devices.
        if (Shutdown != null)
        {
            await Shutdown.InvokeAsync(this);
        }

        // Only the available devices are cleared. Connected devices stay in their map.
        _availableDevices = ImmutableDictionary<string, AvailableDevice>.Empty;
        return true;
    }

    private ImmutableDictionary<string, AvailableDevice> _availableDevices = ImmutableDictionary<string, AvailableDevice>.Empty;
    private ImmutableDictionary<string, ConnectedDevice> _connectedDevices = ImmutableDictionary<string, ConnectedDevice>.Empty;
    private readonly DevicesFactory _devicesFactory = new DevicesFactory();


    #region Available Devices

    public void AddAvailableDevice(string deviceClass, string serialNumber)
    {
        AvailableDevice device = new AvailableDevice
        {
            DeviceClass = deviceClass,
            SerialNumber = serialNumber,
            Discovered = DateTimeOffset.UtcNow
        };
        // A device that a later scan finds again replaces its earlier entry.
        _availableDevices = _availableDevices.SetItem(device.Identifier, device);
    }

    public AvailableDevice? GetAvailableDevice(string identifier)
    {
        return _availableDevices.GetValueOrDefault(identifier);
    }

    public void RemoveAvailableDevice(string identifier)
    {
        _availableDevices = _availableDevices.Remove(identifier);
    }

    public List<AvailableDevice> GetAvailableDevices()
    {
        return _availableDevices.Values.ToList();
    }

    #endregion


    #region Connected Devices

    public ConnectedDevice? GetConnectedDevice(string identifier)
    {
        return _connectedDevices.GetValueOrDefault(identifier);
    }

    public void RemoveConnectedDevice(string identifier)
    {
        _connectedDevices = _connectedDevices.Remove(identifier);
    }
    #endregion


    #region Connections

    public List<ConnectedDevice> GetConnectedDevices()
    {
        return _connectedDevices.Values.ToList();
    }

    #endregion


    public void RegisterDeviceClass<TDevice>(string className)
       where TDevice : ConnectedDevice
    {
        _devicesFactory.Register<TDevice>(className);
    }

    /// <summary>
    ///     Connects to a device, based upon the known identifier. An idendifier is created,
    ///     after the device was found by a scan for found devices.
    /// </summary>
    /// <param name="identifier">The identifier of a "found" device.</param>
    /// <returns>The connected device.</returns>
    /// <exception cref="DeviceConnectException">If the device cannot be connected.</exception>
    public async Task<ConnectedDevice> ConnectDevice(string identifier)
    {
        AvailableDevice? device = GetAvailableDevice(identifier);
        if (device == null)
        {
            throw new DeviceConnectException(DeviceSdkErrorCodes.E6UnableToConnectDeviceNotAvailable,
                "Unable to connect device. Device is not available.");
        }

        // A device that is already connected is returned as it is, so it is not opened twice.
        ConnectedDevice? alreadyConnected = GetConnectedDevice(identifier);
        if (alreadyConnected != null)
        {
            return alreadyConnected;
        }

        // The device is built with this service as its ILifecycle. An unregistered class throws
        // DeviceConnectException here, before anything is stored.
        ConnectedDevice connectedDevice = _devicesFactory.CreateDevice(device.DeviceClass, this);

        // These properties are set before Connect, so they are in place while it runs.
        connectedDevice.Identifier = identifier;
        connectedDevice.DeviceClass = device.DeviceClass;
        connectedDevice.SerialNumber = device.SerialNumber;
        connectedDevice.ConnectTime = DateTimeOffset.UtcNow;
        await connectedDevice.Connect();

        // The device is stored only after Connect completes. If Connect throws, it is not listed
        // as connected and its available entry remains.
        _connectedDevices = _connectedDevices.Add(connectedDevice.Identifier, connectedDevice);
        return connectedDevice;
    }

    /// <summary>
    ///     Disconnects a connected device.
    /// </summary>
    /// <param name="identifier">The device to disconnect from.</param>
    /// <returns>True once the device was disconnected.</returns>
    /// <exception cref="DeviceDisconnectException">If the device is not connected.</exception>
    public async Task<bool> DisconnectDevice(string identifier)
    {
        ConnectedDevice? device = GetConnectedDevice(identifier);
        if (device == null)
        {
            throw new DeviceDisconnectException(DeviceSdkErrorCodes.E10DisconnectCancelledDeviceNotAvailable,
                "Unable to disconnect from device. Device is not available.");
        }
        await device.Disconnect();
        // The device is removed only after Disconnect returns. If Disconnect throws, the device
        // stays listed as connected.
        _connectedDevices = _connectedDevices.Remove(device.Identifier);

        return true;
    }
}

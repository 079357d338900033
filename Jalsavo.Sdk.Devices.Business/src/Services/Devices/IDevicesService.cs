using System.CodeDom.Compiler;
using Jalsavo.SeltaVex.Events;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.SdkManager.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.Devices;

[GeneratedCode("AutomaticInterface", "")]
public interface IDevicesService
{
    event AsyncEventHandler? Shutdown;

    ServiceSettings ServiceSettings { get; }

    Task InitializeService(ServiceSettings settings);

    Task<bool> ShutdownService();

    void AddAvailableDevice(string deviceClass, string serialNumber);

    AvailableDevice? GetAvailableDevice(string identifier);

    void RemoveAvailableDevice(string identifier);

    List<AvailableDevice> GetAvailableDevices();

    ConnectedDevice? GetConnectedDevice(string identifier);

    void RemoveConnectedDevice(string identifier);

    List<ConnectedDevice> GetConnectedDevices();

    void RegisterDeviceClass<TDevice>(string className) where TDevice : ConnectedDevice;

    Task<ConnectedDevice> ConnectDevice(string identifier);

    Task<bool> DisconnectDevice(string identifier);
}

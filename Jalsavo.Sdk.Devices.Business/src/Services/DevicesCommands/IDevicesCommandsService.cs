using System.CodeDom.Compiler;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;

[GeneratedCode("AutomaticInterface", "")]
public interface IDevicesCommandsService
{
    Task ExecuteCommand(Device device, string commandKey, IEnumerable<DeviceCommandParameter>? parameters = null);

    Task<MeasurementComponent> ExecuteMeasurement(Device device, string measurementKey, IEnumerable<DeviceCommandParameter>? parameters = null);

    Task<(byte[] Data, string Mime)> GetImage(Device device, string sourceKey, double? exposureMs);
}

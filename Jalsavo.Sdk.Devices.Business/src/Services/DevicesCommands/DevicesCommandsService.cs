/*
 * Pass-through service: each method hands its command, measurement or image request straight to
 * the given Device and returns that device's task unchanged. It keeps no state and catches no
 * errors.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AutomaticInterface;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Entities;


namespace Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;


[GenerateAutomaticInterface]
public class DevicesCommandsService : IDevicesCommandsService
{
    public Task ExecuteCommand(Device device, string commandKey, IEnumerable<DeviceCommandParameter>? parameters = null)
    {
        return device.ExecuteCommand(commandKey, parameters);
    }

    public Task<MeasurementComponent> ExecuteMeasurement(Device device, string measurementKey,
        IEnumerable<DeviceCommandParameter>? parameters = null)
    {
        return device.ExecuteMeasurement(measurementKey, parameters);
    }

    /// <summary>
    /// The task yields the image bytes with their MIME type, and a null exposureMs is passed on as
    /// is.
    /// </summary>
    public Task<(byte[] Data, string Mime)> GetImage(Device device, string sourceKey, double? exposureMs)
    {
        return device.GetImage(sourceKey, exposureMs);
    }
}

using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// An instrument, known by its class and serial number. Only a connected device answers the
/// calls below; the others throw <see cref="NotSupportedException"/>.
/// </summary>
public abstract class Device
{
    public virtual string Identifier { get; set; } = string.Empty;
    public string DeviceClass { get; set; } = string.Empty;
    public string SerialNumber { get; set; } = string.Empty;

    public virtual Task ExecuteCommand(string commandKey, IEnumerable<DeviceCommandParameter>? parameters = null) =>
        throw new NotSupportedException();

    public virtual Task<MeasurementComponent> ExecuteMeasurement(string measurementKey, IEnumerable<DeviceCommandParameter>? parameters = null) =>
        throw new NotSupportedException();

    public virtual Task<(byte[] imageBytes, string mimeType)> GetImage(string sourceKey, double? exposureTimeMilliseconds) =>
        throw new NotSupportedException();

    public virtual Task<IEnumerable<DeviceCommandDefinition>> GetCommands() =>
        throw new NotSupportedException();

    public virtual Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers() =>
        throw new NotSupportedException();
}

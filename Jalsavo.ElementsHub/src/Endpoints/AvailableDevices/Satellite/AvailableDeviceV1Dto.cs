using Jalsavo.ElementsHub.Business.Entities;

namespace Jalsavo.ElementsHub.Endpoints.AvailableDevices.Satellite;

/// <summary>
/// DTO used to represent an available device
/// </summary>
public record AvailableDeviceV1Dto : DeviceV1Dto
{
    /// <summary>
    /// Discovery timestamp
    /// </summary>
    public string? Discovered { get; init; }
}

using Jalsavo.ElementsHub.Business.Entities;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

/// <summary>
/// Adds only the connect time to the inherited device fields.
/// </summary>
public record ConnectedDeviceV1Dto : DeviceV1Dto
{
    /// <summary>UTC timestamp of when the device was connected.</summary>
    public string? ConnectTime { get; init; }
}

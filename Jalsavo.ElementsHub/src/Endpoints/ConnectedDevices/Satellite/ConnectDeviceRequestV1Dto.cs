using System.ComponentModel.DataAnnotations;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

/// <summary>
/// Request to connect an available device.
/// </summary>
public record ConnectDeviceRequestV1Dto
{
    /// <summary>The identifier of an available device.</summary>
    [Required]
    public required string DeviceIdentifier { get; init; }
}

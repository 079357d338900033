using System.ComponentModel.DataAnnotations;

namespace Jalsavo.ElementsHub.Endpoints.Scan.Satellite;

/// <summary>
/// Request object for starting a device scan.
/// Properties in this object are filters during a device scan.
/// </summary>
public record StartScanRequestV1Dto
{
    /// <summary>
    /// Device class.
    /// </summary>
    [Required]
    public required string DeviceClass { get; init; }
    
    /// <summary>
    /// Serial number. Null if unfiltered.
    /// </summary>
    public string? SerialNumberFilter { get; init; }
}

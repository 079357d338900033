using System.ComponentModel.DataAnnotations;

namespace Jalsavo.ElementsHub.Endpoints.Scan.Satellite;

/// <summary>
/// Device management.
/// </summary>
public record ScanFilterV1Dto
{
    /// <summary>
    /// Device class.
    /// </summary>
    [Required]
    public required string DeviceClass { get; init; }
    
    /// <summary>
    /// Serial number filter. Null if unfiltered.
    /// </summary>
    public string SerialNumberFilter { get; init; }
}

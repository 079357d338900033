using System;
using System.ComponentModel.DataAnnotations;

namespace Jalsavo.ElementsHub.Endpoints.Scan.Satellite;

/// <summary>
/// Device management.
/// </summary>
public record ActiveDeviceScanV1Dto
{
    /// <summary>
    /// The unique identifier of the scan
    /// </summary>
    public required string Identifier { get; init; }
    
    /// <summary>
    /// The scan filter used during the scan
    /// </summary>
    public required ScanFilterV1Dto ScanFilter { get; init; }
    
    /// <summary>
    /// The current status of the scan
    /// </summary>
    public required string Status { get; init; }
    
    /// <summary>
    /// List of serial numbers of devices found during scan
    /// </summary>
    public string[] FoundDevices { get; init; } = Array.Empty<string>();
}

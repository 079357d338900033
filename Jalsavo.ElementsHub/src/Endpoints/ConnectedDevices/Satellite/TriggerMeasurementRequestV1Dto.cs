using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

/// <summary>
/// Device API v1 measurements trigger request
/// </summary>
public record TriggerMeasurementRequestV1Dto
{
    /// <summary>
    /// Measurement key
    /// </summary>
    [Required]
    public required string MeasurementKey { get; init; }

    /// <summary>
    /// Requested container format
    /// </summary>
    [Required]
    public required MeasurementContainerFormats ContainerFormat { get; init; }

    /// <summary>
    /// Parameters
    /// </summary>
    public IEnumerable<DeviceCommandParameterV1Dto>? Parameters { get; init; }
}

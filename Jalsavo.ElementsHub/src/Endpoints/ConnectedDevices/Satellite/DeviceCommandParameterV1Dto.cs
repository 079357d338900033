/*
 * Command argument from a request: Key must be present, and Value can be any object or null.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

public record DeviceCommandParameterV1Dto
{
    [Required]
    public required string Key { get; init; }
    public object? Value { get; init; }
}

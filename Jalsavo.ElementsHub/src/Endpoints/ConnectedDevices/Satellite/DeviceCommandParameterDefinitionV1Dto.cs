/*
 * Describes one parameter a command accepts: Key and Type are required, and Description is
 * optional.
 */
namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

public record DeviceCommandParameterDefinitionV1Dto
{
    public required string Key { get; init; }
    public required string Type { get; init; }
    public string? Description { get; init; }
}

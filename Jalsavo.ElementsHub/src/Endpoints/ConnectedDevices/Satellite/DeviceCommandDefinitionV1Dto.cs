/*
 * Client-facing command definition with a required identifier and title, and Parameters defaulting
 * to an empty list.
 */
namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

public record DeviceCommandDefinitionV1Dto
{
    public required string Identifier { get; init; }
    public required string Title { get; init; }
    public List<DeviceCommandParameterDefinitionV1Dto> Parameters { get; init; } = [];
}

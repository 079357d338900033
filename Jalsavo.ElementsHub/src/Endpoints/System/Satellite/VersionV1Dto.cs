namespace Jalsavo.ElementsHub.Endpoints.System.Satellite;

/// <summary>
/// The version of the hub and of its components.
/// </summary>
public record VersionV1Dto
{
    public required string Version { get; init; }

    public List<string> ComponentVersions { get; init; } = [];
}

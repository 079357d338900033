namespace Jalsavo.Sdk.Devices.Business.Services.SdkManager.Entities;

/// <summary>
/// Where the SDK services keep their data and logs.
/// </summary>
public record ServiceSettings
{
    public string? DataDirectory { get; init; }
    public string? LogDirectory { get; init; }
}

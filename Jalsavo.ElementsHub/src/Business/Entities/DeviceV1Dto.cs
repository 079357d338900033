namespace Jalsavo.ElementsHub.Business.Entities;

/// <summary>
/// The fields every device answer carries.
/// </summary>
public record DeviceV1Dto
{
    /// <summary>The device identifier, in lower case.</summary>
    public string? Identifier { get; init; }

    /// <summary>The device class, e.g. "id-inline".</summary>
    public string? DeviceClass { get; init; }

    /// <summary>The serial number of the instrument.</summary>
    public string? SerialNumber { get; init; }
}

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>Describes a file carried with its bytes.</summary>
public record FileBinaryData : MeasurementData
{
    /// <summary>Gets the type of this class.</summary>
    public override string ClassType => "FileBinary";

    /// <summary>Gets or sets the identifier of the file.</summary>
    public string? FileIdentifier { get; set; }

    /// <summary>Gets or sets the file name.</summary>
    public string? Filename { get; set; }

    /// <summary>Gets or sets the mime type, e.g. image/png.</summary>
    public string? MimeType { get; set; }

    /// <summary>Gets or sets the content of the file.</summary>
    public byte[]? BinaryData { get; set; }
}

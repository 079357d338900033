namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// Options of a RAE JSON export.
/// </summary>
public record RaeJsonExportOptions
{
    /// <summary>The culture the export is written in, e.g. "en-US".</summary>
    public required string Language { get; init; }

    /// <summary>Whether file parts, such as images, are exported with their measurement.</summary>
    public bool IncludeFiles { get; init; }
}

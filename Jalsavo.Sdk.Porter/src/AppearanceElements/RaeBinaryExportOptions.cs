using Jalsavo.Sdk.Porter.Business;

namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// Options of a binary RAE export: the RAE JSON, compressed into a .rae file.
/// </summary>
public record RaeBinaryExportOptions : RaeJsonExportOptions
{
    public ExportCompressionLevel CompressionLevel { get; init; }
}

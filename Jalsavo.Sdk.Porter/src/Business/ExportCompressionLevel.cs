using System.IO.Compression;

namespace Jalsavo.Sdk.Porter.Business;

/// <summary>
/// How hard an export is compressed; each member is the ZIP compression level of its name.
/// </summary>
public enum ExportCompressionLevel
{
    SmallestSize = CompressionLevel.SmallestSize
}

using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Business.CompactMeasurement;

/// <summary>Compact data representation.</summary>
/// <param name="MetricId">The machine readable metric identifier e.g. schema.gwp.</param>
/// <param name="Value">The value of the metric.</param>
public record CompactData(string MetricId, object Value);

/// <summary> Collection of files </summary>
/// <param name="SourceId">The related source Identifier</param>
/// <param name="Files">A list of files</param>
public record FileCollection(string SourceId, List<FileReference> Files);

/// <summary>File reference</summary>
/// <param name="Id">The file identifier</param>
/// <param name="Name">The filename</param>
/// <param name="MimeType">The mime type e.g. image/jpeg</param>
/// <param name="Hash">The value of the hash (sha256)</param>
public record FileReference(string Id, string Name, string MimeType, string Hash);

/// <summary> Describes a compact measurement</summary>
public record CompactMeasurement
{
	/// <summary>Gets or sets the unique identifier of the measurement.</summary>
   [JsonProperty("id")]
   public string? Identifier { get; set; }

	/// <summary> Gets or sets the measurement bundle identifier </summary>
	public string? MeasurementBundleId { get; set; }

	/// <summary> A list of key-value pairs representing the measurement data </summary>
	public List<CompactData> Data { get; set; } = new();

    /// <summary> A list of file collections </summary>
	public List<FileCollection> Files { get; set; } = new();

    /// <summary> Gets the value for the given metric </summary>
    /// <param name="metric">The metric id</param>
    public object? GetDataFor(string metric)
    {
	   // String == compares ordinally and case-sensitively. When a MetricId appears more than
	   // once, only the first entry in list order counts; for example, Data [("a", 1), ("a", 2)]
	   // gives 1 for "a". A metric with no entry yields null.
	   return Data.FirstOrDefault(x => x.MetricId == metric)?.Value;
    }
}

/*
 * Searchable metadata that describes one measurement, linked to it by MeasurementIdentifier. It
 * carries index, naming, project, batch, customer, comment and tag fields, plus free text for
 * searching.
 */
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Jalsavo.DataVault.Entities.Business.Meta;

public interface IMeasurementMeta : IIdentifiable
{
    public string? MeasurementIdentifier { get; set; }
    /// <summary>
    /// This is the only string property on this contract that is not nullable.
    /// </summary>
    public string ModuleIdentifier { get; set; }
    public MeasurementTypes? MeasurementType { get; set; }
    public DateTimeOffset? Timestamp { get; set; }
    public DateTimeOffset? SourceTimestamp { get; set; }
    public int? Index { get; set; }
    public string? Name { get; set; }
    public string? Project { get; set; }
    public string? Batch { get; set; }
    public string? Customer { get; set; }
    public string? Comments { get; set; }
    /// <summary>
    /// Both the array and its individual entries may be null.
    /// </summary>
    public string?[]? Tags { get; set; }
    public string? SearchableText { get; set; }
}

/*
 * Holds the description of a whole measurement apart from its component tree, which
 * MeasurementComponentMetaTuple pairs it with; GenericDtoMapperProfile maps it to and from
 * MeasurementMetaGenericDto.
 */
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Jalsavo.DataVault.Entities.Business.Meta;

/// <summary>Describes a measurement as a whole: what, when, for whom.</summary>
public record MeasurementMeta : Identifiable, IMeasurementMeta
{
    public string? MeasurementIdentifier { get; set; }
    /// <summary>
    /// ModuleIdentifier is the one non-nullable field here, and it starts empty rather than null.
    /// </summary>
    public string ModuleIdentifier { get; set; } = string.Empty;
    public MeasurementTypes? MeasurementType { get; set; }
    public DateTimeOffset? Timestamp { get; set; }
    public DateTimeOffset? SourceTimestamp { get; set; }
    public int? Index { get; set; }
    public string? Name { get; set; }
    public string? Project { get; set; }
    public string? Batch { get; set; }
    public string? Customer { get; set; }
    public string? Comments { get; set; }
    public string?[]? Tags { get; set; }
    public string? SearchableText { get; set; }
}

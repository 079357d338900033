/*
 * Carries MeasurementMeta in JSON under the short keys of its attributes. The reverse map in
 * GenericDtoMapperProfile pairs properties by matching name, so the property names here must stay
 * those of MeasurementMeta, while the JSON keys can differ.
 */
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Business.Meta;

/// <summary>JSON form of <see cref="MeasurementMeta"/>, written under short keys.</summary>
public record MeasurementMetaGenericDto : IdentifiableGenericDto, IMeasurementMeta
{
    [JsonProperty("measId")]
    public string? MeasurementIdentifier { get; set; }
    [JsonProperty("moduleId")]
    public string ModuleIdentifier { get; set; } = string.Empty;
    /// <summary>
    /// Unlike a component's Type, this stays nullable, so a meta may leave the measurement kind
    /// unset.
    /// </summary>
    [JsonProperty("type")]
    public MeasurementTypes? MeasurementType { get; set; }
    [JsonProperty("ts")]
    public DateTimeOffset? Timestamp { get; set; }
    [JsonProperty("srcTs")]
    public DateTimeOffset? SourceTimestamp { get; set; }
    [JsonProperty("idx")]
    public int? Index { get; set; }
    [JsonProperty("name")]
    public string? Name { get; set; }
    [JsonProperty("project")]
    public string? Project { get; set; }
    [JsonProperty("batch")]
    public string? Batch { get; set; }
    [JsonProperty("customer")]
    public string? Customer { get; set; }
    [JsonProperty("comments")]
    public string? Comments { get; set; }
    [JsonProperty("tags")]
    public string?[]? Tags { get; set; }
    [JsonProperty("search")]
    public string? SearchableText { get; set; }
}

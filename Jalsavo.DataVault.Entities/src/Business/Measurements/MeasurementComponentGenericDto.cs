/*
 * Mirrors MeasurementComponent so GenericDtoMapperProfile maps between the two both ways, while
 * Newtonsoft.Json writes each property under the short key in its attribute.
 */
using Jalsavo.DataVault.Entities.Base;
using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>JSON form of <see cref="MeasurementComponent"/>, written under short keys.</summary>
public record MeasurementComponentGenericDto : IdentifiableGenericDto, IMeasurementComponentDto<MeasurementComponentGenericDto>
{
    [JsonProperty("type")]
    public MeasurementTypes Type { get; set; }

    [JsonProperty("name")]
    public string? Name { get; set; }

    [JsonProperty("ts")]
    public DateTimeOffset? Timestamp { get; set; }

    [JsonProperty("srcTs")]
    public DateTimeOffset? SourceTimestamp { get; set; }

    /// <summary>
    /// The mapper's IMeasurementData conversion swaps single-value and file-reference data for
    /// their DTOs, and any other type, such as FileBinaryData, passes through as it is.
    /// </summary>
    [JsonProperty("data")]
    public IMeasurementData? Data { get; set; }

    [JsonProperty("meta")]
    public IMetadata<MeasurementComponentGenericDto>? Metadata { get; set; }

    [JsonProperty("src")]
    public IMeasurementSource? Source { get; set; }

    /// <summary>
    /// Child nodes are DTOs too, so a whole tree serializes under these short keys.
    /// </summary>
    [JsonProperty("comps")]
    public List<MeasurementComponentGenericDto>? Components { get; set; }

    [JsonProperty("srcSig")]
    public string? SourceSignature { get; set; }

    [JsonProperty("sig")]
    public string? Signature { get; set; }
}

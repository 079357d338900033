/*
 * Pairs a measurement's meta with its component tree as DTOs, under the keys "meta" and "comp",
 * and maps to and from MeasurementComponentMetaTuple.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Business.Tuples;

/// <summary>JSON form of <see cref="MeasurementComponentMetaTuple"/>.</summary>
public record MeasurementComponentMetaTupleGenericDto
{
    [JsonProperty("meta")]
    public MeasurementMetaGenericDto? Meta { get; set; }
    [JsonProperty("comp")]
    public MeasurementComponentGenericDto? Component { get; set; }
}

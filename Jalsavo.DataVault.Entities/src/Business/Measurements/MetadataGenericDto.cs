using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>A generic type used to describe the metadata of a subject matter.</summary>
public record MetadataGenericDto<TComponentDto> : IMetadata<TComponentDto> 
   where TComponentDto : IMeasurementComponentDto<TComponentDto> {
   /// <summary>Gets or sets the unit of a subject matter.</summary>
   [JsonProperty("unit")]
   public string? Unit { get; set; }

   /// <summary>Gets or sets the accuracy of the measured value.</summary>
   [JsonProperty("accuracy")]
   public string? Accuracy { get; set; }

   /// <summary>Gets or sets environment data of the subject matter when measuring.</summary>
   [JsonProperty("env")]
   public IMeasurementComponent<TComponentDto>? Environment { get; set; }
}

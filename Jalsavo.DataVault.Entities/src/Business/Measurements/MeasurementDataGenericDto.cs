#nullable enable

using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>JSON form of <see cref="MeasurementData"/>.</summary>
public record MeasurementDataGenericDto : IMeasurementData {
   /// <summary> Copy constructor </summary>
   [SetsRequiredMembers]
   protected MeasurementDataGenericDto(MeasurementDataGenericDto original) {
      ClassType = original.ClassType;
      Version = original.Version;
      Value = original.Value;
   }

   /// <summary> Default constructor </summary>
   public MeasurementDataGenericDto() {
   }

   /// <summary>Gets or sets the type of the data class.</summary>
   [JsonProperty("class")]
   public string ClassType { get; set; } = string.Empty;

   /// <summary>Gets or sets the version of the data class.</summary>
   [JsonProperty("ver")]
   public int Version { get; set; }

   /// <summary>Gets or sets the value.</summary>
   [JsonProperty("value")]
   public dynamic? Value { get; set; }
}

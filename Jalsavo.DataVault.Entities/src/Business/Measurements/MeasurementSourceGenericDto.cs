#nullable enable

using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>A generic class representing a measurement source.</summary>
public record MeasurementSourceGenericDto : IMeasurementSource {
   /// <summary>Gets or sets the unique identifier of the device.</summary>
   [JsonProperty("deviceId")]
   public string? DeviceIdentifier { get; set; }

   /// <summary>Gets or sets the name of the location where the measurement was taken.</summary>
   [JsonProperty("loc")]
   public string? LocationName { get; set; }

   /// <summary>Gets or sets the latitude coordinates of the location.</summary>
   [JsonProperty("lat")]
   public string? Latitude { get; set; }

   /// <summary>Gets or sets the longitude coordinates of the location.</summary>
   [JsonProperty("lon")]
   public string? Longitude { get; set; }
}

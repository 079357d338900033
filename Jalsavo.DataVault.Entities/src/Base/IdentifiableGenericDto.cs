/*
 * Json.NET transfer form of identity data. The properties are written with the short names "id",
 * "ver" and "srcId" to keep payloads small.
 */
using Newtonsoft.Json;
using System;

namespace Jalsavo.DataVault.Entities.Base
{
    public record IdentifiableGenericDto : IIdentifiable
    {
        [JsonProperty("id")]
        public string? Identifier { get; set; }
        [JsonProperty("ver")]
        public int? Version { get; set; }
        [JsonProperty("srcId")]
        public string? SourceIdentifier { get; set; }
    }
}

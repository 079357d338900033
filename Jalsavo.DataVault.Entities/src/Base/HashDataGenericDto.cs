/*
 * Json.NET transfer form of a hash record, written with the short property names "alg" and "hash";
 * both values are required when the object is initialized.
 */
using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Base
{
    public record HashDataGenericDto
    {
        [JsonProperty("alg")]
        public required HashAlgorithms Algorithm { get; init; }
        [JsonProperty("hash")]
        public required string Hash { get; init; }
    }
}

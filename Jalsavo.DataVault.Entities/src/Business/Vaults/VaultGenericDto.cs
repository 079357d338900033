/*
 * JSON form of a vault's owner and name, which GenericDtoMapperProfile maps to and from Vault by
 * property name.
 */
using Jalsavo.DataVault.Entities.Base;
using Newtonsoft.Json;

namespace Jalsavo.DataVault.Entities.Business.Vaults;

/// <summary>JSON form of <see cref="Vault"/>.</summary>
public record VaultGenericDto : IdentifiableGenericDto, IVault
{
    [JsonProperty("owner")]
    public string? Owner { get; set; }
    [JsonProperty("name")]
    public string? Name { get; set; }
}

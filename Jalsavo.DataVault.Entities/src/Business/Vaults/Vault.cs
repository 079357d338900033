using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Vaults;

/// <summary>A store that holds measurements.</summary>
public record Vault : Identifiable, IVault
{
    public string? Owner { get; set; }
    public string? Name { get; set; }
}

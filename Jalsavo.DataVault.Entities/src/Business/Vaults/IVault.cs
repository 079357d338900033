/*
 * Contract for an identifiable vault that has an owner and a name.
 */
using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Vaults;

public interface IVault : IIdentifiable
{
    public string? Owner { get; set; }
    public string? Name { get; set; }
}

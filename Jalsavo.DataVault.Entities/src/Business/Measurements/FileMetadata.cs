using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>Describes a stored file.</summary>
public record FileMetadata : Identifiable;

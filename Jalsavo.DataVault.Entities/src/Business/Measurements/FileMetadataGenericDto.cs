using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>JSON form of <see cref="FileMetadata"/>.</summary>
public record FileMetadataGenericDto : IdentifiableGenericDto;

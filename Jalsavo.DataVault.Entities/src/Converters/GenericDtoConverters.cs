/*
 * Converts between vault and measurement entities and their generic DTOs, in both directions,
 * through one shared AutoMapper mapper. Each ToGenericDto and ToEntity extension method is a
 * single Map call with explicit source and destination types. Which members are copied, and how,
 * is therefore set by GenericDtoMapperProfile plus the settings below. The configuration and
 * mapper are static fields built once per process and used by every call.
 */
using AutoMapper;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;

namespace Jalsavo.DataVault.Entities.Converters;

public static class GenericDtoConverters
{
    /// <summary>
    /// Built by the static initializer; an exception thrown while building it surfaces as a
    /// TypeInitializationException on the first use of any method here.
    /// </summary>
    private static readonly MapperConfiguration _mapperConfiguration = new(config =>
    {
        config.AddProfile<GenericDtoMapperProfile>();
        // With this set, a null source collection maps to a null destination collection instead of
        // an empty one.
        config.AllowNullCollections = true;
    });

	/// <summary>
	/// Must stay declared after _mapperConfiguration, because static field initializers run in
	/// textual order and this one reads that field.
	/// </summary>
	private static readonly IMapper _mapper = _mapperConfiguration.CreateMapper();

    // Vault
    public static VaultGenericDto ToGenericDto(this Vault vault)
    {
        // AutoMapper returns null for a null source object by default, so each of these methods
        // passes null through.
        return _mapper.Map<Vault, VaultGenericDto>(vault);
    }

    public static Vault ToEntity(this VaultGenericDto vaultDto)
    {
        return _mapper.Map<VaultGenericDto, Vault>(vaultDto);
    }

    // Measurement Meta
    public static MeasurementMetaGenericDto ToGenericDto(this MeasurementMeta measurementMeta)
    {
        return _mapper.Map<MeasurementMeta, MeasurementMetaGenericDto>(measurementMeta);
    }

    public static MeasurementMeta ToEntity(this MeasurementMetaGenericDto measurementMetaDto)
    {
        return _mapper.Map<MeasurementMetaGenericDto, MeasurementMeta>(measurementMetaDto);
    }

    // Measurement Data
    public static MeasurementComponentGenericDto ToGenericDto(this MeasurementComponent measurementComponent)
    {
        return _mapper.Map<MeasurementComponent, MeasurementComponentGenericDto>(measurementComponent);
    }

    public static MeasurementComponent ToEntity(this MeasurementComponentGenericDto measurementComponentDto)
    {
        return _mapper.Map<MeasurementComponentGenericDto, MeasurementComponent>(measurementComponentDto);
    }

    // Measurement Tuple
    public static MeasurementComponentMetaTupleGenericDto ToGenericDto(this MeasurementComponentMetaTuple measurementComponentMetaTuple)
    {
        return _mapper.Map<MeasurementComponentMetaTuple, MeasurementComponentMetaTupleGenericDto>(measurementComponentMetaTuple);
    }

    public static MeasurementComponentMetaTuple ToEntity(this MeasurementComponentMetaTupleGenericDto measurementComponentMetaTupleDto)
    {
        return _mapper.Map<MeasurementComponentMetaTupleGenericDto, MeasurementComponentMetaTuple>(measurementComponentMetaTupleDto);
    }

    // Hash Data
    public static HashDataGenericDto ToGenericDto(this HashData hashData)
    {
        return _mapper.Map<HashData, HashDataGenericDto>(hashData);
    }

    public static HashData ToEntity(this HashDataGenericDto dto)
    {
        return _mapper.Map<HashDataGenericDto, HashData>(dto);
    }

    // File Metadata
    public static FileMetadataGenericDto ToGenericDto(this FileMetadata entity)
    {
        return _mapper.Map<FileMetadata, FileMetadataGenericDto>(entity);
    }

    public static FileMetadata ToEntity(this FileMetadataGenericDto dto)
    {
        return _mapper.Map<FileMetadataGenericDto, FileMetadata>(dto);
    }

    // File Reference Data
    public static FileReferenceDataGenericDto ToGenericDto(this FileReferenceData entity)
    {
        return _mapper.Map<FileReferenceData, FileReferenceDataGenericDto>(entity);
    }

    public static FileReferenceData ToEntity(this FileReferenceDataGenericDto dto)
    {
        return _mapper.Map<FileReferenceDataGenericDto, FileReferenceData>(dto);
    }
}

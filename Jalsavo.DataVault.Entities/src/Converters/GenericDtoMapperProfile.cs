using AutoMapper;
using Jalsavo.DataVault.Entities.Base;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Business.Vaults;

namespace Jalsavo.DataVault.Entities.Converters;

/// <summary>
/// Maps each entity to its generic DTO and back, as <see cref="GenericDtoConverters"/> converts them.
/// </summary>
public class GenericDtoMapperProfile : Profile
{
    public GenericDtoMapperProfile()
    {
        CreateMap<Vault, VaultGenericDto>().ReverseMap();
        CreateMap<MeasurementMeta, MeasurementMetaGenericDto>().ReverseMap();
        CreateMap<MeasurementComponent, MeasurementComponentGenericDto>().ReverseMap();
        CreateMap<MeasurementComponentMetaTuple, MeasurementComponentMetaTupleGenericDto>().ReverseMap();
        CreateMap<HashData, HashDataGenericDto>().ReverseMap();
        CreateMap<FileMetadata, FileMetadataGenericDto>().ReverseMap();
        CreateMap<FileReferenceData, FileReferenceDataGenericDto>().ReverseMap();
        CreateMap<SingleMeasurementData, SingleMeasurementDataGenericDto>().ReverseMap();

        // Data is declared by its interface: each concrete type goes to its counterpart, and a
        // type without one (a file with its bytes) is carried over as it is.
        CreateMap<IMeasurementData, IMeasurementData>()
            .ConvertUsing((source, _, context) => source switch
            {
                SingleMeasurementData data => context.Mapper.Map<SingleMeasurementDataGenericDto>(data),
                SingleMeasurementDataGenericDto dto => context.Mapper.Map<SingleMeasurementData>(dto),
                FileReferenceData data => context.Mapper.Map<FileReferenceDataGenericDto>(data),
                FileReferenceDataGenericDto dto => context.Mapper.Map<FileReferenceData>(dto),
                _ => source
            });
    }
}

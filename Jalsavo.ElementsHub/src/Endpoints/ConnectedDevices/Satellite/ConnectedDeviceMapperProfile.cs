/*
 * Registers AutoMapper maps between device business entities and their V1 DTOs. The
 * connected-device map reuses the Device-to-DeviceV1Dto member rules through IncludeBase and adds
 * only ConnectTime. Command definitions map one way, entity to DTO, and their Parameters list is
 * filled through the parameter-definition map declared just after them. Command parameters map
 * both ways, so request DTOs can be turned back into entities. The profile only declares these
 * maps, and AutoMapper must load it into a configuration before any of them can be used.
 */
using AutoMapper;
using Jalsavo.ElementsHub.Business.Entities;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

public class ConnectedDeviceMapperProfile : Profile
{
    public ConnectedDeviceMapperProfile()
    {
        #region ConnectedDevice
        CreateMap<ConnectedDevice, ConnectedDeviceV1Dto>().IncludeBase<Device, DeviceV1Dto>()
            .ForMember(dto => dto.ConnectTime,
            member =>
            {
                // The DTO exposes ConnectTime as a nullable string, so the entity's time is
                // rendered as text by DateTimeHelper.ToUtcString rather than copied as a date
                // value.
                member.MapFrom(entity =>
                    DateTimeHelper.ToUtcString(entity.ConnectTime)
                );
            });
        #endregion ConnectedDevice

        #region DeviceCommandDefinition
        CreateMap<DeviceCommandDefinition, DeviceCommandDefinitionV1Dto>()
            .ForMember(dto => dto.Identifier,
                member =>
                {
                    member.MapFrom(entity => entity.Identifier);
                })
            .ForMember(dto => dto.Title,
                member =>
                {
                    member.MapFrom(entity => entity.Title);
                })
            .ForMember(dto => dto.Parameters,
                member =>
                {
                    // AutoMapper maps this list element by element, using the
                    // DeviceCommandParameterDefinition to DTO map registered below.
                    member.MapFrom(entity => entity.Parameters);
                });
        CreateMap<DeviceCommandParameterDefinition, DeviceCommandParameterDefinitionV1Dto>()
            .ForMember(dto => dto.Key,
                member =>
                {
                    member.MapFrom(entity => entity.Key);
                })
            .ForMember(dto => dto.Type,
                member =>
                {
                    member.MapFrom(entity => entity.Type);
                })
            .ForMember(dto => dto.Description,
                member =>
                {
                    member.MapFrom(entity => entity.Description);
                });
        #endregion DeviceCommandDefinition

        #region DeviceCommandParameter
        CreateMap<DeviceCommandParameter, DeviceCommandParameterV1Dto>()
            .ForMember(dto => dto.Key,
                member =>
                {
                    member.MapFrom(entity => entity.Key);
                })
            .ForMember(dto => dto.Value,
                member =>
                {
                    member.MapFrom(entity => entity.Value);
                });
        // This reverse map lets incoming parameter DTOs become DeviceCommandParameter entities,
        // with Key and Value assigned by name.
        CreateMap<DeviceCommandParameterV1Dto, DeviceCommandParameter>()
            .ForMember(entity => entity.Key,
                member =>
                {
                    member.MapFrom(dto => dto.Key);
                })
            .ForMember(entity => entity.Value,
                member =>
                {
                    member.MapFrom(dto => dto.Value);
                });
        #endregion DeviceCommandParameter
    }
}

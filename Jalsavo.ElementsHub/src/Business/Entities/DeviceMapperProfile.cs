/*
 * Defines the AutoMapper map from Device to DeviceV1Dto, copying the identifier, device class and
 * serial number, which other profiles reuse as a base map.
 */
using AutoMapper;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.ElementsHub.Business.Entities;

/// <summary>
/// Mapper profile for Connected device DTOs
/// </summary>
public class DeviceMapperProfile : Profile
{
    /// <summary>
    /// Constructor
    /// </summary>
    public DeviceMapperProfile()
    {
        // AvailableDeviceMapperProfile includes this map through IncludeBase, so members
        // configured here also apply to available devices.
        CreateMap<Device, DeviceV1Dto>()
            .ForMember(entity => entity.Identifier, member => member.MapFrom(dto => dto.Identifier))
            .ForMember(entity => entity.DeviceClass, member => member.MapFrom(dto => dto.DeviceClass))
            .ForMember(entity => entity.SerialNumber, member => member.MapFrom(dto => dto.SerialNumber));
    }
}

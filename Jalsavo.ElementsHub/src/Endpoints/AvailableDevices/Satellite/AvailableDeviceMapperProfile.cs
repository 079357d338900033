/*
 * Maps AvailableDevice to AvailableDeviceV1Dto. It reuses the Device-to-DeviceV1Dto map for the
 * shared members and adds the discovery time.
 */
using AutoMapper;
using Jalsavo.ElementsHub.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Entities;

namespace Jalsavo.ElementsHub.Endpoints.AvailableDevices.Satellite;

/// <summary>
/// Mapper profile for <see cref="AvailableDeviceV1Dto"/>
/// </summary>
public class AvailableDeviceMapperProfile : Profile
{
    /// <summary>
    /// Constructor
    /// </summary>
    public AvailableDeviceMapperProfile()
    {
        // Discovered is turned into text with the round-trip "O" format, which keeps its full
        // precision.
        CreateMap<AvailableDevice, AvailableDeviceV1Dto>()
            .IncludeBase<Device, DeviceV1Dto>()
            .ForMember(dto => dto.Discovered, member => member.MapFrom(entity => entity.Discovered.ToString("O")));
    }
}

/*
 * Configures AutoMapper conversions for device scans: a V1 start request maps to a
 * StartScanRequest, and an ActiveDeviceScan maps out to its V1 DTO. The scan map relies on the
 * ScanFilter map to convert its nested filter.
 */
using AutoMapper;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;

namespace Jalsavo.ElementsHub.Endpoints.Scan.Satellite;

public class DeviceScanMapperProfile : Profile
{
    public DeviceScanMapperProfile()
    {
        CreateMap<StartScanRequestV1Dto, StartScanRequest>()
            .ForMember(entity => entity.DeviceClass, member => member.MapFrom(dto => dto.DeviceClass))
            .ForMember(entity => entity.SerialNumberFilter, member => member.MapFrom(dto => dto.SerialNumberFilter));

        CreateMap<ScanFilter, ScanFilterV1Dto>()
            .ForMember(entity => entity.DeviceClass, member => member.MapFrom(dto => dto.DeviceClass))
            .ForMember(entity => entity.SerialNumberFilter, member => member.MapFrom(dto => dto.SerialNumberFilter));

        CreateMap<ActiveDeviceScan, ActiveDeviceScanV1Dto>()
            .ForMember(dto => dto.Identifier, member => member.MapFrom(entity => entity.Identifier))
            .ForMember(dto => dto.ScanFilter, member => member.MapFrom(entity => entity.ScanFilter))
            .ForMember(dto => dto.Status, member => member.MapFrom(entity => entity.Status.ToString()))
            .ForMember(dto => dto.FoundDevices, member => member.MapFrom(entity => entity.FoundDevices.ToArray()));
    }
}

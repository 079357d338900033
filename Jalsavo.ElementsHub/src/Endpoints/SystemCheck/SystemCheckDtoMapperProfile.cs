using AutoMapper;

namespace Jalsavo.ElementsHub.Endpoints.SystemCheck;

/// <summary>
/// Mapper profile for system check DTOs; no endpoint maps through it yet.
/// </summary>
public class SystemCheckDtoMapperProfile : Profile;

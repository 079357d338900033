using AutoMapper;

namespace Jalsavo.ElementsHub.Endpoints.Lifecycle.Satellite;

/// <summary>
/// Mapper profile for lifecycle DTOs; no endpoint maps through it yet.
/// </summary>
public class LifecycleMapperProfile : Profile;

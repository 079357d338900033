namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Marks the generic DTO form of a measurement component, so DTO trees only nest DTOs.
/// </summary>
public interface IMeasurementComponentDto<TComponentDto> : IMeasurementComponent<TComponentDto>
    where TComponentDto : IMeasurementComponent<TComponentDto>
{
}

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>JSON form of <see cref="FileReferenceData"/>.</summary>
public record FileReferenceDataGenericDto : MeasurementDataGenericDto;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>Describes the data of the measurement type FileReference.</summary>
public record FileReferenceData : MeasurementData
{
    /// <summary>Gets the type of this class.</summary>
    public override string ClassType => "FileReference";
}

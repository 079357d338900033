namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>Describes the data of the single measurement type MeasurementData.</summary>
public record SingleMeasurementData : MeasurementData {
   /// <summary>Gets the type of this class.</summary>
   /// <remarks>Must be overwritten in derived classes.</remarks>
   public override string ClassType => "SingleMeasurement";
	
   /// <summary>Gets the measurement version of this metadata object.</summary>
   public override int Version => 1;
}

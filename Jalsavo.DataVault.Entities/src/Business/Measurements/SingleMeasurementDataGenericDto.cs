#nullable enable

using System.Diagnostics.CodeAnalysis;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>Describes the data of the single measurement type MeasurementData.</summary>
public record SingleMeasurementDataGenericDto : MeasurementDataGenericDto {
   /// <summary> Copy constructor </summary>
   [SetsRequiredMembers]
   protected SingleMeasurementDataGenericDto(SingleMeasurementDataGenericDto original) : base(original) {
   }

   /// <summary> Default constructor </summary>
   public SingleMeasurementDataGenericDto() {
   }
}

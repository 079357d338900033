namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>A generic type used to describe the metadata of a subject matter.</summary>
public record Metadata<TComponent> : IMetadata<TComponent> where TComponent : IMeasurementComponent<TComponent> {
   /// <summary>Gets or sets the unit of a subject matter.</summary>
   public string? Unit { get; set; }

   /// <summary>Gets or sets the accuracy of the measured value.</summary>
   public string? Accuracy { get; set; }

   /// <summary>Gets or sets environment data of the subject matter when measuring.</summary>
   public IMeasurementComponent<TComponent>? Environment { get; set; }
}

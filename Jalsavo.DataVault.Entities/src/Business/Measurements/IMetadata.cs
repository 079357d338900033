/*
 * Contract for measurement metadata: unit, accuracy, and an optional environment component of the
 * same generic component family.
 */
using System;

namespace Jalsavo.DataVault.Entities.Business.Measurements
{
    public interface IMetadata<TComponent> where TComponent : IMeasurementComponent<TComponent>
    {
        public string? Unit { get; set; }
        public string? Accuracy { get; set; }
        public IMeasurementComponent<TComponent>? Environment { get; set; }
    }
}

/*
 * Self-referencing generic contract for a measurement tree. TComponent is the implementing type
 * itself, so Components and the metadata environment stay typed to that concrete component class.
 */
using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

public interface IMeasurementComponent<TComponent> : IIdentifiable where TComponent : IMeasurementComponent<TComponent>
{
    public MeasurementTypes Type { get; set; }
    public string? Name { get; set; }
    public DateTimeOffset? Timestamp { get; set; }
    public DateTimeOffset? SourceTimestamp { get; set; }
    public IMeasurementData? Data { get; set; }
    public IMetadata<TComponent>? Metadata { get; set; }
    public IMeasurementSource? Source { get; set; }
    /// <summary>
    /// Child components of the same concrete type. Components can nest to any depth.
    /// </summary>
    public List<TComponent>? Components { get; set; }
    public string? SourceSignature { get; set; }
    public string? Signature { get; set; }
}

using Jalsavo.DataVault.Entities.Base;

namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>A node of a measurement tree: a value, a file or a container of further components.</summary>
public record MeasurementComponent : Identifiable, IMeasurementComponent<MeasurementComponent>
{
    /// <summary>Gets or sets the kind of this component.</summary>
    public MeasurementTypes Type { get; set; }

    /// <summary>Gets or sets the name of this component.</summary>
    public string? Name { get; set; }

    /// <summary>Gets or sets when the component was stored.</summary>
    public DateTimeOffset? Timestamp { get; set; }

    /// <summary>Gets or sets when the source measured the component.</summary>
    public DateTimeOffset? SourceTimestamp { get; set; }

    /// <summary>Gets or sets the measured data.</summary>
    public IMeasurementData? Data { get; set; }

    /// <summary>Gets or sets the metadata.</summary>
    public IMetadata<MeasurementComponent>? Metadata { get; set; }

    /// <summary>Gets or sets the source of the measurement.</summary>
    public IMeasurementSource? Source { get; set; }

    /// <summary>Gets or sets the child components.</summary>
    public List<MeasurementComponent>? Components { get; set; }

    /// <summary>Gets or sets the signature given by the source.</summary>
    public string? SourceSignature { get; set; }

    /// <summary>Gets or sets the signature.</summary>
    public string? Signature { get; set; }
}

using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;

namespace Jalsavo.DataVault.Entities.Business.Tuples;

/// <summary>A measurement: its meta together with its component tree.</summary>
public record MeasurementComponentMetaTuple
{
    public MeasurementMeta? Meta { get; set; }
    public MeasurementComponent? Component { get; set; }
}

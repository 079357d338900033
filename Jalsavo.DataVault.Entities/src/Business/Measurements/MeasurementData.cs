namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>Base of the data a measurement component carries.</summary>
public abstract record MeasurementData : IMeasurementData
{
    /// <summary>Gets the type of this class.</summary>
    /// <remarks>Must be overwritten in derived classes.</remarks>
    public virtual string ClassType => "MeasurementData";

    /// <summary>Gets the version of this data object.</summary>
    public virtual int Version => 1;

    /// <summary>Gets or sets the value.</summary>
    public dynamic? Value { get; set; }
}

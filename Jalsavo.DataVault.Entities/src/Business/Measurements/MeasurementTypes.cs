namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Values are implicit, in declaration order. Json.NET writes enums as numbers by default, so
/// reordering changes serialized values: new members go at the end.
/// </summary>
public enum MeasurementTypes
{
    Single,
    Composite,
    Continuous,
    Graph,
    File,
    FileReference,
    Array,
    Component,
    Container,
    DeviceInformation,
    FileBinaryReference,
    Float64,
    ArrayFloat64,
    Gloss,
    List,
    Number,
    NumberArray,
    Result
}

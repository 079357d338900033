namespace Jalsavo.DataVault.Entities.Business.Measurements;

/// <summary>
/// Values are implicit, 0 to 6. Json.NET writes enums as numbers by default, so reordering changes
/// serialized values.
/// </summary>
public enum MeasurementTypes
{
    Single,
    Composite,
    Continuous,
    Graph,
    File,
    FileReference,
    Array
}

/*
 * Contract for a measurement's payload: a read-only class type and version, plus a dynamic value.
 */
namespace Jalsavo.DataVault.Entities.Business.Measurements;

public interface IMeasurementData
{
    public string ClassType { get; }
    public int Version { get; }
    public dynamic? Value { get; set; }
}

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;

/// <summary>
/// The containers a measurement can be returned in: a .rae file or RAE JSON.
/// </summary>
public enum MeasurementContainerFormats
{
    RaeBinary,
    RaeJson
}

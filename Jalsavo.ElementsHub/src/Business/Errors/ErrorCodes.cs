namespace Jalsavo.ElementsHub.Business.Errors;

/// <summary>
/// The codes of the hub's error answers; the number in each name is the code the answer carries.
/// </summary>
public enum ErrorCodes
{
    E1DeviceScanNotFound = 1,
    E3AvailableDeviceNotFound = 3,
    E5ConnectedDeviceNotFound = 5,
    E11DevicePropertyNotFound = 11,
    E15MeasurementTriggerNotFound = 15,
    E16ContainerFormatNotRecognized = 16
}

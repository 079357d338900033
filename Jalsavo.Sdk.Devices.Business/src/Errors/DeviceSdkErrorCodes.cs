namespace Jalsavo.Sdk.Devices.Business.Errors;

/// <summary>
/// The number in each name is the code the error answers carry.
/// </summary>
public enum DeviceSdkErrorCodes
{
    E6UnableToConnectDeviceNotAvailable = 6,
    E7UnableToCreateDeviceClassNotRegistered = 7,
    E10DisconnectCancelledDeviceNotAvailable = 10,
    E12UnableToCreateDeviceScannerClassNotRegistered = 12
}

/*
 * A DeviceException for scan failures, built from an enum code and a message, optionally wrapping
 * the exception that caused it.
 */
namespace Jalsavo.Sdk.Devices.Business.Errors;

public class DeviceScanException : DeviceException
{
    public DeviceScanException(Enum errorCode, string message)
        : base(errorCode, message)
    {
        // Empty
    }

    public DeviceScanException(Enum errorCode, string message, Exception innerException)
        : base(errorCode, message, innerException)
    {
        // Empty
    }
}

/*
 * A DeviceException for disconnect failures, built only from an enum code and a message.
 */
namespace Jalsavo.Sdk.Devices.Business.Errors;

public class DeviceDisconnectException : DeviceException
{
    public DeviceDisconnectException(Enum errorCode, string message)
        : base(errorCode, message)
    {
        // Empty
    }
}

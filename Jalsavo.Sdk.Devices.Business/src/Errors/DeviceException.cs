using Jalsavo.SeltaVex.Helpers;

namespace Jalsavo.Sdk.Devices.Business.Errors;

/// <summary>
/// Base of the device SDK errors. An enum code is kept as the number its name carries, e.g.
/// E6UnableToConnectDeviceNotAvailable gives "E6".
/// </summary>
public class DeviceException : Exception
{
    public string ErrorCode { get; }

    public DeviceException(string errorCode)
    {
        ErrorCode = errorCode;
    }

    public DeviceException(string errorCode, string message)
        : base(message)
    {
        ErrorCode = errorCode;
    }

    public DeviceException(Enum errorCode, string message)
        : this(errorCode.ExtractErrorNumber(), message)
    {
    }

    public DeviceException(string errorCode, string message, Exception innerException)
        : base(message, innerException)
    {
        ErrorCode = errorCode;
    }

    public DeviceException(Enum errorCode, string message, Exception innerException)
        : this(errorCode.ExtractErrorNumber(), message, innerException)
    {
    }
}

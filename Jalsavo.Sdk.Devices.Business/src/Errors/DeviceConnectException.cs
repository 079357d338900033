/*
 * Defines the exception used when a device or a scanner cannot be created or connected. Each
 * constructor only forwards its error code, message and inner exception to DeviceException.
 */
using System;

using Jalsavo.Sdk.Devices.Business.Entities;


namespace Jalsavo.Sdk.Devices.Business.Errors;


public class DeviceConnectException : DeviceException
{
    public DeviceConnectException(string errorCode)
        : base(errorCode)
    {
        // Empty
    }

    public DeviceConnectException(string errorCode, string message)
        : base(errorCode, message)
    {
        // Empty
    }

    /// <summary>
    /// The Enum overloads let callers pass an error code enum member directly, and DeviceException
    /// receives it unchanged.
    /// </summary>
    public DeviceConnectException(Enum errorCode, string message)
        : base(errorCode, message)
    {
        // Empty
    }

    public DeviceConnectException(string errorCode, string message, Exception innerException)
        : base(errorCode, message, innerException)
    {
        // Empty
    }

    public DeviceConnectException(Enum errorCode, string message, Exception innerException)
        : base(errorCode, message, innerException)
    {
        // Empty
    }
}

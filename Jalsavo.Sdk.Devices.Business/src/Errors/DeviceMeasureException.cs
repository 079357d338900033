namespace Jalsavo.Sdk.Devices.Business.Errors;

public class DeviceMeasureException : DeviceException
{
    /// <summary>
    /// Carries no code of its own; ExceptionHelper.ThrowIfNull creates it this way.
    /// </summary>
    public DeviceMeasureException(string message)
        : base("E0", message)
    {
        // Empty
    }

    public DeviceMeasureException(Enum errorCode, string message)
        : base(errorCode, message)
    {
        // Empty
    }
}

namespace Jalsavo.Sdk.Devices.Id.Business
{
    /// <summary>
    /// Error Codes for frame Issues.
    /// </summary>
    public enum ErrorCodes
    {
        /// <summary>
        /// Only this value exists, so it is also the enum's default (zero).
        /// </summary>
        E24UnableToCaptureFrameAfterRetries
    }
}

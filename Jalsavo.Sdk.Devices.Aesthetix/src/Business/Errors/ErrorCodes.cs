namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Errors;

/// <summary>
/// Expected test assessment errors
/// </summary>
public enum ErrorCodes
{
    /// <summary>
    /// A kernel scan is already running. There can only be one in progress at a time
    /// </summary>
    E13UnableToStartMultipleKernelScans,
    /// <summary>
    /// Unable to stop the kernel. This is currently known to occur if the device has been disconnected whilst
    /// executing against it. This can currently be re-trapped but means possibly the device can be removed from the system
    /// or the connection is broken
    /// </summary>
    E14ErrorWhileStoppingTheScan,
    /// <summary>
    /// The directory set for the Halcon app doe not exist
    /// </summary>
    E18HalconDirectoryNotFound,
    /// <summary>
    /// Unable to open the aesthetix.exe file
    /// </summary>
    E19AesthetixExeNotFound,
    /// <summary>
    /// The mock file found is not in the correct format. It should have file extension .mock
    /// </summary>
    E20UnableToFindMockFile,
    /// <summary>
    /// The metric is not recognised and cannot be mapped to the device
    /// </summary>
    E26CannotMapMetricGroupId,
    /// <summary>
    /// The metric group id has not been assigned
    /// </summary>
    E27NoMetricGroupKeySpecified
    
}

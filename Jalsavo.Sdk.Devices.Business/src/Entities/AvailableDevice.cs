namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// A device a scan has found, ready to be connected.
/// </summary>
public class AvailableDevice : Device
{
    /// <summary>
    /// Derived from class and serial number, in lower case, because every endpoint lowercases the
    /// id it looks up: "id-inline-mock" with "12345" gives "id-inline-mock-12345".
    /// </summary>
    public override string Identifier => $"{DeviceClass}-{SerialNumber}".ToLowerInvariant();

    public DateTimeOffset Discovered { get; set; }
}

/*
 * Record naming the device class a scan targets, with an optional serial-number filter.
 */
namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;


public record ScanFilter
{
    public required string DeviceClass { get; init; }
    public string? SerialNumberFilter { get; init; }
}

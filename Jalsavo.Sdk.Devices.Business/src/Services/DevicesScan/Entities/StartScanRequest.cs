/*
 * Input for starting a scan: DeviceClass picks the registered scanner, and both values are copied
 * into the scan's filter.
 */
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;


namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;


public class StartScanRequest
{
    public required string DeviceClass { get; init; }
    public string? SerialNumberFilter{ get; init; }
}

/*
 * Record for one tracked scan, holding its scanner, filter, current status and the serial numbers
 * found so far.
 */
using System;
using System.Collections.Immutable;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;


namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;


public record ActiveDeviceScan
{
    /// <summary>
    /// A `with` copy keeps this get-only value, so updated copies stay under the same dictionary
    /// key.
    /// </summary>
    public string Identifier { get; } = Guid.NewGuid().ToString().Replace("-", "");
    public required IDeviceScanner DeviceScanner { get; init; }
    public required ScanFilter ScanFilter { get; init; }
    public DeviceScanStatus Status { get; set; }
    public ImmutableList<string> FoundDevices { get; init; } = ImmutableList<string>.Empty;
}

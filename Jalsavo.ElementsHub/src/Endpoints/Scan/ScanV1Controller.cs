/*
 * Serves version 1 HTTP endpoints that list, read, start and stop device scans. Each action calls
 * the injected scan service and uses AutoMapper to convert between service entities and V1 DTOs.
 * Read actions look a scan up by id and return a not-found result when the service gives back
 * null. The property action also resolves a property name by reflection on the scan's runtime
 * type. The controller keeps no state between requests beyond its two injected dependencies.
 */
using System.Reflection;
using AutoMapper;
using Microsoft.AspNetCore.Http.Metadata;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.Scan.Satellite;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities;
using StartScanRequest = Jalsavo.Sdk.Devices.Business.Services.DevicesScan.Entities.StartScanRequest;

namespace Jalsavo.ElementsHub.Endpoints.Scan;

[ApiController]
[ApiVersion("1.0")]
[Tags("Scans")]
[Route("v{version:apiVersion}/device-scans")]
public class ScanV1Controller(
    IDevicesScanService deviceScanService,
    IMapper mapper) : ControllerBase
{
    private readonly IDevicesScanService _deviceScanService = deviceScanService;
    private readonly IMapper _mapper = mapper;

    // GET /device-scans
    [HttpGet]
    [Log]
    [ProducesResponseType(typeof(IEnumerable<ActiveDeviceScanV1Dto>), StatusCodes.Status200OK, "application/json")]
    public IEnumerable<ActiveDeviceScanV1Dto> GetScans()
    {
        List<ActiveDeviceScan> scans = _deviceScanService.GetActiveScans();
        // The whole list is mapped in one call, so an empty list from the service becomes an empty
        // JSON array rather than a not-found result.
        var dtos = _mapper.Map<IEnumerable<ActiveDeviceScanV1Dto>>(scans);
        return dtos;
    }

    // GET /device-scans/{scanId}
    [HttpGet("{scanId}")]
    [Log]
    [ProducesResponseType(typeof(ActiveDeviceScanV1Dto), StatusCodes.Status200OK, "application/json")]
    public ActionResult<ActiveDeviceScanV1Dto> GetScan(string scanId)
    {
        ActiveDeviceScan? scan = _deviceScanService.GetScan(scanId);

        // A null scan means the id is unknown; the action returns an error result instead of
        // throwing.
        if (scan == null)
        {
            return new ApiNotFound(ErrorCodes.E1DeviceScanNotFound, 
                $"Device scan \"{scanId}\" not found.");
        }

        ActiveDeviceScanV1Dto dto = _mapper.Map<ActiveDeviceScanV1Dto>(scan);
        return Ok(dto);
    }

    // GET /device-scans/{scanId}/{propertyName}
    [HttpGet("{scanId}/{propertyName}")]
    [Log]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK, "application/json")]
    public ActionResult<object> GetScanProperty(string scanId, string propertyName)
    {
        ActiveDeviceScan? scan = _deviceScanService.GetScan(scanId);

        if (scan == null)
        {
            return new ApiNotFound(ErrorCodes.E1DeviceScanNotFound, 
                $"Device scan \"{scanId}\" not found.");
        }

        // The lookup runs against the scan's runtime type, so properties declared on a derived
        // scan type can also be requested.
        PropertyInfo? propertyInfo = scan.GetType().GetPropertyCaseInsensitive(propertyName);
        if (propertyInfo == null)
        {
            // A missing property reuses the scan-not-found error code, so callers can tell the two
            // cases apart only by the message.
            return new ApiNotFound(ErrorCodes.E1DeviceScanNotFound, 
                $"Device scan property \"{propertyName}\" for scan \"{scanId}\" not found.");
        }

        // The raw value is returned without mapping, so its JSON shape is the entity's own rather
        // than a V1 DTO, and a null value is returned as-is.
        object? propertyValue = propertyInfo.GetValue(scan);

        return Ok(propertyValue);
    }
    
    // POST /device-scans
    [HttpPost]
    [Log]
    [ProducesResponseType(typeof(ActiveDeviceScanV1Dto), StatusCodes.Status200OK, "application/json")]
    public async Task<ActiveDeviceScanV1Dto> StartScan(StartScanRequestV1Dto request)
    {
        // The incoming V1 DTO is mapped to the service's request type before the scan is started.
        StartScanRequest input = _mapper.Map<StartScanRequest>(request);
        ActiveDeviceScan result = await _deviceScanService.StartScan(input);

        ActiveDeviceScanV1Dto response = _mapper.Map<ActiveDeviceScanV1Dto>(result);
        return response;
    }
    
    // DELETE /device-scans/{scanId}
    [HttpDelete("{scanId}")]
    [Log]
    [ProducesResponseType(typeof(ActiveDeviceScanV1Dto), StatusCodes.Status200OK, "application/json")]
    public async Task<ActiveDeviceScanV1Dto> StopScan(string scanId)
    {
        ActiveDeviceScan activeDeviceScan = await _deviceScanService.StopScan(scanId);

        // The scan that the service returns after stopping is mapped, so the response shows the
        // state the service reports.
        ActiveDeviceScanV1Dto result = _mapper.Map<ActiveDeviceScanV1Dto>(activeDeviceScan);
        return result;
    }
    
}

/*
 * Exposes a device's measurement triggers over HTTP and runs one on request. Both actions
 * lower-case the route's device id, look the connected device up through the devices service and
 * answer 404 when it is absent. The GET action maps the device's trigger definitions to DTOs
 * through AutoMapper. The POST action checks the requested key against those same definitions,
 * maps any parameters and executes the measurement through the commands service. It then wraps the
 * result with its source identifier in a tuple, which RaeFileExporter writes as a binary download
 * or a JSON string, as the request's container format chooses.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Porter.Business;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices;

/// <summary>
///     Measurement Triggers
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Route("v{version:apiVersion}/devices/{deviceId}/measurement-triggers")]
[Tags("Measurements")]
public class ConnectedDevicesMeasurementTriggersV1Controller : ControllerBase
{
    #region CONSTRUCTOR

    /// <summary>
    ///     Constructor
    /// </summary>
    /// <param name="deviceService"></param>
    /// <param name="devicesCommandsService"></param>
    /// <param name="mapper"></param>
    public ConnectedDevicesMeasurementTriggersV1Controller(
        IDevicesService deviceService,
        IDevicesCommandsService devicesCommandsService,
        IMapper mapper)
    {
        _deviceService = deviceService;
        _devicesCommandsService = devicesCommandsService;
        _mapper = mapper;
    }

    #endregion

    #region FIELDS

    /// <summary>
    /// Set once by the constructor from injected services and never reassigned afterwards.
    /// </summary>
    private readonly IDevicesService _deviceService;
    private readonly IDevicesCommandsService _devicesCommandsService;
    private readonly IMapper _mapper;

    #endregion

    /// <summary>
    ///     Requests the list of available measurement triggers.
    /// </summary>
    [Log]
    [HttpGet(Order = 1)]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK, "application/json")]
    public async Task<ActionResult<IEnumerable<object>>> GetAvailableMeasurementTriggers(string deviceId)
    {
        // Lookups and error messages use the lower-cased form, so "Dev-A1" is looked up and
        // reported as "dev-a1".
        var id = deviceId.ToLowerInvariant();

        //
        // Look up device matching the given identifier.
        //
        var connectedDevice = _deviceService.GetConnectedDevice(id);
        // A null result means no connected device has that id, so the action stops here with a 404
        // carrying the device-not-found code.
        if (connectedDevice == null)
        {
            return new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound, $"Connected device \"{id}\" not found.");
        }

        //
        // Retrieve device's measurements from device.
        //
        var result = await connectedDevice.GetMeasurementTriggers();

        //
        // Prepare JSON result.
        //
        var triggers = _mapper.Map<IEnumerable<DeviceCommandDefinitionV1Dto>>(result);

        //
        // Returns a 200 status code containing the measurements
        //
        return Ok(triggers);
    }

    /// <summary>
    ///     Performs an immediate one-off measurement on the device and returns the result.
    /// </summary>
    [Log]
    [HttpPost]
    [ProducesResponseType(typeof(byte[]), StatusCodes.Status200OK, "application/octet-stream", "application/json")]
    public async Task<ActionResult<object>> TriggerMeasurement(string deviceId, TriggerMeasurementRequestV1Dto request)
    {
        var id = deviceId.ToLowerInvariant();

        //
        // Look up device matching the given identifier.
        //
        var connectedDevice = _deviceService.GetConnectedDevice(id);
        if (connectedDevice == null)
        {
            return new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound, $"Connected device \"{id}\" not found.");
        }

        //
        // Validate that the measurement trigger exists on the device.
        //
        var triggers = await connectedDevice.GetMeasurementTriggers();
        // String == is an ordinal, case-sensitive comparison, and unlike the device id the key is
        // not lower-cased; if several definitions share the identifier, the first one wins. The
        // found definition serves only as a check, because execution below passes
        // request.MeasurementKey itself.
        var trigger = triggers.FirstOrDefault(definition => definition.Identifier == request.MeasurementKey);
        if (trigger == null)
        {
            return new ApiNotFound(ErrorCodes.E15MeasurementTriggerNotFound,
                $"The measurement trigger \"{request.MeasurementKey}\" was not found in the available triggers of the device \"{id}\".");
        }

        //
        // Map parameters if available.
        //
        var parameters = request.Parameters == null ? null : _mapper.Map<IEnumerable<DeviceCommandParameter>>(request.Parameters);

        //
        // Execute the measurement.
        //
        var measurement = await _devicesCommandsService.ExecuteMeasurement(connectedDevice, request.MeasurementKey, parameters);

        // Create DataVault measurement component tuple.
        var measurementComponentTuple = new MeasurementComponentMetaTuple
        {
            Meta = new MeasurementMeta { SourceIdentifier = measurement.SourceIdentifier },
            Component = measurement
        };

        //
        // Return the result in the requested container format.
        //
        switch (request.ContainerFormat)
        {
            case MeasurementContainerFormats.RaeBinary:
                return await ProcessRaeBinary(measurementComponentTuple);

            case MeasurementContainerFormats.RaeJson:
                return await ProcessRaeJson(measurementComponentTuple);

            // Any other format value gives a 400, but only after the measurement has already been
            // executed on the device.
            default:
                return new ApiBadRequest(ErrorCodes.E16ContainerFormatNotRecognized, $"The container format \"{request.ContainerFormat}\" is not known.");
        }
    }

    /// <summary>
    /// Exports the single tuple, wrapped in a one-element array, as an RAE binary with US English
    /// text, embedded files and the smallest compression; the first value the exporter returns is
    /// discarded.
    /// </summary>
    private async Task<FileContentResult> ProcessRaeBinary(MeasurementComponentMetaTuple tuples)
    {
        RaeBinaryExportOptions exportOptions = new()
        {
            Language = "en-US",
            IncludeFiles = true,
            CompressionLevel = ExportCompressionLevel.SmallestSize
        };

        var raeFileExporter = new RaeFileExporter();

        (var _, byte[] raeFile) = await raeFileExporter.ExportMeasurementsToByteArray(new[] { tuples }, exportOptions);

        // The download name is the current UTC tick count, for example 638000000000000000.rae, and
        // the final true enables HTTP range requests on the byte content.
        return File(raeFile, "application/octet-stream", $"{DateTimeOffset.UtcNow.Ticks}.rae", true);
    }

    /// <summary>
    /// Follows the same export path as the binary variant but produces a JSON string with no
    /// compression setting, returned as application/json content rather than as a file download.
    /// </summary>
    private async Task<ActionResult> ProcessRaeJson(MeasurementComponentMetaTuple tuples)
    {
        RaeJsonExportOptions exportOptions = new()
        {
            Language = "en-US",
            IncludeFiles = true
        };

        var raeFileExporter = new RaeFileExporter();

        (var _, string raeJson) = await raeFileExporter.ExportMeasurementsToJsonString(new[] { tuples }, exportOptions);

        return Content(raeJson, "application/json");
    }
}

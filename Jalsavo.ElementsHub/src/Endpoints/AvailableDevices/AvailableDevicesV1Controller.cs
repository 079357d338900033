using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.AvailableDevices.Satellite;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.SeltaVex.Helpers;
using AutoMapper;
using Microsoft.Extensions.Options;

namespace Jalsavo.ElementsHub.Endpoints.AvailableDevices;

/// <summary>
/// The version in the route comes from ApiVersion, so these actions answer under
/// "v1/available-devices".
/// </summary>
[ApiController]
[ApiVersion("1.0")]
[Tags("AvailableDevices")]
[Route("v{version:apiVersion}/available-devices")]
public class AvailableDevicesV1Controller : ControllerBase
{
    private IDevicesService deviceService;
    private IMapper mapper;

    public AvailableDevicesV1Controller(IDevicesService deviceService, IMapper mapper)
    {
        this.deviceService = deviceService;
        this.mapper = mapper;
    }

    /// <summary>
    /// Gets the list of available devices.
    /// </summary>
    /// <returns>The available devices.</returns>
    /// <response code="200">A list of available devices.</response>
    [Log]
    [HttpGet]
    [ProducesResponseType(typeof(IEnumerable<AvailableDeviceV1Dto>), StatusCodes.Status200OK, "application/json")]
    public IEnumerable<AvailableDeviceV1Dto> GetAvailableDevices()
    {
        var availableDevices = deviceService.GetAvailableDevices();
        return mapper.Map<IEnumerable<AvailableDeviceV1Dto>>(availableDevices);
    }

    /// <summary>
    /// Gets details of an available device.
    /// </summary>
    /// <param name="deviceId" example="RP5000-0-0">Examples: RP5000-0-0, falcon1-0-0, Okyst-0-0.</param>
    /// <returns>The details of the available device.</returns>
    /// <response code="200">The details of the available device were successfully retrieved.</response>
    [Log]
    [HttpGet("{deviceId}")]
    [ProducesResponseType(typeof(AvailableDeviceV1Dto), StatusCodes.Status200OK, "application/json")]
    public ActionResult<AvailableDeviceV1Dto> GetAvailableDevice(string deviceId)
    {
        // Ids are looked up lowercased, so "RP5000-0-0" and "rp5000-0-0" find the same device; the
        // error message echoes the lowercased id, not the caller's spelling.
        var id = deviceId.ToLowerInvariant();
        var device = deviceService.GetAvailableDevice(id);
        if (device == null)
            return new ApiNotFound(ErrorCodes.E3AvailableDeviceNotFound, $"Available device \"{id}\" not found.");
        var dto = mapper.Map<AvailableDeviceV1Dto>(device);
        return Ok(dto);
    }

    /// <summary>
    /// Gets a property of an available device.
    /// </summary>
    /// <param name="deviceId" example="RP5000-0-0">Examples: RP5000-0-0, falcon1-0-0, Okyst-0-0.</param>
    /// <param name="propertyName" example="Location">Examples: Location, Name.</param>
    /// <returns>The value of the property of the available device.</returns>
    /// <response code="200">The property of the available device was successfully retrieved.</response>
    [Log]
    [HttpGet("{deviceId}/{propertyName}")]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK, "application/json")]
    public ActionResult<object> GetDeviceProperty(string deviceId, string propertyName)
    {
        // Lowercased like the single-device lookup so both routes accept the same ids.
        var id = deviceId.ToLowerInvariant();
        var device = deviceService.GetAvailableDevice(id);
        if (device == null)
            return new ApiNotFound(ErrorCodes.E3AvailableDeviceNotFound, $"Available device \"{id}\" not found.");

        // Reflection on the device's runtime type, so any public property of the concrete device
        // class is readable, not only those on the DTO. The name is matched ignoring case, so
        // "location" and "Location" both resolve.
        var prop = device.GetType().GetPropertyCaseInsensitive(propertyName);
        if (prop == null)
            return new ApiNotFound(ErrorCodes.E11DevicePropertyNotFound, $"Device property \"{propertyName}\" for device \"{id}\" not found.");

        // The raw property value is returned as object and serialized as-is, without AutoMapper,
        // so its JSON shape follows the device type.
        var value = prop.GetValue(device);
        return Ok(value);
    }
}

/*
 * Exposes the connected-device service over a versioned HTTP route for listing devices, fetching
 * one, reading one property, connecting and disconnecting. Each action that takes a device
 * identifier lowercases it invariantly before calling the service. Entities returned by the
 * service are turned into DTOs by the injected AutoMapper instance. A missing device or property
 * becomes an ApiNotFound result, and a DeviceException raised while disconnecting becomes an
 * ApiBadRequest result; both carry an error code.
 */
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;
using Jalsavo.SeltaVex.Helpers;

using ConnectedDevice = Jalsavo.Sdk.Devices.Business.Entities.ConnectedDevice;
using IDevicesService = Jalsavo.Sdk.Devices.Business.Services.Devices.IDevicesService;
using DeviceException = Jalsavo.Sdk.Devices.Business.Errors.DeviceException;

namespace Jalsavo.ElementsHub.Endpoints.ConnectedDevices;

[ApiController]
[ApiVersion("1.0")]
[Tags("ConnectedDevices")]
[Route("v{version:apiVersion}/devices")]
public class ConnectedDevicesV1Controller : ControllerBase
{
    // # Attributes

    private IDevicesService deviceService;
    private IMapper mapper;

    // # Constructor 

    public ConnectedDevicesV1Controller(IDevicesService deviceService, IMapper mapper)
    {
        this.deviceService = deviceService;
        this.mapper = mapper;
    }

    // # Methods: Public

    // GET v1/devices
    [HttpGet]
    [ProducesResponseType(typeof(IEnumerable<ConnectedDeviceV1Dto>),StatusCodes.Status200OK,"application/json")]
    [Log]
    public IEnumerable<ConnectedDeviceV1Dto> GetConnectedDevices()
    {
        // The service's list is mapped as a whole, so an empty list yields an empty JSON array
        // with status 200.
        List<ConnectedDevice> connectedDevices = deviceService.GetConnectedDevices();
        var connectedDeviceDtos = mapper.Map<IEnumerable<ConnectedDeviceV1Dto>>(connectedDevices);
        return connectedDeviceDtos;
    }

    // GET v1/devices/{deviceId}
    [HttpGet("{deviceId}")]
    [ProducesResponseType(typeof(ConnectedDeviceV1Dto), StatusCodes.Status200OK, "application/json")]
    [Log]
    public ActionResult<ConnectedDeviceV1Dto> GetConnectedDevice(string deviceId)
    {
        // A request for "ABC" reaches the service as "abc", and the not-found message echoes the
        // lowercased form rather than the caller's text.
        string deviceIdLower = deviceId.ToLowerInvariant();
        ConnectedDevice? connectedDevice = deviceService.GetConnectedDevice(deviceIdLower);
        
        if (connectedDevice == null)
            return new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound, $"Connected device \"{deviceIdLower}\" not found.");

        var connectedDeviceDto = mapper.Map<ConnectedDeviceV1Dto>(connectedDevice);
        return Ok(connectedDeviceDto);
    }

    // GET v1/devices/{deviceId}/{propertyName}
    [HttpGet("{deviceId}/{propertyName}", Order= 999)]
    [ProducesResponseType(typeof(object), StatusCodes.Status200OK, "application/json")]
    [Log]
    public ActionResult<object> GetConnectedDeviceProperty(string deviceId, string propertyName)
    {
        string deviceIdLower = deviceId.ToLowerInvariant();

        ConnectedDevice? device = deviceService.GetConnectedDevice(deviceIdLower);

        if (device == null)
            return new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound, $"Connected device \"{deviceIdLower}\" not found.");

        // The property is looked up on the entity's runtime type, not on the DTO, so the value
        // returned below is unmapped.
        var propInfo = PropertyHelpers.GetPropertyCaseInsensitive(device.GetType(), propertyName);
        // An unknown property name gets its own error code, distinct from the code for an unknown
        // device.
        if (propInfo == null)
            return new ApiNotFound(ErrorCodes.E11DevicePropertyNotFound, $"Device property \"{propertyName}\" for device \"{deviceIdLower}\" not found.");

        var value = propInfo.GetValue(device);
        return Ok(value);
    }

    // POST v1/devices
    [HttpPost]
    [ProducesResponseType(typeof(ConnectedDeviceV1Dto), StatusCodes.Status200OK,"application/json")]
    [Log]
    public async Task<ActionResult<ConnectedDeviceV1Dto>> ConnectDevice(ConnectDeviceRequestV1Dto request)
    {
        // This action has no try/catch, so any exception from the service propagates out of the
        // action, unlike DisconnectDevice.
        string deviceIdLower = request.DeviceIdentifier.ToLowerInvariant();
        var device = await deviceService.ConnectDevice(deviceIdLower);
        var deviceDto = mapper.Map<ConnectedDeviceV1Dto>(device);
        return deviceDto;
    }

    // DELETE v1/devices/{deviceId}
    [HttpDelete("{deviceId}")]
    [ProducesResponseType(typeof(bool), StatusCodes.Status200OK, "application/json")]
    [ProducesResponseType(typeof(object), StatusCodes.Status400BadRequest, "application/json")]
    [Log]
    public async Task<ActionResult<bool>> DisconnectDevice(string deviceId)
    {
        try
        {
            var isDisconnected = await deviceService.DisconnectDevice(deviceId.ToLowerInvariant());
            return Ok(isDisconnected);
        }
        catch (DeviceException exc)
        {
            // Only DeviceException is translated, into a 400 response with the exception's own
            // error code and message; other exceptions propagate.
            return new ApiBadRequest(exc.ErrorCode, exc.Message);
        }
    }
}

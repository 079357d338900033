/*
 * Maps device class names to ConnectedDevice subtypes and builds instances by reflection, handing
 * the lifecycle owner to the constructor. A name must be registered before CreateDevice can use
 * it.
 */
using System;
using System.Collections.Immutable;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;


namespace Jalsavo.Sdk.Devices.Business.Services.Devices;


public class DevicesFactory
{
    private ImmutableDictionary<string, Type> _deviceTypes = ImmutableDictionary<string, Type>.Empty;

    public void Register<TDevice>(string className)
        where TDevice : ConnectedDevice
    {
        // ImmutableDictionary.Add throws ArgumentException if the name is already registered to a
        // different type.
        _deviceTypes = _deviceTypes.Add(className, typeof(TDevice));
    }

    public ConnectedDevice CreateDevice(string className, ILifecycle lifecycle)
    {
        if (_deviceTypes.TryGetValue(className, out Type? type))
        {
            // The type needs a public constructor that accepts the one ILifecycle argument, or
            // Activator.CreateInstance throws.
            return (ConnectedDevice)Activator.CreateInstance(type, lifecycle)!;
        }


        throw new DeviceConnectException(DeviceSdkErrorCodes.E7UnableToCreateDeviceClassNotRegistered,
            "Unable to create device. Device class is not registered.");
    }
}

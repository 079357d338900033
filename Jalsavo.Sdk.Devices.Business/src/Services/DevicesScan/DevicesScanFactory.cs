/*
 * Maps scanner class names to IDeviceScanner types and creates scanners by reflection, passing the
 * lifecycle owner to the constructor. Register must run for a name before CreateScanner can build
 * it.
 */
using System;
using System.Collections.Immutable;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;


namespace Jalsavo.Sdk.Devices.Business.Services.DevicesScan;


public class DevicesScanFactory
{
    private ImmutableDictionary<string, Type> _scannerTypes = ImmutableDictionary<string, Type>.Empty;

    public void Register<TScanner>(string className)
        where TScanner : IDeviceScanner
    {
        // Registering a name again with another type makes Add throw ArgumentException.
        _scannerTypes = _scannerTypes.Add(className, typeof(TScanner));
    }

    public IDeviceScanner CreateScanner(string className, ILifecycle lifecycle)
    {
        if (_scannerTypes.TryGetValue(className, out Type? type))
        {
            return (IDeviceScanner)Activator.CreateInstance(type, lifecycle)!;
        }


        // Unknown names fail with a DeviceConnectException rather than a scan-specific error, and
        // the class name appears in the message.
        throw new DeviceConnectException(DeviceSdkErrorCodes.E12UnableToCreateDeviceScannerClassNotRegistered,
                                         $"Unable to create device scanner. Scanner for device class \"{className}\" is not registered.");
    }
}

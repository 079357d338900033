/*
 * Builds one AutoMapper configuration from the entity and endpoint profiles and registers the
 * resulting mapper as a singleton. It then registers converters with TypeSerializationHelper for
 * values stored under System.Windows.Point type names. These converters produce
 * System.Drawing.Point values. Both steps happen in the single Register call during service setup.
 * Each converter works in one direction only: its serialize function throws NotSupportedException,
 * and only its deserialize function is usable.
 */
using AutoMapper;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Jalsavo.DataVault.Entities.Base.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalsavo.ElementsHub.Business.Mapper;

/// <summary>
/// Registration class for <see cref="IMapper"/>
/// </summary>
public static class MapperRegistration
{
    /// <summary>
    /// Registers <see cref="IMapper"/> and its dependencies to the provided <see cref="IServiceCollection"/>
    /// </summary>
    /// <param name="builderServices">Services to register to</param>
    public static void Register(IServiceCollection builderServices)
    {
        IMapper mapper = new MapperConfiguration(config =>
        {
            config.AddProfile<Endpoints.Lifecycle.Satellite.LifecycleMapperProfile>();
            config.AddProfile<Endpoints.SystemCheck.SystemCheckDtoMapperProfile>();
            config.AddProfile<Endpoints.Scan.Satellite.DeviceScanMapperProfile>();
            // This base map must be in the same configuration so that the IncludeBase in
            // AvailableDeviceMapperProfile can find it.
            config.AddProfile<Entities.DeviceMapperProfile>();
            config.AddProfile<Endpoints.AvailableDevices.Satellite.AvailableDeviceMapperProfile>();
            config.AddProfile<Endpoints.ConnectedDevices.Satellite.ConnectedDeviceMapperProfile>();
            // With this setting, null source collections map to null instead of empty collections.
            config.AllowNullCollections = true;
        }).CreateMapper();
        // The mapper is built once here, so all profile constructors run at registration and every
        // consumer shares this instance.
        builderServices.AddSingleton(mapper);

        AddCustomConverters();
    }

    private static void AddCustomConverters()
    {
        TypeSerializationHelper.AddCustomSerializationByTypeName(
        "System.Windows.Point",
        serializeFunction: (_) =>
        {
            throw new NotSupportedException("Converting from System.Windows.Point is not supported");
        },
        deserializeFunction: (serialized) =>
        {
            // Expects text such as "3,4", possibly wrapped in quotes, which gives Point(3, 4).
            // Fewer than two components throws IndexOutOfRangeException, and non-numeric text
            // makes Convert.ToInt32 throw FormatException.
            var components = serialized.Trim('"').Split(',');
            return new System.Drawing.Point(Convert.ToInt32(components[0]), Convert.ToInt32(components[1]));
        }
        );

        TypeSerializationHelper.AddCustomSerializationByTypeName(
        "System.Collections.Generic.List`1[[System.Windows.Point]]",
        serializeFunction: (_) =>
        {
            throw new NotSupportedException("Converting from System.Collections.Generic.List`1[[System.Windows.Point]] is not supported");
        },
        deserializeFunction: (serialized) =>
        {
            // The input is a JSON array of "x,y" strings, for example ["1,2","3,4"], which gives
            // points (1,2) and (3,4). A JSON null yields an empty list.
            var pairStrings = JsonConvert.DeserializeObject<IEnumerable<string>>(serialized)?.ToList();
            return pairStrings == null
                ? new List<System.Drawing.Point>()
                : pairStrings
                    .Select(pairString => pairString.Trim('"').Split(','))
                    .Select(pair => new System.Drawing.Point(Convert.ToInt32(pair[0]), Convert.ToInt32(pair[1])))
                    .ToList();
        }
        );

        TypeSerializationHelper.AddCustomSerializationByTypeName(
        "System.Windows.Point[]",
        serializeFunction: (_) =>
        {
            throw new NotSupportedException("Converting from System.Windows.Point[] is not supported");
        },
        deserializeFunction: (serialized) =>
        {
            // Same pair parsing as the list converter, but it fills an array sized to the input. A
            // JSON null gives an empty array.
            var pairStrings = JsonConvert.DeserializeObject<string[]>(serialized);

            if (pairStrings is null)
                return Array.Empty<System.Drawing.Point>();

            var collection = new System.Drawing.Point[pairStrings.Length];

            for (var i = 0; i < pairStrings.Length; i++)
            {
                var pair = pairStrings[i].Trim('"').Split(',');
                collection[i] = new System.Drawing.Point(Convert.ToInt32(pair[0]), Convert.ToInt32(pair[1]));
            }

            return collection;
        }
        );
    }
}

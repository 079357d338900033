using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Attributes;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Helpers;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Mock;

/// <summary>
/// Simulated Aesthetix instrument: it publishes the commands and triggers of the real one and
/// answers a measurement with simulated numbers, shaped as the real result is converted, without
/// the kernel, GDI+ or WPF.
/// </summary>
public partial class AesthetixMockDevice : ConnectedDevice
{
    private const int ImageWidth = 640;
    private const int ImageHeight = 480;

    public AesthetixMockDevice(ILifecycle lifecycle) : base(lifecycle)
    {
    }

    /// <summary>
    /// The numeric result fields, known by the prefix of their database id, e.g. "Dbl0006".
    /// </summary>
    [GeneratedRegex(@"^(Dbl|Int)\d")]
    private static partial Regex NumericFieldRegex();

    public override Task<bool> Connect()
    {
        Console.WriteLine(nameof(AesthetixMockDevice) + "." + nameof(this.Connect) + "()");
        return Task.FromResult(true);
    }

    public override Task<bool> Disconnect()
    {
        Console.WriteLine(nameof(AesthetixMockDevice) + "." + nameof(this.Disconnect) + "()");
        return Task.FromResult(true);
    }

    public override Task ExecuteCommand(string commandKey, IEnumerable<DeviceCommandParameter>? parameters = null)
    {
        Console.WriteLine(nameof(AesthetixMockDevice) + ".Command " + commandKey + ", " + string.Join(", ", parameters?.Select(parameter => parameter.Value) ?? []));
        return Task.CompletedTask;
    }

    public override Task<IEnumerable<DeviceCommandDefinition>> GetCommands() => Task.FromResult(AesthetixDevice.Commands());

    public override Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers() => Task.FromResult(AesthetixDevice.MeasurementTriggers());

    /// <summary>
    /// Each requested metric gives the numeric result fields whose names start with it, e.g. Gloss
    /// gives glossValue, each under the container of its group, as the converter files a real
    /// result.
    /// </summary>
    public override Task<MeasurementComponent> ExecuteMeasurement(string measurementKey, IEnumerable<DeviceCommandParameter>? parameters = null)
    {
        var metricIds = AesthetixHelpers.ParseMetricIdsArray(parameters?.FirstOrDefault(p => p.Key == "metricIds")?.Value);
        if (metricIds is null || metricIds.Length == 0)
            throw new DeviceMeasureException(
                Errors.ErrorCodes.E27NoMetricGroupKeySpecified,
                $"No metric group key has been specified.");

        var metricNames = metricIds.Select(id => id.ToString()).ToList();
        var measurement = new MeasurementComponent
        {
            SourceIdentifier = Guid.NewGuid().ToString().Replace("-", ""),
            SourceTimestamp = DateTimeOffset.UtcNow,
            Type = MeasurementTypes.Container,
            Components = []
        };

        // Read without inheritance: that look-up would resolve the WPF image properties too.
        foreach (var dbInfo in typeof(CompositeResult).GetProperties().Select(property => property.GetCustomAttribute<DbInfo>(inherit: false)))
        {
            if (dbInfo is null || !NumericFieldRegex().IsMatch(dbInfo.DbLocationId) ||
                !metricNames.Any(name => dbInfo.DbLocationName.StartsWith(name, StringComparison.OrdinalIgnoreCase)))
                continue;

            var group = dbInfo.HierarchicalContainers?.FirstOrDefault() ?? "";
            var container = measurement.Components.FirstOrDefault(c => c.Name == group);
            if (container is null)
            {
                container = new MeasurementComponent { Type = MeasurementTypes.Container, Name = group, Components = [] };
                measurement.Components.Add(container);
            }

            container.Components!.Add(new MeasurementComponent
            {
                SourceIdentifier = dbInfo.DbLocationId,
                Type = MeasurementTypes.Single,
                Name = dbInfo.DbLocationName,
                Data = new SingleMeasurementData { Value = Math.Round(Random.Shared.NextDouble() * 100, 2) }
            });
        }

        return Task.FromResult(measurement);
    }

    /// <summary>
    /// A grey ramp, brighter with longer exposure, as an 8-bit BMP.
    /// </summary>
    public override Task<(byte[] imageBytes, string mimeType)> GetImage(string sourceKey, double? exposureTimeMilliseconds)
    {
        const int paletteSize = 256 * 4;
        const int headerSize = 14 + 40 + paletteSize;
        var gain = Math.Clamp((exposureTimeMilliseconds ?? 50d) / 50d, 0.1, 2.0);

        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        writer.Write((byte)'B');
        writer.Write((byte)'M');
        writer.Write(headerSize + ImageWidth * ImageHeight);
        writer.Write(0);
        writer.Write(headerSize);
        writer.Write(40);
        writer.Write(ImageWidth);
        writer.Write(ImageHeight);
        writer.Write((short)1);
        writer.Write((short)8);
        writer.Write(0);
        writer.Write(ImageWidth * ImageHeight);
        writer.Write(2835);
        writer.Write(2835);
        writer.Write(256);
        writer.Write(0);
        for (var level = 0; level < 256; level++)
            writer.Write(level * 0x010101);
        for (var row = 0; row < ImageHeight; row++)
        for (var column = 0; column < ImageWidth; column++)
            writer.Write((byte)Math.Min(255, column * 255 / ImageWidth * gain));

        return Task.FromResult((stream.ToArray(), "image/bmp"));
    }
}

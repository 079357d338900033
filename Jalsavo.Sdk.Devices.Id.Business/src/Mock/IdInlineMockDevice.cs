/*
 * Simulates an inline device without hardware. Connect and disconnect only log to the console and
 * report success, commands log their key and parameter values and then wait two seconds, images
 * are drawn on the fly, and measurements return a fixed tree of components. Command and trigger
 * definitions are not built here: each request creates a throwaway IdInlineDevice with the same
 * lifecycle, device class and serial number, and returns its answer. No state is kept between
 * calls apart from the lifecycle passed to the constructor.
 */
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Id.Business.IdInline;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Jalsavo.Sdk.Devices.Id.Business.Mock;

public class IdInlineMockDevice : ConnectedDevice
{
    /// <summary>
    /// Kept only to construct the IdInlineDevice instances that supply command and trigger
    /// definitions.
    /// </summary>
    private readonly ILifecycle _lifecycle;

    public IdInlineMockDevice(ILifecycle lifecycle)
    {
        _lifecycle = lifecycle;
    }

    /// <summary>
    /// Completes synchronously with true, so callers see the mock as connected at once.
    /// </summary>
    public override Task<bool> Connect()
    {
        Console.WriteLine(nameof(IdInlineMockDevice) + "." + nameof(this.Connect) + "()");
        return Task.FromResult(true);
    }

    public override Task<bool> Disconnect()
    {
        Console.WriteLine(nameof(IdInlineMockDevice) + "." + nameof(this.Disconnect) + "()");
        return Task.FromResult(true);
    }

    /// <summary>
    /// Writes a line such as "IdInlineMockDevice.Command key, a, b", where a and b are the
    /// parameter values. With null parameters the fallback to an empty collection ends the line
    /// right after "key, ".
    /// </summary>
    public override async Task ExecuteCommand(string commandKey, IEnumerable<DeviceCommandParameter>? parameters = null)
    {
        Console.WriteLine(
            nameof(IdInlineMockDevice) + ".Command " + commandKey + ", " +
            string.Join(
                ", ",
                parameters?.Select(
                    parameter =>
                        parameter.Value) ??
                []));
        // Awaited after logging, so the log line appears immediately and the returned task
        // completes about two seconds later.
        await Task.Delay(2000);
    }

    /// <summary>
    /// Builds a 1280 by 1024 test image, tiles it with colours, writes sourceKey in the middle, and
    /// returns the result as BMP bytes with the MIME string "image/Bmp".
    /// </summary>
    public override Task<(byte[] imageBytes, string mimeType)> GetImage(string sourceKey, double? exposureTimeMilliseconds)
    {
        using var bitmap = new Bitmap(
            width: 1280,
            height: 1024);
        var random = new Random();

        // Fill with some random colored rectangles
        using (var graphics = Graphics.FromImage(bitmap))
        {
            // Steps of 256 give 5 columns (x 0 to 1024) and 4 rows (y 0 to 768), so 20 squares
            // cover the bitmap exactly. Each square gets its own colour from the Random created
            // above.
            for (var x = 0; x < 1280; x += 256)
            {
                for (var y = 0; y < 1024; y += 256)
                {
                    using (var brush = new SolidBrush(
                               Color.FromArgb(
                                   random.Next(256),
                                   random.Next(256),
                                   random.Next(256))))
                    {
                        graphics.FillRectangle(
                            brush,
                            x,
                            y,
                            256,
                            256);
                    }
                }
            }

            // The text is drawn after the tiles, so it sits on top of them.
            using (var font = new Font(
                       "Arial",
                       48))
            using (var brush = new SolidBrush(Color.White))
            {
                var text = sourceKey;
                var textSize = graphics.MeasureString(
                    text,
                    font);
                // Centres the measured text: a string 200 pixels wide and 60 high starts at (540,
                // 482). Text wider than the bitmap gets a negative x and is clipped at both edges.
                var point = new PointF(
                    (1280 - textSize.Width) / 2,
                    (1024 - textSize.Height) / 2);
                graphics.DrawString(
                    text,
                    font,
                    brush,
                    point);
            }
        }

        // The bitmap is saved while it is still inside its using scope. ToArray copies the stream
        // contents into a byte array that outlives the stream.
        using var memoryStream = new MemoryStream();
        bitmap.Save(
            memoryStream,
            ImageFormat.Bmp);
        return Task.FromResult<(byte[], string)>((memoryStream.ToArray(), "image/Bmp"));
    }

    /// <summary>
    /// Returns the same fixed result on every call: a root component named "Mock Measurement" whose
    /// Components list holds eleven children.
    /// </summary>
    public override Task<MeasurementComponent> ExecuteMeasurement(string measurementKey, IEnumerable<DeviceCommandParameter>? parameters = null)
    {
        var measurement = new MeasurementComponent()
        {
            Name = "Mock Measurement",
            Type = MeasurementTypes.Component,
        };

        // Mock a measurement result struct from filler
        var components = new MeasurementComponent[11]
        {
            new()
            {
                // First of eleven children, a file component whose PNG bytes are decoded from the
                // embedded Base64 text on each call. It is followed by five pairs for haze,
                // sharpness, clarity, waviness and transmission, each a ":avg" Number and a
                // "roi.rect.id." NumberArray of four values. The declared array length 11 must
                // match the initializer count or compilation fails.
                Name = "image.id",
                Type = MeasurementTypes.File,
                Data = new FileBinaryData()
                {
                    MimeType = "image/png",
                    FileIdentifier = "image",
                    BinaryData = Convert.FromBase64String(
                        "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAALElEQVRYw+3OMQEAAAgDoGn/zjOGDyRg2jaPNs8EBAQEBAQEBAQEBAQEBAQOTYgEPEjp2O4AAAAASUVORK5CYII="),
                },
            },
            new()
            {
                Name = "haze.id:avg",
                Type = MeasurementTypes.Number,
                Data = new SingleMeasurementData()
                {
                    Value = 0.9,
                },
            },
            new()
            {
                Name = "roi.rect.id.haze",
                Type = MeasurementTypes.NumberArray,
                Data = new SingleMeasurementData()
                {
                    Value = new double[]
                    {
                        0.9, 0.92, 0.96, 0.97,
                    },
                },
            },
            new()
            {
                Name = "sharpness.id:avg",
                Type = MeasurementTypes.Number,
                Data = new SingleMeasurementData()
                {
                    Value = 0.5,
                },
            },
            new()
            {
                Name = "roi.rect.id.sharpness",
                Type = MeasurementTypes.NumberArray,
                Data = new SingleMeasurementData()
                {
                    Value = new double[]
                    {
                        0.9, 0.92, 0.96, 0.97,
                    },
                },
            },
            new()
            {
                Name = "clarity.id:avg",
                Type = MeasurementTypes.Number,
                Data = new SingleMeasurementData()
                {
                    Value = 0.2,
                },
            },
            new()
            {
                Name = "roi.rect.id.clarity",
                Type = MeasurementTypes.NumberArray,
                Data = new SingleMeasurementData()
                {
                    Value = new double[]
                    {
                        0.9, 0.92, 0.96, 0.97,
                    },
                },
            },
            new()
            {
                Name = "waviness.id:avg",
                Type = MeasurementTypes.Number,
                Data = new SingleMeasurementData()
                {
                    Value = 42.0,
                },
            },
            new()
            {
                Name = "roi.rect.id.waviness",
                Type = MeasurementTypes.NumberArray,
                Data = new SingleMeasurementData()
                {
                    Value = new double[]
                    {
                        0.9, 0.92, 0.96, 0.97,
                    },
                },
            },
            new()
            {
                Name = "transmission.id:avg",
                Type = MeasurementTypes.Number,
                Data = new SingleMeasurementData()
                {
                    Value = 0.4,
                },
            },
            new()
            {
                Name = "roi.rect.id.transmission",
                Type = MeasurementTypes.NumberArray,
                Data = new SingleMeasurementData()
                {
                    Value = new double[]
                    {
                        0.9, 0.92, 0.96, 0.97,
                    },
                },
            },
        }.ToList();
        // ToList turns the array into the list assigned here, and the children keep their
        // initializer order.
        measurement.Components = components;
        return Task.FromResult(measurement);
    }

    /// <summary>
    /// A new IdInlineDevice is created on each call with this mock's DeviceClass and SerialNumber
    /// copied in. Its task is returned unchanged, so any failure it raises reaches the caller.
    /// </summary>
    public override Task<IEnumerable<DeviceCommandDefinition>> GetCommands()
    {
        var idInlineDevice = new IdInlineDevice(_lifecycle)
        {
            DeviceClass = this.DeviceClass,
            SerialNumber = this.SerialNumber,
        };
        return idInlineDevice.GetCommands();
    }

    /// <summary>
    /// Same delegation as GetCommands, here for measurement trigger definitions.
    /// </summary>
    public override Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers()
    {
        var idInlineDevice = new IdInlineDevice(_lifecycle)
        {
            DeviceClass = this.DeviceClass,
            SerialNumber = this.SerialNumber,
        };
        return idInlineDevice.GetMeasurementTriggers();
    }
}

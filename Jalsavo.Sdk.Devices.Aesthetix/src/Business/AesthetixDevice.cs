using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Bson;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Helpers;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.Sdk.Devices.Business.Entities;
using Jalsavo.Sdk.Devices.Business.Errors;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;


namespace Jalsavo.Sdk.Devices.Aesthetix.Business;

/// <summary>
/// Represents an Aesthetix device.
/// </summary>
public sealed class AesthetixDevice : ConnectedDevice
{
    public readonly AesthetixKernelCommunications KernelCommunications;

    public bool IsHardwareConnected => this.KernelCommunications.IsHardwareConnected;

    private double _storedExposureTime = 50d;

    private string _storedSourceKey = "";


    /// <summary>
    /// Initializes a new instance of the <see cref="AesthetixDevice"/> class.
    /// </summary>
    public AesthetixDevice(ILifecycle lifecycle)
    {
        // Every instance shares the same communications singleton, and each construction
        // overwrites its static Lifecycle.
        KernelCommunications = AesthetixKernelCommunications.Instance;
        AesthetixKernelCommunications.Lifecycle = lifecycle;
        // The serial number is copied only if the kernel already knows it at construction time.
        if (KernelCommunications.SerialNumber != null)
            SerialNumber = KernelCommunications.SerialNumber;
        
    }

    /// <summary>
    /// Connects to the device.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result contains a boolean value indicating whether the connection is successful.</returns>
    public override Task<bool> Connect()
    {
        Console.WriteLine("AesthetixDevice.Connect");
        return Task.FromResult(true);
    }

    /// <summary>
    /// Disconnects the device.
    /// </summary>
    /// <returns>A task that represents the asynchronous operation. The task result contains a boolean value indicating whether the disconnection was successful.</returns>
    public override Task<bool> Disconnect()
    {
        Console.WriteLine("AesthetixDevice.Disconnect");
        return Task.FromResult(true);
    }

    /// <summary>
    /// Polls the flag every pollIntervalMs milliseconds until it is true or the timeout passes. It
    /// returns false on timeout and never throws.
    /// </summary>
    private static async Task<bool> WaitForFlagAsync(Func<bool> flagFunc, TimeSpan timeout, int pollIntervalMs = 10)
    {
        var sw = Stopwatch.StartNew();
        while (sw.Elapsed < timeout)
        {
            if (flagFunc())
                return true;
            await Task.Delay(pollIntervalMs);
        }
        return false;
    }

    private struct Led
    {
        public string Id;
        public bool IsOn;
    }

    private enum LedNames
    {
        Specular,
        AspecRingAt60,
        AspecRingAt120,
        AspecRingAt180,
        AspecRingAt240,
        AspecRingAt300,
        AspecRingAt0,
        AspecLine,
        AspecSpot
    }

    /// <summary>
    /// Parses an array of doubles from the specified value.
    /// </summary>
    /// <param name="value">The value to parse into an array of doubles.</param>
    /// <returns>An array of doubles parsed from the specified value.</returns>
    private static double[] ParseDoubleArray(object? value)
    {
        switch (value)
        {
            case double[] dArr:
                return dArr;
            case List<object> list:
                return list.Select(item => Convert.ToDouble(item, CultureInfo.InvariantCulture)).ToArray();
            case object[] objArray:
                return objArray.Select(item => Convert.ToDouble(item, CultureInfo.InvariantCulture)).ToArray();
            // Only string and number entries are kept, and strings are parsed with the invariant
            // culture. For example, ["1.5", 2, null] yields [1.5, 2].
            case JsonElement jsonElement when jsonElement.ValueKind == JsonValueKind.Array:
            {
                var list = new List<double>();
                foreach (var item in jsonElement.EnumerateArray())
                    switch (item.ValueKind)
                    {
                        case JsonValueKind.String:
                            if (double.TryParse(item.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedFromString))
                                list.Add(parsedFromString);
                            break;
                        case JsonValueKind.Number:
                        {
                            if (item.TryGetDouble(out var parsedNum))
                                list.Add(parsedNum);
                            break;
                        }
                    }

                return list.ToArray();
            }
            default:
                // Returns null rather than an empty array, so callers can tell an unsupported
                // input apart from an empty list.
                return null;
        }
    }

    /// <summary>
    /// Executes a command asynchronously with the specified parameters.
    /// </summary>
    /// <param name="commandKey">The key of the command to execute.</param>
    /// <param name="parameters">The parameters required for the command.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    public override async Task ExecuteCommand(string commandKey, IEnumerable<DeviceCommandParameter> parameters = null)
    {
        var parametersList = parameters?.ToList();
        
        switch (commandKey)
        {
            case "calibrate":
            {
                
                // The flag is cleared before the request is sent, so a completion left over from
                // an earlier calibration cannot end this wait early.
                KernelCommunications.CalibrationFinished = false;
                
                var calibrationType = parametersList?.FirstOrDefault(p => p.Key == "type")?.Value?.ToString();
                // An unknown or missing type sends nothing and falls through to the final log
                // line.
                if (calibrationType == "vgu") // digital gloss cal
                {
                    KernelCommunications.Send_Data(AesthetixKernelCommunications.COMMAND.CALIBRATION_REQUEST,
                        AesthetixKernelCommunications.SUBTYPE.WHITE, "");

                    // On timeout this logs and throws, so the caller learns that calibration failed.
                    if (!await WaitForFlagAsync(() => KernelCommunications.CalibrationFinished, TimeSpan.FromMinutes(1)))
                    {
                        Console.WriteLine("AesthetixDevice.Command " + commandKey + " Failed with timeout, " + string.Join(", ", (parameters ?? Array.Empty<DeviceCommandParameter>()).Select(parameter => parameter.Value)));
                        throw new TimeoutException("AesthetixDevice.Command " + commandKey + " failed with timeout.");
                    }
                }
                else if (calibrationType == "sgu")
                {
                    KernelCommunications.Send_Data(AesthetixKernelCommunications.COMMAND.CALIBRATION_REQUEST,
                        AesthetixKernelCommunications.SUBTYPE.START, "");

                    // If the first step times out, the method throws before the second step and
                    // skips the final log line.
                    if (!await WaitForFlagAsync(() => KernelCommunications.CalibrationFinished, TimeSpan.FromMinutes(1)))
                    {
                        Console.WriteLine("AesthetixDevice.Command " + commandKey + " Failed with timeout, " + string.Join(", ", (parameters ?? Array.Empty<DeviceCommandParameter>()).Select(parameter => parameter.Value)));
                        throw new TimeoutException("AesthetixDevice.Command " + commandKey + " failed with timeout.");
                    }

                    // The flag is reset between the two steps so the second wait depends only on
                    // the completion of the second request.
                    KernelCommunications.CalibrationFinished = false;
                    KernelCommunications.Send_Data(AesthetixKernelCommunications.COMMAND.CALIBRATION_REQUEST,
                        AesthetixKernelCommunications.SUBTYPE.ASPEC, "");

                    if (!await WaitForFlagAsync(() => KernelCommunications.CalibrationFinished, TimeSpan.FromMinutes(1)))
                    {
                        Console.WriteLine("AesthetixDevice.Command " + commandKey + " Failed with timeout, " + string.Join(", ", (parameters ?? Array.Empty<DeviceCommandParameter>()).Select(parameter => parameter.Value)));
                        throw new TimeoutException("AesthetixDevice.Command " + commandKey + " failed with timeout.");
                    }
                }

                break;

            }

            case "updateCalibrationValues":
            {
                // The keys read here are the parameter keys advertised in GetCommands.
                var gloss = parametersList?.FirstOrDefault(p => p.Key == "glossCalibrationTarget")?.Value;
                var visualContrast = parametersList?.FirstOrDefault(p => p.Key == "visualContrastCalibrationTarget")?.Value;
                var radianceFactor = parametersList?.FirstOrDefault(p => p.Key == "radianceFactor")?.Value;
                var height = parametersList?.FirstOrDefault(p => p.Key == "heightCalibrationTarget")?.Value;

                // Each target accepts a double, a numeric string parsed with the invariant culture,
                // or a numeric JsonElement. Anything else, including a missing key, keeps the
                // previous value, so all four values are always sent.
                KernelCommunications.GlossCalTarget = gloss is double d
                    ? d
                    : gloss is string s && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed)
                        ? parsed
                        : gloss is JsonElement j1 && j1.ValueKind == JsonValueKind.Number && j1.TryGetDouble(out var parsed1)
                            ? parsed1
                            : KernelCommunications.GlossCalTarget;

                KernelCommunications.VisualContrastCalTarget = visualContrast is double d2
                    ? d2
                    : visualContrast is string s2 && double.TryParse(s2, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed2)
                        ? parsed2
                        : visualContrast is JsonElement j2 && j2.ValueKind == JsonValueKind.Number && j2.TryGetDouble(out var parsed3)
                            ? parsed3
                            : KernelCommunications.VisualContrastCalTarget;

                KernelCommunications.RadianceFactor = radianceFactor is double d3
                    ? d3
                    : radianceFactor is string s3 && double.TryParse(s3, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed4)
                        ? parsed4
                        : radianceFactor is JsonElement j3 && j3.ValueKind == JsonValueKind.Number && j3.TryGetDouble(out var parsed5)
                            ? parsed5
                            : KernelCommunications.RadianceFactor;

                KernelCommunications.HeightCalTarget = height is double d4
                    ? d4
                    : height is string s4 && double.TryParse(s4, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed6)
                        ? parsed6
                        : height is JsonElement j4 && j4.ValueKind == JsonValueKind.Number && j4.TryGetDouble(out var parsed7)
                            ? parsed7
                            : KernelCommunications.HeightCalTarget;

                var data = new CalibrationJsonData
                {
                    GlossCalibrationTarget       = KernelCommunications.GlossCalTarget,
                    VisualContrastCalibrationTarget = KernelCommunications.VisualContrastCalTarget,
                    RadianceFactor               = KernelCommunications.RadianceFactor,
                    HeightCalibrationTarget      = KernelCommunications.HeightCalTarget
                };
                // The BSON writer is disposed before ToArray so all written data is flushed into
                // the stream first.
                var outputStream = new MemoryStream();

                await using (var bson = new BsonDataWriter(outputStream))
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(bson, data);
                }

                KernelCommunications.Send_Data(
                    AesthetixKernelCommunications.COMMAND.CALIBRATION_REQUEST,
                    AesthetixKernelCommunications.SUBTYPE.PARAMETERS,
                    outputStream.ToArray()
                );

                break;
            }

            case "linearize":
            {
                var assumedValues  = parametersList?.FirstOrDefault(p => p.Key == "glossAssignedValues")?.Value;
                var measuredValues = parametersList?.FirstOrDefault(p => p.Key == "glossMeasuredValues")?.Value;

                // ParseDoubleArray returns null for a missing or unsupported value, and that null
                // is serialized as is. For a JsonElement array, entries that cannot be parsed are
                // dropped, so the two arrays can end up with different lengths.
                var data = new LinearizationCurveJsonData
                {
                    GlossAssignedValues = ParseDoubleArray(assumedValues),
                    GlossMeasuredValues = ParseDoubleArray(measuredValues)
                };

                var outputStream = new MemoryStream();

                await using (var bson = new BsonDataWriter(outputStream))
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(bson, data);
                }

                KernelCommunications.Send_Data(
                    AesthetixKernelCommunications.COMMAND.CALIBRATION_REQUEST,
                    AesthetixKernelCommunications.SUBTYPE.CURVE,
                    outputStream.ToArray()
                );

                break;
            }
        }

        Console.WriteLine("AesthetixDevice.Command " + commandKey + ", " + string.Join(", ", (parameters ?? Array.Empty<DeviceCommandParameter>()).Select(parameter => parameter.Value)));
    }



    /// <summary>
    /// Retrieves an image asynchronously based on the provided source key and exposure time.
    /// </summary>
    /// <param name="sourceKeyRaw">The source key used to identify the image source. This value is converted to upper camel case, e.g. "Aspec" or "Spec".</param>
    /// <param name="exposureTimeMilliseconds">The desired exposure time in milliseconds. If not provided, a stored exposure time is used.</param>
    /// <returns>
    /// A task that represents the asynchronous operation, containing a tuple with the image data as a byte array and its content type.
    /// </returns>
    public override async Task<(byte[] imageBytes, string mimeType)> GetImage(
        string sourceKeyRaw,
        double? exposureTimeMilliseconds)
    {
        var sourceKey = sourceKeyRaw.ToLower().ToUpperCamelCase();

        var exposure = exposureTimeMilliseconds ?? _storedExposureTime;
        // Exposure is resent when it differs from the stored value by more than 0.1 ms, so small
        // jitter in requested values does not produce repeated settings requests, and when it is
        // requested for another source than the last one, whose camera has not received it. A
        // null request keeps the stored value, and the stored value starts at 50 ms.
        if (Math.Abs(exposure - _storedExposureTime) > 0.1 || (exposureTimeMilliseconds != null && _storedSourceKey != sourceKey))
        {
            // The settings are sent before live view is started or restarted, so the new exposure
            // applies to the next frame for this source. Any source key other than "Aspec" or
            // "Spec" throws here, before live view is touched.
            this.SendExposureSettings(sourceKey, exposure);
            _storedExposureTime = exposure;
        }

        // Live view is restarted when the requested source differs from the last one used, because
        // each source needs a different LED set and camera flags.
        if (!KernelCommunications.IsLiveViewActive || _storedSourceKey != sourceKey)
        {
            await this.StartLiveView(sourceKey);
            _storedSourceKey = sourceKey;
        }

        // Both update flags are cleared after any restart and just before waiting, so only a frame
        // that arrives after this point ends the wait.
        KernelCommunications.IsAspecImageUpdated = false;
        KernelCommunications.IsSpecImageUpdated = false;

        // This blocks the calling thread for up to 10 seconds. On timeout it returns an empty byte
        // array with the PNG content type rather than throwing.
        var spinWait = SpinWait.SpinUntil(() => this.GetWaitingCheck(sourceKey), 10000);
        return spinWait ?
            this.GetPngImage(sourceKey) : (Array.Empty<byte>(), "image/png");
    }

    /// <summary>
    /// Sends exposure settings to the Aesthetix kernel communication.
    /// </summary>
    /// <param name="sourceKey">The source key for the exposure settings.</param>
    /// <param name="exposureMs">The exposure time in milliseconds.</param>
    /// <exception cref="ArgumentException">Thrown when the provided source key is invalid.</exception>
    private void SendExposureSettings(string sourceKey, double exposureMs)
    {
        // The value is converted from milliseconds to microseconds with the invariant culture, so
        // the decimal separator is always a period. For example, 12.5 ms is sent as "aspec 12500".
        var exposureMicros = (exposureMs * 1000).ToString(CultureInfo.InvariantCulture);

        var settingsString = sourceKey switch
        {
            "Aspec" => "aspec " + exposureMicros,
            "Spec" => "spec " + exposureMicros,
            _ => throw new ArgumentException("Invalid source key", nameof(sourceKey))
        };

        KernelCommunications.Send_Data(
            AesthetixKernelCommunications.COMMAND.SETTINGS_REQUEST,
            AesthetixKernelCommunications.SUBTYPE.TIME,
            settingsString
        );
    }


    /// <summary>
    /// Initiates the live view using the specified source key.
    /// </summary>
    /// <param name="sourceKey">The source key representing the live view source. Valid values are "Aspec" and "Spec".</param>
    /// <returns>A <see cref="Task"/> representing the asynchronous operation.</returns>
    private async Task StartLiveView(string sourceKey)
    {
         switch (sourceKey)
        {
            // The LED that is not needed is switched off before the needed one is switched on, so
            // only one illumination type is lit at a time. An unknown key switches no LEDs but
            // still starts the display.
            case "Aspec":
                SpecLedSwitch(false);
                AllRingLedsSwitch(true);
                break;
            case "Spec":
                AllRingLedsSwitch(false);
                SpecLedSwitch(true);
                break;
        }

        // This blocks the thread for a full second after switching the LEDs and before the display
        // start is sent.
        Thread.Sleep(1000);

        KernelCommunications.Send_Data(AesthetixKernelCommunications.COMMAND.DISPLAY_REQUEST,
            AesthetixKernelCommunications.SUBTYPE.START, "");

        var liveView = new LiveViewJson()
        {
            IsAspecCameraRunning = sourceKey == "Aspec",
            IsSpecCameraRunning = sourceKey == "Spec",
            IsAspecAutoExposureEnabled = false,
            IsSpecAutoExposureEnabled = false
        };

        var ms = new MemoryStream();
        await using (var writer = new BsonDataWriter(ms))
        {
            var serializer = new JsonSerializer();
            serializer.Serialize(writer, liveView);
        }

        // Auto exposure is disabled for both cameras so the exposure sent by SendExposureSettings
        // stays in effect.
        KernelCommunications.Send_Data(AesthetixKernelCommunications.COMMAND.PHASE_SHIFT_REQUEST,
            AesthetixKernelCommunications.SUBTYPE.PARAMETERS, ms.ToArray());

        // The flag is set without waiting for any acknowledgement from the device.
        KernelCommunications.IsLiveViewActive = true;
        
    }


    /// <summary>
    /// Retrieves a boolean value indicating whether a new image has been received for the specified source key.
    /// </summary>
    /// <param name="sourceKey">The source key of the image.</param>
    /// <returns>
    /// <c>true</c> if a new image has been received for the specified source key; otherwise, <c>false</c>.
    /// </returns>
    private bool GetWaitingCheck(string sourceKey)
    {
        var shouldExitLoop = sourceKey switch
        {
            "Aspec" => KernelCommunications.IsAspecImageUpdated,
            "Spec" => KernelCommunications.IsSpecImageUpdated,
            _ => false
        };

        return shouldExitLoop;
    }


    /// <summary>
    /// Retrieves a PNG image based on the specified source key.
    /// </summary>
    /// <param name="sourceKey">The source key used to retrieve the PNG image.</param>
    /// <returns>A tuple containing the image data as a byte array and the content type of the image.</returns>
    /// <exception cref="ArgumentOutOfRangeException">Thrown if the specified source key is not valid.</exception>
    private (byte[], string contentType) GetPngImage(string sourceKey) => sourceKey switch
    {
        "Aspec" => KernelCommunications.GetAspecPngImage(),
        "Spec" => KernelCommunications.GetSpecPngImage(),
        _ => throw new ArgumentOutOfRangeException(nameof(sourceKey), sourceKey, null)
    };


    /// <summary>
    /// Executes a measurement asynchronously based on the provided measurement key and parameters.
    /// </summary>
    /// <param name="measurementKey">The key identifying the specific measurement to execute.</param>
    /// <param name="parameters">Optional parameters required for the measurement.</param>
    /// <returns>A task representing the asynchronous operation, containing the measurement result.</returns>
    /// <exception cref="DeviceMeasureException">
    /// Thrown when no metric group key has been specified.
    /// </exception>
public override Task<MeasurementComponent>
    ExecuteMeasurement(string? measurementKey ,IEnumerable<DeviceCommandParameter>? parameters = null)
    {
        var metricIds = AesthetixHelpers.ParseMetricIdsArray(parameters?.FirstOrDefault(p => p.Key == "metricIds")
            ?.Value);

        var metricsList =
            metricIds != null
                ? new ObservableCollection<MetricIds>(metricIds)
                : new ObservableCollection<MetricIds>();

        // This check runs before any device traffic, so a missing or empty metric list never
        // reaches the device.
        if (metricIds is null || metricIds.Length == 0)
            throw new DeviceMeasureException(
                Errors.ErrorCodes.E27NoMetricGroupKeySpecified,
                $"No metric group key has been specified.");
        
        RLog.Info("Taking a measurement with the following metric IDs: {keys}",
            string.Join(", ", metricsList.Select(m => m.ToString())));
        
        KernelCommunications.ConfigureDeviceForModule(metricsList);
		
        // The flag is cleared before the request is sent so that only this measurement's reply
        // ends the wait.
        KernelCommunications.MeasurementReceived = false;
		
        KernelCommunications.Send_Data(
            AesthetixKernelCommunications.COMMAND.MEASUREMENT_REQUEST,
            AesthetixKernelCommunications.SUBTYPE.NO_SUBTYPE,
            "");
		
        // This blocks for up to 60 seconds.
        var result = SpinWait.SpinUntil(() => KernelCommunications is { MeasurementReceived: true }, 60_000);
		
        if (result && (KernelCommunications.LastAesthetixResult is not null))
        {
            var measurementComponent =
                Converters.MeasurementComponentToResultConverter.ConvertToMeasurementComponent(
                    KernelCommunications.LastAesthetixResult);
				
            if (measurementComponent != null)
            {
                return Task.FromResult(measurementComponent);
            }
        }

        // On timeout, a missing result or a failed conversion, an empty Gloss component is
        // returned instead of throwing.
        Console.WriteLine("AesthetixDevice.Measure " + measurementKey + ", " + string.Join(", ", parameters?.Select(parameter => (object)parameter.Value) ?? []));
        
        return Task.FromResult(new MeasurementComponent
        {
            Type = MeasurementTypes.Gloss
        });
    }



    #region "utility"

    /// <summary>
    /// Asynchronously retrieves the commands for the device.
    /// </summary>
    /// <returns>An enumerable collection of DeviceCommandDefinition representing the commands for the device.</returns>
    public override Task<IEnumerable<DeviceCommandDefinition>> GetCommands() => Task.FromResult(Commands());

    /// <summary>
    /// The commands of every Aesthetix instrument, the simulated one too.
    /// </summary>
    internal static IEnumerable<DeviceCommandDefinition> Commands()
    {
        var cmdsList = new List<DeviceCommandDefinition>();

        cmdsList.Add(new DeviceCommandDefinition
        {
            Identifier = "calibrate",
            Title = "Calibrate",
            Category = "calibrate",
            Parameters =
            [
                new DeviceCommandParameterDefinition
                {
                    Key = "type",
                    Type = DeviceCommandParameterTypes.StringSelect,
                    Description = "Specify what gloss calibration type is performed."
                }
            ]
        });

        cmdsList.Add(new DeviceCommandDefinition
        {
            Identifier = "updateCalibrationValues",
            Title = "Update Calibration Values",
            Category = "calibrate",
            Parameters =
            [
                new DeviceCommandParameterDefinition
                {
                    Key = "glossCalibrationTarget",
                    Type = DeviceCommandParameterTypes.Number,
                    Description = "Specify what gloss calibration target is used."
                },
                new DeviceCommandParameterDefinition
                {
                    Key = "visualContrastCalibrationTarget",
                    Type = DeviceCommandParameterTypes.Number,
                    Description = "Specify what gloss visual contrast target is used."
                },
                new DeviceCommandParameterDefinition
                {
                    Key = "radianceFactor",
                    Type = DeviceCommandParameterTypes.Number,
                    Description = "Specify what gloss radiance factor target is used."
                },
                new DeviceCommandParameterDefinition
                {
                    Key = "heightCalibrationTarget",
                    Type = DeviceCommandParameterTypes.Number,
                    Description = "Specify what height calibration target is used."
                }
            ]
        });

        cmdsList.Add(new DeviceCommandDefinition
        {
            Identifier = "linearize",
            Title = "Linearize",
            Category = "linearize",
            Parameters =
            [
                new DeviceCommandParameterDefinition
                {
                    Key = "glossAssignedValues",
                    Type = DeviceCommandParameterTypes.CsvNumArray,
                    Description = "Specify the gloss assigned values for the curve."
                },
                new DeviceCommandParameterDefinition
                {
                    Key = "glossMeasuredValues",
                    Type = DeviceCommandParameterTypes.CsvNumArray,
                    Description = "Specify the gloss measured values for the curve."
                }
            ]
        });

        return cmdsList;
    }
    
    public override Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers() => Task.FromResult(MeasurementTriggers());

    /// <summary>
    /// The measurement triggers of every Aesthetix instrument, the simulated one too.
    /// </summary>
    internal static IEnumerable<DeviceCommandDefinition> MeasurementTriggers()
    {
        var cmdsList = new List<DeviceCommandDefinition>();

        cmdsList.Add(new DeviceCommandDefinition
        {
            Identifier = "measure",
            Title = "Measure",
            Category = "measure",
            Parameters =
            [
                new DeviceCommandParameterDefinition
                {
                    Key = "include-attachments",
                    Type = DeviceCommandParameterTypes.Boolean,
                    Description = "Specify whether to include the attachments, such as images."
                },
                new DeviceCommandParameterDefinition
                {
                    Key = "metricIds",
                    Type = DeviceCommandParameterTypes.Array,
                    Description = "Specify the metric ids measured."
                }
            ]
        });

        return cmdsList;
    }
    #endregion
    
    #region "LIGHTS"

    /// <summary>
/// Switches the specified LED on or off.
/// </summary>
/// <param name="ledId">The LED to be toggled.</param>
/// <param name="state">True to turn the LED on; false to turn it off.</param>
private void SwitchLedById(LedNames ledId, bool state)
{
    // 1) Build the LED data structure.
    var led = new Led
    {
        Id = ((int)ledId).ToString(),
        IsOn = state
    };

    // 2) Send the LED state.
    SendLedState(led);
}

/// <summary>
/// Turns all ring LEDs on or off.
/// </summary>
public void AllRingLedsSwitch(bool state)
{
    SwitchLedById(LedNames.AspecRingAt0, state);
    SwitchLedById(LedNames.AspecRingAt60, state);
    SwitchLedById(LedNames.AspecRingAt120, state);
    SwitchLedById(LedNames.AspecRingAt180, state);
    SwitchLedById(LedNames.AspecRingAt240, state);
    SwitchLedById(LedNames.AspecRingAt300, state);
}

/// <summary>
/// Turns the specular LED on or off.
/// </summary>
public void SpecLedSwitch(bool state)
{
    SwitchLedById(LedNames.Specular, state);
}
    
    
    
    /// <summary>
    /// Sends an LED command to the kernel communications module.
    /// </summary>
    /// <param name="led">A struct containing the LED's ID and desired on/off state.</param>
    private void SendLedState(Led led)
    {
        // The subtype is either “SWITCH_ON” or “SWITCH_OFF”
        // depending on whether we want the LED on or off.
        KernelCommunications.Send_Data(
            AesthetixKernelCommunications.COMMAND.HARDWARE_REQUEST,
            led.IsOn
                ? AesthetixKernelCommunications.SUBTYPE.SWITCH_ON
                : AesthetixKernelCommunications.SUBTYPE.SWITCH_OFF,
            led.Id
        );
    }
    
    #endregion
    
}

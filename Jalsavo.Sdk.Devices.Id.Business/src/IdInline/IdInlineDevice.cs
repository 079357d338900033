using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Business.Entities;
using Stemmer.Cvb.Driver;
using static Jalsavo.Sdk.Devices.Id.Business.IdInlineCommunications;
using static Jalsavo.Sdk.Devices.Id.Business.IdInlineProcessing;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Business.Errors;
using Jalsavo.SeltaVex.Logger;
using static Jalsavo.Sdk.Devices.Id.Business.IdInlineConfiguration;
using static Jalsavo.Sdk.Devices.Id.Business.IdInlineMeasurements;


namespace Jalsavo.Sdk.Devices.Id.Business.IdInline
{
    /// <summary>
    /// Implements a <see cref="ConnectedDevice"/> for the IdInline (Id) instrument.
    /// </summary>
    public class IdInlineDevice : ConnectedDevice
    {
        /// <summary>
        /// Constructs IdInline device.
        /// </summary>
        /// <param name="lifecycle">The servicing lifecycle of the program context.</param>
        public IdInlineDevice(ILifecycle lifecycle) : base(lifecycle)
        {
        }

        /// <summary>
        /// Performs the action to connect to the device.
        /// </summary>
        /// <returns>True or False to signify success.</returns>
        public override async Task<bool> Connect()
        {
            Console.WriteLine("IdInlineDevice.Connect()");

            // The device is always opened at index 0, so discovery must have filled DeviceList
            // beforehand; an empty list makes the serial number lookup below throw instead of
            // returning false.
            await OpenCamera(0);
            // The serial number comes from the first discovery entry, the same camera index that
            // was just opened, so both refer to one camera only while the list order is unchanged.
            var deviceConfiguration = new IdtxDevice
            {
                SerialNumber = ((DiscoveryInformation)DeviceList[0])[DiscoveryProperties.DeviceSerialNumber].ToString(),
                DeviceType = "IdInline"
            };
            // This shared configuration is what ExecuteMeasurement checks for null before
            // measuring, so a measure request before Connect fails with a DeviceMeasureException.
            IdInlineCommunications.DeviceConfiguration = deviceConfiguration;
            MockConfiguration(IdInlineCommunications.DeviceConfiguration);
            var serialNumber = deviceConfiguration.SerialNumber;
            RLog.Info("Instrument Serial Number: " + serialNumber);
            // Connect reports success whenever no exception escapes; failures surface as
            // exceptions rather than as false.
            return true;
        }

        /// <summary>
        /// Performs the action to disconnect from the device.
        /// </summary>
        /// <returns>True or False to signify success.</returns>
        public override Task<bool> Disconnect()
        {
            Console.WriteLine("IdInlineDevice.Disconnect()");
            // Disconnect always reports success once the camera stop call returns.
            StopCamera();
            return Task.FromResult(true);
        }

        /// <summary>
        /// Implements a command to pass to the device.
        /// </summary>
        /// <param name="commandKey">The key of the command to pass.</param>
        /// <param name="parameters">The parameters to accompany the command.</param>
        public override async Task ExecuteCommand(
            string commandKey,
            IEnumerable<DeviceCommandParameter>? parameters = null)
        {
            Console.WriteLine($"IdInlineDevice.Command {commandKey}, {String.Join(", ", (parameters ?? Array.Empty<DeviceCommandParameter>()).Select(parameter => parameter.Value))}");
            // No command is sent to the instrument; the call only logs and waits two seconds.
            await Task.Delay(2000);
        }
        
        /// <summary>
        /// Gets an image from the device.
        /// </summary>
        /// <param name="sourceKeyRaw">The device stream/source to retrieve the image from.</param>
        /// <param name="exposureTimeMilliseconds">(Optional) The exposure time of the image, if specified.</param>
        public override Task<(byte[] imageBytes, string mimeType)> GetImage(string? sourceKeyRaw, double? exposureTimeMilliseconds)
        {
            // The source key and exposure time are not used; the image always comes from the
            // current camera frame.
            var result = GetImageData();

            using (var stream = new MemoryStream())
            {
                var encoder = new PngBitmapEncoder();
                // The raw frame is cropped into a bitmap first and then re-encoded, so the
                // returned bytes are PNG data whatever format the frame arrived in.
                encoder.Frames.Add(BitmapFrame.Create(CreateBitmapImageWithCrop(result.Item1)));
                encoder.Save(stream);
                // The raw frame's type is replaced by that of the PNG bytes.
                result = (stream.ToArray(), "image/png");
            }
            
            // SpinUntil with a condition that is already true returns true at once, so the encoded
            // result is always returned and the empty bmp branch is not reached.
            return Task.FromResult(SpinWait.SpinUntil(() => true, 1000) ? result : (Array.Empty<byte>(), "image/bmp"));
        }

        /// <summary>
        /// Performs a device based measurement.
        /// </summary>
        /// <param name="measurementKey">The key of the measurement to perform.</param>
        /// <param name="parameters">The parameters to accompany the measurement.</param>
        /// <returns>The measurement processed from the device.</returns>
        public override async Task<MeasurementComponent> ExecuteMeasurement(
            string measurementKey,
            IEnumerable<DeviceCommandParameter>? parameters = null)
        {
            Console.WriteLine($"IdInlineDevice.ExecuteMeasurement {measurementKey}, {String.Join(", ", (parameters ?? Array.Empty<DeviceCommandParameter>()).Select(parameter => parameter.Value))}");

            switch (measurementKey)
            {
                case "measure":
                {
                    // Validate
                    ExceptionHelper.ThrowIfNull<DeviceMeasureException>(IdInlineCommunications.DeviceConfiguration);

                    // All three options default to true, so a measure request with no parameters
                    // aligns, exposes and includes attachments.
                    var align = true;
                    var expose = true;
                    var isIncludeAttachments = true;
                    if (parameters is not null)
                    {
                        foreach (var item in parameters)
                        {
                            // Keys other than the three listed are ignored without error.
                            switch (item.Key)
                            {
                                case "align":
                                    // The value is read as text, so a JSON value from the hub
                                    // reads as well as a bool. Convert.ToBoolean throws a
                                    // FormatException for text other than "true" or "false" in
                                    // any casing, and treats null as false.
                                    align = Convert.ToBoolean(item.Value?.ToString());
                                    break;
                                case "expose":
                                    expose = Convert.ToBoolean(item.Value?.ToString());
                                    break;
                                case "include-attachments":
                                    isIncludeAttachments = Convert.ToBoolean(item.Value?.ToString());
                                    break;
                            }
                        }
                    }
                    // The value 2000 is passed to TakeMeasurement as a fixed argument; callers
                    // cannot change it.
                    return await TakeMeasurement(align, expose, isIncludeAttachments, 2000, IdInlineCommunications.DeviceConfiguration);
                }
                case "tare":
                    // Tare passes the configuration without the null check used for measure, and
                    // after it completes the method falls through to the placeholder result below.
                    await Tare_Instrument_Async(10, IdInlineCommunications.DeviceConfiguration);
                    break;
            }
            // Tare and any unrecognised key both return an empty DeviceInformation component, so
            // an unknown key is not reported as an error.
            return new MeasurementComponent
            {
                Type = MeasurementTypes.DeviceInformation
            };
        }
        
        /// <summary>
        /// Gets the defined commands and all child features such as parameters.
        /// </summary>
        /// <returns>A collection of available commands.</returns>
        public override Task<IEnumerable<DeviceCommandDefinition>> GetCommands()
        {
            // No commands are published, which matches ExecuteCommand having no effect on the
            // instrument.
            return Task.FromResult<IEnumerable<DeviceCommandDefinition>>(new List<DeviceCommandDefinition>
            {
            });
        }

        /// <summary>
        /// Gets the defined measurement triggers and all child features such as parameters.
        /// </summary>
        /// <returns>A collection of available measurement triggers.</returns>
        public override Task<IEnumerable<DeviceCommandDefinition>> GetMeasurementTriggers()
        {
            var result = new List<DeviceCommandDefinition>
            {
                new()
                {
                    // These identifiers and parameter keys must match the strings in the
                    // ExecuteMeasurement switch, or triggers chosen by the host will reach the
                    // fallback result.
                    Identifier = "tare",
                    Title = "IdInline Trigger",
                    Category = "Correction"
                },
                new()
                {
                    Identifier = "measure",
                    Title = "IdInline Trigger",
                    Category = "Measurement",
                    Parameters =
                    [
                        new() {
                            // Parameter keys here must stay identical to those parsed in
                            // ExecuteMeasurement, including the hyphen in include-attachments.
                            Key = "align",
                            Type = DeviceCommandParameterTypes.Boolean,
                            Description = "Auto Align Before Measurement"
                        },
                        new() {
                            Key = "expose",
                            Type = DeviceCommandParameterTypes.Boolean,
                            Description = "Auto Expose Before Measurement"
                        },
                        new() {
                            Key = "include-attachments",
                            Type = DeviceCommandParameterTypes.Boolean,
                            Description = "Specify whether to include the attachments, such as images."
                        }
                    ]
                }
            };
            return Task.FromResult(result.AsEnumerable());
        }
    }
}

using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Stemmer.Cvb;
using Stemmer.Cvb.Driver;
using Stemmer.Cvb.GenApi;
using Jalsavo.Sdk.Devices.Business.Errors;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    public static class IdInlineCommunications
    {
        //Instansiate devices
        public static readonly IList<object> DeviceList = new List<object>();
        static DiscoveryInformation _selectedDevice;
        public static IdtxDevice DeviceConfiguration;
        static Device _activeCamera;
        static Stream _activeCameraStream;
        static NodeMap _deviceNodeMap;

        public static bool CameraOpen;

        private static CommandNode _cameraTrigger;
        private static FloatNode _cameraFrameRate;
        private static readonly object _imageGrabLockObject = new object();
        private static int _frames;
        private static int _framesRaw;
        private static readonly Timer _timer = new Timer(1000);

        /// <summary>
        /// Discover connected cameras and add those with the matching vendor to the device list.
        /// </summary>
        public static Task DiscoverCameras()
        {
            try
            {
                DeviceList.Clear();
                foreach (var discoveredDevice in DeviceFactory.Discover())
                {
                    // Only devices with this vendor string are kept. Each call replaces the list,
                    // so repeated discovery lists each camera once.
                    if(discoveredDevice[DiscoveryProperties.DeviceVendor] == "FILTER")
                        DeviceList.Add(discoveredDevice);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            return Task.CompletedTask;
        }



        /// <summary>
        /// Open the specified camera at the provided index.
        /// </summary>
        /// <param name="cameraIndex">The index of the camera to open</param>
        public static Task OpenCamera(int cameraIndex)
        {
            // cameraIndex must be a valid position in DeviceList, filled by DiscoverCameras;
            // otherwise this throws. A camera that is still open is stopped first, so the new one
            // gets its own stream.
            StopCamera();
            _selectedDevice = (DiscoveryInformation)DeviceList[cameraIndex];
            _selectedDevice.SetParameter("PixelFormat", "0"); //fixes memory allocation error with Mono12 pixel format
            _activeCamera = DeviceFactory.Open(_selectedDevice, AcquisitionStack.PreferVin);
            _deviceNodeMap = _activeCamera.NodeMaps["Device"];
            var cameraPixelFormat = (EnumerationNode)_deviceNodeMap["PixelFormat"];
            cameraPixelFormat.Value = "Mono12";
            ((BooleanNode)_deviceNodeMap["ReverseX"]).Value = true;
            ((BooleanNode)_deviceNodeMap["ReverseY"]).Value = true;
            // The maximum width and height are read after the pixel format and reverse settings
            // are applied.
            IdInlineProcessing.CameraWidth = (int)((IntegerNode)_deviceNodeMap["WidthMax"]).Value;
            IdInlineProcessing.CameraHeight = (int)((IntegerNode)_deviceNodeMap["HeightMax"]).Value;
            ((EnumerationNode)_deviceNodeMap["AcquisitionMode"]).Value = "Continuous";
            ((EnumerationNode)_deviceNodeMap["TriggerMode"]).Value = "On";
            ((EnumerationNode)_deviceNodeMap["TriggerSource"]).Value = "Software";
            ((EnumerationNode)_deviceNodeMap["ExposureAuto"]).Value = "Off";
            ((IntegerNode)_deviceNodeMap["AutoExposureTimeLowerLimit"]).Value = 15; //microseconds
            ((IntegerNode)_deviceNodeMap["AutoExposureTimeUpperLimit"]).Value = 9999500; //microseconds

            NodeMap datastreamNodeMap = _activeCamera.NodeMaps["TLDatastream"];
            ((BooleanNode)datastreamNodeMap["EnablePacketResend"]).Value = false;
            ((BooleanNode)datastreamNodeMap["PassCorruptFrames"]).Value = false;

            _cameraTrigger = _deviceNodeMap["TriggerSoftware"] as CommandNode;
            _cameraFrameRate = _deviceNodeMap["Cust::ResultingFrameRate"] as FloatNode;

            //Get Hardware Width, Height, BitsPerPixel
            IdInlineProcessing.CameraBitsPerPixel= int.Parse(Regex.Replace(cameraPixelFormat.Value, "[^0-9]", ""));
            // 12 bits / 8 = 1.5, which rounds to 2 bytes per pixel, since each 12-bit sample takes
            // two bytes.
            IdInlineProcessing.CameraBytesPerPixel = (int)Math.Round((IdInlineProcessing.CameraBitsPerPixel) / 8.0, 0, MidpointRounding.AwayFromZero); //Needs to round
            IdInlineProcessing.CameraPixelCount = IdInlineProcessing.CameraWidth * IdInlineProcessing.CameraHeight;
            // The buffer is sized once here from the maximum sensor size, e.g. 2048 * 1536 * 2
            // bytes.
            IdInlineProcessing.RawImageBuffer = new byte[IdInlineProcessing.CameraPixelCount * IdInlineProcessing.CameraBytesPerPixel];

            // This applies the node changes above to the device image before the stream is
            // started.
            _activeCamera.ImageRect.Update(DeviceUpdateMode.UpdateDeviceImage);
            CameraOpen = true;
            StartCamera();
            return Task.CompletedTask;
        }



        /// <summary>
        /// Start the camera session.
        /// </summary>
        static void StartCamera()
        {
            // The guard stops a second start while a stream exists, so the stream and the timer
            // handler are only attached once per open.
            if (_activeCameraStream != null || _activeCamera == null) return;
            _activeCameraStream = _activeCamera.Stream;
            _activeCameraStream.Start();
            _timer.Elapsed += TimerElapsed;
            IdInlineConfiguration.RemoteMode = true;
        }

        /// <summary>
        /// Stop the camera session.
        /// </summary>
        public static void StopCamera()
        {
            // Acquisition is aborted before CloseCamera disposes the stream and device. The grab
            // lock keeps this from happening while a frame is being copied.
            lock (_imageGrabLockObject)
            {
                _activeCameraStream?.Abort();
                CloseCamera();
            }
        }

        /// <summary>
        /// Close active camera stream
        /// </summary>
        private static void CloseCamera()
        {
            _deviceNodeMap?.Dispose();
            _activeCameraStream?.Dispose();
            _activeCamera?.Dispose();
            _deviceNodeMap = null;
            _activeCamera = null;
            _activeCameraStream = null;
            _timer.Elapsed -= TimerElapsed;
            IdInlineConfiguration.RemoteMode = false;
            CameraOpen = false;
        }

        /// <summary>
        /// Set camera integration time
        /// </summary>
        public static void Set_Integration_Time(string value)
        {
            // With no open camera only the stored values change. The camera gets the exposure on
            // the next call made while it is open.
            if (_deviceNodeMap != null)
                ((FloatNode)_deviceNodeMap["ExposureTime"]).Value = float.Parse(value);
            IdInlineProcessing.CameraIntegrationTime = value;
            if (DeviceConfiguration != null)
                DeviceConfiguration.IntegrationTime = (int)float.Parse(value);
        }

        private static void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            // This resets both frame counters each time the one-second timer fires.
            _frames = 0; _framesRaw = 0;
        }

        /// <summary>
        /// Trigger a frame capture and copy its raw data into the image buffer.
        /// </summary>
        public static (byte[] Data, string ContentType) GetImageData()
        {
            // The lock keeps trigger, wait and buffer copy together for one caller at a time. The
            // returned array is the shared RawImageBuffer itself, so the next capture overwrites
            // what an earlier caller holds.
            lock (_imageGrabLockObject)
            {
                var attemptsLeft = 10;
                // The timeout is three frame periods in milliseconds, e.g. 50 fps gives 1000 / 50
                // * 3 = 60 ms.
                TimeSpan captureTimeout = new TimeSpan(0, 0, 0, 0, (int)(1000 / _cameraFrameRate.Value * 3)); 
                try
                {
                    // Up to eleven trigger attempts run (counter 10 down to 0). The throw on the
                    // last failed attempt, like any error of the stream, reaches the caller.
                    while (attemptsLeft>=0)
                    {
                        // Each attempt sends a new software trigger, because trigger mode is on
                        // with a software source and no frame arrives without one.
                        _cameraTrigger?.Execute();
                        var frame = _activeCameraStream.WaitFor(captureTimeout, out var waitStatus);

                        if (waitStatus == WaitStatus.Ok)
                        {
                            // The copy length is width * height * bytes per pixel, the same size
                            // RawImageBuffer was allocated with in OpenCamera.
                            Marshal.Copy(frame.Planes[0].GetLinearAccess().BasePtr, IdInlineProcessing.RawImageBuffer, 0, IdInlineProcessing.CameraPixelCount * IdInlineProcessing.CameraBytesPerPixel);
                            break;
                        }
                        else if (attemptsLeft <= 0)
                        {
                            throw new DeviceException(ErrorCodes.E24UnableToCaptureFrameAfterRetries, "Unable to capture camera frame after multiple retries.");
                        }
                        attemptsLeft--;
                    }
                    // The buffer holds the raw pixels, not an encoded image.
                    return (IdInlineProcessing.RawImageBuffer, "application/octet-stream");
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }
    }
}

using System.Collections.Generic;

namespace Jalsavo.Sdk.Devices.Id.Business
{
    public class IdInlineConfiguration
    {
        //Perform no GUI and other server operations
        public static bool RemoteMode = false;
        public static bool AstmEnabled = true;
        public static bool ContinuousModeEnabled = false;
        public static bool AlignmentOnMeasurment = false;
        public static bool AutoExposeOnMeasurement = false;
        public static bool VerticalRoisEnabled = true;
        public static bool HorizontalRoisEnabled = true;

        //Set to swap waviness and transmission readings
        public static bool SwapSharpnessToClarity = false;
        public static bool SwapTransmissionToWaviness = false;

        //Manual Connection to Specific Device
        public static bool AutomaticExternalDeviceDiscoveryEnabled = true;
        public static bool AutomaticPrimaryDeviceDiscoveryEnabled = true;
        public static string[] PreviousPrimaryDevices;

        //Specify number of images averaged per reading (Disabled)
        public static int ImagesPerSample = 1;

        //Images are displayed to the user until completetion starting after measurment attempt is started
        //and continuing for specified duration (outside of remote mode) once data has been set this adds invisible padding to make all measurments take the same amount of time for user experience
        public const int MeasurementDelay = 2000;

        private static double _pixelsPerMm = 83.25; //Default to device 004, verify on install , 124.16 for device 008, { 318, 339 }, { 339, 815 }, { 1311, 835 }, { 1311, 339 }, { 823, 823 } current for 004

        public static bool ApplyConfigurationSettings(IdtxDevice device)
        {
            try
            {
                // A null device becomes one with zeroed crop and area arrays that keeps the current
                // scale and integration time, so the ROI sizes below keep their values.
                if (device == null)
                {
                    device = new IdtxDevice
                    {
                        ImageCropData = new int[4],
                        MeasurementAreaSizeData = new double[4],
                        PixelsPerMm = _pixelsPerMm,
                        IntegrationTime = (int)double.Parse(IdInlineProcessing.CameraIntegrationTime),
                    };
                }
                var config = device;

                IdInlineProcessing.ImageCropOffsets = config.ImageCropData;
                _pixelsPerMm = config.PixelsPerMm;
                IdInlineProcessing.CameraIntegrationTime = config.IntegrationTime.ToString();
                //Calculate sizes
                IdInlineProcessing.TransRoiSize = (int)(4 * _pixelsPerMm) - IdInlineProcessing.TransRoiSizeMod;
                IdInlineProcessing.RoiHeight = (int)(2 * _pixelsPerMm);

                return true;
            }
            catch
            {
                // Any failure while applying the settings returns false, and values already
                // assigned stay in place.
                return false;
            }
        }
        /// <summary>
        /// Set LinearizationValues
        /// </summary>
        public static void SetLinearizationValues(IList<LinearizationPoint> inputValues, IdtxDevice device)
        {
            try
            {
                // There are always ten pairs, each starting as {0, 0}. An entry that is null or
                // "-.-" keeps its zero pair.
                device.AstmCorrectionPoints = new double[10][];
                for (int i = 0; i < device.AstmCorrectionPoints.Length; i++)
                {
                    device.AstmCorrectionPoints[i] = new double[2];
                }
                for(int i=0; i< 10; i++)
                {
                    // Each pair is stored as {ASTM value, raw value}. A parse error, or fewer than
                    // ten inputs, ends the loop and reaches the caller, and pairs filled before
                    // that point are kept.
                    if(inputValues[i].AstmValue != null && inputValues[i].RawIdValue!=null && inputValues[i].AstmValue!="-.-" && inputValues[i].RawIdValue != "-.-")
                    device.AstmCorrectionPoints[i] = new double[] { double.Parse(inputValues[i].AstmValue), double.Parse(inputValues[i].RawIdValue) };
                }
            }
            catch
            {
                throw;
            }
        }
        
        /// <summary>
        /// This fills a device with fixed sample calibration: seven correction pairs running from
        /// {0, 0} to {100, 100}, 124.16 px/mm, and seven points for each ROI set.
        /// </summary>
        public static void MockConfiguration(IdtxDevice device)
        {
            device.ImageCropData = new int[4];
            device.MeasurementAreaSizeData = new double[4];
            device.AstmCorrectionPoints = new double[7][];
            device.TransmissionRoiLocations = new int[7][];
            device.RoiLocations = new int[7][];
            device.AstmCorrectionPoints[0] = new double[2];
            device.AstmCorrectionPoints[1] = new double[2] { 0.62, 0.77 };
            device.AstmCorrectionPoints[2] = new double[2] { 5.71, 5.21 };
            device.AstmCorrectionPoints[3] = new double[2] { 9.97, 9.35 };
            device.AstmCorrectionPoints[4] = new double[2] { 21.72, 19.23 };
            device.AstmCorrectionPoints[5] = new double[2] { 33.84, 31.20 };
            device.AstmCorrectionPoints[6] = new double[2] { 100, 100 };
            device.DarkValue = 1;
            device.PixelsPerMm = 124.16;
            // Transmission ROI entries are {x, y} pairs. The RoiLocations entries below carry a
            // third value.
            device.TransmissionRoiLocations[0] = new int[2] { 815, 835 };
            device.TransmissionRoiLocations[1] = new int[2] { 1311, 339 };
            device.TransmissionRoiLocations[2] = new int[2] { 318, 339 };
            device.TransmissionRoiLocations[3] = new int[2] { 815, 339 };
            device.TransmissionRoiLocations[4] = new int[2] { 1311, 835 };
            device.TransmissionRoiLocations[5] = new int[2] { 318, 835 };
            device.TransmissionRoiLocations[6] = new int[2] { 318, 825 };
            device.RoiLocations[0] = new int[3] { 1552, 934, 2 }; // StartX, EndX, Polarity (0 = light on dark, 1/2 = dark in light)
            device.RoiLocations[1] = new int[3] { 523, 934, 1 };
            device.RoiLocations[2] = new int[3] { 1020, 438, 1 };
            device.RoiLocations[3] = new int[3] { 1055, 438, 2 };
            device.RoiLocations[4] = new int[3] { 1410, 1076, 4 };
            device.RoiLocations[5] = new int[3] { 1162, 544, 3 };
            device.RoiLocations[6] = new int[3] { 417, 1076, 4 };
        }
    }
}

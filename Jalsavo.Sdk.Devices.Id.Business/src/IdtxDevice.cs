/*
 * Serializable data classes for one device: identity strings, integer and double calibration
 * values, crop and measurement-area arrays, jagged arrays of region locations and correction
 * points, a legacy-calibration flag, and an array of pass/fail criteria.
 */
namespace Jalsavo.Sdk.Devices.Id.Business
{
    [Serializable]
    public class IdtxDevice
    {
        public string SerialNumber { get; set; }
        public string DeviceType { get; set; }
        public int IntegrationTime { get; set; }
        public int DarkValue { get; set; }
        public double PixelsPerMm { get; set; }
        public int[] ImageCropData { get; set; }
        public double[] MeasurementAreaSizeData { get; set; }
        public int[][] RoiLocations { get; set; }
        public int[][] TransmissionRoiLocations { get; set; }
        public double[][] AstmCorrectionPoints { get; set; }
        public bool LegacyCalibrationEnabled { get; set; }
        public string CalibrationDate { get; set; }
        public PassFailCriteria[] PassFailCriteria { get; set; }
    }

    /// <summary>
    /// Pairs a numeric Value with a Sign of GreaterThan, LessThan or Disabled. Both are public
    /// fields rather than properties, and the Signs enum is nested inside this class.
    /// </summary>
    [Serializable]
    public class PassFailCriteria
    {
        public double Value;
        public Signs Sign;

        public enum Signs
        {
            GreaterThan,
            LessThan,
            Disabled
        }
    }
}

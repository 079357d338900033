namespace Jalsavo.Sdk.Devices.Aesthetix.Business
{
    using Newtonsoft.Json;

    /// <summary>
    /// Class for Calibration settings
    /// </summary>
    public class CalibrationJsonData
    {
        /// <summary>
        /// Sets the Gloss standard value (50 or 100) - only in Visual Contrast mode
        /// </summary>
        [JsonProperty("gloss_cal_target")]
        public double GlossCalibrationTarget;
        /// <summary>
        /// Sets the Visual Contrast standard value (0 to 100) - only in Visual Contrast mode
        /// </summary>
        [JsonProperty("visual_contrast_cal_target")]
        public double VisualContrastCalibrationTarget;
        /// <summary>
        /// Serialized under the JSON key "radiance_factor"; renaming the field leaves the key
        /// unchanged, but changing the attribute breaks the exchanged format.
        /// </summary>
        [JsonProperty("radiance_factor")]
        public double RadianceFactor;
        /// <summary>
        /// Sets the Profile height standard value (190mm to 196mm) - only in Profile mode
        /// </summary>
        [JsonProperty("height_cal_target")]
        public double HeightCalibrationTarget;
    }

    /// <summary>
    /// Class for Gloss Linearization settings
    /// </summary>
    public class LinearizationCurveJsonData
    {
        /// <summary>
        /// Linearization assigned gloss values
        /// </summary>
        [JsonProperty("Set")]
        public double[] GlossAssignedValues;
        /// <summary>
        /// Linearization measured gloss values 
        /// </summary>
        [JsonProperty("Meas")]
        public double[] GlossMeasuredValues;
    }
}

/*
 * Holds one measurement's results as a flat set of properties: identifying strings, scalar and
 * list values, region coordinates and images. Most properties carry a DbInfo attribute giving a
 * code, a key name, a group label and, for the identifying fields, isImmutable. Numeric and
 * coordinate results are filled from JSON through their JsonProperty names, with point values
 * routed through the custom converters. Every image property and both plot-data properties are
 * JsonIgnore, so code assigns them rather than deserialization. Construction fixes SourceId and
 * DateCreated and presizes the two LED sparkle lists.
 */
using Newtonsoft.Json;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Attributes;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Converters;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

public class CompositeResult
{
    /// <summary>
    /// The id is a new GUID string with its four dashes removed, so 36 characters become 32.
    /// Because the setter is private and there is no JsonProperty attribute, Newtonsoft's default
    /// contract does not write it, so a deserialized instance keeps a freshly generated id rather
    /// than one from the JSON.
    /// </summary>
    [DbInfo("MStr0005", "SourceIdentifier", isImmutable: true, group: "generalInfo")]
    public string SourceId { get; private set; } = Guid.NewGuid().ToString().Replace("-", "");


    /// <summary>
    /// Presized with seven null slots so callers can assign by index 0 to 6 without calling Add.
    /// Count is already 7 before any image is set, so a null entry means that slot was never
    /// assigned.
    /// </summary>
    [JsonIgnore]
    [DbInfo("ImgL0001", "ledSparkleImages", group: "sparkle")]
    public List<ImageSource> LedSparkleImages { get; set; } = new(new ImageSource[7]);

    /// <summary>
    /// Uses the same seven-slot presizing as LedSparkleImages, so an overlay and an image at the
    /// same index can be set independently.
    /// </summary>
    [JsonIgnore]
    [DbInfo("ImgL0002", "ledSparkleOverlays", group: "sparkle")]
    public List<ImageSource> LedSparkleOverlays { get; set; } = new(new ImageSource[7]);

    // Constructor to set the default value of date created to current DateTimeOffset
    public CompositeResult()
    {
        // DateTimeOffset.Now.DateTime yields local wall-clock time with DateTimeKind Unspecified,
        // so the offset is lost. A DateCreated key in incoming JSON replaces this value, because
        // the property has a public setter and is matched by its C# name.
        DateCreated = DateTimeOffset.Now.DateTime;
    }

    // general info ---------------------
    [DbInfo("MStr0002", "Name", isImmutable: true, group: "generalInfo")]
    public string Sample { get; set; }

    /// <summary>
    /// These identifying strings have no JsonProperty attribute, so Newtonsoft matches them by
    /// their C# names. isImmutable is set only on SourceId, Sample, Batch, ModuleId, UserComments
    /// and MeasurementIndex.
    /// </summary>
    [DbInfo("MStr0001", "Batch", isImmutable: true, group: "generalInfo")]
    public string Batch { get; set; }
    
    [DbInfo("MStr0006", "ModuleIdentifier", isImmutable: true, group: "generalInfo")]
    public string ModuleId { get; set; }

    [DbInfo("MStr0003", "Comments", isImmutable: true, group: "generalInfo")]
    public string UserComments { get; set; }

    /// <summary>
    /// Unlike the numeric results below, this is a plain int, so an absent value reads as 0 rather
    /// than null.
    /// </summary>
    [DbInfo("MInt0001", "Index", isImmutable: true, group: "generalInfo")]
    public int MeasurementIndex { get; set; }

    [DbInfo("Str0001", "instrumentSn", group: "generalInfo")]
    public string InstrumentSn { get; set; }

    [DbInfo("DT0001", "dateCreated", group: "generalInfo")]
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Image properties are JsonIgnore: Newtonsoft neither reads nor writes them, so they stay null
    /// after deserialization until code assigns them.
    /// </summary>
    [JsonIgnore]
    [DbInfo("Img0001", "sampleImage", group: "generalInfo")]
    public ImageSource SampleImage { get; set; }

    [JsonIgnore]
    [DbInfo("Img0014", "spotImage", group: "generalInfo")]
    public ImageSource SpotImage { get; set; }

    // cross cut
    [JsonProperty("cross_cut_class_astm")]
    [DbInfo("Str0002", "crossCutClassAstm", group: "crossCut")]
    public string CrossCutClassAstm { get; set; }

    [JsonProperty("cross_cut_class_iso")]
    [DbInfo("Str0003", "crossCutClassIso", group: "crossCut")]
    public string CrossCutClassIso { get; set; }

    /// <summary>
    /// Nullable results stay null when their JSON key is absent, which keeps a missing value
    /// distinct from a reading of 0.
    /// </summary>
    [JsonProperty("cross_cut_percent")]
    [DbInfo("Dbl0017", "crossCutPercent", group: "crossCut")]
    public double? CrossCutPercent { get; set; }

    [JsonIgnore]
    [DbInfo("Img0005", "crossCutImage", group: "crossCut")]
    public ImageSource CrossCutImage { get; set; }

    [JsonIgnore]
    [DbInfo("Img0006", "crossCutFullOverlay", group: "crossCut")]
    public ImageSource CrossCutFullOverlay { get; set; }

    [JsonIgnore]
    [DbInfo("Img0007", "crossCutFoundOverlay", group: "crossCut")]
    public ImageSource CrossCutFoundOverlay { get; set; }

    // scratch
    [JsonProperty("scratch_selection")]
    [DbInfo("Dbl0005", "scratchSelection", group: "scratch")]
    public double? ScratchSelection { get; set; }

    [JsonIgnore]
    [DbInfo("Img0003", "scratchImage", group: "scratch")]
    public ImageSource ScratchImage { get; set; }

    [JsonIgnore]
    [DbInfo("Img0002", "scratchOverlay", group: "scratch")]
    public ImageSource ScratchOverlay { get; set; }

    [JsonIgnore]
    [DbInfo("Img0010", "scratchHorizontalOverlay", group: "scratch")]
    public ImageSource ScratchHorizontalOverlay { get; set; }

    [JsonIgnore]
    [DbInfo("Img0004", "scratchVerticalOverlay", group: "scratch")]
    public ImageSource ScratchVerticalOverlay { get; set; }

    /// <summary>
    /// List results start as null and are created by deserialization only when their key is
    /// present. A missing key leaves null, not an empty list.
    /// </summary>
    [JsonProperty("scratch_length")]
    [DbInfo("DblL0001", "scratchLength", group: "scratch")]
    public List<double> ScratchLength { get; set; }

    [JsonProperty("scratch_vis")]
    [DbInfo("DblL0002", "scratchVisibility", group: "scratch")]
    public List<double> ScratchVisibility { get; set; }

    [JsonProperty("scratch_mean")]
    [DbInfo("DblL0008", "scratchLengthMean", group: "scratch")]
    public List<double> ScratchLengthMean { get; set; }

    [JsonProperty("scratch_area")]
    [DbInfo("DblL0010", "scratchArea", group: "scratch")]
    public List<double> ScratchArea { get; set; }

    [JsonProperty("scratch_count")]
    [DbInfo("DblL0009", "scratchCount", group: "scratch")]
    public List<double> ScratchCount { get; set; }

    [JsonProperty("scratch_vis_mean")]
    [DbInfo("DblL0011", "scratchVisibilityMean", group: "scratch")]
    public List<double> ScratchVisibilityMean { get; set; }

    // sparkle

    [JsonIgnore]
    [DbInfo("Img0009", "sparkleAlbedoImage", group: "sparkle")]
    public ImageSource SparkleAlbedoImage { get; set; }

    /// <summary>
    /// Unlike the other sparkle lists, this one holds integers.
    /// </summary>
    [JsonProperty("sparkle_density")]
    [DbInfo("IntL0001", "sparkleDensity", group: "sparkle")]
    public List<int> SparkleDensity { get; set; }

    [JsonProperty("sparkle_graininess")]
    [DbInfo("Dbl0018", "sparkleGraininess", group: "sparkle")]
    public double? SparkleGraininess { get; set; }

    [JsonProperty("sparkle_rgb_45")]
    [DbInfo("DblL0005", "sparkleRgb45", group: "sparkle")]
    public List<double> SparkleRgb45 { get; set; }

    [JsonProperty("sparkle_rgb_10")]
    [DbInfo("DblL0014", "sparkleRgb10", group: "sparkle")]
    public List<double> SparkleRgb10 { get; set; }

    [JsonProperty("sparkle_visibility_mean")]
    [DbInfo("DblL0006", "sparkleVisibilityMean", group: "sparkle")]
    public List<double> SparkleVisibilityMean { get; set; }

    [JsonProperty("sparkle_area_mean")]
    [DbInfo("DblL0007", "sparkleAreaMean", group: "sparkle")]
    public List<double> SparkleAreaMean { get; set; }

    [JsonProperty("sparkle_monochrome")]
    [DbInfo("DblL0012", "sparkleMonochrome", group: "sparkle")]
    public List<double> SparkleMonochrome { get; set; }

    [JsonProperty("sparkle_brightness_mean")]
    [DbInfo("DblL0013", "sparkleBrightnessMean", group: "sparkle")]
    public List<double> SparkleBrightnessMean { get; set; }


    /// <summary>
    /// This is a jagged nested list. Nothing here requires the inner lists to share a length.
    /// </summary>
    [JsonProperty("sparkle_area_array")]
    [DbInfo("DblLL0002", "sparkleAreaArray", group: "sparkle")]
    public List<List<double>> SparkleAreaArray { get; set; }

    [JsonProperty("sparkle_brightness_array")]
    [DbInfo("DblLL0003", "sparkleBrightnessArray", group: "sparkle")]
    public List<List<double>>? SparkleBrightnessArray { get; set; }

    [JsonProperty("sparkle_hue_array")]
    [DbInfo("DblLL0004", "sparkleHueArray", group: "sparkle")]
    public List<List<double>> SparkleHueArray { get; set; }

    [JsonProperty("sparkle_visibility_array")]
    [DbInfo("DblLL0001", "sparkleVisibilityArray", group: "sparkle")]
    public List<List<double>> SparkleVisibilityArray { get; set; }


    // gloss
    [JsonProperty("gloss")]
    [DbInfo("Dbl0006", "glossValue", group: "gloss")]
    public double? GlossValue { get; set; }

    [JsonProperty("visual_gloss")]
    [DbInfo("Dbl0007", "visualGlossValue", group: "gloss")]
    public double? VisualGlossValue { get; set; }

    /// <summary>
    /// Point resolves to System.Drawing.Point, since System.Windows.Media defines no Point, so
    /// coordinates are integers. The COM value is read through the named converter rather than
    /// Newtonsoft's default Point handling.
    /// </summary>
    [JsonProperty("COM")]
    [DbInfo("P0001", "comPixelCoord", group: "gloss")]
    [JsonConverter(typeof(ConstructPointFromDictionaryConverter))]
    public Point ComPixelCoord { get; set; }

    /// <summary>
    /// Point arrays go through the array variant of the converter. The same attribute pattern
    /// repeats for every region-of-interest property in the haze group.
    /// </summary>
    [JsonProperty("gloss_roi")]
    [DbInfo("PA0001", "glossRoiCoords", group: "gloss")]
    [JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    public Point[] GlossRoiCoords { get; set; }

    /// <summary>
    /// Plot data is JsonIgnore, and its type has no parameterless constructor, so it is built in
    /// code by passing a height array.
    /// </summary>
    [JsonIgnore]
    [DbInfo("Pd3D0002", "gloss3DPlotData", group: "gloss")]
    public _3DPlotData Gloss3DPlotData { get; set; }

    // haze
    [JsonProperty("contrast_haze")]
    [DbInfo("Dbl0012", "contrastHazeValue", group: "haze")]
    public double? ContrastHazeValue { get; set; }

    [JsonProperty("haze_c")]
    [DbInfo("Dbl0011", "hazeCValue", group: "haze")]
    public double? HazeCValue { get; set; }


    [JsonProperty("loghaze_c")]
    [DbInfo("Dbl0010", "logHazeCValue", group: "haze")]
    public double? LogHazeCValue { get; set; }

    [JsonProperty("loghaze")]
    [DbInfo("Dbl0009", "logHazeValue", group: "haze")]
    public double? LogHazeValue { get; set; }

    [JsonProperty("mc_doi")]
    [DbInfo("Dbl0013", "mcDoi", group: "haze")]
    public double? McDoi { get; set; }

    [JsonProperty("visual_contrast")]
    [DbInfo("Dbl0014", "visualContrastValue", group: "haze")]
    public double? VisualContrastValue { get; set; }

    [JsonProperty("visual_haze_indoors")]
    [DbInfo("Dbl0015", "visualHazeIndoorsValue", group: "haze")]
    public double? VisualHazeIndoorsValue { get; set; }

    [JsonProperty("visual_haze_outside")]
    [DbInfo("Dbl0016", "visualHazeOutsideValue", group: "haze")]
    public double? VisualHazeOutsideValue { get; set; }

    [JsonProperty("haze_bottom_roi")]
    [DbInfo("PA0003", "hazeBottomRoiCoords", group: "haze")]
    [JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    public Point[] HazeBottomRoiCoords { get; set; }

    [JsonProperty("haze_top_roi")]
    [DbInfo("PA0002", "hazeTopRoiCoords", group: "haze")]
    [JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    public Point[] HazeTopRoiCoords { get; set; }

    [JsonProperty("mc_bottom_roi")]
    [DbInfo("PA0006", "mcHazeBottomRoiCoords", group: "haze")]
    [JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    public Point[] McHazeBottomRoiCoords { get; set; }

    [JsonProperty("mc_roi")]
    [DbInfo("PA0005", "mcHazeCenterRoiCoords", group: "haze")]
    [JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    public Point[] McHazeCenterRoiCoords { get; set; }

    [JsonProperty("mc_top_roi")]
    [DbInfo("PA0004", "mcHazeTopRoiCoords", group: "haze")]
    [JsonConverter(typeof(ConstructPointArrayFromDictionaryConverter))]
    public Point[] McHazeTopRoiCoords { get; set; }

    // Texture
    [JsonProperty("cell_number")]
    [DbInfo("Int0001", "cellNumber", group: "texture")]
    public int? CellNumber { get; set; }

    [JsonProperty("cell_amplitude")]
    [DbInfo("Dbl0019", "cellAmplitude", group: "texture")]
    public double? CellAmplitude { get; set; }

    [JsonProperty("cell_size")]
    [DbInfo("Dbl0021", "cellSize", group: "texture")]
    public double? CellSize { get; set; }

    [JsonProperty("cell_max")]
    [DbInfo("Dbl0022", "cellMax", group: "texture")]
    public double? CellMax { get; set; }

    [JsonProperty("cell_min")]
    [DbInfo("Dbl0023", "cellMin", group: "texture")]
    public double? CellMin { get; set; }

    [JsonProperty("cell_std")]
    [DbInfo("Dbl0024", "cellStdDev", group: "texture")]
    public double? CellStd { get; set; }

    [JsonProperty("hill_size")]
    [DbInfo("Dbl0025", "hillSize", group: "texture")]
    public double? HillSize { get; set; }

    [JsonProperty("fill_factor")]
    [DbInfo("Dbl0026", "fillFactor", group: "texture")]
    public double? FillFactor { get; set; }

    [JsonProperty("interior_r")]
    [DbInfo("Dbl0027", "textureR", group: "texture")]
    public double? TextureR { get; set; }

    [JsonProperty("interior_rc")]
    [DbInfo("Dbl0028", "textureRc", group: "texture")]
    public double? TextureRc { get; set; }

    [JsonProperty("interior_rv")]
    [DbInfo("Dbl0029", "textureRv", group: "texture")]
    public double? TextureRv { get; set; }

    [JsonProperty("interior_rh")]
    [DbInfo("Dbl0030", "textureRh", group: "texture")]
    public double? TextureRh { get; set; }

    /// <summary>
    /// The storage key is roughnessSa while the JSON name is roughness_std, so the attribute key
    /// and the JSON key must be searched separately.
    /// </summary>
    [JsonProperty("roughness_std")]
    [DbInfo("Dbl0031", "roughnessSa", group: "texture")]
    public double? RoughnessStd { get; set; }

    [JsonProperty("watershed_morphology")]
    [DbInfo("Dbl0032", "watershedMorphology", group: "texture")]
    public double? WatershedMorphology { get; set; }

    [JsonProperty("watershed_selection_percent")]
    [DbInfo("Dbl0033", "watershedSelectionPercent", group: "texture")]
    public double? WatershedSelectionPercent { get; set; }

    [JsonIgnore]
    [DbInfo("Img0012", "cellOverlay", group: "texture")]
    public ImageSource CellOverlay { get; set; }

    [JsonIgnore]
    [DbInfo("Pd3D0001", "texture3DPlotData", group: "texture")]
    public _3DPlotData Texture3DPlotData { get; set; }

    // Waviness
    [JsonProperty("pci_waviness")]
    [DbInfo("Dbl0035", "pciWaviness", group: "waviness")]
    public double? PciWaviness { get; set; }

    [JsonProperty("tension")]
    [DbInfo("Dbl0036", "tension", group: "waviness")]
    public double? Tension { get; set; }

    [JsonProperty("waviness")]
    [DbInfo("Dbl0034", "wavinessValue", group: "waviness")]
    public double? WavinessValue { get; set; }

    [JsonIgnore]
    [DbInfo("Img0013", "wavinessImage", group: "waviness")]
    public ImageSource WavinessImage { get; set; }

    /// <summary>
    /// Labelled generalInfo although it sits among the waviness properties; grouping follows the
    /// attribute, not the position in the class.
    /// </summary>
    [JsonIgnore]
    [DbInfo("Img0008", "surfaceImage", group: "generalInfo")]
    public ImageSource SurfaceImage { get; set; }

    // color-related

    [JsonProperty("surface_colour")]
    [DbInfo("DblL0003", "surfaceRgbMean", group: "color")]
    public List<double> SurfaceRgbMean { get; set; }

	/// <summary>
	/// Read from JSON but carries no DbInfo attribute, unlike the results above.
	/// </summary>
	[JsonProperty("image_names")]
	public string[] ImageNames { get; set; }

    /// <summary>
    /// Neither serialized nor tagged with DbInfo, so this and HdrImageOriginal exist only on the
    /// in-memory object. It is typed BitmapSource, narrower than the ImageSource used elsewhere.
    /// </summary>
    [JsonIgnore]
    public BitmapSource ShapeImageOriginal { get; set; }

    [JsonIgnore]
    public ImageSource HdrImageOriginal { get; set; }



}

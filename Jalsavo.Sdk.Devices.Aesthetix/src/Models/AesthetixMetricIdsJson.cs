/*
 * Holds one boolean flag per metric, mapped to and from a JSON object by the JsonProperty key
 * names rather than the field names. With Newtonsoft.Json, a key missing from the input leaves its
 * flag at false.
 */
using Newtonsoft.Json;

namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

public class AesthetixMetricIdsJson
{
    [JsonProperty("cell")]
    public bool Cell;

    [JsonProperty("contrast")]
    public bool Contrast;

    [JsonProperty("cross_cut")]
    public bool CrossCut;

    [JsonProperty("gloss")]
    public bool Gloss;

    [JsonProperty("grit")]
    public bool Grit;

    [JsonProperty("haze")]
    public bool Haze;

    [JsonProperty("roughness")]
    public bool Roughness;

    [JsonProperty("sharpness")]
    public bool Sharpness;

    [JsonProperty("sparkle")]
    public bool Sparkle;

    [JsonProperty("spot")]
    public bool Spot;

    [JsonProperty("surface_image")]
    public bool SurfaceImage;

    [JsonProperty("visual_contrast")]
    public bool VisualContrast;

    [JsonProperty("visual_gloss")]
    public bool VisualGloss;

    [JsonProperty("visual_haze")]
    public bool VisualHaze;

    [JsonProperty("waviness")]
    public bool Waviness;

    [JsonProperty("pci_waviness")]
    public bool PciWaviness;

    [JsonProperty("tension")]
    public bool Tension;

    /// <summary>
    /// The JSON key is plain scratch, not scratch_linear. The attribute, not the field name,
    /// decides which key fills this flag, so renaming the field leaves the JSON format unchanged.
    /// </summary>
    [JsonProperty("scratch")]
    public bool ScratchLinear;

    [JsonProperty("scratch_radial")]
    public bool ScratchRadial;
}

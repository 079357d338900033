namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

/// <summary>
/// Metric Ids which show up on the device
/// </summary>
public enum MetricIds
{
    /// <summary>
    /// Zero is the default for an unset enum value, so unassigned metrics read as Unknown.
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// Values are explicit so each name keeps a fixed number.
    /// </summary>
    Cell = 1,
    ContrastHaze = 2,
    CrossCut = 3,
    Gloss = 4,
    Grit = 5,
    Haze = 6,
    Roughness = 7,
    ScratchLinear = 8,
    ScratchRadial = 9,
    Sharpness = 10,
    Sparkle = 11,
    Spot = 12,
    Surface = 13,
    VisualContrast = 14,
    VisualGloss = 15,
    VisualHaze = 16,
    Waviness = 17,
    PciWaviness = 18,
    Tension = 19
}

/*
 * Carries four JSON flags saying whether the spec and aspec cameras run and whether each has auto
 * exposure; all are false when a key is absent.
 */
using Newtonsoft.Json;

namespace Jalsavo.Sdk.Devices.Aesthetix.Models;

public class LiveViewJson
{
    [JsonProperty("spec_camera")]
    public bool IsSpecCameraRunning = false;

    [JsonProperty("aspec_camera")]
    public bool IsAspecCameraRunning = false;

    [JsonProperty("spec_auto")]
    public bool IsSpecAutoExposureEnabled = false;

    [JsonProperty("aspec_auto")]
    public bool IsAspecAutoExposureEnabled = false;

}

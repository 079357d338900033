namespace Jalsavo.SeltaVex.Helpers;

public static class OperatingSystemHelper
{
    /// <summary>
    /// The label of the running operating system: "win", "osx" or "linux".
    /// </summary>
    public static string GetOperatingSystemLabel()
    {
        if (OperatingSystem.IsWindows())
            return "win";

        return OperatingSystem.IsMacOS() ? "osx" : "linux";
    }
}

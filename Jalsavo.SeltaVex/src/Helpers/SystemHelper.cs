using System.Reflection;
using System.Runtime.InteropServices;

namespace Jalsavo.SeltaVex.Helpers;

/// <summary>
/// Facts about the machine for the start-up report. Each reads what the running platform offers
/// and answers "n/a" where it offers nothing.
/// </summary>
public static class SystemHelper
{
    private const string NotAvailable = "n/a";
    private const double BytesPerGiB = 1024.0 * 1024 * 1024;

    public static string GetOsInfoWindows() => RuntimeInformation.OSDescription;

    /// <summary>
    /// A hash of the machine id, so the id itself is not written to the log; null when the
    /// machine has none.
    /// </summary>
    public static string? GetUniqueHardwareId()
    {
        const string machineIdPath = "/etc/machine-id";
        return File.Exists(machineIdPath) ? File.ReadAllText(machineIdPath).Trim().ToSha256() : null;
    }

    public static string GetCompanyName() =>
        (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? NotAvailable;

    public static string GetProcessorInfoWindows() => RuntimeInformation.ProcessArchitecture.ToString();

    /// <summary>
    /// Total memory in GiB.
    /// </summary>
    public static double GetRamInfoWindows() => GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / BytesPerGiB;

    /// <summary>
    /// Free memory in GiB.
    /// </summary>
    public static double GetFreeMemoryWindows()
    {
        var memoryInfo = GC.GetGCMemoryInfo();
        return (memoryInfo.TotalAvailableMemoryBytes - memoryInfo.MemoryLoadBytes) / BytesPerGiB;
    }

    public static string GetAntivirusName() => NotAvailable;

    public static string GetGpuInfo() => NotAvailable;
}

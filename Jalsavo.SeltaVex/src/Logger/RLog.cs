using Jalsavo.SeltaVex.Helpers;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace Jalsavo.SeltaVex.Logger;

/// <summary>
/// Logging helper class.
/// </summary>
public static class RLog
{
    /// <summary>
    /// Gets the log filename.
    /// </summary>
    /// <value>The log filename.</value>
    public static string? LogFilename
    {
        get; internal set;
    }

    /// <summary>
    /// Gets a value indicating whether the log is active.
    /// </summary>
    /// <value><c>true</c> if the log is active; otherwise, <c>false</c>.</value>
    public static bool IsActive
    {
        get; private set;
    }

    /// <summary>
    /// Initializes logging.
    /// </summary>
    /// <param name="options">The options.</param>
    /// <exception cref="ArgumentOutOfRangeException">options</exception>
    public static void Initialize(RLogOptions options)
    {
        // Set active
        IsActive = true;

        // Configure
        var loggerConfiguration = new LoggerConfiguration();
        // The enricher adds UtcTimestampTime and UtcTimestampDateTime, which both output templates
        // below rely on.
        loggerConfiguration = loggerConfiguration.Enrich
            .With(new UtcTimestampEnricher())
            .Enrich.WithActivityId();
        // This source gets its own level, so Microsoft.AspNetCore warnings still pass even when
        // the global minimum is Error or Fatal.
        loggerConfiguration = loggerConfiguration.MinimumLevel.Override("Microsoft.AspNetCore", LogEventLevel.Warning);
        loggerConfiguration = options.MinimumLevel switch
        {
            MinimumLevel.Verbose => loggerConfiguration.MinimumLevel.Verbose(),
            MinimumLevel.Debug => loggerConfiguration.MinimumLevel.Debug(),
            MinimumLevel.Information => loggerConfiguration.MinimumLevel.Information(),
            MinimumLevel.Warning => loggerConfiguration.MinimumLevel.Warning(),
            MinimumLevel.Error => loggerConfiguration.MinimumLevel.Error(),
            MinimumLevel.Fatal => loggerConfiguration.MinimumLevel.Fatal(),
            _ => throw new ArgumentOutOfRangeException(
                nameof(options),
                options.MinimumLevel,
                "Invalid minimum level."
            )
        };

        if (options.UseConsole)
        {
            loggerConfiguration = loggerConfiguration.WriteTo.Console(
                outputTemplate: "[{UtcTimestampTime} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                theme: AnsiConsoleTheme.Sixteen
            );
        }

        // The file sink needs both UseFile and a non-empty LogPath; without it LogFilename stays
        // null and the report logs an empty filename.
        if (options.UseFile && !string.IsNullOrEmpty(options.LogPath))
        {
            // With no LogFilename a name of the form yyyyMMdd-HHmmss.log in UTC is used; the hook
            // records the opened file's full name in LogFilename.
            loggerConfiguration = loggerConfiguration.WriteTo.File(
                Path.Combine(options.LogPath, options.LogFilename ?? $"{DateTime.UtcNow:yyyyMMdd-HHmmss}.log"),
                outputTemplate: "[{UtcTimestampDateTime} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                hooks: new LogFileLifecycleHook()
            );
        }

        // Replaces the global Log.Logger; every helper below writes through it, so the startup
        // report must come after this line.
        Log.Logger = loggerConfiguration.CreateLogger();

        // Log product, version, machine and OS
        Info("Application start: {AppStart}", Process.GetCurrentProcess().StartTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff zzz"));
        Info("Command line: {CommandLine}", Environment.CommandLine);
        // Set by the file hook once the sink has opened its file; empty when no file sink opened
        // one.
        Info("Log filename: {Filename}", LogFilename ?? "");

        // Any failure in the system queries is logged as one error and does not stop
        // initialization; lines logged before it stay.
        try
        {
            Info("Version: {Version}", GetCurrentVersion());

            var os = Environment.OSVersion;
            // The service pack part, with its own trailing comma, is inserted only when non-empty.
            var osInfo = $"{os.Platform}, {os.Version}, {(!string.IsNullOrEmpty(os.ServicePack) ? " (" + os.ServicePack + "), " : "")}{(Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit")}";

            Info("Operating System: {OS} ({OsInfo})", SystemHelper.GetOsInfoWindows(), osInfo);

            Info("Machine name: {MachineName}", Environment.MachineName);
            Info("Host ID: {HardwareId}", SystemHelper.GetUniqueHardwareId() ?? "---");
            Info("User name: {UserName} ({UserDomainName})", Environment.UserName, Environment.UserDomainName);
            Info("Company: {Company}", SystemHelper.GetCompanyName());
            Info("Privileged: {Privileged}", Environment.IsPrivilegedProcess);
            // TickCount64 counts milliseconds since system start.
            Info("System uptime: {Uptime}", TimeSpan.FromMilliseconds(Environment.TickCount64));
            Info("Processor: {CPU} ({Count} processors)", SystemHelper.GetProcessorInfoWindows(), Environment.ProcessorCount);
            // Bytes divided by 1024 three times give GiB: 2147483648 bytes print as 2.0.
            Info("RAM: {RAM:F1} GiB (working set {WorkingSet:F1} GiB)", SystemHelper.GetRamInfoWindows(), Environment.WorkingSet / 1024.0 / 1024 / 1024);
            Info("Free Memory: {FreeMemory:F1} GiB", SystemHelper.GetFreeMemoryWindows());
            Info("AV software: {AntiVirusSoftware}", SystemHelper.GetAntivirusName());
            Info("System language: {Language} - {CultureName}", CultureInfo.CurrentUICulture.DisplayName, CultureInfo.CurrentCulture.DisplayName);
            Info("Decimal separator: {Separator}", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
            // broken swiss English display workaround
            var groupSeparatorCodes = string.Concat(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator.Select(c => @"\u" + ((int)c).ToString("X4")));
            Info("Group separator: {Separator}", groupSeparatorCodes);
            Info("GPU: {Gpu}", SystemHelper.GetGpuInfo());
            Info("Runtime version: {Version}", Environment.Version);

            var pathRootPairs = new Dictionary<string, string>
            {
                ["Current directory"] = Environment.CurrentDirectory,
                ["Local application data"] = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                ["Temp path"] = Path.GetTempPath()
            };

            // Pads names to the longest key, "Local application data" (22 chars): "Temp path" (9)
            // gets 13 spaces.
            var maxKeyLength = pathRootPairs.Keys.Max(key => key.Length);

            foreach (var kvp in pathRootPairs)
            {
                Info("{Path}:{Spaces} {PathInfo}", kvp.Key, new string(' ', maxKeyLength - kvp.Key.Length), kvp.Value);
            }

            // Each root is reported once; relative paths give a null or empty root and are
            // dropped.
            var distinctRoots = pathRootPairs.Values
                .Select(Path.GetPathRoot)
                .Distinct()
                .Where(p => !string.IsNullOrEmpty(p))
                .ToList();

            foreach (var root in distinctRoots)
            {
                // root is non-empty because of the filter above.
                var drive = new DriveInfo(root!);
                Info(
                    "Disk {Root}: {UserFree} free to user ({UserFreePercent}), {Free} total free ({FreePercent}), {Total} disk total",
                    root!.Replace(":\\", ""), // To get only the drive letter
                    $"{drive.AvailableFreeSpace / 1024 / 1024:N0} MiB",
                    $"{(double)drive.AvailableFreeSpace / drive.TotalSize:P1}",
                    $"{drive.TotalFreeSpace / 1024 / 1024:N0} MiB",
                    $"{(double)drive.TotalFreeSpace / drive.TotalSize:P1}",
                    $"{drive.TotalSize / 1024 / 1024:N0} MiB");
            }

#if DEBUG
            Info("Build configuration: Debug");
#else
            Info("Build configuration: Release");
#endif
            Info("Debugger attached: {Attached}", Debugger.IsAttached ? "yes" : "no");
            Info("GC Total Memory: {Memory} KiB", GC.GetTotalMemory(false) / 1024);
            Info("GC Latency Mode: {Mode}", System.Runtime.GCSettings.LatencyMode);
            Info("GC Server: {IsServer}", System.Runtime.GCSettings.IsServerGC);
        }
        catch (Exception ex)
        {
            Error(ex, "Unable to load system information.");
        }
    }

    /// <summary>
    /// Closes and flushes the logger.
    /// </summary>
    public static void Close()
    {
        // Logged before the flush so the closing line reaches the sinks.
        Info("Log closed.");
        IsActive = false;
        Log.CloseAndFlush();
    }

    /// <summary>
    /// Gets the current semantic version.
    /// </summary>
    internal static string GetCurrentVersion()
    {
        // GetEntryAssembly can return null, so this assembly is the fallback.
        var entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        // Fallback order: informational version, then the assembly version, then "0.0.0".
        var informationalVersion = entryAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? entryAssembly.GetName().Version?.ToString() ?? "0.0.0";

        if (informationalVersion == "0.0.0")
        {
            informationalVersion = "0.0.0+devmachine";
        }

        // Only the text after the first "+" is kept as metadata; any later "+" parts are dropped.
        var plusSplit = informationalVersion.Split("+");
        var dotSplit = plusSplit.First().Split(".");
        var fullVersion = $"{dotSplit[0]}.{dotSplit[1]}.{dotSplit[2]}";

        if (plusSplit.Length > 1)
        {
            fullVersion += "+" + plusSplit[1];
        }

        return fullVersion;
    }

    /// <summary>
    /// Information level logging.
    /// </summary>
    /// <param name="messageTemplate">The message template.</param>
    /// <param name="values">Values to insert.</param>
    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Info(string messageTemplate, params object[] values)
    {
        // Before Initialize these go to Serilog's default static logger, which writes nothing.
        Log.Information(messageTemplate, values);
    }

    /// <summary>
    /// Information level logging.
    /// </summary>
    /// <param name="exception">The exception object.</param>
    /// <param name="messageTemplate">The message template.</param>
    /// <param name="values">Values to insert.</param>
    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Info(Exception exception, string messageTemplate, params object[] values)
    {
        Log.Information(exception, messageTemplate, values);
    }

    /// <summary>
    /// Warning level logging.
    /// </summary>
    /// <param name="messageTemplate">The message template.</param>
    /// <param name="values">Values to insert.</param>
    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Warning(string messageTemplate, params object[] values)
    {
        Log.Warning(messageTemplate, values);
    }

    /// <summary>
    /// Debug level logging.
    /// </summary>
    /// <param name="exception">The exception object.</param>
    /// <param name="messageTemplate">The message template.</param>
    /// <param name="values">Values to insert.</param>
    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Debug(Exception exception, string messageTemplate, params object[] values)
    {
        Log.Debug(exception, messageTemplate, values);
    }

    /// <summary>
    /// Debug level logging.
    /// </summary>
    /// <param name="messageTemplate">The message template.</param>
    /// <param name="values">Values to insert.</param>
    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Debug(string messageTemplate, params object[] values)
    {
        Log.Debug(messageTemplate, values);
    }

    /// <summary>
    /// Warning level logging.
    /// </summary>
    /// <param name="exception">The exception object.</param>
    /// <param name="messageTemplate">The message template.</param>
    /// <param name="values">Values to insert.</param>
    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Warning(Exception exception, string messageTemplate, params object[] values)
    {
        Log.Warning(exception, messageTemplate, values);
    }

    /// <summary>
    /// Error level logging.
    /// </summary>
    /// <param name="messageTemplate">The message template.</param>
    /// <param name="values">Values to insert.</param>
    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Error(string messageTemplate, params object[] values)
    {
        Log.Error(messageTemplate, values);
    }

    /// <summary>
    /// Error level logging.
    /// </summary>
    /// <param name="exception">The exception object.</param>
    /// <param name="messageTemplate">The message template.</param>
    /// <param name="values">Values to insert.</param>
    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Error(Exception exception, string messageTemplate, params object[] values)
    {
        Log.Error(exception, messageTemplate, values);
    }

    /// <summary>
    /// Fatal level logging.
    /// </summary>
    /// <param name="messageTemplate">The message template.</param>
    /// <param name="values">Values to insert.</param>
    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Fatal(string messageTemplate, params object[] values)
    {
        Log.Fatal(messageTemplate, values);
    }

    /// <summary>
    /// Fatal level logging.
    /// </summary>
    /// <param name="exception">The exception object.</param>
    /// <param name="messageTemplate">The message template.</param>
    /// <param name="values">Values to insert.</param>
    [MessageTemplateFormatMethod("messageTemplate")]
    public static void Fatal(Exception exception, string messageTemplate, params object[] values)
    {
        Log.Fatal(exception, messageTemplate, values);
    }
}

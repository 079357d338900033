/*
 * Serilog file hook that stores the opened stream's full path in RLog.LogFilename, or null for a
 * non-FileStream stream, and logs the new name when a name was already recorded.
 */
using Serilog.Sinks.File;

namespace Jalsavo.SeltaVex.Logger;

public class LogFileLifecycleHook : FileLifecycleHooks
{
    public override Stream OnFileOpened(Stream underlyingStream, System.Text.Encoding encoding)
    {
        var hadFilename = !string.IsNullOrEmpty(RLog.LogFilename);

        RLog.LogFilename = (underlyingStream as FileStream)?.Name;

        if (hadFilename)
        {
            RLog.Info($"Log filename: {RLog.LogFilename}");
        }

        return base.OnFileOpened(underlyingStream, encoding);
    }
}

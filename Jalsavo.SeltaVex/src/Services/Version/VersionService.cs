using Jalsavo.SeltaVex.Logger;

namespace Jalsavo.SeltaVex.Services.Version;

public class VersionService : IVersionService
{
    /// <summary>
    /// The running program's semantic version, as the log reports it at start.
    /// </summary>
    public string GetCurrentVersion()
    {
        return RLog.GetCurrentVersion();
    }
}

/*
 * Checks a remote feed for a newer release of the running app and, when one is found, downloads
 * it, reporting the outcome as a bool. CheckForUpdates puts the operating-system label into the
 * feed address, builds an UpdateManager on it, asks it for updates and downloads the release it
 * finds, keeping both the manager and the found UpdateInfo in fields. Any exception is logged as a
 * warning and turned into false, so callers never see it.
 */
using System;
using System.Threading.Tasks;
using AutomaticInterface;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.SeltaVex.Logger;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace Jalsavo.ElementsHub.Base.AppUpdate;

[GenerateAutomaticInterface("", "", false)]
public class AppUpdateService : IAppUpdateService
{
    private string  _updateUrl = "https://software.updates.example/elements-hub/feature/latest/###operatingSystem###";

    /**
     * Private members
     */
    private UpdateInfo? _newVersion;
    private UpdateManager? _updateManager;

    /**
     * Check updates
     */
    public async Task<bool> CheckForUpdates()
    {
        try
        {
            // The placeholder token is replaced in the field itself, so a later call finds no
            // token left and reuses the address built on the first call.
            _updateUrl = _updateUrl.Replace("###operatingSystem###", OperatingSystemHelper.GetOperatingSystemLabel());
            RLog.Info("Update check: {updateUrl}", _updateUrl);
            _updateManager = new UpdateManager(_updateUrl);
            
            if (!_updateManager.IsInstalled)
            {
                RLog.Info("Update check: Software is running in portable mode, no update check possible.");
            }
            
            RLog.Info("Update check: Checking for updates...");
            _newVersion = await _updateManager.CheckForUpdatesAsync();

            if (_newVersion == null)
            {
                RLog.Info("Update check: No updates found.");
                return false;
            }

            RLog.Info($"Update check: Version {_newVersion.TargetFullRelease.Version} available.");
            
            await _updateManager.DownloadUpdatesAsync(_newVersion);
            // True means the update has been downloaded, not that it has been applied.
            return true;
        }
        catch (Exception e)
        {
            RLog.Warning(e, "Update check: Update check failed.");
            return false;
        }
    }
}

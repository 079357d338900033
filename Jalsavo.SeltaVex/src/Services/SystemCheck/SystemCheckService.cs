/*
 * Instantiates system checks from their types into a run and executes them one after another,
 * reporting each result as soon as it is known. A run must be filled before RunChecks is called,
 * and its checks execute in the order they were added.
 */
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck;

public class SystemCheckService : ISystemCheckService
{
    public SystemCheckRun SpawnSystemCheckRun(params Type[] checkTypes)
    {
        var checkRun = new SystemCheckRun();
        AddChecks(checkRun, checkTypes);
        return checkRun;
    }

    public void AddChecks(SystemCheckRun checkRun, params Type[] checkTypes)
    {
        foreach (var checkType in checkTypes)
        {
            AddCheck(checkRun, checkType);
        }
    }

    /// <summary>
    /// Creates the check through its parameterless constructor; a type that is no ISystemCheck
    /// throws InvalidCastException.
    /// </summary>
    public ISystemCheck AddCheck(SystemCheckRun checkRun, Type checkType, SystemCheckOptions? options = null, string? localizedName = null)
    {
        var check = (ISystemCheck)Activator.CreateInstance(checkType)!;
        // Every check gets options, so a check never sees null Options; AddChecks passes none, so
        // each of its checks gets a fresh default.
        check.Options = options ?? new SystemCheckOptions();
        check.LocalizedName = localizedName ?? check.Name;
        checkRun.Checks.Add(check);
        return check;
    }

    /// <summary>
    /// Runs every check, even after one failed, and is true when none failed. A check that does
    /// not initialize or throws counts as failed.
    /// </summary>
    public async Task<bool> RunChecks(SystemCheckRun checkRun, Action<SystemCheckResult>? onCheckUpdated = null)
    {
        var allPassed = true;

        foreach (var check in checkRun.Checks)
        {
            SystemCheckResult result;
            try
            {
                // Run is only called after Initialize returned true.
                if (await check.Initialize())
                {
                    var (status, message) = await check.Run();
                    result = new SystemCheckResult(check, status, message);
                }
                else
                {
                    result = new SystemCheckResult(check, SystemCheckStatus.Failed, "Initialization failed.");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and its message becomes the result, so the run goes on
                // to the next check.
                RLog.Error(ex, "System check {Name} failed.", check.Name);
                result = new SystemCheckResult(check, SystemCheckStatus.Failed, ex.Message);
            }

            // Any status but Failed keeps allPassed as it is; one Failed result makes it false for
            // good, since &= never sets it back to true.
            allPassed &= result.Status != SystemCheckStatus.Failed;
            onCheckUpdated?.Invoke(result);
        }

        return allPassed;
    }
}

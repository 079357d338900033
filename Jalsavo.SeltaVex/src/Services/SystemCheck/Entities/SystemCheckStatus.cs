using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

/// <summary>
/// Describes the status of a system check.
/// </summary>
public enum SystemCheckStatus
{
    /// <summary>
    /// A system check with this status has not been validated.
    /// </summary>
    Unknown,

    /// <summary>
    /// A system check with this status is being initialized.
    /// </summary>
    Initializing,

    /// <summary>
    /// A system check with this status has been initialized.
    /// </summary>
    Initialized,

    /// <summary>
    /// A system check with this status is running.
    /// </summary>
    Running,

    /// <summary>
    /// A system check with this status has been executed successfully.
    /// </summary>
    Passed,

    /// <summary>
    /// A system check with this status has been evaluated successfully but detected some issues the user should know about.
    /// </summary>
    Warning,

    /// <summary>
    /// A system check with this status could not execute successfully.
    /// </summary>
    Failed
}

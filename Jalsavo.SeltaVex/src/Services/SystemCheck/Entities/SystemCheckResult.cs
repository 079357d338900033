using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

/// <summary>
/// The outcome of one system check, with the message for the user.
/// </summary>
public record SystemCheckResult(ISystemCheck Check, SystemCheckStatus Status, string Message);

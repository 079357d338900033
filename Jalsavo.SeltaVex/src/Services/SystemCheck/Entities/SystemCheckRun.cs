using Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

/// <summary>
/// The checks that run together.
/// </summary>
public class SystemCheckRun
{
    public List<ISystemCheck> Checks { get; } = [];
}

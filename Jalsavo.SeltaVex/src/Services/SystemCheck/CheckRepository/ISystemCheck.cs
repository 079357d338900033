/*
 * One system check: identifier, names, options, an async Initialize returning a bool, and Run
 * returning a status paired with a string.
 */
using Jalsavo.SeltaVex.Services.SystemCheck.Entities;

namespace Jalsavo.SeltaVex.Services.SystemCheck.CheckRepository;

public interface ISystemCheck
{
    int Identifier { get; }

    string Name { get; }

    string LocalizedName { get; set; }

    SystemCheckOptions Options { get; set; }

    Task<bool> Initialize();

    Task<(SystemCheckStatus, string)> Run();
}

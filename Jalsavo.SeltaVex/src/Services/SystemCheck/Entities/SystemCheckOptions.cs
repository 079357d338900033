namespace Jalsavo.SeltaVex.Services.SystemCheck.Entities;

/// <summary>
/// Options handed to a system check before it runs.
/// </summary>
public class SystemCheckOptions
{
}

using System.CodeDom.Compiler;

namespace Jalsavo.ElementsHub.Base.AppUpdate;

[GeneratedCode("AutomaticInterface", "")]
public interface IAppUpdateService
{
    Task<bool> CheckForUpdates();
}

using System.CodeDom.Compiler;

namespace Jalsavo.SeltaVex.Services.Version;

[GeneratedCode("AutomaticInterface", "")]
public interface IVersionService
{
    string GetCurrentVersion();
}

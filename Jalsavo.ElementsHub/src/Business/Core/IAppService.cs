using System.CodeDom.Compiler;

namespace Jalsavo.ElementsHub.Business.Core;

[GeneratedCode("AutomaticInterface", "")]
public interface IAppService
{
    String AppProductName { get; }

    void Initialize();

    void RegisterDeviceClasses();
}

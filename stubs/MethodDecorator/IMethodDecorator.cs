// Stand-in for MethodDecorator.Fody (not served): only the interface that method decorator
// attributes implement. Nothing weaves the calls into decorated methods, so the decorators do not run.
using System.Reflection;

namespace MethodDecorator.Fody.Interfaces;

public interface IMethodDecorator
{
    void Init(object? instance, MethodBase? method, object?[]? args);

    void OnEntry();

    void OnExit();

    void OnException(Exception exception);
}

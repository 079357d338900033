using Jalsavo.SeltaVex.Events;
using Jalsavo.Sdk.Devices.Business.Services.SdkManager.Entities;

namespace Jalsavo.Sdk.Devices.Business.Entities;

/// <summary>
/// The servicing lifecycle of the program context that devices and scanners are created in.
/// </summary>
public interface ILifecycle
{
    ServiceSettings ServiceSettings { get; }

    event AsyncEventHandler? Shutdown;

    Task InitializeService(ServiceSettings settings);

    Task<bool> ShutdownService();
}

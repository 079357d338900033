/*
 * Registers the app's services as singletons and provides AppService, which holds app-wide values
 * derived from the assembly and wires up device support at startup. Initialize first registers the
 * scanner and the device class for each device type key, then starts the update check without
 * awaiting it. CheckForUpdates catches its own exceptions, so a failed check does not reach
 * Initialize.
 */
using System.Reflection;
using AutomaticInterface;
using Microsoft.Extensions.DependencyInjection;
using Jalsavo.ElementsHub.Base.AppUpdate;
using Jalsavo.SeltaVex.Helpers;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Aesthetix.Business;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Mock;
using Jalsavo.Sdk.Devices.Id.Business.IdInline;
using Jalsavo.Sdk.Devices.Id.Business.Mock;

namespace Jalsavo.ElementsHub.Business.Core;

public static class ServiceRegistration
{
    /**
     * Register all dependencies
     */

    public static void RegisterServices(IServiceCollection services)
    {
        // Every registration is a singleton, so the scan, device and command services are each
        // shared by all consumers, and AppService fills the same scan and device instances in
        // RegisterDeviceClasses that everyone else uses.
        services.AddSingleton<SeltaVex.Services.Version.IVersionService, SeltaVex.Services.Version.VersionService>();
        services.AddSingleton<IAppUpdateService, AppUpdateService>();
        services.AddSingleton<IAppService, AppService>();
        services.AddSingleton<SeltaVex.Services.SystemCheck.ISystemCheckService, SeltaVex.Services.SystemCheck.SystemCheckService>();
        services.AddSingleton<IDevicesService, DevicesService>();
        services.AddSingleton<IDevicesScanService, DevicesScanService>();
        services.AddSingleton<IDevicesCommandsService, DevicesCommandsService>();
    }
}

/**
 * Service for all application services
 */
[GenerateAutomaticInterface("", "", false)]
public class AppService : IAppService
{
    /**
     * Public part
     */

    public static readonly Assembly CurrentAssembly = Assembly.GetExecutingAssembly();
    /// <summary>
    /// Static field initializers run in declaration order, so CompanyName and ProductName must stay
    /// above LocalAppData, which reads them; each falls back to a fixed name when the assembly
    /// lacks the attribute.
    /// </summary>
    public static readonly String CompanyName = (CurrentAssembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false).FirstOrDefault() as AssemblyCompanyAttribute)?.Company ?? "Example Company";
    public static readonly String ProductName = (CurrentAssembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false).FirstOrDefault() as AssemblyProductAttribute)?.Product ?? "Jalsavo Elements Hub";
    /// <summary>
    /// Category is a property, so LocalAppData can read it whatever its position; with "feature"
    /// the folder name becomes ProductName plus " - feature", and the replacements leave it
    /// unchanged.
    /// </summary>
    public static String Category => "feature";
    /// <summary>
    /// Per-user data folder; for any category other than "release" the category is appended, e.g.
    /// "Jalsavo Elements Hub - feature". The company name has its dots removed.
    /// </summary>
    public static readonly String LocalAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                                              CompanyName.Replace(".", ""),
                                                              ProductName + (Category == "release" ? string.Empty : " - " + Category.Replace("#", "").Replace("category", "devmachine")));

    /// <summary>
    /// Gives instance access to ProductName for code that holds only the IAppService interface,
    /// such as the Swagger UI titles.
    /// </summary>
    public String AppProductName => ProductName;

    /**
     * Constructor
     */

    private IAppUpdateService _appUpdateService;
    private IDevicesScanService _devicesScanService;
    private IDevicesService _devicesService;

    public AppService(IAppUpdateService appUpdateService,
                      IDevicesScanService devicesScanService,
                      IDevicesService devicesService)
    {
        _appUpdateService  = appUpdateService;
        _devicesScanService = devicesScanService;
        _devicesService     = devicesService;
    }

    /**
     * Initialize
     */

    public void Initialize()
    {
        /**
         * Register all device scanners and device handlers
         */

        RegisterDeviceClasses();

        /**
         * Check for updates
         */

        AsyncHelper.RunAndForget(_appUpdateService.CheckForUpdates());
    }

    /**
     * Register all device classes
     */

    public void RegisterDeviceClasses()
    {
        // Each key is registered with both the scan service and the device service, which ties a
        // scanner to its device class; real and mock variants of each device type get distinct
        // keys.
        _devicesScanService.RegisterDeviceScanner<AesthetixDeviceScanner>("aesthetix");
        _devicesService.RegisterDeviceClass<AesthetixDevice>("aesthetix");
        _devicesScanService.RegisterDeviceScanner<AesthetixMockDeviceScanner>("aesthetix-mock");
        _devicesService.RegisterDeviceClass<AesthetixMockDevice>("aesthetix-mock");

        _devicesScanService.RegisterDeviceScanner<IdInlineDeviceScanner>("id-inline");
        _devicesService.RegisterDeviceClass<IdInlineDevice>("id-inline");
        _devicesScanService.RegisterDeviceScanner<IdInlineMockDeviceScanner>("id-inline-mock");
        _devicesService.RegisterDeviceClass<IdInlineMockDevice>("id-inline-mock");
    }
}

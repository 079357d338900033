/*
 * Startup helpers for the web host: Launch fixes the process culture and sets up RLog from
 * configuration, and UseSwagger adds the Swagger document and UI plus a redirect from the site
 * root. Initialize must run before UseSwagger, because the UI endpoint titles read the product
 * name from the stored IAppService.
 */
using System.Globalization;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Base.Factories;
using Jalsavo.ElementsHub.Business.OutputFormatters;
using Jalsavo.SeltaVex.Logger;
using Jalsavo.SeltaVex.Services.SystemCheck;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesCommands;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.AspNetCore.SwaggerUI;

namespace Jalsavo.ElementsHub.Business.Core;

public static class AppLauncher
{
    /**
     * Initialize the AppService
     */

    private static IAppService _appService = null!;

    public static void Initialize(IAppService appService)
    {
        _appService = appService;
    }

    /**
     * Configure the application before creating the web host builder
     */

    [Log]
    public static void Launch(string[] args, ConfigurationManager configuration)
    {
        // All four culture settings are set to en-US, so number and date formatting do not follow
        // the host machine's locale.
        CultureInfo.CurrentCulture = new CultureInfo("en-US");
        CultureInfo.CurrentUICulture = CultureInfo.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.CurrentCulture;
        Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

        InitializeLogging(configuration);
    }

    /**
     * Initialize all logging
     */

    [Log]
    private static void InitializeLogging(ConfigurationManager configuration)
    {
        var logPath = Path.Combine(AppService.LocalAppData, "Logs");
        var logLevel = configuration["Logging:LogLevel:Default"]?.ToLowerInvariant();
        // The level name is compared in lower case, so "Warning" and "warning" both match; a
        // missing key or an unknown name falls back to Information.
        var jalsavoLogLevel =
            logLevel switch
            {
                "verbose"     => MinimumLevel.Verbose,
                "debug"       => MinimumLevel.Debug,
                "information" => MinimumLevel.Information,
                "warning"     => MinimumLevel.Warning,
                "error"       => MinimumLevel.Error,
                "fatal"       => MinimumLevel.Fatal,
                _             => MinimumLevel.Information
            };
        // The file name carries the UTC start time to the second, so each launch writes its own
        // file in the Logs folder under the per-user data folder.
        var logOptions = new RLogOptions
        {
            UseConsole   = true,
            UseFile      = true,
            MinimumLevel = jalsavoLogLevel,
            LogPath      = logPath,
            LogFilename  = $"{DateTime.UtcNow:yyyyMMdd-HHmmss}-he.log"
        };
        RLog.Initialize(logOptions);
    }

    /**
     * Use Swagger
     */

    [Log]
    public static void UseSwagger(WebApplication webApplication)
    {
        webApplication.UseSwagger();
        webApplication.UseSwaggerUI(options =>
        {
            var apiVersionDescriptionProvider = webApplication.Services.GetRequiredService<IApiVersionDescriptionProvider>();
            foreach (var apiVersion in apiVersionDescriptionProvider.ApiVersionDescriptions)
            {
                // Adds one Swagger endpoint per API version group, titled with the product name
                // and the group name; a group named "v1" shows as "Jalsavo Elements Hub v1".
                options.SwaggerEndpoint($"/swagger/{apiVersion.GroupName}/swagger.json",
                    $"{_appService.AppProductName} {apiVersion.GroupName}");
            }
        });

        webApplication.Use(async (context, next) =>
        {
            // Only the exact root path is redirected, and that request ends here; every other path
            // goes on down the pipeline.
            if (context.Request.Path == "/")
            {
                context.Response.Redirect("/swagger/");
                return;
            }
            await next();
        });
    }
}

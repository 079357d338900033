using Jalsavo.ElementsHub.Base.Factories;
using Jalsavo.ElementsHub.Business.Core;
using Jalsavo.ElementsHub.Business.Mapper;
using Jalsavo.ElementsHub.Business.OutputFormatters;
using Jalsavo.SeltaVex.Logger.Extensions;
using Jalsavo.Sdk.Devices.Business.Services.Devices;
using Jalsavo.Sdk.Devices.Business.Services.DevicesScan;
using Jalsavo.Sdk.Devices.Business.Services.SdkManager.Entities;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using Velopack;

// Velopack handles its install and update hooks before anything else starts.
VelopackApp.Build().Run();

var builder = WebApplication.CreateBuilder(args);
AppLauncher.Launch(args, builder.Configuration);
builder.Host.UseRLog();

ServiceRegistration.RegisterServices(builder.Services);
MapperRegistration.Register(builder.Services);

builder.Services
    .AddControllers(options => options.OutputFormatters.Add(new ImageOutputFormatter()))
    .AddJsonOptions(options => options.JsonSerializerOptions.Converters.Add(new JsonLowerCamelCaseStringEnumConverter()));
builder.Services.AddApiVersioning();
// Group names "v1", and the version substituted into the "v{version:apiVersion}" routes.
builder.Services.AddVersionedApiExplorer(options =>
{
    options.GroupNameFormat = "'v'V";
    options.SubstituteApiVersionInUrl = true;
});
builder.Services.AddSwaggerGen();
// One Swagger document per API version, where AppLauncher.UseSwagger's endpoints point.
builder.Services.AddOptions<SwaggerGenOptions>().Configure<IApiVersionDescriptionProvider>((options, provider) =>
{
    foreach (var description in provider.ApiVersionDescriptions)
    {
        options.SwaggerDoc(description.GroupName, new OpenApiInfo { Title = AppService.ProductName, Version = description.ApiVersion.ToString() });
    }
});

var app = builder.Build();

// The device SDK services keep their data and logs under the hub's own folder, and stop their
// scans when the hub stops.
var serviceSettings = new ServiceSettings
{
    DataDirectory = Path.Combine(AppService.LocalAppData, "Data"),
    LogDirectory = Path.Combine(AppService.LocalAppData, "Logs")
};
var devicesService = app.Services.GetRequiredService<IDevicesService>();
var devicesScanService = app.Services.GetRequiredService<IDevicesScanService>();
await devicesService.InitializeService(serviceSettings);
await devicesScanService.InitializeService(serviceSettings);
app.Lifetime.ApplicationStopping.Register(() =>
{
    devicesScanService.ShutdownService().GetAwaiter().GetResult();
    devicesService.ShutdownService().GetAwaiter().GetResult();
});

var appService = app.Services.GetRequiredService<IAppService>();
AppLauncher.Initialize(appService);
appService.Initialize();

AppLauncher.UseSwagger(app);
app.MapControllers();
app.Run();

/// <summary>
/// The hub's entry point, public for the HTTP tests.
/// </summary>
public partial class Program;

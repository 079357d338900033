/*
 * Serves a read-only GET endpoint that reports the version returned by the injected version
 * service. Each request builds a new DTO holding that version and a freshly constructed
 * component-version value, and returns it as HTTP 200 JSON.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Jalsavo.ElementsHub.Base.Aspects;
using Jalsavo.ElementsHub.Endpoints.System.Satellite;
using Jalsavo.SeltaVex.Services.Version;

namespace Jalsavo.ElementsHub.Endpoints.System;

[ApiController]
[ApiVersion("1.0")]
[Tags("System")]
[Route("v{version:apiVersion}/system")]
public class SystemV1Controller : ControllerBase
{
    private readonly IVersionService _versionService;

    public SystemV1Controller(IVersionService versionService)
    {
        _versionService = versionService;
    }

    /// <summary>
    /// Get api and SDK version.
    /// </summary>
    /// <returns>HTTP 200 response with version containers. </returns>
    [Route("version")]
    [HttpGet]
    [ProducesResponseType(typeof(VersionV1Dto), StatusCodes.Status200OK, "application/json")]
    [Log]
    public IActionResult GetVersion()
    {
        // ComponentVersions gets a freshly constructed, non-null instance and nothing is added to
        // it here.
        var dto = new VersionV1Dto { Version = _versionService.GetCurrentVersion(),
                                     ComponentVersions = new() };
        return Ok(dto);
    }
    
}

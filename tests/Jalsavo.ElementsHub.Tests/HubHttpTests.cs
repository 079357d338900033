/*
 * Drives the hub's REST API over the in-memory test server. It covers swagger and the version,
 * device scans, available and connected devices, measurement triggers, and both measurement
 * container formats. Errors are checked by HTTP status and by the code prefix of the body through
 * AssertError. All the tests share one hub through the collection fixture, so they find their
 * devices by class rather than assume an empty hub.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Jalsavo.ElementsHub.Tests;

[Collection(HubCollection.Name)]
public class HubHttpTests(WebApplicationFactory<Program> factory)
{
    /// <summary>
    /// Redirects are not followed, so the root test can see the redirect status and its Location
    /// header.
    /// </summary>
    private readonly HttpClient _client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

    private async Task AssertError(HttpResponseMessage response, HttpStatusCode status, string code)
    {
        Assert.Equal(status, response.StatusCode);
        // An error body starts with its code and a colon, for example "E1: " followed by the
        // message.
        Assert.StartsWith(code + ": ", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task RootRedirectsToSwaggerWhichListsTheApiAndTheVersionAnswers()
    {
        var root = await _client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, root.StatusCode);
        Assert.Equal("/swagger/", root.Headers.Location!.ToString());

        var paths = (await _client.GetJson("/swagger/v1/swagger.json")).GetProperty("paths");
        Assert.True(paths.TryGetProperty("/v1/device-scans", out _));
        Assert.True(paths.TryGetProperty("/v1/devices/{deviceId}", out _));

        var version = await _client.GetJson("v1/system/version");
        // Only the leading three numeric parts are checked, so anything after them is allowed.
        Assert.Matches(@"^\d+\.\d+\.\d+", version.GetProperty("version").GetString());
    }

    [Fact]
    public async Task DeviceScanIsStartedListedReadAndStopped()
    {
        // serialNumberFilter is sent as an explicit null, which the hub must accept.
        var scan = await _client.PostJson("v1/device-scans", new { deviceClass = "id-inline-mock", serialNumberFilter = (string?)null });
        var scanId = scan.GetProperty("identifier").GetString();

        Assert.Contains((await _client.GetJson("v1/device-scans")).EnumerateArray(), s => s.GetProperty("identifier").GetString() == scanId);
        // foundDevices holds serial numbers, not device identifiers, and the mock's serial is
        // 12345.
        Assert.Equal("12345", (await _client.GetJson($"v1/device-scans/{scanId}")).GetProperty("foundDevices")[0].GetString());
        Assert.Equal("running", (await _client.GetJson($"v1/device-scans/{scanId}/status")).GetString());
        await AssertError(await _client.GetAsync("v1/device-scans/unknown"), HttpStatusCode.NotFound, "E1");

        // Deleting a scan returns the scan itself. Its status reads "Finished" here, while the
        // status endpoint above returned lower-case "running".
        var stopped = await (await _client.DeleteAsync($"v1/device-scans/{scanId}")).Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
        Assert.Equal("Finished", stopped.GetProperty("status").GetString());
    }

    [Fact]
    public async Task AvailableDeviceIsListedAndReadInAnyCase()
    {
        var deviceId = await _client.StartScanAndGetDeviceId("aesthetix-mock");

        // The identifier is upper-cased to show that lookup ignores case. The property segment
        // "DEVICECLASS" on the next line is matched the same way.
        var device = await _client.GetJson($"v1/available-devices/{deviceId.ToUpperInvariant()}");
        Assert.Equal("AEX8000000", device.GetProperty("serialNumber").GetString());
        Assert.Equal("aesthetix-mock", await _client.GetStringAsync($"v1/available-devices/{deviceId}/DEVICECLASS"));
        // An unknown device gives E3, while an unknown property of a known device gives E11.
        await AssertError(await _client.GetAsync("v1/available-devices/unknown"), HttpStatusCode.NotFound, "E3");
        await AssertError(await _client.GetAsync($"v1/available-devices/{deviceId}/unknown"), HttpStatusCode.NotFound, "E11");
    }

    [Fact]
    public async Task DeviceIsConnectedListedReadAndDisconnectedInAnyCase()
    {
        var deviceId = await _client.StartScanAndGetDeviceId("id-inline-mock");

        // Connecting with the upper-cased id still returns the identifier as it was listed, in
        // lower case.
        var connected = await _client.PostJson("v1/devices", new { deviceIdentifier = deviceId.ToUpperInvariant() });
        Assert.Equal(deviceId, connected.GetProperty("identifier").GetString());
        Assert.Contains((await _client.GetJson("v1/devices")).EnumerateArray(), d => d.GetProperty("identifier").GetString() == deviceId);
        Assert.Equal("12345", (await _client.GetJson($"v1/devices/{deviceId}")).GetProperty("serialNumber").GetString());
        Assert.Equal("id-inline-mock", await _client.GetStringAsync($"v1/devices/{deviceId}/deviceClass"));
        await AssertError(await _client.GetAsync("v1/devices/unknown"), HttpStatusCode.NotFound, "E5");
        await AssertError(await _client.GetAsync($"v1/devices/{deviceId}/unknown"), HttpStatusCode.NotFound, "E11");

        // The first disconnect returns true. The second hits a device that is no longer connected
        // and gets a 400 with E10, not a 404.
        Assert.True(await (await _client.DeleteAsync($"v1/devices/{deviceId.ToUpperInvariant()}")).Content.ReadFromJsonAsync<bool>());
        await AssertError(await _client.DeleteAsync($"v1/devices/{deviceId}"), HttpStatusCode.BadRequest, "E10");
    }

    [Fact]
    public async Task MeasurementTriggersOfAConnectedDeviceAreListed()
    {
        var deviceId = await _client.StartScanAndGetDeviceId("aesthetix-mock");
        await _client.PostJson("v1/devices", new { deviceIdentifier = deviceId });

        var trigger = Assert.Single((await _client.GetJson($"v1/devices/{deviceId}/measurement-triggers")).EnumerateArray());
        Assert.Equal("measure", trigger.GetProperty("identifier").GetString());
        // An unknown device gives E5 here, the same code as reading it directly.
        await AssertError(await _client.GetAsync("v1/devices/unknown/measurement-triggers"), HttpStatusCode.NotFound, "E5");
    }

    [Fact]
    public async Task TriggeredMeasurementComesBackAsRaeJsonOrRaeFile()
    {
        var deviceId = await _client.StartScanAndGetDeviceId("id-inline-mock");
        await _client.PostJson("v1/devices", new { deviceIdentifier = deviceId });
        var uri = $"v1/devices/{deviceId}/measurement-triggers";

        var json = await _client.PostJson(uri, new { measurementKey = "measure", containerFormat = "raeJson" });
        // raeJson returns a JSON array with one entry per measurement, each holding its component
        // under "comp".
        Assert.Equal("Mock Measurement", json[0].GetProperty("comp").GetProperty("name").GetString());

        // raeBinary comes back as a download named *.rae, which is a zip whose only entry is
        // measurements.json.
        var raeFile = await _client.PostAsJsonAsync(uri, new { measurementKey = "measure", containerFormat = "raeBinary" });
        Assert.EndsWith(".rae", raeFile.Content.Headers.ContentDisposition!.FileName);
        using var archive = new System.IO.Compression.ZipArchive(await raeFile.Content.ReadAsStreamAsync());
        Assert.Equal("measurements.json", Assert.Single(archive.Entries).Name);

        // An unknown measurementKey is a 404 with E15.
        await AssertError(await _client.PostAsJsonAsync(uri, new { measurementKey = "unknown", containerFormat = "raeJson" }), HttpStatusCode.NotFound, "E15");
    }
}

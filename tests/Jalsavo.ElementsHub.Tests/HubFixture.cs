/*
 * Shares one in-memory hub across the HTTP test classes and gives them small JSON helpers for GET,
 * POST and scanning.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Jalsavo.ElementsHub.Tests;

/// <summary>
/// The one hub all HTTP tests share: its start registers process-wide converters once.
/// </summary>
[CollectionDefinition(Name)]
public class HubCollection : ICollectionFixture<WebApplicationFactory<Program>>
{
    /// <summary>
    /// Test classes that name this collection share one factory, and xUnit does not run them in
    /// parallel with each other.
    /// </summary>
    public const string Name = "Hub";
}

internal static class HubClientExtensions
{
    public static async Task<JsonElement> GetJson(this HttpClient client, string uri) =>
        await client.GetFromJsonAsync<JsonElement>(uri);

    public static async Task<JsonElement> PostJson(this HttpClient client, string uri, object body)
    {
        var response = await client.PostAsJsonAsync(uri, body);
        // Any non-success status throws here, so tests that expect an error call PostAsJsonAsync
        // directly instead.
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    /// <summary>
    /// Other classes' devices may also be listed, so the result is filtered by deviceClass and the
    /// first match's identifier is returned.
    /// </summary>
    public static async Task<string> StartScanAndGetDeviceId(this HttpClient client, string deviceClass)
    {
        await client.PostJson("v1/device-scans", new { deviceClass });
        return (await client.GetJson("v1/available-devices")).EnumerateArray()
            .First(device => device.GetProperty("deviceClass").GetString() == deviceClass)
            .GetProperty("identifier").GetString()!;
    }
}

/*
 * Checks hub-wide rules that need no device: the code prefix on error answers, lower camel case
 * enum JSON, and the point readers that the hub's start registers.
 */
using System.Text.Json;
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.ElementsHub.Base.Factories;
using Jalsavo.ElementsHub.Business.Errors;
using Jalsavo.ElementsHub.Endpoints.ConnectedDevices.Satellite;
using Microsoft.AspNetCore.Mvc.Testing;

namespace Jalsavo.ElementsHub.Tests;

[Collection(HubCollection.Name)]
public class HubRulesTests(WebApplicationFactory<Program> factory)
{
    [Fact]
    public void ErrorAnswersPutTheCodeBeforeTheMessageOnce()
    {
        Assert.Equal("E5: Device gone", new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound, "Device gone").Value);
        // A message that already starts with its code is not prefixed a second time.
        Assert.Equal("E5: Device gone", new ApiNotFound(ErrorCodes.E5ConnectedDeviceNotFound, "E5: Device gone").Value);
        Assert.Equal("E10: Not connected", new ApiBadRequest("E10", "Not connected").Value);
        // When the body is an object rather than text, ErrorCode still gives the short code of the
        // ErrorCodes member.
        Assert.Equal("E16", new ApiBadRequest(ErrorCodes.E16ContainerFormatNotRecognized, new object()).ErrorCode);
    }

    [Fact]
    public void EnumsAreReadAndWrittenInLowerCamelCase()
    {
        var options = new JsonSerializerOptions { Converters = { new JsonLowerCamelCaseStringEnumConverter() } };

        Assert.Equal("\"raeBinary\"", JsonSerializer.Serialize(MeasurementContainerFormats.RaeBinary, options));
        Assert.Equal(MeasurementContainerFormats.RaeJson, JsonSerializer.Deserialize<MeasurementContainerFormats>("\"raeJson\"", options));
    }

    [Fact]
    public void LegacyWindowsPointsAreReadAsPoints()
    {
        // The hub's start registers the readers.
        _ = factory.Server;

        // A string "x,y" is read as a System.Drawing.Point, and an array of such strings becomes a
        // Point array.
        Assert.Equal(new System.Drawing.Point(3, 4), TypeSerializationHelper.DeserializeValue("\"3,4\"", "System.Windows.Point"));
        Assert.Equal([new(1, 2), new System.Drawing.Point(3, 4)], (System.Drawing.Point[])TypeSerializationHelper.DeserializeValue("[\"1,2\",\"3,4\"]", "System.Windows.Point[]")!);
    }
}

/*
 * Checks that RaeFileExporter writes measurement tuples both as a JSON string and as a zipped .rae
 * file, using the sample tree from DataVaultEntitiesTests. File data is embedded only when
 * IncludeFiles is set. For the same language, the zip holds the same JSON that the string export
 * returns.
 */
using System.IO.Compression;
using Jalsavo.AppearanceElements.Porters.Business;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.Sdk.Porter.Business;
using Newtonsoft.Json.Linq;

namespace Jalsavo.ElementsHub.Tests;

public class RaeFileExporterTests
{
    /// <summary>
    /// Shared and static, so no test may change it. The meta sets only the source identifier.
    /// </summary>
    private static readonly MeasurementComponentMetaTuple[] _tuples =
        [new() { Meta = new MeasurementMeta { SourceIdentifier = "source" }, Component = DataVaultEntitiesTests.SampleMeasurement() }];

    [Fact]
    public async Task JsonCarriesNamesValuesAndTheFileWhenFilesAreIncluded()
    {
        var (_, json) = await new RaeFileExporter().ExportMeasurementsToJsonString(_tuples, new RaeJsonExportOptions { Language = "en-US", IncludeFiles = true });

        var component = JArray.Parse(json)[0]["comp"]!;
        // The meta is written under short keys such as srcId. The component goes under "comp", and
        // its children under "comps".
        Assert.Equal("source", (string?)JArray.Parse(json)[0]["meta"]!["srcId"]);
        Assert.Equal(["image.id", "haze.id:avg", "rois"], component["comps"]!.Select(c => (string?)c["name"]));
        Assert.Equal(0.9, (double)component["comps"]![1]!["data"]!["value"]!);
        Assert.Equal([0.9, 0.92], component["comps"]![2]!["comps"]![0]!["data"]!["value"]!.Values<double>());
        // File bytes are written as Base64 under BinaryData.
        Assert.Equal(Convert.ToBase64String([1, 2, 3]), (string?)component["comps"]![0]!["data"]!["BinaryData"]);
    }

    [Fact]
    public async Task RaeFileIsAZipOfTheJsonWithoutTheFilesWhenLeftOut()
    {
        var exporter = new RaeFileExporter();
        // IncludeFiles is not set, so the image.id component is left out entirely, as the last
        // assert shows.
        var (_, json) = await exporter.ExportMeasurementsToJsonString(_tuples, new RaeJsonExportOptions { Language = "en-US" });

        var (_, raeFile) = await exporter.ExportMeasurementsToByteArray(_tuples, new RaeBinaryExportOptions { Language = "en-US", CompressionLevel = ExportCompressionLevel.SmallestSize });

        using var archive = new ZipArchive(new MemoryStream(raeFile));
        using var entry = new StreamReader(archive.GetEntry(RaeFileExporter.JsonEntryName)!.Open());
        // The entry's text must match the string export exactly, so the zip adds no other changes
        // to the JSON.
        Assert.Equal(json, await entry.ReadToEndAsync());
        Assert.Equal(["haze.id:avg", "rois"], JArray.Parse(json)[0]["comp"]!["comps"]!.Select(c => (string?)c["name"]));
    }
}

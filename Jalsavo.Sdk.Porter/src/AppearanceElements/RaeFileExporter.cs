using System.Globalization;
using System.IO.Compression;
using System.Text;
using Jalsavo.DataVault.Entities.Business.Helpers;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Converters;
using Newtonsoft.Json;

namespace Jalsavo.AppearanceElements.Porters.Business;

/// <summary>
/// Exports measurements as RAE: the JSON of their generic DTOs, or a .rae file, a ZIP archive that
/// holds that JSON. Each export answers with the number of measurements it holds and its payload.
/// </summary>
public class RaeFileExporter
{
    /// <summary>The entry of a .rae file that holds the RAE JSON.</summary>
    public const string JsonEntryName = "measurements.json";

    public Task<(int, string)> ExportMeasurementsToJsonString(IEnumerable<MeasurementComponentMetaTuple> tuples, RaeJsonExportOptions options)
    {
        var dtos = tuples
            .Select(tuple => options.IncludeFiles ? tuple : tuple with { Component = tuple.Component?.CloneWithoutFiles() })
            .Select(tuple => tuple.ToGenericDto())
            .ToList();

        var json = JsonConvert.SerializeObject(dtos, new JsonSerializerSettings { Culture = new CultureInfo(options.Language) });
        return Task.FromResult((dtos.Count, json));
    }

    public async Task<(int, byte[])> ExportMeasurementsToByteArray(IEnumerable<MeasurementComponentMetaTuple> tuples, RaeBinaryExportOptions options)
    {
        var (count, json) = await ExportMeasurementsToJsonString(tuples, options);

        using var raeFile = new MemoryStream();
        using (var archive = new ZipArchive(raeFile, ZipArchiveMode.Create))
        {
            var entry = archive.CreateEntry(JsonEntryName, (CompressionLevel)options.CompressionLevel);
            await using var entryStream = entry.Open();
            await entryStream.WriteAsync(Encoding.UTF8.GetBytes(json));
        }

        return (count, raeFile.ToArray());
    }
}

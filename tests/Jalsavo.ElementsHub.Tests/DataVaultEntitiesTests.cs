/*
 * Checks the measurement entity conversions. Entity tuples go to generic DTOs and back, and DTOs
 * go to a plain dictionary tree and back. Deep copies must drop file data, and the static registry
 * of custom serializers must keep types with several generic arguments apart. SampleMeasurement
 * builds a tree with three children: a file, a number, and a container holding a number array.
 * RaeFileExporterTests reuses that tree, so changing it changes their expectations too.
 */
using Jalsavo.DataVault.Entities.Base.Helpers;
using Jalsavo.DataVault.Entities.Business.Helpers;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.DataVault.Entities.Business.Tuples;
using Jalsavo.DataVault.Entities.Converters;

namespace Jalsavo.ElementsHub.Tests;

public class DataVaultEntitiesTests
{
    /// <summary>
    /// Internal and static so RaeFileExporterTests can share it. It builds a new tree on each call,
    /// so a test that changes its copy does not affect others.
    /// </summary>
    internal static MeasurementComponent SampleMeasurement() => new()
    {
        Name = "Mock Measurement",
        Type = MeasurementTypes.Component,
        SourceIdentifier = "source",
        Components =
        [
            new() { Name = "image.id", Type = MeasurementTypes.File, Data = new FileBinaryData { MimeType = "image/png", BinaryData = [1, 2, 3] } },
            new() { Name = "haze.id:avg", Type = MeasurementTypes.Number, Data = new SingleMeasurementData { Value = 0.9 } },
            new()
            {
                Name = "rois", Type = MeasurementTypes.Container,
                Components = [new() { Name = "roi.rect.id.haze", Type = MeasurementTypes.NumberArray, Data = new SingleMeasurementData { Value = new[] { 0.9, 0.92 } } }]
            }
        ]
    };

    [Fact]
    public void MeasurementTupleConvertsToGenericDtoAndBack()
    {
        var tuple = new MeasurementComponentMetaTuple { Meta = new MeasurementMeta { SourceIdentifier = "source", Name = "m1" }, Component = SampleMeasurement() };

        var dto = tuple.ToGenericDto();

        Assert.Equal("m1", dto.Meta!.Name);
        // In the sample tree, index 2 is the rois container and index 1 is the number checked
        // next.
        Assert.Equal(MeasurementTypes.Container, dto.Component!.Components![2].Type);
        var number = Assert.IsType<SingleMeasurementDataGenericDto>(dto.Component.Components[1].Data);
        Assert.Equal(0.9, (double)number.Value!);
        // The value keeps its runtime type through the DTO, which is why the cast to double works.
        // ClassType names the data class as text.
        Assert.Equal("SingleMeasurement", number.ClassType);

        var back = dto.ToEntity();

        Assert.Equal("source", back.Meta!.SourceIdentifier);
        var array = Assert.IsType<SingleMeasurementData>(back.Component!.Components![2].Components![0].Data);
        // In the entity round trip, the number array comes back as a double array, so the direct
        // cast works.
        Assert.Equal(new[] { 0.9, 0.92 }, (double[])array.Value!);
        Assert.Equal(new byte[] { 1, 2, 3 }, Assert.IsType<FileBinaryData>(back.Component.Components[0].Data).BinaryData);
    }

    [Fact]
    public void CloneWithoutFilesDropsFileComponentsAndLeavesTheOriginal()
    {
        var measurement = SampleMeasurement();
        // A FileReference is added inside the nested container to show that file components are
        // removed at every level, not only at the top.
        measurement.Components![2].Components!.Add(new MeasurementComponent { Type = MeasurementTypes.FileReference });

        var copy = measurement.CloneWithoutFiles();

        // The File component at index 0 is gone, so rois moves to index 1 and keeps only its
        // number array.
        Assert.Equal(["haze.id:avg", "rois"], copy.Components!.Select(c => c.Name));
        Assert.Single(copy.Components![1].Components!);
        // The original keeps all three children and both nested ones, including the added
        // reference, so the copy is a separate tree.
        Assert.Equal(3, measurement.Components.Count);
        Assert.Equal(2, measurement.Components[2].Components!.Count);
    }

    [Fact]
    public void DictionaryTreeKeepsPlainValuesAndNullableFields()
    {
        var tuple = new MeasurementComponentMetaTupleGenericDto
        {
            Meta = new MeasurementMetaGenericDto { Index = 2, MeasurementType = MeasurementTypes.Component },
            Component = new MeasurementComponentGenericDto { Components = [new() { Data = new SingleMeasurementDataGenericDto { Value = 0.9 } }, new() { Data = new SingleMeasurementDataGenericDto { Value = new[] { 0.9, 0.92 } } }] }
        };

        // The DTO is turned into a dictionary and back. FromDictionary is given the target type
        // and returns object, hence the cast.
        var back = (MeasurementComponentMetaTupleGenericDto)GenericDictionaryConverters.FromDictionary(tuple.ToDictionary(), typeof(MeasurementComponentMetaTupleGenericDto));

        Assert.Equal(2, back.Meta!.Index);
        Assert.Equal(MeasurementTypes.Component, back.Meta.MeasurementType);
        Assert.Equal(0.9, (double)((SingleMeasurementDataGenericDto)back.Component!.Components![0].Data!).Value!);
        // Unlike the entity round trip, an array value comes back here as a sequence of objects,
        // so each element is cast to double.
        Assert.Equal([0.9, 0.92], ((IEnumerable<object>)((SingleMeasurementDataGenericDto)back.Component.Components[1].Data!).Value!).Cast<double>());
    }

    [Fact]
    public void CustomDeserializersOfGenericTypesWithSeveralArgumentsStayApart()
    {
        // Registrations go into a static registry and stay for the rest of the run. These two
        // dictionary types differ only in their second generic argument.
        TypeSerializationHelper.AddCustomSerialization<Dictionary<string, TimeSpan>>(_ => "", _ => "time spans");
        TypeSerializationHelper.AddCustomSerialization<Dictionary<string, Guid>>(_ => "", _ => "guids");
        // This registration by type name also mentions String and Guid. It must not be chosen when
        // Dictionary<string, Guid> is looked up.
        TypeSerializationHelper.AddCustomSerializationByTypeName("Pairs`2[[System.String]], [[System.Guid]]", _ => "", _ => "pairs");

        // The same type name with another assembly version must still resolve to the Guid
        // dictionary's deserializer, so the lookup disregards the version part of the name.
        var otherVersion = typeof(Dictionary<string, Guid>).FullName!.Replace("Version=10.0.0.0", "Version=4.0.0.0");
        Assert.Equal("guids", TypeSerializationHelper.DeserializeValue("{}", otherVersion));
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Jalsavo.DataVault.Entities.Business.Measurements;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using Jalsavo.DataVault.Entities.Business.Meta;
using Jalsavo.SeltaVex.Logger;
using Newtonsoft.Json;
using Jalsavo.Sdk.Devices.Aesthetix.Business.Attributes;
using System.Windows;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Converters
{
    /// <summary>
    /// Converts components and meta to the appropriate models
    /// </summary>
    public class MeasurementComponentToResultConverter
    {
        /// <summary>
        /// A simple static method that validate an adapter test data model
        /// </summary>
        /// <param name="result">The model that is to be validated</param>
        /// <returns>Whether or not the model is valid or not</returns>
        public static bool Adapter_Test(CompositeResult result)
        {
            // Pull out the meta component
            MeasurementMeta meta = ConvertToMeasurementMeta(result);

            // Pull out the measurement component
            MeasurementComponent component = ConvertToMeasurementComponent(result);

            // Check for null. If null then there is no reason to continue
            if (meta == null || component == null)
            {
                return false;
            }

            // Convert them back to a model
            CompositeResult roundTrip = ConvertToResult(meta, component);

            // Get all properties
            PropertyInfo[] props = result.GetType().GetProperties();

            // Create a list for logging
            List<string> logging = new List<string>();

            // Go through and look for all prop's that have the custom attribute
            foreach (PropertyInfo prop in props)
            {
                if (prop.CustomAttributes.Any(a => a.AttributeType == typeof(DbInfo)))
                {
                    // Properties left null on the source are counted as passed. The others are
                    // compared in the form they are stored in, so images, lists and plot data
                    // compare by content rather than by instance.
                    if (prop.GetValue(result) == null || StoredForm(prop, result) == StoredForm(prop, roundTrip))
                    {
                        logging.Add($"Passed: {prop?.Name}");
                    }
                    else
                    {
                        logging.Add($"Failed: {prop?.Name}");
                    }
                }
            }

            // The self-check passes only when no DbInfo property logged a failure; a model with no
            // DbInfo properties passes.
            return !logging.Any(l => l.StartsWith("Failed:", StringComparison.Ordinal));
        }

        /// <summary>
        /// The JSON of a property's value as it is stored in a measurement component
        /// </summary>
        /// <param name="prop">The property with the DbInfo attribute</param>
        /// <param name="result">The model to take the value from</param>
        /// <returns>The stored form of the value</returns>
        private static string StoredForm(PropertyInfo prop, CompositeResult result)
        {
            MeasurementComponent component = new MeasurementComponent();
            AddValue(component, prop.GetCustomAttribute<DbInfo>(), prop, result);
            return JsonConvert.SerializeObject(component);
        }

        /// <summary>
        /// Converts measurement meta and component to a model
        /// </summary>
        /// <param name="measurementMeta">The meta to convert</param>
        /// <param name="measurementComponent">The components to convert</param>
        /// <param name="includeFiles">Include files or not</param>
        /// <returns>The converted model</returns>
        public static CompositeResult ConvertToResult(MeasurementMeta measurementMeta, MeasurementComponent measurementComponent, bool includeFiles = true)
        {
            CompositeResult result = new CompositeResult();

            bool metaPopulated = PopulateResultFromMeasurementMeta(measurementMeta, result);
            // Meta properties are skipped here because the meta pass has already filled them from
            // the meta record.
            bool componentsPopulated = PopulateResultFromMeasurementComponents(measurementComponent, result, includingMeta: false, includeFiles: includeFiles);

            // Either pass failing discards the whole model rather than returning a partial one.
            if (!metaPopulated || !componentsPopulated)
            {
                return null;
            }
            return result;
        }

        /// <summary>
        /// Converts measurement meta and components into a model
        /// </summary>
        /// <param name="measurementMeta">The meta to covnert</param>
        /// <param name="measurementComponent">The components to convert</param>
        /// <param name="resultIn">The model to be updated</param>
        /// <returns>Whether both passes succeeded; on false resultIn may be partly populated</returns>
        public static bool ConvertToResult(MeasurementMeta measurementMeta, MeasurementComponent measurementComponent, CompositeResult resultIn)
        {
            bool metaPopulated = PopulateResultFromMeasurementMeta(measurementMeta, resultIn);
            bool componentsPopulated = PopulateResultFromMeasurementComponents(measurementComponent, resultIn);
            return metaPopulated && componentsPopulated;
        }

        /// <summary>
        /// Converts a model into a measurement component
        /// </summary>
        /// <param name="result">The model to convert</param>
        /// <returns>The converted measurement component data</returns>
        /// <exception cref="ApplicationException"></exception>
        public static MeasurementComponent ConvertToMeasurementComponent(CompositeResult result)
        {
            PropertyInfo[] props = result.GetType().GetProperties();

            // The root is always a container stamped with the source id and a UTC timestamp; every
            // DbInfo value hangs beneath it.
            MeasurementComponent parentComponent = new MeasurementComponent
            {
                SourceIdentifier = result.SourceId,
                SourceTimestamp = result.DateCreated.ToUniversalTime(),
                Type = MeasurementTypes.Container
            };                              

            foreach (PropertyInfo prop in props)
            {
                if (prop.CustomAttributes.Any(a => a.AttributeType == typeof(DbInfo)))
                {
                    // Null properties produce no component at all, so on reading back they stay at
                    // the model's default.
                    if (prop.GetValue(result) != null)
                    {
                        DbInfo dbInfoAttribute = prop.GetCustomAttribute<DbInfo>();
                        if (dbInfoAttribute != null)
                        {
                            string componentId = dbInfoAttribute.DbLocationId;
                            string[] hierarchy = dbInfoAttribute.HierarchicalContainers;
                            // A DbInfo without DbLocationId aborts the whole conversion, since the
                            // id is the key used to match components back to properties.
                            if (componentId != null)
                            {
                                if (hierarchy != null)
                                {
                                    MeasurementComponent currentParent = parentComponent;
                                    foreach (string hierarchyComponent in hierarchy)
                                    {
                                        MeasurementComponent nextContainer;

                                        // Containers are reused by name, so two properties sharing
                                        // a path such as ["A","B"] land under one A/B chain
                                        // instead of two.
                                        if (currentParent.Components?.Any(c => c.Name == hierarchyComponent) == true)
                                        {
                                            nextContainer = currentParent.Components.First(c => c.Name == hierarchyComponent);
                                        }

                                        else
                                        {
                                            nextContainer = new MeasurementComponent() { Type = MeasurementTypes.Container, Name = hierarchyComponent };
                                            AddComponent(currentParent, childComponent: nextContainer);
                                        }

                                        currentParent = nextContainer;
                                    }

                                    // The value goes into the innermost container of the
                                    // hierarchy; an empty hierarchy array leaves currentParent as
                                    // the root.
                                    AddValue(currentParent, dbInfoAttribute, prop, result);
                                }
                                else
                                {
                                    AddValue(parentComponent, dbInfoAttribute, prop, result);
                                }

                            }
                            else
                            {
                                throw new ApplicationException("DbLocationId cannot be null or the database will fail.");
                            }
                        }
                    }
                }
            }

            return parentComponent;
        }

        /// <summary>
        /// Converts a model into measurement meta data
        /// </summary>
        /// <param name="result">The model to convert</param>
        /// <returns>The converted measurement meta data</returns>
        public static MeasurementMeta ConvertToMeasurementMeta(CompositeResult result)
        {
            // Only properties flagged IsMetaData are copied; each one is matched to the meta
            // property whose name equals its DbLocationName.
            var meta = result.GetType().GetProperties().Where(p => p.GetCustomAttribute<DbInfo>()?.IsMetaData == true);

            MeasurementMeta measurementMeta = new MeasurementMeta
            {
                SourceTimestamp = result.DateCreated.ToUniversalTime()
            };

            foreach (var prop in meta)
            {
                if (prop.GetValue(result) != null)
                {
                    DbInfo dbInfoAttribute = prop.GetCustomAttribute<DbInfo>();

                    if (dbInfoAttribute != null)
                    {
                        // A DbLocationName with no matching meta property is skipped without any
                        // error.
                        measurementMeta.GetType().GetProperty(dbInfoAttribute.DbLocationName)?.SetValue(measurementMeta, prop.GetValue(result));
                    }
                }
            }

            return measurementMeta;
        }

        /// <summary>
        /// Populates a result model from measurement meta data
        /// </summary>
        /// <param name="measurementMeta">The meta to convert from</param>
        /// <param name="result">The new result to populate</param>
        private static bool PopulateResultFromMeasurementMeta(MeasurementMeta measurementMeta, CompositeResult result)
        {
            var prop = result.GetType().GetProperties().Where(p => p.GetCustomAttribute<DbInfo>()?.IsMetaData == true);
            PropertyInfo[] metaProps = measurementMeta.GetType().GetProperties();

            // Right now only working for meta
            if (prop != null)
            {
                foreach (var p in prop)
                {
                    DbInfo dbInfoAttribute = p.GetCustomAttribute<DbInfo>();

                    var properties = metaProps.Where(p => p.Name == dbInfoAttribute?.DbLocationName);
                    // More than one match would make the value ambiguous, so the conversion fails
                    // instead of picking one.
                    if (properties.Count() > 1)
                    {
                        RLog.Fatal("DbLocationName cannot be set to the same for more than one meta property or the database will fail.");
                        return false;
                    }
                    PropertyInfo metaProp = properties.FirstOrDefault();
                    if (metaProp != null)
                    {
                        result.GetType().GetProperty(p.Name)?.SetValue(result, metaProp.GetValue(measurementMeta));
                    }
                }

                return true;
            }
            // The query is never null here, so this branch is not reached in practice.
            return false;
        }

        /// <summary>
        /// Populates a result model from measurement components
        /// </summary>
        /// <param name="measurementComponent">The components to convert from</param>
        /// <param name="result">The new result that will be populated</param>
        public static bool PopulateResultFromMeasurementComponents(MeasurementComponent measurementComponent, CompositeResult result, bool includingMeta = false, bool includeFiles = true)
        {
            List<PropertyInfo> props = result.GetType().GetProperties().ToList();

            // Containers are flattened away, so matching relies only on SourceIdentifier and never
            // on where a component sits in the tree.
            List<MeasurementComponent> components = RecursivelyGetNonCompositeComponents(measurementComponent);

            //Handles Migration for future revisions of the underlying data library.
            MeasurementComponentMigration migrator = new MeasurementComponentMigration();

            // A null list means the root had no children; that counts as failure, unlike an empty
            // list.
            if (components != null)
            {
                foreach (MeasurementComponent component in components)
                {
                    // Each component is migrated before matching so that the older stored form
                    // still lines up with the current DbLocationId values.
                    migrator.Migrate(component);

                    // Components are tied back to properties by DbLocationId, which therefore has
                    // to be unique across the model.
                    List<PropertyInfo> properties = props.Where(p => p.GetCustomAttribute<DbInfo>()?.DbLocationId == component.SourceIdentifier).ToList();
                    if (properties.Count > 1)
                    {
                        RLog.Fatal("DbLocationId cannot be set to the same for more than one property or the database will fail.");
                        return false;
                    }
                    PropertyInfo prop = properties.FirstOrDefault();

                    if (prop != null)
                    {
                        // Non-meta properties are always taken; meta properties are taken only
                        // when includingMeta is true.
                        if ((prop.GetCustomAttribute<DbInfo>()?.IsMetaData == false
                            || prop.GetCustomAttribute<DbInfo>()?.IsMetaData == includingMeta))
                        {
                            if (component.Type == MeasurementTypes.Single)
                            {
                                // A missing value is skipped so that the property keeps its
                                // existing value instead of being set to null.
                                if (component.Data?.Value == null)
                                    continue;

                                PropertyInfo? targetProperty = result.GetType().GetProperty(prop.Name);
                                // The stored object is assigned as is, so its runtime type must
                                // match the property type or SetValue throws.
                                targetProperty?.SetValue(result, component.Data.Value);
                            }
                            else if (component.Type == MeasurementTypes.File && includeFiles)
                            {
                                var value = ConvertFileComponent(component, prop);

                                if (value == null)
                                    continue;

                                PropertyInfo? targetProperty = result.GetType().GetProperty(prop.Name);
                                targetProperty?.SetValue(result, value);
                            }
                            else if (component != null && component.Type == MeasurementTypes.List && component.Components != null)
                            {
                                var valueList = new List<object>();

                                foreach (var subComponent in component.Components)
                                {
                                    if (subComponent.Type == MeasurementTypes.File && includeFiles)
                                    {
                                        var value = ConvertFileComponent(subComponent, prop);

                                        if (value != null)
                                        {
                                            valueList.Add(value);
                                        }
                                    }
                                }

                                // Lists are restored only into List<ImageSource> properties, and
                                // an empty result leaves the property untouched.
                                if (valueList.Count > 0 && prop.PropertyType == typeof(List<ImageSource>))
                                {
                                    PropertyInfo? targetProperty = result.GetType().GetProperty(prop.Name);
                                    targetProperty?.SetValue(result, valueList.Cast<ImageSource>().ToList());
                                }
                            }
                        }
                    }
                    // A component with no matching property is logged but does not fail the
                    // conversion.
                    if (prop == null)
                    {
                        RLog.Error($"Could not find a property that matched with a DbLocationId that matches the component. Name: {component.Name}, SourceIdentifier: {component.SourceIdentifier}");
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Recursively gets the non-composite component components
        /// </summary>
        /// <param name="parentComponent">The parent component</param>
        private static List<MeasurementComponent> RecursivelyGetNonCompositeComponents(MeasurementComponent parentComponent)
        {
            List<MeasurementComponent> components = new List<MeasurementComponent>();

            // A parent with no children returns null rather than an empty list; nested containers
            // without children are skipped.
            if (parentComponent.Components == null)
            {
                return null;
            }

            foreach (MeasurementComponent component in parentComponent.Components)
            {
                if (component.Type == MeasurementTypes.Container)
                {
                    var nonCompositeComponents = RecursivelyGetNonCompositeComponents(component);
                    if (nonCompositeComponents != null)
                    {
                        components.AddRange(nonCompositeComponents);
                    }
                }
                else
                {
                    components.Add(component);
                }
            }

            return components;
        }

        /// <summary>
        /// Adds a value in the correct form to the parent component
        /// </summary>
        /// <param name="parentComponent">The parent component</param>
        /// <param name="dbInfo">The db information</param>
        /// <param name="property">The property that contains the value</param>
        /// <param name="result">The result to get the value from</param>
        private static void AddValue(MeasurementComponent parentComponent, DbInfo dbInfo, PropertyInfo property, CompositeResult result)
        {
            // The dispatch is on the declared property type, so a derived type in a property
            // declared as object is stored as a single value.
            if (property.PropertyType == typeof(ImageSource))
            {
                AddImage(
                    parentComponent,
                    valueId: dbInfo.DbLocationId,
                    valueName: dbInfo.DbLocationName,
                    imageSource: (ImageSource)property.GetValue(result)
                );
            }
            else if (property.PropertyType == typeof(List<ImageSource>))
            {
                AddImages(
                    parentComponent,
                    valueId: dbInfo.DbLocationId,
                    valueName: dbInfo.DbLocationName,
                    imageSources: (List<ImageSource>)property.GetValue(result)
                );
            }
            else if (property.PropertyType == typeof(_3DPlotData))
            {
                AddFile(
                    parentComponent,
                    valueId: dbInfo.DbLocationId,
                    valueName: dbInfo.DbLocationName,
                    reference: property.GetValue(result),
                    type: typeof(_3DPlotData)
                );
            }
            else
            {
                AddSingleValue(
                    parentComponent,
                    valueId: dbInfo.DbLocationId,
                    valueName: dbInfo.DbLocationName,
                    value: property.GetValue(result)
                );
            }
        }

        /// <summary>
        /// Adds a single value to a component
        /// </summary>
        /// <param name="parentComponent">The parent component</param>
        /// <param name="valueId">The componentId</param>
        /// <param name="valueName">The name of the value</param>
        /// <param name="value">The value itself</param>
        private static void AddSingleValue(MeasurementComponent parentComponent, string valueId, string valueName, object value)
        {
            if (value == null)
            {
                return;
            }

            // The raw object is stored without conversion; reading it back depends on the store
            // keeping its type.
            MeasurementComponent pngComponent = new MeasurementComponent
            {
                SourceIdentifier = valueId,
                Type = MeasurementTypes.Single,
                Name = valueName,
                Data = new SingleMeasurementData { Value = value }
            };
            parentComponent.Components ??= new List<MeasurementComponent>(); parentComponent.Components.Add(pngComponent);
        }

        /// <summary>
        /// Adds an image to a component
        /// </summary>
        /// <param name="parentComponent">The parent component</param>
        /// <param name="valueId">The componentId</param>
        /// <param name="valueName">The valuename</param>
        /// <param name="imageSource">The imagesource to convert into bytes</param>
        private static void AddImage(MeasurementComponent parentComponent, string valueId, string valueName, ImageSource imageSource)
        {
            if (imageSource == null) return;

            using (var ms = new MemoryStream())
            {
                var e = new PngBitmapEncoder();
                // The cast requires a BitmapSource; any other ImageSource, such as a drawing
                // image, throws here.
                var f = BitmapFrame.Create((BitmapSource)imageSource);
                e.Frames.Add(f);
                e.Save(ms);

                MeasurementComponent fileComponent = new MeasurementComponent
                {
                    SourceIdentifier = valueId,
                    Type = MeasurementTypes.File,
                    Name = valueName,
                    Data = new FileBinaryData
                    {
                        FileIdentifier = null,
                        Filename = valueName,
                        BinaryData = ms.ToArray(),
                        MimeType = "image/png"
                    }
                };

                // The image is always re-encoded as PNG, whatever format it was loaded from.
                parentComponent.Components ??= new List<MeasurementComponent>(); parentComponent.Components.Add(fileComponent);
            }
        }

        /// <summary>
        /// Adds a file to a component
        /// </summary>
        /// <param name="parentComponent">The parent component</param>
        /// <param name="valueId">The componentId</param>
        /// <param name="valueName">The name of the value</param>
        /// <param name="reference">The file itself</param>
        private static void AddFile(MeasurementComponent parentComponent, string valueId, string valueName, object reference, Type type)
        {
            if (reference == null) return;

            JsonSerializer serializer = new JsonSerializer();
            MemoryStream outputStream = new MemoryStream();

            // Disposing the writer flushes it and closes outputStream; ToArray still works on a
            // closed MemoryStream.
            using (StreamWriter sw = new StreamWriter(outputStream, System.Text.Encoding.UTF8))
            {
                // The declared type is passed so that the JSON matches what ConvertFileComponent
                // later deserializes into the property type.
                serializer.Serialize(sw, reference, type);
            }

            MeasurementComponent fileComponent = new MeasurementComponent
            {
                SourceIdentifier = valueId,
                Type = MeasurementTypes.File,
                Name = valueName,
                Data = new FileBinaryData
                {
                    FileIdentifier = null,
                    Filename = valueName,
                    BinaryData = outputStream.ToArray(),
                    MimeType = "application/octet-stream"
                }
            };
            parentComponent.Components ??= new List<MeasurementComponent>(); parentComponent.Components.Add(fileComponent);
        }

        /// <summary>
        /// Adds images to a component
        /// </summary>
        /// <param name="parentComponent">The parent component</param>
        /// <param name="valueId">The componentId</param>
        /// <param name="valueName">The name of the value</param>
        /// <param name="imageSources">The imageSources</param>
        private static void AddImages(MeasurementComponent parentComponent, string valueId, string valueName, List<ImageSource> imageSources)
        {
            if (imageSources == null) return;

            int count = 0;

            MeasurementComponent fileComponentOuter = new MeasurementComponent
            {
                Type = MeasurementTypes.List,
                SourceIdentifier = valueId,
                Name = valueName
            };

            foreach (ImageSource imageSource in imageSources)
            {
                if (imageSource != null)
                {
                    using (var ms = new MemoryStream())
                    {
                        var e = new PngBitmapEncoder();
                        var f = BitmapFrame.Create((BitmapSource)imageSource);
                        e.Frames.Add(f);
                        e.Save(ms);

                        // List entries carry no SourceIdentifier; only the outer list is matched
                        // back to a property, and entries are identified by position.
                        MeasurementComponent fileComponent = new MeasurementComponent
                        {
                            Type = MeasurementTypes.File,
                            Data = new FileBinaryData
                            {
                                FileIdentifier = null,
                                Filename = $"{valueName}_{count}",
                                BinaryData = ms.ToArray(),
                                MimeType = "image/png"
                            }
                        };

                        fileComponentOuter.Components ??= new List<MeasurementComponent>(); fileComponentOuter.Components.Add(fileComponent);
                        count++;
                    }
                }
            }

            // A list made up only of nulls is left out entirely, so on reading back the property
            // keeps its default instead of becoming empty.
            if (fileComponentOuter.Components != null)
            {
                parentComponent.Components ??= new List<MeasurementComponent>();
                parentComponent.Components.Add(fileComponentOuter);
            }
        }


        /// <summary>
        /// Adds a component under another correctly
        /// </summary>
        /// <param name="parentComponent">The parent component</param>
        /// <param name="childComponent">The child component</param>
        private static void AddComponent(MeasurementComponent parentComponent, MeasurementComponent childComponent)
        {
            if (childComponent == null)
            {
                return;
            }

            parentComponent.Components ??= new List<MeasurementComponent>(); parentComponent.Components.Add(childComponent);
        }

        /// <summary>
        /// Converts a file component to its appropriate format
        /// </summary>
        /// <param name="component">The component</param>
        /// <param name="property">The property</param>
        private static object ConvertFileComponent(MeasurementComponent component, PropertyInfo property)
        {
            if (component.Data is FileBinaryData fileBinaryData)
            {
                // Single images and image list entries are both decoded as images; every other
                // type is read as UTF-8 JSON.
                if (property.PropertyType == typeof(ImageSource) || property.PropertyType == typeof(List<ImageSource>))
                {
                    return SharedImageManipulation.LoadImage(fileBinaryData.BinaryData);
                }
                else
                {
                    JsonSerializer serializer = new JsonSerializer();
                    object value;

                    using (StreamReader sr = new StreamReader(new MemoryStream(fileBinaryData.BinaryData), System.Text.Encoding.UTF8))
                    {
                        // Deserialization targets the declared property type, which mirrors the
                        // type passed when the file was written.
                        value = serializer.Deserialize(sr, property.PropertyType);
                    }

                    return value;
                }
            }

            // Data that is not FileBinaryData yields null, and the caller then skips the
            // component.
            return null;
        }
    }
}

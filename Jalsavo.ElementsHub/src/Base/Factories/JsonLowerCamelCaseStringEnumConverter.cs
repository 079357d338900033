/*
 * JSON converter factory that writes any enum as a string with a lowercase first letter and reads
 * such strings back into the enum; each enum type gets its own generic converter, created by
 * reflection.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalsavo.ElementsHub.Base.Factories;

public class JsonLowerCamelCaseStringEnumConverter : JsonConverterFactory
{
    public override bool CanConvert(Type typeToConvert)
    {
        return typeToConvert.IsEnum;
    }

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var converterType = typeof(JsonLowerCamelCaseConverter<>).MakeGenericType(typeToConvert);
        return (JsonConverter)Activator.CreateInstance(converterType)!;
    }

    private class JsonLowerCamelCaseConverter<T> : JsonConverter<T> where T : struct, Enum
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var str = reader.GetString();
            // Convert lowerCamelCase to PascalCase for enum parsing
            str = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(str!.ToLower());
            // The text is lowercased, title-cased and then parsed ignoring case, so "deviceReady"
            // becomes "deviceready", then "Deviceready", and still matches a member named
            // DeviceReady.
            return (T)Enum.Parse(typeToConvert, str, true);
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            // Convert PascalCase to lowerCamelCase for serialization
            var str = char.ToLower(value.ToString()![0]) + value.ToString()!.Substring(1);
            // Only the first character changes, so DeviceReady is written as "deviceReady".
            writer.WriteStringValue(str);
        }
    }
}

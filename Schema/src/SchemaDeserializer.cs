/*
 * Parses a JSON stream or string into a Schema object, with different parser options for each
 * entry point.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Schema
{
    public class SchemaDeserializer
    {
        public static async Task<global::Schema.Schema> DeserializeAsync(Stream schema)
        {
            return await JsonSerializer.DeserializeAsync<global::Schema.Schema>(schema, new JsonSerializerOptions() { PropertyNameCaseInsensitive = true });
        }

        public static global::Schema.Schema Deserialize(string schema)
        {
            // Uses default options, so property names must match their case exactly, unlike
            // DeserializeAsync.
            return JsonSerializer.Deserialize< global::Schema.Schema>(schema);
        }

    }
}

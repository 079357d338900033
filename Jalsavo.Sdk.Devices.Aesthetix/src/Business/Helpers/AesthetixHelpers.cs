/*
 * Turns loosely typed option values into MetricIds arrays. ParseMetricIdsArray returns a ready
 * MetricIds array as it is. For an object list, an object array or a System.Text.Json array
 * element, it passes each entry through ConvertToMetricId and drops entries that cannot be
 * converted. Any other input yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalsavo.Sdk.Devices.Aesthetix.Models;
using System.Text.Json;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Helpers
{
    public static class AesthetixHelpers
    {
        // Parses metricIds options and converts string[] to MetricIds[]
        public static MetricIds[] ParseMetricIdsArray(object value)
        {
            if (value is MetricIds[] metricArray)
                return metricArray;
            if (value is List<object> metricList)
                return metricList.Select(ConvertToMetricId).Where(x => x.HasValue).Select(x => x.Value).ToArray();
            if (value is object[] objArray)
                return objArray.Select(ConvertToMetricId).Where(x => x.HasValue).Select(x => x.Value).ToArray();
            // JSON numbers count only if they fit in an Int32, so 1.5 or 3000000000 is skipped;
            // objects, booleans and nulls are skipped too.
            if (value is JsonElement jElem && jElem.ValueKind == JsonValueKind.Array)
            {
                var ids = new List<MetricIds>();
                foreach (var item in jElem.EnumerateArray())
                {
                    MetricIds? parsed = item.ValueKind switch
                    {
                        JsonValueKind.String => ConvertToMetricId(item.GetString()),
                        JsonValueKind.Number => item.TryGetInt32(out var n) ? ConvertToMetricId(n) : null,
                        _ => null
                    };
                    if (parsed.HasValue)
                        ids.Add(parsed.Value);
                }
                return ids.ToArray();
            }
            return null;
        }

        // Converts a value to Jalsavo.Sdk.Devices.Aesthetix.Models.MetricIds? if possible
        internal static MetricIds? ConvertToMetricId(object obj)
        {
            switch (obj)
            {
                case MetricIds id:
                    return id;
                // Matching ignores case, and Enum.TryParse also accepts numeric strings such as
                // "3".
                case string str when Enum.TryParse<MetricIds>(str, true, out var parsed):
                    return parsed;
                case int i:
                    // The cast does not check that the number names a defined member, so any int
                    // becomes a MetricIds value.
                    return (MetricIds)i;
                case long l:
                    return (MetricIds)(int)l;
                case double d:
                    // Fractions are truncated toward zero, so 2.9 maps to member value 2.
                    return (MetricIds)(int)d;
                default:
                    return null;
            }
        }
    }
}

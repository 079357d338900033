/*
 * Rewrites a MeasurementComponent in place to newer source identifiers and data shapes. Migrate
 * renames "DblL0004" to "IntL0001" and replaces its doubles with integers, then applies any rename
 * found in the instance's moved-identifier map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalsavo.DataVault.Entities.Business.Measurements;

namespace Jalsavo.Sdk.Devices.Aesthetix.Business.Converters
{
    public class MeasurementComponentMigration
    {
        private readonly Dictionary<string, string> _movedIdentifiers = new Dictionary<string, string>();

        public void Migrate(MeasurementComponent component)
        {
            // A component without a source identifier is left untouched, data included.
            if (component.SourceIdentifier == null) return;

            if (component.SourceIdentifier == "DblL0004")
            {
                component.SourceIdentifier = "IntL0001";
                ConvertFromDoubleListToIntList(component);
            }

            // Runs after the rename above, so "IntL0001" is looked up as well.
            if (_movedIdentifiers.TryGetValue(component.SourceIdentifier, out var newIdentifier))
            {
                component.SourceIdentifier = newIdentifier;
            }
        }

        private void ConvertFromDoubleListToIntList(MeasurementComponent component)
        {
            if (!(component.Data is SingleMeasurementData single)) return;

            // List of nullable doubles might appear, this is a rare case but we want to not crash instead just throw the data out
            var nullableListOfDoubles = single.Value as IEnumerable<double?>;
            // The non-nullable form is tried first; if the value is neither form, Data.Value
            // becomes an empty list.
            var listOfDoubles = single.Value as IEnumerable<double>;

            var listOfIntegers = new List<int>();
            if (listOfDoubles != null)
            {
                // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
                listOfIntegers.AddRange(listOfDoubles.Select(d => Convert.ToInt32(d)));
            }
            else
            {
                // Nulls are dropped, so [1.4, null, 2.6] becomes [1, 3].
                listOfIntegers.AddRange(
                    (nullableListOfDoubles ?? Array.Empty<double?>())
                    .Where(d => d != null)
                    .Select(d => Convert.ToInt32(d.Value)));
            }


            component.Data.Value = listOfIntegers;
        }
    }
}

/*
 * Named group of metrics with an access time. The constructor starts Metrics as an empty list, so
 * it is never null after construction.
 */
using System.Collections.Generic;
using Schema;

namespace Jalsavo.DataVault.Entities.Business.CompactMeasurement
{
    public record MeasurementBundle
    {
        public string Identifier { get; set; }

        public required string Name { get; set; }

        public DateTime LastAccessed { get; set; }

        public List<Metric> Metrics { get; set; }

        /// <summary>
        /// Because Name is required, object initializers must set it. Identifier and LastAccessed
        /// keep their defaults unless they are assigned.
        /// </summary>
        public MeasurementBundle()
        {
            this.Metrics = [];
        }
    }
}

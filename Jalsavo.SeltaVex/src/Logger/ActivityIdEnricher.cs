using System.Diagnostics;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Jalsavo.SeltaVex.Logger
{
    /// <summary>
    /// Adds the id of the current activity, such as the HTTP request being served.
    /// </summary>
    public class ActivityIdEnricher : ILogEventEnricher
    {
        /// <inheritdoc />
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory factory)
        {
            // Outside any activity there is nothing to add.
            if (Activity.Current?.Id is { } activityId)
            {
                logEvent.AddPropertyIfAbsent(factory.CreateProperty("ActivityId", activityId, false));
            }
        }
    }

    public static class ActivityIdEnricherExtensions
    {
        public static LoggerConfiguration WithActivityId(this LoggerEnrichmentConfiguration enrich)
        {
            return enrich.With(new ActivityIdEnricher());
        }
    }
}

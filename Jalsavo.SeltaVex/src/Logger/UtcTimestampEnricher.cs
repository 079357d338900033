/*
 * Enricher that adds two preformatted UTC text properties to each log event, a time and a full
 * date-time with milliseconds, and keeps any same-named property already present.
 */
using Serilog.Core;
using Serilog.Events;

namespace Jalsavo.SeltaVex.Logger
{
    /// <summary>
    /// Adds UTC time.
    /// </summary>
    public class UtcTimestampEnricher : ILogEventEnricher
    {
        /// <inheritdoc />
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory factory)
        {
            // No culture is passed, so ':' follows the current culture's time separator.
            logEvent.AddPropertyIfAbsent(factory.CreateProperty("UtcTimestampTime", logEvent.Timestamp.UtcDateTime.ToString("HH:mm:ss.fff"), false));
            logEvent.AddPropertyIfAbsent(factory.CreateProperty("UtcTimestampDateTime", logEvent.Timestamp.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), false));
        }
    }
}

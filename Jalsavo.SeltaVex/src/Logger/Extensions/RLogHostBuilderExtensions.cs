using Microsoft.Extensions.Hosting;
using Jalsavo.SeltaVex.Logger;
using Serilog;
using Serilog.Events;
using Serilog.Extensions.Logging;
using Serilog.Sinks.SystemConsole.Themes;
using Serilog.Sinks.File;

namespace Jalsavo.SeltaVex.Logger.Extensions
{
    /// <summary>
    /// Adds overloads of UseSerilog() to <see cref="IHostBuilder"/>.
    /// </summary>
    public static class RLogHostBuilderExtensions
    {
        /// <summary>
        /// Sets up Serilog for logging in place of Microsoft ILogger.
        /// </summary>
        /// <param name="builder">The host builder to configure.</param>
        /// <param name="logger">A logger to use; when <c>null</c> and <paramref name="configureLogger"/> is null, <see cref="Log"/> static logger will be used.</param>
        /// <param name="dispose">When true, dispose <paramref name="logger"/> when the framework disposes the provider. If the
        /// provider is not part of a service provider (most common usage) this means when the application
        /// exits. This parameter is ignored if the <paramref name="logger"/> is the static <see cref="Log"/>
        /// logger.</param>
        /// <returns>The host builder.</returns>
        public static IHostBuilder UseRLog(this IHostBuilder builder, Serilog.ILogger? logger = null, bool dispose = false)
        {
            // With a null logger the static Log.Logger is used, which is the one RLog.Initialize
            // installs.
            return builder.UseSerilog(logger, dispose, null);
        }

        /// <summary>
        /// Sets up Serilog for logging in place of Microsoft ILogger.
        /// </summary>
        /// <param name="builder">The host builder to configure.</param>
        /// <param name="configureLogger">Delegate that configures a logger.</param>
        /// <param name="preserveStaticLogger">Indicates whether to preserve the value of <see cref="Log.Logger"/>.</param>
        /// <param name="writeToProviders">By default, Serilog does not write events to Microsoft.Extensions.Logging.ILogger
        /// sinks registered through this method. Set this to true to enable that. Beware of the potential for
        /// infinite cycles when using this option - ensure you do not configure the providers you pass to this
        /// method as sinks in <paramref name="configureLogger"/>.</param>
        /// <returns>The host builder.</returns>
        public static IHostBuilder UseRLog(this IHostBuilder builder,
            Action<HostBuilderContext, LoggerConfiguration> configureLogger,
            bool preserveStaticLogger = false,
            bool writeToProviders = false)
        {
            // With preserveStaticLogger false, Serilog sets Log.Logger to the logger built here,
            // so RLog's static helpers then write through the host-configured logger instead of
            // the one from Initialize.
            return builder.UseSerilog(configureLogger, preserveStaticLogger, writeToProviders);
        }

        /// <summary>
        /// Sets up Serilog for logging in place of Microsoft ILogger.
        /// </summary>
        /// <param name="builder">The host builder to configure.</param>
        /// <param name="configureLogger">Delegate that configures a logger.</param>
        /// <param name="preserveStaticLogger">Indicates whether to preserve the value of <see cref="Log.Logger"/>.</param>
        /// <param name="writeToProviders">By default, Serilog does not write events to Microsoft.Extensions.Logging.ILogger
        /// sinks registered through this method. Set this to true to enable that. Beware of the potential for
        /// infinite cycles when using this option - ensure you do not configure the providers you pass to this
        /// method as sinks in <paramref name="configureLogger"/>.</param>
        /// <returns>The host builder.</returns>
        public static IHostBuilder UseRLog(this IHostBuilder builder,
            Action<HostBuilderContext, IServiceProvider, LoggerConfiguration> configureLogger,
            bool preserveStaticLogger = false,
            bool writeToProviders = false)
        {
            // Same as above, but the delegate also receives the service provider, so registered
            // services can be read while configuring the logger.
            return builder.UseSerilog(configureLogger, preserveStaticLogger, writeToProviders);
        }
    }
}

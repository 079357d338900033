namespace Jalsavo.SeltaVex.Logger
{
    /// <summary>
    /// Options for the <see cref="RLog" /> helper.
    /// </summary>
    public class RLogOptions
    {
        /// <summary>
        /// Gets a value indicating whether console logging is enabled. Default is <c>true</c>.
        /// </summary>
        /// <value><c>true</c> if xonsole logging is enabled; otherwise, <c>false</c>.</value>
        public bool UseConsole { get; init; } = true;

        /// <summary>
        /// Gets a value indicating whether file logging is enabled. Default is <c>true</c>.
        /// </summary>
        /// <value><c>true</c> if file logging is enabled; otherwise, <c>false</c>.</value>
        public bool UseFile { get; init; } = true;

        /// <summary>
        /// Gets the minimum logging level.
        /// </summary>
        /// <value>The minimum level.</value>
        public MinimumLevel MinimumLevel { get; init; }

        /// <summary>
        /// Gets the log path.
        /// </summary>
        /// <value>The log path.</value>
        public string? LogPath { get; init; }

        /// <summary>
        /// Gets the log filename.
        /// If not provided, a standard timestamp format is used.
        /// </summary>
        /// <value>The log filename.</value>
        public string? LogFilename { get; init; }
    }
}

/*
 * Log severity thresholds; declaration order numbers them from Verbose 0 up to Fatal 5.
 */
namespace Jalsavo.SeltaVex.Logger;

public enum MinimumLevel
{
    Verbose,
    Debug,
    Information,
    Warning,
    Error,
    Fatal
}

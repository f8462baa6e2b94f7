/*
 * Severity levels for log entries, ordered from Warn (0) up to Fatal.
 */
namespace PD.Core.Logging
{
    public enum LogLevel
    {
        Warn,
        Error,
        Fatal
    }
}

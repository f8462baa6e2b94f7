namespace PD.Core.Logging
{
    public enum LogLevel
    {
        Info,
        Warn,
        Error,
        Fatal
    }
}

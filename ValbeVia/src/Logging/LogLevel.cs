/*
 * Log levels from the most to the least detailed; Logger keeps an entry whose level is at or
 * above the set one, and an Event is always kept.
 */
namespace ValbeVia.Logging
{
    public enum LogLevel
    {
        Debug = 0,
        Info = 1,
        Warn = 2,
        Error = 3,
        Event = 4,
    }
}

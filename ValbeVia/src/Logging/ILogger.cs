/*
 * What callers log through: one method a level, each taking a format string and its arguments,
 * plus Exception for an error with its exception.
 */
using System;

namespace ValbeVia.Logging
{
    public interface ILogger
    {
        void Debug(string format, params object[] args);
        void Info(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Error(string format, params object[] args);
        void Event(string format, params object[] args);
        void Exception(Exception ex, string format, params object[] args);
    }
}

/*
 * Writes diagnostic lines through Trace, using a "CodeMap" category plus a tag for exceptions,
 * information or durations. All output funnels through _Write, which serializes writes on one lock
 * and swallows any failure, so logging from a catch block cannot throw again. Duration logging
 * pairs a start call and a stop call by key, with a running stopwatch kept in a shared dictionary
 * between them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SyvoRix.VELSAZA.Common
{
    #region Xout
    /// <summary>
    /// Thread-safe logging through System.Diagnostics.Trace; never throws.
    /// </summary>
    internal static class Xout
    {
        /// <summary>
        /// Guards both the duration dictionary and the Trace writes. LogDurationStop releases it
        /// before calling _Write, so the lock is never taken twice on one path.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Keyed by names the callers choose; a null key is stored under the empty string.
        /// </summary>
        private static readonly Dictionary<string, Stopwatch> _durations = new Dictionary<string, Stopwatch>();

        //=========================================================================================
        public static void LogExc(Exception exc)
        //=========================================================================================
        {
            LogExc(string.Empty, exc);
        }

        //=========================================================================================
        public static void LogExc(string message, Exception exc)
        //=========================================================================================
        {
            // An empty message leaves a leading space before the exception's ToString text, which
            // includes the stack trace.
            _Write("EXC", string.Format("{0} {1}", message, exc));
        }

        //=========================================================================================
        public static void LogExc(string format, Exception exc, params object[] args)
        //=========================================================================================
        {
            try
            {
                // If format and args do not match, string.Format throws. The raw format is then
                // logged with that formatting exception in place of the original one.
                LogExc(string.Format(format, args), exc);
            }
            catch (Exception e)
            {
                LogExc(format, e);
            }
        }

        //=========================================================================================
        public static void LogInf(string format, params object[] args)
        //=========================================================================================
        {
            LogInf(false, format, args);
        }

        //=========================================================================================
        public static void LogInf(object value)
        //=========================================================================================
        {
            _Write("INF", Convert.ToString(value));
        }

        //=========================================================================================
        public static void LogInf(bool indent, string format, params object[] args)
        //=========================================================================================
        {
            try
            {
                // Without args, the format is written as it is, so braces in a plain message cause
                // no format error.
                string text = (args != null && args.Length > 0) ? string.Format(format, args) : format;
                _Write("INF", indent ? "    " + text : text);
            }
            catch (Exception e)
            {
                LogExc(format, e);
            }
        }

        //=========================================================================================
        public static void LogDurationStart(string key)
        //=========================================================================================
        {
            lock (_lock)
            {
                // Starting a key that is already running replaces its stopwatch, so only the
                // latest start is measured.
                _durations[key ?? string.Empty] = Stopwatch.StartNew();
            }
        }

        //=========================================================================================
        public static void LogDurationStop(string key)
        //=========================================================================================
        {
            Stopwatch sw;
            lock (_lock)
            {
                // A stop without a matching start, or a second stop for the same key, writes
                // nothing.
                if (!_durations.TryGetValue(key ?? string.Empty, out sw))
                {
                    return;
                }
                _durations.Remove(key ?? string.Empty);
            }
            // Written after the lock is released. Example: key "Parse" stopped after 42 ms writes
            // "Parse: 42 ms".
            _Write("DUR", string.Format("{0}: {1} ms", key, sw.ElapsedMilliseconds));
        }

        //=========================================================================================
        private static void _Write(string category, string text)
        //=========================================================================================
        {
            try
            {
                lock (_lock)
                {
                    // The category becomes Trace's prefix, so a line reads like "CodeMap EXC:
                    // ...".
                    Trace.WriteLine(text, "CodeMap " + category);
                }
            }
            catch
            {
            }
        }
    }
    #endregion
}

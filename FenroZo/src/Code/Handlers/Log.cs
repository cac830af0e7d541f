/*
 * Keeps this run's log as a list of entries guarded by one shared lock. Each Add builds a head
 * from the time, the type and an optional job number. It then formats the message into a new entry
 * through LogPosition.Append and only then adds the entry to the list. An entry returned by Add
 * can still be extended; because Append and FetchLog take the same lock, a fetch never reads a
 * builder part-way through an append.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using FenroZo.Code.DataTypes;

namespace FenroZo.Code.Handlers
{
    /// <summary>
    /// The log of this run, kept in memory in the order entries were added. Text is formatted with
    /// Configuration.Locale, so literal braces must come escaped, and the colour markers
    /// (!~Green~, ~Default~) are taken out.
    /// </summary>
    public static class Log
    {
        private static readonly object Lock = new object();
        private static readonly List<LogPosition> Entries = new List<LogPosition>();
        /// <summary>
        /// Matches an optional "!" followed by letters between tildes; a marker containing digits,
        /// such as "~x1~", is kept.
        /// </summary>
        private static readonly Regex Colour = new Regex(@"!?~[A-Za-z]+~");

        /// <summary>
        /// One entry of the log; Append adds text to the end of that same entry.
        /// </summary>
        public class LogPosition
        {
            internal readonly StringBuilder Text = new StringBuilder();

            public LogPosition Append(LogType Type, string Format, params object[] Args)
            {
                // Colour markers are removed after formatting, so a marker passed in through an
                // argument disappears too. A lone brace in Format makes string.Format throw. For
                // example, "{{d}} !~Green~ 100%" becomes "{d}  100%".
                var text = Colour.Replace(string.Format(Configuration.Locale, Format, Args), "");
                lock (Lock)
                {
                    Text.Append(text);
                }
                return this;
            }
        }

        public static LogPosition Add(LogType Type, string Format, params object[] Args)
        {
            // The head is the 24-hour time with milliseconds, then the type name in brackets and a
            // space.
            return Write(string.Format(Configuration.Locale, "{0:HH:mm:ss.fff} [{1}] ", DateTime.Now, Type), Format, Args);
        }

        public static LogPosition Add(LogType Type, int JobId, string Format, params object[] Args)
        {
            // The job number follows a "#", so job 7 adds "#7 " after the type.
            return Write(string.Format(Configuration.Locale, "{0:HH:mm:ss.fff} [{1}] #{2} ", DateTime.Now, Type, JobId), Format, Args);
        }

        public static void Debug(string Title, string Content)
        {
            Add(LogType.Debug, "{0}:\n{1}", Title, Content);
        }

        public static void Debug(int JobId, string Content)
        {
            // Here Content is itself the format string, so braces in it must be doubled. In the
            // other Debug overload the content is passed as an argument and needs no escaping.
            Add(LogType.Debug, JobId, Content);
        }

        public static void Exception(Exception Ex)
        {
            // The exception goes in as an argument, so braces in its text or stack trace cannot
            // break the formatting.
            Add(LogType.Error, "{0}", Ex);
        }

        public static void Exception(Exception Ex, int JobId)
        {
            Add(LogType.Error, JobId, "{0}", Ex);
        }

        public static void Warning(string Message, string StackTrace)
        {
            Add(LogType.Trivial, "{0}\n{1}", Message, StackTrace);
        }

        public static string FetchLog()
        {
            lock (Lock)
            {
                // Entries may themselves hold newlines, so lines of the result do not map
                // one-to-one to entries. An empty log gives an empty string.
                return string.Join("\n", Entries.Select(e => e.Text.ToString()).ToArray());
            }
        }

        private static LogPosition Write(string Head, string Format, object[] Args)
        {
            var entry = new LogPosition();
            // The entry is not yet in the list here, so filling it needs no lock.
            entry.Text.Append(Head);
            entry.Append(LogType.Null, Format, Args);
            lock (Lock)
            {
                Entries.Add(entry);
            }
            return entry;
        }
    }
}

// Stand-in for the framework's logging facade (Fensanix.Foundation.Diagnostics): loggers per type
// that write to the console once a console appender is set, from its level upwards.
using System;

namespace Fensanix.Foundation.Diagnostics
{
    /// <summary>
    /// A logger of one type.
    /// </summary>
    public interface ILog
    {
        void Debug(object message, Exception ex = null);
        void Error(object message, Exception ex = null);
        void ErrorFormat(string format, params object[] args);
    }

    /// <summary>
    /// Hands out loggers; nothing is written until <see cref="SetConsoleAppender"/> is called.
    /// </summary>
    public static class LogProvider
    {
        private static readonly string[] s_levels = { "DEBUG", "INFO", "WARN", "ERROR" };
        private static int s_threshold = int.MaxValue;

        public static ILog GetLogger(Type type)
        {
            return new Logger(type.FullName);
        }

        /// <summary>
        /// Sends messages of the given level ("DEBUG", "INFO", "WARN" or "ERROR") and above to the console.
        /// </summary>
        public static void SetConsoleAppender(string level)
        {
            int index = Array.IndexOf(s_levels, level.ToUpperInvariant());
            if (index < 0) throw new ArgumentException("Unknown log level: " + level, nameof(level));
            s_threshold = index;
        }

        private class Logger : ILog
        {
            private readonly string m_name;

            public Logger(string name) { m_name = name; }

            public void Debug(object message, Exception ex = null) { Write(0, message, ex); }

            public void Error(object message, Exception ex = null) { Write(3, message, ex); }

            public void ErrorFormat(string format, params object[] args) { Write(3, string.Format(format, args), null); }

            private void Write(int level, object message, Exception ex)
            {
                if (level < s_threshold) return;
                Console.WriteLine("{0} {1} - {2}{3}", s_levels[level], m_name, message, ex == null ? "" : Environment.NewLine + ex);
            }
        }
    }
}

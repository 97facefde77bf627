/*
 * Keeps the whole log in memory in one StringBuilder behind a lock, so threads can write at the
 * same time, and counts errors, warnings and all other lines as they arrive. The static methods
 * all write to the single instance; Save writes the text gathered so far and does not clear it.
 */
using System;
using System.IO;
using System.Text;

namespace TeldaLin.Assist.Core
{
    /// <summary>
    /// The program's one log. Every call appends a line; the text is formatted only when arguments
    /// are given, so a message may hold braces of its own.
    /// </summary>
    public class Logger
    {
        private static readonly Logger instance = new Logger();
        private readonly StringBuilder text = new StringBuilder();
        private readonly object sync = new object();

        public static Logger Instance
        {
            get { return instance; }
        }

        public int ErrorCount { get; private set; }
        public int WarningCount { get; private set; }
        public int MessageCount { get; private set; }

        public static void Log(string message, params object[] args)
        {
            instance.Add(null, message, args);
        }

        public static void LogDebug(string message, params object[] args)
        {
            instance.Add("Debug", message, args);
        }

        public static void LogInfo(string message, params object[] args)
        {
            instance.Add("Info", message, args);
        }

        public static void LogWarning(string message, params object[] args)
        {
            instance.Add("Warning", message, args);
        }

        public static void LogError(string message, params object[] args)
        {
            instance.Add("Error", message, args);
        }

        /// <summary>
        /// Formatting happens before the lock, so a format string that does not match its arguments
        /// throws here, and nothing is counted or appended.
        /// </summary>
        private void Add(string level, string message, object[] args)
        {
            if (args != null && args.Length > 0)
            {
                message = string.Format(message, args);
            }
            lock (sync)
            {
                // Debug, Info and unlevelled Log calls all count as messages.
                if (level == "Error")
                {
                    ErrorCount++;
                }
                else if (level == "Warning")
                {
                    WarningCount++;
                }
                else
                {
                    MessageCount++;
                }
                // Log passes no level, so its line has no prefix: LogInfo writes "HH:mm:ss Info:
                // text", while Log writes just "text".
                if (level != null)
                {
                    text.AppendFormat("{0:HH:mm:ss} {1}: ", DateTime.Now, level);
                }
                text.AppendLine(message);
            }
        }

        /// <summary>
        /// Writes the log to folder + name + ".log"; the folder must end with a separator.
        /// </summary>
        public void Save(string folder, string name, bool append)
        {
            // No separator is added, so folder "C:\Logs" and name "run" give "C:\Logsrun.log".
            string fileName = folder + name + ".log";
            if (append)
            {
                // The whole buffer is written each time, so a second append repeats the lines
                // written the first time.
                File.AppendAllText(fileName, ToString());
            }
            else
            {
                File.WriteAllText(fileName, ToString());
            }
        }

        public override string ToString()
        {
            lock (sync)
            {
                return text.ToString();
            }
        }
    }
}

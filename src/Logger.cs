/*
 * Appends timestamped entries to one text file per day beside the executing assembly and repeats
 * each entry to LineWritten subscribers. All three write methods take the same _lock, so
 * concurrent entries never interleave in the file. Each one swallows every exception, including
 * one thrown by a subscriber, so logging never fails its caller. Subscribers run on the logging
 * thread while the lock is held.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace fenvilin.odeal
{
    public static class Logger
    {
        private static readonly object _lock = new object();
        private static readonly string _logDir;

        /// <summary>Yazılan her log satırı (ana penceredeki "Init" sekmesi dinler).</summary>
        public static event Action<string> LineWritten;

        static Logger()
        {
            // GetDirectoryName returns null for a root path, and the "." fallback then puts the
            // files in the current directory.
            _logDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? ".";
        }

        private static string GetLogFile()
        {
            // The name is built on every call, so writes after midnight go to the new day's file,
            // named zenvofenOdeal_yyyy-MM-dd.txt.
            return Path.Combine(_logDir, "zenvofenOdeal_" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt");
        }

        public static void Log(string message)
        {
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(GetLogFile(),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
                    // The event receives the bare message without the file's timestamp, and it
                    // fires only after the write succeeded, since a failed append jumps to the
                    // catch.
                    LineWritten?.Invoke(message);
                }
                catch { }
            }
        }

        public static void Log(string message, Exception ex)
        {
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(GetLogFile(),
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine + ex + Environment.NewLine);
                    LineWritten?.Invoke(message + Environment.NewLine + ex);
                }
                catch { }
            }
        }

        public static void LogRequestResponse(string operationName, string requestJson, string responseJson)
        {
            lock (_lock)
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("════════════════════════════════════════════════════");
                    sb.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + operationName + "]");
                    sb.AppendLine("--- REQUEST ---");
                    sb.AppendLine(requestJson);
                    sb.AppendLine("--- RESPONSE ---");
                    sb.AppendLine(responseJson);
                    sb.AppendLine("════════════════════════════════════════════════════");
                    File.AppendAllText(GetLogFile(), sb.ToString());
                    // Unlike Log, subscribers here get the whole framed block, including timestamp
                    // and operation name.
                    LineWritten?.Invoke(sb.ToString());
                }
                catch { }
            }
        }
    }
}

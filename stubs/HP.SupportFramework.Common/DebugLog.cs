// Stand-in for the HP Support Framework's DebugLog: after Init, the messages go to
// <temp folder>/<app name>.log, written out on Flush.
using System;
using System.IO;
using System.Text;

namespace HP.SupportFramework.Common.Utilities
{
    public static class DebugLog
    {
        public enum IndentType
        {
            None
        }

        private static readonly StringBuilder pending = new StringBuilder();
        private static string logFile;

        public static bool IsDebug
        {
            get { return logFile != null; }
        }

        public static void Init(string appName, bool unused1, bool unused2)
        {
            logFile = Path.Combine(Path.GetTempPath(), appName + ".log");
        }

        public static void LogDebugMessage(string message)
        {
            LogDebugMessage(message, IndentType.None);
        }

        public static void LogDebugMessage(string message, IndentType indentType)
        {
            lock (pending)
            {
                pending.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message);
            }
        }

        public static void Flush(bool unused)
        {
            lock (pending)
            {
                File.AppendAllText(logFile, pending.ToString());
                pending.Clear();
            }
        }
    }
}

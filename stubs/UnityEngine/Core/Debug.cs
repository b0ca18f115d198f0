// Stand-in for UnityEngine (Unity engine, not on this machine): Debug, the log (one line a message; errors to stderr).
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        internal static void write(LogType type, string message, string stackTrace)
        {
            switch (type)
            {
                case LogType.Log: Console.WriteLine(message); break;
                case LogType.Warning: Console.WriteLine("Warning: " + message); break;
                case LogType.Assert: Console.Error.WriteLine("Assertion failed: " + message); break;
                default: Console.Error.WriteLine(message); break;
            }
            Application.raiseLog(message, stackTrace, type);
        }

        static string text(object message) => message == null ? "Null" : message.ToString();

        /// <summary>
        /// Log and Warning get an empty trace in this stub, while Unity by default also records a
        /// script stack trace for them.
        /// </summary>
        static string trace(LogType type) => type == LogType.Log || type == LogType.Warning ? "" : Environment.StackTrace;

        public static void Log(object message) => write(LogType.Log, text(message), "");
        public static void LogWarning(object message) => write(LogType.Warning, text(message), "");
        public static void LogError(object message) => write(LogType.Error, text(message), trace(LogType.Error));

        public static void LogException(Exception exception) =>
            write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");

        public static void Assert(bool condition, string message) { if (!condition) write(LogType.Assert, message, trace(LogType.Assert)); }
        public static void Assert(bool condition, string message, Object context) { if (!condition) write(LogType.Assert, message, trace(LogType.Assert)); }
    }
}

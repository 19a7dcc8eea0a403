// Stand-in for the engine's Debug log: writes each message as a line on the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    /// <summary>
    /// All Debug calls funnel into Write, which prints one prefixed console line and raises
    /// Application.logMessageReceived with the same text.
    /// </summary>
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, Text(message), "");
        }

        public static void Log(object message, Object context)
        {
            // The context is ignored here; Unity uses it to highlight that object in the editor
            // console.
            Write(LogType.Log, Text(message), "");
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), "");
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, Text(message), "");
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, Text(message), "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, Text(message), "");
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, Text(message), "");
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed", "");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, Text(message), "");
            }
        }

        private static string Text(object message)
        {
            return message?.ToString() ?? "Null";
        }

        private static void Write(LogType type, string message, string stackTrace)
        {
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Log ? "" : "Error: ";
            Console.Out.WriteLine(prefix + message);
            Application.RaiseLogMessage(message, stackTrace, type);
        }
    }
}

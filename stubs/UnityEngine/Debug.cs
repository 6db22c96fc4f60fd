// Stand-in for UnityEngine.Debug and its logger (no engine here): messages go to the logger's
// handler while logging is enabled; the default handler writes to standard error.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);

        void LogException(Exception exception, Object context);
    }

    public class Logger
    {
        public bool logEnabled { get; set; } = true;

        public ILogHandler logHandler { get; set; }

        internal void Log(LogType logType, object message)
        {
            if (logEnabled)
            {
                logHandler.LogFormat(logType, null, "{0}", message);
            }
        }
    }

    public static class Debug
    {
        private sealed class ErrorStreamLogHandler : ILogHandler
        {
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
            {
                Console.Error.WriteLine(logType + ": " + string.Format(format, args));
            }

            public void LogException(Exception exception, Object context)
            {
                Console.Error.WriteLine(exception);
            }
        }

        public static Logger unityLogger { get; } = new Logger { logHandler = new ErrorStreamLogHandler() };

        public static void Log(object message)
        {
            unityLogger.Log(LogType.Log, message);
        }

        public static void LogWarning(object message)
        {
            unityLogger.Log(LogType.Warning, message);
        }

        public static void LogError(object message)
        {
            unityLogger.Log(LogType.Error, message);
        }

        /// <summary>
        /// Draws nothing: there is no scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }
}

using System;
using UnityEngine;

namespace EvolvingModularRobots
{
    /// <summary>
    /// Log handler that drops every message, so that log messages stay off the console.
    /// </summary>
    public class CustomLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args)
        {
        }

        public void LogException(Exception exception, UnityEngine.Object context)
        {
        }
    }
}

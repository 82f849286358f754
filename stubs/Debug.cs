// Stand-in for the Unity engine (no rendering): Debug, log lines written to the console.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Writes log lines to Console.Out; warnings carry a "[Warning] " prefix. LogError ("[Error] ")
    /// serves the stand-in's own messages; exceptions are logged with "[Exception] ".
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Write("", message);
        }

        public static void Log(object message, Object context)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("[Warning] ", message);
        }

        public static void LogWarning(object message, Object context)
        {
            Write("[Warning] ", message);
        }

        internal static void LogError(object message)
        {
            Write("[Error] ", message);
        }

        internal static void Write(string prefix, object message)
        {
            Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
    }
}

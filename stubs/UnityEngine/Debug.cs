// Stand-in for UnityEngine.Debug: log lines go to Engine.Log (stdout by default); nothing draws.
using System;
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }

        static void Write(string prefix, object message)
        {
            var w = Engine.Log;
            // Lines go to Engine.Log with a text prefix for the level; Unity keeps a log type
            // instead.
            if (w != null) w.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
    }
}

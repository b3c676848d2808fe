// Stand-in for QFramework: written for this project from its callers; not the library's code.
using UnityEngine;

namespace QFramework
{
    public static class LogKit
    {
        public enum LogLevel { None, Error, Warning, Normal, All }
        public static LogLevel Level = LogLevel.Normal;

        public static void I(object msg, params object[] args) { if (Level >= LogLevel.Normal) Debug.Log(Format(msg, args)); }

        static object Format(object msg, object[] args)
            => args == null || args.Length == 0 ? msg : string.Format(msg?.ToString() ?? "", args);
    }
}

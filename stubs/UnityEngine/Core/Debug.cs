// Unity engine stand-in: Debug (log to the console), ILogger/Logger and UnityEngine.Assertions.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger : ILogHandler
    {
        bool logEnabled { get; set; }
        LogType filterLogType { get; set; }
    }

    public class Logger : ILogger
    {
        public Logger(ILogHandler logHandler) { this.logHandler = logHandler; }
        public ILogHandler logHandler { get; set; }
        public bool logEnabled { get; set; } = true;
        public LogType filterLogType { get; set; } = LogType.Log;

        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            // A LogType.Exception message sent through LogFormat is dropped under the default Log
            // filter, because Exception ranks above Log in this comparison; Unity's Logger always
            // lets Exception through.
            if (logEnabled && logType <= filterLogType) logHandler.LogFormat(logType, context, format, args);
        }
        public void LogException(Exception exception, Object context)
        {
            if (logEnabled) logHandler.LogException(exception, context);
        }
    }

    class ConsoleLogHandler : ILogHandler
    {
        public void LogFormat(LogType logType, Object context, string format, params object[] args)
        {
            string text = args == null || args.Length == 0 ? format : string.Format(format, args);
            var w = logType == LogType.Log ? Console.Out : Console.Error;
            w.WriteLine((logType == LogType.Log ? "" : logType + ": ") + text);
        }
        public void LogException(Exception exception, Object context) { Console.Error.WriteLine("Exception: " + exception); }
    }

    public static class Debug
    {
        static readonly Logger s_Logger = new Logger(new ConsoleLogHandler());

        public static ILogger logger { get { return s_Logger; } }
        /// <summary>
        /// This property can be set here, so a test can choose the value; Unity's
        /// Debug.isDebugBuild is read-only and reports the kind of build.
        /// </summary>
        public static bool isDebugBuild { get; set; } = true;

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { s_Logger.LogFormat(LogType.Log, null, "{0}", Text(message)); }
        public static void Log(object message, Object context) { s_Logger.LogFormat(LogType.Log, context, "{0}", Text(message)); }
        public static void LogFormat(string format, params object[] args) { s_Logger.LogFormat(LogType.Log, null, format, args); }
        public static void LogWarning(object message) { s_Logger.LogFormat(LogType.Warning, null, "{0}", Text(message)); }
        public static void LogWarning(object message, Object context) { s_Logger.LogFormat(LogType.Warning, context, "{0}", Text(message)); }
        public static void LogWarningFormat(string format, params object[] args) { s_Logger.LogFormat(LogType.Warning, null, format, args); }
        public static void LogError(object message) { s_Logger.LogFormat(LogType.Error, null, "{0}", Text(message)); }
        public static void LogError(object message, Object context) { s_Logger.LogFormat(LogType.Error, context, "{0}", Text(message)); }
        public static void LogErrorFormat(string format, params object[] args) { s_Logger.LogFormat(LogType.Error, null, format, args); }
        public static void LogException(Exception exception) { s_Logger.LogException(exception, null); }
        public static void LogException(Exception exception, Object context) { s_Logger.LogException(exception, context); }
        public static void LogAssertion(object message) { s_Logger.LogFormat(LogType.Assert, null, "{0}", Text(message)); }
        public static void Assert(bool condition) { if (!condition) LogAssertion("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogAssertion(message); }
        /// <summary>
        /// Every DrawLine and DrawRay overload has an empty body here and draws nothing, while
        /// Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(message + (userMessage == null ? "" : "\n" + userMessage));
        }

        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { IsFalse(condition, null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value) { IsNull(value, null); }
        public static void IsNull(object value, string message)
        {
            bool isNull = value == null || (value is Object && (Object)value == null);
            if (!isNull) Fail("Value was not Null", message);
        }
        public static void IsNotNull(object value) { IsNotNull(value, null); }
        public static void IsNotNull(object value, string message)
        {
            bool isNull = value == null || (value is Object && (Object)value == null);
            if (isNull) Fail("Value was Null", message);
        }
        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!Equals(expected, actual)) Fail("Values are not equal. Expected: " + expected + " == " + actual, message);
        }
        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (Equals(expected, actual)) Fail("Values are equal. Expected: " + expected + " != " + actual, message);
        }
    }
}

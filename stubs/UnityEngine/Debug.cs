// Stand-in for UnityEngine.Debug (Unity engine): log lines go to the console (warnings marked,
// errors and exceptions to standard error) and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, ToText(message), null);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, ToText(message), null);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(LogType.Warning, string.Format(format, args), null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, ToText(message), null);
        }

        public static void LogError(object message, Object context)
        {
            // The context object is ignored; Unity ties the message to it so the editor can
            // highlight it.
            Write(LogType.Error, ToText(message), null);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(LogType.Error, string.Format(format, args), null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static string ToText(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        static void Write(LogType type, string text, string stackTrace)
        {
            switch (type)
            {
                case LogType.Log:
                    Console.WriteLine(text);
                    break;
                case LogType.Warning:
                    Console.WriteLine("Warning: " + text);
                    break;
                default:
                    Console.Error.WriteLine((type == LogType.Exception ? "Exception: " : "Error: ") + text + (string.IsNullOrEmpty(stackTrace) ? "" : "\n" + stackTrace));
                    break;
            }
            // Log and warning entries hand listeners an empty stack trace, whereas Unity passes a
            // captured trace.
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}

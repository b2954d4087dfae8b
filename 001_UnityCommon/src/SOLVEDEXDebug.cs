/*
 * Thin static wrappers that pass a message, a format string with its arguments, or an error with a
 * context object straight to the matching UnityEngine.Debug method, adding no behaviour of their
 * own.
 */
namespace UnityEngine
{
    /// <summary>
    /// The project's logging entry point; it forwards to UnityEngine.Debug.
    /// </summary>
    public static class SOLVEDEXDebug
    {
        public static void Log(object message)
        {
            Debug.Log(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Debug.LogFormat(format, args);
        }

        public static void LogWarning(object message)
        {
            Debug.LogWarning(message);
        }

        public static void LogError(object message)
        {
            Debug.LogError(message);
        }

        /// <summary>
        /// The context object goes to Debug.LogError, which the Unity editor uses to highlight that
        /// object when the log entry is selected.
        /// </summary>
        public static void LogError(object message, Object context)
        {
            Debug.LogError(message, context);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Debug.LogErrorFormat(format, args);
        }
    }
}

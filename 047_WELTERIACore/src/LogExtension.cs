namespace WELTERIA.Core
{
    public static class LogExtension
    {
        public static void Exception(this ILog log, System.Exception ex) => log.Error(ex.GetType().Name + ": " + ex.Message);

        public static void Exception(this ILog log, string message, System.Exception ex) => log.Error(message + ": " + ex.Message);

        /// <summary>
        /// Writes the whole exception text, inner exceptions and stack trace included.
        /// </summary>
        public static void FullException(this ILog log, string message, System.Exception ex) => log.Error(message + ": " + ex);
    }
}

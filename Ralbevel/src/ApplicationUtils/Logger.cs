using System.Diagnostics;
using System.Reflection;

namespace Ralbevel.ApplicationUtils
{
    /// <summary>
    /// Writes log entries through the program's trace source (AppHelper.Tracer).
    /// </summary>
    public class Logger
    {
        readonly TraceSource tracer;

        public Logger(TraceSource tracer)
        {
            this.tracer = tracer;
        }

        public void Log(TraceEventType eventType, MethodBase method, object message)
        {
            tracer.TraceEvent(eventType, 0, "{0}.{1}: {2}", method.DeclaringType, method.Name, message);
        }

        public void Log(TraceEventType eventType, int id, string message)
        {
            tracer.TraceEvent(eventType, id, message);
        }

        /// <summary>
        /// source names the trace source; the program has one, AppHelper.Tracer, named by
        /// AppHelper.ProductTitle.
        /// </summary>
        public static void LogEvent(string source, TraceEventType eventType, int id, string message)
        {
            AppHelper.Instance.Tracer.TraceEvent(eventType, id, message);
        }
    }
}

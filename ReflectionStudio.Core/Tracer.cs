using System;
using System.Diagnostics;

namespace ReflectionStudio.Core.Events
{
    /// <summary>
    /// The log of the report documents, written to System.Diagnostics.Trace.
    /// </summary>
    public static class Tracer
    {
        public static void Error(string message, Exception exc)
        {
            Trace.TraceError(exc.Message + Environment.NewLine + message);
        }

        public static void Speak(string message)
        {
            Trace.TraceInformation(message);
        }
    }
}

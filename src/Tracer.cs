/*
 * Sends warnings to System.Diagnostics trace listeners at warning level.
 */
using System.Diagnostics;

namespace Zalbevan.Cloud
{
    internal static class Tracer
    {
        public static void Warning(string message)
        {
            Trace.TraceWarning(message);
        }
    }
}

// Stand-in for the Utilities.Logging part of the Utilities library: a trace switch read from the
// program's configuration, and trace lines written under a category.
using System.Diagnostics;

namespace Utilities.Logging
{
    public static class TraceLogging
    {
        // Info unless the configuration's system.diagnostics/switches sets generalTraceSwitch.
        public static readonly TraceSwitch generalTraceSwitch = new TraceSwitch("generalTraceSwitch", "General trace output", "Info");

        public static void WriteTraceLogging(string message, string category)
        {
            Trace.WriteLine(message, category);
        }
    }
}

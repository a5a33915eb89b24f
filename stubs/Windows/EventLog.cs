// Stand-in for the Windows event log (System.Diagnostics.EventLog), which throws
// PlatformNotSupportedException off Windows. Compiled as source into 001 and 004, where it wins
// over the framework's type: each entry is one line on standard error.
using System;

namespace System.Diagnostics
{
    internal enum EventLogEntryType { Error, Warning, Information, SuccessAudit, FailureAudit }

    internal static class EventLog
    {
        public static void WriteEntry(string source, string message, EventLogEntryType type)
        {
            Console.Error.WriteLine(source + " [" + type + "] " + message);
        }
    }
}

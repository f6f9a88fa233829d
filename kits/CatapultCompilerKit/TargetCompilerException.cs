using System;
using TELTATRO.CoreKit;

namespace TELTATRO.CatapultCompilerKit
{
    /// <summary>
    /// A failure that stops a target build; carries the log entry that describes it.
    /// </summary>
    public class TargetCompilerException : Exception
    {
        public TargetCompilerException(LogEntry entry)
            : base(entry.LongMessage ?? entry.Message)
        {
            Entry = entry;
        }

        public TargetCompilerException(string message, int errorID)
            : this(new LogEntry() { Message = message, ErrorID = errorID })
        {
        }

        /// <summary>The entry describing the failure.</summary>
        public LogEntry Entry { get; }

        public int ErrorID
        {
            get { return Entry.ErrorID; }
        }
    }
}

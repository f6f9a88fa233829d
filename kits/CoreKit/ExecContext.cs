using System;
using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
    /// <summary>The run of one build: its log lines, warnings and cancellation.</summary>
    public class ExecContext
    {
        private volatile bool mAborted;

        public List<string> Lines { get; } = new List<string>();
        public List<LogEntry> Warnings { get; } = new List<LogEntry>();

        public void LogLine(string line)
        {
            Lines.Add(line);
        }

        public void LogWarning(LogEntry entry)
        {
            Warnings.Add(entry);
        }

        /// <summary>Asks the build to stop at its next ThrowOnAborted.</summary>
        public void Abort()
        {
            mAborted = true;
        }

        /// <summary>Throws OperationCanceledException when the build was aborted.</summary>
        public void ThrowOnAborted()
        {
            if (mAborted)
            {
                throw new OperationCanceledException();
            }
        }
    }
}

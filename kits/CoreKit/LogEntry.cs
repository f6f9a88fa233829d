namespace TELTATRO.CoreKit
{
    /// <summary>A warning or error of a build.</summary>
    public class LogEntry
    {
        public LogEntry() { }

        public LogEntry(string subsystem, string message, int errorID)
        {
            Subsystem = subsystem;
            Message = message;
            ErrorID = errorID;
        }

        public int ErrorID { get; set; }
        public string Subsystem { get; set; }
        public string Message { get; set; }
        /// <summary>Text of an entry that becomes an exception.</summary>
        public string LongMessage { get; set; }
        /// <summary>File system path of the file the entry is about.</summary>
        public string File { get; set; }

        /// <summary>"ErrorID: message [file]".</summary>
        public override string ToString()
        {
            string text = ErrorID + ": " + (Message ?? LongMessage);
            return string.IsNullOrEmpty(File) ? text : text + " [" + File + "]";
        }
    }
}

/*
 * A compiler exception whose three constructors all forward to the base type, passing either a log
 * entry or a message with an error number.
 */
namespace TELTATRO.CatapultCompilerFrameKit
{
    using CatapultCompilerKit;
    using CoreKit;

    public class FrameCompilerException : TargetCompilerException
    {
        public FrameCompilerException(LogEntry e) : base(e) { }
        public FrameCompilerException(string msg,int errorID) : base(msg,errorID) { }
        /// <summary>
        /// Packs the subsystem, message and error number into one LogEntry, so the base gets the
        /// same form the first constructor takes.
        /// </summary>
        public FrameCompilerException(string subsystem, string msg, int errorID) : base(new LogEntry(subsystem, msg, errorID)) { }
    }
}

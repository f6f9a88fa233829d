/*
 * Command-line entry point that opens a Catapult project, loads the named target and builds it
 * with FrameTargetCompiler, with one ExecContext collecting the log and warnings. The log is
 * printed whether the build succeeds or fails with a compiler, I/O or XML error, and on success
 * the output files are listed. With --view, the first output file is opened; Build puts the final
 * book or PDF first when it was written. Exit codes are 0 for success, 1 for a build or view
 * failure and 2 for bad arguments.
 */
using System;
using System.IO;
using System.Xml;
using TELTATRO.CatapultCompilerFrameKit;
using TELTATRO.CatapultCompilerKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.Examples
{
    /// <summary>
    /// Builds one FrameMaker target of a Catapult project, prints the build log and the output
    /// files, and views the output when asked to.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Accepts exactly 2 arguments, or 3 to 4 when the third is exactly --view; for
            // example, "p.flprj T extra" fails because args[2] is not --view.
            if (args.Length < 2 || (args.Length > 2 && args[2] != "--view") || args.Length > 4)
            {
                Console.Error.WriteLine("usage: BuildTarget <project.flprj> <target> [--view [open-with command]]");
                return 2;
            }

            // Created before the try so that the catch blocks can still print whatever was logged
            // before the failure.
            ExecContext context = new ExecContext();
            FrameTargetCompiler compiler;
            CatapultTargetOutputFile output;
            try
            {
                CatapultProject project = CatapultProject.Open(new Url(Path.GetFullPath(args[0])));
                CatapultTargetFile target = project.LoadTarget(args[1]);
                compiler = new FrameTargetCompiler(target);
                output = compiler.Build(context);
            }
            catch (TargetCompilerException e)
            {
                PrintLog(context);
                Console.Error.WriteLine("error {0}: {1}", e.ErrorID, e.Message);
                return 1;
            }
            catch (Exception e) when (e is IOException || e is XmlException)
            {
                PrintLog(context);
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }

            PrintLog(context);
            Console.WriteLine("Output files:");
            foreach (Url file in output.Files)
            {
                Console.WriteLine("  " + file.ToFileSystemPath());
            }

            if (args.Length > 2 && output.Files.Count > 0)
            {
                string openWithCommand = args.Length > 3 ? args[3] : null;
                // Main is synchronous, so the view task is waited on here; openWithCommand stays
                // null when no fourth argument is given.
                if (!compiler.ViewFinalTarget(output.Files[0], openWithCommand).GetAwaiter().GetResult())
                {
                    Console.Error.WriteLine("Could not view " + output.Files[0].ToFileSystemPath());
                    return 1;
                }
            }
            return 0;
        }

        private static void PrintLog(ExecContext context)
        {
            foreach (string line in context.Lines)
            {
                Console.WriteLine(line);
            }
            foreach (LogEntry warning in context.Warnings)
            {
                Console.WriteLine("warning " + warning);
            }
        }
    }
}

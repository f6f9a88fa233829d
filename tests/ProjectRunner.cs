using System;
using System.IO;
using System.Linq;
using TELTATRO.CatapultCompilerFrameKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace TELTATRO.Tests
{
    /// <summary>
    /// Builds a target of a project under tests/data/ as the example does: the project is
    /// copied to a fresh folder, both host settings point at the stand-in host, and the output
    /// MIF is read back as text.
    /// </summary>
    public class ProjectRunner
    {
        public static readonly string HostExe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "stubs", "host", "bin", "Debug", "net48", "FrameHost.exe"));

        public ExecContext Context { get; } = new ExecContext();
        public FrameTargetCompiler Compiler { get; private set; }
        public CatapultTargetOutputFile Output { get; private set; }
        public string OutputFolder { get; private set; }

        /// <summary>Copies tests/data/<paramref name="project"/> and builds <paramref name="target"/>.</summary>
        public static ProjectRunner Build(string project, string target, string distillerExe = null)
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", project);
            string folder = Path.Combine(Path.GetTempPath(), "project-" + Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(folder, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            ProjectRunner run = new ProjectRunner();
            string oldFrameMaker = Environment.GetEnvironmentVariable("FRAMEMAKER_EXE");
            string oldDistiller = Environment.GetEnvironmentVariable("DISTILLER_EXE");
            Environment.SetEnvironmentVariable("FRAMEMAKER_EXE", HostExe);
            Environment.SetEnvironmentVariable("DISTILLER_EXE", distillerExe ?? HostExe);
            try
            {
                string projectFile = Directory.GetFiles(folder, "*.flprj").Single();
                CatapultProject catapultProject = CatapultProject.Open(new Url(projectFile));
                run.Compiler = new FrameTargetCompiler(catapultProject.LoadTarget(target));
                run.Output = run.Compiler.Build(run.Context);
                run.OutputFolder = Path.Combine(folder, "Output", target);
            }
            finally
            {
                Environment.SetEnvironmentVariable("FRAMEMAKER_EXE", oldFrameMaker);
                Environment.SetEnvironmentVariable("DISTILLER_EXE", oldDistiller);
            }
            return run;
        }

        /// <summary>The text of an output file, e.g. "Intro.fm" or "Book.book".</summary>
        public string Mif(string fileName)
        {
            return File.ReadAllText(Path.Combine(OutputFolder, fileName));
        }

        /// <summary>The text of every chapter file (.fm or .mif), in file name order.</summary>
        public string AllChapters()
        {
            return string.Concat(Directory.GetFiles(OutputFolder)
                .Where(f => f.EndsWith(".fm") || f.EndsWith(".mif"))
                .OrderBy(f => f).Select(File.ReadAllText));
        }

        /// <summary>The error ids of the warnings logged.</summary>
        public int[] WarningIds()
        {
            return Context.Warnings.Select(w => w.ErrorID).ToArray();
        }
    }
}

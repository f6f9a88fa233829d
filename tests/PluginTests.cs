using System;
using System.IO;
using TELTATRO.CatapultCompilerFrameKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.FramePluginKit;
using Xunit;

namespace TELTATRO.Tests
{
    [CollectionDefinition("HostSettings", DisableParallelization = true)]
    public class HostSettingsCollection
    {
    }

    /// <summary>
    /// Builds tests/data/plugin as the example does, with the FRAMEMAKER_EXE and DISTILLER_EXE
    /// settings pointing at the stand-in host, at a missing file or at nothing.
    /// </summary>
    [Collection("HostSettings")]
    public class PluginTests
    {
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "plugin");
        private static readonly string HostExe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "stubs", "host", "bin", "Debug", "net48", "FrameHost.exe"));

        [Theory]
        [InlineData(false, false, 100000)]
        [InlineData(true, false, 100016)]
        public void BuildThrowsWhenAHostIsMissing(bool frameMaker, bool distiller, int errorID)
        {
            FrameCompilerException e = Assert.Throws<FrameCompilerException>(() =>
                Build(frameMaker ? HostExe : null, distiller ? HostExe : Path.Combine(Data, "Missing.exe")));
            Assert.Equal(errorID, e.ErrorID);
        }

        [Fact]
        public void BuildWithStandInsWritesChaptersBookAndPdf()
        {
            Build(HostExe, HostExe);
            string output = Path.Combine(Data, "Output", "Book");
            string[] chapters = Directory.GetFiles(output, "*.fm");
            Assert.NotEmpty(chapters);
            Assert.StartsWith("<MIFFile", File.ReadAllText(chapters[0]));
            string pdf = File.ReadAllText(Path.Combine(output, "Book.pdf"));
            Assert.StartsWith("%PDF-1.4", pdf);
            Assert.Contains("(Book: Book.book)", pdf);
            foreach (string chapter in chapters)
            {
                Assert.Contains("(Chapter: " + Path.GetFileName(chapter) + ")", pdf);
            }
        }

        [Fact]
        public void UpdateBookThrowsForAMissingChapter()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Sub"));
            string book = Path.Combine(folder, "Sub", "A.book");
            File.WriteAllText(Path.Combine(folder, "One.fm"), "<MIFFile 8.00>");
            File.WriteAllText(book, "<Book 8.00>\n<BookComponent\n <FileName `<u\\><c\\>One.fm'>\n>\n<BookComponent\n <FileName `<c\\>Two.fm'>\n>\n");
            try
            {
                FileNotFoundException e = Assert.Throws<FileNotFoundException>(() => new FramePlugin().UpdateBook(new Url(book)));
                Assert.Equal(Path.Combine(folder, "Sub", "Two.fm"), e.FileName);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private static void Build(string frameMakerExe, string distillerExe)
        {
            string oldFrameMaker = Environment.GetEnvironmentVariable("FRAMEMAKER_EXE");
            string oldDistiller = Environment.GetEnvironmentVariable("DISTILLER_EXE");
            Environment.SetEnvironmentVariable("FRAMEMAKER_EXE", frameMakerExe);
            Environment.SetEnvironmentVariable("DISTILLER_EXE", distillerExe);
            try
            {
                CatapultProject project = CatapultProject.Open(new Url(Path.Combine(Data, "Plugin.flprj")));
                new FrameTargetCompiler(project.LoadTarget("Book")).Build(new ExecContext());
            }
            finally
            {
                Environment.SetEnvironmentVariable("FRAMEMAKER_EXE", oldFrameMaker);
                Environment.SetEnvironmentVariable("DISTILLER_EXE", oldDistiller);
            }
        }
    }
}

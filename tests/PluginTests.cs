/*
 * Builds the plugin test project's Book target with FRAMEMAKER_EXE and DISTILLER_EXE set
 * differently for each case. It checks the ErrorID of the FrameCompilerException thrown when a
 * host is unset or points at a missing file. It also defines the HostSettings collection, which
 * turns off parallel runs between the classes in it because they change these process-wide
 * variables.
 */
using System;
using System.IO;
using TELTATRO.CatapultCompilerFrameKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>
    /// Every test class marked with Collection("HostSettings") runs serially with the others in
    /// this group.
    /// </summary>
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

        [Theory]
        [InlineData(false, false, 100000)]
        [InlineData(true, false, 100016)]
        public void BuildThrowsWhenAHostIsMissing(bool frameMaker, bool distiller, int errorID)
        {
            // The first case leaves FRAMEMAKER_EXE unset and expects 100000. The second sets
            // FrameMaker but points DISTILLER_EXE at a missing file and expects 100016.
            FrameCompilerException e = Assert.Throws<FrameCompilerException>(() =>
                Build(frameMaker ? ProjectRunner.HostExe : null, distiller ? ProjectRunner.HostExe : Path.Combine(Data, "Missing.exe")));
            Assert.Equal(errorID, e.ErrorID);
        }

        private static void Build(string frameMakerExe, string distillerExe)
        {
            // The earlier values are saved so the finally block can restore them even when Build
            // throws; otherwise later tests would inherit these settings.
            string oldFrameMaker = Environment.GetEnvironmentVariable("FRAMEMAKER_EXE");
            string oldDistiller = Environment.GetEnvironmentVariable("DISTILLER_EXE");
            Environment.SetEnvironmentVariable("FRAMEMAKER_EXE", frameMakerExe);
            Environment.SetEnvironmentVariable("DISTILLER_EXE", distillerExe);
            try
            {
                CatapultProject project = CatapultProject.Open(new Url(Path.Combine(Data, "Plugin.flprj")));
                // Any exception from Build passes through the finally block and reaches
                // Assert.Throws with the environment already restored.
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

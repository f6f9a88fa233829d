/*
 * Runs BuildTarget.exe under mono on the plugin test project, once with a target name that doesn't
 * exist and once with a target whose PDF conversion fails. It checks that the log text reaches
 * standard output, that standard error begins with the error message and holds no exception trace,
 * and that the exit code is 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace TELTATRO.Tests
{
    /// <summary>
    /// Runs the example's BuildTarget.exe on tests/data/plugin as a user would, with both host
    /// settings pointing at the stand-in host, and reads what it prints.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// This climbs four folders up from the test output folder to find the examples build.
        /// </summary>
        private static readonly string BuildTargetExe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "examples", "bin", "Debug", "net48", "BuildTarget.exe"));

        [Theory]
        [InlineData("Bok", "", "error: Target not found: Bok")]
        [InlineData("Mif", "Converting output to PDF format...", "error: Could not find file")]
        public async Task MistakesAreReportedAsErrorsAfterTheLog(string target, string log, string error)
        {
            // This needs mono on the path, since BuildTarget.exe is started through it.
            ProcessStartInfo start = new ProcessStartInfo("mono")
            {
                Arguments = String.Format("\"{0}\" \"{1}\" {2}", BuildTargetExe,
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "plugin", "Plugin.flprj"), target),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // These variables are set only on the child's environment, so this test leaves the
            // process-wide settings untouched.
            start.EnvironmentVariables["FRAMEMAKER_EXE"] = ProjectRunner.HostExe;
            start.EnvironmentVariables["DISTILLER_EXE"] = ProjectRunner.HostExe;
            using (Process process = Process.Start(start))
            {
                // Reading standard output starts before standard error is awaited, so neither pipe
                // can fill up and block the child.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                string errors = await process.StandardError.ReadToEndAsync();
                process.WaitForExit();
                // In the Bok case the expected log is "", which any output contains.
                Assert.Contains(log, await output);
                Assert.StartsWith(error, errors);
                Assert.DoesNotContain("Exception", errors);
                Assert.Equal(1, process.ExitCode);
            }
        }
    }
}

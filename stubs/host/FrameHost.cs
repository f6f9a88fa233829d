// Stand-in for the FrameMaker and Distiller executables: it does nothing but exit 0. FRAMEMAKER_EXE
// and DISTILLER_EXE name it, and FramePlugin reads its file version as the installed version.
using System.Reflection;

[assembly: AssemblyTitle("FrameHost")]
[assembly: AssemblyFileVersion("9.0.0.0")]

namespace TELTATRO.FramePluginKit
{
    internal static class FrameHost
    {
        private static int Main()
        {
            return 0;
        }
    }
}

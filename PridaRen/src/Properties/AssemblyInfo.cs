using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("PridaRen")]
[assembly: AssemblyDescription("Tray status and control for the Evtator hand tracking service")]
[assembly: AssemblyProduct("PridaRen")]
[assembly: AssemblyCopyright("")]
[assembly: ComVisible(false)]

// Program.Main builds its single-instance mutex name from this Guid.
[assembly: Guid("4f9c2a71-3d8e-4b6a-9c15-7e2d0b8a6f43")]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("PridaRen.Tests")]

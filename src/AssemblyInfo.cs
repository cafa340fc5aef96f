using System.Reflection;

[assembly: AssemblyTitle("Library.BaseWorker")]
[assembly: AssemblyDescription("基础浏览器")]

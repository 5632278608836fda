using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;

using JalroTra;

[assembly: AssemblyTitle("View")]
[assembly: AssemblyDescription("View")]
[assembly: AssemblyCompany("Sample Vendor")]
[assembly: AssemblyConfiguration("")]

[assembly: AssemblyProduct("Sample Vendor")]
[assembly: AssemblyCopyright("Sample Vendor")]
[assembly: AssemblyTrademark("Sample Vendor")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyFileVersion("1.0.1.1")]
[assembly: AssemblyInformationalVersion("1.0.1.1")]
[assembly: AssemblyVersion("1.0.0.0")]

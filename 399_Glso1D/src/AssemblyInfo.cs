using System.Resources;
using System.Reflection;
using System.Runtime.CompilerServices;

// General Information about an assembly is controlled through the following set of attributes. Change these attribute values to modify the information associated with an assembly.
[assembly: AssemblyTitle("Glso1D")]
[assembly: AssemblyProduct("Glso1D")]
[assembly: AssemblyCopyright("Copyright © 2009")]
[assembly: AssemblyVersion("1.0.0.0")]

// Setting NeutralResourcesLanguage to specific language informs the ResourceManager that the main assembly already contains the 
// neutral culture's resources and that a satellite assembly will not be used. This prevents loading problems if a satellite 
// assembly was not deployed for the main assembly.
[assembly: NeutralResourcesLanguage("en-US")]

using System;
using System.IO;
using System.Reflection;
namespace EmbeddedAssemblies {
    /// <summary>
    /// Provide injection of infra assemblies resources into assembly loading process, to be able to work them as embedded resources in libraries.
    /// </summary>
    internal class EmbeddedAssemblyLoader {

        /// <summary>
        /// Provide the assembly loaded from the library's embedded resources.
        /// </summary>
        static readonly Assembly _assembly;


        /// <summary>
        /// Set library context where interception will be done.
        /// </summary>
        static EmbeddedAssemblyLoader() {
            if (_assembly == null) {
                Assembly dataLibAssembly = Assembly.GetAssembly(typeof(EmbeddedAssemblyLoader));
                string dataLibAssemblyName = dataLibAssembly.GetName().Name;

                // The first qualifying resource wins and the loop returns, so at most one assembly
                // is loaded; with no match _assembly stays null.
                foreach (string assemblyResourceName in dataLibAssembly.GetManifestResourceNames()) {
                    if (dataLibAssemblyName.Contains(assemblyResourceName)) {
                        Stream referedAssemblyStream = dataLibAssembly.GetManifestResourceStream(assemblyResourceName);
                        byte[] referedAssemblySet;
                        using (var memory = new MemoryStream()) {
                            // Assembly.Load needs the raw image as a byte array, so the resource
                            // is copied out in full.
                            referedAssemblyStream.CopyTo(memory);
                            referedAssemblySet = memory.ToArray();
                        }
                        var referredAssembly = Assembly.Load(referedAssemblySet);
                        _assembly = referredAssembly;

                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Hook to assembly loading process to handle not founded assembly in domain.
        /// </summary>
        internal static void SubscribeAssemblyResolve() {
            // Touching this class runs the static constructor first, so the embedded assembly is
            // loaded, or found absent, before the handler is attached.
            AppDomain.CurrentDomain.AssemblyResolve += MyAssemblyResolve;
        }

        /// <summary>
        /// Hooks to assembly loading process, called when the domain cannot find an assembly, to be able to inject assembly from resources to caller domain.
        /// </summary>
        static Assembly MyAssemblyResolve(object sender, ResolveEventArgs args) {
            if (_assembly != null) {
                foreach (var name in _assembly.GetManifestResourceNames()) {
                    // args.Name is the full display name, so a resource name must contain all of
                    // it, version and culture included.
                    if (name.Contains(args.Name)) {
                        return _assembly;
                    }
                }


                // Returning null declines the request, leaving the runtime's usual load failure.
                return null;
            } else
                return _assembly;
        }
    }
}

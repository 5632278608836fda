/*
 * Loads an assembly stored as a manifest resource of the executing assembly and offers it to the
 * runtime when an assembly reference fails to resolve. The static constructor loads it once,
 * before RegisterResolver or the handler first run. RegisterResolver must be called before the
 * failing load so that OnAssemblyResolve is attached to AppDomain.AssemblyResolve.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;

namespace AppSupport
{
    internal class AssemblyLoader
    {
        private static readonly Assembly embeddedAssembly = null;

        static AssemblyLoader()
        {
            if (embeddedAssembly == null)
            {
                System.Reflection.Assembly executingAssembly = Assembly.GetExecutingAssembly();
                String assemblyName = executingAssembly.GetName().Name;
                // Only a resource named exactly like the executing assembly's simple name counts;
                // if there is none, the field stays null and the handler returns null for every
                // request.
                foreach (String resourceName in executingAssembly.GetManifestResourceNames())
                    if (string.Equals(assemblyName, resourceName))
                    {
                        System.IO.Stream stream = executingAssembly.GetManifestResourceStream(assemblyName);
                        byte[] rawAssembly;
                        using (MemoryStream buffer = new MemoryStream())
                        {
                            stream.CopyTo(buffer);
                            rawAssembly = buffer.ToArray();
                        }
                        embeddedAssembly = Assembly.Load(rawAssembly);
                        return;
                    }
                
            }
        }

        public AssemblyLoader() { }
        internal static void RegisterResolver() { AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve); }
        private static System.Reflection.Assembly OnAssemblyResolve(object sender, System.ResolveEventArgs args)
        {
            if (embeddedAssembly != null)
            {
                // The requested full name is compared with the loaded assembly's resource names,
                // not with its own name, so a match on any one of them returns it.
                foreach (string resourceName in embeddedAssembly.GetManifestResourceNames())
                    if (string.Equals(resourceName, args.Name))
                        return embeddedAssembly;
                return null;
            }
            return embeddedAssembly;
        }
    }
}

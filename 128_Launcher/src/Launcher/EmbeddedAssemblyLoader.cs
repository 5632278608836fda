using System;
using System.IO;
using System.Reflection;

namespace Launcher
{
    internal class EmbeddedAssemblyLoader
    {
        private static readonly System.Reflection.Assembly embeddedAssembly;

        static EmbeddedAssemblyLoader()
        {
            if (Launcher.EmbeddedAssemblyLoader.embeddedAssembly == null)
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                string resourceName = assembly.GetName().Name;
                string[] names = assembly.GetManifestResourceNames();
                for (int i = 0; i < names.Length; i++)
                {
                    string item = names[i];
                    if (resourceName == item)
                    {
                        System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName);
                        byte[] bytes = StreamToBytes.ReadAllBytes(stream);
                        Launcher.EmbeddedAssemblyLoader.embeddedAssembly = System.Reflection.Assembly.Load(bytes);
                        return;
                    }
                }
            }
        }

        internal static void RegisterResolver()
        {
            System.AppDomain.CurrentDomain.AssemblyResolve += new System.ResolveEventHandler(Launcher.EmbeddedAssemblyLoader.ResolveAssembly);
        }

        private static System.Reflection.Assembly ResolveAssembly(object sender, System.ResolveEventArgs args)
        {
            if (Launcher.EmbeddedAssemblyLoader.embeddedAssembly != null)
            {
                string[] names = Launcher.EmbeddedAssemblyLoader.embeddedAssembly.GetManifestResourceNames();
                for (int i = 0; i < names.Length; i++)
                {
                    string name = names[i];
                    if (name == args.Name)
                    {
                        System.Reflection.Assembly result = Launcher.EmbeddedAssemblyLoader.embeddedAssembly;
                        return result;
                    }
                }
                return null;
            }
            return Launcher.EmbeddedAssemblyLoader.embeddedAssembly;
        }
    }
}

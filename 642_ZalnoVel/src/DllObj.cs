/*
 * Reads an assembly file under App.M_Path as raw bytes, loads it, and creates an instance of the
 * named type with its parameterless constructor.
 */
using System;
using System.IO;
using System.Reflection;

namespace ZalnoVel
{
    public class DllObj
    {
        public Assembly refmodule;
        public Type t;

        public object obj;

        public DllObj(String AssemblyName, String ClassName)
        {
            // If the file is missing, all three fields stay null.
            if (File.Exists(App.M_Path + AssemblyName))
            {
                refmodule = Assembly.Load(File.ReadAllBytes(App.M_Path + AssemblyName));
                t = refmodule.GetType(ClassName);

                obj = Activator.CreateInstance(t);
            }

        }
    }
}

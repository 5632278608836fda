/*
 * Loads the WeltaLor.dll assembly from the executing assembly's folder on first use and invokes
 * its public methods by class and method name through reflection. GetMethod caches the loaded
 * assembly in Lib0 and turns every failure into null. Method and GenericMethod build on it and
 * also return null on any failure, so a null result cannot tell a missing library from a method
 * that returned null or void.
 */
using System;
using System.IO;
using System.Reflection;


namespace LorlaNor
{
    public static class Call
    {
        static string File_name = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\WeltaLor.dll";

        /// <summary>
        /// Stays null while the file is missing or fails to load, so each later call retries the
        /// load.
        /// </summary>
        static Assembly Lib0 = null;

        private static MethodInfo GetMethod(string className, string methodName)
        {
            if (Lib0 == null)
            {
                if (!File.Exists(File_name))
                    return null;
                try
                {
                    Lib0 = Assembly.LoadFile(File_name);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            if (Lib0 == null)
                return null;

            try
            {
                Type T = Lib0.GetType(className);

                if (T == null)
                {
                    return null;
                }
                // Looking up a method by name alone throws when the name is overloaded; the catch
                // below turns that into null.
                return T.GetMethod(methodName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static object Method(string className, string methodName, object obj, object[] para)
        {
            try
            {
                MethodInfo mi = GetMethod(className, methodName);
                if (mi == null)
                    return null;
                return mi.Invoke(obj, para);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static object GenericMethod(string className, string methodName, object obj, object[] para, Type genericType)
        {
            try
            {
                MethodInfo mi = GetMethod(className, methodName);
                if (mi == null)
                    return null;
                // Closes the method over exactly one type argument; a method with a different
                // generic arity throws and yields null.
                mi = mi.MakeGenericMethod(new Type[] { genericType });
                return mi.Invoke(obj, para);
            }
            catch (Exception)
            {
                return null;
            }
        }

    }
}

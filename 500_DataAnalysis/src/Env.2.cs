/*
 * Finds the application folder and reads text from embedded resources or disk files, returning
 * empty results instead of throwing. SQL script text comes through the Scripts indexer, which adds
 * the resource namespace prefix and passes the name to ReadResource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace DataAnalysis
{
    class Env
    {
        public Env()
        {
        }

        /// <summary>
        /// Computed once from the assembly's file location, so it names the folder holding the
        /// built assembly.
        /// </summary>
        public static string AppPath = System.IO.Path.GetDirectoryName(typeof(Env).Assembly.Location);

        internal static Env.SqlScripts Scripts = new SqlScripts();
        internal class SqlScripts
        {
            public string this[string filename]
            {
                get
                {
                    // A name such as "x.sql" becomes the resource name
                    // "DataAnalysis.Scripts.x.sql".
                    return Env.IO.ReadResource($@"DataAnalysis.Scripts.{filename}");
                }
            }
        }

        internal class IO
        {
            internal static string ReadResource(string filename)
            {
                string txt = "";
                try
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    using (Stream stream = assembly.GetManifestResourceStream(filename))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            txt = reader.ReadToEnd();
                        }
                    }
                }
                catch (Exception) { }
                // Any failure, including an unknown resource name, leaves txt empty, so callers
                // cannot tell a missing script from an empty one.
                return txt;
            }

            internal static string[] ReadLines(string filename)
            {
                // A missing file gives an empty array, and so does a read error after the check.
                if (!File.Exists(filename)) return new string[0];
                try
                {
                    return File.ReadAllLines(filename);
                }
                catch (Exception)
                {
                    return new string[0];
                }
            }

            internal static string ReadText(string filename)
            {
                // Like ReadLines, this returns an empty string for a missing or unreadable file.
                if (!File.Exists(filename)) return "";
                try
                {
                    return File.ReadAllText(filename);
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
    }
}

/*
 * Reads SQL text embedded in the assembly and pulls a value out of key=value rows in a table.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;

namespace SmDldl.Scripts
{
    class ScriptLoader
    {
        internal static string LoadScript(string name)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The name must match the embedded file, so "Bsl.sql" loads "SmDldl.Scripts.Bsl.sql".
            string resourceName = "SmDldl.Scripts." + name;
            string result = "";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    result = reader.ReadToEnd();
                }
            }
            return result;
        }

        /// <summary>
        /// Scans rows in order, skipping blank ones and ones without '='.
        /// </summary>
        internal static string GetValue(DataTable tbl)
        {
            foreach (DataRow row in tbl.Rows)
            {
                string line = row[0].ToString().Trim();
                if (line == "")
                {
                    continue;
                }

                int pos = line.IndexOf('=');
                if (pos == -1)
                {
                    continue;
                }

                // Returns the text after the first '=', so "a=b=c" yields "b=c". An empty string
                // means no row matched.
                return  line.Substring(pos + 1);
            }
            return "";
        }
    }
}

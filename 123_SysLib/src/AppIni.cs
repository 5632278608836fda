// The program's settings file, read by name: the modules log and show texts kept there (074_Glgsktct's
// App formats its server-path line with AppIni.GetStr("SRV.ServerPath")).
using System;
using System.IO;

namespace SysLib
{
    public static class AppIni
    {
        /// <summary>
        /// The value of "SECTION.Key" in App.ini beside the program: the line "Key=value" under
        /// "[SECTION]" (names in any case); "" when the file, the section or the key is missing.
        /// </summary>
        public static string GetStr(string name)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App.ini");
            int dot = name.IndexOf('.');
            if (dot < 0 || !File.Exists(path)) return "";
            string section = name.Substring(0, dot), key = name.Substring(dot + 1), current = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (line.IndexOf('=') > 0 && current.Equals(section, StringComparison.OrdinalIgnoreCase)
                    && line.Substring(0, line.IndexOf('=')).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return "";
        }
    }
}

/*
 * Maps a currency-and-language key such as "VND\Anh" to a report layout folder beside the running
 * assembly, and joins that folder with a data row's report name to give a .repx file path.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SysReport
{
    public class ReportDrive
    {
        private Dictionary<string, string> Paths = new Dictionary<string, string>();
        public static string Root = Assembly.GetExecutingAssembly().Location;
        public ReportDrive()
        {
            var path = Path.GetDirectoryName(Root);            
            Paths.Add(@"VND\Việt", Path.Combine(path, @"Report\VND\V\"));
            Paths.Add(@"VND\Anh", Path.Combine(path, @"Report\VND\E\"));
            Paths.Add(@"VND\Việt - Anh", Path.Combine(path, @"Report\VND\B\"));
            Paths.Add(@"Ngoại tệ\Việt", Path.Combine(path, @"Report\NT\V\"));
            Paths.Add(@"Ngoại tệ\Anh", Path.Combine(path, @"Report\NT\E\"));
            Paths.Add(@"Ngoại tệ\Việt - Anh", Path.Combine(path, @"Report\NT\B\"));
            
        }

        public string this[string mau] { get => GetPath(mau); }
        public string this[DataRowView r] { get => GetPath(r); }
        

        /// <summary>
        /// Returns a key, not a folder: any mau other than 0 gives "NT", and a lan outside 0–2
        /// falls back to Việt, so mau 1, lan 2 yields "NT\Việt - Anh".
        /// </summary>
        public string GetPath(int mau, int lan)
        {
            var m = mau == 0 ? "VND" : "NT";
            switch (lan)
            {
                case 0:
                    return $@"{m}\Việt";
                case 1:
                    return $@"{m}\Anh";
                case 2:
                    return $@"{m}\Việt - Anh";
                default:
                    return $@"{m}\Việt";
            }
        }

        public string GetPath(string mau, string lan)
        {
            // Both parts are trimmed, so padded column values still match.
            string key = $@"{mau.Trim()}\{lan.Trim()}";
            return GetPath(key);
        }

        public string GetPath(DataRowView r)
        {
            return GetPath(r["mau"].ToString(), r["lan"].ToString());
        }

        public string GetPath(string mau)
        {
            // The match is exact and case-sensitive; an unknown key gives an empty string.
            if (Paths.Any(x => x.Key == mau)) return Paths[mau];
            else return "";
        }

        public string GetFile(DataRowView r)
        {
            // With an unknown combination the folder is empty, so only the bare "name.repx" comes
            // back.
            string path = Path.Combine( GetPath(r), $"{r["report"].ToString().Trim()}.repx" );
            return path;
        }




    }
}

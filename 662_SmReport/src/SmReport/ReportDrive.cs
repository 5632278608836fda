/*
 * Maps a report's currency and language choice to a folder of .repx layout files beside the
 * directory of ReportManager.Root, and builds full file paths from data rows. Each lookup key has
 * the form "currency\language". The indexers, the integer codes and the row columns "mau" and
 * "lan" are all turned into such a key before GetPath(string) looks it up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;

namespace SmReport
{
    public class ReportDrive
    {
        Dictionary<string, string> Paths = new Dictionary<string, string>();
        public ReportDrive()
        {
            string part = Path.GetDirectoryName(ReportManager.Root);
            Paths.Add("VND\\Việt", Path.Combine(part, @"Report\VND\V\"));
            Paths.Add("VND\\Anh", Path.Combine(part, @"Report\VND\E\"));
            Paths.Add("VND\\Việt - Anh", Path.Combine(part, @"Report\VND\B\"));
            Paths.Add("Ngoại tệ\\Việt", Path.Combine(part, @"Report\NT\V\"));
            Paths.Add("Ngoại tệ\\Anh", Path.Combine(part, @"Report\NT\E\"));
            Paths.Add("Ngoại tệ\\Việt - Anh", Path.Combine(part, @"Report\NT\B\"));
        }

        public string this[string mau]
        {
            get
            {
                return GetPath(mau);
            }
        }

        public string this[DataRowView r]
        {
            get
            {
                return GetPath(r);
            }
        }

        public string GetPath(int mau, int lan)
        {
            // A mau of 0 gives VND and any other value gives NT, while a lan outside 0 to 2 falls
            // back to Việt. For example, (1, 2) returns the key "NT\Việt - Anh", not a folder.
            string vNT = mau == 0 ? "VND" : "NT";
            switch (lan)
            {
                case 0: return vNT + "\\Việt";
                case 1: return vNT + "\\Anh";
                case 2: return vNT + "\\Việt - Anh";
                default: return vNT + "\\Việt";
            }
        }
        
        public string GetPath(string mau, string lan)
        {
            // Both parts are trimmed first, so "VND " and "Anh" become the key "VND\Anh".
            string key = mau.Trim() + "\\" + lan.Trim();
            return GetPath(key);
        }

        public string GetPath(DataRowView r)
        {
            return GetPath(r["mau"].ToString(), r["lan"].ToString());
        }

        public string GetPath(string mau)
        {
            // An unknown key yields an empty string, so GetFile then returns only the bare file
            // name.
            if (Paths.Any(x => x.Key == mau)) return Paths[mau];
            return "";
        }

        public string GetFile(DataRowView r)
        {
            // The trimmed "report" column becomes the file name, with ".repx" appended.
            string filename = Path.Combine(GetPath(r), r["report"].ToString().Trim() + ".repx");
            return filename;
        }
    }

}

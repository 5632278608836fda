/*
 * Holds two static options, SysTable and DeleteData, persisted in Option.txt as XML with an inline
 * schema. The static constructor sets DeleteData to true and then loads the file, so the first
 * access to either option triggers Load.
 */
using System;
using System.IO;
using System.Data;

namespace UpdateNew
{
    class OptionInfo
    {
        /// <summary>
        /// This is a relative path, resolved against the process's current directory.
        /// </summary>
        static readonly string FileName = "Option.txt";

        public static string SysTable { get; set; }
        public static bool DeleteData { get; set; }

        static OptionInfo()
        {
            DeleteData = true;
            Load();
        }

        private static void Load()
        {
            try
            {
                // A missing file, an empty table or any read error keeps the defaults or the
                // values read so far, because exceptions are swallowed.
                if (!File.Exists(FileName)) return;
                DataSet ds = new DataSet();
                ds.ReadXml(FileName, XmlReadMode.ReadSchema);
                if (ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return;
                // The cast needs a typed bool column, which the schema written by Save provides.
                DeleteData = (bool)ds.Tables[0].Rows[0]["DelData"];
                SysTable = ds.Tables[0].Rows[0]["SysTable"].ToString();
            }
            catch (Exception)
            {
            }
        }

        public static void Save()
        {
            try
            {
                DataSet ds = new DataSet("ds");
                DataTable dt = new DataTable("Option");
                dt.Columns.Add("DelData", typeof(bool));
                dt.Columns.Add("SysTable");

                // Only one row is ever written, and Load reads only the first row.
                dt.Rows.Add(DeleteData, SysTable);
                ds.Tables.Add(dt);
                ds.WriteXml(FileName, XmlWriteMode.WriteSchema);

            }
            catch (Exception)
            {

            }
        }
    }
}

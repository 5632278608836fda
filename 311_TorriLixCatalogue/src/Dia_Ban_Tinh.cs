/*
 * Reads a static catalogue of rows with cap, ma and ten columns from an XML file, then filters it
 * by cap, or by cap and ma. The first read of Data loads and parses the file, and later calls
 * reuse the cached table.
 */
using System;
using System.Data;
using System.Linq;
using System.IO;
using JalroTra;
namespace TorriLix.Catalogue 

{
    public class Dia_Ban_Tinh
    {
        static string FileName = "Catalogue_Dia_Ban_Tinh.xml";
        /// <summary>
        /// Filled on the first read of Data and never reset, so an empty table from a missing or
        /// unreadable file is kept for the process lifetime.
        /// </summary>
        static DataTable data = null;
        static DataTable Data
        {
            get
            {
                if (data == null)
                {
                    data = LoadData(FileName);
                }
                return data;
            }
        }
        static DataTable LoadData(string filename)
        {
            DataTable outVal = new DataTable();
            outVal.Columns.Add("cap");
            outVal.Columns.Add("ma");
            outVal.Columns.Add("ten");
            StartupBase.SysObj.SynchroFile(@".\HTKK\InterfaceIni", filename);
            string file_path = Path.Combine(StartupBase.SysObj.M_StartUp_Path, @"HTKK\InterfaceIni\" + filename);
            if (!File.Exists(file_path))
            {
                return outVal;
            }
            // Any read or parse failure is swallowed, keeping the rows added before it; a row with
            // more than three pieces makes Rows.Add throw.
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(file_path);
                // Only the table named item, matched in any case, is used.
                var table_item = ds.Tables.Cast<DataTable>().FirstOrDefault(t => t.TableName.Equals("item", StringComparison.OrdinalIgnoreCase));
                if (table_item == null)
                {
                    return outVal;
                }
                foreach (DataRow row in table_item.Rows)
                {
                    // The first column holds values joined by "###", so "1###01###X" gives cap 1,
                    // ma 01, ten X; empty pieces are dropped, so "1######X" puts X in ma.
                    outVal.Rows.Add(row[0].ToString().Split(new string[] { "###" }, StringSplitOptions.RemoveEmptyEntries));
                }
                 
            }
            catch (Exception )
            {
               
            }
            return outVal;
        }

        public static DataTable GetList(string cap)
        {
            DataRow[] rows = Data.Rows.Cast<DataRow>().Where(x => x["cap"].ToString() == cap).ToArray();
            if (rows.Length == 0)
            {
                // CopyToDataTable throws on an empty sequence, so an empty clone with the same
                // columns is returned instead.
                return Data.Clone();
            }
            return rows.CopyToDataTable();
        }
        public static DataTable GetList(string cap, string ma)
        {
            DataRow[] rows = Data.Rows.Cast<DataRow>().Where(x => x["cap"].ToString() == cap &&  x["ma"].ToString() == ma ).ToArray();
            if (rows.Length == 0)
            {
                return Data.Clone();
            }
            return rows.CopyToDataTable();
        }
    }
}

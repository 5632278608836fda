using System;
using System.Data;
using System.Linq;
using System.IO;
using JalroTra;
namespace TorriLix.Catalogue
{
    /// <summary>
    /// The business lines (ngành nghề kinh doanh) a tax declaration is filed for, read like Tinh_Thanh
    /// from HTKK\InterfaceIni: each item is "ma_tk###ma_nganh###ten_nganh", ma_tk naming the
    /// declaration form (01_GTGT_TT80 ...) the line belongs to.
    /// </summary>
    public class DM_NNKD
    {
        static string FileName = "Catalogue_DM_NNKD.xml";
        static DataTable data = null;
        static DataTable Data
        {
            get
            {
                if (data == null)
                    data = LoadData(FileName);
                return data;
            }
        }
        static DataTable LoadData(string filename)
        {
            DataTable outVal = new DataTable();
            outVal.Columns.Add("ma_tk");
            outVal.Columns.Add("ma_nganh");
            outVal.Columns.Add("ten_nganh");
            StartupBase.SysObj.SynchroFile(@".\HTKK\InterfaceIni", filename);
            string file_path = Path.Combine(StartupBase.SysObj.M_StartUp_Path, @"HTKK\InterfaceIni\" + filename);
            if (!File.Exists(file_path))
                return outVal;
            try
            {
                DataSet ds = new DataSet();
                ds.ReadXml(file_path);
                var table_item = ds.Tables.Cast<DataTable>().FirstOrDefault(t => t.TableName.Equals("item", StringComparison.OrdinalIgnoreCase));
                if (table_item == null)
                    return outVal;
                foreach (DataRow row in table_item.Rows)
                    outVal.Rows.Add(row[0].ToString().Split(new string[] { "###" }, StringSplitOptions.None).Take(3).ToArray());
            }
            catch (Exception)
            {
            }
            return outVal;
        }

        /// <summary>
        /// The business lines of one declaration form, in file order (a copy: callers may add columns).
        /// </summary>
        public static DataTable GetList(string ma_tk)
        {
            DataRow[] rows = Data.Rows.Cast<DataRow>().Where(x => x["ma_tk"].ToString() == ma_tk).ToArray();
            if (rows.Length == 0)
                return Data.Clone();
            return rows.CopyToDataTable();
        }
    }
}

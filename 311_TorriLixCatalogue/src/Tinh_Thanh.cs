using System;
using System.Data;
using System.Linq;
using System.IO;
using JalroTra;
namespace TorriLix.Catalogue
{
    /// <summary>
    /// The tax offices by level (cap 2 the department, 1 the ward office, 0 the place of payment),
    /// read like Dia_Ban_Tinh from HTKK\InterfaceIni: each item is "cap###ma###ten###ma_cha", the
    /// ma_cha linking an office to the one above it.
    /// </summary>
    public class Tinh_Thanh
    {
        static string FileName = "Catalogue_Tinh_Thanh.xml";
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
            outVal.Columns.Add("cap");
            outVal.Columns.Add("ma");
            outVal.Columns.Add("ten");
            outVal.Columns.Add("ma_cha");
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
                    outVal.Rows.Add(row[0].ToString().Split(new string[] { "###" }, StringSplitOptions.None).Take(4).ToArray());
            }
            catch (Exception)
            {
            }
            return outVal;
        }

        public static DataTable GetList(string cap)
        {
            DataRow[] rows = Data.Rows.Cast<DataRow>().Where(x => x["cap"].ToString() == cap).ToArray();
            if (rows.Length == 0)
                return Data.Clone();
            return rows.CopyToDataTable();
        }
    }
}

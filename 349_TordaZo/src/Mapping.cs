/*
 * Fills the client voucher tables in dsData from the invoice tables in dsInv, driven by text
 * mapping files. Map looks up three mapping file names for the voucher code in dmct, then hands
 * the header table to MapPh and the detail tables to MapCt. Both read a .MAP file in which a
 * bracketed line selects a source table in dsInv and each "dest = source" line copies a source
 * column into a destination column through GetValue. GetValue chooses a converter by destination
 * column name first and by column type second, using static culture, date format and row counter
 * state shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JalroTra;
using static JalroTra.Sys;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;

namespace TordaZo
{
    public sealed class Mapping
    {
        /// <summary>
        /// Relative folder under Env.AppPath; GetMappingFilename looks in its Cust subfolder before
        /// the folder itself.
        /// </summary>
        private static string Mapping_Path = @"Template\Imex\Inv\Mapping";
        string Stt_rec { get; set; }
        string Ma_ct { get; set; }
        private static string DateFormat = "yyyy-MM-dd";

        private DataSet dsInv;
        private DataSet dsData;
        /// <summary>
        /// Static and writable, so the separator change in the constructor affects every Mapping
        /// instance and every ToDec call.
        /// </summary>
        private static CultureInfo culture = CultureInfo.CreateSpecificCulture("es-US");
        /// <summary>
        /// dsInv chi chua cac bang du lieu
        /// dsData chi chua chung tu
        /// </summary>
        /// <param name="stt_rec"></param>
        /// <param name="ma_ct"></param>
        /// <param name="dsinv"></param>
        /// <param name="dsdata"></param>
        public Mapping(string stt_rec, string ma_ct, DataSet dsinv, DataSet dsdata)
        {
            this.Stt_rec = stt_rec;
            this.Ma_ct = ma_ct;

            this.dsInv = dsinv;
            this.dsData = dsdata;

            culture.NumberFormat.NumberDecimalSeparator = ".";
        }

        internal void Map()
        {
            // Needs at least a header table (index 0) and a detail table (index 1); a third table
            // is optional.
            if (dsData.Tables.Count < 2) return;
            SqlCommand sqlCm = new SqlCommand(@"SELECT m_phdbf, m_ctdbf, m_ctgtdbf FROM dmct WHERE ma_ct = @Ma_ct");
            sqlCm.Parameters.Add("@Ma_ct", System.Data.SqlDbType.VarChar).Value = this.Ma_ct;
            DataSet ds = Sql.ExcuteReader(sqlCm);
            // No dmct row for this voucher code means no mapping files are known, so nothing is
            // filled.
            if (ds.Tables[0].Rows.Count == 0) return;
            DataRow dr = ds.Tables[0].Rows[0];

            String m_phdbf = dr["m_phdbf"].ToString().Trim();
            String m_ctdbf = dr["m_ctdbf"].ToString().Trim();
            string m_ctgtdbf = dr["m_ctgtdbf"].ToString().Trim();
            MapPh(m_phdbf, dsData.Tables[0]);
            MapCt(m_ctdbf, dsData.Tables[1]);
            if (dsData.Tables.Count > 2)
            {
                // The third table is filled with the same detail logic, using the m_ctgtdbf file
                // name.
                MapCt(m_ctgtdbf, dsData.Tables[2]);
            }
        }

        /// <summary>
        /// Map file phieu chu
        /// </summary>
        /// <param name="name">M_PHDBF</param>
        /// <param name="tbl">DataTable client PH</param>
        private void MapPh(string name, DataTable tbl)
        {
            string filename = GetMappingFilename(name);
            if (!File.Exists(filename)) return;
            // Each of these exits leaves tbl without a new row.
            if (!tbl.Columns.Contains("stt_rec")
                || !tbl.Columns.Contains("ma_ct")) return;


            //Tao mot dong cho ban ghi phieu chu
            DataRow drPh = tbl.NewRow();
            drPh["stt_rec"] = this.Stt_rec;
            drPh["ma_ct"] = this.Ma_ct;
            // The header row is added before any mapping, so it stays in tbl even when no field
            // line matches.
            tbl.Rows.Add(drPh);

            //Tao mot DataTable InvTableName trong dsInv
            DataTable dtInv = null;
            // Field lines that come before any bracketed section read from this table.
            string tablename = "TTChung";
            dtInv = dsInv.Tables.Cast<DataTable>().FirstOrDefault(x => x.TableName.Equals(tablename, StringComparison.OrdinalIgnoreCase));
            // Merges the TTChung rows into row 0, which is modified in place inside dsInv: each
            // null cell takes the first non-null value from later rows. Example: if column X is
            // null in row 0, "a" in row 1 and "b" in row 2, row 0 ends with "a", because after row
            // 1 the cell is no longer DBNull.
            if (dtInv != null && dtInv.Rows.Count > 1)
            {
                DataRow dr0 = dtInv.Rows[0];
                for (int i = 1; i < dtInv.Rows.Count; i++)
                {
                    DataRow dri = dtInv.Rows[i];
                    foreach (DataColumn dc in dtInv.Columns)
                    {
                        if (dr0[dc] == DBNull.Value)
                        {
                            dr0[dc] = dri[dc];
                        }
                    }
                }
            }

            //Map cac truong trong file vao field cua datatable client(tblClt)
            string[] lines = File.ReadAllLines(filename);
            foreach (var l in lines)
            {
                if (string.IsNullOrEmpty(l)) continue;
                // A line with several '=' uses only its first two parts; a line without '=' is
                // only read as a possible section header.
                string[] ss = l.Split('=')
                    .Select(x => x.Trim()).ToArray();
                if (ss.Length < 2)
                {
                    //Xac dinh bang se lay thong tin
                    if (ss[0].StartsWith("["))
                    {
                        // A header naming a table that dsInv lacks sets dtInv to null, so the
                        // field lines that follow are skipped until the next header.
                        tablename = ss[0].Trim('[').Trim(']');
                        dtInv = dsInv.Tables.Cast<DataTable>().FirstOrDefault(x => x.TableName.Equals(tablename, StringComparison.OrdinalIgnoreCase));
                    }
                    continue;
                }
                if (dtInv == null || dtInv.Rows.Count == 0) continue;
                //Lay thong tin
                string colDest = ss[0];
                string columnName = ss[1];
                if (tbl.Columns.Contains(colDest) && dtInv.Columns.Contains(columnName))
                {
                    // Only the first source row is used for the single header row.
                    drPh[colDest] = GetValue(colDest, tbl.Columns[colDest].DataType, dtInv.Rows[0][columnName]);
                }
            }

            // Strips leading zeros, e.g. "000123" becomes "123"; this and the next two lines
            // expect tbl to have so_ct0 and ma_nt columns.
            drPh["so_ct0"] = drPh["so_ct0"].ToString().Trim().TrimStart('0');
            // An empty currency falls back to StartupBase.M_MA_NT0.
            if (drPh["ma_nt"].ToString().Trim() == "") drPh["ma_nt"] = StartupBase.M_MA_NT0;
            if (drPh["ma_nt"].ToString().Trim() == "VNĐ") drPh["ma_nt"] = "VND";
        }

        /// <summary>
        /// Map file chi tiet
        /// </summary>
        /// <param name="name">M_CTDBF</param>
        /// <param name="tbl">DataTable client CT</param>
        private void MapCt(string name, DataTable tbl)
        {
            string filename = GetMappingFilename(name);
            if (!File.Exists(filename)) return;
            if (!tbl.Columns.Contains("stt_rec")
                || !tbl.Columns.Contains("ma_ct")) return;

            //Map cac truong trong file vao field cua datatable client(tblClt)
            string[] lines = File.ReadAllLines(filename);

            //Tao mot DataTable InvTableName trong dsInv
            DataTable dtInv = null;
            foreach (var l in lines)
            {
                if (string.IsNullOrEmpty(l)) continue;
                string[] ss = l.Split('=')
                    .Select(x => x.Trim()).ToArray();
                if (ss.Length < 2)
                {
                    //Xac dinh bang se lay thong tin
                    if (ss[0].StartsWith("["))
                    {
                        string tablename = ss[0].Trim('[').Trim(']');

                        dtInv = dsInv.Tables.Cast<DataTable>().FirstOrDefault(x => x.TableName.Equals(tablename, StringComparison.OrdinalIgnoreCase));
                        if (dtInv != null)
                        {
                            //Tao cac dong cho DT den so dong InvTable
                            for (int i = tbl.Rows.Count; i < dtInv.Rows.Count; i++)
                            {
                                DataRow drCt = tbl.NewRow();
                                drCt["stt_rec"] = this.Stt_rec;
                                drCt["ma_ct"] = this.Ma_ct;
                                tbl.Rows.Add(drCt);
                            }
                        }
                    }
                    continue;
                }
                if (dtInv == null) continue;
                //Lay thong tin
                string colDest = ss[0];
                string columnName = ss[1];
                if (tbl.Columns.Contains(colDest) && dtInv.Columns.Contains(columnName))
                {
                    for (int i = 0; i < dtInv.Rows.Count; i++)
                    {
                        // Copies row by row by index: source row i goes to client row i.
                        tbl.Rows[i][colDest] = GetValue(colDest, tbl.Columns[colDest].DataType, dtInv.Rows[i][columnName]);
                    }
                }
                // The extra columns in morecolumns are copied for every field line read while a
                // source table is selected, not just once per section.
                foreach (var item in morecolumns)
                {
                    colDest = item.Key;
                    columnName = item.Value;

                    if (tbl.Columns.Contains(colDest) && dtInv.Columns.Contains(columnName))
                    {
                        for (int i = 0; i < dtInv.Rows.Count; i++)
                        {
                            tbl.Rows[i][colDest] = GetValue(colDest, tbl.Columns[colDest].DataType, dtInv.Rows[i][columnName]);
                        }
                    }
                }
            }

            //update stt_rec0
            if (!tbl.Columns.Contains("stt_rec0")) return;
            // Renumbers every row from 1 after mapping, overwriting any stt_rec0 value that
            // GetValue produced.
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                tbl.Rows[i]["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, i + 1);
            }
        }

        private static string GetMappingFilename(string name)
        {
            // Example: name "ABC" first tries Mapping\Cust\ABC.MAP, then Mapping\ABC.MAP. The
            // fallback path is returned even if that file is missing, and callers check
            // File.Exists.
            string mapping_path = Path.Combine(Env.AppPath, Path.Combine(Mapping_Path, string.Format(@"Cust\{0}.MAP", name)));
            if (!File.Exists(mapping_path))
            {
                mapping_path = Path.Combine(Env.AppPath, Path.Combine(Mapping_Path, string.Format(@"{0}.MAP", name)));
            }
            return mapping_path;
        }

        /// <summary>
        /// Name rules come first: a column named ma_thue... is converted by GetMa_thue whatever its
        /// type. A DBNull value becomes "" through ToString, so it yields 0 for decimals and
        /// DateTime.MinValue for dates.
        /// </summary>
        public static object GetValue(string colname, Type datatype, object value)
        {
            if (colname.StartsWith("ma_thue", StringComparison.OrdinalIgnoreCase)) return GetMa_thue(value.ToString());
            if (colname.StartsWith("thue_suat", StringComparison.OrdinalIgnoreCase)) return GetThue_suat(value.ToString());
            if (colname.Equals("km_ck", StringComparison.OrdinalIgnoreCase)) return GetKm(value.ToString());
            if (colname.Equals("stt_rec0", StringComparison.OrdinalIgnoreCase)) return GetStt_rec0(value.ToString());
            if (datatype == typeof(DateTime)) return ToDate(value.ToString());
            if (datatype == typeof(decimal)) return ToDec(value.ToString());
            if (datatype == typeof(Double)) return (double)ToDec(value.ToString());
            return value;
        }

        internal static DateTime ToDate(string str)
        {
            DateTime result;
            // Only the exact yyyy-MM-dd form parses; anything else leaves result at its default,
            // DateTime.MinValue.
            DateTime.TryParseExact(str, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
            return result;
        }

        internal static decimal ToDec(string str)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            // Commas are turned into dots so "12,5" parses as 12.5; an unparsable string yields 0.
            str = str.Replace(",", ".");
            decimal result;
            decimal.TryParse(str, NumberStyles.Number, culture, out result);
            return result;
        }

        internal static string GetMa_thue(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            // Example: " 10 % " becomes "10%" and then "10" after the '%' trim before the lookup.
            value = value.Trim().Replace(" ", "").ToUpper();

            return Dmthue.GetMa_thueMap(value.Trim('%'));
        }

        private static decimal GetThue_suat(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            string[] values = value.Split(':');
            // Only the text after the last ':' is used, e.g. "VAT: 10%" gives "10%", then 10 once
            // '%' is removed.
            string str = values[values.Length - 1].Trim().ToUpper();
            str = str.Trim().Trim('%');
            decimal result = ToDec(str);
            return result;
        }

        static readonly string[] ds_km = new string[] { "0", "1", "2", "3", "4" };
        private static string GetKm(string value)
        {
            // Values "0" to "4" all become "0"; anything else is returned unchanged.
            if (ds_km.Any(x => x == value)) return "0";
            return value;
        }

        /// <summary>
        /// Extra destination-to-source column pairs that MapCt copies without needing a line in the
        /// mapping file.
        /// </summary>
        private static Dictionary<string, string> morecolumns = new Dictionary<string, string>
        {
            //{ dest , source }
            { "tien_truoc_ck", "TienTruocCK" },
        };

        /// <summary>
        /// Static and never reset, so numbering continues across rows, tables and Mapping
        /// instances.
        /// </summary>
        private static int Stt = 1;
        private static string GetStt_rec0(string stt)
        {
            return string.Format(Var.M_FORMAT_STT_REC0, Stt++);
        }
    }
}

/*
 * Copies values from a parsed invoice DataSet into the voucher DataSet, following text .MAP files
 * whose names come from the dmct row for the document code. Map reads that row, hands table 0 to
 * MapPh, which builds one header row, and hands tables 1 and 2 to MapCt, which builds one row per
 * source row. A map file holds [Table] lines that select a source table and dest = src lines that
 * copy one column. GetValue converts each copied value according to the destination column's name
 * and type. All parsing uses the static culture, the static date format and a static stt_rec0
 * counter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using DalnoLio;
using System.Linq;
using static DalnoLio.Sys.Env;

namespace  SeldaVia
{
    public sealed class Mapping
    {
        private string Stt_rec { get; set; }
        private string Ma_ct { get; set; }
        /// <summary>
        /// _dsInv is the invoice that is read from; _dsData is the voucher data that is written to,
        /// with table 0 as the header and later tables as detail.
        /// </summary>
        private DataSet _dsInv = null;
        private DataSet _dsData = null;
        public Mapping(string stt_rec, string ma_ct, DataSet dsinv, DataSet dsdata)
        {
            Stt_rec = stt_rec;
            Ma_ct = ma_ct;
            _dsInv = dsinv;
            _dsData = dsdata;

            // The culture is static, so every constructor sets the decimal separator on the same
            // shared instance that ToDec parses with.
            _culture.NumberFormat.NumberDecimalSeparator = ".";
        }

        private static string _mapping_Path = "Template\\Imex\\Inv\\Mapping";
		private static string _dateFormat = "yyyy-MM-dd";
        private static readonly CultureInfo _culture = CultureInfo.CreateSpecificCulture("es-US");
        internal void Map()
        {
            // A header table and at least one detail table are required; otherwise nothing is
            // mapped.
            if (_dsData.Tables.Count < 2) return;
            var sqlQuery = new SqlCommand(@"SELECT m_phdbf, m_ctdbf, m_ctgtdbf FROM dmct WHERE ma_ct = @Ma_ct");
            sqlQuery.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
            DataSet ds = Sql.ExcuteReader(sqlQuery);
            // With no dmct row for Ma_ct there are no map names, so nothing is mapped.
            if (ds.Tables[0].Rows.Count == 0) return;
            var dr = ds.Tables[0].Rows[0];
            var m_ph = dr["m_phdbf"].ToString().Trim();
            var m_ct = dr["m_ctdbf"].ToString().Trim();
            var m_ctgt = dr["m_ctgtdbf"].ToString().Trim();
            MapPh(m_ph, _dsData.Tables[0]);
            MapCt(m_ct, _dsData.Tables[1]);
            // The third table is optional and is mapped with the m_ctgtdbf name.
            if (_dsData.Tables.Count > 2)
                MapCt(m_ctgt, _dsData.Tables[2]);
        }

        /// <summary>
        /// Appends one header row to tbl and fills it from row 0 of the source tables named in the
        /// map file. No row is added when the map file is missing or tbl lacks stt_rec or ma_ct.
        /// </summary>
        private void MapPh(string name, DataTable tbl)
        {
            //file map
            var filename = GetMappingFilename(name);
            if (!File.Exists(filename)) return;

            if (!tbl.Columns.Contains("stt_rec") || !tbl.Columns.Contains("ma_ct"))
                return;
            //row
            var r = tbl.NewRow();
            r["stt_rec"] = Stt_rec;
            r["ma_ct"] = Ma_ct;
            tbl.Rows.Add(r);
            //read map
            DataTable srctbl = null;
            // Mapping lines that come before the first [Table] line read from TTChung.
            var tablename = @"TTChung";
            srctbl = _dsInv.Tables.Cast<DataTable>().FirstOrDefault(x =>
                x.TableName.Equals(tablename, StringComparison.OrdinalIgnoreCase));
            // When TTChung has several rows, null cells of its first row are filled from later
            // rows, so row 0 ends up with the first non-null value of each column. This edits the
            // invoice DataSet itself. Example: a null cell in row 0 with 'X' in row 1 leaves 'X'
            // in row 0.
            if (srctbl != null && srctbl.Rows.Count > 1)
            {
                var r0 = srctbl.Rows[0];
                for (var i = 1; i < srctbl.Rows.Count; i++)
                {
                    var rj = srctbl.Rows[i];
                    foreach (DataColumn col in srctbl.Columns)
                        if (r0[col] == DBNull.Value)
                            r0[col] = rj[col];

                }
            }
            //=========================
            var lines = File.ReadAllLines(filename);
            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                // A line 'a = b' splits into destination a and source b; any text after a second
                // '=' is ignored.
                var sp = line.Split('=').Select(x => x.Trim()).ToArray();
                if (sp.Length < 2) //tablename
                {
                    // Lines without '=' that do not start with '[' are skipped.
                    if (!sp[0].StartsWith("["))
                    {
                        continue;

                    }
                    //reset current srctable
                    tablename = sp[0].Trim('[').Trim(']');
                    // An unknown table name leaves srctbl null, so the mapping lines under it are
                    // skipped until the next [Table] line.
                    srctbl = _dsInv.Tables.Cast<DataTable>().FirstOrDefault(x =>
                        x.TableName.Equals(tablename, StringComparison.OrdinalIgnoreCase));
                    continue;
                }
                if (srctbl == null || srctbl.Rows.Count == 0)
                {
                    continue;
                }
                var destcol = sp[0]; //ma_va
                var srccol = sp[1];
                if (!tbl.Columns.Contains(destcol) || !srctbl.Columns.Contains(srccol)) continue;
                // Only row 0 of the source table feeds the header.
                r[destcol] = GetValue(destcol, tbl.Columns[destcol].DataType, srctbl.Rows[0][srccol]);
            }
            // Leading zeros are removed: '0000123' becomes '123' and '0000' becomes empty. This
            // line and the ma_nt lines index the columns directly, so tbl must have both so_ct0
            // and ma_nt.
            r["so_ct0"] = r["so_ct0"].ToString().Trim().TrimStart('0');
            // A blank ma_nt falls back to StartupBase.M_MA_NT0, and the spelling VNĐ is stored as
            // VND.
            if(r["ma_nt"].ToString().Trim()=="")
                r["ma_nt"] = DalnoLio.StartupBase.M_MA_NT0;
            if (r["ma_nt"].ToString().Trim() == "VNĐ")
                r["ma_nt"] = "VND";
        }

        /// <summary>
        /// Fills detail rows. Each [Table] section grows tbl to at least the source row count, and
        /// each mapping line copies source row i into tbl row i. Unlike MapPh, lines before the
        /// first section are ignored because srctbl starts null.
        /// </summary>
        private void MapCt(string name, DataTable tbl)
        {
            //file map
            var filename = GetMappingFilename(name);
            if (!File.Exists(filename)) return;

            if (!tbl.Columns.Contains("stt_rec") || !tbl.Columns.Contains("ma_ct"))
                return;

            //read map
            var lines = File.ReadAllLines(filename);
            DataTable srctbl = null;
            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                var sp = line.Split('=').Select(x => x.Trim()).ToArray();
                if (sp.Length < 2) //tablename
                {
                    if (!sp[0].StartsWith("["))
                    {
                        continue;

                    }
                    //reset current srctable
                    var tablename = sp[0].Trim('[').Trim(']');
                    srctbl = _dsInv.Tables.Cast<DataTable>().FirstOrDefault(x =>
                        x.TableName.Equals(tablename, StringComparison.OrdinalIgnoreCase));
                    // An unknown table leaves srctbl null, so the lines under it are skipped.
                    // Otherwise tbl grows but never shrinks: with 0 rows and 3 source rows, rows 0
                    // to 2 are created, and a later section with 2 rows adds none.
                    if(srctbl==null)
                     continue;
					 //add more row
                    for (var i = tbl.Rows.Count; i < srctbl.Rows.Count; i++)
                    {
                        var r = tbl.NewRow();
                        r["stt_rec"] = Stt_rec;
                        r["ma_ct"] = Ma_ct;
                        tbl.Rows.Add(r);
                    }
                    continue;
                }
                if (srctbl == null)
                {
                    continue;
                }
                var destcol = sp[0]; //ma_va
                var srccol = sp[1];
                if (!tbl.Columns.Contains(destcol)) continue;
                // When the source column is absent, ma_thue columns get Dmthue.M_KHONG_THUE and
                // thue_suat columns get 0 in every row the source table covers; any other missing
                // column is skipped.
                if (!srctbl.Columns.Contains(srccol))
                {
                    object val = DBNull.Value;
                    if (destcol.StartsWith("ma_thue", StringComparison.OrdinalIgnoreCase))
                        val = Dmthue.M_KHONG_THUE;
                    else if (destcol.StartsWith("thue_suat", StringComparison.OrdinalIgnoreCase))
                        val = 0m;
                    else continue;
                    for (var i = 0; i < srctbl.Rows.Count; i++)
                        tbl.Rows[i][destcol] = val;
                    continue;
                }
                // Writes only the first srctbl.Rows.Count rows, so rows added by a longer earlier
                // section keep their earlier values.
                for (var i = 0; i < srctbl.Rows.Count; i++)
                {
                    var r = tbl.Rows[i];
                    r[destcol] = GetValue(destcol, tbl.Columns[destcol].DataType, srctbl.Rows[i][srccol]);
                }
            }
            //auto add stt_rec0 nếu bảng ct có field stt_rec0
            if (!tbl.Columns.Contains("stt_rec0")) return;
            // Renumbers every row from 1 with M_FORMAT_STT_REC0, replacing any stt_rec0 value
            // mapped above.
            for (var i = 0; i < tbl.Rows.Count; i++)
            {
                tbl.Rows[i]["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, i + 1);

            }
        }
		
		/// <summary>
		/// Prefers the file under Cust. When that is absent, the default path is returned whether
		/// or not it exists, and callers check File.Exists.
		/// </summary>
		private static string GetMappingFilename(string name)
        {
            var filename = Path.Combine(AppPath, _mapping_Path, $@"Cust\{name}.MAP");
            if (!File.Exists(filename)) filename = Path.Combine(AppPath, _mapping_Path, $@"{name}.MAP");
            return filename;
        }
		
		
        /// <summary>
        /// Column-name rules for ma_thue, thue_suat, km_ck and stt_rec0 take precedence over the
        /// column type. After them, DateTime, decimal and double columns are parsed from text, and
        /// any other type gets the raw value. A DBNull source reads as empty text, which gives 0
        /// for numbers and DateTime.MinValue for dates.
        /// </summary>
        public static object GetValue(string colname, Type datatype, object value)
        {
            if (colname.StartsWith("ma_thue", StringComparison.OrdinalIgnoreCase)) return GetMa_thue(value.ToString());
            if (colname.StartsWith("thue_suat", StringComparison.OrdinalIgnoreCase)) return GetThue_suat(value.ToString());
            if (colname.Equals("km_ck", StringComparison.OrdinalIgnoreCase)) return GetKm(value.ToString());
            if (colname.Equals("stt_rec0", StringComparison.OrdinalIgnoreCase)) return GetStt_rec0(value.ToString());

            if (datatype == typeof(DateTime)) return ToDate(value.ToString());
            if (datatype == typeof(decimal)) return ToDec(value.ToString());
            if (datatype == typeof(double)) return (double)ToDec(value.ToString());
            return value;
        }

        internal static DateTime ToDate(string str)
        {
            // Text not exactly in yyyy-MM-dd form leaves dt at its default, DateTime.MinValue, and
            // that is returned.
            var b = DateTime.TryParseExact(str, _dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dt);
            return dt;
        }
        internal static decimal ToDec(string str)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            // Commas become dots before parsing, so '10,5' parses as 10.5; text that does not
            // parse returns 0, because TryParse leaves value at 0.
            str = str.Replace(",", ".");
            var b = decimal.TryParse(str, NumberStyles.Number, _culture, out var value);
            return value;
        }

        internal static string GetMa_thue(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            // The value is upper-cased and '%' is stripped, so ' 10% ' becomes '10' before the
            // Dmthue lookup; empty input returns an empty string without a lookup.
            value = value.Trim().Trim().ToUpper();
            return Dmthue.GetMa_thueMap(value.Trim('%'));
        }
        private static decimal GetThue_suat(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;

            // Only the text after the last ':' counts: 'X:10%' gives '10%', then 10 once '%' is
            // trimmed. Text with no number yields 0 through ToDec.
            var s = value.Split(':');
            var src = s[s.Length - 1].Trim().ToUpper();
			//HDDT (*)
			src=src.Trim().Trim('%');
            var tmp = ToDec(src);
            return tmp;
			
        }
        static string[] ds_km = new[] { "0", "1", "2", "3", "4" };//TT99 05,22/2025/TT-BTC
        private static string GetKm(string value)
        {
            // Exact matches of "0" to "4" all map to "0"; any other text, such as ' 1' with a
            // space, passes through unchanged.
            if (ds_km.Any(x => x == value))
                return "0";
            return value;
        }
        /// <summary>
        /// Static counter shared by all instances. Nothing in this class resets it, so numbers keep
        /// rising across imports; MapCt overwrites them when the detail table has stt_rec0.
        /// </summary>
        static int Stt = 1;
        private static string GetStt_rec0(string stt)
        {
            return string.Format(Sys.Var.M_FORMAT_STT_REC0, Stt++);
        }
    }
}

/*
 * Builds a list of field changes for one voucher by comparing two snapshots of its data, field by
 * field. CompareInfo loads the list of fields to compare from the SmEditVcLogDetailFields
 * procedure once per voucher code and keeps it in a static cache. DataCompare.Compare takes a
 * DataSet of paired tables: tables 0 and 2 feed the single-row master, PTHQ and CPND sections,
 * tables 1 and 3 the detail section, and tables 4 and 5, when present, the tax section. Each
 * edited, added or deleted field value becomes one row of the result table, and the rows are
 * renumbered in the view's sort order before the table is returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalnoLio;

namespace SmEditVcLog
{
    // Lấy cấu trúc của chứng từ
    class CompareInfo
    {
        public string Ma_ct { get; set; }
        public string TableName { get; set; }
        public string Fields { get; set; }
        /// <summary>
        /// The field list returned by the procedure, or null when the call gives no DataSet or no
        /// tables. DataCompare reads the ten_luoi (section), ten_cot (column), stt, format, label
        /// and label2 columns from each row.
        /// </summary>
        public DataTable Data { get; set; }

        public CompareInfo(string ma_ct)
        {
            Ma_ct = ma_ct;
        }
        #region dic

        /// <summary>
        /// A cache shared by every caller. An entry is added on the first request for a code and is
        /// never removed or reloaded.
        /// </summary>
        static List<CompareInfo> dic = new List<CompareInfo>();

        public static CompareInfo GetItem(string ma_ct)
        {
            CompareInfo item = dic.FirstOrDefault(a => a.Ma_ct == ma_ct);
            if (item != null) return item;

            // A load that found no field list is cached as well, so later calls for the same code
            // get the entry with null Data without querying again.
            item = Load(ma_ct);
            dic.Add(item);
            return item;
        }

        static CompareInfo Load(string ma_ct)
        {
            CompareInfo item = new CompareInfo(ma_ct);
            string query = @"EXEC SmEditVcLogDetailFields @Ma_ct";
            var cmd = new System.Data.SqlClient.SqlCommand(query);
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = ma_ct;
            var ds = Sql.ExcuteReader(cmd);
            if (ds == null || ds.Tables.Count == 0) return item;

            item.Data = ds.Tables[0];
            item.Data.DefaultView.Sort = "stt";
            return item;
        }

        public static string GetFields(string ma_ct)
        {
            CompareInfo item = GetItem(ma_ct);
            return item.Fields;
        }

        #endregion dic
    }

    // Thay đổi dữ liệu
    class DataCompare
    {
        public String Ma_ct { get; set; }

        /// <summary>
        /// The result table. Each DataCompare gets its own empty table, because DefTable builds a
        /// new one on every read.
        /// </summary>
        DataTable Tbl = DefTable;
        /// <summary>
        /// The running row number used while rows are added. GetTable sets it to 1, and ResetStt
        /// overwrites it at the end.
        /// </summary>
        int Stt = 0;

        public DataCompare(string ma_ct)
        {
            Ma_ct = ma_ct;
        }

        static bool IsVie
        {
            get { return StartupBase.IsVie; }
        }

        /// <summary>
        /// Columns: sort takes the field's stt from the field list, luoi the section code,
        /// dien_giai the section caption, dong the 1-based row number (null for single-row
        /// sections), loai the kind of change, gia_tri0 the value from the first table of a pair
        /// and gia_tri the value from the second.
        /// </summary>
        static DataTable DefTable
        {
            get
            {
                var table = new DataTable();
                table.Columns.Add("sort", typeof(int));
                table.Columns.Add("stt", typeof(int));
                table.Columns.Add("luoi");
                table.Columns.Add("dien_giai");
                table.Columns.Add("truong");
                table.Columns.Add("ten_truong");
                table.Columns.Add("dong", typeof(int));
                table.Columns.Add("loai");
                table.Columns.Add("gia_tri");
                table.Columns.Add("gia_tri0");

                table.DefaultView.Sort = "luoi,dong,sort,ten_truong";

                return table;
            }
        }

        public static DataTable Compare(string ma_ct, DataSet ds)
        {
            var item = new DataCompare(ma_ct);
            return item.GetTable(ds);
        }

        /// <summary>
        /// Rewrites stt in view order, so numbering follows section, row and field order instead of
        /// insertion order. For example, if a detail edit was added first (stt 1) and a master edit
        /// second (stt 2), they swap to 2 and 1, because section "0" sorts before "5".
        /// </summary>
        void ResetStt()
        {
            int i = 1;
            foreach (DataRowView r in Tbl.DefaultView)
                r["stt"] = i++;
        }

        DataTable GetTable(DataSet ds)
        {
            // With fewer than four tables there is nothing to pair, so the empty result is
            // returned. The same happens when the voucher has no field list.
            if (ds.Tables.Count < 4) return Tbl;

            var tblph = ds.Tables[0];
            var tblct = ds.Tables[1];
            var tblxoaph = ds.Tables[2];
            var tblxoact = ds.Tables[3];
            var info = CompareInfo.GetItem(Ma_ct);
            if (info.Data == null) return Tbl;

            Stt = 1;
            ComparePH(info, tblph, tblxoaph);
            ComparePTHQ(info, tblph, tblxoaph);
            CompareCPND(info, tblph, tblxoaph);
            CompareCT(info, tblct, tblxoact);
            // A fifth and sixth table, when present, form the tax pair.
            if (ds.Tables.Count > 4)
            {
                var tblgt = ds.Tables[4];
                var tblxoagt = ds.Tables[5];
                CompareGT(info, tblgt, tblxoagt);
            }

            ResetStt();
            return Tbl;
        }

        /// <summary>
        /// Compares only the first row of each table, for fields marked PH that both tables
        /// contain. If either table is empty, no rows are produced. Because of the argument order
        /// passed to CompareValue, the values from ds.Tables[0] end up in gia_tri0 and those from
        /// ds.Tables[2] in gia_tri.
        /// </summary>
        void ComparePH(CompareInfo info, DataTable tblxoa, DataTable tbl)
        {
            if (tblxoa.Rows.Count == 0 || tbl.Rows.Count == 0) return;

            var fields = info.Data.Rows.Cast<DataRow>().Where(a =>
            {
                if (a["ten_luoi"].ToString().Trim().ToUpper() != "PH") return false;
                string fieldName = a["ten_cot"].ToString().Trim();
                return tblxoa.Columns.Contains(fieldName) && tbl.Columns.Contains(fieldName);
            }).ToArray();
            if (fields.Length == 0) return;

            var r = tblxoa.Rows[0];
            var r0 = tbl.Rows[0];
            CompareValue("0", IsVie ? "Chung" : "Master", DBNull.Value, fields, r, r0);
        }

        /// <summary>
        /// Pairs detail rows by position: row i of the first table is compared with row i of the
        /// second, and dong is i+1. Extra rows in the second table are reported as additions and
        /// extra rows in the first as deletions. For example, 3 rows against 5 give edits for dong
        /// 1 to 3 and additions for dong 4 and 5. An empty first table makes every row an addition.
        /// </summary>
        void CompareCT(CompareInfo info, DataTable tblxoa, DataTable tbl)
        {
            var fields = info.Data.Rows.Cast<DataRow>().Where(a =>
            {
                if (a["ten_luoi"].ToString().Trim().ToUpper() != "CT") return false;
                string fieldName = a["ten_cot"].ToString().Trim();
                return tblxoa.Columns.Contains(fieldName) && tbl.Columns.Contains(fieldName);
            }).ToArray();
            if (fields.Length == 0) return;

            for (int i = 0; i < tblxoa.Rows.Count && i < tbl.Rows.Count; i++)
            {
                var r = tblxoa.Rows[i];
                var r0 = tbl.Rows[i];
                CompareValue("5", IsVie ? "Chi tiết" : "Detail", i + 1, fields, r, r0);
            }
            if (tblxoa.Rows.Count == tbl.Rows.Count) return;
            if (tblxoa.Rows.Count < tbl.Rows.Count)
            {
                for (int i = tblxoa.Rows.Count; i < tbl.Rows.Count; i++)
                {
                    var r0 = tbl.Rows[i];
                    AddValue("5", IsVie ? "Chi tiết" : "Detail", i + 1, fields, r0);
                }
            }
            else
            {
                for (int i = tbl.Rows.Count; i < tblxoa.Rows.Count; i++)
                {
                    var r = tblxoa.Rows[i];
                    DelValue("5", IsVie ? "Chi tiết" : "Detail", i + 1, fields, r);
                }
            }
        }
        /// <summary>
        /// Uses the same single-row comparison as ComparePH, applied to PTHQ fields and filed under
        /// section "1".
        /// </summary>
        void ComparePTHQ(CompareInfo info, DataTable tblxoa, DataTable tbl)
        {
            if (tblxoa.Rows.Count == 0 || tbl.Rows.Count == 0) return;

            var fields = info.Data.Rows.Cast<DataRow>().Where(a =>
            {
                if (a["ten_luoi"].ToString().Trim().ToUpper() != "PTHQ") return false;
                string fieldName = a["ten_cot"].ToString().Trim();
                return tblxoa.Columns.Contains(fieldName) && tbl.Columns.Contains(fieldName);
            }).ToArray();
            if (fields.Length == 0) return;

            DataRow r = tblxoa.Rows[0];
            DataRow r0 = tbl.Rows[0];
            CompareValue("1", IsVie ? "Phí trước HQ" : "Pre-customs", DBNull.Value, fields, r, r0);
        }
        /// <summary>
        /// Uses the same single-row comparison as ComparePH, applied to CPND fields and filed under
        /// section "3".
        /// </summary>
        void CompareCPND(CompareInfo info, DataTable tblxoa, DataTable tbl)
        {
            if (tblxoa.Rows.Count == 0 || tbl.Rows.Count == 0) return;

            var fields = info.Data.Rows.Cast<DataRow>().Where(a =>
            {
                if (a["ten_luoi"].ToString().Trim().ToUpper() != "CPND") return false;
                string fieldName = a["ten_cot"].ToString().Trim();
                return tblxoa.Columns.Contains(fieldName) && tbl.Columns.Contains(fieldName);
            }).ToArray();
            if (fields.Length == 0) return;

            var r = tblxoa.Rows[0];
            var r0 = tbl.Rows[0];
            CompareValue("3", IsVie ? "CP nội địa" : "Charges", DBNull.Value, fields, r, r0);
        }
        /// <summary>
        /// Uses the same positional row pairing as CompareCT, applied to GT fields and filed under
        /// section "6".
        /// </summary>
        void CompareGT(CompareInfo info, DataTable tblxoa, DataTable tbl)
        {
            var fields = info.Data.Rows.Cast<DataRow>().Where(a =>
            {
                if (a["ten_luoi"].ToString().Trim().ToUpper() != "GT") return false;
                string fieldName = a["ten_cot"].ToString().Trim();
                return tblxoa.Columns.Contains(fieldName) && tbl.Columns.Contains(fieldName);
            }).ToArray();
            if (fields.Length == 0) return;

            for (int i = 0; i < tblxoa.Rows.Count && i < tbl.Rows.Count; i++)
            {
                var r = tblxoa.Rows[i];
                var r0 = tbl.Rows[i];
                CompareValue("6", IsVie ? "Thuế" : "Tax", i + 1, fields, r, r0);
            }
            if (tblxoa.Rows.Count == tbl.Rows.Count) return;
            if (tblxoa.Rows.Count < tbl.Rows.Count)
            {
                for (int i = tblxoa.Rows.Count; i < tbl.Rows.Count; i++)
                {
                    var r0 = tbl.Rows[i];
                    AddValue("6", IsVie ? "Thuế" : "Tax", i + 1, fields, r0);
                }
            }
            else
            {
                for (int i = tbl.Rows.Count; i < tblxoa.Rows.Count; i++)
                {
                    var r = tblxoa.Rows[i];
                    DelValue("6", IsVie ? "Thuế" : "Tax", i + 1, fields, r);
                }
            }
        }

        /// <summary>
        /// Adds one "Add" row for each listed field of r that holds a value. Blank text is skipped,
        /// and so is a numeric zero, so a new line with amount 0 produces no row for that field.
        /// Dates and other types are kept whenever their text is not blank.
        /// </summary>
        void AddValue(string luoi, string loai, object dong, DataRow[] fields, DataRow r)
        {
            DataTable table = r.Table;
            foreach (var f in fields)
            {
                string fieldName = f["ten_cot"].ToString().Trim();
                Type type = table.Columns[fieldName].DataType;
                object value = r[fieldName];
                string svalue = $"{value}".Trim();
                if (svalue == "") continue;

                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.DateTime: break;
                    case TypeCode.Decimal:
                    case TypeCode.Double:
                        decimal dvalue = Sys.Data.ToDec(value);
                        if (dvalue == 0) continue;
                        break;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                        int ivalue = Sys.Data.ToInt(value);
                        if (ivalue == 0) continue;
                        break;
                    default: break;
                }

                string sv = GetValue(type, r[fieldName], f["format"].ToString()).Trim();

                var newrow = Tbl.NewRow();
                newrow["stt"] = Stt++;
                newrow["sort"] = f["stt"];
                newrow["luoi"] = luoi;
                newrow["dien_giai"] = loai;
                newrow["loai"] = IsVie ? "Thêm" : "Add";
                newrow["dong"] = dong;
                newrow["ten_truong"] = GetLabel(f["label"].ToString(), f["label2"].ToString());
                newrow["gia_tri0"] = "";
                newrow["gia_tri"] = sv;
                Tbl.Rows.Add(newrow);
            }
        }

        /// <summary>
        /// Mirrors AddValue for rows that exist only in the first table. The old value goes to
        /// gia_tri0 and gia_tri is left empty.
        /// </summary>
        void DelValue(string luoi, string loai, object dong, DataRow[] fields, DataRow r0)
        {
            DataTable table = r0.Table;
            foreach (var f in fields)
            {
                string fieldName = f["ten_cot"].ToString().Trim();
                Type type = table.Columns[fieldName].DataType;
                object value = r0[fieldName];
                string svalue = $"{value}".Trim();
                if (svalue == "") continue;

                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.DateTime: break;
                    case TypeCode.Decimal:
                    case TypeCode.Double:
                        decimal dvalue = Sys.Data.ToDec(value);
                        if (dvalue == 0) continue;
                        break;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                        int ivalue = Sys.Data.ToInt(value);
                        if (ivalue == 0) continue;
                        break;
                    default: break;
                }

                string sv0 = GetValue(type, r0[fieldName], f["format"].ToString()).Trim();

                var newrow = Tbl.NewRow();
                newrow["stt"] = Stt++;
                newrow["sort"] = f["stt"];
                newrow["luoi"] = luoi;
                newrow["dien_giai"] = loai;
                newrow["loai"] = IsVie ? "Xóa" : "Delete";
                newrow["dong"] = dong;
                newrow["ten_truong"] = GetLabel(f["label"].ToString(), f["label2"].ToString());
                newrow["gia_tri0"] = sv0;
                newrow["gia_tri"] = "";
                Tbl.Rows.Add(newrow);
            }
        }

        /// <summary>
        /// Column types are read from r's table. Callers pass the first table's row as r0 and the
        /// second table's row as r.
        /// </summary>
        void CompareValue(string luoi, string loai, object dong, DataRow[] fields, DataRow r0, DataRow r)
        {
            DataTable table = r.Table;
            foreach (var f in fields)
            {
                string fieldName = f["ten_cot"].ToString().Trim();
                Type type = table.Columns[fieldName].DataType;
                object value0 = r0[fieldName];
                object value = r[fieldName];
                string svalue0 = $"{value0}".Trim();
                string svalue = $"{value}".Trim();
                // Equal trimmed text settles most fields. For decimal, double, Int16 and Int32
                // columns, a second numeric test drops texts that differ while the values match:
                // 1.50 and 1.5 are different strings but equal decimals, so no row is added.
                if (svalue0 == svalue) continue;

                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.DateTime: break;
                    case TypeCode.Decimal:
                    case TypeCode.Double:
                        decimal dvalue0 = Sys.Data.ToDec(value0);
                        decimal dvalue = Sys.Data.ToDec(value);
                        if (dvalue0 == dvalue) continue;
                        break;
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                        int ivalue0 = Sys.Data.ToInt(value0);
                        int ivalue = Sys.Data.ToInt(value);
                        if (ivalue0 == ivalue) continue;
                        break;
                    default: break;
                }

                string sv0 = GetValue(type, r0[fieldName], f["format"].ToString()).Trim();
                string sv = GetValue(type, r[fieldName], f["format"].ToString()).Trim();

                var newrow = Tbl.NewRow();
                newrow["stt"] = Stt++;
                newrow["sort"] = f["stt"];
                newrow["luoi"] = luoi;
                newrow["dien_giai"] = loai;
                newrow["loai"] = IsVie ? "Sửa" : "Edit";
                newrow["dong"] = dong;
                newrow["ten_truong"] = GetLabel(f["label"].ToString(), f["label2"].ToString());
                newrow["gia_tri0"] = sv0;
                newrow["gia_tri"] = sv;
                Tbl.Rows.Add(newrow);
            }
        }

        /// <summary>
        /// Vietnamese mode always uses label. Other languages use label2 and fall back to label
        /// when label2 is empty.
        /// </summary>
        string GetLabel(string label, string label2)
        {
            if (IsVie) return label;
            if (string.IsNullOrEmpty(label2)) return label;
            return label2;
        }

        /// <summary>
        /// Dates are always shown as dd-MM-yyyy and ignore the field's format. Other values use the
        /// wrapped format: "N2" becomes "{0:N2}", which shows 1234.5 as 1,234.50 under an en-US
        /// culture.
        /// </summary>
        string GetValue(Type type, object value, string format)
        {
            format = GetFormat(format.Trim());
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.DateTime: return string.Format("{0:dd-MM-yyyy}", value);
            }

            if (format != "") return string.Format(format, value);
            return string.Format("{0}", value);
        }

        static string GetFormat(string format)
        {
            if (format == "") return format;

            // A format starting with M_ is the key of an option, and the option's value in
            // Sys.Option is the format actually used.
            if (format.StartsWith("M_")) format = Sys.Option[format].ToString();
            return "{0:"+format+"}";
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using DalnoLio;

namespace SmVcLib4
{
    /// <summary>
    /// Print settings of the vouchers (table phin: one row per voucher with the original-document
    /// count so01, copies so02, lines so03, the names gc01..gc04, the signing date and the
    /// preparer) and the print counter sl_in kept on the voucher header.
    /// </summary>
    public partial class StartUpTrans
    {
        private static DataTable phinInfo;
        private static DataSet phinSource;

        /// <summary>
        /// Print settings of the loaded vouchers, read from phin the first time they are asked for
        /// after DsTrans is loaded.
        /// </summary>
        public static DataTable PhinInfo
        {
            get
            {
                if (phinInfo == null || !ReferenceEquals(phinSource, DsTrans))
                {
                    phinSource = DsTrans;
                    phinInfo = LoadPhin();
                }
                return phinInfo;
            }
        }

        private static DataTable LoadPhin()
        {
            string list = "";
            if (DsTrans != null && DsTrans.Tables.Count > 0)
                list = string.Join(",", DsTrans.Tables[0].Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted)
                    .Select(r => r["stt_rec"].ToString().Trim()).Where(s => s != "").ToArray());
            try
            {
                SqlCommand cmd = new SqlCommand("SELECT * FROM phin WHERE ma_ct = @ma_ct AND stt_rec IN (SELECT items FROM dbo.Split(@list, ','))");
                cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = Ma_ct ?? string.Empty;
                cmd.Parameters.Add("@list", SqlDbType.VarChar).Value = list;
                DataSet ds = Sql.ExcuteReader(cmd);
                if (ds != null && ds.Tables.Count > 0)
                {
                    DataTable t = ds.Tables[0];
                    ds.Tables.Remove(t);
                    t.TableName = "phin";
                    return t;
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
            // Without the server table the settings are still kept for the session.
            DataTable tb = new DataTable("phin");
            tb.Columns.Add("stt_rec", typeof(string));
            tb.Columns.Add("ma_ct", typeof(string));
            foreach (string so in new[] { "so01", "so02", "so03" }) tb.Columns.Add(so, typeof(decimal));
            foreach (string gc in new[] { "gc01", "gc02", "gc03", "gc04", "nguoi_lap_phieu", "ht_tt" }) tb.Columns.Add(gc, typeof(string));
            tb.Columns.Add("ngay_ky_phieu", typeof(DateTime));
            return tb;
        }

        private static string CurrentSttRec()
        {
            if (DsTrans == null || DsTrans.Tables.Count == 0 || DsTrans.Tables[0].DefaultView.Count == 0) return "";
            return DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
        }

        /// <summary>
        /// A table with the print settings of the current voucher: its saved row, or no row yet.
        /// The print dialog edits it and hands it back to SetPhIn.
        /// </summary>
        public static DataTable GetPhIn()
        {
            DataTable t = PhinInfo.Clone();
            string stt_rec = CurrentSttRec();
            foreach (DataRow r in PhinInfo.Rows)
                if (r.RowState != DataRowState.Deleted && r["stt_rec"].ToString().Trim() == stt_rec)
                    t.ImportRow(r);
            t.AcceptChanges();
            return t;
        }

        /// <summary>
        /// Fills a new print-settings row with the defaults of the current voucher.
        /// </summary>
        public static void UpdateDefaultPhIn(DataRow row)
        {
            if (row == null) return;
            DataTable t = row.Table;
            DataRowView ph = DsTrans != null && DsTrans.Tables.Count > 0 && DsTrans.Tables[0].DefaultView.Count > 0 ? DsTrans.Tables[0].DefaultView[0] : null;
            Set(row, "ma_ct", Ma_ct);
            if (ph != null) Set(row, "stt_rec", ph["stt_rec"].ToString().Trim());
            Set(row, "so01", 0);
            Set(row, "so02", DmctInfo != null && DmctInfo.Table.Columns.Contains("so_lien") && DmctInfo["so_lien"] != DBNull.Value ? DmctInfo["so_lien"] : (object)1);
            if (DmctInfo != null && DmctInfo.Table.Columns.Contains("so_dong_in")) Set(row, "so03", DmctInfo["so_dong_in"]);
            if (ph != null && ph.Row.Table.Columns.Contains("ong_ba")) Set(row, "gc02", ph["ong_ba"].ToString());
            if (ph != null && DsTrans.Tables.Count > 1 && DsTrans.Tables[1].Columns.Contains("ma_kho_i"))
            {
                string ma_kho = DsTrans.Tables[1].DefaultView.Count > 0 ? DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString().Trim() : "";
                Set(row, "gc03", GetThu_kho(ma_kho));
            }
            if (ph != null)
            {
                switch (Loai_ngay_ky)
                {
                    case "1": if (ph.Row.Table.Columns.Contains("ngay_lct")) Set(row, "ngay_ky_phieu", ph["ngay_lct"]); break;
                    case "2": Set(row, "ngay_ky_phieu", ph["ngay_ct"]); break;
                    case "3": Set(row, "ngay_ky_phieu", DateTime.Now.Date); break;
                }
            }
            if (SysObj != null && SysObj.UserInfo != null && SysObj.UserInfo.Rows.Count > 0)
            {
                DataRow u = SysObj.UserInfo.Rows[0];
                if (u.Table.Columns.Contains("la_nguoi_lap_phieu") && u["la_nguoi_lap_phieu"].ToString().Trim() == "1" && u.Table.Columns.Contains("comment"))
                    Set(row, "nguoi_lap_phieu", u["comment"].ToString().Trim());
            }
        }

        private static void Set(DataRow row, string column, object value)
        {
            if (row.Table.Columns.Contains(column)) row[column] = value ?? DBNull.Value;
        }

        /// <summary>
        /// Saves the print settings edited in the dialog: each row replaces the voucher's row in
        /// phin and in PhinInfo.
        /// </summary>
        public static void SetPhIn(DataTable phin)
        {
            if (phin == null) return;
            foreach (DataRow r in phin.Rows)
            {
                if (r.RowState == DataRowState.Deleted) continue;
                string stt_rec = r["stt_rec"].ToString().Trim();
                if (stt_rec == "") continue;
                foreach (DataRow old in PhinInfo.Rows.Cast<DataRow>().Where(x => x.RowState != DataRowState.Deleted && x["stt_rec"].ToString().Trim() == stt_rec).ToArray())
                    PhinInfo.Rows.Remove(old);
                DataRow n = PhinInfo.NewRow();
                foreach (DataColumn c in PhinInfo.Columns)
                    if (phin.Columns.Contains(c.ColumnName)) n[c] = r[c.ColumnName];
                PhinInfo.Rows.Add(n);
                SavePhin(n);
            }
            PhinInfo.AcceptChanges();
            phin.AcceptChanges();
        }

        private static void SavePhin(DataRow r)
        {
            try
            {
                List<string> cols = r.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "DELETE FROM phin WHERE stt_rec = @stt_rec; INSERT INTO phin(" + string.Join(",", cols.Select(c => "[" + c + "]").ToArray())
                    + ") VALUES(" + string.Join(",", cols.Select((c, i) => "@p" + i).ToArray()) + ")";
                cmd.Parameters.AddWithValue("@stt_rec", r["stt_rec"].ToString().Trim());
                for (int i = 0; i < cols.Count; i++)
                    cmd.Parameters.AddWithValue("@p" + i, r[cols[i]] ?? DBNull.Value);
                Sql.ExcuteNonQuery(cmd);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.Write(ex);
            }
        }

        /// <summary>
        /// Copies print settings into the print data of one voucher. mapping lists
        /// "target=source" pairs separated by ';', e.g. "nguoi_giao_hang=gc02;ho_ten_thukho=gc03";
        /// without one, every setting goes to the column of the same name.
        /// </summary>
        public static void UpdateFromPhIn(DataTable phin, DataRow target, string mapping)
        {
            if (phin == null || target == null) return;
            DataRow source = FindPhin(phin, target);
            if (source == null) return;
            foreach (KeyValuePair<string, string> m in ParseMapping(mapping, phin))
                if (target.Table.Columns.Contains(m.Key) && phin.Columns.Contains(m.Value) && !target.Table.Columns[m.Key].ReadOnly)
                    target[m.Key] = source[m.Value];
        }

        public static void UpdateFromPhIn(DataTable phin, DataTable target, string mapping)
        {
            UpdateFromPhIn(phin, target, mapping, false);
        }

        /// <summary>
        /// Same for every row of the print data, matched to the settings by stt_rec; with
        /// addColumns the target columns the data lacks are added first.
        /// </summary>
        public static void UpdateFromPhIn(DataTable phin, DataTable target, string mapping, bool addColumns)
        {
            if (phin == null || target == null) return;
            List<KeyValuePair<string, string>> map = ParseMapping(mapping, phin);
            if (addColumns)
                foreach (KeyValuePair<string, string> m in map)
                    if (!target.Columns.Contains(m.Key) && phin.Columns.Contains(m.Value))
                        target.Columns.Add(m.Key, phin.Columns[m.Value].DataType);
            foreach (DataRow r in target.Rows)
                if (r.RowState != DataRowState.Deleted)
                    UpdateFromPhIn(phin, r, mapping);
        }

        private static DataRow FindPhin(DataTable phin, DataRow target)
        {
            if (!target.Table.Columns.Contains("stt_rec"))
                return phin.Rows.Count == 1 ? phin.Rows[0] : null;
            string stt_rec = target["stt_rec"].ToString().Trim();
            return phin.Rows.Cast<DataRow>().FirstOrDefault(x => x.RowState != DataRowState.Deleted && x["stt_rec"].ToString().Trim() == stt_rec);
        }

        /// <summary>
        /// The "target=source" pairs of a mapping; an empty mapping pairs every column of phin
        /// but the keys (stt_rec, ma_ct) with itself.
        /// </summary>
        internal static List<KeyValuePair<string, string>> ParseMapping(string mapping, DataTable phin)
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(mapping) || mapping.Trim() == "")
            {
                foreach (DataColumn c in phin.Columns)
                    if (c.ColumnName != "stt_rec" && c.ColumnName != "ma_ct")
                        list.Add(new KeyValuePair<string, string>(c.ColumnName, c.ColumnName));
                return list;
            }
            foreach (string pair in (mapping ?? "").Split(';'))
            {
                string[] p = pair.Split('=');
                if (p.Length == 2 && p[0].Trim() != "" && p[1].Trim() != "")
                    list.Add(new KeyValuePair<string, string>(p[0].Trim(), p[1].Trim()));
            }
            return list;
        }

        private static string PhTable()
        {
            return DmctInfo == null ? "" : DmctInfo["m_phdbf"].ToString().Trim();
        }

        /// <summary>
        /// Copies of the voucher printed so far (sl_in of its header); 0 when never printed.
        /// </summary>
        private static int GetSl_in(string stt_rec)
        {
            if (PhTable() == "") return 0;
            SqlCommand cmd = new SqlCommand(string.Format("SELECT sl_in FROM {0} WHERE stt_rec = @stt_rec", PhTable()));
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = (stt_rec ?? "").Trim();
            return ToInt(Sql.ExcuteScalar(cmd), 0);
        }

        /// <summary>
        /// Copies of the voucher already printed, which the print dialog compares with the copies
        /// of the selected layout to mark the rest as copies ("BẢN SAO").
        /// </summary>
        public static int GetSo_lien(DataRecord layout, string stt_rec)
        {
            return GetSl_in(stt_rec);
        }

        /// <summary>
        /// File name for exporting the voucher to a signed PDF.
        /// </summary>
        public static string GetFileNameExportWithSignature(DataRowView ph)
        {
            return ph == null ? "" : VoucherText.ExportFileName(ph);
        }
    }
}

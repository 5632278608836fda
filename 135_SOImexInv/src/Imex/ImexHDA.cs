/*
 * Imports invoice records selected by id_hd as HDA vouchers and opens them for editing. A single
 * import calls Importer.Imex in mode "1" with no dialog and opens the returned stt_rec list. A
 * multiple import shows FrmNhieuHDA, imports in mode "nhieu" and checks each created voucher
 * through CheckDataHDA and CheckData. On any failure it cancels the batch. Otherwise UpdateSoctpx
 * numbers so_ct_px from the ma_qs typed in the form, the batch is posted, and the editor opens.
 * The static HoiSo_ctMoi flag limits the renumbering question to the first qualifying PH01 row of
 * a batch.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Data.SqlClient;
using DalnoLio;
using ZalsaNex;
using LorlaNor;
using LandeVia;
using Soct_Lib = LandeVia.Soct;

namespace SOImexInv.Imex
{
    class ImexHDA
    {
        /// <summary>
        /// Armed by CheckDataHDA at the start of each check and cleared by CheckData after the
        /// first accepted renumbering. It is static, so it is shared across calls.
        /// </summary>
        private static bool HoiSo_ctMoi = false;
        #region Import 1 chứng từ
        /// <summary>
        /// A single import opens the created vouchers directly: no check, numbering or post step
        /// runs here.
        /// </summary>
        public static void Import1HDA(DataRowView r)
        {
            string id_hd = r["id_hd"].ToString();
            DataSet ds = Importer.Imex(id_hd, "HDA", "1", null);
            if (ds == null || ds.Tables.Count == 0)
                return;
            DataTable tbl = ds.Tables[0];
            if (tbl.Rows.Count == 0)
                return;
            string where = string.Join(",", tbl.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString()));
            SysFunc.EditVoucher("HDA", where, "SOIMEXINV");
        }
        #endregion

        #region Import nhiều chứng từ
        public static void ImportNhieuHDA(DataRowView[] rows)
        {
            FrmNhieuHDA f = new FrmNhieuHDA(rows);
            if (f.ShowDialog() != true)
                return;

            string vitris = string.Join(",", rows.Select(a => a["id_hd"].ToString()));
            DataSet ds = Importer.Imex(vitris, "HDA", "nhieu", f.Items);
            if (ds == null || ds.Tables.Count == 0)
                return;
            DataTable tbl = ds.Tables[0];
            if (tbl.Rows.Count == 0)
                return;

            string where = string.Join(",", tbl.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString()));

            // A failed check cancels every created voucher in the list. so_ct values already
            // rewritten for earlier rows in the batch remain as written by CheckData when the
            // cancel call receives the full list.
            if (!CheckDataHDA(tbl))
            {
                // Huỷ chứng từ ảo vừa tạo
                SqlCommand cmd = new SqlCommand("EXEC [SOImexInv_CancelCreate] @Ma_ct, @ListStt_rec");
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = "HDA";
                cmd.Parameters.Add("@ListStt_rec", SqlDbType.VarChar).Value = where;
                Sql.ExcuteNonQuery(cmd);
            }
            else
            {
                // so_ct_px numbering runs only after every row has passed, and before posting, so
                // the post procedure and the editor see the new numbers.
                UpdateSoctpx(f.txtMa_qs_px.Text.Trim(), tbl);

                SqlCommand cmd = new SqlCommand("EXEC [SOImexInv_Post] @Ma_ct, @ListStt_rec");
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = "HDA";
                cmd.Parameters.Add("@ListStt_rec", SqlDbType.VarChar).Value = where;
                Sql.ExcuteNonQuery(cmd);

                SysFunc.EditVoucher("HDA", where);
            }
        }
        #endregion

        #region Check Valid Store
        private static bool CheckDataHDA(DataTable tbl)
        {
            DataRow ctl = DataLoader.GetSqlFieldValue("dmct", "ma_ct", "HDA");
            // The ninth '|' separated item of Check_Valid_Store names the procedure, e.g.
            // "a|b|c|d|e|f|g|h|[Q]" gives "[Q]"; fewer than nine items keep the default.
            string[] ls = ctl["Check_Valid_Store"].ToString().Trim().Split('|');
            string proc = "[SOCTHDA-CheckData]";
            if (ls != null && ls.Length > 8)
                proc = ls[8];

            // Hỏi Số chứng từ mới khi SD HDDT hoặc Kiểm tra số hóa đơn
            HoiSo_ctMoi = true;

            // Rows are checked in table order. The first false ends the loop, so later rows are
            // neither checked nor renumbered.
            foreach (DataRow drv in tbl.Rows)
            {
                if (!CheckData(proc, drv))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Runs the check procedure with status "2" and mode 1 for one stt_rec and walks the first
        /// result table, whose first column holds one flag per row. Flags without a case are
        /// ignored. No tables, or no stopping flag, means the row is valid.
        /// </summary>
        private static bool CheckData(string proc, DataRow r)
        {
            string Stt_rec = r["stt_rec"].ToString();
            string Status = "2";

            // Only the procedure name is in the command text; the values are typed parameters,
            // with stt_rec as Char(11).
            string sql = string.Format("exec [dbo].{0} @status, @mode, @stt_rec;", proc);
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@status", SqlDbType.Char, 1).Value = Status;
            cmd.Parameters.Add("@mode", SqlDbType.Int).Value = 1; // Mode kiểm tra dữ liệu
            cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = Stt_rec;
            DataSet ds = Sql.ExcuteReader(cmd);

            if (ds.Tables.Count == 0)
                return true;
            foreach (DataRowView rowView in ds.Tables[0].DefaultView)
            {
                string Flag = rowView[0].ToString();
                switch (Flag)
                {
                    case "PH01":
                        int sd_hddt = Sys.Data.ToInt(r["sd_hddt_yn"]);
                        int chkso_ct = Sys.Data.ToInt(r["chkso_ct"]);
                        // Renumbering happens only when sd_hddt_yn is 1 or chkso_ct is 2.
                        if (sd_hddt == 1 || chkso_ct == 2)
                        {
                            string Ma_qs = r["ma_qs"].ToString().Trim();
                            string So_ct = r["so_ct"].ToString().Trim();
                            DateTime Ngay_ct = Sys.Data.ToDate(r["ngay_ct"]);

                            string kh = "Đã tồn tại số hóa đơn [{0}], chương trình sẽ tự động tăng số chứng từ theo quyển chứng từ [{1}], có tiếp tục thực hiện không?";
                            kh = string.Format(kh, So_ct, Ma_qs);
                            // The question is asked only while HoiSo_ctMoi is set and defaults to
                            // No; No fails this row and therefore the batch.
                            if (HoiSo_ctMoi && ExMessageBox.Show(8001, kh, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                return false;
                            HoiSo_ctMoi = false;

                            // Lấy độ dài của số chứng từ
                            int Len = r["so_ct"].ToString().Length;

                            // Tăng số chứng từ theo quyển chứng từ
                            string Soct = Soct_Lib.GetNext(Ngay_ct, Ma_qs);
                            // The width comes from the untrimmed so_ct: if it is 8 characters and
                            // GetNext returns "57", the result is six spaces plus "57". A longer
                            // value keeps its length.
                            Soct = Soct.PadLeft(Len, ' ');

                            // Update số chứng từ mới
                            SqlCommand cmd2 = new SqlCommand("UPDATE ph81 SET so_ct = @So_ct WHERE stt_rec = @Stt_rec");
                            cmd2.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = Soct;
                            cmd2.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = Stt_rec;
                            Sql.ExcuteNonQuery(cmd2);

                            // ph81 is updated first, then Soct_Lib.Save records the number under
                            // HDA with the date and ma_qs.
                            Soct_Lib.Save(Stt_rec, "HDA", Ngay_ct, Ma_qs, Soct);
                        }
                        break;
                    case "PH02":
                        if (ds.Tables.Count > 1)
                        {
                            // PH02 checks the first cell of the second table, and only when that
                            // table exists. A value of 1 or 2 fails with a message, and other
                            // values let checking go on.
                            int Flag2 = Convert.ToInt32(ds.Tables[1].Rows[0][0]);
                            switch (Flag2)
                            {
                                case 1:
                                    ExMessageBox.Show(8005, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return false;
                                case 2:
                                    ExMessageBox.Show(8006, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return false;
                            }
                        }
                        break;
                    case "PH04":
                        ExMessageBox.Show(8101, "Mã nx là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "PH05":
                        ExMessageBox.Show(8102, "Tài khoản thuế đối ứng không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "PH06":
                        ExMessageBox.Show(8103, "Tài khoản thuế không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    // PH07 and CT07 to CT10 are matched but only leave the switch, so they never
                    // fail a row.
                    case "PH07":
                        break;
                    case "PH08":
                        ExMessageBox.Show(8104, "Tk nợ không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT01":
                        ExMessageBox.Show(8105, "Tk dt là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT11":
                        ExMessageBox.Show(8106, "Tk dt không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT02":
                        ExMessageBox.Show(8107, "Tk kho là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT12":
                        ExMessageBox.Show(8108, "Tk kho không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT04":
                        ExMessageBox.Show(8109, "Tk gv là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT14":
                        ExMessageBox.Show(8110, "Tk gv không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT05":
                        ExMessageBox.Show(8111, "Tk c.khấu là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT15":
                        ExMessageBox.Show(8112, "Tk c.khấu không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT06":
                        ExMessageBox.Show(8113, "Tk cp km là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT16":
                        ExMessageBox.Show(8114, "Tk cp km không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT17":
                        ExMessageBox.Show(8115, "Tk thuế không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT07":
                        break;
                    case "CT08":
                        break;
                    case "CT09":
                        break;
                    case "CT10":
                        break;
                }
            }
            return true;
        }
        #endregion

        #region UpdateSoctpx
        /// <summary>
        /// Gives each voucher in tbl a so_ct_px number from the ma_qs entered on the form,
        /// numbering separately for each year and month of ngay_ct. All commands are built first
        /// and run only after every group is numbered.
        /// </summary>
        private static void UpdateSoctpx(string ma_qs, DataTable tbl)
        {
            // An empty ma_qs, or one that GetInfo cannot find, leaves so_ct_px untouched.
            if (string.IsNullOrEmpty(ma_qs))
                return;

            DataRow drQs = LandeVia.Func.GetInfo(ma_qs);
            if (drQs == null)
                return;

            // Rows are sorted by stt_rec and then grouped by year and month. LINQ grouping keeps
            // that order inside each group, so numbers follow stt_rec order. ngay_ct must hold a
            // DateTime, because the direct cast throws otherwise.
            var temp =
                from a in tbl.Rows.Cast<DataRow>()
                select new
                {
                    stt_rec = a["stt_rec"].ToString(),
                    year = ((DateTime)a["ngay_ct"]).Year,
                    month = ((DateTime)a["ngay_ct"]).Month,
                    dr = a
                }
                into b
                orderby b.stt_rec
                group b by new { b.year, b.month }
            ;

            List<SqlCommand> list = new List<SqlCommand>();
            foreach (var r in temp.ToArray())
            {
                // The group's start number is the next one GetNext gives for its year and month,
                // turned into an integer by GetNumber.
                string Soct = Soct_Lib.GetNext(r.Key.year, r.Key.month, drQs);
                int Num = Soct_Lib.GetNumber(drQs, Soct);

                string So_ct_px = "";
                foreach (var a in r)
                {
                    // Num++ formats the current number and then advances: if GetNumber gives 15
                    // for a month with three rows, the rows get 15, 16 and 17 in stt_rec order.
                    So_ct_px = Soct_Lib.Format(r.Key.year, r.Key.month, drQs, Num++);
                    SqlCommand cmdPx = new SqlCommand("UPDATE ph81 SET so_ct_px = @So_ct_px WHERE stt_rec = @Stt_rec;");
                    cmdPx.Parameters.Add("@So_ct_px", SqlDbType.VarChar).Value = So_ct_px;
                    cmdPx.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = a.stt_rec;
                    list.Add(cmdPx);
                }

                // After the inner loop, So_ct_px holds the group's last formatted number (17 in
                // the example). It is passed to AddLast with the month and ma_qs before any update
                // below has run. A group always has at least one row, so it is never empty here.
                Soct_Lib.AddLast(r.Key.year, r.Key.month, ma_qs, So_ct_px);
            }

            if (list.Count == 0)
                return;

            // The ph81 updates run only after AddLast has been called for every group.
            foreach (SqlCommand cmdPx in list)
                Sql.ExcuteNonQuery(cmdPx);
        }
        #endregion
    }
}

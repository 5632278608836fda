/*
 * Imports invoice records selected by id_hd as HD1 vouchers and opens the created vouchers for
 * editing. A single import shows FrmHD1, passes its Items to Importer.Imex in mode "1" and opens
 * the returned stt_rec list. A multiple import uses mode "nhieu" and then checks every created
 * voucher with a stored procedure through CheckDataHD1 and CheckData. One failure cancels the
 * whole batch; otherwise the batch is posted and then opened. The static HoiSo_ctMoi flag is armed
 * by CheckDataHD1 and cleared by CheckData, so the renumbering question appears at most once per
 * batch.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using DalnoLio;
using ZalsaNex;
using LorlaNor;
using LandeVia;
using Soct_Lib = LandeVia.Soct;

namespace SOImexInv.Imex
{
    class ImexHD1
    {
        /// <summary>
        /// Shared static state: while true, CheckData asks before renumbering. It is cleared after
        /// the first Yes, so later rows in the same batch are renumbered without asking.
        /// </summary>
        private static bool HoiSo_ctMoi = false;

        #region Import 1 chứng từ
        public static void Import1HD1(DataRowView r)
        {
            FrmHD1 f = new FrmHD1();
            // ShowDialog returns a nullable bool, so both false and null end the import.
            if (f.ShowDialog() != true)
                return;

            string id_hd = r["id_hd"].ToString();
            DataSet ds = Importer.Imex(id_hd, "HD1", "1", f.Items);
            // A null DataSet or an empty first table means nothing was created, so no editor
            // opens.
            if (ds == null || ds.Tables.Count == 0)
                return;
            DataTable tbl = ds.Tables[0];
            if (tbl.Rows.Count == 0)
                return;
            // The stt_rec values are joined with commas, e.g. rows A1 and A2 give "A1,A2".
            string where = string.Join(",", tbl.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString()));
            SysFunc.EditVoucher("HD1", where, "SOIMEXINV");
        }
        #endregion

        #region Import nhiều chứng từ
        public static void ImportNhieuHD1(DataRowView[] rows)
        {
            FrmNhieuHD1 f = new FrmNhieuHD1(rows);
            if (f.ShowDialog() != true)
                return;

            // All id_hd values go in one comma-separated string, e.g. 5, 7 and 9 become "5,7,9".
            string vitris = string.Join(",", rows.Select(a => a["id_hd"].ToString()));
            DataSet ds = Importer.Imex(vitris, "HD1", "nhieu", f.Items);
            if (ds == null || ds.Tables.Count == 0)
                return;
            DataTable tbl = ds.Tables[0];
            if (tbl.Rows.Count == 0)
                return;

            string where = string.Join(",", tbl.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString()));

            // Checking must come before posting. Rows checked before a failure may already have a
            // rewritten so_ct saved via Soct_Lib.Save, and the cancel procedure still receives
            // every stt_rec in the list.
            if (!CheckDataHD1(tbl))
            {
                // Huỷ chứng từ ảo vừa tạo
                SqlCommand cmd = new SqlCommand("EXEC [SOImexInv_CancelCreate] @Ma_ct, @ListStt_rec");
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = "HD1";
                cmd.Parameters.Add("@ListStt_rec", SqlDbType.VarChar).Value = where;
                Sql.ExcuteNonQuery(cmd);
            }
            else
            {
                SqlCommand cmd = new SqlCommand("EXEC [SOImexInv_Post] @Ma_ct, @ListStt_rec");
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = "HD1";
                cmd.Parameters.Add("@ListStt_rec", SqlDbType.VarChar).Value = where;
                Sql.ExcuteNonQuery(cmd);

                SysFunc.EditVoucher("HD1", where);
            }
        }
        #endregion

        #region Check Valid Store
        private static bool CheckDataHD1(DataTable tbl)
        {
            DataRow ctl = DataLoader.GetSqlFieldValue("dmct", "ma_ct", "HD1");
            // Check_Valid_Store is split on '|' and its ninth item names the procedure, e.g.
            // "a|b|c|d|e|f|g|h|[P]" gives "[P]". With eight or fewer items the default name is
            // used.
            string[] ls = ctl["Check_Valid_Store"].ToString().Trim().Split('|');
            string proc = "[ARCTHD1-CheckData]";
            if (ls != null && ls.Length > 8)
                proc = ls[8];

            // Hỏi Số chứng từ mới khi SD HDDT hoặc Kiểm tra số hóa đơn
            HoiSo_ctMoi = true;

            // Rows are checked in table order, and the loop stops at the first failure, leaving
            // later rows unchecked.
            foreach (DataRow drv in tbl.Rows)
            {
                if (!CheckData(proc, drv))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Each row of the first result table carries a flag in its first column, and the flags are
        /// handled in order. Flags without a case are ignored. An empty result set, or no stopping
        /// flag, returns true.
        /// </summary>
        private static bool CheckData(string proc, DataRow r)
        {
            string Stt_rec = r["stt_rec"].ToString();
            string Status = "2";

            // Only the procedure name is placed in the command text; the other values go as typed
            // parameters.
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
                        // PH01 renumbers only when sd_hddt_yn is 1 or chkso_ct is 2; otherwise the
                        // flag is skipped.
                        if (sd_hddt == 1 || chkso_ct == 2)
                        {
                            string Ma_qs = r["ma_qs"].ToString().Trim();
                            string So_ct = r["so_ct"].ToString().Trim();
                            DateTime Ngay_ct = Sys.Data.ToDate(r["ngay_ct"]);

                            string kh = "Đã tồn tại số hóa đơn [{0}], chương trình sẽ tự động tăng số chứng từ theo quyển chứng từ [{1}], có tiếp tục thực hiện không?";
                            kh = string.Format(kh, So_ct, Ma_qs);
                            // The question defaults to No, and No fails the row and so the whole
                            // batch.
                            if (HoiSo_ctMoi && ExMessageBox.Show(9001, kh, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                return false;
                            HoiSo_ctMoi = false;

                            // Lấy độ dài của số chứng từ
                            int Len = r["so_ct"].ToString().Length;

                            // Tăng số chứng từ theo quyển chứng từ
                            string Soct = Soct_Lib.GetNext(Ngay_ct, Ma_qs);
                            // Len comes from the untrimmed so_ct, so the stored width is kept: a
                            // 10-character so_ct with GetNext returning "124" becomes seven spaces
                            // plus "124". A longer value is not cut.
                            Soct = Soct.PadLeft(Len, ' ');

                            // Update số chứng từ mới
                            SqlCommand cmd2 = new SqlCommand("UPDATE ph21 SET so_ct = @So_ct WHERE stt_rec = @Stt_rec");
                            cmd2.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = Soct;
                            cmd2.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = Stt_rec;
                            Sql.ExcuteNonQuery(cmd2);

                            // The ph21 row gets the new number first, then Soct_Lib.Save records
                            // it for HD1 with the date and ma_qs.
                            Soct_Lib.Save(Stt_rec, "HD1", Ngay_ct, Ma_qs, Soct);
                        }
                        break;
                    case "PH02":
                        if (ds.Tables.Count > 1)
                        {
                            // PH02 reads the first cell of the second result table. A value of 1
                            // or 2 fails with a message, and any other value lets checking
                            // continue. If only one table came back, PH02 is skipped.
                            int Flag2 = Convert.ToInt32(ds.Tables[1].Rows[0][0]);
                            switch (Flag2)
                            {
                                case 1:
                                    ExMessageBox.Show(9005, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return false;
                                case 2:
                                    ExMessageBox.Show(9006, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    return false;
                            }
                        }
                        break;
                    case "PH04":
                        ExMessageBox.Show(9101, "Tk nợ là tài khoản tổng hợp không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "PH05":
                        ExMessageBox.Show(9102, "Tk đ.ứng với tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "PH06":
                        ExMessageBox.Show(9103, "Tk nợ không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "PH07":
                        ExMessageBox.Show(9104, "Tk đ.ứng với tk thuế không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT01":
                        ExMessageBox.Show(9105, "Tk doanh thu là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT02":
                        ExMessageBox.Show(9106, "Tk c.khấu là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT03":
                        ExMessageBox.Show(9107, "Tk thuế là tk tổng hợp, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT04":
                        ExMessageBox.Show(9108, "Tk doanh thu không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT05":
                        ExMessageBox.Show(9109, "Tk thuế không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    case "CT06":
                        ExMessageBox.Show(9110, "Tk c.khấu không có trong dmtk hoặc tk không còn sử dụng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                }
            }
            return true;
        }
        #endregion        
    }
}

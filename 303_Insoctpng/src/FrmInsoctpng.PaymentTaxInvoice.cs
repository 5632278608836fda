/*
 * Handles the tax-invoice and payment side of this form, working on the shared
 * StartUpTrans.DsTrans dataset. It reads Tables[0] as the master row through DefaultView[0],
 * Tables[1] as detail lines and Tables[2] as tax-invoice rows. get_tienTKKT totals detail and tax
 * amounts for the ma_nx value, while IsCanCreatepc and CreatePC1 look up or create the record
 * linked through stt_rec_pc in the database. When ChkSuanhieu_hdthue is unchecked the form runs in
 * single-row mode: lost-focus handlers copy each master hd field into the one Tables[2] row, and
 * Update_HdThueTT copies that row back into the master. Most handlers do nothing unless
 * IsInEditMode is true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;   
using System.Linq;
using SmErrorLib;
using SmVoucherLib;
using JalroTra;
using System.Windows.Threading;
using TordaZo;
using LorlaNor;
using Infragistics.Windows.DataPresenter;

namespace Insoctpng
{
    public partial class FrmInsoctpng : FormTrans
    {
        #region chuc nang

        /// <summary>
        /// Builds a working table of mirrored rows (each row with tk/tk_du swapped and its amount
        /// moved between t_no and t_co). It then keeps only the rows whose tk matches the master's
        /// ma_nx, and returns their summed t_co plus a comma-separated list of their distinct tk_du
        /// values.
        /// </summary>
        TT_Tkkt get_tienTKKT()
        {
            // tt_temp is a struct filled in field by field, so both fields must be set before any
            // return.
            TT_Tkkt tt_temp;
            tt_temp.dstk_no = ""; tt_temp.tien = 0;

            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Columns.Add(new DataColumn("tk", typeof(string)));
            dt.Columns.Add(new DataColumn("tk_du", typeof(string)));
            dt.Columns.Add(new DataColumn("t_no", typeof(decimal)));
            dt.Columns.Add(new DataColumn("t_co", typeof(decimal)));
            // ToTable copies only the rows each DefaultView currently shows, so filtered-out rows
            // are not counted.
            DataTable dt0 = StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable();
            DataTable dt1 = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
            DataTable dt2 = StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable();

            int dt1count = dt1.Rows.Count;
            int dt2count = dt2.Rows.Count;
            // With no detail and no tax rows, returns an empty list and 0 without touching dt0.
            // Every later step reads dt0.Rows[0], so a master row is needed from here on.
            if (dt1count == 0 && dt2count == 0) return tt_temp;

            for (int i = 0; i < dt1count; i++)
            {
                // Each detail line adds four rows: a goods pair (dr, dr1) and a cost pair (dr2,
                // dr3).
                DataRow dr = dt.NewRow(), dr1 = dt.NewRow();

                //Phần hàng hóa
                dr["tk"] = dt1.Rows[i]["tk_vt"].ToString();
                // The goods amount is tien_nt when tk_i is blank or equal to ma_nx and ma_kh_i is
                // blank or equal to ma_kh. Otherwise it is tien_nt0.
                dr["tk_du"] = dt0.Rows[0]["ma_nx"].ToString();
                if ((dt0.Rows[0]["tk_i"].ToString().Trim().Equals("") || dt0.Rows[0]["tk_i"].ToString().Trim().Equals(dt0.Rows[0]["ma_nx"].ToString().Trim()))
                    && (dt0.Rows[0]["ma_kh_i"].ToString().Trim().Equals("") || dt0.Rows[0]["ma_kh_i"].ToString().Trim().Equals(dt0.Rows[0]["ma_kh"].ToString().Trim())))
                    dr["t_no"] = decimal.Parse(dt1.Rows[i]["tien_nt"].ToString());
                else dr["t_no"] = decimal.Parse(dt1.Rows[i]["tien_nt0"].ToString());
                dr["t_co"] = 0;

                // dr1 mirrors dr. tk becomes ma_nx and the amount moves to t_co, so this is the
                // goods row the final filter picks up.
                dr1["tk"] = dt0.Rows[0]["ma_nx"].ToString();
                dr1["tk_du"] = dt1.Rows[i]["tk_vt"].ToString();
                dr1["t_no"] = 0;
                dr1["t_co"] = dr["t_no"];


                dt.Rows.Add(dr);
                dt.Rows.Add(dr1);

                //Phần chi phí
                DataRow dr2 = dt.NewRow(), dr3 = dt.NewRow();
                // This is the negation of the condition above, so the cost row gets a tk and the
                // cp_nt amount only when tk_i or ma_kh_i differs from the master. If tk_i is blank
                // after removing spaces, ma_nx is used as tk.
                if (!(dt0.Rows[0]["tk_i"].ToString().Trim().Equals("") || dt0.Rows[0]["tk_i"].ToString().Trim().Equals(dt0.Rows[0]["ma_nx"].ToString().Trim()))
                    || !(dt0.Rows[0]["ma_kh_i"].ToString().Trim().Equals("") || dt0.Rows[0]["ma_kh_i"].ToString().Trim().Equals(dt0.Rows[0]["ma_kh"].ToString().Trim())))
                    dr2["tk"] = string.IsNullOrEmpty(dt0.Rows[0]["tk_i"].ToString().Replace(" ", "")) ? dt0.Rows[0]["ma_nx"].ToString() : dt0.Rows[0]["tk_i"].ToString();
                else
                    dr2["tk"] = "";
                // In the other case dr2 keeps tk "" and t_co 0, so it adds nothing unless the
                // filter matches an empty tk.
                dr2["tk_du"] = dt1.Rows[i]["tk_vt"].ToString();
                if (!(dt0.Rows[0]["tk_i"].ToString().Trim().Equals("") || dt0.Rows[0]["tk_i"].ToString().Trim().Equals(dt0.Rows[0]["ma_nx"].ToString().Trim()))
                    || !(dt0.Rows[0]["ma_kh_i"].ToString().Trim().Equals("") || dt0.Rows[0]["ma_kh_i"].ToString().Trim().Equals(dt0.Rows[0]["ma_kh"].ToString().Trim())))
                    dr2["t_co"] = decimal.Parse(dt1.Rows[i]["cp_nt"].ToString());
                else
                    dr2["t_co"] = 0;
                dr2["t_no"] = 0;
                
                // dr3 is dr2 mirrored, with tk and tk_du swapped and the t_co amount moved to
                // t_no.
                dr3["tk"] = dr2["tk_du"];
                dr3["tk_du"] = dr2["tk"];
                dr3["t_no"] = dr2["t_co"];
                dr3["t_co"] = 0;
                dt.Rows.Add(dr2);
                dt.Rows.Add(dr3);
                
            }

            // Each tax row adds a pair. The dt2 row's tk_du is used as tk with the tax amount in
            // t_co, plus its mirror.
            for (int i = 0; i < dt2count; i++)
            {
                DataRow dr = dt.NewRow();
                dr["tk"] = dt2.Rows[i]["tk_du"].ToString();
                dr["tk_du"] = dt2.Rows[i]["tk_thue_no"].ToString();
                dr["t_no"] = 0;
                // When px_gia_dd is "0" the tax amount is taken as zero. Otherwise t_thue_nt is
                // parsed.
                dr["t_co"] = dt0.Rows[0]["px_gia_dd"].ToString().Trim().Equals("0") ? decimal.Zero : decimal.Parse(dt2.Rows[i]["t_thue_nt"].ToString());
                dt.Rows.Add(dr);
                DataRow dr1 = dt.NewRow();
                dr1["tk"] = dr["tk_du"];
                dr1["tk_du"] = dr["tk"];
                dr1["t_no"] = dr["t_co"];
                dr1["t_co"] = 0;
                
                dt.Rows.Add(dr1);
            }

            // The filter is a LIKE pattern built from ma_nx with spaces removed and no wildcards,
            // so it keeps rows whose tk matches that text.
            dt.DefaultView.RowFilter = "tk like '" + dt0.Rows[0]["ma_nx"].ToString().Replace(" ", "") + "'";
            DataTable dt_temp = dt.DefaultView.ToTable();

            // Example: one detail line with tien_nt 1000, tk_i and ma_kh_i blank, and one tax row
            // whose tk_du equals ma_nx with t_thue_nt 100. The filter keeps dr1 (1000) and the tax
            // row (100), giving tien 1100 and dstk_no "<tk_vt>, <tk_thue_no>".
            dt1count = dt_temp.Rows.Count;
            bool nofirst = true;
            for (int i = 0; i < dt1count; i++)
            {
                // A tk_du is skipped when the accumulated list string already Contains it. The
                // nofirst flag stops a leading ", " before the first entry.
                if (!tt_temp.dstk_no.Contains(dt_temp.Rows[i]["tk_du"].ToString().Trim()))
                    if (nofirst)
                    { tt_temp.dstk_no += dt_temp.Rows[i]["tk_du"].ToString().Trim(); nofirst = false; }
                    else tt_temp.dstk_no += ", " + dt_temp.Rows[i]["tk_du"].ToString().Trim();

                // Every filtered row adds its t_co, including rows whose tk_du was already listed.
                tt_temp.tien += decimal.Parse(dt_temp.Rows[i]["t_co"].ToString());
            }


            return tt_temp;
        }

        #region pc

        /// <summary>
        /// Returns true only when the master has no stt_rec_pc and the ph77 row for this stt_rec
        /// exists with a blank stt_rec_pc. In every other case it returns false.
        /// </summary>
        bool IsCanCreatepc()
        {
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            string stt_rec_pc = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"].ToString().Trim();

            // A stt_rec_pc already on the master row means the link is known locally, so the
            // database is not queried.
            if (stt_rec_pc != "") return false;

            SqlCommand scom_temp = new SqlCommand();

            scom_temp.CommandText = "SELECT stt_rec_pc, ma_ct_pc FROM ph77 WHERE stt_rec = @stt_rec";

            scom_temp.Parameters.Add(new SqlParameter("@stt_rec", SqlDbType.VarChar)).Value = stt_rec;
            DataSet ds = Sql.ExcuteReader(scom_temp);

            // No ph77 row for this stt_rec also returns false.
            if (ds.Tables[0].Rows.Count == 0) return false;
           
            stt_rec_pc = ds.Tables[0].Rows[0]["stt_rec_pc"].ToString().Trim();

            if (stt_rec_pc == "") return true;

            // From here the database already holds a stt_rec_pc. The user is told, and the linked
            // record's numbering is copied into the master row before returning false.
            ExMessageBox.Show(2207, "Hóa đơn này đã có phiếu chi!", MessageBoxButton.OK, MessageBoxImage.Information);
            string ma_ct_pc = ds.Tables[0].Rows[0]["ma_ct_pc"].ToString().Trim();

            // The linked header is looked up in ph46 when ma_ct_pc is "PC1" and in ph56 for any
            // other value. Only these two fixed table names can be formatted in.
            scom_temp.CommandText = string.Format("SELECT stt_rec,ma_ct,ma_gd,ma_qs,so_ct FROM {0} WHERE stt_rec LIKE @stt_rec_pc",
                ma_ct_pc.Equals("PC1") ? "ph46" : "ph56");
            // The earlier @stt_rec parameter stays on the reused command, and this query ignores
            // it.
            scom_temp.Parameters.Add(new SqlParameter("@stt_rec_pc", SqlDbType.VarChar)).Value = stt_rec_pc;
            ds = Sql.ExcuteReader(scom_temp);
            // If the linked header is not found, the master row is left unchanged.
            if (ds.Tables[0].Rows.Count == 0) return false;

            DataRow dr_temp = ds.Tables[0].Rows[0];
            // These writes go to the master DataRowView, so bound controls show the linked ma_qs,
            // so_ct, ma_ct_pc and stt_rec_pc.
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pc"] = dr_temp["ma_qs"];
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pc"] = dr_temp["so_ct"];
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pc"] = ma_ct_pc;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pc"] = stt_rec_pc;

            return false;
        }

        void CreatePC1(DataTable dt)
        {
            try
            {
                SqlCommand scom = new SqlCommand("exec [dbo].[INCTPNG-CREATEPC1] @ma_gd, @ma_ncc, @nguoinhan, @lydochi, @ma_ct, @Stt_rec, @Stt_recPC, @ty_gia, @ty_giaf, @ma_qs,  @so_ct, @tk_no, @tk_co, @t_tt_nt, @ma_nt");
                
                scom.Parameters.Add("@ma_gd", SqlDbType.VarChar).Value = dt.Rows[0]["ma_gd"];
                scom.Parameters.Add("@ma_ncc", SqlDbType.Char).Value = dt.Rows[0]["ma_kh"];
                scom.Parameters.Add("@nguoinhan", SqlDbType.NVarChar).Value = dt.Rows[0]["nguoinhan"];
                scom.Parameters.Add("@lydochi", SqlDbType.NVarChar).Value = dt.Rows[0]["lydochi"];
                scom.Parameters.Add("@ma_ct", SqlDbType.Char, 3).Value = dt.Rows[0]["ma_ct"];
                scom.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = dt.Rows[0]["stt_rec"];
                scom.Parameters.Add("@Stt_recPC", SqlDbType.Char).Value = dt.Rows[0]["stt_recPC"];
                scom.Parameters.Add("@ty_gia", SqlDbType.Decimal).Value = dt.Rows[0]["ty_gia"];
                scom.Parameters.Add("@ty_giaf", SqlDbType.Decimal).Value = dt.Rows[0]["ty_giaf"];
                scom.Parameters.Add("@ma_qs", SqlDbType.Char).Value = dt.Rows[0]["ma_qs"];
                scom.Parameters.Add("@so_ct", SqlDbType.Char).Value = dt.Rows[0]["so_ct"];
                scom.Parameters.Add("@tk_no", SqlDbType.Char).Value = dt.Rows[0]["tk_no"];
                scom.Parameters.Add("@tk_co", SqlDbType.Char).Value = dt.Rows[0]["tk_co"];
                scom.Parameters.Add("@t_tt_nt", SqlDbType.Decimal).Value = dt.Rows[0]["t_tien_tt"];
                scom.Parameters.Add("@ma_nt", SqlDbType.Char).Value = dt.Rows[0]["ma_nt"];

                Sql.ExcuteNonQuery(scom);
            }
            catch (Exception ex)
            {
                // Exceptions are passed to ErrorLog.CatchMessage and not rethrown, so the method
                // returns normally either way.
                ErrorLog.CatchMessage(ex);
            }

        }
        #endregion pc
        
        /// <summary>
        /// Recomputes istrungTT from tk_i, ma_kh_i and the currency combo text.
        /// </summary>
        void txttk_i_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Background priority runs the check after pending higher-priority dispatcher work
            // such as binding and rendering, so all three texts are current when read.
            this.Dispatcher.BeginInvoke((DispatcherPriority)System.Windows.Threading.DispatcherPriority.Background, (System.Delegate)new System.Action(delegate()
            {
                istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, gbRcpt.cbMa_nt.Text);
            }));
        }

        /// <summary>
        /// Same deferred istrungTT check as txttk_i_TextChanged, triggered by the ma_kh_i box.
        /// </summary>
        void txtMa_kh_i_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke((DispatcherPriority)System.Windows.Threading.DispatcherPriority.Background, (System.Delegate)new System.Action(delegate()
            {
                istrungTT.Value = StartUp.check_trungTT(txttk_i.Text, txtMa_kh_i.Text, gbRcpt.cbMa_nt.Text);
            }));
        }
        #region chuc nang bo sung chu ky

        /// <summary>
        /// Lấy các hóa đơn cần bổ sung chữ ký
        /// </summary>
        internal DataTable TableTT
        {
            // Lazy cache: the first read runs INCTPNG-cttt30pn with the master's trimmed
            // stt_rec_vc33. Later reads return the stored table unchanged, even if stt_rec_vc33
            // changes, until tbltt is set back to null.
            get
            {
                if (tbltt != null) return tbltt;

                string query = "EXEC [INCTPNG-cttt30pn] @stt_rec_vc33";
                SqlCommand scom_tt = new SqlCommand(query);
                scom_tt.Parameters.Add(new SqlParameter("@stt_rec_vc33", SqlDbType.VarChar)).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_vc33"].ToString().Trim();
                tbltt = Sql.ExcuteReader(scom_tt).Tables[0];
                return tbltt;
            }
        }

        #endregion
        #region hoadon

        /// <summary>
        /// Syncs the three IsChecked* flags from their checkboxes, then moves focus.
        /// </summary>
        private void ChkSuaHtThue_Click(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value == false) return;

            // The casts need a non-null IsChecked on all three checkboxes.
            IsCheckedSua_tkthue.Value = (bool)ChkSuaHtThue.IsChecked;
            IsCheckedSua_Thue.Value = (bool)ChkSuaTienThue.IsChecked;
            IsCheckedNhieu_hdThue.Value = (bool)ChkSuanhieu_hdthue.IsChecked;
            // Focus goes to txtTk_thue_cohd only when the clicked box is now checked,
            // multiple-invoice mode is off and the tk-edit flag is on. Otherwise it goes to
            // GrdRcpt.txtMa_kh.
            if ((bool)(sender as CheckBox).IsChecked && !IsCheckedNhieu_hdThue.Value && IsCheckedSua_tkthue.Value)
            {
                txtTk_thue_cohd.IsFocus = true; return;
            }
            GrdRcpt.txtMa_kh.IsFocus = true;
        }

        
        /// <summary>
        /// Keeps the three IsChecked* flags in step with the checkboxes. It has no focus change.
        /// </summary>
        private void ChkSuaTienThue_Click(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            IsCheckedSua_tkthue.Value = (bool)ChkSuaHtThue.IsChecked;
            IsCheckedSua_Thue.Value = (bool)ChkSuaTienThue.IsChecked;
            IsCheckedNhieu_hdThue.Value = (bool)ChkSuanhieu_hdthue.IsChecked;
        }

        /// <summary>
        /// Keeps the three IsChecked* flags in step with the checkboxes.
        /// </summary>
        private void ChkSuanhieu_hdthue_Click(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            IsCheckedSua_tkthue.Value = (bool)ChkSuaHtThue.IsChecked;
            IsCheckedSua_Thue.Value = (bool)ChkSuaTienThue.IsChecked;
            IsCheckedNhieu_hdThue.Value = (bool)ChkSuanhieu_hdthue.IsChecked;
        }

        /// <summary>
        /// Turning on multiple-invoice mode makes Update_HdThueTT take its else branch and clear
        /// the master's hd fields.
        /// </summary>
        private void ChkSuanhieu_hdthue_Checked(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            IsCheckedNhieu_hdThue.Value = true;
            IsCheckedSua_Thue.Value = (bool)ChkSuaTienThue.IsChecked;
            // ChkSuaHtThue is set from the stored flag rather than the other way round.
            ChkSuaHtThue.IsChecked = IsCheckedSua_tkthue.Value;

            Update_HdThueTT();
        }

        /// <summary>
        /// Turning off multiple-invoice mode keeps only the first Tables[2] row, after confirmation
        /// when the grid has rows.
        /// </summary>
        private void ChkSuanhieu_hdthue_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            IsCheckedSua_Thue.Value = (bool)ChkSuaTienThue.IsChecked;
            IsCheckedSua_tkthue.Value = (bool)ChkSuaHtThue.IsChecked;

            object[] dr_items;

            // The question is asked only when GrdCtgt has records. Answering No restores the
            // previous state.
            if (GrdCtgt.Records.Count != 0 && ExMessageBox.Show(1515, "Chỉ lấy thông tin dòng đầu tiên liên quan đến hđ thuế, còn giá trị được tính lại. Có chắc chắn thay đổi?",
                MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                // Setting IsChecked back to true raises Checked, so ChkSuanhieu_hdthue_Checked
                // runs again and clears the master hd fields through Update_HdThueTT.
                ChkSuanhieu_hdthue.IsChecked = true;
                IsCheckedNhieu_hdThue.Value = (bool)ChkSuanhieu_hdthue.IsChecked;
                ChkSuaHtThue.IsChecked = IsCheckedSua_tkthue.Value;
                ChkSuaTienThue.IsChecked = IsCheckedSua_Thue.Value;
                return;
            }

            // Single-invoice mode turns off tax-amount editing, so amounts are recalculated.
            ChkSuaTienThue.IsChecked = false;
            IsCheckedSua_Thue.Value = false;
            IsCheckedNhieu_hdThue.Value = (bool)ChkSuanhieu_hdthue.IsChecked;

            //Neu Ko Chon nhiu hóa đơn thì chỉ lấy giá trị đầu tiên còn lại xuống tính lại
            if (GrdCtgt.Records.Count == 0) return;
            
            // The first visible row's values are saved before the view is emptied.
            dr_items = StartUpTrans.DsTrans.Tables[2].DefaultView[0].Row.ItemArray;

            // Rows are removed through the view one at a time, so only rows the DefaultView shows
            // are removed. CtgtRecordCount follows each removal.
            while (StartUpTrans.DsTrans.Tables[2].DefaultView.Count != 0)
            {
                StartUpTrans.DsTrans.Tables[2].Rows.Remove(StartUpTrans.DsTrans.Tables[2].DefaultView[0].Row);
                CtgtRecordCount.Value = StartUpTrans.DsTrans.Tables[2].DefaultView.Count;
            }
            // A fresh row with the saved values is added, and AcceptChanges leaves Tables[2] with
            // Unchanged row states.
            DataRow dr_temp = StartUpTrans.DsTrans.Tables[2].NewRow();
            dr_temp.ItemArray = dr_items;

            StartUpTrans.DsTrans.Tables[2].Rows.Add(dr_temp);
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
            CtgtRecordCount.Value = StartUpTrans.DsTrans.Tables[2].DefaultView.Count;

            // Copies the kept row into the master. Calling txtMa_thuehd_PreviewLostFocus with a
            // null sender skips its ChkSuaTienThue check, so Tinh1hdthue always runs.
            Update_HdThueTT();
            txtMa_thuehd_PreviewLostFocus(null, null);
        }

        /// <summary>
        /// When tax-amount editing is turned off in single-invoice mode, tax is recalculated from
        /// the master totals. Nothing happens in multiple-invoice mode.
        /// </summary>
        private void ChkSuaTienThue_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value == false || ChkSuanhieu_hdthue.IsChecked.Value) return;
          
            //Ko chọn nhiều hóa đơn tính toán lại theo thông tin Master
            decimal tien_nt = 0, tien = 0, thue_suatnt = 0;
                        
            // With grid rows, only the first record is recalculated, and only when its so_ct0 is
            // not blank.
            if (GrdCtgt.Records.Count > 0)//theo hóa đơn liên quan đến thuế
            {
                DataRecord gridRecord = (DataRecord)GrdCtgt.Records[0];
                DataRowView drv_0 = gridRecord.DataItem as DataRowView;

                if (!string.IsNullOrEmpty(Convert.ToString(gridRecord.Cells["so_ct0"].Value).Trim()))
                {
                    //Tính lại trên hóa đơn thuế
                    tien_nt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"].ToString());
                    tien = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString());

                    tien_nt = SysFunc.Round(tien_nt + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString()), StartUpTrans.M_ROUND_NT);
                    tien = SysFunc.Round(tien + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString()), StartUpTrans.M_ROUND);

                    thue_suatnt = ParseDecimal(gridRecord.Cells["thue_suat"].Value, 0);

                    // Example: t_tien_nt0 1,000,000 plus t_cp_nt 50,000 gives 1,050,000, and
                    // thue_suat 10 gives thue_nt 105,000 and t_tt_nt 1,155,000.
                    decimal thue_nt = SysFunc.Round(thue_suatnt * tien_nt / 100, StartUpTrans.M_ROUND_NT);
                    decimal thue = SysFunc.Round(thue_suatnt * tien / 100, StartUpTrans.M_ROUND);

                    // The results go into the grid row's DataRowView, and Sum_ALL then refreshes
                    // the totals.
                    drv_0["t_thue_nt"] = thue_nt;
                    drv_0["t_thue"] = thue;
                    drv_0["t_tt_nt"] = thue_nt + tien_nt;
                    drv_0["t_tt"] = thue + tien;
                    Sum_ALL();
                }
            }
            else//theo hóa đơn k liên quan đến thuế
            {
                // Without grid rows the same calculation uses the master's thue_suathd and writes
                // the results straight into the master's t_thue, t_tt and their _nt fields.
                tien_nt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"].ToString());
                tien = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString());

                tien_nt = SysFunc.Round(tien_nt + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString()), StartUpTrans.M_ROUND_NT);
                tien = SysFunc.Round(tien + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString()), StartUpTrans.M_ROUND);

                thue_suatnt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suathd"], 0);

                decimal thue_nt = SysFunc.Round(thue_suatnt * tien_nt / 100, StartUpTrans.M_ROUND_NT);
                decimal thue = SysFunc.Round(thue_suatnt * tien / 100, StartUpTrans.M_ROUND);

                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = thue;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] = thue_nt;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt"] = tien+thue;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tt_nt"] = tien_nt+thue_nt;
            }
        }

        /// <summary>
        /// In single-invoice mode with at least one Tables[2] row, copies that first row's invoice
        /// fields into the master's hd fields. Otherwise it sets those master fields to DBNull.
        /// </summary>
        void Update_HdThueTT()
        {
            DataView dv_hdthue = StartUpTrans.DsTrans.Tables[2].DefaultView;
            DataRowView drv_master = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (!ChkSuanhieu_hdthue.IsChecked.Value && StartUpTrans.DsTrans.Tables[2].DefaultView.Count != 0)
            {
                // dd is the row's trimmed tk_du.
                string dd = dv_hdthue[0]["tk_du"].ToString().Trim();

                drv_master["ma_ms"] = dv_hdthue[0]["ma_ms"];

                drv_master["ngay_cthd"] = dv_hdthue[0]["ngay_ct0"];
                drv_master["so_cthd"] = dv_hdthue[0]["so_ct0"];
                drv_master["mau_hd"] = dv_hdthue[0]["kh_mau_hd"];
                drv_master["so_seri_hd"] = dv_hdthue[0]["so_seri0"];
                drv_master["ma_thuehd"] = dv_hdthue[0]["ma_thue"];
                drv_master["thue_suathd"] = dv_hdthue[0]["thue_suat"];
                drv_master["tk_thue_nohd"] = dv_hdthue[0]["tk_thue_no"];
                // The chained assignment writes the same value to both the row's tk_du and the
                // master's tk_thue_cohd: dd when not blank, else ma_nx.
                drv_master["tk_thue_cohd"] = dv_hdthue[0]["tk_du"] = dd == "" ? drv_master["ma_nx"] : dd;
                drv_master["gc_thue"] =dv_hdthue[0]["ghi_chu"];


                drv_master["ma_thckhd"] = dv_hdthue[0]["ma_thck"];
                drv_master["han_tthd"] = dv_hdthue[0]["han_tt"];
            }
            else
            {
                drv_master["ma_ms"] = DBNull.Value;

                drv_master["ngay_cthd"] = DBNull.Value;
                drv_master["so_cthd"] = DBNull.Value;
                drv_master["mau_hd"] = DBNull.Value;
                drv_master["so_seri_hd"] = DBNull.Value;
                drv_master["ma_thuehd"] = DBNull.Value;
                drv_master["thue_suathd"] = DBNull.Value;
                drv_master["tk_thue_nohd"] = DBNull.Value;
                drv_master["tk_thue_cohd"] = DBNull.Value;
                drv_master["gc_thue"] = DBNull.Value;


                drv_master["ma_thckhd"] = DBNull.Value;
                drv_master["han_tthd"] = DBNull.Value;
            }
            // AcceptChanges commits the master edits, so the master row's RowState is Unchanged
            // afterwards.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
        }

        /// <summary>
        /// In single-invoice mode with exactly one tax row, replaces that row with a copy whose
        /// ma_ms comes from the master.
        /// </summary>
        private void txtMa_Tc_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value && GrdCtgt.Records.Count == 1)
            {
                System.Data.DataTable dt = StartUpTrans.DsTrans.Tables[2];
                DataRow dr = dt.DefaultView[0].Row;
                object[] item = dr.ItemArray;
                // The row is removed and a copy is re-added instead of being edited in place. No
                // AcceptChanges follows, so the new row stays Added.
                dt.Rows.Remove(dr);
                CtgtRecordCount.Value = dt.DefaultView.Count;

                DataRow dr_temp = dt.NewRow();
                dr_temp.ItemArray = item;

                dr_temp["ma_ms"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ms"];
                
                dt.Rows.Add(dr_temp);
                CtgtRecordCount.Value = dt.DefaultView.Count;

            }
        }

        /// <summary>
        /// Copies the master's ngay_cthd into the single tax row.
        /// </summary>
        private void txtngay_cthd_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value && GrdCtgt.Records.Count == 1)
            {
                StartUpTrans.DsTrans.Tables[2].DefaultView[0]["ngay_ct0"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_cthd"];
            }
        }

        /// <summary>
        /// In single-invoice mode, pushes so_cthd into the first tax row, first creating one
        /// through GrdCtgt_AddNewRecord when the grid is empty.
        /// </summary>
        private void txtSo_cthd_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value)
            {
                if (GrdCtgt.Records.Count == 0)
                {
                    // The count is zeroed before the add and then set from the grid afterwards.
                    CtgtRecordCount.Value = 0;
                    GrdCtgt_AddNewRecord(null, null);
                    CtgtRecordCount.Value = GrdCtgt.Records.Count;
                }
                System.Data.DataTable dt = StartUpTrans.DsTrans.Tables[2];
                // The first view row is replaced by a copy carrying the new so_ct0, and
                // AcceptChanges then marks Tables[2] as Unchanged.
                DataRow dr = dt.DefaultView[0].Row;
                object[] item = dr.ItemArray;
                dt.Rows.Remove(dr);
                CtgtRecordCount.Value = dt.DefaultView.Count;

                DataRow dr_temp = dt.NewRow();
                dr_temp.ItemArray = item;

                dr_temp["so_ct0"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cthd"];
                
                dt.Rows.Add(dr_temp);
                dt.AcceptChanges();

                CtgtRecordCount.Value = dt.DefaultView.Count;

            }
        }

        /// <summary>
        /// Copies the master's mau_hd into the single tax row's kh_mau_hd.
        /// </summary>
        private void txtmau_hd_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value && GrdCtgt.Records.Count == 1)
            {

                StartUpTrans.DsTrans.Tables[2].DefaultView[0]["kh_mau_hd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hd"];
            }
        }

        /// <summary>
        /// sender must be a TextBox. Its upper-cased text goes into the master's so_seri_hd, and
        /// also into so_seri0 when exactly one tax row exists.
        /// </summary>
        private void txtky_hieu_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            var txt = sender as TextBox;
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hd"] = txt.Text.ToUpper();
                if (GrdCtgt.Records.Count == 1)
                {

                    StartUpTrans.DsTrans.Tables[2].DefaultView[0]["so_seri0"] = txt.Text.ToUpper();
                }
            }
        }

        /// <summary>
        /// Looks up the typed code and, when a result exists, copies its tk_thue_no and thue_suat
        /// into the master. This lookup runs even outside edit mode.
        /// </summary>
        private void txtMa_thuehd_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            DataRowView drv_master = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            txtMa_thuehd.SearchInit(); if (txtMa_thuehd.RowResult != null)
            {
                drv_master["tk_thue_nohd"] = txtMa_thuehd.RowResult["tk_thue_no"];
                drv_master["thue_suathd"] = txtMa_thuehd.RowResult["thue_suat"];
            }
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value)
            {
                // With exactly one tax row, the grid cells get ma_thue and thue_suat from the
                // master. tk_du keeps its non-blank value or falls back to ma_nx, and the same
                // value goes to the master's tk_thue_cohd.
                if (GrdCtgt.Records.Count == 1)
                {
                    //Cập nhật lưới HĐ thuế
                    string dd = StartUpTrans.DsTrans.Tables[2].DefaultView[0]["tk_du"].ToString().Trim();
                    DataRecord gridRecord = (DataRecord)GrdCtgt.Records[0];

                    gridRecord.Cells["ma_thue"].Value = drv_master["ma_thuehd"];
                    gridRecord.Cells["thue_suat"].Value = drv_master["thue_suathd"];
                    gridRecord.Cells["tk_du"].Value = drv_master["tk_thue_cohd"] = dd == "" ? drv_master["ma_nx"] : dd;
                }
                else
                    drv_master["tk_thue_cohd"] = drv_master["ma_nx"];

                // A call from the UI (non-null sender) with tax-amount editing on leaves the
                // amounts alone. Otherwise Tinh1hdthue recalculates them.
                if (sender != null && ChkSuaTienThue.IsChecked.Value) return;
                Tinh1hdthue();
            }
        }

        /// <summary>
        /// Copies the master's tk_thue_nohd into the single tax row's tk_thue_no.
        /// </summary>
        private void txtTk_thue_nohd_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value && GrdCtgt.Records.Count == 1) StartUpTrans.DsTrans.Tables[2].DefaultView[0]["tk_thue_no"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_nohd"];
        }

        /// <summary>
        /// Copies the master's tk_thue_cohd into the single tax row's tk_du.
        /// </summary>
        private void txtTk_thue_cohd_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value && GrdCtgt.Records.Count == 1) StartUpTrans.DsTrans.Tables[2].DefaultView[0]["tk_du"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_cohd"];
        }

        /// <summary>
        /// Copies the master's gc_thue into the single tax row's ghi_chu.
        /// </summary>
        private void txtGC_thue_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value && GrdCtgt.Records.Count == 1) StartUpTrans.DsTrans.Tables[2].DefaultView[0]["ghi_chu"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["gc_thue"];
        }

		#endregion
		#endregion
	}
}

/*
 * Keeps the voucher's totals and tax in step with its detail lines, and handles the form's
 * checkbox, focus, key and button events. Table 0 of StartUpTrans.DsTrans holds the voucher
 * header, read through DefaultView[0] or Rows[iRow], and table 1 holds its detail lines. Tax
 * checkbox handlers rewrite per-line tax and then call UpdateTotalHT, which sums the lines into
 * the total text boxes. Other handlers copy header values into the lines, save and post a status
 * change after a login, remove the current voucher, or turn a comma-separated list of document
 * numbers into clickable links. Those links are resolved through a lazily cached table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport;
using SmVoucherLib;
using System.Linq;
using System.Threading;
using SmWeb;
using LordeVik;
using StartupBase = JalroTra.StartupBase;
using Arttpb;

namespace ARCTHD4
{
    public partial class FrmArcthd1 : FormTrans
    {
            #region Tong CP HT
            /// <summary>
            /// Cập nhật Tổng có thuế (HT) cho phiếu nhập
            /// </summary>
        private void UpdateTotalHT()
        {                        
            // Any exception from the summing or the text box writes is handed to
            // ErrorLog.CatchMessage, so the caller never sees it.
            try
            {
                // Totals are not recomputed while a delete is in progress.
                if (FormTrans.currActionTask == ActionTask.Delete)
                {
                    return;
                }
                // Marks every detail row unchanged before the sums are taken.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                decimal t_tien_nt2 = 0;

                decimal t_thue_nt = 0;

                // Tổng tiền chưa thuế (HT)
                t_tien_nt2 = (decimal)StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x =>
                {
                    decimal tien = ParseDecimal(x.Field<decimal?>("tien_nt2"), 0);
                    string ma_loai = x["ma_loai"].ToString().Trim();
                    // Lines with ma_loai "90" are subtracted. For example, a line of 100 and a
                    // "90" line of 30 give a total of 70.
                    if (ma_loai == "90")
                        return -tien;
                    else 
                        return tien;
                });
                // Both the base and foreign pre-tax boxes start with the foreign sum. The block
                // below replaces the base values when the voucher currency differs from M_ma_nt0.
                txtt_tien.Value = txtt_tien_nt.Value  = t_tien_nt2;

                // Tổng thuế (HT)
                decimal? t_thue_nt_d = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("thue_nt"));
                // A null sum, when there are no rows or every thue_nt is null, leaves t_thue_nt at
                // 0.
                if (t_thue_nt_d.HasValue) decimal.TryParse(t_thue_nt_d.ToString(), out t_thue_nt);
                txtT_thue_nt.Value = txtT_thue.Value  = t_thue_nt;

                // Tổng thanh toán
                txtT_tt.Value = (t_tien_nt2 + t_thue_nt);                        
                // The grand total is pre-tax plus tax. With 70 and 7, both totals get 77.
                txtT_tt_nt.Value = (t_tien_nt2 + t_thue_nt);                        

                // Tổng thuế (ĐV)
                if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim())) 
                {
                    decimal t_thue = 0;
                    // For a foreign-currency voucher, the base tax comes from the lines' own thue
                    // column rather than from thue_nt.
                    decimal? t_thue_d = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>("thue"));
                    if (t_thue_d.HasValue) decimal.TryParse(t_thue_d.ToString(), out t_thue);
                    txtT_thue.Value = t_thue;
                    decimal t_tien2 = 0;
                    t_tien2 = (decimal)StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x =>
                    {
                        decimal tien = ParseDecimal(x.Field<decimal?>("tien2"), 0);
                        string ma_loai = x["ma_loai"].ToString().Trim();
                        if (ma_loai == "90")
                            return -tien;
                        else 
                            return tien;
                    });
                    // t_thue is read back from the tax box, or 0 when the box holds DBNull. The
                    // base grand total is then built from that value.
                    t_thue = (txtT_thue.Value == DBNull.Value) ? 0 : Convert.ToDecimal(txtT_thue.nValue);
                    txtt_tien.Value = t_tien2;
                    txtT_tt.Value = t_tien2 + t_thue;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private void UpdateTotalThue()
        {
        }
        /// <summary>
        /// Tính Tổng thuế cho Hóa đơn
        /// </summary>
        private void UpdateTongThue()
        {
            // Computes header-level tax from the header's pre-tax totals and its thue_suat
            // percentage, with missing values read as 0.
            decimal thue_suat = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"], 0);
            int sua_thue = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"], 0);
            decimal t_thue_nt2 = 0;
            decimal t_thue2 = 0;

            decimal t_tien_nt2 = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"], 0);
            decimal t_tien2 = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"], 0);

            // For example, t_tien_nt2 1000 at thue_suat 10 gives 100, rounded to M_ROUND_NT
            // digits. The base amount is rounded to M_ROUND digits instead.
            t_thue_nt2 = SysFunc.Round(t_tien_nt2 * thue_suat / 100, StartUpTrans.M_ROUND_NT);
            t_thue2 = SysFunc.Round(t_tien2 * thue_suat / 100, StartUpTrans.M_ROUND);

            // The computed tax is written only when sua_thue is 0. Any other value keeps whatever
            // t_thue_nt and t_thue already hold.
            if (sua_thue == 0)
            {
                // Values are read from DefaultView[0] but written to Rows[iRow], so both must
                // refer to the same header row.
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = t_thue_nt2;
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = t_thue2;
            }
        }
        #endregion      
            
        #region ParseInt
        /// <summary>
        /// Chuyển object sang kiểu int
        /// </summary>
        /// <param name="obj">đối tượng cần chuyển</param>
        /// <param name="defaultvalue">giá trị mặc định</param>
        /// <returns></returns>
        public int ParseInt(object obj, int defaultvalue)
        {
            int i = defaultvalue;
            // A null obj parses defaultvalue's text. int.TryParse overwrites i, so a non-numeric
            // obj returns 0 rather than defaultvalue.
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out i);
            return i;
        }
        #endregion

        #region Cac Su Kien ......

        private void Chksua_tk_thue_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_HT_Thue.Value = true;
            // Checking the box also moves focus to the linked account field so it can be edited
            // straight away.
            txtTk_du_voi_Tk_thue.IsFocus = true;
        }

        private void Chksua_tk_thue_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_HT_Thue.Value = false;
        }

        private void Chksua_tien_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_tien.Value = true;            
        }

        private void Chksua_tien_Unchecked(object sender, RoutedEventArgs e)
        {
            // Outside edit mode the flag is left unchanged and no amounts are recomputed.
            if (!IsEditMode)
                return;
            IsCheckedSua_tien.Value = false;
            
            // The recalculation runs only when the box is really unchecked, not indeterminate, and
            // the sender's runtime type name is exactly CheckBox.
            if (!Chksua_tien.IsChecked.GetValueOrDefault() && Chksua_tien.IsChecked.HasValue && sender.GetType().Name.Equals("CheckBox"))
            {
                DataView dtv = StartUpTrans.DsTrans.Tables[1].DefaultView;
                decimal tien_hang_nt = 0;
                decimal gia_ban_nt = 0;
                decimal so_luong = 0;
                if (dtv.Count > 0)
                {
                    foreach (DataRowView dr in dtv)
                    {
                        decimal.TryParse(dr.Row["tien_nt2"].ToString(), out tien_hang_nt);
                        decimal.TryParse(dr.Row["gia_nt2"].ToString(), out gia_ban_nt);
                        decimal.TryParse(dr.Row["so_luong"].ToString(), out so_luong);

                        // Each line's tien_nt2 is rebuilt as so_luong × gia_nt2. For example, 3 ×
                        // 12.5 gives 37.5. It is rounded with M_ROUND when the currency equals
                        // M_MA_NT0, otherwise with M_ROUND_NT.
                        tien_hang_nt = SysFunc.Round(so_luong * gia_ban_nt, txtMa_nt.Text.Equals(StartupBase.M_MA_NT0) ? StartUpTrans.M_ROUND : StartUpTrans.M_ROUND_NT);
                        dr.Row["tien_nt2"] = tien_hang_nt;
                    }
                }
                
                // CalculateTyGia is called only after every line has been rewritten.
                CalculateTyGia();
            }
        }
        /// <summary>
        /// Cho phép ngữ ngôn song song Phần mềm KT
        /// </summary>
        /// <param name="code"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public override string GetLanguageString(string code, string language)
        {
            // Text lookups are delegated to the ARCTHD4 StartUp class.
            return ARCTHD4.StartUp.GetLanguageString(code, language);
        }       

        private void Chkthue_ck0_Checked(object sender, RoutedEventArgs e)
        {
            // Outside edit mode the lines are left untouched.
            if (!IsEditMode) return;
            decimal tien_nt2, tien2, thue_suati, tinh_thue2, tinh_thue2_nt;
            foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                tien_nt2 = ParseDecimal(row["tien_nt2"], 0);
                tien2 = ParseDecimal(row["tien2"], 0);
                // thue_suati is a percentage, so it is divided by 100. A line of 1,000,000 at 10
                // gives tax of 100,000.
                thue_suati = ParseDecimal(row["thue_suati"], 0) / 100;
                tinh_thue2_nt = SysFunc.Round(tien_nt2 * thue_suati, StartUpTrans.M_ROUND_NT);
                tinh_thue2 = SysFunc.Round(tien2 * thue_suati, StartUpTrans.M_ROUND);
                row["thue_nt"] = tinh_thue2_nt;
                row["thue"] = tinh_thue2;                                       
            }
            // Totals are refreshed after all lines are rewritten, so the header boxes reflect the
            // new per-line tax.
            UpdateTotalHT();
        }

        private void Chkthue_ck0_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking runs the same per-line tax recalculation as checking.
            if (!IsEditMode) return;
            decimal tien_nt2, tien2, thue_suati, tinh_thue2, tinh_thue2_nt;
            foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {

                tien_nt2 = ParseDecimal(row["tien_nt2"], 0);
                tien2 = ParseDecimal(row["tien2"], 0);
                thue_suati = ParseDecimal(row["thue_suati"], 0) / 100;
                tinh_thue2_nt = SysFunc.Round(tien_nt2 * thue_suati, StartUpTrans.M_ROUND_NT);
                tinh_thue2 = SysFunc.Round(tien2 * thue_suati, StartUpTrans.M_ROUND);
                row["thue_nt"] = tinh_thue2_nt;
                row["thue"] = tinh_thue2;
            }
            UpdateTotalHT();
        }
        #endregion

        #region Form Events
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                // Data is reloaded with LoadDataDu13 whenever edit mode ends through any menu item
                // other than btnSave.
                if (!menuItemName.Equals("btnSave")) LoadDataDu13();
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                // Value is true only when the voucher currency equals M_ma_nt0.
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
        }

        private void txtTk_du_voi_Tk_thue_PreviewGotFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Stores the looked-up account's loai_tk in the header as loai_tk_thue_no. This
            // happens only when a lookup result exists.
            if (txtTk_du_voi_Tk_thue.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tk_thue_no"] = txtTk_du_voi_Tk_thue.RowResult["loai_tk"].ToString();
            }

        }
        private void GrdCt_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (currActionTask==ActionTask.Add)
            {
                // Only on a new voucher with exactly one line whose dien_giaii is empty is that
                // line's description defaulted from the header's dien_giai.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count == 1 && StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"].ToString() == string.Empty)
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
                }
            }
        }
        private void btnSoHD_Click(object sender, RoutedEventArgs e)
        {
            // Allocation needs a saved voucher, so it is refused while editing.
            if (IsEditMode)
            {
                ExMessageBox.Show(915,
                "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!"
                    , MessageBoxButton.OK, MessageBoxImage.Asterisk); return;
            }
            // It also needs header status "2". Any other status shows message 920 and stops.
            if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
            {
                ExMessageBox.Show(920,
                    "Phải ghi vào sổ cái rồi mới phân bổ cho hóa đơn!"
                    , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            string stt_rec = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();
            {
                object tungay = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ngay_ct"];
                // The voucher date is passed as both the start and end of the allocation range.
                PbInfo pb = new PbInfo(tungay, tungay, "", "", StartupBase.SysObj.M_ma_dvcs);
                pb.TitleView = "Phan bo";  
                string[] m_para11 = StartUpTrans.CommandInfo["parameter"].ToString().Split(';');
                // The parameter string is split on ';' and set on the static Procedure before the
                // Arttpb StartUp instance is created and Pb_tt is called.
                Arttpb.StartUp.Procedure = m_para11;
                new Arttpb.StartUp().Pb_tt(stt_rec, pb);
                // V_PhanBo is queued at Background priority, so it runs after the current
                // dispatcher work instead of inside this click.
                Dispatcher.BeginInvoke(new Action(() => V_PhanBo(stt_rec)), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void txtma_bp_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // When M_BP_BH is "0", an Enter key press is sent in place of filling names.
            if (StartUp.M_BP_BH.Equals("0"))
            {
                WinAPISenkey.SenKey(System.Windows.Input.ModifierKeys.None, Key.Return);
            }
            else
            {
                // Both name columns are cleared first, so an emptied code leaves no stale name
                // behind.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = "";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = "";

                if (!string.IsNullOrEmpty(txtma_bp.Text.Trim()))
                {
                    // Language "V" fills ten_bp. Any other language fills ten_bp2 from the lookup
                    // row.
                    if (base.M_LAN.ToUpper().Equals("V"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = txtma_bp.RowResult["ten_bp"].ToString();
                    else
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = txtma_bp.RowResult["ten_bp2"].ToString();
                }
            }
        }

        private void V_HuyHD()
        {
            try
            {
                bool HetHieuLuc = false;

                // The book check runs only when both C_QS and C_NgayHT exist. Result 1 or 2 shows
                // a message and blocks the change.
                if (C_QS != null && C_NgayHT != null)
                {
                    // Kiem tra neu het hieu luc thi hien thong bao 
                    int TT = StartUpTrans.CheckQS(
                                                  C_QS.Text
                                                  , C_NgayHT.dValue.ToString("yyyyMMdd")
                                                  , System.Convert.ToInt16((SysO.UserInfo.Rows[0]["user_id"].ToString()))
                                                  );

                    if (TT == 1) // Kiem tra Ngay hieu luc
                    {
                        ExMessageBox.Show(235,
                            "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!"
                            , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        HetHieuLuc = true;
                    }
                    else if (TT == 2) // Kiem tra ton tai 
                    {
                        ExMessageBox.Show(240,
                            "Quyền sử dụng quyển sổ không hợp lệ!"
                            , MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        HetHieuLuc = true;
                    }
                }

                if (!HetHieuLuc)
                {

                    // The login dialog must succeed before anything is changed. A cancelled login
                    // leaves the voucher as it was.
                    FrmLogin f = new FrmLogin();

                    f.ShowDialog();

                    if (f.IsLogined)
                    {
                        // Status is set to 3, and ten_act is taken from the tbStatus row whose
                        // ma_post is "3", if such a row exists.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;

                        var drv = StartUpTrans.tbStatus.DefaultView.Cast<DataRowView>().FirstOrDefault(x => x["ma_post"].ToString().Trim() == "3");
                        if (drv != null) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_act"] = drv["ten_act"];

                        // The header row is copied into a single-row clone of table 0 and saved
                        // through UpdateDataTable keyed on stt_rec.
                        DataTable dtM = StartUpTrans.DsTrans.Tables[0].Clone();
                        dtM.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);

                        DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dtM, "stt_rec;row_id");

                        DataTable dtD = StartUpTrans.DsTrans.Tables[1].Clone();
                        foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            // Each line is stamped with the header's ngay_ct, so_ct and the form's
                            // Ma_ct before being copied for UpdateCtTable.
                            row["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            row["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            row["ma_ct"] = StartUpTrans.Ma_ct;
                            dtD.Rows.Add(row.Row.ItemArray);
                        }

                        if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtD, 
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(245, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);                                                                                          
                            // This early return also skips LoadButtonPhatHanh. An exception
                            // instead reaches the catch and still reloads the buttons.
                            return;
                        }
                        // stt_rec is read into a local before the thread starts. The thread sets
                        // postStt_rec from that local and then calls Post.
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        new Thread(() => { postStt_rec = _stt_rec1; Post(); }).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            LoadButtonPhatHanh();
        }
        #endregion
        #region hien thi van syvario
        private void txtGc_thue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
         
        }

        private void txtHt_tt_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Moves the caret to the start of the text when keyboard focus leaves the box.
            txtHt_tt.SelectionStart = 0;
        }
        #endregion

        private void txtHt_tt_LostFocus(object sender, RoutedEventArgs e)
        {
            // đưa con trỏ về ô tỉ giá
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1" 
                && (!StartUpTrans.M_ma_nt0.Contains("VND")) 
                && (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == StartUpTrans.M_ma_nt0))
            {
               
                // Switches to the e-invoice tab only when sd_hddt_yn is "1", M_ma_nt0 does not
                // contain "VND", and the voucher currency equals M_ma_nt0 after trimming and
                // upper-casing.
                TabInfo.SelectedItem = tabHDDT;

                // Focus is queued at Background priority so it is applied after the tab switch has
                // been processed.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    txtTy_gia_hd.SelectAll();
                    txtTy_gia_hd.Focus();

                }), System.Windows.Threading.DispatcherPriority.Background, null);
            }
        }

        private void txtNgay_lhd_GotFocus(object sender, RoutedEventArgs e)
        {
            // When M_Ngay_lct is not "1", the date is always copied from the voucher date. When it
            // is "1", the date is copied only if it is still DateTime's default.
            if (txtNgay_ct.Value != DBNull.Value && (StartUp.M_Ngay_lct!="1"? true:(txtNgay_lhd.dValue == default(DateTime))))
                txtNgay_lhd.Value = txtNgay_ct.Value;
        }

        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            // In edit mode an empty value is replaced with "0".
            if (IsEditMode)
                if (string.IsNullOrEmpty(txtsd_hddt_yn.Text)) txtsd_hddt_yn.Text = "0";
        }
        #region phan quyen edit dong nao chinh dong do
        /// <summary>
        /// Để khi IsInEditMode = FALSE thì không thể edit được grid lưới
        /// </summary>
        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys pass through untouched unless IsInEditMode is true.
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.Up: // Ctrl + Up Arrow: chuyển DataRecord lên trên
                    // Only Control alone triggers the move. Ctrl+Shift+Up, for example, does
                    // nothing here.
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        MoveUp((DataRecord)GrdCt.ActiveRecord);
                    }
                    break;
                case Key.Down: // Ctrl + Down Arrow: chuyển DataRecord xuống dưới
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        MoveDown((DataRecord)GrdCt.ActiveRecord);
                    }
                    break;
            }
        }
        #endregion
        private void GrdCt_PreviewGotKeyboardFocus_1(object sender, KeyboardFocusChangedEventArgs e)
        {
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Selection is blocked for e-invoices and, below, outside edit mode.
            if (IsEInvoice) return;
            if (IsInEditMode.Value)
            {
                try
                {
                    FrmArcthd1Hdb f = new FrmArcthd1Hdb();
                    // The dialog is opened with the current book code prefilled.
                    f.txtMa_qs.Text = txtMa_qs.Text;
                    f.ShowDialog();
                    if (f.isOk)
                    {
                        // Only the first header row returned by the dialog is used.
                        object ngay_ct = f.dsHdm.Tables[0].DefaultView[0]["ngay_ct"];
                        object so_ct = f.dsHdm.Tables[0].DefaultView[0]["so_ct"];
                        object stt_rec = f.dsHdm.Tables[0].DefaultView[0]["stt_rec"];
                        // Every visible detail line gets the same ngay_hdb, so_hdb and
                        // stt_rec_hdb. The table's changes are then accepted.
                        foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            dr["ngay_hdb"] = ngay_ct;
                            dr["so_hdb"] = so_ct;
                            dr["stt_rec_hdb"] = stt_rec;
                        }
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        GrdCt.Focus();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
        }

        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F3 calls UpdateQlHD(3), and its result is ignored.
            if (Keyboard.IsKeyDown(Key.F3) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                UpdateQlHD(3);
            }
            else if ((Keyboard.IsKeyDown(Key.F8)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // stt_rec is captured before UpdateQlHD(8) so it can be used to delete the
                // matching detail lines afterwards.
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (UpdateQlHD(8))
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                    // The current header row is removed by index iRow.
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    //xoa bang chi tiet
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        DataRow[] rowDels = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                        foreach (DataRow row in rowDels)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                        }
                    }
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        txtNgay_ct.Text = "";
                        // iRow is pulled back when it passes the last row. With 3 rows and iRow 2,
                        // removal leaves 2 rows, so iRow becomes 1.
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                }
            }
            // The button state is refreshed on every key press, not only after these shortcuts.
            LoadButtonPhatHanh();
        }

        private void lblSo_ct_tt_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (pnlSo_ct_tt == null) return;
            // Links are built only when the panel exists and DrillDownType is "1".
            if (BrowseHelper.DrillDownType != "1") return;

            pnlSo_ct_tt.Children.Clear();

            // dữ liệu bảng tạm
            tbltt = null;

            TextBox txt = sender as TextBox;
            if (txt.Text.Trim() == "") return;
            string[] so_ct_tt = txt.Text.Trim().Split(',');

            for (int i = 0; i < so_ct_tt.Length; i++)
            {
                string s = so_ct_tt[i].Trim();

                if (s == "") continue;

                // Every part except the last gets a trailing comma. For example, "A1, B2" becomes
                // the links "A1," and "B2".
                if (i < so_ct_tt.Length - 1)
                    s += ",";

                TextBlock tbl = new TextBlock();
                tbl.Text = s;
                tbl.Foreground = Brushes.Blue;
                tbl.Margin = new Thickness(0, 0, 5, 0);
                tbl.Cursor = Cursors.Hand;
                tbl.TextDecorations = TextDecorations.Underline;
                pnlSo_ct_tt.Children.Add(tbl);
            }
        }

        private DataTable TableTT
        {
            get
            {
                // The cached table is returned until the text-changed handler resets tbltt to
                // null.
                if (tbltt != null)
                {
                    return tbltt;
                }
                else
                {
                    // Joins cttt20 to itself through stt_rec_tt to list the vouchers linked to the
                    // current one. The current voucher's stt_rec is passed as a parameter.
                    string sql = "SELECT b.stt_rec, b.ma_ct, b.so_ct FROM cttt20 a JOIN cttt20 b ON a.stt_rec_tt = b.stt_rec " +
                        "WHERE a.stt_rec = @stt_rec";
                    System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(sql);
                    cmd.Parameters.AddWithValue("@stt_rec", StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    tbltt = Sql.ExcuteReader(cmd).Tables[0];
                    return tbltt;
                }
            }
        }

        private void pnlSo_ct_tt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = e.Source as TextBlock;
            // The trailing comma added to the link text is stripped before matching.
            string text = textBlock.Text.Trim(',');

            // The first row whose so_ct matches is used. A number that is not in the table does
            // nothing.
            DataRow row = TableTT.Rows.Cast<DataRow>().FirstOrDefault(x => x["so_ct"].ToString() == text);
            if (row == null) return;

            string ma_ct = row["ma_ct"].ToString();
            string stt_rec = row["stt_rec"].ToString();

            // Opens the matched voucher by its ma_ct and stt_rec within the current process name.
            LorlaNor.SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
        }
    }
}

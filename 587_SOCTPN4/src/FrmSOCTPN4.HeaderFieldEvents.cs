/*
 * Handles focus-loss, click and cell events on a voucher entry form. It reads the row matched by a
 * lookup control and writes derived values into the header row (first row of
 * StartUpTrans.DsTrans.Tables[0].DefaultView) or into the detail grid's DataView. Most handlers
 * return at once unless the form is in edit mode. A currency or rate change reaches
 * TyGiaValueChange, which converts every detail line at the current rate and then re-applies tax
 * and totals through ChkTinhThueTruocCK_Click and Sum_ALL. Customer and document-series handlers
 * fill dependent header fields and can assign a new document number. LoadFormThongTin totals
 * promotion lines for a modal summary dialog.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Microsoft.Win32;
using SmErrorLib;
using LordeVik;
#region System
using DialogResult = System.Windows.Forms.DialogResult;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using StringBuilder = System.Text.StringBuilder;
using Keyboard = System.Windows.Input.Keyboard;
using ModifierKeys = System.Windows.Input.ModifierKeys;
using Key = System.Windows.Input.Key;
using MouseButton = System.Windows.Input.MouseButton;
using KeyboardFocusChangedEventArgs = System.Windows.Input.KeyboardFocusChangedEventArgs;
using KeyboardNavigation = System.Windows.Input.KeyboardNavigation;
using KeyboardNavigationMode = System.Windows.Input.KeyboardNavigationMode;
using BindingFlags = System.Reflection.BindingFlags;
using Binding = System.Windows.Data.Binding;
using TextChangedEventArgs = System.Windows.Controls.TextChangedEventArgs;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using SystemColor = System.Windows.SystemColors;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;
using CheckBox = System.Windows.Controls.CheckBox;
using Button = System.Windows.Controls.Button;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseButtonEventHandler = System.Windows.Input.MouseButtonEventHandler;
using RoutedEventArgs = System.Windows.RoutedEventArgs;
using RoutedEventHandler = System.Windows.RoutedEventHandler;
using CancelEventArgs = System.ComponentModel.CancelEventArgs;
using CancelEventHandler = System.ComponentModel.CancelEventHandler;
using Source = System.String;
using DataTable = System.Data.DataTable;
using DataRow = System.Data.DataRow; 
#endregion
using SmVoucherLib;
using System.Windows.Media;

namespace SOCTPN4
{
    /// <summary>
    /// Interaction logic for FrmSOCTPN
    /// </summary>
    public partial class FrmSOCTPN4 
    {
        /// <summary>
        /// When the ma_vt cell of the detail grid loses activation in edit mode, re-runs the search
        /// of the autocomplete editor hosted in that cell and copies tk_vt from the matched item
        /// into the same record. Any exception is discarded, so a failure only leaves tk_vt
        /// unchanged.
        /// </summary>
        private void GrdCt_CellDeactivating(object sender, CellDeactivatingEventArgs e)
        {
            try
            {
                
                if (!IsInEditMode.Value) return;
                if (e.Cell.Field.Name != "ma_vt") return;
                // The cell may have no presenter or hosted editor, and then there is nothing to
                // read the lookup result from.
                CellValuePresenter p = CellValuePresenter.FromCell(e.Cell);
                if (p == null || p.Editor == null) return;
                JalroTra.AutoCompleteTextBox text = JalroTra.ControlLib.ControlFunction
                    .GetAutoCompleteControl(p.Editor as JalroTra.ControlHostEditor);
                if (text == null) return;
                DataRowView rd = e.Cell.Record.DataItem as DataRowView;
                // Rows that are deleted or detached cannot take new values, so they are skipped
                // before any cell is written.
                if (rd.Row.RowState == DataRowState.Deleted || rd.Row.RowState == DataRowState.Detached)
                    return;
                // SearchInit is called before RowResult is read so that the matched row follows
                // the text now in the cell; a null result leaves tk_vt as it was.
                text.SearchInit();
                if (text.RowResult != null)
                {
                    e.Cell.Record.Cells["tk_vt"].Value = text.RowResult["tk_vt"].ToString();
                }
            }
            catch(Exception) { }
        }
        /// <summary>
        /// Runs only when the currency combo's value was changed in edit mode. It resets the
        /// currency flags, rate type and rate, and then reconverts all detail lines.
        /// </summary>
        private void cbMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (!IsEditMode) return;
                if (Voucher_Ma_nt0 == null) return;
                //Đọc lại ma_nt chưa chuẩn
                if (cbMa_nt.IsDataChanged)
                {
                    // Voucher_Ma_nt0 carries the chosen currency code in Text. Its Value is true
                    // only when the code equals the base currency M_ma_nt0 exactly, with no
                    // trimming on this line.
                    Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                    // Shows or hides the grid columns that apply to the chosen currency.
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                    //Ty gia
                    if (cbMa_nt.RowResult != null)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
                        // Here both sides are trimmed before comparing. A base-currency choice
                        // sets ty_gia and ty_giaf to 1, so foreign and converted amounts are
                        // equal.
                        if (cbMa_nt.RowResult["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                        {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"] = 1;
                        }
                        else
                        {
                            // For any other currency, the rate comes from StartUp.GetRates for
                            // that code on the document date, with the time part removed.
                            txtTy_gia.Value = StartUp.GetRates(cbMa_nt.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                        }

                        
                    }
                    // The order matters. The rate is set above before TyGiaValueChange reads
                    // txtTy_gia.nValue. ty_gia_hd is cleared and its label refreshed so no invoice
                    // rate from the old currency stays.
                    binding_ma_nt1(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
                    SetLabelTyGiaHD();
                    TyGiaValueChange();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #region Tinh nguyen te truoc
        /// <summary>
        /// Recalculates tax per detail record and the tax total only when M_MUTI_TAX_HDDT is "1";
        /// Sum_ALL runs in every case. TyGiaValueChange calls this with null sender and args, which
        /// works because neither is read.
        /// </summary>
        private void ChkTinhThueTruocCK_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                    foreach (DataRecord item in GrdCt.Records)
                    {
                        UpdateTienThue(item);
                    }
                    UpdateTongThue();
                }
            Sum_ALL();
        }

        private void ChkSuaTienThue_Click(object sender, RoutedEventArgs e)
        {
            // Checking the box makes the foreign tax total editable by tab and moves focus there.
            // Clearing it sends focus to the customer code.
            if ((sender as System.Windows.Controls.CheckBox).IsChecked == true)
            {
                txtT_thue_nt.IsTabStop = true;
                txtT_thue_nt.Focus();
            }
            else
            {
                txtMa_kh.IsFocus=true  ;
            }
            // Both flags are copied from their checkboxes on every click, so the tax-account flag
            // stays in step even when only the tax-amount box was clicked.
            IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
            IsCheckedSua_Thue.Value = ChkSuaTienThue.IsChecked.Value;
        }
        private void ChkSuaHtThue_Click(object sender, RoutedEventArgs e)
        {
            // Checking the box makes the tax credit account reachable and focuses it. Clearing it
            // returns focus to the customer code.
            if ((sender as System.Windows.Controls.CheckBox).IsChecked == true)
            {
                txtTk_thue_co.IsTabStop = true;
                txtTk_thue_co.IsFocus = true;
            }
            else
            {
                txtMa_kh.IsFocus = true;
            }
            IsCheckedSua_tkthue.Value = ChkSuaHtThue.IsChecked.Value;
        }
        private void ChkSuaTien_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the manual-amount box reconverts all lines at the current rate, which
            // replaces amounts that were typed by hand. The reconversion runs only when the
            // sender's runtime type name is exactly "CheckBox".
            if (!IsEditMode) return;
            IsCheckedSua_tien.Value = ChkSuaTien.IsChecked.Value;
            if (ChkSuaTien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
            {
                TyGiaValueChange();
            }
        }
        private void ChkNhapGiaTB_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the checkbox into IsCheckedPn_gia_tb.
            IsCheckedPn_gia_tb.Value = ChkNhapGiaTB.IsChecked.Value;
        }
        /// <summary>
        /// Xử lý thuế nhập khẩu
        /// </summary>
        private void txtMa_thue_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Acts only in edit mode with the tax-code field shown and a tax code matched. It
            // stores the code and rate in Old_ma_thue and Old_thue_suat, fills the rate and debit
            // account, resolves that account to store its tk_cn, and recomputes totals.
            if (!IsEditMode) return;
            if(txtMa_thue.Visibility != Visibility.Visible) return;

            if (txtMa_thue.RowResult != null)
            {
               Old_ma_thue = txtMa_thue.Text.ToString();
               Old_thue_suat = txtMa_thue.RowResult["thue_suat"].ToString();
               txtThue_suat.Text = txtMa_thue.RowResult["thue_suat"].ToString();
               txtTk_thue_no.Text = txtMa_thue.RowResult["tk_thue_no"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tk_no"] = txtMa_thue.RowResult["loai_tk_no"];
                // The debit account text was just set in code, so SearchInit refreshes RowResult
                // to that account before tk_cn is copied. tk_cn is copied only when the account
                // resolved and is not blank.
                txtTk_thue_no.SearchInit();
                if (txtTk_thue_no.RowResult != null && !string.IsNullOrEmpty(txtTk_thue_no.Text.Trim()))
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no_cn"] = txtTk_thue_no.RowResult["tk_cn"];
                }
                Sum_ALL();
            }
        }
        /// <summary>
        /// Tự Tính tiền thuế quyên ghi
        /// </summary>
        private void txtT_thue_nt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Converts the foreign tax total to base currency as t_thue = round(t_thue_nt ×
            // ty_gia, M_ROUND), unless manual amounts are enabled. Example: t_thue_nt 100 at
            // ty_gia 23000 gives t_thue 2300000.
            if (!IsEditMode) return;
            decimal ty_gia=0;
            decimal t_thue_nt = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out t_thue_nt);
            // A value that fails to parse becomes 0. A zero product leaves t_thue untouched, but
            // totals are still recomputed.
            if (t_thue_nt * ty_gia != 0)
            {
                if (ChkSuaTien.IsChecked == false)
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = LorlaNor.SysFunc.Round(t_thue_nt * ty_gia, StartUpTrans.M_ROUND);
                }
            }
            Sum_ALL();
        }

        private void txtT_thue_LostFocus(object sender, RoutedEventArgs e)
        {
            Sum_ALL();
        }
        #endregion
        #region xử lý tỷ giá
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            // For the base currency the rate field is skipped. Tab navigation on GrdLayoutNT is
            // set to Continue and a Tab key is simulated, so focus moves on to the next field.
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrdLayoutNT, KeyboardNavigationMode.Continue);
                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }
        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            // Resets the invoice rate for the current currency before the lines are reconverted at
            // the new rate.
            setTy_gia_hd(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            TyGiaValueChange();
        }
        /// <summary>
        /// Converts every detail line from foreign to base amounts at the rate in txtTy_gia. The
        /// first lines run even in view mode: they force the rate to 1 when the combo text equals
        /// the base currency and to 0 when the field is empty.
        /// </summary>
        public void TyGiaValueChange()
        {
            txtTy_gia.Value = cbMa_nt.Text.Trim() == StartUpTrans.M_ma_nt0 ? (object)1 : txtTy_gia.Value;
            if (string.IsNullOrEmpty(txtTy_gia.Text.ToString()))
            {
                txtTy_gia.Value = 0;
            }
            try
            {
                if (currActionTask == SmDefine.ActionTask.View) return;
                if (!IsInEditMode.Value) return;//bỏ qua
                // A missing or zero rate stops the method here, so existing base amounts are kept
                // instead of being zeroed.
                if (txtTy_gia.Value == null || txtTy_gia.Value == DBNull.Value || txtTy_gia.nValue == 0) return;

                // For the base currency with manual amounts enabled, the amounts the user typed
                // are kept.
                if (cbMa_nt.Text.Trim() == StartUpTrans.M_ma_nt0)
                {
                    if (ChkSuaTien.IsChecked.Value) return;
                }
                decimal so_luong = 0, ck_nt = 0;
                decimal tien_nt_, tien_nt2, gia_nt_, gia_nt2_;
                gia_nt_ = 0; gia_nt2_ = 0;

                decimal ty_gia_;
                ty_gia_ = this.txtTy_gia.nValue;

                //convert gia,tien,ck nt sang quy doi
                int i;
                // Runs only when the grid has records and the first row of the underlying table's
                // default view has an item code. Row i of the DataView and grid record i must
                // refer to the same line, because values are read from one and written to the
                // other.
                if (GrdCt.Records.Count > 0 && (GrdCt.DataSource as System.Data.DataView).Table.DefaultView[0]["ma_vt"] != DBNull.Value)
                {
                    for (i = 0; i < GrdCt.Records.Count; i++)
                    {
                        // Each value is taken from the grid cell when the DataView column is not
                        // DBNull, and otherwise 0.
                        so_luong = (GrdCt.DataSource as System.Data.DataView)[i]["so_luong"] == System.DBNull.Value ? 0 : JalroTra.Sys.Data.ToDec((GrdCt.Records[i] as DataRecord).Cells["so_luong"].Value); ;
                        gia_nt_ = (GrdCt.DataSource as System.Data.DataView)[i]["gia_nt"] == System.DBNull.Value ? 0 : JalroTra.Sys.Data.ToDec((GrdCt.Records[i] as DataRecord).Cells["gia_nt"].Value); ;
                        gia_nt2_ = (GrdCt.DataSource as System.Data.DataView)[i]["gia_nt2"] == System.DBNull.Value ? 0 : JalroTra.Sys.Data.ToDec((GrdCt.Records[i] as DataRecord).Cells["gia_nt2"].Value); ;
                        ck_nt = (GrdCt.DataSource as System.Data.DataView)[i]["ck_nt"] == System.DBNull.Value ? 0 : JalroTra.Sys.Data.ToDec((GrdCt.Records[i] as DataRecord).Cells["ck_nt"].Value); ;
                        tien_nt_ = so_luong * gia_nt_;
                        tien_nt2 = so_luong * gia_nt2_;
                        // tien_nt and tien_nt2 are rebuilt as round(so_luong × price, M_ROUND_NT)
                        // only when the product is nonzero. A line with no quantity or price keeps
                        // its existing amount.
                        if (tien_nt_ != 0)
                            (GrdCt.DataSource as System.Data.DataView)[i]["tien_nt"] = LorlaNor.SysFunc.Round((so_luong * gia_nt_), StartUpTrans.M_ROUND_NT);
                        if (tien_nt2 != 0)
                            (GrdCt.DataSource as System.Data.DataView)[i]["tien_nt2"] = LorlaNor.SysFunc.Round((so_luong * gia_nt2_), StartUpTrans.M_ROUND_NT);

                        // The amounts are read back after the write so the base amounts below are
                        // computed from the rounded foreign figures.
                        tien_nt_ = (GrdCt.DataSource as System.Data.DataView)[i]["tien_nt"] == System.DBNull.Value ? 0 : JalroTra.Sys.Data.ToDec((GrdCt.Records[i] as DataRecord).Cells["tien_nt"].Value);
                        tien_nt2 = (GrdCt.DataSource as System.Data.DataView)[i]["tien_nt2"] == System.DBNull.Value ? 0 : JalroTra.Sys.Data.ToDec((GrdCt.Records[i] as DataRecord).Cells["tien_nt2"].Value);

                        // Example: so_luong 3, gia_nt 1.5 and ty_gia 24000 give tien_nt 4.5, tien
                        // 108000 and gia 36000. Prices round to M_ROUND_GIA and amounts to
                        // M_ROUND. A zero product skips the write.
                        if (ty_gia_ * tien_nt_ != 0)
                            (GrdCt.DataSource as System.Data.DataView)[i]["tien"] = LorlaNor.SysFunc.Round((ty_gia_ * tien_nt_), StartUpTrans.M_ROUND);
                        if (ty_gia_ * tien_nt2 != 0)
                            (GrdCt.DataSource as System.Data.DataView)[i]["tien2"] = LorlaNor.SysFunc.Round((ty_gia_ * tien_nt2), StartUpTrans.M_ROUND);
                        if (ty_gia_ * gia_nt_ != 0)
                            (GrdCt.DataSource as System.Data.DataView)[i]["gia"] = LorlaNor.SysFunc.Round((ty_gia_ * gia_nt_), StartUpTrans.M_ROUND_GIA);
                        if (ty_gia_ * gia_nt2_ != 0)
                            (GrdCt.DataSource as System.Data.DataView)[i]["gia2"] = LorlaNor.SysFunc.Round((ty_gia_ * gia_nt2_), StartUpTrans.M_ROUND_GIA);
                        if (ty_gia_ * ck_nt != 0)
                            (GrdCt.DataSource as System.Data.DataView)[i]["ck"] = LorlaNor.SysFunc.Round((ty_gia_ * ck_nt), StartUpTrans.M_ROUND);
                    }//for


                    // Tax is recalculated and totals re-summed after the conversion. When the grid
                    // has no records this step is skipped as well.
                    ChkTinhThueTruocCK_Click(null, null);
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
        /// <summary>
        /// thiết lập tên tk nợ có trong sql
        /// </summary>
        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Copies both account-name columns from the matched row, reloads the related data and
            // mirrors the account into the tax credit field unless that field is overridden.
            if (!IsEditMode) return;
            if (txtMa_nx.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_tk"] = txtMa_nx.RowResult["ten_nx"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_tk2"] = txtMa_nx.RowResult["ten_nx2"].ToString();
            }
            loaddataDu13();
            if (ChkSuaHtThue.IsChecked == false)
                txtTk_thue_co.Text = txtMa_nx.Text.ToString();
        }
        /// <summary>
        /// xử lý thông tin khách hàng (người nhận, người bán, địa chỉ)
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            
            {
                // Acts only when the customer code changed in edit mode and matched a row. It
                // fills customer-dependent header fields, the credit account and the department,
                // applies VAT info, and may open the customer info form.
                if (!txtMa_kh.IsDataChanged) return;
                if (IsInEditMode.Value)//dang o trang thai sua
                {
                    var rv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    DataRow rs = txtMa_kh.RowResult;
                    if (rs == null) return;
                    if (txtMa_kh.IsDataChanged)
                    {
                        rv["loai_kh"] = rs["loai_kh"].ToString().Trim();
                        rv["isrecieve_mail"] = 0;
                        // The block that resets sua_kh_thue and is_show_vat, sets sua_ma_kh, and
                        // may open the info form runs only when a sender is passed. The ID,
                        // passport and buyer-unit columns are copied only when event args are
                        // passed as well.
                        if (sender != null)
                        {
                            rv["sua_kh_thue"] = 0;rv["is_show_vat"] = 0;sua_ma_kh = true;
                            if (e != null&& txtMa_kh.RowResult != null)
                            {
                                rv["so_cmnd"] = this.txtMa_kh.RowResult["so_cmnd"];rv["so_hc"] = this.txtMa_kh.RowResult["so_hc"];rv["ma_dv_mua"] = this.txtMa_kh.RowResult["ma_dv_mua"];
                            }
                        }
                        // Xử lý ông bà
                        if (StartUpTrans.M_ong_ba == "0")
                        {
                            txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                           
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                            {
                                txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                            }
                        }
                        // The contact field becomes editable when M_ong_ba is "1" or the customer
                        // has no doi_tac.
                        CustomerNameFieldEditable.Value = (StartUpTrans.M_ong_ba == "1")
                                || string.IsNullOrEmpty(txtMa_kh.RowResult["doi_tac"].ToString().Trim());
                        // Xử lý tk có
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"] = (string.IsNullOrEmpty(txtMa_nx.Text.Trim()) ? txtMa_kh.RowResult["tk"].ToString().Trim() : txtMa_nx.Text.Trim());
                        if (ChkSuaHtThue.IsChecked == false)
                            txtTk_thue_co.Text = txtMa_nx.Text.ToString();
                        // Xử lý bộ phận
                        if (string.IsNullOrEmpty(rv["ma_bp"].ToString().Trim()) && rs.Table.Columns.Contains("ma_nvbh"))
                        {
                            rv["ma_bp"]= rs["ma_nvbh"].ToString().Trim();
                        }
                        UpdateVATInfo(rs, sender);
                        if (sender != null)
                        {
                            
                            // The customer info form opens when any of tax code, address or name
                            // is blank. For example, a customer with a tax code and name but no
                            // address opens it.
                            bool cc_KIEMTRATEN_KH_NN_Is_Display = true;
                            if (!string.IsNullOrEmpty(rs["ma_so_thue"].ToString().Trim())
                                && !string.IsNullOrEmpty(rs["dia_chi"].ToString().Trim()) && !string.IsNullOrEmpty(rs["ten_kh"].ToString().Trim()))
                            {
                                cc_KIEMTRATEN_KH_NN_Is_Display = false;
                            }
                            //Kiem tra ten KH and MST
                            if (cc_KIEMTRATEN_KH_NN_Is_Display)
                            {
                                ShowKhInfoFrm();
                            }
                        }
                        // loaddataDu13 runs last so that it sees the ma_nx written above.
                        loaddataDu13();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
        }
        #region Ngay Thang

        private void txtNgay_ct_pnf_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            // An empty accounting date is replaced with the current date and time.
            if (txtNgay_ct_pnf.Value == DBNull.Value) txtNgay_ct_pnf.Value = System.DateTime.Now;
            // Only after focus has left the whole date control, during Add, Edit or Copy, and with
            // M_ngay_lct "0", is the accounting date copied into the document creation date.
            if (!txtNgay_ct_pnf.IsFocusWithin)
            {
                if (currActionTask == SmDefine.ActionTask.Add
                    || currActionTask == SmDefine.ActionTask.Edit
                    || currActionTask == SmDefine.ActionTask.Copy)
                {
                    if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct_pnf.Text.ToString()))
                    {
                        txtngay_lct.Value = txtNgay_ct_pnf.Value;
                    }
                }
            }
        }

        private void txtngay_lct_GotFocus(object sender, RoutedEventArgs e)
        {
            // With M_ngay_lct "0" the creation date always follows the accounting date. Otherwise
            // it defaults to that date only when blank. This handler does not check edit mode.
            if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct_pnf.Text.ToString()))
            {
                txtngay_lct.Value = txtNgay_ct_pnf.Value;
            }
            else
            {
                if (string.IsNullOrEmpty(txtngay_lct.Text.ToString()))
                {
                    txtngay_lct.Value = txtNgay_ct_pnf.Value;
                }
            }
        }

        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            // When the date parts of the two dates differ, message 1540 is shown as a warning
            // only; entry is not blocked.
            if (!txtngay_lct.IsFocusWithin) //Nếu đang ở lostfocus của combobox thì không check
            {
                if (currActionTask == SmDefine.ActionTask.Edit || currActionTask == SmDefine.ActionTask.Add || currActionTask == SmDefine.ActionTask.Copy)
                {
                    DateTime ngayCT = txtNgay_ct_pnf.dValue;
                    if (!ngayCT.Date.Equals(txtngay_lct.dValue.Date))
                    {
                        JalroTra.ExMessageBox.Show(1540, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
        }
        #endregion
        #region Xử lý số PDH
        /// <summary>
        /// Assigns the document number for the chosen series. A blank number is filled from the
        /// cache columns so_ct_pnftmp and ma_qs_pnftmp when the cached series matches. Otherwise
        /// GetNewSoct gives a new number, and that number and its series are cached so later focus
        /// losses reuse it.
        /// </summary>
        private void txtMa_qs_pnf_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pnf"].ToString()))
                {
                    if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pnf"].ToString().Trim()))
                    {
                        if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pnftmp"].ToString().Trim()) ||
                            !StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pnf"].ToString().Trim().Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pnftmp"].ToString().Trim()))
                        {
                            txtSo_ct_pnf.Text = GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs_pnf.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pnftmp"] = txtSo_ct_pnf.Text;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pnftmp"] = txtMa_qs_pnf.Text;
                        }
                        else
                        {
                            txtSo_ct_pnf.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pnftmp"].ToString().Trim();
                        }
                    }
                    //Xử lý mau_hd
                    if (ChkThueDauVao.IsChecked == false && txtMa_qs_pnf.RowResult != null)
                    {
                        txtkh_mau_hd.Text = txtMa_qs_pnf.RowResult["mau_hd"].ToString();
                        if (string.IsNullOrEmpty(txtkh_mau_hd.Text.Trim()))
                        {
                            txtkh_mau_hd.Text = txtMa_qs_pnf.RowResult["kh_mau_hd"].ToString();
                        }
                    }

                    // When CheckValidSoct returns true for this series, number and record stt_rec,
                    // the current number is replaced by a newly generated one and the cache is
                    // updated.
                    if (CheckValidSoct(JalroTra.StartupBase.SysObj, txtMa_qs_pnf.Text,
                                       txtSo_ct_pnf.Text, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {

                        txtSo_ct_pnf.Text = GetNewSoct(JalroTra.StartupBase.SysObj, txtMa_qs_pnf.Text);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct_pnftmp"] = txtSo_ct_pnf.Text;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_pnftmp"] = txtMa_qs_pnf.Text;
                    }
                }
            }
        }

        private void txtSo_ct_pnf_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trims the number, then on every focus reads the field list of v_PH76 and caps the
            // input at the length of its so_ct_pnf column.
            txtSo_ct_pnf.Text = txtSo_ct_pnf.Text.Trim().ToString();
            DataTable sldt = null;
            sldt = LordeVik.ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, "v_PH76");
            txtSo_ct_pnf.MaxLength = LordeVik.ListFunc.GetLengthColumn(sldt, "so_ct_pnf");
        }
        #endregion


        private void btnThongTin_Click(object sender, RoutedEventArgs e)
        {
            // When focus is on a control whose type is exactly TextBoxAutoComplete, its parent's
            // CheckLostFocus runs first, and a failed check cancels opening the dialog.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
            {
                var te = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                if (te.ParentControl != null)
                {
                    if (!te.ParentControl.CheckLostFocus()) return;
                }

            }
            LoadFormThongTin();
        }
        /// <summary>
        /// Totals promotion lines from the detail table and shows them in a modal FrmThongTin. A
        /// line counts when km_ck is nonzero and tk_km_i is not blank. Its quantity, tien_nt2 and
        /// tien2 are added to the totals, and lines with km_ck 3 or 4 also add to the tax base.
        /// </summary>
        public void LoadFormThongTin()
        {
            try
            {
                decimal so_luong_km = 0, t_tien_km_nt = 0, t_tien_km = 0, t_thue_km_nt = 0, t_thue_km = 0;
                decimal t_tien_km_nt2 = 0, t_tien_km2 = 0;
                int km_ck = 0;
                decimal thue_suat; decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"].ToString(), out thue_suat);
                foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    // A km_ck that fails to parse becomes 0, so that line is skipped.
                    int.TryParse(r.Row["km_ck"].ToString().Trim(), out km_ck);
                    if (km_ck != 0 && !string.IsNullOrEmpty(r.Row["tk_km_i"].ToString().Trim()))
                    {
                        so_luong_km += ParseDecimal(r.Row["so_luong"].ToString(), 0);
                        t_tien_km_nt += ParseDecimal(r.Row["tien_nt2"].ToString(), 0);
                        t_tien_km += ParseDecimal(r.Row["tien2"].ToString(), 0);
                        if (km_ck == 3 || km_ck == 4)
                        {
                            t_tien_km_nt2 += ParseDecimal(r.Row["tien_nt2"].ToString(), 0);
                            t_tien_km2 += ParseDecimal(r.Row["tien2"].ToString(), 0);
                        }
                    }
                }

                // When M_THUE_KM_CK is 0, promotion tax is zero. Otherwise tax is round(base ×
                // thue_suat / 100); for example a base of 1000000 at thue_suat 10 gives 100000.
                if (StartUp.M_THUE_KM_CK == 0)
                {
                    t_thue_km_nt = 0;
                    t_thue_km = 0;
                }
                else
                {
                    t_thue_km_nt = LorlaNor.SysFunc.Round(t_tien_km_nt2 * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                    t_thue_km = LorlaNor.SysFunc.Round(t_tien_km2 * thue_suat / 100, StartUpTrans.M_ROUND);
                }
                // The title comes from the command's bar or bar2 text, depending on whether M_LAN
                // is "V".
                FrmThongTin frm = new FrmThongTin() {
                    Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? StartUpTrans.CommandInfo["bar"].ToString() : StartUpTrans.CommandInfo["bar2"].ToString()),
                    so_luong_km = so_luong_km,
                    t_tien_km_nt = t_tien_km_nt,t_tien_km = t_tien_km,t_thue_km_nt = t_thue_km_nt, t_thue_km = t_thue_km };
                // The foreign-currency section of the dialog is hidden when the voucher is in the
                // base currency.
                if (cbMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0))
                {
                    frm.GridLayout12.Visibility = Visibility.Hidden;
                }
                else
                {
                    frm.GridLayout12.Visibility = Visibility.Visible;
                }
                frm.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
      
      
       
    }
}

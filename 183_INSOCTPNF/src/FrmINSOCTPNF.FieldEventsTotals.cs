/*
 * Handles the field-level events of a voucher entry form. Focus, click and cell handlers copy
 * lookup results from header controls and the detail grid into the master row, which is the first
 * row of the default view of table 0, and then recompute amounts. A change of exchange rate goes
 * through TyGiaValueChange, which reprices every grid line from its foreign-currency values. It
 * then calls the tax checkbox handler, which refreshes taxes and ends in Sum_ALL to rebuild the
 * master totals. Sum_ALL, SumEx and SumFunction sum detail rows of table 1, filtered by stt_rec,
 * ma_loai and km_ck, and UpdateKM uses SumFunction for promotional totals.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SmVcLib4;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmDefine;
using DalnoLio;
using LorlaNor;
using Smdmdoc;
using SmErrorLib;
using ZalsaNex;
using Infragistics.Windows.Controls;
using System.Windows.Controls;
using DalnoLio.ControlLib;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Selection;

namespace INSOCTPNF
{
    public partial class FrmINSOCTPNF : FormTrans
    {
        /// <summary>
        /// Runs when the user leaves the ma_vt cell while the form is in edit mode. It makes the
        /// cell's autocomplete editor resolve the typed text, then copies tk_vt from the matched
        /// row into the same grid record. Any exception is swallowed, so leaving the cell is never
        /// blocked.
        /// </summary>
        private void GrdCt_CellDeactivating(object sender, CellDeactivatingEventArgs e)
        {
            try
            {
                if (IsInEditMode.Value == false) return;
                if (((FieldItem)e.Cell.Field).Name != "ma_vt") return;

                var cvp = CellValuePresenter.FromCell(e.Cell);
                if (cvp == null || cvp.Editor == null) return;
                var autoCompleteControl = ControlFunction.GetAutoCompleteControl(cvp.Editor as ControlHostEditor);
                if (autoCompleteControl == null) return;
                var dataRowView = e.Cell.Record.DataItem as DataRowView;

                // SearchInit runs before RowResult is tested. When no row matches, RowResult is
                // null and tk_vt keeps its previous value.
                autoCompleteControl.SearchInit();
                if (autoCompleteControl.RowResult != null)
                {
                    e.Cell.Record.Cells["tk_vt"].Value = autoCompleteControl.RowResult["tk_vt"].ToString();
                }

            }
            catch (Exception)
            {
                // ignored
            }
        }

        #region event CBB combobox autocomplete

        /// <summary>
        /// Only acts when the currency combo's data changed. It syncs Voucher_Ma_nt0 with the
        /// master ma_nt, sets grid column visibility for that currency and copies loai_tg. It sets
        /// the rate to 1 for the base currency M_MA_NT0, or to StartUp.GetRates for the currency
        /// and the voucher date otherwise. It then reprices the lines through TyGiaValueChange.
        /// </summary>
        private void cbMa_nt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (!IsEditMode) return;
                if (Voucher_Ma_nt0 == null) return;
                if (cbMa_nt.IsDataChanged)
                {
                    Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    // The flag is true only when master ma_nt equals M_MA_NT0 as stored, without
                    // trimming. The RowResult test below trims both sides.
                    Voucher_Ma_nt0.Value =
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString()
                            .Equals(StartupBase.M_MA_NT0);

                    IsVisibilityFieldsXamDataGrid(
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    if (cbMa_nt.RowResult != null)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = cbMa_nt.RowResult["loai_tg"];

                        if (cbMa_nt.RowResult["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                        {
                            // For the base currency the rate of 1 is written to both the textbox
                            // and the master row. For other currencies only the textbox is set
                            // here.
                            txtTy_gia.Value = 1;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                        }
                        else txtTy_gia.Value = StartUp.GetRates(cbMa_nt.RowResult["ma_nt"].ToString().Trim(),
                            Convert.ToDateTime(txtNgay_ct.Value).Date);
                    }

                    // Runs even when RowResult is null, so the lines are repriced with whatever
                    // rate txtTy_gia already holds.
                    TyGiaValueChange();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        #region event CheckBox

        /// <summary>
        /// With M_MUTI_TAX_HDDT equal to "1", tax is recalculated for every grid record and then
        /// totalled. Sum_ALL runs in every edit-mode case. TyGiaValueChange calls this with null
        /// arguments, which works because neither sender nor e is read.
        /// </summary>
        private void ChkTinhThueTruocCK_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                foreach (DataRecord record in GrdCt.Records)
                    UpdateTienThue(record);
                UpdateTongThue();
            }
            Sum_ALL();
        }

        /// <summary>
        /// When checked, the foreign-currency tax field becomes tabbable and takes focus. When
        /// unchecked, focus moves to txtMa_kh. Both checkbox states are then mirrored into their
        /// flags, and the (bool) casts expect IsChecked to be non-null.
        /// </summary>
        private void ChkSuaTienThue_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.CheckBox).IsChecked == true)
            {
                txtT_thue_nt.IsTabStop = true;
                txtT_thue_nt.Focus();
            }
            else txtMa_kh.IsFocus = true;
            IsCheckedSua_tkthue.Value = (bool)ChkSuaHtThue.IsChecked;
            IsCheckedSua_Thue.Value = (bool)ChkSuaTienThue.IsChecked;
        }

        /// <summary>
        /// Same focus pattern for the tax credit account. Only the account flag is updated here.
        /// </summary>
        private void ChkSuaHtThue_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as System.Windows.Controls.CheckBox).IsChecked == true)
            {
                txtTk_thue_co.IsTabStop = true;
                txtTk_thue_co.IsFocus = true;
            }
            else txtMa_kh.IsFocus = true;
            IsCheckedSua_tkthue.Value = (bool)ChkSuaHtThue.IsChecked;
        }

        private void ChkNhapGiaTB_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors the checkbox into IsCheckedPn_gia_tb, which the (bool) cast requires to be
            // non-null.
            IsCheckedPn_gia_tb.Value = (bool)ChkNhapGiaTB.IsChecked;
        }

        #endregion

        /// <summary>
        /// Acts only in edit mode, when the tax-code field is visible and a tax code matched. It
        /// remembers the code and rate in Old_ma_thue and Old_thue_suat and copies the rate, the
        /// debit account and loai_tk_no into the form. It then recomputes totals so tax follows the
        /// new rate.
        /// </summary>
        private void txtMa_thue_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode) return;
            if (txtMa_thue.Visibility != System.Windows.Visibility.Visible) return;
            if (txtMa_thue.RowResult != null)
            {
                Old_ma_thue = txtMa_thue.Text.ToString();
                Old_thue_suat = txtMa_thue.RowResult["thue_suat"].ToString();
                txtThue_suat.Text = txtMa_thue.RowResult["thue_suat"].ToString();
                txtTk_thue_no.Text = txtMa_thue.RowResult["tk_thue_no"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tk_no"] =
                    txtMa_thue.RowResult["loai_tk_no"];

                // SearchInit resolves the account text that was just assigned, so RowResult
                // reflects it. tk_cn is copied only when the account is non-blank and found.
                txtTk_thue_no.SearchInit();
                if (txtTk_thue_no.RowResult != null
                    && !(string.IsNullOrEmpty(txtTk_thue_no.Text.Trim())))
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no_cn"] =
                        txtTk_thue_no.RowResult["tk_cn"];
                }
                Sum_ALL();
            }
        }

        /// <summary>
        /// Converts the foreign-currency tax into t_thue = round(t_thue_nt * ty_gia, M_ROUND),
        /// unless sua_tien is "1". For example, 10.5 * 23000 gives 241500. When either value is
        /// zero or unparsable, TryParse leaves 0 and t_thue is not touched.
        /// </summary>
        private void txtT_thue_nt_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsEditMode == false) return;
            decimal dTy_gia = 0;
            decimal dT_thue_nt = 0;
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(),
                out dTy_gia);
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(),
                out dT_thue_nt);
            if (dT_thue_nt * dTy_gia != 0 &&
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString().Trim() != "1")
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] =
                    SysFunc.Round(dT_thue_nt * dTy_gia, StartUpTrans.M_ROUND);

            Sum_ALL();
        }

        private void txtT_thue_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            Sum_ALL();
        }

        /// <summary>
        /// For a base-currency voucher the rate field is skipped. Tab navigation on GrdLayoutNT is
        /// set to Continue and a synthetic Tab key press moves focus to the next control.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrdLayoutNT, KeyboardNavigationMode.Continue);
                WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
            }
        }

        private void txtTy_gia_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsEditMode == false) return;
            TyGiaValueChange();
        }

        /// <summary>
        /// Does nothing on Delete, outside edit mode, or when the rate is null, DBNull or zero. It
        /// also does nothing when the grid is empty or its first row has no ma_vt. Otherwise each
        /// line's foreign amounts come from quantity times foreign price, and base-currency amounts
        /// and prices come from rate times the foreign values.
        /// </summary>
        public void TyGiaValueChange()
        {
            if (cbMa_nt.RowResult != null)
            {
                // For the base currency the rate is forced to 1. For any other currency the
                // current value is kept.
                txtTy_gia.Value = cbMa_nt.RowResult["ma_nt"].ToString() == StartupBase.M_MA_NT0 ? 1 : txtTy_gia.Value;
            }
            // An empty rate becomes 0, which makes the zero test below skip all repricing.
            if (string.IsNullOrEmpty(txtTy_gia.Text.ToString()))
            {
                txtTy_gia.Value = 0;
            }
            try
            {
                if (currActionTask == ActionTask.Delete) return;
                if (IsInEditMode.Value)
                {
                    if (txtTy_gia.Value != null && txtTy_gia.Value != DBNull.Value &&
                        Sys.Data.ToDec(txtTy_gia.Value) != 0)
                    {
                        decimal tien_nt;
                        decimal tien_nt2;
                        decimal gia_nt;
                        decimal gia_nt2;
                        decimal ck_nt;
                        decimal so_luong;
                        decimal ty_gia;

                        tien_nt = tien_nt2 = gia_nt = gia_nt2 = ck_nt = so_luong = ty_gia = 0;
                        ty_gia = txtTy_gia.nValue;

                        // Only the first row's ma_vt is tested. Once that passes, every row is
                        // repriced.
                        if (GrdCt.Records.Count > 0 && !((GrdCt.DataSource as DataView)[0]["ma_vt"] == DBNull.Value))
                        {
                            for (int i = 0; i < GrdCt.Records.Count; i++)
                            {
                                var dr = GrdCt.Records[i] as DataRecord;
                                var drv = dr.DataItem as DataRowView;

                                // The DBNull test reads the bound DataRowView, but the quantity
                                // itself is taken from the grid cell value.
                                so_luong = drv["so_luong"] == DBNull.Value
                                    ? 0
                                    : Convert.ToDecimal(dr.Cells["so_luong"].Value);

                                gia_nt = drv["gia_nt"] == DBNull.Value
                                    ? 0
                                    : Convert.ToDecimal(drv["gia_nt"]);

                                gia_nt2 = drv["gia_nt2"] == DBNull.Value
                                    ? 0
                                    : Convert.ToDecimal(dr.Cells["gia_nt2"].Value);

                                ck_nt = drv["ck_nt"] == DBNull.Value ? 0 : Convert.ToDecimal(dr.Cells["ck_nt"].Value);
                                // A zero product leaves the stored amount unchanged instead of
                                // writing 0, so a line whose price was cleared keeps its old
                                // tien_nt. For example, so_luong 3 * gia_nt 12.5 gives tien_nt
                                // 37.5 at M_ROUND_NT decimals.
                                if (so_luong * gia_nt != 0)
                                    drv["tien_nt"] = SysFunc.Round(so_luong * gia_nt,
                                        StartUpTrans.M_ROUND_NT);

                                if (so_luong * gia_nt2 != 0)
                                    drv["tien_nt2"] = SysFunc.Round(so_luong * gia_nt2,
                                        StartUpTrans.M_ROUND_NT);

                                // tien_nt is read back after the write above, so the rate
                                // conversion uses the freshly rounded foreign amount.
                                tien_nt = drv["tien_nt"] == DBNull.Value ? 0 : Convert.ToDecimal(drv["tien_nt"]);

                                tien_nt2 =
                                    drv["tien_nt2"] == DBNull.Value
                                        ? 0
                                        : Convert.ToDecimal(dr.Cells["tien_nt2"].Value);

                                // For example, rate 25000 * tien_nt 37.5 gives tien 937500,
                                // rounded with M_ROUND.
                                if (ty_gia * tien_nt != 0)
                                    drv["tien"] = SysFunc.Round(ty_gia * tien_nt,
                                        StartUpTrans.M_ROUND);

                                if (ty_gia * tien_nt2 != 0)
                                    drv["tien2"] = SysFunc.Round(ty_gia * tien_nt2,
                                        StartUpTrans.M_ROUND);

                                // Unit prices round with M_ROUND_GIA, while amounts and discounts
                                // round with M_ROUND.
                                if (ty_gia * gia_nt != 0)
                                    drv["gia"] = SysFunc.Round(ty_gia * gia_nt,
                                        StartUpTrans.M_ROUND_GIA);
                                if (ty_gia * gia_nt2 != 0)
                                    drv["gia2"] = SysFunc.Round(ty_gia * gia_nt2,
                                        StartUpTrans.M_ROUND_GIA);
                                if (ty_gia * ck_nt != 0)
                                    drv["ck"] = SysFunc.Round(ty_gia * ck_nt,
                                        StartUpTrans.M_ROUND);
                            }
                            // Refreshes taxes and, through Sum_ALL inside that handler, the master
                            // totals. This happens once after all lines are repriced.
                            ChkTinhThueTruocCK_Click(null, null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        /// <summary>
        /// Resolves the typed account and copies ten_nx and ten_nx2 into the master ten_tk and
        /// ten_tk2, then runs loaddataDu13. Unless manual tax-account editing is checked,
        /// tk_thue_co follows ma_nx. The customer handler also calls this with null arguments.
        /// </summary>
        private void txtMa_nx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode) return;
            txtMa_nx.SearchInit();
            if (txtMa_nx.RowResult != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_tk"] = txtMa_nx.RowResult["ten_nx"].ToString();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_tk2"] = txtMa_nx.RowResult["ten_nx2"].ToString();
            }
            loaddataDu13();
            if (ChkSuaHtThue.IsChecked == false)
            {
                txtTk_thue_co.Text = txtMa_nx.Text.ToString();
            }
        }

        /// <summary>
        /// Acts only in edit mode, when a customer matched and the customer code changed. A null
        /// sender marks a call from code. In that case sua_kh_thue and is_show_vat are not reset,
        /// the customer info dialog is not offered, and UpdateVATInfo receives the null sender.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            try
            {
                if (IsInEditMode.Value)
                {
                    var rowDmqs = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    var drow = txtMa_kh.RowResult;
                    if (drow == null) return;
                    #region Update information fields of Xaml if switching object
                    if (txtMa_kh.IsDataChanged)
                    {
                        //update infomation of VatColumns

                        if (sender != null)
                        {
                            rowDmqs["sua_kh_thue"] = 0;
                            rowDmqs["is_show_vat"] = 0;
                        }

                        // With M_ong_ba equal to "0", ong_ba is always overwritten by the
                        // customer's doi_tac. Any other setting fills it only when it is blank.
                        if (StartUpTrans.M_ong_ba == "0")
                            txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                        else
                        {
                            if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                                txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                        }
                        // An existing ma_nx is kept. It is filled from the customer's tk only when
                        // empty, and the ma_nx handler then runs directly to refresh names and the
                        // tax account.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nx"] =
                            string.IsNullOrEmpty(txtMa_nx.Text.Trim()) ? txtMa_kh.RowResult["tk"].ToString().Trim() : txtMa_nx.Text.Trim();
                        txtMa_nx_PreviewLostFocus(null, null);
                        if (ChkSuaHtThue.IsChecked == false)
                            txtTk_thue_co.Text = txtMa_nx.Text.ToString();


                        #region ma_bp

                        // ma_bp is taken from the customer's ma_nvbh only when it is blank and the
                        // lookup row has that column. The name comes from ten_bp when M_LAN is
                        // "V", otherwise from ten_bp2, and is cleared when the code is not found.
                        if (string.IsNullOrEmpty(rowDmqs["ma_bp"].ToString().Trim()) && drow.Table.Columns.Contains("ma_nvbh")
                        )
                        {
                            txtMa_bp.Text = drow["ma_nvbh"].ToString().Trim();
                            txtMa_bp.SearchInit();
                            if (txtMa_bp.RowResult == null) txtTen_bp.Text = "";
                            else
                                txtTen_bp.Text = StartupBase.M_LAN == "V"
                                    ? txtMa_bp.RowResult["ten_bp"].ToString()
                                    : txtMa_bp.RowResult["ten_bp2"].ToString();
                        }
                        #endregion

                        #region VAT

                        //update Vat infomation Xaml of Master and Detail voucher if substitution voucher object.               
                        UpdateVATInfo(drow, sender);

                        #endregion

                        #region Khong co thông tin khách hàng, tự động hiển thị chức năng nhập mã số thuế.
                        if (sender != null)
                        {
                            // The dialog is shown when any of ma_so_thue, dia_chi or ten_kh is
                            // blank on the customer row.
                            bool isShow = true;
                            if (!string.IsNullOrEmpty(drow["ma_so_thue"].ToString().Trim())
                                && !string.IsNullOrEmpty(drow["dia_chi"].ToString().Trim())
                                && !string.IsNullOrEmpty(drow["ten_kh"].ToString().Trim()))
                            {
                                isShow = false;
                            }
                            if (isShow)
                                ShowFrmKHInfo();
                        }
                        #endregion


                        loaddataDu13();

                    }
                    #endregion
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

        /// <summary>
        /// An empty voucher date is replaced by the current date and time. Once focus has truly
        /// left, an Add, Copy or Edit with M_ngay_lct equal to "0" copies the voucher date into
        /// ngay_lct.
        /// </summary>
        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsEditMode == false) return;
            if (txtNgay_ct.Value == System.DBNull.Value) txtNgay_ct.Value = System.DateTime.Now;
            if (txtNgay_ct.IsFocusWithin == false)
            {
                if (currActionTask == ActionTask.Add || currActionTask == ActionTask.Copy ||
                    currActionTask == ActionTask.Edit)
                    if (StartUpTrans.M_ngay_lct.Equals("0") &&
                        !string.IsNullOrEmpty(txtNgay_ct.Text.ToString())) txtngay_lct.Value = txtNgay_ct.Value;
            }
        }

        /// <summary>
        /// With M_ngay_lct equal to "0" and a voucher date present, ngay_lct is always overwritten.
        /// Otherwise it is filled only when empty.
        /// </summary>
        private void txtngay_lct_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUpTrans.M_ngay_lct.Equals("0") && !string.IsNullOrEmpty(txtNgay_ct.Text.ToString()))
            {
                txtngay_lct.Value = txtNgay_ct.Value;
            }
            else
            {
                if (string.IsNullOrEmpty(txtngay_lct.Text.ToString()))
                {
                    txtngay_lct.Value = txtNgay_ct.Value;
                }
            }
        }

        /// <summary>
        /// Warns with message 1540 when the two dates differ. Only the .Date parts are compared, so
        /// a difference in time alone gives no warning.
        /// </summary>
        private void txtngay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsEditMode == false) return;
            if (txtngay_lct.IsFocusWithin == false)
            {
                if (currActionTask == ActionTask.Edit || currActionTask == ActionTask.Add ||
                    currActionTask == ActionTask.Copy)
                {
                    if (txtNgay_ct.dValue.Date != txtngay_lct.dValue.Date)
                        ExMessageBox.Show(1540, "Ngày lập chứng từ khác với ngày hạch toán!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        #region txtSo_ct - LostFocus - update - new

        /// <summary>
        /// Acts when ma_qs is set and so_ct is blank. It reuses so_cttmp if that number was drawn
        /// for the same ma_qs (compared via ma_qstmp). Otherwise it draws a new number with
        /// GetNewSoct and caches it with its series, so leaving the field again with the same
        /// series reuses it.
        /// </summary>
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
                if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString()))
                {
                    if (string.IsNullOrEmpty(
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim()))
                    {
                        if (!string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim())
                            && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim()
                                .Equals(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"].ToString().Trim()))
                        {
                            txtSo_ct.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"].ToString().Trim();
                        }
                        else
                        {
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                        }
                    }
                    // The invoice template is filled only when ChkThueDauVao is unchecked and the
                    // series matched. mau_hd is used first, and kh_mau_hd when mau_hd is blank.
                    if (ChkThueDauVao.IsChecked == false)
                    {
                        if (txtMa_qs.RowResult != null)
                        {
                            txtkh_mau_hd.Text = txtMa_qs.RowResult["mau_hd"].ToString();
                            if (string.IsNullOrEmpty(txtkh_mau_hd.Text.Trim()))
                            {
                                txtkh_mau_hd.Text = txtMa_qs.RowResult["kh_mau_hd"].ToString();
                            }
                        }
                    }
                    // Runs whether so_ct was generated or typed. When CheckValidSoct returns true
                    // for this series, number and stt_rec, a new number replaces it and is cached
                    // as above.
                    if (CheckValidSoct(StartupBase.SysObj, txtMa_qs.Text, txtSo_ct.Text,
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                    {
                        txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cttmp"] = txtSo_ct.Text;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qstmp"] = txtMa_qs.Text;
                    }
                }
        }

        #endregion

        #region txtSo_ct - GotFocus

        /// <summary>
        /// Trims the number and sets MaxLength from the length of the so_ct column in the field
        /// list of v_PH76. The field list is queried on every focus.
        /// </summary>
        private void txtSo_ct_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            txtSo_ct.Text = txtSo_ct.Text.Trim().ToString();
            DataTable dtColumnName = null;
            dtColumnName = ListFunc.GetSqlTableFieldList("v_PH76");
            txtSo_ct.MaxLength = ListFunc.GetLengthColumn(dtColumnName, "so_ct");
        }

        #endregion

        /// <summary>
        /// Rebuilds the master totals. Rows that are deleted, detached or belong to another stt_rec
        /// are skipped, and so is any row with km_ck other than "0" unless its ma_loai is "90".
        /// Rows with ma_loai "90" are subtracted. For example, tien_nt2 values of 100 and 30 plus a
        /// "90" row of 20 give t_tien_nt2 = 110.
        /// </summary>
        private void Sum_ALL()
        {
            try
            {
                DataRowView drmaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                decimal t_tien_nt;
                decimal t_thue_nt;
                decimal t_ck_nt;
                decimal t_ck;
                decimal t_tien2;
                decimal t_thue;
                decimal t_so_luong;

                t_tien_nt = t_thue_nt = t_ck_nt = t_ck = t_tien2 = t_thue = t_so_luong = 0;
                String filter = "";
                string strSttRec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                foreach (DataRowView drDt in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    if (drDt.Row.RowState == DataRowState.Deleted || drDt.Row.RowState == DataRowState.Detached)
                        continue;
                    if (drDt["stt_rec"].ToString() != strSttRec)
                        continue;
                    string strMaloai = drDt["ma_loai"].ToString().Trim();
                    if (drDt["km_ck"].ToString().Trim() != "0" && strMaloai != "90")
                        continue;

                    t_so_luong += Sys.Data.ToDec(drDt["so_luong"]);
                    t_ck_nt += Sys.Data.ToDec(drDt["ck_nt"]);
                    t_ck += Sys.Data.ToDec(drDt["ck"]);

                    if (strMaloai == "90")
                    {
                        t_tien_nt -= Sys.Data.ToDec(drDt["tien_nt2"]);
                        t_tien2 -= Sys.Data.ToDec(drDt["tien2"]);
                    }
                    else
                    {
                        t_tien_nt += Sys.Data.ToDec(drDt["tien_nt2"]);
                        t_tien2 += Sys.Data.ToDec(drDt["tien2"]);
                    }
                }
                // The local t_tien_nt holds the tien_nt2 sum and goes to t_tien_nt2. The master
                // t_tien_nt is written separately at the end.
                drmaster["t_tien_nt2"] = t_tien_nt;
                drmaster["t_tien2"] = t_tien2;
                drmaster["t_ck_nt"] = t_ck_nt;
                drmaster["t_ck"] = t_ck;

                // Tax is recomputed before t_thue_nt and t_thue are read back, so the payable
                // totals use the fresh tax.
                if (StartUp.M_MUTI_TAX_HDDT != "1")
                    TinhThue();
                else UpdateTongThue();

                decimal.TryParse(drmaster["t_thue_nt"].ToString(), out t_thue_nt);
                decimal.TryParse(drmaster["t_thue"].ToString(), out t_thue);
                // For example, 110 + tax 11 - discount 5 gives t_tt_nt = 116. The base-currency
                // total uses the same formula.
                drmaster["t_tt_nt"] = t_tien_nt + t_thue_nt - t_ck_nt;
                drmaster["t_tt"] = t_tien2 + t_thue - t_ck;

                // The quantity total covers only this voucher's lines, promotional lines included,
                // as where this form zeroes a line's quantity.
                drmaster["t_so_luong"] = Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", "stt_rec= '" + strSttRec + "'"));
                // With M_KM_CK equal to 1, pending detail changes are accepted before summing. The
                // filter then uses the stt_rec of row iRow of table 0 instead of the first
                // default-view row.
                if (StartUp.M_KM_CK == 1)
                {
                    StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                    filter = "stt_rec= '" +
                             StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() +
                             "'";
                }
                else
                {
                    filter = "stt_rec= '" + strSttRec + "'";
                }
                // These sums cover every detail row that matches the filter, with no km_ck or
                // ma_loai exclusion, unlike the tien_nt2 and tien2 totals above.
                drmaster["t_tien_nt"] = Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt)", filter));
                drmaster["t_tien"] = Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien)", filter));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Returns a detached row with the view's schema, where each listed column holds a sum over
        /// the non-deleted rows. Flag 1 adds all rows, 2 skips rows with ma_loai "90", and 3
        /// subtracts them. Any other flag leaves zeros. The columns must be decimal, because of the
        /// cast. For example, flag 3 over 100, 30 and a "90" row of 20 gives 110. No stt_rec filter
        /// applies.
        /// </summary>
        public static DataRow SumEx(DataView datatable, string[] columns, int flag)
        {
            // Clone copies only the schema, and the new row is never added to a table.
            DataRow rowResult = datatable.Table.Clone().NewRow();
            foreach (String col in columns)
                rowResult[col] = 0;

            foreach (DataRowView row in datatable)
            {
                if (row.Row.RowState == DataRowState.Deleted || row.Row.RowState == DataRowState.Detached)
                    continue;
                switch (flag)
                {
                    case 1:
                        foreach (String col in columns)
                            rowResult[col] = (decimal)rowResult[col] + Sys.Data.ToDec(row[col]);
                        break;
                    case 2:
                        if (row["ma_loai"].ToString().Trim() == "90")
                            continue;
                        foreach (String col in columns)
                            rowResult[col] = (decimal)rowResult[col] + Sys.Data.ToDec(row[col]);
                        break;
                    case 3:
                        if (row["ma_loai"].ToString().Trim() == "90")
                        {
                            foreach (String col in columns)
                                rowResult[col] = (decimal)rowResult[col] - Sys.Data.ToDec(row[col]);
                        }
                        else
                        {
                            foreach (String col in columns)
                                rowResult[col] = (decimal)rowResult[col] + Sys.Data.ToDec(row[col]);
                        }
                        break;
                }
            }
            return rowResult;
        }

        /// <summary>
        /// Acts only when IsCheckedCo_km is set. The promo amounts come from km = 1 rows, while the
        /// tax base comes from rows with km_ck "3" or "4". Tax is round(base * thue_suat / 100,
        /// M_ROUND), so a base of 200 at 10 gives 20. For the base currency, the base-currency
        /// amount, tax and total take their foreign-currency values.
        /// </summary>
        private void UpdateKM()
        {
            if (!IsCheckedCo_km.Value) return;

            var drDmqs = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            decimal tienkm_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 1);
            decimal tienkm = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 1);

            decimal tien_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt2", 2);
            decimal tien = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien2", 2);

            decimal thue_suat = Sys.Data.ToDec(drDmqs["thue_suat"]);

            decimal thue_nt = SysFunc.Round(tien_nt * thue_suat / 100, StartUpTrans.M_ROUND);
            decimal thue = SysFunc.Round(tien * thue_suat / 100, StartUpTrans.M_ROUND);

            decimal t_tt_nt = Sys.Data.ToDec(drDmqs["t_tt_nt"]);
            decimal t_tt = Sys.Data.ToDec(drDmqs["t_tt"]);

            if (cbMa_nt.Text == StartupBase.M_MA_NT0)
            {
                tienkm = tienkm_nt;
                thue = thue_nt;
                t_tt = t_tt_nt;
            }
            // The promotional quantity sums so_luong over the same km = 1 rows as the promo
            // amounts.
            drDmqs["t_sl_km"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "so_luong", 1);
            drDmqs["t_tien_km_nt"] = tienkm_nt;
            drDmqs["t_tien_km"] = tienkm;
            drDmqs["t_thue_km_nt"] = thue_nt;
            drDmqs["t_thue_km"] = thue;

            drDmqs["tien_tc_nt"] = tienkm_nt + thue_nt;
            drDmqs["tien_tc"] = tienkm + thue;

            // The totals including promotion are the payable total plus the promo amount plus the
            // promo tax, in each currency.
            drDmqs["t_tt_km_nt"] = t_tt_nt + tienkm_nt + thue_nt;
            drDmqs["t_tt_km"] = t_tt + tienkm + thue;
        }

        /// <summary>
        /// Sums a column over the non-deleted rows of the current stt_rec. km 0 keeps rows with
        /// km_ck "0" or ma_loai "90", km 1 keeps the opposite, and any other value keeps km_ck "3"
        /// or "4". A DBNull km_ck counts as "0". Null values add nothing, and an empty selection
        /// returns 0.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname, int km)
        {
            DataRowView drDmqs = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal result = 0;

            decimal? m = datatable.AsEnumerable()
                .Where(x => x.RowState != DataRowState.Deleted)
                .Where(b =>
                {
                    if (b.Field<string>("stt_rec") != drDmqs["stt_rec"].ToString())
                        return false;
                    string ma_loai = b["ma_loai"].ToString().Trim();
                    string strKm_ck = "0";
                    if (b["km_ck"] != System.DBNull.Value)
                        strKm_ck = b["km_ck"].ToString().Trim();
                    if (km == 0)
                        return strKm_ck == "0" || ma_loai == "90";
                    if (km == 1)
                        return strKm_ck != "0" && ma_loai != "90";
                    return strKm_ck == "3" || strKm_ck == "4";
                })
                .Sum(x => x.Field<decimal?>(columnname));

            if (m.HasValue)
                result = Sys.Data.ToDec(m);

            return result;
        }

        #region lang

        /// <summary>
        /// M_MA_NT gives the master ma_nt when it differs from the base currency, and an empty
        /// string otherwise. M_MA_NT0 gives the base code. Any other code is returned unchanged.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            string result = code;

            switch (code)
            {
                case "M_MA_NT":
                    if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() != StartupBase.M_MA_NT0)
                    {
                        result = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                        break;
                    }
                    result = "";
                    break;

                case "M_MA_NT0":
                    result = StartupBase.M_MA_NT0;
                    break;
            }
            return result;
        }
        #endregion


    }
}

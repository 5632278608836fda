/*
 * Handles field-level checks and derived values for a voucher form whose data lives in
 * StartUpTrans.DsTrans. Tables[0] row 0 is the header and Tables[1] holds the detail lines. Most
 * lost-focus handlers act only while IsInEditMode is true; they copy lookup results (RowResult)
 * from code fields into the header row, the detail rows and the matching name textboxes. The
 * transaction code decides which tabs are shown and how they are numbered. The series handler
 * assigns the voucher number and invoice fields, and currency or rate changes recompute
 * base-currency prices, amounts and header totals from the foreign-currency columns.
 */
using LorlaNor;
using SmVoucherLib;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using static DalnoLio.DataExtensions;
using SmDefine;
using SmReport;
using static JalroTra.Sys;
using static JalroTra.Sql;
using System.Windows.Threading;
using System.Windows.Documents;
using static SmVoucherLib.FormTrans;

namespace Insoctpxd
{
    /// <summary>
    /// Interaction logic for Insoctpxd.xaml
    /// </summary>
    public partial class FrmInsoctpxd : FormTrans
    {
        #region Check Valid
        private void txtma_gd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                txtma_gd.SearchInit();
                if (txtma_gd.RowResult == null || string.IsNullOrEmpty(txtma_gd.Text.Trim())) return;
                // Takes the name from ten_gd when M_LAN is "V" and from ten_gd2 for any other
                // language. Tab visibility is set after SetValueByMa_gd, so it sees any values
                // that call writes.
                txtten_gd.Text = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtma_gd.RowResult["ten_gd"].ToString().Trim() : txtma_gd.RowResult["ten_gd2"].ToString().Trim();
                SetValueByMa_gd();
                setVisibilitytabPHInfo();
            }
        }

        /// <summary>
        /// Tabphieu_info  TabPhieu_info_TT68
        /// </summary>
        public void setVisibilitytabPHInfo()
        {
            // Reads ma_gd from the header row rather than from txtma_gd.
            string ma_gd = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString();
            // Codes "5" and "9" show tabPHInfo, which pushes the later tabs one place down. With
            // M_SD_HDDT "1" the electronic tab is 3 and the note tab is 4; otherwise the note tab
            // is 3. The leading underscore marks the access key.
            if (ma_gd == "5" || ma_gd == "9")
            {
                tabPHInfo.Visibility = Visibility.Visible;

                // The header text is queued at Background priority, so it runs after the current
                // focus handling has finished.
                Dispatcher.BeginInvoke(DispatcherPriority.Background
                    , new System.Action(() =>
                        {
                            if (JalroTra.Sys.Option.M_SD_HDDT.Equals("1"))
                            {
                                tabHDDT.Header = (StartUpTrans.M_LAN.Equals("V")) ? "_3. Px điện tử" : "_3. Electronic issue";
                                tabItemNote.Header = (StartUpTrans.M_LAN.Equals("V")) ? "_4. Ghi chú" : "_4. Note";
                            }
                            else tabItemNote.Header = (StartUpTrans.M_LAN.Equals("V")) ? "_3. Ghi chú" : "_3. Note";
                        }
                    )
                    );


            }
            else
            {
                // Any other code collapses both info tabs, so each later tab number drops by one.
                tabPHInfo.Visibility = Visibility.Collapsed;
                tabPHInfoTT68.Visibility = Visibility.Collapsed;


                Dispatcher.BeginInvoke(DispatcherPriority.Background
                 , new System.Action(() =>
                 {
                     if (JalroTra.Sys.Option.M_SD_HDDT.Equals("1"))
                     {
                         tabHDDT.Header = (StartUpTrans.M_LAN.Equals("V")) ? "_2. Px điện tử" : "_2. Electronic issue";
                         tabItemNote.Header = (StartUpTrans.M_LAN.Equals("V")) ? "_3. Ghi chú" : "_3. Note";
                     }
                     else tabItemNote.Header = (StartUpTrans.M_LAN.Equals("V")) ? "_2. Ghi chú" : "_2. Note";
                 }
                    )
                    );
            }

            // If the selected tab has just been collapsed, selection goes back to the first tab so
            // that no hidden tab stays active.
            var tabitemSelected = (TabItem)TabInfo.SelectedItem;
            if (tabitemSelected != null && tabitemSelected.Visibility != Visibility.Visible)
            {
                TabInfo.SelectedIndex = 0;
            }

            // When M_PX_CHON_DM_NVL is not "1", the button's visibility is left as it was.
            // Otherwise the button is shown only for ma_gd "4".
            if (StartUp.M_PX_CHON_DM_NVL == "1")
            {
                if (ma_gd == "4")
                {
                    btnChonDMNVL.Visibility = Visibility.Visible;
                }
                else
                {
                    btnChonDMNVL.Visibility = Visibility.Collapsed;
                }
            }

        }

        private void txtMa_kho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                // With no lookup row or a blank code, the handler returns and leaves the name and
                // the detail lines unchanged.
                if (txtMa_kho.RowResult == null || string.IsNullOrEmpty(txtMa_kho.Text.Trim())) return;
                txtTen_kho.Text = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtMa_kho.RowResult["ten_kho"].ToString().Trim() : txtMa_kho.RowResult["ten_kho2"].ToString().Trim();

                // Only detail lines whose ma_kho_i is blank receive the header warehouse. Lines
                // that already have a code keep it.
                foreach (DataRowView rowView in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    if (rowView["ma_kho_i"].ToString().Trim() == "")
                    {
                        rowView["ma_kho_i"] = txtMa_kho.Text;
                    }
                }
            }

            // This check runs even outside edit mode. When detail lines exist, the grid gets focus
            // after the current focus change completes.
            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                txtso_luongSP.Dispatcher.BeginInvoke(DispatcherPriority.Background
                    , new System.Action(() =>
                    {
                        GrdCt.Focus();
                    }
                    )
                    );
            }

        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                if (txtMa_kh.RowResult == null) return;
                // The customer fields are refilled only when the code changed, so leaving the
                // field without editing does not overwrite names or the address.
                if (txtMa_kh.IsDataChanged)
                {
                    DataRowView rowView = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    string OldCustomerName = txtMa_kh.RowResult["ten_kh"].ToString().Trim();
                    string OldCustomerName2 = txtMa_kh.RowResult["ten_kh2"].ToString().Trim();
                    txtTen_kh.Text = SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? OldCustomerName : OldCustomerName2;
                    rowView["ten_kh"] = OldCustomerName;
                    rowView["ten_kh2"] = OldCustomerName2;

                    // When M_ong_ba is "0", the contact is always replaced by doi_tac. Otherwise
                    // it is filled only while blank.
                    if (SmVoucherLib.StartUpTrans.M_ong_ba == "0")
                        txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                    else
                        if (string.IsNullOrEmpty(txtOng_ba.Text.Trim())) txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                    rowView["ma_nx"] = txtMa_kh.RowResult["tk"].ToString().Trim();
                    // A customer with no address leaves the field focusable so it can be typed in.
                    // Otherwise the address is copied and txtDia_chi_GotFocus skips the field.
                    if (string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString().Trim()))
                        txtDiaChiFocusable = true;
                    else
                    {
                        rowView["dia_chi"] = txtMa_kh.RowResult["dia_chi"].ToString().Trim();
                        txtDiaChiFocusable = false;
                    }
                }
            }
        }
        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!txtDiaChiFocusable)
            {
                // A simulated Tab key press moves focus on past the address field.
                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, System.Windows.Input.Key.Tab);
            }
        }

        private void txtNgay_ct_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty voucher date defaults to the current date and time.
            if (txtNgay_ct.Value == DBNull.Value) txtNgay_ct.Value = DateTime.Now;
            if (!txtNgay_ct.IsFocusWithin && IsInEditMode.Value)
            {
                // When M_ngay_lct is "0", the issue date always follows the posting date.
                // Otherwise it is copied only when it is empty.
                if (SmVoucherLib.StartUpTrans.M_ngay_lct.Equals("0") || string.IsNullOrEmpty(txtNgay_lct.Text)) txtNgay_lct.Value = txtNgay_ct.Value;
            }
        }
        private void txtNgay_lct_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!txtNgay_lct.IsFocusWithin && IsInEditMode.Value && txtNgay_lct.IsValueValid)
            {
                // Both values are compared as strings, so any difference in text, including the
                // time part, raises message 1045.
                if ((txtNgay_lct.Value == null || txtNgay_lct.Value.ToString() == "")
                    || txtNgay_ct.Value.ToString() != txtNgay_lct.Value.ToString())
                {
                    ExMessageBox.Show(1045, "Ngày lập chứng từ khác với ngày hạch toán!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }


        private object GetSd_hddt_yn(object is_hddt)
        {
            if (is_hddt == null) return 0;
            else if (is_hddt.ToString().Trim() == "1") return 1;
            else return 0;
        }
        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The header row and the lookup row are read before the edit-mode check.
            DataRowView rowView = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRow infoRow = txtMa_qs.RowResult;
            if (!IsInEditMode.Value) return;

            // Invoice fields are touched only while tinh_trang_hddt is "0". For any other status,
            // the handler returns before anything is written.
            if (rowView["tinh_trang_hddt"].ToString().Trim() != "0") return;
            if (infoRow == null) return;
            rowView["sd_hddt_yn"] = GetSd_hddt_yn(infoRow["is_hddt"]);
            // For a non-electronic series, ty_gia_hd is reset to 0, but only if the table has that
            // column.
            if (rowView["sd_hddt_yn"].ToString().Trim() == "0" && rowView.DataView.Table.Columns.Contains("ty_gia_hd")) rowView["ty_gia_hd"] = 0;
            qs_hddt = 0;
            // qs_hddt stays 0 when is_hddt is not numeric text.
            Int32.TryParse(infoRow["is_hddt"].ToString(), out qs_hddt);
            LoadCtGridField();
            if (IsInEditMode.Value
                && !(e.NewFocus != null && e.NewFocus.GetType().Equals(typeof(JalroTra.ToolBarButton)))) // if newFocus is toolbar button instead of mis Save before
                if (!string.IsNullOrEmpty(rowView["ma_qs"].ToString()))
                {
                    rowView["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                    rowView["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                    rowView["sd_hddt_yn"] = GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]);

                    {
                        // A new number is drawn when none is cached in so_cttmp or when ma_qs
                        // differs from the cached ma_qstmp. Otherwise the cached number is reused,
                        // so passing through the field again keeps the same number.
                        if (string.IsNullOrEmpty(rowView["so_cttmp"].ToString().Trim())
                                || !rowView["ma_qs"].ToString().Trim().Equals(rowView["ma_qstmp"].ToString().Trim()))
                        {
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            rowView["so_cttmp"] = txtSo_ct.Text;
                            rowView["ma_qstmp"] = txtMa_qs.Text;
                        }
                        else txtSo_ct.Text = rowView["so_cttmp"].ToString().Trim();

                        
                        if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                        {
                            rowView["mau_hddt"] = txtMa_qs.RowResult["mau_hd"].ToString();
                            rowView["so_seri_hddt"] = txtMa_qs.RowResult["so_seri"].ToString();
                            // Left-pads so_ct with spaces to the database length of so_ct. For a
                            // length of 12, "123" becomes nine spaces followed by "123".
                            rowView["so_ct_hddt"] = rowView["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                        }
                        else
                        {
                            rowView["mau_hddt"] = string.Empty;
                            rowView["so_seri_hddt"] = string.Empty;
                            rowView["so_ct_hddt"] = string.Empty;
                        }

                        // Kiem tra so_ct vua lay ra ton tai
                        if (CheckValidSoct(StartupBase.SysObj, txtMa_qs.Text, txtSo_ct.Text, rowView["stt_rec"].ToString()))
                        {
                            // A clash gives a fresh number, and the cache is updated so the next
                            // pass reuses the fresh number.
                            txtSo_ct.Text = GetNewSoct(StartupBase.SysObj, txtMa_qs.Text);
                            rowView["so_cttmp"] = txtSo_ct.Text;
                            rowView["ma_qstmp"] = txtMa_qs.Text;
                        }

                        // Only non-empty series values are copied, so blanks in the series do not
                        // erase values already on the voucher.
                        if (!string.IsNullOrEmpty(infoRow["so_lien_hd"].ToString())) rowView["so_lien_hd"] = infoRow["so_lien_hd"];
                        if (!string.IsNullOrEmpty(infoRow["ten_lien1"].ToString())) rowView["ten_lien1"] = infoRow["ten_lien1"].ToString();
                        if (!string.IsNullOrEmpty(infoRow["ten_lien2"].ToString())) rowView["ten_lien2"] = infoRow["ten_lien2"].ToString();
                        if (!string.IsNullOrEmpty(infoRow["ten_lien3"].ToString())) rowView["ten_lien3"] = infoRow["ten_lien3"].ToString();
                        if (!string.IsNullOrEmpty(infoRow["ten_lien4"].ToString())) rowView["ten_lien4"] = infoRow["ten_lien4"].ToString();
                        if (!string.IsNullOrEmpty(infoRow["ten_lien5"].ToString())) rowView["ten_lien5"] = infoRow["ten_lien5"].ToString();
                        if (!string.IsNullOrEmpty(infoRow["ten_lien6"].ToString())) rowView["ten_lien6"] = infoRow["ten_lien6"].ToString();
                        if (!string.IsNullOrEmpty(infoRow["ten_lien7"].ToString())) rowView["ten_lien7"] = infoRow["ten_lien7"].ToString();
                        if (!string.IsNullOrEmpty(infoRow["ten_lien8"].ToString())) rowView["ten_lien8"] = infoRow["ten_lien8"].ToString();
                        if (!string.IsNullOrEmpty(infoRow["ten_lien9"].ToString())) rowView["ten_lien9"] = infoRow["ten_lien9"].ToString();
                    }

                    // These four copies sit outside the numbering block but still require a
                    // non-empty ma_qs.
                    if (!string.IsNullOrEmpty(infoRow["ten_dn_in"].ToString())) rowView["ten_dn_in"] = infoRow["ten_dn_in"].ToString();
                    if (!string.IsNullOrEmpty(infoRow["mst_dn_in"].ToString())) rowView["mst_dn_in"] = infoRow["mst_dn_in"].ToString();
                    if (!string.IsNullOrEmpty(infoRow["mau_hd"].ToString())) rowView["mau_hd"] = infoRow["mau_hd"].ToString();
                    if (!string.IsNullOrEmpty(infoRow["ma_file"].ToString())) rowView["ma_file"] = infoRow["ma_file"].ToString();
                }

            // Read-only state is reapplied on every path that gets past the early returns,
            // including focus moves to a toolbar button.
            SetReadOnlyByMa_gd();
        }
        #endregion

        #region Currency
        private void binding_ma_nt1(string ma_nt_ph)
        {
            // Voucher_Ma_nt1 is true when the base currency is VND and M_RELEASED_FC is "1". It is
            // also true when the base is not VND, the option is "1" and the voucher currency is
            // VND. For example, base USD with a VND voucher gives true, but base USD with EUR
            // gives false.
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (SmVoucherLib.StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")) Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
            else
            {
                if (SmVoucherLib.StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")) Voucher_Ma_nt1.Value = true;
                else if (!SmVoucherLib.StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && ma_nt_ph.Equals("VND")) Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
        }

        private void txtMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Nothing runs until Voucher_Ma_nt0 exists.
            if (Voucher_Ma_nt0 == null) return;

            if (txtMa_nt.IsDataChanged)
            {
                IsVisibilityFieldsXamDataGrid(txtMa_nt.Text.Trim());

                if (txtMa_nt.RowResult != null)
                {
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = txtMa_nt.RowResult["loai_tg"];
                    // The base currency gets a rate of 1 in both the textbox and the row. Any
                    // other currency takes StartUp.GetRates for the voucher date, without the time
                    // part.
                    if (txtMa_nt.Text.Trim().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0.Trim()))
                    {
                        txtTy_gia.Value = 1;
                        SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                    }
                    else
                        txtTy_gia.Value = StartUp.GetRates(txtMa_nt.Text.Trim(),Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
                binding_ma_nt1(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                // ty_gia_hd is cleared, then the recompute is forced with IsMa_ntChanged true, so
                // amounts are refreshed whatever sua_tien holds.
                SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = DBNull.Value;
                Ty_gia_ValueChanged(true);
            }

        }

        private void txtTy_gia_LostFocus(object sender, RoutedEventArgs e)
        {
            setTy_gia_hd(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());

            // An empty rate becomes 0 before the comparison. An unchanged rate skips the
            // recompute.
            if (txtTy_gia.Value == DBNull.Value) txtTy_gia.Value = 0;
            if (txtTy_gia.OldValue == Convert.ToDecimal(txtTy_gia.Value))
                return;

            Ty_gia_ValueChanged(false);
        }
        private void Ty_gia_ValueChanged(bool IsMa_ntChanged)
        {
            // No amounts are recomputed while saving or viewing.
            if (currActionTask == ActionTask.Save || currActionTask == ActionTask.View) return;


            Ty_Gia_ValueChange.Value = txtTy_gia.OldValue != Convert.ToDecimal(txtTy_gia.Value);

            // The rate is read from the header row, not the textbox, and a zero rate skips all
            // updates. A nonzero sua_tien keeps the existing amounts unless the currency itself
            // changed.
            var ty_gia = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToDec();
            var sua_tien = ParseInt(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"], 0);
            if (ty_gia != 0)
            {
                if (sua_tien == 0 | IsMa_ntChanged)
                {
                    UpdateTotal();
                    // The header totals are the sums of the detail tien and tien2 columns after
                    // UpdateTotal has rewritten them.
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien"] = SumFunction(SmVoucherLib.StartUpTrans.DsTrans.Tables[1], "tien", 0);
                    SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien2"] = SumFunction(SmVoucherLib.StartUpTrans.DsTrans.Tables[1], "tien2", 0);
                }
            }
        }
        private void UpdateTotal()
        {
            // Holds pairs of base and foreign columns, with the base column first. Each base value
            // is derived from its foreign partner.
            var arrColumn = new string[]
                {
                    "gia2"
                    , "gia_nt2"
                    , "tien2"
                    , "tien_nt2"
                    , "gia"
                    , "gia_nt"
                    , "tien"
                    , "tien_nt"
                };
            decimal tygia = txtTy_gia.nValue;
            foreach (DataRowView rowView in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                // i takes the values 0, 2, 4 and 6. When i % 4 is 0 (gia2 and gia), prices round
                // with M_ROUND_GIA; tien2 and tien round with M_ROUND. For example, gia_nt2 12.5
                // at rate 23000 gives gia2 287500, rounded with M_ROUND_GIA.
                for (int i = 0; i + 1 < arrColumn.Length; i += 2)
                {
                    var currency = rowView[arrColumn[i + 1]].ToDec();
                    var tmp = LorlaNor.SysFunc.Round(
                        currency * tygia,
                        ((i % 4) == 0 ? StartUpTrans.M_ROUND_GIA : StartUpTrans.M_ROUND));
                    // A zero result leaves the base value untouched instead of clearing it.
                    if (tmp != 0)
                        rowView[arrColumn[i]] = tmp;
                }
            }
        }
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            // When Voucher_Ma_nt0 is true, the rate is skipped. Continue tab navigation lets the
            // simulated Tab leave group GrNT instead of cycling inside it.
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT, KeyboardNavigationMode.Continue);
                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, System.Windows.Input.Key.Tab);
            }
        }
        #endregion

        #region Functions
        //  syvario doi gia tri thanh int, tra ve 0 neu obj
        public int ParseInt(object obj, int defaultvalue)
        {
            // A null obj parses defaultvalue's own text, so the default is returned. Non-numeric
            // text returns 0, because TryParse sets its out value to 0 on failure.
            int result = defaultvalue;
            Int32.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out result);
            return result;
        }
        #endregion
    }

}

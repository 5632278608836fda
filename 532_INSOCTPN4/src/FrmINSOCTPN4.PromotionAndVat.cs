/*
 * Handles part of a voucher form whose state lives in StartUp.DsTrans: Tables[0] holds the header,
 * reached through DefaultView[0] or Rows[iRow], and Tables[1] holds the detail lines. For
 * foreign-currency vouchers it rebalances local-currency amounts after exchange-rate rounding. It
 * also handles several things on the form: lookup and checkbox events, posting through a stored
 * procedure, and links to allocated invoices. On detail lines it switches accounts and discount
 * fields by the km_ck type. For the buyer, it keeps three groups of header columns in step:
 * catalogue copies (*_dmkh), tax-invoice fields (ten_kh_thue, dia_chi, ma_so_thue…) and displayed
 * fields (*_ph). UpdateVATInfo fills the catalogue group, and CopyVATInfoInPh or
 * DisplayVATInfoInPh then push values into the displayed group.
 */
using System;
using System.Windows.Controls;
using SmVcLib4;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using DalnoLio;
using System.Data;
using Arttpb;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Media;
using Infragistics.Windows.Controls;
using System.Data.SqlTypes;
using LorlaNor;

namespace INSOCTPN4
{
    public partial class FrmINSOCTPN4 : FormTrans
    {
        /// <summary>
        /// Makes the local-currency header total equal the foreign total times the rate, then
        /// pushes the whole rounding gap onto one detail line so the lines add up to it. For
        /// example, if the header becomes 2346 and the filtered lines' tien2 sum to 2345, the first
        /// line with nonzero tien_nt2 gains 1. Vouchers in the base currency need no rebalance and
        /// return at once.
        /// </summary>
        public void CanBangTien()
        {
            if (cbMa_nt.Text == StartupBase.M_MA_NT0) return;
            decimal t_tien_nt2 = 0,
            t_tien2 = 0,
            ctu_tien_nt2 = 0,
            ctu_tien2 = 0,
            ty_gia = 1;
            // Marks all current rows unchanged; the matching calls at the end do the same, so the
            // rebalance leaves no pending row changes in either table.
            StartUp.DsTrans.Tables[0].AcceptChanges();
            StartUp.DsTrans.Tables[1].AcceptChanges();
            // With M_KM_CK set, only km_ck = 0 lines of the current voucher are summed and
            // adjusted, so promotion lines never absorb the gap. Otherwise the view keeps whatever
            // filter it already had.
            if (StartUp.M_KM_CK == 1)
                StartUp.DsTrans.Tables[1].DefaultView.RowFilter = "km_ck = 0 AND stt_rec = '" + StartUp.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            decimal.TryParse(StartUp.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"].ToString(), out t_tien_nt2);
            decimal.TryParse(StartUp.DsTrans.Tables[0].DefaultView[0]["t_tien2"].ToString(), out t_tien2);
            // Compute reuses the view's RowFilter text as its filter expression, so the sums cover
            // exactly the rows the loop below walks; an empty filter sums every row.
            decimal.TryParse(StartUp.DsTrans.Tables[1].Compute("sum(tien_nt2)", StartUp.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out ctu_tien_nt2);
            decimal.TryParse(StartUp.DsTrans.Tables[1].Compute("sum(tien2)", StartUp.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), out ctu_tien2);
            // TryParse writes 0 on failure, so an unreadable rate replaces the initial 1 and the
            // header total becomes 0.
            decimal.TryParse(StartUp.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
            StartUp.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = SysFunc.Round(t_tien_nt2 * ty_gia, StartUp.M_ROUND);
            // Only the first line with a nonzero foreign amount takes the difference; the break
            // stops after that single adjustment.
            for (int i = 0; i < StartUp.DsTrans.Tables[1].DefaultView.Count; i++)
                if (StartUp.DsTrans.Tables[1].DefaultView[i]["tien_nt2"].ToDec() != 0)
                {
                    StartUp.DsTrans.Tables[1].DefaultView[i]["tien2"] = SysFunc.Round(StartUp.DsTrans.Tables[1].DefaultView[i]["tien2"].ToDec() +
                        (StartUp.DsTrans.Tables[0].DefaultView[0]["t_tien2"].ToDec() - ctu_tien2), StartUp.M_ROUND);
                    break;
                }
            Sum_ALL();
            // Restores the view to every line of the current voucher, promotion lines included.
            if (StartUp.M_KM_CK == 1)
                StartUp.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUp.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUp.DsTrans.Tables[0].AcceptChanges();
            StartUp.DsTrans.Tables[1].AcceptChanges();
        }
        /// <summary>
        /// In edit mode, copies the chosen tax debit account's tk_cn flag into the header. An empty
        /// box or a missing lookup row leaves the earlier flag in place.
        /// </summary>
        private void txtTk_thue_no_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                if (txtTk_thue_no.RowResult == null || txtTk_thue_no.Text.Trim() == String.Empty)
                    return;

                StartUp.DsTrans.Tables[0].DefaultView[0]["tk_thue_no_cn"] = txtTk_thue_no.RowResult["tk_cn"];

            }
        }

        /// <summary>
        /// When the tax account's tk_cn flag is "0", focus skips this customer box and moves to the
        /// Save button.
        /// </summary>
        private void txtMa_kh2_GotFocus(object sender, RoutedEventArgs e)
        {
            if (StartUp.DsTrans.Tables[0].DefaultView[0]["tk_thue_no_cn"].ToString() == "0")
            {
                ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
            }
        }
        /// <summary>
        /// Clears both department names when the lookup found no row, so stale names are not kept
        /// for an invalid code.
        /// </summary>
        private void txtMa_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode)
                return;
            if (IsInEditMode.Value)
            {
                // Hien thi ten bo phan
                if (txtMa_bp.RowResult != null)
                {
                    StartUp.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = txtMa_bp.RowResult["ten_bp"].ToString();
                    StartUp.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = txtMa_bp.RowResult["ten_bp2"].ToString();
                }
                else
                {
                    StartUp.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = "";
                    StartUp.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = "";
                }
            }
        }
        /// <summary>
        /// One value per thread; while it is null, Post falls back to the stt_rec of the header
        /// being shown.
        /// </summary>
        [ThreadStatic]
        private static string postStt_rec;
        /// <summary>
        /// Wraps the database post between VoucherAction.Posting and Posted. The procedure name
        /// comes from the third Post_store entry when the array has more than two entries;
        /// otherwise the default procedure is used.
        /// </summary>
        private void Post()
        {
            VoucherAction.Posting();

            string _Command = "exec [dbo].{0} @stt_rec";
            if (StartUp.Post_store != null && StartUp.Post_store.Length >2)
                _Command = string.Format(_Command, StartUp.Post_store[2]);
            else
                _Command = string.Format(_Command, "[SOCTPNF-Post]");
            SqlCommand cm = new SqlCommand(_Command);

            cm.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = postStt_rec ?? StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            Sql.ExcuteNonQuery(cm);

            VoucherAction.Posted();
        }
        /// <summary>
        /// Opens invoice allocation for the current voucher. This is refused while editing, and
        /// also unless the header status is "2".
        /// </summary>
        private void btnSoHD_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditMode)
            {
                ExMessageBox.Show(960, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (!StartUp.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
            {
                ExMessageBox.Show(965, "Phải ghi vào sổ cái rồi mới phân bổ cho hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            DataRow r = StartUp.DsTrans.Tables[0].Rows[iRow];

            DateTime ngay_ct = Convert.ToDateTime(r["ngay_ct"]);
            string ma_dvcs = r["ma_dvcs"].ToString();
            string ma_nt = r["ma_nt"].ToString();
            string ma_kh = r["ma_kh"].ToString();
            string ma_nx = r["ma_nx"].ToString();
            string stt_rec = r["stt_rec"].ToString();

            // Passes the voucher's key, unit, customer, type code, currency and date to the
            // allocation screen.
            Arttpb.StartUp.Pb_tt(LocPhanbo.Create(stt_rec, ma_dvcs, ma_kh, ma_nx, ma_nt, ngay_ct));
            // Queued at background priority so the allocated document numbers are read back after
            // the allocation call and pending UI work have run.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lblSo_ct_tt.Text = Ttpb.GetSo_ct_pb(stt_rec, StartUp.DmctInfo["m_phdbf"].ToString().Trim(), "so_ct_tt");
            }), System.Windows.Threading.DispatcherPriority.Background);
        }
        /// <summary>
        /// In edit mode, Ctrl+Up and Ctrl+Down move the active grid record. Modifiers must equal
        /// Control exactly, so Ctrl+Shift+Up does nothing.
        /// </summary>
        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.Up: // Phím mũi tên hướng lên
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp((DataRecord)GrdCt.ActiveRecord);
                    break;

                case Key.Down: // Phím mũi tên hướng xuống
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown((DataRecord)GrdCt.ActiveRecord);
                    break;
            }
        }
        /// <summary>
        /// Rebuilds the comma-separated document numbers as clickable blue underlined blocks, and
        /// only when DrillDownType is "1". Clearing tbltt forces TableTT to re-query on the next
        /// click.
        /// </summary>
        private void lblSo_ct_tt_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (pnlSo_ct_tt == null) return;
            if (LorlaNor.BrowseHelper.DrillDownType != "1") return;
            pnlSo_ct_tt.Children.Clear();
            tbltt = null;
            var tb = (sender as TextBox);
            if (tb.Text.Trim() == "") return;
            var arrSct = tb.Text.Trim().Split(',');
            for (int i = 0; i < arrSct.Length; i++)
            {
                string temp = arrSct[i].Trim();
                if (temp == "") continue;
                // Every item except the last by index keeps its comma; "A, B" becomes blocks "A,"
                // and "B". Blank items are skipped, so with a trailing blank the previous block
                // still ends in a comma.
                if (i < arrSct.Length - 1) temp += ",";
                TextBlock t = new TextBlock();
                t.Text = temp;
                t.Foreground = Brushes.Blue;
                t.Margin = new Thickness(0, 0, 5, 0);
                t.Cursor = Cursors.Hand;
                t.TextDecorations = TextDecorations.Underline;
                pnlSo_ct_tt.Children.Add(t);
            }
        }
        /// <summary>
        /// Lazily loads, and caches in tbltt, the documents linked to this voucher. It self-joins
        /// cttt20 to get each row whose stt_rec equals a stt_rec_tt of the current voucher's rows.
        /// </summary>
        DataTable TableTT
        {
            get
            {
                if (tbltt != null) return tbltt;
                string sql = "SELECT b.stt_rec, b.ma_ct, b.so_ct " +
                "FROM cttt20 a JOIN cttt20 b ON a.stt_rec_tt = b.stt_rec " +
                "WHERE a.stt_rec = @stt_rec";
                SqlCommand cm = new SqlCommand(sql);
                cm.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUp.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();

                tbltt = Sql.ExcuteReader(cm).Tables[0];
                return tbltt;
            }
        }
        /// <summary>
        /// Finds the clicked document by its number, with commas trimmed, and opens that voucher.
        /// Unknown numbers are ignored, and when numbers repeat the first match wins.
        /// </summary>
        private void pnlSo_ct_tt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var bl = e.Source as TextBlock;
            if (bl == null) return;
            var sct = bl.Text.Trim(',');
            var r = TableTT.Rows.Cast<DataRow>().FirstOrDefault(x => x["so_ct"].ToString().Trim() == sct);
            if (r == null) return;
            string ma_ct = r["ma_ct"].ToString();
            string stt_rec = r["stt_rec"].ToString();
            LorlaNor.SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
        }

        private void ChkCo_km_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
        }
        /// <summary>
        /// Unchecking in edit mode resets km_ck to 0 on every grid record. Each change goes through
        /// the cell editor's StartEditMode/EndEditMode so the grid commits it as a normal edit.
        /// Records whose cell has no presenter are left untouched.
        /// </summary>
        private void ChkCo_km_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
            if (!IsEditMode) return;
            foreach (Record rec in GrdCt.Records)
            {
                if (rec is DataRecord)
                {
                    DataRecord drec = (DataRecord)rec;
                    CellValuePresenter ptr = CellValuePresenter.FromCell(drec.Cells["km_ck"]);
                    if (ptr != null)
                    {
                        if (((ValuePresenter)ptr).Editor.StartEditMode())
                        {
                            if (drec.Cells["km_ck"].Value.ToString().Trim() != "0")
                                drec.Cells["km_ck"].Value = 0;
                            ((ValuePresenter)ptr).Editor.EndEditMode(true, (false));
                        }
                    }
                }
            }
        }

        private void ChkCo_km_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
        }

        /// <summary>
        /// Sets the line's accounts from its km_ck type, treating a blank km_ck as "0" and leaving
        /// other values as they are. For "0" the catalogue tk_tl and tk_gv are restored and tk_km_i
        /// is cleared. Types "1" and "3" take tk_gv from tk_km_dmvt, while "2" and "4" keep the
        /// catalogue tk_gv. For type "3", tk_km_i comes from tk_km_dmvt; for "4", it comes from
        /// tk_gv_dmvt.
        /// </summary>
        private void UpdatePromotionInfo(DataRowView r)
        {
            if (!IsInEditMode.Value) return;
            if (r == null) return;
            string km_ck = r["km_ck"].ToString().Trim();
            if (km_ck == "") km_ck = "0";
            string tk_tl_dmvt = r["tk_tl_dmvt"].ToString().Trim();
            string tk_gv_dmvt = r["tk_gv_dmvt"].ToString().Trim();
            string tk_km_dmvt = r["tk_km_dmvt"].ToString().Trim();
            string tk_ck_dmvt = r["tk_ck_dmvt"].ToString().Trim();
            // BeginEdit/EndEdit group these writes with the discount reset in UpdateCkInfo into
            // one row edit.
            r.BeginEdit();
            switch (km_ck)
            {
                case "0":
                    if (tk_tl_dmvt != "") r["tk_tl"] = tk_tl_dmvt;
                    if (tk_gv_dmvt != "") r["tk_gv"] = tk_gv_dmvt;
                    r["tk_km_i"] = "";
                    break;
                case "1":
                    r["tk_tl"] = "";
                    r["tk_gv"] = tk_km_dmvt;
                    r["tk_km_i"] = "";
                    break;
                case "2":
                    r["tk_tl"] = "";
                    if (tk_gv_dmvt != "") r["tk_gv"] = tk_gv_dmvt;
                    r["tk_km_i"] = "";
                    break;
                case "3":
                    r["tk_tl"] = "";
                    r["tk_gv"] = tk_km_dmvt;
                    if (tk_km_dmvt != "") r["tk_km_i"] = tk_km_dmvt;
                    break;
                case "4":
                    r["tk_tl"] = "";
                    if (tk_gv_dmvt != "") r["tk_gv"] = tk_gv_dmvt;
                    if (tk_gv_dmvt != "") r["tk_km_i"] = tk_gv_dmvt;
                    break;
                default:
                    break;
            }
            UpdateCkInfo(r);
            r.EndEdit();
        }

        /// <summary>
        /// Returns true only for km_ck "3" and "4"; every other value, blank included, gives false.
        /// </summary>
        bool IsHtKm(string km_ck)
        {
            switch (km_ck)
            {
                case "0":
                case "1":
                case "2":
                    return false;
                case "3":
                case "4":
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Returns true only for km_ck "0"; a blank value gives false here, unlike
        /// UpdatePromotionInfo, which maps blank to "0".
        /// </summary>
        bool IsHtDt(string km_ck)
        {
            switch (km_ck)
            {
                case "0":
                    return true;
                case "1":
                case "2":
                case "3":
                case "4":
                    return false;
                default:
                    return false;
            }
        }
        /// <summary>
        /// checkBefore records the new checkbox state; the line accounts are refreshed only in edit
        /// mode.
        /// </summary>
        private void ChkCo_ck_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            checkBefore = ChkCo_ck.IsChecked.Value;
            if (!IsEditMode) return;
            UpdateAllTk_ck();
        }
        private void ChkCo_ck_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            checkBefore = ChkCo_ck.IsChecked.Value;
            if (!IsEditMode) return;
            UpdateAllTk_ck();
        }
        private void ChkCo_ck_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
        }
        /// <summary>
        /// When discounts are on, each line with a blank tk_ck and a nonzero tl_ck gets the
        /// catalogue discount account. The cast assumes tl_ck holds a decimal. When discounts are
        /// off, every line's discount rate, amounts and account are cleared. The header totals are
        /// zeroed too, and the pre-discount tax handler then runs again.
        /// </summary>
        private void UpdateAllTk_ck()
        {
            if (!IsInEditMode.Value) return;
            if (IsCheckedCo_ck.Value)
            {
                foreach (DataRowView _r in StartUp.DsTrans.Tables[1].DefaultView)
                {
                    if (_r["tk_ck"].ToString().Trim() == "" && _r["tl_ck"] != DBNull.Value && (decimal)_r["tl_ck"] != 0)
                        _r["tk_ck"] = _r["tk_ck_dmvt"];
                }
            }
            else
            {
                foreach (DataRowView _r in StartUp.DsTrans.Tables[1].DefaultView)
                {
                    _r["tk_ck"] = "";
                    _r["tl_ck"] = 0;
                    _r["ck_nt"] = 0;
                    _r["ck"] = 0;
                }
                StartUp.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = 0;
                StartUp.DsTrans.Tables[0].Rows[iRow]["t_ck"] = 0;
                ChkTinhThueTruocCK_Click(null, null);
            }
        }

        /// <summary>
        /// Promotion types "1" to "4" carry no discount, so their rate, amounts and account are
        /// cleared. Type "0", blank and unknown values keep their discount.
        /// </summary>
        void UpdateCkInfo(DataRowView r)
        {
            if (r == null) return;
            string km_ck = r["km_ck"].ToString().Trim();
            if (km_ck == "") km_ck = "0";
            switch (km_ck)
            {
                case "0":
                    return;
                case "1":
                case "2":
                case "3":
                case "4":
                    break;
                default:
                    return;
            }
            r["tl_ck"] = 0;
            r["ck_nt"] = 0;
            r["ck"] = 0;
            r["tk_ck"] = "";
        }
        /// <summary>
        /// Drops any manual buyer override and clears the tax-invoice fields. It then shows the
        /// catalogue values in the *_ph fields; e_mail_hddt alone is refilled from the catalogue.
        /// </summary>
        void CopyVATInfoInPh()
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            r["sua_kh_thue"] = 0;
            r["khong_post_thue"] = 0;
            r["ten_kh_thue"] = "";
            r["dia_chi"] = "";
            r["ma_so_thue"] = "";
            r["ten_kh"] = r["ten_kh_dmkh"];
            r["ten_kh2"] = r["ten_kh2_dmkh"];
            r["dia_chi_ph"] = r["dia_chi_dmkh"];
            r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
            r["so_cmnd_ph"] = r["so_cmnd_dmkh"];
            r["so_hc_ph"] = r["so_hc_dmkh"];
            r["ma_dv_mua_ph"] = r["ma_dv_mua_dmkh"];
            r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
            r["e_mail_hddt"] = r["e_mail_hddt_dmkh"].ToString();
        }
        /// <summary>
        /// Stores the selected customer's catalogue data in the *_dmkh columns, trimmed. The e-mail
        /// is copied only when the customer table has that column. A non-null sender also pushes
        /// the data to the displayed fields; a null sender refreshes only the catalogue copies.
        /// </summary>
        void UpdateVATInfo(DataRow kh, object sender)
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            r["ten_kh_dmkh"] = kh["ten_kh"].ToString().Trim();
            r["ten_kh2_dmkh"] = kh["ten_kh2"].ToString().Trim();
            r["dia_chi_dmkh"] = kh["dia_chi"].ToString().Trim();
            r["ma_so_thue_dmkh"] = kh["ma_so_thue"].ToString().Trim();
            r["so_cmnd_dmkh"] = kh["so_cmnd"].ToString().Trim();
            r["so_hc_dmkh"] = kh["so_hc"].ToString().Trim();
            r["ma_dv_mua_dmkh"] = kh["ma_dv_mua"].ToString().Trim();
            if (kh.Table.Columns.Contains("e_mail_hddt"))
                r["e_mail_hddt_dmkh"] = kh["e_mail_hddt"].ToString().Trim();
            if (sender != null) CopyVATInfoInPh();
        }
        /// <summary>
        /// Fills only blank tax name, address, tax code and e-mail from the catalogue copies;
        /// filled values and the ID, passport and buyer-unit fields are kept.
        /// </summary>
        void UpdateVAT2Post()
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            if (r["ten_kh_thue"].ToString().Trim() == "")
                r["ten_kh_thue"] = r["ten_kh_dmkh"].ToString();
            if (r["dia_chi"].ToString().Trim() == "")
                r["dia_chi"] = r["dia_chi_dmkh"].ToString();
            if (r["ma_so_thue"].ToString().Trim() == "")
                r["ma_so_thue"] = r["ma_so_thue_dmkh"].ToString();
            if (r["e_mail_hddt"].ToString().Trim() == "")
                r["e_mail_hddt"] = r["e_mail_hddt_dmkh"].ToString();
        }
        
        /// <summary>
        /// Returns true at once, without the dialog, when the catalogue tax code is blank and
        /// is_show_vat is "1". Otherwise it shows the buyer dialog and returns its IsAllowSave.
        /// </summary>
        private bool ShowFrmKHInfo()
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            if (r["ma_so_thue_dmkh"].ToString().Trim() == "" && r["is_show_vat"].ToString().Trim() == "1")
                return true;

            FrmKHInfo frm = null;
            frm = new FrmKHInfo();
            frm.ShowDialog();
            if (frm.IsAllowSave==false) return frm.IsAllowSave;
            string mst = r["ma_so_thue"].ToString().Trim();
            if (frm.IsAllowSave == false && mst != "" && !LorlaNor.SysFunc.CheckSumMaSoThue(mst))
            {
                if (!StartUp.M_MST_CHECK.Equals("1"))
                {
                    ExMessageBox.Show(710, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtMaSoThue.Focus();
                    return false;
                }
                else
                    ExMessageBox.Show(705, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // The variable holds the buyer name in the current language ("V" uses ten_kh). When
            // that name is blank, the customer lookup runs again and its lost-focus handler
            // reloads the customer data.
            String ma_kh = r[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString().Trim();
            if (ma_kh == "")
            {
                txtMa_kh.SearchInit();
                txtMa_kh_PreviewLostFocus(this.txtMa_kh, null);
            }
            // Check nhận hddt
            if (frm.txtnhan_hddt.IsChecked.Value)
            {
                r["isrecieve_mail"] = 1;
            }    
            else
                r["isrecieve_mail"] = 0;
            return frm.IsAllowSave;
        }
        /// <summary>
        /// Opens the buyer dialog in mode 1, in edit mode only and unless DaPhHddt returns true.
        /// When the dialog returns true, the voucher is flagged as manually overridden and the
        /// entered values are mirrored into the text boxes.
        /// </summary>
        private void btnKH_Thue_Click(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                if (DaPhHddt()) return;
                DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
                FrmKHInfo frm = new FrmKHInfo();
                frm.ShowMode = 1;

                if ((bool)frm.ShowDialog())
                {
                    r["sua_kh_thue"] = 1;
                    txtTen_kh_gc.Text = r["ten_kh_thue"].ToString().Trim();
                    txtDia_chi_gc.Text = r["dia_chi"].ToString().Trim();
                    txtMa_so_thue_gc.Text = r["ma_so_thue"].ToString().Trim();
                    txtso_cmnd.Text = r["so_cmnd"].ToString().Trim();
                    txtso_hc.Text = r["so_hc"].ToString().Trim();
                    txtma_dv_mua.Text = r["ma_dv_mua"].ToString().Trim();
                    txtemail_hddt_gc.Text = r["e_mail_hddt"].ToString().Trim();
                    if (frm.txtnhan_hddt.IsChecked.Value)
                        StartUp.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 1;
                    else
                        StartUp.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 0;

                }
            }
        }

        /// <summary>
        /// Loads the tax-invoice fields of the header row into the override text boxes.
        /// </summary>
        private void txtsua_kh_thue_Checked(object sender, RoutedEventArgs e)
        {
            DataRowView r = StartUp.DsTrans.Tables[0].DefaultView[0];
            txtTen_kh_gc.Text = r["ten_kh_thue"].ToString().Trim();
            txtDia_chi_gc.Text = r["dia_chi"].ToString().Trim();
            txtMa_so_thue_gc.Text = r["ma_so_thue"].ToString().Trim();
            txtso_cmnd.Text = r["so_cmnd"].ToString().Trim();
            txtso_hc.Text = r["so_hc"].ToString().Trim();
            txtma_dv_mua.Text = r["ma_dv_mua"].ToString().Trim();
            txtemail_hddt_gc.Text = r["e_mail_hddt"].ToString().Trim();
        }

        /// <summary>
        /// Clears only the name, address, tax code and e-mail boxes; the ID, passport and
        /// buyer-unit boxes keep their text.
        /// </summary>
        private void txtsua_kh_thue_Unchecked(object sender, RoutedEventArgs e)
        {
            txtTen_kh_gc.Text = "";
            txtDia_chi_gc.Text = "";
            txtMa_so_thue_gc.Text = "";
            txtemail_hddt_gc.Text = "";
        }

        /// <summary>
        /// Outside edit mode, reloads the buyer data from v_ph76 into the catalogue and displayed
        /// fields. It refreshes the tax-invoice fields too, unless sua_kh_thue is "1". It then
        /// updates the override boxes and displayed fields and runs PostVATFromCust for this
        /// voucher. When v_ph76 has no row, only the refresh and the procedure call happen.
        /// </summary>
        private void btnCap_nhat_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
            {
                var r = StartUp.DsTrans.Tables[0].DefaultView[0];
                string sql = "SELECT * FROM v_ph76 WHERE stt_rec = @stt_rec";
                SqlCommand cm = new SqlCommand(sql);
                cm.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = r["stt_rec"].ToString().Trim();
                DataSet ds1 = Sql.ExcuteReader(cm);
                if (ds1.Tables[0].Rows.Count > 0)
                {
                    DataRowView rr = ds1.Tables[0].DefaultView[0];
                    // The chained assignment stores the same view value in both the displayed and
                    // the catalogue column.
                    r["ten_kh"] = r["ten_kh_dmkh"] = rr["ten_kh_dmkh"];
                    r["ten_kh2"] = rr["ten_kh2_dmkh"];
                    r["dia_chi_ph"] = r["dia_chi_dmkh"] = rr["dia_chi_dmkh"];
                    r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"] = rr["ma_so_thue_dmkh"];
                    r["so_cmnd_ph"] = r["so_cmnd_dmkh"] = rr["so_cmnd_dmkh"];
                    r["so_hc_ph"] = r["so_hc_dmkh"] = rr["so_hc_dmkh"];
                    r["ma_dv_mua_ph"] = r["ma_dv_mua_dmkh"] = rr["ma_dv_mua_dmkh"];
                    r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"] = rr["e_mail_hddt_dmkh"];
                    if (r["sua_kh_thue"].ToString().Trim() != "1")
                    {
                        r["ten_kh_thue"] = r["ten_kh_dmkh"];
                        r["dia_chi"] = r["dia_chi_dmkh"];
                        r["ma_so_thue"] = r["ma_so_thue_dmkh"];
                        r["so_cmnd"] = r["so_cmnd_dmkh"];
                        r["so_hc"] = r["so_hc_dmkh"];
                        r["ma_dv_mua"] = r["ma_dv_mua_dmkh"];
                        r["e_mail_hddt"] = r["e_mail_hddt_dmkh"];
                    }
                }
                if (r["sua_kh_thue"].ToString().Trim() == "1")
                    txtsua_kh_thue_Checked(null, null);
                else
                    txtsua_kh_thue_Unchecked(null, null);
                DisplayVATInfoInPh(StartUp.DsTrans.Tables[0].DefaultView[0]);
                sql = "EXEC PostVATFromCust @Ma_ct, @Stt_rec";
                cm = new SqlCommand(sql);
                cm.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartupBase.Ma_ct;
                cm.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = r["stt_rec"];
                Sql.ExcuteNonQuery(cm);
            }
        }
        /// <summary>
        /// When the voucher is not manually overridden, it shows the tax-invoice values in the *_ph
        /// fields and falls back to the catalogue copy for each blank one. For example, a blank tax
        /// name shows ten_kh_dmkh and ten_kh2_dmkh, while a filled one goes into both ten_kh and
        /// ten_kh2. An overridden voucher is left unchanged.
        /// </summary>
        public static void DisplayVATInfoInPh(DataRowView r)
        {
            if (r["sua_kh_thue"].ToString().Trim() != "1")
            {
                r["ten_kh"] = r["ten_kh_thue"];
                r["ten_kh2"] = r["ten_kh_thue"];
                r["dia_chi_ph"] = r["dia_chi"];
                r["ma_so_thue_ph"] = r["ma_so_thue"];
                r["so_cmnd_ph"] = r["so_cmnd"];
                r["so_hc_ph"] = r["so_hc"];
                r["ma_dv_mua_ph"] = r["ma_dv_mua"];
                r["e_mail_hddt_ph"] = r["e_mail_hddt"];
                if (r["ten_kh_thue"].ToString().Trim() == "")
                {
                    r["ten_kh"] = r["ten_kh_dmkh"];
                    r["ten_kh2"] = r["ten_kh2_dmkh"];
                }
                if (r["dia_chi"].ToString().Trim() == "")
                    r["dia_chi_ph"] = r["dia_chi_dmkh"];
                if (r["ma_so_thue"].ToString().Trim() == "")
                    r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
                if (r["so_cmnd"].ToString().Trim() == "")
                    r["so_cmnd_ph"] = r["so_cmnd_dmkh"];
                if (r["so_hc"].ToString().Trim() == "")
                    r["so_hc_ph"] = r["so_hc_dmkh"];
                if (r["ma_dv_mua"].ToString().Trim() == "")
                    r["ma_dv_mua_ph"] = r["ma_dv_mua_dmkh"];
                if (r["e_mail_hddt"].ToString().Trim() == "")
                    r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
            }
        }
    }
}

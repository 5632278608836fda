/*
 * Keeps the voucher header row (row 0 of Tables[0]'s view) and the tax-invoice grid rows
 * (Tables[2], shown in GrdCtgt) in step while a voucher is edited, handles Tab/Return navigation
 * around the tax area, and shows the linked so_hdm numbers as a panel of text blocks. Most
 * lost-focus handlers only act in edit mode, when IsCheckedNhieu_hdThue is not true and the grid
 * has exactly one record; they then copy one header field into the matching column of the first
 * tax row. Update_HdThueTT copies the other way, from the first tax row into the header. The
 * tax-amount handlers rebuild the single tax row's totals and then call Sum_ALL. btnKt_hdm_Click
 * rebuilds so_ct_kt_info from Tables[1], and lblSo_ct_kt_info_TextChanged turns a comma-separated
 * text into one text block per number.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using LorlaNor;
using SmVcLib4;

namespace Inctpng
{
    public partial class FrmInctpng : FormTrans
    {
        #region Thuế

        /// <summary>
        /// Cập nhật lại thông tin hóa đơn thuế của Voucher sau khi ng dùng thay đổi thông tin thuế trên grid Hoá đơn thuế
        /// </summary>
        private void Update_HdThueTT()
        {
            var dvHdthue = (StartUpTrans.DsTrans.Tables[2]).DefaultView;
            var dr0 = (StartUpTrans.DsTrans.Tables[0].DefaultView)[0];
            // When the multi-invoice box is unchecked and at least one tax row exists, the header
            // takes its invoice fields from the first tax row; in every other case all twelve
            // header invoice fields are reset to DBNull.
            if (ChkSuanhieu_hdthue.IsChecked.Value != true &&
                StartUpTrans.DsTrans.Tables[2].DefaultView.Count != 0)
            {
                // A blank tk_du falls back to the header's ma_nx; the chained assignment below
                // writes that same value to both the tax row's tk_du and the header's
                // tk_thue_cohd, so a tk_du of "  " leaves both holding dr0["ma_nx"].
                var _tk_du = dvHdthue[0]["tk_du"].ToString().Trim();

                dr0["ma_ms"] = dvHdthue[0]["ma_ms"];
                dr0["ngay_cthd"] = dvHdthue[0]["ngay_ct0"];
                dr0["so_cthd"] = dvHdthue[0]["so_ct0"];
                dr0["mau_hd"] = dvHdthue[0]["kh_mau_hd"];
                dr0["so_seri_hd"] = dvHdthue[0]["so_seri0"];
                dr0["ma_thuehd"] = dvHdthue[0]["ma_thue"];
                dr0["thue_suathd"] = dvHdthue[0]["thue_suat"];
                dr0["tk_thue_nohd"] = dvHdthue[0]["tk_thue_no"];
                dr0["tk_thue_cohd"] = dvHdthue[0]["tk_du"] = _tk_du == "" ? dr0["ma_nx"] : _tk_du;
                dr0["gc_thue"] = dvHdthue[0]["ghi_chu"];
                dr0["ma_thckhd"] = dvHdthue[0]["ma_thck"];
                dr0["han_tthd"] = dvHdthue[0]["han_tt"];
            }
            else
            {
                dr0["ma_ms"] = DBNull.Value;
                dr0["ngay_cthd"] = DBNull.Value;
                dr0["so_cthd"] = DBNull.Value;
                dr0["mau_hd"] = DBNull.Value;
                dr0["so_seri_hd"] = DBNull.Value;
                dr0["ma_thuehd"] = DBNull.Value;
                dr0["thue_suathd"] = DBNull.Value;
                dr0["tk_thue_nohd"] = DBNull.Value;
                dr0["tk_thue_cohd"] = DBNull.Value;
                dr0["gc_thue"] = DBNull.Value;
                dr0["ma_thckhd"] = DBNull.Value;
                dr0["han_tthd"] = DBNull.Value;
            }

            // Commits the header edits so that row 0 of Tables[0] no longer shows as Modified.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
        }

        /// <summary>
        /// Copies the header's ma_ms into the single tax row by rebuilding the row from its
        /// ItemArray rather than editing it in place.
        /// </summary>
        private void txtMa_Tc_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && IsCheckedNhieu_hdThue.Value != true && GrdCtgt.Records.Count == 1)
            {
                var tabledk1 = StartUpTrans.DsTrans.Tables[2];
                var rowdk1 = tabledk1.DefaultView[0].Row;
                var values = rowdk1.ItemArray;

                tabledk1.Rows.Remove(rowdk1);

                // CtgtRecordCount is set after the removal and again after the add, so it goes
                // from 1 to 0 and back to 1.
                CtgtRecordCount.Value = tabledk1.DefaultView.Count;

                var newrow = tabledk1.NewRow();
                newrow.ItemArray = values;
                newrow["ma_ms"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ms"];
                tabledk1.Rows.Add(newrow);

                CtgtRecordCount.Value = tabledk1.DefaultView.Count;
            }
        }

        /// <summary>
        /// Copies the header invoice date into ngay_ct0 of the only tax row.
        /// </summary>
        private void txtngay_cthd_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && IsCheckedNhieu_hdThue.Value != true && GrdCtgt.Records.Count == 1)
            {
                var dr0 = (StartUpTrans.DsTrans.Tables[2].DefaultView)[0];
                dr0["ngay_ct0"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_cthd"];
            }
        }

        /// <summary>
        /// Unlike its sibling handlers, this one does not require exactly one grid record: when the
        /// grid is empty it first creates a record through GrdCtgt_AddNewRecord, resetting
        /// CtgtRecordCount to 0 before the call and to the grid count after it.
        /// </summary>
        private void txtSo_cthd_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && IsCheckedNhieu_hdThue.Value != true)
            {
                if (GrdCtgt.Records.Count == 0)
                {
                    CtgtRecordCount.Value = 0;
                    GrdCtgt_AddNewRecord(null, null);
                    CtgtRecordCount.Value = GrdCtgt.Records.Count;
                }

                var tableDetail = StartUpTrans.DsTrans.Tables[2];
                var rowdk1 = tableDetail.DefaultView[0].Row;
                var values = rowdk1.ItemArray;

                // With several rows, only the first row of the view is replaced, and its copy is
                // added back to the table as a new row.
                tableDetail.Rows.Remove(rowdk1);
                CtgtRecordCount.Value = tableDetail.DefaultView.Count;

                var newrow = tableDetail.NewRow();
                newrow.ItemArray = values;

                newrow["so_ct0"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_cthd"];
                tableDetail.Rows.Add(newrow);
                // Accepting changes on Tables[2] leaves the rebuilt row in the Unchanged state
                // instead of Added.
                tableDetail.AcceptChanges();
                CtgtRecordCount.Value = tableDetail.DefaultView.Count;
            }
        }

        /// <summary>
        /// Copies the header's mau_hd into kh_mau_hd of the only tax row.
        /// </summary>
        private void txtmau_hd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && IsCheckedNhieu_hdThue.Value != true && GrdCtgt.Records.Count == 1)
            {
                StartUpTrans.DsTrans.Tables[2].DefaultView[0]["kh_mau_hd"] =
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mau_hd"];
            }
        }

        /// <summary>
        /// The serial is upper-cased and written to the header whenever the guard passes, even with
        /// several tax rows; the grid row only receives it when there is exactly one.
        /// </summary>
        private void txtky_hieu_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txt = sender as TextBox;
            if (IsInEditMode.Value != true || IsCheckedNhieu_hdThue.Value == true) return;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri_hd"] = txt.Text.ToUpper();

            if (GrdCtgt.Records.Count == 1)
            {
                StartUpTrans.DsTrans.Tables[2].DefaultView[0]["so_seri0"] = txt.Text.ToUpper();
            }
        }

        /// <summary>
        /// After SearchInit, a found tax code supplies the header's debit tax account and tax rate;
        /// this part runs even outside edit mode.
        /// </summary>
        private void txtMa_thuehd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var dr0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            txtMa_thuehd.SearchInit();
            if (txtMa_thuehd.RowResult != null)
            {
                dr0["tk_thue_nohd"] = txtMa_thuehd.RowResult["tk_thue_no"];
                dr0["thue_suathd"] = txtMa_thuehd.RowResult["thue_suat"];
            }

            if (IsInEditMode.Value && IsCheckedNhieu_hdThue.Value != true)
            {
                if (GrdCtgt.Records.Count == 1)
                {
                    // Reads tk_du before the grid cells change so that a blank value can fall back
                    // to ma_nx, as in Update_HdThueTT.
                    var _tk_du = StartUpTrans.DsTrans.Tables[2].DefaultView[0]["tk_du"].ToString().Trim();
                    var row0 = GrdCtgt.Records[0] as DataRecord;
                    row0.Cells["ma_thue"].Value = dr0["ma_thuehd"];
                    row0.Cells["thue_suat"].Value = dr0["thue_suathd"];
                    row0.Cells["tk_du"].Value = dr0["tk_thue_cohd"] = _tk_du == "" ? dr0["ma_nx"] : _tk_du;

                    // The lookup's debit account is only written into the grid row when that cell
                    // is still blank, so a value already entered there is kept.
                    if (txtMa_thuehd.RowResult != null && string
                            .IsNullOrEmpty(row0.Cells["tk_thue_no"].Value.ToString().Trim()))
                        row0.Cells["tk_thue_no"].Value = txtMa_thuehd.RowResult["tk_thue_no"];
                }
                else
                    dr0["tk_thue_cohd"] = dr0["ma_nx"];

                // With ChkSuaTienThue checked, a real focus event leaves the tax amount as
                // entered; calling this handler with a null sender always reaches Tinh1hdthue.
                if (sender != null && ChkSuaTienThue.IsChecked.Value) return;
                Tinh1hdthue();
            }
        }

        /// <summary>
        /// Copies the header's debit tax account into tk_thue_no of the only tax row.
        /// </summary>
        private void txtTk_thue_nohd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && IsCheckedNhieu_hdThue.Value != true && GrdCtgt.Records.Count == 1)
                StartUpTrans.DsTrans.Tables[2].DefaultView[0]["tk_thue_no"] =
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_nohd"];
        }

        /// <summary>
        /// Copies the header's credit tax account into tk_du of the only tax row.
        /// </summary>
        private void txtTk_thue_cohd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && IsCheckedNhieu_hdThue.Value != true && GrdCtgt.Records.Count == 1)
                StartUpTrans.DsTrans.Tables[2].DefaultView[0]["tk_du"] =
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_cohd"];
        }

        /// <summary>
        /// Copies the header's tax note into ghi_chu of the only tax row.
        /// </summary>
        private void txtGC_thue_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value && IsCheckedNhieu_hdThue.Value != true && GrdCtgt.Records.Count == 1)
            {
                StartUpTrans.DsTrans.Tables[2].DefaultView[0]["ghi_chu"] =
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["gc_thue"];
            }
        }

        /// <summary>
        /// An unknown payment-term code clears the due date in the header and, with one grid
        /// record, blanks ma_thck and han_tt there; a known code takes han_tt from the lookup row
        /// and copies both values into the grid.
        /// </summary>
        private void txtma_thckhd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var dr0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (IsInEditMode.Value && IsCheckedNhieu_hdThue.Value != true)
            {
                txtma_thckhd.SearchInit();
                if (txtma_thckhd.RowResult == null)
                {
                    dr0["han_tthd"] = DBNull.Value;
                    if (GrdCtgt.Records.Count == 1)
                    {
                        var row0 = GrdCtgt.Records[0] as DataRecord;
                        row0.Cells["ma_thck"].Value = "";

                        row0.Cells["han_tt"].Value = DBNull.Value;
                    }
                }
                else
                {
                    dr0["han_tthd"] = txtma_thckhd.RowResult["han_tt"];

                    if (GrdCtgt.Records.Count == 1)
                    {
                        var row0 = GrdCtgt.Records[0] as DataRecord;
                        row0.Cells["ma_thck"].Value = dr0["ma_thckhd"];

                        row0.Cells["han_tt"].Value = dr0["han_tthd"];
                    }
                }
            }
        }

        /// <summary>
        /// Copies the header due date into the han_tt cell of the only grid record.
        /// </summary>
        private void txtHan_tthd_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var dr0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (IsInEditMode.Value && IsCheckedNhieu_hdThue.Value != true && GrdCtgt.Records.Count == 1)
                (GrdCtgt.Records[0] as DataRecord).Cells["han_tt"].Value = dr0["han_tthd"];
        }

        /// <summary>
        /// Rebuilds the single tax row's totals from the header's foreign-currency tax: for example
        /// t_tien_nt0 100, t_cp_nt 5, t_thue_nt 10, rate 23000, t_tien0 2300000 and t_cp 115000
        /// give t_tt_nt 115, t_thue 230000 and t_tt 2645000, assuming rounding leaves these whole
        /// values unchanged.
        /// </summary>
        private void txtT_thue_nt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var dvHdthue = (StartUpTrans.DsTrans.Tables[2]).DefaultView;
            // Requires exactly one tax row in the view, not just one grid record.
            if (IsInEditMode.Value != true || IsCheckedNhieu_hdThue.Value == true || dvHdthue.Count != 1) return;
            var t_tien_nt0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] == DBNull.Value
                ? decimal.Zero
                : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"].ToString());
            var t_tien_0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] == DBNull.Value
                ? decimal.Zero
                : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString());

            t_tien_nt0 = SysFunc.Round(t_tien_nt0 +
                                       decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"]
                                           .ToString()), StartUpTrans.M_ROUND_NT);
            t_tien_0 = SysFunc.Round(t_tien_0 + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString()),
                StartUpTrans.M_ROUND);

            var _ty_gia = gbRcpt.txtTy_gia.nValue;

            var _t_thue_nt =
                SysFunc.Round(
                    ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"], decimal.Zero),
                    StartUpTrans.M_ROUND_NT);
            // The local tax comes from the header's foreign tax times the exchange rate, not from
            // the header's t_thue field.
            var _t_thue = SysFunc.Round(
                ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"], decimal.Zero) *
                _ty_gia,
                StartUpTrans.M_ROUND);

            dvHdthue[0]["t_thue_nt"] = _t_thue_nt;
            dvHdthue[0]["t_thue"] = _t_thue;
            dvHdthue[0]["t_tt_nt"] = _t_thue_nt + t_tien_nt0;
            dvHdthue[0]["t_tt"] = _t_thue + t_tien_0;

                Sum_ALL();
        }

        /// <summary>
        /// Local-currency counterpart of the handler above: only t_thue and t_tt of the single tax
        /// row are rebuilt, from the header's t_thue plus goods and cost totals, while the
        /// foreign-currency columns stay as they are.
        /// </summary>
        private void txtT_thue_Nt0_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var dvHdthue = (StartUpTrans.DsTrans.Tables[2]).DefaultView;
            if (IsInEditMode.Value != true || IsCheckedNhieu_hdThue.Value == true || dvHdthue.Count != 1) return;
            var t_tien_0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] == DBNull.Value
                ? decimal.Zero
                : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString());

            t_tien_0 = SysFunc.Round(t_tien_0 + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString()),
                StartUpTrans.M_ROUND);

            var t_thue = SysFunc.Round(
                ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"], decimal.Zero),
                StartUpTrans.M_ROUND);

            dvHdthue[0]["t_thue"] = t_thue;
            dvHdthue[0]["t_tt"] = t_thue + t_tien_0;

                Sum_ALL();
        }

        /// <summary>
        /// In edit mode, focus arriving on the debit account field is passed on with a simulated
        /// Tab whenever txtTk_thue_cohd is read-only.
        /// </summary>
        private void txtTk_thue_nohd_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsEditMode != true) return;
            if (txtTk_thue_cohd.IsReadOnly) Win32.SendKey(ModifierKeys.None, Key.Tab);
        }

        private void txtTk_thue_cohd_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The credit account field is skipped with a simulated Tab unless ChkSuaHtThue is
            // checked; a null IsChecked does not equal false, so no Tab is sent then.
            if (IsEditMode == true && ChkSuaHtThue.IsChecked == false) Win32.SendKey(ModifierKeys.None, Key.Tab);
        }

        /// <summary>
        /// When the grid gets focus and txtMa_Tc is blank, the field takes the ma_ms of the single
        /// grid record, or "1" when there are zero or several records.
        /// </summary>
        private void grdHdThue_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value != true || ChkSuanhieu_hdthue.IsChecked.Value == true) return;
            if (string.IsNullOrEmpty(txtMa_Tc.Text.Trim()))
                txtMa_Tc.Text = GrdCtgt.Records.Count == 1
                    ? ((GrdCtgt.Records[0] as DataRecord).Cells["ma_ms"].Value).ToString()
                    : "1";
        }
        #endregion

        /// <summary>
        /// In edit mode with the multi-invoice box unchecked, Tab from tiThue or GrdCtgt, and
        /// Return from those or from the rate box on tab 2 when Voucher_Ma_nt0 is false, send focus
        /// back to txtMa_Tc.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                bool isTabKeyForTabThue = (e.Key == Key.Tab && (e.Source == tiThue || e.Source == GrdCtgt) &&
                                          IsEditMode && ChkSuanhieu_hdthue.IsChecked == false);
                if (isTabKeyForTabThue)
                {
                    // An editable active cell keeps the key for the grid; the method returns
                    // without marking the event handled and without calling the base handler.
                    if (e.Source == GrdCtgt && GrdCtgt.ActiveCell != null)
                    {
                        var preseter = CellValuePresenter.FromCell(GrdCtgt.ActiveCell);
                        if (!preseter.Editor.IsReadOnly)
                            return;
                    }

                    e.Handled = true;
                    // Background priority lets the focus move run after the current key processing
                    // has finished.
                    Dispatcher.BeginInvoke(new Action(() => { txtMa_Tc.IsFocus = true; }),
                        System.Windows.Threading.DispatcherPriority.Background);

                    return;
                }

                bool isReturnKeyForTabThue = ((e.Key == Key.Return) &&
                                              ((e.Source == tiThue ||
                                                e.Source == GrdCtgt ||
                                                (TabInfo.SelectedIndex == 2 && Voucher_Ma_nt0.Value == false &&
                                                 e.Source == gbRcpt.txtTy_gia)) && IsEditMode) &&
                                              ChkSuanhieu_hdthue.IsChecked == false);
                if (isReturnKeyForTabThue)
                {
                    if (e.Source == GrdCtgt && GrdCtgt.ActiveCell != null)
                    {
                        var preseter = CellValuePresenter.FromCell(GrdCtgt.ActiveCell);
                        if (!preseter.Editor.IsReadOnly)
                            return;
                    }

                    e.Handled = true;
                    Dispatcher.BeginInvoke(new Action(() => { txtMa_Tc.IsFocus = true; }),
                        System.Windows.Threading.DispatcherPriority.Background);

                    return;
                }
            }

            base.OnPreviewKeyUp(e);
        }

        /// <summary>
        /// A text made only of spaces is cleared when the field gets focus, so typing starts at an
        /// empty box.
        /// </summary>
        private void txtky_hieu_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(((TextBox)sender).Text.TrimEnd())) ((TextBox)sender).Text = "";
        }

        #region So ct kt

        /// <summary>
        /// A click on a number in the panel opens the referenced voucher, but only when
        /// DrillDownType is "1".
        /// </summary>
        private void pnlSo_ct_kt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (BrowseHelper.DrillDownType != "1") return;

            var tBlock = e.Source as TextBlock;
            if (tBlock == null) return;

            // Link text carries the ", " separator, which must be removed before matching
            // so_hdm.
            var hdm = tBlock.Text.Trim().Trim(',');
            // Deleted and detached rows are skipped, and only a row with a non-blank stt_rec_hdm
            // can be opened.
            var editRow = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                .Where(a => a.Row.RowState != DataRowState.Deleted && a.Row.RowState != DataRowState.Detached)
                .FirstOrDefault(x => hdm == x["so_hdm"].ToString().Trim() && x["stt_rec_hdm"].ToString().Trim() != "");
            if (editRow == null) return;

            var editVcType = "HDM";
            var stt_rec_hdm = editRow["stt_rec_hdm"].ToString().Trim();

            // Single quotes are doubled before stt_rec_hdm goes into the SQL literal; no matching
            // dmhdm record, or a DBNull ma_ct, ends the click without opening anything.
            var editVcTypeObj = Sql
                .ExcuteScalar($"SELECT ma_ct FROM dmhdm WHERE stt_rec = '{stt_rec_hdm.Replace("'", "''")}'");
            if (editVcTypeObj == null || editVcTypeObj == DBNull.Value) return;

            editVcType = editVcTypeObj.ToString();
            SysFunc.EditVoucherFromBrowse(editVcType, stt_rec_hdm, StartupBase.SysObj.M_ProcessName);
        }

        /// <summary>
        /// Rebuilds the panel on every text change: "A01, B02" gives the blocks "A01, " and "B02",
        /// since the last block loses its trailing separator.
        /// </summary>
        private void lblSo_ct_kt_info_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Returns without doing anything while the panel is null.
            if (pnlSo_ct_kt == null) return;

            pnlSo_ct_kt.Children.Clear();

            var lbl = sender as TextBox;
            if (lbl.Text.Trim() == "") return;

            string[] hdmArr = lbl.Text.Trim().Split(',');

            for (var i = 0; i < hdmArr.Length; i++)
            {
                var hdm = hdmArr[i].Trim();
                if (hdm == "" || hdm == ",") continue;

                var tb = new TextBlock();
                tb.Text = hdm + ", ";

                // Blocks are styled as blue underlined links with a hand cursor only when
                // drill-down is enabled, matching the click handler's own check.
                if (BrowseHelper.DrillDownType == "1")
                {
                    tb.Foreground = Brushes.Blue;
                    tb.Margin = new Thickness(0, 0, 5, 0);
                    tb.Cursor = Cursors.Hand;
                    tb.TextDecorations = TextDecorations.Underline;
                }

                pnlSo_ct_kt.Children.Add(tb);
            }

            if (pnlSo_ct_kt.Children.Count > 0)
            {
                var tb = (pnlSo_ct_kt.Children[pnlSo_ct_kt.Children.Count - 1] as TextBlock);
                tb.Text = tb.Text.Trim().Trim(',');
            }
        }

        /// <summary>
        /// Runs LaySLHDM and Sum_ALL before collecting the numbers, then writes the distinct so_hdm
        /// values of Tables[1]'s current rows, joined with ", ", into so_ct_kt_info.
        /// </summary>
        private void btnKt_hdm_Click(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value != true) return;

            LaySLHDM();

            Sum_ALL();

            var dr0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            // Blank so_hdm values are not filtered here; the panel builder skips empty pieces when
            // it splits the text.
            var lstSoHdmKt = ((from DataRowView x in StartUpTrans.DsTrans.Tables[1].DefaultView
                        select x["so_hdm"].ToString().Trim()).Distinct());
            var soHdmKt = string.Join(", ", lstSoHdmKt.ToArray());

            dr0["so_ct_kt_info"] = soHdmKt;
        }

        #endregion
    }
}

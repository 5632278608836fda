/*
 * Keeps the tax-invoice part of a voucher form in step with its master row. When the tax-term
 * code, due date or tax totals lose focus, values from the master row (table 0) are copied into
 * the single tax grid row or into the single row of table 2, and Sum_ALL then refreshes the
 * totals. Tab or Return pressed on the tax tab or grid moves focus to txtMa_Tc unless an editable
 * grid cell is active. A comma-separated invoice list is turned into text blocks; clicking one
 * looks the invoice up in table 1 and dmhdm and opens its voucher. Most handlers act only in edit
 * mode with the multi-invoice option off.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using SysLib;
using SmVoucherLib;
using Britevex.Windows;
using System.Data.SqlClient;

namespace Insoctpng
{
    public partial class FrmInsoctpng : FormTrans, System.Windows.Markup.IComponentConnector
    {
        #region Thue
        private void txtma_thckhd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DataRowView rowMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value)
            {
                // SearchInit runs first so that RowResult reflects the code currently typed; a
                // null result means no match, and the due date is cleared.
                txtma_thckhd.SearchInit();
                if (txtma_thckhd.RowResult == null)
                {
                    rowMaster["han_tthd"] = DBNull.Value;
                    // Only a grid with exactly one record is mirrored; with zero or several
                    // records the grid rows are left for the user to fill.
                    if (GrdCtgt.Records.Count == 1)
                    {
                        DataRecord record = GrdCtgt.Records[0] as DataRecord;
                        record.Cells["ma_thck"].Value = "";
                        record.Cells["han_tt"].Value = DBNull.Value;
                    }
                }
                else
                {
                    // Example: if the matched row has han_tt 30, the master han_tthd becomes 30
                    // and the single grid row gets the master code and 30.
                    rowMaster["han_tthd"] = txtma_thckhd.RowResult["han_tt"];
                    if (GrdCtgt.Records.Count == 1)
                    {
                        DataRecord record = GrdCtgt.Records[0] as DataRecord;
                        record.Cells["ma_thck"].Value = rowMaster["ma_thckhd"];
                        record.Cells["han_tt"].Value = rowMaster["han_tthd"];
                    }
                }
            }
        }

        /// <summary>
        /// Lay han thanh toan chung tu goc
        /// </summary>      
        private void txtHan_tthd_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Copies the master due date into the single tax grid record and changes nothing else.
            DataRowView rowMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value)
            {
                if (GrdCtgt.Records.Count == 1)
                {
                    DataRecord record = GrdCtgt.Records[0] as DataRecord;
                    record.Cells["han_tt"].Value = rowMaster["han_tthd"];
                }
            }
        }

        private void txtT_thue_nt_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DataView dtaThue = StartUpTrans.DsTrans.Tables[2].DefaultView;
            // The tax row is recomputed only when table 2 holds exactly one row, so several tax
            // rows are never overwritten with one total.
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value && dtaThue.Count == 1)
            {
                decimal tTien = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"].ToString());
                decimal tTien0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString());
                // t_cp_nt and t_cp go through decimal.Parse on their string form, so unlike the
                // amounts above, a DBNull there is not turned into 0.
                tTien = SysFunc.Round(tTien + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"].ToString()), StartUpTrans.M_ROUND_NT);
                tTien0 = SysFunc.Round(tTien0 + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString()), StartUpTrans.M_ROUND);
                decimal tyGia = gbRcpt.txtTy_gia.nValue;
                decimal tThueNt = SysFunc.Round((ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"], 0)), StartUpTrans.M_ROUND_NT);
                // Base-currency tax is the foreign tax times the exchange rate, rounded with
                // M_ROUND. Example: t_tien_nt0 100, t_cp_nt 5, t_thue_nt 10 and rate 23000 give
                // t_thue_nt 10, t_thue 230000 and t_tt_nt 115, while t_tt is 230000 plus t_tien0
                // and t_cp.
                decimal tThue = SysFunc.Round((ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"], 0) * tyGia), StartUpTrans.M_ROUND);
                dtaThue[0]["t_thue_nt"] = tThueNt;
                dtaThue[0]["t_thue"] = tThue;
                dtaThue[0]["t_tt_nt"] = tThueNt + tTien;
                dtaThue[0]["t_tt"] = tThue + tTien0;
                // Sum_ALL runs last so that the form totals include the tax row just written.
                this.Sum_ALL();
            }
        }

        private void txtT_thue_Nt0_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            DataView dtaThue = StartUpTrans.DsTrans.Tables[2].DefaultView;
            // Base-currency variant: only t_thue and t_tt are rewritten, from the master t_thue
            // and t_tien0 plus t_cp; the foreign-currency fields stay as they were.
            if (IsInEditMode.Value && !IsCheckedNhieu_hdThue.Value && dtaThue.Count == 1)
            {
                decimal tTien0 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] == DBNull.Value ? 0 : Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"].ToString());
                tTien0 = SysFunc.Round(tTien0 + decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"].ToString()), StartUpTrans.M_ROUND);
                decimal tThue = SysFunc.Round((ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"], 0)), StartUpTrans.M_ROUND);
                dtaThue[0]["t_thue"] = tThue;
                dtaThue[0]["t_tt"] = tThue + tTien0;
                this.Sum_ALL();
            }
        }
        #endregion

        #region grid HDON
        /// <summary>
        /// Kiem tra TK thue NoiHD
        /// </summary>   
        private void txtTk_thue_nohd_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode)
                return;
            // The debit tax account is skipped by sending Tab whenever the credit tax account box
            // is read-only.
            if (txtTk_thue_cohd.IsReadOnly)
                Win32.SendKey(ModifierKeys.None, Key.Tab);
        }

        private void txtTk_thue_cohd_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsEditMode)
                return;
            // Comparing with false means an indeterminate checkbox (null) does not skip the field.
            if (ChkSuaHtThue.IsChecked == false)
                Win32.SendKey(ModifierKeys.None, Key.Tab);
        }

        private void grdHdThue_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!IsInEditMode.Value || ChkSuanhieu_hdthue.IsChecked.Value)
                return;
            // An empty txtMa_Tc gets the ma_ms of the only grid record, or "1" when the grid has
            // no records or more than one.
            if (string.IsNullOrEmpty(txtMa_Tc.Text.Trim()))
                txtMa_Tc.Text = GrdCtgt.Records.Count == 1 ? (GrdCtgt.Records[0] as DataRecord).Cells["ma_ms"].Value.ToString() : "1";
        }
        #endregion                   

        #region Events
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            if ((e.Key == Key.Return || e.Key == Key.Tab))
            {
                if (e.Key == Key.Tab && ((e.Source == tiThue || e.Source == GrdCtgt) && base.IsEditMode && !ChkSuanhieu_hdthue.IsChecked.Value))
                {
                    // When the active grid cell is editable, the key is left alone so that editing
                    // in the grid carries on; only read-only cells jump to txtMa_Tc.
                    if (e.Source == GrdCtgt && this.GrdCtgt.ActiveCell != null)
                    {
                        CellValuePresenter cp = CellValuePresenter.FromCell(GrdCtgt.ActiveCell);
                        if (!cp.Editor.IsReadOnly)
                            return;
                    }
                    e.Handled = true;
                    // Focus is set through the dispatcher at Background priority, so it happens
                    // after the current key event has finished being processed.
                    this.Dispatcher.BeginInvoke((Action)delegate
                    {
                        txtMa_Tc.IsFocus = true;
                    }, System.Windows.Threading.DispatcherPriority.Background, new object[] { });
                    return;
                }
                // Return also jumps from the exchange-rate box, but only when tab index 2 is
                // selected and Voucher_Ma_nt0 is false.
                if (e.Key == Key.Return && ((e.Source == tiThue || e.Source == GrdCtgt || this.TabInfo.SelectedIndex == 2 && !this.Voucher_Ma_nt0.Value && e.Source == this.gbRcpt.txtTy_gia) && base.IsEditMode) && !ChkSuanhieu_hdthue.IsChecked.Value)
                {
                    if (e.Source == this.GrdCtgt && this.GrdCtgt.ActiveCell != null)
                    {
                        CellValuePresenter cp = CellValuePresenter.FromCell(GrdCtgt.ActiveCell);
                        if (!cp.Editor.IsReadOnly)
                            return;
                    }
                    e.Handled = true;
                    this.Dispatcher.BeginInvoke((Action)delegate
                    {
                        txtMa_Tc.IsFocus = true;
                    }, System.Windows.Threading.DispatcherPriority.Background, new object[] { });
                    return;
                }
            }
            // Keys not handled above go on to the base form's handling.
            base.OnPreviewKeyUp(e);
        }

        private void txtky_hieu_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A box holding only trailing blanks is emptied on focus, so typing starts without
            // them.
            if (string.IsNullOrEmpty((sender as TextBox).Text.TrimEnd()))
                (sender as TextBox).Text = "";
        }
        #endregion
        #region Textbox danh sach hoadon
        /// <summary>
        /// Drilldown hóa đơn đến phiếu nhập/xuất
        /// </summary>
        private void pnlSo_ct_kt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // This check matches the one that styles the blocks as links, so clicks do nothing
            // when drilldown type "1" is off.
            if (BrowseHelper.DrillDownType != "1")
                return; //Drilldown các chứng từ dẫn đến phiếu nhập/xuất/chuyển

            TextBlock block = e.Source as TextBlock;
            if (block == null)
                return;
            // The block text carries the ", " suffix added when the list was built; trimming it
            // leaves the bare invoice number.
            string maHD = block.Text.Trim().Trim(',');
            // Takes the first detail row that is neither deleted nor detached whose so_hdm equals
            // the clicked number and whose stt_rec_hdm is not blank.
            DataRowView item = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(a => (a.Row.RowState != DataRowState.Deleted && a.Row.RowState != DataRowState.Detached)).FirstOrDefault(x => maHD == x["so_hdm"].ToString().Trim() && x["stt_rec_hdm"].ToString().Trim() != "");
            if (item == null)
                return;

            string maCT = "HDM";
            string stt_rec = item["stt_rec_hdm"].ToString().Trim();
            object obj = JalroTra.Sql.ExcuteScalar("SELECT ma_ct FROM dmhdm WHERE stt_rec = '" + stt_rec.Replace("'", "''") + "'");
            // If dmhdm has no row for this key, nothing opens; otherwise the fetched ma_ct
            // replaces the "HDM" default.
            if (obj == null || obj == DBNull.Value) return; maCT = obj.ToString();
            SysFunc.EditVoucherFromBrowse(maCT, stt_rec, StartupBase.SysObj.M_ProcessName);
        }

        private void lblSo_ct_kt_info_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The handler returns while the panel is still null.
            if (pnlSo_ct_kt == null) return;
            pnlSo_ct_kt.Children.Clear();
            TextBox txt = sender as TextBox;
            if (txt.Text.Trim() == "") return;
            // Example: "A1, B2," splits into "A1", " B2" and "". The empty part is skipped, and
            // the blocks become "A1, " and "B2, ".
            string[] blocks = txt.Text.Trim().Split(',');
            for (int i = 0; i < blocks.Length; i++)
            {
                string str = blocks[i].Trim();
                if (str == "" || str == ",") continue;
                TextBlock block = new TextBlock();
                block.Text = str + ", ";
                if (BrowseHelper.DrillDownType == "1")
                {
                    block.Foreground = Brushes.Blue;
                    block.Margin = new Thickness(0, 0, 5, 0);
                    block.Cursor = Cursors.Hand;
                    block.TextDecorations = TextDecorations.Underline;
                }
                pnlSo_ct_kt.Children.Add(block);
            }

            if (pnlSo_ct_kt.Children.Count > 0)
            {
                // The last block loses its trailing comma, so the example above ends with "A1, "
                // followed by "B2".
                TextBlock lastBlock = pnlSo_ct_kt.Children[pnlSo_ct_kt.Children.Count - 1] as TextBlock;
                lastBlock.Text = lastBlock.Text.Trim().Trim(',');
            }
        }
        #endregion

        #region segauto event
        private void btnKt_hdm_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            // LaySLHDM and Sum_ALL run before the list is rebuilt, so quantities and totals are
            // refreshed together with it.
            LaySLHDM();
            Sum_ALL();
            DataRowView rowMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Distinct invoice numbers come from the current table 1 rows. A row with a blank
            // so_hdm adds an empty entry, which the text-changed handler skips when it builds the
            // blocks.
            IEnumerable<string> so_hdm = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Select(x => x["so_hdm"].ToString().Trim()).Distinct();
            string so_ct_kt_info = string.Join(", ", so_hdm.ToArray());
            rowMaster["so_ct_kt_info"] = so_ct_kt_info;
        }
        #endregion
    }
}

/*
 * Event handlers and helpers for the voucher form, working on the transaction DataSet, where table
 * 0 is the header (read through DefaultView[0]) and table 1 holds the detail lines. The handlers
 * balance amount totals, push stock updates, fill header fields from lookups, and check tax codes.
 * They also turn comma-separated voucher numbers into clickable link panels that open the linked
 * vouchers. TablePB caches its query result in tblpb, and lblSo_ct_pb_TextChanged clears that
 * cache, so the next link click reloads it for the numbers just shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using InvtLib;
using DalnoLio;
using LorlaNor;
using SmVcLib4;
using SmWeb.Tracuu;
using Apttpb;
using LocPhanbo = Arttpb.LocPhanbo;
using Ttpb = Arttpb.Ttpb;
using TaxInfo = SmWeb.Tracuu.TaxInfo;
using Sql = DalnoLio.Sql;


namespace POCTPNB
{
	/// <summary>
	/// Interaction logic for FrmPoctpnb.xaml
	/// </summary>
	public partial class FrmPoctpnb : FormTrans
    {
        #region -- Functions/Subroutines --
        /// <summary>
        /// Makes the visible detail lines' tien0 add up to the header's t_tien0 by putting the
        /// whole difference on the first line whose tien_nt0 is non-zero. Example: t_tien0 100.00
        /// and lines summing 99.99 gives that line +0.01. If no line has a non-zero tien_nt0,
        /// nothing is adjusted.
        /// </summary>
        public void CanBangTien()
        {
            decimal m_t_tien0Sum = 0;
            // AcceptChanges commits pending edits and removes rows marked deleted, so the sum and
            // the loop below work on the same rows.
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();

            // The sum uses the view's RowFilter so it covers exactly the rows the loop walks
            // through DefaultView.
            m_t_tien0Sum = DalnoLio.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].Compute("sum(tien0)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter).ToString(), 0);
            
            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                if (DalnoLio.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien_nt0"]) != 0)
                {
                    StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"] = DalnoLio.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].DefaultView[i]["tien0"]) + (DalnoLio.Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"]) - m_t_tien0Sum);
                    break;
                }
            }

            // Totals are recalculated after the adjustment and committed again, so the correction
            // is not left as a pending change.
            Sum_ALL();
            StartUpTrans.DsTrans.Tables[0].AcceptChanges();
            StartUpTrans.DsTrans.Tables[1].AcceptChanges();
            StartUpTrans.DsTrans.Tables[2].AcceptChanges();
        }

        private void UpdateTonKho(DataRecord rec)
        {
            // Updates stock for a single grid record against the header row.
            InvtLib.FuncTon13.Ton.UpdateTon13(StartupBase.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }

        private void UpdateTonKho()
        {
            UpdateTonKho("1");
        }

        /// <summary>
        /// Runs when option M_TON_KHO13 is "2" or equals the given flag; the parameterless overload
        /// passes "1", so it runs for option "1" or "2".
        /// </summary>
        public static void UpdateTonKho(string is_updateall)
        {
            if (DalnoLio.Sys.Option.M_TON_KHO13 == "2" || DalnoLio.Sys.Option.M_TON_KHO13 == is_updateall)
                InvtLib.FuncTon13.Ton.UpdateTon13(StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
        }

        private void txttk_thue_gtgt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Deferred at Background priority so the focus change finishes before the grid edit is
            // committed and focus moves to the Save button.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
             {
                 GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                 (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
             }));
        }

        private void txtnum_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void ChkThueNKCoCP_Click(object sender, RoutedEventArgs e)
        {
            // Only changes the header in add, edit or copy mode; in any other mode a click leaves
            // thue_nk_cp as it was.
            if (currActionTask.Equals(SmDefine.ActionTask.Add) || currActionTask.Equals(SmDefine.ActionTask.Edit) || currActionTask.Equals(SmDefine.ActionTask.Copy))
            {
                if((sender as CheckBox).IsChecked.GetValueOrDefault())
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_nk_cp"] = 1;
                }
                else
                {
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_nk_cp"] = 0;
                }
            } 
        }

        private void txtMa_kh_i_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A null RowResult means no customer was resolved, so both name fields are cleared
            // rather than left stale.
            if (txtMa_kh_i.RowResult == null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp"] = "";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp2"] = "";
            }
            else
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp"] = txtMa_kh_i.RowResult["ten_kh"].ToString().Trim();
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp2"] = txtMa_kh_i.RowResult["ten_kh2"].ToString().Trim();
            }
        }

        private void txtMa_kh_pthq_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

        private void TabInfo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 3 moves focus to txttk_i; index 2 and all other tabs do nothing.
            switch (TabInfo.SelectedIndex)
            {
                case 2:
                    break;
                case 3:
                    txttk_i.IsFocus = true;
                    break;
            }
        }

        private void GrdCt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Rows move only in edit mode, and only with exactly Ctrl held; Ctrl+Shift+Up does not
            // match.
            if (!IsInEditMode.Value) return;
            
            #region -- Move row --
            switch (e.Key)
            {
                case Key.Up:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveUp((DataRecord)GrdCt.ActiveRecord);
                    break;
                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                        MoveDown((DataRecord)GrdCt.ActiveRecord);
                    break;
            }
            #endregion
        }

        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var src = sender as TextBlock;
            src.ToolTip = StartupBase.IsVie ? "Kiểm tra tình trạng DN" : " Customer status checking";
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string ms = txtMaSoThue.Text.Trim();
            // An empty tax code is ignored without a lookup.
            if (ms == "") return;

            TaxInfo info = new TaxInfo(ms);
            // A found result opens a dialog at the mouse position; an empty one shows a not-found
            // message quoting the code.
            if (!info.IsEmpty)
            {
                var dialog = new FrmMstInfo(info, false);
                dialog.SetLocation(SysFunc.GetMousePosition());
                dialog.ShowDialog();
            }
            else
                ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + ms + "]", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void SetEmptyByLoaivt(string loai_vt, DataRecord rec)
        {
            // Only material types accepted by IsLoai7181 are handled, and only when the record has
            // a data item.
            if (!StartUp.IsLoai7181(loai_vt)) return;
            if (rec == null || rec.DataItem == null) return;
            var drv = rec.DataItem as DataRowView;

            // Xử lý theo loại 71, 81.
            switch (loai_vt)
            {
                // Type 71 leaves the row unchanged.
                case "71":
                    break;
                case "81":
                    // Type 81 zeroes quantity, prices, amounts and cost, setting each field pair
                    // to 0 together.
                    drv["so_luong"] = 0;
                    drv["gia_nt"] = drv["gia"] = 0;
                    drv["gia_nt2"] = drv["gia2"] = 0;
                    drv["tien_nt0"] = drv["tien0"] = 0;
                    drv["tien_nt2"] = drv["tien2"] = 0;
                    drv["tien_nt"] = drv["tien"] = 0;
                    drv["cp_nt"] = drv["cp"] = 0;
                    break;
            }
        }

        private void btnSoHD_Click(object sender, RoutedEventArgs e)
        {
            // Allocation needs a saved voucher, so it is refused while the form is being edited.
            if (IsEditMode)
            {
                ExMessageBox.Show(810, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The header row is taken at iRow, not from DefaultView[0].
            var row = StartUpTrans.DsTrans.Tables[0].Rows[iRow];
            string ma_dvcs = row["ma_dvcs"].ToString();
            string ma_nt = row["ma_nt"].ToString();
            string ma_kh = row["ma_kh"].ToString();
            string ma_nx = row["ma_nx"].ToString();
            string stt_rec = row["stt_rec"].ToString();

            var lpb = LocPhanbo.Create(stt_rec, ma_dvcs, ma_kh, ma_nx, ma_nt);

            Apttpb.StartUp.Pb_hd(lpb);

            // After allocation the label is refreshed in the background; that text change rebuilds
            // the link panel through lblSo_ct_pb_TextChanged.
            Dispatcher.BeginInvoke(new Action(() =>
             {
                 lblSo_ct_pb.Text = Ttpb.GetSo_ct_pb(stt_rec, StartUpTrans.DmctInfo["m_phdbf"].ToString().Trim());
             }), DispatcherPriority.Background);
        }

        private void lblSo_ct_pb_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (pnlSo_ct_pb == null) return;
            pnlSo_ct_pb.Children.Clear();
            // Clearing tblpb makes TablePB query again on the next click, so lookups match the
            // numbers now shown.
            tblpb = null;

            var src = sender as TextBox;
            // Empty text removes the panel's left margin so no gap is left.
            if (src.Text.Trim() == "")
            {
                pnlSo_ct_pb.Margin = new Thickness(0);
                return;
            }
            else
                pnlSo_ct_pb.Margin = new Thickness(12, 0, 0, 0);

            // Split the string on commas
            string[] values = src.Text.Trim().Split(',');
            for (var i = 0; i < values.Length; i++)
            {
                var str = values[i].Trim();
                if (str == "") continue;

                // Every entry but the last in the split array gets a trailing comma. Example:
                // "A01, A02" gives "A01," and "A02". When a later entry is empty, the comma stays
                // on the earlier one.
                if (i < values.Length - 1) str += ",";
                var tb = new TextBlock();
                tb.Text = str;
                tb.Foreground = Brushes.Blue;
                tb.Margin = new Thickness(0, 0, 5, 0);
                tb.Cursor = Cursors.Hand;
                tb.TextDecorations = TextDecorations.Underline;
                pnlSo_ct_pb.Children.Add(tb);
            }

            // The last link loses its right margin so nothing trails after it.
            if (pnlSo_ct_pb.Children.Count > 0)
                (pnlSo_ct_pb.Children[pnlSo_ct_pb.Children.Count - 1] as TextBlock).Margin = new Thickness(0);
        }

        private DataTable PhData
        {
            get { return StartUpTrans.DsTrans.Tables[0]; }
        }

        /// <summary>
        /// Lazily loads and caches the rows that the links point to; lblSo_ct_pb_TextChanged resets
        /// the cache.
        /// </summary>
        private DataTable TablePB
        {
            get
            {
                if (tblpb != null) return tblpb;

                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                // Self-join: returns rows whose stt_rec_tt points to a row whose stt_rec_pn is the
                // current voucher's stt_rec.
                string sql = "SELECT a.stt_rec, a.ma_ct, a.so_ct, a.so_ct0 FROM cttt30 a JOIN cttt30 b ON a.stt_rec_tt = b.stt_rec WHERE b.stt_rec_pn = @stt_rec";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.AddWithValue("@stt_rec", stt_rec);
                tblpb = Sql.ExcuteReader(cmd).Tables[0];
                return tblpb;
            }
        }

        private void pnlSo_ct_pb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var src = e.Source as TextBlock;
            if (src == null) return;
            // The trailing comma added for display is stripped so the text matches so_ct.
            string so_ct = src.Text.Trim(',');

            var row = TablePB.Rows.Cast<DataRow>().FirstOrDefault(x => x["so_ct"].ToString().Trim() == so_ct);
            if (row == null) return;
            string ma_ct = row["ma_ct"].ToString();
            string stt_rec = row["stt_rec"].ToString();
            // DMO vouchers open through BrowseHelper with the table name built from the code
            // ("so_ct_dmo"); other codes open in the voucher editor.
            if (ma_ct != "DMO")
                SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
            else
            {
                string tableSql = "so_ct_" + ma_ct.Trim().ToLower();
                BrowseHelper.DrillDownCodeBy(tableSql, stt_rec);
            }
        }

        protected override bool CheckCanDelete()
        {
            // Delete is refused when CheckCocp reports cost vouchers tied to this one.
            if (StartUp.CheckCocp(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
            {
                ExMessageBox.Show(5575, "Đã có chứng từ chi phí cho phiếu nhập mua!", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }
            return true;
        }

        protected override bool OnCanFocus(Cell cell)
        {
            // In grid GrdCtNK, the tien1 cell can be focused only when the row's sua_gia is
            // non-zero; null and DBNull count as 0.
            if (((FrameworkElement)cell.DataPresenter).Name.Equals("GrdCtNK"))
            {
                if (((FieldItem)cell.Field).Name == "tien1")
                {
                    Cell Cellsua_gia = cell.Record.Cells["sua_gia"];
                    decimal sua_gia = 0;
                    if (Cellsua_gia.Value != null && Cellsua_gia.Value != DBNull.Value)
                        sua_gia = (decimal)Cellsua_gia.Value;
                    if (sua_gia == 0)
                        return false;
                }
            }
            return base.OnCanFocus(cell);
        }

        private void pnlSo_ct_kt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Drill-down works only when DrillDownType is "1", matching the link styling set in
            // lblSo_ct_kt_info_TextChanged.
            if (BrowseHelper.DrillDownType != "1") return;
            var src = e.Source as TextBlock;
            if (src == null) return;
            string so_ct = src.Text.Trim().Trim(',');
            // Takes the first live detail line whose so_hdm equals the clicked number and whose
            // stt_rec_hdm is not blank; that value is opened as a PNK voucher.
            var row = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>()
                .Where(a => a.Row.RowState != DataRowState.Deleted && a.Row.RowState != DataRowState.Detached)
                .FirstOrDefault(x => so_ct == x["so_hdm"].ToString().Trim() && x["stt_rec_hdm"].ToString().Trim() != "");
            if (row == null) return;
            const string ma_ct = "PNK";
            string stt_rec = row["stt_rec_hdm"].ToString().Trim();
            SysFunc.EditVoucherFromBrowse(ma_ct, stt_rec, StartupBase.SysObj.M_ProcessName);
        }

        private void lblSo_ct_kt_info_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (pnlSo_ct_kt == null) return;
            pnlSo_ct_kt.Children.Clear();

            var src = sender as TextBox;
            if (src.Text.Trim() == "") return;

            // Split the string on commas
            string[] values = src.Text.Trim().Split(',');
            // Each entry is shown with ", " appended; blank entries are skipped, so an empty
            // so_hdm adds no link.
            for (var i = 0; i < values.Length; i++)
            {
                var str = values[i].Trim();
                if (str == "" || str == ",") continue;

                var tb = new TextBlock();
                tb.Text = str + ", ";
                // Entries look like links only when drill-down type is "1"; otherwise they are
                // plain text.
                if (BrowseHelper.DrillDownType == "1")
                {
                    tb.Foreground = Brushes.Blue;
                    tb.Margin = new Thickness(0, 0, 5, 0);
                    tb.Cursor = Cursors.Hand;
                    tb.TextDecorations = TextDecorations.Underline;
                }
                pnlSo_ct_kt.Children.Add(tb);
            }

            // The separator on the last entry is trimmed so the list does not end in a comma.
            if (pnlSo_ct_kt.Children.Count > 0)
            {
                var last = pnlSo_ct_kt.Children[pnlSo_ct_kt.Children.Count - 1] as TextBlock;
                last.Text = last.Text.Trim().Trim(',');
            }
        }

        private void btnKt_dhm_Click(object sender, RoutedEventArgs e)
        {
            // Only runs in edit mode.
            if (!IsInEditMode.Value) return;

            // Quantities are loaded first and totals recalculated before the header summary is
            // built.
            LaySLHDM();

            Sum_ALL();
            var row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Xử lý Combine 
            string ma_hdm_str = string.Join(", ",
                StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Select(x => x["so_hdm"].ToString().Trim()).Distinct()
                .ToArray());
            // Stores the distinct so_hdm values of all detail lines in view, joined with ", ", in
            // the header. Example: lines with A, A, B give "A, B".
            row["so_ct_kt_info"] = ma_hdm_str;
        }
        #endregion
	}
}

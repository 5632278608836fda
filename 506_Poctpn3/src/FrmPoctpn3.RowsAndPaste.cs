/*
 * Handles extra events of a voucher form: it shows the related voucher numbers as text blocks that
 * can open the linked voucher, keeps header lookup fields in step with their text boxes, and
 * deletes, copies or pastes several grid rows at once. Header values are read and written through
 * the first row view of StartUpTrans.DsTrans.Tables[0], which the handlers share. A paste runs in
 * a fixed order: OnPrepairPasteValuesIn validates codes for GrdCtgt and loads their lookup rows
 * into dsdm, then OnPastingLine runs for each line and fills dependent columns from dsdm, and
 * OnCompletedPasteValuesIn clears dsdm and recomputes the totals with Sum_ALL.
 */
using System;
using System.Collections.Generic;
using System.Linq;



using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.Windows.Media.Animation;
using System.Media;

using JalroTra;

using SysLib;
using LorlaNor;
using SmVoucherLib;

using SmErrorLib;
using LordeVik;
using InvtLib;
using ArapLib;
using SmReport;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Threading;
using SmDefine;
using Apttpb;
using System.Data.SqlClient;

namespace Poctpn3
{
    /// <summary>
    /// Interaction logic for FrmPoctpn3.xaml
    /// </summary>
    public partial class FrmPoctpn3 : SmVoucherLib.FormTrans
    {

        /// <summary>
        /// Rebuilds pnlSo_ct_tt with one TextBlock for each non-blank comma-separated entry and
        /// skips blank ones, so " A, ,B" gives the blocks "A," and "B". The click handler uses a
        /// block's position in the panel as its index into pn_info_bs.
        /// </summary>
        private void lblSo_ct_tt_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (pnlSo_ct_tt == null) return;

            // The panel is cleared before the text is checked, so an empty text leaves no blocks
            // behind.
            pnlSo_ct_tt.Children.Clear();

            TextBox t = sender as TextBox;
            if (t.Text.Trim() == "")
                return;

            string aa = t.Text.Trim();
            string[] aaList = aa.Split(',');

            for (int x = 0; x < aaList.Length; x++)
            {
                string Mactx = aaList[x].Trim();
                if (Mactx == "" || Mactx == ",")
                    continue;

                TextBlock tt = new TextBlock();
                tt.Text = Mactx + ",";

                // The blocks are styled as links only when drill-down type "1" is active, which is
                // the same condition the click handler checks.
                if (LorlaNor.BrowseHelper.DrillDownType == "1")
                {
                    //Drilldown
                    tt.Foreground = Brushes.Blue;
                    tt.Margin = new Thickness(0, 0, 5, 0);
                    tt.Cursor = System.Windows.Input.Cursors.Hand;
                    tt.TextDecorations = TextDecorations.Underline;
                }
                pnlSo_ct_tt.Children.Add(tt);
            }
            // Every block was given a trailing comma, so the last block has it trimmed off to end
            // the list cleanly.
            if (pnlSo_ct_tt.Children.Count > 0)
            {
                TextBlock tempTextBlock = (pnlSo_ct_tt.Children[pnlSo_ct_tt.Children.Count - 1] as TextBlock);
                tempTextBlock.Text = tempTextBlock.Text.Trim().Trim(',');
            }
        }
        /// <summary>
        /// Opens the voucher behind a clicked number. The clicked block's index in the panel
        /// selects the entry at the same position in the comma-separated pn_info_bs field. That
        /// entry is split on '_', and part 1 becomes the date and part 2 the record id, so the
        /// entry "a_b_c" opens record "c" with date "b".
        /// </summary>
        private void pnlSo_ct_tt_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (LorlaNor.BrowseHelper.DrillDownType != "1") return;

            TextBlock t = e.Source as TextBlock;
            int index = (sender as StackPanel).Children.IndexOf(t);

            if (t == null) return;

            // Nothing is opened when the header has no pn_info_bs data.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_info_bs"].ToString().Trim())) return;
            string[] infoStrList = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["pn_info_bs"].ToString().Split(',');
            string[] infoStr = infoStrList[index].Split('_')
                ;
            string dt = infoStr[1];
            string sttRec = infoStr[2];
            LorlaNor.SysFunc.EditVoucherFromBrowse(sttRec, dt, JalroTra.StartupBase.SysObj.M_ProcessName);
        }

        /// <summary>
        /// In edit mode, SearchInit refreshes the lookup for the typed code, and a found row
        /// supplies han_tt to txtHan_tt. If no row is found, the due field is left unchanged.
        /// </summary>
        private void txtma_thck_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            txtma_thck.SearchInit();
            if (txtma_thck.RowResult != null)
            {
                txtHan_tt.Text = txtma_thck.RowResult["han_tt"].ToString().Trim();
            }
        }

        /// <summary>
        /// In edit mode, leaving a non-empty so_ct0 box either creates a hidden first record in
        /// GrdCtgt when the grid is empty, or stores the text in Fieldso_ct0 and copies the tax
        /// note into ghi_chu of the first record.
        /// </summary>
        private void txtSo_ct0_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsInEditMode.Value && !String.IsNullOrEmpty(txtSo_ct0.Text.Trim()))
            {
                if (GrdCtgt.Records.Count == 0)
                {
                    GrdCtgt_AddNewRecord(null, null);
                    GrdCtgt.Records[0].Visibility = System.Windows.Visibility.Hidden;
                    change_Property();
                }
                else
                {
                    Fieldso_ct0 = txtSo_ct0.Text;
                    (GrdCtgt.Records[0] as DataRecord).Cells["ghi_chu"].Value = txtGc_thue.Text;
                }
            }
        }

        /// <summary>
        /// The fourth layout row is 64 pixels high when the horizontal scrollbar is collapsed and
        /// 85 when it is shown. The extra 21 pixels keep room for the bar.
        /// </summary>
        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            if (scrollViewer.ComputedHorizontalScrollBarVisibility == System.Windows.Visibility.Collapsed)
            {
                GrdLayout00.SetValue(GridLayout.RowHeightsProperty, "35,185,53,64,*,25,140");
            }
            else
            {
                GrdLayout00.SetValue(GridLayout.RowHeightsProperty, "35,185,53,85,*,25,140");
            }
        }

        private void txtMa_thue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The check is queued at Background priority, so it runs after pending higher-priority
            // dispatcher work, such as binding updates, has moved the new value into the header
            // row.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
            {
                if (!IsInEditMode.Value) return;
                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thue"].ToString().Trim().Equals("00"))
                {
                    // Tax code and rate are cleared only when the header code is "00", the header
                    // table has exactly two rows with a blank stt_rec in the first, and the first
                    // GrdCtgt record is the hidden one that txtSo_ct0_LostFocus creates.
                    if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows.Count == 2 && String.IsNullOrEmpty(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString().Trim()))
                        if (GrdCtgt.Records.Count != 0 && GrdCtgt.Records[0].Visibility == System.Windows.Visibility.Hidden)
                        {
                            txtMa_thue.Text = "";
                            txtThue_suat.Text = "";
                        }
                }
            }));
        }

        /// <summary>
        /// Copies the values at positions 106, 107 and 108 of the active cost row into the header's
        /// ma_kh_i, tk_i and loai_pb. The copy works by position, so it depends on the column order
        /// of the grid's table.
        /// </summary>
        private void GrdCp_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord dr = GrdCp.ActiveRecord as DataRecord;
            if (dr != null)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh_i"] = (dr.DataItem as DataRowView).Row.ItemArray[106];
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_i"] = (dr.DataItem as DataRowView).Row.ItemArray[107];
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_pb"] = (dr.DataItem as DataRowView).Row.ItemArray[108];
            }
        }

        private void txtMa_kh_i_TextChanged(object sender, TextChangedEventArgs e)
        {
            // SearchInit runs only for a non-empty code. Without a lookup result, ten_kh_cp and
            // ten_kh_cp2 keep their previous values.
            if (txtMa_kh_i.Text.Trim() != "") txtMa_kh_i.SearchInit();
            if (txtMa_kh_i.RowResult == null) return;
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp"] = txtMa_kh_i.RowResult["ten_kh"].ToString().Trim();
            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_kh_cp2"] = txtMa_kh_i.RowResult["ten_kh2"].ToString().Trim();
        }

        /// <summary>
        /// Lets the user pick attachments for the current voucher by its stt_rec and voucher type.
        /// A null result ends the handler. Otherwise the new ids and file names are appended to the
        /// header's existing doc_ids and doc_files through Doc.Concat.
        /// </summary>
        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string sttRec = drv["stt_rec"].ToString();
            Smdmdoc.Doc doc = Smdmdoc.Doc.GetFiles(sttRec, StartUpTrans.Ma_ct); if (doc == null) return;
            string doc_ids = drv["doc_ids"].ToString().Trim();
            string doc_files = drv["doc_files"].ToString().Trim();
            doc_ids = Smdmdoc.Doc.Concat(doc_ids, doc.Doc_Ids);
            doc_files = Smdmdoc.Doc.Concat(doc_files, doc.Doc_FileNames);
            drv["doc_ids"] = doc_ids;
            drv["doc_files"] = doc_files;
        }

        /// <summary>
        /// Applies a grid action to the selected records. GrdCtgt uses ma_ms as its key column and
        /// other grids use ma_vt. The action names other than "DEL" and "COPY" are ignored.
        /// </summary>
        protected override void OnMultiRecordAction(JalroTra.BasicGridView grd, string action)
        {
            if (grd == null) return;
            DataRecord[] records = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (records.Length == 0) return;

            string activeColumn = "ma_vt";
            if (grd.Name == "GrdCtgt") activeColumn = "ma_ms";

            switch (action)
            {
                case "DEL":
                    DelMultiRecord(records, grd as JalroTra.DataGridView, activeColumn);
                    break;
                case "COPY":
                    CopyMultiRecord(records, grd as JalroTra.DataGridView, activeColumn);

                    break;
            }
        }

        /// <summary>
        /// After a confirmation that defaults to No, any open cell edit is discarded. The rows of
        /// the selected records are then removed from the grid's underlying table, and the totals
        /// are recomputed.
        /// </summary>
        private void DelMultiRecord(DataRecord[] reccords, JalroTra.DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0) return;
            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            // The index to reselect after deletion comes from the active record, or from the first
            // selected record when no record is active.
            DataRecord dr = grd.ActiveRecord as DataRecord;
            if (dr == null)
                dr = reccords[0];


            int index = dr.Index;

            DataView dView = grd.DataSource as DataView;
            DataTable table = dView.Table;

            DataRow[] rowsToRemove = reccords.Select(item => (item.DataItem as DataRowView).Row).ToArray();
            foreach (DataRow row in rowsToRemove)
                table.Rows.Remove(row);

            // AcceptChanges commits every pending change in the table, not only the removals, so
            // all remaining rows return to the Unchanged state.
            table.AcceptChanges();

            this.Sum_ALL();

            if (grd.Records.Count == 0)
                return;

            // The remembered index is clamped to the new last row. For example, with 5 rows,
            // active index 4 and 2 rows deleted, 3 rows remain and index 2 is activated.
            if (index >= grd.Records.Count)
                index = grd.Records.Count - 1;

            grd.ActiveRecord = grd.Records[index];
        }

        private void CopyMultiRecord(DataRecord[] records, JalroTra.DataGridView grd, string activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
            this.Sum_ALL();
        }

        /// <summary>
        /// Runs once before a paste, only in edit mode and only into GrdCtgt. Pasted ma_kh codes
        /// must exist in dmkh with status = 1, and ma_thue codes must exist in dmthue30. If any
        /// code fails, the method stops without loading data. Otherwise the matching customer rows
        /// and v_dmthue30 rows are loaded into dsdm, so OnPastingLine can look them up in memory.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode) return;

            JalroTra.DataGridView gdr = cells.DataGrid as JalroTra.DataGridView;
            if (gdr == null || gdr.Name != "GrdCtgt") return;

            cells.AddErrorCode("ma_kh", CodeChecker.CheckNotExist("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1"));
            cells.AddErrorCode("ma_thue", CodeChecker.CheckNotExist("dmthue30", "ma_thue", cells.GetCodeValues("ma_thue")));


            base.OnPrepairPasteValuesIn(cells);

            if (cells.HasError) return;


            this.dsdm.Clear();
            this.dsdm.Load("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1");
            this.dsdm.Load("v_dmthue30", "ma_thue", cells.GetCodeValues("ma_thue"));

        }

        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            // With no dsdm, this returns before the base handler and Sum_ALL run. Otherwise the
            // cache is cleared and the totals are recomputed once for the whole paste.
            if (this.dsdm == null) return;
            this.dsdm.Clear();

            base.OnCompletedPasteValuesIn(cells);
            this.Sum_ALL();
        }

        protected override void OnPastingLine(PasteLineArgs e)
        {
            // Outside edit mode the line is marked handled, so nothing is written.
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }

            JalroTra.DataGridView grd = e.DataGrid as JalroTra.DataGridView;
            if (grd == null) return;

            int recordIndex = e.RecordIndex;
            DataRecord dRec = null;

            // A line past the last existing record gets a new record, and the line is dropped if
            // none can be created.
            if (recordIndex < grd.Records.Count)
                dRec = grd.Records[recordIndex] as DataRecord;
            else
            {
                dRec = grd.NewRecord();
                if (dRec == null) return;
            }


            foreach (DataPastedValue value in e.Values)
            {
                // Each pasted value is skipped when its field is read-only, when the record has no
                // cell for it, or when CanPaste or AllowPaste rejects it.
                if (value.Field.Settings.AllowEdit == false)
                    continue;

                Cell cell = dRec.Cells[value.Field];
                if (cell == null)
                    continue;


                if (!CanPaste(dRec, value.Field.Name, value.Value))
                    continue;

                if (!AllowPaste(cell))
                    continue;

                cell.Value = value.Value;

                #region Update batched columns

                DataRowView[] rows = null;
                DataRowView drv = null;

                // Writing a ma_kh or ma_thue also fills its dependent columns from the dsdm cache.
                switch (value.Field.Name)
                {
                    case "ma_kh":
                        rows = this.dsdm.FindRows("dmkh", "ma_kh", value.Value.ToString());
                        // Inside the switch, continue moves the foreach on to the next pasted
                        // value, so an unknown code leaves its dependent columns unchanged.
                        if (rows.Length == 0)
                            continue;

                        drv = rows[0] as DataRowView;
                        dRec.Cells["ten_kh"].Value = drv["ten_kh"];
                        dRec.Cells["ten_kh2"].Value = drv["ten_kh2"];
                        dRec.Cells["dia_chi"].Value = drv["dia_chi"];
                        dRec.Cells["ma_so_thue"].Value = drv["ma_so_thue"];

                        break;
                    case "ma_thue":
                        rows = this.dsdm.FindRows("v_dmthue30", "ma_thue", value.Value.ToString());
                        if (rows.Length == 0)
                            continue;

                        drv = rows[0] as DataRowView;
                        dRec.Cells["tk_thue_no"].Value = drv["tk_thue_no"];
                        dRec.Cells["thue_suat"].Value = drv["thue_suat"];

                        break;
                }
                #endregion
            }

            // The line is marked handled before the base call, and the tax recalculation runs last
            // so it sees every pasted and looked-up value.
            e.Handled = true;

            base.OnPastingLine(e);

            this.CalculateRecocordOnPasted(e, dRec);
        }
        private bool CanPaste(DataRecord rec, string colname, object value)
        {


            return true;
        }
        private bool AllowPaste(Cell cell)
        {

            return true;
        }
        /// <summary>
        /// Only for GrdCtgt, and only when the line supplied t_tien_nt without t_thue_nt or t_thue,
        /// so tax values given in the paste are kept. The tax is t_tien_nt × thue_suat / 100,
        /// rounded to M_ROUND_NT; for example, 1,000,000 at rate 10 gives a tax of 100,000 and a
        /// total of 1,100,000.
        /// </summary>
        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {

            JalroTra.DataGridView grd = e.DataGrid as JalroTra.DataGridView;
            if (grd == null || grd.Name != "GrdCtgt") return;

            if (e.Values.Any(x => x.Field.Name == "t_tien_nt") && !e.Values.Any(x => (x.Field.Name == "t_thue_nt" || x.Field.Name == "t_thue")))
            {
                decimal t_tien_nt = JalroTra.Sys.Data.ToDec(rec.Cells["t_tien_nt"].Value);
                decimal thue_suat = JalroTra.Sys.Data.ToDec(rec.Cells["thue_suat"].Value);
                decimal t_thue_nt = JalroTra.Sys.Data.ToDec(rec.Cells["t_thue_nt"].Value);
                // In the base currency, the foreign-currency amounts are mirrored into t_thue,
                // t_tien and t_tt.
                if (cbMa_nt.Text == SmVoucherLib.StartUpTrans.M_ma_nt0)
                {
                    rec.Cells["t_thue_nt"].Value = t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt * thue_suat / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_thue"].Value = t_thue_nt;
                    rec.Cells["t_tien"].Value = t_tien_nt;

                    rec.Cells["t_tt_nt"].Value = rec.Cells["t_tt"].Value = t_tien_nt + t_thue_nt;
                }
                else
                {
                    // In another currency, only the foreign-currency tax and total are set, and
                    // the base-currency columns keep their values.
                    rec.Cells["t_thue_nt"].Value = t_thue_nt = LorlaNor.SysFunc.Round(t_tien_nt * thue_suat / 100, SmVoucherLib.StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_tt_nt"].Value = t_tien_nt + t_thue_nt;
                }
            }
        }
    }

}

/*
 * Handles editing of a voucher's tax-detail grid (GrdCtgt), whose rows live in table 2 of
 * StartUpTrans.DsTrans; the first row of table 0's default view holds header values.
 * Update_thue_rc looks up a row's tax code, fills its rate, tax, total and account cells, then
 * recalculates form totals through Sum_ALL. The key handlers add, copy and delete grid rows, and
 * after a delete they rewrite the header tax sums. Every grid handler except RecordDelete does
 * nothing unless IsInEditMode.Value is true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using ExMessageBox = JalroTra.ExMessageBox;
using Infragistics.Windows.Editors;
using SmVoucherLib;
using LorlaNor;
using SmErrorLib;
using System.Windows.Threading;

namespace Poctpn3
{
    /// <summary>
    /// Interaction logic for FrmPoctpn3.xaml
    /// </summary>
    public partial class FrmPoctpn3 : FormTrans
    {
        /// <summary>
        /// Recomputes a row's tax from its ma_thue code, looked up in list "dmthue30"; when the
        /// lookup finds no row, no cell changes and no totals are recalculated.
        /// </summary>
        private void Update_thue_rc(DataRecord rec)
        {
            if (!IsInEditMode.Value) return;
            AutoCompleteTextBox thue = new AutoCompleteTextBox();
            thue.ListID = "dmthue30";
            thue.Text = rec.Cells["ma_thue"].Value.ToString().Trim();
            thue.SearchInit();

            decimal t_tien_nt = 0, t_tien = 0, thue_suat = 0;

            if (thue.RowResult != null)
            {
                rec.Cells["thue_suat"].Value = thue.RowResult["thue_suat"];

                t_tien_nt = ParseDecimal(rec.Cells["t_tien_nt"].Value, 0);
                t_tien    = ParseDecimal(rec.Cells["t_tien"].Value, 0);
                thue_suat = ParseDecimal(rec.Cells["thue_suat"].Value, 0);

                // In the base currency M_ma_nt0, the base columns copy the foreign ones so both
                // show the same rounded figure. Otherwise each is computed from its own amount
                // with its own rounding. Example: t_tien_nt 1000 at rate 10 gives t_thue_nt 100
                // and t_tt_nt 1100.
                if (cbMa_nt.Text == StartUpTrans.M_ma_nt0)
                {
                    rec.Cells["t_thue_nt"].Value = SysFunc.Round(t_tien_nt * thue_suat / 100,StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_thue"].Value    = rec.Cells["t_thue_nt"].Value;
                    rec.Cells["t_tt_nt"].Value   = SysFunc.Round(t_tien_nt + ParseDecimal(rec.Cells["t_thue_nt"].Value, 0),StartUpTrans.M_ROUND_NT);        
                    rec.Cells["t_tt"].Value      = rec.Cells["t_tt_nt"].Value;
                }
                else
                {
                    rec.Cells["t_thue_nt"].Value = SysFunc.Round(t_tien_nt * thue_suat / 100,StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_thue"].Value = SysFunc.Round(t_tien * thue_suat / 100,StartUpTrans.M_ROUND);
                    rec.Cells["t_tt_nt"].Value   = SysFunc.Round(t_tien_nt + ParseDecimal(rec.Cells["t_thue_nt"].Value, 0),StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_tt"].Value      = SysFunc.Round(t_tien + ParseDecimal(rec.Cells["t_thue"].Value, 0),StartUpTrans.M_ROUND);
                }

                rec.Cells["tk_thue_no"].Value = thue.RowResult["tk_thue_no"];
                // The first row's debit tax account is also written to the header row.
                if (rec.Index == 0) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_no"] = ((DataRecord)rec).Cells["tk_thue_no"].Value.ToString();
                AutoCompleteTextBox tkno = new AutoCompleteTextBox();
                tkno.ListID = "dmtk1";
                tkno.Text = ((DataRecord)rec).Cells["tk_thue_no"].Value.ToString().Trim();
                tkno.SearchInit();
                // The account lookup is tried a second time if the first search returns no row.
                if (tkno.RowResult == null) tkno.SearchInit();
                if (tkno.RowResult != null)
                {
                    rec.Cells["tk_cn"].Value = tkno.RowResult["tk_cn"];
                    rec.Cells["loai_tk_thue"].Value = tkno.RowResult["loai_tk"];
                }


                // Only the first row drives the header tax-code box. Calling its PreviewLostFocus
                // handler with null arguments reruns that handler's logic for the new code.
                if (rec.Index == 0)
                {
                    txtMa_thue.Text = thue.RowResult["ma_thue"].ToString();
                    txtMa_thue.SearchInit();
                    txtMa_thue_PreviewLostFocus(null, null);
                }
                Sum_ALL();
            }
        }
        /// <summary>
        /// Commits pending edits after a delete, then queues focus to the Save button at Background
        /// priority so it runs after the grid finishes its own processing.
        /// </summary>
        private void GrdCtgt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action) (()
                                   => {
                                       ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
                                   }));
        }

       
        /// <summary>
        /// F4 works only when the active row has a non-empty so_ct0. With no modifier it appends a
        /// row and moves to its ma_ms cell. With Ctrl it inserts a new row when nothing is
        /// selected, otherwise it copies the selected rows.
        /// </summary>
        private void GrdCtgt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            if(e.Key == Key.F4)
            {
                DataRecord dr = GrdCtgt.ActiveRecord as DataRecord;
                if (dr != null && dr.Cells["so_ct0"].Value != null && dr.Cells["so_ct0"].Value.ToString() != "")
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            NewRowCtGt();
                            GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
                            GrdCtgt.ActiveCell = (GrdCtgt.ActiveRecord as DataRecord).Cells["ma_ms"];
                            break;
                        case ModifierKeys.Control:
                            DataRecord[] records = ((BasicGridView)GrdCtgt).GetSelectedRecords().Cast<DataRecord>().ToArray();
                            if (records.Length == 0)
                                InsertRecord(() =>
                                             { NewRowCtGt(); },GrdCtgt, "ma_ms");
                            else
                                CopyMultiRecord(records,GrdCtgt, "ma_ms");
                            break;

                    }
            }
            else if(e.Key == Key.F8)
            {
                // F8 deletes either the active row or all selected rows, after a Yes/No prompt
                // whose text depends on which case applies.
                var records = ((BasicGridView)GrdCtgt).GetSelectedRecords();
                if(records.Length == 0)
                {
                    if (ExMessageBox.Show(365, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question,
                        MessageBoxResult.No) == MessageBoxResult.No) return;
                }else
                    if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo,
                                      MessageBoxImage.Question,
                                      MessageBoxResult.No) == MessageBoxResult.No) return;
                  
                DataRecord dr;
                dr = GrdCtgt.ActiveRecord as DataRecord;
                // With no active record, the first selected record stands in for it.
                if(dr == null && records.Length > 0)
                dr = records[0] as DataRecord;
            
                if (dr != null)
                {
                    int acRow = 0;
                    int coIndex = 0;
                    var activerecord = GrdCtgt.ActiveCell;
                    // Deleting the only row adds a blank row first so the grid is not left empty.
                    // Deleting the last row targets the previous row as the next active one. Any
                    // other delete leaves acRow at 0.
                    if(dr.Index == 0 )
                    {
                        if(GrdCtgt.Records.Count == 1)
                        GrdCtgt_AddNewRecord(null, null);
                    }
                    else if (dr.Index == GrdCtgt.Records.Count - 1)
                    {
                        acRow = dr.Index - 1;
                    }

                    coIndex = GrdCtgt.ActiveCell == null? 0 : GrdCtgt.ActiveCell.Field.Index;
                    // Pending cell edits are discarded before the underlying DataRows are removed.
                    GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                    if (coIndex >= 0)
                    {
                        // The single-row path removes the active row. The multi-row path removes
                        // each selected row, whether or not the active row is among them.
                        if (records.Length == 0)
                            StartUpTrans.DsTrans.Tables[2].Rows.Remove((dr.DataItem as DataRowView).Row);
                        else
                        {
                            foreach(DataRecord r in records)
                                StartUpTrans.DsTrans.Tables[2].Rows.Remove((r.DataItem as DataRowView).Row);
                            
                        }

                        // Commits all pending changes in table 2.
                        StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                        if (GrdCtgt.Records.Count > 0)
                        {
                            // Clamps acRow to the last index. Example: three rows, delete index 2,
                            // so acRow is 1; two rows remain and record 1 becomes active.
                            GrdCtgt.ActiveRecord = GrdCtgt.Records[acRow > GrdCtgt.Records.Count - 1? GrdCtgt.Records.Count - 1: acRow];
                        }

                        // Header tax totals are re-summed only over the detail rows that pass the
                        // view's current RowFilter.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"] =
                            StartUpTrans.DsTrans.Tables[2].Compute("sum(t_thue_nt)",
                                                                   StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter);

                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] =
                            StartUpTrans.DsTrans.Tables[2].Compute("sum(t_thue)",
                                                                   StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter);

                        Sum_ALL();
                    }
                    // The header's stt_rec is passed to DeleteVoucher_pn3 on every confirmed
                    // delete that found a record.
                    string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                    StartUp.DeleteVoucher_pn3(stt_rec);
                }


            }
        }

        /// <summary>
        /// Reads the live keyboard state instead of e.Key. Ctrl+N appends a row. Ctrl+Tab commits
        /// edits, moves focus to Save and marks the event handled so Tab does not move within the
        /// grid.
        /// </summary>
        private void GrdCtgt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCtGt();
                GrdCtgt.ActiveRecord = GrdCtgt.Records[GrdCtgt.Records.Count - 1];
            }
            if (Keyboard.IsKeyDown(Key.Tab) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                GrdCtgt.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Field visibility is refreshed on every click. TyGiaValueChange runs only when the box is
        /// unchecked and the sender's runtime type name is exactly "CheckBox", so calls that pass
        /// another sender skip it.
        /// </summary>
        private void ChkSuaTien_Click(object sender, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();
            if (ChkSuaTien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
            {
                TyGiaValueChange();
            }
        }
    }
}

/*
 * Recomputes the tax totals of a transaction form and handles the keys that add, copy and delete
 * rows in its item grid. Tinh1hdthue reads the amount and cost totals from the first header row
 * (Tables[0], view row 0), applies a tax rate and writes the tax and payment totals back. F4 and
 * Ctrl+N add rows only when the active row already has an item code. F8 asks for confirmation,
 * removes rows from Tables[1], re-sums the header totals over the current row filter and then
 * calls Sum_ALL.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmVcLib4;
using System.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor;
using System.Linq;
using System.Windows.Threading;
using SmDefine;
using ZalsaNex;
namespace Inctpng
{
    public partial class FrmInctpng : FormTrans
    {
        #region Tinh1hdthue
        private void Tinh1hdthue()
        {
            // When the multi-invoice flag is off and manual tax editing is checked, the method
            // returns at once, so the tax amounts already on the header stay as they are.
            if (!IsCheckedNhieu_hdThue.Value && ChkSuaTienThue.IsChecked == true) return;
            DataRowView curRowCt = (DataRowView)StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal m_t_tien_nt, m_t_tien, m_t_cp_nt, m_t_cp;
            decimal m_thue_suat, m_t_thue_nt = 0, m_t_thue = 0;
            m_t_tien_nt = Sys.Data.ToDec(curRowCt["t_tien_sau_ck_nt"]);
            m_t_tien = Sys.Data.ToDec(curRowCt["t_tien_sau_ck"]);
            m_t_cp_nt = Sys.Data.ToDec(curRowCt["t_cp_nt"]);
            m_t_cp = Sys.Data.ToDec(curRowCt["t_cp"]);
            // The taxable base is the amount after discount plus costs, rounded separately for
            // foreign and base currency. For example, 1000 after discount plus 50 cost at a rate
            // of 10 gives a base of 1050, a tax of 105 and a payment total of 1155.
            m_t_tien_nt = SysFunc.Round(m_t_tien_nt + m_t_cp_nt, StartUpTrans.M_ROUND_NT);
            m_t_tien = SysFunc.Round(m_t_tien + m_t_cp, StartUpTrans.M_ROUND);
            // With exactly one tax-grid record, its rate is used and its cells are overwritten.
            // With zero or several records, the rate comes from the header's thue_suathd and the
            // tax grid is left untouched.
            if (GrdCtgt.Records.Count == 1)
            {
                DataRecord record_tax = GrdCtgt.Records[0] as DataRecord;
                m_thue_suat = ParseDecimal(record_tax.Cells["thue_suat"].Value, 0);
                m_t_thue_nt = SysFunc.Round((m_thue_suat * m_t_tien_nt) / 100, StartUpTrans.M_ROUND_NT);
                m_t_thue = SysFunc.Round((m_thue_suat * m_t_tien) / 100, StartUpTrans.M_ROUND);
                record_tax.Cells["t_tien_nt"].Value = m_t_tien_nt;
                record_tax.Cells["t_tien"].Value = m_t_tien;
                record_tax.Cells["t_thue_nt"].Value = m_t_thue_nt;
                record_tax.Cells["t_thue"].Value = m_t_thue;
                record_tax.Cells["t_tt_nt"].Value = m_t_thue_nt + m_t_tien_nt;
                record_tax.Cells["t_tt"].Value = m_t_thue + m_t_tien;
            }
            else
            {
                m_thue_suat = ParseDecimal(curRowCt["thue_suathd"], 0);
                m_t_thue_nt = SysFunc.Round((m_thue_suat * m_t_tien_nt) / 100, StartUpTrans.M_ROUND_NT);
                m_t_thue = SysFunc.Round((m_thue_suat * m_t_tien) / 100, StartUpTrans.M_ROUND);
            }

            // The header totals are written in both branches, so they always match the tax just
            // computed.
            curRowCt["t_thue"] = m_t_thue;
            curRowCt["t_thue_nt"] = m_t_thue_nt;
            curRowCt["t_tt"] = m_t_tien + m_t_thue;
            curRowCt["t_tt_nt"] = m_t_tien_nt + m_t_thue_nt;
        }
        #endregion

        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            // If the multi-invoice box is checked, Alt+3 is sent as a keystroke. Otherwise focus
            // moves to txtMa_Tc once the dispatcher reaches background priority.
            if (ChkSuanhieu_hdthue.IsChecked == true)
                Win32.SendKey(ModifierKeys.Alt, Key.D3);
            else this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtMa_Tc.IsFocus = true;
            }), DispatcherPriority.Background);
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            // Keys are ignored unless the form is in edit mode.
            if (!IsInEditMode.Value) return;
            switch (e.Key)
            {
                case Key.F4:
                    DataRecord recordActive = GrdCt.ActiveRecord as DataRecord;
                    // A new row is offered only when the active record has a non-empty ma_vt, so a
                    // blank row is never followed by another.
                    if (recordActive != null && recordActive.Cells["ma_vt"].Value != null && recordActive.Cells["ma_vt"].Value.ToString() != "")
                        switch (Keyboard.Modifiers)
                        {
                            // Plain F4 appends a row, then makes the last record active with its
                            // ma_vt cell as the active cell.
                            case ModifierKeys.None: NewRowCt(); GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1]; GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"]; break;
                            case ModifierKeys.Control:
                                // With no selection, Ctrl+F4 inserts one new row. Otherwise the
                                // selected records are copied.
                                DataRecord[] selRecords = GrdCt.GetSelectedRecords().Cast<DataRecord>().ToArray(); if (selRecords.Length == 0) InsertRecord(() => NewRowCt(), GrdCt, "ma_vt");
                                else CopyMultiRecord(selRecords, GrdCt, "ma_vt");
                                break;
                        }
                    break;
                case Key.F8:
                    Record[] selRec = GrdCt.GetSelectedRecords();
                    if (selRec.Length == 0)
                    {
                        // The dialog defaults to No, so the row is deleted only after an explicit
                        // Yes.
                        if (ExMessageBox.Show(630, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                    }
                    else
                    {
                        if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                    }
                    #region code del
                    DataRecord recordDel = GrdCt.ActiveRecord as DataRecord;
                    // With no active record, the first selected record anchors the repositioning.
                    if (recordDel == null && selRec.Length != 0) recordDel = selRec[0] as DataRecord;
                    if (recordDel != null)
                    {
                        int curIndex = 0;
                        int curcolumn = 0;
                        Cell curCell = GrdCt.ActiveCell;
                        // Deleting the only row first adds a fresh one through GrdCt_AddNewRecord.
                        // For any row other than the last, curIndex stays 0, so the first record
                        // becomes active afterwards.
                        if (recordDel.Index == 0)
                        {
                            if (GrdCt.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else if (recordDel.Index == GrdCt.Records.Count - 1)
                        {
                            curIndex = recordDel.Index - 1;
                        }
                        curcolumn = (GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index);
                        // Pending cell edits are discarded before rows are removed from the table
                        // under them.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (curcolumn >= 0)
                        {
                            // Each row is taken from its record's own data item, whatever the
                            // view's order.
                            if (selRec.Length == 0)
                                StartUpTrans.DsTrans.Tables[1].Rows.Remove((recordDel.DataItem as DataRowView).Row);
                            else
                                foreach (DataRecord dr in selRec)
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove((dr.DataItem as DataRowView).Row);
                            // AcceptChanges commits the removals, so the rows are gone from the
                            // table rather than kept as deleted.
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                            // The target index is clamped to the remaining records. With 3 rows
                            // and the last (index 2) deleted, curIndex is 1 and 2 records remain,
                            // so record 1 becomes active.
                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[(curIndex > GrdCt.Records.Count - 1) ? GrdCt.Records.Count - 1 : curIndex];
                            // The sums cover only the rows that pass the detail view's filter.
                            // With no such rows, Compute returns DBNull rather than zero.
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt0"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien_nt0)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien0"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(tien0)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp_nt"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(cp_nt)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_cp"] = StartUpTrans.DsTrans.Tables[1].Compute("sum(cp)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter);
                            Sum_ALL();
                        }
                    }
                    #endregion
                    break;
            }
        }
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;
            // Ctrl+N repeats plain F4: it appends a row only when the active record has an item
            // code.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                DataRecord recordActive = GrdCt.ActiveRecord as DataRecord;
                if (recordActive != null && recordActive.Cells["ma_vt"].Value != null && recordActive.Cells["ma_vt"].Value.ToString() != "") { NewRowCt(); GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1]; GrdCt.ActiveCell = (GrdCt.Records[GrdCt.Records.Count - 1] as DataRecord).Cells["ma_vt"]; }
            }
        }

        private bool GrdCtgt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            // A row is refused only when the box is explicitly unchecked and the tax grid already
            // has a record. A checked or indeterminate box, or an empty grid, goes on to
            // NewRowCtGt.
            if (!ChkSuanhieu_hdthue.IsChecked == true && GrdCtgt.Records.Count > 0)
                return false;
            else
                return NewRowCtGt();
        }
    }
    }

/*
 * Handles the detail-line grid of a voucher form, whose rows live in DsTrans.Tables[1] and link to
 * the first header row of Tables[0] through stt_rec. Key shortcuts and the grid's add-record hook
 * all create lines through NewRowCt. F8 deletes the active line, and a follow-up handler moves
 * focus to a tax field after a deletion. Every grid handler does nothing outside edit mode. All
 * except the deletion handler also do nothing for an e-invoice. When editing ends, grid columns
 * are re-shown for the header's currency.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using FormTrans = SmVoucherLib.FormTrans;

namespace SOCTPN4
{
    /// <summary>
    /// Interaction logic for FrmSOCTPN4.xaml
    /// </summary>
    public partial class FrmSOCTPN4 : FormTrans
    {
        /// <summary>
        /// Builds a detail row for the current header and numbers it one above the highest stt_rec0
        /// of that header's lines. For example, if the maximum parses to 5, row becomes 6 and is
        /// formatted with the system variable M_FORMAT_stt_rec0. The warehouse is inherited from
        /// the last line, and the amount and quantity fields start at zero.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow dr;
                dr = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].NewRow();
                dr["stt_rec"] = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                int row = 0, row0 = 0;
                string ma_kho_i = "";

                if (SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    // The maximum is taken over the stt_rec0 strings as text, not as numbers. If
                    // the header has no lines, Max returns null and row0 stays 0. A value that
                    // fails to parse also leaves row0 at 0.
                    var drmax = (from DataRow b in SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AsEnumerable() where (b.Field<string>("stt_rec") == SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()) select b).Max(x => x.Field<string>("stt_rec0"));
                    if (drmax != null)
                        Int32.TryParse(drmax.ToString(), out row0);
                    // Reads the view row at the position of the last grid record, so the new line
                    // gets the same ma_kho_i as the previous one. With no lines, it stays empty.
                    ma_kho_i = SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView[GrdCt.Records.Count - 1]["ma_kho_i"].ToString();
                }
                row = row0;
                row++;
                dr["stt_rec0"] = string.Format((JalroTra.StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0")).ToString(),row );
                dr["ma_ct"] = SmVoucherLib.StartUpTrans.Ma_ct;
                // If the header date is empty, today's date is used.
                dr["ngay_ct"] = (txtNgay_ct.Value == null ? System.DateTime.Now.Date : txtNgay_ct.dValue.Date);
                dr["ma_kho_i"] = ma_kho_i;
                dr["km_ck"] = 0;
                dr["so_luong"] = 0;
                dr["gia_nt2"] = 0;
                dr["tien_nt2"] = 0;
                dr["tl_ck"] = 0;
                dr["ck_nt"] = 0;
                dr["gia_nt"] = 0;
                dr["tien_nt"] = 0;
                dr["gia2"] = 0;
                dr["tien2"] = 0;
                dr["gia"] = 0;
                dr["tien"] = 0;
                dr["ck"] = 0;
                dr["ton13"] = 0;
                dr["ton13_dvt_hai"] = DBNull.Value;

                // Runs on the row while it is still detached, before it joins the table.
                LoadDmfixDmkho(dr, "ma_kho_i");

                SmVoucherLib.FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, SmVoucherLib.StartUpTrans.Ma_ct, SmVoucherLib.StartUpTrans.DsTrans.Tables[1].DefaultView, dr, 1);
                
                // The row is added last, so the grid first sees it with every field already
                // filled.
                SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Add(dr);

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Only acts when a header row exists. It sets the grid's field visibility for the header
        /// currency and reloads loaddataDu13 unless the ending action was btnSave. Voucher_Ma_nt0's
        /// Value becomes true only when the currency equals M_ma_nt0.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            if (SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                IsVisibilityFieldsXamDataGrid(SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                if (menuItemName.Equals("btnSave") == false)
                {
                    loaddataDu13();
                }
                Voucher_Ma_nt0.Text = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(SmVoucherLib.StartUpTrans.M_ma_nt0);
            }
        }

      
        /// <summary>
        /// Always returns true, and its arguments are not read, so it can be called with nulls as
        /// the F8 branch does.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, Infragistics.Windows.DataPresenter.Events.EditModeEndedEventArgs e)
        {
            if (IsInEditMode.Value == false) return true;
            if (base.IsEInvoice) return true;
            NewRowCt();

            return true;
        }
        /// <summary>
        /// After a deletion, focus goes to txtTk_thue_co when M_MUTI_TAX_HDDT is "1", otherwise to
        /// txtMa_thue.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, Infragistics.Windows.DataPresenter.Events.RecordsDeletedEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                txtTk_thue_co.IsFocus = true;
                return;
            }
            txtMa_thue.IsFocus = true;
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            if (base.IsEInvoice) return;
            int recordIndex = 0, activeCellIndex = 0;
            switch (e.Key)
            {
                case Key.F4:
                    Infragistics.Windows.DataPresenter.DataRecord record = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    // F4 does nothing unless the active line already has a ma_vt, so a blank line
                    // cannot spawn another.
                    if (record == null || record.Cells["ma_vt"].Value == null || record.Cells["ma_vt"].Value.ToString() == "") return;
                    switch (Keyboard.Modifiers)
                    {
                        case (ModifierKeys.Control):
                            // Ctrl+F4 hands NewRowCt, the grid and the ma_vt field to
                            // InsertRecord. Plain F4 appends a line at the end and puts the cursor
                            // on its ma_vt cell.
                            InsertRecord(new Action(() => NewRowCt()), this.GrdCt, "ma_vt");
                            break;
                        case (ModifierKeys.None):
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"];
                            break;
                        default:
                            break;
                    }
                    
                    break;
                case Key.F5:
                    Button_Click(null,null);
                    break;
                case Key.F8:
                    // Deletion proceeds only on Yes, and No is the default button.
                    if (JalroTra.ExMessageBox.Show(1525, JalroTra.StartupBase.SysObj, "Có xóa dòng ghi hiện thời không?", "Ledger Suite .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) break;
                    Infragistics.Windows.DataPresenter.DataRecord recorddel = GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                    if (recorddel != null)
                    {
                        recordIndex = 0;
                        activeCellIndex = (GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index);


                        // When the only line is deleted, a blank line is added first so the grid
                        // never empties. Deleting the last of several lines targets the one before
                        // it: with 3 records and index 2 deleted, recordIndex is 1. Any other
                        // deletion leaves recordIndex at 0.
                        if (recorddel.Index  == 0)
                        {
                            if (GrdCt.Records.Count == 1)
                            {
                                GrdCt_AddNewRecord(null, null);
                            }
                        }else if( recorddel.Index == (GrdCt.Records.Count - 1))
                        {
                            recordIndex = recorddel.Index - 1;
                        }
                        // Discards the pending cell edit before its row is removed.
                        GrdCt.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (activeCellIndex >= 0)
                        {
                            // Removes the record's own row, whatever the view's order.
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].Rows.Remove((recorddel.DataItem as DataRowView).Row);
                            // AcceptChanges commits every pending change in the detail table, not
                            // only this removal.
                            SmVoucherLib.StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                            if (GrdCt.Records.Count > 0)
                            {
                                // Clamps the target index to the last remaining record.
                                GrdCt.ActiveRecord = GrdCt.Records[recordIndex > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : recordIndex];
                            }
                            Sum_ALL();
                        }
                    }
                   break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ctrl+N reads the live keyboard state and appends a line like plain F4, but without
        /// requiring a ma_vt on the active line.
        /// </summary>
        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            if (base.IsEInvoice) return;
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                GrdCt.ActiveCell = (GrdCt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells["ma_vt"];
            }
        }

        private void GrdCt_EditModeStarted(object sender, Infragistics.Windows.DataPresenter.Events.EditModeStartedEventArgs e)
        {
        }
    }
}

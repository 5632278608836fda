/*
 * Manages the detail lines (Tables[1]) of a voucher whose header is the first row of Tables[0]'s
 * default view, and recomputes the header totals from those lines. New lines come from NewRowCt,
 * which numbers each line after the largest existing stt_rec0. When the unit uses e-invoice
 * service "4", NewRowCt also caps the number of lines. In the detail grid, Ctrl+N and F4 add or
 * copy lines, F5 opens a receipt-price picker for the active item, and F8 deletes lines.
 * UpdateTotal writes the quantity and amount sums back to the header after a price is picked and
 * after a deletion. When edit mode ends, the base-currency flag and the stock figures are
 * refreshed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra.ControlLib;
using static JalroTra.Sys;
using Infragistics.Windows.Controls;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using InvtLib;
using FrmINCTPXV_PN = INSOCTPXE.FrmINSOCTPXE_PN;

namespace ZCINCTPXV
{
    public partial class FrmINCTPXV
    {
        /// <summary>
        /// Sums the detail lines whose stt_rec matches the header and stores the results in the
        /// header columns t_so_luong, t_tien_nt, t_tien_nt2, t_tien and t_tien2. It returns at once
        /// in view mode, so a voucher opened read-only is not changed. Any exception is logged, and
        /// header columns already assigned before the failure keep their new values.
        /// </summary>
        private void UpdateTotal()
        {
            try
            {
                if (currActionTask == ActionTask.View) return;

                // Accepting changes drops rows marked Deleted from the table. The LINQ sums below
                // read every row's fields, and reading a field of a deleted row throws.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                decimal tien_nt;
                // Compute yields DBNull when no line matches, so its string is empty and TryParse
                // leaves 0. A voucher with no lines therefore gets a quantity total of 0. Despite
                // its name, tien_nt holds the quantity sum here.
                decimal.TryParse(StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"] + "'").ToString(), out tien_nt);
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = tien_nt;

                decimal tong_tien_nt = 0;
                decimal tong_tien_nt2 = 0, t_t_nt2 = 0;
                decimal tong_tien = 0, t_t = 0;
                decimal tong_tien2 = 0, t_t2 = 0;

                // Sum over decimal? skips null cells, so lines with tien_nt values 10, null and 5
                // give 15.
                Decimal? sumOfTienNt = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                    .Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
                    .Sum(x => x.Field<decimal?>("tien_nt"));
                if (sumOfTienNt != null)
                    Decimal.TryParse(sumOfTienNt.ToString(), out tong_tien_nt);

                Decimal? sumOfTienNt2 = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                    .Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
                    .Sum(x => x.Field<decimal?>("tien_nt2"));
                if (sumOfTienNt2 != null)
                    Decimal.TryParse(sumOfTienNt2.ToString(), out tong_tien_nt2);

                // When the voucher currency differs from the base currency M_ma_nt0, the
                // foreign-currency totals are rounded with M_ROUND_NT. Otherwise the same totals
                // use the base rounding M_ROUND. The comparison trims both sides and is
                // case-sensitive.
                if (!txtma_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    tong_tien_nt = SysFunc.Round(tong_tien_nt, StartUpTrans.M_ROUND_NT);
                    tong_tien_nt2 = SysFunc.Round(tong_tien_nt2, StartUpTrans.M_ROUND_NT);
                }
                else
                {
                    tong_tien_nt = SysFunc.Round(tong_tien_nt, StartUpTrans.M_ROUND);
                    tong_tien_nt2 = SysFunc.Round(tong_tien_nt2, StartUpTrans.M_ROUND);
                }

                t_t_nt2 = tong_tien_nt2;

                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt"] = tong_tien_nt;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien_nt2"] = t_t_nt2;

                // Base-currency amounts are summed the same way but are always rounded with
                // M_ROUND, whatever the voucher currency.
                Decimal? sumOfTien = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                    .Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
                    .Sum(x => x.Field<decimal?>("tien"));
                if (sumOfTien != null)
                    Decimal.TryParse(sumOfTien.ToString(), out tong_tien);

                Decimal? sumOfTien2 = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                    .Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString())
                    .Sum(x => x.Field<decimal?>("tien2"));
                if (sumOfTien2 != null)
                    Decimal.TryParse(sumOfTien2.ToString(), out tong_tien2);

                t_t = tong_tien;
                t_t2 = tong_tien2;

                tong_tien = SysFunc.Round(t_t, StartUpTrans.M_ROUND);
                tong_tien2 = SysFunc.Round(t_t2, StartUpTrans.M_ROUND);

                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien"] = tong_tien;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_tien2"] = tong_tien2;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Grid hook for adding a record. It adds nothing and returns false when IsEInvoice is set;
        /// otherwise it returns NewRowCt's result. The F8 handler also calls it with null arguments
        /// so the grid gets a blank line before its only line is deleted.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            return !IsEInvoice && NewRowCt();
        }

        /// <summary>
        /// Returns true only when all three of these hold: setting M_SD_HDDT is "1", the unit's
        /// registration (tkhddtdv linked to tkhddt by ma_kn) has dich_vu_hddt "4", and the row
        /// chosen in txtMa_qs has is_hddt "1". It always refreshes StartUp.qsResult from a fresh
        /// txtMa_qs search first, even when it returns false.
        /// </summary>
        private bool IsFastEinvoice(string ma_dvcs)
        {
            txtMa_qs.SearchInit();
            StartUp.qsResult = txtMa_qs.RowResult;

            if (StartUp.M_SD_HDDT.Trim().Equals("1"))
            {
                string sql = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
                SqlCommand cmd = new SqlCommand(sql);
                // A null unit code is sent as an empty string, so the parameter always carries a
                // value.
                cmd.Parameters.AddWithValue("@ma_dvcs", ma_dvcs ?? string.Empty);
                DataTable tbMaKN = JalroTra.Sql.ExcuteReader(cmd).Tables[0];
                // A unit with no registration row is treated as not using this e-invoice service.
                if (tbMaKN.Rows.Count == 0) return false;

                if (tbMaKN.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
                    return (int)GetSd_hddt_yn(StartUp.qsResult["is_hddt"]) == 1;

                return false;
            }

            return false;
        }

        /// <summary>
        /// Appends one blank detail line tied to the current header and returns true. It returns
        /// false when the e-invoice line limit refuses the line, or when an exception occurs, which
        /// is logged.
        /// </summary>
        private bool NewRowCt()
        {
            try
            {
                if (IsFastEinvoice(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString()))
                {
                    // Counts the lines in the view plus the one about to be added. For example,
                    // with M_LIMIT_HDDT_CT at 10 and 10 lines present, 11 > 10, so the line is
                    // refused with a message.
                    int dataRowsCount = StartUpTrans.DsTrans.Tables[1].DefaultView.Count + 1;

                    if (dataRowsCount > StartUp.M_LIMIT_HDDT_CT)
                    {
                        ExMessageBox.Show(8015, "Số dòng chi tiết hóa đơn không được lớn hơn khai báo!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return false;
                    }
                }
                {
                    DataRow r = StartUpTrans.DsTrans.Tables[1].NewRow();
                    r["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];

                    int stt;
                    string sttString;
                    stt = 1;
                    // The next number is the largest stt_rec0 among this voucher's non-deleted
                    // lines, plus one. With "001", "002" and "005" present, Max gives "005", so
                    // stt becomes 6. Max compares strings, so this matches numeric order only when
                    // all numbers share the same padded width. With no lines, Max returns null and
                    // stt stays 1.
                    sttString = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Max(x => x.Field<string>("stt_rec0"));
                    if (sttString != null)
                    {
                        int.TryParse(sttString.ToString(), out stt);
                        stt = stt + 1;
                    }
                    r["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, stt);

                    r["ma_ct"] = StartUpTrans.Ma_ct;
                    // The line date falls back to today's date when the header date is empty.
                    r["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.Value;

                    // Prices, amounts and stock fields start at 0 rather than DBNull, so the
                    // totals and later calculations read numbers.
                    r["gia_nt"] = 0;
                    r["gia"] = 0;
                    r["tien_nt"] = 0;
                    r["tien"] = 0;

                    r["gia_nt2"] = 0;
                    r["tien_nt2"] = 0;
                    r["gia2"] = 0;
                    r["tien2"] = 0;

                    r["ton13"] = 0;
                    r["ton13_dvt_hai"] = 0;

                    // Free code fields are carried from the existing lines in the view into the
                    // new row before it is added, so only earlier lines are seen.
                    FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, r, 1);

                    // Callers then activate the last grid record, which assumes the new row is
                    // displayed last.
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(r);
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
        }

        /// <summary>
        /// After lines are deleted, focus moves to the Save button at background priority, so the
        /// move happens after the grid finishes its own work.
        /// </summary>
        private void GrdCt_RecordDelete(object sender, RecordsDeletedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                (((FrameworkElement)Toolbar).FindName("btnSave") as ToolBarButton).Focus();
            }));

            // This applies when the header flag sd_hddt_yn is "1", the base currency code does not
            // contain "VND", and the voucher currency equals the base currency. In that case the
            // e-invoice tab opens and the invoice exchange-rate box is focused with its text
            // selected.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Trim() == "1"
                && !StartUpTrans.M_ma_nt0.Contains("VND")
                && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().ToUpper() == StartUpTrans.M_ma_nt0)
            {
                TabInfo.SelectedItem = tabHDDT;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
                {
                    txtTy_gia_hd.SelectAll();
                    txtTy_gia_hd.Focus();
                }));
            }
        }

        private void GrdCt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Shortcuts work only in edit mode.
            if (!IsInEditMode.Value) return;

            #region CtrlN
            // Ctrl+N is read from the live keyboard state rather than e.Key. NewRowCt's result is
            // not checked, so when the limit refuses a line, the existing last record receives the
            // cursor.
            if (!IsEInvoice && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.N))
                    && (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)
                     || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)))
            {
                NewRowCt();
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                // The cursor lands on the ma_vt (item) cell of the last record.
                GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
            }
            #endregion
        }

        private void GrdCt_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // KeyUp shortcuts are ignored outside edit mode and for e-invoice vouchers.
            if (!IsInEditMode.Value) return;
            if (IsEInvoice) return;

            switch (e.Key)
            {
                case Key.F4:
                    {
                        // Entering edit mode makes the cell editor the focused element. If that
                        // editor is an autocomplete box (matched by type name) whose
                        // CheckLostFocus fails, the key is dropped.
                        GrdCt.ExecuteCommand(DataPresenterCommands.StartEditMode);
                        if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                        {
                            AutoCompleteTextBox txt = (Keyboard.FocusedElement as TextBoxAutoComplete).ParentControl;
                            if (!txt.CheckLostFocus()) return;
                        }

                        switch (Keyboard.Modifiers)
                        {
                            // F4 with no modifier appends a line. Ctrl+F4 either inserts a new
                            // line through InsertRecord, using NewRowCt as the row creator, or
                            // copies the selected records when there are any. Other modifier
                            // combinations do nothing.
                            case ModifierKeys.None:
                                NewRowCt();
                                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                                GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"];
                                break;
                            case ModifierKeys.Control:
                                {
                                    DataRecord[] dataRecords = GrdCt.GetSelectedRecords().Cast<DataRecord>().ToArray();
                                    if (dataRecords.Length == 0)
                                        InsertRecord(() => { NewRowCt(); }, GrdCt, "ma_vt");
                                    else

                                        CopyMultiRecord(dataRecords, GrdCt, "ma_vt");
                                }
                                break;
                        }
                    }
                    break;
                case Key.F5:
                    {
                        // F5 runs only when the active record is a data row. It needs a non-empty
                        // item code in the ma_vt editor.
                        if ((GrdCt.ActiveRecord != null) && (GrdCt.ActiveRecord.RecordType == RecordType.DataRecord))
                        {
                            CellValuePresenter editor = CellValuePresenter.FromCell((GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"]);
                            if (editor != null)
                            {
                                ControlHostEditor control = editor.Editor as ControlHostEditor;
                                if (control != null)
                                {
                                    AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(control);
                                    if (string.IsNullOrEmpty(txt.Text.Trim()))
                                    {
                                        ExMessageBox.Show(1340, "Chưa nhập mã vật tư!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        break;
                                    }
                                    if (txt != null)
                                    {
                                        DataRecord currRecord = GrdCt.ActiveRecord as DataRecord;
                                        if (txt.CheckLostFocus())
                                        {
                                            // The document date is passed as yyyyMMdd, or as an
                                            // empty string when unset. The lot is passed only when
                                            // the grid layout has a lot_nbr field.
                                            string ngay_ct = txtNgay_ct.Value == null ? "" : string.Format("{0:yyyyMMdd}", txtNgay_ct.dValue);
                                            string ma_vt = (GrdCt.ActiveRecord as DataRecord).Cells["ma_vt"].Value.ToString();
                                            string ma_kho = txtMa_kho_x.Text;
                                            string lo_nbr = "";

                                            if (currRecord.DataPresenter.FieldLayouts[0].Fields.Any(x => x.Name == "lot_nbr"))
                                                lo_nbr = currRecord.Cells["lot_nbr"].Value.ToString().Trim();

                                            // GetGiaPN returns the receipt rows that can supply a
                                            // price for this item, warehouse, header ma_vv_n and
                                            // lot.
                                            DataTable tbGiaPN = StartUp.GetGiaPN(ngay_ct, ma_vt, ma_kho, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_vv_n"].ToString().Trim(), lo_nbr);

                                            if (tbGiaPN.Rows.Count > 0)
                                            {
                                                // The picker receives the candidate rows, the active
                                                // record and the base-currency flag. After it is
                                                // confirmed, a line whose gia_ton is "1" or "4"
                                                // switches on price editing. Totals are then
                                                // recomputed, and stock is refreshed by the routine
                                                // that IsUsingDefault2DVT selects.
                                                FrmINCTPXV_PN frm = new FrmINCTPXV_PN(tbGiaPN, GrdCt.ActiveRecord, Voucher_Ma_nt0);
                                                frm.ShowDialog();

                                                if (frm.isOk)
                                                {
                                                    if ((GrdCt.ActiveRecord as DataRecord).Cells["gia_ton"].Value.ToString().Equals("1")
                                                        || (GrdCt.ActiveRecord as DataRecord).Cells["gia_ton"].Value.ToString().Equals("4"))
                                                    {
                                                        ChkSuaGia.IsChecked = true;
                                                        IsCheckedSua_gia.Value = true;
                                                    }
                                                    UpdateTotal();
                                                    if (!StartUp.IsUsingDefault2DVT)
                                                        UpdateTonKho();
                                                    else
                                                        UpdateTonKho_Old();
                                                }
                                            }
                                            else
                                            {
                                                ExMessageBox.Show(1345, "Không có phiếu nhập cho vật tư này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            // This message is shown when the item box rejects its
                                            // value on CheckLostFocus. Its code differs from the
                                            // no-receipt case, but the text is the same.
                                            ExMessageBox.Show(1350, "Không có phiếu nhập cho vật tư này!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            break;
                                        }
                                    }
                                }
                            }

                            // This runs after the price step whenever no message broke out,
                            // including when no editor was found. If the active cell is lot_nbr
                            // and the grid has han_sd_lot, the lot's ngay_lot from the lookup row
                            // is copied into han_sd_lot.
                            Cell currCell = GrdCt.ActiveCell;
                            if (currCell.Field.Name == "lot_nbr")
                            {
                                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl(CellValuePresenter.FromCell(currCell).Editor as ControlHostEditor);

                                if (GrdCt.FieldLayouts[0].Fields.Any(x => x.Name == "han_sd_lot") && txt.RowResult != null)
                                {
                                    (GrdCt.ActiveRecord as DataRecord).Cells["han_sd_lot"].Value = txt.RowResult["ngay_lot"];
                                }
                            }
                        }
                    }
                    break;
                case Key.F8:
                    {
                        // F8 deletes the selected lines, or the active line when none are
                        // selected. Each confirmation defaults to No.
                        Record[] records = GrdCt.GetSelectedRecords();
                        if (records.Length == 0)
                        {
                            if (ExMessageBox.Show(1355, "Có xoá dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                                MessageBoxResult.No) return;
                        }
                        else
                        {
                            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) ==
                               MessageBoxResult.No) return;
                        }

                        DataRecord currRecord = GrdCt.ActiveRecord as DataRecord;
                        // The active record is preferred; without one, the first selected record
                        // is used.
                        if (currRecord == null && records.Length != 0) currRecord = records[0] as DataRecord;
                        if (currRecord != null)
                        {
                            int iRecordIndex = 0;
                            int iFieldRemoveNextIndex = 0;

                            Cell cell = GrdCt.ActiveCell;
                            iRecordIndex = currRecord.Index;
                            // Sets which record becomes active after deletion. Deleting the only
                            // line first adds a blank one, so the grid never ends empty. Deleting
                            // the last line targets the previous index. Otherwise the same index
                            // is kept, so the following line takes the deleted line's place. With
                            // 5 lines, deleting index 4 activates index 3, and deleting index 2
                            // activates the line that was at index 3.
                            if (currRecord.Index == 0)//First Record
                            {
                                if (GrdCt.Records.Count == 1)//First and Last Record
                                    GrdCt_AddNewRecord(null, null);
                            }
                            else if (currRecord.Index == GrdCt.Records.Count - 1)
                            {
                                iRecordIndex = currRecord.Index - 1;
                            }
                            // The active cell's field index, or 0 when no cell is active.
                            iFieldRemoveNextIndex = GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index;

                            // Editing ends and uncommitted cell input is discarded before any row
                            // is removed.
                            GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                            if (iFieldRemoveNextIndex >= 0)
                            {
                                // A single line's grid record index is used as its DefaultView
                                // position, so grid order must match the view order.
                                if (records.Length == 0)
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(
                                        StartUpTrans.DsTrans.Tables[1].DefaultView[currRecord.Index].Row);
                                else
                                {
                                    // The selected records are resolved to DataRows in a list
                                    // first, so removing them does not change the sequence being
                                    // enumerated.
                                    foreach (DataRow row in records.Cast<DataRecord>().Select(x => (x.DataItem as DataRowView).Row).ToList())
                                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(row);
                                }
                                // Every remaining line is also marked unchanged.
                                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                                // The target index is clamped to the last record. For example,
                                // with 3 records left and a target of 3, index 2 is activated.
                                if (GrdCt.Records.Count > 0)
                                    GrdCt.ActiveRecord = GrdCt.Records[iRecordIndex > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : iRecordIndex];

                                // Header totals are recomputed from the remaining lines.
                                UpdateTotal();
                            }
                        }

                    }
                    break;
            }
        }

        /// <summary>
        /// Language lookups are delegated to StartUp.
        /// </summary>
        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        /// <summary>
        /// Runs after each edit action. It resets which amount columns are visible, sets
        /// Voucher_Ma_nt0 to whether the voucher currency equals the base currency, and stores the
        /// header's ma_nt as its text. Stock figures are refreshed except when the action was Save.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            IsVisibilityFieldsXamDataGridBySua_Tien();

            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartUpTrans.M_ma_nt0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();

            if (!menuItemName.Equals("btnSave"))
            {
                if (!StartUp.IsUsingDefault2DVT)
                    UpdateTonKho();
                else
                    UpdateTonKho_Old();
            }
        }

        /// <summary>
        /// For base-currency vouchers the exchange rate is not entered. Tab navigation in GrNT is
        /// set to Continue and an Enter key press is sent, so focus moves past the rate box.
        /// </summary>
        private void txtTy_gia_GotFocus(object sender, RoutedEventArgs e)
        {
            if (Voucher_Ma_nt0.Value)
            {
                KeyboardNavigation.SetTabNavigation(GrNT,
                KeyboardNavigationMode.Continue);

                Win32.SendKey(ModifierKeys.None, Key.Return);
            }
        }

        /// <summary>
        /// return 1/0
        /// </summary>
        private object GetSd_hddt_yn(object is_hddt)
        {
            // Null gives 0. A value that trims to "1" gives 1, and anything else gives 0.
            if (is_hddt == null) return 0;

            if (is_hddt.ToString().Trim() == "1")
                return 1;
            else
                return 0;
        }
    }
}

/*
 * Handles events for a WPF voucher entry form that works on the shared dataset
 * StartUpTrans.DsTrans: table 0 is the single header row, table 1 feeds the goods grid and table 2
 * holds the thu_ho totals that are spread over the detail rows. Changing the currency rewrites the
 * header rate and hides or shows the amount columns, and that column state then decides which
 * field GetLastIndexVisibleField treats as last. Leaving the customer box fills header fields and
 * sets txtDiaChiFocusable, which the address box reads when it gets focus. Key handlers add, copy
 * and delete grid rows in edit mode and move focus to the save button.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport4;
using SmVcLib4;
using SysLib;

namespace AccountsPayableVoucher
{
    public partial class CollectionVoucherForm : FormTrans
    {
        #region. Thu hộ
        /// <summary>
        /// Spreads the table 2 totals thu_ho and thu_ho_nt over the table 1 rows whose is_tlphi
        /// flag is set, each row in proportion to its tien and tien_nt. Only rows visible in each
        /// DefaultView take part. Errors are logged and not rethrown, so a failure can leave some
        /// rows already updated.
        /// </summary>
        private void PhanboThuHo()
        {
            try
            {
                // Returns early when no row is flagged. This also ensures that groupCt below has
                // at least one group when it is indexed.
                DataRowView[] rowsTlphi = ((DataTable)StartUpTrans.DsTrans.Tables[1]).DefaultView.Cast<DataRowView>().Where(x => Sys.Data.ToBool(x["is_tlphi"])).ToArray();
                if (rowsTlphi.Length == 0) return;

                // grouping và tính
                var groupHeadTruck = ((DataTable)StartUpTrans.DsTrans.Tables[2]).DefaultView.Cast<DataRowView>().GroupBy(x => x["stt_rec"]).Select(x => new decimal[] { x.Sum(y => Sys.Data.ToDec(y["thu_ho"])), x.Sum(y => Sys.Data.ToDec(y["thu_ho_nt"])) }).ToArray();

                var groupCt = rowsTlphi.GroupBy(x => x["stt_rec"]).Select(x => new decimal[] { x.Sum(y => Sys.Data.ToDec(y["tien"])), x.Sum(y => Sys.Data.ToDec(y["tien_nt"])) }).ToArray();

                // Only the first stt_rec group of each table is used as the total and the divisor.
                // Any further groups are summed but not read.
                if (groupHeadTruck.Length == 0) return;

                decimal tTienStt = groupHeadTruck[0][0];
                decimal tTienNtStt = groupHeadTruck[0][1];
                decimal tTienRows = groupCt[0][0];
                decimal tTienNtRows = groupCt[0][1];
                // The "0" variables accumulate the rounded shares, so that the rounding remainder
                // can be found once the loop ends.
                decimal tienHoPhanbo = 0, tienHoPhanboNt = 0, tienHoPhanbo0 = 0, tienHoPhanboNt0 = 0;
                // For example, a total of 100 over three rows with tien 1, 1, 1 and zero decimal
                // places in M_ROUND gives 33 to each row, 99 in all. The first row then gets the
                // remaining 1 and ends at 34. When the row sum is zero, every share is 0 and the
                // first row gets the whole total.
                for (int i = 0; i < rowsTlphi.Length; i++)
                {
                    // phân bổ tiền thu hộ
                    if (tTienRows == 0)
                        tienHoPhanbo = 0;
                    else
                        tienHoPhanbo = SysFunc.Round(Sys.Data.ToDec(rowsTlphi[i]["tien"]) * tTienStt / tTienRows, StartUpTrans.M_ROUND);

                    // phân bổ tiền thu hộ nguyên tệ
                    if (tTienNtRows == 0)
                        tienHoPhanboNt = 0;
                    else
                        tienHoPhanboNt = SysFunc.Round(Sys.Data.ToDec(rowsTlphi[i]["tien_nt"]) * tTienNtStt / tTienNtRows, StartUpTrans.M_ROUND_NT);

                    tienHoPhanbo0 += tienHoPhanbo;
                    tienHoPhanboNt0 += tienHoPhanboNt;

                    // These writes replace any earlier thu_ho on the row, so running the method
                    // again recomputes the values rather than adding to them.
                    rowsTlphi[i]["thu_ho"] = tienHoPhanbo;
                    rowsTlphi[i]["thu_ho_nt"] = tienHoPhanboNt;
                }
                // Dồn phần chênh lệch làm tròn vào dòng đầu tiên
                rowsTlphi[0]["thu_ho"] = Sys.Data.ToDec(rowsTlphi[0]["thu_ho"]) + tTienStt - tienHoPhanbo0;
                // The foreign-currency column is balanced the same way, against its own total and
                // its own rounding.
                rowsTlphi[0]["thu_ho_nt"] = Sys.Data.ToDec(rowsTlphi[0]["thu_ho_nt"]) + tTienNtStt - tienHoPhanboNt0;

            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }
        #endregion

        /// <summary>
        /// Returns false without adding anything outside edit mode. A null sender, as when the
        /// method is called directly rather than from the grid event, passes true to NewRowCtGt,
        /// and any other sender passes false.
        /// </summary>
        private bool GrdCtgt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {
            if (!IsEditMode) return false;
            if (sender == null)
                return NewRowCtGt(true);
            else
                return NewRowCtGt(false);
        }

        /// <summary>
        /// Acts only when the currency lookup reports changed data. Voucher_Ma_nt0 must exist,
        /// otherwise nothing runs.
        /// </summary>
        private void cbMa_nt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Voucher_Ma_nt0 == null) return;
            if (CurrencyCodeBox.IsDataChanged)
            {
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = CurrencyCodeBox.RowResult["loai_tg"];

                // The code is read from the header row rather than from the lookup result, so the
                // header row must already hold the newly chosen currency.
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();

                // Value becomes true only when the header currency equals the base currency
                // M_MA_NT0, compared without trimming.
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartupBase.M_MA_NT0);

                SetStatusVisibleField();

                if (CurrencyCodeBox.RowResult["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                {
                    // For the base currency the rate is forced to 1 in both the text box and the
                    // header row. For other currencies only the text box receives the rate looked
                    // up for the voucher date.
                    txtTy_gia.Value = 1;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = 1;
                }
                else
                {
                    txtTy_gia.Value = Sys.Data.Dmnt.GetRates(CurrencyCodeBox.RowResult["ma_nt"].ToString().Trim(), Convert.ToDateTime(txtNgay_ct.Value).Date);
                }
                // Runs after the rate is set so that it works from the new rate.
                CalculateTyGia();
            }
        }

        /// <summary>
        /// Refreshes labels through ChangeLanguage, then shows or hides the tien/thue/tt columns of
        /// the goods grid and the t_tien/t_thue/t_tt columns of the VAT grid. The choice depends on
        /// whether the header currency is the base currency.
        /// </summary>
        private void SetStatusVisibleField()
        {
            ChangeLanguage();
            // With no header row the method stops here. Columns keep their previous state and
            // SetVisibleDvtSlGia is not called.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 0) return;
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
            {
                GoodsGrid.FieldLayouts[0].Fields["tien"].Visibility = Visibility.Hidden;
                GoodsGrid.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Hidden;
                GoodsGrid.FieldLayouts[0].Fields["tt"].Visibility = Visibility.Hidden;

                VatGrid.FieldLayouts[0].Fields["t_tien"].Visibility = Visibility.Hidden;
                VatGrid.FieldLayouts[0].Fields["t_thue"].Visibility = Visibility.Hidden;
                VatGrid.FieldLayouts[0].Fields["t_tt"].Visibility = Visibility.Hidden;

                // A CellMaxWidth of 0 also makes GetLastIndexVisibleField skip these fields, even
                // apart from their visibility.
                GoodsGrid.FieldLayouts[0].Fields["tien"].Settings.CellMaxWidth = 0;
                GoodsGrid.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = 0;
                GoodsGrid.FieldLayouts[0].Fields["tt"].Settings.CellMaxWidth = 0;

                VatGrid.FieldLayouts[0].Fields["t_tien"].Settings.CellMaxWidth = 0;
                VatGrid.FieldLayouts[0].Fields["t_thue"].Settings.CellMaxWidth = 0;
                VatGrid.FieldLayouts[0].Fields["t_tt"].Settings.CellMaxWidth = 0;

            }
            else
            {
                GoodsGrid.FieldLayouts[0].Fields["tien"].Visibility = Visibility.Visible;
                GoodsGrid.FieldLayouts[0].Fields["thue"].Visibility = Visibility.Visible;
                GoodsGrid.FieldLayouts[0].Fields["tt"].Visibility = Visibility.Visible;

                VatGrid.FieldLayouts[0].Fields["t_tien"].Visibility = Visibility.Visible;
                VatGrid.FieldLayouts[0].Fields["t_thue"].Visibility = Visibility.Visible;
                VatGrid.FieldLayouts[0].Fields["t_tt"].Visibility = Visibility.Visible;

                // Caps each cell at the field's own Width. Each of these fields therefore needs a
                // Width set, or reading Width.Value.Value throws.
                GoodsGrid.FieldLayouts[0].Fields["tien"].Settings.CellMaxWidth = GoodsGrid.FieldLayouts[0].Fields["tien"].Width.Value.Value;
                GoodsGrid.FieldLayouts[0].Fields["thue"].Settings.CellMaxWidth = GoodsGrid.FieldLayouts[0].Fields["thue"].Width.Value.Value;
                GoodsGrid.FieldLayouts[0].Fields["tt"].Settings.CellMaxWidth = GoodsGrid.FieldLayouts[0].Fields["tt"].Width.Value.Value;
                VatGrid.FieldLayouts[0].Fields["t_tien"].Settings.CellMaxWidth = VatGrid.FieldLayouts[0].Fields["t_tien"].Width.Value.Value;
                VatGrid.FieldLayouts[0].Fields["t_thue"].Settings.CellMaxWidth = VatGrid.FieldLayouts[0].Fields["t_thue"].Width.Value.Value;
                VatGrid.FieldLayouts[0].Fields["t_tt"].Settings.CellMaxWidth = VatGrid.FieldLayouts[0].Fields["t_tt"].Width.Value.Value;
            }
            SetVisibleDvtSlGia();
        }

        #region. KeyUp, KeyDown
        /// <summary>
        /// Runs only in edit mode. It returns early when the lookup found no row or the code is
        /// blank, so a cleared code leaves the header fields untouched.
        /// </summary>
        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value)
            {
                txtMa_kh.SearchInit();

                if (txtMa_kh.RowResult == null || string.IsNullOrEmpty(txtMa_kh.Text.Trim())) return;

                // The "V" language reads ten_kh; every other language reads ten_kh2.
                if (M_LAN.Equals("V"))
                    txtTen_kh.Text = txtMa_kh.RowResult["ten_kh"].ToString();
                else
                    txtTen_kh.Text = txtMa_kh.RowResult["ten_kh2"].ToString();

                if (txtMa_kh.IsDataChanged)
                {
                    // With M_ong_ba "0" the contact name is always replaced from doi_tac.
                    // Otherwise it is filled only when the box is empty.
                    if (StartUpTrans.M_ong_ba == "0")
                        txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();
                    else if (string.IsNullOrEmpty(txtOng_ba.Text.Trim()))
                        txtOng_ba.Text = txtMa_kh.RowResult["doi_tac"].ToString();

                    // The contact box stays editable when M_ong_ba is "1" or the customer has no
                    // doi_tac.
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(txtMa_kh.RowResult["doi_tac"].ToString().Trim()) ? true : false;

                    if (!string.IsNullOrEmpty(txtMa_kh.RowResult["ma_so_thue"].ToString()))
                        txtMaSoThue.Text = txtMa_kh.RowResult["ma_so_thue"].ToString();

                    // Copies the customer's account only when the customer has one and no account
                    // has been entered yet, so a value the user typed is kept.
                    if (!string.IsNullOrEmpty(txtMa_kh.RowResult["tk"].ToString()) && string.IsNullOrEmpty(txtMa_nx.Text.Trim()))
                        txtMa_nx.Text = txtMa_kh.RowResult["tk"].ToString();

                    // An empty customer address clears the box and lets the user type into it. A
                    // stored address fills the box and marks it as one to skip, through
                    // txtDiaChiFocusable.
                    if (string.IsNullOrEmpty(txtMa_kh.RowResult["dia_chi"].ToString()))
                    {
                        if (txtMa_kh.IsDataChanged)
                        {
                            txtDia_chi.Clear();
                        }
                        txtDiaChiFocusable = true;
                    }
                    else
                    {
                        txtDia_chi.Text = txtMa_kh.RowResult["dia_chi"].ToString();
                        txtDiaChiFocusable = false;
                    }
                    LoadDataDu13();
                }
            }
        }

        /// <summary>
        /// When the address box is marked to skip, it sends a Tab on to the next control. If
        /// Shift+Tab is held it sends Shift+Tab instead, so backward tabbing keeps going backwards.
        /// </summary>
        private void txtDia_chi_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!txtDiaChiFocusable)
            {
                if (Keyboard.IsKeyDown(Key.Tab) && Keyboard.Modifiers == ModifierKeys.Shift)
                    Win32.SendKey(ModifierKeys.Shift, Key.Tab);
                else
                    Win32.SendKey(ModifierKeys.None, Key.Tab);
            }
        }

        /// <summary>
        /// The account name is filled only for a non-empty, editable account box. LoadDataDu13 is
        /// called in every case.
        /// </summary>
        private void txtMa_nx_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_nx.Text.Trim()) && !txtMa_nx.IsReadOnly)
            {
                if (M_LAN.Equals("V"))
                    txtTenTK.Text = txtMa_nx.RowResult["ten_tk"].ToString();
                else
                    txtTenTK.Text = txtMa_nx.RowResult["ten_tk2"].ToString();
            }
            LoadDataDu13();
        }

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;

            // ctrl N
            if ((Keyboard.IsKeyDown(Key.N)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Sets the last record active, which relies on NewRowCt appending its row at the
                // end of the view.
                NewRowCt();
                GoodsGrid.ActiveRecord = GoodsGrid.Records[GoodsGrid.Records.Count - 1];
            }
        }
        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;

            switch (e.Key)
            {
                case Key.F4:
                    GoodsGrid.ExecuteCommand(DataPresenterCommands.StartEditMode);

                    // When focus is in an autocomplete cell, that cell's own check must pass
                    // before a row is added. Otherwise the key is ignored after edit mode has
                    // started.
                    if (Keyboard.FocusedElement.GetType().Name.Equals("TextBoxAutoComplete"))
                    {
                        AutoCompleteTextBox txt = ((TextBoxAutoComplete)Keyboard.FocusedElement).ParentControl;
                        if (!txt.CheckLostFocus()) return;
                    }

                    switch (Keyboard.Modifiers)
                    {
                        // A plain F4 appends a row and puts the cursor on its tk_vt cell. Other
                        // modifier combinations, apart from Control, only start edit mode.
                        case ModifierKeys.None:
                            NewRowCt();
                            GoodsGrid.ActiveRecord = GoodsGrid.Records[GoodsGrid.Records.Count - 1];
                            GoodsGrid.ActiveCell = ((DataRecord)GoodsGrid.ActiveRecord).Cells["tk_vt"];
                            break;

                        // Ctrl+F4 inserts a blank row when nothing is selected and otherwise
                        // copies the selected records. Either way the cursor lands on tk_vt.
                        case ModifierKeys.Control:
                            // Insert Row Copy in position
                            DataRecord[] records = ((BasicGridView)GoodsGrid).GetSelectedRecords().Cast<DataRecord>().ToArray();
                            if (records.Length == 0)
                            {
                                InsertRecord(() =>
                                {
                                    NewRowCt();
                                }, GoodsGrid, "tk_vt");
                            }
                            else
                            {
                                CopyMultiRecord(records, GoodsGrid, "tk_vt");
                            }
                            break;
                    }
                    break;

                case Key.F8:
                    Record[] recordsNeedRemove = ((BasicGridView)GoodsGrid).GetSelectedRecords();

                    if (recordsNeedRemove.Length == 0)
                    {
                        // The confirmation text depends on whether the delete applies to the
                        // current row or to the selected rows. Answering No cancels the delete.
                        if (ExMessageBox.Show(440, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                    else
                    {
                        if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }

                    // The row whose position decides the next active row is the active record, or
                    // else the first selected record.
                    DataRecord recordAnother = GoodsGrid.ActiveRecord as DataRecord;
                    if (recordAnother == null && recordsNeedRemove.Length != 0)
                        recordAnother = recordsNeedRemove[0] as DataRecord;

                    if (recordAnother != null)
                    {
                        int index = 0, fieldIndex = 0;
                        Cell activeCell = GoodsGrid.ActiveCell;

                        index = recordAnother.Index;

                        // When the only row is deleted, GrdCt_AddNewRecord is called first. When
                        // the last row is deleted, the target moves back one, so deleting index 4
                        // of 5 rows leaves index 3 active.
                        if (recordAnother.Index == 0)
                        {
                            if (GoodsGrid.Records.Count == 1)
                                GrdCt_AddNewRecord(null, null);
                        }
                        else if (recordAnother.Index == GoodsGrid.Records.Count - 1)
                            index = recordAnother.Index - 1;

                        fieldIndex = GoodsGrid.ActiveCell == null ? 0 : GoodsGrid.ActiveCell.Field.Index;

                        #region remove row in grid detail
                        // Pending edits are discarded before rows are removed, so the grid is not
                        // left editing a row that no longer exists.
                        GoodsGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
                        if (fieldIndex >= 0)
                        {
                            // Without a selection, the row is looked up by the record's index in
                            // the table's DefaultView. This assumes the grid order matches the
                            // view order.
                            if (recordsNeedRemove.Length == 0)
                                ((DataTable)StartUpTrans.DsTrans.Tables[1]).Rows.Remove(((DataTable)StartUpTrans.DsTrans.Tables[1]).DefaultView[recordAnother.Index].Row);
                            else
                            {
                                // The rows are collected into a list first, so table rows are not
                                // removed while the selected records are still being enumerated.
                                foreach (DataRow row in recordsNeedRemove.Cast<DataRecord>().Select(record => ((DataRowView)record.DataItem).Row).ToList())
                                    ((DataTable)StartUpTrans.DsTrans.Tables[1]).Rows.Remove(row);
                            }

                            ((DataTable)StartUpTrans.DsTrans.Tables[1]).AcceptChanges();
                            // The target index is clamped to the new last record, because a
                            // multi-row delete can shrink the grid below it.
                            if (GoodsGrid.Records.Count > 0)
                                GoodsGrid.ActiveRecord = GoodsGrid.Records[index > (GoodsGrid.Records.Count - 1) ? (GoodsGrid.Records.Count - 1) : index];

                            // Totals are recomputed once, after every removal has been made.
                            UpdateTotalHT();
                        }
                        #endregion
                    }
                    break;
            }
        }

        private void GrdCtgt_KeyDown(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value) return;

            if ((Keyboard.IsKeyDown(Key.N)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Ctrl+N in the VAT grid always passes false to NewRowCtGt, the same as the event
                // path of GrdCtgt_AddNewRecord.
                NewRowCtGt(false);
                VatGrid.ActiveRecord = VatGrid.Records[VatGrid.Records.Count - 1];
            }

            // ctrl tab
            if ((Keyboard.IsKeyDown(Key.Tab)) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // Ctrl+Tab commits the current VAT cell, moves focus to the save button and marks
                // the key handled, so the grid does not also move focus.
                VatGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Scans from the last field backwards and returns the highest index that is visible and
        /// has a non-zero resolved maximum width, or -1 if none. For example, with fields 0 to 5
        /// where 5 is hidden, the result is 4.
        /// </summary>
        private int GetLastIndexVisibleField(DataGridView grd)
        {
            int last = -1;
            int i = grd.FieldLayouts[0].Fields.Count - 1;
            while (last == -1 && i >= 0)
            {
                if (((FieldItem)grd.FieldLayouts[0].Fields[i]).Visibility == Visibility.Visible && grd.FieldLayouts[0].Fields[i].CellMaxWidthResolved != 0)
                    last = i;
                i--;
            }
            return last;
        }

        /// <summary>
        /// Moves focus to the save button only when the VAT grid is not in tax edit mode, no
        /// modifier is held and the active cell is the last visible field of the last record.
        /// </summary>
        private void GrdCtgtMoveToSave()
        {
            if (IsInEditModeThue.Value) return;

            if (Keyboard.Modifiers != ModifierKeys.None) return;

            Cell activeCell = VatGrid.ActiveCell;

            if (activeCell == null) return;

            if (activeCell.Field.Index != GetLastIndexVisibleField(VatGrid)) return;

            if (activeCell.Record.Index == activeCell.DataPresenter.Records.Count - 1)
            {
                // Posting at Background priority lets pending higher-priority dispatcher work run
                // first, so the grid's own handling of the key does not take the focus back.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
                    }));
            }
        }
    }
}

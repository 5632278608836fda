/*
 * Handles the detail grid and header-field events of a voucher entry form, keeping the detail
 * table (DsTrans.Tables[1]) and the header row (DsTrans.Tables[0]) in step with what the user
 * does. Keyboard handlers on GrdCt append, insert and delete detail rows, and after a deletion
 * UpdateTotalHT re-sums the amounts into the total boxes and then calls UpdateTongThue for the
 * header tax and payment totals. Pb_thue spreads the header tax over the detail rows in proportion
 * to their amounts. SumEx supplies the column totals, either skipping or subtracting rows whose
 * ma_loai is "90" depending on its flag. Other handlers react to tax code, tax rate and checkbox
 * changes, and V_HuyHD saves a status change after a login prompt and then runs Post on a new
 * thread.
 */
using System;
using System.Linq;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using System.Collections.Generic;
using Infragistics.Windows.Helpers;
using SmVoucherLib.ArapLib;
using SmVoucherLib;
using LorlaNor;
using System.Data.SqlClient;
using Infragistics.Windows.Controls;
using SmErrorLib;
using JalroTra.ControlLib;

namespace ARCTHD8
{
    public partial class FrmArcthd1 : FormTrans
    {

        #region  Sự kiện GrdCt

        /// <summary>
        /// Appends a detail row through NewRowCt unless the voucher is an e-invoice, and returns
        /// whether a row was added. The F8 handler calls it with null arguments, which works
        /// because neither argument is read.
        /// </summary>
        private bool GrdCt_AddNewRecord(object sender, EditModeEndedEventArgs e)
        {            
            if(!IsEInvoice)
            {
                NewRowCt();
                return true;
            }
            return false;            
        }

        private void GrdCt_KeyDown(object sender, KeyEventArgs e)
        {
            // All grid shortcuts act only while the form is in edit mode and the voucher is not an
            // e-invoice.
            if (!IsInEditMode.Value || IsEInvoice) return;
            // Keyboard.IsKeyDown polls the live key state instead of e.Key, so the shortcut fires
            // whether Ctrl or N is pressed second.
            if (Keyboard.IsKeyDown(Key.N) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                NewRowCt();
                // Makes the last grid record active, which is where the appended row is looked
                // for.
                GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
            }
        }

        private void GrdCt_KeyUp(object sender, KeyEventArgs e)
        {
            if (!IsInEditMode.Value || IsEInvoice) return;

            // Shortcuts are handled on key-up: F4 adds a row, F5 opens a lookup through
            // Button_Click, and F8 deletes the active row.
            switch (e.Key)
            {
                case Key.F4:
                    switch (Keyboard.Modifiers)
                    {
                        case ModifierKeys.None:
                            // Plain F4 appends a row, activates the last record and places the
                            // cursor in its first cell.
                            NewRowCt();
                            GrdCt.ActiveRecord = GrdCt.Records[GrdCt.Records.Count - 1];
                            GrdCt.ActiveCell = (GrdCt.ActiveRecord as DataRecord).Cells[0];
                            break;

                        case ModifierKeys.Control:
                            // Ctrl+F4 passes NewRowCt to InsertRecord together with the grid and
                            // the "ma_vt" field name, and InsertRecord decides where the row goes.
                            InsertRecord(() => { NewRowCt(); }, GrdCt, "ma_vt");
                            break;
                    }
                    break;

                case Key.F5:
                    try
                    {
                        // Uses the cell and the cell collection captured in
                        // GrdCt_PreviewGotKeyboardFocus. Button_Click is skipped only when that
                        // cell's editor hosts an AutoCompleteTextBox that currently has focus.
                        int index = cellCollectionF5.IndexOf(selectedCellF5);
                        CellValuePresenter cellValue = CellValuePresenter.FromCell(cellCollectionF5[index]);
                        AutoCompleteTextBox tb = ControlFunction.GetAutoCompleteControl((cellValue.Editor as ControlHostEditor));
                        if (tb == null || !tb.IsFocus) Button_Click(null, null);
                    }
                    catch (Exception)
                    {
                        // Any failure while locating the editor, such as IndexOf returning -1 when
                        // no cell was captured, falls back to Button_Click.
                        Button_Click(null, null);
                    }
                    break;

                case Key.F8:
                    // F8 asks for confirmation first; No, which is also the default button, leaves
                    // the rows untouched.
                    if (ExMessageBox.Show(910, "Có xóa dòng ghi hiện thời không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        return;
                    }
                    DataRecord orc = GrdCt.ActiveRecord as DataRecord;
                    if (orc != null)
                    {

                        int newIndex = 0;
                        int columnIndex = 0;
                        Cell activeCell = GrdCt.ActiveCell;

                        // newIndex is the record to activate after deletion. With 5 records,
                        // deleting index 2 keeps 2, which is then the former index 3. Deleting
                        // index 4, the last one, gives 3.
                        newIndex = orc.Index;
                        if (orc.Index == 0)
                        {
                            // When the only row is about to be deleted, a blank row is added first
                            // so the grid is not left empty.
                            if (GrdCt.Records.Count == 1) GrdCt_AddNewRecord(null, null);
                        }
                        else if (orc.Index == GrdCt.Records.Count - 1)
                        {
                            newIndex = orc.Index - 1;
                        }

                        columnIndex = (GrdCt.ActiveCell == null ? 0 : GrdCt.ActiveCell.Field.Index);
                        // Pending edits are discarded before the row leaves the table, so the grid
                        // does not try to commit an edit on a removed row.
                        GrdCt.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

                        if (columnIndex >= 0)
                        {
                            // The row is taken from the record's own data item, whatever the view's
                            // order.
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove((orc.DataItem as DataRowView).Row);
                            // Commits every pending change in the detail table, so later code sees
                            // its rows as unchanged.
                            StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                            // The index is clamped to the last record. For example, newIndex 3
                            // with only 3 records left activates index 2.
                            if (GrdCt.Records.Count > 0)
                                GrdCt.ActiveRecord = GrdCt.Records[(newIndex > GrdCt.Records.Count - 1 ? GrdCt.Records.Count - 1 : newIndex)];
                            UpdateTotalHT();
                        }
                    }
                    break;
            }
        }       

        /// <summary>
        /// Cập nhật lại tổng tiền cho grdHD
        /// </summary>
        private void UpdateTotalHT()
        {
            // Sums the current voucher's detail amounts into the total boxes and then refreshes
            // the tax totals through UpdateTongThue.
            try
            {
                // Nothing is recalculated during the Input action or for e-invoices.
                if (FormTrans.currActionTask == SmDefine.ActionTask.Input) return;
                if (IsEInvoice) return;
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                decimal M_T_TIEN_NT = 0;
                decimal M_T_TIEN = 0;

                int M_SUA_THUE = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"], 0);
                decimal M_THUE_SUAT = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"], 0);

                // Only detail rows whose stt_rec equals the header's stt_rec are counted. A null
                // tien_nt2 counts as 0, and rows with ma_loai "90" are subtracted. Rows of 100, 50
                // and a "90" row of 20 give 130.
                M_T_TIEN_NT = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x =>
                    {
                        decimal tn_nt = ParseDecimal(x.Field<decimal?>("tien_nt2"), 0);
                        string lnt = x["ma_loai"].ToString().Trim();
                        if (lnt == "90") return -tn_nt;
                        return  tn_nt ;
                    }
                );
                // Both boxes start with the foreign-currency total, which is already right when
                // the voucher uses the base currency.
                txtt_tien.Value = M_T_TIEN_NT;
                txtt_tien_nt.Value = M_T_TIEN_NT;
                // When the voucher currency differs from the base currency M_ma_nt0, txtt_tien is
                // replaced by the tien2 sum, built with the same sign rule.
                if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    M_T_TIEN = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x =>
                        {
                            decimal tn_nt2 = ParseDecimal(x.Field<decimal?>("tien2"), 0);
                            string lnt = x["ma_loai"].ToString().Trim();
                            if (lnt == "90") return -tn_nt2;
                            return tn_nt2;
                        }
                    );   
                    txtt_tien.Value = M_T_TIEN;
                }
                UpdateTongThue();
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so the totals stay at whatever point they had
                // reached.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Spreads the header tax (t_thue_nt, t_thue) over the detail rows in proportion to each
        /// row's tien_nt2. Any rounding difference goes to the first row in the view.
        /// </summary>
        private void Pb_thue()
        {
            if (IsInEInvoice.Value) return;

            decimal M_TIEN_NT = 0;
            decimal M_TIEN = 0;

            decimal M_THUE_NT = 0;
            decimal M_THUE = 0;

            decimal T_THUE_NT = 0;
            decimal T_THUE = 0;

            // Flag 2 leaves out "90" rows, so the totals are the sum of the rows that receive a
            // share.
            DataRow dr = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2".Split(';'), 2);
            decimal T_TIEN_NT2 = (decimal)dr["tien_nt2"];
            decimal T_TIEN_2 = (decimal)dr["tien2"];

            decimal T_THUE_NT2 = 0;
            // If t_thue_nt does not parse as a decimal, the foreign tax total stays 0.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString(), out T_THUE_NT2);
            decimal T_THUE_2 = 0;

            // In the base currency, header t_thue is set equal to t_thue_nt.
            if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = T_THUE_NT2;

            // A DBNull t_thue leaves the base tax total at 0.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] != DBNull.Value) T_THUE_2 = Convert.ToDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"]);

            for (int i = 0; i < StartUpTrans.DsTrans.Tables[1].DefaultView.Count; i++)
            {
                DataRowView dt_ct = StartUpTrans.DsTrans.Tables[1].DefaultView[i];
                string ml = dt_ct["ma_loai"].ToString().Trim();
                // "90" rows get their unit, quantity, price and tax fields cleared and receive no
                // tax share.
                if (ml == "90")
                {
                    dt_ct["dvt"] = "";
                    dt_ct["so_luong"] = 0;
                    dt_ct["gia_nt2"] = 0;
                    dt_ct["gia2"] = 0;

                    dt_ct["thue_suati"] = 0;
                    dt_ct["thue_nt"] = 0;
                    dt_ct["thue"] = 0;
                    dt_ct["ma_thue_i"] = "";
                    dt_ct["tk_thue_i"] = "";
                }
                else
                {
                    M_TIEN_NT = ParseDecimal(dt_ct["tien_nt2"], 0);
                    M_TIEN = ParseDecimal(dt_ct["tien2"], 0);

                    // A row's share is its amount divided by the total, times the header tax,
                    // rounded. With rows of 300 and 700, header tax 100 and 0 decimals, the shares
                    // are 30 and 70. The base-currency share uses the same foreign-amount ratio
                    // applied to T_THUE_2.
                    M_THUE_NT = T_TIEN_NT2 == 0 ? 0 : SysFunc.Round(M_TIEN_NT / T_TIEN_NT2 * T_THUE_NT2, StartUpTrans.M_ROUND_NT);
                    M_THUE = T_TIEN_NT2 == 0 ? 0 : SysFunc.Round(M_TIEN_NT / T_TIEN_NT2 * T_THUE_2, StartUpTrans.M_ROUND);

                    // In the base currency, the base-currency tax of a row equals its foreign tax.
                    if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                        M_THUE = M_THUE_NT;

                    T_THUE_NT += M_THUE_NT;
                    T_THUE += M_THUE;

                    dt_ct["thue_nt"] = M_THUE_NT;
                    dt_ct["thue"] = M_THUE;
                    
                    // Each row takes its tax account, tax code and rate from the header controls.
                    dt_ct["tk_thue_i"] = txtTk_thue_co.Text;
                    dt_ct["ma_thue_i"] = txtMa_thue.Text;
                    dt_ct["thue_suati"] = txtThue_suat.nValue;
                }
            }
            if (txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim())) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue"] = T_THUE_NT2;
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                M_THUE_NT = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_nt"], 0);
                M_THUE = ParseDecimal(StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue"], 0);
                // The rounding difference goes to the first row so the row taxes add up to the
                // header total. If 100 is split over three equal rows, each gets 33, and the first
                // row then gets 34.
                StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_nt"] = M_THUE_NT + T_THUE_NT2 - T_THUE_NT;
                StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue"] = M_THUE + T_THUE_2 - T_THUE;
            }
        }

        /// <summary>
        /// Recomputes the header tax totals and, unless tax is entered by hand, the payment totals
        /// t_tt_nt and t_tt. Writes go to Rows[iRow], while reads use DefaultView[0].
        /// </summary>
        private void UpdateTongThue()
        {
            if (IsInEInvoice.Value) return;

            DataRow dr = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2".Split(';'), 2);
            decimal M_TONG_TIEN_NT = (decimal)dr["tien_nt2"];
            decimal M_TONG_TIEN = (decimal)dr["tien2"];

            decimal M_TONG_THUE_NT = 0;
            decimal M_TONG_THUE = 0;
            // When M_MUTI_TAX_HDDT is "1", the header tax is the sum of the per-row thue_nt and
            // thue columns for this voucher.
            if (StartUp.M_MUTI_TAX_HDDT == "1")
            {
                M_TONG_THUE_NT = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue_nt", 0);
                M_TONG_THUE = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue", 0);
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = M_TONG_THUE_NT;
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = M_TONG_THUE;
            }
            else
            {
                // Otherwise one header rate applies to the amount total without "90" rows. For
                // example, 1,000,000 at thue_suat 10 gives 100,000.
                decimal thue_suat = ParseDecimal(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"], 0);
                int sua_thue = ParseInt(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_thue"], 0);
                M_TONG_THUE_NT = SysFunc.Round(M_TONG_TIEN_NT * thue_suat / 100, StartUpTrans.M_ROUND_NT);
                M_TONG_THUE = SysFunc.Round(M_TONG_TIEN * thue_suat / 100, StartUpTrans.M_ROUND);
                // A non-zero sua_thue keeps the header tax as entered and returns before the
                // payment totals are touched.
                if (sua_thue == 0)
                {
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = M_TONG_THUE_NT;
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = M_TONG_THUE;
                }
                else
                    return;
            }
            // Flag 3 subtracts "90" rows instead of skipping them. Rows of 1,000 and a "90" row of
            // 100, taxed at 10 percent of 1,000, give a payment total of 900 + 100 = 1,000.
            DataRow trow = SumEx(StartUpTrans.DsTrans.Tables[1].DefaultView, "tien_nt2;tien2".Split(';'), 3);

            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = (decimal)trow["tien_nt2"] + M_TONG_THUE_NT;
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = (decimal)trow["tien2"] + M_TONG_THUE;
        }

        /// <summary>
        /// Returns a detached row with the view's table schema, holding the totals of the named
        /// columns, each starting at 0. Values are read with ParseDecimal using a default of 0. The
        /// decimal casts require every named column to be a decimal column, and any flag other than
        /// 1, 2 or 3 returns all zeros.
        /// </summary>
        public static DataRow SumEx(DataView datatable, string[] columns, int flag)
        {
            DataRow totalRow = datatable.Table.Clone().NewRow();
            string fielName;
            foreach (string column in columns)
            {
                fielName = column;
                totalRow[fielName] = 0;
            }

            foreach (DataRowView row in datatable)
            {
                // Deleted and Detached rows are never counted, whatever rows the view exposes.
                if (row.Row.RowState == DataRowState.Deleted || row.Row.RowState == DataRowState.Detached)
                {
                }
                else
                    switch (flag)
                    {
                        // Flag 1 adds every row.
                        case 1:
                            foreach (string column in columns)
                            {
                                fielName = column;
                                totalRow[fielName] = (decimal)totalRow[fielName] + ParseDecimal(row[fielName], 0);
                            }
                            break;

                        case 2:
                            // Flag 2 skips rows whose trimmed ma_loai is "90".
                            if ((row["ma_loai"].ToString().Trim() == "90"))
                            {
                                break;
                            }
                            foreach (string column in columns)
                            {
                                fielName = column;
                                totalRow[fielName] = (decimal)totalRow[fielName] + ParseDecimal(row[fielName], 0);
                            }
                            break;
                        
                        case 3:
                            // Flag 3 subtracts "90" rows and adds all others.
                            if ((row["ma_loai"].ToString().Trim() == "90"))
                            {
                                foreach (string column in columns)
                                {
                                    fielName = column;
                                    totalRow[fielName] = (decimal)totalRow[fielName] - ParseDecimal(row[fielName], 0);
                                }                                
                            }
                            else
                            {
                                foreach (string column in columns)
                                {
                                    fielName = column;
                                    totalRow[fielName] = (decimal)totalRow[fielName] + ParseDecimal(row[fielName], 0);
                                }
                            }
                            break;
                        
                    }
            }

            return totalRow;
        }

        public int ParseInt(object obj, int defaultvalue)
        {
            int ret = defaultvalue;
            // A null object is parsed from the default's own text, so it yields the default.
            int.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out ret);
            return ret;
        }

        private void Chksua_tien_Checked(object sender, RoutedEventArgs e)
        {            
            // Only sets the flag; unlike unchecking, it does not recalculate anything.
            IsCheckedSua_tien.Value = true;
        }
        private void Chksua_tien_Unchecked(object sender, RoutedEventArgs e)
        {
            // Outside edit mode the flag is left unchanged.
            if (!IsEditMode) return;
            IsCheckedSua_tien.Value = false;
            // CalculateTyGia runs only when the box is actually unchecked and the sender's runtime
            // type name is exactly "CheckBox".
            if (Chksua_tien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
            {
                CalculateTyGia();
            }
        }

        public override string GetLanguageString(string code, string language)
        {
            return StartUp.GetLanguageString(code, language);
        }

        /// <summary>
        /// Recomputes each detail row's tax as amount times thue_suati / 100, rounded to M_ROUND_NT
        /// or M_ROUND, then refreshes the totals. For example, tien_nt2 250 at rate 10 with 0
        /// decimals gives 25.
        /// </summary>
        private void Chkthue_ck0_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;

            decimal M_TIEN_NT, M_TIEN, M_THUE_SUAT, M_THUE_NT, M_THUE;

            foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                M_TIEN_NT = ParseDecimal(dr["tien_nt2"], 0);
                M_TIEN = ParseDecimal(dr["tien2"], 0);
                M_THUE_SUAT = ParseDecimal(dr["thue_suati"], 0) / 100;
                M_THUE_NT = SysFunc.Round(M_TIEN_NT * M_THUE_SUAT, StartUpTrans.M_ROUND_NT);
                M_THUE = SysFunc.Round(M_TIEN * M_THUE_SUAT, StartUpTrans.M_ROUND);

                dr["thue_nt"] = M_THUE_NT;
                dr["thue"] = M_THUE;
            }

            UpdateTotalHT();
        }

        /// <summary>
        /// Runs the same per-row tax recalculation as the checked handler, followed by
        /// UpdateTotalHT.
        /// </summary>
        private void Chkthue_ck0_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode) return;

            decimal M_TIEN_NT, M_TIEN, M_THUE_SUAT, M_THUE_NT, M_THUE;

            foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
            {
                M_TIEN_NT = ParseDecimal(dr["tien_nt2"], 0);
                M_TIEN = ParseDecimal(dr["tien2"], 0);
                M_THUE_SUAT = ParseDecimal(dr["thue_suati"], 0) / 100;
                M_THUE_NT = SysFunc.Round(M_TIEN_NT * M_THUE_SUAT, StartUpTrans.M_ROUND_NT);
                M_THUE = SysFunc.Round(M_TIEN * M_THUE_SUAT, StartUpTrans.M_ROUND);

                dr["thue_nt"] = M_THUE_NT;
                dr["thue"] = M_THUE;
            }
            UpdateTotalHT();
        }
        #endregion

        #region Sự kiện form

        /// <summary>
        /// Unless edit mode ended through btnSave, LoadDataDu13 reloads data. The voucher currency
        /// is then shown, with Value true when it equals the base currency.
        /// </summary>
        private void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                if (!menuItemName.Equals("btnSave")) LoadDataDu13();
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
        }
        #endregion

        #region private void txtTk_du_voi_Tk_thue_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        private void txtTk_du_voi_Tk_thue_PreviewGotFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
        }
        #endregion
        #region private void GrdCt_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)

        private void GrdCt_PreviewGotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // In the Edit action, the header's dien_giai is copied into the first detail row's
            // dien_giaii whenever the grid gains focus.
            if (FormTrans.currActionTask == SmDefine.ActionTask.Edit)
            {
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    StartUpTrans.DsTrans.Tables[1].DefaultView[0]["dien_giaii"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row["dien_giai"];
            }

            // Remembers the active cell and its record's cells for the F5 handler. If the active
            // record is missing or is not a DataRecord, the exception is swallowed and
            // cellCollectionF5 keeps its previous value.
            try
            {
                DataRecord dr = (DataRecord) GrdCt.ActiveRecord;
                selectedCellF5 = GrdCt.ActiveCell;
                cellCollectionF5 = dr.Cells;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        #endregion

        /// <summary>
        /// Allocation against invoices is allowed only for a saved voucher whose status is "2";
        /// otherwise a message is shown and nothing happens.
        /// </summary>
        private void btnSoHD_Click(object sender, RoutedEventArgs e)
        {
            if (IsEditMode)
            {
                ExMessageBox.Show(915, "Phải lưu chứng từ rồi mới phân bổ cho các hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
            {
                ExMessageBox.Show(920, "Phải ghi vào sổ cái rồi mới phân bổ cho hóa đơn!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            string stt_rec = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString();
            // The voucher date is passed as both date arguments of PbInfo.
            object tt = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ngay_ct"];

            PbInfo pb_info = new PbInfo(tt, tt, "", "", StartupBase.SysObj.M_ma_dvcs);
            pb_info.TitleView = "Phan bo";
            // The ';'-separated command parameter is assigned to the static
            // Arttpb.StartUp.Procedure before Pb_tt runs, since that call reads the static value.
            string[] parameter = StartUpTrans.CommandInfo["parameter"].ToString().Split(';');
            Arttpb.StartUp.Procedure = parameter; 
            new Arttpb.StartUp().Pb_tt(stt_rec, pb_info);
        }

        private void txtma_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {            
            if (!IsEditMode) return;
            // When M_BP_BH is "0", a Return key press is sent and no names are filled.
            if (StartUp.M_BP_BH.Equals("0"))
                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.Return);
            else
            {                
                // Both name columns are cleared first, so only the one matching M_LAN ("V" fills
                // ten_bp, anything else fills ten_bp2) is set from the lookup row.
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = "";
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = "";
                if (!String.IsNullOrEmpty(txtma_bp.Text.Trim()) && txtma_bp.RowResult != null)
                {                    
                    if (M_LAN.Equals("V"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp"] = txtma_bp.RowResult["ten_bp"].ToString();
                    else
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_bp2"] = txtma_bp.RowResult["ten_bp2"].ToString();                    
                }
            }
            // txtNgay_ct_LostFocus runs on every path past the edit-mode check.
            txtNgay_ct_LostFocus(sender, e);            
        }

        #region V_HuyHD
        private void V_HuyHD()
        {
            try
            {
                bool existsQSError = false;
                if (C_QS != null && C_NgayHT != null)
                {
                    // CheckQS returning 1 or 2 shows a message and stops the process before the
                    // login prompt.
                    int qs = StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), Convert.ToInt16(SysO.UserInfo.Rows[0]["user_id"].ToString()));
                    if (qs == 1)
                    {
                        ExMessageBox.Show(235, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        existsQSError = true;
                    }
                    else if (qs == 2)
                    {
                        ExMessageBox.Show(240, "Quyền sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        existsQSError = true;
                    }
                }

                if (!existsQSError)
                {
                    // The status change is made only after a successful login in FrmLogin.
                    FrmLogin login = new FrmLogin();
                    login.ShowDialog();
                    if (login.IsLogined)
                    {
                        // Sets status 3 and copies ten_act from the tbStatus row whose ma_post is
                        // "3", if that row exists.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;
                        DataRowView dataRow = StartUpTrans.tbStatus.DefaultView.Cast<DataRowView>().FirstOrDefault(x => x["ma_post"].ToString().Trim() == "3");
                        if (dataRow != null) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ten_act"] = dataRow["ten_act"];
                        // Copies the header row into a cloned table and writes it to the table
                        // named by m_phdbf, keyed on stt_rec.
                        DataTable t1 = StartUpTrans.DsTrans.Tables[0].Clone();
                        t1.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                        DataProvider.UpdateDataTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", t1, "stt_rec;row_id");

                        // Detail rows receive the header's date, number and Ma_ct before they are
                        // copied and written to the m_ctdbf table for this stt_rec.
                        DataTable t2 = StartUpTrans.DsTrans.Tables[1].Clone();
                        foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            dr["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            dr["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            dr["ma_ct"] = StartUpTrans.Ma_ct;
                            t2.Rows.Add(dr.Row.ItemArray);
                        }
                        if (!DataProvider.UpdateCtTable(StartupBase.SysObj, StartUpTrans.DmctInfo["m_ctdbf"].ToString(), t2, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(245, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            // This return exits the method, so LoadButtonPhatHanh is not called
                            // after a failed detail save.
                            return;
                        }
                        // Post runs on a new thread, and this method does not wait for it.
                        ThreadStart ts = Post;
                        new Thread(ts).Start();
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Runs after normal completion and after a logged exception.
            LoadButtonPhatHanh();
        } 
        #endregion
        #region private void txtGc_thue_PreviewKeyDown(object sender, KeyEventArgs e)

        private void txtGc_thue_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }
        #endregion
        private decimal SumFunction(DataTable datatable, string columnname, int km)
        {
            decimal values = 0;

            // Sums the column over rows whose stt_rec matches the header. Null values are ignored,
            // and no matching rows give 0.
            decimal? vl = datatable.AsEnumerable().Where(b => b.Field<string>("stt_rec") == StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).Sum(x => x.Field<decimal?>(columnname));
            if (vl.HasValue) values = ParseDecimal(vl, 0);

            return values;
        }

        private void txtMa_thue_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Acts only when the box is visible, a lookup row exists and the value has changed.
            if (txtMa_thue.Visibility != Visibility.Visible) return;
            if (txtMa_thue.RowResult != null && txtMa_thue.IsDataChanged)
            {
                // Trimming is queued at Background priority, so it runs after the current focus
                // change has been handled.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtMa_thue.Text = txtMa_thue.Text.Trim();
                }), System.Windows.Threading.DispatcherPriority.Background);
            
                // The tax rate and credit tax account come from the selected tax code's lookup
                // row.
                txtThue_suat.Value = ParseDecimal(txtMa_thue.RowResult["thue_suat"], 0);
                txtTk_thue_co.Text = txtMa_thue.RowResult["tk_thue_co"].ToString().Trim();                
            }
        }

        private void txtThue_suat_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A rate change recomputes the header tax totals only while editing.
            if (IsInEditMode.Value)
            {
                UpdateTongThue();
            }
        }

        private void txtTk_thue_no_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtTk_thue_co_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A read-only account box passes focus on by sending a Tab key press.
            if (txtTk_thue_co.IsReadOnly)
                LorlaNor.WinAPISenkey.SenKey(ModifierKeys.None, Key.Tab);
        }
    }
}

/*
 * Handles deleting and copying several marked grid records, and pasting blocks of values into the
 * detail grid while keeping each row's item, tax and amount cells in step. A paste runs in a fixed
 * order: OnPrepairPasteValuesIn checks the pasted codes against lookup tables and preloads the
 * matching item and tax rows into dsdm. OnPastingLine then writes each line, filtered by CanPaste,
 * and fills dependent cells from dsdm, using OnMa_vt_Changed for item codes.
 * CalculateRecocordOnPasted recomputes amounts for that line, and OnCompletedPasteValuesIn empties
 * dsdm.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

using LorlaNor;
using SmVcLib4;
using DalnoLio;
using DalnoLio.ControlLib;
using Sys = DalnoLio.Sys;

namespace INSOCTPNF
{
    /// <summary>
    /// Interaction logic for frminsoctpnf.xaml
    /// </summary>
    public partial class FrmINSOCTPNF : FormTrans
    {
        /// <summary>
        /// Removes the marked records' rows from the table behind the grid's DataView after a
        /// Yes/No confirmation. It then reactivates the record at the old active index, clamped to
        /// the last record. Example: 5 records with index 4 active; deleting 2 leaves 3, so index 4
        /// is clamped to 2.
        /// </summary>
        void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0)
                return;
            // No is the default button, and answering No leaves the table untouched.
            if (DalnoLio.ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;
            // The pending edit is discarded first, so it is not committed onto a row that is about
            // to be removed.
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            DataRecord rec = grd.ActiveRecord as DataRecord;
            if (rec == null)
                rec = reccords[0];
            int activeindex = rec.Index;
            DataView view = grd.DataSource as DataView;
            DataTable table = view.Table;
            // ToList resolves every record to its DataRow before the first removal, so later
            // records are not read from a grid that is already changing.
            foreach (DataRow row in reccords.Select(r => ((DataRowView)r.DataItem).Row).ToList())
                table.Rows.Remove(row);
            // Also commits any other pending edits in the table, leaving all rows Unchanged.
            table.AcceptChanges();
            Sum_ALL();
            // With no records left there is nothing to activate.
            if (grd.Records.Count == 0)
                return;
            if (activeindex >= grd.Records.Count)
                activeindex = grd.Records.Count - 1;
            grd.ActiveRecord = grd.Records[activeindex];
        }
        /// <summary>
        /// Sum_ALL runs after CopyRecord, so it sees the copied rows.
        /// </summary>
        void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
            Sum_ALL();
        }

        /// <summary>
        /// Does nothing when the autocomplete found no matching row; otherwise forwards that row.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            if (txt.RowResult == null)
                return;
            OnMa_vt_Changed(cell, txt.RowResult);
        }
        /// <summary>
        /// Copies names, units, accounts and stock flags from the item row vt into the record. Some
        /// fields go through grid cells and others straight into the bound DataRowView. It then
        /// settles warehouse, tax, discount account, prices and ma_td4_i, and finishes with
        /// UpdateTonKho once every cell is set.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, DataRow vt)
        {
            DataRecord rec = cell.Record;
            DataRowView master = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRowView recitem = rec.DataItem as DataRowView;

            string mloaivt = vt["loai_vt"].ToString().Trim();

            string s = vt["sua_ten_vt"].ToString().Trim();
            rec.Cells["sua_ten_vt"].Value = s;

            rec.Cells["loai_vt"].Value = mloaivt;
            rec.Cells["ten_vt"].Value = vt["ten_vt"];
            rec.Cells["ten_vt2"].Value = vt["ten_vt2"];
            rec.Cells["vt_ton_kho"].Value = vt["vt_ton_kho"];
            (rec.DataItem as DataRowView)["vt_ton_kho"] = vt["vt_ton_kho"];
            rec.Cells["tk_vt"].Value = vt["tk_vt"];
            recitem["sua_tk_vt"] = vt["sua_tk_vt"];

            rec.Cells["dmvt_dvt"].Value = vt["dvt"];
            rec.Cells["dmvt_dvt_hai"].Value = vt["dvt_hai"];
            recitem["dvt"] = vt["dvt"];
            rec.Cells["gia_ton"].Value = vt["gia_ton"];
            recitem["tk_tl_dmvt"] = vt["tk_tl"].ToString();
            recitem["tk_ck_dmvt"] = vt["tk_ck"].ToString();
            recitem["tk_gv_dmvt"] = vt["tk_gv"].ToString();
            recitem["tk_km_dmvt"] = vt["tk_km"].ToString();

            // Read before the tax block can overwrite ma_thue_i, so the later comparison detects a
            // real change of tax code.
            string m_ma_thue_cu = rec.Cells["ma_thue_i"].Value.ToString().Trim();

            // The item's default warehouse is applied only when it has one; otherwise the current
            // warehouse stays.
            if (vt["ma_kho_def"].ToString().Trim() != "")
                rec.Cells["ma_kho_i"].Value = vt["ma_kho_def"];

            // Item types listed in StartUp.list7181 clear the warehouse, overriding any default
            // set just above.
            if (StartUp.list7181.Any((string x) => x == mloaivt))
                rec.Cells["ma_kho_i"].Value = "";

            SetEmptyByLoaivt(mloaivt, rec);

            if (vt["ma_thue"].ToString().Trim() != "")
            {
                // With M_MUTI_TAX_HDDT "1", tax is kept per line. Only when the code actually
                // changed is the tax cell's autocomplete searched to copy tax account, rate and
                // account type, followed by UpdateTienThue and Sum_ALL. Otherwise the code goes to
                // the header box txtMa_thue, and its lost-focus handler runs with null arguments.
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    if (vt["ma_thue"].ToString().Trim() != "")
                        rec.Cells["ma_thue_i"].Value = vt["ma_thue"];
                    if (m_ma_thue_cu != rec.Cells["ma_thue_i"].Value.ToString().Trim())
                    {
                        // If no presenter or editor is found, the dependent tax cells are left
                        // unchanged.
                        CellValuePresenter dpTax = CellValuePresenter.FromCell(rec.Cells["ma_thue_i"]);
                        if (dpTax != null)
                        {
                            AutoCompleteTextBox txtTax = ControlFunction.GetAutoCompleteControl(dpTax.Editor as ControlHostEditor);
                            if (txtTax != null)
                            {
                                txtTax.SearchInit();
                                if (txtTax.RowResult != null)
                                {
                                    rec.Cells["tk_thue_i"].Value = txtTax.RowResult["tk_thue_co"].ToString().Trim();
                                    rec.Cells["thue_suati"].Value = txtTax.RowResult["thue_suat"];
                                    rec.Cells["loai_tk_thue"].Value = txtTax.RowResult["loai_tk_co"];
                                    UpdateTienThue(rec);
                                    Sum_ALL();
                                }
                            }
                        }
                    }
                }
                else
                {
                    txtMa_thue.Text = vt["ma_thue"].ToString();
                    txtMa_thue.SearchInit();
                    txtMa_thue_PreviewLostFocus(null, null);
                }
            }
            rec.Cells["chi_co_kho_nay"].Value = vt["chi_co_kho_nay"];
            rec.Cells["chi_co_ts_nay"].Value = vt["chi_co_ts_nay"];
            rec.Cells["dmvt_dvt"].Value = vt["dvt"];
            rec.Cells["dmvt_dvt_hai"].Value = vt["dvt_hai"];

            // The warehouse editor is re-searched and CheckDmfixDmkho runs only when its presenter
            // and autocomplete exist.
            CellValuePresenter dpKho = CellValuePresenter.FromCell(rec.Cells["ma_kho_i"]);
            if (dpKho != null)
            {
                AutoCompleteTextBox ma_kho = ControlFunction.GetAutoCompleteControl(dpKho.Editor as ControlHostEditor);
                if (ma_kho != null)
                {
                    ma_kho.SearchInit();
                    CheckDmfixDmkho(ma_kho);
                }
            }

            CellValuePresenter dpTkgv = CellValuePresenter.FromCell(rec.Cells["tk_gv"]);
            if (dpTkgv != null)
            {
                AutoCompleteTextBox tk_gv = ControlFunction.GetAutoCompleteControl(dpTkgv.Editor as ControlHostEditor);

                // An item whose vt_ton_kho is "0" makes the tk_gv editor read-only; nothing here
                // sets it back to editable.
                if (vt["vt_ton_kho"].ToString().Equals("0"))
                {
                    if (tk_gv != null) tk_gv.IsReadOnly = true;
                }
            }

            // With IsCheckedCo_ck on, tk_ck takes the item's discount account only when the item
            // has one and any of tl_ck, ck_nt or ck is nonzero. Example: tl_ck 0, ck 0, ck_nt 5
            // copies it. With IsCheckedCo_ck off, tk_ck is cleared.
            if (IsCheckedCo_ck.Value)
            {
                decimal cktlck = Sys.Data.ToDec(recitem["tl_ck"]);
                decimal ck_nt = Sys.Data.ToDec(recitem["ck_nt"]);
                decimal chietkhau = Sys.Data.ToDec(recitem["ck"]);

                if (vt["tk_ck"].ToString().Trim() != "" && ((cktlck != 0 || chietkhau != 0) || ck_nt != 0))
                    rec.Cells["tk_ck"].Value = vt["tk_ck"].ToString();
            }
            else
            {
                rec.Cells["tk_ck"].Value = "";
            }
            UpdatePromotionInfo(recitem);
            // For vt_ton_kho "0", quantity and both price pairs are zeroed. The header t_so_luong
            // is recomputed as the sum of so_luong over detail rows passing the detail view's
            // current RowFilter.
            if (vt["vt_ton_kho"].ToString().Equals("0"))
            {
                rec.Cells["so_luong"].Value = 0;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_so_luong"] = Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[1].Compute("sum(so_luong)", StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter));
                rec.Cells["gia_nt2"].Value = 0;
                recitem["gia_nt"] = 0;
                rec.Cells["gia2"].Value = 0;
                recitem["gia"] = 0;
            }


            // ma_td4_i is filled only when the layout has both the ma_vv_i and ma_td4_i fields,
            // and it is left unchanged when get_matd4 returns "FALSE".
            var fields = cell.DataPresenter.FieldLayouts[0].Fields;
            if (fields.Any(x => x.Name == "ma_vv_i") && fields.Any(x => x.Name == "ma_td4_i"))
            {
                string ma_td4 = StartUpTrans.get_matd4(StartupBase.Ma_ct, rec.Cells["ma_vt"].Value.ToString().Trim(), rec.Cells["ma_vv_i"].Value.ToString().Trim());
                if (!ma_td4.Equals("FALSE"))
                    rec.Cells["ma_td4_i"].Value = ma_td4;
            }
            UpdateTonKho(rec);
        }

        /// <summary>
        /// Outside edit mode nothing is checked. Each listed column's pasted codes are checked
        /// against its lookup table and filter, and errors are recorded per column. Any error stops
        /// the method before dsdm is loaded. Otherwise dsdm is refilled with the active dmvt rows
        /// and the v_dmthue rows for the pasted codes, which OnPastingLine looks up line by line.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode)
                return;
            cells.AddErrorCode("ma_vt", CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1"));
            cells.AddErrorCode("ma_kho_i", CodeChecker.CheckNotExist("dmkho", "ma_kho", cells.GetCodeValues("ma_kho_i"), "status = 1"));
            cells.AddErrorCode("tk_vt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_gv", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_gv"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_tl", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_tl"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_ck", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_ck"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_km_i", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_km_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("ma_thue_i", CodeChecker.CheckNotExist("dmthue", "ma_thue", cells.GetCodeValues("ma_thue_i")));
            cells.AddErrorCode("tk_thue_i", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_thue_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("km_ck", CodeChecker.CheckNotExist("dmkm", "ma_km", cells.GetCodeValues("km_ck")));
            cells.AddErrorCode("ma_loai", CodeChecker.CheckNotExist("dmloai", "ma_loai", cells.GetCodeValues("ma_loai")));
            base.OnPrepairPasteValuesIn(cells);
            if (cells.HasError)
                return;
            dsdm.Clear();
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1");
            dsdm.Load("v_dmthue", "ma_thue", cells.GetCodeValues("ma_thue_i"));
        }

        /// <summary>
        /// dsdm is emptied once the paste ends; when dsdm is null, the base handler is not called.
        /// </summary>
        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            if (dsdm == null)
                return;
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);
        }

        /// <summary>
        /// Outside edit mode the line is marked handled and nothing is written. An index past the
        /// last record creates a new record, and if NewRecord returns null the line is dropped.
        /// </summary>
        protected override void OnPastingLine(PasteLineArgs e)
        {
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null)
                return;

            int index = e.RecordIndex;
            DataRecord rec = null;
            if (index < grd.Records.Count)
            {
                rec = grd.Records[index] as DataRecord;
            }
            else
            {
                rec = grd.NewRecord();
                if (rec == null)
                    return;
            }
            foreach (DataPastedValue pv in e.Values)
            {
                // Fields that are not editable, missing cells and values rejected by CanPaste are
                // skipped one value at a time.
                if (pv.Field.Settings.AllowEdit == false)
                    continue;
                Cell cell = rec.Cells[pv.Field];
                if (cell == null)
                    continue;

                // Check nguyên dán (paste) được cho nhập hàng hoá xuất hàng
                if (!CanPaste(rec, pv.Field.Name, pv.Value))
                    continue;
                // Check lưới có được dán không
                if (!AllowPaste(cell))
                    continue;
                // The value is written before the lookup. When no dsdm row matches, the code stays
                // in the cell but dependent cells are not filled, and the continue moves on to the
                // next pasted value.
                cell.Value = pv.Value;
                DataRowView[] rows = null;
                DataRowView mrow = null;
                switch (pv.Field.Name)
                {
                    case "ma_vt":
                        rows = dsdm.FindRows("dmvt", "ma_vt", pv.Value.ToString());
                        if (rows.Length == 0)
                            continue;
                        else
                            OnMa_vt_Changed(cell, rows[0].Row);
                        break;
                    case "ma_thue_i":
                        rows = dsdm.FindRows("v_dmthue", "ma_thue", pv.Value.ToString());
                        if (rows.Length == 0)
                            continue;
                        mrow = rows[0];
                        rec.Cells["tk_thue_i"].Value = mrow["tk_thue_co"];
                        rec.Cells["thue_suati"].Value = mrow["thue_suat"];
                        rec.Cells["loai_tk_thue"].Value = mrow["loai_tk_co"];
                        break;
                }
            }
            // Handled is set before the base call, and amounts are recalculated afterwards for
            // this line's record.
            e.Handled = true;
            base.OnPastingLine(e);

            CalculateRecocordOnPasted(e, rec);
        }

        /// <summary>
        /// A pasted unit passes only if it equals the item's first or second unit. Example: units
        /// "A" and "B" accept "B" and reject "C". Listed numeric and tax columns are refused when
        /// the row has a ma_loai. ten_vt is accepted only when the row's sua_ten_vt is "1". Every
        /// other column passes.
        /// </summary>
        bool CanPaste(DataRecord rec, string colname, object value)
        {
            switch (colname)
            {
                case "dvt":
                    string dvt_nh = value.ToString().Trim();
                    string dmvt_dvt = rec.Cells["dmvt_dvt"].Value.ToString().Trim();
                    string dmvt_dvt_hai = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();
                    if (dmvt_dvt == dvt_nh) return true;
                    return dmvt_dvt_hai == dvt_nh;
                case "so_luong":
                case "gia_nt2":
                case "gia2":
                case "tl_ck":
                case "ma_thue_i":
                case "tk_thue_i":
                    string ma_loai = rec.Cells["ma_loai"].Value.ToString().Trim();
                    if (ma_loai != "") return false;
                    break;
                case "ten_vt":
                    DataRowView rcResult = rec.DataItem as DataRowView;
                    string sua_ten_vt = rcResult["sua_ten_vt"].ToString().Trim();
                    if (sua_ten_vt != "1") return false;
                    break;
            }
            return true;
        }

        bool AllowPaste(Cell cell)
        {
            return true;
        }

        /// <summary>
        /// Recomputes one pasted line's amounts from the cell values after the paste, and uses the
        /// pasted tien_nt2 value to decide whether to keep a typed amount.
        /// </summary>
        void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null)
                return;

            bool isChanged = false;

            decimal soluong = Sys.Data.ToDec(rec.Cells["so_luong"].Value);
            decimal giant2 = Sys.Data.ToDec(rec.Cells["gia_nt2"].Value);
            decimal n_tien = soluong * giant2;
            decimal tien2 = Sys.Data.ToDec(rec.Cells["tien2"].Value);

            decimal tien_nt2 = Sys.Data.ToDec(e.GetValue("tien_nt2"));
            decimal t_tien_nt = txtTy_gia.nValue;

            // A nonzero pasted tien_nt2 sets the header sua_tien to 1.
            if (tien_nt2 != 0)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;

            // Runs only when no nonzero tien_nt2 was pasted and so_luong or gia_nt2 was. The
            // rounding is M_ROUND when the currency equals M_MA_NT0, otherwise M_ROUND_NT.
            if (tien_nt2 == 0 && e.Values.Any((DataPastedValue x) => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt2"))
            {
                if (cbMa_nt.Text.Equals(DalnoLio.StartupBase.M_MA_NT0))
                    n_tien = LorlaNor.SysFunc.Round(giant2 * soluong, StartUpTrans.M_ROUND);
                else
                    n_tien = LorlaNor.SysFunc.Round(giant2 * soluong, StartUpTrans.M_ROUND_NT);

                rec.Cells["tien_nt2"].Value = n_tien;
                // When either the amount or the rate is zero, tien2 takes the unconverted amount.
                // Example: amount 100 and rate 0 gives 100; rate 2 gives Round(200, M_ROUND).
                tien2 = n_tien * t_tien_nt == 0 ? n_tien : LorlaNor.SysFunc.Round(n_tien * t_tien_nt, StartUpTrans.M_ROUND);
                rec.Cells["tien2"].Value = tien2;
                isChanged = true;
            }

            // Tax is recomputed after an amount change, or when a tax code or rate was pasted.
            if (isChanged || e.Values.Any((DataPastedValue x) => x.Field.Name == "ma_thue_i" || x.Field.Name == "thue_suati"))
                UpdateTienThue(rec);
        }
        /// <summary>
        /// In edit mode, copies the checkbox state into IsCheckedSua_tien. TyGiaValueChange runs
        /// only when the box is unchecked and the sender's type name is exactly "CheckBox".
        /// </summary>
        private void ChkSuaTien_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEditMode)
                return;
            IsCheckedSua_tien.Value = ChkSuaTien.IsChecked.Value;
            if (ChkSuaTien.IsChecked == false && sender.GetType().Name.Equals("CheckBox"))
            {
                TyGiaValueChange();
            }
        }
    }
}

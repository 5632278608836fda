/*
 * Maintains a transaction form's detail lines and pastes clipboard rows into its grids. It
 * recomputes discount totals onto the master row, appends attached documents, deletes or copies
 * selected grid rows, and fills item-dependent cells when an item code changes. Pasting runs in
 * three stages: OnPrepairPasteValuesIn validates pasted codes against catalogs and preloads
 * matching catalog rows into dsdm, OnPastingLine writes each line and fills dependent cells from
 * that cache, and OnCompletedPasteValuesIn clears the cache and re-sums. StartUpTrans.DsTrans
 * holds the master row in Tables[0] and the detail lines in Tables[1].
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using DalnoLio.ControlLib;
using static DalnoLio.Sys;
using SmDefine;
using SmErrorLib;
using SmVcLib4;
using Smdmdoc;

namespace Inctpng
{
    public partial class FrmInctpng : FormTrans
    {
        /// <summary>
        /// Sums the discount columns of the detail lines that belong to the current master row,
        /// writes the four totals onto the master row and then calls Tinh1hdthue. It does nothing
        /// in View mode, and any exception goes to ErrorLog instead of propagating.
        /// </summary>
        void UpdateTotalCk()
        {
            try
            {
                if (currActionTask == ActionTask.View) return;
                // Committing the detail table first detaches rows that were deleted but not yet
                // accepted; reading a field of such a row in the query below would throw.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                // The master record is taken as the first row of the master table's default view.
                var drMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                string stt_rec = drMaster["stt_rec"].ToString().Trim();

                // The filter compares the detail stt_rec exactly with the trimmed master value,
                // and grouping by that single key yields at most one group. For example, two lines
                // with ck_nt 10 and 5 give ck_nt = 15 on the master.
                var s = (from DataRow c in StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == stt_rec) group c by c["stt_rec"].ToString().Trim() into x select new { ck_nt = x.Sum(d => d["ck_nt"].ToDec()), tien_sau_ck_nt = x.Sum(d => (d["tien_sau_ck_nt"]).ToDec()), ck = x.Sum(d => d["ck"].ToDec()), tien_sau_ck = x.Sum(d => (d["tien_sau_ck"]).ToDec()) }).ToArray();
                
                // With no detail lines, the master totals are set to zero.
                if (s.Any())
                {
                    drMaster["t_ck_nt"] = s[0].ck_nt;
                    drMaster["t_tien_sau_ck_nt"] = s[0].tien_sau_ck_nt;
                    drMaster["t_ck"] = s[0].ck;
                    drMaster["t_tien_sau_ck"] = s[0].tien_sau_ck;
                    // Tinh1hdthue runs in both branches, so the invoice tax figures are recomputed
                    // after every total update.
                    Tinh1hdthue();
                }
                else
                {
                    drMaster["t_ck_nt"] = 0m;
                    drMaster["t_tien_sau_ck_nt"] = 0m;
                    drMaster["t_ck"] = 0m;
                    drMaster["t_tien_sau_ck"] = 0m;
                    Tinh1hdthue();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Opens the attachment picker for the current voucher; a null result leaves the master row
        /// unchanged. Otherwise the new ids and file names are appended to the existing lists with
        /// Doc.Concat, and the id list is stored in doc_ids and the name list in doc_files.
        /// </summary>
        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {

            var r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = r["stt_rec"].ToString();
            Doc doc = Doc.GetFiles(stt_rec, StartupBase.Ma_ct);
            if (doc == null) return;

            string map_files = r["doc_ids"].ToString().Trim();
            string file_ids = r["doc_files"].ToString().Trim();

            map_files = Doc.Concat(map_files, doc.Doc_Ids);
            file_ids = Doc.Concat(file_ids, doc.Doc_FileNames);

            r["doc_ids"] = map_files;
            r["doc_files"] = file_ids;
        }

        /// <summary>
        /// Handles multi-row grid actions: "DEL" and "COPY" are acted on, and any other action
        /// string is ignored. The active column passed on is ma_vt, except so_ct0 for the grid
        /// named GrdCtgt.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null) return;

            var reccords = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (reccords.Length == 0) return;

            string activecolumn = "ma_vt";
            if (grd.Name == "GrdCtgt") activecolumn = "so_ct0";
            switch (action)
            {
                case "DEL":
                    DelMultiRecord(reccords, grd as DataGridView, activecolumn);
                    break;
                case "COPY":
                    CopyMultiRecord(reccords, grd as DataGridView, activecolumn);
                    break;
            }
        }

        /// <summary>
        /// Deletes the selected records after a Yes/No confirmation whose default button is No. It
        /// remembers the index of the active record, or of the first selected one, so the cursor
        /// can be restored after the removal.
        /// </summary>
        private void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0) return;
            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) == System.Windows.MessageBoxResult.No)
                return;
            // Discards the current in-cell edit before the rows are removed, so no pending cell
            // value is committed while they are being removed.
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            var currRec = grd.ActiveRecord as DataRecord;
            if (currRec == null) currRec = reccords[0];
            int index = currRec.Index;

            var dv = grd.DataSource as DataView;
            var tab = dv.Table;
            foreach (var reccord in reccords)
            {
                // DataRowCollection.Remove deletes the row outright rather than marking it
                // Deleted, and the AcceptChanges call below leaves no pending changes in the
                // table.
                tab.Rows.Remove((reccord.DataItem as DataRowView).Row);
            }
            tab.AcceptChanges();

            Sum_ALL();

            if (grd.Records.Count == 0) return;

            // The remembered index is clamped to the new end of the list. For example, with 5
            // records, active index 4 and 2 rows deleted, 3 remain and index 2 becomes active.
            if (index >= grd.Records.Count) index = grd.Records.Count - 1;
            grd.ActiveRecord = grd.Records[index];
        }

        /// <summary>
        /// Copies the selected records through CopyRecord and then recomputes all totals so the
        /// copied amounts are counted.
        /// </summary>
        private void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
            Sum_ALL();
        }

        /// <summary>
        /// Entry point from the item autocomplete box; it does nothing when no catalog row was
        /// chosen.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            if (txt.RowResult == null) return;
            OnMa_vt_Changed(cell, txt.RowResult);
        }

        /// <summary>
        /// Fills the line's item-dependent cells from the item catalog row vt. The stock and
        /// material accounts are filled only when they are empty, and the warehouse is replaced
        /// only when the item has a default warehouse. The line then gets the item's units, its
        /// inventory figures through UpdateTonKho, and cleared invoice-link fields.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, DataRow vt)
        {
            DataRecord rec = cell.Record;
            CellCollection cells = rec.Cells;
            cells["ten_vt"].Value = vt["ten_vt"];
            cells["ten_vt2"].Value = vt["ten_vt2"];
            cells["dvt"].Value = vt["dvt"];

            if (string.IsNullOrEmpty(cells["tk_vt"].Value.ToString()))
                cells["tk_vt"].Value = vt["tk_vt"];

            (rec.DataItem as DataRowView)["vt_ton_kho"] = vt["vt_ton_kho"];


            if (string.IsNullOrEmpty(cells["tk_nvl"].Value.ToString()))
                cells["tk_nvl"].Value = vt["tk_nvl"];

            if (vt["ma_kho_def"].ToString().Trim() != "")
                cells["ma_kho_i"].Value = vt["ma_kho_def"];

            cells["chi_co_kho_nay"].Value = vt["chi_co_kho_nay"];

            var ma_kho_i = CellValuePresenter.FromCell(cells["ma_kho_i"]);
            if (ma_kho_i != null)
            {
                // When the warehouse cell has an autocomplete editor, a non-empty tk_dl from the
                // warehouse row overrides tk_vt, including a value written just above.
                AutoCompleteTextBox txt_Kho = ControlFunction.GetAutoCompleteControl(ma_kho_i.Editor as ControlHostEditor);
                if (txt_Kho != null)
                {
                    // txt_Kho.RowResult is read only after SearchInit has run.
                    txt_Kho.SearchInit();
                    if (txt_Kho.RowResult != null)
                    {
                        if (txt_Kho.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txt_Kho.RowResult["tk_dl"].ToString().Trim()))
                            cells["tk_vt"].Value = txt_Kho.RowResult["tk_dl"];
                    }
                    CheckDmfixDmkho(txt_Kho);
                }
            }

            //-> sua tk_vt
            var i = rec.DataItem as DataRowView;
            // sua_tk_vt is copied before the IsReadOnly binding of tk_vt is refreshed further
            // down.
            i["sua_tk_vt"] = vt["sua_tk_vt"];

            //-> dm don vi tinh nhu thu vien
            cells["dmvt_dvt"].Value = vt["dvt"];
            // dmvt_dvt and dmvt_dvt_hai keep the item's two valid units; CanPaste later accepts a
            // pasted dvt only if it matches one of them.
            cells["dmvt_dvt_hai"].Value = vt["dvt_hai"];

            var tk_vt = CellValuePresenter.FromCell(cells["tk_vt"]);
            ControlFunction.RefreshSingleBinding(tk_vt, AutoCompleteTextBox.IsReadOnlyProperty);

            var ff = cell.DataPresenter.FieldLayouts[0].Fields;
            // ma_td4_i is looked up only when the grid layout has both ma_vv_i and ma_td4_i
            // fields. A result equal to "FALSE" leaves the cell unchanged.
            if (ff.Any(x => x.Name == "ma_vv_i") && ff.Any(x => x.Name == "ma_td4_i"))
            {
                var ds = StartUpTrans.get_matd4(StartupBase.Ma_ct, cells["ma_vt"].Value.ToString().Trim(), cells["ma_vv_i"].Value.ToString().Trim());
                if (!ds.Equals("FALSE"))
                    cells["ma_td4_i"].Value = ds;
            }

            var f = new[] { "ma_hdm_i", "stt_rec_hdm", "stt_rec0_hdm", "so_hdm" };
            var d = rec.DataItem as DataRowView;
            foreach (var t in f)
            {
                // Each link column is cleared only if it exists in the table and is non-blank, so
                // a new item never keeps a link to an earlier document line.
                if (!d.DataView.Table.Columns.Contains(t)) continue; if (d[t].ToString().Trim() != "")
                    d[t] = "";
            }

            UpdateTonKho(rec);
        }

        #region IMPORT-PASTE

        /// <summary>
        /// Before any line is pasted, checks the pasted code columns against their catalogs with
        /// status and account-type filters. Tax and invoice-form codes are checked only when
        /// ChkSuanhieu_hdthue is checked, and the tax-debit and offset accounts only when
        /// ChkSuaHtThue is checked as well. Outside edit mode it returns without checking anything.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {

            if (!IsEditMode) return;
            cells.AddErrorCode("ma_vt", CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')"));
            cells.AddErrorCode("ma_kh", CodeChecker.CheckNotExist("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1"));            
            cells.AddErrorCode("ma_kho_i", CodeChecker.CheckNotExist("dmkho", "ma_kho", cells.GetCodeValues("ma_kho_i"), "status = 1"));

            cells.AddErrorCode("tk_vt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_nvl", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_nvl"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            if (ChkSuanhieu_hdthue.IsChecked == true)
            {
                cells.AddErrorCode("ma_ms", CodeChecker.CheckNotExist("dmms", "ma_ms", cells.GetCodeValues("ma_ms")));
                cells.AddErrorCode("ma_thue", CodeChecker.CheckNotExist("dmthue30", "ma_thue", cells.GetCodeValues("ma_thue")));
                cells.AddErrorCode("ma_thck", CodeChecker.CheckNotExist("dmthck", "ma_thck", cells.GetCodeValues("ma_thck")));
                cells.AddErrorCode("kh_mau_hd", CodeChecker.CheckNotExist("dmmauhd30", "kh_mau_hd", cells.GetCodeValues("kh_mau_hd")));

                if (ChkSuaHtThue.IsChecked == true)
                {
                    cells.AddErrorCode("tk_thue_no", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_thue_no"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
                    cells.AddErrorCode("tk_du", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_du"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
                }

            }

            base.OnPrepairPasteValuesIn(cells);
            // If any check failed, nothing is loaded into the cache, so the paste stops with the
            // errors recorded on the matrix.
            if (cells.HasError) return;

            // Preloads the item, customer and tax catalog rows for the pasted codes, so that
            // OnPastingLine can fill dependent cells without querying once per line.
            dsdm.Clear();
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')");
            dsdm.Load("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1");
            dsdm.Load("v_dmthue30", "ma_thue", cells.GetCodeValues("ma_thue"));
        }

        /// <summary>
        /// Clears the catalog cache once all lines are pasted, then lets the base finish and
        /// recomputes all totals.
        /// </summary>
        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            if (dsdm == null) return;
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);

            Sum_ALL();
        }

        /// <summary>
        /// Writes one pasted line into the grid. Outside edit mode the line is marked handled and
        /// nothing is written.
        /// </summary>
        protected override void OnPastingLine(PasteLineArgs e)
        {
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }

            var grd = e.DataGrid as DataGridView;
            if (grd == null) return;

            // A record index past the last existing record adds a new record. For example, with 3
            // records, index 3 creates the fourth one; if creation returns null, the line is
            // skipped.
            int idx = e.RecordIndex;
            DataRecord rec = null;
            if (idx < grd.Records.Count)
                rec = grd.Records[idx] as DataRecord;
            else
            {
                rec = grd.NewRecord();
                if (rec == null) return;
            }

            foreach (var value in e.Values)
            {
                if (value.Field.Settings.AllowEdit == false) continue;
                var cell = rec.Cells[value.Field];
                if (cell == null) continue;

                // Values are applied in the order they arrive, so a dvt pasted before ma_vt on the
                // same line is checked against the previous item's units.
                if (!CanPaste(rec, value.Field.Name, value.Value)) continue;
                if (!AllowPaste(cell)) continue;

                cell.Value = value.Value;

                DataRowView[] r = null;
                switch (value.Field.Name)
                {
                    case "ma_vt":
                        r = dsdm.FindRows("dmvt", "ma_vt", value.Value.ToString());
                        // This continue moves on to the next pasted value in the foreach loop. A
                        // code with no cached catalog row keeps the pasted value but fills no
                        // dependent cells.
                        if (r.Length == 0) continue;
                        OnMa_vt_Changed(cell, r[0].Row);
                        break;
                    case "ma_kh":
                        r = dsdm.FindRows("dmkh", "ma_kh", value.Value.ToString());
                        if (r.Length == 0) continue;
                        var kh = r[0];
                        rec.Cells["ten_kh"].Value = kh["ten_kh"];
                        rec.Cells["dia_chi"].Value = kh["dia_chi"];
                        rec.Cells["ma_so_thue"].Value = kh["ma_so_thue"];
                        break;
                    case "ma_thue":
                        r = dsdm.FindRows("v_dmthue30", "ma_thue", value.Value.ToString());
                        if (r.Length == 0) continue;
                        var thue = r[0];
                        rec.Cells["tk_thue_no"].Value = thue["tk_thue_no"];
                        rec.Cells["thue_suat"].Value = thue["thue_suat"];
                        break;
                }
            }

            // The line is marked handled before the base call, and totals for the record are
            // recalculated afterwards for the specific grid.
            e.Handled = true;
            base.OnPastingLine(e);
            CalculateRecocordOnPasted(e, rec);
        }

        /// <summary>
        /// Decides for each column whether a pasted value may be written; columns not listed are
        /// always accepted. Item names and ton13 columns are never pasteable, and the GrdCp and
        /// GrdCtgt grids each block their own columns. Invoice columns on GrdCtgt need
        /// ChkSuanhieu_hdthue to be checked.
        /// </summary>
        bool CanPaste(DataRecord rec, string colname, object value)
        {
            switch (colname)
            {
                case "dvt":
                    string vt = value.ToString().Trim();
                    // For example, if the item's units are A and B, pasting A or B is accepted and
                    // pasting C is dropped.
                    string dvt = rec.Cells["dmvt_dvt"].Value.ToString().Trim(), dvt2 = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();
                    if (dvt == vt) return true;
                    if (dvt2 == vt) return true;
                    return false;
                case "ten_vt":
                case "ten_vt2":
                case "ton13":
                case "ton13_dvt_hai":
                    return false;
                case "tien0":
                case "gia0":
                    // Cost price and cost amount can be pasted only while ChkSuaTien is checked.
                    return ChkSuaTien.IsChecked == true;
                case "gia_sau_ck_nt":
                case "tien_sau_ck_nt":
                case "gia_sau_ck":
                case "tien_sau_ck":
                case "so_luong":
                    if (rec.DataPresenter == GrdCp) return false;
                    break;
                case "t_tt_nt":
                case "tk_du":
                case "thue_suat":
                case "t_tt":
                    if (rec.DataPresenter == GrdCtgt) return false;
                    break;
                case "so_ct0":
                case "han_tt":
                case "t_tien":
                case "ma_thue":
                case "ma_thue_i":
                case "ghi_chu":
                case "ma_thck":
                case "ngay_ct0":
                case "so_seri0":
                case "ma_kh":
                case "ma_ms":
                case "kh_mau_hd":
                case "t_tien_nt":
                case "link_tracuu":
                case "ma_tracuu":
                    if (rec.DataPresenter == GrdCtgt && ChkSuanhieu_hdthue.IsChecked != true) return false;
                    break;
                case "tk_thue_no":
                    bool boolend = rec.DataPresenter == GrdCtgt && ChkSuanhieu_hdthue.IsChecked != true;
                    if (boolend) return false;
                    // When ChkSuaHtThue is false, the tax-debit account is rejected.
                    if (ChkSuaHtThue.IsChecked != true) return ChkSuaHtThue.IsChecked.Value;
                    break;
                case "t_thue":
                case "t_thue_nt":
                    if (rec.DataPresenter == GrdCtgt && ChkSuanhieu_hdthue.IsChecked != true) return false;
                    // Tax amounts can be pasted only when ChkSuaTienThue is checked, in addition
                    // to the GrdCtgt rule above.
                    return ChkSuaTienThue.IsChecked.Value;
                case "ten_kh":
                case "dia_chi":
                case "ma_so_thue":
                    if (rec.DataPresenter == GrdCtgt && ChkSuanhieu_hdthue.IsChecked != true) return false;

                    var currownew = rec.DataItem as DataRowView;
                    var ma_kh = rec.Cells["ma_kh"].Value.ToString().Trim();
                    // Customer name, address and tax code are rejected whenever the line already
                    // has a customer code, because those cells come from the customer catalog.
                    if (ma_kh != "") return false;
                    break;
            }
            return true;
        }

        bool AllowPaste(Cell cell)
        {
            // Currently accepts every cell, so only CanPaste and the field's AllowEdit setting
            // filter pasted values.
            return true;
        }

        /// <summary>
        /// Routes the recalculation after a pasted line to the handler for the grid's name. Grids
        /// other than GrdCt, GrdCtgt and GrdCp get no recalculation here.
        /// </summary>
        void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            var grd = e.DataGrid as DataGridView;
            if (grd == null) return;

            switch (grd.Name)
            {
                case "GrdCt":
                    OnGrdCtPasted(e, rec);
                    break;
                case "GrdCtgt":
                    OnGrdCtgtPasted(e, rec);
                    break;
                case "GrdCp":
                    OnGrdCpPasted(e, rec);
                    break;
            }
        }
        #endregion
    }
}

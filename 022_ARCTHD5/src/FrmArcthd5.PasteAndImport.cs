/*
 * Deletes and copies grid rows, pastes clipboard values into the detail grid, and imports an
 * invoice into the current voucher. Pasting runs in three stages. OnPrepairPasteValuesIn checks
 * pasted codes against catalog tables and preloads the matching catalog rows into dsdm.
 * OnPastingLine writes each line and fills dependent cells from that cache, and
 * OnCompletedPasteValuesIn clears the cache and refreshes totals. After each pasted line,
 * CalculateRecocordOnPasted recomputes amounts and tax. Import opens a new voucher with V_Moi,
 * fetches a DataSet from Imex and cancels with V_Huy when it is empty; otherwise LoadImportFromXML
 * fills the header and replaces the detail rows.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using static JalroTra.Sys;
using Infragistics.Documents.Report.Report;
using Infragistics.Documents.Report.Layout;
using Infragistics.Documents.Report.Text;
using LorlaNor;
using Infragistics.Windows;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Win;
using System.Collections.Generic;
using System.Collections;
using Hashtable = System.Collections.Hashtable;
using System.Data.OleDb;
using DataTable = System.Data.DataTable;
using SmVoucherLib;
using Imex = TordaZo.Imex;
namespace ARCTHD5
{
    public partial class FrmArcthd5 : FormTrans
    {

        #region Private methods

        /// <summary>
        /// Deletes the marked records after confirmation, then reselects a row near the old
        /// position; for example, active index 5 with 4 rows left selects index 3.
        /// </summary>
        private void DelMultiRecord(DataRecord[] reccords, DataGridView grd, String activecolumn)
        {
            if (reccords.Length == 0) return;

            // Answering No, which is also the default button, leaves the grid unchanged.
            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;

            // Discarding the pending edit first keeps a half-typed value from being committed to a
            // row that is about to be removed.
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            // The index is taken before removal so the selection can be restored; the first marked
            // record is used when no row is active.
            DataRecord r = grd.ActiveRecord as DataRecord;
            if (r == null) r = reccords[0];

            int idx = r.Index;

            DataView dv = grd.DataSource as DataView;
            DataTable dtable = dv.Table;

            foreach (DataRecord rec in reccords)
                dtable.Rows.Remove((rec.DataItem as DataRowView).Row);
            // AcceptChanges commits every pending change in the table, including edits to the rows
            // that remain.
            dtable.AcceptChanges();

            UpdateTotalHT();

            // With no rows left there is nothing to select.
            if (grd.Records.Count == 0) return;

            // The old index is clamped to the last remaining row.
            if (idx >= grd.Records.Count)
                idx = grd.Records.Count - 1;

            grd.ActiveRecord = grd.Records[idx];
        }

        private void CopyMultiRecord(DataRecord[] records, DataGridView grd, String activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
            // Totals are recomputed so the header reflects the copied rows.
            UpdateTotalHT();
        }

        /// <summary>
        /// Prepair bind values
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {



            // Outside edit mode no codes are checked and no catalog rows are loaded.
            if (!IsEditMode) return;

            // Account codes must exist in dmtk with loai_tk = 1 and a usage status of 1, where a
            // null status counts as 1; tax and type codes only need to exist.
            cells.AddErrorCode("tk_no", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_no"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("ma_thue_i", CodeChecker.CheckNotExist("dmthue", "ma_thue", cells.GetCodeValues("ma_thue_i")));

            cells.AddErrorCode("tk_thue_i", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_thue_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("ma_loai", CodeChecker.CheckNotExist("dmloai", "ma_loai", cells.GetCodeValues("ma_loai")));



            base.OnPrepairPasteValuesIn(cells);
            // Any error code added above stops the preload, so dsdm stays empty.
            if (cells.HasError) return;

            // Only catalog rows for the pasted tk_no and ma_thue_i codes are cached, because those
            // are the two columns OnPastingLine looks up.
            dsdm.Clear();

            dsdm.Load("dmtk", "tk", cells.GetCodeValues("tk_no"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1");
            dsdm.Load("v_dmthue", "ma_thue", cells.GetCodeValues("ma_thue_i"));
        }

        /// <summary>
        /// Completed subroutine after bind values
        /// </summary>
        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            if (dsdm == null) return;

            // Releases the cached catalog rows once the paste is finished.
            dsdm.Clear();

            base.OnCompletedPasteValuesIn(cells);

            UpdateTotalHT();
        }

        /// <summary>
        /// Giữ phần ghi ở phần ghi được dán.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPastingLine(PasteLineArgs e)
        {
            // Outside edit mode the line is marked handled and no cell is written.
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }

            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null) return;

            // A paste index beyond the last record creates a new record; if creation fails, the
            // line is dropped.
            int idx = e.RecordIndex;
            DataRecord r = null;
            if (idx < grd.Records.Count)
                r = grd.Records[idx] as DataRecord;
            else
            {
                r = grd.NewRecord();
                if (r == null) return;
            }

            foreach (DataPastedValue field in e.Values)
            {
                if (field.Field.Settings.AllowEdit == false)
                    continue;

                Cell cell = r.Cells[field.Field];
                if (cell == null)
                    continue;

                // CanPaste rejects quantity, price, unit and tax columns on typed lines.
                if (!CanPaste(r, field.Field.Name, field.Value)) continue;

                if (!AllowPaste(cell)) continue;

                // The code is stored before the lookup. When the cache has no match, `continue`
                // leaves the dependent cells unchanged.
                cell.Value = field.Value;

                DataRowView[] fr;
                DataRowView row;
                switch (field.Field.Name)
                {
                    // Fills the account names from the first cached dmtk row with the pasted code.
                    case "tk_no":
                        fr = dsdm.FindRows("dmtk", "tk", field.Value.ToString());
                        if (fr.Length == 0)
                            continue;
                        row = fr[0];
                        r.Cells["ten_tk_no"].Value = row["ten_tk"];
                        r.Cells["ten_tk_no2"].Value = row["ten_tk2"];
                        break;
                    // Fills the tax account and rate from the tax code. If tk_thue_i is also
                    // pasted, whichever of the two comes later in e.Values decides the tax
                    // account.
                    case "ma_thue_i":
                        fr = dsdm.FindRows("v_dmthue", "ma_thue", field.Value.ToString());
                        if (fr.Length == 0)
                            continue;
                        row = fr[0];
                        r.Cells["tk_thue_i"].Value = row["tk_thue_co"];
                        r.Cells["thue_suati"].Value = row["thue_suat"];
                        break;
                }
            }

            // Recalculation runs after the base handler, using the cell values now in the record.
            e.Handled = true;
            base.OnPastingLine(e);

            CalculateRecocordOnPasted(e, r);
        }

        /// <summary>
        /// Returns false for so_luong, gia_nt, gia, dvt, ma_thue_i and tk_thue_i unless the
        /// record's ma_loai is blank. For example, ma_loai "X" rejects a pasted so_luong. The check
        /// reads the cell's current value, so a ma_loai pasted earlier in the same line already
        /// counts.
        /// </summary>
        private bool CanPaste(DataRecord rec, String colname, Object value)
        {

            String ma_loai = rec.Cells["ma_loai"].Value.ToString().Trim();
            switch (colname)
            {
                case "so_luong":
                case "gia_nt":
                case "gia":
                case "dvt":
                case "ma_thue_i":
                case "tk_thue_i":
                    return ma_loai == "";
            }

            return true;
        }

        private bool AllowPaste(Cell cell)
        {
            return true;
        }

        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null) return;

            bool recalc = false;

            decimal so_luong = JalroTra.Sys.Data.ToDec(rec.Cells["so_luong"].Value);
            decimal gia_nt = JalroTra.Sys.Data.ToDec(rec.Cells["gia_nt"].Value);
            decimal tien_nt2 = JalroTra.Sys.Data.ToDec(rec.Cells["tien_nt2"].Value);
            decimal tien2 = JalroTra.Sys.Data.ToDec(rec.Cells["tien2"].Value);

            decimal ty_gia = txtTy_gia.nValue;

            // The amount is read from the pasted values, not from the cell. A nonzero pasted
            // amount marks the header as manually edited (sua_tien = 1) and skips the quantity ×
            // price recomputation.
            decimal tien_nt = JalroTra.Sys.Data.ToDec(e.GetValue("tien_nt2"));
            if (tien_nt != 0)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;

            // Example: so_luong 3 and gia_nt 12.5 give tien_nt2 37.5. It is rounded by M_ROUND for
            // the base currency and by M_ROUND_NT otherwise. tien2 is round(37.5 × ty_gia,
            // M_ROUND), or 37.5 itself when that product is zero.
            if (tien_nt == 0 &&
                e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt"))
            {
                tien_nt2 = so_luong * gia_nt;
                if (txtMa_nt.Text.Equals(JalroTra.StartupBase.M_MA_NT0))
                  tien_nt2 = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND);
                else
                  tien_nt2 = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                rec.Cells["tien_nt2"].Value = tien_nt2;
                Cell c = rec.Cells["tien2"];
                decimal tien_ = tien_nt2 * ty_gia == 0 ?
                    tien_nt2 : SysFunc.Round(tien_nt2 * ty_gia, StartUpTrans.M_ROUND);
                tien2 = tien_;
                c.Value = tien_;

                recalc = true;
            }

            // Tax is redone when the amounts changed or a tax code or rate was pasted. Example:
            // tien_nt2 37.5 at rate 10 gives thue_nt 3.75, and thue is round(tien2 × 10 / 100,
            // M_ROUND). For the base currency, thue is overwritten with thue_nt.
            if (recalc || e.Values.Any(x => x.Field.Name == "ma_thue_i" || x.Field.Name == "thue_suati"))
            {

                decimal tl = JalroTra.Sys.Data.ToDec(rec.Cells["thue_suati"].Value);
                var th_nt = tien_nt2 * tl / 100;
                if (!txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    th_nt = SysFunc.Round(th_nt, StartUpTrans.M_ROUND_NT);
                else th_nt = SysFunc.Round(th_nt, StartUpTrans.M_ROUND);
               
                rec.Cells["thue_nt"].Value = th_nt;
                rec.Cells["thue"].Value = SysFunc.Round(tien2 * tl / 100, StartUpTrans.M_ROUND);
                if (txtMa_nt.Text == StartUpTrans.M_ma_nt0)
                    rec.Cells["thue"].Value = rec.Cells["thue_nt"].Value;
            }
        }

        #endregion Private methods

        /// <summary>
        /// Dispatches the import menu item by name; unknown names do nothing.
        /// </summary>
        protected override void OnImportInv(string name)
        {
            switch (name)
            {
                case "mnuHddv":
                    {
                        // A new voucher is created first so its stt_rec can be passed to the
                        // importer.
                        V_Moi();
                        DataRowView frow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                        String stt_rec = frow["stt_rec"].ToString();
                        DataSet ds = Imex.ImportHddv(stt_rec, StartUpTrans.Ma_ct, StartUpTrans.DsTrans);
                        // A null or empty import cancels the voucher that was just created.
                        if (ds == null || (ds.Tables[0].Rows.Count == 0))
                        {
                            V_Huy();
                            return;
                        }
                        LoadImportFromXML(ds);
                    }
                    break;
                case "mnuXml":
                    // The XML import reuses the button handler with null arguments.
                    btnChonInv_Click(null, null);
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// import tu xml
        /// </summary>
        private void btnChonInv_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();
            DataRowView frow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            String stt_rec = frow["stt_rec"].ToString();
            DataSet ds = Imex.ImportInv(stt_rec, StartUpTrans.Ma_ct, StartUpTrans.DsTrans);
            if (ds == null || (ds.Tables[0].Rows.Count == 0))
            {
                V_Huy();
                return;
            }
            LoadImportFromXML(ds);
        }

        /// <summary>
        /// Copies the header from the first row of table 0 and replaces the detail rows with table
        /// 1.
        /// </summary>
        private void LoadImportFromXML(DataSet ds)
        {
            DataRowView frow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            String stt_rec = frow["stt_rec"].ToString();

            var r = ds.Tables[0].Rows[0];

            frow["hash_inv"] = r["hash_inv"];
            frow["ma_kh"] = r["ma_kh"];
            frow["ten_kh"] = r["ten_kh"];
            frow["ten_kh2"] = r["ten_kh2"];
            frow["ma_so_thue"] = r["ma_so_thue"];
            frow["dia_chi"] = r["dia_chi"];
            frow["ngay_ct"] = r["ngay_ct"];
            frow["ngay_lct"] = r["ngay_lct"];
            frow["so_ct"] = r["so_ct"];
            frow["ngay_ct0"] = r["ngay_ct0"];
            frow["so_seri0"] = r["so_seri0"];
            frow["so_ct0"] = r["so_ct0"];
            frow["sua_tien"] = r["sua_tien"];
            // Marked as input VAT and given the default form code from options, whatever the
            // imported data holds.
            frow["thue_dau_vao"] = 1;

            frow["ma_ms"] = JalroTra.Sys.Option["M_MA_MS"].ToString().Trim();
            frow["co_ck"] = r["co_ck"];
            frow["doc_ids"] = r["doc_ids"];
            frow["doc_files"] = r["doc_files"];

            String ma_nt = r["ma_nt"].ToString();
            // A blank imported currency falls back to the base currency.
            if (ma_nt == "")
                ma_nt = StartupBase.M_MA_NT0;

            // The view is copied to an array first, because deleting rows while walking
            // DefaultView would change the view during the loop.
            var rr = StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
            foreach (var item in rr)
                item.Delete();

            // The merge keeps pending changes, and imported columns that are missing from the
            // detail table are ignored.
            StartUpTrans.DsTrans.Tables[1].Merge(ds.Tables[1], true, MissingSchemaAction.Ignore);
            // Re-running the lookups and lost-focus handlers refreshes the fields that depend on
            // the imported codes.
            txtMa_qs.SearchInit(); txtMa_kh.SearchInit();
            txtMa_qs_PreviewLostFocus(null, null);
            txtMa_kh_PreviewLostFocus(null, null);

            txtMa_nx.SearchInit(); txtMa_nx_PreviewLostFocus(null, null);

            frow["ma_nt"] = ma_nt;
            txtMa_nt.Text = ma_nt;
            txtMa_nt.SearchInit();
            // trinh can ms
            Voucher_Ma_nt0.Text = ma_nt;
            // The flag is true only when the imported currency is the base currency. Rounding and
            // grid column visibility are then adjusted to match.
            Voucher_Ma_nt0.Value = ma_nt.Equals(StartUpTrans.M_ma_nt0);
            SetRound();
            IsVisibilityFieldsXamDataGrid(ma_nt);

            // The exchange rate is set only when the currency lookup found a row. The base
            // currency forces 1 in both the textbox and the header; other currencies take the
            // imported ty_gia into the textbox only.
            if (txtMa_nt.RowResult != null)
            {
                frow["loai_tg"] = txtMa_nt.RowResult["loai_tg"];
                if (ma_nt.Equals(StartUpTrans.M_ma_nt0.Trim()))
                {
                    txtTy_gia.Value = 1;
                    frow["ty_gia"] = 1;
                }
                else
                    txtTy_gia.Value = r["ty_gia"];
            }
            // The exchange rate is applied before the totals are recomputed.
            CalculateTyGia();

            UpdateTotalHT();


        }
    }
}

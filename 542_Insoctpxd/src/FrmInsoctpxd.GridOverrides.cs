/*
 * Handles the events of the stock issue voucher form and customizes its detail grid. Both work
 * through the shared dataset StartUpTrans.DsTrans, where table 0 holds voucher headers and table 1
 * holds detail lines. Several focus handlers fill blank header fields from the selected customer,
 * the contact field or the warehouse master, but only while editing and only when the voucher is
 * not an e-invoice. Pasting into the grid runs in a fixed order: OnPrepairPasteValuesIn validates
 * codes and loads the item cache dsdm, OnPastingLine writes each line and calls OnMa_vt_Changed
 * with cached item rows, CalculateRecocordOnPasted recomputes amounts, and
 * OnCompletedPasteValuesIn clears the cache and re-totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using static DalnoLio.DataExtensions;
using JalroTra.ControlLib;
using static JalroTra.Sys;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;

namespace Insoctpxd
{
    public partial class FrmInsoctpxd : FormTrans
    {
        /// <summary>
        /// When this field gets focus and is blank, it is filled from the selected customer's
        /// lookup row: the address comes first, and if that trims to empty, the name in the
        /// language chosen by StartupBase.IsVie is used. Text already present is never overwritten.
        /// Nothing happens when no customer is selected.
        /// </summary>
        private void txthd_tenkhonhap_GotFocus(object sender, RoutedEventArgs e)
        {
            if (base.IsEInvoice) return;
            if (!base.IsEditMode) return;
            if (!string.IsNullOrEmpty(txthd_tenkhonhap.Text.Trim())) return;
            if (this.txtMa_kh.RowResult == null) return;
            string ten_kh = this.txtMa_kh.RowResult["dia_chi"].ToString().Trim();
            if (ten_kh == "") ten_kh = StartupBase.IsVie ? this.txtMa_kh.RowResult["ten_kh"].ToString() : this.txtMa_kh.RowResult["ten_kh2"].ToString();
            this.txthd_tenkhonhap.Text = ten_kh;
        }

        private void btnPhatHanh_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnHuyHDDT_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// On leaving the field in edit mode, an empty value becomes "0". The check does not trim,
        /// so whitespace-only text is kept.
        /// </summary>
        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            if (base.IsEditMode)
                if (string.IsNullOrEmpty(this.txtsd_hddt_yn.Text))
                    this.txtsd_hddt_yn.Text = "0";
        }

        /// <summary>
        /// A blank field (after trimming) takes the current contact text from txtOng_ba, so the
        /// user does not retype it.
        /// </summary>
        private void txtnvc_lenhdd_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!base.IsEInvoice)
                if (base.IsEditMode)
                    if (string.IsNullOrEmpty(this.txtnvc_lenhdd.Text.Trim()))
                        this.txtnvc_lenhdd.Text = this.txtOng_ba.Text;
        }

        /// <summary>
        /// Ctrl+F3 calls UpdateQlHD(3) and ignores its result. Ctrl+F8 calls UpdateQlHD(8), and
        /// only if that succeeds, removes the current voucher and its detail lines from the local
        /// dataset and moves to a neighbouring voucher.
        /// </summary>
        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F3)
                && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                base.UpdateQlHD(3);
            }
            else if (Keyboard.IsKeyDown(Key.F8)
                 && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // The key is read before the call because the header row is removed afterwards,
                // and it is still needed to find the matching detail lines.
                string strOldStt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (base.UpdateQlHD(8))
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(FrmInsoctpxd.iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        // The matching detail rows are collected into an array first, so removing
                        // them does not disturb the loop.
                        DataRow[] arrDr = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + strOldStt_rec + "'");
                        foreach (DataRow dr in arrDr)
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
                    }
                    // The row index is moved only when headers remain; otherwise there is no row
                    // to filter to.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        this.txtNgay_ct.Text = "";
                        // The index is clamped to the new last row. With 3 headers and iRow 2, one
                        // removal leaves Count 2, and since 2 > 1, iRow becomes 1. An index in the
                        // middle stays the same and now points at the following voucher.
                        FrmInsoctpxd.iRow = FrmInsoctpxd.iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? FrmInsoctpxd.iRow - 1 : FrmInsoctpxd.iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[FrmInsoctpxd.iRow]["stt_rec"].ToString());
                    }
                }
            }
        }
        /// <summary>
        /// The issuing warehouse address is looked up in dmkho using the warehouse code of the
        /// first detail line in the view. The query is parameterized. With no detail lines or no
        /// matching warehouse, the field stays blank.
        /// </summary>
        private void txtdia_chi_kho_xuatTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!base.IsEInvoice)
                if (base.IsEditMode)
                    if (string.IsNullOrEmpty(this.txtdia_chi_kho_xuatTT68.Text.Trim()))
                    {
                        string ma_kho_i = "";
                        if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                        {
                            ma_kho_i = StartUpTrans.DsTrans.Tables[1].DefaultView[0].Row["ma_kho_i"].ToString();
                            System.Data.SqlClient.SqlCommand cmdDmkho = new System.Data.SqlClient.SqlCommand("SELECT * FROM dmkho WHERE ma_kho = @ma_kho");
                            cmdDmkho.Parameters.AddWithValue("@ma_kho", ma_kho_i);
                            DataTable dtbDmkho = Sql.ExcuteReader(cmdDmkho).Tables[0];
                            if (dtbDmkho.Rows.Count > 0)
                                this.txtdia_chi_kho_xuatTT68.Text = dtbDmkho.Rows[0]["dia_chi"].ToString();

                        }
                    }
        }

        /// <summary>
        /// Same default as the contact field above: a blank value takes txtOng_ba's text.
        /// </summary>
        private void txtnvc_lenhddTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!base.IsEInvoice)
                if (base.IsEditMode)
                    if (string.IsNullOrEmpty(this.txtnvc_lenhddTT68.Text.Trim()))
                        this.txtnvc_lenhddTT68.Text = this.txtOng_ba.Text;
        }

        /// <summary>
        /// The receiver name defaults to the txtOng_ba text when blank.
        /// </summary>
        private void txttblten_nguoi_nhan_hangTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!base.IsEInvoice)
                if (base.IsEditMode)
                    if (string.IsNullOrEmpty(this.txttblten_nguoi_nhan_hangTT68.Text.Trim()))
                        this.txttblten_nguoi_nhan_hangTT68.Text = this.txtOng_ba.Text;
        }

        /// <summary>
        /// The receiving address defaults to the selected customer's trimmed address, but only when
        /// a customer row is loaded.
        /// </summary>
        private void txtdia_chi_kho_nhapTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!base.IsEInvoice)
                if (base.IsEditMode)
                    if (string.IsNullOrEmpty(this.txtdia_chi_kho_nhapTT68.Text.Trim()) && this.txtMa_kh.RowResult != null)
                        this.txtdia_chi_kho_nhapTT68.Text = this.txtMa_kh.RowResult["dia_chi"].ToString().Trim();
        }

        /// <summary>
        /// The tax code defaults to the selected customer's ma_so_thue when blank and a customer
        /// row is loaded.
        /// </summary>
        private void txttblmst_nguoi_xuat_hangTT8_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!base.IsEInvoice)
                if (base.IsEditMode)
                    if (string.IsNullOrEmpty(this.txttblmst_nguoi_xuat_hangTT8.Text.Trim()) && this.txtMa_kh.RowResult != null)
                        this.txttblmst_nguoi_xuat_hangTT8.Text = this.txtMa_kh.RowResult["ma_so_thue"].ToString().Trim();
        }

        /// <summary>
        /// Sets which header fields are editable, and only in edit mode. The later checks run after
        /// the IsPXCLVT branch and take precedence over it. Para "XB" locks ma_gd again, Nd51 or
        /// QsHDDT locks the date for actions other than Edit and View, and an e-invoice locks ma_gd
        /// last.
        /// </summary>
        private void SetReadOnlyByMa_gd()
        {
            if (this.IsInEditMode.Value == false) return;

            if (IsPXCLVT)
            {
                this.txtma_gd.IsReadOnly = true;
                this.txtMa_kh.AllowEmty = true;
                this.txtMa_kh.AllowWrong = true;
                this.txtMa_nt.IsReadOnly = true;
                this.txtNgay_ct.IsReadOnly = true;
                this.txtNgay_ct.IsTabStop = false;
            }
            else
            {
                this.txtma_gd.IsReadOnly = false;
                this.txtMa_kh.AllowEmty = false;
                this.txtMa_kh.AllowWrong = false;
                this.txtMa_nt.IsReadOnly = false;
                this.txtNgay_ct.IsReadOnly = false;
                this.txtNgay_ct.IsTabStop = true;
            }
            if (StartUp.Para == "XB")
            {
                // The code lookup is refreshed before the field is locked, so the displayed result
                // matches its value.
                this.txtma_gd.SearchInit();
                this.txtma_gd.IsReadOnly = true;
            }
            if (base.IsNd51 || base.IsQsHDDT)
            {
                if (currActionTask != ActionTask.Edit && currActionTask != ActionTask.View)
                {
                    this.txtNgay_ct.IsReadOnly = true;
                    this.txtNgay_ct.IsTabStop = false;
                }
            }

            if (base.IsEInvoice) this.txtma_gd.IsReadOnly = true;
        }

        /// <summary>
        /// Asks for attachments for the current voucher using its stt_rec and the voucher type. A
        /// null result leaves the record unchanged. The new ids and file names are appended with
        /// Doc.Concat to the existing trimmed lists, and both columns are written back to the
        /// header row.
        /// </summary>
        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView drv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = drv["stt_rec"].ToString();
            Smdmdoc.Doc docNew = Smdmdoc.Doc.GetFiles(stt_rec, StartUpTrans.Ma_ct);
            if (docNew == null) return;
            string doc_ids = drv["doc_ids"].ToString().Trim();
            string doc_files = drv["doc_files"].ToString().Trim();
            doc_ids = Smdmdoc.Doc.Concat(doc_ids, docNew.Doc_Ids);
            doc_files = Smdmdoc.Doc.Concat(doc_files, docNew.Doc_FileNames);
            drv["doc_ids"] = doc_ids;
            drv["doc_files"] = doc_files;
        }

        #region Override
        /// <summary>
        /// Handles the grid's multi-row "DEL" and "COPY" commands, with ma_vt as the column to
        /// activate. It does nothing when the grid is null, when not editing, on an e-invoice, or
        /// with no selected records. Other action strings are ignored.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null) return;
            if (!this.IsInEditMode.Value || base.IsEInvoice) return;
            DataRecord[] reccords = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (reccords.Length == 0) return;
            switch (action)
            {
                case "DEL":
                    DelMultiRecord(reccords, grd as DataGridView, "ma_vt");
                    break;
                case "COPY":
                    CopyMultiRecord(reccords, grd as DataGridView, "ma_vt");
                    break;
            }
        }
        /// <summary>
        /// Deletes the selected detail lines. It stops when IsPXCLVT is set, or when GrdLayout11 is
        /// visible and tbl_AllowChange reads "0". The confirmation dialog defaults to No.
        /// </summary>
        private void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0) return;
            if (IsPXCLVT) return;
            if (GrdLayout11.Visibility == Visibility.Visible)
            {
                if (this.tbl_AllowChange.Text == "0") return;
            }
            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
            // Pending cell edits are discarded before the rows are removed, so an open edit is
            // dropped rather than committed to a row being deleted.
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            DataRecord acRecord = grd.ActiveRecord as DataRecord;
            if (acRecord == null)
                acRecord = reccords[0];
            // Records the position of the active record, or of the first selected one, so a nearby
            // record can be reactivated after deletion.
            int nIndex = acRecord.Index;
            DataView dv = grd.DataSource as DataView;
            DataTable tbl = dv.Table;
            foreach (DataRecord rec in reccords)
                tbl.Rows.Remove((rec.DataItem as DataRowView).Row);
            // AcceptChanges marks all remaining rows of the table as unchanged, then Sum_ALL
            // recomputes the totals without the removed lines.
            tbl.AcceptChanges();
            Sum_ALL();
            if (grd.Records.Count == 0) return;
            // Clamps the position to the new last record. With 5 records, active index 4 and two
            // deleted, 3 remain and index 2 is activated.
            if (nIndex >= grd.Records.Count)
                nIndex = grd.Records.Count - 1;
            grd.ActiveRecord = grd.Records[nIndex];
        }
        private void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
        }
        /// <summary>
        /// Proceeds only when the item lookup found a row. The overload below does the actual work.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            if (txt.RowResult == null) return;
            OnMa_vt_Changed(cell, txt.RowResult);
        }
        /// <summary>
        /// Fills a detail line from item master row vt: names, unit, accounts, stock data, price,
        /// warehouse and the ma_td4_i code, then refreshes the stock display. v is the current
        /// header row and dv is the line's data row.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, DataRow vt)
        {
            DataRecord rec = cell.Record;
            var v = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            DataRowView dv = rec.DataItem as DataRowView;
            rec.Cells["ten_vt"].Value = vt["ten_vt"];
            rec.Cells["ten_vt2"].Value = vt["ten_vt2"];
            rec.Cells["dvt"].Value = vt["dvt"];
            string tk_nvl = vt["tk_nvl"].ToString().Trim();
            // Transaction type "1" uses the item's tk_gv instead of tk_nvl. The ma_nx_i account is
            // written only when the chosen value is non-empty, so otherwise the existing one is
            // kept.
            if (this.txtma_gd.Text.Trim() == "1") tk_nvl = vt["tk_gv"].ToString().Trim();
            if (tk_nvl != "") rec.Cells["ma_nx_i"].Value = tk_nvl;
            (rec.DataItem as DataRowView)["vt_ton_kho"] = vt["vt_ton_kho"];
            rec.Cells["gia_ton"].Value = vt["gia_ton"];
            rec.Cells["vt_ton_kho"].Value = vt["vt_ton_kho"];
            // When vt_ton_kho parses to 0, or fails to parse and falls back to 0, the quantity,
            // prices and amounts are zeroed. The header totals t_so_luong, t_tien_nt and t_tien
            // are then re-summed over every detail line.
            if (this.ParseInt(vt["vt_ton_kho"], 0) == 0)
            {
                rec.Cells["so_luong"].Value = 0;
                v["t_so_luong"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "so_luong", 0);

                rec.Cells["gia_nt2"].Value = 0;
                rec.Cells["gia2"].Value = 0;
                dv["gia_nt"] = 0;
                dv["gia"] = 0;
                dv["tien_nt"] = 0;
                v["t_tien_nt"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien_nt", 0);

                dv["tien"] = 0;
                v["t_tien"] = SumFunction(StartUpTrans.DsTrans.Tables[1], "tien", 0);
            }
            dv["sua_tk_vt"] = vt["sua_tk_vt"];
            dv["tk_vt_dmvt"] = vt["tk_vt"].ToString();
            dv["sl_min"] = vt["sl_min"];

            rec.Cells["dmvt_dvt"].Value = vt["dvt"];
            rec.Cells["dmvt_dvt_hai"].Value = vt["dvt_hai"];
            // tk_vt is taken from the item when the line has none, or when the item's sua_tk_vt
            // flag is "0".
            if (string.IsNullOrEmpty(rec.Cells["tk_vt"].Value.ToString().Trim()) || vt["sua_tk_vt"].ToString().Trim().Equals("0"))
                rec.Cells["tk_vt"].Value = vt["tk_vt"].ToString();

            // The price lookup runs only when a voucher date is set. It is keyed by the cell's
            // item code, the date as yyyyMMdd, the header's nh_kh3 group and the line's unit. In
            // the base currency M_ma_nt0, the foreign-currency price takes gia2. With no price row
            // found, both prices become 0.
            if (txtNgay_ct.dValue != DateTime.MinValue)
            {
                string nh_kh3 = v["nh_kh3"].ToString();
                DataRow ret = StartUpTrans.Getdmgia2(
                    cell.Value.ToString().Trim(),
                   string.Format("{0:yyyyMMdd}", txtNgay_ct.dValue),
                   nh_kh3,
                   rec.Cells["dvt"].Value.ToString().Trim());

                if (ret != null)
                {
                    if (this.txtMa_nt.Text.Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                        rec.Cells["gia_nt2"].Value = ret["gia2"];
                    else
                        rec.Cells["gia_nt2"].Value = ret["gia_nt2"];

                    rec.Cells["gia2"].Value = ret["gia2"];
                }
                else
                {
                    rec.Cells["gia_nt2"].Value = 0;
                    rec.Cells["gia2"].Value = 0;
                }
            }

            // The item's default warehouse is applied only when it has one, so a blank default
            // leaves the chosen warehouse alone.
            if (vt["ma_kho_def"].ToString().Trim() != "")
                rec.Cells["ma_kho_i"].Value = vt["ma_kho_def"];
            rec.Cells["chi_co_kho_nay"].Value = vt["chi_co_kho_nay"];
            // Reruns the warehouse cell's lookup so its row matches the new value. If that
            // warehouse has a non-empty tk_dl, it overrides tk_vt and tk_vt_dmvt. This runs only
            // when the cell has a presenter and an autocomplete editor.
            CellValuePresenter pres = CellValuePresenter.FromCell(rec.Cells["ma_kho_i"]);
            if (pres != null)
            {
                AutoCompleteTextBox auto = (pres.Editor as ControlHostEditor).GetAutoCompleteControl();
                if (auto != null)
                {
                    auto.SearchInit();
                    if (auto.RowResult != null)
                    {
                        if (auto.RowResult["tk_dl"] != DBNull.Value
                            && !string.IsNullOrEmpty(auto.RowResult["tk_dl"].ToString().Trim())
                            )
                        {
                            rec.Cells["tk_vt"].Value = auto.RowResult["tk_dl"].ToString();
                            dv["tk_vt_dmvt"] = auto.RowResult["tk_dl"].ToString();
                        }
                    }
                    CheckDmfixDmkho(auto);
                }
            }
            // ma_td4_i is filled only when the grid layout has both the ma_vv_i and ma_td4_i
            // fields. A result of "FALSE" from get_matd4 leaves the cell unchanged.
            FieldCollection fields = cell.DataPresenter.FieldLayouts[0].Fields;
            if (fields.Any(x => x.Name == "ma_vv_i")
                && fields.Any(x => x.Name == "ma_td4_i")
                )
            {
                string rstMaTD4 = SmVoucherLib.StartUpTrans.get_matd4(
                  SmVoucherLib.StartUpTrans.Ma_ct,
                  rec.Cells["ma_vt"].Value.ToString().Trim()
                  , rec.Cells["ma_vv_i"].Value.ToString().Trim()
                  );
                if (!rstMaTD4.Equals("FALSE"))
                    rec.Cells["ma_td4_i"].Value = rstMaTD4;
            }
            // The tk_vt cell's read-only binding is refreshed because sua_tk_vt may have changed
            // above. The stock figures are then updated for the line.
            CellValuePresenter pres1 = CellValuePresenter.FromCell(rec.Cells["tk_vt"]);
            ControlFunction.RefreshSingleBinding(pres1, AutoCompleteTextBox.IsReadOnlyProperty);
            this.UpdateTonKho(rec);
        }

        /// <summary>
        /// Before a paste, each pasted code column is checked against its master table and filter.
        /// If any error is found after the base checks, no cache is loaded. Otherwise dsdm is
        /// reloaded with the pasted items, using the same item filter, for OnPastingLine to use.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!this.IsEditMode) return;
            cells.AddErrorCode("ma_vt", CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')"));
            cells.AddErrorCode("ma_kho_i", CodeChecker.CheckNotExist("dmkho", "ma_kho", cells.GetCodeValues("ma_kho_i"), "status = 1"));
            cells.AddErrorCode("tk_vt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("ma_nx_i", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("ma_nx_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            base.OnPrepairPasteValuesIn(cells);
            if (cells.HasError)
                return;
            dsdm.Clear();
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')");
        }

        /// <summary>
        /// After all lines are pasted, the item cache is cleared and totals are summed once for the
        /// whole paste rather than per line.
        /// </summary>
        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            if (dsdm == null) return;
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);
            Sum_ALL();
        }
        /// <summary>
        /// Outside edit mode the line is marked handled and nothing is pasted. A pasted value is
        /// skipped when its field is not editable, its cell is missing, or CanPaste rejects it. A
        /// pasted ma_vt fills the rest of the line from the cached item row. A code not found in
        /// the cache keeps only the raw value.
        /// </summary>
        protected override void OnPastingLine(PasteLineArgs e)
        {
            if (!base.IsEditMode) { e.Handled = true; return; }
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null) return;
            DataRecord rec = null;
            // An index past the existing records appends a new record. If no record can be
            // created, the line is dropped.
            int nIndex = e.RecordIndex;
            if (nIndex < grd.Records.Count)
                rec = grd.Records[nIndex] as DataRecord;
            else
            {
                rec = grd.NewRecord();
                if (rec == null) return;
            }
            foreach (DataPastedValue value in e.Values)
            {
                if (value.Field.Settings.AllowEdit == false)
                    continue;
                Cell cell = rec.Cells[value.Field];
                if (cell == null)
                    continue;
                if (!CanPaste(rec, value.Field.Name, value.Value))
                    continue;

                if (!AllowPaste(cell))
                    continue;
                cell.Value = value.Value;

                DataRowView[] rows = null;
                switch (value.Field.Name)
                {
                    case "ma_vt":
                        rows = dsdm.FindRows("dmvt", "ma_vt", value.Value.ToString());
                        if (rows.Length == 0)
                            break;
                        this.OnMa_vt_Changed(cell, rows[0].Row);
                        break;
                }
            }
            // Handled is set before the base call, then amounts are recomputed from the pasted
            // values.
            e.Handled = true;
            base.OnPastingLine(e);
            CalculateRecocordOnPasted(e, rec);
        }

        #endregion

        /// <summary>
        /// A pasted unit is accepted only if, after trimming, it equals the item's primary or
        /// secondary unit. For units "A" and "B", pasting "B" is accepted, while "C" is skipped and
        /// the cell keeps its old value. All other columns are accepted.
        /// </summary>
        private bool CanPaste(DataRecord rec, string colname, object value)
        {
            switch (colname)
            {
                case "dvt":
                    string sval = value.ToString().Trim();
                    string v1 = rec.Cells["dmvt_dvt"].Value.ToString().Trim();
                    string v2 = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();
                    if (v1 == sval) return true;
                    return v2 == sval;

            }
            return true;
        }

        private bool AllowPaste(Cell cell)
        {
            return true;
        }
        /// <summary>
        /// Recomputes the two amount pairs of a pasted line. A pasted non-zero amount sets the
        /// header's sua_tien to 1 and is kept as is. Otherwise, if quantity or the matching price
        /// was pasted, the amount is quantity times price, rounded to M_ROUND in the base currency
        /// and to M_ROUND_NT otherwise. For example, 10 × 2.5 at rate 23000 gives 25 and 575000.
        /// When amount × rate is 0, the local amount equals the foreign-currency amount.
        /// </summary>
        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            DataGridView dgrd = e.DataGrid as DataGridView;
            if (dgrd == null) return;
            decimal so_luong = rec.Cells["so_luong"].Value.ToDec();
            decimal nt_tg = txtTy_gia.nValue;
            decimal tien_nt2 = e.GetValue("tien_nt2").ToDec();
            if (tien_nt2 != 0) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;
            if (tien_nt2 == 0 && e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt2"))
            {
                decimal gia_nt = rec.Cells["gia_nt2"].Value.ToDec();
                decimal tien_nt = rec.Cells["tien_nt2"].Value.ToDec();
                decimal tien2 = rec.Cells["tien2"].Value.ToDec();

                tien_nt = so_luong * gia_nt;
                if (txtMa_nt.Text.Equals(StartupBase.M_MA_NT0))
                    tien_nt = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND);
                else
                    tien_nt = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                rec.Cells["tien_nt2"].Value = tien_nt;
                rec.Cells["tien2"].Value = tien2 = ((tien_nt * nt_tg) == 0 ? tien_nt : SysFunc.Round(tien_nt * nt_tg, StartUpTrans.M_ROUND));
            }
            // The same rule is applied to the second pair, gia_nt, tien_nt and tien, driven by a
            // pasted tien_nt.
            tien_nt2 = e.GetValue("tien_nt").ToDec();
            if (tien_nt2 != 0) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;
            if (tien_nt2 == 0 && e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt"))
            {
                decimal gia_nt = rec.Cells["gia_nt"].Value.ToDec();
                decimal tien_nt = rec.Cells["tien_nt"].Value.ToDec();
                decimal tien2 = rec.Cells["tien"].Value.ToDec();

                tien_nt = so_luong * gia_nt;
                if (txtMa_nt.Text.Equals(StartupBase.M_MA_NT0))
                    tien_nt = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND);
                else
                    tien_nt = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                rec.Cells["tien_nt"].Value = tien_nt;
                rec.Cells["tien"].Value = tien2 = ((tien_nt * nt_tg) == 0 ? tien_nt : SysFunc.Round(tien_nt * nt_tg, StartUpTrans.M_ROUND));
            }
        }

        #region Process BP

        /// <summary>
        /// In edit mode, leaving the field shows the department name in the language given by
        /// M_LAN, or clears it when no department row was found.
        /// </summary>
        public void txtma_bp_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value == false) return;
            if (this.txtma_bp.RowResult == null) this.txtTen_bp.Text = ""; else this.txtTen_bp.Text = StartUpTrans.M_LAN == "V" ? this.txtma_bp.RowResult["ten_bp"].ToString() : this.txtma_bp.RowResult["ten_bp2"].ToString();
        }

        /// <summary>
        /// When M_BP_BH is 0 in edit mode, a Tab key is sent on focus, so the cursor moves past
        /// this field.
        /// </summary>
        private void txtma_bp_GotFocus(object sender, RoutedEventArgs e)
        {
            if (this.IsInEditMode.Value)
            {
                if (StartUp.M_BP_BH == 0)
                    Win32.SendKey(System.Windows.Input.ModifierKeys.None, Key.Tab);
            }
        }

        #endregion
    }
}

/*
 * Handles focus, paste and multi-row events for a voucher form. The header is the first row of
 * StartUpTrans.DsTrans.Tables[0], and the detail grid's records are bound to DataRowView rows. A
 * ma_vt change, whether typed or pasted, goes through OnMa_vt_Changed. That method copies dmvt
 * fields into the record, picks the two account cells from the warehouse lookups and fills or
 * clears ton13. Pasting runs in three phases: OnPrepairPasteValuesIn validates codes and preloads
 * dmvt rows into dsdm, OnPastingLine writes each line and reads from dsdm, and
 * OnCompletedPasteValuesIn clears dsdm. Deleting or copying several rows ends with UpdateTotal.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using LordeVik;
using SmErrorLib;
using SmVoucherLib;
using JalroTra;
using JalroTra.ControlLib;
using static JalroTra.Sys;
using Smdmdoc;

namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for FrmINCTPXE.xaml
    /// </summary>
    public partial class FrmINCTPXV : FormTrans
    {
        /// <summary>
        /// Fills the box from txtOng_ba only on entering it while editing a non-e-invoice record
        /// and only when the box is blank after trimming. A value already typed is kept.
        /// </summary>
        private void txttblten_nguoi_nhan_hangTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice == false && IsEditMode == true && string.IsNullOrEmpty(txttblten_nguoi_nhan_hangTT68.Text.Trim()) == true)
                txttblten_nguoi_nhan_hangTT68.Text = txtOng_ba.Text;
        }

        /// <summary>
        /// Defaults the box from the dia_chi column of txtMa_kho_n's looked-up row. Nothing happens
        /// when that lookup has no row yet or the box already has text.
        /// </summary>
        private void txtdia_chi_kho_nhapTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice == false && IsEditMode == true && string.IsNullOrEmpty(txtdia_chi_kho_nhapTT68.Text.Trim()) == true && txtMa_kho_n.RowResult != null)
                txtdia_chi_kho_nhapTT68.Text = txtMa_kho_n.RowResult["dia_chi"].ToString().Trim();
        }

        private void txttblmst_nguoi_xuat_hangTT8_GotFocus(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Runs before focus leaves the box, so it is skipped outside edit mode. SearchInit is
        /// called first so RowResult reflects the current text. When the text is blank or no row
        /// matches, txtten_gd keeps its previous value. StartUpTrans.M_LAN "V" selects ten_gd, and
        /// any other value selects ten_gd2.
        /// </summary>
        private void txtma_gd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (IsInEditMode.Value == false) 
                return;

            txtma_gd.SearchInit();
            if (txtma_gd.RowResult == null || string.IsNullOrEmpty(txtma_gd.Text.Trim()))
                return;

            this.txtten_gd.Text = StartUpTrans.M_LAN.Equals("V") ? txtma_gd.RowResult["ten_gd"].ToString().Trim() : txtma_gd.RowResult["ten_gd2"].ToString().Trim();
        }

        /// <summary>
        /// Appends the documents returned for the current voucher to the header row. stt_rec and
        /// StartUpTrans.Ma_ct identify the voucher. A null result from Doc.GetFiles leaves the
        /// header untouched. Existing doc_ids and doc_files are joined with the new values through
        /// Doc.Concat rather than replaced.
        /// </summary>
        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = rec["stt_rec"].ToString();
            Doc doc = Doc.GetFiles(stt_rec, StartUpTrans.Ma_ct);
            if (doc == null) return;
            string ids = rec["doc_ids"].ToString().Trim();
            string files = rec["doc_files"].ToString().Trim();
            ids = Doc.Concat(ids, doc.Doc_Ids);
            files = Doc.Concat(files, doc.Doc_FileNames);
            rec["doc_ids"] = ids;
            rec["doc_files"] = files;
        }

        /// <summary>
        /// Dispatches multi-row actions by name. "DEL" and "COPY" are handled, and any other name
        /// does nothing. A null grid or an empty selection also does nothing.
        /// </summary>
        protected override void OnMultiRecordAction(BasicGridView grd, string action)
        {
            if (grd == null)
                return;

            DataRecord[] reccords = grd.GetSelectedRecords().Cast<DataRecord>().ToArray();
            if (reccords.Length == 0)
                return;

            switch (action)
            {
                case "DEL":
                    this.DelMultiRecord(reccords, grd as DataGridView, "ma_vt");
                    break;

                case "COPY":
                    CopyMultiRecord(reccords, grd as DataGridView, "ma_vt");
                    break;
            }
        }

        private void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            if (reccords.Length == 0)
                return;
            // The default button is No, so dismissing the prompt keeps the rows.
            if (ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            // Pending edits are discarded before removal so an edited cell is not committed into a
            // row that is about to be deleted.
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);

            // The active record's position, or that of the first selected record when none is
            // active, is remembered so a nearby row can be reselected afterwards.
            var actiwrec = grd.ActiveRecord as DataRecord;
            if (actiwrec == null)
                actiwrec = reccords[0];

            int curi = actiwrec.Index;
            var view = grd.DataSource as DataView;
            var table = view.Table;

            // The rows are collected into a list first, so removing them from the table does not
            // disturb the enumeration.
            foreach (var row in reccords.Select(rec => ((DataRowView)rec.DataItem).Row).ToList())
            {
                table.Rows.Remove(row);
            }
            // AcceptChanges makes the removals final, so the rows are gone from the table rather
            // than marked deleted.
            table.AcceptChanges();
            this.UpdateTotal();
            if (grd.Records.Count == 0)
                return;
            // Clamps the remembered index to the last record. For example, with 5 records, active
            // index 4 and two rows removed, 3 records remain and index 2 becomes active.
            if (curi >= grd.Records.Count)
                curi = grd.Records.Count - 1;

            grd.ActiveRecord = grd.Records[curi];
        }

        private void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            // Totals are recomputed after CopyRecord so they match the grid's rows.
            this.CopyRecord(records, grd, activecolumn);
            this.UpdateTotal();
        }

        /// <summary>
        /// Entry point for a ma_vt chosen in a grid editor. A box without a looked-up row leaves
        /// the record unchanged.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            if (txt.RowResult == null)
                return;

            OnMa_vt_Changed(cell, txt.RowResult);
        }

        /// <summary>
        /// Copies the dmvt row's fields into the grid record. ma_nx_i and tk_vt both start from the
        /// row's tk_vt. Each is then overridden by a non-blank tk_dl: txtMa_kho_x's lookup sets
        /// tk_vt, and txtMa_kho_n's lookup sets ma_nx_i.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, DataRow vt)
        {
            var rec = cell.Record;
            var drv = rec.DataItem as DataRowView;
            rec.Cells["vt_ton_kho"].Value = vt["vt_ton_kho"];
            rec.Cells["gia_ton"].Value = vt["gia_ton"];
            rec.Cells["ten_vt"].Value = vt["ten_vt"];
            rec.Cells["ten_vt2"].Value = vt["ten_vt2"];
            rec.Cells["dvt"].Value = vt["dvt"];
            
            (rec.DataItem as DataRowView)["vt_ton_kho"] = vt["vt_ton_kho"];
            rec.Cells["ma_nx_i"].Value = vt["tk_vt"];
            rec.Cells["tk_vt"].Value = vt["tk_vt"];
            // A warehouse box that has text but no looked-up row is searched first so its tk_dl
            // can be read.
            if(txtMa_kho_x.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_x.Text.Trim()))
            {
                txtMa_kho_x.SearchInit();
            }
            if(txtMa_kho_x.RowResult != null)
            {
                if (txtMa_kho_x.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                {
                    rec.Cells["tk_vt"].Value = txtMa_kho_x.RowResult["tk_dl"];
                }
            }
            if (txtMa_kho_n.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_n.Text.Trim()))
            {
                txtMa_kho_n.SearchInit();
            }
            if (txtMa_kho_n.RowResult != null)
            {
                if (txtMa_kho_n.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                    rec.Cells["ma_nx_i"].Value = txtMa_kho_n.RowResult["tk_dl"];
            }
            var drvmain = rec.DataItem as DataRowView;
            drvmain["sua_tk_vt"] = vt["sua_tk_vt"];
            rec.Cells["dmvt_dvt"].Value = vt["dvt"];
            rec.Cells["dmvt_dvt_hai"].Value = vt["dvt_hai"];

            // After sua_tk_vt and the units are written, the IsReadOnly bindings of the tk_vt and
            // ma_nx_i editors are refreshed.
            var pre = CellValuePresenter.FromCell(rec.Cells["tk_vt"]);
            JalroTra.ControlLib.ControlFunction.RefreshSingleBinding(pre, AutoCompleteTextBox.IsReadOnlyProperty);
            pre = CellValuePresenter.FromCell(rec.Cells["ma_nx_i"]);
            JalroTra.ControlLib.ControlFunction.RefreshSingleBinding(pre, AutoCompleteTextBox.IsReadOnlyProperty);

            // ton13 is filled only when vt_ton_kho parses to 1, with 0 passed as the default.
            // Otherwise ton13 is set to DBNull.
            if (ParseInt(vt["vt_ton_kho"], 0) == 1)
            {
                InvtLib.FuncTon13.Ton.UpdateTon13(StartUpTrans.Ma_ct, rec, StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
                // When M_QL_LOT_CK is "1", the method returns right after UpdateTon13. In that
                // case ton13 is not filled here and IsSua_tk_no is not reset.
                if (InvtLib.FuncTon13.Ton.M_QL_LOT_CK == "1") return;
                // The two-unit path needs both M_TON_KHO13 and M_2DVT_CK to be "1". Otherwise a
                // single GetTon13 call with the record's dvt is used.
                if (JalroTra.Sys.Option.M_TON_KHO13.Equals("1") && StartUp.M_2DVT_CK.Equals("1"))
                {
                    // dvt and dvt_hai are read from the ma_vt cell editor's lookup. Each stays
                    // empty when the editor, its row or the value is missing.
                    var vap = CellValuePresenter.FromCell(rec.Cells["ma_vt"]);
                    string dvt = string.Empty;
                    string dvt_hai = string.Empty;
                    if(vap != null)
                    {
                        var txt = ControlFunction.GetAutoCompleteControl(vap.Editor as ControlHostEditor);
                        if (txt != null)
                        {
                            txt.SearchInit();
                            if (txt.RowResult != null)
                            {
                                if (txt.RowResult["dvt"] != DBNull.Value && !string.IsNullOrEmpty(txt.RowResult["dvt"].ToString().Trim()))
                                {
                                    dvt = txt.RowResult["dvt"].ToString().Trim();
                                }
                                if (txt.RowResult["dvt_hai"] != DBNull.Value && !string.IsNullOrEmpty(txt.RowResult["dvt_hai"].ToString().Trim()))
                                {
                                    dvt_hai = txt.RowResult["dvt_hai"].ToString().Trim();
                                }
                            }
                        }    
                    }
                    var tbl = (DataTable)InvtLib.InFuncLib.GetTon13_2DVT(JalroTra.StartupBase.SysObj,txtMa_kho_x.Text, rec.Cells["ma_vt"].Value.ToString(), txtMa_vv_x.Text, dvt, dvt_hai);
                    // M_TON_KHO13_2DVT chooses how ton13 is filled. "1" takes ton00 or
                    // ton00_dvt_hai from the first row, depending on whether the record's dvt
                    // equals dvt or dvt_hai; if neither matches, ton13 is left unchanged. "2"
                    // calls GetTon13 with the record's dvt. "3" fills ton13 and ton13_dvt_hai
                    // together. Any other value changes nothing.
                    switch (StartUp.M_TON_KHO13_2DVT)
                    {
                        case "1":
                            if(tbl.Rows.Count > 0)
                            {
                                string dvt0 = rec.Cells["dvt"].Value.ToString().Trim();
                                if(dvt0.Equals(dvt))
                                    rec.Cells["ton13"].Value = tbl.Rows[0]["ton00"];
                                else if(dvt0.Equals(dvt_hai))
                                    rec.Cells["ton13"].Value = tbl.Rows[0]["ton00_dvt_hai"];
                            }
                            break;
                        case "2":
                            if(String.IsNullOrEmpty(rec.Cells["ma_vt"].Value.ToString()) == false && string.IsNullOrEmpty(txtMa_kho_x.Text) == false)
                                rec.Cells["ton13"].Value = InvtLib.InFuncLib.GetTon13(JalroTra.StartupBase.SysObj,txtMa_kho_x.Text, rec.Cells["ma_vt"].Value.ToString(), (rec.DataItem as DataRowView)["ma_vv_i"].ToString(), rec.Cells["dvt"].Value.ToString());
                            break;
                        case "3":
                            if(tbl.Rows.Count > 0)
                            {
                                rec.Cells["ton13"].Value = tbl.Rows[0]["ton00"];
                                rec.Cells["ton13_dvt_hai"].Value = tbl.Rows[0]["ton00_dvt_hai"];
                            }
                            break;
                        default:
                            break;
                    }
                } else
                {
                    // GetTon13 is called only when both the ma_vt cell and txtMa_kho_x are
                    // non-empty.
                    if (string.IsNullOrEmpty(rec.Cells["ma_vt"].Value.ToString()) == false && string.IsNullOrEmpty(txtMa_kho_x.Text) == false)
                        rec.Cells["ton13"].Value = InvtLib.InFuncLib.GetTon13(JalroTra.StartupBase.SysObj,txtMa_kho_x.Text, rec.Cells["ma_vt"].Value.ToString(), (rec.DataItem as DataRowView)["ma_vv_i"].ToString(), rec.Cells["dvt"].Value.ToString());   
                }
            }
            else rec.Cells["ton13"].Value = DBNull.Value;
            IsSua_tk_no.Value = false;
        }

        /// <summary>
        /// First paste phase, skipped outside edit mode. Pasted codes in ma_vt, ma_kho_i, tk_vt and
        /// ma_nx_i are checked against dmvt, dmkho and dmtk with the filters shown, and error codes
        /// are attached per column. dsdm is then reloaded with only the dmvt rows for the pasted
        /// codes, using the same filter as the ma_vt check. OnPastingLine reads those rows.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode) return;
            cells.AddErrorCode("ma_vt", SmVoucherLib.CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')"));
            cells.AddErrorCode("ma_kho_i", SmVoucherLib.CodeChecker.CheckNotExist("dmkho", "ma_kho", cells.GetCodeValues("ma_kho_i"), "status = 1"));
            cells.AddErrorCode("tk_vt", SmVoucherLib.CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("ma_nx_i", SmVoucherLib.CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("ma_nx_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));

            base.OnPrepairPasteValuesIn(cells);

            dsdm.Clear();
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1 AND loai_vt NOT IN ('71', '81')");
        }

        /// <summary>
        /// Final paste phase: drops the rows cached in dsdm. A null dsdm also skips the base
        /// completion call.
        /// </summary>
        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            if (dsdm == null) return;
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);
        }

        /// <summary>
        /// Writes one pasted line into the grid. Outside edit mode the line is marked handled and
        /// nothing is written. An index past the last record adds a new record, and the line is
        /// dropped if none can be created. A value is skipped when its field is not editable, has
        /// no cell, or fails CanPaste.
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
            int rIndex = e.RecordIndex;
            DataRecord rec = null;
            if (rIndex < grd.Records.Count)
                rec = grd.Records[rIndex] as DataRecord;
            else
            {
                rec = grd.NewRecord();
                if (rec == null) return;
            }

            foreach (var value in e.Values)
            {
                if (value.Field.Settings.AllowEdit == false) continue;
                Cell cell = rec.Cells[value.Field];
                if (cell == null) continue;
                if (!CanPaste(rec, value.Field.Name, value.Value)) continue;
                if (!AllowPaste(cell)) continue;

                cell.Value = value.Value;

                DataRowView[] rows = null;
                switch (value.Field.Name)
                {
                    case "ma_vt":
                        // A pasted ma_vt is matched against the rows preloaded into dsdm. An
                        // unknown code keeps the pasted value but fills no dependent cells.
                        rows = dsdm.FindRows("dmvt", "ma_vt", value.Value.ToString());
                        if (rows.Length == 0) continue;
                        OnMa_vt_Changed(cell, rows[0].Row);
                        break;
                }
            }

            // Handled is set before the base call, and amounts are recalculated after it from the
            // values now in the record.
            e.Handled = true;

            base.OnPastingLine(e);

            CalculateRecocordOnPasted(e, rec);
        }

        /// <summary>
        /// Only dvt is restricted. Its trimmed value must equal dmvt_dvt or dmvt_dvt_hai as they
        /// stand in the record when dvt is reached; for example, "kg" passes when either cell holds
        /// "kg". Any other column passes.
        /// </summary>
        private bool CanPaste(DataRecord rec, string colname, object value)
        {
            switch (colname)
            {
                case "dvt":
                    string tr = value.ToString().Trim();
                    string ng0 = rec.Cells["dmvt_dvt"].Value.ToString().Trim();
                    string ng1 = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();
                    if (ng0 == tr) return true;
                    if (ng1 == tr) return true;
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Accepts every cell; filtering is done by CanPaste.
        /// </summary>
        private bool AllowPaste(Cell cell)
        {
            return true;
        }

        /// <summary>
        /// Recomputes two amount pairs of a pasted line: tien_nt2/tien2 from gia_nt2, and
        /// tien_nt/tien from gia_nt, both with so_luong and txtTy_gia. A nonzero pasted amount is
        /// kept and sets sua_tien to 1 on the header. A pair is recomputed only when its pasted
        /// amount is zero or absent and the line contained so_luong or the matching price.
        /// </summary>
        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            var grd = e.DataGrid as DataGridView;
            if (grd == null) return;

            decimal so_luong = Data.ToDec(rec.Cells["so_luong"].Value);
            decimal ty_gia = txtTy_gia.nValue;

            decimal new_value_pasted = Data.ToDec(e.GetValue("tien_nt2"));
            if (new_value_pasted != 0) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;

            if (new_value_pasted == 0 && e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt2"))
            {
                decimal gia_nt = Data.ToDec(rec.Cells["gia_nt2"].Value);
                decimal tien_nt = Data.ToDec(rec.Cells["tien_nt2"].Value);
                decimal tien = Data.ToDec(rec.Cells["tien2"].Value);

                tien_nt = so_luong * gia_nt;
                // Rounding uses M_ROUND when txtma_nt equals M_MA_NT0, and M_ROUND_NT otherwise.
                // For example, so_luong 3 and gia_nt2 2.5 give 7.5 before rounding.
                if (txtma_nt.Text.Equals(JalroTra.StartupBase.M_MA_NT0)) tien_nt = LorlaNor.SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND);
                else tien_nt = LorlaNor.SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                rec.Cells["tien_nt2"].Value = tien_nt;
                // tien2 is tien_nt times ty_gia, rounded with M_ROUND. When that product is zero,
                // for example at a zero rate, tien2 takes tien_nt unchanged. For example, tien_nt
                // 7.5 and ty_gia 2 give 15 before rounding.
                rec.Cells["tien2"].Value = tien = tien_nt * ty_gia == 0 ? tien_nt : LorlaNor.SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);
            }

            // The same rules apply to the tien_nt/tien pair, driven by gia_nt and a pasted
            // tien_nt.
            new_value_pasted = Data.ToDec(e.GetValue("tien_nt"));
            if (new_value_pasted != 0) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;

            if (new_value_pasted == 0 && e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt"))
            {
                decimal gia_nt = Data.ToDec(rec.Cells["gia_nt"].Value);
                decimal tien_nt = Data.ToDec(rec.Cells["tien_nt"].Value);
                decimal tien = Data.ToDec(rec.Cells["tien"].Value);

                tien_nt = so_luong * gia_nt;
                if (txtma_nt.Text.Equals(JalroTra.StartupBase.M_MA_NT0)) tien_nt = LorlaNor.SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND);
                else tien_nt = LorlaNor.SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);
                rec.Cells["tien_nt"].Value = tien_nt;
                rec.Cells["tien"].Value = tien = tien_nt * ty_gia == 0 ? tien_nt : LorlaNor.SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);
            }

        }
    }
}

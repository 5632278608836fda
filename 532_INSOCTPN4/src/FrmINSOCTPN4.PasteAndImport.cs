/*
 * Fills and checks lines of a transaction grid when values are pasted, and builds a new voucher
 * from an imported data set. A paste runs in order: OnPrepairPasteValuesIn checks the pasted codes
 * against lookup tables and loads the matching dmvt and v_dmthue rows into dsdm; OnPastingLine
 * writes each line, then fills dependent cells from dsdm and recalculates the line's amounts;
 * OnCompletedPasteValuesIn empties dsdm. The import path starts a voucher with V_Moi, cancels it
 * with V_Huy if nothing came back, and otherwise copies the header and merges the lines into
 * SmVcLib4.StartUpTrans.DsTrans. All of this shares DsTrans, whose Tables[0].DefaultView[0] is the
 * header row and whose Tables[1] holds the grid lines.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Media;
namespace INSOCTPN4
{
    public partial class FrmINSOCTPN4 : SmVcLib4.FormTrans, System.Windows.Markup.IComponentConnector
    {

        /// <summary>
        /// Copies the attributes of the vt row onto a grid record after its ma_vt changes, then
        /// applies the warehouse, tax, discount, price and invoice-link rules in that order. cell
        /// is the ma_vt cell. vt must contain every column read here, or its indexer throws.
        /// OnPastingLine calls it with the first dmvt row found in dsdm.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, DataRow vt)
        {
            var rec = cell.Record;
            var row = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // rowView is the DataRowView behind the record. Several columns below are written to
            // it directly instead of through rec.Cells. If DataItem is not a DataRowView, `as`
            // yields null and those writes throw.
            var rowView = rec.DataItem as DataRowView;

            // DBNull.ToString() returns an empty string, so a null loai_vt or sua_ten_vt becomes
            // "" rather than throwing.
            var loai_vt = vt["loai_vt"].ToString().Trim();
            var sua_ten_vt = vt["sua_ten_vt"].ToString().Trim();
            rec.Cells["sua_ten_vt"].Value = sua_ten_vt;
            rec.Cells["loai_vt"].Value = loai_vt;
            rec.Cells["ten_vt"].Value = vt["ten_vt"];
            rec.Cells["ten_vt2"].Value = vt["ten_vt2"];
            rec.Cells["vt_ton_kho"].Value = vt["vt_ton_kho"];
            (rec.DataItem as DataRowView)["vt_ton_kho"] = vt["vt_ton_kho"];
            rec.Cells["tk_vt"].Value = vt["tk_vt"];
            // sua_tk_vt is written on the bound row, not through a record cell, like the other
            // rowView assignments in this method.
            rowView["sua_tk_vt"] = vt["sua_tk_vt"];
            rec.Cells["dmvt_dvt"].Value = vt["dvt"];
            rec.Cells["dmvt_dvt_hai"].Value = vt["dvt_hai"];
            rowView["dvt"] = vt["dvt"]; // mặc định đvt tại dmvt
            rec.Cells["gia_ton"].Value = vt["gia_ton"];
            // The dmvt accounts are stored as strings on the row, so a DBNull account becomes "".
            rowView["tk_tl_dmvt"] = vt["tk_tl"].ToString();
            rowView["tk_ck_dmvt"] = vt["tk_ck"].ToString();
            rowView["tk_gv_dmvt"] = vt["tk_gv"].ToString();
            rowView["tk_km_dmvt"] = vt["tk_km"].ToString();

            string old_ma_thue_i = rec.Cells["ma_thue_i"].Value.ToString().Trim();

            // A non-blank ma_kho_def overwrites ma_kho_i, and a blank one keeps the current
            // warehouse. The list7181 check that follows runs after this, so a matching loai_vt
            // always ends with ma_kho_i blank.
            if (vt["ma_kho_def"].ToString().Trim() != "")
                rec.Cells["ma_kho_i"].Value = vt["ma_kho_def"];

            //Hàng hóa không vào KHO
            if (StartUp.list7181.Any(x => x == loai_vt))
                rec.Cells["ma_kho_i"].Value = "";

            SetEmptyByLoaivt(loai_vt, rec);

            // If vt has a blank ma_thue, the tax fields on the line and on the header stay as they
            // are.
            if (vt["ma_thue"].ToString().Trim() != "")
            {
                // When M_MUTI_TAX_HDDT is "1", the tax code is set per line in ma_thue_i.
                // Otherwise it goes into the header control txtMa_thue, and that control's
                // lost-focus handler is called directly with null arguments to apply it.
                if (StartUp.M_MUTI_TAX_HDDT == "1")
                {
                    rec.Cells["ma_thue_i"].Value = vt["ma_thue"];

                    if (old_ma_thue_i != rec.Cells["ma_thue_i"].Value.ToString().Trim())
                    {
                        // The tax account, rate and loai_tk_thue come from the row the cell's
                        // autocomplete control finds after SearchInit. If no presenter or control
                        // is found for the cell, only ma_thue_i is changed.
                        var pre_ma_thue = CellValuePresenter.FromCell(rec.Cells["ma_thue_i"]);
                        if (pre_ma_thue != null)
                        {
                            var txtma_thue = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(pre_ma_thue.Editor as DalnoLio.ControlHostEditor);
                            if (txtma_thue != null)
                            {
                                txtma_thue.SearchInit();
                                if (txtma_thue.RowResult != null)
                                {
                                    rec.Cells["tk_thue_i"].Value = txtma_thue.RowResult["tk_thue_co"].ToString().Trim();
                                    rec.Cells["thue_suati"].Value = txtma_thue.RowResult["thue_suat"];
                                    rec.Cells["loai_tk_thue"].Value = txtma_thue.RowResult["loai_tk_co"];
                                    // The line's tax is recalculated first, so the Sum_ALL call
                                    // that follows sees the new rate in the totals.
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

            // Cac thu kho
            rec.Cells["chi_co_kho_nay"].Value = vt["chi_co_kho_nay"];
            rec.Cells["chi_co_ts_nay"].Value = vt["chi_co_ts_nay"];

            // SearchInit is run again on the warehouse cell's autocomplete control so that
            // CheckDmfixDmkho sees the ma_kho_i just set above.
            var pre_ma_kho = CellValuePresenter.FromCell(rec.Cells["ma_kho_i"]);
            if (pre_ma_kho != null)
            {
                var txtma_kho = DalnoLio.ControlLib.ControlFunction.GetAutoCompleteControl(pre_ma_kho.Editor as DalnoLio.ControlHostEditor);
                if (txtma_kho != null)
                {
                    txtma_kho.SearchInit();
                    CheckDmfixDmkho(txtma_kho);
                }
            }

            // With IsCheckedCo_ck set, tk_ck takes vt's tk_ck only if vt has one and the line
            // already carries a discount. For example, tl_ck 0, ck 0 and ck_nt 5 qualifies, while
            // all three at 0 leaves tk_ck unchanged. With it unset, tk_ck is cleared.
            if (IsCheckedCo_ck.Value)
            {
                decimal tl_ck = DalnoLio.Sys.Data.ToDec(rowView["tl_ck"]);
                decimal ck_nt = DalnoLio.Sys.Data.ToDec(rowView["ck_nt"]);
                decimal ck = DalnoLio.Sys.Data.ToDec(rowView["ck"]);
                if (vt["tk_ck"].ToString().Trim() != "" && (tl_ck != 0 || ck != 0 || ck_nt != 0))
                    rec.Cells["tk_ck"].Value = vt["tk_ck"].ToString();
            }
            else
                rec.Cells["tk_ck"].Value = "";

            UpdatePromotionInfo(rowView);
            // The check compares text, so only a value whose string is exactly "0" zeroes the
            // quantity and both prices. A DBNull, whose string is "", does not.
            if (vt["vt_ton_kho"].ToString().Equals("0"))
            {
                rec.Cells["so_luong"].Value = 0;
                rec.Cells["gia_nt2"].Value = 0;
                rowView["gia_nt"] = 0;
                rec.Cells["gia2"].Value = 0;
                rowView["gia"] = 0;
            }

            // Runs only when the first field layout has both ma_vv_i and ma_td4_i. A result of
            // "FALSE" from get_matd4 leaves the current ma_td4_i unchanged.
            var fields = cell.DataPresenter.FieldLayouts[0].Fields;
            if (fields.Any(x => x.Name == "ma_vv_i") && fields.Any(x => x.Name == "ma_td4_i"))
            {
                string matd4 = SmVcLib4.StartUpTrans.get_matd4(DalnoLio.StartupBase.Ma_ct, rec.Cells["ma_vt"].Value.ToString().Trim(), rec.Cells["ma_vv_i"].Value.ToString().Trim());
                if (!matd4.Equals("FALSE")) rec.Cells["ma_td4_i"].Value = matd4;
            }

            // Reset các trường trước khi gán chính thức lại nếu có
            var list_hd = new[] { "ma_hd_i", "stt_rec_hdb", "stt_rec0_hdb", "so_hdb", "key_hdb" };
            // Each invoice-link column is cleared only if the table has that column, so a layout
            // without it does not make the indexer throw.
            foreach (var hd in list_hd)
            {
                if (rowView.DataView.Table.Columns.Contains(hd))
                {
                    if (rowView[hd].ToString().Trim() != "")
                        rowView[hd] = "";
                }
            }

            // UpdateTonKho is called last so it sees the final warehouse, quantity and price
            // values set above.
            this.UpdateTonKho(rec);
        }

        /// <summary>
        /// Runs before pasted lines are applied, and only in edit mode. Each AddErrorCode records,
        /// per column, the pasted codes that are not in the named table under its filter. If these
        /// checks or the base method report any error, dsdm is not loaded. Otherwise it holds only
        /// the rows for the pasted ma_vt and ma_thue_i codes.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(DalnoLio.CellMatrix cells)
        {
            if (!IsEditMode) return;
            cells.AddErrorCode("ma_vt", SmVcLib4.CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1"));
            cells.AddErrorCode("ma_kho_i", SmVcLib4.CodeChecker.CheckNotExist("dmkho", "ma_kho", cells.GetCodeValues("ma_kho_i"), "status = 1"));
            // Every account column uses the same filter. ISNULL makes a NULL trang_thai_sd count
            // as 1, so such accounts pass.
            cells.AddErrorCode("tk_vt", SmVcLib4.CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_gv", SmVcLib4.CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_gv"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_tl", SmVcLib4.CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_tl"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_ck", SmVcLib4.CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_ck"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_km_i", SmVcLib4.CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_km_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("ma_thue_i", SmVcLib4.CodeChecker.CheckNotExist("dmthue", "ma_thue", cells.GetCodeValues("ma_thue_i")));
            cells.AddErrorCode("tk_thue_i", SmVcLib4.CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_thue_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("km_ck", SmVcLib4.CodeChecker.CheckNotExist("dmkm", "ma_km", cells.GetCodeValues("km_ck")));
            cells.AddErrorCode("ma_loai", SmVcLib4.CodeChecker.CheckNotExist("dmloai", "ma_loai", cells.GetCodeValues("ma_loai")));
            base.OnPrepairPasteValuesIn(cells);
            if (cells.HasError) return;

            // dsdm is cleared first so rows loaded for an earlier paste cannot be matched by this
            // one.
            dsdm.Clear();
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1");
            dsdm.Load("v_dmthue", "ma_thue", cells.GetCodeValues("ma_thue_i"));
        }

        /// <summary>
        /// When dsdm is null, the method returns before the base method is called.
        /// </summary>
        protected override void OnCompletedPasteValuesIn(DalnoLio.CellMatrix cells)
        {
            if (dsdm == null) return;
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);
        }

        /// <summary>
        /// Applies one pasted line. Outside edit mode it marks the line handled without changing
        /// anything. An index at or past the record count appends a new record, so pasting below
        /// the last line adds lines.
        /// </summary>
        protected override void OnPastingLine(DalnoLio.PasteLineArgs e)
        {
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }

            var dg = e.DataGrid as DalnoLio.DataGridView;
            // If the grid is not a DalnoLio.DataGridView, the method returns without setting
            // Handled.
            if (dg == null) return;

            int row = e.RecordIndex;
            DataRecord rec = null;
            if (row < dg.Records.Count)
            {
                rec = dg.Records[row] as DataRecord;
            }
            else
            {
                rec = dg.NewRecord();
                if (rec == null) return;
            }

            // Values are applied in e.Values order. A ma_vt that comes before dvt has already set
            // dmvt_dvt and dmvt_dvt_hai by the time CanPaste checks the dvt value.
            foreach (var value in e.Values)
            {
                if (value.Field.Settings.AllowEdit == false) continue;

                var cell = rec.Cells[value.Field];
                if (cell == null) continue;

                if (!CanPaste(rec, value.Field.Name, value.Value)) continue;

                if (!AllowPaste(cell)) continue;

                // The value is written before the lookup, so a ma_vt with no row in dsdm stays in
                // the cell and only the dependent filling is skipped.
                cell.Value = value.Value;

                DataRowView[] rows = null;
                DataRowView row1 = null;
                // Only ma_vt and ma_thue_i lead to lookups. In C#, `continue` inside this switch
                // moves on to the next pasted value.
                switch (value.Field.Name)
                {
                    case "ma_vt":
                        rows = dsdm.FindRows("dmvt", "ma_vt", value.Value.ToString());
                        if (rows.Length == 0) continue;
                        break;

                    case "ma_thue_i":
                        rows = dsdm.FindRows("v_dmthue", "ma_thue", value.Value.ToString());
                        if (rows.Length == 0) continue;
                        break;

                    default:
                        continue;
                }

                // For ma_vt, the first dmvt row drives OnMa_vt_Changed. For ma_thue_i, the first
                // v_dmthue row supplies the tax account, rate and loai_tk_thue below.
                if (value.Field.Name == "ma_vt")
                {
                    OnMa_vt_Changed(cell, rows[0].Row);
                    continue;
                }

                row1 = rows[0];
                rec.Cells["tk_thue_i"].Value = row1["tk_thue_co"];
                rec.Cells["thue_suati"].Value = row1["thue_suat"];
                rec.Cells["loai_tk_thue"].Value = row1["loai_tk_co"];

            }

            // Handled is set before the base method runs. The amounts are then recalculated on the
            // same record.
            e.Handled = true;
            base.OnPastingLine(e);
            CalculateRecocordOnPasted(e, rec);
        }

        /// <summary>
        /// Decides whether a pasted value may enter a column. dvt must match one of the two units
        /// copied from dmvt: with "kg" and "box", "box" passes and "g" is skipped. Quantity, price,
        /// tax and discount columns accept values only when ma_loai is blank. ten_vt accepts a
        /// value only when the row's sua_ten_vt is "1". Every other column accepts.
        /// </summary>
        private bool CanPaste(DataRecord rec, string colname, object value)
        {
            switch (colname)
            {
                case "dvt":
                    string dvt = value.ToString().Trim();
                    string dmvt_dvt = rec.Cells["dmvt_dvt"].Value.ToString().Trim();
                    string dmvt_dvt_hai = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();
                    if (dmvt_dvt == dvt) return true;
                    if (dmvt_dvt_hai == dvt) return true;
                    return false;

                case "so_luong":
                case "gia_nt2":
                case "gia2":
                case "ma_thue_i":
                case "tk_thue_i":
                case "tl_ck":
                    // không có hàng khuyến mại
                    string loai_vt = rec.Cells["ma_loai"].Value.ToString().Trim();
                    return loai_vt == "";

                case "ten_vt":
                    DataRowView row = rec.DataItem as DataRowView;
                    string sua_ten_vt = row["sua_ten_vt"].ToString().Trim();
                    return sua_ten_vt == "1";

                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns true for every cell, so this check never skips a value.
        /// </summary>
        private bool AllowPaste(Cell cell)
        {
            return true;
        }

        /// <summary>
        /// Recalculates a pasted line's amounts. A non-zero tien_nt2 from e.GetValue sets the
        /// header's sua_tien to 1 and leaves the amounts as they are. Otherwise, if so_luong or
        /// gia_nt2 was pasted, tien_nt2 and tien2 are rebuilt. The tax is recalculated after a
        /// rebuild, or when the tax code or rate was pasted.
        /// </summary>
        private void CalculateRecocordOnPasted(DalnoLio.PasteLineArgs e, DataRecord rec)
        {
            var dg = e.DataGrid as DalnoLio.DataGridView;
            if (dg == null) return;

            bool calc_tienthue = false;

            decimal so_luong = DalnoLio.Sys.Data.ToDec(rec.Cells["so_luong"].Value);
            decimal gia_nt2 = DalnoLio.Sys.Data.ToDec(rec.Cells["gia_nt2"].Value);
            decimal tien_nt2 = so_luong * gia_nt2;
            decimal old_tien2 = DalnoLio.Sys.Data.ToDec(rec.Cells["tien2"].Value);
            decimal ty_gia = txtTy_gia.nValue;

            decimal old_tien_nt2 = DalnoLio.Sys.Data.ToDec(e.GetValue("tien_nt2"));
            if (old_tien_nt2 != 0)
                SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;

            // Example: so_luong 3 and gia_nt2 12.5 give tien_nt2 37.5, rounded with M_ROUND for
            // the base currency or M_ROUND_NT otherwise. With ty_gia 23000, tien2 is Round(862500,
            // M_ROUND).
            if (old_tien_nt2 == 0 && e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt2"))
            {
                // Update trị giá theo pp làm tròn
                if (cbMa_nt.Text.Equals(DalnoLio.StartupBase.M_MA_NT0)) tien_nt2 = LorlaNor.SysFunc.Round(gia_nt2 * so_luong, SmVcLib4.StartUpTrans.M_ROUND);
                else tien_nt2 = LorlaNor.SysFunc.Round(gia_nt2 * so_luong, SmVcLib4.StartUpTrans.M_ROUND_NT);

                // Update trị giá giá vnd theo ph/pp làm tròn
                rec.Cells["tien_nt2"].Value = tien_nt2;
                // If tien_nt2 times ty_gia is 0, for example when ty_gia is 0, tien2 takes
                // tien_nt2 unrounded instead of being converted.
                var tien2 = tien_nt2 * ty_gia == 0 ? tien_nt2 : LorlaNor.SysFunc.Round(tien_nt2 * ty_gia, SmVcLib4.StartUpTrans.M_ROUND);
                rec.Cells["tien2"].Value = tien2;

                calc_tienthue = true;
            }

            if (calc_tienthue || e.Values.Any(x => x.Field.Name == "ma_thue_i" || x.Field.Name == "thue_suati"))
                UpdateTienThue(rec);
        }

        /// <summary>
        /// Handles the import menus by name. mnuHddv starts a new voucher and stops unless the form
        /// is now in Add mode. It then imports using the new header's stt_rec, and cancels the
        /// voucher if the result is null or its first table is empty. mnuXml uses the same path as
        /// the choose-invoice button. Any other name does nothing.
        /// </summary>
        protected override void OnImportInv(string name)
        {
            switch (name)
            {
                case "mnuHddv":
                    V_Moi();
                    if (currActionTask != SmDefine.ActionTask.Add)
                    {
                        return;
                    }
                    var row = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    string stt_rec = row["stt_rec"].ToString();

                    // set tham số
                    var ds1 = SeldaVia.Imex.ImportHddv(stt_rec, DalnoLio.StartupBase.Ma_ct, SmVcLib4.StartUpTrans.DsTrans);
                    if (ds1 == null || ds1.Tables[0].Rows.Count == 0)
                    {
                        V_Huy();
                    }
                    else
                        LoadImportFromXML(ds1);
                    break;

                case "mnuXml":
                    btnChonInv_Click(null, null);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Same flow as the mnuHddv case, but using ImportInv. A null or empty result cancels the
        /// new voucher through V_Huy before returning.
        /// </summary>
        private void btnChonInv_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            V_Moi();
            if (currActionTask != SmDefine.ActionTask.Add)
            {
                return;
            }
            var row = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = row["stt_rec"].ToString();

            // set tham số
            var ds = SeldaVia.Imex.ImportInv(stt_rec, DalnoLio.StartupBase.Ma_ct, SmVcLib4.StartUpTrans.DsTrans);
            if (ds == null || ds.Tables[0].Rows.Count == 0)
            {
                V_Huy();
                return;
            }

            LoadImportFromXML(ds);
        }

        /// <summary>
        /// Builds the voucher from ds. The first row of ds.Tables[0] supplies the header, and
        /// ds.Tables[1] supplies the lines. The merge preserves changes, and
        /// MissingSchemaAction.Ignore drops columns that DsTrans.Tables[1] lacks. thue_dau_vao is
        /// always 1, and ma_ms comes from the M_MA_MS option, not from ds.
        /// </summary>
        private void LoadImportFromXML(DataSet ds)
        {
            comNhacviec.OnNew();

            var row = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = row["stt_rec"].ToString();

            var row0 = ds.Tables[0].Rows[0];
            row["hash_inv"] = row0["hash_inv"];
            row["ma_kh"] = row0["ma_kh"];
            row["ten_kh"] = row0["ten_kh"];
            row["ten_kh2"] = row0["ten_kh2"];
            row["ma_so_thue"] = row0["ma_so_thue"];
            row["dia_chi"] = row0["dia_chi"];
            row["ngay_ct_pnf"] = row0["ngay_ct_pnf"];
            row["ngay_lct"] = row0["ngay_lct"];
            row["so_ct_pnf"] = row0["so_ct_pnf"];
            row["ngay_ct0"] = row0["ngay_ct0"];
            row["so_seri0"] = row0["so_seri0"];
            row["so_ct0"] = row0["so_ct0"];
            row["sua_tien"] = row0["sua_tien"];
            row["thue_dau_vao"] = 1;

            row["ma_ms"] = DalnoLio.Sys.Option["M_MA_MS"].ToString().Trim();
            row["co_ck"] = row0["co_ck"];
            row["doc_ids"] = row0["doc_ids"];
            row["doc_files"] = row0["doc_files"];

            // A blank or DBNull ma_nt falls back to the base currency M_MA_NT0.
            string ma_nt = row0["ma_nt"].ToString();
            if (ma_nt == "") ma_nt = DalnoLio.StartupBase.M_MA_NT0;

            // Reset Grid,
            var drs = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
            foreach (var dr in drs) dr.Delete();
            // load trên Grid
            SmVcLib4.StartUpTrans.DsTrans.Tables[1].Merge(ds.Tables[1], true, MissingSchemaAction.Ignore);

            // The lookups and their lost-focus handlers are re-run so the header defaults follow
            // the imported customer and other codes.
            txtMa_qs_pnf.SearchInit();
            txtMa_kh.SearchInit();
            txtMa_qs_pnf_PreviewLostFocus(null, null);
            txtMa_kh_PreviewLostFocus(null, null);

            txtMa_nx.SearchInit();	// update tk_thue mặc định sau khi load xml
            txtMa_nx_PreviewLostFocus(null, null); // update tk_thue mặc định sau khi load xml

            //chạm trường mã ngoại tệ - load tiền nt2 cũng tính lại tỷ giá

            row["ma_nt"] = ma_nt;
            // The currency is set on the row and on the combobox. Voucher_Ma_nt0 records whether
            // it is the base currency, and SetRound then picks the rounding for it.
            cbMa_nt.Text = ma_nt;
            cbMa_nt.SearchInit();
            Voucher_Ma_nt0.Text = ma_nt;
            Voucher_Ma_nt0.Value = ma_nt.Equals(DalnoLio.StartupBase.M_MA_NT0);
            base.SetRound();

            IsVisibilityFieldsXamDataGrid(ma_nt);

            // When the combobox finds the currency: the base currency forces ty_gia 1 on both the
            // control and the row, and any other currency puts the imported ty_gia on the control
            // only. TyGiaValueChange then applies the rate.
            if (cbMa_nt.RowResult != null)
            {
                row["loai_tg"] = cbMa_nt.RowResult["loai_tg"];
                if (ma_nt.Equals(DalnoLio.StartupBase.M_MA_NT0.Trim()))
                {
                    txtTy_gia.Value = 1;
                    row["ty_gia"] = 1;
                }
                else
                    txtTy_gia.Value = row0["ty_gia"];
            }

            TyGiaValueChange();

            //set lại thuế cuối cùng - sau khi tính chênh t.hóa lại thuế ngầm định bị đổi theo ngoại tệ

            if (SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                // The header takes the tax code, rate and account of the first grid line only. If
                // the lines use several tax codes, the later ones are not copied.
                row["ma_thue"] = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_thue_i"];
                row["thue_suat"] = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["thue_suati"];
                row["tk_thue_no"] = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView[0]["tk_thue_i"];
            }

            Sum_ALL();

            // After the rate change and Sum_ALL have run, the lines are deleted and merged from
            // ds.Tables[1] a second time.
            var drs1 = SmVcLib4.StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().ToArray();
            foreach (var dr in drs1) dr.Delete();
            // load trên Grid
            SmVcLib4.StartUpTrans.DsTrans.Tables[1].Merge(ds.Tables[1], true, MissingSchemaAction.Ignore);

            // For the base currency, the header's tax and total take the imported t_thue and t_tt
            // in both the nt and base columns, replacing what Sum_ALL produced.
            if (ma_nt.Equals(DalnoLio.StartupBase.M_MA_NT0.Trim()))
            {
                row["t_thue_nt"] = ds.Tables[0].DefaultView[0]["t_thue"];
                row["t_tt_nt"] = ds.Tables[0].DefaultView[0]["t_tt"];
                row["t_thue"] = row["t_thue_nt"];
                row["t_tt"] = row["t_tt_nt"];
            }

        }

        /// <summary>
        /// Sets Voucher_Ma_nt1. It is true whenever M_MA_NT0 is "VND" and M_RELEASED_FC is "1". It
        /// is also true when M_MA_NT0 is not "VND", M_RELEASED_FC is "1" and ma_nt_ph is "VND". An
        /// empty or null ma_nt_ph can only reach the first of these cases.
        /// </summary>
        private void binding_ma_nt1(string ma_nt_ph)
        {
            // Phát hành tự động EmailAutomatic set
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (DalnoLio.StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")) Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
            else
            {
                if (DalnoLio.StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")) Voucher_Ma_nt1.Value = true;
                else if (!DalnoLio.StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1") && ma_nt_ph.Equals("VND")) Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
        }

        /// <summary>
        /// Does nothing when IsEInvoice is set. With a VND base, ty_gia_hd is 1 for VND and copies
        /// ty_giaf otherwise. With another base, it is set to 1 only when M_RELEASED_FC is "1" and
        /// ma_nt is "VND", and is left unchanged in every other case.
        /// </summary>
        private void setTy_gia_hd(string ma_nt)
        {
            if (!IsEInvoice)
            {
                if (DalnoLio.StartupBase.M_MA_NT0.Equals("VND")) // Hóa đơn VND
                {
                    if (ma_nt.Equals("VND")) SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    else SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                }
                else // Hóa đơn ngoại tệ
                {
                    if (StartUp.M_RELEASED_FC.Equals("1"))
                    {
                        if (ma_nt.Equals("VND")) SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// The label names the base currency when M_RELEASED_FC is "0" and the base is not VND, and
        /// names the header's ma_nt otherwise. M_LAN "V" selects the Vietnamese text. For example,
        /// base "USD" with M_RELEASED_FC "0" in English gives "Ex. rate (USD/VND)".
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            if (StartUp.M_RELEASED_FC.Equals("0") && !DalnoLio.StartupBase.M_MA_NT0.Equals("VND"))
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V")) tblty_gia_hd.Text = string.Format("Tỷ giá ({0}/VND)", DalnoLio.StartupBase.M_MA_NT0);
                else tblty_gia_hd.Text = string.Format("Ex. rate ({0}/VND)", DalnoLio.StartupBase.M_MA_NT0);
            }
            else
            {
                if (DalnoLio.StartupBase.M_LAN.Equals("V")) tblty_gia_hd.Text = string.Format("Tỷ giá ({0}/VND)", SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
                else tblty_gia_hd.Text = string.Format("Ex. rate ({0}/VND)", SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
            }
        }

        /// <summary>
        /// btnHuyHDDT3 starts disabled. It is enabled only outside edit mode, when sd_hddt_yn is
        /// not "0" and status is "2". In that case tinh_trang_hddt must be "9", or be "4" with at
        /// least one matching dmhdtt row. Both paths set the same caption.
        /// </summary>
        public void LoadButtonPhatHanh()
        {
            SetLabelTyGiaHD();
            btnHuyHDDT3.IsEnabled = false;
            if (!IsInEditMode.Value)
            {
                if (!SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Equals("0") && SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                {
                    string tinh_trang_hddt = "";
                    tinh_trang_hddt = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim();
                    if (tinh_trang_hddt.Equals("9")) // Đã bị hủy không cần điều kiện hóa đơn thay thế / hiệu chỉnh
                    {
                        if (SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                        {
                            btnHuyHDDT3.IsEnabled = true;
                            btnHuyHDDT3.Content = DalnoLio.StartupBase.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled";
                        }
                    }
                    bool condition = false;
                    if (tinh_trang_hddt.Equals("4")) // Đang bị hủy
                    {
                        if (SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                        {
                            // right(left(stt_rec1,4),3) takes characters 2 to 4 of stt_rec1, so
                            // rows whose characters there are 'HDS' are not counted.
                            System.Data.SqlClient.SqlCommand cmd_hdtt = new System.Data.SqlClient.SqlCommand("SELECT 1 FROM dmhdtt WHERE stt_rec0 = @stt_rec0 AND right(left(stt_rec1,4),3) != 'HDS'");
                            cmd_hdtt.Parameters.Add("@stt_rec0", System.Data.SqlDbType.NVarChar).Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                            int count_hdtt_0 = DalnoLio.Sql.ExcuteReader(cmd_hdtt).Tables[0].Rows.Count;// kiểm tra có hđ thay thế / điều chỉnh hay không 
                            if (count_hdtt_0 > 0)
                                condition = true;
                        }
                    }
                    if (condition)
                    {
                        btnHuyHDDT3.IsEnabled = true;
                        btnHuyHDDT3.Content = DalnoLio.StartupBase.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled";
                    }
                }
            }
        }

        /// <summary>
        /// In edit mode, leaving txtsd_hddt_yn empty stores "0".
        /// </summary>
        private void txtsd_hddt_yn_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsEditMode)
                if (string.IsNullOrEmpty(txtsd_hddt_yn.Text))
                    txtsd_hddt_yn.Text = "0";
        }

        /// <summary>
        /// The clicked state is read before anything changes it. If isReleased reports the voucher,
        /// the checkbox is reset from ph76 and a message is shown, which undoes the click.
        /// Otherwise the data is refreshed. A non-zero status sets IsEInvoice and again reloads the
        /// stored value. A zero status keeps the click and saves it as 1 or 0 through
        /// Update_RecieveMail.
        /// </summary>
        private void ChkIsRecieve_Mail_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            bool value_current = bool.Parse(ChkIsRecieve_Mail.IsChecked.ToString());
            if (SmVcLib4.FormTrans.isReleased("PNF", SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) != 0)
            {
                System.Data.SqlClient.SqlCommand str = new System.Data.SqlClient.SqlCommand("SELECT isrecieve_mail FROM ph76 WHERE stt_rec = @stt_rec");
                str.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                // The stored value is converted to an int, so only a stored 1 leaves the box
                // checked.
                ChkIsRecieve_Mail.IsChecked = System.Convert.ToInt32(DalnoLio.Sql.ExcuteScalar(str).ToString()).Equals(1);
                DalnoLio.ExMessageBox.Show(-1579, "Hóa đơn đang được phát hành không thể sửa!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            else
            {
                refreshData();
                if (int.Parse(txtstatus.Text) != 0)
                {
                    IsEInvoice = true;
                    System.Data.SqlClient.SqlCommand str = new System.Data.SqlClient.SqlCommand("SELECT isrecieve_mail FROM ph76 WHERE stt_rec = @stt_rec");
                    str.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    ChkIsRecieve_Mail.IsChecked = System.Convert.ToInt32(DalnoLio.Sql.ExcuteScalar(str).ToString()).Equals(1);
                }
                else
                {
                    // Chỉ cho chọn lại Gửi Email - không phát hành
                    ChkIsRecieve_Mail.IsChecked = value_current; // Phát hành đã tạm không gửi mail - Tích lại thì sẽ cập nhật Gửi mail
                    int isRecieve_Mail = 0;
                    if (ChkIsRecieve_Mail.IsChecked.GetValueOrDefault()) isRecieve_Mail = 1;
                    string str = "EXEC Update_RecieveMail @ma_ct, @stt_rec, @isrecieve_mail";
                    System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(str);
                    comm.Parameters.Add("@ma_ct", System.Data.SqlDbType.NVarChar).Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct"].ToString().Trim();
                    comm.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    comm.Parameters.Add("@isrecieve_mail", System.Data.SqlDbType.Int).Value = isRecieve_Mail;
                    DalnoLio.Sql.ExcuteNonQuery(comm);
                }
            }
        }

        /// <summary>
        /// Sets status 3 on the header table named by m_phdbf. The table name is formatted into the
        /// text because SQL cannot take it as a parameter, while stt_rec is passed as one. The
        /// method then posts, logs, refreshes and re-evaluates the button, which goes back to
        /// disabled unless the new data meets its rules again.
        /// </summary>
        private void btnHuyHDDT3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Data.SqlClient.SqlCommand comm = new System.Data.SqlClient.SqlCommand(string.Format("UPDATE {0} SET [status] = 3 WHERE stt_rec = @stt_rec", SmVcLib4.StartUpTrans.DmctInfo["m_phdbf"].ToString()));
            comm.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            DalnoLio.Sql.ExcuteNonQuery(comm);
            Post();
            WritePhLog(SmDefine.ActionTask.EInvoice, "V_HuyHDD");
            StartUp.refresh(SmVcLib4.StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// The focus move is queued at Background priority, so it runs after the current lost-focus
        /// processing has finished rather than inside it.
        /// </summary>
        private void txtghi_chu_hddt_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
            {
                ((Toolbar.FindName("btnSave") as SmVcLib4.ToolBarButton)).Focus();
            }));
        }
    }
}

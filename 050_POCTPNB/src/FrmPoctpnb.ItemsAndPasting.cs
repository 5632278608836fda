/*
 * Handles row-level work on the voucher's detail grids: deleting and copying marked records,
 * filling a row when its ma_vt code changes, loading thue_bvmt rates through stored procedures and
 * recomputing gia, gia2 and tien2, and pasting tabular values. Pasting runs in three stages.
 * OnPrepairPasteValuesIn checks the pasted codes against catalog tables and, when none fail,
 * preloads the matching catalog rows into dsdm. OnPastingLine writes each line into an existing or
 * new record, using CanPaste to skip protected columns and dsdm to fill dependent cells, then runs
 * the per-grid recalculation; OnCompletedPasteValuesIn clears dsdm. Most paths end with Sum_ALL so
 * totals follow the detail rows.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;

using LorlaNor;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using SmVcLib4;
using DalnoLio;
using DalnoLio.ControlLib;

using Data = DalnoLio.Sys.Data;

namespace POCTPNB
{
    public partial class FrmPoctpnb : FormTrans
    {
        /// <summary>
        /// Removes the marked records from the grid's underlying DataTable after a yes/no
        /// confirmation, refreshes totals, then reactivates the record at the old position, clamped
        /// to the new last row.
        /// </summary>
        private void DelMultiRecord(DataRecord[] reccords, DataGridView grd, string activecolumn)
        {
            // An empty selection returns before any dialog is shown.
            if (reccords.Length == 0)
                return;
            // Returns when the dialog reports No, which is also the default result passed in, so
            // nothing is removed unless Yes is chosen.
            if ((ExMessageBox.Show(1073, "Có xoá những dòng ghi đã đánh dấu?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No))
                return;

            // Any pending cell edit is discarded before rows are removed, so no half-edited value
            // is committed into the table during the removal.
            grd.ExecuteCommand(DataPresenterCommands.EndEditModeAndDiscardChanges);
            // The position is taken before removal; with no active record, the first marked
            // record's index is used instead.
            var activerec = grd.ActiveRecord as DataRecord;
            if (activerec == null) activerec = reccords[0];
            int activeindex = activerec.Index;
            var data = grd.DataSource as DataView;
            var table = data.Table;

            // Rows are removed from the table itself, not the view, so every view over the table
            // loses them at once.
            foreach (var rec in reccords)
                table.Rows.Remove((rec.DataItem as DataRowView).Row);

            // AcceptChanges also resets every remaining row of the table to Unchanged, not only
            // the rows removed here.
            table.AcceptChanges();

            Sum_ALL();

            if ((grd.Records.Count == 0))
                return;

            // Example: 5 rows with the active one at index 4; removing two leaves 3 rows, so the
            // index is clamped to 2.
            if ((activeindex >= grd.Records.Count))
                activeindex = grd.Records.Count - 1;
            grd.ActiveRecord = grd.Records[activeindex];
        }

        /// <summary>
        /// Delegates the copy to CopyRecord, then refreshes totals so they include the copied rows.
        /// </summary>
        void CopyMultiRecord(DataRecord[] records, DataGridView grd, string activecolumn)
        {
            CopyRecord(records, grd, activecolumn);
            Sum_ALL();
        }

        /// <summary>
        /// Overload for the autocomplete editor: nothing happens until the box has resolved a
        /// catalog row.
        /// </summary>
        void OnMa_vt_Changed(Cell cell, AutoCompleteTextBox txt)
        {
            if (txt.RowResult == null) return;
            OnMa_vt_Changed(cell, txt.RowResult);
        }

        /// <summary>
        /// Copies the catalog row vt into the edited detail record, then derives the warehouse,
        /// account, tax-code and stock fields that depend on it. Some values go through the grid
        /// cells, so editors and bindings see them; others go straight to the DataRowView. Paste
        /// uses this overload with a row from dsdm.
        /// </summary>
        void OnMa_vt_Changed(Cell cell, DataRow vt)
        {
            DataRecord rec = cell.Record;
            DataRowView r = rec.DataItem as DataRowView;
            CellCollection cells = rec.Cells;
            DataRowView sys_r = cell.Record.DataItem as DataRowView;
            string loai_vt = vt["loai_vt"].ToString().Trim();
            string sua_ten_vt = vt["sua_ten_vt"].ToString().Trim();
            cells["sua_ten_vt"].Value = sua_ten_vt;
            cells["loai_vt"].Value = loai_vt;
            cells["ten_vt"].Value = vt["ten_vt"];
            cells["ten_vt2"].Value = vt["ten_vt2"];
            cells["dvt"].Value = vt["dvt"];
            r["vt_ton_kho"] = vt["vt_ton_kho"];
            r["tk_vt0"] = vt["tk_vt"];

            // tk_vt is taken from the catalog when the cell is empty or the catalog's sua_tk_vt is
            // "0"; otherwise an account already in the row is kept.
            if ((string.IsNullOrEmpty(cells["tk_vt"].Value.ToString()) || vt["sua_tk_vt"].ToString().Trim().Equals("0")))
                cells["tk_vt"].Value = vt["tk_vt"];
            // The warehouse is replaced only when the catalog gives a non-blank ma_kho_def.
            if (vt["ma_kho_def"].ToString().Trim() != "")
                cells["ma_kho_i"].Value = vt["ma_kho_def"];

            cells["chi_co_kho_nay"].Value = vt["chi_co_kho_nay"];

            DataRecord record = cell.Record;

            // For loai_vt values listed in StartUp.list7181 the warehouse is cleared, even if it
            // was just set from ma_kho_def.
            if (StartUp.list7181.Any(x => x == loai_vt))
                record.Cells["ma_kho_i"].Value = "";

            SetEmptyByLoaivt(loai_vt, record);

            // When the ma_kho_i cell has a presenter, its autocomplete box is searched again so
            // its resolved row matches the new value; a non-blank tk_dl from that row overrides
            // the tk_vt chosen above.
            CellValuePresenter cvp = CellValuePresenter.FromCell(cells["ma_kho_i"]);
            if (cvp != null)
            {
                AutoCompleteTextBox txt = ControlFunction.GetAutoCompleteControl((cvp.Editor) as ControlHostEditor);
                if (txt != null)
                {
                    txt.SearchInit();
                    if (txt.RowResult != null)
                        if (txt.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(txt.RowResult["tk_dl"].ToString().Trim()))
                            cells["tk_vt"].Value = txt.RowResult["tk_dl"];
                    CheckDmfixDmkho(txt);
                }
            }

            sys_r["sua_tk_vt"] = vt["sua_tk_vt"];

            rec.Cells["dmvt_dvt"].Value = vt["dvt"];
            rec.Cells["dmvt_dvt_hai"].Value = vt["dvt_hai"];

            // Runs after sua_tk_vt is written above, so the tk_vt editor re-reads its read-only
            // binding with the new value.
            CellValuePresenter tk_vt = CellValuePresenter.FromCell(cells["tk_vt"]);
            ControlFunction.RefreshSingleBinding(tk_vt, AutoCompleteTextBox.IsReadOnlyProperty);

            sys_r["vt_ton_kho"] = vt["vt_ton_kho"];
            // A vt_ton_kho of "0" zeroes the quantity and both prices.
            if (vt["vt_ton_kho"].ToString().Equals("0"))
            {
                cells["so_luong"].Value = 0;
                cells["gia_nt0"].Value = 0;
                cells["gia0"].Value = 0;
            }

            // ma_td4_i is set only when both ma_vv_i and ma_td4_i exist in the grid's first field
            // layout; a result of "FALSE" leaves the cell unchanged.
            var fields = cell.DataPresenter.FieldLayouts[0].Fields;
            if (fields.Any(x => x.Name == "ma_vv_i") && fields.Any(x => x.Name == "ma_td4_i"))
            {
                string matd4 = SmVcLib4.StartUpTrans.get_matd4(DalnoLio.StartupBase.Ma_ct, cells["ma_vt"].Value.ToString().Trim(), cells["ma_vv_i"].Value.ToString().Trim());
                if (!matd4.Equals("FALSE"))
                    cells["ma_td4_i"].Value = matd4;
            }

            // Changing the item clears these four columns where the table has them and they are
            // not already blank.
            string[] strList = new string[] { "ma_hdm_i", "stt_rec_hdm", "stt_rec0_hdm", "so_hdm" };
            foreach (string st in strList)
            {
                if (r.DataView.Table.Columns.Contains(st))
                    if (r[st].ToString().Trim() != "")
                        r[st] = "";
            }

            // Stock and tax values are refreshed last, once every field they read is in place;
            // UpdateThueBvmt also refreshes totals.
            UpdateTonKho(rec);
            UpdateThueBvmt(rec);
        }

        /// <summary>
        /// Sets loai_thue_bvmt on every detail row of Tables[1] with one call to dbo.GetAllVtbvmt
        /// for the document date. Any exception ends the method with no message.
        /// </summary>
        void UpdateLoaiThueBvmt()
        {
            try
            {
                DataView dv = StartUpTrans.DsTrans.Tables[1].DefaultView;

                //all ma_vt ---> string
                var lstMaVt = dv.Cast<DataRowView>().Select(x => x["ma_vt"].ToString().Trim()).Distinct().ToArray();
                // Distinct codes are joined with ';'; example: rows with A, B, A give "A;B".
                var lstMaVtStr = string.Join(";", lstMaVt);

                DateTime ngay_ct = txtNgay_ct.dValue;

                SqlCommand cmd = new SqlCommand("EXEC dbo.GetAllVtbvmt @Ngay_ct, 1, @lstMa_vt");
                cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = ngay_ct;
                cmd.Parameters.Add("@lstMa_vt", SqlDbType.VarChar).Value = lstMaVtStr;
                DataSet ds = Sql.ExcuteReader(cmd);
                if ((ds != null) && (ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                {
                    DataView dv2 = ds.Tables[0].DefaultView;
                    // FindRows searches on the view's sort key, so sorting by ma_vt is required
                    // before the lookup; only the first match's loai_ct is used.
                    dv2.Sort = "ma_vt";
                    foreach (DataRowView rowView in dv)     //Update data về thành phẩm chịu thuế bảo vệ môi trường
                    {
                        DataRowView[] rows = dv2.FindRows(rowView["ma_vt"]);
                        if (rows.Length != 0)
                            rowView["loai_thue_bvmt"] = rows[0]["loai_ct"];
                        else
                            rowView["loai_thue_bvmt"] = "";
                    }
                }
                else
                {
                    // With no result set or no rows, every detail row's loai_thue_bvmt is cleared.
                    foreach (DataRowView rowView in dv)
                        rowView["loai_thue_bvmt"] = "";
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks up the thue_bvmt rates for one row's ma_vt at the document date through
        /// dbo.GetVtbvmt. A hit fills tl_tinh_thue and muc_thue, sets loai_thue_bvmt to "1" and
        /// replaces tk_thue_bvmt only when the result is non-blank. No hit zeroes the rates and
        /// clears both text fields. Either way the row's prices are recomputed and totals
        /// refreshed.
        /// </summary>
        void UpdateThueBvmt(DataRecord rec)
        {
            try
            {
                DataRowView r = rec.DataItem as DataRowView;

                DateTime ngay_ct = txtNgay_ct.dValue;
                string ma_vt = r["ma_vt"].ToString();

                SqlCommand cmd = new SqlCommand("EXEC dbo.GetVtbvmt @Ngay_ct, @Ma_vt, 1");
                cmd.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = ngay_ct;
                cmd.Parameters.Add("@Ma_vt", SqlDbType.VarChar).Value = ma_vt;
                DataSet ds = Sql.ExcuteReader(cmd);

                if ((ds != null) && (ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0))
                {
                    DataRow row = ds.Tables[0].Rows[0];
                    r["tl_tinh_thue"] = Data.ToDec(row["tl_tinh_thue"]);
                    r["muc_thue"] = Data.ToDec(row["muc_thue"]);
                    r["loai_thue_bvmt"] = "1";
                    if (row["tk_thue_bvmt"].ToString().Trim() != "")
                        r["tk_thue_bvmt"] = row["tk_thue_bvmt"];
                }
                else
                {
                    r["tl_tinh_thue"] = 0.0;
                    r["muc_thue"] = 0.0;
                    r["tk_thue_bvmt"] = "";
                    r["loai_thue_bvmt"] = "";
                }

                CalThueBvmt(r);
                Sum_ALL();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Recomputes thue_bvmt, gia2, gia and tien2 for one row. thue_bvmt = so_luong * muc_thue *
        /// tl_tinh_thue / 100, rounded to M_ROUND, when M_SD_THUE_BVMT is 1, else 0. Example: 10 *
        /// 2000 * 50 / 100 = 10000.
        /// </summary>
        void CalThueBvmt(DataRowView r)
        {
            try
            {
                decimal tl_tinh_thue = Data.ToDec(r["tl_tinh_thue"]);
                decimal muc_thue = Data.ToDec(r["muc_thue"]);
                decimal so_luong = Data.ToDec(r["so_luong"]);
                if (StartUp.M_SD_THUE_BVMT == 1) r["thue_bvmt"] = SysFunc.Round(so_luong * muc_thue * tl_tinh_thue / 100, StartUpTrans.M_ROUND);
                else r["thue_bvmt"] = 0.0;
                decimal tien_sau_ck = Data.ToDec(r["tien_sau_ck"]);
                decimal gia_gom_pthq = Data.ToDec(r["gia_gom_pthq"]);
                decimal pthq = Data.ToDec(r["pthq"]);
                decimal thue_bvmt = Data.ToDec(r["thue_bvmt"]);
                decimal db = Data.ToDec(r["db"]);
                decimal nk = Data.ToDec(r["nk"]);
                decimal cp = Data.ToDec(r["cp"]);
                decimal xx;
                // With zero quantity both prices fall back to gia_gom_pthq, which avoids dividing
                // by so_luong.
                if (so_luong == 0)
                {
                    r["gia2"] = r["gia"] = gia_gom_pthq;
                }
                else
                {
                    // Example: nk 0, db 0, thue_bvmt 10000, so_luong 10 gives gia2 = gia_gom_pthq
                    // + 1000.
                    xx = gia_gom_pthq + SysFunc.Round((nk + db + thue_bvmt) / so_luong, StartUpTrans.M_ROUND_GIA);
                    r["gia2"] = xx;
                    // gia includes cp while tien2 below does not. Example: tien_sau_ck 100000,
                    // pthq 0, db 0, nk 0, thue_bvmt 10000, cp 5000, so_luong 10 give gia 11500 and
                    // tien2 110000.
                    r["gia"] = SysFunc.Round((tien_sau_ck + pthq + db + nk + thue_bvmt + cp) / so_luong, StartUpTrans.M_ROUND_GIA);
                }
                r["tien2"] = tien_sau_ck + pthq + db + nk + thue_bvmt;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Outside edit mode nothing is checked and base is not called. For GrdCt and GrdCtgt,
        /// codes absent from their catalog tables under the given filters are registered as errors
        /// before base runs. Only an error-free paste clears dsdm and reloads it with the catalog
        /// rows OnPastingLine looks up by code.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode)
                return;

            BasicGridView grd = cells.DataGrid;
            
            switch (grd.Name)
            {
                case "GrdCt":
                    cells.AddErrorCode("ma_vt", CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1"));
                    cells.AddErrorCode("ma_kho_i", CodeChecker.CheckNotExist("dmkho", "ma_kho", cells.GetCodeValues("ma_kho_i"), "status = 1"));
                    cells.AddErrorCode("tk_vt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
                    break;

                case "GrdCtgt":
                    cells.AddErrorCode("ma_kh", CodeChecker.CheckNotExist("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1"));
                    cells.AddErrorCode("tk_thue_no", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_thue_no"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
                    cells.AddErrorCode("ma_ms", CodeChecker.CheckNotExist("dmms", "ma_ms", cells.GetCodeValues("ma_ms")));
                    cells.AddErrorCode("ma_thue", CodeChecker.CheckNotExist("dmthue30", "ma_thue", cells.GetCodeValues("ma_thue")));
                    cells.AddErrorCode("loai_hd", CodeChecker.CheckNotExist("dmlhd", "loai_hd", cells.GetCodeValues("loai_hd")));
                    cells.AddErrorCode("ma_thck", CodeChecker.CheckNotExist("dmthck", "ma_thck", cells.GetCodeValues("ma_thck")));
                    cells.AddErrorCode("kh_mau_hd", CodeChecker.CheckNotExist("dmmauhd30", "kh_mau_hd", cells.GetCodeValues("kh_mau_hd")));
                    cells.AddErrorCode("tk_du", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_du"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
                    break;
            }

            base.OnPrepairPasteValuesIn(cells);

            if (cells.HasError)
                return;
            // Only dmvt is preloaded for GrdCt, and dmkh and v_dmthue30 for GrdCtgt; the other
            // checked codes are validated but not loaded.
            dsdm.Clear();
            switch (grd.Name)
            {
                case "GrdCt":
                    dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), "status = 1");
                    break;

                case "GrdCtgt":
                    dsdm.Load("dmkh", "ma_kh", cells.GetCodeValues("ma_kh"), "status = 1");
                    dsdm.Load("v_dmthue30", "ma_thue", cells.GetCodeValues("ma_thue"));
                    break;
            }
        }

        /// <summary>
        /// A null dsdm returns without calling base or Sum_ALL.
        /// </summary>
        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            if (dsdm == null)
                return;
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);

            Sum_ALL();
        }

        /// <summary>
        /// Writes one pasted line into the record at RecordIndex, creating a new record when the
        /// index is past the end. Outside edit mode the line is marked handled so nothing is
        /// written. Each value is skipped when its field is not editable, has no cell or is refused
        /// by CanPaste.
        /// </summary>
        protected override void OnPastingLine(PasteLineArgs e)
        {
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }
            DataGridView dgrid = e.DataGrid as DataGridView;
            if (dgrid == null)
                return;
            int recIndex = e.RecordIndex;
            DataRecord rec = null;
            if (recIndex < dgrid.Records.Count)
                rec = dgrid.Records[recIndex] as DataRecord;
            else
            {
                rec = dgrid.NewRecord();
                if (rec == null)
                    return;
            }
            foreach (DataPastedValue value in e.Values)
            {
                if (value.Field.Settings.AllowEdit == false)
                    continue;
                Cell cell = rec.Cells[value.Field];
                if (cell == null)
                    continue;

                // CanPaste reads the record's current cells, so earlier values of the same line,
                // such as a ma_vt that filled dmvt_dvt, affect later ones.
                if (!CanPaste(rec, value.Field.Name, value.Value))
                    continue;

                if (!AllowPaste(cell))
                    continue;

                DataRowView[] dr = null;
                DataRowView r = null;
                //cell is readonly, must be updated via cell presenter();
                CellValuePresenter cvp = CellValuePresenter.FromCell(cell);
                ValueEditor editor = null;
                if (cvp != null)
                    editor = cvp.Editor;
                if (editor != null)
                    editor.StartEditMode();
                switch (value.Field.Name)
                {
                    case "ma_vt":
                        cell.Value = value.Value;
                        dr = dsdm.FindRows("dmvt", "ma_vt", value.Value.ToString());
                        // With no preloaded catalog row, continue moves to the next pasted value:
                        // the code stays in the cell but no dependent fields are filled.
                        if (dr.Length == 0)
                            continue;
                        OnMa_vt_Changed(cell, dr[0].Row);
                        break;

                    case "ma_kh":
                        cell.Value = value.Value;
                        dr = dsdm.FindRows("dmkh", "ma_kh", value.Value.ToString());
                        if (dr.Length == 0)
                            continue;
                        r = dr[0];
                        rec.Cells["ten_kh"].Value = r["ten_kh"];
                        rec.Cells["dia_chi"].Value = r["dia_chi"];
                        rec.Cells["ma_so_thue"].Value = r["ma_so_thue"];
                        break;

                    case "ma_thue":
                        cell.Value = value.Value;
                        dr = dsdm.FindRows("v_dmthue30", "ma_thue", value.Value.ToString());
                        if (dr.Length == 0)
                            continue;
                        r = dr[0];
                        rec.Cells["tk_thue_no"].Value = r["tk_thue_no"];
                        rec.Cells["thue_suat"].Value = r["thue_suat"];
                        break;

                    // gia1 is written only when the row's sua_gia is 1; otherwise the pasted price
                    // is dropped.
                    case "gia1":
                        decimal sua_gia = Data.ToDec(rec.Cells["sua_gia"].Value);
                        if (sua_gia == 1)
                            cell.Value = value.Value;
                        break;

                    default:
                        cell.Value = value.Value;
                        break;
                }
                if (editor != null)
                    editor.EndEditMode(true, false);
            }
            e.Handled = true;
            base.OnPastingLine(e);

            // rec is the record filled above, whether existing or newly created.
            CalculateRecocordOnPasted(e, rec);
        }

        /// <summary>
        /// Decides per column whether a pasted value may be written; columns without a rule are
        /// accepted.
        /// </summary>
        private bool CanPaste(DataRecord rec, string colname, object value)
        {
            switch (colname)
            {
                // A unit is accepted only when it matches one of the two catalog units copied into
                // the row by OnMa_vt_Changed.
                case "dvt":
                    string dvt = value.ToString().Trim();
                    string dmvt_dvt = rec.Cells["dmvt_dvt"].Value.ToString().Trim();
                    string dmvt_dvt_hai = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();
                    if (dmvt_dvt == dvt)
                        return true;
                    if (dmvt_dvt_hai == dvt)
                        return true;
                    return false;

                // Outside GrdCtgt the name is pasted only when the row's sua_ten_vt is "1".
                case "ten_vt":
                    if (rec.DataPresenter != GrdCtgt)
                    {
                        DataRowView r = rec.DataItem as DataRowView;
                        string sua_ten_vt = r["sua_ten_vt"].ToString().Trim();
                        if (sua_ten_vt != "1")
                            return false;
                    }
                    return true;

                // Quantity is pasted only into GrdCt; the break falls through to true.
                case "so_luong":
                    if (rec.DataPresenter != GrdCt)
                        return false;
                    break;

                // In GrdCt these follow ChkSuaTien; other grids accept them.
                case "gia0":
                case "tien0":
                    if (rec.DataPresenter == GrdCt)
                        return ChkSuaTien.IsChecked == true;
                    break;

                // Columns computed from others are never pasted.
                case "sua_gia":
                case "ton13":
                case "ton13_dvt_hai":
                case "tien_sau_ck_nt":
                case "tien_sau_ck":
                case "gia_nt":
                case "gia":
                case "gia_nt2":
                case "gia2":
                case "tien_nt2":
                case "tien2":
                    return false;

                // In GrdCtNK these follow the row's sua_gia; elsewhere they are accepted here,
                // though OnPastingLine still checks sua_gia for gia1.
                case "gia_nt1":
                case "gia1":
                    if (rec.DataPresenter == GrdCtNK)
                    {
                        DataRowView r = rec.DataItem as DataRowView;
                        bool sua_gia = Data.ToBool(rec.Cells["sua_gia"].Value);
                        return sua_gia;
                    }
                    break;

                // Discount columns need ChkCo_ck; ck also needs ChkSuaTien.
                case "tl_ck":
                case "ck_nt":
                    return ChkCo_ck.IsChecked == true;

                case "ck":
                    return (ChkCo_ck.IsChecked == true) && (ChkSuaTien.IsChecked == true);

                case "thue_suat":
                case "t_tt_nt":
                case "t_tt":
                case "tien_cn_nt":
                case "tien_cn":
                    return false;

                case "t_thue_nt":
                case "t_thue":
                    return ChkSuaTien.IsChecked == true;

                // In GrdCtgt these are pasted only while ma_kh is blank, since a code fills them
                // from dmkh.
                case "ten_kh":
                case "dia_chi":
                case "ma_so_thue":
                    if (rec.DataPresenter == GrdCtgt)
                    {
                        DataRowView r_ct = rec.DataItem as DataRowView;
                        string ma_kh = rec.Cells["ma_kh"].Value.ToString().Trim();
                        return (ma_kh == "");
                    }
                    break;

                // In GrdCtgt these are refused when loai_hd is "1".
                case "ma_ms":
                case "ma_thue":
                case "tk_du":
                case "tk_thue_no":
                    if (rec.DataPresenter == GrdCtgt)
                    {
                        DataRowView dr = rec.DataItem as DataRowView;
                        string loai_hd = rec.Cells["loai_hd"].Value.ToString().Trim();
                        return (loai_hd != "1");
                    }
                    break;
            }
            return true;
        }

        private bool AllowPaste(Cell cell)
        {
            return true;
        }

        /// <summary>
        /// Runs the recalculation for the pasted line by grid name; other grids get none.
        /// </summary>
        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            DataGridView grd = e.DataGrid as DataGridView;
            if (grd == null)
                return;
            switch (grd.Name)
            {
                case "GrdCt":
                    CalGrdCt(e, rec);
                    break;
                case "GrdCtgt":
                    CalGrdCtgt(e, rec);
                    break;
                case "GrdCtNK":
                    CalGrdCtNK(e, rec);
                    break;

            }
        }

        /// <summary>
        /// Picks one recalculation from which columns the line contained; the first matching test
        /// wins and returns. A non-zero pasted tien_nt0 also sets the header's sua_tien to 1.
        /// </summary>
        private void CalGrdCt(PasteLineArgs e, DataRecord rec)
        {
            decimal tien_nt0 = Data.ToDec(e.GetValue("tien_nt0"));
            if (tien_nt0 != 0)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;

            // With a zero tien_nt0 and a pasted so_luong or gia_nt0, the amount is rebuilt from
            // quantity times price.
            if (tien_nt0 == 0 && e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt0"))
            {
                decimal so_luong = Data.ToDec(rec.Cells["so_luong"].Value);
                decimal gia_nt = Data.ToDec(rec.Cells["gia_nt0"].Value);
                decimal tien_nt = so_luong * gia_nt;

                decimal ty_gia = txtTy_gia.nValue;
                // The base currency rounds with M_ROUND, others with M_ROUND_NT; example: 3 *
                // 12.345 = 37.035, rounded to the currency's digits.
                if (cbMa_nt.Text.Equals(DalnoLio.StartupBase.M_MA_NT0))
                    tien_nt = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND);
                else
                    tien_nt = SysFunc.Round(gia_nt * so_luong, StartUpTrans.M_ROUND_NT);

                rec.Cells["tien_nt0"].Value = tien_nt;
                // When the product is zero, tien0 takes tien_nt itself; example: ty_gia 0 and
                // tien_nt 37.04 give tien0 37.04.
                rec.Cells["tien0"].Value = tien_nt * ty_gia == 0 ? tien_nt : SysFunc.Round(tien_nt * ty_gia, StartUpTrans.M_ROUND);

                CellChangedCalculator.Gia_nt0_Changed(rec.Cells);

                return;
            }

            // Reached when tien_nt0 is non-zero or neither so_luong nor gia_nt0 was pasted.
            if (e.Values.Any(x => x.Field.Name == "gia_nt0" || x.Field.Name == "tien_nt0"))
            {
                CellChangedCalculator.Gia_nt0_Changed(rec.Cells);
                return;
            }

            // && binds tighter than ||: the test holds when tl_ck was pasted, or when ck_nt was
            // pasted with a zero value.
            if (e.Values.Any(x => x.Field.Name == "tl_ck") || e.Values.Any(x => x.Field.Name == "ck_nt") && Data.ToDec(e.GetValue("ck_nt")) == 0)
            {
                CellChangedCalculator.Tien_nt0_Changed(rec.Cells);
                return;
            }

            // A pasted gia0 is handled only when none of the tests above matched.
            if (e.Values.Any(x => x.Field.Name == "gia0"))
            {
                CellChangedCalculator.Gia0_Changed(rec.Cells);
                return;
            }
        }
    }
}

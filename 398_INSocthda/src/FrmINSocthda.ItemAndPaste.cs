/*
 * Fills a sales-voucher detail line from an item master row, and handles pasting clipboard rows
 * into the detail grid. A paste runs in stages. OnPrepairPasteValuesIn checks the pasted codes
 * against their catalogs and preloads the matching item and tax rows into dsdm. OnPastingLine then
 * writes each pasted line into an existing or new record, using CanPaste to skip cells. When an
 * item code is pasted it reruns the item setup in OnMa_vt_Changed, and CalculateRecocordOnPasted
 * recomputes the amounts and tax. OnCompletedPasteValuesIn clears dsdm, so every lookup in
 * OnPastingLine relies on the prepare stage having loaded it first.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using SmVoucherLib;
using JalroTra;
using Britevex.Windows;
using Infragistics.Windows.Helpers;
using System.Windows.Media.Animation;
using Infragistics.Windows.Editors;
using static JalroTra.Sys;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors.Events;
using SmErrorLib;
using SmDefine;
using JalroTra.ControlLib;

namespace INSocthda
{
    public partial class FrmINSocthda : SmVoucherLib.FormTrans
    {
        /// <summary>
        /// Copies the item row vt into the record that owns cell; cell must be the item code cell,
        /// because its value is the item key in the price lookup further down.
        /// </summary>
        private void OnMa_vt_Changed(Cell cell, DataRow vt)
        {
            DataRecord currentItem = cell.Record;
            DataRowView rowItem = currentItem.DataItem as DataRowView;
            // The first header row; its nh_kh3 value becomes a key of the price lookup.
            DataRowView dtStore = StartUpTrans.DsTrans.Tables["IVoucher"].DefaultView[0];
            // Same row view as rowItem; values written through it go straight to the row, not
            // through grid cells.
            DataRowView _itemTab2 = currentItem.DataItem as DataRowView;

            CellCollection cellCol = currentItem.Cells;
            String nh1 = dtStore["nh_kh3"].ToString();

            String loai_vt_ = vt["loai_vt"].ToString().Trim();

            String txtSua_ten_vt = vt["sua_ten_vt"].ToString().Trim();
            cellCol["sua_ten_vt"].Value = txtSua_ten_vt;

            cellCol["loai_vt"].Value = loai_vt_;
            cellCol["ten_vt"].Value = vt["ten_vt"];
            cellCol["ten_vt2"].Value = vt["ten_vt2"];
            cellCol["dvt"].Value = vt["dvt"];

            cellCol["gia_nt2"].Value = 0; //gan = 0 de vao ham update gia2
            cellCol["gia2"].Value = 0;
            _itemTab2["gia_nt"] = 0;
            _itemTab2["gia"] = 0;

            cellCol["tk_dt_dmvt"].Value = vt["tk_dt"];// luon luon lay tai khoan nay de tu dong bi sua khi tk_vt bi click
            cellCol["tk_ck_dmvt"].Value = vt["tk_ck"];
            cellCol["tk_gv_dmvt"].Value = vt["tk_gv"];
            cellCol["tk_km_dmvt"].Value = vt["tk_km"];
            cellCol["vt_ton_kho"].Value = vt["vt_ton_kho"];

            // The default warehouse and the item tax code are applied only outside e-invoice mode.
            if (!IsInEInvoice.Value)
            {

                // The old tax code is kept so the tax lookup runs only when the code really
                // changes.
                string oldMaThue_ = cellCol["ma_thue_i"].Value.ToString().Trim();
                if (vt["ma_kho_def"].ToString().Trim() != "") cellCol["ma_kho_i"].Value = vt["ma_kho_def"];
                if (vt["ma_thue"].ToString().Trim() != "")
                {
                    // With the option at "1" the tax code goes on the line itself; otherwise it is
                    // pushed into the header tax box and that box's lost-focus handler is run with
                    // null arguments.
                    if (StartUp.M_MUTI_TAX_HDDT == "1")
                    {
                        cellCol["ma_thue_i"].Value = vt["ma_thue"];
                        if (oldMaThue_ != cellCol["ma_thue_i"].Value.ToString().Trim())
                        {
                            // There may be no presenter for the cell, and then no editor either;
                            // the tax account and rate are then left unchanged.
                            CellValuePresenter presenter = CellValuePresenter.FromCell(cellCol["ma_thue_i"]);
                            var _editor = presenter == null ? null : ((ValuePresenter)presenter).Editor as ControlHostEditor;
                            AutoCompleteTextBox thue = presenter == null ? null : ControlFunction.GetAutoCompleteControl(_editor) as AutoCompleteTextBox;
                            if (thue != null)
                            {
                                // SearchInit re-resolves RowResult for the new code; with no match
                                // RowResult stays null and the tax fields keep their old values.
                                thue.SearchInit();
                                if (thue.RowResult != null)
                                {
                                    cellCol["tk_thue_i"].Value = thue.RowResult["tk_thue_co"].ToString().Trim();
                                    cellCol["thue_suati"].Value = thue.RowResult["thue_suat"];
                                    currentItem.Cells["loai_tk_thue"].Value = thue.RowResult["loai_tk_co"];
                                    UpdateTienThue(currentItem);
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
            }
            cellCol["chi_co_kho_nay"].Value = vt["chi_co_kho_nay"];
            cellCol["chi_co_ts_nay"].Value = vt["chi_co_ts_nay"];
            currentItem.Cells["dmvt_dvt"].Value = vt["dvt"];
            currentItem.Cells["dmvt_dvt_hai"].Value = vt["dvt_hai"];

            // With discount on, the item's discount account is used only if the item has one and
            // the line already has a nonzero rate or amount; otherwise tk_ck keeps its value. With
            // discount off it is cleared.
            if (IsCheckedCo_ck.Value)
            {
                decimal tl_ck_ = JalroTra.Sys.Data.ToDec(rowItem["tl_ck"]);
                decimal ck_nt_ = JalroTra.Sys.Data.ToDec(rowItem["ck_nt"]);
                decimal ck_ = JalroTra.Sys.Data.ToDec(rowItem["ck"]);
                if (vt["tk_ck"].ToString().Trim() != "" && (tl_ck_ != 0 || ck_ != 0 || ck_nt_ != 0)) cellCol["tk_ck"].Value = vt["tk_ck"].ToString();
            }
            else
                cellCol["tk_ck"].Value = "";

            // The promotion type picks the posting accounts. For example, "1" with an empty item
            // promotion account clears tk_dt and sets tk_gv to the item cost account. A value not
            // listed here leaves all three accounts as they are.
            switch (cellCol["km_ck"].Value.ToString())
            {
                case "1"://thanh phan tai khoan khuyen mai
                    cellCol["tk_dt"].Value = "";
                    if (cellCol["tk_km_dmvt"].Value.ToString().Trim() == "")
                    {
                        cellCol["tk_gv"].Value = cellCol["tk_gv_dmvt"].Value;
                    }
                    else
                    {
                        cellCol["tk_gv"].Value = cellCol["tk_km_dmvt"].Value;
                    }
                    cellCol["tk_km_i"].Value = "";
                    break;
                case "2"://kho - khuyen mai
                    cellCol["tk_dt"].Value = "";
                    cellCol["tk_gv"].Value = cellCol["tk_gv_dmvt"].Value;
                    cellCol["tk_km_i"].Value = "";
                    break;
                case "3":// thanh phan tai khoan khuyen mai
                    cellCol["tk_dt"].Value = "";
                    if (cellCol["tk_km_dmvt"].Value.ToString().Trim() == "")
                    {
                        cellCol["tk_gv"].Value = cellCol["tk_gv_dmvt"].Value;
                    }
                    else
                    {
                        cellCol["tk_gv"].Value = cellCol["tk_km_dmvt"].Value;
                    }
                    cellCol["tk_km_i"].Value = cellCol["tk_km_dmvt"].Value;
                    break;
                // Here tk_km_i takes the item cost account, not the promotion account.
                case "4":
                    cellCol["tk_dt"].Value = "";
                    cellCol["tk_gv"].Value = cellCol["tk_gv_dmvt"].Value;
                    cellCol["tk_km_i"].Value = cellCol["tk_gv_dmvt"].Value;
                    break;
                // Accounts are overwritten only when the item defines them, so blank item accounts
                // keep the line's current ones.
                case "0"://doanh thu
                    if (cellCol["tk_dt_dmvt"].Value.ToString().Trim() != "") cellCol["tk_dt"].Value = cellCol["tk_dt_dmvt"].Value;
                    if (cellCol["tk_gv_dmvt"].Value.ToString().Trim() != "") cellCol["tk_gv"].Value = cellCol["tk_gv_dmvt"].Value;
                    cellCol["tk_km_i"].Value = "";
                    break;
            }
            cellCol["gia_ton"].Value = vt["gia_ton"];
            cellCol["vt_ton_kho"].Value = vt["vt_ton_kho"];

            // A zero vt_ton_kho zeroes the quantity, prices and amounts. The header total quantity
            // is then recomputed over all IVoucher1 rows.
            if (ParseInt(vt["vt_ton_kho"]) == 0)
            {
                cellCol["so_luong"].Value = 0;
                StartUpTrans.DsTrans.Tables["IVoucher"].DefaultView[0]["t_so_luong"] = SumFunction(StartUpTrans.DsTrans.Tables["IVoucher1"], "so_luong");
                cellCol["gia_nt2"].Value = 0;
                cellCol["gia2"].Value = 0;
                _itemTab2["gia_nt"] = 0;
                _itemTab2["gia"] = 0;
                _itemTab2["tien"] = 0;
                _itemTab2["tien_nt"] = 0;
            }
            cellCol["sua_tk_vt"].Value = vt["sua_tk_vt"];
            rowItem["sl_min"] = vt["sl_min"];
            // tk_vt_dmvt always takes the item's account, but tk_vt is overwritten only when that
            // account is non-empty.
            cellCol["tk_vt_dmvt"].Value = vt["tk_vt"].ToString();
            if (vt["tk_vt"].ToString() != "") cellCol["tk_vt"].Value = vt["tk_vt"].ToString();

            // Prices are looked up only when a voucher date is set. The key is item code, date as
            // yyyyMMdd, nh_kh3 and unit. In base currency the foreign price also takes gia2. With
            // no match both prices become zero.
            if (gbInv.txtNgay_ct.dValue != default(DateTime))
            {
                DataRow _dt = StartUpTrans.Getdmgia2(((object)cell.Value).ToString().Trim(), string.Format("{0:yyyyMMdd}", gbInv.txtNgay_ct.dValue), nh1, ((object)cellCol["dvt"].Value).ToString().Trim());
                if (_dt != null)
                {
                    if (gbInv.txtMa_nt.Text.Trim().Equals(JalroTra.Sys.Option.M_MA_NT0.Trim()))
                        cellCol["gia_nt2"].Value = _dt["gia2"];
                    else
                        cellCol["gia_nt2"].Value = _dt["gia_nt2"];
                    cellCol["gia2"].Value = _dt["gia2"];
                }
                else
                {
                    cellCol["gia_nt2"].Value = 0;
                    cellCol["gia2"].Value = 0;
                }
                // The method body is empty, so no recalculation follows the price change here.
                OnGia_nt2_Changed();
            }

            // A non-empty tk_dl on the warehouse replaces both inventory accounts. This needs the
            // warehouse editor to exist.
            CellValuePresenter presenter2 = CellValuePresenter.FromCell(cellCol["ma_kho_i"]);
            if (presenter2 != null)
            {
                AutoCompleteTextBox dmkho = ControlFunction.GetAutoCompleteControl(((ValuePresenter)presenter2).Editor as ControlHostEditor);
                if (dmkho != null)
                {
                    dmkho.SearchInit();
                    if (dmkho.RowResult != null)
                    {
                        if (dmkho.RowResult["tk_dl"] != DBNull.Value && !string.IsNullOrEmpty(dmkho.RowResult["tk_dl"].ToString().Trim()))
                        {
                            cellCol["tk_vt"].Value = dmkho.RowResult["tk_dl"].ToString();
                            cellCol["tk_vt_dmvt"].Value = dmkho.RowResult["tk_dl"].ToString();
                        }
                    }
                    // This runs whenever the warehouse control is found, even when RowResult is
                    // null.
                    CheckDmfixDmkho(dmkho);
                }
            }

            var allfields = cell.DataPresenter.FieldLayouts[0].Fields;

            // matd4
            if (allfields.Any(x => x.Name == "ma_vv_i") && allfields.Any(x => x.Name == "ma_td4_i"))
            {
                string // MA_CT, ma_vt, ma_vv
                matd4 = StartUpTrans.get_matd4(StartUpTrans.Ma_ct, currentItem.Cells["ma_vt"].Value.ToString().Trim(), currentItem.Cells["ma_vv_i"].Value.ToString().Trim());
                if (!matd4.Equals("FALSE")) currentItem.Cells["ma_td4_i"].Value = matd4;
            }

            // Changing the item blanks any of these link columns the table has; columns it lacks
            // are skipped.
            String[] collist = { "ma_hd_i", "stt_rec_hdb", "stt_rec0_hdb", "so_hdb", "key_hdb", };
            foreach (string colname1 in collist)
            {
                if (_itemTab2.DataView.Table.Columns.Contains(colname1))
                {
                    if (_itemTab2[colname1].ToString().Trim() != "") _itemTab2[colname1] = "";
                }
            }
            SetEmptyByLoaivt(loai_vt_, currentItem);
            SetDkloc_ma_gd_hd(GrdLayoutInv.txtMa_gd_hd.Text.Trim());

            //Refresh tk_vt xem co diable hay ko
            CellValuePresenter presenter3 = CellValuePresenter.FromCell(cellCol["tk_vt"]);
            ControlFunction.RefreshSingleBinding(presenter3, AutoCompleteTextBox.IsReadOnlyProperty);

            UpdatePromotionInfo(rowItem);
        }

        /// <summary>
        /// The body is empty; calling it has no effect.
        /// </summary>
        private void OnGia_nt2_Changed()
        {
        }

        /// <summary>
        /// Runs once before any line is written. Outside edit mode it returns without validating or
        /// loading dsdm.
        /// </summary>
        protected override void OnPrepairPasteValuesIn(CellMatrix cells)
        {
            if (!IsEditMode) return;

            string ma_gd_hd = StartUpTrans.DsTrans.Tables["IVoucher"].DefaultView[0]["ma_gd_hd"].ToString();
            string maVt_filter = "status = 1";
            // Transaction types "3" and "5" accept only item types 71 and 81. The same filter is
            // used for loading, so excluded items can't be found later.
            switch (ma_gd_hd)
            {
                case "3":
                case "5":
                    maVt_filter = "status = 1 AND loai_vt IN ('71', '81')";
                    break;
                default:
                    break;
            }

            // Each check flags pasted codes missing from the catalog under the given filter.
            // Accounts must have loai_tk 1 and be in use, and a null trang_thai_sd counts as in
            // use.
            cells.AddErrorCode("ma_vt", CodeChecker.CheckNotExist("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), maVt_filter));

            cells.AddErrorCode("ma_kho_i", CodeChecker.CheckNotExist("dmkho", "ma_kho", cells.GetCodeValues("ma_kho_i"), "status = 1"));

            cells.AddErrorCode("tk_vt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_vt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_dt", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_dt"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_gv", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_gv"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_km_i", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_km_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_ck", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_ck"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));
            cells.AddErrorCode("tk_thue_i", CodeChecker.CheckNotExist("dmtk", "tk", cells.GetCodeValues("tk_thue_i"), "loai_tk = 1 AND ISNULL(trang_thai_sd, 1) = 1"));

            cells.AddErrorCode("ma_thue_i", CodeChecker.CheckNotExist("dmthue", "ma_thue", cells.GetCodeValues("ma_thue_i")));
            cells.AddErrorCode("km_ck", CodeChecker.CheckNotExist("dmkm", "ma_km", cells.GetCodeValues("km_ck")));
            cells.AddErrorCode("ma_loai", CodeChecker.CheckNotExist("dmloai", "ma_loai", cells.GetCodeValues("ma_loai")));

            base.OnPrepairPasteValuesIn(cells);
            // Any error stops here, before the preload.
            if (cells.HasError) return;

            // Loads only the item and tax rows for the pasted codes, so OnPastingLine can resolve
            // each line from memory.
            dsdm.Clear();
            dsdm.Load("dmvt", "ma_vt", cells.GetCodeValues("ma_vt"), maVt_filter);
            dsdm.Load("v_dmthue", "ma_thue", cells.GetCodeValues("ma_thue_i"));
        }

        protected override void OnCompletedPasteValuesIn(CellMatrix cells)
        {
            // A null dsdm returns before the base call.
            if (dsdm == null) return;
            dsdm.Clear();
            base.OnCompletedPasteValuesIn(cells);
        }

        /// <summary>
        /// Called once for each pasted line. Outside edit mode it marks the line handled so nothing
        /// is written.
        /// </summary>
        protected override void OnPastingLine(PasteLineArgs e)
        {
            if (!IsEditMode)
            {
                e.Handled = true;
                return;
            }

            DataGridView grid = e.DataGrid as DataGridView;
            if (grid == null) return;

            // An index past the last record appends a new record. If that fails it returns without
            // marking the line handled.
            int recIdx = e.RecordIndex;
            DataRecord rec = null;
            if (recIdx < grid.Records.Count)
            {
                rec = grid.Records[recIdx] as DataRecord;
            }
            else
            {
                rec = grid.NewRecord();
                if (rec == null) return;
            }

            // Values are applied in their pasted order. A dvt value passes CanPaste only if the
            // item units are already on the record, whether from earlier in this line or before
            // the paste.
            foreach (DataPastedValue value in e.Values)
            {
                if (value.Field.Settings.AllowEdit == false)
                {
                    continue;
                }

                Cell cell = rec.Cells[value.Field];
                if (cell == null)
                {
                    continue;
                }

                if (!CanPaste(rec, value.Field.Name, value.Value))
                {
                    continue;
                }

                if (!AllowPaste(cell))
                {
                    continue;
                }


                // The value is written before the lookup, so an item code not found in dsdm stays
                // in the cell without the item setup.
                cell.Value = value.Value;

                DataRowView[] vt = null;

                switch (value.Field.Name)
                {
                    case "ma_vt":
                        vt = dsdm.FindRows("dmvt", "ma_vt", value.Value.ToString());

                        if (vt.Length == 0)
                        {
                            continue;
                        }

                        break;
                    // The tax account, rate and type are copied, but the tax is not recalculated
                    // here; that happens after the loop when ma_thue_i was pasted.
                    case "ma_thue_i":
                        vt = dsdm.FindRows("v_dmthue", "ma_thue", value.Value.ToString());

                        if (vt.Length == 0)
                        {
                            continue;
                        }

                        DataRowView thueVt = vt[0];

                        rec.Cells["tk_thue_i"].Value = thueVt["tk_thue_co"];
                        rec.Cells["thue_suati"].Value = thueVt["thue_suat"];
                        rec.Cells["loai_tk_thue"].Value = thueVt["loai_tk_co"];
                        continue;
                    // Any other field is only written.
                    default:
                        continue;
                }

                // Reached only for an item code found in dsdm.
                OnMa_vt_Changed(cell, vt[0].Row);
            }

            e.Handled = true;
            base.OnPastingLine(e);

            // Amounts are recalculated after the base handling, on the record just filled.
            CalculateRecocordOnPasted(e, rec);
        }

        /// <summary>
        /// Decides per column whether a pasted value is written. dvt must match the item's base or
        /// secondary unit: with units "kg" and "box", "box" passes and "g" does not. Tax, quantity,
        /// price and discount fields need an empty ma_loai. ten_vt needs sua_ten_vt "1". Any other
        /// column passes.
        /// </summary>
        private bool CanPaste(DataRecord rec, string colname, object value)
        {
            DataRowView _rec;
            switch (colname)
            {
                case "dvt":
                    string dvt = value.ToString().Trim();
                    string dvt_goc = rec.Cells["dmvt_dvt"].Value.ToString().Trim();
                    string dvt_hai = rec.Cells["dmvt_dvt_hai"].Value.ToString().Trim();

                    if (dvt_goc == dvt) return true;
                    if (dvt_hai == dvt) return true;
                    return false;
                case "ma_thue_i":
                case "tk_thue_i":
                case "so_luong":
                case "gia_nt2":
                case "gia2":
                case "tl_ck":
                    string val = rec.Cells["ma_loai"].Value.ToString().Trim();
                    return val == "";
                case "ten_vt":
                    _rec = rec.DataItem as DataRowView;
                    string sua_ten_vt = _rec["sua_ten_vt"].ToString().Trim();
                    return sua_ten_vt == "1";
            }
            return true;
        }

        /// <summary>
        /// Always true, so it never blocks a cell.
        /// </summary>
        private bool AllowPaste(Cell cell)
        {
            return true;
        }

        /// <summary>
        /// Recomputes the line amounts after a paste. The line amount is rebuilt only when the
        /// pasted tien_nt2 is zero and quantity or price was among the pasted values.
        /// </summary>
        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            DataGridView grid = e.DataGrid as DataGridView;

            if (grid == null) return;

            bool recIsChange = false;

            {
                decimal soluong = Data.ToDec(rec.Cells["so_luong"].Value);
                decimal dongiankd = Data.ToDec(rec.Cells["gia_nt2"].Value);
                decimal ttien = soluong * dongiankd;
                decimal ttienquydoi = Data.ToDec(rec.Cells["tien2"].Value);
                decimal tigia = gbInv.txtTy_gia.nValue;

                decimal tienct2 = Data.ToDec(e.GetValue("tien_nt2"));

                // A nonzero pasted amount marks the header as having amounts entered by hand.
                if (tienct2 != 0)
                    StartUpTrans.DsTrans.Tables["IVoucher"].DefaultView[0]["sua_tien"] = 1;

                if (tienct2 == 0 && e.Values.Any(x => x.Field.Name == "so_luong" || x.Field.Name == "gia_nt2"))
                {
                    // Base currency rounds with M_ROUND, foreign currency with M_ROUND_NT.
                    // Example: quantity 3 at price 2.5 gives 7.5. At rate 20 that gives tien2 =
                    // 150, rounded with M_ROUND. When the product with the rate is zero, tien2
                    // copies ttien unrounded.
                    ttien = gbInv.txtMa_nt.Text.Equals(StartupBase.M_MA_NT0)
                        ? LorlaNor.SysFunc.Round(dongiankd * soluong, StartUpTrans.M_ROUND)
                        : LorlaNor.SysFunc.Round(dongiankd * soluong, StartUpTrans.M_ROUND_NT);
                    rec.Cells["tien_nt2"].Value = ttien;
                    rec.Cells["tien2"].Value = ttienquydoi = (ttien * tigia != 0)
                        ? LorlaNor.SysFunc.Round(ttien * tigia, StartUpTrans.M_ROUND)
                        : ttien;
                    recIsChange = true;
                }

                // Tax is recomputed when the amounts changed, or when a tax code or rate was
                // pasted.
                if (recIsChange || e.Values.Any(x => x.Field.Name == "ma_thue_i" || x.Field.Name == "thue_suati"))
                    UpdateTienThue(rec);
            }

        }
    }
}

/*
 * Controls pasting into the GoodsGrid and VatGrid detail grids and loads imported invoices into a
 * new voucher. CanPaste and AllowPaste decide, per column, whether a pasted value may land in a
 * cell. CalculateRecocordOnPasted sends a pasted record to a handler for its grid, which
 * recalculates tax totals or re-commits the pasted cells. OnImportInv and btnChonInv_Click start a
 * new voucher with V_Moi and fetch a DataSet through Imex. They then cancel, or hand the DataSet
 * to LoadImportFromXML, which fills the master row, replaces detail tables 1 and 2 of
 * StartUpTrans.DsTrans, and sets currency, rounding and exchange rate.
 */
using Infragistics.Windows.DataPresenter;
using SmVcLib4;
using SeldaVia;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using DalnoLio;
using LorlaNor;

namespace AccountsPayableVoucher
{
    /// <summary>
    /// Interaction logic for CollectionVoucherForm.xaml
    /// </summary>
    public partial class CollectionVoucherForm : FormTrans
    {

        /// <summary>
        /// The result depends on the column name and on which grid owns the record. Unlisted
        /// columns, and listed columns on a grid that no branch handles, reach the final return
        /// true.
        /// </summary>
        private bool CanPaste(DataRecord rec, string colname, object value)
        {
            switch (colname)
            {
                case "ten_kh_t":
                case "dia_chi_t":
                case "mst_t":
                    // On GoodsGrid these columns accept a paste only when loai_hd is not "0" and
                    // ma_kh_t is blank. For example, loai_hd "1" with ma_kh_t "" gives true, while
                    // a filled ma_kh_t gives false. On any other grid they always accept.
                    if (rec.DataPresenter == GoodsGrid)
                    {
                        string loai_hd = rec.Cells["loai_hd"].Value.ToString().Trim();
                        string ma_kh = rec.Cells["ma_kh_t"].Value.ToString().Trim();
                        return loai_hd != "0" && ma_kh == ""; //Với các hóa đơn khác loại =0 => Cho phép nhập value
                    }
                    else return true;

                // These columns never accept pasted values, on any grid.
                case "ma_so_thue":
                case "t_tt_nt":
                case "t_tt":
                case "tt_nt":
                case "tt":
                case "thue_suat":
                    return false; //Cấm đổ vào
                case "ngay_ct0":
                case "so_ct0":
                case "so_seri0":
                case "ma_thue_i":
                case "tk_thue_i":
                case "ghi_chu_t":
                case "kh_mau_hd":
                case "ma_ms":
                case "ma_kh_t":
                case "ten_vt_t":
                case "thue_nt":
                case "thue":
                    // GoodsGrid checks loai_hd and VatGrid checks the thue_ct flag. On any other
                    // grid the break falls through to return true.
                    if (rec.DataPresenter == GoodsGrid)
                    {
                        string loai_hd = rec.Cells["loai_hd"].Value.ToString().Trim();
                        return loai_hd != "0"; //Với các hóa đơn khác loại =0 => Cho phép nhập value
                    }
                    else if (rec.DataPresenter == VatGrid)
                    {
                        // The thue_ct flag is read from the bound DataRowView, not from a
                        // displayed cell.
                        DataRowView dr = rec.DataItem as DataRowView;
                        string status = dr["thue_ct"].ToString().Trim();
                        return status != "1";
                    }
                    break;
                case "dia_chi":
                case "ten_vt":
                case "ghi_chu":
                case "tk_thue_no":
                case "ma_thue":
                case "t_tien_nt":
                case "t_tien":
                case "t_thue_nt":
                case "t_thue":
                    // These columns are gated only on VatGrid, where a thue_ct of "1" blocks the
                    // paste.
                    if (rec.DataPresenter == VatGrid)
                    {
                        DataRowView dr = rec.DataItem as DataRowView;
                        string status = dr["thue_ct"].ToString().Trim();
                        return status != "1";
                    }
                    break;
                case "ten_kh":
                    if (rec.DataPresenter == VatGrid)
                    {
                        DataRowView dr = rec.DataItem as DataRowView;
                        string status = dr["thue_ct"].ToString().Trim();
                        // ten_kh on VatGrid needs both a blank ma_kh cell and a thue_ct other than
                        // "1".
                        string ma_kh = rec.Cells["ma_kh"].Value.ToString().Trim();
                        return ma_kh == "" && status != "1";
                    }
                    else return true;

            }
            return true;
        }

        /// <summary>
        /// The four tax amount columns accept a paste only while ChkSuaTien is checked. Every other
        /// column is allowed.
        /// </summary>
        private bool AllowPaste(Cell cell)
        {
            switch (cell.Field.Name)
            {
                case "thue":
                case "thue_nt":
                case "t_thue_nt":
                case "t_thue":
                    if (!ChkSuaTien.IsChecked.Value)
                    {
                        return false;
                    }

                    return true;
            }
            return true;
        }
        /// <summary>
        /// The grid is chosen by comparing its Name with nameof(GoodsGrid) and nameof(VatGrid), so
        /// the control names must match these fields. If e.DataGrid is not a DataGridView, nothing
        /// is recalculated.
        /// </summary>
        private void CalculateRecocordOnPasted(PasteLineArgs e, DataRecord rec)
        {
            DataGridView gr = e.DataGrid as DataGridView;
            if (gr == null) return;
            switch (gr.Name)
            {
                case nameof(GoodsGrid):
                    this.OnGrdCtPasted(e, rec);
                    break;
                case nameof(VatGrid):
                    this.OnGrdCtgtPasted(e, rec);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This is the VatGrid handler. It first recalculates tax and totals when ma_thue was
        /// pasted without any pasted tax amount, then re-commits any tax amount cells that were
        /// pasted.
        /// </summary>
        private void OnGrdCtgtPasted(PasteLineArgs e, DataRecord rec)
        {
            //Nếu có cột ma_thue được paste và không có cột t_tien => t_thue = t_tien * thuesuat
            if (e.Values.Any(x => x.Field.Name == "ma_thue" && !e.Values.Any(
                y => y.Field.Name == "t_thue_nt" || y.Field.Name == "t_thue")))
            {
                decimal t_tien_nt = Sys.Data.ToDec(rec.Cells["t_tien_nt"].Value);
                decimal t_tien = Sys.Data.ToDec(rec.Cells["t_tien"].Value);
                decimal thue_suat = Sys.Data.ToDec(rec.Cells["thue_suat"].Value);
                // In base currency, the base amounts copy the foreign ones. For example, t_tien_nt
                // 1000 at thue_suat 10 gives t_thue_nt 100 and t_tt_nt 1100, and t_thue and t_tt
                // take the same values.
                if (this.CurrencyCodeBox.Text == DalnoLio.StartupBase.M_MA_NT0)
                {
                    rec.Cells["t_thue_nt"].Value = SysFunc.Round((t_tien_nt * thue_suat / 100), StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_thue"].Value = rec.Cells["t_thue_nt"].Value;
                    rec.Cells["t_tt_nt"].Value = SysFunc.Round(t_tien_nt + Sys.Data.ToDec(rec.Cells["t_thue_nt"].Value), StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_tt"].Value = rec.Cells["t_tt_nt"].Value;
                }
                else
                {
                    // In a foreign currency, each side is computed from its own amount with its
                    // own rounding. For example, t_tien_nt 100 and t_tien 2350000 at rate 10 give
                    // t_thue_nt 10 and t_thue 235000.
                    rec.Cells["t_thue_nt"].Value = SysFunc.Round((t_tien_nt * thue_suat / 100), StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_thue"].Value = SysFunc.Round((t_tien * thue_suat / 100), StartUpTrans.M_ROUND);
                    rec.Cells["t_tt_nt"].Value = SysFunc.Round(t_tien_nt + Sys.Data.ToDec(rec.Cells["t_thue_nt"].Value), StartUpTrans.M_ROUND_NT);
                    rec.Cells["t_tt"].Value = SysFunc.Round(t_tien + Sys.Data.ToDec(rec.Cells["t_thue"].Value), StartUpTrans.M_ROUND);
                }
            }
            // For each tax column that was pasted, the cell's editor enters edit mode and then
            // ends it accepting the value. Cells with no CellValuePresenter are skipped.
            string[] listfield = new string[] {"t_thue_nt", "t_thue" };
            foreach (string col in listfield)
            {
                if (e.Values.Any(x => x.Field.Name == col))
                {
                    CellValuePresenter vp = CellValuePresenter.FromCell(rec.Cells[col]);
                    if (vp != null)
                    {
                        if (vp.Editor.StartEditMode()) vp.Editor.EndEditMode(true, false);
                    }
                }
            }
            
        }

        private void OnGrdCtPasted(PasteLineArgs e, DataRecord rec)
        {
            // A nonzero pasted tien sets sua_tien to 1 on the master row. A zero tien leaves the
            // flag as it was.
            decimal tien = Sys.Data.ToDec(e.GetValue("tien"));
            if (tien != 0)
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"] = 1;
            // Pasted amount and tax columns on GoodsGrid are committed through their editors in
            // the same way as in the VatGrid handler.
            string[] listfield = new string[] { "tien_nt", "tien" , "ma_thue_i", "thue_nt", "thue" };
            foreach (string col in listfield)
            {
                if (e.Values.Any(x => x.Field.Name == col))
                {
                    CellValuePresenter vp = CellValuePresenter.FromCell(rec.Cells[col]);
                    if (vp != null)
                    {
                        if (vp.Editor.StartEditMode()) vp.Editor.EndEditMode(true, false);
                    }
                }
            }
        }

        /// <summary>
        /// mnuHddv imports through Imex.ImportHddv, and mnuXml reuses the invoice button handler.
        /// Other menu names do nothing.
        /// </summary>
        protected override void OnImportInv(string name)
        {
            switch (name)
            {
                case "mnuHddv":
                    V_Moi();
                    DataRowView oRow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    string stt_rec = oRow["stt_rec"].ToString();
                    DataSet ds = Imex.ImportHddv(stt_rec, StartupBase.Ma_ct, StartUpTrans.DsTrans);
                    // A null result or an empty header table abandons the voucher that V_Moi just
                    // started.
                    if (ds == null || ds.Tables[0].Rows.Count == 0)
                        CancelEdit();
                    else
                        LoadImportFromXML(ds);
                    break;
                case "mnuXml":
                    btnChonInv_Click(null, null);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// This follows the same sequence as the mnuHddv case, but fetches the data through
        /// Imex.ImportInv.
        /// </summary>
        private void btnChonInv_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();
            DataRowView oRow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = oRow["stt_rec"].ToString();
            DataSet ds = Imex.ImportInv(stt_rec, StartupBase.Ma_ct, StartUpTrans.DsTrans);
            if (ds == null || ds.Tables[0].Rows.Count == 0)
                CancelEdit();
            else
                LoadImportFromXML(ds);
        }

        /// <summary>
        /// This needs the master row that V_Moi created at row 0 of table 0's default view, and it
        /// reads only the first row of the imported header table.
        /// </summary>
        private void LoadImportFromXML(DataSet ds)
        {
            comNhacviec.OnNew();
            IsImexInv = true;
            DataRowView oRow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = oRow["stt_rec"].ToString();
            DataRow dr = ds.Tables[0].Rows[0];
            oRow["ngay_ct"] = dr["ngay_ct"];
            // The ma_qs code is looked up with GetDMQS from the imported voucher date and the
            // current user.
            oRow["ma_qs"] = GetDMQS(Convert.ToDateTime(dr["ngay_ct"]), StartUpTrans.M_User_Id);
            oRow["ngay_lct"] = dr["ngay_lct"];
            oRow["so_ct"] = dr["so_ct"];
            oRow["doc_ids"] = dr["doc_ids"];
            oRow["doc_files"] = dr["doc_files"];
            // The imported sua_thue value becomes the voucher's sua_tien flag and also sets
            // IsCheckedSua_tien.
            oRow["sua_tien"] = dr["sua_thue"];
            IsCheckedSua_tien.Value = Sys.Data.ToInt(oRow["sua_tien"]) == 1;
            string ma_nt = dr["ma_nt"].ToString();
            // A blank imported currency falls back to the base currency.
            if (ma_nt == "") ma_nt = DalnoLio.StartupBase.M_MA_NT0;
            // The existing rows are copied into an array before deletion, because deleting rows
            // while enumerating the view would change the view.
            var dgvrs = from DataRowView x in StartUpTrans.DsTrans.Tables[1].DefaultView
                        select x;
            foreach (DataRowView delrow in dgvrs.ToArray())
                delrow.Delete();
            var dgrs = from DataRowView x in StartUpTrans.DsTrans.Tables[2].DefaultView
                       select x;
            foreach (DataRowView delrow in dgrs.ToArray())
                delrow.Delete();
            // With preserveChanges true and MissingSchemaAction.Ignore, imported columns that the
            // target table lacks are dropped.
            StartUpTrans.DsTrans.Tables[1].Merge(ds.Tables[1], true, MissingSchemaAction.Ignore);
            this.txtMa_qs.SearchInit();
            this.txtMa_qs_PreviewLostFocus(null, null);

            oRow["ma_nt"] = ma_nt;
            this.CurrencyCodeBox.Text = ma_nt;
            this.CurrencyCodeBox.SearchInit();
            this.Voucher_Ma_nt0.Text = ma_nt;
            // Voucher_Ma_nt0.Value is true only when the voucher currency is the base currency.
            this.Voucher_Ma_nt0.Value = ma_nt.Equals(StartupBase.M_MA_NT0);
            this.SetRound();
            this.SetStatusVisibleField();
            // The exchange rate is set only when the currency lookup returned a row. Base currency
            // forces 1 into both the box and the master row; otherwise the imported ty_gia goes
            // into the box only.
            if (this.CurrencyCodeBox.RowResult != null)
            {
                oRow["loai_tg"] = this.CurrencyCodeBox.RowResult["loai_tg"];
                if (ma_nt.Equals(StartupBase.M_MA_NT0.Trim()))
                {
                    this.txtTy_gia.Value = 1;
                    oRow["ty_gia"] = 1;
                }
                else
                {
                    this.txtTy_gia.Value = dr["ty_gia"];
                }
            }

            SetStatusVisibleField();
            // Table 2 is merged after currency and rounding are set, and CalculateTyGia(true) runs
            // after that merge.
            StartUpTrans.DsTrans.Tables[2].Merge(ds.Tables[2], true, MissingSchemaAction.Ignore);
            CalculateTyGia(true);
        }

        /// <summary>
        /// Unchecking has no effect outside edit mode; in edit mode it calls
        /// NotifyCollectionChanged with null arguments.
        /// </summary>
        private void ChkSuaTien_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!this.IsEditMode) return;
            this.NotifyCollectionChanged(null, null);
        }
    }
}

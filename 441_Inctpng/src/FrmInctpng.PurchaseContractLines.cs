/*
 * Brings lines chosen in two dialogs into the voucher's detail table (Tables[1]) and rebuilds its
 * tax table (Tables[2]), and also handles the receipt and issue panels, the issue header, edit
 * mode and discount switching. All methods share StartUpTrans.DsTrans, whose
 * Tables[0].DefaultView[0] is the voucher header row. LaySLHDM reads and writes all three tables,
 * then fills blank header controls from the first selected line. InitVcIssue runs when the issue
 * tab is opened and either copies header fields into their _px columns or numbers the issue,
 * depending on IsCopyPx; that same flag also decides in OnIsEditModeChanged whether the issue
 * panels are editable.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Inctpng.Components;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVcLib4;
using FrmInctpngHdm = POCTPNB.FrmPoctpnbHdm;
using FrmInctpng_hdm2 = POCTPNB.FrmPoctpnb_dhm2;
using FrmPbCk = POCTPNB.FrmPbCk;

namespace Inctpng
{
    /// <summary>
    /// Interaction logic for FrmInctpng.xaml
    /// </summary>
    public partial class FrmInctpng : SmVcLib4.FormTrans
    {
        /// <summary>
        /// Runs two modal dialogs: the first collects the filters passed to StartUp.GetDhm2, and
        /// the second shows the returned lines for picking. If either dialog is not confirmed,
        /// nothing is changed. Once confirmed, linked detail rows are updated or deleted, new lines
        /// are appended, blank header fields are filled, and the tax table is rebuilt.
        /// </summary>
        private void LaySLHDM()
        {
            try
            {
                FrmInctpngHdm frmDhm = new FrmInctpngHdm();
                var rs = frmDhm.ShowDialog();
                // The test `!(rs == true)` treats both false and null (dialog closed without a
                // result) as a cancel.
                if (!(rs == true))
                    return;

                FrmInctpng_hdm2 frmDhm2 = new FrmInctpng_hdm2();
                var dtSelect = StartUp.GetDhm2(frmDhm.txtMa_kh.Text.Trim(), frmDhm.txtNgay_ct1.Value, frmDhm.txtNgay_ct2.Value, frmDhm.txtma_hdm.Text.Trim());
                // Sorting and searching happen on a copy, so the live view of Tables[1] keeps its
                // own sort.
                var dt = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
                // FindRows needs the sort keys in this order; the key array below matches the
                // source's stt_rec and stt_rec0 against the detail row's stt_rec_hdm and
                // stt_rec0_hdm.
                dt.DefaultView.Sort = "stt_rec_hdm,stt_rec0_hdm";
                foreach (System.Data.DataRow dr in dtSelect.Rows)
                {
                    System.Data.DataRowView[] selRows = dt.DefaultView.FindRows(
                                        new object[] { dr["stt_rec"], dr["stt_rec0"] }
                                        );
                    if (!selRows.Any())
                        continue;
                    // Pre-ticks each source line already on the voucher and shows its current
                    // quantity, so the second dialog opens with the existing selection. If several
                    // detail rows link to one source line, only the first found supplies the
                    // quantity.
                    dr["sl_pn"] = selRows[0]["so_luong"];
                    dr["chon"] = true;
                }
                dt.Clear();
                dt = null;
                frmDhm2.GrdPx.DataSource = dtSelect.DefaultView;

                rs = frmDhm2.ShowDialog();
                if (!(rs == true))
                    return;

                //Xóa dòng chi tiết
                var drvParent = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                // The predicate returns true for rows to delete and has side effects on rows it
                // keeps. A blank ma_vt row is deleted. An unlinked row (empty stt_rec_hdm) is kept
                // untouched. A linked row that is no longer selected is deleted. A linked row that
                // is still selected is kept and repriced with its new quantity. ToArray runs all
                // of this before any Delete call.
                System.Data.DataRowView[] rowToDel = StartUpTrans.DsTrans.Tables[1].DefaultView
                    .Cast<System.Data.DataRowView>()
                    .Where(x =>
                    {
                        if (x["ma_vt"].ToString().Trim() == "")
                            return true;
                        var stt_rec_hdm = x["stt_rec_hdm"].ToString().Trim();
                        var stt_rec0_hdm = x["stt_rec0_hdm"].ToString().Trim();
                        if (stt_rec_hdm == "")
                            return false;

                        var dhValue = frmDhm2.SelectedRows.Where(
                                                                      a => stt_rec_hdm == a["stt_rec"].ToString().Trim()
                                                                      && stt_rec0_hdm == a["stt_rec0"].ToString().Trim()
                            )
                            .ToArray();
                        if (dhValue.Length == 0)
                            return true;

                        // Worked example: so_luong 10, gia0 5 and tl_ck 2 give tien0 50, ck 1 and
                        // tien_sau_ck 49. The discount itself is not rounded.
                        x["so_luong"] = dhValue[0]["sl_pn"];
                        decimal tien0_x = SysFunc.Round(Sys.Data.ToDec(x["so_luong"]) * Sys.Data.ToDec(x["gia0"]), StartUpTrans.M_ROUND);
                        decimal tien_nt0_x = SysFunc.Round(Sys.Data.ToDec(x["so_luong"]) * Sys.Data.ToDec(x["gia_nt0"]), StartUpTrans.M_ROUND_NT);
                        // When the voucher currency equals the base currency M_MA_NT0, the foreign
                        // amount is set to the base amount.
                        if (drvParent["ma_nt"].ToString().Equals(Sys.Option.M_MA_NT0))
                            tien_nt0_x = tien0_x;
                        decimal ck_x = tien0_x * Sys.Data.ToDec(x["tl_ck"]) / 100;
                        decimal ck_nt_x = tien_nt0_x * Sys.Data.ToDec(x["tl_ck"]) / 100;
                        x["tien0"] = tien0_x;
                        x["tien_nt0"] = tien_nt0_x;
                        x["ck"] = ck_x;
                        x["ck_nt"] = ck_nt_x;
                        x["tien_sau_ck"] = tien0_x - ck_x;
                        x["tien_sau_ck_nt"] = tien_nt0_x - ck_nt_x;
                        return false;
                    }).ToArray();

                foreach (var row in rowToDel)
                    row.Delete();
                // AcceptChanges removes the deleted rows from the table and marks every remaining
                // row of Tables[1] as Unchanged.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                // With no selection, every linked line has already been removed. The method
                // returns before touching the header or the tax table.
                if (frmDhm2.SelectedRows.Length == 0)
                    return;

                // Header fields are filled from the first selected line only when they are empty.
                // Setting the customer also triggers its lookup and lost-focus handling, so data
                // that depends on the customer is loaded too.
                if (this.GrdRcpt.txtMa_kh.Text.Trim() == "")
                {
                    this.GrdRcpt.txtMa_kh.Text = frmDhm2.SelectedRows[0]["ma_kh"].ToString().Trim();
                    GrdRcpt.txtMa_kh.SearchInit();
                    GrdRcpt.txtMa_kh.IsDataChanged = true;
                    GrdRcpt.txtMa_kh_PreviewLostFocus(null, null);
                }
                if (this.GrdRcpt.txtDia_chi.Text.Trim() == "")
                    this.GrdRcpt.txtDia_chi.Text = frmDhm2.SelectedRows[0]["dia_chi"].ToString().Trim();
                if (this.GrdRcpt.txtOng_ba.Text.Trim() == "")
                    this.GrdRcpt.txtOng_ba.Text = frmDhm2.SelectedRows[0]["ong_ba"].ToString().Trim();
                if (this.GrdRcpt.txtDien_giai.Text.Trim() == "")
                    this.GrdRcpt.txtDien_giai.Text = frmDhm2.SelectedRows[0]["dien_giai"].ToString().Trim();
                if (this.GrdRcpt.txtMa_nx.Text.Trim() == "")
                    this.GrdRcpt.txtMa_nx.Text = frmDhm2.SelectedRows[0]["ma_nx"].ToString().Trim();
                if (txtma_thckhd.Text.Trim() == "")
                    txtma_thckhd.Text = frmDhm2.SelectedRows[0]["ma_thck"].ToString().Trim();
                // A zero payment term counts as unset.
                if (txtHan_tthd.nValue == 0)
                    txtHan_tthd.Value = frmDhm2.SelectedRows[0]["han_tt"];

                string stt_rec = drvParent["stt_rec"].ToString();
                int i = 0;
                int stt_rec_0 = 0;
                // Finds the highest existing line number of this voucher, skipping deleted and
                // detached rows. Max on an empty sequence of strings returns null, which leaves
                // stt_rec_0 at 0. The comparison is by string, so it follows numeric order only
                // while the values share a width (for example "009" sorts before "010"). If the
                // maximum is "003", the next new line gets number 4, formatted with
                // M_FORMAT_STT_REC0.
                string max_stt_rec = StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                    .Where(b => b.RowState != DataRowState.Deleted && b.RowState != DataRowState.Detached
                                && b.Field<string>("stt_rec") == stt_rec)
                    .Max(x => x.Field<string>("stt_rec0"));
                if (max_stt_rec != null) int.TryParse(max_stt_rec.ToString(), out stt_rec_0);

                i = stt_rec_0;

                // Keeps only the selected lines not yet linked to a detail row of this voucher.
                // Lines repriced above are therefore not added a second time.
                System.Data.DataRowView[] rows = frmDhm2.SelectedRows.Where(
                    a =>
                    {
                        var stt_rec_dh = a["stt_rec"].ToString().Trim();
                        var stt_rec0_dh = a["stt_rec0"].ToString().Trim();

                        var selRows = StartUpTrans.DsTrans.Tables[1].DefaultView
                            .Cast<System.Data.DataRowView>()
                            .Any(b =>
                            {
                                if (b["stt_rec"].ToString().Trim() != stt_rec)
                                    return false;

                                var stt_rec_hdm = b["stt_rec_hdm"].ToString().Trim();
                                var stt_rec0_hdm = b["stt_rec0_hdm"].ToString().Trim();
                                return (stt_rec_hdm == stt_rec_dh && stt_rec0_hdm == stt_rec0_dh);
                            });
                        return !selRows;
                    }
                ).ToArray();

                // Becomes true if any newly added line has a nonzero discount rate.
                bool ck = false;
                if (rows.Length != 0)
                foreach (System.Data.DataRowView rowPn in rows)
                {
                    i += 1;
                    var row = StartUpTrans.DsTrans.Tables[1].NewRow();
                    row["stt_rec"] = stt_rec;
                    row["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, i);
                    row["ma_kho_i"] = rowPn["ma_kho"];
                    row["ma_vt"] = rowPn["ma_vt"];
                    row["lot_nbr"] = rowPn["lot_nbr"];
                    row["han_sd_lot"] = rowPn["han_sd_lot"];
                    row["ma_vv_i"] = rowPn["ma_vv_i"];
                    row["ma_hd_i"] = rowPn["ma_hd_i"];
                    row["ma_hdm_i"] = rowPn["ma_hdm_i"];
                    row["ma_td_i"] = rowPn["ma_td_i"];
                    row["ma_td2_i"] = rowPn["ma_td2_i"];
                    row["ma_td3_i"] = rowPn["ma_td3_i"];
                    row["so_luong"] = rowPn["sl_pn"];
                    row["dvt"] = rowPn["dvt"];
                    row["ten_vt"] = rowPn["ten_vt"];
                    row["ten_vt2"] = rowPn["ten_vt2"];
                    // The source keys are stored as stt_rec_hdm and stt_rec0_hdm; these are the
                    // link that the matching code above relies on.
                    row["stt_rec_hdm"] = rowPn["stt_rec"];
                    row["stt_rec0_hdm"] = rowPn["stt_rec0"];
                    row["so_hdm"] = rowPn["so_ct"].ToString().Trim();
                    row["loai_vt"] = rowPn["loai_vt"];
                    row["tk_vt"] = rowPn["tk_vt"];
                    row["vt_ton_kho"] = rowPn["vt_ton_kho"];
                    row["chi_co_kho_nay"] = rowPn["chi_co_kho_nay"];
                    row["dmvt_dvt"] = rowPn["dmvt_dvt"];
                    row["dmvt_dvt_hai"] = rowPn["dmvt_dvt_hai"];

                    row["tl_ck"] = rowPn["tl_ck"];
                    row["gia_nt0"] = rowPn["gia_nt"];
                    row["gia0"] = rowPn["gia"];
                    // This first sets tien_sau_ck_nt (and on the next line tien_sau_ck) to the
                    // amount before discount; both are overwritten further down with the amounts
                    // after discount.
                    row["tien_nt0"] = row["tien_sau_ck_nt"] = SysFunc.Round(Sys.Data.ToDec(row["so_luong"]) * Sys.Data.ToDec(row["gia_nt0"]), StartUpTrans.M_ROUND_NT);
                    row["tien0"] = row["tien_sau_ck"] = SysFunc.Round(Sys.Data.ToDec(row["so_luong"]) * Sys.Data.ToDec(row["gia0"]), StartUpTrans.M_ROUND);

                    // Worked example: sl 4, gia 25 and tl_ck 10 give tien0 100, ck 10 and
                    // tien_sau_ck 90.
                    decimal tienck = Sys.Data.ToDec(row["tien0"]) * Sys.Data.ToDec(row["tl_ck"]) / 100;
                    decimal tienck_nt = Sys.Data.ToDec(row["tien_nt0"]) * Sys.Data.ToDec(row["tl_ck"]) / 100;
                    decimal tien = Sys.Data.ToDec(row["tien0"]) - tienck;
                    decimal tien_nt = Sys.Data.ToDec(row["tien_nt0"]) - tienck_nt;
                    row["ck"] = tienck;
                    row["tien_sau_ck"] = tien;
                    row["ck_nt"] = tienck_nt;
                    row["tien_sau_ck_nt"] = tien_nt;

                    decimal tlck = Sys.Data.ToDec(row["tl_ck"]);
                    if (tlck != 0)
                        ck = true;

                    // For the base currency, the base price and amounts replace the foreign values
                    // computed above.
                    if (drvParent["ma_nt"].ToString().Equals(Sys.Option.M_MA_NT0))
                    {
                        row["gia_nt0"] = row["gia0"];
                        row["tien_nt0"] = row["tien0"];
                        row["tien_sau_ck_nt"] = row["tien_sau_ck"];
                        row["ck_nt"] = row["ck"];
                    }
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(row);
                }

                // This can only switch the discount checkbox on, never off, and it copies the new
                // state into IsCheckedCo_ck.
                if (ck && !ChkCo_ck.IsChecked.Value)
                {
                    ChkCo_ck.IsChecked = true;
                    IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
                }
                //Xóa dòng thuế HD
                System.Data.DataRowView[] rowToDelHd = StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<System.Data.DataRowView>().ToArray();
                foreach (var row in rowToDelHd)
                    row.Delete();
                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                System.Data.DataRowView[] rowsHd = frmDhm2.SelectedRows.Where(a => a["ma_thue"].ToString().Trim() != "").ToArray();
                if (rowsHd.Length != 0)
                {
                    i = 0;
                    // group by
                    var grouprows = rowsHd.GroupBy(x => x["ma_thue"].ToString().Trim()).Select(g => new
                    {
                        ma_thue = g.Key,
                        thue_suat = Sys.Data.ToDec(g.First()["thue_suat"]),
                        tk_thue_no = g.First()["tk_thue_no"].ToString(),
                        ma_kh = g.First()["ma_kh"].ToString(),
                        ten_kh = g.First()["ten_kh"].ToString(),
                        dia_chi = g.First()["dia_chi"].ToString(),
                        ma_so_thue = g.First()["ma_so_thue"].ToString(),
                        ma_nx = g.First()["ma_nx"].ToString(),
                        ma_thck = g.First()["ma_thck"].ToString(),
                        han_tt = g.First()["han_tt"],
                        so_luong = g.Sum(s => Sys.Data.ToDec(s["sl_pn"])),
                        t_tien_nt = g.Sum(s => Sys.Data.ToDec(s["sl_pn"]) * Sys.Data.ToDec(s["gia_nt"])),
                        t_tien = g.Sum(s => Sys.Data.ToDec(s["sl_pn"]) * Sys.Data.ToDec(s["gia"])),
                        t_thue_nt = g.Sum(s => Sys.Data.ToDec(s["sl_pn"]) * Sys.Data.ToDec(s["gia_nt"]) * Sys.Data.ToDec(s["thue_suat"]) / 100),
                        t_thue = g.Sum(s => Sys.Data.ToDec(s["sl_pn"]) * Sys.Data.ToDec(s["gia"]) * Sys.Data.ToDec(s["thue_suat"]) / 100),
                    }).ToArray();

                    foreach (var group in grouprows)
                    {
                        i += 1;
                        var row = StartUpTrans.DsTrans.Tables[2].NewRow();
                        row["stt_rec"] = stt_rec;
                        row["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, i);

                        row["tk_du"] = group.ma_nx;
                        row["ma_ct"] = StartupBase.Ma_ct;
                        row["ma_ms"] = StartUp.M_MA_MS;
                        row["ngay_ct"] = gbRcpt.txtNgay_ct.Value;
                        row["ngay_ct0"] = gbRcpt.txtNgay_ct.Value;
                        row["so_luong"] = group.so_luong;
                        // A group whose total quantity is zero gets a zero price, which avoids
                        // dividing by zero.
                        if (group.so_luong == 0)
                        {
                            row["gia_nt"] = 0;
                            row["gia"] = 0;
                        }
                        else
                        {
                            row["gia_nt"] = SysFunc.Round(group.t_tien_nt / group.so_luong, StartUpTrans.M_ROUND_NT);
                            row["gia"] = SysFunc.Round(group.t_tien / group.so_luong, StartUpTrans.M_ROUND);
                        }
                        row["t_tien_nt"] = group.t_tien_nt;
                        row["t_tien"] = group.t_tien;
                        row["ma_kh"] = group.ma_kh;
                        row["ten_kh"] = group.ten_kh;
                        row["dia_chi"] = group.dia_chi;
                        row["ma_so_thue"] = group.ma_so_thue;
                        row["ma_thue"] = group.ma_thue;
                        row["tk_thue_no"] = group.tk_thue_no;
                        row["thue_suat"] = group.thue_suat;
                        row["t_thue_nt"] = group.t_thue_nt;
                        row["t_thue"] = group.t_thue;
                        row["t_tt_nt"] = group.t_tien_nt + group.t_thue_nt;
                        row["t_tt"] = group.t_tien + group.t_thue;
                        row["ma_thck"] = group.ma_thck;
                        row["han_tt"] = group.han_tt;
                        if (drvParent["ma_nt"].ToString().Equals(Sys.Option.M_MA_NT0))
                        {
                            row["t_tien_nt"] = row["t_tien"];
                            row["t_thue_nt"] = row["t_thue"];
                            row["t_tt_nt"] = row["t_tt"];
                        }
                        StartUpTrans.DsTrans.Tables[2].Rows.Add(row);
                    }

                    // With a single tax code, the single-tax header fields are filled from the
                    // first taxed line and the multi-tax checkbox is cleared. With several codes,
                    // the multi-tax checkbox is set instead.
                    if (grouprows.Length == 1)
                    {
                        System.Data.DataRowView row = rowsHd[0];
                        ChkSuanhieu_hdthue.IsChecked = false;
                        txtMa_thuehd.Text = row["ma_thue"].ToString();
                        txtThue_suathd.Value = row["thue_suat"];
                        txtTk_thue_cohd.Text = row["ma_nx"].ToString().Trim();
                        txtTk_thue_nohd.Text = row["tk_thue_no"].ToString().Trim();
                    }
                    else
                        ChkSuanhieu_hdthue.IsChecked = true;
                }
                // Background priority delays the focus change and the UpdateTonKho call until the
                // dispatcher has handled work of higher priority, such as binding and layout.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnChonHDB.Focus();
                    UpdateTonKho();
                }), DispatcherPriority.Background);

            }
            catch (Exception ex)
            {
                // Errors are logged, and any table changes made before the exception are kept.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Copies the header currency code, and a flag saying whether it is the base currency, into
        /// Voucher_Ma_nt0 and into each panel's copy of it when that panel exists.
        /// </summary>
        internal void UpdateMa_nt0()
        {
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(Sys.Option.M_MA_NT0);
            if (this.gbRcpt != null && this.gbRcpt.Voucher_Ma_nt0 != null)
            {
                this.gbRcpt.Voucher_Ma_nt0.Text = this.Voucher_Ma_nt0.Text;
                this.gbRcpt.Voucher_Ma_nt0.Value = this.Voucher_Ma_nt0.Value;
            }
            if (this.gbPx != null && this.gbPx.Voucher_Ma_nt0 != null)
            {
                this.gbPx.Voucher_Ma_nt0.Text = this.Voucher_Ma_nt0.Text;
                this.gbPx.Voucher_Ma_nt0.Value = this.Voucher_Ma_nt0.Value;
            }
        }
        #region [Vat Custom]
        /// <summary>
        /// Selecting the issue tab runs InitVcIssue and shows the issue panel in place of the
        /// receipt panel. Any other tab shows the receipt panel, once both panels exist. Focus is
        /// moved only in edit mode, and the move is queued on the dispatcher.
        /// </summary>
        private void tabcontrlMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Kiem tra xem tab dang duoc chon co phai phieu xuat khong
            if (tabctrlMain.SelectedItem == tabIssue)
            {
                // Hien thi tab phieu xuat
                this.InitVcIssue();
                gbRcpt.Visibility = Visibility.Collapsed;
                gbPx.Visibility = Visibility.Visible;

                //tab phieu xuat dc mo thi focus tai textbox txtFocus trong Grdpx (phieu xuat)
                if (IsInEditMode == null || !IsInEditMode.Value)
                    return;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Grdpx.txtFocus.Focus();
                }), DispatcherPriority.Background);
                return;
            }
            if (gbRcpt == null || gbPx == null)
                return;
            // Hien thi tab Phieu nhap
            gbRcpt.Visibility = Visibility.Visible;
            gbPx.Visibility = Visibility.Collapsed;
            if (IsInEditMode == null || !IsInEditMode.Value)
                return;
            // tab phieu nhap duoc mo thi focus tai o ma khach trong GrdRcpt (phieu nhap)
            Dispatcher.BeginInvoke(new Action(() =>
            {
                GrdRcpt.txtMa_kh.SetFocus();
            }), DispatcherPriority.Background);
        }

        #endregion
        /// <summary>
        /// Does nothing unless the current action is Add, Edit or View. Otherwise it fills the
        /// issue header by copying or by numbering, as chosen by IsCopyPx.
        /// </summary>
        internal void InitVcIssue()
        {
            var row = SmVcLib4.StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            var tag = currActionTask;
            if (tag != ActionTask.Add
                && tag != ActionTask.Edit
                && tag != ActionTask.View)
                return;
            if (IsCopyPx)
                CopyPxFromPn();
            else
                UpdatePxFromPn();
        }
        /// <summary>
        /// Reads option M_PNG_NHAP_TT_PX once and caches it in _nhap_tt_px, treating an empty
        /// option as "1". The value "1" yields false; any other value yields true.
        /// </summary>
        internal bool IsCopyPx
        {
            get
            {
                if (_nhap_tt_px != "")
                    return _nhap_tt_px != "1";

                _nhap_tt_px = Sys.Option["M_PNG_NHAP_TT_PX"].ToString().Trim();
                if (_nhap_tt_px == "")
                    _nhap_tt_px = "1";
                return _nhap_tt_px != "1";
            }
        }
        /// <summary>
        /// Overwrites the issue header fields (customer, address, contact, description, tax code,
        /// book and voucher number) with the receipt's trimmed values.
        /// </summary>
        private void CopyPxFromPn()
        {
            var row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            row["ma_kh_px"] = row["ma_kh"].ToString().Trim();
            row["ten_kh_px"] = row["ten_kh"].ToString().Trim();
            row["ten_kh_px2"] = row["ten_kh2"].ToString().Trim();
            row["dia_chi_px"] = row["dia_chi"].ToString().Trim();
            row["ong_ba_px"] = row["ong_ba"].ToString().Trim();
            row["dien_giai_px"] = row["dien_giai"].ToString().Trim();
            row["ma_so_thue_px"] = row["ma_so_thue"].ToString().Trim();
            row["ma_qs_px"] = row["ma_qs"].ToString().Trim();
            row["so_ct_px"] = row["so_ct"].ToString().Trim();
        }
        /// <summary>
        /// Makes sure ma_qs_px holds a book: when it is empty, or when the lookup rejects it, a
        /// book is fetched with GetDMQS for "PXG", the voucher date and the current user. Without a
        /// book the issue number is cleared. With a book, a new number is generated only when the
        /// field is blank, so an existing number is kept.
        /// </summary>
        private void UpdatePxFromPn()
        {
            var row = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string ma_qs_px = row["ma_qs_px"].ToString().Trim();
            if (ma_qs_px == "")
            {
                row["ma_qs_px"] = GetDMQS(StartupBase.SysObj, "PXG", Convert.ToDateTime(row["ngay_ct"]), Sys.User.M_User_Id);
            }
            else
            {
                gbPx.txtMa_qs_px.Text = ma_qs_px;
                gbPx.txtMa_qs_px.SearchInit();
                if (gbPx.txtMa_qs_px.RowResult == null || !gbPx.txtMa_qs_px.CheckLostFocus())
                {
                    row["ma_qs_px"] = GetDMQS(StartupBase.SysObj, "PXG", Convert.ToDateTime(row["ngay_ct"]), Sys.User.M_User_Id);
                }
            }
            if (row["ma_qs_px"].ToString().Trim() == "")
                row["so_ct_px"] = "";
            else
            {
                if (row["so_ct_px"].ToString().Trim() == "")
                    row["so_ct_px"] = GetNewSoct(StartupBase.SysObj, row["ma_qs_px"].ToString());
            }
        }
        /// <summary>
        /// The receipt panels follow edit mode directly. The issue panels become editable only when
        /// IsCopyPx is false, because in copy mode CopyPxFromPn overwrites their fields.
        /// </summary>
        protected override void OnIsEditModeChanged()
        {
            base.OnIsEditModeChanged();
            GrdRcpt.IsInEditMode.Value = IsInEditMode.Value;
            Grdpx.IsInEditMode.Value = IsInEditMode.Value && !IsCopyPx;
            this.gbRcpt.IsInEditMode.Value = IsInEditMode.Value;
            this.gbPx.IsInEditMode.Value = IsInEditMode.Value && !IsCopyPx;
        }
        /// <summary>
        /// Enter on gbPx.txtFocus_px is not treated as passing on to the next control; every other
        /// sender gets the base behaviour.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            // Bỏ qua các ô
            if (sender == gbPx.txtFocus_px)
                return false;
            return base.IsEnterToPassObject(sender);
        }
        /// <summary>
        /// Works only in edit mode; when the FrmPbCk dialog is confirmed, totals are recalculated
        /// with UpdateTotalCk.
        /// </summary>
        private void btnPbck_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
                return;
            FrmPbCk frm = new FrmPbCk();
            var rs = frm.ShowDialog();
            if (!(rs == true))
                return;
            UpdateTotalCk();
        }

        /// <summary>
        /// Only mirrors the checkbox state; the existing line discounts stay as they are.
        /// </summary>
        private void ChkCo_ck_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
        }
        /// <summary>
        /// Besides mirroring the state, unchecking clears every line discount through UpdateAllck.
        /// </summary>
        private void ChkCo_ck_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            UpdateAllck();
        }
        /// <summary>
        /// Acts only in edit mode with the discount flag off. It sets the rate and both discount
        /// amounts to zero on each row of the detail view, resets the after-discount amounts to the
        /// amounts before discount, then calls UpdateTotalCk.
        /// </summary>
        private void UpdateAllck()
        {
            if (!IsInEditMode.Value)
                return;
            if (!IsCheckedCo_ck.Value)
            {
                foreach (System.Data.DataRowView drv in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    drv["tl_ck"] = 0;
                    drv["ck_nt"] = 0;
                    drv["ck"] = 0;
                    drv["tien_sau_ck_nt"] = drv["tien_nt0"];
                    drv["tien_sau_ck"] = drv["tien0"];
                }
                UpdateTotalCk();
            }
        }
    }
}

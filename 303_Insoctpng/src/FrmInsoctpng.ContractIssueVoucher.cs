/*
 * Links lines from a separate source document to the voucher and keeps the issue side of the
 * voucher in step with the receipt side, all through StartUpTrans.DsTrans: table 0's first view
 * row is the master, table 1 holds detail lines and table 2 holds tax rows. LaySLHDM runs two
 * dialogs: the first takes filter values and the second lists candidate lines, with lines already
 * on the voucher pre-ticked at their current quantity. On confirmation it prunes and updates the
 * existing detail rows, appends the new ones, rebuilds every tax row and fills header fields that
 * are still blank. Switching to the issue tab during Add, AddNew or Copy either copies the _px
 * master fields from the receipt fields or assigns them their own series and number, as chosen by
 * the cached IsCopyPx option. Unticking the discount box zeroes line discounts and re-sums the
 * master totals, and the attach button appends document ids and file names to the master row.
 */
using SmDefine;
using SmVoucherLib;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Insoctpng.Components;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using Smdmdoc;
namespace Insoctpng
{
    public partial class FrmInsoctpng : FormTrans
    {
        /// <summary>
        /// Nothing on the voucher changes unless both dialogs are confirmed, because ShowDialog
        /// returning false or null ends the method early.
        /// </summary>
        private void LaySLHDM()
        {
            try
            {
                FrmInsoctpngHdm _frmHdm = new FrmInsoctpngHdm();
                if (_frmHdm.ShowDialog() != true)
                    return;


                FrmInsoctpng_hdm2 _frmDhm2 = new FrmInsoctpng_hdm2();
                // The customer code, the two dates and the code typed in the first dialog are
                // passed to StartUp.GetDhm2, whose table becomes the grid source of the second
                // dialog.
                DataTable tbDataSource = StartUp.GetDhm2(_frmHdm.txtMa_kh.Text.Trim(), _frmHdm.txtNgay_ct1.Value, _frmHdm.txtNgay_ct2.Value, _frmHdm.txtma_hdm.Text.Trim());
                
                // The copy is sorted on the two link columns so that FindRows can search it by
                // key, and the key array passed to FindRows must list values in the same order as
                // the sort.
                DataTable tbSource= StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
                tbSource.DefaultView.Sort = "stt_rec_hdm,stt_rec0_hdm";
                foreach (DataRow row in tbDataSource.Rows)
                {
                    // The candidate's own stt_rec and stt_rec0 are looked up against the voucher's
                    // stt_rec_hdm and stt_rec0_hdm, so a hit means this source line is already on
                    // the voucher.
                    DataRowView[] dataRowViews = tbSource.DefaultView.FindRows(new object[] { row["stt_rec"], row["stt_rec0"] });

                    if (!dataRowViews.Any())
                        continue;

                    // Only the first match is used: the line opens ticked and shows the quantity
                    // already on the voucher. For example, a voucher line of 4 units pre-fills
                    // sl_pn with 4.
                    row["sl_pn"] = dataRowViews[0]["so_luong"];
                    row["chon"] = true;
                }
                // The sorted copy is needed only for this lookup and is emptied once the pre-fill
                // is done.
                tbSource.Clear();
                tbSource = null;
                _frmDhm2.GrdPx.DataSource = tbDataSource.DefaultView;
                if (_frmDhm2.ShowDialog() != true)
                    return;
                DataRowView _drvMaster;

                // This assumes the master view holds at least one row; index 0 is the voucher
                // being edited.
                _drvMaster = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                // A detail row is deleted if its ma_vt is blank, or if it is linked to a source
                // line (stt_rec_hdm not blank) that is no longer ticked. Unlinked rows that have a
                // ma_vt are kept. A linked row that is still ticked is kept, and inside the filter
                // it takes the quantity now entered in sl_pn. ToArray runs the filter in full
                // before any Delete, so the view is not changed while it is being enumerated.
                foreach (DataRowView row in StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Where(x =>
                    {
                        if (x["ma_vt"].ToString().Trim() == "")
                            return true;
                        string stt_rec_hdm = x["stt_rec_hdm"].ToString().Trim();
                        string stt_rec0_hdm = x["stt_rec0_hdm"].ToString().Trim();
                        if (stt_rec_hdm == "")
                            return false;
                        DataRowView[] found = _frmDhm2.SelectedRows.Where(
                            a => a["stt_rec"].ToString().Trim() == stt_rec_hdm && a["stt_rec0"].ToString().Trim() == stt_rec0_hdm).ToArray();
                        if (found.Length == 0)
                            return true;
                        x["so_luong"] = found[0]["sl_pn"];
                        return false;
                    })
                    .ToArray())
                    row.Delete();
                // Committing here removes the deleted rows from the table instead of leaving them
                // in the Deleted state, and it also commits the new so_luong values.
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                // If nothing was ticked, the linked rows have already been removed and committed,
                // but the header and tax rows are left as they were.
                if (_frmDhm2.SelectedRows.Length == 0)
                    return;

                //fils khách hàng
                if(GrdRcpt.txtMa_kh.Text.Trim()=="")
                {
                    // Setting the text alone does not run the customer lookup, so the field is
                    // re-initialised, flagged as changed and given its lost-focus handler
                    // directly.
                    GrdRcpt.txtMa_kh.Text = _frmDhm2.SelectedRows[0]["ma_kh"].ToString().Trim();
                    GrdRcpt.txtMa_kh.SearchInit();
                    GrdRcpt.txtMa_kh.IsDataChanged = true;
                    GrdRcpt.txtMa_kh_PreviewLostFocus(null, null);
                }
                // Each of these header fields takes its value from the first ticked line only when
                // it is still blank, so values the user has typed are never overwritten.
                if (GrdRcpt.txtDia_chi.Text.Trim()=="")
                   GrdRcpt.txtDia_chi.Text= _frmDhm2.SelectedRows[0]["dia_chi"].ToString().Trim();

                if (GrdRcpt.txtOng_ba.Text.Trim() == "")
                    GrdRcpt.txtOng_ba.Text = _frmDhm2.SelectedRows[0]["ong_ba"].ToString().Trim();

                if (GrdRcpt.txtDien_giai.Text.Trim() == "")
                    GrdRcpt.txtDien_giai.Text = _frmDhm2.SelectedRows[0]["dien_giai"].ToString().Trim();

                if (GrdRcpt.txtMa_nx.Text.Trim()=="")
                    GrdRcpt.txtMa_nx.Text = _frmDhm2.SelectedRows[0]["ma_nx"].ToString().Trim();


                if(txtma_thckhd.Text.Trim()=="")
                    txtma_thckhd.Text= _frmDhm2.SelectedRows[0]["ma_thck"].ToString().Trim();

                // The payment term counts as unset when its numeric value is 0.
                if (txtHan_tthd.nValue==0)
                    txtHan_tthd.Value = _frmDhm2.SelectedRows[0]["han_tt"];

                // tạo chứng từ 


                string stt_rec = _drvMaster["stt_rec"].ToString();
                // tìm dòng max
                int nError = 0, iSobkmax = 0;
                // Deleted and detached rows are skipped, and the highest existing stt_rec0 of this
                // voucher is found. The values are compared as strings, not numbers, and an empty
                // sequence gives null.
                var max = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.RowState != DataRowState.Deleted && b.RowState != DataRowState.Detached
                        && b.Field<string>("stt_rec") == stt_rec).Max(x => x.Field<string>("stt_rec0"));
                // If the maximum is missing or not numeric, the counter stays at 0. For example, a
                // maximum of "003" parses to 3, so the next new line is numbered from 4.
                if (max != null)
                    int.TryParse(max.ToString(), out iSobkmax);

                // nError is used here only as the running line counter for the new detail rows.
                nError = iSobkmax;
                // Ticked lines that already have a detail row on this voucher were updated in
                // place by the pruning step, so only the lines without one are added. This
                // prevents duplicates.
                DataRowView[] newRows = _frmDhm2.SelectedRows.Where(a=> !StartUpTrans.DsTrans.Tables[1].DefaultView.Cast<DataRowView>().Any(
                    b=>b["stt_rec"].ToString().Trim() == stt_rec && b["stt_rec_hdm"].ToString().Trim() == a["stt_rec"].ToString().Trim() && b["stt_rec0_hdm"].ToString().Trim() == a["stt_rec0"].ToString().Trim())
                    ).ToArray();
                // When every chosen line is already on the voucher, no rows are added, but the tax
                // rows and the tax fields are still rebuilt from the chosen lines.
                foreach (DataRowView row in newRows)
                {
                    nError = nError + 1;

                    DataRow _row = StartUpTrans.DsTrans.Tables[1].NewRow();
                    _row["stt_rec"] = stt_rec;
                    // The line number is the counter formatted with the shared stt_rec0 format.
                    _row["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, nError);
                    _row["ma_kho_i"] = row["ma_kho"];
                    _row["ma_vt"] = row["ma_vt"];
                    _row["lot_nbr"] = row["lot_nbr"];
                    _row["han_sd_lot"] = row["han_sd_lot"];
                    _row["ma_vv_i"] = row["ma_vv_i"];
                    _row["ma_hd_i"] = row["ma_hd_i"];
                    _row["ma_hdm_i"] = row["ma_hdm_i"];
                    _row["ma_td_i"] = row["ma_td_i"];
                    _row["ma_td2_i"] = row["ma_td2_i"];
                    _row["ma_td3_i"] = row["ma_td3_i"];
                    _row["so_luong"] = row["sl_pn"];
                    _row["dvt"] = row["dvt"];
                    _row["ten_vt"] = row["ten_vt"];
                    _row["ten_vt2"] = row["ten_vt2"];
                    _row["stt_rec_hdm"] = row["stt_rec"];
                    _row["stt_rec0_hdm"] = row["stt_rec0"];
                    _row["so_hdm"] = row["so_ct"].ToString().Trim();
                    _row["loai_vt"] = row["loai_vt"];
                    _row["tk_vt"] = row["tk_vt"];
                    _row["vt_ton_kho"] = row["vt_ton_kho"];
                    _row["chi_co_kho_nay"] = row["chi_co_kho_nay"];
                    _row["dmvt_dvt"] = row["dmvt_dvt"];
                    _row["dmvt_dvt_hai"] = row["dmvt_dvt_hai"];
                    _row["gia_nt0"] = row["gia_nt"];
                    _row["gia0"] = row["gia"];
                    // Both amounts are quantity × price rounded to the currency's decimals; for
                    // example, 3 × 12.5 gives 37.5 before rounding to M_ROUND_NT or M_ROUND.
                    _row["tien_nt0"] = _row["tien_sau_ck_nt"] = SysFunc.Round(JalroTra.Sys.Data.ToDec(_row["so_luong"]) * JalroTra.Sys.Data.ToDec(_row["gia_nt0"]), StartUpTrans.M_ROUND_NT);
                    _row["tien0"] = _row["tien_sau_ck"] = SysFunc.Round(JalroTra.Sys.Data.ToDec(_row["so_luong"]) * JalroTra.Sys.Data.ToDec(_row["gia0"]), StartUpTrans.M_ROUND);
                    _row["ck"] = row["ck"];
                    _row["ck_nt"] = row["ck_nt"];
                    _row["tl_ck"] = row["tl_ck"];
                    _row["tien_sau_ck"] = row["tien_sau_ck"];
                    _row["tien_sau_ck_nt"] = row["tien_sau_ck_nt"];
                    // When the voucher is in the base currency M_MA_NT0, every foreign-currency
                    // column is copied from its base column, so the two sets hold the same
                    // figures.
                    if (_drvMaster["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0))
                    {
                        _row["gia_nt0"] = _row["gia0"];
                        _row["tien_nt0"] = _row["tien0"];
                        _row["tien_sau_ck_nt"] = _row["tien_sau_ck"];
                        _row["ck_nt"] = _row["ck"];
                        _row["tien_sau_ck_nt"] = row["tien_sau_ck"];
                    }
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(_row);
                }
                // Every tax row in view is deleted and committed before the rebuild, so tax rows
                // entered earlier do not survive this method.
                foreach (DataRowView row in StartUpTrans.DsTrans.Tables[2].DefaultView.Cast<DataRowView>().ToArray())
                    row.Delete();
                StartUpTrans.DsTrans.Tables[2].AcceptChanges();
                //Tạo bảng thuế
                DataRowView[] taxRows = _frmDhm2.SelectedRows.Where(a => a["ma_thue"].ToString().Trim() != "").ToArray();
                if (taxRows.Length!=0)
                {
                    // The counter restarts so tax rows are numbered from 1, separately from the
                    // detail lines.
                    nError = 0;
                    // Lines are grouped by trimmed tax code. Descriptive fields come from the
                    // group's first line, while quantities, amounts and taxes are summed. For
                    // example, 2 units at 10 plus 3 units at 20 give so_luong 5 and t_tien 80.
                    var rdata=taxRows.GroupBy(x => x["ma_thue"].ToString().Trim()).Select(g=> new
                        {
                        ma_thue = g.Key,
                        thue_suat = JalroTra.Sys.Data.ToDec(g.First()["thue_suat"]),
                        tk_thue_no = g.First()["tk_thue_no"].ToString(),
                        ma_kh = g.First()["ma_kh"].ToString(),
                        ten_kh = g.First()["ten_kh"].ToString(),
                        dia_chi = g.First()["dia_chi"].ToString(),
                        ma_so_thue = g.First()["ma_so_thue"].ToString(),
                        ma_nx = g.First()["ma_nx"].ToString(),
                        ma_thck = g.First()["ma_thck"].ToString(),
                        han_tt = g.First()["han_tt"],
                        so_luong = g.Sum(s => JalroTra.Sys.Data.ToDec(s["sl_pn"])),
                        t_tien_nt = g.Sum(s => JalroTra.Sys.Data.ToDec(s["sl_pn"])* JalroTra.Sys.Data.ToDec(s["gia_nt"])),
                        t_tien = g.Sum(s => JalroTra.Sys.Data.ToDec(s["sl_pn"])* JalroTra.Sys.Data.ToDec(s["gia"])),
                        t_thue_nt  = g.Sum(s => JalroTra.Sys.Data.ToDec(s["thue_nt"])),
                        t_thue = g.Sum(s => JalroTra.Sys.Data.ToDec(s["thue"]))
                    }).ToArray();
                    foreach (var item in rdata)
                    {
                        nError = nError + 1;

                        DataRow _row = StartUpTrans.DsTrans.Tables[2].NewRow();
                        _row["stt_rec"] = stt_rec;
                        _row["stt_rec0"] = string.Format(JalroTra.Sys.Var.M_FORMAT_STT_REC0, nError);
                        _row["tk_du"] = item.ma_nx;
                        _row["ma_ct"] = StartUpTrans.Ma_ct;
                        _row["ma_ms"] = StartUp.M_MA_MS;
                        _row["ngay_ct"] = gbRcpt.txtNgay_ct.Value;
                        _row["ngay_ct0"] = gbRcpt.txtNgay_ct.Value;
                        _row["so_luong"]=item.so_luong;
                        // A zero total quantity would divide by zero, so the average price is set
                        // to 0 instead.
                        if (item.so_luong== 0)
                        {
                            _row["gia_nt"] = 0;
                            _row["gia"] = 0;
                        }
                        else
                        {
                            // The unit price is the group's amount divided by its quantity; in the
                            // example above, 80 / 5 = 16, rounded.
                            _row["gia_nt"] = SysFunc.Round(item.t_tien_nt/ item.so_luong, StartUpTrans.M_ROUND_NT);
                            _row["gia"] = SysFunc.Round(item.t_tien/ item.so_luong, StartUpTrans.M_ROUND);
                        }
                        _row["t_tien_nt"] = item.t_tien_nt;
                        _row["t_tien"]=item.t_tien;
                        _row["ma_kh"]= item.ma_kh;
                        _row["ten_kh"]= item.ten_kh;
                        _row["dia_chi"]= item.dia_chi;
                        _row["ma_so_thue"]= item.ma_so_thue;

                        _row["ma_thue"]= item.ma_thue;
                        _row["tk_thue_no"]=item.tk_thue_no;
                        _row["thue_suat"]=item.thue_suat;
                        
                        _row["t_thue_nt"]=item.t_thue_nt;
                        _row["t_thue"]=item.t_thue;
                        // The payable total is the amount plus the tax, computed separately for
                        // each currency.
                        _row["t_tt_nt"]= item.t_tien_nt+ item.t_thue_nt;
                        _row["t_tt"] = item.t_tien + item.t_thue;

                        _row["ma_thck"] = item.ma_thck;
                        _row["han_tt"] = item.han_tt;
                        if (_drvMaster["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0))
                        {
                            _row["t_tien_nt"]= _row["t_tien"];
                            _row["t_thue_nt"]= _row["t_thue"];
                            _row["t_tt_nt"]= _row["t_tt"];
                        }
                        StartUpTrans.DsTrans.Tables[2].Rows.Add(_row);
                    }
                    // With exactly one tax group, the single-tax fields are filled from the first
                    // taxed line and the multi-tax box is cleared. With several groups, the box is
                    // ticked instead. With no taxed lines, neither branch runs and the box keeps
                    // its state.
                    if(rdata.Length==1)
                    {
                        var x = taxRows[0];
                        ChkSuanhieu_hdthue.IsChecked = false;
                        txtMa_thuehd.Text = x["ma_thue"].ToString();
                        txtThue_suathd.Value = x["thue_suat"];
                        txtTk_thue_cohd.Text = x["ma_nx"].ToString().Trim();
                        txtTk_thue_nohd.Text = x["tk_thue_no"].ToString().Trim();

                    }
                    else ChkSuanhieu_hdthue.IsChecked =true;
                }

                // Queued at Background priority so it runs after the current dispatcher work. It
                // moves focus to the button and then calls UpdateTonKho.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    btnChonHDB.Focus();
                    UpdateTonKho();
                    
                }), DispatcherPriority.Background);
            }
            catch (Exception ex)
            {
                // Any exception is passed to ErrorLog.CatchMessage. Deletions and rows already
                // committed before the failure stay in the dataset.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The Text shows the master currency code and Value is true when it equals M_MA_NT0. Each
        /// group box that exists receives the same pair.
        /// </summary>
        internal void UpdateMa_nt0()
        {
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(JalroTra.Sys.Option.M_MA_NT0);
            if (gbRcpt != null && gbRcpt.Voucher_Ma_nt0 != null)
            {
                gbRcpt.Voucher_Ma_nt0.Text = Voucher_Ma_nt0.Text;
                gbRcpt.Voucher_Ma_nt0.Value = Voucher_Ma_nt0.Value;
            }
            if (gbPx != null && gbPx.Voucher_Ma_nt0 != null)
            {
                gbPx.Voucher_Ma_nt0.Text = Voucher_Ma_nt0.Text;
                gbPx.Voucher_Ma_nt0.Value = Voucher_Ma_nt0.Value;

            }
        }
        /// <summary>
        /// The issue tab runs InitVcIssue and shows gbPx, and any other tab shows gbRcpt. Focus is
        /// moved only in edit mode, and it is deferred to Background priority so it runs after the
        /// visibility change.
        /// </summary>
        private void tabcontrlMain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tabctrlMain.SelectedItem == tabIssue)
            {
                InitVcIssue();

                gbRcpt.Visibility = Visibility.Collapsed;
                gbPx.Visibility = Visibility.Visible;

                if (IsInEditMode == null || !IsInEditMode.Value)
                    return;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Grdpx.txtFocus.Focus();

                }), DispatcherPriority.Background);
            }
            else
            {
                // Only this branch checks the two group boxes for null before using them.
                if (gbRcpt == null || gbPx == null)
                    return;
                gbRcpt.Visibility = Visibility.Visible;
                gbPx.Visibility = Visibility.Collapsed;

                if (IsInEditMode == null || !IsInEditMode.Value)
                    return;
                Dispatcher.BeginInvoke(new Action(() =>
               {
                   GrdRcpt.txtMa_kh.SetFocus();

               }), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// Only Add, AddNew and Copy change the master row. Every other action returns without
        /// touching it.
        /// </summary>
        internal void InitVcIssue()
        {
            DataRowView _drvMa = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            switch (currActionTask)
            {
                case ActionTask.Add:
                case ActionTask.AddNew:
                case ActionTask.Copy:
                    if (IsCopyPx)
                        CopyPxFromPn();
                    else
                        UpdatePxFromPn();
                    break;
                default:
                    return;
            }
        }
        /// <summary>
        /// The option M_PNG_NHAP_TT_PX is read and trimmed once, with a blank value treated as "1",
        /// and the result is kept in _nhap_tt_px for later calls. The property is true for any
        /// value other than "1"; for example, "0" gives true and an unset option gives false.
        /// </summary>
        internal bool IsCopyPx
        {
            get
            {
                if (_nhap_tt_px != "")
                    return _nhap_tt_px != "1";
                else
                {
                    _nhap_tt_px = JalroTra.Sys.Option["M_PNG_NHAP_TT_PX"].ToString().Trim();
                    if (_nhap_tt_px == "")
                        _nhap_tt_px = "1";
                    return _nhap_tt_px != "1";
                }
            }
        }

        /// <summary>
        /// Each _px field is overwritten with the trimmed value of its receipt counterpart,
        /// including the series ma_qs and the number so_ct.
        /// </summary>
        private void CopyPxFromPn()
        {
            DataRowView _drvMa = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            _drvMa["ma_kh_px"] = _drvMa["ma_kh"].ToString().Trim();
            _drvMa["ten_kh_px"] = _drvMa["ten_kh"].ToString().Trim();
            _drvMa["ten_kh_px2"] = _drvMa["ten_kh2"].ToString().Trim();
            _drvMa["dia_chi_px"] = _drvMa["dia_chi"].ToString().Trim();
            _drvMa["ong_ba_px"] = _drvMa["ong_ba"].ToString().Trim();
            _drvMa["dien_giai_px"] = _drvMa["dien_giai"].ToString().Trim();
            _drvMa["ma_so_thue_px"] = _drvMa["ma_so_thue"].ToString().Trim();

            _drvMa["ma_qs_px"] = _drvMa["ma_qs"].ToString().Trim();
            _drvMa["so_ct_px"] = _drvMa["so_ct"].ToString().Trim();

        }

        /// <summary>
        /// The issue side keeps its own series and number. A blank series, or one the lookup
        /// control rejects, is replaced by GetDMQS using "PXG", the voucher date and the current
        /// user.
        /// </summary>
        private void UpdatePxFromPn()
        {
            DataRowView _drvMa = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string ma_qs = _drvMa["ma_qs_px"].ToString().Trim();

            if (ma_qs == "")
            {
                _drvMa["ma_qs_px"] = GetDMQS(JalroTra.StartupBase.SysObj, "PXG", Convert.ToDateTime(_drvMa["ngay_ct"]), JalroTra.Sys.User.M_User_Id);
            }
            else
            {
                gbPx.txtMa_qs_px.Text = ma_qs;
                gbPx.txtMa_qs_px.SearchInit();
                if (gbPx.txtMa_qs_px.RowResult == null || !gbPx.txtMa_qs_px.CheckLostFocus())
                {
                    _drvMa["ma_qs_px"] = GetDMQS(JalroTra.StartupBase.SysObj, "PXG", Convert.ToDateTime(_drvMa["ngay_ct"]), JalroTra.Sys.User.M_User_Id);
                }
            }
            // Without a series the number is cleared. With one, a new number is fetched from
            // GetNewSoct only while so_ct_px is blank, so an existing number is kept.
            if (_drvMa["ma_qs_px"].ToString().Trim() == "")
                _drvMa["so_ct_px"] = "";
            else
            {
                if (_drvMa["so_ct_px"].ToString().Trim() == "")
                    _drvMa["so_ct_px"] = GetNewSoct(JalroTra.StartupBase.SysObj, _drvMa["ma_qs_px"].ToString());
            }
        }

        /// <summary>
        /// The receipt controls follow the form's edit mode. The issue controls are editable only
        /// when IsCopyPx is false, because in copy mode CopyPxFromPn overwrites the _px fields.
        /// </summary>
        protected override void OnIsEditModeChanged()
        {
            base.OnIsEditModeChanged();
            GrdRcpt.IsInEditMode.Value = IsInEditMode.Value;
            Grdpx.IsInEditMode.Value = IsInEditMode.Value && !IsCopyPx;
            gbRcpt.IsInEditMode.Value = IsInEditMode.Value;
            gbPx.IsInEditMode.Value = IsInEditMode.Value && !IsCopyPx;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Enter in gbPx.txtFocus_px returns false, and every other sender is left to the base
            // rule.
            if (sender == gbPx.txtFocus_px)
                return false;
            return base.IsEnterToPassObject(sender);
        }

        private void ChkCo_ck_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking the box only records the new state, while unticking (below) also clears the
            // discounts.
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
        }

        private void ChkCo_ck_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            UpdateAllck();
        }

        /// <summary>
        /// This runs only in edit mode and only when the flag is off. Each line's discount rate and
        /// amounts are zeroed and its after-discount amounts are reset to the gross amounts. For
        /// example, with tien0 100 and ck 10, tien_sau_ck goes from 90 back to 100.
        /// </summary>
        private void UpdateAllck()
        {
            if (!IsInEditMode.Value)
                return;
            if (!IsCheckedCo_ck.Value)
            {
                foreach (DataRowView chitietRowView in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    chitietRowView["tl_ck"] = 0;
                    chitietRowView["ck_nt"] = 0;
                    chitietRowView["ck"] = 0;
                    chitietRowView["tien_sau_ck_nt"] = chitietRowView["tien_nt0"];
                    chitietRowView["tien_sau_ck"] = chitietRowView["tien0"];
                }
                UpdateTotalCk();
            }
        }
        /// <summary>
        /// Nothing runs in View mode. AcceptChanges comes first because Field on a row in the
        /// Deleted state throws, and committing removes such rows. Filtering by stt_rec leaves at
        /// most one group, whose sums are written to the master totals before Tinh1hdthue runs. If
        /// there are no lines, the totals are not changed.
        /// </summary>
        private void UpdateTotalCk()
        {
            try
            {
                if (currActionTask == ActionTask.View)
                    return;
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                DataRowView _drvMa = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                string stt_rec = _drvMa["stt_rec"].ToString().Trim();
                var data = StartUpTrans.DsTrans.Tables[1].AsEnumerable().Where(b => b.Field<string>("stt_rec") == stt_rec).
                    GroupBy(x => x["stt_rec"].ToString().Trim()).Select(
                    x => new
                    {
                        ck_nt = x.Sum(d => JalroTra.Sys.Data.ToDec(d["ck_nt"])),
                        tien_sau_ck_nt = x.Sum(d => JalroTra.Sys.Data.ToDec(d["tien_sau_ck_nt"])),
                        ck = x.Sum(d => JalroTra.Sys.Data.ToDec(d["ck"])),
                        tien_sau_ck = x.Sum(d => JalroTra.Sys.Data.ToDec(d["tien_sau_ck"])),
                    }).ToArray();
                if (data.Any())
                {
                    _drvMa["t_ck_nt"] = data[0].ck_nt;
                    _drvMa["t_tien_sau_ck_nt"] = data[0].tien_sau_ck_nt;
                    _drvMa["t_ck"] = data[0].ck;
                    _drvMa["t_tien_sau_ck"] = data[0].tien_sau_ck;
                    Tinh1hdthue();
                }
            }
            catch (Exception ex)
            { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Files are fetched for this voucher's stt_rec and Ma_ct. A null result leaves the row as
        /// it is, and otherwise the new ids and file names are combined with the lists already on
        /// the master row through Doc.Concat.
        /// </summary>
        private void btnDinhkem_Click(object sender, RoutedEventArgs e)
        {
            DataRowView _drvMa;
            _drvMa = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string stt_rec = _drvMa["stt_rec"].ToString();
            Doc smDoc;
            smDoc = Doc.GetFiles(stt_rec, StartUpTrans.Ma_ct);
            if (smDoc == null)
                return;
            string doc_id = _drvMa["doc_ids"].ToString().Trim();
            string doc_files = _drvMa["doc_files"].ToString().Trim();
            doc_id = Doc.Concat(doc_id, smDoc.Doc_Ids);
            doc_files = Doc.Concat(doc_files, smDoc.Doc_FileNames);
            _drvMa["doc_ids"] = doc_id;
            _drvMa["doc_files"] = doc_files;
        }
        private void btnChonInv_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}

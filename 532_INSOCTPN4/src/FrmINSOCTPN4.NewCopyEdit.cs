/*
 * Binds a two-table transaction dataset to the form and drives voucher navigation, creation,
 * copying and editing. Tables[0] holds voucher headers and Tables[1] holds their lines. Both are
 * linked by stt_rec: every action sets the field iRow to a header row and filters both default
 * views on that row's stt_rec, so every bound panel and the line grid show one voucher. New, copy
 * and edit first snapshot data into DsVitual, set currActionTask and IsInEditMode, and defer focus
 * and lookup work to the dispatcher so it runs after the current UI pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using SeldaVia;
using LorlaNor;
using Sql = DalnoLio.Sql;
using LandeVia;
using SmVcLib4;
using SmWeb;
using SysLib;
using IEnumerator = System.Collections.IEnumerator;

namespace INSOCTPN4
{
    /// <summary>
    /// Interaction logic for FrmINSOCTPN4.xaml
    /// </summary>
    public partial class FrmINSOCTPN4
    {
        private void LoadData()
        {
            try
            {
                // The status picker lists tbStatus; when there is only one status there is nothing
                // to choose, so the picker is disabled.
                txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
                if (StartUpTrans.tbStatus.DefaultView.Count == 1) txtStatus.IsEnabled = false;
                // All header panels share the same DefaultView instance, so one RowFilter change
                // on it switches every panel to the same voucher at once.
                GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                comNhacviec.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                gridlayout50.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout10.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout11.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout12.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout20.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout21.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout22.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout23.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                // This grid gets a schema-only clone of the lines table, so it starts with no rows
                // and edits made in it do not reach Tables[1].
                grdctGopVt.GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].Clone().DefaultView;
                GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;
                // IsEInvoice is read from the first visible header row: "0" gives false and any
                // other value gives true. If the view is empty, the indexer throws and the catch
                // below handles it.
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("0"))
                    IsEInvoice = false;
                else IsEInvoice = true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so bindings set before the failing step
                // stay in place.
                ErrorLog.CatchMessage(ex);
            }
        }

        #region Thong ke
        /// <summary>
        /// Moves to the first navigable header. With two or more rows it starts at index 1, not 0,
        /// and V_Truoc never goes below 1. For example, 5 rows give iRow = 1 and a single row gives
        /// 0. With no rows, Rows[0] throws, and there is no catch here.
        /// </summary>
        private void V_Dau()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
                iRow = 1;
            else
            {
                iRow = 0;
            }

            // The header and line views are filtered on the same stt_rec so that the panels and
            // the line grid agree. The key is concatenated into the filter expression between
            // single quotes.
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter =
                "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter =
                "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";

            // Text holds the voucher currency. Value is true only when that currency equals the
            // base currency M_MA_NT0.
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString()
                .Equals(StartupBase.M_MA_NT0);
            // The refresh keyed on stt_rec runs only when the M_SD_HDDT option is "1".
            if (Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            // These two calls run last, after the filters already point at the newly selected
            // voucher. The same order is repeated in every navigation method.
            LoadButtonPhatHanh();
            UpdateTonKho("2");
        }

        /// <summary>
        /// Steps back one header only while iRow is above 1. At iRow = 1 the method does nothing,
        /// not even a refresh.
        /// </summary>
        private void V_Truoc()
        {
            if (iRow > 1)
            {
                iRow--;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter =
                    "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter =
                    "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";

                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString()
                    .Equals(StartupBase.M_MA_NT0);
                if (Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                    StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

                LoadButtonPhatHanh();
                UpdateTonKho("2");
            }
        }

        /// <summary>
        /// Steps forward only while iRow is below the last index. For example, with 4 rows and iRow
        /// = 3, nothing changes.
        /// </summary>
        private void V_Sau()
        {
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow++;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter =
                    "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter =
                    "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString()
                    .Equals(StartupBase.M_MA_NT0);
                if (Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                    StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

                LoadButtonPhatHanh();
                UpdateTonKho("2");
            }
        }

        /// <summary>
        /// Jumps to the last header. On an empty table iRow becomes -1 and Rows[-1] throws,
        /// uncaught here.
        /// </summary>
        private void V_Cuoi()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter =
                "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter =
                "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"] + "'";
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString()
                .Equals(StartupBase.M_MA_NT0);
            if (Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            LoadButtonPhatHanh();
            UpdateTonKho("2");
        }

        #endregion
        #region Edit

        private void V_Moi()
        {
            try
            {
                // NewTrans supplies the stt_rec key for the new voucher. A null or empty result
                // means no row is created, and only LoadButtonPhatHanh below still runs.
                string output = DataProvider.NewTrans(StartupBase.Ma_ct, StartUpTrans.Ws_Id);
                if (!string.IsNullOrEmpty(output))
                {
                    currActionTask = ActionTask.Add;
                    // Background priority defers the focus change until pending dispatcher work
                    // has run.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Action(() => { txtMa_kh.IsFocus = true; }));
                    // The whole dataset is copied before the new row is added, so DsVitual holds
                    // the state from before the add.
                    DsVitual = StartUpTrans.DsTrans.Copy();

                    DataRow dr = StartUpTrans.DsTrans.Tables[0].NewRow();
                    dr["stt_rec"] = output;
                    dr["ma_ct"] = StartupBase.Ma_ct;
                    dr["co_nhac_viec"] = 0;
                    dr["co_ck"] = checkBefore;

                    // The accounting date comes from the date box when CheckValidNgayKs accepts
                    // it; otherwise today's date is used.
                    if (SysFunc.CheckValidNgayKs(this.txtNgay_ct_pnf.dValue))
                        dr["ngay_ct_pnf"] = txtNgay_ct_pnf.dValue.Date;
                    else dr["ngay_ct_pnf"] = DateTime.Now.Date;

                    // Option M_DEFAULT_TAX "2" sets thue_dau_vao to 1; any other value sets it to
                    // 0.
                    if (StartupBase.SysObj.GetOption("M_DEFAULT_TAX").ToString().Trim().Equals("2"))
                        dr["thue_dau_vao"] = 1;
                    else dr["thue_dau_vao"] = 0;


                    dr["status"] = StartUpTrans.DmctInfo["ma_post"];
                    // With exactly one header row, currency and ma_qs_pnf come from DmctInfo
                    // defaults. Otherwise the currency is copied from the row at iRow, and that
                    // row's ma_qs_pnf is passed to GetDMQS as an extra argument.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        dr["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        dr["ma_qs_pnf"] = GetDMQS(Convert.ToDateTime(dr["ngay_ct_pnf"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        dr["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        dr["ma_qs_pnf"] = GetDMQS(Convert.ToDateTime(dr["ngay_ct_pnf"]), StartUpTrans.M_User_Id,
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs_pnf"].ToString().Trim());
                    }

                    dr["sua_tien"] = 0;
                    // With more than one header row, ma_gd is copied from the currently visible
                    // voucher; otherwise the DmctInfo default is used.
                    dr["ma_gd"] = StartUpTrans.DsTrans.Tables[0].Rows.Count > 1
                    ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString()
                    : StartUpTrans.DmctInfo["ma_gd"].ToString();

                    // A base-currency voucher gets both rates set to 1. For a foreign currency
                    // only ty_giaf is looked up by currency and date, and ty_gia keeps the column
                    // default from NewRow.
                    if (dr["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                    {
                        dr["ty_gia"] = 1;
                        dr["ty_giaf"] = 1;
                    }
                    else
                    {
                        dr["ty_giaf"] = Sys.Data.Dmnt.GetRates(dr["ma_nt"].ToString().Trim(),
                            Convert.ToDateTime(dr["ngay_ct_pnf"]).Date);
                    }
                    dr["ma_thue"] = txtMa_thue.Text.ToString();
                    dr["thue_suat"] = txtThue_suat.nValue;

                    // tk_thue_no is blank when no tax code is typed. Otherwise it is read from the
                    // tax lookup's result row, and SearchInit is called first if that row has not
                    // been loaded. If the row is still null, the indexer throws into the catch.
                    if (string.IsNullOrEmpty(txtMa_thue.Text.ToString().Trim()))
                    {
                        dr["tk_thue_no"] = "";
                    }
                    else
                    {
                        if (txtMa_thue.RowResult == null)
                        {
                            txtMa_thue.SearchInit();
                        }

                        dr["tk_thue_no"] = txtMa_thue.RowResult["tk_thue_no"].ToString();
                    }

                    // All header totals start at zero for the empty voucher.
                    dr["is_show_vat"] = 0;
                    dr["t_tien"] = 0;
                    dr["t_tien_nt"] = 0;
                    dr["t_tien2"] = 0;
                    dr["t_tien_nt2"] = 0;
                    dr["t_thue_nt"] = 0;
                    dr["t_thue"] = 0;
                    dr["t_ck_nt"] = 0;
                    dr["t_ck"] = 0;
                    dr["t_tt_nt"] = 0;
                    dr["t_tt"] = 0;
                    dr["drd_hddt"] = true;
                    dr["is_f5"] = "0";
                    // is_qlinso is written only when the column exists in this table.
                    if (StartUpTrans.DsTrans.Tables[0].Columns.Contains("is_qlinso")) dr["is_qlinso"] = 0;
                    txtso_du_kh.Value = 0;

                    if (SysFunc.CheckValidNgayKs(this.txtNgay_ct.dValue))
                        dr["ngay_ct"] = txtNgay_ct.dValue.Date;
                    else dr["ngay_ct"] = DateTime.Now.Date;

                    // The voucher series uses the "PNF" overload of GetDMQS. When other headers
                    // exist, so_seri and the prior ma_qs are carried over from the visible
                    // voucher.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                        dr["ma_qs"] = GetDMQS("PNF", Convert.ToDateTime(dr["ngay_ct"]), Sys.User.M_User_Id);
                    else
                    {
                        dr["so_seri"] =
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"];
                        dr["ma_qs"] = GetDMQS("PNF", Convert.ToDateTime(dr["ngay_ct"]), Sys.User.M_User_Id,
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim());
                    }

                    // Print count and every e-invoice field are reset so the new voucher starts
                    // unissued.
                    dr["sl_in"] = 0;
                    dr["xu_ly_hddt"] = 0;
                    dr["isrecieve_mail"] = 0;
                    dr["sd_hddt_yn"] = 0;
                    dr["tinh_trang_hddt"] = 0;
                    dr["mau_hddt"] = DBNull.Value;
                    dr["so_seri_hddt"] = DBNull.Value;
                    dr["so_ct_hddt"] = DBNull.Value;

                    // Rows.Add appends the row, so the new voucher sits at the last index, which
                    // iRow takes below.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + output + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + output + "'";

                    // NewRowCt runs while both views are filtered on the new key. The filters are
                    // set again afterwards so both views end on the new voucher whatever NewRowCt
                    // changed.
                    NewRowCt();

                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + output + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + output + "'";

                    IsInEditMode.Value = true;
                    // The customer name can be edited when M_ong_ba is "1" or when the voucher has
                    // no doi_tac_dmkh value.
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" ||
                                                  string.IsNullOrEmpty(StartUpTrans
                                                      .DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString()
                                                      .Trim());
                    txtngay_lct.Text = "";
                    // OldiRow keeps the position before the add. iRow moves to the appended row.
                    OldiRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    comNhacviec.OnNew();

                    // This block is deferred until after the bindings have applied. It loads the
                    // series lookup, derives sd_hddt_yn from its is_hddt value, and either takes
                    // the next voucher number or updates a number already typed.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Action(() =>
                        {
                            txtMa_qs.SearchInit();
                            DataRow drResult = txtMa_qs.RowResult;
                            if (drResult != null)
                            {
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] =
                                    GetSd_hddt_yn(drResult["is_hddt"]);
                                if (txtSo_ct.Text.Trim() == "")
                                    txtSo_ct.Text = Soct.GetNext(txtNgay_ct.dValue, txtMa_qs.RowResult);
                                else
                                    txtSo_ct.Text = Soct.GetUpdate(txtNgay_ct.dValue, txtMa_qs.RowResult, txtSo_ct.Text);

                            }
                        }));
                }

                // Runs whether or not NewTrans returned a key.
                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Copying is refused when the visible voucher has no stt_rec. A cancelled or null dialog
        /// result also stops it before OnCopy runs.
        /// </summary>
        private void V_Copy()
        {
            try
            {
                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                    return;
                _formcopy = new FrmCopy();
                if (!_formcopy.ShowDialog().GetValueOrDefault()) return;
                OnCopy();
                comNhacviec.OnCopy();
                LoadButtonPhatHanh();
            }
            catch (Exception e)
            {
                ErrorLog.CatchMessage(e);
            }
        }

        private void OnCopy()
        {
            try
            {
                // currActionTask is set to Copy before the key request, so it stays Copy even when
                // NewTrans returns nothing and the method exits.
                currActionTask = ActionTask.Copy;
                string stt_rec = DataProvider.NewTrans(StartupBase.Ma_ct, StartUpTrans.Ws_Id);
                if (string.IsNullOrEmpty(stt_rec)) return;

                DsVitual = StartUpTrans.DsTrans.Copy();

                DataRow drM = StartUpTrans.DsTrans.Tables[0].NewRow();
                // The new header starts as a full value copy of the row at iRow. The assignments
                // below then override the fields that must not carry over.
                drM.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;

                // sd_hddt_yn is cleared only when M_SD_HDDT is "0"; otherwise the source voucher's
                // value is kept.
                if (Sys.Option.M_SD_HDDT.Equals("0")) drM["sd_hddt_yn"] = 0;
                drM["tinh_trang_hddt"] = 0; //Tình trạng chưa phát hành;
                drM["convert_hddt"] = 0;

                drM["mau_hddt"] = DBNull.Value;
                drM["so_seri_hddt"] = DBNull.Value;
                drM["so_ct_hddt"] = DBNull.Value;
                drM["ma_hddt"] = DBNull.Value;
                drM["so_ct_hddt0"] = DBNull.Value;
                drM["so_seri_hddt0"] = DBNull.Value;
                drM["mau_hddt0"] = DBNull.Value;
                drM["gc_dc_hddt"] = string.Empty;
                drM["ty_gia_hd"] = DBNull.Value;
                drM["ten_kh_thue"] = "";
                drM["sl_in"] = 0;
                drM["xu_ly_hddt"] = 0;
                drM["isrecieve_mail"] = 0;
                drM["stt_rec"] = stt_rec;
                // Both dates come from the static FrmCopy.ngay_ct. GetDMQS receives the source
                // series so it can be considered for the new date.
                drM["ngay_ct_pnf"] = FrmCopy.ngay_ct;
                drM["ma_qs_pnf"] = GetDMQS(Convert.ToDateTime(drM["ngay_ct_pnf"]), StartUpTrans.M_User_Id,
                    drM["ma_qs_pnf"].ToString().Trim());

                // A series gives the next number for the copy date, and an empty series gives an
                // empty number. so_ct_pnftmp mirrors the result.
                if (drM["ma_qs_pnf"].ToString().Trim() != "")
                    drM["so_ct_pnf"] = Soct.GetNext(FrmCopy.ngay_ct, drM["ma_qs_pnf"].ToString());
                else drM["so_ct_pnf"] = "";

                drM["so_ct_pnftmp"] = drM["so_ct_pnf"];
                drM["so_ct_tt"] = "";
                drM["ten_kh_thue"] = "";
                drM["dia_chi"] = "";
                drM["is_show_vat"] = 0;
                drM["doc_ids"] = "";
                drM["doc_files"] = "";
                if (StartUpTrans.DsTrans.Tables[0].Columns.Contains("is_qlinso")) drM["is_qlinso"] = 0;

                drM["is_f5"] = "0";
                drM["ngay_ct"] = FrmCopy.ngay_ct;
                drM["status"] = StartUpTrans.DmctInfo["ma_post"];
                // ten_post is taken from the first tbStatus row whose ma_post matches. No match
                // makes [0] throw into the catch.
                drM["ten_post"] = StartUpTrans.tbStatus.Select("ma_post =" + StartUpTrans.DmctInfo["ma_post"])[
                    0]["ten_post"];
                drM["ma_qs"] = GetDMQS("PNF", Convert.ToDateTime(drM["ngay_ct"]), Sys.User.M_User_Id,
                    drM["ma_qs"].ToString().Trim());

                if (drM["ma_qs"].ToString().Trim() != "")
                    drM["so_ct"] = Soct.GetNext(FrmCopy.ngay_ct, drM["ma_qs"].ToString());
                else drM["so_ct"] = "";
                // When the series lookup row marks an e-invoice series (is_hddt = 1), the template
                // and serial come from it, and the invoice number is so_ct left-padded to
                // So_ct_length.
                txtMa_qs.SearchInit();
                DataRow dr_temp = txtMa_qs.RowResult;
                if (dr_temp != null && Sys.Data.ToInt(dr_temp["is_hddt"]) == 1)
                {
                    drM["mau_hddt"] = dr_temp["mau_hd"].ToString();
                    drM["so_seri_hddt"] = dr_temp["so_seri"].ToString();
                    drM["so_ct_hddt"] = StartUp.PadLeft(drM["so_ct"], StartUp.So_ct_length);
                }
                StartUpTrans.DsTrans.Tables[0].Rows.Add(drM);

                // The lines copied are those in the currently filtered line view, which still
                // shows the source voucher because the filters change only later.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    // ToTable makes detached copies, so re-keying them below does not alter the
                    // source lines.
                    DataTable data = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();

                    // The account lookup is sorted on ma_kho,ma_vt because FindRows matches its
                    // key array against the sort columns in that order.
                    DataTable tv = GetListTk_vt(data, "ma_kho_i", "ma_vt");
                    tv.DefaultView.Sort = "ma_kho,ma_vt";

                    foreach (DataRow dr in data.Rows)
                    {
                        dr["stt_rec"] = stt_rec;
                        string makho = dr["ma_kho_i"].ToString().Trim();
                        string mavt = dr["ma_vt"].ToString().Trim();

                        // Each copied line is re-keyed to the new stt_rec, and its link to a sales
                        // invoice is cleared.
                        dr["so_hdb"] = DBNull.Value;
                        dr["ngay_hdb"] = DBNull.Value;
                        dr["stt_rec_hdb"] = DBNull.Value;

                        var drWasFound = tv.DefaultView.FindRows(new object[] { makho, mavt });
                        // When no account row matches, or the matched tk_vt is blank, the line
                        // keeps the account copied from the source.
                        if (drWasFound.Length == 0) continue;

                        string tk_vt = drWasFound[0]["tk_vt"].ToString().Trim();
                        if (tk_vt != "") dr["tk_vt"] = tk_vt;
                    }
                    // The re-keyed lines are merged into Tables[1], and any columns Tables[1]
                    // lacks are ignored rather than added.
                    StartUpTrans.DsTrans.Tables[1].Merge(data, true, MissingSchemaAction.Ignore);
                }
                OldiRow = iRow;
                iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";

                // Lines whose goods type is no longer in the type catalog have their type and
                // transport fields cleared.
                updateDmloai(StartUpTrans.DsTrans.Tables[1].DefaultView);

                IsInEditMode.Value = true;
                CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" ||
                                                  string.IsNullOrEmpty(StartUpTrans
                                                      .DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString()
                                                      .Trim());
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                // The deferred block reloads the customer with IsDataChanged off and calls the
                // lost-focus handler directly, with a null event argument. It then copies VAT data
                // and refreshes stock. The inner BeginInvoke turns IsDataChanged back on only
                // after this batch has run.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    new System.Action(() =>
                    {
                        txtMa_kh.SearchInit();
                        txtMa_kh.IsDataChanged = false;
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 0;
                        txtMa_kh_PreviewLostFocus(txtMa_kh, null);
                        CopyVATInfoInPh();

                        txtMa_kh.IsFocus = true;
                        this.UpdateTonKho();
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                            new System.Action(() => { txtMa_kh.IsDataChanged = true; }));
                    }));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// UpdateDmDmloai
        /// </summary>
        /// <param name="dv"></param>
        public void updateDmloai(DataView dv)
        {
            // Reads the full v_dmloai3 catalog on every call. Each line is checked with a linear
            // Any, so the cost grows with line count times catalog size.
            SqlCommand dml = new SqlCommand();
            dml.CommandText = "SELECT * FROM dbo.v_dmloai3";
            DataSet ds = Sql.ExcuteReader(dml);
            foreach (var drv in dv)
            {

                // A line counts as valid when its trimmed ma_loai equals any catalog ma_loai.
                // Otherwise its type and seven transport and sender fields become empty strings.
                var drRow = ds.Tables[0].Rows.Cast<DataRow>().Any(x => x["ma_loai"].ToString().Trim() == ((DataRowView)drv)["ma_loai"].ToString().Trim());
                if (!drRow)
                {
                    ((DataRowView)drv)["ma_loai"] = "";
                    ((DataRowView)drv)["so_khung"] = "";
                    ((DataRowView)drv)["so_may"] = "";
                    ((DataRowView)drv)["bien_kiem_soat_ptvc"] = "";
                    ((DataRowView)drv)["ten_nguoi_gui_hang"] = "";
                    ((DataRowView)drv)["dc_nguoi_gui_hang"] = "";
                    ((DataRowView)drv)["mst_nguoi_gui_hang"] = "";
                    ((DataRowView)drv)["sodd_nguoi_gui_hang"] = "";
                }

            }

            // Runs once after the loop, even when the view has no rows.
            handleFieldsByGoodsTypeTT70();
        }

        /// <summary>
        /// With no header rows the method only shows a message, yet it still continues to
        /// SearchInit and LoadButtonPhatHanh below. An invalid accounting date returns early and
        /// skips both.
        /// </summary>
        private void V_Sua()
        {
            try
            {
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                    ExMessageBox.Show(1360, "Không có dữ liệu!",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                else if (!SysFunc.CheckValidNgayKs(this.txtNgay_ct_pnf.dValue))
                {
                    ExMessageBox.Show(1365, "Ngày hạch toán phải sau ngày khóa sổ!",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                else
                {
                    IsInEditMode.Value = true;

                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" ||
                                                      string.IsNullOrEmpty(StartUpTrans
                                                          .DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString()
                                                          .Trim());
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                        new System.Action(() => { txtMa_kh.IsFocus = true; }));
                    currActionTask = ActionTask.Edit;
                    this.UpdateTonKho();
                    #region DsVirtual
                    // For edit, DsVitual holds only the visible header rows plus the lines whose
                    // stt_rec matches the first visible header.
                    DsVitual = new DataSet();
                    DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                    // The edit-mode e-invoice flag takes the value LoadData derived from
                    // tinh_trang_hddt.
                    IsInEInvoice.Value = IsEInvoice;
                    DataRow[] drArr = StartUpTrans.DsTrans.Tables[1].Rows.Cast<DataRow>().Where(x =>
                        x["stt_rec"].ToString() ==
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()).ToArray();
                    // CopyToDataTable throws on an empty sequence, so a voucher with no lines gets
                    // an empty clone that keeps the schema.
                    if (drArr.Count() == 0) DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].Clone());
                    else DsVitual.Tables.Add(drArr.CopyToDataTable());
                    #endregion

                    Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                    Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"]
                        .ToString().Equals(StartupBase.M_MA_NT0);
                }

                txtMa_kh.SearchInit();
                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                // Exceptions from any branch are logged and swallowed here.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
    }
}

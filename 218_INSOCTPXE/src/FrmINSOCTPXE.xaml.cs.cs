/*
 * Implements the toolbar actions of a two-table voucher form: jumping to the last voucher,
 * creating a new one, editing, copying and printing, plus setting the invoice exchange rate. Each
 * action works on StartUpTrans.DsTrans, where table 0 holds master rows and table 1 holds detail
 * rows linked by stt_rec, and on the shared iRow and iOldRow cursor. A new or copied voucher gets
 * a fresh stt_rec from DataProvider.NewTrans and is appended as the last master row.
 * StartUp.DataFilter then narrows the views so that DefaultView[0] is that voucher. DsVitual
 * receives a snapshot of the data before each change, and IsInEditMode switches the form into
 * editing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using SmReport;
using SmErrorLib;
using SmVoucherLib;
using SmDefine;
using LorlaNor;
using JalroTra;

using System.Linq.Expressions;
using FDictionaryEntry = System.Collections.Generic.KeyValuePair<string, object>;

namespace INSOCTPXE
{
    /// <summary>
    /// Interaction logic for FrmINSOCTPXE.xaml
    /// </summary>
    public partial class FrmINSOCTPXE : FormTrans
    {
        #region Button Event

        /// <summary>
        /// Moves the cursor to the last master row and filters the views to it, so the
        /// DefaultView[0] reads below see that voucher's currency. Needs at least one master row.
        /// </summary>
        private void V_Bottom()
        {
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            // True only when the currency box matches the base currency M_MA_NT0.
            Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartupBase.M_MA_NT0;
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            LoadGiaPX();
            UpdateTonKho("2");
        }

        private void V_Moi()
        {
            try
            {
                currActionTask = ActionTask.Add;
                // An empty stt_rec aborts here, after currActionTask is set but before any row is
                // created.
                string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                if (string.IsNullOrEmpty(stt_rec))
                    return;

                // Snapshot of every voucher in DsTrans, taken before the new rows are added.
                DsVitual = StartUpTrans.DsTrans.Copy();
                DataRow rMaster = StartUpTrans.DsTrans.Tables[0].NewRow();
                rMaster["stt_rec"] = stt_rec;
                rMaster["ma_ct"] = StartUpTrans.Ma_ct;
                rMaster["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"].ToString();
                if (txtNgay_ct.Value == null) rMaster["ngay_ct"] = DateTime.Now.Date;
                // The date picker's date is used only if CheckValidNgayKs accepts it; otherwise
                // today's date is used.
                if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                {
                    rMaster["ngay_ct"] = txtNgay_ct.dValue.Date;
                }
                else rMaster["ngay_ct"] = DateTime.Now.Date;
                // With exactly one existing master row, currency and ma_qs come from the DmctInfo
                // defaults. Otherwise they follow the row at iRow, whose ma_qs is passed to
                // GetDMQS as the preferred choice.
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                {
                    rMaster["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                    rMaster["ma_qs"] = base.GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(rMaster["ngay_ct"]), Sys.User.M_User_Id);
                }
                else
                {
                    rMaster["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                    rMaster["ma_qs"] = base.GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(rMaster["ngay_ct"]), Sys.User.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                }

                // In base currency both rates are 1. Otherwise only ty_giaf is looked up for the
                // currency and date, and ty_gia keeps the NewRow default.
                if (rMaster["ma_nt"].ToString().Trim().Equals(StartupBase.M_MA_NT0.Trim()))
                {
                    rMaster["ty_gia"] = 1;
                    rMaster["ty_giaf"] = 1;
                }
                else
                {
                    rMaster["ty_giaf"] = StartUp.GetRates(rMaster["ma_nt"].ToString().Trim(), Convert.ToDateTime(rMaster["ngay_ct"]).Date);
                }
                // A new voucher starts with its e-invoice flags at 0 and its invoice template,
                // series and number null.
                rMaster["sd_hddt_yn"] = 0;
                rMaster["tinh_trang_hddt"] = 0;
                rMaster["mau_hddt"] = DBNull.Value;
                rMaster["so_seri_hddt"] = DBNull.Value;
                rMaster["so_ct_hddt"] = DBNull.Value;
                rMaster["is_qlinso"] = 1;
                // When M_TT_AD_HDDT is "2", tennguoi_x_lenhdd gets either a fixed placeholder text
                // or the content of GetRegInfo row 0. Row 0 is used only when row 12 reads TRUE,
                // ignoring case. M_UPPER_CO_REP "1" or "3" keeps its case, and any other value
                // uppercases it.
                if (StartUp.M_TT_AD_HDDT.Equals("2"))
                {
                    string ntx_x = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                    if (StartupBase.SysObj.GetRegInfo() != null && StartupBase.SysObj.GetRegInfo().Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                    {
                        string iOption = StartupBase.SysObj.GetOption("M_UPPER_CO_REP").ToString().Trim();
                        if (iOption.Equals("1")) ntx_x = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString();
                        else if (iOption.Equals("2")) ntx_x = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                        else if (iOption.Equals("3")) { ntx_x = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString(); }
                        else
                        {
                            ntx_x = StartupBase.SysObj.GetRegInfo().Rows[0]["content"].ToString().ToUpper();
                        }
                    }
                    rMaster["tennguoi_x_lenhdd"] = ntx_x;
                    rMaster["mstnguoi_x_lenhdd"] = StartupBase.SysObj.GetOption("M_MA_THUE").ToString().Trim();
                }
                // The new voucher's status starts as the voucher type's ma_post.
                rMaster["status"] = StartUpTrans.DmctInfo["ma_post"];
                //Sua_tien
                rMaster["sua_tien"] = 0;
                //PX_gia_DD
                rMaster["px_gia_dd"] = 0;
                //Tong tien hang, tien nt
                rMaster["t_tien"] = 0;
                rMaster["t_tien_nt"] = 0;
                rMaster["t_tien2"] = 0;
                rMaster["t_tien_nt2"] = 0;
                rMaster["sl_in"] = 0;


                // One blank detail line, numbered 1 through M_FORMAT_STT_REC0, with all prices and
                // amounts zero. Its date is the picker's date, or today if the picker is empty.
                DataRow rVAT = StartUpTrans.DsTrans.Tables[1].NewRow();
                rVAT["stt_rec"] = stt_rec;
                rVAT["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, 1);
                rVAT["ma_ct"] = StartUpTrans.Ma_ct;
                rVAT["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;

                rVAT["gia_nt"] = 0;
                rVAT["tien_nt"] = 0;
                rVAT["gia"] = 0;
                rVAT["tien"] = 0;
                rVAT["ton13"] = 0;
                rVAT["gia_nt2"] = 0;
                rVAT["tien_nt2"] = 0;
                rVAT["gia2"] = 0;
                rVAT["tien2"] = 0;

                StartUpTrans.DsTrans.Tables[0].Rows.Add(rMaster);
                StartUpTrans.DsTrans.Tables[1].Rows.Add(rVAT);
                // AcceptChanges marks both new rows Unchanged, so their RowState no longer reports
                // them as Added.
                StartUpTrans.DsTrans.Tables[0].AcceptChanges();
                StartUpTrans.DsTrans.Tables[1].AcceptChanges();

                // iOldRow keeps the previous cursor, and iRow points at the appended row, which is
                // always the last one.
                iOldRow = iRow;
                iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

                // After filtering, DefaultView[0] of each table is the new voucher, and its
                // currency drives which grid fields are visible.
                StartUp.DataFilter(stt_rec);
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

                IsInEditMode.Value = true;

                TabInfo.SelectedIndex = 0;


                // For each warehouse box, LoadDmfixDmkho runs first. If the box then reports
                // IsSkipFocus, the lookup is initialised and its lost-focus handler is called by
                // hand with IsDataChanged set, so the value is processed as though the user had
                // left the box.
                LoadDmfixDmkho(txtMa_kho_x);
                if (txtMa_kho_x.IsSkipFocus)
                {
                    txtMa_kho_x.SearchInit();
                    txtMa_kho_x.IsDataChanged = true;
                    txtMa_kho_x_PreviewLostFocus(txtMa_kho_x, null);
                }
                LoadDmfixDmkho(txtMa_kho_n);
                if (txtMa_kho_n.IsSkipFocus)
                {
                    txtMa_kho_n.SearchInit();
                    txtMa_kho_n.IsDataChanged = true;
                    txtMa_kho_n_PreviewLostFocus(txtMa_kho_n, null);
                }

                // Queued at Background priority, so it runs after the dispatcher's pending
                // higher-priority work. It then sets sd_hddt_yn from the ma_qs lookup's is_hddt
                // and focuses txtma_gd.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
                {
                    txtMa_qs.SearchInit();
                    DataRow qsResult = txtMa_qs.RowResult;
                    if (qsResult != null)
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = GetSd_hddt_yn(qsResult["is_hddt"]);
                    txtma_gd.IsFocus = true;
                }));

            }
            catch (Exception ex)
            {
                // Any exception is only logged. Rows already added before the failure remain in
                // DsTrans.
                ErrorLog.CatchMessage(ex);
            }
        }


        private void V_Sua()
        {
            // With no master rows, message 1165 is shown and nothing else changes.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                ExMessageBox.Show(1165, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                UpdateTonKho();

                currActionTask = ActionTask.Edit;
                // Unlike the new and copy paths, this snapshot holds only the current voucher's
                // filtered master and detail rows, as two new tables.
                DsVitual = new DataSet();
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                // Same seller-name rule as for a new voucher, but written into the current master
                // row, with GetRegInfo read once.
                if (StartUp.M_TT_AD_HDDT.Equals("2"))
                {
                    string ntx_x = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                    DataTable dt = StartupBase.SysObj.GetRegInfo();
                    if (dt != null && dt.Rows[12]["content"].ToString().ToUpper().Equals("TRUE"))
                    {
                        string iOption = StartupBase.SysObj.GetOption("M_UPPER_CO_REP").ToString().Trim();
                        if (iOption.Equals("1")) ntx_x = dt.Rows[0]["content"].ToString();
                        else if (iOption.Equals("2")) ntx_x = dt.Rows[0]["content"].ToString().ToUpper();
                        else if (iOption.Equals("3")) { ntx_x = dt.Rows[0]["content"].ToString(); }
                        else
                        {
                            ntx_x = dt.Rows[0]["content"].ToString().ToUpper();
                        }
                    }
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tennguoi_x_lenhdd"] = ntx_x;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mstnguoi_x_lenhdd"] = StartupBase.SysObj.GetOption("M_MA_THUE").ToString().Trim();
                }

                IsVisibilityFieldsXamDataGridBySua_Tien();
                TabInfo.SelectedIndex = 0;
                IsInEditMode.Value = true;
                // Edit mode also exposes whether the voucher is an e-invoice.
                IsInEInvoice.Value = IsEInvoice;
                Voucher_Ma_nt0.Value = txtma_nt.Text.Trim() == StartupBase.M_MA_NT0;
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                txtma_gd.IsFocus = true;
            }
        }

        private void V_Copy()
        {
            // Copy needs a current voucher with a non-blank stt_rec. Only a dialog result of true
            // proceeds; false or null cancels.
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;

            FrmCopy frmCopy = new FrmCopy();
            if (frmCopy.ShowDialog() != true)
                return;
            OnCopy();
        }

        private void OnCopy()
        {
            currActionTask = ActionTask.Copy;
            string stt_rec = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
            if (string.IsNullOrEmpty(stt_rec))
                return;

            DsVitual = StartUpTrans.DsTrans.Copy();
            DataRow rMaster = StartUpTrans.DsTrans.Tables[0].NewRow();
            // ItemArray copies every value from the master row at iRow; the fields after this line
            // override the ones that must not carry over.
            rMaster.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;

            // sd_hddt_yn is reset only when M_SD_HDDT is "0"; otherwise the source's flag is kept.
            if (StartUp.M_SD_HDDT.Equals("0"))
                rMaster["sd_hddt_yn"] = 0;
            rMaster["tinh_trang_hddt"] = 0;
            rMaster["convert_hddt"] = 0;
            rMaster["mau_hddt"] = DBNull.Value;
            rMaster["so_seri_hddt"] = DBNull.Value;
            rMaster["so_ct_hddt"] = DBNull.Value;
            rMaster["ma_hddt"] = DBNull.Value;
            rMaster["ma_tt"] = DBNull.Value;
            rMaster["ty_gia_hd"] = DBNull.Value;

            rMaster["stt_rec"] = stt_rec;
            // The copy takes the date chosen in FrmCopy. ngay_lct follows it only when M_ngay_lct
            // is "0".
            rMaster["ngay_ct"] = FrmCopy.ngay_ct;
            rMaster["status"] = StartUpTrans.DmctInfo["ma_post"];
            if (StartUpTrans.M_ngay_lct.Equals("0"))
                rMaster["ngay_lct"] = FrmCopy.ngay_ct;
            // ma_qs is chosen again for the new date, preferring the source's. A non-blank result
            // yields a new so_ct from GetNewSoct, a blank one an empty so_ct, and so_cttmp mirrors
            // it.
            rMaster["ma_qs"] = base.GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(rMaster["ngay_ct"]), Sys.User.M_User_Id, rMaster["ma_qs"].ToString().Trim());
            if (rMaster["ma_qs"].ToString().Trim() != "")
                rMaster["so_ct"] = base.GetNewSoct(StartupBase.SysObj, rMaster["ma_qs"].ToString());
            else rMaster["so_ct"] = "";
            rMaster["sl_in"] = 0;
            rMaster["ma_qs_pn"] = string.Empty;
            rMaster["so_ct_pn"] = string.Empty;
            rMaster["ma_qs_pntmp"] = string.Empty;
            rMaster["so_ct_pntmp"] = string.Empty;
            rMaster["so_cttmp"] = rMaster["so_ct"];
            rMaster["doc_ids"] = "";
            rMaster["doc_files"] = "";
            rMaster["is_qlinso"] = 1;
            rMaster["t_tien"] = 0;
            rMaster["t_tien_nt"] = 0;
            txtMa_qs.SearchInit();
            DataRow qsResult = txtMa_qs.RowResult;
            // When the ma_qs lookup maps is_hddt to 1, the template and series come from the
            // lookup, and so_ct_hddt is so_ct left-padded with spaces to the database length of
            // so_ct. For example, length 12 and "PX001" give seven spaces followed by PX001.
            if (qsResult != null && (int)GetSd_hddt_yn(qsResult["is_hddt"]) == 1)
            {
                rMaster["mau_hddt"] = qsResult["mau_hd"].ToString();
                rMaster["so_seri_hddt"] = qsResult["so_seri"].ToString();
                rMaster["so_ct_hddt"] = rMaster["so_ct"].ToString().Trim().PadLeft(StartupBase.SysObj.GetDatabaseFieldLength("so_ct"), ' ');
            }

            StartUpTrans.DsTrans.Tables[0].Rows.Add(rMaster);

            // StartUp.DataFilter is only called further down, so DefaultView[0] here and in the
            // Select below still refers to the source voucher, and the source's detail lines are
            // the ones copied.
            string ma_kho = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kho"].ToString().Trim();
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                DataRow[] rDs = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                DataRow rDsNew;
                foreach (DataRow row in rDs)
                {
                    // The looked-up tk_vt is written onto the copy only, after the source
                    // row's values are copied, so the source keeps its own.
                    string tk_vt = base.check_tk(ma_kho, row["ma_vt"].ToString().Trim());
                    rDsNew = StartUpTrans.DsTrans.Tables[1].NewRow();
                    rDsNew.ItemArray = row.ItemArray;
                    if (tk_vt.Trim() != string.Empty) rDsNew["tk_vt"] = tk_vt;
                    rDsNew["stt_rec"] = stt_rec;
                    // Copied lines keep every other column, such as quantities and accounts, but
                    // their price and amount columns are zeroed.
                    rDsNew["gia"] = 0;
                    rDsNew["gia_nt"] = 0;
                    rDsNew["tien"] = 0;
                    rDsNew["tien_nt"] = 0;
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(rDsNew);
                }
            }

            // As in the new-voucher path, the cursor moves to the appended copy and the views are
            // filtered to it.
            iOldRow = iRow;
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;

            StartUp.DataFilter(stt_rec);
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());

            IsInEditMode.Value = true;

            TabInfo.SelectedIndex = 0;

            // Unlike the new-voucher path, the warehouse setup and UpdateTonKho are deferred until
            // after the dispatcher's pending higher-priority work.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Action(() =>
            {
                LoadDmfixDmkho(txtMa_kho_x);
                if (txtMa_kho_x.IsSkipFocus)
                {
                    txtMa_kho_x.SearchInit();
                    txtMa_kho_x.IsDataChanged = true;
                    txtMa_kho_x_PreviewLostFocus(txtMa_kho_x, null);
                }
                LoadDmfixDmkho(txtMa_kho_n);
                if (txtMa_kho_n.IsSkipFocus)
                {
                    txtMa_kho_n.SearchInit();
                    txtMa_kho_n.IsDataChanged = true;
                    txtMa_kho_n_PreviewLostFocus(txtMa_kho_n, null);
                }
                UpdateTonKho();
                txtma_gd.IsFocus = true;
            }));
        }

        private void V_In()
        {
            FrmIn ff = new FrmIn(base.IsNd51);
            // The print dialog reads StartUp.qsResult. It is taken from the ma_qs lookup, or
            // fetched by the typed code when the lookup has no row, and is set before the modal
            // dialog opens.
            txtMa_qs.SearchInit();
            StartUp.qsResult = txtMa_qs.RowResult;
            if (StartUp.qsResult == null)
                StartUp.qsResult = StartUp.GetDmqsInfo(txtMa_qs.Text.Trim());
            ff.ShowDialog();
        }
        #endregion

        /// <summary>
        /// Only acts on vouchers that are not e-invoices. With base currency VND, ty_gia_hd becomes
        /// 1 for VND and otherwise copies ty_giaf, so a USD voucher with ty_giaf 25000 gets 25000.
        /// With another base currency, only M_RELEASED_FC "1" with a VND voucher sets it to 1; all
        /// other cases leave it unchanged.
        /// </summary>
        private void setTy_gia_hd(string ma_nt)
        {
            if (!IsEInvoice)
            {
                if (StartupBase.M_MA_NT0.Equals("VND"))
                {
                    if (ma_nt.Equals("VND"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    else
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                }
                else
                    if (StartUp.M_RELEASED_FC.Equals("1"))
                {
                    if (ma_nt.Equals("VND"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                }
            }
        }
    }
}

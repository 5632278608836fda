/*
 * Handles the add, edit, cancel, delete and invoice-cancel actions of the voucher form, working on
 * the shared header table (Tables[0]) and detail table (Tables[1]) of StartUpTrans.DsTrans. The
 * row index iRow and StartUp.DataFilter choose which voucher the default views show, and many
 * steps read or write DefaultView[0] as the current voucher. currActionTask records the running
 * action: V_Moi sets Add and V_Sua sets Edit, and V_Huy uses that value to undo. Edit stores a
 * snapshot in DsVitual, which V_Huy copies back; a new voucher is undone by deleting it through
 * Xoa_vc. The transaction-code helpers switch flags and read-only state for code "7" and code "1".
 */
using System;
using FrmLogin = INCTPXE.FrmLogin;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Windows.Ink;

using SmDefine;
using LorlaNor;
using SmErrorLib;
using SmVoucherLib;
using JalroTra;
using Infragistics.Windows;

using System.Windows.Forms;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors.Events;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DockManager;
using System.Threading;
using Smdmdoc;

namespace Insoctpxd
{
    public partial class FrmInsoctpxd : FormTrans
    {
        /// <summary>
        /// Creates a new voucher by appending one header row and one empty detail row, both under a
        /// new stt_rec from DataProvider.NewTrans. If that key comes back null or empty, nothing is
        /// added.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                currActionTask = ActionTask.Add;
                string stt_rec = DataProvider.NewTrans(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, Sys.Option.M_WS_ID);
                if (!string.IsNullOrEmpty(stt_rec))
                {
                    // The copy is held only while the new rows are built and is set back to null
                    // before the method returns.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    DataRow dr1 = StartUpTrans.DsTrans.Tables[0].NewRow();
                    dr1["stt_rec"] = stt_rec;
                    dr1["ma_ct"] = StartUpTrans.Ma_ct;
                    dr1["row_id"] = 0;
                    // The date typed on the form is used only if it passes the closing-date check;
                    // otherwise today's date is used.
                    if (SysFunc.CheckValidNgayKs(JalroTra.StartupBase.SysObj, txtNgay_ct.dValue))
                        dr1["ngay_ct"] = txtNgay_ct.dValue.Date;
                    else
                        dr1["ngay_ct"] = DateTime.Now.Date;
                    // With only one header row, defaults come from the voucher-type settings.
                    // Otherwise currency, transaction code and series are carried over from the
                    // voucher at iRow.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        dr1["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        dr1["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
                        dr1["ma_qs"] = GetDMQS(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr1["ngay_ct"]), Sys.User.M_User_Id);
                    }
                    else
                    {
                        // Code "7" is not carried into a new voucher; it falls back to the
                        // voucher-type default.
                        if (StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_gd"].ToString().Trim() == "7")
                            dr1["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"];
                        else
                            dr1["ma_gd"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_gd"];
                        dr1["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        dr1["ma_qs"] = GetDMQS(JalroTra.StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr1["ngay_ct"]), Sys.User.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }

                    // The "XB" parameter always forces transaction code "1", whatever the steps
                    // above chose.
                    if (StartUp.Para == "XB")
                        dr1["ma_gd"] = "1";

                    // For the base currency both rates are 1. For any other currency only ty_giaf
                    // is looked up by currency and voucher date, and ty_gia keeps its default.
                    if (dr1["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        dr1["ty_gia"] = 1;
                        dr1["ty_giaf"] = 1;
                    }
                    else
                        dr1["ty_giaf"] = StartUp.GetRates(dr1["ma_nt"].ToString().Trim(), Convert.ToDateTime(dr1["ngay_ct"]).Date);
                    // A new voucher starts with no electronic-invoice data; the invoice template,
                    // serial, number and invoice rate are null.
                    dr1["sd_hddt_yn"] = 0;
                    dr1["tinh_trang_hddt"] = 0;
                    dr1["mau_hddt"] = DBNull.Value;
                    dr1["so_seri_hddt"] = DBNull.Value;
                    dr1["so_ct_hddt"] = DBNull.Value;
                    dr1["ty_gia_hd"] = DBNull.Value;
                    // In mode "2" the issuer name comes from the registered company name, kept as
                    // is for options "1" and "3" and uppercased otherwise, together with the tax
                    // code.
                    if (StartUp.M_TT_AD_HDDT.Equals("2"))
                    {
                        string ten = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                        if (Sys.Option["M_UPPER_CO_REP"].ToString().Equals("1"))
                            ten = Sys.Reg.M_TEN_CTY;
                        else if (Sys.Option["M_UPPER_CO_REP"].ToString().Equals("2"))
                            ten = Sys.Reg.M_TEN_CTY.ToUpper();
                        else if (Sys.Option["M_UPPER_CO_REP"].ToString().Equals("3"))
                            ten = Sys.Reg.M_TEN_CTY;
                        else
                            ten = Sys.Reg.M_TEN_CTY.ToUpper();
                        dr1["tennguoi_x_lenhdd"] = ten;
                        dr1["mstnguoi_x_lenhdd"] = Sys.Option.M_MA_THUE;
                    }
                    dr1["status"] = StartUpTrans.DmctInfo["ma_post"];
                    dr1["sua_tien"] = 0;
                    dr1["px_gia_dd"] = 0;
                    dr1["t_tien_nt"] = 0;
                    dr1["t_tien"] = 0;
                    dr1["t_tien2"] = 0;
                    dr1["t_tien_nt2"] = 0;
                    dr1["t_so_luong"] = 0;
                    dr1["sl_in"] = 0;
                    dr1["is_qlinso"] = 1;

                    DataRow dr2 = StartUpTrans.DsTrans.Tables[1].NewRow();
                    dr2["stt_rec"] = stt_rec;
                    // The first detail line gets sequence 1, written with the system's stt_rec0
                    // format string.
                    dr2["stt_rec0"] = string.Format(Sys.Var.M_FORMAT_STT_REC0, 1);
                    dr2["ma_ct"] = StartUpTrans.Ma_ct;
                    dr2["ngay_ct"] = dr1["ngay_ct"];
                    // The warehouse is copied from the first detail row visible in the view, if
                    // there is one.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        dr2["ma_kho_i"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"];
                    dr2["so_luong"] = 0;
                    dr2["gia_nt"] = 0;
                    dr2["tien_nt"] = 0;
                    dr2["gia"] = 0;
                    dr2["tien"] = 0;
                    dr2["gia_nt2"] = 0;
                    dr2["tien_nt2"] = 0;
                    dr2["gia2"] = 0;
                    dr2["tien2"] = 0;
                    dr2["sl_dm"] = -1;
                    // Both rows are filled before being added, so the tables only ever receive
                    // complete rows.
                    LoadDmfixDmkho(dr2, "ma_kho_i");
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(dr1);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(dr2);

                    // iRow_old keeps the previous position so V_Huy can go back to it if the new
                    // voucher is cancelled.
                    iRow_old = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    StartUp.DataFilter(stt_rec);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"].ToString());
                    IsEInvoice = false;
                    IsInEInvoice.Value = IsEInvoice;
                    DsVitual = null;
                    IsInEditMode.Value = true;
                    SetReadOnlyByMa_gd();
                    // Deferred to background priority, so these steps run after the UI has handled
                    // the filter change. The series lookup then sets sd_hddt_yn from the selected
                    // series' is_hddt, focus moves, and the transaction-code lost-focus logic is
                    // applied.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        txtMa_qs.SearchInit();
                        DataRow drSelect = txtMa_qs.RowResult;
                        if (drSelect != null)
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = FormTrans.GetSd_hddt_yn(drSelect["is_hddt"]);
                        if (StartUp.Para == "XB")
                            txtMa_kh.IsFocus = true;
                        else
                            txtma_gd.IsFocus = true;
                        txtma_gd_PreviewLostFocus(null, null);
                    }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);

            }
        }

        /// <summary>
        /// Starts editing the current voucher. It shows a message when the header table is empty
        /// and does nothing when it holds exactly one row.
        /// </summary>
        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
                ExMessageBox.Show(870, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    return;
                // UpdateTonKho runs before the snapshot is taken.
                allowChange = tbl_AllowChange.Text.Trim();
                currActionTask = ActionTask.Edit;
                UpdateTonKho();
                // The snapshot is built from the filtered views, so it holds only the current
                // voucher's header and detail rows; V_Huy restores from it.
                DsVitual = new DataSet();
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                // An empty or "0" invoice status means no e-invoice has been issued, for example
                // "" gives false and "2" gives true.
                string m_tinh_trang_hddt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim();
                if (m_tinh_trang_hddt == "" || m_tinh_trang_hddt == "0")
                    IsEInvoice = false;
                else
                    IsEInvoice = true;
                IsInEditMode.Value = true;
                IsInEInvoice.Value = IsEInvoice;

                // Same issuer-name rule as in V_Moi, but written into the current row through the
                // view.
                if (StartUp.M_TT_AD_HDDT.Equals("2"))
                {
                    string ten = "PHẦN MỀM CHƯA ĐĂNG KÝ BẢN QUYỀN!";
                    if (Sys.Option["M_UPPER_CO_REP"].ToString().Equals("1"))
                        ten = Sys.Reg.M_TEN_CTY;
                    else if (Sys.Option["M_UPPER_CO_REP"].ToString().Equals("2"))
                        ten = Sys.Reg.M_TEN_CTY.ToUpper();
                    else if (Sys.Option["M_UPPER_CO_REP"].ToString().Equals("3"))
                        ten = Sys.Reg.M_TEN_CTY;
                    else
                        ten = Sys.Reg.M_TEN_CTY.ToUpper();
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tennguoi_x_lenhdd"] = ten;
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["mstnguoi_x_lenhdd"] = Sys.Option.M_MA_THUE;
                }

                // Flags are set before read-only state, since SetReadOnlyByMa_gd runs after them.
                SetValueByMa_gd();
                SetReadOnlyByMa_gd();

                // Runs after pending UI work. Focus goes to the customer field for code "7" or the
                // "XB" parameter, otherwise to the transaction code.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    CheckReadonlyMa_kho();
                    if (IsPXCLVT || StartUp.Para == "XB")
                        txtMa_kh.IsFocus = true;
                    else
                        txtma_gd.IsFocus = true;
                }));
                GrdCt.FieldLayouts[0].Fields["ma_vt"].Settings.AllowEdit = true;
            }
        }


        /// <summary>
        /// Kiểm tra nếu xuất điều chuyển
        /// </summary>
        private bool IsPXCLVT
        {
            get
            {
                return txtma_gd.Text.Trim() == "7";
            }

        }

        /// <summary>
        /// Gán giá trị theo mã giao dịch
        /// </summary>
        private void SetValueByMa_gd()
        {
            IsPxcl.Text = txtma_gd.Text.Trim();
            IsPxcl.Value = txtma_gd.Text.Trim() == "7";

            IsPxban.Text = txtma_gd.Text.Trim();
            IsPxban.Value = txtma_gd.Text.Trim() == "1";
        }

        /// <summary>
        /// Shows the base currency in the label when M_RELEASED_FC is "0" and the base is not VND,
        /// otherwise the voucher's currency. For example, base USD with "0" gives "Ex. rate
        /// (USD/VND)" when M_LAN is not "V".
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            if (StartUp.M_RELEASED_FC.Equals("0") && !StartUpTrans.M_ma_nt0.Equals("VND"))
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.M_ma_nt0) : string.Format("Ex. rate ({0}/VND)", StartUpTrans.M_ma_nt0);
            else
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim()) : string.Format("Ex. rate ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
        }

        /// <summary>
        /// Leaves edit mode and undoes the running action.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            isCancelVoucher = true;
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
            {
                // Edit restores the snapshot taken by V_Sua. Add and Copy delete the unsaved
                // voucher and return to iRow_old.
                switch (currActionTask)
                {
                    case ActionTask.Edit:
                        if (DsVitual != null)
                        {
                            // The view is filtered to the first row's key before the edited
                            // voucher's detail rows are removed and the snapshot is copied back.
                            // It is then filtered to the edited voucher again.
                            string stt_rec_old = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                            if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                            {
                                DataRow[] drs = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec_old + "'");
                                foreach (DataRow dr in drs)
                                {
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
                                }
                            }
                            // The header row is overwritten value by value with ItemArray, and the
                            // detail rows are merged back from the snapshot.
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                            StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                            StartUp.DataFilter(stt_rec_old);
                            string doc_ids = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                            // Dmdoc.Clean gets the key and the doc_ids of the restored header.
                            Dmdoc.Clean(stt_rec_old, doc_ids);
                        }
                        break;
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        // Argument 0 is passed to DeleteVoucher as luu_tbl_xoa. Xoa_vc keeps Add
                        // or Copy as the action, because it only replaces None or View.
                        Xoa_vc(0);
                        iRow = iRow_old;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                        break;
                }
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                // Grid columns and the invoice-series state are refreshed for the voucher now
                // shown.
                UpdateQSHD(StartupBase.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString(), IsNd51);
            }
            TabInfo.SelectedIndex = 0;
            currActionTask = ActionTask.None;
            // When the form was opened with IS_CAL_FROM_CL_KK set to "1", cancelling closes it.
            if (App.IS_CAL_FROM_CL_KK == "1")
            {
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0 || StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() == "")
                    base.Close();
            }
        }

        /// <summary>
        /// Cancels the current invoice. It checks the series, asks the user to log in again, saves
        /// the voucher with status 3 and posts it in the background.
        /// </summary>
        private void V_HuyHD()
        {
            try
            {
                bool alert = false;
                if (C_QS != null && C_NgayHT != null)
                {
                    // CheckQS is given the series, the date as yyyyMMdd and the user id. Result 1
                    // means the start date of the series is not valid and 2 means the user's right
                    // to it is not valid; both stop the process.
                    int qsValid = StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), Convert.ToInt16(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString()));

                    if (qsValid == 1)
                    {
                        ExMessageBox.Show(1320, "Ngày bắt đầu sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        alert = true;
                    }
                    else if (qsValid == 2)
                    {
                        ExMessageBox.Show(1325, "Quyền sử dụng ký hiệu hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        alert = true;
                    }
                }


                if (!alert)
                {
                    // The save happens only after a successful login in the dialog.
                    FrmLogin login = new FrmLogin();
                    login.ShowDialog();
                    if (login.IsLogined)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;
                        // The header is sent as a one-row copy of the table, saved into the header
                        // table named in the voucher settings with key stt_rec.
                        DataTable dt = StartUpTrans.DsTrans.Tables[0].Clone();
                        dt.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                        if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dt, "stt_rec;row_id"))
                        {
                            ExMessageBox.Show(1330, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        DataTable dt2 = StartUpTrans.DsTrans.Tables[1].Clone();
                        // Each visible detail row gets the header's date, number and voucher type,
                        // both in the view itself and in the copy being saved.
                        foreach (DataRowView dr in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            dr["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            dr["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            dr["ma_ct"] = StartUpTrans.Ma_ct;
                            dt2.Rows.Add(dr.Row.ItemArray);
                        }
                        if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dt2, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(1330, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        // The key is read into a local before the thread starts. The thread then
                        // sets the shared postStt_rec and calls Post.
                        string _stt_rec1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                        new Thread(() =>
                        {
                            postStt_rec = _stt_rec1;
                            Post();
                        }).Start();
                        WritePhLog(ActionTask.Delete, "V_HuyHD");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Deletes the voucher in the view through StartUp.DeleteVoucher, then removes its rows
        /// from both local tables and moves to a neighbouring voucher.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            // Only None or View becomes Delete. Add or Copy is kept, so DeleteVoucher learns that
            // an unsaved voucher is being removed.
            if (currActionTask == ActionTask.None || currActionTask == ActionTask.View)
                currActionTask = ActionTask.Delete;
            try
            {
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                // UpdateTkSd13(1, 0) runs before the delete.
                StartUpTrans.UpdateTkSd13(1, 0);
                string strMa_qs = txtMa_qs.Text;
                StartUp.DeleteVoucher(stt_rec, strMa_qs, currActionTask, IsNd51, luu_tbl_xoa);
                // The view is moved to the first row's key before the row at iRow is removed.
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] drs = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow dr in drs)
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(dr);
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    txtNgay_ct.Text = "";
                    // If the last row was removed, the index steps back one. For example, with 5
                    // rows and iRow 4, 4 rows remain, 4 > 3, so iRow becomes 3.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Reset even when the delete throws, because the catch does not return.
            currActionTask = ActionTask.None;
        }

        /// <summary>
        /// Deletes the shown voucher, writing the log entry before the delete itself. A voucher
        /// with an empty key is skipped.
        /// </summary>
        private void V_Xoa()
        {
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;
            WritePhLog(ActionTask.Delete, "V_Xoa");
            // Argument 1, against 0 when V_Huy removes an unsaved voucher.
            Xoa_vc(1);
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            LoadGiaPX();
            // Same close rule as in V_Huy when IS_CAL_FROM_CL_KK is "1".
            if (App.IS_CAL_FROM_CL_KK == "1")
            {
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count> 0 || StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString()=="")
                    base.Close();
            }
        }

        /// <summary>
        /// Sets the invoice exchange rate only for vouchers without an e-invoice.
        /// </summary>
        private void setTy_gia_hd(string ma_nt)
        {
            if (!IsEInvoice)
            {
                // With VND as base, a VND voucher gets 1 and any other currency copies ty_giaf.
                // With another base, only M_RELEASED_FC "1" with a VND voucher sets 1, and every
                // other case leaves the value unchanged.
                if (StartUpTrans.M_ma_nt0.Equals("VND"))
                {
                    if (ma_nt.Equals("VND"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    else
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                }
                else
                {
                    if (StartUp.M_RELEASED_FC.Equals("1"))
                    {
                        if (ma_nt.Equals("VND"))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    }
                }
                        
            }
        }
    }
}

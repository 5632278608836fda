/*
 * Runs the voucher actions for this form (new, edit, cancel, delete, invoice cancellation) and
 * sets the invoice exchange rate, all against StartUpTrans.DsTrans, where Tables[0] holds master
 * rows and Tables[1] holds detail rows linked by stt_rec. StartUp.DataFilter narrows both
 * DefaultViews to one voucher, so DefaultView[0] of Tables[0] is the voucher currently shown,
 * while iRow indexes that same voucher in Tables[0].Rows. FormTrans.currActionTask carries the
 * action between calls: V_Moi sets Add and V_Sua sets Edit with a DsVitual snapshot, and V_Huy
 * reads that value to either restore the snapshot or delete the unsaved voucher through Xoa_vc.
 * Each path ends by resetting the action to Carcel or leaving it for the next step, and then
 * refreshes the buttons through LoadButtonPhatHanh.
 */
using System;
using FrmLogin = INCTPXE.FrmLogin;
using System.Collections.Generic;
using System.Linq;
using INSocthda.Components;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Windows;
using Infragistics.Windows.Editors.Events;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Controls;
using SmVoucherLib;
using SmDefine;
using Infragistics.Windows.Licensing;
using JalroTra;
using static JalroTra.Sys;
using SmErrorLib;
using Smdmdoc;

using Microsoft.Win32;
using System.Security.Cryptography;
using Arttpb;
using System.Windows.Interop;
using SmReport;
using System.Threading;
using System.Net.Mail;
using System.Windows.Media.Effects;
using System.Xml.Xsl;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;
using LordeVik;
namespace INSocthda
{
    /// <summary>
    /// Interaction logic for FrmINSocthda.xaml
    /// </summary>
    public partial class FrmINSocthda : FormTrans
    {
        /// <summary>
        /// Creates a voucher in memory: it gets an ID from DataProvider.NewTrans, builds one master
        /// row and one detail row with default values, appends both to DsTrans, points iRow at the
        /// new master and filters the views to it. If NewTrans returns null or empty, no rows are
        /// added, but the refresh from LoadButtonPhatHanh onward still runs on whatever voucher the
        /// view already shows.
        /// </summary>
        private void V_Moi()
        {
            try
            {
                // Set first, so that a cancel from V_Huy takes the Add branch and removes this
                // voucher through Xoa_vc.
                FormTrans.currActionTask = ActionTask.Add;

                string newID = DataProvider.NewTrans(StartUp.SysObj, StartUpTrans.Ma_ct, Option.M_WS_ID);

                if (!string.IsNullOrEmpty(newID))
                {
                    // Whole-set copy held only while the new rows are set up. It is cleared again
                    // once setup ends, and V_Huy's Add branch never reads it.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();

                    row["stt_rec"] = newID;
                    row["ma_ct"] = StartUpTrans.Ma_ct;
                    row["row_id"] = 0;
                    // The date already in the form is reused only when CheckValidNgayKs accepts
                    // it; otherwise today's date is used.
                    if (LorlaNor.SysFunc.CheckValidNgayKs(StartUp.SysObj, gbInv.txtNgay_ct.dValue))
                        row["ngay_ct"] = gbInv.txtNgay_ct.dValue.Date;
                    else
                        row["ngay_ct"] = DateTime.Now.Date;
                    row["ma_gd"] = "1";
                    #region tự điền
                    // The count is taken before the new row is added. A table holding exactly one
                    // row is the same case Xoa_vc refuses to delete from, and here the defaults
                    // come from the voucher type's DmctInfo instead of from another voucher.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        row["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        row["ma_gd_hd"] = StartUpTrans.DmctInfo["ma_gd"];
                        row["ma_qs"] = GetDMQS(StartUp.SysObj, StartUpTrans.Ma_ct, System.Convert.ToDateTime(row["ngay_ct"]), User.M_User_Id);
                        row["ma_qs_px"] = "";

                    }
                    else
                    {
                        // The view is still filtered to the previously shown voucher at this
                        // point, so the header values (currency, serial, tax code and rate, tax
                        // account, ledger) are carried over from it.
                        row["ma_gd_hd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd_hd"];
                        row["ma_nt"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"];
                        row["so_seri"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"];
                        row["ma_thue"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_thue"];
                        row["thue_suat"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["thue_suat"];
                        row["tk_thue_co"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tk_thue_co"];
                        row["loai_tk_co"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tk_co"];
                        // The earlier voucher's trimmed ma_qs is passed to GetDMQS as an extra
                        // argument, unlike the first-row branch.
                        row["ma_qs"] = GetDMQS(StartUp.SysObj, StartUpTrans.Ma_ct, System.Convert.ToDateTime(row["ngay_ct"]), User.M_User_Id, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim());
                        row["ma_qs_px"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs_px"];
                    }
                    row["so_ct_px"] = "";
                    // For the base currency both rates become 1. For any other currency only
                    // ty_giaf is looked up from the currency and voucher date, and ty_gia is left
                    // unset.
                    if (row["ma_nt"].ToString().Trim().Equals(Option.M_MA_NT0))
                    {
                        row["ty_gia"] =1;
                        row["ty_giaf"] =1;
                    }
                    else
                        row["ty_giaf"] = StartUp.GetRates(row["ma_nt"].ToString().Trim(), System.Convert.ToDateTime(row["ngay_ct"]).Date);
                    #endregion 
                    // E-invoice fields start as not used and empty, and status takes the posting
                    // code configured for this voucher type.
                    row["sd_hddt_yn"] = 0;
                    row["tinh_trang_hddt"] = 0;
                    row["mau_hddt"] = DBNull.Value;
                    row["so_seri_hddt"] = DBNull.Value;
                    row["so_ct_hddt"] = DBNull.Value;
                    row["status"] = StartUpTrans.DmctInfo["ma_post"];

                    // Every flag and total starts at 0 rather than DBNull.
                    row["sua_tien"] = 0;
                    row["px_gia_dd"] = 0;
                    row["sua_tkthue"] = 0;
                    row["sua_thue"] = 0;
                    row["tinh_ck"] = 0;
                    row["t_tien"] = 0;
                    row["t_tien_nt"] = 0;
                    row["t_tien2"] = 0;
                    row["t_tien_nt2"] = 0;
                    row["t_tien_sau_ck"] = 0;
                    row["t_tien_sau_ck_nt"] = 0;
                    row["t_thue"] = 0;
                    row["t_thue_nt"] = 0;
                    row["t_ck"] = 0;
                    row["t_ck_nt"] = 0;
                    row["han_tt"] = 0;
                    row["sl_in"] = 0;
                    row["isrecieve_mail"] = 0;
                    row["is_show_vat"] = 0;
                    row["is_qlinso"] = 1;
                    DataRow row1 = StartUpTrans.DsTrans.Tables[1].NewRow();
                    row1["stt_rec"] = newID;
                    // The first detail line gets sequence number 1, formatted with
                    // M_FORMAT_STT_REC0.
                    row1["stt_rec0"] = string.Format(Var.M_FORMAT_STT_REC0, 1);
                    row1["ma_ct"] = StartUpTrans.Ma_ct;
                    row1["ngay_ct"] = row["ngay_ct"];
                    // The warehouse is copied from the first detail line of the previously shown
                    // voucher, when that voucher has one.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        row1["ma_kho_i"] = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"];
                    row1["so_luong"] = 0;
                    row1["gia_nt"] = 0;
                    row1["tien_nt"] = 0;
                    row1["gia"] = 0;
                    row1["tien"] = 0;
                    row1["tl_ck"] = 0;
                    row1["ck"] = 0;
                    row1["ck_nt"] = 0;
                    row1["gia_nt2"] = 0;
                    row1["tien_nt2"] = 0;
                    row1["gia2"] = 0;
                    row1["tien2"] = 0;
                    row1["km_ck"] = 0;

                    // Runs while row1 is still detached, before either row is added to its table.
                    LoadDmfixDmkho(row1, "ma_kho_i");
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(row);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(row1);
                    // The old position is kept so that V_Huy can return to it after the new
                    // voucher is cancelled.
                    iRow_old = iRow;
                    // The new master is the last row of Tables[0]. For example, with 5 existing
                    // rows it sits at index 5.
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    GrdLayoutInv.txtSoDuKH.Value = 0;
                    // In the first-row branch ma_thue is never assigned, so it becomes an empty
                    // string here instead of staying DBNull.
                    if (row["ma_thue"] == null || row["ma_thue"] == DBNull.Value || row["ma_thue"].ToString().Trim() == "")
                    {
                        row["ma_thue"] = "";
                    }
                    // From here on, DefaultView[0] refers to the new voucher, which is what the
                    // calls below read.
                    StartUp.DataFilter(newID);
                    IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
                    InitVcIssue();
                    DsVitual = null;

                    IsInEditMode.Value = true;
                    
                    // Queued at Background priority, so it runs after the dispatcher has handled
                    // pending higher-priority work such as binding and layout. The ledger lookup's
                    // result row then decides sd_hddt_yn from its is_hddt value.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        gbInv.txtMa_qs.SearchInit();
                        DataRow r = gbInv.txtMa_qs.RowResult;
                        if (r != null)
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = GetSd_hddt_yn(r["is_hddt"]);
                        tabctrlMain.SelectedIndex = 0;
                    }));
                }
                
                // Runs even when no ID was obtained. If the view is empty, reading DefaultView[0]
                // below throws, and the error ends in the catch block.
                LoadButtonPhatHanh();
                GrdLayoutInv.OnNew();
                GrdLayoutpx.OnNew();
                var ma_gd_hd = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd_hd"].ToString();
                SetDkloc_ma_vt(ma_gd_hd);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Enters edit mode for the shown voucher. With no rows it shows a message, and with
        /// exactly one row in Tables[0] it does nothing.
        /// </summary>
        private void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(445, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 1)
            {
                DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                SqlCommand cmdCheck = new SqlCommand();
                // Rereads stt_rec_pt from the master table named by m_phdbf. If the database holds
                // no payment link, the four payment fields are cleared in memory before the check
                // below uses them.
                cmdCheck.CommandText = @"SELECT stt_rec_pt FROM " + StartUpTrans.DmctInfo["m_phdbf"].ToString() + " WHERE stt_rec LIKE @stt_rec";
                cmdCheck.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = dr["stt_rec"].ToString().Trim();
                if (Sql.ExcuteReader(cmdCheck).Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim().Equals(""))
                {
                    dr["ma_qs_pt"] = string.Empty;
                    dr["so_ct_pt"] = string.Empty;
                    dr["ma_ct_pt"] = string.Empty;
                    dr["stt_rec_pt"] = string.Empty;
                }
                string sttrecpt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim();
                // A voucher that is still linked to a payment needs confirmation, and the default
                // answer is No.
                if (!string.IsNullOrEmpty(sttrecpt))
                {
                    if (ExMessageBox.Show(150, "Hóa đơn đã được thanh toán. Có sửa không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                    {
                        // On No, the stored procedure UpdateSysFlag runs with flag 'P' for this
                        // voucher, and the method returns without entering edit mode.
                        SqlCommand cmd = new SqlCommand("EXEC UpdateSysFlag @ma_ct, @stt_rec, 'P'");
                        cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                        Sql.ExcuteNonQuery(cmd);
                        return;
                    }
                }
                // Edit marks this as an edit of an existing voucher. V_Huy depends on this value
                // to restore from DsVitual.
                FormTrans.currActionTask = ActionTask.Edit;

                // Takes a snapshot of only the filtered master row and its detail rows. V_Huy
                // restores from this when the edit is cancelled while the action is Edit.
                DsVitual = new DataSet();
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                IsInEditMode.Value = true;
                // Edit mode is shown as e-invoice mode whenever IsEInvoice is set for this
                // voucher.
                IsInEInvoice.Value = IsEInvoice;
                if (tabctrlMain.SelectedIndex > 0)
                    tabctrlMain.SelectedIndex = 0;

                // The customer lookup is re-initialised and its lost-focus handler is called
                // directly with null arguments, so its logic runs for the current customer code
                // without a real focus change.
                GrdLayoutInv.txtMa_kh.SearchInit();
                GrdLayoutInv.txtMa_kh_PreviewLostFocus(null, null);
                LoadButtonPhatHanh();
                GrdLayoutInv.OnEdit();
                GrdLayoutpx.OnEdit();
                var ma_gd_hd = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd_hd"].ToString();
                SetDkloc_ma_vt(ma_gd_hd);
                // Called here without arguments, whereas Xoa_vc passes "2".
                UpdateTonKho();
            }
        }

        /// <summary>
        /// Cancels the current action and switches edit mode off. What it does depends on
        /// currActionTask: Edit restores the DsVitual snapshot, while Add or Copy deletes the
        /// unsaved voucher. Afterwards the action is reset to Carcel.
        /// </summary>
        private void V_Huy()
        {
            IsInEditMode.Value = false;
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
            {
                // The action is kept before Xoa_vc can change currActionTask, so the log entry
                // records whether an Add or a Copy was cancelled.
                var act_VITUAL = FormTrans.currActionTask;
                switch (FormTrans.currActionTask)
                {
                    case ActionTask.Edit:
                        if (DsVitual != null)
                        {
                            // The ID is read while the view is still filtered to the edited
                            // voucher. After the next line, DefaultView[0] points at the voucher
                            // in Rows[0].
                            var rowId = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                            if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                            {
                                // Every detail row of the edited voucher is dropped, and the
                                // snapshot's detail rows are merged back in their place.
                                DataRow[] listRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + rowId + "'");
                                foreach (DataRow dataRow in listRows)
                                {
                                    StartUpTrans.DsTrans.Tables[1].Rows.Remove(dataRow);
                                }
                            }
                            // Assumes iRow still indexes the edited voucher's master row.
                            // Overwriting ItemArray restores every master column from the single
                            // snapshot row.
                            StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray = DsVitual.Tables[0].Rows[0].ItemArray;
                            StartUpTrans.DsTrans.Tables[1].Merge(DsVitual.Tables[1]);
                            StartUp.DataFilter(rowId);



                            var doc_ids = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                            // Calls Dmdoc.Clean with the voucher ID and the doc_ids of the
                            // restored master row.
                            Dmdoc.Clean(rowId, doc_ids);
                        }
                        break;
                    case ActionTask.Add:
                    case ActionTask.Copy:
                        // Parameter 0 marks the deletion as not started from the list tab.
                        // Example: 5 rows existed and iRow_old was 2, so the new voucher sat at
                        // index 5. Xoa_vc removes it and moves iRow to 4, and the next lines then
                        // put iRow back to 2 and filter to that voucher.
                        Xoa_vc(0);
                        WritePhLog(act_VITUAL, "V_Huy");
                        iRow = iRow_old;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                        break;
                }
                IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
            }
            TabInfo.SelectedIndex = (0);
            // Carcel is the idle state that Xoa_vc and V_Xoa treat as a plain delete.
            FormTrans.currActionTask = ActionTask.Carcel;
            LoadButtonPhatHanh();
            LoadDataDu13();
        }

        /// <summary>
        /// Xoa chung tu
        /// </summary>
        /// <param name="luu_tbl_xoa">luu_tbl_xoa=1 neu thuc hien hanh dong xoa o tab danh sach</param>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            // When Tables[0] holds exactly one row, nothing is deleted and the action is left
            // unchanged.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                return;

            // Only an idle or view state becomes Delete. Add, Copy and Edit are passed on
            // unchanged, so DeleteVoucher can tell a cancelled new voucher from a real deletion.
            if (FormTrans.currActionTask == ActionTask.Carcel || FormTrans.currActionTask == ActionTask.View)
                FormTrans.currActionTask = ActionTask.Delete;
            try
            {
                // The ID is read from the filtered view before the views are refiltered to Rows[0]
                // below.
                var stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                StartUpTrans.UpdateTkSd13(1, 0);
                StartUp.DeleteVoucher(stt_rec, gbInv.txtMa_qs.Text, FormTrans.currActionTask, IsNd51, luu_tbl_xoa);
                UpdateStatusHd();
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                #region Xoa
                // xoa row 
                {
                    // Removes the master row by iRow, not by stt_rec, so iRow must point at the
                    // voucher read above.
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                }
                // xoa row detail
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] listRows = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow dataRow in listRows)
                    {
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(dataRow);
                    }
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    gbInv.txtNgay_ct.Text = "";
                    // The selection moves back one only when the deleted row was the last one.
                    // Example: 4 rows remain, so an iRow of 4 becomes 3, and an iRow of 1 stays 1
                    // and now shows the voucher that followed.
                    iRow = (iRow <= StartUpTrans.DsTrans.Tables[0].Rows.Count - 1) ? iRow : iRow - 1;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
                UpdateTonKho("2");
                #endregion
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Reset even after an exception has been logged, so the form never stays in Delete.
            FormTrans.currActionTask = ActionTask.Carcel;
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// Deletes the shown voucher from the list tab. Nothing happens when its stt_rec is empty.
        /// A linked payment is handled first: it is either deleted or run through Update-pt1,
        /// depending on the user's answer.
        /// </summary>
        private void V_Xoa()
        {
            #region kiem tra

            DataRowView drcv1 = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                return;


            if (!string.IsNullOrEmpty(drcv1["stt_rec_pt"].ToString().Trim()))
            {
                if (ExMessageBox.Show(391, "Hóa đơn đã được thanh toán, có muốn xóa phiếu thanh toán hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    // A failure while logging the payment deletion is ignored, so DeletePT still
                    // runs.
                    try
                    {
                        WritePhLog(ActionTask.Delete, drcv1["stt_rec_pc"].ToString(), drcv1["ma_ct_pc"].ToString(), (DateTime)drcv1["ngay_ct"], drcv1["so_ct_pt"].ToString(), drcv1["status"].ToString(), "V_Xoa_HDA");
                    }
                    catch (Exception)
                    {
                    }
                    StartUp.DeletePT(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_pt"].ToString().Trim());
                }
                else
                {
                    // On No, the payment is kept, and the procedure Update-pt1 is called with the
                    // payment's stt_rec as an 11-character parameter.
                    string strCommand = @"exec [dbo].[Update-pt1] @stt_rec;";
                    SqlCommand cmd = new SqlCommand(strCommand);
                    cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_pt"].ToString().Trim();
                    Sql.ExcuteNonQuery(cmd);
                }
            }

            #endregion kiem tra

            WritePhLog(ActionTask.Delete, "V_Xoa");
            // Parameter 1 marks a deletion from the list tab, as the Xoa_vc summary describes. The
            // log entry above is written before this call.
            Xoa_vc(1);
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        /// <summary>
        /// Cancels the shown invoice. It first checks the book and date controls, then asks for a
        /// login, writes status 3 to the master row, saves the master and detail rows, and posts
        /// the voucher on a separate thread.
        /// </summary>
        private void V_HuyHD()
        {
            try
            {
                bool isValid = false;
                // If either control is null, the book check is skipped and the flow goes straight
                // to login.
                if (C_QS != null && (object)C_NgayHT != null)
                {
                    int checkRes = StartUpTrans.CheckQS(C_QS.Text, C_NgayHT.dValue.ToString("yyyyMMdd"), User.M_User_Id);
                    // isValid is set to true when a check fails, and true stops the cancellation.
                    // Codes 1 and 2 each show their own message, and any other code lets the flow
                    // continue.
                    if (checkRes == 1)
                    {
                        ExMessageBox.Show(460, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        isValid = true;
                    }
                    else if (checkRes == 2)
                    {
                        ExMessageBox.Show(465, "Quyền sử dụng quyển sổ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        isValid = true;
                    }
                }
                if (!isValid)
                {
                    FrmLogin frmLogin = new FrmLogin();
                    frmLogin.ShowDialog();
                    // Nothing is saved unless the login dialog reports a successful login.
                    if (frmLogin.IsLogined)
                    {
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"] = 3;

                        // Only the shown master row is copied into a clone of Tables[0] and saved
                        // to the m_phdbf table keyed by stt_rec. A failed save shows a message and
                        // stops the method before the details are touched.
                        DataTable dtbl = StartUpTrans.DsTrans.Tables[0].Clone();
                        dtbl.Rows.Add(StartUpTrans.DsTrans.Tables[0].DefaultView[0].Row.ItemArray);
                        if (!DataProvider.UpdateDataTable(StartUpTrans.DmctInfo["m_phdbf"].ToString(), "stt_rec", dtbl, "stt_rec;row_id"))
                        {
                            ExMessageBox.Show(470, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        DataTable dtbl1 = StartUpTrans.DsTrans.Tables[1].Clone();
                        // Each detail line in the view is stamped with the master's date, number
                        // and voucher code before it is copied. These writes also change the rows
                        // in DsTrans, because vw is a view over them.
                        foreach (DataRowView vw in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            vw["ngay_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"];
                            vw["so_ct"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"];
                            vw["ma_ct"] = StartUpTrans.Ma_ct;
                            dtbl1.Rows.Add(vw.Row.ItemArray);
                        }

                        if (!DataProvider.UpdateCtTable(StartUpTrans.DmctInfo["m_ctdbf"].ToString(), dtbl1, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()))
                        {
                            ExMessageBox.Show(470, "Lưu không thành công, kiểm tra lại dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        // Post(0) runs on a new thread, so the log entry and the button refresh
                        // happen without waiting for posting to finish.
                        ThreadStart thrStart = new ThreadStart(() =>
                        {
                            Post(0);
                        });
                        new Thread(thrStart).Start();
                        WritePhLog(ActionTask.Save, "V_HuyHD");
                    }
                }
            }
            catch (Exception ex)
            {

                ErrorLog.CatchMessage(ex);
            }
            // Runs after a success, a refusal, a failed save reported by exception, or a logged
            // exception, but not after an early return on a failed save.
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// Sets ty_gia_hd on the shown master row and leaves it unchanged for e-invoices. When the
        /// base currency is VND, a VND voucher gets 1 and any other currency copies ty_giaf, so a
        /// USD voucher with ty_giaf 24.5 gets 24.5. When the base currency is not VND, only a VND
        /// voucher with M_RELEASED_FC equal to "1" is changed, to 1.
        /// </summary>
        public void setTy_gia_hd(string ma_nt)
        {
            if (IsEInvoice)
                return;
            if (Option.M_MA_NT0.Equals("VND"))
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

/*
 * Drives the toolbar actions of a purchase receipt voucher form: new, copy, edit, cancel, delete,
 * search, browse and print. All of them work on the shared dataset StartUpTrans.DsTrans, where
 * Tables[0] holds voucher headers and Tables[1] and Tables[2] hold detail lines linked by stt_rec.
 * StartUp.DataFilter narrows the views to one voucher, so DefaultView[0] of the header table is
 * the voucher on screen, while iRow tracks that header's index in Rows and OldiRow keeps the
 * previous one so a cancelled add or copy can return to it. currActionTask records the current
 * mode, and V_Sua saves a backup through BackupVoucher that V_Huy later restores from DsBackup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Infragistics.Windows.DataPresenter;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using SmErrorLib;
using LorlaNor;
using SmWeb;
using Smdmdoc;
using SmcbnvLib;
using SeldaVia;
using DalnoLio;
using SmVcLib4;
using SmDefine;
using SmReport4;
using LandeVia;
using POCTPNB.Properties;
using System.Data.SqlTypes;

namespace POCTPNB
{
	/// <summary>
	/// Interaction logic for FrmPoctpnb.xaml
	/// </summary>
	public partial class FrmPoctpnb : FormTrans
	{
        #region Action In Main Form
        /// <summary>
        /// Builds an unsaved header row with default values and one empty detail line, then makes
        /// it the current voucher in edit mode.
        /// </summary>
        void V_Moi()
        {
            try
            {
                // If no key comes back, nothing is added, but currActionTask has already been set
                // to Add.
                string newSttRec = DataProvider.NewTrans(StartupBase.Ma_ct, Sys.Option.M_WS_ID);
                currActionTask = ActionTask.Add;
                if (!string.IsNullOrEmpty(newSttRec))
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
                    // The voucher shown before the new row exists; its currency and series are
                    // carried into the new one below.
                    DataRowView rv = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                    VcData.DacoPNC = false;

                    DataRow newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                    newRow["stt_rec"] = newSttRec;
                    newRow["ma_ct"] = StartupBase.Ma_ct;
                    newRow["loai_pb"] = 1;  //Loai pb cho phieu nhap va phieu bao co
                    newRow["co_nhac_viec"] = 0;
                    // The entered date is kept only when it passes the closing-date check;
                    // otherwise the new voucher is dated today.
                    if (SysFunc.CheckValidNgayKs(this.txtNgay_ct.dValue))
                        newRow["ngay_ct"] = this.txtNgay_ct.dValue.Date;
                    else
                        newRow["ngay_ct"] = DateTime.Now.Date;

                    newRow["status"] = StartUpTrans.DmctInfo["ma_post"];

                    // The count is read before the new row is added. With exactly one row already
                    // present, currency comes from the voucher-type settings and the series is
                    // chosen without a hint. Otherwise both follow the voucher currently shown.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        newRow["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        newRow["ma_qs"] = GetDMQS(Convert.ToDateTime(newRow["ngay_ct"]), Sys.User.M_User_Id);
                    }
                    else
                    {
                        newRow["ma_nt"] = rv["ma_nt"];
                        newRow["ma_qs"] = GetDMQS(Convert.ToDateTime(newRow["ngay_ct"]), Sys.User.M_User_Id, rv["ma_qs"].ToString().Trim());
                    }
                    newRow["gop_cttt30"] = 0;
                    newRow["sua_tien"] = 0;
                    newRow["cp_thue_ck"] = 0;
                    newRow["tk_thue_nk"] = StartupBase.SysObj.GetOption("M_TK_THUENK");
                    newRow["tk_thue_db"] = StartupBase.SysObj.GetOption("M_TK_THUETTDB");
                    newRow["tk_thue_co"] = StartupBase.SysObj.GetOption("M_TK_THUE_GTGTNK");

                    newRow["ma_gd"] = StartUpTrans.DmctInfo["ma_gd"].ToString();

                    // In the base currency both rates are fixed at 1. Any other currency takes its
                    // ty_giaf rate for the voucher date from the currency list, and ty_gia is not
                    // set here.
                    if (newRow["ma_nt"].ToString().Trim().Equals(Sys.Option.M_MA_NT0.Trim()))
                    {
                        newRow["ty_gia"] = 1;
                        newRow["ty_giaf"] = 1;
                    }
                    else
                        newRow["ty_giaf"] = Sys.Data.Dmnt.GetRates(newRow["ma_nt"].ToString().Trim(), Convert.ToDateTime(newRow["ngay_ct"]).Date);
                    newRow["status"] = StartUpTrans.DmctInfo["ma_post"];
                    newRow["t_cp_nt"] = 0;
                    newRow["t_cp"] = 0;
                    newRow["t_nk_nt"] = 0;
                    newRow["t_nk"] = 0;
                    newRow["t_db_nt"] = 0;
                    newRow["t_db"] = 0;
                    newRow["t_tien"] = 0;
                    newRow["t_tien_nt"] = 0;
                    newRow["t_tien0"] = 0;
                    newRow["t_tien_nt0"] = 0;
                    newRow["t_ck"] = 0;
                    newRow["t_ck_nt"] = 0;
                    newRow["t_tien_sau_ck"] = 0;
                    newRow["t_tien_sau_ck_nt"] = 0;
                    newRow["t_thue_nt"] = 0;
                    newRow["t_thue"] = 0;
                    newRow["t_tt_nt"] = 0;
                    newRow["t_tt"] = 0;
                    newRow["t_tc_nt"] = 0;
                    newRow["t_tc"] = 0;
                    // Them moi
                    newRow["ty_gia_hq"] = newRow["ty_gia"];
                    newRow["ty_gia_hqf"] = newRow["ty_giaf"];
                    newRow["loai_pthq"] = 1;
                    newRow["t_pthq_nt"] = 0;
                    newRow["t_pthq"] = 0;
                    newRow["t_thue_bvmt_nt"] = 0;
                    newRow["t_thue_bvmt"] = 0;

                    newRow["so_ct_pb"] = "";

                    // The row is appended, so its index is Rows.Count - 1, which becomes iRow
                    // below.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(newRow);

                    // Filtering must come before NewRowCt, because NewRowCt reads the new key from
                    // DefaultView[0].
                    StartUp.DataFilter(newSttRec);
                    NewRowCt();
                    this.txtngay_lct.Text = "";
                    OldiRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    IsInEditMode.Value = true;
                    // The customer name field stays editable when M_ong_ba is "1" or the voucher
                    // has no doi_tac_dmkh value.
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());
                    this.TabInfo.SelectedIndex = 0;
                    comNhacviec.OnNew();
                    ChkSuaTien.IsChecked = false;
                    // Keeps the first visible detail line's warehouse so NewRowCt can fall back to
                    // it when the detail view is empty.
                    if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                        Old_ma_kho = StartUpTrans.DsTrans.Tables[1].DefaultView[0]["ma_kho_i"].ToString();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Runs only when the current voucher has a key and the copy dialog is confirmed. The
        /// dialog supplies the new date through the static FrmPoctpnbCopy.ngay_ct.
        /// </summary>
        void V_Copy()
        {

            if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;
            FrmPoctpnbCopy frm = new FrmPoctpnbCopy();
            if (M_LAN != "V") frm.Title = "Copy";
            if (frm.ShowDialog() != true) return;
            OnCopy();
            comNhacviec.OnCopy();
        }

        /// <summary>
        /// Clones the header at iRow and its Tables[1] lines under a new key. Links, tax totals and
        /// attachments are reset, and Tables[2] lines are not copied.
        /// </summary>
        private void OnCopy()
        {
            currActionTask = ActionTask.Copy;

            string newSttRec = DataProvider.NewTrans(StartupBase.Ma_ct, Sys.Option.M_WS_ID);
            if (string.IsNullOrEmpty(newSttRec)) return;

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
            DataRow newRow = StartUpTrans.DsTrans.Tables[0].NewRow();
            // The copy starts as the full ItemArray of the header at iRow, which is expected to be
            // the voucher on screen.
            newRow.ItemArray = StartUpTrans.DsTrans.Tables[0].Rows[iRow].ItemArray;
            VcData.DacoPNC = false;


            newRow["stt_rec"] = newSttRec;
            newRow["ngay_ct"] = FrmPoctpnbCopy.ngay_ct;
            newRow["tk_thue_nk"] = StartupBase.SysObj.GetOption("M_TK_THUENK");
            newRow["tk_thue_db"] = StartupBase.SysObj.GetOption("M_TK_THUETTDB");
            newRow["ngay_lct"] = FrmPoctpnbCopy.ngay_ct;
            newRow["t_thue_nt"] = 0;
            newRow["t_thue"] = 0;
            newRow["gop_cttt30"] = 0;
            // The series is chosen again for the new date, with the old series as a hint. A number
            // is drawn only when a series results; otherwise so_ct is left blank.
            newRow["ma_qs"] = GetDMQS(Convert.ToDateTime(newRow["ngay_ct"]), Sys.User.M_User_Id, newRow["ma_qs"].ToString().Trim());
            if (newRow["ma_qs"].ToString().Trim() != "")
                newRow["so_ct"] = Soct.GetNext(FrmPoctpnbCopy.ngay_ct, newRow["ma_qs"].ToString());
            else
                newRow["so_ct"] = "";
            newRow["so_cttmp"] = newRow["so_ct"];
            newRow["ma_kh_i"] = "";
            newRow["tk_i"] = "";
            newRow["so_ct_pb"] = "";
            newRow["so_ct_kt_info"] = "";
            // The customs fields are normalised through ToDec, and loai_pthq defaults to "1" when
            // blank, so the copy never carries empty values in them.
            newRow["ty_gia_hq"] = Sys.Data.ToDec(newRow["ty_gia_hq"]);
            newRow["ty_gia_hqf"] = Sys.Data.ToDec(newRow["ty_gia_hqf"]);
            newRow["loai_pthq"] = newRow["loai_pthq"].ToString().Trim() == "" ? "1" : newRow["loai_pthq"];
            newRow["t_pthq_nt"] = Sys.Data.ToDec(newRow["t_pthq_nt"]);
            newRow["t_pthq"] = Sys.Data.ToDec(newRow["t_pthq"]);
            newRow["t_thue_bvmt_nt"] = Sys.Data.ToDec(newRow["t_thue_bvmt_nt"]);
            newRow["t_thue_bvmt"] = Sys.Data.ToDec(newRow["t_thue_bvmt"]);
            newRow["doc_ids"] = "";
            newRow["doc_files"] = "";

            StartUpTrans.DsTrans.Tables[0].Rows.Add(newRow);
            if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
            {
                // DataFilter has not yet run, so DefaultView[0] is still the source voucher. That
                // is why this select finds the source's lines. Moving the DataFilter call above
                // this point would select the new voucher instead, which has no lines yet.
                DataRow[] rs = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString() + "'");
                foreach (DataRow ct in rs)
                {
                    //nh syvario doi khac hthong  nn kiem tra tkvt
                    string sTK = check_tk(ct["ma_kho_i"].ToString().Trim(), ct["ma_vt"].ToString().Trim());
                    DataRow newRowCt = StartUpTrans.DsTrans.Tables[1].NewRow();
                    newRowCt.ItemArray = ct.ItemArray;
                    if (sTK.Trim() != string.Empty)
                        newRowCt["tk_vt"] = sTK;
                    newRowCt["stt_rec"] = newSttRec; // stt_rec moi
                    // Links to the hdm document are cleared so the copied lines point to nothing.
                    newRowCt["stt_rec_hdm"] = "";
                    newRowCt["stt_rec0_hdm"] = "";
                    newRowCt["so_hdm"] = "";
                    newRowCt["ma_hdm_i"] = "";
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(newRowCt);
                }
            }
            OldiRow = iRow;
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            // Filtering happens only after the detail rows exist, so the views show the complete
            // copy.
            StartUp.DataFilter(newSttRec);
            IsInEditMode.Value = true;
            CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());
            this.UpdateTonKho();
            UpdateLoaiThueBvmt();
            IsVisibilityFieldsXamDataGrid(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString());
        }

        /// <summary>
        /// Runs a chain of guards before entering edit mode. Any refusal returns without a backup
        /// and without changing mode.
        /// </summary>
        void V_Sua()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(570, "Không có dữ liệu!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (!SysFunc.CheckValidNgayKs(this.txtNgay_ct.dValue))
            {
                ExMessageBox.Show(575, "Ngày hạch toán phải sau ngày khóa sổ!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Records whether cost vouchers already exist for this receipt, using
            // StartUp.CheckCocp.
            VcData.DacoPNC = StartUp.CheckCocp(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());

            // With M_SD_THUE_BVMT at 0, a voucher whose t_thue_bvmt is not zero asks for
            // confirmation. No is the default button.
            if (StartUp.M_SD_THUE_BVMT == 0)//khi su dung thue bvmt mau bc
            {
                //kiem tra neu co t_thue_bvmt!=0 thi ko cho soa
                decimal t_thue_bvmt = Sys.Data.ToDec(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_bvmt"]);
                if (t_thue_bvmt != decimal.Zero)
                {
                    if (ExMessageBox.Show(250418, "Chứng từ phát sinh dòng chi tiết có thuế bvmt, cần thay đổi mẫu đầy đủ.Có tiếp tục sửa chứng từ không!", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
                        return;
                }
            }

            // This is queued at background priority, so it runs after the method returns,
            // including after the early returns below.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { 
                txtMa_kh.IsFocus = true;
                if (string.IsNullOrEmpty(txtloai_pthq.Text.Trim()))
                    txtloai_pthq.Text = "1";
            }));

            // kiem tra phieu nhap da lap hoa don chua
            SqlCommand cmd = new SqlCommand();
            // Any invoice line in ct33 that has a header in ph33 and points to this receipt
            // through stt_rec_pn blocks the edit.
            cmd.CommandText = "SELECT 1 FROM dbo.ct33 a INNER JOIN dbo.ph33 b ON b.stt_rec = a.stt_rec WHERE a.stt_rec_pn = @stt_rec";
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            if (Sql.ExcuteReader(cmd).Tables[0].Rows.Count != 0)
            {
                ExMessageBox.Show(1030, "Phiếu nhập mua đã được lập hóa đơn. Phải xóa chứng từ hóa đơn trước!", MessageBoxButton.OK, MessageBoxImage.Information);
                // kiem tra phieu nhap kho co tinh chat mua thi update sysflag
                SqlCommand cmd1 = new SqlCommand("EXEC UpdateSysFlag @ma_ct, @stt_rec, 'P'");
                cmd1.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartupBase.Ma_ct;
                cmd1.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                Sql.ExcuteNonQuery(cmd1);
                return;
            }

            if (DacoCpPb(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                if (ExMessageBox.Show(5524, "Đã có chứng từ chi phí, có muốn sửa lại phiếu nhập hay không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                    return;


            // Editing also stops when VcChecker reports hidden values. The flag passed tells it
            // whether M_AP_CK is 1.
            if (VcChecker.ContainsHiddenValues(StartUp.M_AP_CK == 1))
                return;
            // The backup is taken only after every guard has passed, and before the mode changes,
            // because V_Huy's Edit branch restores from it.
            BackupVoucher();
            currActionTask = ActionTask.Edit;
            this.UpdateTonKho();
            UpdateLoaiThueBvmt();
            IsInEditMode.Value = true;
            CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());

            // Voucher_Ma_nt0 carries the currency code and whether it equals the base currency
            // M_MA_NT0.
            var valueEditor = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim();
            Voucher_Ma_nt0.Text = valueEditor;
            Voucher_Ma_nt0.Value = valueEditor.Equals(Sys.Option.M_MA_NT0);
        }

        /// <summary>
        /// Calls CoCPhiPb. Returns true only when the first cell of its first result row is "1",
        /// and false when no dataset comes back.
        /// </summary>
        private bool DacoCpPb(string stt_rec)
        {
            SqlCommand cmd = new SqlCommand("exec [dbo].CoCPhiPb @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            DataSet ds = Sql.ExcuteReader(cmd);
            if (ds != null)
                if (ds.Tables[0].Rows[0][0].ToString().Trim() == "1") return true;
            return false;
        }

        /// <summary>
        /// Leaves edit mode. For an edit it puts back the backed-up voucher; for an add or copy it
        /// deletes the unsaved voucher and returns to OldiRow. An empty header table returns at
        /// once, and then loaddataDu13 is skipped.
        /// </summary>
        void V_Huy()
        {
            IsInEditMode.Value = false;
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                return;
            }
            switch (currActionTask)
            {
                case ActionTask.Edit:
                    currActionTask = ActionTask.View;
                    // The first header row's key is taken for the views before the edited
                    // voucher's rows are removed. masterSttRec keeps the edited voucher's own key
                    // for the steps after.
                    String masterSttRecBackup = StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString();
                    String masterSttRec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                    StartUp.DataFilter(masterSttRecBackup);
	                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                	{
                	    DataRow[] rs = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + masterSttRec + "'");
                    	foreach (DataRow ct in rs)
	                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(ct);
	                }
	                if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
	                {
	                    DataRow[] rs = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + masterSttRec + "'");
                        foreach (DataRow ct in rs)
                            StartUpTrans.DsTrans.Tables[2].Rows.Remove(ct);
                    }

                    // The header is removed and a copy of the backup is inserted at the same
                    // index, so iRow still points to this voucher.
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);    // Xoa header
                    DataRow row = StartUpTrans.DsTrans.Tables[0].NewRow();
                    row.ItemArray = DsBackup.Tables[0].Rows[0].ItemArray;
                    StartUpTrans.DsTrans.Tables[0].Rows.InsertAt(row, iRow); // Phuc hoi du lieu header
                    
                    StartUp.DataFilter(masterSttRec);
                    // Merge brings the backed-up detail lines back after the edited ones were
                    // removed above.
                    StartUpTrans.DsTrans.Tables[1].Merge(DsBackup.Tables[1]); // Phuc hoi du lieu detail
                    StartUpTrans.DsTrans.Tables[2].Merge(DsBackup.Tables[2]); // Phuc hoi du lieu detail 2
                    
                    String doc_stt_recs = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doc_ids"].ToString().Trim();
                    // Dmdoc.Clean is given the voucher key and the restored doc_ids list.
                    Dmdoc.Clean(masterSttRec, doc_stt_recs);
                    break;
                case ActionTask.Add:
                case ActionTask.Copy:
                    // Passes 0 to DeleteVoucher, where V_Xoa passes 1.
                    Xoa_vc(0);
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        // Returns to the voucher that was shown before the add or copy. V_Moi and
                        // OnCopy both saved it in OldiRow.
                        iRow = OldiRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                    break;
            }
            loaddataDu13();
        }

        /// <summary>
        /// Deletes the current voucher, unless it has no key or an invoice already references it.
        /// It uses the same ct33/ph33 check and UpdateSysFlag call as V_Sua, and logs the delete
        /// before removing anything.
        /// </summary>
        void V_Xoa()
        {
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            if (string.IsNullOrEmpty(stt_rec))
                return;
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "SELECT 1 FROM dbo.ct33 a INNER JOIN dbo.ph33 b ON b.stt_rec = a.stt_rec WHERE a.stt_rec_pn = @stt_rec";
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            if (Sql.ExcuteReader(cmd).Tables[0].Rows.Count != 0)
            {
                ExMessageBox.Show(1030, "Phiếu nhập mua đã được lập hóa đơn. Phải xóa chứng từ hóa đơn trước!", MessageBoxButton.OK, MessageBoxImage.Information);
                // kiem tra phieu nhap kho co tinh chat mua thi update sysflag
                SqlCommand cmd1 = new SqlCommand("EXEC UpdateSysFlag @ma_ct, @stt_rec, 'P'");
                cmd1.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartupBase.Ma_ct;
                cmd1.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                Sql.ExcuteNonQuery(cmd1);
                return;
            }
            WritePhLog(ActionTask.Delete);
            Xoa_vc(1);
        }

        /// <summary>
        /// Deletes the current voucher through StartUp.DeleteVoucher, then removes its header and
        /// detail rows from the dataset and moves to a neighbouring voucher. luu_tbl_xoa is passed
        /// on unchanged. currActionTask ends as None even when an exception is logged.
        /// </summary>
        private void Xoa_vc(int luu_tbl_xoa)
        {
            // The key is read first, because the DataFilter call below changes DefaultView[0].
            string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            currActionTask = ActionTask.Delete;
            try
            {
                StartUp.DeleteVoucher(stt_rec,luu_tbl_xoa);
                //kiem tra de xoa quan tri van de
                UpdateStatusHdm();
                //End kiem tra de xoa quan tri van de
                String newSttRec = StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString();
                StartUp.DataFilter(newSttRec);
                DataRow[] rd = StartUpTrans.DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");
                // rd[0] assumes the header row is still in the table.
                StartUpTrans.DsTrans.Tables[0].Rows.Remove(rd[0]);
                if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                {
                    DataRow[] rs = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow ct in rs)
                        StartUpTrans.DsTrans.Tables[1].Rows.Remove(ct);
                }
                if (StartUpTrans.DsTrans.Tables[2].Rows.Count > 0)
                {
                    DataRow[] rs = StartUpTrans.DsTrans.Tables[2].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow ct in rs)
                        StartUpTrans.DsTrans.Tables[2].Rows.Remove(ct);
                }
                if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                {
                    // Clamps iRow after the removal. With 5 headers and iRow 4, 4 rows remain and
                    // 4 > 3, so iRow becomes 3. With iRow 2 it stays 2 and now points to the row
                    // that followed the deleted one.
                    iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }

                // Stock figures are refreshed in mode "2" after the delete. V_Tim and V_Xem use
                // the same call after changing the voucher on screen.
                UpdateTonKho("2");
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            currActionTask = ActionTask.None;
        }

        void V_Tim()
        {
            try
            {
                // can phai o che do view moi cho goi tim, nguoc lai s? b? l?i
                currActionTask = ActionTask.View;
                // The search dialog gets the filter id and table list from StartUp and
                // StartUpTrans.
                FrmTim frmtask = new FrmTim(StartUpTrans.filterId, StartUp.tableList);
                if (M_LAN != "V") frmtask.Title = "Search";
                frmtask.ShowDialog();
                UpdateTonKho("2");
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Opens a browse window over all saved vouchers. The row the user leaves active becomes
        /// the current voucher.
        /// </summary>
        void V_Xem()
        {
            currActionTask = ActionTask.View;
            // The browse strings are rewritten in place by EditTtdbFields and EditCkFields, so the
            // flag limits this to the first call. Special-tax fields are edited when M_SD_THUE_DB
            // is 0, and discount fields when M_AP_CK is 0.
            if (!HiddenFieldSetted)
            {
                if (StartUp.M_SD_THUE_DB == 0)
                {
                    StartUp.stringBrowse1 = StartUp.EditTtdbFields(StartUp.stringBrowse1);
                    StartUp.stringBrowse2 = StartUp.EditTtdbFields(StartUp.stringBrowse2);
                }
                if (StartUp.M_AP_CK == 0)
                {
                    StartUp.stringBrowse1 = StartUp.EditCkFields(StartUp.stringBrowse1);
                    StartUp.stringBrowse2 = StartUp.EditCkFields(StartUp.stringBrowse2);
                }
            }
            HiddenFieldSetted = true;

            // A separate view leaves out rows with a blank key and sorts by date and then number,
            // without touching the table's DefaultView filter.
            DataView dv = new DataView(StartUpTrans.DsTrans.Tables[0]);
            dv.RowFilter = "stt_rec <> ''";
            dv.Sort = "ngay_ct asc, so_ct asc";
            FormView view = new FormView(dv, StartUpTrans.DsTrans.Tables[1].DefaultView, StartUp.stringBrowse1, StartUp.stringBrowse2, "stt_rec");
            // The browse window shows totals for t_tc_nt and t_tc.
            view.ListFieldSum = "t_tc_nt;t_tc";
            view.frmBrw.Title = SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar"].ToString()).ToString();
            // Any language other than "V" uses the bar2 title instead of bar.
            if (M_LAN != "V") view.frmBrw.Title = SysFunc.Cat_Dau(StartUpTrans.CommandInfo["bar2"].ToString()).ToString();
            FreeCodeFieldLib.InitFreeCodeField(view.frmBrw.oBrowseCt, StartupBase.Ma_ct, 1);
            view.frmBrw.LanguageID = "POCTPNBXemView";
            view.ShowDialog();
            if (view.DataGrid.ActiveRecord != null)
            {
                // The active record's index refers to the sorted view, not to the table.
                int SelectedIndex = ((DataRecord)(view.DataGrid.ActiveRecord as DataRecord)).Index;
                if (SelectedIndex >= 0)
                {
                    String newStt_rec = ((view.DataGrid.DataSource as DataView))[SelectedIndex]["stt_rec"].ToString();
                    // IndexOf on the underlying row turns the view index into the table index. For
                    // example, view row 0 may be table row 7 after sorting, and iRow must be 7.
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.IndexOf(((view.DataGrid.DataSource as DataView))[SelectedIndex].Row);
                    // All three tables are filtered to the chosen key directly, rather than
                    // through DataFilter.
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + newStt_rec + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + newStt_rec + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + newStt_rec + "'";
                    UpdateTonKho("2");

                }
            }
        }
        /// <summary>
        /// Opens the print dialog, titled "Print" for languages other than "V".
        /// </summary>
        void V_In()
        {
            FrmIn frmIn = new FrmIn();
            if (M_LAN != "V") frmIn.Title = "Print";
            frmIn.ShowDialog();
        }
        #endregion
        /// <summary>
        /// After edit mode ends, it refreshes the currency-dependent grid columns and
        /// Voucher_Ma_nt0 from the current header. It reloads loaddataDu13 unless the button was
        /// btnSave. With no visible header it does nothing.
        /// </summary>
        void FormMain_EditModeEnded(object sender, string menuItemName, RoutedEventArgs e)
        {
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count > 0)
            {
                DataRowView dataRowView = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                IsVisibilityFieldsXamDataGrid(dataRowView["ma_nt"].ToString());
                Voucher_Ma_nt0.Text = dataRowView["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = dataRowView["ma_nt"].ToString().Equals(Sys.Option.M_MA_NT0);
                if (!menuItemName.Equals("btnSave")) loaddataDu13();
            }
        }

        /// <summary>
        /// Adds one empty detail line to the current voucher. Its line number is one past the
        /// highest number used in either detail table for that voucher.
        /// </summary>
        private void NewRowCt()
        {
            try
            {
                DataRow newRowCt = StartUpTrans.DsTrans.Tables[1].NewRow();
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();

                newRowCt["stt_rec"] = stt_rec;
                
                int maxNumber = 0;
                int maxNumber1 = 0; // Số dòng max cho phần nhập trong lần 1
                int maxNumber2 = 0; // Số dòng max cho phần nhập trong lần 2
                if (GrdCt.Records.Count() > 0)
                {
                    // Deleted rows are skipped, because reading Field on a deleted DataRow throws.
                    // The tables are read only when the grids show records.
                    var max = (from b in StartUpTrans.DsTrans.Tables[1].AsEnumerable()
                               where b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec
                               select b.Field<string>("stt_rec0")).Max();
                    // A null max or an unparsable value leaves the part at 0.
                    if (max != null)
                        Int32.TryParse(max.ToString(), out maxNumber1);
                }
                if (GrdCtgt.Records.Count() > 0)
                {
                    var max = (from b in StartUpTrans.DsTrans.Tables[2].AsEnumerable()
                               where b.RowState != DataRowState.Deleted && b.Field<string>("stt_rec") == stt_rec
                               select b.Field<string>("stt_rec0")).Max();
                    if (max != null)
                        Int32.TryParse(max.ToString(), out maxNumber2);
                }
                // Both detail tables share one numbering. For example, maxima of 3 in Tables[1]
                // and 5 in Tables[2] give 6, which is then formatted with M_FORMAT_STT_REC0.
                maxNumber = maxNumber1 >= maxNumber2 ? maxNumber1 : maxNumber2;
                maxNumber++;
                newRowCt["stt_rec0"] = String.Format(Sys.Var.M_FORMAT_STT_REC0, maxNumber);
                newRowCt["ma_ct"] = StartupBase.Ma_ct;
                // A null date value falls back to today. Otherwise only the date part of the
                // entered date is kept.
                newRowCt["ngay_ct"] = this.txtNgay_ct.Value == null ? DateTime.Now.Date : this.txtNgay_ct.dValue.Date;
                // The warehouse is carried over from the last visible detail line, or from
                // Old_ma_kho when none is visible. LoadDmfixDmkho then runs with the chosen
                // ma_kho_i.
                if (StartUpTrans.DsTrans.Tables[1].DefaultView.Count > 0)
                    newRowCt["ma_kho_i"] = StartUpTrans.DsTrans.Tables[1].DefaultView[StartUpTrans.DsTrans.Tables[1].DefaultView.Count - 1]["ma_kho_i"];
                else
                    newRowCt["ma_kho_i"] = Old_ma_kho;
                LoadDmfixDmkho(newRowCt, "ma_kho_i");
                newRowCt["so_luong"] = 0;

                newRowCt["gia_nt0"] = 0;
                newRowCt["tien_nt0"] = 0;
                newRowCt["tien0"] = 0;
                newRowCt["cp_nt"] = 0;
                newRowCt["cp"] = 0;
                newRowCt["ton13"] = 0;
                newRowCt["ton13_dvt_hai"] = 0;
                newRowCt["sua_gia"] = 0;
                newRowCt["cp_khl_yn"] = 0;
                newRowCt["tien_gom_pthq"] = 0;
                newRowCt["tien_gom_pthq_nt"] = 0;
                // Free-code fields are carried into the new line from the visible detail lines
                // before it is added.
                FreeCodeFieldLib.CarryFreeCodeFields(StartupBase.Ma_ct, StartUpTrans.DsTrans.Tables[1].DefaultView, newRowCt, 1);
                StartUpTrans.DsTrans.Tables[1].Rows.Add(newRowCt);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

    }
}

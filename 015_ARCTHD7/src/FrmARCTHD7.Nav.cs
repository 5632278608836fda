// Written for 015_ARCTHD7: the voucher window's move, new, edit and copy commands (Cm_Truoc ... Cm_Copy in
// FrmARCTHD7.xaml), ported from the built sibling 058_ARCTHDS (FrmARCTHDS.xaml.cs).
using System;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using SmDefine;
using SmErrorLib;
using SmVoucherLib;
using FrmARCTHD7Copy = ARCTHD4.FrmARCTHD1Copy;

namespace ARCTHD7
{
    public partial class FrmARCTHD7 : FormTrans
    {
        private void V_Truoc() //mui ten tro ve truoc
        {
            // Backward navigation stops at index 1, so row 0 is reached only through V_Dau when it
            // is the only row.
            if (FrmARCTHD7.iRow > 1)
            {
                FrmARCTHD7.iRow--;
                // The filter must run before the currency is read, because DefaultView[0] only
                // shows the newly selected voucher after DataFilter.
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHD7.iRow]["stt_rec"].ToString());
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }

        }

        private void V_Sau() //mui ten di den sau
        {
            if (FrmARCTHD7.iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                FrmARCTHD7.iRow++;
                StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHD7.iRow]["stt_rec"].ToString());
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            }
        }
        private void V_Dau() //mui ten di den dau
        {
            // With two or more rows the first voucher shown is index 1; index 0 is used only when
            // it is the only row.
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
            {
                FrmARCTHD7.iRow = 1;
            }
            else
                FrmARCTHD7.iRow = 0;

            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHD7.iRow]["stt_rec"].ToString());
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);

        }

        private void V_Cuoi() // mui ten di den cuoi
        {
            FrmARCTHD7.iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[FrmARCTHD7.iRow]["stt_rec"].ToString());
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
        }

        private void V_Moi() // button moi
        {
            try
            {
                string newGuid = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);
                FormTrans.currActionTask = ActionTask.Add;
                if (!String.IsNullOrEmpty(newGuid))
                {
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    DataRow dr = StartUpTrans.DsTrans.Tables[0].NewRow();
                    dr["stt_rec"] = newGuid;
                    dr["ma_ct"] = StartUpTrans.Ma_ct;
                    // The date in the posting date box is reused only when CheckValidNgayKs
                    // accepts it; otherwise today is used.
                    if (LorlaNor.SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                    {
                        dr["ngay_ct"] = txtNgay_ct.dValue.Date; //xac dinh ngay mac dinh theo ky ke toan
                    }
                    else
                    {
                        dr["ngay_ct"] = DateTime.Now.Date;
                    }
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1) //Truong hop dau tien

                    {
                        dr["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        dr["ma_qs"] = base.GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        dr["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        // For later vouchers, the current voucher's series is passed to GetDMQS
                        // along with the date and user.
                        dr["ma_qs"] = base.GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(dr["ngay_ct"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs"].ToString().Trim());
                    }

                    // This assignment decides the final currency. It uses the voucher on screen
                    // when there are other rows, otherwise the default from DmctInfo.
                    dr["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows.Count > 1 ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString() : StartUpTrans.DmctInfo["ma_nt"].ToString();

                    if (dr["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                        dr["ty_giaf"] = 1;
                    else
                        dr["ty_giaf"] = StartUp.GetRates(dr["ma_nt"].ToString().Trim(), Convert.ToDateTime(dr["ngay_ct"]).Date);

                    dr["status"] = StartUpTrans.DmctInfo["ma_post"];
                    dr["sl_in"] = 0;
                    dr["xu_ly_hddt"] = 0;
                    dr["isrecieve_mail"] = 0;
                    dr["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;
                    dr["so_seri"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"];
                    dr["ten_kh"] = "";
                    dr["dia_chi"] = string.Empty;
                    dr["tk_ck"] = string.Empty;
                    dr["t_ck_nt"] = 0;
                    dr["t_ck"] = 0;
                    dr["han_tt"] = 0;
                    dr["dien_giai"] = string.Empty;
                    dr["sua_thue"] = 0;
                    dr["sua_tien"] = 0;
                    dr["sd_hddt_yn"] = 0;
                    dr["tinh_trang_hddt"] = 0;
                    dr["mau_hddt"] = System.DBNull.Value;
                    dr["so_seri_hddt"] = System.DBNull.Value;
                    dr["so_ct_hddt"] = System.DBNull.Value;
                    dr["loai_thue"] = 9;
                    dr["kieu"] = 1;
                    dr["t_tien2"] = 0;
                    dr["t_tien_nt2"] = 0;
                    dr["t_tien_sau_ck"] = 0;
                    dr["t_tien_sau_ck_nt"] = 0;
                    dr["t_thue"] = 0;
                    dr["t_thue_nt"] = 0;
                    dr["t_ck"] = 0;
                    dr["t_ck_nt"] = 0;
                    dr["t_tt"] = 0;
                    dr["t_tt_nt"] = 0;
                    txtSoDuKH.Value = 0;

                    // An empty tax code is stored as an empty string, never as null.
                    if (dr["ma_thue"] == null || dr["ma_thue"] == System.DBNull.Value || dr["ma_thue"].ToString().Trim() == "")
                        dr["ma_thue"] = "";

                    DataRow dr1 = StartUpTrans.DsTrans.Tables[1].NewRow();
                    dr1["stt_rec"] = newGuid;
                    dr1["stt_rec0"] = string.Format(StartupBase.SysObj.GetSysVar("M_FORMAT_stt_rec0").ToString(), 1);
                    dr1["ma_ct"] = StartUpTrans.Ma_ct;
                    dr1["ngay_ct"] = txtNgay_ct.Value == null ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
                    dr1["tien_nt2"] = 0;
                    dr1["tien2"] = 0;
                    dr1["km_ck"] = 0;
                    dr1["gia_nt2"] = 0;
                    dr1["gia2"] = 0;
                    dr1["so_luong"] = 0;
                    dr1["tl_ck"] = 0;
                    dr1["ck_nt"] = 0;
                    dr1["thue_suati"] = 0;
                    dr1["thue_nt"] = 0;
                    dr1["ck"] = 0;
                    dr1["thue"] = 0;

                    DataRow dr2 = StartUpTrans.DsTrans.Tables[2].NewRow();
                    dr2["stt_rec"] = newGuid;
                    // Rows are added before the filters are set, so each view shows exactly the
                    // new voucher. iRow then points at the header row just added, which is the
                    // last one.
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(dr);
                    StartUpTrans.DsTrans.Tables[1].Rows.Add(dr1);
                    StartUpTrans.DsTrans.Tables[2].Rows.Add(dr2);
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + newGuid + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + newGuid + "'";
                    StartUpTrans.DsTrans.Tables[2].DefaultView.RowFilter = "stt_rec= '" + newGuid + "'";
                    iRow_old = FrmARCTHD7.iRow;
                    FrmARCTHD7.iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    IsInEditMode.Value = true;
                    txtSoDuKH.Text = "";
                    TabInfo.SelectedIndex = 0;
                    // Focus is queued at Background priority so it lands after the bindings for
                    // the new row have been applied.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void V_Sua() // Button Sua
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(230, StartupBase.SysObj, "Không có dữ liệu!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                FormTrans.currActionTask = ActionTask.Edit;
                // Unlike V_Moi, the snapshot holds only the current voucher's rows, because
                // ToTable copies the filtered views.
                DsVitual = new DataSet();
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable());
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable());
                DsVitual.Tables.Add(StartUpTrans.DsTrans.Tables[2].DefaultView.ToTable());
                IsInEditMode.Value = true;
                IsInEInvoice.Value = IsEInvoice;
                IsVisibilityFieldsXamDataGridBySua_Tien();
                TabInfo.SelectedIndex = 0;
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
            }
        }

        private void V_Copy()
        {
            // A copy needs a voucher on screen with a key. ShowDialog blocks, so the Closed
            // handler has run before focus is queued below.
            if (String.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim())) return;

            FormTrans.currActionTask = ActionTask.Copy;
            FrmARCTHD7Copy f0 = new FrmARCTHD7Copy();
            f0.Closed += new EventHandler(_formcopy_Closed);
            f0.ShowDialog();
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => { txtMa_kh.IsFocus = true; }));
        }
    }
}

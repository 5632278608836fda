/*
 * Drives the e-invoice actions and the header money totals of the voucher form, working on the
 * current voucher in StartUpTrans.DsTrans, where table 0 is the header and table 1 holds the
 * detail lines summed into the header. LoadButtonPhatHanh enables the replace or cancel button
 * from the header's status fields. HuyHDDT builds the dsPhatHanh dataset for the current voucher,
 * loads the unit's e-invoice account into FA11Einvoice.EInfo and rejects locked-period or
 * disallowed cases. It then asks for a login, hands the dataset to CALMEVIA.ProcessEI and
 * refreshes the buttons. The ValueChanged handlers rebuild the foreign-currency and base-currency
 * totals in edit mode.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ArapLib;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LorlaNor;
using SmVoucherLib;
using System.Windows.Controls;
using System.Data;
using LorlaNor.SM.SMFormMstInfo;
using FrmLogin = ARCTHD4.FrmLogin;

namespace ARCTHDS
{
    public partial class FrmARCTHDS : FormTrans
    {
        /// <summary>
        /// Uses the base currency M_ma_nt0 in the label when M_RELEASED_FC is "0" and the base
        /// currency is not VND, and the voucher's own ma_nt otherwise; M_LAN "V" picks the
        /// Vietnamese text, any other value the English one.
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            if (StartUp.M_RELEASED_FC.Equals("0") && !StartUpTrans.M_ma_nt0.Equals("VND"))
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.M_ma_nt0) : string.Format("Ex. rate ({0}/VND)", StartUpTrans.M_ma_nt0);
            else
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? string.Format("Tỷ giá ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim()) : string.Format("Ex. rate ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
        }

        /// <summary>
        /// Both buttons start disabled and are enabled only outside edit mode, for a voucher whose
        /// sd_hddt_yn is not "0" and whose status is "2". The label is refreshed first, so each
        /// reload also updates the exchange-rate caption.
        /// </summary>
        public void LoadButtonPhatHanh()
        {
            SetLabelTyGiaHD();
            btnPhatHanh.IsEnabled = false;
            btnHuyHDDT1.IsEnabled = false;
            if (!IsInEditMode.Value)
            {
                if (!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Equals("0") &&
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                {
                    String tmp = "";
                    tmp = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim();
                    // An e-invoice state of "0" turns the issue button into a replace action, and
                    // states "2" or "3" enable the cancel button.
                    if (tmp.Equals("0"))
                    {
                        btnPhatHanh.IsEnabled = true;
                        btnPhatHanh.Content = StartUpTrans.M_LAN.Equals("V") ? "Thay thế" : "Replace";
                    }
                    if (tmp.Equals("2") || tmp.Equals("3"))
                    {
                        btnHuyHDDT1.IsEnabled = true;
                        btnHuyHDDT1.Content = StartUpTrans.M_LAN.Equals("V") ? "Hủy hđ & không xóa c.từ" : "Canceled and not delete voucher";
                    }
                }   
            }
            // A status of "3" leaves both buttons disabled whatever the checks above decided.
            if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("3"))
            {
                btnPhatHanh.IsEnabled = false;
                btnHuyHDDT1.IsEnabled = false;
            }
        }

        /// <summary>
        /// Returns true as soon as one row whose tag parses as true has an ngay_ct that fails the
        /// closing-date check, either for its own ma_ct or for the general check. Returns false for
        /// an empty table or when no row is tagged.
        /// </summary>
        private bool check_CT_KS(DataSet ds)
        {
            bool isCT_KS = false;
            var lstrowsHD = ds.Tables[0].Select().Where(x => bool.Parse(x["tag"].ToString())).ToList();
            if (lstrowsHD.Count > 0)
            {
                foreach (var row in lstrowsHD)
                {
                    DateTime ngayct = DateTime.Parse(row["ngay_ct"].ToString().Trim());
                    if (!SysFunc.CheckValidNgayKs(StartUp.SysObj, ngayct, row["ma_ct"].ToString().Trim()))
                    {
                        isCT_KS = true;
                        break;
                    }
                    if (!SysFunc.CheckValidNgayKs(StartUp.SysObj, ngayct))
                    {
                        isCT_KS = true;
                        break;
                    }
                }
            }
            return isCT_KS;
        }

        /// <summary>
        /// Cancels the current voucher's e-invoice; isDelVoucher is set to ask for deletion of the
        /// voucher as well. Each early return leaves the form unchanged. Only after every check
        /// passes and the login succeeds is ProcessEI called with code 9, and the form reloaded.
        /// </summary>
        public void HuyHDDT(bool isDelVoucher)
        {
            CALMEVIA.CALMEVIA.Run();
            
            // Stops with the list from showListVoucherEdit when checkVoucherEdit reports the
            // voucher under code 9.
            if (CALMEVIA.CALMEVIA.checkVoucherEdit("HDS",
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(),
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 9))
            {
                CALMEVIA.CALMEVIA.showListVoucherEdit(9);
                return;
            }

            // dtQry keeps a copy of the query text and its parameters as one row, and is added to
            // dsPhatHanh next to the procedure's result.
            DataTable dtQry = new DataTable();
            dtQry.Columns.Add("text", typeof(string));
            dtQry.Columns.Add("ma_ct", typeof(string));
            dtQry.Columns.Add("PhFilter", typeof(string));
            dtQry.Columns.Add("isRep", typeof(string));
            dtQry.Columns.Add("CtFilter", typeof(string));
            dtQry.Columns.Add("GtFilter", typeof(string));
            dtQry.Columns.Add("lst_stt_rec", typeof(string));
            SqlCommand sqlComPhatVat = new SqlCommand();
            // The procedure name is the first ';'-separated part of M_STORE_PH_HDDT.
            sqlComPhatVat.CommandText = "exec " + StartUp.M_STORE_PH_HDDT.Split(';')[0] +
                                        " @ma_ct, @PhFilter,@isRep, @CtFilter, @GtFilter";
            sqlComPhatVat.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "HDS";
            sqlComPhatVat.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = $" stt_rec = '{StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()}'";
            int tmpForm = 0;
            SqlCommand sqlComCount = new SqlCommand("SELECT COUNT(*) FROM dmhdtt WHERE stt_rec1 = @stt_rec1");
            sqlComCount.Parameters.Add("@stt_rec1", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            // The count of dmhdtt rows linked to this stt_rec goes into @isRep; if the scalar is
            // not a number, TryParse leaves it at 0.
            int.TryParse(
                StartUp.SysObj.ExcuteScalar(sqlComCount)
                    .ToString().Trim(), out tmpForm);
            sqlComPhatVat.Parameters.Add("@isRep", SqlDbType.Int).Value = tmpForm;
            sqlComPhatVat.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = $"1=1";
            sqlComPhatVat.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = $"1=1";
            
            dtQry.Rows.Add(sqlComPhatVat.CommandText, "HDS", $" stt_rec = '{StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()}'", tmpForm, "1=1", "1=1", "");

            // dsPhatHanh is a form field, so it stays available to ProcessEI and to other members
            // after this method returns.
            dsPhatHanh = StartUp.SysObj.ExcuteReader(sqlComPhatVat);

            // dtQry is appended after every table the procedure returns, so its index in
            // dsPhatHanh depends on how many tables come back.
            dsPhatHanh.Tables.Add(dtQry);

            if (isDelVoucher)
            {
                foreach (DataRow r in dsPhatHanh.Tables[0].Rows)
                {
                    // The flag is written only when the procedure's result has an isdelete_voucher
                    // column.
                    if (dsPhatHanh.Tables[0].Columns.Contains("isdelete_voucher")) r["isdelete_voucher"] = 1;
                }

                dsPhatHanh.AcceptChanges();
            }

            if (dsPhatHanh.Tables[0].Rows.Count > 0)
            {
                // Tagging the first row selects it for check_CT_KS and for the processing step
                // below.
                dsPhatHanh.Tables[0].Rows[0]["tag"] = 1;

                dsPhatHanh.AcceptChanges();
            }
            else
            {
                // With no rows to cancel, the edit check is shown once more if it applies, and the
                // method ends either way.
                if (CALMEVIA.CALMEVIA.checkVoucherEdit("HDS",
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(),
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 9))
                {
                    CALMEVIA.CALMEVIA.showListVoucherEdit(9);
                    return;
                }

                return;
            }

            // The currency list is added as the last table, after the procedure tables and dtQry.
            dsPhatHanh.Tables.Add(StartUp.GetDmnt().Copy());
            dsPhatHanh.AcceptChanges();

            sqlComPhatVat = new SqlCommand();
            sqlComPhatVat.CommandText = "EXEC inforConnectService @ma_dvcs";
            sqlComPhatVat.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
            // inforConnectService returns the e-invoice account of the voucher's ma_dvcs unit.
            DataSet ds = StartUp.SysObj.ExcuteReader(sqlComPhatVat);
            // A missing e-invoice account shows a message and ends the cancel.
            if (ds.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(3011, StartUp.SysObj, $"Đơn vị [{StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim()}] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao",
                                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                // The service link, proxy and unit are set on FA11Einvoice.EInfo before Load(ds),
                // and they stay there for ProcessEI to read.
                FA11Einvoice.EInfo.urlFastService = StartUp.SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
                FA11Einvoice.EInfo.proxyServer = StartUp.SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
                FA11Einvoice.EInfo.Unit = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
                FA11Einvoice.EInfo.Load(ds);
            }
            if (check_CT_KS(dsPhatHanh))
            {
                ExMessageBox.Show(1610, StartUp.SysObj, "Dữ liệu đã khóa sổ, không được hủy hóa đơn?", "Ledger Suite",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // When EInfo.Partner is 4, a first row whose e-invoice state is "3" cannot go through
            // this cancel flow.
            if (FA11Einvoice.EInfo.Partner == 4 && dsPhatHanh.Tables[0].Rows[0]["tinh_trang_hddt"].ToString().Trim().Equals("3"))
            {
                ExMessageBox.Show(4455, StartUp.SysObj, "Quy trình hủy hóa đơn không hợp lệ!", "",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;

            }
            PreData();
            var loginFrm = new FrmLogin();
            // The login dialog is modal, and closing it without IsLogined ends the cancel before
            // anything is processed.
            loginFrm.ShowDialog();
            if (!loginFrm.IsLogined)
            {
                return;
            }
            CALMEVIA.CALMEVIA.ProcessEI(9, dsPhatHanh, StartUp.Type_HD);
            // After processing, the voucher is reloaded by stt_rec from row iRow and the buttons
            // are set again from its new status.
            StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            LoadButtonPhatHanh();
        }
        
        /// <summary>
        /// Opens the voucher linked through ma_ct_dc and stt_rec_dc, passing the running assembly's
        /// folder and the process name.
        /// </summary>
        private void txtSoHd_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SysFunc.EditVoucherFromBrowse(StartUp.SysObj, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct_dc"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec_dc"].ToString(), Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), StartUp.SysObj.M_ProcessName);
        }

        /// <summary>
        /// The hand cursor on hover shows that the number box opens the linked voucher; leaving the
        /// box restores the text cursor.
        /// </summary>
        private void txtSoHd_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as TextBox).Cursor = Cursors.Hand;
        }

        private void txtSoHd_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as TextBox).Cursor = Cursors.IBeam;
        }

        /// <summary>
        /// Each of these handlers recalculates only in edit mode, so values loaded while browsing
        /// do not rewrite the totals.
        /// </summary>
        private void txtT_thue_nt_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value)
                UpdateTongTT_NT();
        }

        private void txtT_thue_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value)
                UpdateTongTT();
        }


        private void txtt_tien_nt2_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value)
                UpdateMoney_NT();
        }

        private void txtt_tien_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            if (IsInEditMode.Value)
                UpdateMoney();
        }

        /// <summary>
        /// Rebuilds the foreign-currency totals, reading from DefaultView[0] and writing to row
        /// iRow. For example, t_tien_nt2 100 with detail ck_nt summing to 10 and thue_nt to 9 gives
        /// t_tien_sau_ck_nt 90 and t_tt_nt 99. It then calls UpdateMoney for the base-currency
        /// side.
        /// </summary>
        private void UpdateMoney_NT()
        {
            DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            decimal ty_gia = ParseDecimal(dr["ty_gia"]);
            int is_sua_tien = ParseInt(dr["sua_tien"]);
            int tinh_ck = ParseInt(dr["tinh_ck"]);
            int is_sua_thue = ParseInt(dr["sua_thue"]);

            decimal t_tien_nt2 = ParseDecimal(dr["t_tien_nt2"]);
            decimal t_ck_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck_nt");
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck_nt"] = t_ck_nt;
            decimal t_tien_sau_ck_nt = t_tien_nt2 - t_ck_nt;
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_sau_ck_nt"] = t_tien_sau_ck_nt;
            decimal t_thue_nt = ParseDecimal(dr["t_thue_nt"]);
            // With sua_thue 0 the tax total comes from the detail lines. When the voucher currency
            // is the base currency, the same amount is also copied into t_thue.
            if (is_sua_thue == 0)
            {
                t_thue_nt = SumFunction(StartUpTrans.DsTrans.Tables[1], "thue_nt");
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_nt"] = t_thue_nt;
                if (dr["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = t_thue_nt;
            }

            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"] = t_thue_nt + t_tien_sau_ck_nt;

            decimal t_tien = SysFunc.Round(t_tien_nt2 * ty_gia, StartUpTrans.M_ROUND);


            UpdateMoney();
        }
        
        
        
        
        /// <summary>
        /// Rebuilds the base-currency totals: t_ck is the sum of detail ck, and t_tien_sau_ck is
        /// t_tien2 minus t_ck.
        /// </summary>
        private void UpdateMoney()
        {
            DataRowView dr = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            int is_sua_tien = ParseInt(dr["sua_tien"]);
            int tinh_ck = ParseInt(dr["tinh_ck"]);
            int is_sua_thue = ParseInt(dr["sua_thue"]);

            decimal t_tien2 = ParseDecimal(dr["t_tien2"]);
            decimal t_ck = SumFunction(StartUpTrans.DsTrans.Tables[1], "ck");
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_ck"] = t_ck;
            decimal t_tien_sau_ck = t_tien2 - t_ck;
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_sau_ck"] = t_tien_sau_ck;

            decimal t_thue = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"]);
            decimal ty_gia = 0;
            // A ty_gia that cannot be parsed leaves the rate at 0, so a computed tax becomes 0.
            // decimal.Parse on t_thue_nt throws when that value is not a number.
            decimal.TryParse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"].ToString(), out ty_gia);
            decimal kk = decimal.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_thue_nt"].ToString());
            kk *= ty_gia;
            // With sua_thue 0, t_thue is t_thue_nt times the rate, unrounded; t_thue_nt 9 at rate
            // 23000 gives 207000. This replaces any t_thue written by UpdateMoney_NT; with
            // sua_thue 1 the stored t_thue is kept.
            if (is_sua_thue == 0)
            {
                t_thue = kk;
                StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue"] = t_thue;
            }

            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"] = t_thue + t_tien_sau_ck;
        }

        /// <summary>
        /// Sets tien_tc_nt to t_tien_km_nt plus t_thue_km_nt. Unlike the handlers above, it runs
        /// outside edit mode too.
        /// </summary>
        private void txtT_tt_nt_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            decimal t_tt_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt_nt"]);
            decimal t_tien_km_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_km_nt"]);
            decimal t_thue_km_nt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_km_nt"]);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["tien_tc_nt"] = t_tien_km_nt + t_thue_km_nt;
        }

        /// <summary>
        /// The same sum for the base-currency columns, written to tien_tc.
        /// </summary>
        private void txtT_tt_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            decimal t_tt = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tt"]);
            decimal t_tien_km = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_tien_km"]);
            decimal t_thue_km = ParseDecimal(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["t_thue_km"]);
            StartUpTrans.DsTrans.Tables[0].Rows[iRow]["tien_tc"] = t_tien_km + t_thue_km;
        }
        /// <summary>
        /// M_TOOLTIP_CHECK_MST holds ';'-separated texts. The first is used for Vietnamese or when
        /// there is no second part, and the second otherwise.
        /// </summary>
        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var tb = sender as TextBlock;
            string[] tmp = StartUp.M_TOOLTIP_CHECK_MST.Split(';');
            tb.ToolTip = StartUpTrans.M_LAN.Equals("V") || tmp.Length < 2 ? tmp[0] : tmp[1];
        }

        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The mouse position is taken before the lookup so that the info window opens where
            // the user clicked.
            Point st = SysFunc.GetMousePosition();
            if (string.IsNullOrEmpty(txtma_so_thue.Text.Trim()))
                return;
            // A null table from getInfoMST means no data for the tax code, and a message is shown
            // instead of the window.
            System.Data.DataTable dt = SysFunc.getInfoMST(txtma_so_thue.Text.Trim());
            if (dt != null)
            {
                FrmMstInfo frmMstInfo = new FrmMstInfo(st, txtma_so_thue.Text.Trim(), dt);
                frmMstInfo.ShowDialog();
            }
            else
                ExMessageBox.Show(1835, StartUp.SysObj, $"Không tìm thấy thông tin mã số thuế [{txtma_so_thue.Text.Trim()}]",
                                            "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void txtghi_chu_hddt_LostFocus(object sender, RoutedEventArgs e)
        {
            // The focus move is queued at Background priority, so it runs after the current focus
            // change has been handled, not inside the LostFocus event.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));
        }

        private void FormMain_Loaded(object sender, RoutedEventArgs e)
        {
            // The handling and e-invoice note boxes stay enabled only when NCC_DV_HDDT is "4".
            if (!StartUp.NCC_DV_HDDT.Equals("4"))
            {
                txtxuly.IsEnabled = false;
                txtghi_chu_hddt.IsEnabled = false;
            }
        }

    }
}

/*
 * Validates detail lines by their ma_loai value, binds the form to one voucher at a time, steps
 * between vouchers, and starts a new or copied voucher. The field iRow indexes
 * StartUpTrans.DsTrans.Tables[0].Rows. Each move filters the DefaultView of Tables[0] and
 * Tables[1] by that row's stt_rec. As a result, DefaultView[0] is the current header and GrdCt
 * shows only its detail lines. V_Dau, V_Truoc, V_Sau and V_Cuoi then refresh the currency box,
 * call StartUp.refresh when M_SD_HDDT is "1", and reload the buttons through LoadButtonPhatHanh.
 * V_Moi appends a header row and moves iRow onto it, while V_Copy hands the work to a FrmCopy
 * dialog.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmVoucherLib;
using JalroTra;
using System.Windows.Threading;

namespace SOCTPN4
{
    public partial class FrmSOCTPN4 : SmVoucherLib.FormTrans
    {
        private bool checkSpecialGoodsInfo()
        {
            // Walks every grid record and stops at the first required field that is empty. It
            // returns true only if no record fails, so an empty grid or lines with other ma_loai
            // values pass.
            foreach (DataRecord record in GrdCt.Records)
            {
                var dataRow = record.DataItem as DataRowView;
                // The value is trimmed before the switch, so "51 " still matches case "51". Any
                // value not listed in a case needs no extra fields.
                var maLoai = dataRow["ma_loai"].ToString().Trim();
                switch (maLoai)
                {
                    case "51":
                        // A field is treated as missing when its trimmed text is empty, so blanks
                        // and DBNull (whose ToString is empty) both fail the check.
                        if (string.IsNullOrEmpty(dataRow["so_khung"].ToString().Trim()))
                        {
                            ExMessageBox.Show(75, "Chưa vào số khung!",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                            // The first tab is selected before focusing, so the grid holding the
                            // missing cell is on screen.
                            TabInfo.SelectedIndex = 0;
                            // Focus is queued at Background priority, so it runs after this call
                            // returns and after pending higher-priority dispatcher work such as
                            // the tab change. The lambda captures this record, so the right cell
                            // is activated even though the loop has ended.
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                GrdCt.ActiveCell = record.Cells["so_khung"];
                                GrdCt.Focus();
                            }));
                            // The method returns at the first failure, so only one message is
                            // shown per call. Later records and fields are not checked until the
                            // user calls again.
                            return false;
                        }

                        if (string.IsNullOrEmpty(dataRow["so_may"].ToString().Trim()))
                        {
                            ExMessageBox.Show(125, "Chưa vào số máy!",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                GrdCt.ActiveCell = record.Cells["so_may"];
                                GrdCt.Focus();
                            }));
                            return false;
                        }
                        break;

                    // For "52" only bien_kiem_soat_ptvc is required.
                    case "52":
                        if (string.IsNullOrEmpty(dataRow["bien_kiem_soat_ptvc"].ToString().Trim()))
                        {
                            ExMessageBox.Show(132, "Chưa vào biển kiểm soát phương tiện vận chuyển!",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                GrdCt.ActiveCell = record.Cells["bien_kiem_soat_ptvc"];
                                GrdCt.Focus();
                            }));
                            return false;
                        }
                        break;

                    // For "53" four fields are checked in order: ten_nguoi_gui_hang,
                    // dc_nguoi_gui_hang, mst_nguoi_gui_hang, then sodd_nguoi_gui_hang. Only the
                    // first empty one is reported.
                    case "53":
                        if (string.IsNullOrEmpty(dataRow["ten_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(134, "Chưa vào tên người gửi hàng!",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                GrdCt.ActiveCell = record.Cells["ten_nguoi_gui_hang"];
                                GrdCt.Focus();
                            }));
                            return false;
                        }

                        if (string.IsNullOrEmpty(dataRow["dc_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(138, "Chưa vào địa chỉ người gửi hàng!",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                GrdCt.ActiveCell = record.Cells["dc_nguoi_gui_hang"];
                                GrdCt.Focus();
                            }));
                            return false;
                        }

                        if (string.IsNullOrEmpty(dataRow["mst_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(142, "Chưa vào mst người gửi hàng!",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                GrdCt.ActiveCell = record.Cells["mst_nguoi_gui_hang"];
                                GrdCt.Focus();
                            }));
                            return false;
                        }

                        if (string.IsNullOrEmpty(dataRow["sodd_nguoi_gui_hang"].ToString().Trim()))
                        {
                            ExMessageBox.Show(147, "Chưa vào số định danh người gửi hàng!",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Asterisk);
                            TabInfo.SelectedIndex = 0;
                            GrdCt.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                            {
                                GrdCt.ActiveCell = record.Cells["sodd_nguoi_gui_hang"];
                                GrdCt.Focus();
                            }));
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Binds every header layout to the filtered header view and GrdCt to the filtered detail
        /// view for the voucher at iRow. It needs iRow to be a valid index, and the filter must
        /// leave at least one header row, because DefaultView[0] is read.
        /// </summary>
        private void LoadData()
        {
            try
            {
                // Both tables are filtered by the same stt_rec taken from Rows[iRow]. This keeps
                // header and lines on one voucher.
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";

                // All layouts share one DefaultView object, so later RowFilter changes made by the
                // navigation methods show up in every layout without rebinding.
                GrdLayout00.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                gridlayout50.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout10.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout11.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout12.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout20.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout21.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout22.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;
                GrdLayout23.DataContext = StartUpTrans.DsTrans.Tables[0].DefaultView;

                GrdCt.DataSource = StartUpTrans.DsTrans.Tables[1].DefaultView;

                // Only a trimmed value of exactly "0" gives false. Any other value, including an
                // empty one, sets IsEInvoice to true.
                if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim().Equals("0"))
                {
                    IsEInvoice = false;
                }
                else
                {
                    IsEInvoice = true;
                }

                txtStatus.ItemsSource = StartUpTrans.tbStatus.DefaultView;
                // With a single status option there is nothing to choose, so the selector is
                // disabled.
                if (StartUpTrans.tbStatus.DefaultView.Count == 1)
                {
                    txtStatus.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Goes to the first voucher. With two or more header rows it starts at index 1, so 3 rows
        /// give iRow = 1; with one row it uses index 0.
        /// </summary>
        private void V_Dau()
        {
            if (StartUpTrans.DsTrans.Tables[0].Rows.Count >= 2)
            {
                iRow = 1;
            }
            else
            {
                iRow = 0;
            }
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            // Value is true when the voucher's ma_nt equals StartUpTrans.M_ma_nt0 and false
            // otherwise. Text shows the code itself.
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            if (Sys.Option.M_SD_HDDT.Trim().Equals("1"))
            {
                StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            }
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// The guard iRow &gt; 1 means this never moves below index 1. At iRow 3 it moves to 2; at
        /// iRow 1 it does nothing and does not call LoadButtonPhatHanh.
        /// </summary>
        private void V_Truoc()
        {
            if (iRow > 1)
            {
                iRow -= 1;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                if (Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                {
                    StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
                LoadButtonPhatHanh();
            }
        }

        /// <summary>
        /// Moves forward only while a next row exists. With 4 rows and iRow 3, the condition 3 &lt;
        /// 3 fails and nothing changes.
        /// </summary>
        private void V_Sau()
        {
            if (iRow < StartUpTrans.DsTrans.Tables[0].Rows.Count - 1)
            {
                iRow += 1;
                StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
                Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
                Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
                if (Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                {
                    StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                }
                LoadButtonPhatHanh();
            }
        }

        private void V_Cuoi()
        {
            // Jumps to the last index. This assumes at least one header row, since Rows[iRow] is
            // read right after.
            iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
            StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString() + "'";
            Voucher_Ma_nt0.Text = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString();
            Voucher_Ma_nt0.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Equals(StartUpTrans.M_ma_nt0);
            if (Sys.Option.M_SD_HDDT.Trim().Equals("1"))
                StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            LoadButtonPhatHanh();
        }

        private void V_Moi()
        {
            try
            {
                // When NewTrans returns an empty ID, no row is added and the task is left as it
                // was. The buttons are still reloaded.
                var strID = DataProvider.NewTrans(StartupBase.SysObj, StartUpTrans.Ma_ct, StartUpTrans.Ws_Id);

                if (!string.IsNullOrEmpty(strID))
                {
                    currActionTask = ActionTask.Add;
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        txtMa_kh.IsFocus = true;
                    }));

                    // DsVitual gets a full copy of the data set taken before the new row is added,
                    // so it holds the state prior to this addition.
                    DsVitual = StartUpTrans.DsTrans.Copy();
                    var viRow = StartUpTrans.DsTrans.Tables[0].NewRow();
                    //header
                    viRow["stt_rec"] = strID;
                    viRow["ma_ct"] = StartUpTrans.Ma_ct;
                    // The date typed in txtNgay_ct_pnf is kept only if SysFunc.CheckValidNgayKs
                    // accepts it; otherwise today's date is used. The same rule is applied to
                    // ngay_ct further down.
                    if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct_pnf.dValue))
                    {
                        viRow["ngay_ct_pnf"] = txtNgay_ct_pnf.dValue.Date;
                    }
                    else
                    {
                        viRow["ngay_ct_pnf"] = DateTime.Now.Date;
                    }
                    viRow["thue_dau_vao"] = 0;
                    viRow["status"] = StartUpTrans.DmctInfo["ma_post"];
                    // With exactly one header row, the currency and series come from the
                    // voucher-type defaults in DmctInfo. Otherwise they are taken from the voucher
                    // at iRow, whose ma_qs_pnf is passed to GetDMQS as an extra argument.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count == 1)
                    {
                        viRow["ma_nt"] = StartUpTrans.DmctInfo["ma_nt"];
                        viRow["ma_qs_pnf"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(viRow["ngay_ct_pnf"]), StartUpTrans.M_User_Id);
                    }
                    else
                    {
                        viRow["ma_nt"] = StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_nt"];
                        viRow["ma_qs_pnf"] = GetDMQS(StartupBase.SysObj, StartUpTrans.Ma_ct, Convert.ToDateTime(viRow["ngay_ct_pnf"]), StartUpTrans.M_User_Id, StartUpTrans.DsTrans.Tables[0].Rows[iRow]["ma_qs_pnf"].ToString().Trim());
                    }
                    viRow["sua_tien"] = 0;
                    // At this point the filter still points at the current voucher, so with more
                    // than one row ma_gd is copied from it. With one row it comes from DmctInfo.
                    viRow["ma_gd"] = StartUpTrans.DsTrans.Tables[0].Rows.Count > 1 ? StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_gd"].ToString() : StartUpTrans.DmctInfo["ma_gd"].ToString();
                    // A base-currency voucher gets both rates set to 1. For any other currency
                    // only ty_giaf is looked up by StartUp.GetRates, using the code and the
                    // ngay_ct_pnf date.
                    if (viRow["ma_nt"].ToString().Trim().Equals(StartUpTrans.M_ma_nt0.Trim()))
                    {
                        viRow["ty_gia"] = 1;
                        viRow["ty_giaf"] = 1;
                    }
                    else
                    {
                        viRow["ty_giaf"] = StartUp.GetRates(viRow["ma_nt"].ToString().Trim(), Convert.ToDateTime(viRow["ngay_ct_pnf"]).Date);
                    }
                    viRow["t_so_luong"] = 0;
                    viRow["ma_thue"] = txtMa_thue.Text.ToString();
                    viRow["thue_suat"] = ParseDecimal(txtThue_suat.Text.ToString(), 0m);
                    // An empty tax code leaves tk_thue_no empty. Otherwise SearchInit is run first
                    // if RowResult is null, so the lookup row is available before tk_thue_no is
                    // read from it.
                    if (string.IsNullOrEmpty(txtMa_thue.Text.ToString().Trim()))
                    {
                        viRow["tk_thue_no"] = "";
                    }
                    else
                    {
                        if (txtMa_thue.RowResult == null) txtMa_thue.SearchInit();
                        viRow["tk_thue_no"] = txtMa_thue.RowResult["tk_thue_no"].ToString();
                    }
                    viRow["is_show_vat"] = 0;
                    viRow["t_tien"] = 0;
                    viRow["t_tien_nt"] = 0;
                    viRow["t_tien2"] = 0;
                    viRow["t_tien_nt2"] = 0;
                    viRow["t_thue_nt"] = 0;
                    viRow["t_thue"] = 0;
                    viRow["t_ck_nt"] = 0;
                    viRow["t_ck"] = 0;
                    viRow["t_tt_nt"] = 0;
                    viRow["t_tt"] = 0;
                    viRow["drd_hddt"] = true;
                    viRow["is_f5"] = "0";

                    txtso_du_kh.Value = 0;

                    if (SysFunc.CheckValidNgayKs(StartupBase.SysObj, txtNgay_ct.dValue))
                    {
                        viRow["ngay_ct"] = txtNgay_ct.dValue.Date;
                    }
                    else
                    {
                        viRow["ngay_ct"] = DateTime.Now.Date;
                    }
                    // so_seri and ma_qs are copied only when the table has other than one row.
                    // ma_qs is resolved with the "PNF" code and the signed-in user's id.
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count != 1)
                    {
                        viRow["so_seri"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_seri"];
                        viRow["ma_qs"] = GetDMQS(StartupBase.SysObj, "PNF", Convert.ToDateTime(viRow["ngay_ct"]), Sys.User.M_User_Id, StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_qs"].ToString().Trim());
                    }
                    viRow["sl_in"] = 0;
                    viRow["xu_ly_hddt"] = 0;
                    viRow["isrecieve_mail"] = 0;
                    viRow["sd_hddt_yn"] = 0;
                    // The e-invoice state starts at zero, and its form, series and number columns
                    // start as DBNull.
                    viRow["tinh_trang_hddt"] = 0;
                    viRow["mau_hddt"] = DBNull.Value;
                    viRow["so_seri_hddt"] = DBNull.Value;
                    viRow["so_ct_hddt"] = DBNull.Value;
                    StartUpTrans.DsTrans.Tables[0].Rows.Add(viRow);

                    // The views are switched to the new stt_rec before NewRowCt, and set again
                    // after it. This way both views end on the new voucher when the following
                    // lines read DefaultView[0].
                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + strID + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + strID + "'";

                    NewRowCt();

                    StartUpTrans.DsTrans.Tables[0].DefaultView.RowFilter = "stt_rec= '" + strID + "'";
                    StartUpTrans.DsTrans.Tables[1].DefaultView.RowFilter = "stt_rec= '" + strID + "'";

                    IsInEditMode.Value = true;
                    // The customer name is editable when M_ong_ba is "1" or the new header's
                    // doi_tac_dmkh is blank.
                    CustomerNameFieldEditable.Value = StartUpTrans.M_ong_ba == "1" || string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["doi_tac_dmkh"].ToString().Trim());
                    IsCanEditHTTT.Value = true;
                    // sua_tien was just set to 0, so "0" == "1" gives false and the box starts
                    // unchecked.
                    IsCheckedSua_tien.Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sua_tien"].ToString() == "1";
                    txtngay_lct.Text = "";

                    // OldiRow keeps the previous position. Rows.Add appended the new header, so
                    // Count - 1 is its index: with 5 rows before, it lands at index 5.
                    OldiRow = iRow;
                    iRow = StartUpTrans.DsTrans.Tables[0].Rows.Count - 1;
                    // This is deferred to Background so it runs after the bindings to the new row
                    // settle. If txtMa_qs finds no row, sd_hddt_yn keeps the 0 set above.
                    Dispatcher.BeginInvoke(DispatcherPriority.Background,new Action(() =>
                    {
                        txtMa_qs.SearchInit();
                        if (txtMa_qs.RowResult != null)
                        {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"] = GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]);
                        }
                    }));
                }

                // The buttons are reloaded whether or not a new voucher was created.
                LoadButtonPhatHanh();
            }

            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Starts a copy only when the current header has a non-empty stt_rec; otherwise it returns
        /// at once, without reloading the buttons.
        /// </summary>
        private void V_Copy()
        {
            try
            {
                if (string.IsNullOrEmpty(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()))
                {
                    return;
                }

                // currActionTask is set before the dialog opens, so code run while it is open sees
                // Copy.
                currActionTask = ActionTask.Copy;
                _formcopy = new FrmCopy();
                // The handler is attached before ShowDialog, so it runs when the dialog closes.
                // ShowDialog blocks until then, and LoadButtonPhatHanh runs after it returns.
                _formcopy.Closed += _formcopy_Closed;
                _formcopy.ShowDialog();

                LoadButtonPhatHanh();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
    }
}

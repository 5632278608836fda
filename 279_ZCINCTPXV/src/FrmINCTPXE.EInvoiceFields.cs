/*
 * Handles part of a voucher form that has an issuing warehouse lookup (txtMa_kho_x) and a
 * receiving warehouse lookup (txtMa_kho_n). It copies header values and detail lines from a
 * selection dialog, fills empty address and name fields on focus, handles the Ctrl+F3 and Ctrl+F8
 * hotkeys, sets currency defaults, and controls a button that sets the voucher's status to 3. All
 * of it reads and writes StartUpTrans.DsTrans: table 0 holds voucher headers, with DefaultView[0]
 * as the current voucher, and table 1 holds detail lines. Most handlers do nothing when IsEInvoice
 * is set or the form is not in edit mode. LoadButtonPhatHanh runs again after the hotkeys and
 * after the status update, so the button follows the current record.
 */
#region
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Resizing;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Controls;
using JalroTra;
using SmVoucherLib;
using SmErrorLib;
using LordeVik;
using LorlaNor;
using InvtLib;
#endregion

namespace ZCINCTPXV
{
    /// <summary>
    /// Interaction logic for FrmINCTPXE.xaml
    /// </summary>
    public partial class FrmINCTPXE : FormTrans
    {
        #region Event Handlers Copy from Phieu nhap

        /// <summary>
        /// Replaces the current voucher's detail lines with the lines picked in FrmINCTPXE_LocPN.
        /// It acts only in edit mode and only when the button itself has focus. The filter
        /// so_ct_loc_pn is passed to the dialog, and a non-empty value coming back is kept for the
        /// next opening.
        /// </summary>
        private void BtnChonPn_Click(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice) return;
            if (IsInEditMode.Value && BtnChonPn.IsFocused)
            {
                string ngay_ct_s = (txtNgay_ct.Value == null) ? "" : string.Format("{0:yyyyMMdd}", txtNgay_ct.dValue);
                var frm = new FrmINCTPXE_LocPN();
                frm.so_ct = so_ct_loc_pn;
                frm.ShowDialog();
                if (frm.isOk)
                {
                    if (!string.IsNullOrEmpty(frm.so_ct)) so_ct_loc_pn = frm.so_ct;
                    if (frm.tbPH != null && frm.tbPH.Rows.Count > 0)
                    {
                        // Currency and rate type are copied first, then the currency lookup and
                        // its lost-focus handler run. ty_giaf and ty_gia are written after that
                        // handler, so the dialog's rates are the last values set here.
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"] = frm.tbPH.Rows[0]["ma_nt"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["loai_tg"] = frm.tbPH.Rows[0]["loai_tg"];
                        txtma_nt.SearchInit();
                        txtma_nt_PreviewLostFocus(null, null);
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"] = frm.tbPH.Rows[0]["ty_giaf"];
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia"] = frm.tbPH.Rows[0]["ty_gia"];
                    }
                    if (frm.tbCT != null && frm.tbCT.Rows.Count > 0)
                    {
                        // j is read once before the loop. Each pass removes DefaultView[0], so the
                        // view shrinks and index 0 always points at the next remaining row. For
                        // example, 3 visible lines give 3 passes. Rows hidden by the view's filter
                        // are kept.
                        for (int j = StartUpTrans.DsTrans.Tables[1].DefaultView.Count, i = 0; i < j; i++)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(StartUpTrans.DsTrans.Tables[1].DefaultView[0].Row);
                        }
                        // Sets every remaining row in table 1 to Unchanged, so afterwards the rows
                        // added below are the only rows in the Added state.
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        for (int i = 0; i < frm.tbCT.Rows.Count; i++)
                        {
                            DataRow row = StartUpTrans.DsTrans.Tables[1].NewRow();
                            row["stt_rec"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"];
                            // The line key is the zero-padded loop index: i=0 gives "000" and i=12
                            // gives "012".
                            row["stt_rec0"] = string.Format("{0:000}", i);
                            row["ma_ct"] = StartUpTrans.Ma_ct;
                            row["ngay_ct"] = (txtNgay_ct.Value == null) ? DateTime.Now.Date : txtNgay_ct.dValue.Date;
                            row["ma_vt"] = frm.tbCT.Rows[i]["ma_vt"];
                            // tk_vt and ma_nx_i both start from the source line's tk_vt0. Either
                            // one may then be replaced by a warehouse's tk_dl below.
                            row["tk_vt"] = frm.tbCT.Rows[i]["tk_vt0"];
                            row["ma_nx_i"] = frm.tbCT.Rows[i]["tk_vt0"];

                            // Đổi theo TK hạch toán của kho
                            if (txtMa_kho_x.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_x.Text.Trim()))
                            {
                                // A warehouse code has been typed but its lookup row is not
                                // loaded, so SearchInit is called before RowResult is read.
                                txtMa_kho_x.SearchInit();
                            }
                            if (txtMa_kho_x.RowResult != null)
                            {
                                // Only a non-null, non-blank tk_dl from the issuing warehouse
                                // overrides tk_vt.
                                if (txtMa_kho_x.RowResult["tk_dl"] != System.DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_x.RowResult["tk_dl"].ToString().Trim()))
                                {
                                    row["tk_vt"] = txtMa_kho_x.RowResult["tk_dl"];
                                }
                            }
                            if (txtMa_kho_n.RowResult == null && !string.IsNullOrEmpty(txtMa_kho_n.Text.Trim()))
                            {
                                txtMa_kho_n.SearchInit();
                            }
                            if (txtMa_kho_n.RowResult != null)
                            {
                                // Likewise, a non-blank tk_dl from the receiving warehouse
                                // overrides ma_nx_i.
                                if (txtMa_kho_n.RowResult["tk_dl"] != System.DBNull.Value && !string.IsNullOrEmpty(txtMa_kho_n.RowResult["tk_dl"].ToString().Trim()))
                                {
                                    row["ma_nx_i"] = txtMa_kho_n.RowResult["tk_dl"];
                                }
                            }

                            row["ten_vt"] = frm.tbCT.Rows[i]["ten_vt"];
                            row["ten_vt2"] = frm.tbCT.Rows[i]["ten_vt2"];
                            row["dvt"] = frm.tbCT.Rows[i]["dvt"];
                            row["vt_ton_kho"] = frm.tbCT.Rows[i]["vt_ton_kho"];
                            row["gia_ton"] = frm.tbCT.Rows[i]["gia_ton"];
                            row["so_luong"] = frm.tbCT.Rows[i]["so_luong"];
                            row["gia_nt"] = frm.tbCT.Rows[i]["gia_nt"];
                            row["tien_nt"] = frm.tbCT.Rows[i]["tien_nt"];
                            row["gia"] = frm.tbCT.Rows[i]["gia"];
                            row["tien"] = frm.tbCT.Rows[i]["tien"];
                            row["ma_vv_i"] = frm.tbCT.Rows[i]["ma_vv_i"];
                            row["sua_tk_vt"] = frm.tbCT.Rows[i]["sua_tk_vt"];
                            StartUpTrans.DsTrans.Tables[1].Rows.Add(row);
                        }
                    }
                    // Totals and stock figures are recomputed whenever the dialog returns OK, even
                    // if it returned no lines.
                    UpdateTotal();
                    UpdateTonKho();
                }
            }
        }

        /// <summary>
        /// When the field is empty in edit mode, it is filled with the contact name from txtOng_ba.
        /// </summary>
        private void txtnvc_lenhdd_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEInvoice)
                if (IsEditMode)
                    if (string.IsNullOrEmpty(txtnvc_lenhdd.Text.Trim()))
                        txtnvc_lenhdd.Text = txtOng_ba.Text;
        }

        /// <summary>
        /// Fills an empty field with the issuing warehouse's trimmed dia_chi. If dia_chi is blank,
        /// it uses ten_kho when M_LAN is "V" and ten_kho2 otherwise; this fallback is not trimmed.
        /// Nothing happens if the warehouse row is not loaded.
        /// </summary>
        private void txthd_tenkhoxuat_GotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice || !IsEditMode) return;
            if (!string.IsNullOrEmpty(txthd_tenkhoxuat.Text.Trim())) return;
            if (txtMa_kho_x.RowResult == null) return;
            string dd = txtMa_kho_x.RowResult["dia_chi"].ToString().Trim();
            if (dd == "") dd = StartUpTrans.M_LAN == "V" ? txtMa_kho_x.RowResult["ten_kho"].ToString() : txtMa_kho_x.RowResult["ten_kho2"].ToString();
            txthd_tenkhoxuat.Text = dd;
        }

        /// <summary>
        /// Same rule as the issuing-warehouse field, but uses the receiving warehouse's row.
        /// </summary>
        private void txthd_tenkhonhap_GotFocus(object sender, RoutedEventArgs e)
        {
            if (IsEInvoice || !IsEditMode) return;
            if (!string.IsNullOrEmpty(txthd_tenkhonhap.Text.Trim())) return;
            if (txtMa_kho_n.RowResult == null) return;
            string dd = txtMa_kho_n.RowResult["dia_chi"].ToString().Trim();
            if (dd == "") dd = StartUpTrans.M_LAN == "V" ? txtMa_kho_n.RowResult["ten_kho"].ToString() : txtMa_kho_n.RowResult["ten_kho2"].ToString();
            txthd_tenkhonhap.Text = dd;
        }
        private void txthd_tenkhonhap_LostFocus(object sender, RoutedEventArgs e)
        {
            // The save button's focus is queued at Background priority, so it runs after the
            // current focus change has finished instead of during it.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
            {
                ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
            }));
        }
        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            // In edit mode an empty value becomes "0". LoadButtonPhatHanh treats any value other
            // than "0" as allowing the button.
            if (IsEditMode)
                if (string.IsNullOrEmpty(txtsd_hddt_yn.Text)) txtsd_hddt_yn.Text = "0";
        }
        #endregion

        #region Phát hành hóa đơn điện tử
        private void btnPhatHanh_Click(object sender, RoutedEventArgs e)
        {
        }
        private void btnHuyHDDT_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        #region Hotkey
        /// <summary>
        /// Ctrl+F3 calls UpdateQlHD(3), and either Ctrl key counts. Ctrl+F8 calls UpdateQlHD(8); if
        /// that returns true, the current header and its detail lines are dropped from the
        /// in-memory set and the form moves to a neighbouring voucher. LoadButtonPhatHanh runs
        /// after every key press.
        /// </summary>
        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F3) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                UpdateQlHD(3);
            }
            else if (Keyboard.IsKeyDown(Key.F8) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // The key is read before any row is removed, because the detail lines are matched
                // by it after the header is gone.
                string m_stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (UpdateQlHD(8))
                {
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        // Select returns an array, so rows can be removed from the table while
                        // this loop runs.
                        foreach (DataRow r in StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + m_stt_rec + "'"))
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(r);
                    }
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        txtNgay_ct.Text = "";                        
                        // If iRow now points past the end, it steps back one. For example, with 5
                        // rows and iRow=4, 4 rows remain after removal, so iRow becomes 3.
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
                    }
                }
            }
            LoadButtonPhatHanh();
        }
        #endregion

        #region Default MA_NT1-VT
        /// <summary>
        /// With base currency M_ma_nt0 equal to "VND" and M_RELEASED_FC equal to "1", the flag is
        /// true whatever ma_nt_ph is. With a non-VND base, it is true only when M_RELEASED_FC is
        /// "1" and ma_nt_ph is "VND". For example, a base of "USD", flag "1" and ma_nt_ph "VND"
        /// gives true. An empty ma_nt_ph leaves only the first rule.
        /// </summary>
        private void binding_ma_nt1(string ma_nt_ph)
        {
            if (string.IsNullOrEmpty(ma_nt_ph))
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")) Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;
            }
            else
            {
                //Đồng
                if (StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")) Voucher_Ma_nt1.Value = true;
                else if (!StartUpTrans.M_ma_nt0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")&& ma_nt_ph.Equals("VND")) Voucher_Ma_nt1.Value = true;
                else Voucher_Ma_nt1.Value = false;

            }
        }
        /// <summary>
        /// With a VND base, ty_gia_hd becomes 1 for a "VND" voucher and otherwise copies ty_giaf.
        /// With any other base, it is set to 1 only when M_RELEASED_FC is "1" and ma_nt is "VND";
        /// otherwise it is left unchanged.
        /// </summary>
        private void setTy_gia_hd(string ma_nt)
        {
            if (!IsEInvoice)
            {
                if (StartUpTrans.M_ma_nt0.Equals("VND"))
                {
                    if (ma_nt.Equals("VND")) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    else StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                }
                else
                {
                    //Đồng
                    if (StartUp.M_RELEASED_FC.Equals("1"))
                    {
                        if (ma_nt.Equals("VND")) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// In edit mode an empty field gets the issuing warehouse's trimmed dia_chi, if that
        /// warehouse row is loaded.
        /// </summary>
        private void txtdia_chi_kho_xuatTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEInvoice)
                if (IsEditMode)
                    if (string.IsNullOrEmpty(txtdia_chi_kho_xuatTT68.Text.Trim()) && txtMa_kho_x.RowResult != null)
                        txtdia_chi_kho_xuatTT68.Text = txtMa_kho_x.RowResult["dia_chi"].ToString().Trim();
        }

        /// <summary>
        /// In edit mode an empty field is filled with the txtOng_ba contact name.
        /// </summary>
        private void txtnvc_lenhddTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEInvoice)
                if (IsEditMode)
                    if (string.IsNullOrEmpty(txtnvc_lenhddTT68.Text.Trim()))
                        txtnvc_lenhddTT68.Text = txtOng_ba.Text;
        }

        /// <summary>
        /// Same default from txtOng_ba as the field above.
        /// </summary>
        private void txttblten_nguoi_nhan_hangTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!IsEInvoice)
                if (IsEditMode)
                    if (string.IsNullOrEmpty(txttblten_nguoi_nhan_hangTT68.Text.Trim()))
                        txttblten_nguoi_nhan_hangTT68.Text = txtOng_ba.Text;
        }

        private void txtdia_chi_kho_nhapTT68_GotFocus(object sender, RoutedEventArgs e)
        {
            // SearchInit runs on every focus, before the edit-mode checks, so the receiving
            // warehouse row is loaded even when nothing gets filled.
            txtMa_kho_n.SearchInit();
            if (!IsEInvoice)
                if (IsEditMode)
                    if (string.IsNullOrEmpty(txtdia_chi_kho_nhapTT68.Text.Trim()) && txtMa_kho_n.RowResult != null)
                        txtdia_chi_kho_nhapTT68.Text = txtMa_kho_n.RowResult["dia_chi"].ToString().Trim();
        }

        private void txttblmst_nguoi_xuat_hangTT8_GotFocus(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// As with txthd_tenkhonhap, focus moves to the save button after the current focus change
        /// has finished.
        /// </summary>
        private void txttblmst_nguoi_xuat_hangTT8_LostFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
            {
                ((ToolBarButton)Toolbar.FindName("btnSave")).Focus();
            }));
        }

        /// <summary>
        /// Sets [status] to 3 for the current stt_rec in the header table named by
        /// DmctInfo["m_phdbf"]. It then calls Post, reloads the voucher through StartUp.refresh,
        /// and re-evaluates the button. Once status 3 is loaded, the final check in
        /// LoadButtonPhatHanh keeps the button disabled.
        /// </summary>
        private void btnHuyHDDT3_Click(object sender, RoutedEventArgs e)
        {
            SqlCommand cmd0 = new SqlCommand("UPDATE " + StartUpTrans.DmctInfo["m_phdbf"].ToString() + " SET [status] = 3 WHERE stt_rec = @stt_rec");
            cmd0.Parameters.Add("@stt_rec", System.Data.SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            JalroTra.Sql.ExcuteNonQuery(cmd0);
            Post();
            StartUp.refresh(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
            LoadButtonPhatHanh();
        }

        /// <summary>
        /// The button starts disabled and stays so when there is no current voucher or the form is
        /// in edit mode. It is enabled only when sd_hddt_yn is not "0" and status is "2", plus one
        /// of two cases. In the first, tinh_trang_hddt is "4" and dmpxtt has a row whose stt_rec0
        /// equals the voucher's stt_rec. In the second, tinh_trang_hddt is "9".
        /// </summary>
        public void LoadButtonPhatHanh()
        {
            btnHuyHDDT3.IsEnabled = false;
            if (StartUpTrans.DsTrans.Tables[0].DefaultView.Count == 0) return;
            DataRowView v = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (!IsInEditMode.Value)
            {
                if (!v["sd_hddt_yn"].ToString().Equals("0") && v["status"].ToString().Equals("2"))
                {
                    string tinh_trang_EInvoice = "";
                    tinh_trang_EInvoice = v["tinh_trang_hddt"].ToString().Trim();
                    bool isfound = false;
                    if (tinh_trang_EInvoice.Equals("4"))
                    {
                        if (v["status"].ToString().Equals("2"))
                        {
                            SqlCommand cmdCheck = new SqlCommand("SELECT 1 FROM dmpxtt WHERE stt_rec0 = @stt_rec0");
                            cmdCheck.Parameters.Add("@stt_rec0", SqlDbType.NVarChar).Value = v["stt_rec"].ToString().Trim();
                            // Any returned row counts as a match; ct is just the number of rows in
                            // the result.
                            int ct = JalroTra.Sql.ExcuteReader(cmdCheck).Tables[0].Rows.Count;
                            if (ct > 0)
                                isfound = true;
                        }
                    }
                    if (isfound)
                    {
                        btnHuyHDDT3.IsEnabled = true;
                        // The caption follows M_LAN: "V" gives the first text and any other value
                        // gives the English text.
                        btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của px đã hủy" : "Delete voucher of issue canceled";
                    }
                    if (tinh_trang_EInvoice.Equals("9"))
                    {
                        if (v["status"].ToString().Equals("2"))
                        {
                            btnHuyHDDT3.IsEnabled = true;
                            btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của px đã hủy" : "Delete voucher of issue canceled";
                        }
                    }

                }
            }
            // Status "3" disables the button no matter which branch above ran.
            if (v["status"].ToString().Equals("3")) btnHuyHDDT3.IsEnabled = false;
        }
    }
}

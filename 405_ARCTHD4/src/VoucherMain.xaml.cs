/*
 * Keeps the tax-invoice customer block and the e-invoice buttons of a WPF voucher form in step
 * with the database. Every method works on one shared record, the first row of the default view of
 * the first table in StartUpTrans.DsTrans. Customer catalog values are copied into the _dmkh
 * columns, the editable tax columns are derived from them, and the _ph columns are derived from
 * both. A sua_kh_thue value of "1" means the tax-customer values were entered by hand and must not
 * be overwritten from the catalog. Database work uses parameterized commands through the Sql
 * helper, either direct reads or updates of ph24 or stored procedures. LoadButtonPhatHanh sets the
 * exchange-rate label and decides whether btnHuyHDDT3 is enabled, and that button's handler calls
 * it again after re-posting.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shell;
using System;
using System.Data.SqlClient;
using JalroTra;
using SmVoucherLib;
using System.Windows.Markup;
using System.Windows.Threading;
using LorlaNor;
using SmReport;
using System.Windows.Controls.Primitives;
using KhInfoFrm = SOCTPN4.KhInfoFrm;

namespace ARCTHD4
{
    public partial class FrmArcthd1 : FormTrans
    {
        /// <summary>
        /// Handles a click on the receive-mail check box: the new state is saved only when the
        /// invoice is not being released and its status is zero; otherwise the stored ph24 value is
        /// shown again.
        /// </summary>
        private void ChkIsRecieve_Mail_Click(object sender, RoutedEventArgs e)
        {
            // The clicked state is captured first because the branches below overwrite the check
            // box, and the saving branch restores it from this copy.
            bool _chk = Boolean.Parse(ChkIsRecieve_Mail.IsChecked.ToString());

            // A nonzero result from isReleased for "HD4" and the current stt_rec blocks the
            // change; the box is reset from ph24 before the message is shown.
            if (isReleased("HD4", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) != 0)
            {
                SqlCommand oCmd = new SqlCommand("SELECT isrecieve_mail FROM ph24 WHERE stt_rec = @stt_rec");
                oCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();

                // A stored value of 1 checks the box and any other integer unchecks it; the scalar
                // must parse as an int.
                ChkIsRecieve_Mail.IsChecked = ((int.Parse(Sql.ExcuteScalar(oCmd).ToString()).Equals(1)) ? true : false);

                ExMessageBox.Show(-1579, "Hóa đơn đang được phát hành không thể sửa!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            else
            {
                // The status tested next is read from txtstatus after refreshData has run, not
                // from the values held before the click.
                refreshData();

                // A nonzero status marks the voucher as an e-invoice and discards the click by
                // reloading the stored flag.
                if (int.Parse(txtstatus.Text) != 0)
                {
                    IsEInvoice = true;
                    SqlCommand oCmd = new SqlCommand("SELECT isrecieve_mail FROM ph24 WHERE stt_rec = @stt_rec");
                    oCmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    ChkIsRecieve_Mail.IsChecked = ((int.Parse(Sql.ExcuteScalar(oCmd).ToString()).Equals(1)) ? true : false);
                }
                else
                {
                    // Status zero: the clicked state is put back and saved through
                    // Update_RecieveMail, sending 1 for checked and 0 for unchecked or null.
                    ChkIsRecieve_Mail.IsChecked = _chk;
                    int _valueCheck = 0;
                    if (ChkIsRecieve_Mail.IsChecked == true)
                        _valueCheck = 1;
                    string lenh = "EXEC Update_RecieveMail @ma_ct, @stt_rec, @isrecieve_mail";
                    SqlCommand cmdSave = new SqlCommand(lenh);
                    cmdSave.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct"].ToString().Trim();
                    cmdSave.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    cmdSave.Parameters.Add("@isrecieve_mail", SqlDbType.Int).Value = _valueCheck;
                    Sql.ExcuteNonQuery(cmdSave);
                }
            }
        }
        /// <summary>
        /// Fills the _ph columns of the given row from the tax-customer columns when sua_kh_thue is
        /// not "1"; with "1" the row is left unchanged. Each tax column that is blank after
        /// trimming falls back to its _dmkh column. For example, with ma_so_thue "" and
        /// ma_so_thue_dmkh "X", ma_so_thue_ph becomes "X".
        /// </summary>
        public static void DisplayVATInfoInPh(DataRowView r)
        {
            if (r["sua_kh_thue"].ToString().Trim() != "1")
            {
                r["ten_kh"] = r["ten_kh_thue"];
                r["ten_kh2"] = r["ten_kh_thue"];
                r["dia_chi_ph"] = r["dia_chi"];
                r["ma_so_thue_ph"] = r["ma_so_thue"];
                r["so_cmnd_ph"] = r["so_cmnd"];
                r["so_hc_ph"] = r["so_hc"];
                r["ma_dv_mua_ph"] = r["ma_dv_mua"];
                r["e_mail_hddt_ph"] = r["e_mail_hddt"];

                // ten_kh2 follows ten_kh_thue when that name is present and switches to
                // ten_kh2_dmkh only when it is blank.
                if (r["ten_kh_thue"].ToString().Trim() == "")
                {
                    r["ten_kh"] = r["ten_kh_dmkh"];
                    r["ten_kh2"] = r["ten_kh2_dmkh"];
                }
                if (r["dia_chi"].ToString().Trim() == "")
                    r["dia_chi_ph"] = r["dia_chi_dmkh"];

                if (r["ma_so_thue"].ToString().Trim() == "")
                    r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];

                if (r["so_cmnd"].ToString().Trim() == "")
                    r["so_cmnd_ph"] = r["so_cmnd_dmkh"];

                if (r["so_hc"].ToString().Trim() == "")
                    r["so_hc_ph"] = r["so_hc_dmkh"];

                if (r["ma_dv_mua"].ToString().Trim() == "")
                    r["ma_dv_mua_ph"] = r["ma_dv_mua_dmkh"];

                if (r["e_mail_hddt"].ToString().Trim() == "")
                    r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
            }
        }
        /// <summary>
        /// Cap nhat thong tin dien ra tu info
        /// </summary>
        private void CopyVATInfoInPh()
        {
            DataRowView drTrans = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            // Clears both flags and the tax name, address, tax code and e-mail, then points every
            // _ph column at its _dmkh value; so_cmnd, so_hc and ma_dv_mua on the tax side are not
            // cleared here.
            drTrans["sua_kh_thue"] = 0;
            drTrans["khong_post_thue"] = 0;
            drTrans["ten_kh_thue"] = "";
            drTrans["dia_chi"] = "";
            drTrans["ma_so_thue"] = "";
            drTrans["e_mail_hddt"] = "";

            drTrans["ten_kh"] = drTrans["ten_kh_dmkh"];
            drTrans["ten_kh2"] = drTrans["ten_kh2_dmkh"];
            drTrans["dia_chi_ph"] = drTrans["dia_chi_dmkh"];
            drTrans["ma_so_thue_ph"] = drTrans["ma_so_thue_dmkh"];
            drTrans["so_cmnd_ph"] = drTrans["so_cmnd_dmkh"];
            drTrans["so_hc_ph"] = drTrans["so_hc_dmkh"];
            drTrans["ma_dv_mua_ph"] = drTrans["ma_dv_mua_dmkh"];
            drTrans["e_mail_hddt_ph"] = drTrans["e_mail_hddt_dmkh"];
        }
        /// <summary>
        /// Copies trimmed values from the customer row kh into the _dmkh columns; e_mail_hddt_dmkh
        /// is set only when kh's table has an e_mail_hddt column, so it otherwise keeps its earlier
        /// value.
        /// </summary>
        private void UpdateVATInfo(DataRow kh, object sender)
        {
            DataRowView drTrans = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            drTrans["ten_kh_dmkh"] = kh["ten_kh"].ToString().Trim();
            drTrans["ten_kh2_dmkh"] = kh["ten_kh2"].ToString().Trim();
            drTrans["dia_chi_dmkh"] = kh["dia_chi"].ToString().Trim();
            drTrans["ma_so_thue_dmkh"] = kh["ma_so_thue"].ToString().Trim();
            drTrans["so_cmnd_dmkh"] = kh["so_cmnd"].ToString().Trim();
            drTrans["so_hc_dmkh"] = kh["so_hc"].ToString().Trim();
            drTrans["ma_dv_mua_dmkh"] = kh["ma_dv_mua"].ToString().Trim();
            if (kh.Table.Columns.Contains("e_mail_hddt"))
                drTrans["e_mail_hddt_dmkh"] = kh["e_mail_hddt"].ToString().Trim();
            // A non-null sender also resets the tax and _ph columns from the catalog; a null
            // sender refreshes only the _dmkh columns.
            if (sender != null)
                CopyVATInfoInPh();
        }
        /// <summary>
        /// Fills each of the four tax columns that is blank after trimming from its _dmkh column
        /// and keeps non-blank values, e.g. dia_chi "" with dia_chi_dmkh "Y" becomes "Y".
        /// </summary>
        private void UpdateVAT2Post()
        {
            DataRowView drTrans = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (drTrans["ten_kh_thue"].ToString().Trim() == "")
                drTrans["ten_kh_thue"] = drTrans["ten_kh_dmkh"].ToString();
            if (drTrans["dia_chi"].ToString().Trim() == "")
                drTrans["dia_chi"] = drTrans["dia_chi_dmkh"].ToString();
            if (drTrans["ma_so_thue"].ToString().Trim() == "")
                drTrans["ma_so_thue"] = drTrans["ma_so_thue_dmkh"].ToString();
            if (drTrans["e_mail_hddt"].ToString().Trim() == "")
                drTrans["e_mail_hddt"] = drTrans["e_mail_hddt_dmkh"].ToString();
        }

        /// <summary>
        /// Opens the tax-customer dialog only while editing and only when DaPhHddt reports no
        /// e-invoice state on ph24.
        /// </summary>
        private void btnKH_Thue_Click(object sender, RoutedEventArgs e)
        {
            //Nếu hóa đơn đã lập thành công hóa đơn điện từ thì không cho cập nhật thông tin khách thuế                         
            if (IsInEditMode.Value && !DaPhHddt())
            {
                DataRowView drTrans = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                KhInfoFrm f = new KhInfoFrm();
                f.ShowMode = 1;
                // After an OK, the record is marked as manually edited, the dialog's values are
                // shown in the text boxes, and isrecieve_mail becomes 1 when the dialog's
                // txtnhan_hddt is checked and 0 otherwise.
                if (f.ShowDialog() == true)
                {
                    drTrans["sua_kh_thue"] = 1;
                    txtTen_kh_gc.Text = drTrans["ten_kh_thue"].ToString().Trim();
                    txtDia_chi_gc.Text = drTrans["dia_chi"].ToString().Trim();
                    txtMa_so_thue_gc.Text = drTrans["ma_so_thue"].ToString().Trim();
                    txtso_cmnd.Text = drTrans["so_cmnd"].ToString().Trim();
                    txtso_hc.Text = drTrans["so_hc"].ToString().Trim();
                    txtma_dv_mua.Text = drTrans["ma_dv_mua"].ToString().Trim();
                    txtemail_hddt_gc.Text = drTrans["e_mail_hddt"].ToString().Trim();

                    if (f.txtnhan_hddt.IsChecked == true) StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 1;
                    else StartUpTrans.DsTrans.Tables[0].DefaultView[0]["isrecieve_mail"] = 0;
                }
            }
        }

        /// <summary>
        /// Also called directly with null arguments by btnCap_nhat_Click, so it must not depend on
        /// sender or e.
        /// </summary>
        private void txtsua_kh_thue_Checked(object sender, RoutedEventArgs e)
        {
            DataRowView drTrans = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            //Hiển thị được thông tin KH thuế vào
            txtTen_kh_gc.Text = drTrans["ten_kh_thue"].ToString().Trim();
            txtDia_chi_gc.Text = drTrans["dia_chi"].ToString().Trim();
            txtMa_so_thue_gc.Text = drTrans["ma_so_thue"].ToString().Trim();
            txtso_cmnd.Text = drTrans["so_cmnd"].ToString().Trim();
            txtso_hc.Text = drTrans["so_hc"].ToString().Trim();
            txtma_dv_mua.Text = drTrans["ma_dv_mua"].ToString().Trim();
            txtemail_hddt_gc.Text = drTrans["e_mail_hddt"].ToString().Trim();
        }

        /// <summary>
        /// Clears only four boxes; the so_cmnd, so_hc and ma_dv_mua boxes keep their text.
        /// </summary>
        private void txtsua_kh_thue_Unchecked(object sender, RoutedEventArgs e)
        {
            txtTen_kh_gc.Text = "";
            txtDia_chi_gc.Text = "";
            txtMa_so_thue_gc.Text = "";
            txtemail_hddt_gc.Text = "";
        }
        /// <summary>
        /// Returns true when ph24 holds a row for the current stt_rec whose tinh_trang_hddt is
        /// non-null and nonzero; a null value counts as 0.
        /// </summary>
        private static bool DaPhHddt()
        {
            DataRowView drTrans = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            SqlCommand cmd = new SqlCommand("SELECT 1 FROM ph24 WHERE stt_rec = @stt_rec AND isnull(tinh_trang_hddt,0) != 0");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = drTrans["stt_rec"].ToString();
            int sd_invoice_yn = Sql.ExcuteReader(cmd).Tables[0].Rows.Count;

            return sd_invoice_yn > 0;
        }
        /// <summary>
        /// Works only in review mode: reloads catalog customer data from v_ph24, refreshes the
        /// displayed tax fields and re-posts through PostVATFromCust.
        /// </summary>
        private void btnCap_nhat_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)//Nếu form trans đang ở trạng thái review
            {
                DataRowView drTrans = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

                //Cập nhật lại thông tin khách hàng mỗi lần click vào nút này
                //Nếu ở chế độ ko cập nhật khách hàng thì tạm thời không cập nhật
                string sql = "SELECT * FROM v_ph24 WHERE stt_rec = @stt_rec";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = drTrans["stt_rec"].ToString().Trim();
                DataSet dt = Sql.ExcuteReader(cmd);
                // With no row in v_ph24 the reload is skipped, but the text boxes, _ph columns and
                // posting below still run on the current values.
                if (dt.Tables[0].Rows.Count > 0)
                {
                    DataRowView r = dt.Tables[0].DefaultView[0];
                    //Load thông tin mới
                    drTrans["ten_kh"] = drTrans["ten_kh_dmkh"] = r["ten_kh_dmkh"];
                    drTrans["ten_kh2"] = r["ten_kh2_dmkh"];
                    drTrans["dia_chi_ph"] = drTrans["dia_chi_dmkh"] = r["dia_chi_dmkh"];
                    drTrans["ma_so_thue_ph"] = drTrans["ma_so_thue_dmkh"] = r["ma_so_thue_dmkh"];
                    drTrans["so_cmnd_ph"] = drTrans["so_cmnd_dmkh"] = r["so_cmnd_dmkh"];
                    drTrans["so_hc_ph"] = drTrans["so_hc_dmkh"] = r["so_hc_dmkh"];
                    drTrans["ma_dv_mua_ph"] = drTrans["ma_dv_mua_dmkh"] = r["ma_dv_mua_dmkh"];
                    drTrans["e_mail_hddt_ph"] = drTrans["e_mail_hddt_dmkh"] = r["e_mail_hddt_dmkh"];

                    // When the values were not entered by hand, the tax columns are overwritten
                    // with the fresh catalog values; hand-entered ones are kept.
                    if (drTrans["sua_kh_thue"].ToString().Trim() != "1")
                    {
                        drTrans["ten_kh_thue"] = drTrans["ten_kh_dmkh"];
                        drTrans["dia_chi"] = drTrans["dia_chi_dmkh"];
                        drTrans["ma_so_thue"] = drTrans["ma_so_thue_dmkh"];
                        drTrans["so_cmnd"] = drTrans["so_cmnd_dmkh"];
                        drTrans["so_hc"] = drTrans["so_hc_dmkh"];
                        drTrans["ma_dv_mua"] = drTrans["ma_dv_mua_dmkh"];
                        drTrans["e_mail_hddt"] = drTrans["e_mail_hddt_dmkh"];
                    }
                }
                if (drTrans["sua_kh_thue"].ToString().Trim() == "1")
                    txtsua_kh_thue_Checked(null, null);
                else
                    txtsua_kh_thue_Unchecked(null, null);

                // For a hand-edited record this call changes nothing, so its _ph columns keep the
                // catalog values written above.
                DisplayVATInfoInPh(StartUpTrans.DsTrans.Tables[0].DefaultView[0]);

                sql = "EXEC PostVATFromCust @Ma_ct, @Stt_rec";
                cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = drTrans["stt_rec"];
                Sql.ExcuteNonQuery(cmd);
            }
        }

        #region Các hàm phục vụ ghi hóa đơn
        /// <summary>
        /// Returns whether saving may go on, showing the tax-customer dialog except in one case.
        /// </summary>
        private bool ShowFrmKHInfo()
        {
            DataRowView drTrans = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            //Nếu form thông tin KH thuế đã phát sinh thì không cần phải nhập lại
            //Thông tin KH thuế phát sinh khi bấm vào nút Lưu
            if (drTrans["ma_so_thue_dmkh"].ToString().Trim() == "" && drTrans["is_show_vat"].ToString().Trim() == "1")
            {
                return true;
            }
            else
            {
                KhInfoFrm f = null;
                f = new KhInfoFrm();
                f.ShowDialog();
                // A cancelled or refused dialog stops the save at once.
                if (f.IsAllowSave == false)
                    return f.IsAllowSave;

                // khi chế độ mst không hợp lệ là cảnh báo
                string mstTempr = drTrans["ma_so_thue"].ToString().Trim();
                if (f.IsAllowSave == true && mstTempr != "")
                {
                    // An invalid tax-code checksum blocks the save unless M_MST_CHECK is "1", in
                    // which case it only warns and continues.
                    if (!SysFunc.CheckSumMaSoThue(mstTempr))
                    {
                        if (!StartUpTrans.M_MST_CHECK.Equals("1"))
                        {
                            ExMessageBox.Show(710, "Mã số thuế không hợp lệ, không lưu được!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                            txtma_so_thue.Focus();
                            return false;
                        }
                        else
                            ExMessageBox.Show(705, "Mã số thuế không hợp lệ!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                }

                // The name column depends on the language: "V" reads ten_kh, any other value
                // ten_kh2; an empty name re-runs the customer lookup on txtMa_kh.
                string ten_kh = drTrans[StartUpTrans.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString().Trim();
                if (ten_kh == "")
                {
                    txtMa_kh.SearchInit();
                    txtMa_kh_PreviewLostFocus(txtMa_kh, null);
                }

                // Reads the dialog's check box even when the save is allowed through after a
                // warning, storing 1 or 0.
                if (f.txtnhan_hddt.IsChecked == true) drTrans["isrecieve_mail"] = 1;
                else drTrans["isrecieve_mail"] = 0;

                return f.IsAllowSave;
            }

        }

        #endregion

        #region  Các hàm phục vụ nghiệp vụ hóa đơn điện tử

        /// <summary>
        /// A null ma_kh is sent as DBNull; the unit code is the trimmed M_ma_dvcs, and the
        /// procedure's result sets are returned as they come.
        /// </summary>
        private DataSet CheckKhHddt(string ma_kh)
        {
            string lenh = "Exec CheckKhHddt @ma_kh, @ma_dvcs";
            SqlCommand cmd = new SqlCommand(lenh);
            cmd.Parameters.Add("@ma_kh", SqlDbType.NVarChar).Value = (object)ma_kh ?? DBNull.Value;
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = StartUp.SysObj.M_ma_dvcs.Trim();
            return Sql.ExcuteReader(cmd);
        }

        /// <summary>
        /// Returns 1 only when the value's trimmed text is "1"; null or any other text gives 0,
        /// e.g. " 1 " gives 1 and "2" gives 0.
        /// </summary>
        private int GetSd_hddt_yn(object is_hddt)
        {
            if (is_hddt == null)
                return 0;
            else
                if (is_hddt.ToString().Trim() == "1")
                return 1;
            else
                return 0;
        }
        /// <summary>
        /// Runs InsertCustInvFromVchr for the current voucher; stt_rec is passed as the raw column
        /// value, not trimmed.
        /// </summary>
        private void InsertCustInvFromVchr()
        {
            DataRowView drTrans = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            string sql = "EXEC [dbo].[InsertCustInvFromVchr] @Ma_ct, @Stt_rec";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = drTrans["stt_rec"];
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Sets status 3 on the header table named by DmctInfo["m_phdbf"] before calling Post, then
        /// reloads the record at iRow by its stt_rec and re-evaluates the button.
        /// </summary>
        private void btnHuyHDDT3_Click(object sender, RoutedEventArgs e)
        {
            SqlCommand cmd = new SqlCommand(String.Format("UPDATE {0} SET [status] = 3 WHERE stt_rec = @stt_rec", StartUpTrans.DmctInfo["m_phdbf"].ToString()));
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            Sql.ExcuteNonQuery(cmd);

            Post();
            StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

            LoadButtonPhatHanh();
        }
        /// <summary>
        /// When M_RELEASED_FC is "0" and the base currency M_ma_nt0 is not VND, the label uses the
        /// base currency; otherwise it uses the voucher's ma_nt. For example, ma_nt "USD" with
        /// M_LAN not "V" gives "Ex. rate (USD/VND)".
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            if (StartUp.M_RELEASED_FC.Equals("0") && !StartUpTrans.M_ma_nt0.Equals("VND"))
            {
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ?
                    "Tỷ giá (" + StartUpTrans.M_ma_nt0 + "/VND)" : "Ex. rate (" + StartUpTrans.M_ma_nt0 + "/VND)";
            }
            else
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ?
                    "Tỷ giá (" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim() + "/VND)" :
                    "Ex. rate (" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim() + "/VND)";
        }
        /// <summary>
        /// Disables btnHuyHDDT3 first, so it can be enabled only in review mode when sd_hddt_yn is
        /// not "0" and status is "2".
        /// </summary>
        public void LoadButtonPhatHanh()
        {
            SetLabelTyGiaHD();
            btnHuyHDDT3.IsEnabled = false;
            if (!IsInEditMode.Value)
            {
                //Nếu là HDĐT và PHẢN HỒI TỪ CỔNG BỊ LỖI và Hủy Hóa Đơn
                if ((!StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Equals("0")) && StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                {
                    string _ttrangHddt = "";
                    _ttrangHddt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim();
                    // The inner status test repeats the outer one, so tinh_trang_hddt "9" alone
                    // enables the button here.
                    if (_ttrangHddt.Equals("9"))//Nếu hóa đơn bị lỗi thì cho phép xóa CT và làm lại
                    {
                        if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                        {
                            btnHuyHDDT3.IsEnabled = true;
                            btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled";
                        }
                    }

                    bool _tt4 = false;
                    // For tinh_trang_hddt "4" the button is enabled only when dmhdtt has a
                    // matching row found by the query below.
                    if (_ttrangHddt.Equals("4"))//cho phép xóa, tiến hành kiểm tra bảng hddt có stt_rec = stt_rec của phiếu hiện tại hay chưa
                    {
                        if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                        {
                            SqlCommand cmdHddt = new SqlCommand(
                                "SELECT 1 FROM dmhdtt WHERE stt_rec0 = @stt_rec AND right(left(stt_rec1,4),3) != 'HDS'");
                            cmdHddt.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value =
                                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                            int cnt_hddt = Sql.ExcuteReader(cmdHddt).Tables[0].Rows.Count;
                            if (cnt_hddt > 0)
                                _tt4 = true;
                        }
                    }

                    if (_tt4)
                    {
                        btnHuyHDDT3.IsEnabled = true;
                        btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled";
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// kiểm tra mã số thuế ở info thương mại
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // Expects the sender to be a TextBlock; the tooltip text is read from
            // M_TOOLTIP_CHECK_MST each time it opens.
            TextBlock _ttBlock = sender as TextBlock;
            var toolTipValue = StartUp.M_TOOLTIP_CHECK_MST.Split(';');
            // The setting is split on ';': the first part is used for M_LAN "V" or when there is
            // no second part, the second part otherwise. For example, "A;B" shows "B" outside "V".
            _ttBlock.ToolTip = StartUpTrans.M_LAN.Equals("V") || toolTipValue.Length < 2 ? toolTipValue[0] : toolTipValue[1];

        }
        /// <summary>
        /// Looks up the typed tax code: an empty code does nothing, a found record opens a dialog
        /// at the mouse position, and no result shows a message naming the code.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            string mst_Value = txtma_so_thue.Text.Trim();
            if (mst_Value == "")
                return;

            SmWeb.Tracuu.TaxInfo taxInfo = new SmWeb.Tracuu.TaxInfo(mst_Value);



            if (!taxInfo.IsEmpty)
            {
                SmWeb.Tracuu.FrmMstInfo f = new SmWeb.Tracuu.FrmMstInfo(taxInfo, false);
                f.SetLocation(SysFunc.GetMousePosition());
                f.ShowDialog();
            }

            else ExMessageBox.Show(1835, "Không tìm thấy thông tin mã số thuế [" + mst_Value + "]", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
        }
        private void txtghi_chu_hddt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Queued at Background priority so it runs after the current lost-focus handling
            // finishes, moving focus to the toolbar's btnSave.
            base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                (Toolbar.FindName("btnSave") as ToolBarButton).Focus();

            }));
        }
        private void FormMain_Loaded(object sender, RoutedEventArgs e)
        {
            // Unless NCC_DV_HDDT is "4", txtxuly and txtghi_chu_hddt are disabled; with "4" their
            // state is left untouched here.
            if (!StartUp.NCC_DV_HDDT.Equals("4"))
            {
                txtxuly.IsEnabled = false;
                txtghi_chu_hddt.IsEnabled = false;
            }

        }

    }
}

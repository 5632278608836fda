/*
 * Keeps the customer and tax-invoice fields, the promotion and discount accounts, and the
 * e-invoice status of one voucher in step; the voucher is held in StartUpTrans.DsTrans, with the
 * header in Tables[0].DefaultView[0] and the detail lines in Tables[1]. The header carries three
 * sets of customer columns: catalog values (*_dmkh), override values (ten_kh_thue, dia_chi,
 * ma_so_thue, e_mail_hddt) and display values (*_ph). The sua_kh_thue flag decides whether the
 * override set is edited by hand or follows the catalog. On the detail lines, km_ck picks the
 * revenue, cost and promotion accounts, and the Co_ck checkbox keeps or clears discount data. The
 * e-invoice region reads the issue status from ph81, runs the cancel flow through CALMEVIA, and
 * totals credit amounts by account.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using INSocthda.Components;
using FA11Einvoice;
using Infragistics.Windows.Editors;


using JalroTra;

using CALMEVIA;
using SmVoucherLib;
using LorlaNor;
using System.Linq;

namespace INSocthda
{
    public partial class FrmINSocthda : FormTrans
    {
        /// <summary>
        /// Handler for the receive-mail checkbox. If isReleased returns nonzero, the click is
        /// undone from the value stored in ph81. Otherwise, after refreshData, a nonzero txtstatus
        /// also restores the stored value and sets IsEInvoice. Only when txtstatus is 0 is the new
        /// state saved through Update_RecieveMail.
        /// </summary>
        private void ChkIsRecieve_Mail_Click(object sender, RoutedEventArgs e)
        {

            // Captured first because both branches below overwrite IsChecked before the new value
            // is used.
            bool bool_temp = bool.Parse(ChkIsRecieve_Mail.IsChecked.ToString());
            if (SmVoucherLib.FormTrans.isReleased("HDA", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) != 0)
            {
                SqlCommand isRelease = new SqlCommand("SELECT isrecieve_mail FROM ph81 WHERE stt_rec = @Stt_rec");
                isRelease.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                // The stored column is read as an integer and the box is checked only when it
                // equals 1, so the user's click is reverted.
                ChkIsRecieve_Mail.IsChecked = int.Parse(StartupBase.SysObj.ExcuteScalar(isRelease).ToString()).Equals(1);
                ExMessageBox.Show(-1579, "Hóa đơn đang được phát hành không thể sửa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {

                refreshData();
                // txtstatus is read after refreshData has run; any nonzero value locks the flag.
                if (int.Parse(txtstatus.Text) != 0)
                {
                    IsEInvoice = true;
                    SqlCommand lockEdit = new SqlCommand("SELECT isrecieve_mail FROM ph81 WHERE stt_rec = @Stt_rec");
                    lockEdit.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    ChkIsRecieve_Mail.IsChecked = int.Parse(StartupBase.SysObj.ExcuteScalar(lockEdit).ToString()).Equals(1);
                }
                else
                {
                    ChkIsRecieve_Mail.IsChecked = bool_temp;
                    int checked_i = 0;
                    // Example: checked sends @Checked = 1; unchecked or indeterminate sends 0.
                    if (ChkIsRecieve_Mail.IsChecked == true) checked_i = 1;
                    string sqlupdate = "EXEC Update_RecieveMail @Ma_ct, @Stt_rec, @Checked";
                    SqlCommand _sqlupdate = new SqlCommand(sqlupdate);
                    _sqlupdate.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct"].ToString().Trim();
                    _sqlupdate.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    _sqlupdate.Parameters.Add("@Checked", SqlDbType.Int).Value = checked_i;
                    Sql.ExcuteNonQuery(_sqlupdate);
                }
            }
        }

        /// <summary>
        /// Works only outside edit mode. It reloads the catalog customer fields from v_ph81 into
        /// the header. When sua_kh_thue is not "1", it cascades them into the override columns. It
        /// then refreshes the tax text boxes and the display columns, and finally runs
        /// PostVATFromCust for this voucher.
        /// </summary>
        private void btnCap_nhat_Click(object sender, RoutedEventArgs e)
        {
            if (!IsInEditMode.Value)
            {
                DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                string sql = "SELECT * FROM v_ph81 WHERE stt_rec = @Stt_rec";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = r["stt_rec"].ToString().Trim();

                DataSet ds = Sql.ExcuteReader(cmd);
                // With no row in the view, the header keeps its values, but the text boxes,
                // display recalculation and stored procedure below still run.
                if (ds.Tables[0].Rows.Count > 0)
                {
                    DataRowView r_ph = ds.Tables[0].DefaultView[0];
                    // The chained assignment gives the display column and the catalog column the
                    // same value from the view.
                    r["ten_kh"] = r["ten_kh_dmkh"] = r_ph["ten_kh_dmkh"];
                    r["ten_kh2"] = r_ph["ten_kh2_dmkh"];
                    r["dia_chi_ph"] = r["dia_chi_dmkh"] = r_ph["dia_chi_dmkh"];
                    r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"] = r_ph["ma_so_thue_dmkh"];
                    r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"] = r_ph["e_mail_hddt_dmkh"];
                    // A tax customer not edited by hand follows the catalog, so the override
                    // columns are overwritten here.
                    if (r["sua_kh_thue"].ToString().Trim() != "1")
                    {
                        r["ten_kh_thue"] = r["ten_kh_dmkh"];
                        r["dia_chi"] = r["dia_chi_dmkh"];
                        r["ma_so_thue"] = r["ma_so_thue_dmkh"];
                        r["e_mail_hddt"] = r["e_mail_hddt_dmkh"];
                    }
                }
                // The handlers are called directly with null arguments to refresh the text boxes:
                // Checked fills them from the override columns, Unchecked clears them.
                if (r["sua_kh_thue"].ToString().Trim() == "1") txtsua_kh_thue_Checked(null, null);
                else txtsua_kh_thue_Unchecked(null, null);
                DisplayVATInfoInPh(StartUpTrans.DsTrans.Tables[0].DefaultView[0]);
                string sql2 = "EXEC PostVATFromCust @Ma_ct, @Stt_rec";

                SqlCommand cmd2 = new SqlCommand(sql2);
                cmd2.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
                cmd2.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = r["stt_rec"];
                Sql.ExcuteNonQuery(cmd2);
            }
        }

        /// <summary>
        /// Runs InsertCustInvFromVchr with the current voucher code and header stt_rec; no result
        /// is read back.
        /// </summary>
        private void InsertCustInvFromVchr()
        {
            DataRowView r = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            string sql2 = "EXEC [dbo].[InsertCustInvFromVchr] @Ma_ct, @Stt_rec";

            SqlCommand cmd2 = new SqlCommand(sql2);
            cmd2.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = StartUpTrans.Ma_ct;
            cmd2.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = r["stt_rec"];
            Sql.ExcuteNonQuery(cmd2);
        }

        /// <summary>
        /// Allowed only in edit mode and while DaPhHddt finds no e-invoice status. After FrmKHInfo
        /// (ShowMode 1) returns true, the header is marked as edited by hand and the text boxes
        /// show whatever the override columns hold at that point.
        /// </summary>
        private void btnKH_Thue_Click(object sender, RoutedEventArgs e)
        {
            if ((IsInEditMode.Value) && !DaPhHddt())
            {
                DataRowView r_ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
                FrmKHInfo frmKHInfo = new FrmKHInfo();
                frmKHInfo.ShowMode = 1;
                if (frmKHInfo.ShowDialog() == true)
                {
                    r_ph["sua_kh_thue"] = 1;
                    txtTen_kh_gc.Text = r_ph["ten_kh_thue"].ToString().Trim();
                    txtDia_chi_gc.Text = r_ph["dia_chi"].ToString().Trim();
                    txtMa_so_thue_gc.Text = r_ph["ma_so_thue"].ToString().Trim();
                    txtemail_hddt_gc.Text = r_ph["e_mail_hddt"].ToString().Trim();
                }
            }
        }

        /// <summary>
        /// Public so that code besides the checkbox event can refresh the four tax text boxes from
        /// the header's override columns.
        /// </summary>
        public void txtsua_kh_thue_Checked(object sender, RoutedEventArgs e)
        {
            DataRowView r_ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            txtTen_kh_gc.Text = r_ph["ten_kh_thue"].ToString().Trim();
            txtDia_chi_gc.Text = r_ph["dia_chi"].ToString().Trim();
            txtMa_so_thue_gc.Text = r_ph["ma_so_thue"].ToString().Trim();
            txtemail_hddt_gc.Text = r_ph["e_mail_hddt"].ToString().Trim();
        }
        public void txtsua_kh_thue_Unchecked(object sender, RoutedEventArgs e)
        {
            txtTen_kh_gc.Text = "";
            txtDia_chi_gc.Text = "";
            txtMa_so_thue_gc.Text = "";
            txtemail_hddt_gc.Text = "";
        }

        private void txtsd_hddt_yn_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The guard covers the case where ValueChanged fires before txtemail_hddt_gc is
            // assigned.
            if (txtemail_hddt_gc != null)
            {
                // Assumes the e-mail box sits directly in a Grid; the row that contains it is
                // collapsed or restored.
                var gridRoot = (Grid)txtemail_hddt_gc.Parent;
                // Any value other than "1" disables the e-mail box and gives its grid row height
                // 0; "1" enables it at height 25.
                if (txtsd_hddt_yn.Text.Trim() != "1")
                {
                    txtemail_hddt_gc.IsEnabled = false;
                    gridRoot.RowDefinitions[Grid.GetRow(txtemail_hddt_gc)].Height = new GridLength(0);
                }
                else
                {
                    txtemail_hddt_gc.IsEnabled = true;
                    gridRoot.RowDefinitions[Grid.GetRow(txtemail_hddt_gc)].Height = new GridLength(25);
                }
            }
        }

        /// <summary>
        /// Returns true at once when the catalog tax code is blank and is_show_vat is "1".
        /// Otherwise it shows FrmKHInfo modally and returns false if the dialog reports an error.
        /// It then checksums a non-blank ma_so_thue and re-runs the customer lookup when the name
        /// for the current language is blank. The result is true unless the dialog flagged an error
        /// or the tax-code check blocked saving.
        /// </summary>
        public bool ShowFrmKHInfo()
        {
            DataRowView r_ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            if (r_ph["ma_so_thue_dmkh"].ToString().Trim() == "" && r_ph["is_show_vat"].ToString().Trim() == "1") return true;

            // Check mã số thuế
            FrmKHInfo _frmKHInfo = null;
            _frmKHInfo = new FrmKHInfo();
            _frmKHInfo.ShowDialog();
            if (_frmKHInfo.isError) return false;
            string MST = r_ph["ma_so_thue"].ToString().Trim();
            if (!_frmKHInfo.isError && MST != "" && !SysFunc.CheckSumMaSoThue(MST))
            {
                // With M_MST_CHECK not "1", an invalid tax code blocks saving: message, focus on
                // the tax-code box, false. With "1", it only warns and continues.
                if (!Sys.Option.M_MST_CHECK.Equals("1"))
                {
                    ExMessageBox.Show(710, "Mã số thuế không hợp lệ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    GrdLayoutInv.txtma_so_thue.Focus();
                    return false;
                }
                else ExMessageBox.Show(705, "Mã số thuế không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // M_LAN "V" reads ten_kh; any other language reads ten_kh2.
            string ten_kh = r_ph[StartUpTrans.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString().Trim();
            if (ten_kh == "")
            {
                // SearchInit followed by the lost-focus handler re-runs the customer lookup on
                // txtMa_kh to fill the missing name.
                GrdLayoutInv.txtMa_kh.SearchInit();
                GrdLayoutInv.txtMa_kh_PreviewLostFocus(GrdLayoutInv.txtMa_kh, null);
            }

            return !_frmKHInfo.isError;
        }

        /// <summary>
        /// Static, so it can be used on any header row. It runs only when sua_kh_thue is not "1":
        /// each display column takes its override value, and any blank override falls back to the
        /// catalog value. Example: ten_kh_thue "" and dia_chi "A" give ten_kh = ten_kh_dmkh and
        /// dia_chi_ph = "A". Any exception, such as a missing column, ends the copy silently and
        /// keeps the fields already written.
        /// </summary>
        public static void DisplayVATInfoInPh(DataRowView r)
        {
            try
            {
                if (r["sua_kh_thue"].ToString().Trim() != "1")
                {
                    r["ten_kh"] = r["ten_kh_thue"];
                    // Both language name columns take the single override name.
                    r["ten_kh2"] = r["ten_kh_thue"];
                    r["dia_chi_ph"] = r["dia_chi"];
                    r["ma_so_thue_ph"] = r["ma_so_thue"];
                    r["e_mail_hddt_ph"] = r["e_mail_hddt"];
                    if (r["ten_kh_thue"].ToString().Trim() == "")
                    {
                        r["ten_kh"] = r["ten_kh_dmkh"];
                        r["ten_kh2"] = r["ten_kh2_dmkh"];
                    }
                    if (r["dia_chi"].ToString().Trim() == "") r["dia_chi_ph"] = r["dia_chi_dmkh"];
                    if (r["ma_so_thue"].ToString().Trim() == "") r["ma_so_thue_ph"] = r["ma_so_thue_dmkh"];
                    if (r["e_mail_hddt"].ToString().Trim() == "") r["e_mail_hddt_ph"] = r["e_mail_hddt_dmkh"];
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Clears the manual override (sua_kh_thue and khong_post_thue set to 0, override columns
        /// emptied) and points every display column back at the catalog values.
        /// </summary>
        private void CopyVATInfoInPh()
        {
            DataRowView r_ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            r_ph["sua_kh_thue"] = 0;
            r_ph["khong_post_thue"] = 0;
            r_ph["ten_kh_thue"] = "";
            r_ph["dia_chi"] = "";
            r_ph["ma_so_thue"] = "";
            r_ph["e_mail_hddt"] = "";

            r_ph["ten_kh"] = r_ph["ten_kh_dmkh"];
            r_ph["ten_kh2"] = r_ph["ten_kh2_dmkh"];
            r_ph["dia_chi_ph"] = r_ph["dia_chi_dmkh"];
            r_ph["ma_so_thue_ph"] = r_ph["ma_so_thue_dmkh"];
            r_ph["e_mail_hddt_ph"] = r_ph["e_mail_hddt_dmkh"];
        }

        /// <summary>
        /// Copies the trimmed customer fields of kh into the catalog columns. e_mail_hddt is copied
        /// only when kh's table has that column; otherwise the old catalog e-mail stays. A non-null
        /// sender also resets the override and display columns through CopyVATInfoInPh; a null
        /// sender updates the catalog columns only.
        /// </summary>
        public void UpdateVATInfo(DataRow kh, object sender)
        {
            DataRowView r_ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            r_ph["ten_kh_dmkh"] = kh["ten_kh"].ToString().Trim();
            r_ph["ten_kh2_dmkh"] = kh["ten_kh2"].ToString().Trim();
            r_ph["dia_chi_dmkh"] = kh["dia_chi"].ToString().Trim();
            r_ph["ma_so_thue_dmkh"] = kh["ma_so_thue"].ToString().Trim();
            if (kh.Table.Columns.Contains("e_mail_hddt"))
                r_ph["e_mail_hddt_dmkh"] = kh["e_mail_hddt"].ToString().Trim();

            if (sender != null) CopyVATInfoInPh();
        }

        /// <summary>
        /// Fills each blank override column from its catalog column and leaves filled ones as they
        /// are; sua_kh_thue is not consulted.
        /// </summary>
        private void UpdateVAT2Post()
        {
            DataRowView r_ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            if (r_ph["ten_kh_thue"].ToString().Trim() == "") r_ph["ten_kh_thue"] = r_ph["ten_kh_dmkh"].ToString();
            if (r_ph["dia_chi"].ToString().Trim() == "") r_ph["dia_chi"] = r_ph["dia_chi_dmkh"].ToString();
            if (r_ph["ma_so_thue"].ToString().Trim() == "") r_ph["ma_so_thue"] = r_ph["ma_so_thue_dmkh"].ToString();
            if (r_ph["e_mail_hddt"].ToString().Trim() == "") r_ph["e_mail_hddt"] = r_ph["e_mail_hddt_dmkh"].ToString();
        }

        /// <summary>
        /// Runs only in edit mode and for a non-null line, then finishes with UpdateCkInfo. A blank
        /// km_ck is treated as "0". Case "0" sets item revenue and cost accounts only when the item
        /// has them and clears tk_km_i. Cases "1" and "2" clear the revenue account and all tax
        /// fields and differ only in the cost account. Cases "3" and "4" put the same account in
        /// tk_gv and tk_km_i. Example: km_ck "3" with tk_km_dmvt "X" gives tk_dt "", tk_gv "X",
        /// tk_km_i "X". Any other km_ck changes no account, but UpdateCkInfo still runs.
        /// </summary>
        private void UpdatePromotionInfo(DataRowView r)
        {
            if (IsInEditMode.Value)
            {
                if (r != null)
                {
                    string km_ck = r["km_ck"].ToString().Trim();
                    if (km_ck == "") km_ck = "0";

                    string Tk_dt = r["tk_dt_dmvt"].ToString().Trim();
                    string Tk_gv = r["tk_gv_dmvt"].ToString().Trim();
                    string Tk_km = r["tk_km_dmvt"].ToString().Trim();
                    string Tk_ck = r["tk_ck_dmvt"].ToString().Trim();

                    switch (km_ck)
                    {
                        case "0": //Doanh so
                            if (Tk_dt != "") r["tk_dt"] = Tk_dt;
                            if (Tk_gv != "") r["tk_gv"] = Tk_gv;
                            r["tk_km_i"] = "";
                            break;
                        case "1": //Hang tra lai
                            r["tk_dt"] = "";
                            r["tk_gv"] = Tk_km;
                            r["tk_km_i"] = "";
                            r["ma_thue_i"] = "";
                            r["tk_thue_i"] = "";
                            r["thue_suati"] = 0;
                            r["thue_nt"] = 0;
                            r["thue"] = 0;
                            break;
                        case "2": //Hang ban bi tra lai
                            r["tk_dt"] = "";
                            r["tk_gv"] = Tk_gv;
                            r["tk_km_i"] = "";
                            r["ma_thue_i"] = "";
                            r["tk_thue_i"] = "";
                            r["thue_suati"] = 0;
                            r["thue_nt"] = 0;
                            r["thue"] = 0;
                            break;
                        case "3": //Khuyen mai
                            r["tk_dt"] = "";
                            r["tk_gv"] = Tk_km;
                            r["tk_km_i"] = Tk_km;
                            break;
                        case "4": //Hang mau
                            r["tk_dt"] = "";
                            r["tk_gv"] = Tk_gv;
                            r["tk_km_i"] = Tk_gv;
                            break;
                    }
                    UpdateCkInfo(r);
                }
            }
        }

        /// <summary>
        /// Applies UpdatePromotionInfo to every line visible in the detail DefaultView; lines
        /// hidden by its filter are not touched.
        /// </summary>
        private void UpdateAllPromotionInfo()
        {
            if (!IsInEditMode.Value) return;
            foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                UpdatePromotionInfo(r);
        }

        /// <summary>
        /// With discount on, each line that has a nonzero tl_ck or ck but a blank tk_ck takes the
        /// item's discount account; lines with both at zero stay blank. With discount off, every
        /// visible line's discount fields and the header totals are zeroed, and ChkTinh_ck_Click is
        /// then called with null arguments.
        /// </summary>
        private void UpdateAllTk_ck()
        {
            if (!IsInEditMode.Value) return;
            if (IsCheckedCo_ck.Value)
            {
                foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    decimal tl_ck = Sys.Data.ToDec(r["tl_ck"]);
                    decimal ck = Sys.Data.ToDec(r["ck"]);
                    if ((r["tk_ck"].ToString().Trim() == "") && ((tl_ck != 0) || (ck != 0)))
                        r["tk_ck"] = r["tk_ck_dmvt"];
                }
            }
            else
            {
                foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                {
                    r["tk_ck"] = "";
                    r["tl_ck"] = 0;
                    r["ck_nt"] = 0;
                    r["ck"] = 0;
                }
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck_nt"] = 0;
                StartUpTrans.DsTrans.Tables[0].DefaultView[0]["t_ck"] = 0;
                ChkTinh_ck_Click(null, null);
            }
        }

        private void ChkCo_km_Checked(object sender, RoutedEventArgs e)
        {
            // The flag is stored before the edit-mode check, so it is kept even when the lines are
            // not updated.
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;

            if (!IsEditMode) return;
            foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                UpdatePromotionInfo(r);
        }
        /// <summary>
        /// Same as the Checked handler: the promotion accounts are reapplied for either state,
        /// because UpdatePromotionInfo reads km_ck, not the checkbox.
        /// </summary>
        private void ChkCo_km_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
            if (!IsEditMode) return;
            foreach (DataRowView r in StartUpTrans.DsTrans.Tables[1].DefaultView)
                UpdatePromotionInfo(r);
        }

        /// <summary>
        /// Stores the discount flag, then, in edit mode, lets UpdateAllTk_ck fill or clear the
        /// discount data according to that flag.
        /// </summary>
        private void ChkCo_ck_Checked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            if (!IsEditMode) return;
            UpdateAllTk_ck();
        }
        private void ChkCo_ck_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
            if (!IsEditMode) return;
            UpdateAllTk_ck();
        }

        /// <summary>
        /// The Click handlers only sync the flags; the account updates come from the Checked and
        /// Unchecked handlers.
        /// </summary>
        private void ChkCo_km_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_km.Value = ChkCo_km.IsChecked.Value;
        }

        private void ChkCo_ck_Click(object sender, RoutedEventArgs e)
        {
            IsCheckedCo_ck.Value = ChkCo_ck.IsChecked.Value;
        }
        #region Thông tin hóa đơn điện tử

        /// <summary>
        /// True when ph81 has a row for this stt_rec whose tinh_trang_hddt is nonzero (NULL counts
        /// as 0). With no row, it returns false.
        /// </summary>
        private static bool DaPhHddt()
        {
            DataRowView r_ph = StartUpTrans.DsTrans.Tables[0].DefaultView[0];
            SqlCommand cmd = new SqlCommand(
                "SELECT 1 FROM ph81 WHERE stt_rec = @Stt_rec AND isnull(tinh_trang_hddt,0) != 0");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = r_ph["stt_rec"].ToString();
            int count = Sql.ExcuteReader(cmd).Tables[0].Rows.Count;
            return count > 0;
        }

        /// <summary>
        /// Cancels the voucher's e-invoice. It stops if CALMEVIA lists the voucher as being edited
        /// (mode 9). Next it loads the release data through the store named in M_STORE_PH_HDDT,
        /// adds a parameter table and the currency table, and loads the unit's e-invoice account
        /// into EInfo. It refuses locked-period data and Partner 4 invoices in status "3". After a
        /// successful login dialog it records the cancel details, runs ProcessEI in mode 9 and
        /// refreshes the voucher and release buttons.
        /// </summary>
        public void HuyHDDT(bool isDelVoucher)
        {

            CALMEVIA.CALMEVIA.Run();
            if (CALMEVIA.CALMEVIA.checkVoucherEdit("HDA", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 9))
            {
                CALMEVIA.CALMEVIA.showListVoucherEdit(9);
                return;
            }
            DataTable dtPH = new DataTable();
            dtPH.Columns.Add("text", typeof(string));
            dtPH.Columns.Add("ma_ct", typeof(string));
            dtPH.Columns.Add("PhFilter", typeof(string));
            dtPH.Columns.Add("isRep", typeof(string));
            dtPH.Columns.Add("CtFilter", typeof(string));
            dtPH.Columns.Add("GtFilter", typeof(string));
            dtPH.Columns.Add("lst_stt_rec", typeof(string));
            // Only the text before the first ';' of M_STORE_PH_HDDT is used as the procedure name.
            SqlCommand cmd = new SqlCommand("exec " + StartUp.M_STORE_PH_HDDT.Split(';')[0] + " @ma_ct, @PhFilter,@isRep, @CtFilter, @GtFilter");
            cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "HDA";
            cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = string.Format(" stt_rec = '{0}'", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim());
            int x = 0;
            SqlCommand cmdRep = new SqlCommand("SELECT COUNT(*) FROM dmhdtt WHERE stt_rec1 = @Stt_rec");
            cmdRep.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
            // isRep is the count of dmhdtt rows linked through stt_rec1; if the scalar does not
            // parse as an integer, x stays 0.
            int.TryParse(StartupBase.SysObj.ExcuteScalar(cmdRep).ToString().Trim(), out x);
            cmd.Parameters.Add("@isRep", SqlDbType.Int).Value = x;
            cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
            // Records the same command text, voucher code and filters as the command parameters,
            // with an empty lst_stt_rec, as the table added after the procedure's results.
            dtPH.Rows.Add(cmd.CommandText, "HDA", string.Format(" stt_rec = '{0}'", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()), x, "1=1", "1=1", "");
            dsPhatHanh = Sql.ExcuteReader(cmd);
            dsPhatHanh.Tables.Add(dtPH);
            if (isDelVoucher)
            {
                foreach (DataRow dr in dsPhatHanh.Tables[0].Rows)
                {
                    // The flag is set only when the procedure's first table has an
                    // isdelete_voucher column.
                    if (dsPhatHanh.Tables[0].Columns.Contains("isdelete_voucher")) dr["isdelete_voucher"] = 1;
                }
                // AcceptChanges keeps the rows from being seen as modified after the flag is
                // written.
                dsPhatHanh.AcceptChanges();
            }
            if (dsPhatHanh.Tables[0].Rows.Count > 0)
            {
                // Only the first row is tagged; the tag is committed the same way.
                dsPhatHanh.Tables[0].Rows[0]["tag"] = 1;
                dsPhatHanh.AcceptChanges();
            }
            else
            {
                // No release row means nothing to cancel; the edit check is repeated and its list
                // shown if needed before returning.
                if (CALMEVIA.CALMEVIA.checkVoucherEdit("HDA", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim(), StartUpTrans.DsTrans.Tables[0].DefaultView[0]["so_ct"].ToString().Trim(), 9))
                {
                    CALMEVIA.CALMEVIA.showListVoucherEdit(9);
                }
                return;
            }
            dsPhatHanh.Tables.Add(StartUp.GetDmnt());
            dsPhatHanh.AcceptChanges();
            cmd = new SqlCommand();
            {
                cmd.CommandText = "EXEC inforConnectService @ma_dvcs";
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
            }
            DataSet dsInfInv = Sql.ExcuteReader(cmd);
            // Without a connection row for the unit, the e-invoice service cannot be configured,
            // so the cancel stops with a message.
            if (dsInfInv.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(3011, "Đơn vị [" + StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim() + "] chưa khai báo tài khoản hóa đơn điện tử!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            EInfo.urlFastService = StartupBase.SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
            EInfo.proxyServer = StartupBase.SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
            EInfo.Unit = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_dvcs"].ToString().Trim();
            EInfo.Load(dsInfInv);

            // check_CT_KS runs before the partner check; a locked period blocks the cancel
            // whatever the invoice status.
            if (check_CT_KS(dsPhatHanh))
            {
                ExMessageBox.Show(1610, "Dữ liệu đã khóa sổ, không được hủy hóa đơn?", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (EInfo.Partner == 4 && dsPhatHanh.Tables[0].Rows[0]["tinh_trang_hddt"].ToString().Trim().Equals("3"))
            {
                ExMessageBox.Show(4455, "Quy trình hủy hóa đơn không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            PreData();
            CALMEVIA.FrmLogin frupdate = new CALMEVIA.FrmLogin();
            frupdate.ShowDialog();
            if (frupdate.IsLogined)
            {
                DataRow row = frupdate.data.Rows[0];
                // The first row of the login dialog's data supplies so_bb, ngay_bb and ly_do for
                // DestroyInfo, which is loaded before ProcessEI runs.
                CALMEVIA.DestroyInfo.Load(row["so_bb"].ToString().Trim(), row["ngay_bb"], row["ly_do"].ToString().Trim());

                CALMEVIA.CALMEVIA.ProcessEI(9, dsPhatHanh, StartUp.Type_HD);

                StartUp.refresh(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString());
                LoadButtonPhatHanh();
            }
        }

        /// <summary>
        /// Builds paired debit and credit entries from the detail lines and sums the credit side
        /// that balances the header's ma_nx account. A line with blank tk_km_i and a revenue
        /// account gives ma_nx against Tk_dt for tien_nt2 minus ck_nt, plus the mirrored row. A
        /// line with blank tk_km_i and km_ck "0" gives a tax pair from tk_thue_no to tk_thue_co for
        /// thue_nt. With no detail lines, it returns an empty list and 0.
        /// </summary>
        private TT_Tkkt get_tienTKKT()
        {
            TT_Tkkt nc = default(TT_Tkkt);
            nc.dstk_co = "";
            nc.tien = 0;

            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("tk", typeof(string)));
            dt.Columns.Add(new DataColumn("tk_du", typeof(string)));
            dt.Columns.Add(new DataColumn("t_no", typeof(decimal)));
            dt.Columns.Add(new DataColumn("t_co", typeof(decimal)));

            DataTable dtBt = StartUpTrans.DsTrans.Tables[0].DefaultView.ToTable();
            DataTable ctTemp = StartUpTrans.DsTrans.Tables[1].DefaultView.ToTable();
            int n = ctTemp.Rows.Count;
            // Early return keeps the defaults: dstk_co "" and tien 0.
            if (n == 0) return nc;

            for (int i = 0; i < n; i++)
            {
                if ((ctTemp.Rows[i]["tk_km_i"].ToString().Trim().Equals("") && !ctTemp.Rows[i]["Tk_dt"].ToString().Trim().Equals("")))
                {
                    DataRow drow = dt.NewRow();
                    DataRow dnew = dt.NewRow();

                    drow["tk"] = dtBt.Rows[0]["ma_nx"].ToString();
                    drow["tk_du"] = ctTemp.Rows[i]["Tk_dt"].ToString();
                    drow["t_no"] = decimal.Parse(ctTemp.Rows[i]["tien_nt2"].ToString()) - decimal.Parse(ctTemp.Rows[i]["ck_nt"].ToString());
                    drow["t_co"] = 0;
                    // The mirrored row swaps the accounts and amounts, so the credit side appears
                    // with tk_du = ma_nx and t_co > 0.
                    dnew["tk"] = drow["tk_du"];
                    dnew["tk_du"] = drow["tk"];
                    dnew["t_no"] = drow["t_co"];
                    dnew["t_co"] = drow["t_no"];
                    dt.Rows.Add(drow);
                    dt.Rows.Add(dnew);
                }

                if ((ctTemp.Rows[i]["tk_km_i"].ToString().Trim().Equals("") && ctTemp.Rows[i]["km_ck"].ToString().Trim().Equals("0")))
                {
                    DataRow iovl = dt.NewRow();
                    DataRow icol = dt.NewRow();

                    iovl["tk"] = dtBt.Rows[0]["tk_thue_no"].ToString();
                    iovl["tk_du"] = dtBt.Rows[0]["tk_thue_co"].ToString();
                    iovl["t_no"] = decimal.Parse(ctTemp.Rows[i]["thue_nt"].ToString());
                    iovl["t_co"] = 0;
                    icol["tk"] = iovl["tk_du"];
                    icol["tk_du"] = iovl["tk"];
                    icol["t_no"] = iovl["t_co"];
                    icol["t_co"] = iovl["t_no"];
                    dt.Rows.Add(iovl);
                    dt.Rows.Add(icol);
                }
            }


            // ma_nx with spaces removed and no wildcards, so LIKE matches rows whose tk_du equals
            // it. Only credit rows balancing ma_nx remain: the mirrored revenue rows, and tax rows
            // if tk_thue_no equals ma_nx.
            dt.DefaultView.RowFilter = "tk_du like '" + dtBt.Rows[0]["ma_nx"].ToString().Replace(" ", "") + "' AND t_co > 0";
            DataTable dtfilter = dt.DefaultView.ToTable();
            n = dtfilter.Rows.Count;
            bool first = true;
            for (int i = 0; i < n; i++)
            {
                // An account is added only when its text is not already in the comma-separated
                // list; the amount is summed either way. Example: two lines on 5111 for 100−10 and
                // 50−0 give dstk_co "5111" and tien 140.
                if (!nc.dstk_co.Contains(dtfilter.Rows[i]["tk"].ToString().Trim()))
                {
                    if (first)
                    {
                        nc.dstk_co += dtfilter.Rows[i]["tk"].ToString().Trim();
                        first = false;
                    }
                    else
                    {
                        nc.dstk_co = nc.dstk_co + ", " + dtfilter.Rows[i]["tk"].ToString().Trim();
                    }
                }

                nc.tien += decimal.Parse(dtfilter.Rows[i]["t_co"].ToString());
            }
            return nc;
        }
        #endregion


    }
}

/*
 * Backs the invoice voucher form with checks and actions for electronic invoices. These cover the
 * customer-info dialog shown before saving, the tax-code detail popup, the "receive invoice by
 * mail" flag, deleting the voucher of a cancelled invoice, the invoice exchange rate and its
 * label, the Ctrl+F3 and Ctrl+F8 shortcuts, and per-rate VAT totals. Every handler works on shared
 * state in StartUpTrans.DsTrans, where Tables[0] holds voucher masters and Tables[1] holds detail
 * lines. DefaultView[0] is treated as the current voucher, and iRow indexes the master rows. After
 * any action that changes a voucher's status or removes it, LoadButtonPhatHanh is run again so the
 * cancel-delete button matches the new state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using JalroTra;
using SmVoucherLib;
using static JalroTra.Sys;
using static DalnoLio.DataExtensions;
using LorlaNor;
using SmErrorLib;
using SmWeb;
using SmWeb.Tracuu;
using TaxInfo = SmWeb.Tracuu.TaxInfo;
namespace ARCTHD5_HDDT
{
    // Phần cấu hình chính của form chứng từ
    public partial class FrmArcthd5Hddt
    {
        /// <summary>
        /// Decides whether saving may go on, returning true to allow it and false to stop the save.
        /// It reads and writes the current master row, the first row of the master table's default
        /// view.
        /// </summary>
        private bool ShowFrmKHInfo()
        {
            DataRowView tableMasterRow = StartUpTrans.DsTrans.Tables[0].DefaultView[0];

            // Shortcut that allows the save without showing the dialog: the customer's stored tax
            // code is blank and is_show_vat is "1". Both values are trimmed, so a code of spaces
            // counts as blank.
            if (tableMasterRow["ma_so_thue_dmkh"].ToString().Trim() == "" && tableMasterRow["is_show_vat"].ToString().Trim() == "1")
            {
                return true;
            }

            // A fresh dialog is built on every call, so no state from an earlier call carries
            // over.
            FrmKHInfo frmKHInfo = null;
            frmKHInfo = new FrmKHInfo();
            frmKHInfo.ShowDialog();
            // If the user did not confirm in the dialog, the save is refused here and nothing
            // further on the row is touched.
            if (frmKHInfo.IsAllowSave == false)
            {
                return frmKHInfo.IsAllowSave;
            }

            string ma_so_thue = tableMasterRow["ma_so_thue"].ToString().Trim();
            if (!frmKHInfo.IsAllowSave && ma_so_thue != "" && !SysFunc.CheckSumMaSoThue(ma_so_thue))
            {
                if (!StartUpTrans.M_MST_CHECK.Equals("1"))
                {
                    ExMessageBox.Show(710, StartupBase.SysObj, "Mã số thuế không hợp lệ, không lưu được!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_so_thue.Focus();
                    return false;
                }
                else
                {
                    ExMessageBox.Show(705, StartupBase.SysObj, "Mã số thuế không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            // The customer name column depends on the UI language: "ten_kh" when M_LAN is "V",
            // otherwise "ten_kh2". If the chosen name is blank, the customer lookup is
            // reinitialised and its lost-focus handler is run by hand, passing null event args, so
            // the customer fields are filled as if the user had left the box.
            string ten_kh = tableMasterRow[StartUpTrans.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString().Trim();
            if (ten_kh == "")
            {
                this.txtMa_kh.SearchInit();
                this.txtMa_kh_PreviewLostFocus(this.txtMa_kh, null);
            }

            // Copies the dialog's checkbox into the row as 1 or 0. The save that follows therefore
            // stores the mail flag chosen in the dialog, not the one shown earlier on the form.
            if (frmKHInfo.txtnhan_hddt.IsChecked.Value) tableMasterRow["isrecieve_mail"] = 1; 
            else tableMasterRow["isrecieve_mail"] = 0;

            return frmKHInfo.IsAllowSave;
        }

        /// <summary>
        /// Kiểm tra thông tin MST
        /// </summary>
        private void btn_mst_update_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            // The tooltip text comes from M_TOOLTIP_CHECK_MST split on ';'. Part 0 is shown when
            // M_LAN is "V" and part 1 otherwise; for example "A;B" shows "A" in Vietnamese and "B"
            // in any other language. Because words[1] is indexed directly, the setting needs at
            // least two parts whenever the language is not "V".
            TextBlock txtBlock = sender as TextBlock;
            string[] words = StartUp.M_TOOLTIP_CHECK_MST.Split(';');
            txtBlock.ToolTip = StartUpTrans.M_LAN.Equals("V") ? words[0] : words[1];
        }

        /// <summary>
        /// Bấm sự kiện nhấn vào thông tin chi tiết của MST
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking with a blank tax code box does nothing, so no lookup is made for an empty
            // code.
            string mst = this.txtma_so_thue.Text.Trim();
            if (mst == "")
            {
                return;
            }
            // A TaxInfo is built from the trimmed code. If it has data, FrmMstInfo opens modally
            // at the mouse pointer; if it is empty, message 1835 is shown with the code in square
            // brackets.
            TaxInfo taxInfo = new TaxInfo(mst);
            if (!taxInfo.IsEmpty)
            {
                FrmMstInfo frm = new FrmMstInfo(taxInfo, false);
                frm.SetLocation(SysFunc.GetMousePosition());
                frm.ShowDialog();
            }
            else
            {
                ExMessageBox.Show(
                    1835,
                    "Không tìm thấy thông tin mã số thuế [" + mst + "]",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        /// <summary>
        /// Hàm dùng để lưu Check update Nhận Hđ qua mail hoặc không
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChkIsRecieve_Mail_Click(object sender, RoutedEventArgs e)
        {
            // Captures the checkbox state the click produced before any later step can change the
            // control. This is the value written to the database if the update goes ahead.
            bool bIsChecked = bool.Parse(this.ChkIsRecieve_Mail.IsChecked.ToString());
            // A non-zero result from isReleased for "HD5" and the current stt_rec blocks the edit.
            // The checkbox is then reset to the value stored in ph25 for this voucher, and message
            // -1579 says a released invoice cannot be changed.
            if(isReleased("HD5", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim()) != 0)
            {
                string str1 = "SELECT isrecieve_mail FROM ph25 WHERE stt_rec = @stt_rec";
                SqlCommand commandQuery = new SqlCommand(str1);
                commandQuery.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                // The stored flag is read as a scalar and parsed as an int; only the value 1
                // counts as checked.
                bool bIsCheked = (int.Parse(Sql.ExcuteScalar(commandQuery).ToString()).Equals(1) ? true : false);

                this.ChkIsRecieve_Mail.IsChecked = bIsCheked;
                ExMessageBox.Show(-1579, "Hóa đơn đang được phát hành không thể sửa!", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // Reloads the voucher before deciding. A non-zero status in txtstatus after the
                // reload marks the voucher as an e-invoice and puts the checkbox back to its
                // stored value, so nothing is written.
                this.refreshData();
                if (int.Parse(this.txtstatus.Text) != 0)
                {                    
                    IsEInvoice = true;
                    string str1 = "SELECT isrecieve_mail FROM ph25 WHERE stt_rec = @stt_rec";
                    SqlCommand commandQuery = new SqlCommand(str1);
                    commandQuery.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                    bool bIsCheked = (int.Parse(Sql.ExcuteScalar(commandQuery).ToString()).Equals(1) ? true : false);

                    this.ChkIsRecieve_Mail.IsChecked = bIsCheked;
                    return;
                }
                // Puts back the state captured at the start, after refreshData has run, so the
                // stored procedure below receives what the user clicked.
                this.ChkIsRecieve_Mail.IsChecked = bIsChecked;
                int isRecieve_mail = 0;
                if (this.ChkIsRecieve_Mail.IsChecked.Value && this.ChkIsRecieve_Mail.IsChecked.HasValue)
                {
                    isRecieve_mail = 1;
                }
                // Update_RecieveMail receives the voucher type, the record key and 1 when checked
                // or 0 otherwise. The change goes straight to the database rather than through the
                // form's save path.
                string str = "EXEC Update_RecieveMail @ma_ct, @stt_rec, @isrecieve_mail";
                SqlCommand cmd = new SqlCommand(str);
                cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_ct"].ToString().Trim();
                cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                cmd.Parameters.Add("@isrecieve_mail", SqlDbType.Int).Value = isRecieve_mail;
                Sql.ExcuteNonQuery(cmd);                
            }
        }
        /// <summary>
        /// Hàm dùng để xóa chứng từ khi hóa đơn đã hủy
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHuyHDDT3_Click(object sender, RoutedEventArgs e)
        {
            // The master table name comes from the voucher definition's m_phdbf, so it is placed
            // into the SQL text with string.Format; SQL identifiers cannot be passed as
            // parameters. Only stt_rec is bound as a parameter. Setting status to 3 is what marks
            // the voucher of a cancelled invoice.
            string str = string.Format("UPDATE {0} SET [status] = 3 WHERE stt_rec = @stt_rec", StartUpTrans.DmctInfo["m_phdbf"].ToString());
            SqlCommand cmd = new SqlCommand(str);
            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
            Sql.ExcuteNonQuery(cmd);
            
            // Post runs after the status update. Then the list is refreshed on the voucher at
            // iRow, and the button state is worked out again from the reloaded row.
            this.Post();
            StartUp.refresh(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());
            this.LoadButtonPhatHanh();
        }

        #region UserControl Events
        /// <summary>
        /// Hàm dùng xử lí khi lost focus xuống dòng mới
        /// </summary>
        /// <param name="sender"> Đối tượng object</param>
        /// <param name="e">bắt sự kiện chuột</param>
        private void txtghi_chu_hddt_LostFocus(object sender, RoutedEventArgs e)
        {
            // Moving focus to the toolbar's Save button is queued at Background priority. The move
            // therefore runs after the current focus change has finished, instead of being
            // overridden by it.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
            new System.Action(() =>
            {
                (this.Toolbar.FindName("btnSave") as ToolBarButton).Focus();
            }));
        }

        private void txtsd_hddt_yn_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only in edit mode, an empty e-invoice flag box is set to "0", so the field is never
            // left blank after the user leaves it.
            if (this.IsEditMode)
                if (String.IsNullOrEmpty(this.txtsd_hddt_yn.Text))
                    this.txtsd_hddt_yn.Text = "0";
        }

        private object GetSd_hddt_yn(object is_hddt)
        {
            // Maps a lookup value to a boxed int flag. Null gives 0, a value whose trimmed text is
            // "1" gives 1, and anything else gives 0; for example " 1 " gives 1 and "2" gives 0.
            // The caller unboxes the result with an int cast.
            if (is_hddt == null) return 0;
            return is_hddt.ToString().Trim() == "1" ? 1 : 0;
        }

        private bool IsFastEinvoice(string ma_dvcs)
        {
            // Reinitialises the invoice-book lookup first, so that RowResult read further down
            // belongs to the book code currently in txtMa_qs.
            txtMa_qs.SearchInit();
            // Returns false at once unless the e-invoice option M_SD_HDDT is "1".
            if (JalroTra.Sys.Option.M_SD_HDDT.Trim().Equals("1"))
            {
                // Finds the e-invoice service setting through two tables: from the unit code to
                // ma_kn in tkhddtdv, then to dich_vu_hddt in tkhddt. A null unit code is sent as
                // DBNull.
                string query = "SELECT dich_vu_hddt FROM tkhddt WHERE ma_kn = (SELECT ma_kn FROM tkhddtdv WHERE ma_dvcs = @ma_dvcs)";
                SqlCommand cmd = new SqlCommand(query);
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = (object)ma_dvcs ?? DBNull.Value;
                DataTable dvcsInfo = Sql.ExcuteReader(cmd).Tables[0];
                // If no setting row exists for the unit, the answer is false; only the first
                // returned row is read.
                if (dvcsInfo.Rows.Count == 0) return false;
                // True only when dich_vu_hddt is exactly "4" and the selected invoice book's
                // is_hddt maps to 1 through GetSd_hddt_yn. Every other combination gives false.
                if (dvcsInfo.Rows[0]["dich_vu_hddt"].ToString().Equals("4"))
                {
                    if ((int)GetSd_hddt_yn(txtMa_qs.RowResult["is_hddt"]) == 1)
                        return true;
                    else 
                        return false;
                }
                else return false;
            }
            else return false;
        }

        private void setTy_gia_hd(string ma_nt)
        {
            // The invoice exchange rate is left untouched for e-invoices.
            if (!IsEInvoice)
            {
                // With VND as the base currency, a VND voucher gets rate 1 and any other currency
                // copies ty_giaf. For example, a USD voucher with ty_giaf 24000 gets ty_gia_hd
                // 24000.
                if (StartupBase.M_MA_NT0.Equals("VND"))
                {
                    if (ma_nt.Equals("VND"))
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                    else
                        StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_giaf"];
                }
                else
                {
                    // With a base currency other than VND, the rate is only changed when
                    // M_RELEASED_FC is "1" and the voucher is in VND, in which case it becomes 1.
                    // In all other cases the existing ty_gia_hd is kept.
                    if (StartUp.M_RELEASED_FC.Equals("1"))
                    {
                        if (ma_nt.Equals("VND"))
                        {
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ty_gia_hd"] = 1;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Hàm dùng để xử lý nút phát hành HDDT sau khi tìm đến chứng từ gốc
        /// </summary>
        public void LoadButtonPhatHanh()
        {
            // The rate label is refreshed on every call. The cancel-delete button starts disabled,
            // so it stays off unless one of the checks below turns it on.
            SetLabelTyGiaHD();
            this.btnHuyHDDT3.IsEnabled = false;
            // The button can only be enabled while the form is not in edit mode.
            if (IsInEditMode.Value == false)
            {
                // The voucher must use e-invoicing, meaning sd_hddt_yn is not "0", and must have
                // status "2" before its invoice state is examined.
                if (!(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["sd_hddt_yn"].ToString().Equals("0")) &&
                    StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                {
                    string tinh_trang_hddt = "";
                    tinh_trang_hddt = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Trim();
                    // An invoice state of "9" enables the button directly, with a caption chosen
                    // by language.
                    if (tinh_trang_hddt.Equals("9"))
                    {
                        if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                        {
                            this.btnHuyHDDT3.IsEnabled = true;
                            this.btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled";
                        }
                    }
                    bool isCheckInv = false;
                    // An invoice state of "4" enables the button only if dmhdtt holds a row linked
                    // to this voucher through stt_rec0. That row's stt_rec1 must not have "HDS" as
                    // characters 2 to 4; for example "AHDS1" gives left 4 "AHDS", then right 3
                    // "HDS", so that row is not counted. One matching row is enough.
                    if (tinh_trang_hddt.Equals("4"))
                    {
                        if (StartUpTrans.DsTrans.Tables[0].DefaultView[0]["status"].ToString().Equals("2"))
                        {
                            SqlCommand cmd = new SqlCommand("SELECT 1 FROM dmhdtt WHERE stt_rec0 = @stt_rec AND right(left(stt_rec1,4),3) != 'HDS'");
                            cmd.Parameters.Add("@stt_rec", SqlDbType.NVarChar).Value = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString().Trim();
                            int count = Sql.ExcuteReader(cmd).Tables[0].Rows.Count;
                            if (count > 0) isCheckInv = true;
                        }
                    }
                    if (isCheckInv)
                    {
                        this.btnHuyHDDT3.IsEnabled = true;
                        this.btnHuyHDDT3.Content = StartUpTrans.M_LAN.Equals("V") ? "_Xóa c.từ của hđ đã hủy" : "Delete voucher of inv canceled";
                    }
                }
            }
        }
        /// <summary>
        /// Hàm dùng để SetLabel Tỷ giá tùy theo Ngoại tệ đầu vào hay đầu ra
        /// </summary>
        public void SetLabelTyGiaHD()
        {
            // The currency shown in the label is the base currency when M_RELEASED_FC is "0" and
            // the base currency is not VND; in every other case it is the voucher's own ma_nt. For
            // example, base USD with the flag "0" shows "Ex. rate (USD/VND)" in English, or the
            // Vietnamese form when M_LAN is "V".
            if (StartUp.M_RELEASED_FC.Equals("0") && !StartupBase.M_MA_NT0.Equals("VND"))
            {
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? String.Format("Tỷ giá ({0}/VND)", StartupBase.M_MA_NT0) : String.Format("Ex. rate ({0}/VND)", StartupBase.M_MA_NT0);
            }
            else
                tblty_gia_hd.Text = StartUpTrans.M_LAN.Equals("V") ? String.Format("Tỷ giá ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim())
                    : String.Format("Ex. rate ({0}/VND)", StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_nt"].ToString().Trim());
        }
        /// <summary>
        /// Hàm dùng kiểm tra khách hàng này có có nằm trong bảng tkhoa hay tkhddt
        /// </summary>
        /// <param name="ma_kh"></param>
        /// <returns></returns>
        private DataSet CheckKhHddt(string ma_kh)
        {
            // Runs the CheckKhHddt procedure with the customer code and the logged-in unit code. A
            // null customer code is sent as an empty string. The whole result DataSet is returned
            // as it comes, so callers choose which table to read.
            string query_get_kyhieu = "Exec CheckKhHddt @ma_kh, @ma_dvcs";
            SqlCommand cmd = new SqlCommand(query_get_kyhieu);
            cmd.Parameters.Add("@ma_kh", SqlDbType.NVarChar).Value = ma_kh ?? "";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.NVarChar).Value = StartupBase.SysObj.M_ma_dvcs.Trim();

            DataSet ds = Sql.ExcuteReader(cmd);
            return ds;
        }
        /// <summary>
        /// Form chi tiet xử lý khi bấm vào btn ... bên cạnh Quyển số
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The "..." button next to the invoice book does nothing for e-invoices or outside
            // edit mode.
            if (this.IsEInvoice) return;
            if (IsInEditMode.Value)
            {
                try
                {
                    // Opens the picker preset with the current book code. Its result is used only
                    // when the user confirmed, shown by isOk.
                    FrmArcthd5Hdb form = new FrmArcthd5Hdb();
                    form.txtMa_qs.Text = this.txtMa_qs.Text;
                    form.ShowDialog();
                    if (form.isOk)
                    {
                        // Only the first row of the picker's dsHdm is used; its date, number and
                        // record key become the link to the chosen source invoice.
                        object ngay_hdb = form.dsHdm.Tables[0].DefaultView[0]["ngay_ct"];
                        object so_hdb = form.dsHdm.Tables[0].DefaultView[0]["so_ct"];
                        object stt_rec_hdb = form.dsHdm.Tables[0].DefaultView[0]["stt_rec"];
                        // is_f5 is set to "1" on the master only when a source record key was
                        // actually returned.
                        if(!string.IsNullOrEmpty(stt_rec_hdb.ToString()))
                            StartUpTrans.DsTrans.Tables[0].DefaultView[0]["is_f5"] = "1";
                        // The same link values are written to every detail row in the default
                        // view, so all lines of the voucher point to one source invoice.
                        foreach (DataRowView rowDetail in StartUpTrans.DsTrans.Tables[1].DefaultView)
                        {
                            rowDetail["ngay_hdb"] = ngay_hdb;
                            rowDetail["so_hdb"] = so_hdb;
                            rowDetail["stt_rec_hdb"] = stt_rec_hdb;
                        }
                        // AcceptChanges marks the detail rows unchanged, so these link edits no
                        // longer appear as modified in the table's change tracking.
                        StartUpTrans.DsTrans.Tables[1].AcceptChanges();
                        this.GrdCt.Focus();
                    }
                }
                catch (Exception ex)
                {
                    // Any error from the picker or the copy is logged through
                    // ErrorLog.CatchMessage and not rethrown, leaving the form open.
                    ErrorLog.CatchMessage(ex);
                }
            }
        }

        /// <summary>
        /// Hàm dùng binding giá trị sau khi get về ma_nt_ph
        /// </summary>
        /// <param name="ma_nt_ph">giá trị từ bảng rps</param>
        private void binding_ma_nt1(string ma_nt_ph)
        {
            // Sets Voucher_Ma_nt1 from the base currency, the M_RELEASED_FC flag and the currency
            // read from rps. With no currency from rps, the flag is true only for a VND base with
            // M_RELEASED_FC "1".
            if (String.IsNullOrEmpty(ma_nt_ph))
            {
                
                if (StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                {
                    this.Voucher_Ma_nt1.Value = true;
                }
                else
                {
                    this.Voucher_Ma_nt1.Value = false;
                }
            }
            else
            {
                // A VND base with M_RELEASED_FC "1" gives true whatever currency was read.
                if (StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1"))
                {
                    this.Voucher_Ma_nt1.Value = true;
                }
                else
                {
                    // With a base currency other than VND, the result is true only when
                    // M_RELEASED_FC is "1" and the currency read is exactly "VND". For example,
                    // base USD with flag "1" gives true for "VND" and false for "EUR".
                    if (!StartupBase.M_MA_NT0.Equals("VND") && StartUp.M_RELEASED_FC.Equals("1")
                        && ma_nt_ph.Equals("VND"))
                    {
                        this.Voucher_Ma_nt1.Value = true;
                    }
                    else
                    {
                        this.Voucher_Ma_nt1.Value = false;
                    }
                }
            }
        }
        /// <summary>
        /// Xử lý phím tắt của form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Uses Keyboard.IsKeyDown on the live key state rather than e.Key, so Ctrl held on
            // either side together with F3 triggers UpdateQlHD(3); its result is not used.
            if (Keyboard.IsKeyDown(Key.F3)
                && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                this.UpdateQlHD(3);
            }
            else if (Keyboard.IsKeyDown(Key.F8)
                && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                // The record key is captured before any row is removed, so the removed voucher's
                // detail lines can still be matched afterwards.
                string stt_rec = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString();
                if (this.UpdateQlHD(8))
                {
                    // Only when UpdateQlHD(8) succeeds: the filter is set to the first master
                    // row's key and the master row at iRow is removed.
                    StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[0]["stt_rec"].ToString());
                    StartUpTrans.DsTrans.Tables[0].Rows.RemoveAt(iRow);
                    if (StartUpTrans.DsTrans.Tables[1].Rows.Count > 0)
                    {
                        // Removes every detail row whose stt_rec equals the captured key. The key
                        // is built into the Select filter text inside single quotes.
                        DataRow[] rowRemove = StartUpTrans.DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                        foreach (DataRow itemRemove in rowRemove)
                        {
                            StartUpTrans.DsTrans.Tables[1].Rows.Remove(itemRemove);
                        }
                    }
                    if (StartUpTrans.DsTrans.Tables[0].Rows.Count > 0)
                    {
                        // When masters remain, the date box is cleared and iRow is pulled back by
                        // one if it now points past the end. For example, with 3 rows and iRow 2,
                        // removing a row leaves 2 rows, so iRow becomes 1; the filter then moves
                        // to that voucher.
                        txtNgay_ct_ndvf.Text = "";
                        // Xử lý cho trừ khử việc thêm của Master sau khi xóa c.từ HĐ điện tử
                        iRow = iRow > StartUpTrans.DsTrans.Tables[0].Rows.Count - 1 ? iRow - 1 : iRow;
                        StartUp.DataFilter(StartUpTrans.DsTrans.Tables[0].Rows[iRow]["stt_rec"].ToString());

                    }
                }
            }

            // Runs after every key press that reaches this handler, including keys that are not
            // shortcuts, so the cancel-delete button always reflects the current voucher.
            LoadButtonPhatHanh();
        }
        #endregion

        #region  User Defined Functions
        /// <summary>
        /// Hàm dùng để cộng các thuế để hiện thị lên grdct hàm được gọi khi post và khi lấy từ đơn hàng bán qua
        /// 
        /// </summary>
        /// <param name="tableph">Master</param>
        /// <param name="tablect">detail</param>
        public static void CalTax(DataTable tableph, DataTable tablect)
        {
            //nhiều thuế vat 10,5,8 add cột tien_hangtt,tien_hang5tt,tien_hang8tt,thuetth,thue0tth,thue5tth,thue8tth vào bảng Ph tránh update ph từng dong liền kề
            AddColumnTax(tableph);
            // Nothing is totalled unless the option M_MUTI_TAX_HDDT is "1".
            if (!(StartupBase.SysObj.GetOption("M_MUTI_TAX_HDDT")).ToString().Trim().Equals("1")) return;
            //tính thêm nhiều mức thuế,lấy ba mức 10,5,8%
            DataView dataView = new DataView(tableph);
            DataView dataView1 = new DataView(tablect);
            dataView.Sort = "stt_rec";
            // Sorting detail lines by stt_rec and then ma_thue_i keeps each voucher's lines
            // together. The loop depends on this: it writes a voucher's totals when stt_rec
            // changes, so unsorted lines would split one voucher into several partial writes.
            dataView1.Sort = "stt_rec,ma_thue_i";
            Decimal decimal0 = new Decimal(0);
            Decimal t_thue_free = decimal0;
            Decimal t_thue_0 = decimal0;
            Decimal t_thue_5 = decimal0;
            Decimal t_thue_8 = decimal0;
            Decimal t_thue_10 = decimal0;
            Decimal t_thue_free_nt = decimal0;
            Decimal t_thue_0_nt = decimal0;
            Decimal t_thue_5_nt = decimal0;
            Decimal t_thue_8_nt = decimal0;
            Decimal t_thue_10_nt = decimal0;
            Decimal decimal1 = new Decimal(0);
            Decimal t_tien_hang_free = decimal1;
            Decimal t_tien_hang_0 = decimal1;
            Decimal t_tien_hang_5 = decimal1;
            Decimal t_tien_hang_8 = decimal1;
            Decimal t_tien_hang_10 = decimal1;
            Decimal t_tien_hang_free_nt = decimal1;
            Decimal t_tien_hang_0_nt = decimal1;
            Decimal t_tien_hang_5_nt = decimal1;
            Decimal t_tien_hang_8_nt = decimal1;
            Decimal t_tien_hang_10_nt = decimal1;
            Decimal decimal2 = new Decimal(0);
            Decimal t_thanh_toan_free = decimal2;
            Decimal t_thanh_toan_0 = decimal2;
            Decimal t_thanh_toan_5 = decimal2;
            Decimal t_thanh_toan_8 = decimal2;
            Decimal t_thanh_toan_10 = decimal2;
            Decimal t_thanh_toan_free_nt = decimal2;
            Decimal t_thanh_toan_0_nt = decimal2;
            Decimal t_thanh_toan_5_nt = decimal2;
            Decimal t_thanh_toan_8_nt = decimal2;
            Decimal t_thanh_toan_10_nt = decimal2;
            string str = "";
            string ma_thue_free = str;
            string ma_thue_0 = str;
            string ma_thue_5 = str;
            string ma_thue_8 = str;
            string ma_thue_10 = str;
            // "@" is a start marker that matches no record key, so the first counted line always
            // starts a new group.
            string stt_rec1 = "@";
            DataRowView dataRowView = null;
            foreach (DataRowView dataRowView1 in dataView1)
            {
                // Lines with ma_loai "90" are skipped entirely and add to no total.
                if (!dataRowView1["ma_loai"].ToString().Trim().Equals("90"))
                {
                    string lc = dataRowView1["stt_rec"].ToString();
                    // A change of stt_rec ends the previous voucher's group. Its totals are
                    // written into its master row, and every accumulator is reset to zero and
                    // every rate code to "" before the new group starts.
                    if (stt_rec1 != lc)
                    {
                        if (dataRowView != null)
                        {
                            dataRowView["t_thuefree"] = t_thue_free;
                            dataRowView["t_thue0"] = t_thue_0;
                            dataRowView["t_thue5"] = t_thue_5;
                            dataRowView["t_thue8"] = t_thue_8;
                            dataRowView["t_thue10"] = t_thue_10;
                            dataRowView["t_tien_hangfree"] = t_tien_hang_free;
                            dataRowView["t_tien_hang0"] = t_tien_hang_0;
                            dataRowView["t_tien_hang5"] = t_tien_hang_5;
                            dataRowView["t_tien_hang8"] = t_tien_hang_8;
                            dataRowView["t_tien_hang10"] = t_tien_hang_10;
                            dataRowView["t_thanh_toanfree"] = t_thanh_toan_free;
                            dataRowView["t_thanh_toan0"] = t_thanh_toan_0;
                            dataRowView["t_thanh_toan5"] = t_thanh_toan_5;
                            dataRowView["t_thanh_toan8"] = t_thanh_toan_8;
                            dataRowView["t_thanh_toan10"] = t_thanh_toan_10;
                            dataRowView["t_thuefree_nt"] = t_thue_free_nt;
                            dataRowView["t_thue0_nt"] = t_thue_0_nt;
                            dataRowView["t_thue5_nt"] = t_thue_5_nt;
                            dataRowView["t_thue8_nt"] = t_thue_8_nt;
                            dataRowView["t_thue10_nt"] = t_thue_10_nt;
                            dataRowView["t_tien_hangfree_nt"] = t_tien_hang_free_nt;
                            dataRowView["t_tien_hang0_nt"] = t_tien_hang_0_nt;
                            dataRowView["t_tien_hang5_nt"] = t_tien_hang_5_nt;
                            dataRowView["t_tien_hang8_nt"] = t_tien_hang_8_nt;
                            dataRowView["t_tien_hang10_nt"] = t_tien_hang_10_nt;
                            dataRowView["t_thanh_toanfree_nt"] = t_thanh_toan_free_nt;
                            dataRowView["t_thanh_toan0_nt"] = t_thanh_toan_0_nt;
                            dataRowView["t_thanh_toan5_nt"] = t_thanh_toan_5_nt;
                            dataRowView["t_thanh_toan8_nt"] = t_thanh_toan_8_nt;
                            dataRowView["t_thanh_toan10_nt"] = t_thanh_toan_10_nt;
                            dataRowView["ma_thuefree"] = ma_thue_free;
                            dataRowView["ma_thue0"] = ma_thue_0;
                            dataRowView["ma_thue5"] = ma_thue_5;
                            dataRowView["ma_thue8"] = ma_thue_8;
                            dataRowView["ma_thue10"] = ma_thue_10;
                        }
                        Decimal decimal3 = new Decimal(0);
                        t_thue_8 = decimal3;
                        t_thue_5 = decimal3;
                        t_thue_0 = decimal3;
                        t_thue_free = decimal3;
                        t_thue_10 = decimal3;
                        t_thue_free_nt = decimal3;
                        t_thue_0_nt = decimal3;
                        t_thue_5_nt = decimal3;
                        t_thue_8_nt = decimal3;
                        t_thue_10_nt = decimal3;
                        Decimal decimal4 = new Decimal(0);
                        t_tien_hang_0_nt = decimal4;
                        t_tien_hang_5_nt = decimal4;
                        t_tien_hang_8_nt = decimal4;
                        t_tien_hang_free_nt = decimal4;
                        t_tien_hang_10_nt = decimal4;
                        t_tien_hang_free = decimal4;
                        t_tien_hang_8 = decimal4;
                        t_tien_hang_5 = decimal4;
                        t_tien_hang_0 = decimal4;
                        t_tien_hang_10 = decimal4;
                        Decimal decimal5 = new Decimal(0);
                        t_thanh_toan_free_nt = decimal5;
                        t_thanh_toan_0_nt = decimal5;
                        t_thanh_toan_5_nt = decimal5;
                        t_thanh_toan_8_nt = decimal5;
                        t_thanh_toan_10_nt = decimal5;
                        t_thanh_toan_free = decimal5;
                        t_thanh_toan_0 = decimal5;
                        t_thanh_toan_5 = decimal5;
                        t_thanh_toan_8 = decimal5;
                        t_thanh_toan_10 = decimal5;
                        string str1 = "";
                        ma_thue_8 = str1;
                        ma_thue_5 = str1;
                        ma_thue_0 = str1;
                        ma_thue_free = str1;
                        ma_thue_10 = str1;
                        stt_rec1 = lc;
                        // Looks up the master row for the new voucher. If there is none,
                        // dataRowView becomes null and this line is skipped. Later lines of the
                        // same voucher still add to the running totals, but those totals are
                        // thrown away because nothing is written while dataRowView is null.
                        DataRowView[] rowsList = dataView.FindRows(lc);
                        if (rowsList.Length == 0)
                        {
                            dataRowView = null;
                            continue;
                        }
                        else
                        {
                            dataRowView = rowsList[0];
                        }
                    }
                    // Each line is bucketed by its thue_suati rate: 10, 5 or 8. Within the
                    // matching bucket, thue, thue_nt, tien2 and tien_nt2 are added, and that
                    // bucket's rate code is set ("10", "05" or "08"). The code stays "" for any
                    // bucket that receives no line.
                    Decimal hd = dataRowView1["thue_suati"].ToDec();
                    if (hd == new Decimal(10))
                    {
                        decimal decimal6 = t_thue_10;
                        Decimal num = dataRowView1["thue"].ToDec();
                        t_thue_10 = decimal6 + num;
                        decimal decimal7 = t_thue_10_nt;
                        Decimal num1 = dataRowView1["thue_nt"].ToDec();
                        t_thue_10_nt = decimal7 + num1;
                        decimal decimal8 = t_tien_hang_10;
                        Decimal num2 = dataRowView1["tien2"].ToDec();
                        t_tien_hang_10 = decimal8 + num2;
                        decimal decimal9 = t_tien_hang_10_nt;
                        Decimal num3 = dataRowView1["tien_nt2"].ToDec();
                        t_tien_hang_10_nt = decimal9 + num3;
                        ma_thue_10 = "10";
                    }
                    else
                    {
                        if (hd == new Decimal(5))
                        {
                            decimal decimal10 = t_thue_5;
                            Decimal num4 = dataRowView1["thue"].ToDec();
                            t_thue_5 = decimal10 + num4;
                            decimal decimal11 = t_thue_5_nt;
                            Decimal num5 = dataRowView1["thue_nt"].ToDec();
                            t_thue_5_nt = decimal11 + num5;
                            decimal decimal12 = t_tien_hang_5;
                            Decimal num6 = dataRowView1["tien2"].ToDec();
                            t_tien_hang_5 = decimal12 + num6;
                            decimal decimal13 = t_tien_hang_5_nt;
                            Decimal num7 = dataRowView1["tien_nt2"].ToDec();
                            t_tien_hang_5_nt = decimal13 + num7;
                            ma_thue_5 = "05";
                        }
                        else
                        {
                            if (hd == new Decimal(8))
                            {
                                decimal decimal14 = t_thue_8;
                                Decimal num8 = dataRowView1["thue"].ToDec();
                                t_thue_8 = decimal14 + num8;
                                decimal decimal15 = t_thue_8_nt;
                                Decimal num9 = dataRowView1["thue_nt"].ToDec();
                                t_thue_8_nt = decimal15 + num9;
                                decimal decimal16 = t_tien_hang_8;
                                Decimal num10 = dataRowView1["tien2"].ToDec();
                                t_tien_hang_8 = decimal16 + num10;
                                decimal decimal17 = t_tien_hang_8_nt;
                                Decimal num11 = dataRowView1["tien_nt2"].ToDec();
                                t_tien_hang_8_nt = decimal17 + num11;
                                ma_thue_8 = "08";
                            }
                            else
                            {
                                // For any other rate, a trimmed ma_thue_i of "KT" or "TH" goes to
                                // the free bucket, coded "FR". Everything else, including rates
                                // such as 0 or 7, goes to the zero bucket, coded "00".
                                if (dataRowView1["ma_thue_i"].ToString().Trim() == "KT" || dataRowView1["ma_thue_i"].ToString().Trim() == "TH")
                                {
                                    decimal decimal18 = t_thue_free;
                                    Decimal num12 = dataRowView1["thue"].ToDec();
                                    t_thue_free = decimal18 + num12;
                                    decimal decimal19 = t_thue_free_nt;
                                    Decimal num13 = dataRowView1["thue_nt"].ToDec();
                                    t_thue_free_nt = decimal19 + num13;
                                    decimal decimal20 = t_tien_hang_free;
                                    Decimal num14 = dataRowView1["tien2"].ToDec();
                                    t_tien_hang_free = decimal20 + num14;
                                    decimal decimal21 = t_tien_hang_free_nt;
                                    Decimal num15 = dataRowView1["tien_nt2"].ToDec();
                                    t_tien_hang_free_nt = decimal21 + num15;
                                    ma_thue_free = "FR";
                                }
                                else
                                {
                                    decimal decimal22 = t_thue_0;
                                    Decimal num16 = dataRowView1["thue"].ToDec();
                                    t_thue_0 = decimal22 + num16;
                                    decimal decimal23 = t_thue_0_nt;
                                    Decimal num17 = dataRowView1["thue_nt"].ToDec();
                                    t_thue_0_nt = decimal23 + num17;
                                    decimal decimal24 = t_tien_hang_0;
                                    Decimal num18 = dataRowView1["tien2"].ToDec();
                                    t_tien_hang_0 = decimal24 + num18;
                                    decimal decimal25 = t_tien_hang_0_nt;
                                    Decimal num19 = dataRowView1["tien_nt2"].ToDec();
                                    t_tien_hang_0_nt = decimal25 + num19;
                                    ma_thue_0 = "00";
                                }
                            }
                        }
                    }
                    // The payment totals are worked out again after every line as goods plus tax
                    // for each bucket, in base and foreign currency. For example, two 10% lines
                    // with tien2 1000 and 500 and thue 100 and 50 give t_tien_hang10 1500,
                    // t_thue10 150 and t_thanh_toan10 1650.
                    t_thanh_toan_free = t_tien_hang_free + t_thue_free;
                    t_thanh_toan_free = t_thanh_toan_free != new Decimal(0) ? t_thanh_toan_free : new Decimal(0);
                    t_thanh_toan_free_nt = t_tien_hang_free_nt + t_thue_free_nt;
                    t_thanh_toan_free_nt = t_thanh_toan_free_nt != new Decimal(0) ? t_thanh_toan_free_nt : new Decimal(0);
                    t_thanh_toan_0 = t_tien_hang_0 + t_thue_0;
                    t_thanh_toan_0 = t_thanh_toan_0 != new Decimal(0) ? t_thanh_toan_0 : new Decimal(0);
                    t_thanh_toan_0_nt = t_tien_hang_0_nt + t_thue_0_nt;
                    t_thanh_toan_0_nt = t_thanh_toan_0_nt != new Decimal(0) ? t_thanh_toan_0_nt : new Decimal(0);
                    t_thanh_toan_5 = t_tien_hang_5 + t_thue_5;
                    t_thanh_toan_5 = t_thanh_toan_5 != new Decimal(0) ? t_thanh_toan_5 : new Decimal(0);
                    t_thanh_toan_5_nt = t_tien_hang_5_nt + t_thue_5_nt;
                    t_thanh_toan_5_nt = t_thanh_toan_5_nt != new Decimal(0) ? t_thanh_toan_5_nt : new Decimal(0);
                    t_thanh_toan_8 = t_tien_hang_8 + t_thue_8;
                    t_thanh_toan_8 = t_thanh_toan_8 != new Decimal(0) ? t_thanh_toan_8 : new Decimal(0);
                    t_thanh_toan_8_nt = t_tien_hang_8_nt + t_thue_8_nt;
                    t_thanh_toan_8_nt = t_thanh_toan_8_nt != new Decimal(0) ? t_thanh_toan_8_nt : new Decimal(0);
                    t_thanh_toan_10 = t_tien_hang_10 + t_thue_10;
                    t_thanh_toan_10 = t_thanh_toan_10 != new Decimal(0) ? t_thanh_toan_10 : new Decimal(0);
                    t_thanh_toan_10_nt = t_tien_hang_10_nt + t_thue_10_nt;
                    t_thanh_toan_10_nt = t_thanh_toan_10_nt != new Decimal(0) ? t_thanh_toan_10_nt : new Decimal(0);
                }
            }
            // Writes the last voucher's totals, because the loop only writes a group when the next
            // one starts. Master rows with no counted detail lines are never written and keep
            // their previous values.
            if (dataRowView != null)
            {
                dataRowView["t_thuefree"] = t_thue_free;
                dataRowView["t_thue0"] = t_thue_0;
                dataRowView["t_thue5"] = t_thue_5;
                dataRowView["t_thue8"] = t_thue_8;
                dataRowView["t_thue10"] = t_thue_10;
                dataRowView["t_tien_hangfree"] = t_tien_hang_free;
                dataRowView["t_tien_hang0"] = t_tien_hang_0;
                dataRowView["t_tien_hang5"] = t_tien_hang_5;
                dataRowView["t_tien_hang8"] = t_tien_hang_8;
                dataRowView["t_tien_hang10"] = t_tien_hang_10;
                dataRowView["t_thanh_toanfree"] = t_thanh_toan_free;
                dataRowView["t_thanh_toan0"] = t_thanh_toan_0;
                dataRowView["t_thanh_toan5"] = t_thanh_toan_5;
                dataRowView["t_thanh_toan8"] = t_thanh_toan_8;
                dataRowView["t_thanh_toan10"] = t_thanh_toan_10;
                dataRowView["t_thuefree_nt"] = t_thue_free_nt;
                dataRowView["t_thue0_nt"] = t_thue_0_nt;
                dataRowView["t_thue5_nt"] = t_thue_5_nt;
                dataRowView["t_thue8_nt"] = t_thue_8_nt;
                dataRowView["t_thue10_nt"] = t_thue_10_nt;
                dataRowView["t_tien_hangfree_nt"] = t_tien_hang_free_nt;
                dataRowView["t_tien_hang0_nt"] = t_tien_hang_0_nt;
                dataRowView["t_tien_hang5_nt"] = t_tien_hang_5_nt;
                dataRowView["t_tien_hang8_nt"] = t_tien_hang_8_nt;
                dataRowView["t_tien_hang10_nt"] = t_tien_hang_10_nt;
                dataRowView["t_thanh_toanfree_nt"] = t_thanh_toan_free_nt;
                dataRowView["t_thanh_toan0_nt"] = t_thanh_toan_0_nt;
                dataRowView["t_thanh_toan5_nt"] = t_thanh_toan_5_nt;
                dataRowView["t_thanh_toan8_nt"] = t_thanh_toan_8_nt;
                dataRowView["t_thanh_toan10_nt"] = t_thanh_toan_10_nt;
                dataRowView["ma_thuefree"] = ma_thue_free;
                dataRowView["ma_thue0"] = ma_thue_0;
                dataRowView["ma_thue5"] = ma_thue_5;
                dataRowView["ma_thue8"] = ma_thue_8;
                dataRowView["ma_thue10"] = ma_thue_10;
            }
        }
        #endregion
    }
}

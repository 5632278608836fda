/*
 * Filter dialog that collects a date range, a voucher code, and optional series and number text.
 * When they pass validation, it builds a filter string and opens a list view with it. Validation
 * stops at the first failing check, shows a message and focuses that field. On success, the view's
 * isOk and dsHdm are copied onto this dialog before it closes, so callers read them after
 * ShowDialog returns. Cancel and Escape close the dialog with isOk false.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.Controls;
using LorlaNor;
using SmReport;

namespace ARCTHDS
{
    public partial class FrmARCTHDSHd : FormFilter
    {
        /// <summary>
        /// The list view opened on a successful OK. It is set only on that path.
        /// </summary>
        public FrmView frm;
        /// <summary>
        /// Dataset taken from the list view after it closes. It stays null when the dialog is
        /// cancelled.
        /// </summary>
        public System.Data.DataSet dsHdm;
        private string ma_kh0 = string.Empty;
        //ma_kh cua dkien loc

        /// <summary>
        /// Co click ok tren man hinh
        /// </summary>
        public bool isOk = false;

        /// <summary>
        /// ma_kh becomes the customer code that GetFilter matches against.
        /// </summary>
        public FrmARCTHDSHd(string ma_kh)
        {
            InitializeComponent();
            ma_kh0 = ma_kh;
            
        }



        #region Event
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is queued at Background priority so that it runs after the window has finished
            // loading and laying out.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate()
            {
                txtMaCt.IsFocus = true;
            }));
        }
        #region Buttons

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            //Check ngay
            if (string.IsNullOrEmpty(txtNgay_ct_old.Text.Trim()) || !txtNgay_ct_old.IsValueValid)
            {
                ExMessageBox.Show(825, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_old.Focus();
            }
            else if (string.IsNullOrEmpty(txtNgay_ct_new.Text.Trim()) || !txtNgay_ct_new.IsValueValid)
            {
                ExMessageBox.Show(830, StartupBase.SysObj, "Ngày kết thúc không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
            }
            else if ((DateTime)txtNgay_ct_old.Value > (DateTime)txtNgay_ct_new.Value)
            {
                ExMessageBox.Show(845, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct_new.Focus();
                txtNgay_ct_new.SelectAll();
            }
            else if (string.IsNullOrEmpty(txtMaCt.Text.Trim()))
            {
                ExMessageBox.Show(840, StartupBase.SysObj, "Chưa vào mã chứng từ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else if (!txtMaCt.CheckLostFocus())
            {
                ExMessageBox.Show(835, StartupBase.SysObj, "Mã chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaCt.IsFocus = true;
            }
            else 
            {
                // Opens only after every check passes. ShowDialog blocks until the list view
                // closes, which is why its results can be read on the next lines.
                frm = new FrmView(GetFilter(), txtMaCt.Text.Trim());
                // The title uses the ten_ct column when the M_LAN setting is "V", and ten_ct2
                // otherwise, read from the voucher code's lookup row.
                frm.Title = LorlaNor.SysFunc.Cat_Dau(SmVoucherLib.StartUpTrans.M_LAN.Equals("V") ? txtMaCt.RowResult["ten_ct"].ToString().Trim() : txtMaCt.RowResult["ten_ct2"].ToString().Trim());
                frm.LanguageID = "ARCTHDS_Listhdb";
                frm.ShowDialog();
                isOk = frm.isOk;
                dsHdm = frm.dsHdm;
                this.Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            this.Close();
        }
        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isOk = false;
                this.Close();
            }
        }
        #endregion

        private string GetFilter()
        {
            int so_ctLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            // Starts from "1=1" so that each optional condition can be appended with " AND"
            // without tracking whether it is the first.
            string ret = "1=1";
            if (txtNgay_ct_old.dValue != DateTime.MinValue)
                ret += " AND ngay_ct >= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_old.dValue) + "'";
            if (txtNgay_ct_new.dValue != DateTime.MinValue)
                ret += " AND ngay_ct <= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_new.dValue) + "'";
            if (!string .IsNullOrEmpty (txtMaCt.Text.Trim()))
                ret += string.IsNullOrEmpty(ma_kh0) ? " AND ma_kh LIKE '%%'" : " AND ma_kh = '" + ma_kh0.Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMa_qs_hd.Text.Trim()))
                ret += " AND ma_qs LIKE '%" + txtMa_qs_hd.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtSo_ct.Text.Trim()))
                ret += " AND so_ct LIKE '%" + txtSo_ct.Text.Trim().Replace("'", "''") + "%'";

            if (txtMaCt.Text.Trim().Equals("HDS"))
                ret += " and so_ct !='" + SmVoucherLib.StartUpTrans.DsTrans.Tables[0].DefaultView[0]["stt_rec"].ToString()+"'";
            // Appended on every call, so only rows with tinh_trang_hddt 2 and status 2 are ever
            // listed.
            ret += " and tinh_trang_hddt = 2 and [status] = 2";
            return ret;
        }

        private void txtMaCt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cleared first, so the label stays blank when the code has no lookup row.
            tblTenCt.Text = "";
            if (txtMaCt.RowResult != null)
            {
                if (SmVoucherLib.StartUpTrans.M_LAN.Equals("V")) tblTenCt.Text = txtMaCt.RowResult["ten_ct"].ToString();
                else tblTenCt.Text = txtMaCt.RowResult["ten_ct2"].ToString();
            }
    

        }
        #endregion Events
    }
}

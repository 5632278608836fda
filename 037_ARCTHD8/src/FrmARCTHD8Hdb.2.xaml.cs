/*
 * A dialog that reads an optional start date and starting document number, checks the date, and
 * builds a SQL filter string from them and from the first row of the current transaction's view.
 * It then opens FrmView with that filter as a modal window and closes itself. The caller reads
 * isOk and dsHdm after this dialog closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using JalroTra;
using SmVoucherLib;
using LordeVik;
using System.Data;

namespace ARCTHD8
{
    public partial class FrmARCTHD8Hdb : JalroTra.Form
    {
        public bool isOk = false;
        public FrmView frm;
        public DataSet dsHdm;
        public FrmARCTHD8Hdb()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct_old.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A blank date skips the check. Otherwise, text that Convert.ToDateTime rejects shows
            // a message and keeps the dialog open.
            if (!string.IsNullOrEmpty(txtNgay_ct_old.Text.Trim()))
            {
                try
                {
                    Convert.ToDateTime(txtNgay_ct_old.Text);
                }
                catch
                {
                    JalroTra.ExMessageBox.Show(825, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct_old.Focus();
                    return;
                }
            }

            frm = new FrmView(GetFilter());
            frm.Title = "Hoa don ban hang";
            frm.LanguageID = "ARCTHD8_Listhdb";
            frm.ShowDialog();

            // These are copied after ShowDialog returns, so they carry the nested view's outcome.
            isOk = frm.isOk;
            dsHdm = frm.dsHdm;
            this.Close();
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
        private string GetFilter()
        {
            int soCtLen = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            // "1=1" lets every later clause start with AND.
            string sqlFilter="1=1";
            if (txtNgay_ct_old.dValue != DateTime.MinValue)
            {
                sqlFilter += " AND ngay_ct >= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_old.dValue) + "'";
            }
            // The upper bound is the current document's date. Both bounds use yyyyMMdd, so string
            // order matches date order.
            sqlFilter += " AND ngay_ct <= '" + string.Format("{0:yyyyMMdd}",DateTime.Parse(StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ngay_ct"].ToString())) + "'";
            string ma_kh = StartUpTrans.DsTrans.Tables[0].DefaultView[0]["ma_kh"].ToString().Replace("'", "''");
            // An empty customer gives a match-all LIKE, so any customer passes.
            sqlFilter += ma_kh == string.Empty ? " AND ma_kh LIKE '%%'" : " AND ma_kh = '" + ma_kh + "'";
            if (!string.IsNullOrEmpty(txtSo_ct.Text.Trim()))
            {
                // Padding to the field length matches space-padded numbers. For example, "12" with
                // length 5 becomes "   12".
                sqlFilter += " and so_ct >= '" + txtSo_ct.Text.Trim().PadLeft(soCtLen, ' ').Replace("'", "''") + "'";
            }
            // Rows whose status equals 9 are excluded.
            sqlFilter += " and tinh_trang_hddt != 9";
            return sqlFilter;
        }
    }
}

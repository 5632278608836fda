/*
 * Collects a date range and a production order number, checks that the start date is not after the
 * end date, and turns the fields into a SQL filter. On OK it opens FrmView modally with that
 * filter. When FrmView closes, its isOk and dsHdm are copied into this form's public fields and
 * this form closes too, so the caller reads the result from them. Cancel and Escape set isOk to
 * false and close.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;

namespace SMPBBPHT
{
    /// <summary>
    /// Interaction logic for FrmLSX.xaml
    /// </summary>
    public partial class FrmLSX
    {
        public FrmView frm;
        public DataSet dsHdm;
        public bool isOk = false;

        public FrmLSX()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgay_ct_old.Focus();
        }

        private bool CheckValid()
        {
            bool kq = true;

            // The order is checked only when both dates are filled in; an open-ended range passes.
            if (kq && txtNgay_ct_old.Value != null &&
                txtNgay_ct_new.Value != null)
                if ((DateTime)txtNgay_ct_old.Value > (DateTime)txtNgay_ct_new.Value)
                {
                    ExMessageBox.Show(750, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                    kq = false;
                    txtNgay_ct_old.Focus();
                    txtNgay_ct_old.SelectAll();
                }
            return kq;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // ShowDialog blocks, so isOk and dsHdm are copied only after the user closes
                // FrmView.
                frm = new FrmView(GetFilter())
                {
                    Title = "Lenh san xuat",
                    LanguageID = "SMPBBPHT_Listlsx"
                };
                frm.ShowDialog();
                isOk = frm.isOk;
                dsHdm = frm.dsHdm;
                Close();
            }

        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isOk = false;
            Close();
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                isOk = false;
                Close();
            }
        }

        private string GetFilter()
        {
            var maxlength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            var filter = "1=1";
            // A default DateTime counts as an empty field and adds no condition. Dates are written
            // as yyyyMMdd string literals.
            if (txtNgay_ct_old.dValue != default(DateTime)) filter += " AND ngay_lkh >= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_old.dValue) + "'";
            if (txtNgay_ct_new.dValue != default(DateTime)) filter += " AND ngay_lkh <= '" + string.Format("{0:yyyyMMdd}", txtNgay_ct_new.dValue) + "'";
            // Single quotes are doubled inside the literal, so "A'1" becomes so_lsx = 'A''1'. With
            // every field blank the filter is just "1=1".
            if (!string.IsNullOrEmpty(txtSo_ct.Text.Trim())) filter += " and so_lsx = '" + txtSo_ct.Text.Trim().Replace("'", "''") + "'";
            return filter;
        }
    }
}

using System;
using System.Data;
using System.Windows;
using JalroTra;
using SmReport;

namespace GLTHUETK1TT80TT
{
    /// <summary>
    /// Filter of the VAT declaration: the periods (month/year from and to, StartUp's Filter row,
    /// the DataContext), the unit, the report form and the lookup tab, after the family's
    /// period filters (Glthuebk3TT80's PeriodFilterForm). OK hands them to
    /// StartUp.CallGridGlthuebk3TT80; Ctrl+R reads the Filter row, AdvanceFilter and txtMaDVCS.
    /// </summary>
    public partial class Glthuetk1nALoc : FormFilter
    {
        public bool isFirstLoad = true;
        private bool bResult = false;

        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }

        /// <summary>The lookup tab's condition.</summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter == null ? "" : GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>True after an OK that passed the checks.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private DataRow Filter
        {
            get { return ((DataTable)DataContext).Rows[0]; }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtPeriod1.Value = Filter["ky1"];
            txtYear1.Value = Filter["nam1"];
            txtPeriod2.Value = Filter["ky2"];
            txtYear2.Value = Filter["nam2"];
            cbmau_bc.Value = Filter["mau_bc"].ToString();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "ct00";
            txtPeriod1.Focus();
        }

        private static int ToInt(object value)
        {
            int result;
            return value != null && int.TryParse(value.ToString(), out result) ? result : 0;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int ky1 = ToInt(txtPeriod1.Value), nam1 = ToInt(txtYear1.Value);
            int ky2 = ToInt(txtPeriod2.Value), nam2 = ToInt(txtYear2.Value);
            if (ky1 < 1 || ky1 > 12 || ky2 < 1 || ky2 > 12)
            {
                ExMessageBox.Show(51, "Tháng phải từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return;
            }
            if (nam1 < 1900 || nam1 > 2078 || nam2 < 1900 || nam2 > 2078)
            {
                ExMessageBox.Show(50, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear1.Focus();
                return;
            }
            if (nam1 * 100 + ky1 > nam2 * 100 + ky2)
            {
                ExMessageBox.Show(56, "Từ tháng phải nhỏ hơn hoặc bằng đến tháng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod2.Focus();
                return;
            }
            int mau_bc = ToInt(cbmau_bc.Value);
            Filter["ky1"] = ky1;
            Filter["nam1"] = nam1;
            Filter["ky2"] = ky2;
            Filter["nam2"] = nam2;
            Filter["mau_bc"] = mau_bc;
            StartUp.nLanbosung = (int)txtLanBosung.nValue;
            bResult = true;
            // Hidden, not closed: the browse's Ctrl+R and Ctrl+L read this window again.
            Hide();
            StartUp.CallGridGlthuebk3TT80(isFirstLoad, ky1, nam1, ky2, nam2, AdvanceFilter, mau_bc, txtMaDVCS.Text.Trim());
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }

        private void txtLanBosung_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty supplement number becomes "0", so nValue has a number when OK casts it.
            if (string.IsNullOrEmpty(txtLanBosung.Text.Trim().ToString()))
                txtLanBosung.Text = "0";
        }

        private void txtLanBosung_GotFocus(object sender, RoutedEventArgs e)
        {
            txtLanBosung.SelectAll();
        }
    }
}

using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace Gltccbp
{
    /// <summary>
    /// Filter of the cash-flow statement by department, after Gltcc99's GltccLoc: the period
    /// (M_NGAY_CT1/2), the accounting department, cumulative (StartUp's Filter row, the
    /// DataContext) and the lookup tab. On a later show (Ctrl+L) OK rebuilds the query and
    /// refreshes the browse through Xuly.
    /// </summary>
    public partial class GltccbpLoc : FormFilter
    {
        public bool isFirstLoad = true;
        private bool bResult = false;

        public GltccbpLoc()
        {
            InitializeComponent();
        }

        public StartUp Xuly { get; set; }

        /// <summary>The lookup tab's condition.</summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter == null ? "" : GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>True after an OK that passed the date checks.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGltccbpLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Gltccbp";
            GridSearch.tableList = "ct00";
            txtNgay_ct1.Focus();
        }

        private static bool IsDate(object value)
        {
            return value != null && !(value is DBNull) && value.ToString() != "";
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!IsDate(txtNgay_ct1.Value) || !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2285, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct1.Focus();
                return;
            }
            if (!IsDate(txtNgay_ct2.Value) || !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2290, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
            {
                ExMessageBox.Show(2300, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay_ct2.Focus();
                return;
            }
            bResult = true;
            if (!isFirstLoad)
            {
                Xuly.GenSql();
                Xuly.oBrowse_CTRL_R(null, null);
            }
            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        /// <summary>Closing only hides the window, so Ctrl+L can show the same one again.</summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            base.OnClosing(e);
            Hide();
        }

        private void txtMabpht_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenbpht.Text = txtMabpht.RowResult == null ? "" : txtMabpht.RowResult[StartupBase.M_LAN == "V" ? "ten_bpht" : "ten_bpht2"].ToString();
        }
    }
}

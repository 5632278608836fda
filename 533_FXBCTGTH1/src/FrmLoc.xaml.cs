using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace FXBCTGTH1
{
    /// <summary>
    /// Filter of the tool summary by period: the year and periods, the department using the tools
    /// and the tool group (StartUp's g_ma_bpsd and g_nh_cc, which its query reads), the report
    /// form (cbMau_bc holds True for the first layout, as StartUp's Ctrl+R parses it) and the
    /// lookup tab as the condition. OK hands them to StartUp.CallGridReport.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNam.Value = DateTime.Today.Year;
            txtTuKy.Value = 1;
            txtDenKy.Value = DateTime.Today.Month;
            cbMau_bc.Value = true;
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            txtNam.Focus();
        }

        private static int ToInt(object value)
        {
            int result;
            return value != null && int.TryParse(value.ToString(), out result) ? result : 0;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int nam = ToInt(txtNam.Value), tuky = ToInt(txtTuKy.Value), denky = ToInt(txtDenKy.Value);
            if (nam < 1900 || nam > 2078)
            {
                ExMessageBox.Show(50, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
                return;
            }
            if (tuky < 1 || tuky > 12 || denky < tuky || denky > 12)
            {
                ExMessageBox.Show(51, "Kỳ phải từ 1 đến 12, từ kỳ không lớn hơn đến kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                return;
            }
            StartUp.g_ma_bpsd = txtMa_bpsd.Text.Trim();
            StartUp.g_nh_cc = txtNh_cc.Text.Trim();
            string condition = "1=1";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                condition += " and " + GridSearch.arrStrFilter[0];
            bool kindReport = cbMau_bc.Value == null || bool.Parse(cbMau_bc.Value.ToString());
            Hide();
            StartUp.CallGridReport(isFirstLoad, nam, tuky, denky, condition, kindReport);
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}

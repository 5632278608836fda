using System.Windows;
using DevExpress.XtraReports.UI;
using JalroTra;
using LorlaNor;

namespace FAbtpbts_Tao
{
    /// <summary>
    /// The print popup FrmIn opens for each voucher: it prints the report and/or exports it to
    /// Excel. The choices are static, so the next voucher's popup starts with the ones taken here.
    /// </summary>
    public partial class FrmPrintPopup2 : Form
    {
        public static XtraReport Report;
        public static bool btnOK1IsEnabled = true;
        public static bool isPrint = true;
        public static bool isExcel = false;

        public FrmPrintPopup2()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            chkPrint.IsChecked = isPrint;
            chkExcel.IsChecked = isExcel;
            btnOK1.IsEnabled = btnOK1IsEnabled;
        }

        private void btnOK1_Click(object sender, RoutedEventArgs e)
        {
            isPrint = chkPrint.IsChecked == true;
            isExcel = chkExcel.IsChecked == true;
            if (isPrint)
                Report.Print();
            if (isExcel)
            {
                Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog { Filter = "Excel (*.xls)|*.xls" };
                if (dialog.ShowDialog(this) == true)
                    Report.ExportToXls(dialog.FileName);
            }
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

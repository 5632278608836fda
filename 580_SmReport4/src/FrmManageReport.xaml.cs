using System;
using System.Windows;
using DalnoLio;

namespace SmReport4
{
    /// <summary>
    /// The window ReportManager.Preview shows (the v4 twin of SmReport.FrmManageReport): the
    /// template list (ControlFilterReport) with print, preview, PDF export and exit.
    /// </summary>
    public partial class FrmManageReport : Form
    {
        public FrmManageReport()
        {
            InitializeComponent();
            bool vie = StartupBase.IsVie;
            if (!vie)
            {
                Title = "Report forms";
                btnIn.Content = "Print";
                btnChon.Content = "Preview";
                btnThoat.Content = "Exit";
            }
            // The export caption is the session variable M_EXPORT_SIGN (GetSysVar2 holds the English one).
            if (StartupBase.SysObj != null)
                btnExport.Content = (vie ? StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN") : StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN")).ToString();
            if (string.IsNullOrEmpty(btnExport.Content as string))
                btnExport.Content = vie ? "Xuất PDF" : "Export PDF";
        }

        /// <summary>The tables of the data, in the order the report reads them (';'-separated).</summary>
        public string TableOrder
        {
            get { return CDReport.TableOrder; }
            set { CDReport.TableOrder = value; }
        }

        public ControlFilterReport CtrReport
        {
            get { return CDReport; }
        }

        private void BtnChon_Click(object sender, RoutedEventArgs e)
        {
            CDReport.V_Xem();
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // Printing closes the window; preview and export leave it open.
        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            CDReport.V_In(1);
            Close();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            CDReport.V_XuatPdf(string.Empty, handle);
        }
    }
}

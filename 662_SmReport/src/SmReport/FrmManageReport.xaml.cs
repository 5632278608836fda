/*
 * A window whose buttons and TableOrder property all pass through to CDReport: choosing calls
 * V_Xem, printing calls V_In(1) and then closes, and exporting gives V_XuatPdf an empty string and
 * this window's native handle.
 */
using System;
using System.Windows;
using JalroTra;

namespace SmReport
{
    public partial class FrmManageReport : Form
    {      
        /// <summary>
        /// Reads and writes go straight to CDReport, so the form keeps no copy of its own.
        /// </summary>
        public string TableOrder
        {
            get { return CDReport.TableOrder; }
            set { CDReport.TableOrder = value; }
        }

        public static readonly DependencyProperty CtrReportProperty =
            DependencyProperty.Register("CtrReport", typeof(ControlFilterReport), typeof(FrmManageReport), new UIPropertyMetadata(null));

        public ControlFilterReport CtrReport => CDReport;

        public FrmManageReport()
        {
            InitializeComponent();
            // The same key is read both ways; only the lookup method changes with M_LAN.
            if (StartupBase.M_LAN.Equals("V"))
                BtnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                BtnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }


        #region Events

        private void BtnChon_Click(object sender, RoutedEventArgs e)
        {
            CDReport.V_Xem();
        }

        private void BtnThoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        #endregion

        #region Button Event

        private void BtnIn_Click(object sender, RoutedEventArgs e)
        {
            CDReport.V_In(1);
            // Close runs only after V_In returns.
            Close();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // WindowInteropHelper yields the Win32 handle behind this WPF window.
            IntPtr wih = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            CDReport.V_XuatPdf(string.Empty, wih);
        }

        #endregion

        #region Misc Control

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        #endregion

    }
}

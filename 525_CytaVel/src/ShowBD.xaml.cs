/*
 * Hosts one chart user control chosen by a report code and lets the user save that chart to a
 * file. The constructor stores the code in a static field. Window_Loaded reads that code to look
 * up the report's info row, build the matching chart control and set the window title. The export
 * button walks the hosted controls to find their charts. Two of the chart controls have a static
 * xem_chi_tiet flag that is switched on when this window creates them and reset when it closes.
 */
using System;
using System.Windows;
 
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using LorlaNor;
using SmReport;
using SmErrorLib;
using System.Data;
using System.IO;
using DevExpress.Wpf.Charts;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for ShowBD.xaml
    /// </summary>
    public partial class ShowBD : SmReport.FormFilter
    {
        /// <summary>
        /// Static, so every ShowBD instance's Load handler reads the code set by the most recent
        /// constructor call.
        /// </summary>
        public static string _ma_bao_cao;
        /// <summary>
        /// Info row of the shown report; its ten or ten2 column supplies the window title.
        /// </summary>
        public static DataRow drinfo_ ; 

        #region Constructor

        public ShowBD(string ma_bao_cao)
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            _ma_bao_cao = ma_bao_cao;
        }

        #endregion Constructor

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A code not listed here adds no control and leaves the title unchanged; Trim lets
            // padded codes match.
            switch (_ma_bao_cao.Trim())
            {
                case "DoanhThuChiPhi":
                    drinfo_ = StartUp.GetBusinessCenterInfo("DoanhThuChiPhi");
                    UC_DoThiDanhThuChiPhi x1 = new UC_DoThiDanhThuChiPhi("DoanhThuChiPhi",false);
                    // M_LAN equal to V selects the ten column and any other value selects ten2;
                    // the text passes through SysFunc.Cat_Dau before it becomes the title.
                    Title = SysFunc.Cat_Dau(StartUp.M_LAN.Equals("V") ? drinfo_["ten"].ToString().Trim() : drinfo_["ten2"].ToString().Trim());
                    grdUserControl.Children.Add(x1);
                    break;
                case "SoSanhDoanhThu":
                    drinfo_ = StartUp.GetBusinessCenterInfo("SoSanhDoanhThu");
                    UC_DoThiSoSanhDoanhThu x2 = new UC_DoThiSoSanhDoanhThu("SoSanhDoanhThu", false);
                    Title = SysFunc.Cat_Dau(StartUp.M_LAN.Equals("V") ? drinfo_["ten"].ToString().Trim() : drinfo_["ten2"].ToString().Trim());
                    grdUserControl.Children.Add(x2);
                    break;
                case "SoSanhChiPhi":
                    drinfo_ = StartUp.GetBusinessCenterInfo("SoSanhChiPhi");
                    UC_DoThiSoSanhChiPhi x3 = new UC_DoThiSoSanhChiPhi("SoSanhChiPhi", false);
                    Title = SysFunc.Cat_Dau(StartUp.M_LAN.Equals("V") ? drinfo_["ten"].ToString().Trim() : drinfo_["ten2"].ToString().Trim());
                    grdUserControl.Children.Add(x3);
                    break;
                case "DoanhThuKhoanMuc":
                    drinfo_ = StartUp.GetBusinessCenterInfo("DoanhThuKhoanMuc");
                    UC_DoThiDoanhThuKhoanMuc x4 = new UC_DoThiDoanhThuKhoanMuc("DoanhThuKhoanMuc", false);
                    // Set after the control is built and before it is added to the grid;
                    // frm_loc_Closed clears it again.
                    UC_DoThiDoanhThuKhoanMuc.xem_chi_tiet = true;
                    Title = SysFunc.Cat_Dau(StartUp.M_LAN.Equals("V") ? drinfo_["ten"].ToString().Trim() : drinfo_["ten2"].ToString().Trim());
                    grdUserControl.Children.Add(x4);
                    break;
                case "ChiPhiYeuTo":
                    drinfo_ = StartUp.GetBusinessCenterInfo("ChiPhiYeuTo");
                    UC_DoThiChiPhiYeuTo x5 = new UC_DoThiChiPhiYeuTo("ChiPhiYeuTo",false);
                    UC_DoThiChiPhiYeuTo.xem_chi_tiet = true;
                    Title = SysFunc.Cat_Dau(StartUp.M_LAN.Equals("V") ? drinfo_["ten"].ToString().Trim() : drinfo_["ten2"].ToString().Trim());
                    grdUserControl.Children.Add(x5);
                    break;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        #endregion Events

        /// <summary>
        /// Resets both static flags whichever report was shown, so later instances of those
        /// controls start with them off.
        /// </summary>
        private void frm_loc_Closed(object sender, EventArgs e)
        {
            UC_DoThiChiPhiYeuTo.xem_chi_tiet = false;
            UC_DoThiDoanhThuKhoanMuc.xem_chi_tiet = false;
        }

        /// <summary>
        /// Asks for a target path with a save dialog and hands the chart and that path to
        /// GridViewExporter.ExportImage; a cancelled dialog or an empty name exports nothing.
        /// </summary>
        private void ExportToExcel(ChartControl dg, bool isShowAll)
        {
            String dirPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            dirPath = System.IO.Path.GetDirectoryName(dirPath);
            Microsoft.Win32.SaveFileDialog saveFile = new Microsoft.Win32.SaveFileDialog();
            saveFile.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            saveFile.Title = "Save a file";
            if (saveFile.ValidateNames == false)
            {
                saveFile.FileName = "";
            }
            if (saveFile.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(saveFile.FileName))
                {
                    GridViewExporter exporter = new GridViewExporter();
                    exporter.ExportImage(dg, saveFile.FileName);
                }
            }

            // The save dialog can move the process current directory, so it is set back to the
            // running assembly's folder whether or not anything was saved.
            System.IO.Directory.SetCurrentDirectory(dirPath);

        }

        /// <summary>
        /// Only children whose runtime type name starts with CytaVel.UC are exported, and each of
        /// them opens its own save dialog.
        /// </summary>
        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            UIElementCollection _panel = grdUserControl.Children;
            UIElement _child = null ;

            UserControl _child_uc = null ; 
            ChartControl dtgChart1 = null;

            for(int i = 0 ; i<_panel.Count;i++)
            {
                _child = _panel[i]; 
                if (_child.GetType().ToString().Trim().StartsWith("CytaVel.UC"))
                {
                    _child_uc = _child as UserControl;
                    // Finds the chart by its XAML name chartControl1; as yields null when the
                    // element found is not a ChartControl.
                    dtgChart1 = _child_uc.FindName("chartControl1") as ChartControl;
                    ExportToExcel(dtgChart1, false);
                }
            }


        }
    }
} //end namespace

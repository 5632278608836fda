/*
 * Hosts one report control in a window, chosen by a report code passed to the constructor. When
 * the window loads, the code selects which UC_ control to create, its info row supplies the window
 * title, and the control is added to grdFormBrowse. The export button later walks grdFormBrowse's
 * children and finds each report control's GrdBrowse grid. It hands that grid to ExportToExcel,
 * which asks for a file name and writes the grid through GridViewExporter. The report code and
 * info row sit in static fields, so every ShowBC instance shares them.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using System.Windows;
using LorlaNor;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for ShowBC.xaml
    /// </summary>

    public partial class ShowBC : Form
    {
        /// <summary>
        /// Static, so opening another ShowBC replaces the code for all instances, and Form_Loaded
        /// reads whatever was stored last.
        /// </summary>
        public static string _ma_bao_cao;
        /// <summary>
        /// Info row for the current report code; the matching case fills it before the title
        /// columns are read from it.
        /// </summary>
        public static DataRow drinfo_;

        /// <summary>
        /// Only stores the code; the report control itself is built in Form_Loaded, not here.
        /// </summary>
        public ShowBC(string ma_bao_cao)
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
            _ma_bao_cao = ma_bao_cao;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The code is trimmed before matching, so surrounding spaces are ignored; a code with
            // no case adds no control and leaves the title unchanged. Each case repeats one
            // pattern: look up the info row, create the control with the same code and false, set
            // the title, and add the control. A new report therefore needs a case that passes one
            // code to both calls.
            switch (_ma_bao_cao.Trim())
            {
                case "KetQuaKinhDoanh":
                    drinfo_ = StartUp.GetBusinessCenterInfo("KetQuaKinhDoanh");

                    UC_BaoCaoKetQuaKinhDoanh kqkd=new UC_BaoCaoKetQuaKinhDoanh("KetQuaKinhDoanh",false);
                    // The title comes from the ten column when M_LAN is "V" and from ten2
                    // otherwise, trimmed and then passed through SysFunc.Cat_Dau.
                    this.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(drinfo_["ten"].ToString().Trim()) : SysFunc.Cat_Dau(drinfo_["ten2"].ToString().Trim());
                    grdFormBrowse.Children.Add(kqkd);
                    break;
                case "DoanhThuKhachHang":
                    drinfo_ = StartUp.GetBusinessCenterInfo("DoanhThuKhachHang");
                    UC_BaoCaoDoanhThuKhachHang drkh = new UC_BaoCaoDoanhThuKhachHang("DoanhThuKhachHang",false);
                    this.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(drinfo_["ten"].ToString().Trim()) : SysFunc.Cat_Dau(drinfo_["ten2"].ToString().Trim());
                    grdFormBrowse.Children.Add(drkh);
                    break;
                case "DoanhThuMatHang":
                    drinfo_    = StartUp.GetBusinessCenterInfo("DoanhThuMatHang");
                    UC_BaoCaoDoanhThuMatHang drmh = new UC_BaoCaoDoanhThuMatHang("DoanhThuMatHang",false);
                    this.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(drinfo_["ten"].ToString().Trim()) : SysFunc.Cat_Dau(drinfo_["ten2"].ToString().Trim());
                    grdFormBrowse.Children.Add(drmh);
                    break;
                case "TongKetTaiSan":
                    drinfo_    = StartUp.GetBusinessCenterInfo("TongKetTaiSan");
                    UC_BaoCaoTongKetTaiSan drts = new UC_BaoCaoTongKetTaiSan("TongKetTaiSan",false);
                    this.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(drinfo_["ten"].ToString().Trim()) : SysFunc.Cat_Dau(drinfo_["ten2"].ToString().Trim());
                    grdFormBrowse.Children.Add(drts);
                    break;
                case "LuuSyvarioTienTe":
                    drinfo_    = StartUp.GetBusinessCenterInfo("LuuSyvarioTienTe");
                    UC_BaoCaoLuuSyvarioTienTe drltt = new UC_BaoCaoLuuSyvarioTienTe("LuuSyvarioTienTe",false);
                    this.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(drinfo_["ten"].ToString().Trim()) : SysFunc.Cat_Dau(drinfo_["ten2"].ToString().Trim());
                    grdFormBrowse.Children.Add(drltt);
                    break;
                
                case "DorsarelNoPhaiThu":
                    drinfo_ = StartUp.GetBusinessCenterInfo("DorsarelNoPhaiThu");
                    UC_BaoCaoDorsarelNoPhaiThu cnpt = new UC_BaoCaoDorsarelNoPhaiThu("DorsarelNoPhaiThu",false);
                    this.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(drinfo_["ten"].ToString().Trim()) : SysFunc.Cat_Dau(drinfo_["ten2"].ToString().Trim());
                    grdFormBrowse.Children.Add(cnpt);
                    break;
                case "DorsarelNoPhaiThuQuaHan":
                    drinfo_ = StartUp.GetBusinessCenterInfo("DorsarelNoPhaiThuQuaHan");
                    UC_BaoCaoDorsarelNoPhaiThuQuaHan cnpttn = new UC_BaoCaoDorsarelNoPhaiThuQuaHan("DorsarelNoPhaiThuQuaHan",false);
                    this.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(drinfo_["ten"].ToString().Trim()) : SysFunc.Cat_Dau(drinfo_["ten2"].ToString().Trim());
                    grdFormBrowse.Children.Add(cnpttn);
                    break;
                case "DorsarelNoPhaiTra":
                    drinfo_ = StartUp.GetBusinessCenterInfo("DorsarelNoPhaiTra");
                    UC_BaoCaoDorsarelNoPhaiTra cnpt1 = new UC_BaoCaoDorsarelNoPhaiTra("DorsarelNoPhaiTra",false);
                    this.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(drinfo_["ten"].ToString().Trim()) : SysFunc.Cat_Dau(drinfo_["ten2"].ToString().Trim());
                    grdFormBrowse.Children.Add(cnpt1);
                    break;
                case "DorsarelNoPhaiTraQuaHan":
                    drinfo_ = StartUp.GetBusinessCenterInfo("DorsarelNoPhaiTraQuaHan");
                    UC_BaoCaoDorsarelNoPhaiTraQuaHan cnpt1tn = new UC_BaoCaoDorsarelNoPhaiTraQuaHan("DorsarelNoPhaiTraQuaHan",false);
                    this.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(drinfo_["ten"].ToString().Trim()) : SysFunc.Cat_Dau(drinfo_["ten2"].ToString().Trim());
                    grdFormBrowse.Children.Add(cnpt1tn);
                    break;
            }
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.UIElementCollection lst = this.grdFormBrowse.Children;
            UIElement uEle = null;
            System.Windows.Controls.UserControl ctr = null;
            JalroTra.BasicGridView gd = null;
            // Only children whose full type name starts with "CytaVel.UC" are exported,
            // and each one is expected to register a grid named GrdBrowse. Every matching child
            // opens its own save dialog.
            for (int i = 0; i < lst.Count; i++)
            {
                uEle = lst[i];
                if (uEle.GetType().ToString().Trim().StartsWith("CytaVel.UC"))
                {
                    ctr = uEle as System.Windows.Controls.UserControl;
                    // gd is null when the control has no element named GrdBrowse or that element
                    // is not a BasicGridView, and it is passed on as is.
                    gd = ctr.FindName("GrdBrowse") as JalroTra.BasicGridView;
                    ExportToExcel(gd, false);
                }
            }
        }

        /// <summary>
        /// Shows a save dialog offering .xls and .xlsx and, if a non-empty name is chosen, exports
        /// dg to that file; cancelling writes nothing. isShowAll goes to GridViewExporter
        /// unchanged, and the button always sends false.
        /// </summary>
        private void ExportToExcel(Infragistics.Windows.DataPresenter.XamDataGrid dg, bool isShowAll)
        {
            // Remember the executable's folder so the working directory can be put back after the
            // dialog.
            string currPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            currPath = System.IO.Path.GetDirectoryName(currPath);
            Microsoft.Win32.SaveFileDialog fileDialog = new Microsoft.Win32.SaveFileDialog();
            fileDialog.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            fileDialog.Title = "Save a file";
            if (!(fileDialog.ValidateNames))
            {
                fileDialog.FileName = "";
            }
            if (fileDialog.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(fileDialog.FileName))
                {
                    GridViewExporter ex = new GridViewExporter();
                    ex.Export(dg, fileDialog.FileName, isShowAll);
                }
            }
            // Runs whether or not a file was saved, resetting the process working directory to the
            // executable's folder, which a file dialog can change while the user browses.
            Directory.SetCurrentDirectory(currPath);
        }
    }
}

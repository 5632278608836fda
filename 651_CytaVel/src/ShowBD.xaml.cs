/*
 * Hosts one report control in a window. The constructor stores the report code and id. On load,
 * the business-center row for that id is fetched, the window title is built from it, and the
 * control returned by StartUp.GetReportContent is added to grdUserControl. The export button scans
 * the hosted controls, takes each one's chartControl1 chart and writes it to a file path the user
 * chooses. Escape closes the window.
 */
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Data;
using System;
using System.Reflection;
using DevExpress.Xpf.Printing;
using SmReport;
using DevExpress.Xpf.Charts;
using JalroTra;
using Microsoft.Win32;
using System.IO;
using LorlaNor;

namespace CytaVel
{
    /// <summary>
    /// Interaction logic for ShowBD.xaml
    /// </summary>
    public partial class ShowBD : FormFilter
    {
        public string _ma_bao_cao = "";
        /// <summary>
        /// Static, so each ShowBD load overwrites the row seen by every instance. Window_Loaded
        /// fills it before the title is built from column ten or ten2.
        /// </summary>
        public static DataRow drinfo_;
        public string _id = "";
        public ShowBD(string ma_bao_cao, string id)
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            _ma_bao_cao = ma_bao_cao;
            _id = id;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
            drinfo_ = StartUp.GetBusinessCenterInfo(_id);
            UserControl c = StartUp.GetReportContent(_ma_bao_cao, _id);
            this.Title = LorlaNor.SysFunc.Cat_Dau((StartupBase.M_LAN.Equals("V")) ? drinfo_["ten"].ToString().Trim() : drinfo_["ten2"].ToString().Trim());
            grdUserControl.Children.Add(c);
        }
      
       
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void frm_loc_Closed(object sender, EventArgs e)
        {
            
        }

        private void ExportToExcel(ChartControl dg, bool isShowAll)
        {
            // The directory of the running assembly. It is set back as the working directory after
            // the dialog, because the file dialog can change the process working directory.
            string curPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            curPath = System.IO.Path.GetDirectoryName(curPath);

            SaveFileDialog excelDialog = new SaveFileDialog();
            excelDialog.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            excelDialog.Title = "Save a file";
            if (!excelDialog.ValidateNames)
            {
                excelDialog.FileName = "";
            }
            // Nothing is written when the dialog is cancelled or returns an empty file name.
            // Otherwise the chart goes to GridViewExporter.ExportImage with the chosen path.
            if (excelDialog.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(excelDialog.FileName))
                {
                    GridViewExporter exporter = new GridViewExporter();
                    exporter.ExportImage((ChartControl)dg, excelDialog.FileName);
                }
            }
            System.IO.Directory.SetCurrentDirectory(curPath);
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            UIElementCollection cc =  grdUserControl.Children;
            UIElement u = null;
            UserControl uc= null;
            ChartControl dg = null;
            for (int i = 0; i < cc.Count; i++)
            {
                u = cc[i];
                // Only hosted controls whose runtime type name starts with CytaVel.UC are
                // exported. Each match opens its own save dialog for its element named
                // chartControl1.
                if (u.GetType().ToString().Trim().StartsWith("CytaVel.UC"))
                {
                    uc = u as UserControl;
                    dg = uc.FindName("chartControl1") as ChartControl;
                    ExportToExcel(dg, false);
                }
            }
        }
    }
}

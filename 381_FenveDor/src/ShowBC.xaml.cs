/*
 * Window that shows one report enlarged. The constructor stores the report code, id and unit and
 * reads the definition row. On load, the control from Func.GetReportContent gets the unit and is
 * placed in grdFormBrowse, and the title comes from the row's name in the current language. Export
 * saves data reports through the grid exporter and chart reports as an image. The edit button
 * rebuilds the control after the definition is saved.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.ComponentModel.Design;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using Infragistics.Windows.Editors;
using LorlaNor;
using Microsoft.Win32;


namespace FenveDor
{
    /// <summary>
    /// Interaction logic for ShowBC.xaml
    /// </summary>
    public partial class ShowBC : DalnoLio.Form
    {
        public string _ma_bao_cao;
        public string Id;
        public DataRow drInfo;
        public string Ma_dvcs = "";

        public ShowBC(string ma_bao_cao, string id, string ma_dvcs)
        {
            InitializeComponent();
            _ma_bao_cao = ma_bao_cao;
            Id = id;            
            Ma_dvcs = ma_dvcs;
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) return;
            drInfo = Func.GetBusinessCenterInfo(Id);
            // Non-Vietnamese interfaces get an English label, and the underscore makes E its
            // access key.
            if (StartupBase.M_LAN != "V") btnExportExcel.Content = new AccessText{ Text = "_Export"};
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            UserControl bc = Func.GetReportContent(_ma_bao_cao, Id);
            var c = bc as IBusinessCenter;
            // A control that does not implement IBusinessCenter is not added, and the title stays
            // unset.
            if (c == null) return;
            c.Ma_dvcs = Ma_dvcs;
            this.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? drInfo["ten"].ToString().Trim() : drInfo["ten2"].ToString().Trim());
            grdFormBrowse.Children.Add(bc);
        }

        private void btnExportExcel_Click(object sender, RoutedEventArgs e)
        {
            foreach (UIElement cc in grdFormBrowse.Children)
            {
                if (!(cc is IBusinessCenter)) continue;
                var brInfo = cc as IBusinessCenter;

                // Data reports export the grid named GrdBrowse and chart reports the element named
                // grdChart; other report types are skipped.
                switch (brInfo.ReportType)
                {
                    case ReportTypes.Data:
                        BasicGridView grd = (cc as UserControl).FindName("GrdBrowse") as BasicGridView;
                        ExportToExcel(grd, false);
                        break;
                    case ReportTypes.Chart:
                        FrameworkElement grdChart = (cc as UserControl).FindName("grdChart") as FrameworkElement;
                        ExportToExcel(grdChart, false);
                        break;
                }
            }
        }

        /// <summary>
        /// Saves the grid through GridViewExporter. Afterwards it restores the working directory,
        /// which the file dialog may change.
        /// </summary>
        void ExportToExcel(Infragistics.Windows.DataPresenter.XamDataGrid dg, bool isShowAll)
        {
            string currentDirectory = System.IO.Directory.GetCurrentDirectory();
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            dialog.Title = "Save a file";
            if (!dialog.ValidateNames) dialog.FileName = "";
            if (dialog.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(dialog.FileName))
                {
                    var exporter = new GridViewExporter();
                    exporter.Export(dg, dialog.FileName, isShowAll, StartupBase.SysObj);

                }
            }
            System.IO.Directory.SetCurrentDirectory(currentDirectory);
        }

        /// <summary>
        /// Chart version: writes the element as a picture through ExportImage. It restores the
        /// working directory in the same way.
        /// </summary>
        void ExportToExcel(FrameworkElement dg, bool isShowAll)
        {
            string currentDirectory = System.IO.Directory.GetCurrentDirectory();
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            dialog.Title = "Save a file";
            if (!dialog.ValidateNames) dialog.FileName = "";
            if (dialog.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(dialog.FileName))
                {
                    var exporter = new GridViewExporter();
                    exporter.ExportImage(dg, dialog.FileName);

                }
            }
            System.IO.Directory.SetCurrentDirectory(currentDirectory);
        }

        /// <summary>
        /// Uses the same copy, edit and copy-back steps as ReportPanel, so cancelling changes
        /// nothing. After saving, a new control for the same report and unit replaces the last
        /// child of grdFormBrowse, where Form_Loaded placed the report.
        /// </summary>
        private void btKb_Click(object sender, RoutedEventArgs e)
        {
            var r = Func.GetEditInfo(Id);
            if (r == null) return;
            DataTable tbl = r.Table.Clone();
            tbl.Rows.Add(r.ItemArray);
            var frm = new FrmKhaibaoTk();
            frm.DataContext = tbl;
            if (frm.ShowDialog() != true) return;
            r.ItemArray = tbl.Rows[0].ItemArray;
            var ctrl = Func.GetReportContent(_ma_bao_cao, Id);
            var c = ctrl as IBusinessCenter;
            if (c == null) return;
            c.Ma_dvcs = Ma_dvcs;
            grdFormBrowse.Children.RemoveAt(grdFormBrowse.Children.Count - 1);
            grdFormBrowse.Children.Add(ctrl);
        }       
    }
}

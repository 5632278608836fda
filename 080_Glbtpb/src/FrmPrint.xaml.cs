/*
 * Shows a report grid for previewing, printing or exporting the rows in Items. Loading fills the
 * grid with data for no row. Preview or print then reloads the grid once per entry of Items,
 * outputs each in turn and closes the window.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using JalroTra;
using Infragistics.Windows.DataPresenter;

namespace Glbtpb
{
    public partial class FrmPrint : Form
    {
        public DataSet DsPrint = new DataSet();
        public DataRowView[] Items = null;
        public FrmPrint()
        {
            InitializeComponent();

            // The report group comes from the startup command's "rep_file" entry, so it is set
            // before the grid loads.
            GridSearch.ReportGroupName = StartUp.CommandInfo["rep_file"].ToString();
            // When the language flag is "V" the label comes from GetSysVar, otherwise from
            // GetSysVar2.
            if (StartupBase.M_LAN.Equals("V"))
                BtnExport.Content = StartupBase.SysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else
                BtnExport.Content = StartupBase.SysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.DSource = StartUp.GetData_Inbt(null);
            GridSearch.ReportPreviewMouseDoubleClick += GridSearch_ReportPreviewMouseDoubleClick;
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Xem(true);
        }

        private void Xem(bool isPreview)
        {
            // Nothing happens unless the grid has an active data record; Items must then be
            // non-null.
            var mds = GridSearch.XGReport.ActiveRecord as DataRecord;
            if (mds != null)
            {
                for (int i=0; i<Items.Length;i++)
                {
                    var row = Items[i];
                    GridSearch.DSource = StartUp.GetData_Inbt(row);
                    // Preview passes true for every row but the last, e.g. three items give true,
                    // true, false.
                    if (isPreview)
                        GridSearch.V_Xem(i < Items.Length -1);
                    else
                        GridSearch.V_In(1);
                }
                Close();
            }
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnxem_Click(object sender, RoutedEventArgs e)
        {
            Xem(true);
            Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            Xem(false);
            Close();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            // The PDF export is given this window's native handle.
            IntPtr mWnd = new WindowInteropHelper(this).Handle;
            GridSearch.V_XuatPdf(string.Empty, mWnd);
        }
    }
}

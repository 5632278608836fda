/*
 * Shows a report picker for the detail data that StartUp loaded for the tagged vouchers, and
 * previews, prints or exports it. The grid control gets a private copy of that data set. Preview
 * and print then run the chosen report once for each row of its second table, filtering both
 * tables to that row's stt_ctgs first.
 */
using System;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using SmReport;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using LorlaNor;
using System.Windows.Input;
using System.Windows.Interop;

namespace Glgsbkct
{
    /// <summary>
    /// Interaction logic for FrmPrint.xaml
    /// </summary>
    public partial class FrmPrint : Form
    {
        public FrmPrint()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);

            // Needs StartUp.Show to have run, since the report group comes from the current
            // command's rep_file column.
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName = StartUp.drCommandInfo["rep_file"].ToString();
            // With language "V" the export caption comes from GetSysVar; any other language uses
            // GetSysVar2.
            if (BindingSysObj.GetOption("M_LAN").ToString().Equals("V"))
                BtnExport.Content = BindingSysObj.GetSysVar("M_EXPORT_SIGN").ToString();
            else BtnExport.Content = BindingSysObj.GetSysVar2("M_EXPORT_SIGN").ToString();
        }
        DataSet dsPrint = new DataSet();
        private void FrmPrint_Loaded(object sender, RoutedEventArgs e)
        {
            // Copied so that the row filters View sets never change StartUp.dsGlgsdkct_detail
            // itself.
            dsPrint = StartUp.dsGlgsdkct_detail.Copy();
            GridSearch.DSource = dsPrint;
            GridSearch.ReportPreviewMouseDoubleClick += new ControlFilterReport.MouseClick(GridSearch_ReportPreviewMouseDoubleClick);
        }
        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
            View(true);
        }

        private string[] arrStt_ctgs;
        
        
        void btnXem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            View(true);
        }
        void btnIn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            View(false);
        }

        private void View(bool isPreview)
        {
            // The loop walks Rows, not DefaultView, so setting RowFilter inside it does not change
            // which rows are visited; with three rows here, three reports are produced, one per
            // stt_ctgs.
            foreach (DataRow drSeq in dsPrint.Tables[1].Rows)
            {
                dsPrint.Tables[0].DefaultView.RowFilter = "stt_ctgs = '" + drSeq["stt_ctgs"].ToString() + "'";
                dsPrint.Tables[1].DefaultView.RowFilter = "stt_ctgs = '" + drSeq["stt_ctgs"].ToString() + "'";
                if (isPreview)
                    GridSearch.V_Xem(false);
                else GridSearch.V_In(1);
            }
        }
        private void btncancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            IntPtr h = new WindowInteropHelper(this).Handle;
            
            this.GridSearch.V_XuatPdf(string.Empty,h);
        }

    }
}

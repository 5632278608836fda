/*
 * Print dialog for a report whose data set and command info are prepared by StartUp. The
 * constructor gives the report grid its system object, its report group (from the rep_file field)
 * and the shared data set. Printing and preview both copy a chosen opening date into the first
 * tbInfo row before calling the grid. Escape or the exit button close the window without printing.
 */
using System;
using System.Windows;
using System.Windows.Input;

using JalroTra;


namespace CAKU41
{
    /// <summary>
    /// Interaction logic for CAKU41In.xaml
    /// </summary>
    public partial class Arso1t2In : Form
    {
        public Arso1t2In()
        {
            InitializeComponent();

            LorlaNor.SysFunc.LoadIcon(this);
            GridSearch.LocalSysObj = StartupBase.SysObj;
            GridSearch.ReportGroupName =StartUp.drCommandInfo["rep_file"].ToString();
            GridSearch.DSource = StartUp.DsReport;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void btnthoat_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnin_Click(object sender, RoutedEventArgs e)
        {
            // An unset date equals default(DateTime); in that case the tbInfo value already in the
            // data set is kept.
            if (txtNgay_ms.dValue != default(DateTime))
                StartUp.DsReport.Tables["tbInfo"].Rows[0]["ngay_ms"] = txtNgay_ms.dValue;
            GridSearch.V_In(1);
            Close();
        }

        private void GridSearch_ReportPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (txtNgay_ms.dValue != default(DateTime))
                StartUp.DsReport.Tables["tbInfo"].Rows[0]["ngay_ms"] = txtNgay_ms.dValue;
            GridSearch.V_Xem();
        }
    }
}

/*
 * Shows a DataTable in a grid and exports that grid to a fixed Excel 97–2003 file on drive D. The
 * two-argument constructor supplies the table and a type code, and the code picks the output file
 * name. Window_Loaded reads g_dtField.DefaultView, so the window must be built with the
 * two-argument constructor; the parameterless one leaves the table null.
 */
using System.Windows;
using System.Windows.Controls;
using System.Data;
using JalroTra;
using Infragistics.Windows.DataPresenter.ExcelExporter;
using Infragistics.Excel;

namespace ToolEditCommand
{
    /// <summary>
    /// Interaction logic for frmTransStrBrowseResult.xaml
    /// </summary>
    public partial class FrmTransStrBrowseResult : Window
    {
        private DataTable g_dtField;
        /// <summary>
        /// Type code: 0 exports to FieldNotTranslate.xls and 1 to TitleNotTranslate.xls. Any other
        /// value makes the export button do nothing.
        /// </summary>
        private int g_type = 0;
        public FrmTransStrBrowseResult()
        {
            InitializeComponent();
        }
        public FrmTransStrBrowseResult(int type, DataTable dtField)
        {
            InitializeComponent();
            g_dtField = dtField;
            g_type = type;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            grdFieldNotTrans.DataSource = g_dtField.DefaultView;
        }

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            DataPresenterExcelExporter exporter = new DataPresenterExcelExporter();
            // Both checks are independent ifs, so at most one export runs for a given code. Each
            // export overwrites the previous file at the same path.
            if (g_type == 0)
            {
                exporter.Export(grdFieldNotTrans, @"D:\FieldNotTranslate.xls", WorkbookFormat.Excel97To2003);
                MessageBox.Show("Export excel finish (D:\\FieldNotTranslate.xls)", "Export excel", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            if (g_type == 1)
            {
                exporter.Export(grdFieldNotTrans, @"D:\TitleNotTranslate.xls", WorkbookFormat.Excel97To2003);
                MessageBox.Show("Export excel finish (D:\\TitleNotTranslate.xls)", "Export excel", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }   
    }
}

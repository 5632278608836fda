/*
 * Shows the untranslated entries collected by a sync pass and exports that grid to an Excel
 * 97-2003 workbook. The type passed in by the caller picks the output file: 0 for browse fields, 1
 * for titles.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.ExcelExporter;
using Infragistics.Excel;

namespace ToolEditCommand
{
    /// <summary>
    /// Interaction logic for FrmTransStrBrowseResult.xaml
    /// </summary>
    public partial class FrmTransStrBrowseResult : Window
    {
        /// <summary>
        /// Error rows with tablename, key and field columns, bound to the grid on Loaded.
        /// </summary>
        private DataTable g_dtField;
        /// <summary>
        /// Export selector; values other than 0 and 1 export nothing.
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

        /// <summary>
        /// Writes the grid as currently shown to a fixed path on drive D and then reports that
        /// path.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            DataPresenterExcelExporter theExcelExporter = new DataPresenterExcelExporter();
            if (g_type == 0)
            {
                theExcelExporter.Export(grdFieldNotTrans, @"D:\FieldNotTranslate.xls", WorkbookFormat.Excel97To2003);
                MessageBox.Show(@"Export excel finish (D:\FieldNotTranslate.xls)", "Export excel", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            if (g_type == 1)
            {
                theExcelExporter.Export(grdFieldNotTrans, @"D:\TitleNotTranslate.xls", WorkbookFormat.Excel97To2003);
                MessageBox.Show(@"Export excel finish (D:\TitleNotTranslate.xls)", "Export excel", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }
    }
}

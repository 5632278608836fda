/*
 * Shows a DataTable in a grid, lets the user pick a target table from the list returned by
 * Startup.GetListTable, and passes the data to Startup.UploadDataToTable on Import. The
 * parameterless constructor leaves an empty table.
 */
using System;
using System.Data;
using System.Windows;


namespace DataAnalysis
{
    /// <summary>
    /// Interaction logic for FormImportExcel.xaml
    /// </summary>
    public partial class FormImportExcel : Window
    {
        private DataTable dt = new DataTable();

        public FormImportExcel()
        {
            InitializeComponent();
        }
        public FormImportExcel(DataTable dtData)
        {
            InitializeComponent();
            dt = dtData;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            grdExcel.DataSource = dt.DefaultView;
            cboListTable.ItemsSource = Startup.GetListTable().DefaultView;
            cboListTable.DisplayMemberPath = "table_name";
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // The chosen name is bracket-quoted with ']' doubled, so "a]b" is sent as "[a]]b]".
            Startup.UploadDataToTable("[" + cboListTable.Text.Trim().Replace("]", "]]") + "]", dt);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

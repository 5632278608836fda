/*
 * A window whose Save menu writes the table behind the data grid to an XML file the user picks,
 * and whose Exit menu closes the window.
 */
using System.Windows;
using Microsoft.Win32;
using System.Data;

namespace App.Data
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class DataExportWindow : Window
    {
        public DataExportWindow()
        {
            InitializeComponent();
        }

        private void mnuSave_Click(object sender, RoutedEventArgs e)
        {
            // The cast assumes the grid is bound to a DataView. Its underlying Table supplies both
            // the suggested file name and the data that gets written.
            DataView dtView = (DataView)dataList.ItemsSource;

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Title = "保存";
            dlg.FileName = dtView.Table.TableName;

            bool? result = dlg.ShowDialog();

            if (result != null && result == true)
            {
                dtView.Table.WriteXml(dlg.FileName);
            }
        }

        private void mnuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

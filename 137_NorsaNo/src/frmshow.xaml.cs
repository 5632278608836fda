/*
 * A modal window that lists rows in a grid built from a column spec and records whether the user
 * chose to continue. OK sets isContinute and hides the window. Cancel, Escape and closing the
 * window clear the flag, and the caller reads it after ShowDialog. The Export button or Ctrl+S
 * saves the grid to an Excel file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Threading;

namespace NorsaNo
{
    /// <summary>
    /// Interaction logic for frmshow.xaml
    /// </summary>
    public partial class frmShow : DalnoLio.Form
    {
        public bool isContinute = false;

        /// <summary>
        /// strBrowse is the column spec that SysFunc.CreateFieldLayout turns into the grid layout.
        /// Button.ClickEvent bubbles, so one handler gets clicks from every button in the window
        /// and picks them out by name.
        /// </summary>
        public frmShow(DataTable daSource, string title, string strBrowse)
        {
            InitializeComponent();
            this.Title = SysFunc.Cat_Dau(title);
            if (ListToolBar.FindName("btnView") != null)
            {
                Button btnExcel = ListToolBar.FindName("btnView") as Button;
                btnExcel.Visibility = Visibility.Collapsed;
            }
            gridBrowse.DataSource = daSource.DefaultView;
            FieldLayout layout = SysFunc.CreateFieldLayout(gridBrowse, strBrowse, daSource);
            gridBrowse.GroupByAreaLocation = GroupByAreaLocation.None;
            gridBrowse.FieldLayouts.Add(layout);
            gridBrowse.DataSource = daSource.DefaultView;
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
            
            // Queued at Background priority so it runs after the window has loaded. It focuses OK
            // and then sends a Tab keystroke from there.
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                ConfirmGV.pnlButton.btnOk.Focus();
                DalnoLio.Win32.SendKey(System.Windows.Input.ModifierKeys.None, Key.Tab);
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Hides instead of closing because frmWindow1_Closing would reset isContinute to false.
        /// Hiding a modal window also ends ShowDialog, so the caller gets true.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isContinute = true;
            this.Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isContinute = false;
            this.Close();
        }

        private void frmShowImex_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.S)
            {
                ExportToExcel();
            }
            // Clears the flag but does not close the window itself.
            if (e.Key == Key.Escape)
            {
                isContinute = false;
            }
        }
        private void ExportToExcel()
        {
            Microsoft.Win32.SaveFileDialog saveF = new Microsoft.Win32.SaveFileDialog();

            var title = SysFunc.Cat_Dau(Title).Replace(':', '_').Replace('/', '_');
            title = title.Replace('"', '_').Replace(".", "_");
            saveF.FileName = title;
            // The .xls format allows at most 65536 rows and 256 columns, so larger views are
            // offered only .xlsx.
            if (gridBrowse.DataSource is DataView && ((gridBrowse.DataSource as DataView).Count > 65536 || (gridBrowse.DataSource as DataView).Table.Columns.Count > 256))
                saveF.Filter = "Excel 2007|*.xlsx";
            else
                saveF.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx";
            saveF.Title = "Save a file";
            if (saveF.ValidateNames == false) saveF.FileName = "";
            if (saveF.ShowDialog() ?? false)
            {                
                if (!string.IsNullOrEmpty(saveF.FileName))
                {
                    GridViewExporter exporter = new GridViewExporter();
                    exporter.Export(gridBrowse, saveF.FileName, false, StartupBase.SysObj);
                }
            }
            // Sets the working directory back to the application folder after the file dialog, so
            // later relative paths resolve there.
            System.IO.Directory.SetCurrentDirectory(SysFunc.AppPath);
        }

        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = e.OriginalSource as Button;
            if (button == null) return;
            try
            {
                switch (button.Name)
                {
                    case "btnExport":
                        ExportToExcel();
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void frmWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            isContinute = false;
        }
    }
}

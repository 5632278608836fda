/*
 * Modal confirmation window that lists a DataTable in a grid, laid out from a column string, and
 * records whether the user chose to continue. DmIsOverWrite reads isContinute after ShowDialog
 * returns. OK sets it true and hides the window, while Cancel, Escape and closing set it false.
 * Ctrl+S or the btnExport button saves the grid to an Excel file.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Win32;
using DalnoLio;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using JalroTra.ControlLib;

namespace ImportDataTest
{
    /// <summary>
    /// Interaction logic for frmShow.xaml
    /// </summary>
    public partial class frmShow
    {
        /// <summary>
        /// Hide is used on OK, and not Close, so the Closing handler does not reset this flag to
        /// false.
        /// </summary>
        public bool isContinute = false;
        public frmShow(DataTable daSource, string title,string strBrowse)
        {
            InitializeComponent();
            Title = title.Cat_Dau();

            if (DalnoLio.StartupBase.M_LAN.Equals("E")) btnExport.Content = "Export";            
            gridBrowse.DataSource = daSource.DefaultView;
            var b = SysFunc.CreateFieldLayout(StartupBase.SysObj, gridBrowse, strBrowse, daSource);
            gridBrowse.GroupByAreaLocation = GroupByAreaLocation.None;
            gridBrowse.FieldLayouts.Add(b);
            gridBrowse.DataSource = daSource.DefaultView;
            // Clicks from any button inside the window bubble up to ToolBarButton_Click, which
            // picks the button out by name.
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));

            // Queued at Background priority so the OK button exists before it takes focus. The
            // simulated Tab then moves focus on from it.
            Dispatcher.BeginInvoke(
                new Action(() =>{
                    ConfirmGV.pnlButton.btnOk.Focus();
                    Win32.SendKey(ModifierKeys.None, Key.Tab);
                }),
                System.Windows.Threading.DispatcherPriority.Background);
           
        }  
        
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isContinute = true;
            Hide();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isContinute = false;
            Close();
        }

        
        private void frmShowImex_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control
                && e.Key == Key.S)
            {
                ExportToExcel();
            }
            if (e.Key == Key.Escape)
            {
                isContinute = false;
            }
        }

        void ExportToExcel()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            string strTitle = Title.Cat_Dau().Replace(':', '_').Replace('/', '_');
            strTitle = strTitle.Replace('"', '_').Replace(".", "_");
            saveFileDialog.FileName = strTitle;
            // More than 65536 rows or 256 columns is beyond what an .xls sheet holds, so only
            // .xlsx is offered.
            if (gridBrowse.DataSource is DataView && ((gridBrowse.DataSource as DataView).Count > 65536 || (gridBrowse.DataSource as DataView).Table.Columns.Count > 256))
                saveFileDialog.Filter = "Excel 2007" + "|*.xlsx";
            else
                saveFileDialog.Filter = "Excel 2003" + "|*.xls|" + "Excel 2007" + "|*.xlsx";
            saveFileDialog.Title = "Save a file";
            if (!saveFileDialog.ValidateNames) saveFileDialog.FileName = "";
            if (saveFileDialog.ShowDialog() == true)
            {
                if (!string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    GridViewExporter exporter = new GridViewExporter();
                    exporter.Export(gridBrowse, saveFileDialog.FileName,false, StartupBase.SysObj);
                }
            }
            // The save dialog may change the working directory, so it is set back to the
            // application path.
            System.IO.Directory.SetCurrentDirectory(SysFunc.AppPath);
        }

       

        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button clickedButton = e.OriginalSource as System.Windows.Controls.Button;
            if (clickedButton == null) return;

            try
            {
                switch (clickedButton.Name)
                {
                    case "btnExport":
                            {
                                ExportToExcel();
                                break;
                            }
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void frmWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            isContinute = false;
        }
    }
}

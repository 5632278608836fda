/*
 * Shows a DataTable in a grid window with an Excel export, and reports through the public
 * isContinute flag whether the user chose to go on. The grid's field layout is built from a browse
 * spec string. Any button Click in the window goes to one handler, which picks the action by
 * button name. OK hides the window and leaves the flag true, while cancel, Escape and closing set
 * it false.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using SmErrorLib;
using LorlaNor;
using SmLib.Sm.Custom;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FormImportDynamic;
using SmReport;
using SysLib;
using System.Data.SqlClient;
using JalroTra;
using System.Windows.Markup;
using Infragistics.Windows.DataPresenter;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Threading;


namespace NorsaNo
{
    /// <summary>
    /// Interaction logic for frmShow.xaml
    /// </summary>
    public partial class frmShow : JalroTra.Form
    {
        public bool isContinute = true;
               
        public frmShow(DataTable daSource,string title, string strBrowse)
        {
            InitializeComponent();
            this.Title = SysFunc.Cat_Dau (title);
            if (StartupBase.M_LAN.Equals("E")==true)  this.btnExport.Content = "Export";
         
            this.gridBrowse .DataSource = daSource.DefaultView;
            FieldLayout fl1 = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj,gridBrowse, 
                strBrowse, daSource);
            this.gridBrowse.GroupByAreaLocation = GroupByAreaLocation.None;

            this.gridBrowse.FieldLayouts.Add(fl1);
            this.gridBrowse.DataSource = daSource.DefaultView;
            // Registered on the window, so Click events that bubble up from any button reach
            // ToolBarButton_Click.
            this.AddHandler(Button.ClickEvent, new RoutedEventHandler(ToolBarButton_Click));
           
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {       
            isContinute = true;
            // Hides rather than closes, because frmWindow1_Closing sets isContinute to false, and
            // closing here could undo the true just set.
            this.Hide();      
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            isContinute = false;
            this.Close();
        }

        private void frmShowImex_KeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+S does not export.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.S)
            {
                this.ExportToExcel();
            }
            if (e.Key == Key.Escape)
            {
                // Escape only clears the flag and does not close the window here.
                isContinute = false;
            }

        }
        private void ExportToExcel()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            // Default file name
            string name = SysFunc.Cat_Dau(this.Title).Replace(':', '_').Replace('/', '_');
            // A converted title such as Sales 1.2: A/B becomes Sales 1_2_ A_B.
            name = name.Replace('"', '_').Replace(".", "_");  
            // Views over 65536 rows or 256 columns exceed the .xls sheet limits, so only .xlsx is
            // offered for them; 70000 rows, for example, leaves just Excel 2007.
            dlg.FileName = name;
            // Filter files by extension

            if ((this.gridBrowse.DataSource is DataView) && (((this.gridBrowse.DataSource as DataView).Count > 65536) || ((this.gridBrowse.DataSource as DataView).Table.Columns.Count > 256)))
                dlg.Filter = "Excel 2007|*.xlsx";
            else
                dlg.Filter = "Excel 2003|*.xls|Excel 2007|*.xlsx"; 
             
            // Show save file dialog box
            dlg.Title = "Save a file";
            if (!dlg.ValidateNames) dlg.FileName = "";
            // The save dialog can change the process's current directory, so after the dialog it
            // is set back to SysFunc.AppPath, whether or not a file was saved.
            bool? result = dlg.ShowDialog();
           
            // Process save file dialog box results
            if (result == true)
            {
                // Save document
                if (!string.IsNullOrEmpty(dlg.FileName))
                {
                    GridViewExporter GridViewExporter = new GridViewExporter();                   
                    GridViewExporter.Export(this.gridBrowse, dlg.FileName,false, StartupBase.SysObj);
                }

            }
            //reset current directory to Application path
            Directory.SetCurrentDirectory(SysFunc.AppPath);
        }
       
        #region Toolbar
        private void ToolBarButton_Click(object sender, RoutedEventArgs e)
        {
            Button obj = e.OriginalSource as Button;
            // Clicks whose original source is not a Button are ignored.
            if (obj == null) return;

            try
            {
                switch (obj.Name)
                {
                    case ("btnExport"):
                        this.ExportToExcel();
                        break;
                }
            }
            catch (Exception ex)
            {
                // Export failures are logged through ErrorLog.CatchMessage and do not leave the
                // click handler.
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        private void frmWindow1_Closing(object sender, CancelEventArgs e)
        {
            isContinute = false;
        }
       
    }
}

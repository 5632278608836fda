/*
 * Small modal dialog that asks for a sort choice and passes it back through the static
 * StartUp.sapxep instead of a return value. On load it shows the stored choice, or 0 when that is
 * -1. OK stores the entered number, and Escape stores -1 so the caller picks neither table.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using JalroTra;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Input;
using SmReport;
using Microsoft.Win32;
using System.Data.SqlClient;
using SysLib;


namespace ZCCOTHDTOAN
{
    public partial class SapXepFrm : Form
    {
        public SapXepFrm()
        {
            InitializeComponent();

            SysFunc.LoadIcon(this);
            //Load ngôn ngữ cho form
            this.BindingSysObj = StartUp.SysObj;
        }        
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The mask allows only 0 or 1. The caller uses 0 to pick dsReport table 2 and 1 to
            // pick table 3. An empty box leaves the dialog open.
            int value;
            if (txtSapXep.Value == null || !Int32.TryParse(txtSapXep.Value.ToString(), out value))
                return;
            StartUp.sapxep = value;
            Close();           
        }

        private void sapxep_Loaded(object sender, RoutedEventArgs e)
        {
            txtSapXep.Value = StartUp.sapxep.Equals(-1) ? 0 : StartUp.sapxep;
            txtSapXep.Focus();            
        }

        private void sapxep_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only a bare Escape counts; Escape pressed with Shift, Ctrl or Alt is ignored.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.sapxep = -1;
                Close();
            }
        }
    }
}

/*
 * Dialog that shows an existing value in an editable text box and reports through DialogResult
 * whether the user confirmed or cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using SysLib;
using SmErrorLib;

namespace LorlaNor
{
    /// <summary>
    /// Interaction logic for FrmSetValue.xaml
    /// </summary>
    public partial class FrmSetValue : JalroTra.Form
    {
        public string title_ = "Cập nhật giá trị";
       

        public FrmSetValue(SysLib.SysObject SysObj, String caption, string OldValue)
        {
            InitializeComponent();
            this.txtNewValue.Text = OldValue;
            this.txtNewValue.Focus();
            
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, so no Close call is
            // needed.
            this.DialogResult = true;
           
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}

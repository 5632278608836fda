/*
 * A list form that records how it was closed: OnEdit stays true when OK closes it and turns false
 * on Cancel, so a caller can read it after the form shuts. On load, focus goes to txtTk_no.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using System.Windows.Markup;
using Infragistics.Windows.Controls;
using Microsoft.Win32;
namespace ZCCOBCTDTT1
{
    public partial class frmF3 : FormList
    {
        public Boolean OnEdit = true;
        public frmF3()
        {
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            OnEdit = false;
            Close();
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            txtTk_no.Focus();
        }
    }
}

/*
 * Edit dialog for one data row taken from the form's DataContext as a DataRowView. When OK is
 * pressed, the numeric kind typed in txtKind is turned into a text code and written to the row's
 * "loai" column. The required fields are then checked in a fixed order, and DialogResult is set to
 * true only if every check passes. Changing the kind switches which of the account, second account
 * and formula boxes can be edited.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor;
using DalnoLio;
using SysLib;
using SmReport4;
using SmErrorLib;

namespace ZCCT_TP
{
    /// <summary>
    /// Interaction logic for ZCCT_TPF3.xaml
    /// </summary>
    public partial class ZCCT_TPF3 : DalnoLio.Form
    {
        private ActionTask mode;

        public ZCCT_TPF3(ActionTask mode)
        {
            InitializeComponent();
            this.mode = mode;
            // Only Edit mode changes the confirm grid's button type; the other modes keep its
            // default.
            if (mode == ActionTask.Edit)
                grdConfirm.ButtonType = 1;
        }

        public ActionTask Mode { get; set; }

        private void FrmF3_Loaded(object sender, RoutedEventArgs e)
        {
            DataRowView rvData = DataContext as DataRowView;
            
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataRowView drData = DataContext as DataRowView;
            // The code is written before any check runs, so the row is changed even when
            // validation fails and the dialog stays open. For example, kind "3" stores "PSNO", and
            // any value it does not recognise stores "DUDK".
            drData["loai"] = Kind2Loai(txtKind.Text.Trim());

            // Only the first empty field is reported: it shows its numbered message and gets
            // focus, and the fields after it are not checked.
            if (txtStt.Text.Trim() == "")
            {
                ExMessageBox.Show(10, "Chưa vào stt!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtStt.Focus();
            }
            else if (txtField_name.Text.Trim() == "")
            {
                ExMessageBox.Show(11, "Chưa vào tên cột!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtField_name.Focus();
            }
            else if (txtName.Text.Trim() == "")
            {
                ExMessageBox.Show(12, "Chưa vào tiêu đề cột!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtName.Focus();
            }
            else if (txtName2.Text.Trim() == "")
            {
                ExMessageBox.Show(13, "Chưa vào tiêu đề cột 2!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtName2.Focus();
            }
            else
            {
                // Kinds 1 to 4 need an account and kind 5 needs a formula; any other kind skips
                // this check. Each return leaves DialogResult unset.
                switch (txtKind.Text.Trim())
                {
                    case "1":
                    case "2":
                    case "3":
                    case "4":
                        if (txtTk.Text.Trim() == "")
                        {
                            ExMessageBox.Show(14, "Chưa vào tài khoản!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtTk.SetFocus();
                            return ;
                        }
                        break;
                    case "5":
                        if (txtReplace.Text.Trim() == "")
                        {
                            ExMessageBox.Show(15, "Chưa vào công thức!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtReplace.Focus();
                            return;
                        }
                        break;
                }
                this.DialogResult = true;
            }
            
        }

        private void txtKind_TextChanged(object sender, RoutedPropertyChangedEventArgs<string> e)
        {
            // Here Text is compared untrimmed, while the OK handler trims it. Only kinds 3 and 4
            // unlock the second account box, and only kind 5 locks the account and unlocks the
            // formula.
            txtTk.IsReadOnly = txtKind.Text == "5";
            txtTk_du.IsReadOnly = !(txtKind.Text == "3") && !(txtKind.Text == "4");
            txtReplace.IsReadOnly = txtKind.Text != "5";
        }

        /// <summary>
        /// Turns a stored code back into its kind digit, the reverse of Kind2Loai. An unknown code
        /// gives "1".
        /// </summary>
        private string Loai2Kind(string loai)
        {
            switch(loai)
            {
                case "DUDK": return "1";
                case "DUCK": return "2";
                case "PSNO": return "3";
                case "PSCO": return "4";
                case "SUM": return "5";
                default: return "1";
            }
            //DUDK,DUCK,PSNO,PSCO,SUM
        }

        /// <summary>
        /// An unknown kind gives "DUDK", the same code as kind 1.
        /// </summary>
        private string Kind2Loai(string kind)
        {
            switch (kind)
            {
                case "1": return "DUDK";
                case "2": return "DUCK";
                case "3": return "PSNO";
                case "4": return "PSCO";
                case "5": return "SUM";
                default: return "DUDK";
            }
        }
    }
}

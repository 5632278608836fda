/*
 * Dialog for picking a department code, validated against the code bound to the current user. On
 * load it shows the host department from the first row of the system department table, with its
 * name in the active language. Leaving the picker shows the selected row's name in the status
 * text, and OK closes the dialog only when a row is selected and it agrees with any code tied to
 * the user.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace App
{
    public partial class DvcsSettingsDialog : JalroTra.Form
    {
        public DvcsSettingsDialog()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if(DvcsPathBox.SelectedRow == null)
            {
                MessageBoxResult result = MessageBox.Show(152, "Menu.ToogleMessages.Info.CannotSelectedMenu", "Message", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // The check runs only when the user table has an ma_dvcs column; it reads the
                // first row, so that table needs at least one row.
                if (MainApplication.CurrentUserTable.Columns.Contains("ma_dvcs"))
                {
                    string userDvcs = MainApplication.CurrentUserTable.Rows[0]["ma_dvcs"].ToString().Trim();
                    // An empty user code allows any selection; otherwise both sides are trimmed
                    // and compared case-sensitively, and a mismatch keeps the dialog open.
                    if (!string.IsNullOrEmpty(userDvcs) && userDvcs != DvcsPathBox.Text.Trim())
                    {
                        MessageBoxResult result = MessageBox.Show(4421, "Department Code", "Department Code", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }
                DialogResult = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
		    DialogResult = false;
	    }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            HostNameBox.Text = JalroTra.StartupBase.SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim();
            // Language "Edn" shows the dvcs_edn column; every other language shows dvcs_ma.
            HostLabel.Text = JalroTra.StartupBase.SysObj.DmdvcsInfo.Rows[0][JalroTra.StartupBase.M_LAN == "Edn" ? "dvcs_edn" : "dvcs_ma"].ToString();
            this.ChangeLanguage(JalroTra.StartupBase.M_LAN);
        }

        private void cbMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cleared first so that, with no row selected, no old name stays on screen.
            DvcsStatusText.Text = "";
            if (DvcsPathBox.SelectedRow == null)
            {
            }
            else
            {
                // Language "Ma" shows dvcs_edn; every other language shows dvcs_ma.
                DvcsStatusText.Text = JalroTra.StartupBase.M_LAN == "Ma" ? DvcsPathBox.SelectedRow["dvcs_edn"].ToString() : DvcsPathBox.SelectedRow["dvcs_ma"].ToString();
            }
        }
    }
}

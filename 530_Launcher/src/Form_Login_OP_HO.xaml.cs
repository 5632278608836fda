/*
 * Shows a selection dialog whose suggestion box and status text are filled from the first row of
 * StartupBase.SysObj.DmdvcsInfo when it loads. Which of two columns supplies the status and
 * warning texts depends on whether StartupBase.M_LAN equals resource 1268. Leaving the selection
 * box refreshes the warning text from the chosen row. OK accepts only when a row is chosen and, if
 * the config table holds a non-empty value in the same column, only when the box text matches it;
 * otherwise a message is shown and the dialog stays open.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Net.Sockets;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Net.NetworkInformation;



#region User defined

using SmDefine;
using SmErrorLib;
using JalroTra;

#endregion

#region Infragistics

using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;

#endregion


namespace Launcher
{
    public partial class DvcsSettingsDialog : Form
    {

        public DvcsSettingsDialog()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // Assumes DmdvcsInfo has at least one row; Rows[0] throws on an empty table.
            dvcsSuggestions.Text = StartupBase.SysObj.DmdvcsInfo.Rows[0][StringResources.GetString(3400)].ToString().Trim();

            // When M_LAN equals resource 1268, column 3415 is read, otherwise column 3432; the
            // focus handler applies the same rule.
            string column = StartupBase.M_LAN == StringResources.GetString(1268) ? StringResources.GetString(3415) : StringResources.GetString(3432);

            statusText.Text = StartupBase.SysObj.DmdvcsInfo.Rows[0][column].ToString();

            this.SetLanguage(StartupBase.M_LAN);
        }

        private void cbMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cleared first so an old warning does not remain when no row is chosen.
            warningText.Text = "";

            if (dvcsBox.RowResult == null) return;

            warningText.Text = StartupBase.M_LAN == StringResources.GetString(1268) ? dvcsBox.RowResult[StringResources.GetString(3415)].ToString() : dvcsBox.RowResult[StringResources.GetString(3432)].ToString();
        }






        /// <summary>
        /// Only closes the dialog; DialogResult is left unset, unlike btnCancel_Click, which sets
        /// it to false.
        /// </summary>
        private void btncancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (dvcsBox.RowResult == null)
            {
                MessageBoxResult Result = Sm.SmMessageBox.Show(152, StringResources.GetString(22658), StringResources.GetString(22735), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The column check skips the comparison when the config table lacks this column;
            // Rows[0] still assumes at least one row.
            if (StartupApplication.ConfigTable2.Columns.Contains(StringResources.GetString(3400)))
            {
                string dmdHo = StartupApplication.ConfigTable2.Rows[0][StringResources.GetString(3400)].ToString().Trim();

                // An empty configured value means no restriction: a configured "A01" with box text
                // "A02" is rejected, while "" accepts any chosen row.
                if (!string.IsNullOrEmpty(dmdHo) && dmdHo != dvcsBox.Text.Trim())
                {
                    // error
                    MessageBoxResult Result = Sm.SmMessageBox.Show(4421, StringResources.GetString(20324), StringResources.GetString(19244), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }

            // Signals acceptance to the caller; reached only after both checks pass.
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}

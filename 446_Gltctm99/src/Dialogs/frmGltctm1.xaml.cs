/*
 * Runs a modal entry dialog that edits a record bound to the form. On OK it checks the Stt number
 * through the model and closes only if that check passes. The hiding ShowDialog then reports
 * whether the dialog closed through a successful OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmDefine;
using System.Data;
using System.Windows.Threading;

namespace Gltctm99.Dialogs
{
    public partial class FrmGltctm1 : Form
    {
        #region Declare
        /// <summary>
        /// Stays false unless OK passes validation, so closing the window any other way makes
        /// ShowDialog return false.
        /// </summary>
        private bool bResult = false;
        public ActionTask Mode { get; set; }
        public DataTable ReportDataTemplate { get; set; }
        #endregion

        public FrmGltctm1()
        {
            InitializeComponent();
        }

        #region Event
        private void FrmGltctm1_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsReadOnly)
            {
                grdMain.ButtonType = 1;
                // Queued at Background priority, so it runs after the synchronous txtStt.Focus()
                // below and after pending layout, leaving the OK button focused in read-only mode.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    grdMain.pnlButton.btnOk.Focus();
                }));
            }
            txtStt.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // A true result blocks saving: a message is shown and the dialog stays open with
            // bResult unchanged.
            if (Models.Gltctm1.IsExitsStt(txtStt.nValue))
            {
                ExMessageBox.Show(15001, "Stt trống hoặc bị trùng, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            bResult = true;
            Close();
        }
        #endregion
        /// <summary>
        /// Hides rather than overrides the base method, so callers must hold a FrmGltctm1 reference
        /// to get this bool.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
    }
}

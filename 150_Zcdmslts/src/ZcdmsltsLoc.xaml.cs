/*
 * Filter dialog for the period range, bound to the one-row DataTable with nam, ky, ky2 and the two
 * date columns. ShowDialog reports whether OK passed validation, and leaving the period box
 * recomputes the date range.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using SmDefine;
using JalroTra;
using LorlaNor;

namespace Zcdmslts
{
    public partial class ZcdmsltsLoc : Form
    {
        #region Constructor

        public ZcdmsltsLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Set only when OK passes validation; closing the window any other way leaves it false.
        /// </summary>
        bool bIsOK = false;
        /// <summary>
        /// Show dialog.
        /// </summary>
        /// <returns>True if ok button clicked, or False if cancel clicked.</returns>
        public new bool ShowDialog()
        {
            // Blocks until the window is hidden or closed; the OK handler hides it rather than
            // closing it.
            base.ShowDialog();

            return bIsOK;
        }

        #endregion

        /// <summary>
        /// A year of 0 ignores the press silently; the start period is read from the bound row, but
        /// the later checks use the text boxes' values.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataTable dt = DataContext as DataTable;
            int nam = (int)dt.Rows[0]["nam"];
            int ky = (int)dt.Rows[0]["ky"];
            if (nam == 0) return;
            if (ky == 0 || ky > 12)
            {
                ExMessageBox.Show(305, StartupBase.SysObj, "Kỳ từ 1 đến 12!");
                return;
            }
            // The start period must not exceed the end period, and the end period must be from 1
            // to 12.
            if (txtKy.nValue > txtKy2.nValue)
            {
                ExMessageBox.Show(328, StartupBase.SysObj, "Từ kỳ đến kỳ không hợp lệ!");
                txtKy.Focus();
                return;
            }
            if (txtKy2.nValue < 1 || txtKy2.nValue > 12)
            {
                ExMessageBox.Show(765, StartupBase.SysObj, "Kỳ từ 1 đến 12!");
                txtKy2.Focus();
                return;
            }
            bIsOK = true;
            Hide();
        }
        /// <summary>
        /// Recomputes the start date from ky and the end date from ky2 through NgayTC; a zero
        /// period leaves its date unchanged, and a zero year skips both.
        /// </summary>
        private void txtKy_LostFocus(object sender, RoutedEventArgs e)
        {
            DataTable dt = DataContext as DataTable;
            int nam = (int)dt.Rows[0]["nam"];
            int ky = (int)dt.Rows[0]["ky"];
            int ky2 = (int)dt.Rows[0]["ky2"];
            if (nam == 0) return;
            if (ky > 0) txtNgay_ct1.Value = NgayTC.StartOfPeriod(nam, ky);
            if (ky2 > 0) txtNgay_ct2.Value = NgayTC.EndOfPeriod(nam, ky2);
        }

        /// <summary>
        /// Fills the dates from the default periods when the form opens, then puts focus in the
        /// year box.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtKy_LostFocus(null, null);
            txtYear.Focus();
        }

        /// <summary>
        /// Selects all text on focus so typing replaces the old number.
        /// </summary>
        private void txtKy_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox tb = sender as NumericTextBox;
            tb.SelectAll();
        }
    }
}

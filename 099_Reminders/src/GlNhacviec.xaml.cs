/*
 * A StackPanel holding ten controls, each read through SelectedIndex, whose DataContext is the
 * list from StartUp.GetList(1, 31). CheckValid tests the controls in a fixed order and stops at
 * the first one with nothing chosen. On that failure it selects this panel's tab in the
 * MainTabForm that hosts it, shows message 1001, moves focus to the control and returns false.
 * This lets the user reach the bad field even when another tab was open.
 */
using System.Windows;
using System.Windows.Controls;
using SmReport4;
using JalroTra;
using LorlaNor;

namespace Reminders
{
    /// <summary>
    /// Interaction logic for GlNhacviec.xaml
    /// </summary>
    public partial class GlNhacviec : StackPanel
    {
        public GlNhacviec()
        {
            InitializeComponent();
            // This runs after InitializeComponent, so the controls built from the XAML already
            // exist and inherit this DataContext.
            this.DataContext = StartUp.GetList(1, 31);
        }

        /// <summary>
        /// This panel's parent must be an item of tabCtrl. If the window is not a MainTabForm, the
        /// cast throws. If there is no window, GetWindow gives null and reading tabCtrl throws.
        /// </summary>
        private void SetActiveTab()
        {
            var parentWindow = (MainTabForm)MainTabForm.GetWindow(this);
            parentWindow.tabCtrl.SelectedItem = this.Parent;
        }

        /// <summary>
        /// A SelectedIndex of -1 means nothing is chosen. Each check returns at once, so only the
        /// first empty control gets the message. For example, if txtTs1 has a choice and txtTs2 is
        /// at -1, txtTs2 is focused and false is returned.
        /// </summary>
        internal bool CheckValid()
        {
            if (txtTs1.SelectedIndex < 0)
            {
                // The tab is selected before Focus is called, because a control on a tab that is
                // not shown cannot take focus.
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTs1.Focus();
                return false;
            }
            if (txtTs2.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTs2.Focus();
                return false;
            }
            if (txtCc1.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCc1.Focus();
                return false;
            }
            if (txtCc2.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCc2.Focus();
                return false;
            }
            if (PbdkEditor1.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                PbdkEditor1.Focus();
                return false;
            }
            if (PbdkEditor2.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                PbdkEditor2.Focus();
                return false;
            }
            if (txtPbck1.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPbck1.Focus();
                return false;
            }
            if (txtPbck2.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPbck2.Focus();
                return false;
            }
            if (KcckEditor1.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                KcckEditor1.Focus();
                return false;
            }
            if (KcckEditor2.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                KcckEditor2.Focus();
                return false;
            }
            // True only when all ten controls have a selection.
            return true;
        }
    }
}

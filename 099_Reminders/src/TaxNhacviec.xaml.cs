/*
 * A StackPanel whose DataContext comes from the same GetList(1, 31) call as GlNhacviec. Two editor
 * pairs take their items from separate lists. CheckValid tests six controls in order and stops at
 * the first with no selection. That control's tab is brought forward, message 1001 is shown, the
 * control is focused and false is returned.
 */
using LorlaNor;
using System.Windows;
using System.Windows.Controls;
using JalroTra;

namespace Reminders
{
    public partial class TaxNhacviec : StackPanel
    {
        public TaxNhacviec()
        {
            InitializeComponent();
            this.DataContext = StartUp.GetList(1, 31);
            // A chained assignment gives both editors of each pair one shared list object.
            // TaxQEditor1 and TaxQEditor2 get no ItemsSource here.
            TaxTEditor1.ItemsSource = TaxTEditor2.ItemsSource = StartUp.GetList(1, 21);
            TaxTndnEditor1.ItemsSource = TaxTndnEditor2.ItemsSource = StartUp.GetList(1, 90);
        }

        /// <summary>
        /// Works the same way as in GlNhacviec: the cast throws unless the window is a MainTabForm,
        /// and the parent must be an item of tabCtrl.
        /// </summary>
        private void SetActiveTab()
        {
            var parentWindow = (MainTabForm)MainTabForm.GetWindow(this);
            parentWindow.tabCtrl.SelectedItem = this.Parent;
        }

        internal bool CheckValid()
        {
            // For example, if only TaxTndnEditor2 is at -1, the first five checks pass, and that
            // editor gets the focus and the false result.
            if (TaxTEditor1.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TaxTEditor1.Focus();
                return false;
            }
            if (TaxTEditor2.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TaxTEditor2.Focus();
                return false;
            }
            if (TaxQEditor1.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TaxQEditor1.Focus();
                return false;
            }
            if (TaxQEditor2.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TaxQEditor2.Focus();
                return false;
            }
            if (TaxTndnEditor1.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TaxTndnEditor1.Focus();
                return false;
            }
            if (TaxTndnEditor2.SelectedIndex < 0)
            {
                this.SetActiveTab();
                ExMessageBox.Show(1001, "Giá trị không hợp lệ", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TaxTndnEditor2.Focus();
                return false;
            }
            // Reached only when all six controls have a selection.
            return true;
        }
    }
}

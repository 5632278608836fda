/*
 * A FormList dialog that focuses txtTk_no when it loads. OnEdit stays true if the dialog closes
 * through OK and becomes false on Cancel, so callers can read it after Close.
 */
using System.Windows;
using JalroTra;

namespace ZCCOBCTDTT2
{
    public partial class newForm : FormList
    {
        public bool OnEdit = true;

        public newForm()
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
            this.txtTk_no.Focus();
        }
    }
}

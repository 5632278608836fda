/*
 * A browse window whose toolbar shows the main grid's record count through a binding. It owns a
 * single FrmFind window that is reused rather than recreated. Ctrl+F shows or activates that
 * window and fills it with the active cell's value. Closing the find window only hides it, unless
 * the browse form itself is closing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalroTra;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;

namespace LorlaNor.SM.SMFormBrowseHDDT
{
    /// <summary>
    /// Interaction logic for FrmBrowseHDDT.xaml
    /// </summary>
    public partial class FrmBrowseHDDT : Form
    {
        public BasicGridView oBrowse;
        public BasicGridView oBrowseCt;
        public FrmFind oFind = null;
        public FrmBrowseHDDT()
        {

            this.InitializeComponent();
            oBrowse = this.GrdBrowse;
            // One-way binding on Records.Count keeps the toolbar's NumberRecord in step with the
            // grid's record count.
            Binding b = new Binding("Records.Count");
            b.Source = oBrowse;
            b.Mode = BindingMode.OneWay;
            this.ToolBar.SetBinding(ToolBarHDDT.NumberRecordProperty, b);
            oFind = new FrmFind(this.GrdBrowse);
        }

        public ToolBarHDDT ToolBar
        {
            get
            {
                return this.tbHDDT;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.GrdBrowse.Records.Count > 0)
            {
                this.GrdBrowse.Records.DataPresenter.ActiveRecord = this.GrdBrowse.Records[0] as DataRecord;
                this.GrdBrowse.Focus();
            }
            // The handler is attached on load and removed on unload, pairing it with the form's
            // lifetime.
            this.oFind.Closing += new CancelEventHandler(oFind_Closing);
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            this.oFind.Closing -= new CancelEventHandler(oFind_Closing);
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+F does not open the find window.
            if (Keyboard.IsKeyDown(Key.F) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (this.oFind.Visibility != Visibility.Visible)
                    this.oFind.Show();
                else
                    this.oFind.Activate();
                if (this.oFind.GridParent != null && this.oFind.GridParent.ActiveCell != null)
                {
                    this.oFind._txtFind.Text = System.Convert.ToString(this.oFind.GridParent.ActiveCell.Value);
                    this.oFind._txtFind.SelectAll();
                }

            }
        }

        private void Form_Closing(object sender, CancelEventArgs e)
        {
            // IsClosing is set before Close so oFind_Closing lets this close through instead of
            // cancelling it.
            this.oFind.IsClosing = true;
            oFind.Close();
        }

        /// <summary>
        /// Outside form shutdown, the close is cancelled and the window is only collapsed, keeping
        /// the same instance for the next Ctrl+F.
        /// </summary>
        private void oFind_Closing(object sender, CancelEventArgs e)
        {
            if (!this.oFind.IsClosing)
            {
                e.Cancel = true;
                oFind.Visibility = Visibility.Collapsed;
            }
        }

        private void GrdBrowse_GotFocus(object sender, RoutedEventArgs e)
        {
            // The find window searches whichever grid last received focus.
            this.oFind.GridParent = this.GrdBrowse;
        }

        private void GrdBrowseCt_GotFocus(object sender, RoutedEventArgs e)
        {
        }

    }
}

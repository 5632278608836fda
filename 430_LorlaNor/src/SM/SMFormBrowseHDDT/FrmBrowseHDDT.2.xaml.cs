/*
 * Connects a browse window's grid to its toolbar and to a find window that lasts as long as the
 * form. The toolbar's record count is bound one-way to the grid's Records.Count. Ctrl+F shows the
 * find window, or brings it forward, and fills its text from the active cell. Closing the find
 * window only hides it unless the form has set IsClosing first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using JalroTra;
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
        public FrmFind oFind;

        public FrmBrowseHDDT()
        {
            InitializeComponent();
            oBrowse = this.GrdBrowse;         
            Binding Bind = new Binding("Records.Count");
            Bind.Source = oBrowse;
            Bind.Mode = BindingMode.OneWay;
            this.ToolBar.SetBinding(ToolBarHDDT.NumberRecordProperty, Bind);

            // The find window is created once and reused, starting with GrdBrowse as its target.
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
            // Guards the empty grid, since Records[0] would fail with no rows.
            if (this.GrdBrowse.Records.Count > 0)
            { 
                this.GrdBrowse.Records.DataPresenter.ActiveRecord =
                               this.GrdBrowse.Records[0] as DataRecord;
                this.GrdBrowse.Focus();
            }
            // Removed again in Form_Unloaded so the handler does not stay attached to the find
            // window.
            this.oFind.Closing += oFind_Closing;
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            this.oFind.Closing -= oFind_Closing;
        }
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (this.oFind.Visibility != System.Windows.Visibility.Visible)
                {
                    this.oFind.Show();
                }
                else
                {
                    this.oFind.Activate();
                }
                // The search text is filled only when a cell is active, otherwise the previous
                // text stays.
                if (this.oFind.GridParent != null && this.oFind.GridParent.ActiveCell != null)
                {
                    this.oFind._txtFind.Text = System.Convert.ToString(this.oFind.GridParent.ActiveCell.Value);
                    this.oFind._txtFind.SelectAll();
                }
            }
            
        }

        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Must be set before Close, otherwise oFind_Closing cancels the close and only hides
            // the window.
            this.oFind.IsClosing = true;
            this.oFind.Close();
        }
        private void oFind_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!this.oFind.IsClosing)
            {
                e.Cancel = true;
                this.oFind.Visibility = Visibility.Hidden;
            }
        }
        private void GrdBrowse_GotFocus(object sender, RoutedEventArgs e)
        {
            // Search targets whichever grid last had focus.
            this.oFind.GridParent = this.GrdBrowse;
        }

        private void GrdBrowseCt_GotFocus(object sender, RoutedEventArgs e)
        {

        }
    }
}

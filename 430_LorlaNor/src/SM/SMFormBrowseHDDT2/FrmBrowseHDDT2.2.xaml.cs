/*
 * Connects a two-grid browse window to one shared find dialog. The constructor binds the toolbar's
 * record count to the main grid and creates the dialog. Ctrl+F opens the dialog and fills its
 * search box from the active cell of whichever grid last had focus. Closing the dialog alone only
 * hides it; when the window closes, it sets IsClosing first so the dialog really closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Britevex;
using JalroTra;


namespace LorlaNor.SM.SMFormBrowseHDDT2
{
    /// <summary>
    /// Interaction logic for FrmBrowseHDDT2.xaml
    /// </summary>
    public partial class FrmBrowseHDDT2
    {

        #region Public  Declaration
        public BasicGridView oBrowse, oBrowseCt;

        public FrmFind oFind;


        #endregion

        #region Contructor
        public FrmBrowseHDDT2()
        {
            InitializeComponent();
            oBrowse = GrdBrowse;
            oBrowseCt = GrdBrowseCt;

            // The OneWay binding keeps the toolbar count in step as the grid's Records change, and
            // the toolbar never writes back.
            Binding oBinding = new Binding("Records.Count");
            oBinding.Source = oBrowse;
            oBinding.Mode = BindingMode.OneWay;
            ToolBar.SetBinding(ToolBarHDDT.NumberRecordProperty, oBinding);

            oFind = new FrmFind(GrdBrowse);

        }


        #endregion
        public ToolBarHDDT ToolBar { get { return tbHDDT; } }

        #region Event Media

        #region Form Event

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (GrdBrowse.Records.Count > 0)
            {
                // Makes the first record active so the keyboard has a starting row; on an empty
                // grid this is skipped, since Records[0] would fail.
                GrdBrowse.Records.DataPresenter.ActiveRecord = GrdBrowse.Records[0] as Infragistics.Windows.DataPresenter.DataRecord;
                GrdBrowse.Focus();
            }

            // Paired with the removal in Form_Unloaded.
            oFind.Closing += oFind_Closing;
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {

            oFind.Closing -= oFind_Closing;
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Needs exactly Control as the modifier, so Ctrl+Shift+F does not open the dialog.
            if (Keyboard.IsKeyDown(Key.F) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (oFind.Visibility != Visibility.Visible)
                {
                    oFind.Show();
                }
                else
                {
                    oFind.Activate();
                }

                if (oFind.GridParent != null && oFind.GridParent.ActiveCell != null)
                {
                    oFind._txtFind.Text = Convert.ToString(oFind.GridParent.ActiveCell.Value);
                    oFind._txtFind.SelectAll();
                }
            }
        }

        #endregion

        #region Form Form

        private void Form_Closing(object sender, CancelEventArgs e)
        {
            oFind.IsClosing = true;
            oFind.Close();
        }

        private void oFind_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling and collapsing keeps the one dialog instance for reuse.
            if (!oFind.IsClosing)
            {
                e.Cancel = true;
                oFind.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        private void GrdBrowse_GotFocus(object sender, RoutedEventArgs e)
        {
            oFind.GridParent = GrdBrowse;
        }

        private void GrdBrowseCt_GotFocus(object sender, RoutedEventArgs e)
        {
            oFind.GridParent = GrdBrowseCt;
        }
        #endregion
    }
}

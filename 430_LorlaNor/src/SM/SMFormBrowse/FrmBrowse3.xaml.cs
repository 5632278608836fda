using System;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using JalroTra;

namespace LorlaNor.SM.SMFormBrowse
{
    /// <summary>
    /// The window of FormBrowse3: a browse grid under a catalogue toolbar (ListToolBar), whose
    /// new/edit/delete/copy buttons raise the Cm_* events the module handles. Ctrl+F opens the
    /// find window on the grid, as in FrmBrowse.
    /// </summary>
    public partial class FrmBrowse3
    {
        public XamDataGrid oBrowse;
        public FrmFind oFind;

        public FrmBrowse3()
        {
            InitializeComponent();
            oBrowse = GrdBrowse;
            oFind = new FrmFind(GrdBrowse);
            oFind.Closing += oFind_Closing;
        }

        public ListToolBar ToolBar
        {
            get { return this.listToolBar; }
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (oFind.Visibility != Visibility.Visible)
                    oFind.Show();
                else
                    oFind.Activate();
                if (GrdBrowse.ActiveCell != null && GrdBrowse.ActiveCell.Value != null)
                {
                    oFind._txtFind.Text = GrdBrowse.ActiveCell.Value.ToString();
                    oFind._txtFind.SelectAll();
                }
            }
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            oFind.Closing -= oFind_Closing;
            oBrowse = null;
        }

        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Set before Close, or oFind_Closing would only hide the find window.
            oFind.IsClosing = true;
            oFind.Close();
        }

        /// <summary>The user closing the find window only hides it, so it opens again as it was.</summary>
        private void oFind_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!oFind.IsClosing)
            {
                e.Cancel = true;
                oFind.Visibility = Visibility.Hidden;
            }
        }
    }
}

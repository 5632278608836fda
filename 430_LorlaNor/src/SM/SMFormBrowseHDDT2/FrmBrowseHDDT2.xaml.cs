/*
 * Code-behind for a browse window with two grids and a shared find window, plus a toolbar that
 * shows the main grid's record count. The find handling matches the other browse form: Ctrl+F
 * shows or activates the window, which is prefilled from the active cell and targets the last
 * focused grid. The find window is hidden on user close and is only really closed when this form
 * closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using Infragistics.Windows.Editors;

namespace LorlaNor.SM.SMFormBrowseHDDT2
{
    public partial class FrmBrowseHDDT2
    {
        public BasicGridView oBrowse;
        public BasicGridView oBrowseCt;
        public FrmFind oFind;

        public FrmBrowseHDDT2()
        {
            InitializeComponent();

            this.oBrowse = this.GrdBrowse;
            this.oBrowseCt = this.GrdBrowseCt;

            // One-way binding to the grid's Records.Count keeps the toolbar's record number in
            // step as the grid's records change, without code pushing updates.
            ToolBar.SetBinding(ToolBarHDDT.NumberRecordProperty, new Binding("Records.Count") { Mode = BindingMode.OneWay, Source = this.oBrowse });

            // A single find window per form, reused across searches and initially aimed at the
            // main grid.
            this.oFind = new FrmFind(this.GrdBrowse);
        }

        public ToolBarHDDT ToolBar { get { return this.tbHDDT; } }

        #region Methods

        // event element
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The first record becomes active and the grid takes focus only when there is at least
            // one record.
            if (this.GrdBrowse.Records.Count > 0)
            {
                this.GrdBrowse.Records.DataPresenter.ActiveRecord = this.GrdBrowse.Records[0] as DataRecord;
                this.GrdBrowse.Focus();
            }

            // Paired with the removal in Form_Unloaded so repeated load/unload does not stack
            // handlers.
            this.oFind.Closing += new CancelEventHandler(oFind_Closing);
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e) {
            this.oFind.Closing -= new CancelEventHandler(oFind_Closing);
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Opens on Ctrl+F only when Control is the sole modifier.
            if (Keyboard.IsKeyDown(Key.F) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (this.oFind.Visibility != Visibility.Visible) this.oFind.Show();
                else this.oFind.Activate();

                if ((this.oFind.GridParent) != null && (this.oFind.GridParent as DataPresenterBase).ActiveCell != null)
                {
                    this.oFind._txtFind.Text = Convert.ToString((this.oFind.GridParent as DataPresenterBase).ActiveCell.Value);
                    this.oFind._txtFind.SelectAll();
                }
            }
        }

        private void Form_Closing(object sender, CancelEventArgs e)
        {
            // Set before Close so the closing handler does not cancel the close and hide the
            // window.
            this.oFind.IsClosing = true;
            this.oFind.Close();
        }

        private void oFind_Closing(object sender, CancelEventArgs e)
        {
            // Cancels user-initiated closes and hides the window instead, so it can be shown
            // again.
            if (!this.oFind.IsClosing)
            {
                e.Cancel = true;
                this.oFind.Visibility = Visibility.Hidden;
            }
        }

        private void GrdBrowse_GotFocus(object sender, RoutedEventArgs e)
        {
            this.oFind.GridParent = this.GrdBrowse;
        }

        /// <summary>
        /// Switches the find target to the second grid when it gets focus.
        /// </summary>
        private void GrdBrowseCt_GotFocus(object sender, RoutedEventArgs e)
        {
            this.oFind.GridParent = this.GrdBrowseCt;
        }

        #endregion
    }
}

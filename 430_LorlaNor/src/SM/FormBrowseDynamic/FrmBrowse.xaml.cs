/*
 * Hosts an Infragistics data grid for browsing, plus a find window bound to that grid, and exposes
 * both as public fields. The system variable M_LOAD_FRAME_TYPE decides when record filtering is
 * switched on: in the constructor for any value but 1, or after the grid's first Loaded event for
 * 1. Ctrl+F shows or activates the find window and fills it with the active cell's value. Closing
 * the find window only hides it, unless the browse window's own closing sets IsClosing first.
 */
using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace LorlaNor.SM.FormBrowseDynamic
{
    public partial class FrmBrowse : Form
    {
        public Infragistics.Windows.DataPresenter.XamDataGrid oBrowse;
        public FrmFind oFind;
        private int M_LOAD_FRAME_TYPE = 0;

        public FrmBrowse()
        {
            InitializeComponent();

            // A non-numeric value makes Convert.ToInt32 throw, so construction fails.
            M_LOAD_FRAME_TYPE = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE").ToString());

            if (M_LOAD_FRAME_TYPE != 1)
                GrdBrowse.FieldSettings.AllowRecordFiltering = true;

            oBrowse = GrdBrowse;

            oBrowse.Loaded += new RoutedEventHandler(oBrowse_Loaded);

            oFind = new FrmFind(GrdBrowse);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            oFind.Closing += new System.ComponentModel.CancelEventHandler(oFind_Closing);
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            oFind.Closing -= new System.ComponentModel.CancelEventHandler(oFind_Closing);
            oBrowse = null;
            oFind = null;
        }

        public PrintToolBar ToolBar
        {
            get { return printToolBar; }
        }

        private void oBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            if (M_LOAD_FRAME_TYPE == 1)
            {
                // For type 1, filtering is set later, at Render priority, and any exception from
                // it is ignored.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, new Action(() =>
                {
                    try
                    {
                        oBrowse.FieldSettings.AllowRecordFiltering = true;
                    }
                    catch (Exception)
                    {

                    }

                }));
            }

            // Unsubscribing means only the first Loaded event does this work.
            oBrowse.Loaded -= new RoutedEventHandler(oBrowse_Loaded);
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The F key state is read from the keyboard directly, and the modifiers must be
            // exactly Control.
            if (Keyboard.IsKeyDown(Key.F) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (oFind.Visibility != Visibility.Visible)
                    oFind.Show();
                else
                    oFind.Activate();

                if (GrdBrowse.ActiveCell != null)
                {
                    oFind._txtFind.Text = Convert.ToString(GrdBrowse.ActiveCell.Value);
                    oFind._txtFind.SelectAll();
                }
            }
        }

        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The flag must be set before Close so that oFind_Closing lets the close go through.
            oFind.IsClosing = true;
            oFind.Close();
        }

        private void oFind_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!oFind.IsClosing)
            {
                // Cancelling keeps the same find window for later Ctrl+F presses.
                e.Cancel = true;
                oFind.Visibility = Visibility.Collapsed;
            }
        }

    }
}

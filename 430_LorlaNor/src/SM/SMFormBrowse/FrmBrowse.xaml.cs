/*
 * Browse window that holds a XamDataGrid and a reusable find dialog over it. Ctrl+F shows or
 * activates the find dialog and fills its text with the active cell's value. Closing the find
 * dialog only hides it, unless the browse window itself is closing; then IsClosing lets it really
 * close. On first load, the grid gets record fixing and filtering depending on a system variable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using Window = System.Windows.Window;

namespace LorlaNor.SM.SMFormBrowse
{
    public partial class FrmBrowse
    {
        public Infragistics.Windows.DataPresenter.XamDataGrid oBrowse;
        public FrmFind oFind;

        public FrmBrowse()
        {
            InitializeComponent();
            oBrowse = GrdBrowse;
            oBrowse.Loaded += oBrowse_Loaded;
            oFind = new FrmFind(GrdBrowse);
        }
        private void oBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            // The system variable must hold an integer string; only the value 1 turns on top
            // record fixing and record filtering.
            int ifrTyp = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE").ToString());

            if (ifrTyp == 1)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    (Action)(() =>
                    {
                        try
                        {
                            oBrowse.FieldLayoutSettings.AllowRecordFixing = Infragistics.Windows.DataPresenter.AllowRecordFixing.Top;
                            oBrowse.FieldSettings.AllowRecordFiltering = true;

                        }
                        catch (Exception)
                        {
                        }
                    }));
            }

            this.oFind.Closing += oFind_Closing;
            // Detaching itself makes this handler run once, so the find dialog's closing handler
            // is attached only once even if the grid loads again.
            oBrowse.Loaded -= oBrowse_Loaded;
        }

        public PrintToolBar ToolBar
        {
            get { return this.printToolBar; }
        }
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the physical state of the F key instead of e.Key, so it reacts while F is
            // held with only Control pressed.
            if (Keyboard.IsKeyDown(Key.F) &&
                    (Keyboard.Modifiers == ModifierKeys.Control))
            {
                if (oFind.Visibility != System.Windows.Visibility.Visible)
                    oFind.Show();
                else
                    oFind.Activate();

                if (GrdBrowse.ActiveCell != null)
                {
                    // An active cell whose Value is null seeds an empty string.
                    oFind._txtFind.Text = Convert.ToString(GrdBrowse.ActiveCell.Value);
                    oFind._txtFind.SelectAll();
                }

            }
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            this.oFind.Closing -= oFind_Closing;
            oBrowse = null;
            oFind = null;
        }

        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Setting IsClosing first keeps oFind_Closing from cancelling this close.
            oFind.IsClosing = true;
            oFind.Close();
        }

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

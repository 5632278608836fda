/*
 * Shows a browse window with two grids and a single find dialog that works on whichever grid last
 * had focus. Ctrl+F shows the dialog or brings it to the front, and fills it with the active
 * cell's value. Closing the dialog by itself only hides it, so the same instance is reused. It is
 * really closed only after Form_Closing sets its IsClosing flag. When the system variable
 * M_LOAD_FRAME_TYPE is 1, the main grid's record fixing and filtering are switched on at grid load
 * and switched off in Window_Loaded.
 */
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;
using System;
using System.Data;
using System.ComponentModel;
using JalroTra;

namespace LorlaNor.SM.SMFormBrowse2
{
    public partial class FrmBrowse2 : JalroTra.Form
    {
        public BasicGridView oBrowse;
        public BasicGridView oBrowseCt;
        /// <summary>
        /// Created once in the constructor and bound to GrdBrowse at first, then retargeted by the
        /// GotFocus handlers.
        /// </summary>
        public FrmFind oFind;

        public FrmBrowse2()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            oBrowse = GrdBrowse;
            oBrowseCt = GrdBrowseCt;
            // The handler removes itself at the end, so its settings are applied only on the
            // grid's first Loaded.
            oBrowse.Loaded += oBrowse_Loaded;
            oFind = new FrmFind(GrdBrowse);
        }

        private void oBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            // Convert.ToInt32 throws FormatException if the stored value is not an integer string.
            int m_LOAD_FRAME_TYPE =
                Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE").ToString());
            if (m_LOAD_FRAME_TYPE == 1)
            {
                // Queued at Background priority, so it runs only after the dispatcher has finished
                // higher-priority work such as layout and loaded handling.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        try
                        {
                            if (oBrowse != null)
                            {
                                oBrowse.FieldLayoutSettings.AllowRecordFixing = AllowRecordFixing.Top;
                                oBrowse.FieldSettings.AllowRecordFiltering = true;
                            }
                        }
                        catch (Exception) { }
                    }));
            }
            oBrowse.Loaded -= oBrowse_Loaded;
        }

        public PrintToolBar ToolBar { get { return reportToolBar; } }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EscToClose = true;
            if (GrdBrowse.Records.Count > 0)
            {
                // Makes row 0 the active record so keyboard work starts at the top; skipped when
                // the grid is empty.
                GrdBrowse.Records.DataPresenter.ActiveRecord = GrdBrowse.Records[0] as DataRecord;
                GrdBrowse.Focus();
            }
            // Removed again in Form_Unloaded.
            oFind.Closing += oFind_Closing;

            int m_LOAD_FRAME_TYPE =
                Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE").ToString());

            if (m_LOAD_FRAME_TYPE == 1)
            {
                oBrowse.FieldLayoutSettings.AllowRecordFixing = AllowRecordFixing.No;
                oBrowse.FieldSettings.AllowRecordFiltering = false;
            }
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            oFind.Closing -= oFind_Closing;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }

        public void RefreshData()
        {
            try
            {
                // Setting the same DataView back through null makes the grid rebind and redraw its
                // rows. A source that is not a DataView throws on the cast, and the error is
                // logged.
                var view = (DataView)GrdBrowse.DataSource;
                GrdBrowse.DataSource = null;
                GrdBrowse.DataSource = view;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+F does not open the dialog.
            if (Keyboard.IsKeyDown(Key.F) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                if (oFind.Visibility == Visibility.Visible)
                {
                    oFind.Activate();
                }
                else
                {
                    oFind.Show();
                }
                if ((oFind.GridParent != null) && (oFind.GridParent.ActiveCell != null))
                {
                    // Convert.ToString turns a null cell value into an empty string.
                    oFind._txtFind.Text = Convert.ToString(oFind.GridParent.ActiveCell.Value);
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
                // Cancels a close started by the user and hides the dialog instead, keeping the
                // instance for the next Ctrl+F.
                e.Cancel = true;
                oFind.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        private void GrdBrowse_GotFocus(object sender, RoutedEventArgs e)
        {
            oFind.GridParent = GrdBrowse;
        }

        private void GrdBrowseCt_GotFocus(object sender, RoutedEventArgs e)
        {
            oFind.GridParent = GrdBrowseCt;
        }
    }
}

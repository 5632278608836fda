/*
 * Code-behind for a browse window with two grids (GrdBrowse and GrdBrowseCt) and a shared find
 * window. The find window follows whichever grid last got focus, opens on Ctrl+F prefilled with
 * the active cell's value, and is only hidden when the user closes it. It is truly closed when
 * this window closes. When the system variable M_LOAD_FRAME_TYPE is 1, the main grid's record
 * fixing and filtering are switched on in a deferred callback and off in Window_Loaded.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.ComponentModel;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using SmErrorLib;
using Infragistics.Windows.Editors;

namespace LorlaNor.SM.SMFormBrowse2
{
    public partial class FrmBrowse2
    {
        /// <summary>
        /// Public aliases of the XAML grids, assigned once in the constructor after
        /// InitializeComponent has created them.
        /// </summary>
        public BasicGridView oBrowse;
        public BasicGridView oBrowseCt;
        public FrmFind oFind;

        public FrmBrowse2()
        {
            InitializeComponent();

            this.oBrowse = this.GrdBrowse;
            this.oBrowseCt = this.GrdBrowseCt;

            this.oBrowse.Loaded += new RoutedEventHandler(oBrowse_Loaded);

            // One find window is created per form and reused; it starts out targeting the main
            // grid.
            this.oFind = new FrmFind(this.GrdBrowse);
        }

        /// <summary>
        /// Runs once: the handler unsubscribes itself at the end, so later Loaded events, such as
        /// after re-parenting, skip it.
        /// </summary>
        void oBrowse_Loaded(object sender, RoutedEventArgs e)
        {
            Int32 frame;

            frame = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE").ToString());
            if (frame == 1)
            {
                // Queued at Background priority, so it runs after higher-priority dispatcher work
                // rather than inside the Loaded event; any exception thrown there is silently
                // discarded.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    try
                    {
                        if (this.oBrowse != null)
                        {
                            this.oBrowse.FieldLayoutSettings.AllowRecordFixing = Infragistics.Windows.DataPresenter.AllowRecordFixing.Top;
                            this.oBrowse.FieldSettings.AllowRecordFiltering = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }));
            }

            // Removing a newly created delegate works because delegate equality compares target
            // and method.
            this.oBrowse.Loaded -= new RoutedEventHandler(oBrowse_Loaded);
        }

        public PrintToolBar ToolBar { get { return this.reportToolBar; } }

        #region Methods

        // event element
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            EscToClose = true;

            if (this.GrdBrowse.Records.Count > 0)
            {
                // With no records the grid is left as is and does not take focus.
                this.GrdBrowse.Records.DataPresenter.ActiveRecord = this.GrdBrowse.Records[0] as DataRecord;
                this.GrdBrowse.Focus();
            }

            // Subscribed here and removed in Form_Unloaded, so each load/unload pair adds and
            // removes exactly one handler.
            this.oFind.Closing += new CancelEventHandler(oFind_Closing);

            Int32 frame;
            frame = Convert.ToInt32(StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE").ToString());
            if (frame == 1)
            {
                // Opposite of the settings applied by the deferred callback in oBrowse_Loaded for
                // the same system variable value.
                this.oBrowse.FieldLayoutSettings.AllowRecordFixing = Infragistics.Windows.DataPresenter.AllowRecordFixing.No;
                this.oBrowse.FieldSettings.AllowRecordFiltering = false;
            }
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            this.oFind.Closing -= new CancelEventHandler(oFind_Closing);
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }

        public void RefreshData()
        {
            try
            {
                // Setting the source to null and back to the same DataView makes the grid rebind.
                // A source that is not a DataView throws on the cast, and the exception is logged
                // instead of propagating.
                DataView dataView = (DataView)this.GrdBrowse.DataSource;
                this.GrdBrowse.DataSource = null;
                this.GrdBrowse.DataSource = dataView;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);                
            }
        }

        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+F does not open the find window.
            if (Keyboard.IsKeyDown(Key.F) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (this.oFind.Visibility != Visibility.Visible) this.oFind.Show();
                else this.oFind.Activate();

                // Prefills the search box only when the target grid has an active cell; the value
                // is converted with Convert.ToString, so a null cell value becomes an empty
                // string.
                if ((this.oFind.GridParent) != null && (this.oFind.GridParent as DataPresenterBase).ActiveCell != null)
                {
                    this.oFind._txtFind.Text = Convert.ToString((this.oFind.GridParent as DataPresenterBase).ActiveCell.Value);
                    this.oFind._txtFind.SelectAll();
                }
            }
        }

        private void Form_Closing(object sender, CancelEventArgs e)
        {
            // IsClosing must be set before Close so oFind_Closing lets the find window actually
            // close instead of hiding it.
            this.oFind.IsClosing = true;
            this.oFind.Close();
        }

        private void oFind_Closing(object sender, CancelEventArgs e)
        {
            // Any close not started by Form_Closing is turned into a hide, keeping the window and
            // its search text for the next Ctrl+F.
            if (!this.oFind.IsClosing)
            {
                e.Cancel = true;
                this.oFind.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Whichever grid last received focus becomes the find target.
        /// </summary>
        private void GrdBrowse_GotFocus(object sender, RoutedEventArgs e)
        {
            this.oFind.GridParent = this.GrdBrowse;
        }

        private void GrdBrowseCt_GotFocus(object sender, RoutedEventArgs e)
        {
            this.oFind.GridParent = this.GrdBrowseCt;
        }

        #endregion
    }
}

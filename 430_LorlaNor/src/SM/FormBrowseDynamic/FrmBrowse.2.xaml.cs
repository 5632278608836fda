/*
 * Shows a data grid for browsing, with a companion find dialog. The system variable
 * M_LOAD_FRAME_TYPE decides when record filtering is turned on: at construction, or after the grid
 * has loaded. Ctrl+F opens the find dialog and fills it with the active cell's value. Closing the
 * dialog only hides it, unless the form itself is closing and has set IsClosing first.
 */
using System;
using JalroTra;


namespace LorlaNor.SM.FormBrowseDynamic
{
    /// <summary>
    /// Interaction logic for FrmBrowse.xaml
    /// </summary>
    public partial class FrmBrowse : Form
    {

        public Infragistics.Windows.DataPresenter.XamDataGrid oBrowse;
        public JalroTra.FrmFind oFind;
        int M_LOAD_FRAME_TYPE = 0;
        
        public FrmBrowse()
        {
            InitializeComponent();
            // A value that is not numeric makes Convert.ToInt32 throw a FormatException.
            M_LOAD_FRAME_TYPE = System.Convert.ToInt32((StartupBase.SysObj.GetSysVar("M_LOAD_FRAME_TYPE")).ToString());
            if (M_LOAD_FRAME_TYPE != 1)
            {
                this.GrdBrowse.FieldSettings.AllowRecordFiltering = true;
            }
            oBrowse = this.GrdBrowse;
            this.oBrowse.Loaded += new System.Windows.RoutedEventHandler(oBrowse_Loaded);
            oFind = new FrmFind(this.GrdBrowse);
        }

       
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            oFind.Closing += new System.ComponentModel.CancelEventHandler(oFind_Closing);
        }

        private void Form_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Detaching the handler and clearing both fields drops this form's references to the
            // grid and the dialog.
            oFind.Closing -= new System.ComponentModel.CancelEventHandler(oFind_Closing);
            this.oBrowse = null;
            this.oFind = null;
        }

        public PrintToolBar ToolBar
        {
            get { return this.printToolBar; }
        }

        private void oBrowse_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (M_LOAD_FRAME_TYPE == 1)
            {
                // When the type is 1, filtering is switched on after the grid loads, queued at
                // Background priority; any exception from that step is swallowed.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() =>
                {
                    try
                    {
                        ((Infragistics.Windows.DataPresenter.DataPresenterBase)this.oBrowse).FieldSettings.AllowRecordFiltering = true;
                    }
                    catch (Exception)
                    {

                    }
                }));
            }
            // The handler removes itself, so this step runs only once per form.
            this.oBrowse.Loaded -= new System.Windows.RoutedEventHandler(oBrowse_Loaded);
        }

        private void Form_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F) &&
                System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                // A dialog hidden by oFind_Closing is shown again; a visible one is brought to the
                // front.
                if (this.oFind.Visibility != System.Windows.Visibility.Visible)
                    this.oFind.Show();
                else
                    this.oFind.Activate();

                if (this.GrdBrowse.ActiveCell != null)
                {
                    this.oFind._txtFind.Text = System.Convert.ToString(this.GrdBrowse.ActiveCell.Value);
                    this.oFind._txtFind.SelectAll();
                }
            }
        }

        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // IsClosing must be set before Close, or oFind_Closing would cancel the close and just
            // hide the dialog.
            oFind.IsClosing = true;
            oFind.Close();
        }

        private void oFind_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (oFind.IsClosing == false)
            {
                // Cancelling keeps the same dialog instance for reuse on the next Ctrl+F.
                e.Cancel = true;
                oFind.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

    }
}

/*
 * Browse window around a XamDataGrid, with a toolbar that shows the record count and a find window
 * for searching the grid. The find window is hidden rather than closed while the browse is open.
 * Only closing the browse sets IsClosing so that it really closes.
 */
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LordeVik;

namespace LorlaNor.SM.SMFormBrowse1
{
    /// <summary>
    /// Interaction logic for FrmBrowse1.xaml
    /// </summary>
    public partial class FrmBrowse1 
    {
        public JalroTra.FrmFind oFind;
       
        public Infragistics.Windows.DataPresenter.XamDataGrid oBrowse;
        public FrmBrowse1()
        {
            InitializeComponent();
            oBrowse = GrdBrowse;
            // One-way binding keeps the toolbar's record count in step with the grid's records.
            ToolBar.SetBinding(ListToolBar.NumberRecordProperty, new System.Windows.Data.Binding("Records.Count") { Source = GrdBrowse, Mode = System.Windows.Data.BindingMode.OneWay });
            // A single find window is created per browse and reused on every Ctrl+F.
            oFind = new JalroTra.FrmFind(GrdBrowse);
        }

        public ListToolBar ToolBar
        {
           get { return ListToolBar; } 
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Paired with the removal in Form_Unloaded so the handler is only attached while the
            // form is loaded.
            oFind.Closing += oFind_Closing; 
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            oFind.Closing -= oFind_Closing;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            RefreshData();
        }
        /// <summary>
        /// Assigning null and then the same DataView forces the grid to rebind; a DataSource that
        /// is not a DataView makes the cast throw.
        /// </summary>
        public void RefreshData()
        {
            DataView d = (DataView)GrdBrowse.DataSource;
            GrdBrowse.DataSource = null;
            GrdBrowse.DataSource = d;
        }
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+F shows the find window or brings it forward, and fills the search box with the
            // active cell's value.
            if (Keyboard.IsKeyDown(Key.F) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (oFind.Visibility != Visibility.Visible) oFind.Show(); else oFind.Activate();
                if (GrdBrowse.ActiveCell != null)
                {

                    oFind._txtFind.Text = System.Convert.ToString(GrdBrowse.ActiveCell.Value);
                    oFind._txtFind.SelectAll();
                }
            }
        }
        private void Form_Closing(object sender, CancelEventArgs e)
        {
            // IsClosing must be set before Close, otherwise oFind_Closing would cancel the close
            // and only hide the window.
            oFind.IsClosing = true;
            oFind.Close();
        }

        void oFind_Closing(object sender, CancelEventArgs e)
        {
            if (!oFind.IsClosing)
            {
                e.Cancel = true;
                oFind.Visibility = Visibility.Collapsed;
            }
        }
    }
}

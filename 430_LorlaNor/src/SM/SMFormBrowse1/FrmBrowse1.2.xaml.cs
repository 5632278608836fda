/*
 * A browse form shows its data in a grid with a list toolbar whose record count is bound to the
 * grid. It owns a single search window that is created once and reused: Ctrl+F shows or activates
 * it and fills it with the active cell's value. Closing the search window only hides it, unless
 * the form itself is closing and has set IsClosing first.
 */
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;


using System.ComponentModel;
using System.Data;
using LordeVik;
using Infragistics.Windows.DataPresenter.Events;




using JalroTra;
using System.Windows.Data;

namespace LorlaNor.SM.SMFormBrowse1
{
    public partial class FrmBrowse1 : Form
    {
        public XamDataGrid oBrowse = null;
        public FrmFind oFind = null;

        public FrmBrowse1()
        {
            InitializeComponent();
            oBrowse = GrdBrowse;
            // A one-way binding to the grid's Records.Count keeps the toolbar's NumberRecord in
            // step as records change.
            Binding sBinding = new Binding("Records.Count");
            sBinding.Source = GrdBrowse;
            sBinding.Mode = BindingMode.OneWay;

            this.ToolBar.SetBinding(ListToolBar.NumberRecordProperty, sBinding);

            this.oFind = new FrmFind(this.GrdBrowse);
        }

        public ListToolBar ToolBar
        {
            get { return this.ListToolBar; }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A handler on the search window's Closing turns the user's close into a hide, as
            // handled below.
            oFind.Closing += new System.ComponentModel.CancelEventHandler(oFind_Closing);
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing a new delegate instance works because delegates compare equal by target and
            // method.
            oFind.Closing -= new System.ComponentModel.CancelEventHandler(oFind_Closing);

        }


        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshData();
        }

        public void RefreshData()
        {
            // Clearing DataSource and setting the same view back makes the grid rebind. The cast
            // requires the source to be a DataView.
            DataView dataView = (DataView)this.GrdBrowse.DataSource;
            this.GrdBrowse.DataSource = null;
            this.GrdBrowse.DataSource = dataView;
        }


        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The key state is read from Keyboard rather than from e, so Ctrl+F is detected while
            // the form has focus.
            if (Keyboard.IsKeyDown(Key.F) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (this.oFind.Visibility != Visibility.Visible)
                {
                    this.oFind.Show();
                }
                else
                {
                    this.oFind.Activate();
                }

                if (this.GrdBrowse.ActiveCell != null)
                {
                    this.oFind._txtFind.Text = System.Convert.ToString(this.GrdBrowse.ActiveCell.Value);
                    this.oFind._txtFind.SelectAll();
                }
            }
        }

        private void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // IsClosing is set first so that oFind_Closing lets this close go through.
            this.oFind.IsClosing = true;
            this.oFind.Close();

        }

        private void oFind_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unless the form is closing, the close is cancelled and the window is only hidden, so
            // the same instance can be shown again.
            if (this.oFind.IsClosing == false)
            {
                e.Cancel = true;
                this.oFind.Visibility = Visibility.Hidden;
            }

        } 
    }
}

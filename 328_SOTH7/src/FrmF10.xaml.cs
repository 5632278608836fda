/*
 * Dialog holding the F11 grouping, sort and amount-range options in a one-row DataTable that its
 * controls are bound to through DataContext. The caller passes in its last chosen options and the
 * dialog edits a copy of them. When the overridden ShowDialog returns true, the caller reads the
 * edited row back through DataOption.
 */
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.Data;
using SmReport;

namespace SOTH7
{
    /// <summary>
    /// Interaction logic for FrmF10.xaml
    /// </summary>

    public partial class SOTH7F10 : FormFilter
    {
        public DataTable dtOption = null;

        public DataTable DataOption
        {
            get
            {
                if (dtOption != null)
                    return dtOption;
                else
                {
                    // Built only when no table was passed in, and it gives the defaults: no
                    // grouping ("0") and sortby "1". The row supplies 12 values for 14 columns, so
                    // tien1 and tien2 start as DBNull, which the caller's amount filter reads as
                    // no bound.
                    dtOption = new DataTable("F10");
                    dtOption.Columns.Add("group1", typeof(string));  //1
                    dtOption.Columns.Add("group2", typeof(string));
                    dtOption.Columns.Add("group3", typeof(string));
                    dtOption.Columns.Add("sortby", typeof(string));
                    dtOption.Columns.Add("ps_no1", typeof(double));  //5
                    dtOption.Columns.Add("ps_no2", typeof(double));
                    dtOption.Columns.Add("ps_co1", typeof(double));
                    dtOption.Columns.Add("ps_co2", typeof(double));
                    dtOption.Columns.Add("no_ck1", typeof(double));  //9
                    dtOption.Columns.Add("no_ck2", typeof(double));
                    dtOption.Columns.Add("co_ck1", typeof(double));
                    dtOption.Columns.Add("co_ck2", typeof(double));
                    dtOption.Columns.Add("tien1", typeof(decimal));  //13
                    dtOption.Columns.Add("tien2", typeof(decimal));
                    dtOption.Rows.Add(new object[] { "0", "0", "0", "1", 0, 0, 0, 0, 0, 0, 0, 0 });
                    return dtOption;
                }
            }
            set
            {
                dtOption = value;
            }
        }

        bool isOK = false;

        /// <summary>
        /// Because the caller's table is copied, edits reach the caller only through DataOption,
        /// and the caller's own table stays as it was if the dialog is cancelled.
        /// </summary>
        public SOTH7F10(DataTable GroupSelectedTable)
        {
            if (GroupSelectedTable != null) dtOption = GroupSelectedTable.Copy();
            InitializeComponent();
            // The options table, default or copied, becomes the binding source for the dialog's
            // controls.
            this.DataContext = DataOption;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOK = true;
            this.Close();
        }

        /// <summary>
        /// Hides the base ShowDialog. isOK becomes true only in the OK handler, so closing the
        /// dialog any other way returns false. A call made through a base-class reference runs the
        /// base method instead.
        /// </summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return isOK;
        }

        private void ConfirmGridView_Loaded(object sender, RoutedEventArgs e)
        {
            txtGrp1.Focus();
        }

        private void FormFilter_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            NumericTextBox txt = sender as NumericTextBox;
            // Selecting the whole text on focus lets a newly typed number replace the old one.
            txt.SelectAll();
        }
    }
}

using System.Data;
using System.Windows;
using SmReport;

namespace INSOTH1
{
    /// <summary>
    /// Grouping dialog of the browse (F11): three item-group levels and the sort order, kept in
    /// one row of DataOption (group1, group2, group3, sortby, then the eight amount columns of the
    /// twelve-value row StartUp writes back, as 161_INTH1X's INTH1XF10).
    /// </summary>
    public partial class INSOTH1F10 : FormFilter
    {
        public DataTable dtOption = null;

        public DataTable DataOption
        {
            get
            {
                if (dtOption == null)
                {
                    dtOption = new DataTable("F10");
                    dtOption.Columns.Add("group1", typeof(string));
                    dtOption.Columns.Add("group2", typeof(string));
                    dtOption.Columns.Add("group3", typeof(string));
                    dtOption.Columns.Add("sortby", typeof(string));
                    dtOption.Columns.Add("ps_no1", typeof(double));
                    dtOption.Columns.Add("ps_no2", typeof(double));
                    dtOption.Columns.Add("ps_co1", typeof(double));
                    dtOption.Columns.Add("ps_co2", typeof(double));
                    dtOption.Columns.Add("no_ck1", typeof(double));
                    dtOption.Columns.Add("no_ck2", typeof(double));
                    dtOption.Columns.Add("co_ck1", typeof(double));
                    dtOption.Columns.Add("co_ck2", typeof(double));
                    // The same twelve values StartUp writes back when it resets the choice.
                    dtOption.Rows.Add(new object[] { "0", "0", "0", "1", 0, 0, 0, 0, 0, 0, 0, 0 });
                }
                return dtOption;
            }
            set
            {
                dtOption = value;
            }
        }

        bool isOK = false;

        public INSOTH1F10(DataTable GroupSelectedTable)
        {
            // A copy, so a cancelled dialog leaves the caller's selection untouched.
            if (GroupSelectedTable != null) dtOption = GroupSelectedTable.Copy();
            InitializeComponent();
            this.DataContext = DataOption;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOK = true;
            this.Close();
        }

        /// <summary>
        /// True only when OK was pressed.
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
    }
}

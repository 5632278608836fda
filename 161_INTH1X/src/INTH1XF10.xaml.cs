using System.Data;
using System.Windows;
using SmReport4;

namespace INTH1X
{
    /// <summary>
    /// Group and sort options (F9 in the browse): up to three item-group levels and the order.
    /// It edits a copy of the earlier choice, or a new option table of the family's F10 shape
    /// (as SOTH7's) when there is none; StartUp reads DataOption after OK.
    /// </summary>
    public partial class INTH1XF10 : FormFilter
    {
        private DataTable dtOption = null;

        public DataTable DataOption
        {
            get
            {
                if (dtOption != null)
                    return dtOption;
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
                return dtOption;
            }
        }

        public INTH1XF10(DataTable groupSelected)
        {
            if (groupSelected != null) dtOption = groupSelected.Copy();
            InitializeComponent();
            this.DataContext = DataOption;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ConfirmGridView_Loaded(object sender, RoutedEventArgs e)
        {
            txtGrp1.Focus();
        }
    }
}

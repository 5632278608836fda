using System.Data;
using System.Windows;
using SmReport;

namespace COPHITH1
{
    /// <summary>
    /// F11 of the report: up to three expense group levels (loai_nh of dmnhphi, 0 for none) and
    /// the sort order. DataOption holds one row with group1, group2, group3 and sortby.
    /// </summary>
    public partial class COPHITH1F10 : FormFilter
    {
        private DataTable dtOption = null;
        private bool isOK = false;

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
                    dtOption.Rows.Add(new object[] { "0", "0", "0", "1" });
                }
                return dtOption;
            }
        }

        /// <summary>Starts from a copy of the last choice, so a cancelled dialog changes nothing.</summary>
        public COPHITH1F10(DataTable groupSelected)
        {
            if (groupSelected != null) dtOption = groupSelected.Copy();
            InitializeComponent();
            DataContext = DataOption;
            Loaded += delegate { txtGrp1.Focus(); };
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            isOK = true;
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>True only when OK closed the dialog.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return isOK;
        }
    }
}

using System.Data;
using System.Windows;

namespace Soth1F
{
    /// <summary>
    /// F9 of the report: up to three item group levels (loai_nh of dmnhvt, 0 for none) and the
    /// sort order (0 item name, 1 item code). DataOption holds one row; StartUp's refresh resets
    /// it with twelve values, so the table also carries the eight amount bounds of the family's
    /// option table (ps_no1 ... co_ck2), which this report does not use.
    /// </summary>
    public partial class Soth1FF10 : SmReport4.FormFilter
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
                    foreach (string name in new[] { "group1", "group2", "group3", "sortby" })
                        dtOption.Columns.Add(name, typeof(string));
                    foreach (string name in new[] { "ps_no1", "ps_no2", "ps_co1", "ps_co2", "no_ck1", "no_ck2", "co_ck1", "co_ck2" })
                        dtOption.Columns.Add(name, typeof(double));
                    dtOption.Rows.Add(new object[] { "0", "0", "0", "1", 0, 0, 0, 0, 0, 0, 0, 0 });
                }
                return dtOption;
            }
        }

        /// <summary>Starts from a copy of the last choice, so a cancelled dialog changes nothing.</summary>
        public Soth1FF10(DataTable groupSelected)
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

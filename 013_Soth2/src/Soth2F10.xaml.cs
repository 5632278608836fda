using System.Data;
using System.Windows;
using JalroTra;
using SmReport;

namespace Soth2
{
    /// <summary>
    /// Sort and filter options (F11 in the browse): group levels, sort order and quantity and
    /// amount ranges. It edits a copy of the caller's option table, or a new one with the
    /// defaults when the caller has none yet; StartUp reads the table back from DataContext
    /// after OK.
    /// </summary>
    public partial class Soth2F10 : FormFilter
    {
        public Soth2F10(DataTable option)
        {
            InitializeComponent();
            this.DataContext = option != null ? option.Copy() : NewOption();
        }

        /// <summary>
        /// Groups "0" (none), sort "1" (by code) and zero bounds, which StartUp.GetFilter reads as
        /// no bound.
        /// </summary>
        private static DataTable NewOption()
        {
            DataTable dt = new DataTable("F10");
            dt.Columns.Add("group1", typeof(string));
            dt.Columns.Add("group2", typeof(string));
            dt.Columns.Add("group3", typeof(string));
            dt.Columns.Add("sortby", typeof(string));
            dt.Columns.Add("so_luong1", typeof(decimal));
            dt.Columns.Add("so_luong2", typeof(decimal));
            dt.Columns.Add("tien1", typeof(decimal));
            dt.Columns.Add("tien2", typeof(decimal));
            dt.Rows.Add(new object[] { "0", "0", "0", "1", 0m, 0m, 0m, 0m });
            return dt;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ConfirmGridView_Loaded(object sender, RoutedEventArgs e)
        {
            txtGrp1.Focus();
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as NumericTextBox).SelectAll();
        }
    }
}

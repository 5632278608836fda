using System;
using System.Data;
using System.Windows;
using JalroTra;
using SmReport;

namespace Glthuetk1TT119
{
    /// <summary>
    /// Filter window of the VAT return (TT119, written after 404_Glthuetk1TT119TT's): the period range as month/year pairs (the filter
    /// row's ky1, nam1, ky2, nam2), the unit and the search grid. OK checks the periods and hides;
    /// the StartUp then reads the filter row, txtMaDVCS and AdvanceFilter.
    /// </summary>
    public partial class Glthuetk1nALoc : FormFilter
    {
        bool bResult = false;

        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }

        /// <summary>Regenerates the search grid's SQL and returns its first clause.</summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        /// <summary>True only when OK passed the checks.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlthuetk1nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Glthuetk1TT119";
            GridSearch.tableList = "ct00";
            txtKy1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataRow row = (DataContext as DataTable).Rows[0];
            int ky1 = Convert.ToInt32(row["ky1"]), nam1 = Convert.ToInt32(row["nam1"]);
            int ky2 = Convert.ToInt32(row["ky2"]), nam2 = Convert.ToInt32(row["nam2"]);
            // Months run 1 to 12, and the range must not end before it starts.
            if (ky1 < 1 || ky1 > 12)
            {
                ExMessageBox.Show(105, StartupBase.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy1.Focus();
            }
            else if (ky2 < 1 || ky2 > 12)
            {
                ExMessageBox.Show(110, StartupBase.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy2.Focus();
            }
            else if (nam1 * 12 + ky1 > nam2 * 12 + ky2)
            {
                ExMessageBox.Show(115, StartupBase.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy1.Focus();
            }
            else
            {
                bResult = true;
                Hide();
            }
        }
    }
}

using System;
using System.Data;
using System.Windows;
using JalroTra;
using SmReport;

namespace Glthuetk1TT26
{
    /// <summary>
    /// Filter window of the VAT return (TT26), after its TT119 sibling's: the months ky1..ky2 of
    /// the year nam, the supplement number lan_bs (the filter row), the unit and the search grid.
    /// OK checks the periods and hides; the StartUp then reads the filter row, txtMaDVCS and
    /// AdvanceFilter.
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
            GridSearch.filterID = "Glthuetk1TT26";
            GridSearch.tableList = "ct00";
            txtKy1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataRow row = (DataContext as DataTable).Rows[0];
            int ky1 = Convert.ToInt32(row["ky1"]), ky2 = Convert.ToInt32(row["ky2"]);
            int nam = Convert.ToInt32(row["nam"]);
            // Months run 1 to 12 and the range must not end before it starts.
            if (ky1 < 1 || ky1 > 12)
            {
                ExMessageBox.Show(105, StartupBase.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy1.Focus();
            }
            else if (ky2 < 1 || ky2 > 12 || ky1 > ky2)
            {
                ExMessageBox.Show(110, StartupBase.SysObj, "Kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtKy2.Focus();
            }
            else if (nam < 1900 || nam > 2078)
            {
                ExMessageBox.Show(1075, StartupBase.SysObj, "Năm báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus();
            }
            else
            {
                bResult = true;
                Hide();
            }
        }
    }
}

using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace TNCNTK1_TT156
{
    /// <summary>
    /// Filter of the TT156 personal income tax return, after 102_TNCNTK1TT922's: a month or a
    /// quarter, the year, the supplement number, the department, the unit and the report form.
    /// OK keeps the values for StartUp.GenSql; on a later showing (Ctrl+L) it reruns the query.
    /// </summary>
    public partial class Glthuetk1nALoc : FormFilter
    {
        private bool bResult = false;
        public bool isFirstLoad = true;

        public Glthuetk1nALoc()
        {
            InitializeComponent();
        }

        public StartUp XuLy { get; set; }

        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int nThang = Convert.ToInt32(txtThang.Value), nQuy = Convert.ToInt32(txtPeriod.Value);
            if ((nThang == 0 && nQuy == 0) || nThang < 0 || nThang > 12 || nQuy < 0 || nQuy > 4)
            {
                ExMessageBox.Show(31251, BindingSysObj, "Tháng hoặc quý không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtThang.Focus();
                return;
            }
            StartUp.isBaoCaoThang = Convert.ToInt32(txtThang.Value) != 0;
            StartUp.nLanbosung = (int)txtLanBosung.nValue;
            bResult = true;
            if (!isFirstLoad)
            {
                XuLy.GenSql();
                XuLy.oBrowse_CTRL_R(null, null);
            }
            Hide();
        }

        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlthuetk1nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "TNCNTK1_TT156";
            GridSearch.tableList = "ct00";
            txtThang.Focus();
        }

        /// <summary>A month clears the quarter.</summary>
        private void txtThang_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Convert.ToInt32(txtThang.Value) != 0)
                txtPeriod.Value = 0;
        }

        /// <summary>A quarter clears the month.</summary>
        private void txtPeriod_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Convert.ToInt32(txtPeriod.Value) != 0)
                txtThang.Value = 0;
        }
    }
}

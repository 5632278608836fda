using System;
using System.Windows;
using System.Windows.Threading;
using JalroTra;
using SmReport;

namespace Glthuetk2TT119
{
    /// <summary>
    /// Filter of the declaration, after the family's Glthuetk2nALoc (484_Glthuetk2TT80): the year
    /// and the periods (bound to the filter row nam2, ky1, ky2), the dossier code and the
    /// amendment count (into StartUp.nMaHS, nLanbosung), the unit, the currency layout and the
    /// search grid. OK checks the periods and hides; reopened from the browse (isFirstLoad false)
    /// it reruns the query through XuLy.
    /// </summary>
    public partial class Glthuetk2nALoc : FormFilter
    {
        private bool bResult = false;
        public bool isFirstLoad = true;

        public Glthuetk2nALoc()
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

        /// <summary>True only after OK passed the checks.</summary>
        public new bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }

        private void FrmGlthuetk2nALoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Glthuetk2TT119";
            GridSearch.tableList = "ct00";
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => txtYear2.Focus()));
        }

        private bool CheckValid()
        {
            int nam = Convert.ToInt32(txtYear2.Value);
            int ky1 = Convert.ToInt32(txtPeriod1.Value);
            int ky2 = Convert.ToInt32(txtPeriod2.Value);
            if (nam == 0)
            {
                ExMessageBox.Show(3925, "Năm không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear2.Focus();
                return false;
            }
            if (ky1 < 1 || ky1 > 12)
            {
                ExMessageBox.Show(3125, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return false;
            }
            if (ky2 < 1 || ky2 > 12)
            {
                ExMessageBox.Show(3140, "Kỳ từ 1 đến 12!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod2.Focus();
                return false;
            }
            if (ky2 < ky1)
            {
                ExMessageBox.Show(3150, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtPeriod1.Focus();
                return false;
            }
            // The new HTKK versions (those glthuetk2naf4 names with the dossier code) need it filled.
            if ((StartUp.M_VER_HTKK_NEW.Trim().Equals("3") || StartUp.M_VER_HTKK_NEW.Trim().Equals("4")) && string.IsNullOrEmpty(txtMaHS.Text.Trim()))
            {
                ExMessageBox.Show(5699, "Chưa vào Mã hồ sơ khai DAĐT!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaHS.Focus();
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid())
                return;
            StartUp.nLanbosung = Convert.ToInt32(txtLanBosung.Value);
            StartUp.nMaHS = txtMaHS.Text.Trim();
            bResult = true;
            if (!isFirstLoad)
            {
                XuLy.GenSql();
                XuLy.oBrowse_CTRL_R(null, null);
            }
            Hide();
        }

        private void grdConfirm_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

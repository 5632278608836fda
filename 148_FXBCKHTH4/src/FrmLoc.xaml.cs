using System;
using System.Linq;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using SmReport;

namespace FXBCKHTH4
{
    /// <summary>
    /// Filter window of the tools' depreciation summary (công cụ dụng cụ), in the pattern of the
    /// FX family's filters (387_FXBCGIAM): year and period range, groups (StartUp.nhom and g_list, as
    /// 445_Fathtg3's filter sets them), unit, layout and the search grid.
    /// OK checks the year and periods, hides and calls StartUp.CallGridVouchers; Cancel closes.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            DateTime now = DateTime.Now;
            txtnam.Text = now.Year.ToString();
            txtky1.Text = now.Month.ToString();
            txtky2.Text = now.Month.ToString();
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "dmcc"; // the tools catalogue, as the FX family's depreciation filters search it
            // Every group code the window offers; GetTableShow hides the columns of those not chosen.
            StartUp.g_list = (from ExComboBoxDataItem x in txtNhom.Items select x.Value.ToString()).ToArray();
            txtnam.Focus();
        }

        /// <summary>
        /// " 1=1 " plus the unit (prefix, quotes doubled) and the search grid's first clause.
        /// </summary>
        public string GetFilter()
        {
            string filter = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                filter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                filter += " and " + GridSearch.arrStrFilter[0];
            return filter;
        }

        private bool CheckValid()
        {
            int nam, ky1, ky2;
            if (!int.TryParse(txtnam.Text.Trim(), out nam) || nam < 1900 || nam > 2078)
            {
                ExMessageBox.Show(265, StartupBase.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtnam.Focus();
                return false;
            }
            if (!int.TryParse(txtky1.Text.Trim(), out ky1) || ky1 < 1 || ky1 > 12)
            {
                ExMessageBox.Show(260, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtky1.Focus();
                return false;
            }
            if (!int.TryParse(txtky2.Text.Trim(), out ky2) || ky2 < ky1 || ky2 > 12)
            {
                ExMessageBox.Show(260, StartupBase.SysObj, "Kỳ báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtky2.Focus();
                return false;
            }
            if (!txtNhom.Items.Cast<ExComboBoxDataItem>().Any(x => x.IsChecked == true))
            {
                ExMessageBox.Show(1635, StartupBase.SysObj, "Chưa chọn chỉ tiêu!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNhom.Focus();
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!CheckValid()) return;
                // Checked group codes joined with ';', e.g. "1;3".
                StartUp.nhom = string.Join(";", txtNhom.Items.Cast<ExComboBoxDataItem>().Where(x => x.IsChecked == true).Select(x => x.Value.ToString()).ToArray());
                string filter = GetFilter();
                Hide();
                // Layout "1" is the second template, as the StartUp's CTRL_R reads it.
                StartUp.CallGridVouchers(isFirstLoad, txtnam.Text, txtky1.Text, txtky2.Text, filter, !cbMauBaoCao2.Value.ToString().Equals("1"));
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

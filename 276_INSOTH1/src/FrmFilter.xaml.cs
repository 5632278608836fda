using System;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;

// The filter window of INSOTH1, after the one of its sibling INTH4N: no copy of INSOTH1's own is
// in the source. OK puts the criteria in StartUp.Advance and calls StartUp.CallReport.

namespace INSOTH1
{
    public partial class FrmFilter : SmReport.FormFilter
    {
        /// <summary>
        /// True until the browse exists; oBrowse_CTRL_L sets it false, so OK then reloads the
        /// open grid instead of opening a new browse.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();
            base.BindingSysObj = StartupBase.SysObj;
            base.DisplayLanguage = StartupBase.M_LAN;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;

            txtma_kh.SearchInit();
            txtma_vt.SearchInit();
            txtMaKho.SearchInit();
            txtma_kh_LostFocus(null, null);
            txtma_vt_LostFocus(null, null);
            txtMaKho_LostFocus(null, null);

            txtngay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The dialog is only hidden before the report runs, so Ctrl+R can read its dates.
            if (CheckValid())
            {
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                StartUp.Advance = GetStringAdvance();
                this.Hide();
                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value);
            }
        }

        /// <summary>
        /// Starts with "1=1" so every clause can begin with AND; a blank field adds nothing.
        /// Codes match by prefix.
        /// </summary>
        public string GetStringAdvance()
        {
            string res = "1=1";
            res += string.IsNullOrEmpty(txtma_kh.Text.Trim()) ? "" : " AND ma_kh like '" + EscapeSql(txtma_kh.Text.Trim()) + "%'";
            res += string.IsNullOrEmpty(txtma_vt.Text.Trim()) ? "" : " AND ma_vt like '" + EscapeSql(txtma_vt.Text.Trim()) + "%'";
            res += string.IsNullOrEmpty(txtMaKho.Text.Trim()) ? "" : " AND ma_kho like '" + EscapeSql(txtMaKho.Text.Trim()) + "%'";
            res += string.IsNullOrEmpty(txtma_dvcs.Text.Trim()) ? "" : " AND ma_dvcs like '" + EscapeSql(txtma_dvcs.Text.Trim()) + "%'";
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                res += " AND " + GridSearch.arrStrFilter[0];
            return res;
        }

        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>Both dates are required and valid, the first not after the second.</summary>
        private bool CheckValid()
        {
            bool res = true;
            if (res && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "" || !txtngay_ct1.IsValueValid))
            {
                ExMessageBox.Show(2660, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                res = false;
                txtngay_ct1.Focus();
            }
            if (res && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "" || !txtngay_ct2.IsValueValid))
            {
                ExMessageBox.Show(2675, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                res = false;
                txtngay_ct2.Focus();
            }
            if (res && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(2685, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                res = false;
                txtngay_ct1.Focus();
            }
            return res;
        }

        private void txtma_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            tblten_kh.Text = txtma_kh.RowResult == null ? "" : txtma_kh.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtma_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            tblten_vt.Text = txtma_vt.RowResult == null ? "" : txtma_vt.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vt" : "ten_vt2"].ToString();
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : txtMaKho.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kho" : "ten_kho2"].ToString();
        }
    }
}

using System;
using System.Windows;
using DalnoLio;
using SmReport4;

// The filter window of SOTH1_2dvt, after the v4 filter windows of its family (ELDELOR12_2dvt's
// FormLoc): no copy of its own is in the source. OK puts the criteria in StartUp.Advance and calls
// StartUp.CallReport; Cancel closes.

namespace SOTH1_2dvt
{
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// True until the browse exists; oBrowse_CTRL_L sets it false, so OK then reloads the
        /// open grid instead of opening a new browse.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.tableList = StartUp.TableList;
            txtma_kh.SearchInit();
            txtMaKho.SearchInit();
            txtma_vt.SearchInit();
            txtma_kh_LostFocus(null, null);
            txtMaKho_LostFocus(null, null);
            txtma_vt_LostFocus(null, null);
            txtngay_ct1.Focus();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            StartUp.Advance = GetStringAdvance();
            // Hidden rather than closed so that Ctrl+R can read the dates and Ctrl+L show it again.
            this.Hide();
            StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value);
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
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                res += " AND " + GridSearch.arrStrFilter[0];
            return res;
        }

        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>Both dates are required and valid, the first not after the second; codes must resolve.</summary>
        private bool CheckValid()
        {
            bool bOk = true;
            if (bOk && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "" || !txtngay_ct1.IsValueValid))
            {
                ExMessageBox.Show(50, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                txtngay_ct1.Focus();
            }
            if (bOk && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "" || !txtngay_ct2.IsValueValid))
            {
                ExMessageBox.Show(65, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                txtngay_ct2.Focus();
            }
            if (bOk && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(75, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                txtngay_ct1.Focus();
            }
            if (bOk && !txtma_kh.CheckLostFocus())
            {
                ExMessageBox.Show(80, "Mã khách không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                txtma_kh.IsFocus = true;
            }
            if (bOk && !txtma_vt.CheckLostFocus())
            {
                ExMessageBox.Show(85, "Mã vật tư không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                txtma_vt.IsFocus = true;
            }
            return bOk;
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

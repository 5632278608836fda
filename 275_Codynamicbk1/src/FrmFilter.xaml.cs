using System;
using System.Windows;
using JalroTra;
using SmReport;

namespace Codynamicbk1
{
    /// <summary>
    /// Filter of the cost book by grouping, after COdynamicTH1's FrmLoc: the grouping (free field
    /// 1-3, accounting department, department), the period, debit or credit, the unit, the report
    /// form and the lookup tab. OK hands them to StartUp.CallReport; Ctrl+R reads them again.
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtGhi_no_co.Text = "1";
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txtKieuBc.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!IsDate(txtngay_ct1.Value) || !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(10, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                return;
            }
            if (!IsDate(txtngay_ct2.Value) || !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(15, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                return;
            }
            if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(35, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                return;
            }
            int mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());
            Hide();
            StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, GetStringAdvance(), txtGhi_no_co.Text.Trim(), mau_bc, txtKieuBc.Value.ToString());
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private static bool IsDate(object value)
        {
            return value != null && !(value is DBNull) && value.ToString() != "";
        }

        /// <summary>"1=1" plus the unit and the lookup tab's condition.</summary>
        public string GetStringAdvance()
        {
            string advance = "1=1";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                advance += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                advance += " and " + GridSearch.arrStrFilter[0];
            return advance;
        }

        private void txtGhi_no_co_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only 1 (debit) and 2 (credit) are meaningful; anything else goes back to 1.
            string noCo = txtGhi_no_co.Text.Trim();
            if (noCo != "1" && noCo != "2") txtGhi_no_co.Text = "1";
        }
    }
}

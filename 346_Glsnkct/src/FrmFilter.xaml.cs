using System;
using System.Linq;
using System.Windows;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using DsTk = GLSNKBH.DsTk;

namespace Glsnkct
{
    /// <summary>
    /// Filter window of the cash-payment journal, in the manner of the sales and cash-receipt
    /// journals' FrmFilter: the credit (cash) accounts, kept in StartUp.M_TK_CO and chosen with the
    /// account list, the counter-account list of the journal (read only), the dates, the book
    /// opening date and the unit. OK hides the window and calls StartUp.CallReport; Ctrl+L shows it
    /// again with isFirstLoad false.
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        public bool isFirstLoad = true;
        DsTk oDsTk_co = null;

        public FrmFilter()
        {
            InitializeComponent();
            DisplayLanguage = StartupBase.M_LAN;
            BindingSysObj = StartupBase.SysObj;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txttk_co.Text = StartUp.M_TK_CO;
            txttk_du.Text = StartUp.GetTk_du();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            if (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "")
                txtngay_ct1.Value = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_CT1"));
            if (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "")
                txtngay_ct2.Value = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_CT2"));
            txtngay_ms.dValue = StartUp.M_NGAY_MS != DateTime.MinValue && StartUp.M_NGAY_MS < txtngay_ct1.dValue
                ? StartUp.M_NGAY_MS : txtngay_ct1.dValue;
            txtngay_ct1.Focus();
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;

            return base.IsEnterToPassObject(sender);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;

            int iMauBC = Convert.ToInt16(cbmau_bc.Value.ToString());
            if (txtngay_ms.dValue > txtngay_ct1.dValue) txtngay_ms.dValue = txtngay_ct1.dValue;
            StartUp.M_TK_CO = txttk_co.Text.Trim();
            Hide();
            StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, GetCondition(), txtMaDVCS.Text.Trim(), iMauBC, txtngay_ms.Value);
        }

        /// <summary>
        /// The credit accounts as prefixes on tk, the unit, then the search grid's clause; each
        /// part starts with " and ".
        /// </summary>
        public string GetCondition()
        {
            string condition = ConditionTk(txttk_co.Text, "tk");
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                condition += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                condition += " and " + GridSearch.arrStrFilter[0];
            return condition;
        }

        /// <summary>
        /// "111, 112" gives " and (tk like '111%' or tk like '112%')"; an empty list gives "".
        /// </summary>
        private string ConditionTk(string strtk, string typetk)
        {
            string[] accounts = strtk.Split(',').Select(a => a.Trim()).Where(a => a != "").ToArray();
            if (accounts.Length == 0) return "";
            return " and (" + string.Join(" or ", accounts.Select(a => typetk + " like '" + a.Replace("'", "''") + "%'")) + ")";
        }

        private bool CheckValid()
        {
            if (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "" || !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1840, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtngay_ct1.Focus();
                return false;
            }
            if (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "" || !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1855, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtngay_ct2.Focus();
                return false;
            }
            if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(1865, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!");
                txtngay_ct1.Focus(); txtngay_ct1.SelectAll();
                return false;
            }
            if (txtngay_ms.Value != null && txtngay_ms.Value.ToString() != "" && !txtngay_ms.IsValueValid)
            {
                ExMessageBox.Show(1870, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!");
                txtngay_ms.Focus(); txtngay_ms.SelectAll();
                return false;
            }
            return true;
        }

        private void btndstk_co_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_co = new DsTk();
            oDsTk_co.strAccounts = txttk_co.Text.Trim();
            oDsTk_co.Closed += oDsTk_co_Closed;
            oDsTk_co.ShowDialog();
        }

        private void oDsTk_co_Closed(object sender, EventArgs e)
        {
            txttk_co.Text = oDsTk_co.strAccounts;
            StartUp.M_TK_CO = oDsTk_co.strAccounts;
        }

        private void txtngay_ct1_LostFocus(object sender, RoutedEventArgs e)
        {
            txtngay_ms.dValue = txtngay_ct1.dValue;
        }

        private void txtngay_ms_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtngay_ms.dValue > txtngay_ct1.dValue) txtngay_ms.dValue = txtngay_ct1.dValue;
        }
    }
}

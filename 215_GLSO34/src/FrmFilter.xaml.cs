using System;
using System.Linq;
using System.Windows;
using JalroTra;
using SmReport;

namespace GLSO34
{
    /// <summary>
    /// Filter of the purchase journal, after GLSO33's FrmFilter: the period, the debit and credit
    /// account lists (kept in dmnkc NKM through StartUp.UpdateTk_No_Co, picked with LorlaNor's
    /// account list), the unit and the report form. condition puts the credit accounts in tk and
    /// the debit ones in tk_du, condition2 the reverse; StartUp's Ctrl+R reads them again.
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        public int mau_bc;
        public string condition;
        public string condition2;
        public bool isFirstLoad = true;

        private LorlaNor.DanhSachTk oDsTk_no = null;
        private LorlaNor.DanhSachTk oDsTk_co = null;

        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txttk_no.Text = StartUp.M_TK_NO;
            txttk_co.Text = StartUp.M_TK_CO;
            txtngay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());
            condition = ConditionTk(txttk_co.Text, "tk") + ConditionTk(txttk_no.Text, "tk_du");
            condition2 = ConditionTk(txttk_no.Text, "tk") + ConditionTk(txttk_co.Text, "tk_du");
            Hide();
            StartUp.QueryData(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, condition, condition2, mau_bc);
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// " and (col like 'a%' or col like 'b%')" from a comma list, quotes doubled, plus the
        /// unit when one is given.
        /// </summary>
        private string ConditionTk(string strtk, string typetk)
        {
            string[] arrtk = strtk.Split(',');
            string result = " and (" + string.Join(" or ", arrtk.Select(tk => typetk + " like '" + tk.Trim().Replace("'", "''") + "%'").ToArray()) + ")";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                result += " AND ma_dvcs LIKE '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            return result;
        }

        private bool CheckValid()
        {
            if (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == "" || !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2115, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                return false;
            }
            if (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == "" || !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2130, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                return false;
            }
            if ((DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(2140, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                return false;
            }
            return true;
        }

        private LorlaNor.DanhSachTk NewAccountList(string accounts)
        {
            LorlaNor.DanhSachTk list = new LorlaNor.DanhSachTk();
            list.DisplayLanguage = StartupBase.M_LAN;
            list.BindingSysObj = StartupBase.SysObj;
            list.strAccounts = accounts;
            return list;
        }

        private void btndstk_no_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_no = NewAccountList(txttk_no.Text.Trim());
            oDsTk_no.Closed += delegate
            {
                txttk_no.Text = oDsTk_no.strAccounts;
                StartUp.M_TK_NO = oDsTk_no.strAccounts;
            };
            oDsTk_no.ShowDialog();
        }

        private void btndstk_co_Click(object sender, RoutedEventArgs e)
        {
            oDsTk_co = NewAccountList(txttk_co.Text.Trim());
            oDsTk_co.Closed += delegate
            {
                txttk_co.Text = oDsTk_co.strAccounts;
                StartUp.M_TK_CO = oDsTk_co.strAccounts;
            };
            oDsTk_co.ShowDialog();
        }

        /// <summary>Keeps the last debit and credit lists for the next run.</summary>
        private void GLSO34Frm_Closed(object sender, EventArgs e)
        {
            StartUp.UpdateTk_No_Co(StartUp.M_TK_NO, StartUp.M_TK_CO);
        }
    }
}

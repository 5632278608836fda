/*
 * A WPF filter dialog collects a date range, a main account, optional unit, contra-account and
 * customer filters and extra grid conditions, then starts a report through StartUp.CallReport. The
 * constructor prefills the account from StartUp.Tk; the Loaded handler looks it up and shows its
 * name. On OK, CheckValid runs first, then the dialog hides, GetStringCondition builds the SQL
 * filter and the report is called. Name labels follow StartupBase.M_LAN: "V" reads the
 * ten_tk/ten_kh columns, any other value reads the columns ending in 2.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using System.Windows.Threading;
using SmReport;

namespace POTH2TK
{
    public partial class FrmFilter : FormFilter
    {

        public static int loaibc;
        /// <summary>
        /// Passed unchanged to CallReport; nothing in this class assigns it.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmFilter()
        {
            InitializeComponent();
            base.BindingSysObj = StartupBase.SysObj;
            this.Loaded += new RoutedEventHandler(this.FrmFilter_Loaded);
            // Set before Loaded fires, so FrmFilter_Loaded finds a non-empty account and resolves
            // its name.
            this.txttk.Text = StartUp.Tk;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch needs the system object and table list before GetStringCondition calls
            // _GenerateSQLString on it.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
                // Fills RowResult for the prefilled text; without it the name label stays blank
                // until the account box loses focus.
                txttk.SearchInit();
                if (txttk.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
                    }
                }

            }

        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                int maubc = Convert.ToInt16(cbmau_bc.Value);
                // The dialog is hidden before the condition is built and the report is called.
                Hide();
                String StringCondition = GetStringCondition();
                StartUp._maubc = Convert.ToInt16(cbmau_bc.Value);
                // Both name columns are passed whatever the language setting.
                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, txttk.Text.Trim(), txttk.RowResult["ten_tk"].ToString(),
                    txttk.RowResult["ten_tk2"].ToString(), StringCondition, maubc);
            }
        }

        /// <summary>
        /// Starts from "1=1" so every optional clause can be appended with " and ". Single quotes
        /// are doubled, so a unit of A'B gives "1=1 and ma_dvcs LIKE 'A''B%'", a prefix match.
        /// </summary>
        public String GetStringCondition()
        {
            int col1 = base.BindingSysObj.GetDatabaseFieldLength("so_ct");
            string cond_main = "1=1";
            if (!string.IsNullOrEmpty(this.txtMaDVCS.Text))
            {
                cond_main = cond_main + " and ma_dvcs LIKE '" + this.txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txttk_du.Text))
            {
                // The contra-account box may hold a comma-separated list such as 111,112;
                // dbo.InList is called with that list, the trimmed tk_du and a comma separator,
                // and must return 1.
                cond_main = cond_main + " and dbo.InList(RTRIM(tk_du), '" + txttk_du.Text.Trim().Replace("'", "''") + "', ',') = 1";
            }
            if (!string.IsNullOrEmpty(this.txtCustomer.Text))
            {
                cond_main = cond_main + " and ma_kh LIKE '" + this.txtCustomer.Text.Trim().Replace("'", "''") + "%'";
            }
            // Regenerates the grid's filter strings before reading them; only the first entry is
            // used.
            this.GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
            {
                cond_main = cond_main + " and " + this.GridSearch.arrStrFilter[0];
            }

            return cond_main;
        }

        /// <summary>
        /// Shows a coded message for the first failure found and returns false; focus moves to the
        /// field at fault where one is named.
        /// </summary>
        private bool CheckValid()
        {
            bool flag = true;
            // The else-if chain reports at most one of the three date problems.
            if (!txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2505, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                flag = false;
            }
            else if (!txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2510, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                flag = false;
            }
            else if ((txtngay_ct1.dValue == DateTime.MinValue) || (txtngay_ct2.dValue == DateTime.MinValue))
            {
                ExMessageBox.Show(2515, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
            }
            // The order check runs only when both dates are set and nothing has failed yet.
            if (((txtngay_ct1.dValue != DateTime.MinValue) && (txtngay_ct2.dValue != DateTime.MinValue)) && flag)
            {
                if (Convert.ToDateTime(txtngay_ct1.Value) > Convert.ToDateTime(txtngay_ct2.Value))
                {
                    ExMessageBox.Show(2525, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    flag = false;
                    txtngay_ct1.Focus();
                }
            }
            if (string.IsNullOrEmpty(txttk.Text.Trim()) && flag)
            {
                ExMessageBox.Show(6529, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txttk.IsFocus = true;
            }
            // CheckLostFocus sits left of &&, so it is called even after an earlier failure,
            // though its message is shown only when flag is still true.
            if (!txttk.CheckLostFocus() && flag)
            {
                ExMessageBox.Show(6530, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                flag = false;
                txttk.IsFocus = true;
            }
            return flag;

        }

        private void txttk_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txttk.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
                }
                else
                {
                    tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
                }
            }
        }

        private void txttk_du_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txttk_du.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    tblten_tk_du.Text = txttk_du.RowResult["ten_tk"].ToString();
                }
                else
                {
                    tblten_tk_du.Text = txttk_du.RowResult["ten_tk2"].ToString();
                }
            }
        }

        private void txtCustomer_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Unlike the account handlers, the customer name is cleared when the box is empty or
            // has no matching row.
            if (!string.IsNullOrEmpty(this.txtCustomer.Text.Trim()) && (this.txtCustomer.RowResult != null))
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                {
                    this.lblNameCustomer.Text = this.txtCustomer.RowResult["ten_kh"].ToString();
                }
                else
                {
                    this.lblNameCustomer.Text = this.txtCustomer.RowResult["ten_kh2"].ToString();
                }
            }
            else
            {
                this.lblNameCustomer.Text = "";
            }
        }
    }
}

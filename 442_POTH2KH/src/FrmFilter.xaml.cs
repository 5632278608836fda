/*
 * Collects the report's filter values, checks them and passes them to StartUp.CallReport. The
 * values are a date range, an account, a tax account, a ma_dvcs prefix, a list of tk_du values, a
 * layout choice (cbmau_bc) and grid-search criteria. The constructor copies StartUp.Tk and
 * StartUp.Tk_thue into the two account boxes, and the Loaded handler looks up their names. On OK
 * the form hides itself instead of closing, so StartUp can show it again for a rerun; isFirstLoad
 * tells CallReport whether to build the browse window or reload the one already open.
 * GetStringCondition is public because StartUp's rerun handlers also call it.
 */
using System;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;

namespace POTH2KH
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        public static int loaibc;
        /// <summary>
        /// Starts true and is cleared by StartUp's CTRL_L handler. CallReport uses it to choose
        /// between creating the browse window and reloading the existing one.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmFilter()
        {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(FrmFilter_Loaded);
            // Run sets StartUp.Tk and StartUp.Tk_thue from the command's parameter string before
            // it creates this form, so the boxes start with the command's accounts.
            txttk.Text = StartUp.Tk;
            txttk_thue.Text = StartUp.Tk_thue;

        }

        void FrmFilter_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // GridSearch gets the shared system object and StartUp.TableList here, once the form
            // has loaded and before any GetStringCondition call asks it for SQL.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;

            // SearchInit fills RowResult for the preset account code. If RowResult is null, the
            // name label is left unchanged.
            if (!string.IsNullOrEmpty(txttk.Text.Trim()))
            {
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
            if (!string.IsNullOrEmpty(txttk_thue.Text.Trim()))
            {
                txttk_thue.SearchInit();
                if (txttk_thue.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        tblten_tk_thue.Text = txttk_thue.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        tblten_tk_thue.Text = txttk_thue.RowResult["ten_tk2"].ToString();
                    }
                }
            }
            txtngay_ct1.Focus();
        }


        /// <summary>
        /// If a check fails the form stays open. If all checks pass, the form is hidden and the
        /// report runs with the chosen layout.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // cbmau_bc's value picks the layout; GetTableShow maps 0 and 1 to the browse1 and
                // browse2 column lists.
                int mau_bc = System.Convert.ToInt16(cbmau_bc.Value);

                // Hiding, not closing, keeps the form alive: on the first load CallReport shows
                // the browse modally and calls _Form.Close only after the browse is closed.
                this.Hide();


                string condition = GetStringCondition();
                // Both ten_tk and ten_tk2 are read from the account lookup row, so the header
                // table carries the name for either M_LAN setting.
                StartUp.CallReport(isFirstLoad,
                                            txtngay_ct1.Value, txtngay_ct2.Value, txttk.Text.Trim(), txttk.RowResult["ten_tk"].ToString(), txttk.RowResult["ten_tk2"].ToString(), txttk_thue.Text.Trim(), condition, mau_bc);
            }
        }

        public string GetStringCondition()
        {
            int ma_ct_Length = BindingSysObj.GetDatabaseFieldLength("so_ct");


            string condition = "1=1";

            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // Single quotes are doubled so the typed text stays inside the SQL string literal.
                // The trailing % turns this into a prefix match.
                condition += " and ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txttk_du.Text))
            {
                // The typed text can be a comma-separated list; it goes to dbo.InList with ',' as
                // separator, and rows where the function returns 1 are kept.
                condition += " and dbo.InList(RTRIM(tk_du), '" + txttk_du.Text.Trim().Replace("'", "''") + "', ',') = 1";
            }

            // _GenerateSQLString must run first so that arrStrFilter is current; only its first
            // element is used.
            GridSearch._GenerateSQLString();

            if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                condition += " and " + GridSearch.arrStrFilter[0];
            }

            return condition;
        }


        /// <summary>
        /// Checks in order: both date pickers hold valid values, neither date is empty, the start
        /// date is not after the end date, an account is entered, and the account lookup accepts
        /// it. Later checks show a message only while isValid is still true, so only the first
        /// failure is reported, and focus moves to the field at fault where the code sets it.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;
            if (!txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2505, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                isValid = false;
            }
            else if (!txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2510, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                isValid = false;
            }
            else if (txtngay_ct1.dValue == DateTime.MinValue || txtngay_ct2.dValue == DateTime.MinValue && isValid)
            {
                ExMessageBox.Show(2515, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
            }
            if (txtngay_ct1.dValue != DateTime.MinValue && txtngay_ct2.dValue != DateTime.MinValue && isValid)
            {
                // Both pickers' Value strings are parsed and compared. A start date later than the
                // end date shows message 2525 and returns focus to the start date.
                if (DateTime.Parse(txtngay_ct1.Value.ToString()) > DateTime.Parse(txtngay_ct2.Value.ToString()))
                {
                    ExMessageBox.Show(2525, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    isValid = false;
                    txtngay_ct1.Focus();
                }
            }
            if (string.IsNullOrEmpty(txttk.Text.Trim()) && isValid)
            {
                ExMessageBox.Show(6529, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txttk.IsFocus = true;
            }
            if (!txttk.CheckLostFocus() && isValid)
            {
                ExMessageBox.Show(6530, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txttk.IsFocus = true;
            }
            return isValid;
        }

        /// <summary>
        /// Each LostFocus handler refreshes the label beside its account box from the lookup row:
        /// ten_tk when M_LAN is "V", ten_tk2 otherwise. With no lookup row the label keeps its old
        /// text.
        /// </summary>
        private void txttk_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txttk.RowResult == null)  return;
            if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
            {
                tblten_tk.Text = txttk.RowResult["ten_tk"].ToString();
            }
            else
            {
                tblten_tk.Text = txttk.RowResult["ten_tk2"].ToString();
            }
        }

        private void txttk_du_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txttk_du.RowResult == null) return;
            if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
            {
                tblten_tk_du.Text = txttk_du.RowResult["ten_tk"].ToString();
            }
            else
            {
                tblten_tk_du.Text = txttk_du.RowResult["ten_tk2"].ToString();
            }
        }

        private void txttk_thue_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (txttk_thue.RowResult == null) return;
            if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
            {
                tblten_tk_thue.Text = txttk_thue.RowResult["ten_tk"].ToString();
            }
            else
            {
                tblten_tk_thue.Text = txttk_thue.RowResult["ten_tk2"].ToString();
            }
        }

    }
}

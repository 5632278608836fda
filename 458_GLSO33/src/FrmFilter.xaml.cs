/*
 * Report filter window that collects a date range, debit and credit account lists, a unit code and
 * a report template, then passes SQL condition fragments to StartUp.CallReport. DanhSachTk dialogs
 * can fill the account boxes, and their results are copied to StartUp.M_TK_NO and StartUp.M_TK_CO.
 * The boxes are filled from those shared values on load, and the values are saved when the window
 * closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sm;
using SmReport;
using JalroTra;

namespace GLSO33
{
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// Template number read from cbmau_bc on OK and passed to CallReport.
        /// </summary>
        public int mau_bc;

        #region Init

        /// <summary>
        /// Kept in fields so each Closed handler can read strAccounts from the dialog it opened.
        /// </summary>
        DanhSachTk oDsTk_no = null;
        DanhSachTk oDsTk_co = null;
        
        #endregion

        #region Consfunction

        public string condition;
        public string condition2;

        #endregion

        #region Load, OK, Cancel

        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            txttk_no.Text = StartUp.M_TK_NO;
            txttk_co.Text = StartUp.M_TK_CO;
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txtngay_ct1.Focus();
        }

        public bool isFirstLoad = true;
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // If focus is in an autocomplete box whose parent control rejects the current entry,
            // OK stops before validation.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (txt.ParentControl != null)
                {
                    if (!txt.ParentControl.CheckLostFocus())
                        return;
                }

            }

            if (CheckValid())
            {
                mau_bc = Convert.ToInt16(cbmau_bc.Value.ToString());
                // The window is hidden rather than closed, so its field values remain available.
                Hide();
                // condition matches credit accounts on tk and debit accounts on tk_du; condition2
                // uses the reverse pairing.
                condition = ConditionTk(txttk_co.Text, "tk");
                condition += ConditionTk(txttk_no.Text, "tk_du");

                condition2 = ConditionTk(txttk_no.Text, "tk");
                condition2 += ConditionTk(txttk_co.Text, "tk_du");

                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, condition, condition2, mau_bc);
            }
        }

        private string ConditionTk(string strtk, string typetk)
        {
            string condition = "";
            // Split always returns at least one element, so empty text still gives " and (tk like
            // '%')". The input "111, 331" gives " and (tk like '111%' or tk like '331%')".
            string[] arrtk = strtk.Split(',');
            if (arrtk.Count() > 0)
            {
                condition = " and (";
                for (int k = 0; k < arrtk.Count(); k++)
                {
                    if (k == 0)
                    {
                        // Each code is trimmed and its quotes are doubled, and the trailing %
                        // makes it a prefix match, so 111 also matches 1111.
                        condition += typetk + " like '" + arrtk[k].Trim().Replace("'", "''") + "%'";
                    }
                    else
                    {
                        condition += " or " + typetk + " like '" + arrtk[k].Trim().Replace("'", "''") + "%'";
                    }
                }
                condition = condition + ")";
            }

            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                // This clause is added on every call, so condition and condition2 each carry it
                // twice.
                condition = condition + " AND ma_dvcs LIKE '" + txtma_dvcs.Text.Replace("'", "''") + "%'";
            }

            return condition;
        }

        private bool CheckValid()
        {
            // Each check runs only while Valid is still true, so only the first failure shows a
            // message and moves focus.
            bool Valid = true;

            if (Valid && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(2115, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Valid = false;
                txtngay_ct1.Focus();
            }

            if (Valid && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2120, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Valid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            if (Valid && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(2130, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Valid = false;
                txtngay_ct2.Focus();
            }

            if (Valid && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2135, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Valid = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }

            // Reached only after both dates pass the checks above; a start date later than the end
            // date is rejected.
            if (Valid && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(2140, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Valid = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            return Valid;
        }

        #endregion

        #region
        private void btndstk_no_Click(object sender, RoutedEventArgs e)
        {

            // Each click creates a new dialog seeded with the current text. If the dialog closes
            // without OK, that trimmed seed is written back.
            oDsTk_no = new DanhSachTk();
            oDsTk_no.strAccounts = txttk_no.Text.Trim();
            oDsTk_no.Closed += oDsTk_no_Closed;
            oDsTk_no.ShowDialog();
        }

        void oDsTk_no_Closed(object sender, EventArgs e)
        {
            // FrmFilter_Loaded reads this shared value the next time the window opens.
            txttk_no.Text = oDsTk_no.strAccounts;
            StartUp.M_TK_NO = oDsTk_no.strAccounts;
        }

        private void btndstk_co_Click(object sender, RoutedEventArgs e)
        {

            oDsTk_co = new DanhSachTk();
            oDsTk_co.strAccounts = txttk_co.Text.Trim();
            oDsTk_co.Closed += oDsTk_co_Closed;
            oDsTk_co.ShowDialog();
        }

        void oDsTk_co_Closed(object sender, EventArgs e)
        {
            txttk_co.Text = oDsTk_co.strAccounts;
            StartUp.M_TK_CO = oDsTk_co.strAccounts;
        }

        private void GLSO33Frm_Closed(object sender, EventArgs e)
        {
            // Saves the shared debit and credit lists when the window closes.
            StartUp.UpdateTk_No_Co(StartUp.M_TK_NO, StartUp.M_TK_CO);
        }

        #endregion
    }
}

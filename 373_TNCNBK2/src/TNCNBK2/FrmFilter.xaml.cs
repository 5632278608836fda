/*
 * Collects a year, a month range, income and employee codes, a unit code and grid-search filters,
 * then hands them to StartUp.CallReport. On load it sets up the grid search against
 * StartUp.TableList, fills the name labels, and defaults the year and unit. OK validates the
 * fields, hides the form, builds a SQL condition string and passes it with the period to
 * CallReport. isFirstLoad decides whether CallReport opens a new browse or refreshes the open one;
 * StartUp clears it when the user returns from the browse with Ctrl+L.
 */
using System;
using System.Windows;
using System.Windows.Input;
using SmReport;
using SmErrorLib;

namespace TNCNBK2
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    /// 

    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// True until StartUp's Ctrl+L handler sets it false; after that, OK refreshes the existing
        /// browse instead of opening another.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmFilter()
        {
            InitializeComponent();
            BindingSysObj =  JalroTra.StartupBase.SysObj;
            DisplayLanguage = JalroTra.StartupBase.M_LAN;
        }
        #region Loads
        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch needs the system object and source table before GetStringCondition calls
            // _GenerateSQLString on it.
            GridSearch.SysObj =  JalroTra.StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;

            // Load Ten Ma Thu nhap -- Load name Income
            txttn_PreviewLostFocus(txttn, null);

            // Load Ten nhan vien -- Load name Employee
            txtns_PreviewLostFocus(txtns, null);

            //Load year today
            txtYear1.Value = DateTime.Today.Year;

            //Load Ma don vi
            txtMaDVCS.Text = JalroTra.StartupBase.SysObj.M_ma_dvcs;

            txtYear1.Focus();
        }
        #endregion

        #region event
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The template index picks the browse layout in GetTableShow, where only 0 and 1
                // map to a layout column.
                int KindStyleReport = Convert.ToInt16(cbmau_bc.Value);
                // The form is hidden, not closed, because on a first load CallReport shows the
                // browse modally and closes this form only after the browse ends.
                Hide();
                string strCondition = GetStringCondition();

                //Truyen gia tri cho file bao cao
                Report.Properties["M_NAM"] = txtYear1.Value;
                Report.Properties["M_THANG1"] = txtPeriod1.Value;
                Report.Properties["M_THANG2"] = txtPeriod2.Value;
                
                // nValue carries the numeric year and months, and CheckValid has already rejected
                // zero for each of them.
                StartUp.CallReport(isFirstLoad, txtYear1.nValue, txtPeriod1.nValue, txtPeriod2.nValue, strCondition, KindStyleReport);
            }
        }
        #endregion

        #region Function

        public string GetStringCondition()
        {
            int lSo_ct = BindingSysObj.GetDatabaseFieldLength("so_ct");
            // Starting with the always-true "1=1" lets each optional clause be appended with "
            // and" whether or not earlier ones were added.
            string strCondition = "1=1";

            //Loc theo ma thu nhap, ma nhan vien
            if (!string.IsNullOrEmpty(txttn.Text))
            {
                // Single quotes are doubled so the typed code stays inside the SQL literal, so A'B
                // becomes LIKE 'A''B'. With no wildcard typed, the LIKE matches the code exactly.
                strCondition = strCondition + " and ma_tn LIKE '" + txttn.Text.Trim().Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtns.Text))
            {
                strCondition = strCondition + " and ma_ns LIKE '" + txtns.Text.Trim().Replace("'", "''") + "'";
            }

            //Loc theo ma don vi co so
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // The trailing % makes the unit a prefix match, so 01 matches 01, 011, 01A and so
                // on.
                strCondition = strCondition + " and ma_dvcs LIKE '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            }

            #region Generate String Filter
            // The grid search must regenerate its filter first. Only the first entry of
            // arrStrFilter is used, and an empty entry adds nothing.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                strCondition = strCondition + " and " + GridSearch.arrStrFilter[0];
            }
            #endregion

            return strCondition;
        }

        /// <summary>
        /// Each check runs only while isValid is still true, so only the first failing field shows
        /// its message and gets focus. A zero nValue counts as missing or invalid.
        /// </summary>
        private bool CheckValid()
        {
            bool isValid = true;

            // check year
            if (isValid && txtYear1.nValue == 0)
            {
                JalroTra.ExMessageBox.Show(77, JalroTra.StartupBase.SysObj, "Năm không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtYear1.Focus();
            }

            // check from period
            if (isValid && txtPeriod1.nValue == 0)
            {
                JalroTra.ExMessageBox.Show(78, JalroTra.StartupBase.SysObj, "Từ tháng không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtPeriod1.Focus();
            }

            // check to period
            if (isValid && txtPeriod2.nValue == 0)
            {
                JalroTra.ExMessageBox.Show(79, JalroTra.StartupBase.SysObj, "Đến tháng không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtPeriod2.Focus();
            }

            // check tn
            if (isValid && !txttn.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(80, JalroTra.StartupBase.SysObj, "Mã thu nhập không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txttn.IsFocus = true;
            }

            // check ns
            if (isValid && !txtns.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(81, JalroTra.StartupBase.SysObj, "Mã nhân viên không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isValid = false;
                txtns.IsFocus = true;
            }

            return isValid;
        }

        /// <summary>
        /// Selecting all text on focus lets typing replace the whole number.
        /// </summary>
        private void txtGotFocus(object sender, RoutedEventArgs e)
        {
            (sender as JalroTra.NumericTextBox).SelectAll();
        }

        /// <summary>
        /// Also called from FrmFilter_Loaded with null event args to show the name of a code
        /// already present. With no looked-up row the label is cleared. Otherwise Vietnamese ("V")
        /// uses ten_tn and any other language uses ten_tn2; a failure such as a missing column is
        /// logged and leaves the label unchanged.
        /// </summary>
        private void txttn_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txttn.RowResult == null)
                tblten_tn.Text = "";
            else
                try
                {
                    tblten_tn.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txttn.RowResult["ten_tn"].ToString() : txttn.RowResult["ten_tn2"].ToString();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
        }

        /// <summary>
        /// Mirrors the income handler, reading ten_ns or ten_ns2 from the employee lookup row.
        /// </summary>
        private void txtns_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtns.RowResult == null)
                tblten_ns.Text = "";
            else
                try
                {
                    tblten_ns.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtns.RowResult["ten_ns"].ToString() : txtns.RowResult["ten_ns2"].ToString();
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
        }
        #endregion
    }
}

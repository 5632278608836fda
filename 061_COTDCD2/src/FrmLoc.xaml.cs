/*
 * Filter dialog that collects an account, a free code, a unit code, a date range, a group number
 * and a report template choice, then passes them to StartUp.CallGridVouchers. On load, and when
 * the account or free-code box loses focus, the name from the lookup row is shown beside it. The
 * ten_tk/ten_td columns are used when StartupBase.M_LAN is V, and the ...2 columns otherwise.
 * GetFilter builds an SQL WHERE string from the text boxes plus the GridSearch condition over
 * v_COTDCD2. GetAdvFilter carries only the grid condition. ConfirmGridView_OnOk validates in a
 * fixed order, stops at the first failure, and only then hides the form and calls StartUp.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using Infragistics.Windows.Editors;

namespace COTDCD2
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        #region FORM EVENT
        /// <summary>
        /// Set from the M_LAN option on load; the name-label choices below read StartupBase.M_LAN
        /// instead.
        /// </summary>
        private string M_LAN = string.Empty;
        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;

        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            // A prefilled account is looked up with SearchInit so its name label is filled before
            // the user edits anything.
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                txtAccount.SearchInit();
                if (txtAccount.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                    }
                    else
                    {
                        lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                    }
                }
            }

            // GridSearch must get SysObj and its table before GetFilter or GetAdvFilter call
            // _GenerateSQLString.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_COTDCD2";

            txtAccount.IsFocus = true;

        }

        #endregion
       
        #region TEXTBOX EVENT
        private void txtAccount_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty box or a code with no lookup row clears the label, so a stale name never
            // stays beside a changed code.
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()) && txtAccount.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblNameAccount.Text = txtAccount.RowResult["ten_tk2"].ToString();
                }
            }
            else lblNameAccount.Text = "";
        }


        #endregion

        #region FILTER EVENT

        /// <summary>
        /// Each box adds a prefix match, with single quotes doubled to keep the value inside the
        /// SQL literal. Example: account 131 and the other boxes empty give "1=1 AND tk LIKE '131%'
        /// AND isnull(rtrim(ma_td),'') &lt;&gt; ''", plus any grid condition. The trailing clause
        /// always drops rows whose ma_td is blank.
        /// </summary>
        public string GetFilter()
        {
            string where = "1=1";
            if (!string.IsNullOrEmpty(txtAccount.Text))
            {
                where += " AND tk LIKE '" + txtAccount.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtMatd.Text))
            {
                where += " AND ma_td LIKE '" + txtMatd.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text)) where += " and ma_dvcs like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
            where += " AND isnull(rtrim(ma_td),'') <> ''";

            // The grid condition is regenerated on every call so that arrStrFilter[0] reflects the
            // grid's current state; a null array or empty first entry adds nothing.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    where += " AND " + GridSearch.arrStrFilter[0];
                }
            }

            return where;
        }

        /// <summary>
        /// Same grid condition as GetFilter without the text-box clauses; with no grid condition it
        /// returns just " 1=1 ".
        /// </summary>
        public string GetAdvFilter()
        {
            string where = " 1=1 ";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    where += " AND " + GridSearch.arrStrFilter[0];
                }
            }
            return where;
        }
        #endregion

        #region CONFINRMGRIDVIEW EVENT

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // If focus sits on an auto-complete box whose parent lookup has not yet accepted its
            // value, OK returns silently so that lookup is resolved first. The check matches the
            // exact type only.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {

                var temp = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (temp.ParentControl != null)
                {
                    if (!temp.ParentControl.CheckLostFocus())
                    {
                        return;
                    }
                }
            }
            try
            {
                // Checks run in order: each date is parseable, each is present, start is not after
                // end, then account, then free code. Each failure shows its own message code and
                // moves focus back to the field; equal start and end dates pass.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3770, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(3775, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(3780, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(3785, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(3795, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }

                if (!txtAccount.CheckLostFocus())
                {
                    ExMessageBox.Show(3800, StartupBase.SysObj, "Tài khoản công nợ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                    return;
                }

                if (!txtMatd.CheckLostFocus())
                {
                    ExMessageBox.Show(3805, StartupBase.SysObj, "Mã tự do không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMatd.IsFocus = true;
                    return;
                }
                // The form is hidden before the filters are built and the report is called, so a
                // later exception is only logged by the catch below.
                Hide();
              
                string FilterS = GetFilter();
                String FilterA = GetAdvFilter();
                bool jump = true;
                // The report flag is true except when the template combo value is "1".
                if (cbMauBaoCao2.Value.ToString().Equals("1")) jump = false;
                // The account's name in both column variants comes from txtAccount.RowResult. The
                // group number comes from txtNhom through Convert.ToInt32.
                StartUp.CallGridVouchers(true, txtAccount.Text.Trim(), txtAccount.RowResult["ten_tk"].ToString(), txtAccount.RowResult["ten_tk2"].ToString(), TxtStartDateTime.Value, TxtEndDateTime.Value, FilterS, FilterA, Convert.ToInt32(txtNhom.Value), jump);
            }
            catch (Exception error)
            {
                ErrorLog.CatchMessage(error);
            }
        }

        #endregion

        /// <summary>
        /// Same as the account handler, for the free-code label using ten_td or ten_td2.
        /// </summary>
        private void txtMatd_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMatd.Text.Trim()) && txtMatd.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenMatd.Text = txtMatd.RowResult["ten_td"].ToString();
                }
                else
                {
                    lblTenMatd.Text = txtMatd.RowResult["ten_td2"].ToString();
                }
            }
            else lblTenMatd.Text = "";
        }

    }
}

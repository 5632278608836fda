/*
 * Filter dialog for a voucher report that collects a date range, an account, a free code, an
 * optional unit code and a report type. Handlers that run when the lookup boxes lose focus show
 * the matched name in the current language. OK runs the checks in a set order and stops at the
 * first failure. When all checks pass, it writes one header row into StartUp.tbInfo, builds a SQL
 * condition from the unit code and GridSearch's filter, hides the form and hands everything to
 * StartUp.CallGridVouchers. Changing the report type points both lookup boxes at a different pair
 * of lists.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using SmErrorLib;
using SmReport;
using JalroTra;

namespace COTDSO1
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc
    {
        #region Declare

        /// <summary>
        /// Passed unchanged to StartUp.CallGridVouchers on each OK; nothing in this class changes
        /// it.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Starts as the always-true clause "1=1", so every later clause can be appended as " and
        /// ..." without checking whether one came before.
        /// </summary>
        public string condition = "1=1";

        #endregion


        #region Method
        public FrmLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If the account box is already filled when the form loads, resolves it to show its name.
        /// It also sets the GridSearch table and moves focus to the report type.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtAccount.Text.Trim()))
            {
                // SearchInit looks up the typed code and fills RowResult; a null RowResult means
                // no match, and the label is left as it was.
                txtAccount.SearchInit();
                if (txtAccount.RowResult != null)
                {
                    // A trimmed, upper-cased M_LAN of "V" selects the "ten_tk" column; any other
                    // value selects "ten_tk2".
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
            // GridSearch must know its table before _GenerateSQLString is called in the OK
            // handler.
            GridSearch.tableList = "v_ARCD2";
            txtKieuBc.Focus();
        }
        #endregion
        /// <summary>
        /// Clears the label when the box is blank or has no matched row, so no stale name stays on
        /// screen.
        /// </summary>
        private void txtAccount_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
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
            else
            {
                lblNameAccount.Text = "";
            }
        }
        /// <summary>
        /// Each failed check shows a message, puts focus on the offending control and returns with
        /// the form still open. Example: start 10th, end 5th passes the first four checks and fails
        /// at message 135 with focus on the end date.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(110, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(115, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // A valid editor can still hold no value, so DBNull and null are both rejected
                // before the DateTime casts below.
                if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(120, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(125, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // Equal dates pass; only a start later than the end is rejected.
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(135, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }


                // If the lookup check fails, this method returns with focus back on the box and
                // shows no message of its own.
                if (!txtAccount.CheckLostFocus())
                {
                    txtAccount.IsFocus = true;
                    return;
                }
                if (string.IsNullOrEmpty(txtAccount.Text))
                {
                    ExMessageBox.Show(145, StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtAccount.IsFocus = true;
                    return;
                }
                if (!txtFreeCode.CheckLostFocus())
                {
                    txtFreeCode.IsFocus = true;
                    return;
                }
                if (string.IsNullOrEmpty(txtFreeCode.Text))
                {
                    ExMessageBox.Show(141, StartupBase.SysObj, "Chưa vào mã tự do!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtFreeCode.IsFocus = true;
                    return;
                }
                // The unit code is optional and is only looked up when something is typed.
                if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
                {
                    txtMa_dvcs.SearchInit();
                    if (txtMa_dvcs.RowResult == null)
                    {
                        ExMessageBox.Show(150, StartupBase.SysObj, "Mã ĐVCS không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtMa_dvcs.IsFocus = true;
                        return;
                    }
                }
                // The names default to empty, so the header row keeps all its columns even when a
                // lookup row is missing.
                string nameAccount = string.Empty;
                string nameAccount2 = string.Empty;
                string nameFreeCode = string.Empty;
                string nameFreeCode2 = string.Empty;
                if (txtAccount.RowResult != null)
                {
                    nameAccount = txtAccount.RowResult["ten_tk"].ToString();
                    nameAccount2 = txtAccount.RowResult["ten_tk2"].ToString();
                }
                if (txtFreeCode.RowResult != null)
                {
                    nameFreeCode = txtFreeCode.RowResult["ten_td"].ToString();
                    nameFreeCode2 = txtFreeCode.RowResult["ten_td2"].ToString();
                }
                // tbInfo always holds exactly one row after this. The values are positional, so
                // their order must match tbInfo's columns. Dates are stored as culture-formatted
                // short date strings.
                StartUp.tbInfo.Rows.Clear();
                StartUp.tbInfo.Rows.Add(new object[]
				                        	{
				                        		((DateTime) TxtStartDateTime.Value).ToShortDateString(),
				                        		((DateTime) TxtEndDateTime.Value).ToShortDateString(),
				                        		txtAccount.Text,
				                        		nameAccount,
				                        		nameAccount2,
				                        		StartupBase.M_MA_NT0,
				                        		txtFreeCode.Text,
				                        		nameFreeCode,
				                        		nameFreeCode2
				                        	});
                // A cbMauBaoCao2 value of "1" turns preloading off; any other value leaves it on.
                var isPreload = true;
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                {
                    isPreload = false;
                }
                Hide();
                if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
                {
                    // Matches unit codes by prefix. Single quotes are doubled to keep the text
                    // inside the literal, e.g. A'B becomes ma_dvcs LIKE 'A''B%'.
                    condition += string.Format(" and ma_dvcs LIKE '{0}%'", txtMa_dvcs.Text.Trim().Replace("'", "''"));
                }
                // _GenerateSQLString fills arrStrFilter; a non-empty first entry is appended as
                // one more and-clause.
                GridSearch._GenerateSQLString();
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    condition = condition + (" and " + GridSearch.arrStrFilter[0]);
                }
                // Passes the raw date values, the account code together with the name currently
                // shown in its label, the free code, the built condition and the report type
                // value.
                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, txtAccount.Text, lblNameAccount.Text, txtFreeCode.Text, condition, txtKieuBc.Value.ToString(), isPreload);
            }
            catch (Exception ex)
            {
                // Any exception is logged here. If it happens after Hide, the form stays hidden.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Same name display as the account box, using "ten_td" or "ten_td2".
        /// </summary>
        private void txtFreeCode_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtFreeCode.Text.Trim()) && txtFreeCode.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                {
                    lblNameFreeCode.Text = txtFreeCode.RowResult["ten_td"].ToString();
                }
                else
                {
                    lblNameFreeCode.Text = txtFreeCode.RowResult["ten_td2"].ToString();
                }
            }
            else
            {
                lblNameFreeCode.Text = "";
            }
        }

        private void txtKieuBc_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Queued at Background priority, so the switch runs after the selection-change
            // handling has finished.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate
            {
                // Each report type pairs a free-code list with an account list; a value other than
                // 0, 1 or 2 leaves both lists unchanged, but the boxes are still reloaded.
                switch (txtKieuBc.Value.ToString())
                {
                    case "0":
                        txtFreeCode.ListID = "dmtd";
                        txtAccount.ListID = "dmtktd4";
                        break;
                    case "1":
                        txtFreeCode.ListID = "dmtd2";
                        txtAccount.ListID = "dmtktd5";
                        break;
                    case "2":
                        txtFreeCode.ListID = "dmtd3";
                        txtAccount.ListID = "dmtktd6";
                        break;
                }

                // Both boxes are reloaded and their browse frames rebuilt so later lookups use the
                // new ListID.
                txtFreeCode.ReLoadControl();
                txtFreeCode.EditFrameBrowseProvider();
                txtAccount.ReLoadControl();
                txtAccount.EditFrameBrowseProvider();
            }));
        }
    }
}

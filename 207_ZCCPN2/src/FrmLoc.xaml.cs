/*
 * Filter dialog for the report. It collects a date range, optional codes for ma_vv, ma_phi and
 * ma_dvcs, and an account list, and validates them on OK. It then writes a one-row "tbInfo" header
 * table into StartUp.DataSourceReport, hides itself and hands the dates and GetFilter's SQL
 * condition to StartUp.CallGridVouchers. StartUp keeps this instance: its Ctrl+L handler sets
 * isFirstLoad to false and shows the form again, and Ctrl+R calls GetFilter directly. The static
 * name fields feed the header row and stay shared across every use of the form.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using SmErrorLib;
using LorlaNor;

namespace ZCCP_N2
{
    public partial class FrmLoc
    {
        /// <summary>
        /// Registered on Window with a default of true and read and written only through the MaDVCS
        /// wrapper below.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty =
            DependencyProperty.Register("ReadOnlyMaDVCS", typeof (bool), typeof (Window),
                new PropertyMetadata(true));

        /// <summary>
        /// Account and name fields are copied into the tbInfo row on OK; being static, they keep
        /// their last values between OK presses.
        /// </summary>
        public static string ten_tk = "";

        public static string ten_tk2 = "";

        public static string ten_phi = "";

        public static string ten_phi2 = "";

        public static string ten_vv = "";

        public static string ten_vv2 = "";

        /// <summary>
        /// True until StartUp's Ctrl+L handler clears it. While false, OK removes the old tbInfo
        /// first and CallGridVouchers refreshes the existing browse instead of opening a new one.
        /// </summary>
        public bool isFirstLoad = true;

        private string M_LAN;

        public FrmLoc()
        {
            InitializeComponent();

            SysFunc.LoadIcon(this);

            BindingSysObj = StartupBase.SysObj;

            // Reads StartUp.CommandInfo, so the command row must already be loaded; StartUp.Run
            // does that before constructing this form.
            txttk_phi.Text = StartUp.CommandInfo["parameter"].ToString();
        }

        public bool MaDVCS
        {
            get { return (bool) GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
            // GridSearch needs the system object and its table list before GetFilter asks it to
            // generate SQL.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_ZCCP_N2";
            TxtStartDateTime.Focus();
        }

        /// <summary>
        /// Checks run in a fixed order: start date valid, end date valid, start not empty, end not
        /// empty, start not after end. The first failure shows a message, moves focus to the
        /// offending field and stops. Only when every check passes is the report run.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2050, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2055, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((TxtStartDateTime.Value == DBNull.Value) || (TxtStartDateTime.Value == null))
                {
                    ExMessageBox.Show(2060, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if ((TxtEndDateTime.Value == DBNull.Value) || (TxtEndDateTime.Value == null))
                {
                    ExMessageBox.Show(2065, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime) TxtStartDateTime.Value > (DateTime) TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2075, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else
                {
                    // Runs the lookups for the typed codes so that RowResult matches the current
                    // text before the names are read.
                    txtMa_Phi.SearchInit();
                    txtma_vv.SearchInit();
                    // The name fields are static, so they are cleared before each lookup and stay
                    // empty when no row is found.
                    ten_phi = ten_phi2 = ten_vv = ten_vv2 = "";
                    if (txtMa_Phi.RowResult != null)
                    {
                        ten_phi = txtMa_Phi.RowResult["ten_phi"].ToString();
                        ten_phi2 = txtMa_Phi.RowResult["ten_phi2"].ToString();
                    }
                    if (txtma_vv.RowResult != null)
                    {
                        ten_vv = txtma_vv.RowResult["ten_vv"].ToString();
                        ten_vv2 = txtma_vv.RowResult["ten_vv2"].ToString();
                    }
                    // The previous tbInfo is still in the shared DataSet on later runs, and a
                    // DataSet rejects a second table with the same name.
                    if (!isFirstLoad) StartUp.DataSourceReport.Tables.Remove("tbInfo");
                    var tbInfo = new DataTable("tbInfo");
                    tbInfo.Columns.Add("StartDateTime", typeof (DateTime));
                    tbInfo.Columns.Add("EndDateTime", typeof (DateTime));
                    tbInfo.Columns.Add("tk");
                    tbInfo.Columns.Add("ten_tk");
                    tbInfo.Columns.Add("ten_tk2");
                    tbInfo.Columns.Add("ma_phi");
                    tbInfo.Columns.Add("ten_phi");
                    tbInfo.Columns.Add("ten_phi2");
                    tbInfo.Columns.Add("ma_vv");
                    tbInfo.Columns.Add("ten_vv");
                    tbInfo.Columns.Add("ten_vv2");
                    tbInfo.Columns.Add("Ma_nt0");
                    // Values follow the column order above. tk is left empty, and Ma_nt0 comes
                    // from the M_MA_NT0 option.
                    tbInfo.Rows.Add(new[]
                    {TxtStartDateTime.Value, TxtEndDateTime.Value, "", ten_tk, ten_tk2, txtMa_Phi.Text,
                     ten_phi, ten_phi2, txtma_vv.Text, ten_vv, ten_vv2,
                     StartupBase.SysObj.GetOption("M_MA_NT0").ToString()});
                    StartUp.DataSourceReport.Tables.Add(tbInfo);
                    var vbColumns = true;
                    if (cbMauBaoCao2.Value.ToString().Equals("1")) vbColumns = false;
                    // Hidden rather than closed, so Ctrl+L can show the same form again and Ctrl+R
                    // can read its values.
                    Hide();
                    // isFirstLoad chooses between building a new browse window and refreshing the
                    // existing one.
                    StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, GetFilter());
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; if the form has not yet been hidden, it stays open for
                // another try.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Starts from "1 = 1" so each clause can be appended with AND. Codes match as prefixes
        /// with single quotes doubled, so ma_phi A'B gives " AND ma_phi LIKE 'A''B%'". The account
        /// text goes whole to dbo.InList with a comma separator, e.g. "111,112". StartUp keeps the
        /// result in Filter for F5 drill-down.
        /// </summary>
        public string GetFilter()
        {
            // Must run first so that arrStrFilter reflects the current search grid; only its first
            // element is appended.
            GridSearch._GenerateSQLString();
            var condition = "1 = 1";
            if (txtma_vv.Text.Trim() != "") condition += " AND ma_vv LIKE '" + txtma_vv.Text.Trim().Replace("'", "''") + "%'";
            if (txtMa_Phi.Text.Trim() != "") condition += " AND ma_phi LIKE '" + txtMa_Phi.Text.Trim().Replace("'", "''") + "%'";
            if (txtma_dvcs.Text.Trim() != "") condition += " AND ma_dvcs LIKE '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            if (txttk_phi.Text.Trim() != "") condition += " AND dbo.InList(tk,'" + txttk_phi.Text.Trim().Replace("'", "''") + "', ',') = 1";
            if (GridSearch.arrStrFilter != null)
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    condition += " and " + GridSearch.arrStrFilter[0];
            return condition;
        }

        private void txtma_vv_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Shows the ten_vv column when the language is "V" and ten_vv2 otherwise; the label is
            // cleared when no row matched.
            lblten_vv.Text = txtma_vv.RowResult ==
                             null
                ? ""
                : txtma_vv.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].ToString();
        }

        private void txtMa_Phi_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Same rule as the ma_vv label, using the ten_phi and ten_phi2 columns.
            lblTen_Phi.Text = txtMa_Phi.RowResult ==
                              null
                ? ""
                : txtMa_Phi.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_phi" : "ten_phi2"].ToString();
        }
    }
}

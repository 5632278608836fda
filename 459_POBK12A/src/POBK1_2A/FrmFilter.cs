/*
 * A filter dialog that checks a document date range and builds a SQL condition from the filter
 * fields and the grid search. It then hands both to StartUp.CallReport, together with the chosen
 * report style. Before that call it clears the shared StartUp.dsReport and stores a one-row info
 * table there. isFirstLoad tells CallReport whether to create the browse window or refresh the one
 * already open. StartUp sets it to false when the user comes back from the browse window. The two
 * lookup boxes fill their name labels when they lose focus, choosing the name column by language.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DalnoLio;
using SmReport4;
using LorlaNor;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;

namespace POBK1_2A
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        /// <summary>
        /// Starts true, and StartUp.oBrowse_CTRL_L sets it to false. CallReport then reloads the
        /// existing browse grid instead of building and showing a new one.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmFilter()
        {
            InitializeComponent();
            Loaded += FrmFilter_Loaded;
        }

        void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch needs these before GetStringCondition calls _GenerateSQLString, so they
            // are set once the dialog has loaded.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            txtngay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;
            // The dialog is hidden, not closed. StartUp keeps using its controls later, for
            // example the date boxes on Ctrl+R, and closes it only after the browse window
            // returns.
            Hide();
            // Clearing every table drops the previous tbDetail and info table, so both are rebuilt
            // from this run.
            StartUp.dsReport.Tables.Clear();
            System.Data.DataTable tableInfo = new System.Data.DataTable("tbInfo");
            tableInfo.Columns.Add("StartDate");
            tableInfo.Columns.Add("EndDate");
            tableInfo.Columns.Add("Ma_nt0");
            tableInfo.Rows.Add(txtngay_ct1.Text, txtngay_ct2.Text, StartupBase.SysObj.GetOption("M_MA_NT0").ToString());
            StartUp.dsReport.Tables.Add(tableInfo);
            // A style value of "True" selects report style 0 and any other value selects 1.
            // GetTableShow maps these to the first or second browse column set.
            StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, GetStringCondition(), cbmau_bc.Value.Equals("True") ? 0 : 1);
        }

        /// <summary>
        /// Starts from "1=1" so each filter can be appended as " and ..."; CallReport adds one more
        /// leading " and " before passing it on. Single quotes in typed text are doubled.
        /// </summary>
        public string GetStringCondition()
        {
            int soctLen = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string cond = "1=1";
            // No wildcard is appended for ma_dvcs, so it matches exactly unless the user types
            // wildcards. By contrast, ma_kh gets a trailing %, so "KH0" matches "KH01".
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim().ToString())) cond += " and ma_dvcs like '" + txtma_dvcs.Text.ToString().Replace("'", "''") + "'";
            // The document number is left-padded with spaces to the so_ct field length before
            // comparing. For example, "12" with length 5 becomes "   12".
            if (!string.IsNullOrEmpty(txtso_ct1.Text)) cond += " and so_ct >= '" + txtso_ct1.Text.Trim().PadLeft(soctLen, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtso_ct2.Text)) cond += " and so_ct <= '" + txtso_ct2.Text.Trim().PadLeft(soctLen, ' ').Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMa_qs.Text))
            {
                cond += $" and a.ma_qs = '{txtMa_qs.Text.Trim().Replace("'", "''")}'";
            }
            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
            {
                cond += $" and a.ma_kh LIKE '{txtMaKhach.Text.Replace("'", "''")}%'";
            }
            // arrStrFilter is filled by _GenerateSQLString, so it must be called first. An empty
            // first entry adds nothing.
            GridSearch._GenerateSQLString();
            if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                cond += " and " + GridSearch.arrStrFilter[0];
            return cond;
        }
        /// <summary>
        /// Checks run in order, and the first failure shows the same message and focuses the
        /// offending box. Both dates must be valid and set, and the start must not be after the
        /// end. For example, 10-03-2015 to 01-03-2015 fails the last check and focuses the start
        /// box.
        /// </summary>
        private bool CheckValid()
        {
            bool b = true;

            if (!txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(665, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct1.Focus();
                b = false;

            }
            else if (!txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(665, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_ct2.Focus();
                b = false;
            }
            else if ((txtngay_ct1.dValue == DateTime.MinValue || txtngay_ct2.dValue == DateTime.MinValue) && b)
            {
                ExMessageBox.Show(665, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (txtngay_ct1.dValue == DateTime.MinValue)
                    txtngay_ct1.Focus();

                else
                    txtngay_ct2.Focus();
                b = false;
            }
            // The order check runs only when both dates are set and all earlier checks passed.
            if ((txtngay_ct1.dValue != DateTime.MinValue && txtngay_ct2.dValue != DateTime.MinValue) && b)
            {
                if (((DateTime)txtngay_ct1.Value) > ((DateTime)txtngay_ct2.Value))
                {
                    ExMessageBox.Show(665, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    b = false;
                    txtngay_ct1.Focus();
                }
            }
            return b;
        }

        private void txtMa_qs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty code clears the label. A code with no lookup row leaves the label
            // unchanged. Language option "V" shows ten_qs, otherwise ten_qs2.
            if (string.IsNullOrEmpty(txtMa_qs.Text.Trim())) lbltenqs.Text = "";
            else if (this.txtMa_qs.RowResult != null)
            {
                if (StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper().Equals("V")) lbltenqs.Text = this.txtMa_qs.RowResult["ten_qs"].ToString();
                else lbltenqs.Text = this.txtMa_qs.RowResult["ten_qs2"].ToString();
            }
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // Unlike the ma_qs box, this reads StartupBase.M_LAN and clears the label whenever
            // there is no lookup row.
            if (this.txtMaKhach.RowResult != null)
            {
                this.lblTenKhach.Text = (StartupBase.M_LAN == "V") ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();
            }
            else
            {
                this.lblTenKhach.Text = "";
            }
        }
    }
}

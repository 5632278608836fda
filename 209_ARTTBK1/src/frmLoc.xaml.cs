/*
 * Filter window for the report. It gathers the date range, report date, unit, customer, voucher
 * number range, account, currency choice and grid-search conditions. On OK it checks the dates in
 * a fixed order and stores their display text in tbInfo inside StartUp.DataSourceReport. It then
 * builds the condition text with GetFilter, hides itself and hands everything to
 * StartUp.CallGridVouchers. isFirstLoad starts true, so the first OK opens the browse; StartUp's
 * CTRL_L handler sets it false, after which OK replaces tbInfo and re-queries the open browse.
 * StartUp's CTRL_R handler also calls GetFilter.
 */
#region
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using SmReport;
using ValueType = Infragistics.Windows.Editors.ValueType;
using JalroTra;
using StartupBase = JalroTra.StartupBase;
using System.Data.SqlClient;
#endregion

namespace ARTTBK1
{
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// When true, OK opens a new browse; when false, OK first removes the old tbInfo and reuses
        /// the open browse.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            // GetFilter reads the so_ct field length through this object.
            BindingSysObj = JalroTra.StartupBase.SysObj;
        }
        #region Controller
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The report date defaults to now, the grid search is bound to v_ARTTBK1, and
            // txtInHDdatattoan starts at "0".
            txtNgayDuocTT.Value = DateTime.Now;
            txtNgayDuocTT.Focus();
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "v_ARTTBK1";
            txtInHDdatattoan.Value = "0";
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            // Any XamComboEditor returns true; other senders follow the base form's rule.
            if (sender is XamComboEditor) return true;

            return base.IsEnterToPassObject(sender);
        }

        public string GetFilter()
        {
            int so_ct_length = BindingSysObj.GetDatabaseFieldLength("so_ct");
            
            // Starting with an always-true term lets every condition be appended with a leading
            // "and".
            string cKey = " 1=1";

            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                // Single quotes are doubled, and a trailing % makes this a prefix match; for
                // example, text O'K gives ma_dvcs LIKE 'O''K%'.
                cKey += " and ma_dvcs LIKE '" + txtma_dvcs.Text.Replace("'", "''") + "%'";
            }

            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
            {
                cKey += " and ma_kh LIKE '" + txtCustomer.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtStartNumberVouchers.Text))
            {
                // Voucher numbers are trimmed, then left-padded with spaces to the database length
                // of so_ct, so both bounds are compared as equal-width text. With a length of 8,
                // "45" becomes six spaces followed by 45.
                cKey += " and so_ct >= '" + txtStartNumberVouchers.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtEndNumberVouchers.Text))
            {
                cKey += " and so_ct <= '" + txtEndNumberVouchers.Text.Trim().PadLeft(so_ct_length, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtTK.Text))
            {
                // Restricts results to accounts flagged tk_cn = 1 in dmtk, then prefix-matches the
                // entered account.
                cKey += "  and tk in (select tk from dmtk where tk_cn = 1) and tk like '" + txtTK.Text.Replace("'", "''") + "%'";
            }

            // "0" keeps rows in the base currency M_MA_NT0; any other choice keeps only other
            // currencies. The same combo also picks the report kind in ConfirmGridView_OnOk.
            if (cbMauBaoCao2.Value.ToString().Equals("0"))
            {
                cKey += " and ma_nt LIKE '" + StartupBase.M_MA_NT0 + "'";
            }
            else
            {
                cKey += " and ma_nt NOT LIKE '" + StartupBase.M_MA_NT0 + "'";
            }

            // Regenerates the grid-search conditions; only the first entry of arrStrFilter is
            // used, and only when it is non-empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    cKey += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return cKey;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in order and stop at the first failure, which shows its message and
                // focuses the offending control. The order is: report date validity and presence,
                // then start and end validity, then start and end presence, then start not after
                // end.
                if (txtNgayDuocTT.IsValueValid == false)
                {
                    ExMessageBox.Show(2529, StartupBase.SysObj,"Ngày báo cáo không hợp lệ!","", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgayDuocTT.Focus();
                }
                else if (txtNgayDuocTT.Value == null || txtNgayDuocTT.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2529, StartupBase.SysObj, "Ngày báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgayDuocTT.Focus();
                }
                else if (TxtStartDateTime.IsValueValid == false)
                {
                    ExMessageBox.Show(2460, StartupBase.SysObj,"Ngày lọc chứng từ không hợp lệ!","", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (TxtEndDateTime.IsValueValid == false)
                {
                    ExMessageBox.Show(2465, StartupBase.SysObj,"Ngày lọc chứng từ không hợp lệ!","", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2470, StartupBase.SysObj,"Ngày lọc chứng từ không hợp lệ!","", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2475, StartupBase.SysObj,"Ngày lọc chứng từ không hợp lệ!","", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime) TxtEndDateTime.Value)
                {
                    // Selecting the end date lets the user retype it directly.
                    ExMessageBox.Show(2485, StartupBase.SysObj,"Ngày lọc chứng từ không hợp lệ!","", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                }
                else
                {
                    // On a later confirm, the previous tbInfo must go first because the DataSet
                    // rejects a second table with that name; on the first confirm there is none.
                    if (!isFirstLoad) StartUp.DataSourceReport.Tables.Remove("tbInfo");
                    DataTable tbInfo = new DataTable("tbInfo");

                    tbInfo.Columns.Add("StartDateTime");
                    tbInfo.Columns.Add("EndDateTime");
                    tbInfo.Columns.Add("ReportDate");
                    tbInfo.Columns.Add("Ma_nt0");

                    // Stores the controls' display text rather than DateTime values, plus the base
                    // currency, as one row that the F7 preview receives with tbDetail.
                    tbInfo.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text, txtNgayDuocTT.Text, StartupBase.SysObj.GetOption("M_MA_NT0").ToString());

                    StartUp.DataSourceReport.Tables.Add(tbInfo);
                    string filter = GetFilter();
                    // The form is hidden first because on first load the grid call blocks in the
                    // browse dialog until it closes.
                    Hide();
                    // "1" gives false, which means kind 2; any other value gives kind 1.
                    bool isbreak = !cbMauBaoCao2.Value.ToString().Equals("1");

                    
                    StartUp.CallGridVouchers(isFirstLoad, 
                        TxtStartDateTime.Value, TxtEndDateTime.Value, txtNgayDuocTT.Value,
                        txtInHDdatattoan.Text.Trim(),filter, isbreak);

                    

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        private void txtInHDdatattoan_LostFocus(object sender, RoutedEventArgs e)
        {
            // Emptying the field restores its default "0".
            if (string.IsNullOrEmpty(txtInHDdatattoan.Text))
                txtInHDdatattoan.Value = "0";
        }

        private void txtTK_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Shows the account name from the matched row, using ten_tk for language V and ten_tk2
            // otherwise; blank text or no matched row clears the label.
            if (!string.IsNullOrEmpty(txtTK.Text.Trim()) && txtTK.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenTk.Text = txtTK.RowResult["ten_tk"].ToString();
                }
                else
                {
                    lblTenTk.Text = txtTK.RowResult["ten_tk2"].ToString();
                }
            }
            else lblTenTk.Text = "";
        }
        private void txtCustomer_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Same rule for customers, using ten_kh and ten_kh2; here the language code is
            // upper-cased but not trimmed.
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                {
                    lblNameCustomer.Text = txtCustomer.RowResult["ten_kh"].ToString();
                }
                else
                {
                    lblNameCustomer.Text = txtCustomer.RowResult["ten_kh2"].ToString();
                }
            }
            else lblNameCustomer.Text = "";
        }
    }
}

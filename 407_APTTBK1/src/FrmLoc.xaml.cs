using System;
using System.Data;
using System.Windows;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using SmReport;
using JalroTra;

namespace APTTBK1
{
    /// <summary>
    /// Filter of the payables due report: report (payment) date, voucher dates, whether paid
    /// invoices are printed, account, supplier, unit and report form. OK hands them to
    /// StartUp.CallGridVouchers; Ctrl+L in the browse shows the form again with isFirstLoad off.
    /// The layout follows ARTTBK1's filter, the receivables twin.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNgayDuocTT.Value = DateTime.Now;
            txtNgayDuocTT.Focus();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_APTTBK1";
            txtInHDdatattoan.Value = "0";
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// The "@cKey" condition: unit, supplier and account are prefix matches (the account only
        /// among the debt-tracked accounts), the report form picks base or foreign currency, and
        /// the search grid's condition is appended.
        /// </summary>
        public string GetFilter()
        {
            string cKey = " 1=1";

            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
                cKey += " and ma_dvcs LIKE '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()))
                cKey += " and ma_kh LIKE '" + txtCustomer.Text.Trim().Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(txtTK.Text.Trim()))
                cKey += " and tk in (select tk from dmtk where tk_cn = 1) and tk like '" + txtTK.Text.Trim().Replace("'", "''") + "%'";

            if (cbMauBaoCao2.Value.ToString().Equals("0"))
                cKey += " and ma_nt LIKE '" + StartupBase.M_MA_NT0 + "'";
            else
                cKey += " and ma_nt NOT LIKE '" + StartupBase.M_MA_NT0 + "'";

            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                cKey += " and " + GridSearch.arrStrFilter[0];
            return cKey;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!txtNgayDuocTT.IsValueValid || txtNgayDuocTT.Value == null || txtNgayDuocTT.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2529, StartupBase.SysObj, "Ngày báo cáo không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgayDuocTT.Focus();
                }
                else if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2460, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (!TxtEndDateTime.IsValueValid || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(2465, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2485, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                }
                else
                {
                    // tbInfo carries the dates and base currency for the printed header; a reload
                    // replaces the one added before.
                    if (StartUp.DataSourceReport.Tables.Contains("tbInfo")) StartUp.DataSourceReport.Tables.Remove("tbInfo");
                    DataTable tbInfo = new DataTable("tbInfo");
                    tbInfo.Columns.Add("StartDateTime");
                    tbInfo.Columns.Add("EndDateTime");
                    tbInfo.Columns.Add("ReportDate");
                    tbInfo.Columns.Add("Ma_nt0");
                    tbInfo.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text, txtNgayDuocTT.Text, StartUp.M_ma_nt0);
                    StartUp.DataSourceReport.Tables.Add(tbInfo);

                    string filter = GetFilter();
                    Hide();
                    // Form "1" (foreign currency) is kind 2 in StartUp; any other is kind 1.
                    bool kind = !cbMauBaoCao2.Value.ToString().Equals("1");
                    StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, txtNgayDuocTT.Value,
                        txtInHDdatattoan.Text.Trim(), filter, kind);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtInHDdatattoan_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtInHDdatattoan.Text))
                txtInHDdatattoan.Value = "0";
        }

        private void txtTK_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTK.Text.Trim()) && txtTK.RowResult != null)
                lblTenTk.Text = StartupBase.M_LAN.Trim().ToUpper().Equals("V") ? txtTK.RowResult["ten_tk"].ToString() : txtTK.RowResult["ten_tk2"].ToString();
            else lblTenTk.Text = "";
        }

        private void txtCustomer_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtCustomer.Text.Trim()) && txtCustomer.RowResult != null)
                lblNameCustomer.Text = StartupBase.M_LAN.Trim().ToUpper().Equals("V") ? txtCustomer.RowResult["ten_kh"].ToString() : txtCustomer.RowResult["ten_kh2"].ToString();
            else lblNameCustomer.Text = "";
        }
    }
}

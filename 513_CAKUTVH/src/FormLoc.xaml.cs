using System;
using System.Windows;
using System.Windows.Input;
using JalroTra;

namespace CAKUTVH
{
    /// <summary>
    /// Filter of the loan-contract report: account, dates, contract, job, unit, report form and
    /// the search grid on StartUp.sqlTableView. OK hands them to StartUp.CallReport; the account
    /// names are kept in tentk/tentk2 for the report's tbInfo. The layout is CAKUTV's.
    /// </summary>
    public partial class FormLoc : SmReport.FormFilter
    {
        public bool isFirstLoad = true;
        public static string tentk = string.Empty;
        public static string tentk2 = string.Empty;

        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            DisplayLanguage = StartupBase.M_LAN;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            // The account starts as the first entry of the command's parameter.
            txtTk.Text = StartUp.tk;
            txtTk_PreviewLostFocus(null, null);
            txtma_ku.SearchInit(); txtma_ku_PreviewLostFocus(null, null);
            txtMaVuViec.SearchInit(); txtMaVuViec_PreviewLostFocus(null, null);
            txtTk.IsFocus = true;
        }

        /// <summary>
        /// The "@advance" condition without the account, which CallReport and the detail add
        /// themselves: contract, job and unit as prefix matches, then the search grid's condition.
        /// </summary>
        public string GetStringAdvance()
        {
            string advance = "1=1";
            if (!String.IsNullOrEmpty(txtma_ku.Text.Trim())) advance += " AND ma_ku like '" + txtma_ku.Text.Trim().Replace("'", "''") + "%'";
            if (!String.IsNullOrEmpty(txtMaVuViec.Text.Trim())) advance += " AND ma_vv like '" + txtMaVuViec.Text.Trim().Replace("'", "''") + "%'";
            if (!String.IsNullOrEmpty(txtMa_dvcs.Text.Trim())) advance += " AND ma_dvcs like '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !String.IsNullOrEmpty(GridSearch.arrStrFilter[0])) advance += " AND " + GridSearch.arrStrFilter[0];
            return advance;
        }

        private void btnNhan_Click(object Sender, RoutedEventArgs e)
        {
            if (!txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(6200, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.Focus();
            }
            else if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(1200, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
            }
            else if (!TxtEndDateTime.IsValueValid || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(1205, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
            }
            else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(1225, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
            }
            else
            {
                GridSearch.GrdSearch.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                string advance = GetStringAdvance();
                txtTk.SearchInit();
                tentk = txtTk.RowResult == null ? "" : txtTk.RowResult["ten_tk"].ToString();
                tentk2 = txtTk.RowResult == null ? "" : txtTk.RowResult["ten_tk2"].ToString();
                this.Hide();
                StartUp.CallReport(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, txtTk.Text.Trim(), advance, Convert.ToInt16(cbMauBaoCao.Value));
            }
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtTk.SearchInit();
            tblTenTk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtma_ku_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTenKU.Text = txtma_ku.RowResult == null ? "" : txtma_ku.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_ku" : "ten_ku2"].ToString();
        }

        private void txtMaVuViec_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            tblTenVV.Text = txtMaVuViec.RowResult == null ? "" : txtMaVuViec.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_vv" : "ten_vv2"].ToString();
        }
    }
}

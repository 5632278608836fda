/*
 * Filter window for a report. On load it fills the account, ma_ku and case lookups and their name
 * labels, with the account preset from StartUp.CommandInfo. On OK it validates the account and
 * both dates, then builds a SQL condition from prefix matches plus the grid filter. It stores the
 * condition, dates and report template in static StartUp fields, hides itself and calls CallReport
 * on Xuly, which must be assigned before OK is pressed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CAKUTV
{
    public partial class FormLoc : SmReport.FormFilter
    {
        #region Khai bao
        /// <summary>
        /// Passed unchanged to CallReport; nothing in this file sets it to false.
        /// </summary>
        public bool isFirstLoad = true;
        public DateTime Ngay_ct1 = new DateTime();
        public DateTime Ngay_ct2 = new DateTime();
        /// <summary>
        /// Becomes true only once every check in btnNhan_Click passes.
        /// </summary>
        public bool isok = false;
        private StartUp xuly;
        #endregion
        #region Khoi tao
        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
            DisplayLanguage = JalroTra.StartupBase.M_LAN;
        }
        #endregion

        #region Su kien
        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // GridSearch needs SysObj and its table list before btnNhan_Click generates its SQL.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = StartUp.sqlTableView;
            txtTk.Text = StartUp.CommandInfo["parameter"].ToString();
            // The lost-focus handlers are called by hand so the name labels match the preset
            // values.
            txtTk_PreviewLostFocus(null, null);
            txtma_ku.SearchInit(); txtma_ku_PreviewLostFocus(null, null);
            txtMaVuViec.SearchInit(); txtMaVuViec_PreviewLostFocus(txtMaVuViec, null);
            txtTk.IsFocus = true;
        }
        private void btnNhan_Click(object Sender, RoutedEventArgs e)
        {
            // Checks run in order and stop at the first failure, which shows its message code and
            // focuses the bad field, so a click shows at most one message. Equal start and end
            // dates pass.
            if (!txtTk.CheckLostFocus())
            {
                JalroTra.ExMessageBox.Show(6200, JalroTra.StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.Focus();
            }
            else if (TxtStartDateTime.Text == "")
                TxtStartDateTime.Focus();
            else if (TxtEndDateTime.Text == "")
                TxtEndDateTime.Focus();
            else if (TxtStartDateTime.IsValueValid == false)
            {
                JalroTra.ExMessageBox.Show(1200, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
            }
            else if (TxtEndDateTime.IsValueValid == false)
            {
                JalroTra.ExMessageBox.Show(1205, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
            }
            else if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
            {
                JalroTra.ExMessageBox.Show(1210, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
            }
            else if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
            {
                JalroTra.ExMessageBox.Show(1215, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
            }
            else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                JalroTra.ExMessageBox.Show(1225, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
            }
            else
            {
                // _GenerateSQLString fills GridSearch.arrStrFilter, which is read when the
                // condition is built below.
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(Infragistics.Windows.DataPresenter.DataPresenterCommands.EndEditModeAndAcceptChanges);
                isok = true;
                // Starting from "1=1" lets each condition be appended with " AND ". With account
                // "111" and the other fields empty, the result is "1=1 AND tk like '111%'". Single
                // quotes are doubled, so O'B becomes O''B.
                string advance = "1=1";
                if (!String.IsNullOrEmpty(txtTk.Text)) advance += " AND tk like '" + txtTk.Text.Trim().Replace("'", "''") + "%'";
                if (!String.IsNullOrEmpty(txtma_ku.Text)) advance += " AND ma_ku like '" + txtma_ku.Text.Trim().Replace("'", "''") + "%'";
                if (!String.IsNullOrEmpty(txtMaVuViec.Text)) advance += " AND ma_vv like '" + txtMaVuViec.Text.Trim().Replace("'", "''") + "%'";
                if (!String.IsNullOrEmpty(txtMa_dvcs.Text)) advance += " AND ma_dvcs like '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";
                // Only the first element of arrStrFilter is used, and it is appended as is.
                if (GridSearch.arrStrFilter != null && !String.IsNullOrEmpty(GridSearch.arrStrFilter[0])) advance += " AND " + GridSearch.arrStrFilter[0];
                StartUp.advance = advance;
                StartUp.Ngay_ct1 = (DateTime)TxtStartDateTime.Value;
                StartUp.Ngay_ct2 = (DateTime)TxtEndDateTime.Value;
                // Convert.ToInt16 throws if the combo value is not numeric.
                StartUp.mMauBC = Convert.ToInt16(cbMauBaoCao.Value);
                // Hide keeps this window instance rather than closing it.
                this.Hide();
                Xuly.CallReport(isFirstLoad, StartUp.Ngay_ct1, StartUp.Ngay_ct2, txtTk.Text.Trim(), tblTenTk.Text, StartUp.advance, StartUp.mMauBC);
            }
        }
        /// <summary>
        /// The StartUp instance whose CallReport runs the report.
        /// </summary>
        public StartUp Xuly
        {
            get { return xuly; }
            set { xuly = value; }
        }
        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the form.
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }
        private void txtNam_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        private void txtTk_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            txtTk.SearchInit();
            // The name column follows M_LAN: "V" selects ten_tk and any other value selects
            // ten_tk2. The label is empty when the lookup found no row.
            tblTenTk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }
        private void txtma_ku_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            txtma_ku.SearchInit();
            // The language is read from the SysObj "M_LAN" option, not from StartupBase.M_LAN.
            lblTenKU.Text = (txtma_ku.RowResult == null ? "" : JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? txtma_ku.RowResult["ten_ku"].ToString() : txtma_ku.RowResult["ten_ku2"].ToString());
        }
        private void txtMaVuViec_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // SearchInit is not called here, so the name comes from whatever RowResult txtMaVuViec
            // already holds.
            tblTenVV.Text = (txtMaVuViec.RowResult == null ? "" : JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString().Equals("V") ? txtMaVuViec.RowResult["ten_vv"].ToString() : txtMaVuViec.RowResult["ten_vv2"].ToString());
        }
        #endregion
    }
}

using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LorlaNor;
using SmReport;

namespace ARCD2
{
    /// <summary>
    /// Điều kiện lọc của bảng cân đối phát sinh công nợ: the period, account, customer and unit
    /// give the condition StartUp.CallGridVouchers passes to the command's procedure; the report
    /// form picks the browse layout.
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// The condition of the last confirmed run, without the dates: "1=1" and one "and ..." term
        /// per filled box.
        /// </summary>
        public string condition = "1=1";
        public bool isFirstLoad = true;

        public FrmLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_CT00";
            if (M_TK != null) txtTk.Text = M_TK.ToString().Trim();
            txtTk.SearchInit();
            txtTk_PreviewLostFocus(txtTk, null);
            TxtStartDateTime.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!CheckValid()) return;

            condition = "1=1";
            if (!string.IsNullOrEmpty(txtTk.Text.Trim()))
                condition += " and tk like '" + txtTk.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMa_kh.Text.Trim()))
                condition += " and ma_kh like '" + txtMa_kh.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
                condition += " and ma_dvcs like '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                condition += " and " + GridSearch.arrStrFilter[0];

            // One row of header values for the printed report.
            DataTable tbInfo = new DataTable("tbInfo");
            tbInfo.Columns.Add("ngay_ct1", typeof(DateTime));
            tbInfo.Columns.Add("ngay_ct2", typeof(DateTime));
            tbInfo.Columns.Add("tk");
            tbInfo.Columns.Add("ten_tk");
            tbInfo.Columns.Add("Ma_nt0");
            tbInfo.Columns.Add("ten_tk2");
            // The account name in both languages, as the AR siblings' tbInfo (219 ARCD2TG).
            tbInfo.Rows.Add(new object[] { TxtStartDateTime.Value, TxtEndDateTime.Value, txtTk.Text.Trim(),
                txtTk.RowResult == null ? "" : txtTk.RowResult["ten_tk"].ToString().Trim(), StartUp.M_ma_nt0,
                txtTk.RowResult == null ? "" : txtTk.RowResult["ten_tk2"].ToString().Trim() });
            StartUp.tbInfo = tbInfo;

            // "1" is the foreign-currency form, which StartUp shows with the second browse layout.
            bool kindReport = !cbMauBaoCao2.Value.ToString().Equals("1");
            Hide();
            StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, condition, kindReport);
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private bool CheckValid()
        {
            if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Ngày bắt đầu không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            if (!TxtEndDateTime.IsValueValid || TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(90, StartupBase.SysObj, "Ngày kết thúc không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            if (!string.IsNullOrEmpty(txtTk.Text.Trim()) && !txtTk.CheckLostFocus())
            {
                ExMessageBox.Show(120, StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTk.IsFocus = true;
                return false;
            }
            return true;
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_tk.Text = txtTk.RowResult == null ? "" : txtTk.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_tk" : "ten_tk2"].ToString();
        }

        private void txtMa_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_kh.Text = txtMa_kh.RowResult == null ? "" : txtMa_kh.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_kh" : "ten_kh2"].ToString();
        }

        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            lblTen_dvcs.Text = txtMa_dvcs.RowResult == null ? "" : txtMa_dvcs.RowResult[StartupBase.M_LAN.Equals("V") ? "ten_dvcs" : "ten_dvcs2"].ToString();
        }
    }
}

/*
 * Filter dialog for the report: it collects a date range, an account and optional prefix
 * conditions, checks them on OK, turns them into one SQL condition string and passes it to
 * StartUp.CallGridVouchers. The first OK builds and shows the result grid. After that, the grid's
 * Ctrl+L handler clears isFirstLoad and reopens this same instance, so later OKs refresh the open
 * grid instead. Lookup fields fill their name labels when they lose focus.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using JalroTra;
using SmReport;

namespace Covvbk1
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            BindingSysObj = JalroTra.StartupBase.SysObj;
        }

        /// <summary>
        /// True until the grid's Ctrl+L handler clears it; OnOk uses it to decide whether the
        /// tbInfo table from the previous run must be removed and whether CallGridVouchers builds a
        /// new grid or refreshes the open one.
        /// </summary>
        public bool isFirstLoad = true;
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtTk.SearchInit();
            // Shows ten_tk when the M_LAN option is "V", otherwise ten_tk2, and leaves the label
            // empty when the account lookup found no row.
            lblTen_tk.Text = (txtTk.RowResult != null) ? JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString() : "";
            this.TxtStartDateTime.Focus();
            this.GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            this.GridSearch.tableList = "v_Covvbk1";
            // Seeds the Ps and Vv fields from the two parts of the command parameter parsed in
            // StartUp.Run.
            txtPS.Value = StartUp.Ps;
            txtLoc_vv.Value = StartUp.Vv;
        }

        public string GetFilter()
        {
            int soCTLength = base.BindingSysObj.GetDatabaseFieldLength("so_ct");
            string filter = " and 1=1";

            if (!string.IsNullOrEmpty(txtPS.Text))
            {
                // Ps "1" keeps rows with nonzero Ps_no and "2" rows with nonzero Ps_co; any other
                // value, such as the "*" set by txtPS_LostFocus, adds nothing.
                if (txtPS.Text.Equals("1")) { filter = filter + " and Ps_no <> 0"; }
                else if (txtPS.Text.Equals("2")) { filter = filter + " and Ps_co <> 0"; };
            }

            // Loc_vv "0" keeps rows whose ma_vv is null or empty, "1" only rows that have one; any
            // other value adds no clause.
            switch (txtLoc_vv.Text.Trim())
            {
                case "0":
                    filter = filter + " and ISNULL(ma_vv, '') = ''";
                    break;
                case "1":
                    filter = filter + " and ISNULL(ma_vv, '') != ''";
                    break;
            }

            if (!string.IsNullOrEmpty(txtMa_vv.Text.Trim()))
            {
                filter = filter + " and Ma_vv  like '" + txtMa_vv.Text.Trim().Replace("'", "''") + "%'";
            };

            if (!string.IsNullOrEmpty(txtMaKH.Text.Trim()))
            {
                filter = filter + " and Ma_kh  like '" + txtMaKH.Text.Trim().Replace("'", "''") + "%'";
            };

            if (!string.IsNullOrEmpty(txtTk.Text.Trim()))
            {
                filter = filter + " and tk like '" + txtTk.Text.Trim().Replace("'", "''") + "%'";
            }

            if (!string.IsNullOrEmpty(txtTk_du.Text.Trim()))
            {
                filter = filter + " and tk_du like '" + txtTk_du.Text.Trim().Replace("'", "''") + "%'";
            }

            if (!string.IsNullOrEmpty(txtMaDVCS.Text)) filter = filter + " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            // Loc chung tu

            GridSearch._GenerateSQLString();
            // Only the first condition generated by the grid search is used, and only when it is
            // non-empty.
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter = filter + " and " + GridSearch.arrStrFilter[0];
                }
            }

            return filter;
        }

        /// <summary>
        /// Runs the query for the entered filter. The checks run in this order: both dates
        /// well-formed, both present, start not after end, account entered, account accepted by its
        /// lookup. The first failure shows its numbered message, focuses the field and returns with
        /// the form still open.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                //Kiem tra du lieu nhap
                if (TxtStartDateTime.IsValueValid == false)
                {
                    JalroTra.ExMessageBox.Show(3700, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.IsValueValid == false)
                {
                    JalroTra.ExMessageBox.Show(3705, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
                {
                    JalroTra.ExMessageBox.Show(3710, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
                {
                    JalroTra.ExMessageBox.Show(3715, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }

                if (Convert.ToDateTime(TxtStartDateTime.Value) > Convert.ToDateTime(TxtEndDateTime.Value))
                {
                    JalroTra.ExMessageBox.Show(3725, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }

                if (txtTk.Text.Trim() == "")
                {
                    JalroTra.ExMessageBox.Show(6529, JalroTra.StartupBase.SysObj, "Chưa vào tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTk.IsFocus = true;
                    return;
                }

                if (!txtTk.CheckLostFocus())
                {
                    JalroTra.ExMessageBox.Show(37311, JalroTra.StartupBase.SysObj, "Tài khoản không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTk.IsFocus = true;
                    return;
                }
                //Tao du lieu tu ngay - den ngay
                if (!isFirstLoad) StartUp.DataSourceReport.Tables.Remove("tbInfo");
                DataTable cInfo = new DataTable("tbInfo");
                cInfo.Columns.Add("StartDateTime");
                cInfo.Columns.Add("EndDateTime");
                // The dates' display text, not their values, goes to the report as the single
                // tbInfo row.
                cInfo.Rows.Add(new object[] { TxtStartDateTime.Text, TxtEndDateTime.Text });
                StartUp.DataSourceReport.Tables.Add(cInfo);
                //Lay dieu kien de truyen xuong store the
                string filter = GetFilter();
                // The form is hidden rather than closed: StartUp keeps this instance, shows it
                // again on Ctrl+L and closes it only after the grid closes.
                this.Hide();
                // 0 selects the first browse column list in StartUp.GetTableShow; any other value
                // selects the second.
                int kindReport = Convert.ToInt16(this.cbMauBaoCao2.Value);
                // On the first load this call shows the grid modally and does not return until the
                // grid is closed.
                StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value,
                    filter, kindReport, this.txtPS.Text);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }
        /// <summary>
        /// An emptied Ps field is reset to "*", which GetFilter treats as no Ps condition.
        /// </summary>
        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtPS.Text))
                txtPS.Value = "*";
        }

        // 15/04/2013 thay doi LostFocus thanh PreviewLostFocus
        private void txtMa_vv_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clears the name label when the code is blank or the lookup returned no row;
            // otherwise M_LAN "V" picks ten_vv, else ten_vv2.
            if (!string.IsNullOrEmpty( txtMa_vv.Text.Trim()) && txtMa_vv.RowResult != null)
            {
                
                if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenMa_vv.Text = txtMa_vv.RowResult["ten_vv"].ToString();
                }
                else
                {
                    lblTenMa_vv.Text = txtMa_vv.RowResult["ten_vv2"].ToString();
                }
            }
            else lblTenMa_vv.Text = "";
        }
        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTen_tk.Text = (txtTk.RowResult != null) ? JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString() : "";
        }

        private void txtTk_du_LostFocus(object sender, RoutedEventArgs e)
        {
            lblTen_tk_du.Text = (txtTk_du.RowResult != null) ? JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtTk_du.RowResult["ten_tk"].ToString() : txtTk_du.RowResult["ten_tk2"].ToString() : "";
        }

        // 15/04/2013 thay doi LostFocus thanh PreviewLostFocus
        private void txtMaKH_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty( txtMaKH.Text.Trim()) && txtMaKH.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenMaKH.Text = txtMaKH.RowResult["ten_kh"].ToString();
                }
                else
                {
                    lblTenMaKH.Text = txtMaKH.RowResult["ten_kh2"].ToString();
                }
            }
            else lblTenMaKH.Text = "";
        }
    }
}

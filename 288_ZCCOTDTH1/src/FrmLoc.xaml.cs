/*
 * Runs the filter dialog for a voucher report. It collects a date range and optional codes, then
 * turns them into a SQL condition string that starts with " and 1=1". On OK it checks the dates
 * and stores them as table tbInfo in StartUp.DataSourceReport. It then hides itself and calls
 * StartUp.CallGridVouchers. The form is reused: StartUp's Ctrl+L handler sets isFirstLoad to false
 * and shows it again, so a later OK refreshes the open browse instead of opening a new one.
 * Set_Filter limits the txtMa_td4 lookup to the prefix typed in txtMa_vv.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmReport;
using LorlaNor;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using SmErrorLib;
using System.Data;

namespace ZCCOTDTH1
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Stays true until the browse's Ctrl+L handler clears it. It decides whether the old
        /// tbInfo must be removed, and whether CallGridVouchers builds a new command and browse or
        /// refreshes the existing ones.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            BindingSysObj = StartupBase.SysObj;
            // StartUp.Run fills Loai_ps and Loc_ps from the command parameter before it constructs
            // this form.
            txtLoai_ps.Text = StartUp.Loai_ps;
            txtLoc_ps.Text = StartUp.Loc_ps;

        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtTk.SearchInit();
            // Shows the name of any account preloaded by SearchInit: ten_tk when option M_LAN is
            // "V", otherwise ten_tk2.
            this.lblTen_tk.Text = this.txtTk.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? this.txtTk.RowResult["ten_tk"].ToString() : this.txtTk.RowResult["ten_tk2"].ToString();

            txtNgay_ct1.Focus();
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "dmvv";

            // Replaces the value set in the constructor with "*". GetFilter only reacts to "1" or
            // "2", so at first no Ps_no/Ps_co condition is added.
            txtLoai_ps.Value = "*";
            // Scopes the ma_td4 lookup from the start, even before txtMa_vv is touched.
            Set_Filter();
           
        }
        /// <summary>
        /// Enter on a combo editor moves to the next control, like other editors, instead of being
        /// kept by the combo.
        /// </summary>
        protected override bool IsEnterToPassObject(Object sender)
        {
            if (sender is XamComboEditor)
                return true;
            return base.IsEnterToPassObject(sender);
        }

        public string GetFilter(){
          
                string filter = " and 1=1";
                #region Filter

            #region Filter_1

            // Single quotes are doubled so the text stays inside the SQL literal, and the trailing
            // % makes this a prefix match.
            if (!string.IsNullOrEmpty(txtMa_vv.Text))
                filter += " and ma_vv  like '" + txtMa_vv.Text.Trim().Replace("'", "''") + "%'";
            // No % is added here, so this is an exact match unless the user types wildcards.
            if (!string.IsNullOrEmpty(txtMa_td4.Text))
                filter += " and ma_td4  like '" + txtMa_td4.Text.Trim().Replace("'", "''") + "'";
            
            if (!string.IsNullOrEmpty(txtLoc_ps.Text))
            {
                // "0" keeps rows with an empty or null ma_td4 and "1" keeps rows with a value. Any
                // other text adds nothing.
                if(txtLoc_ps.Text.Equals("0"))
                    filter += " and ISNULL(ma_td4, '') = ''";
                else if (txtLoc_ps.Text.Equals("1"))
                    filter += " and ISNULL(ma_td4, '') != ''";
            }

            if (!string.IsNullOrEmpty(txtLoai_ps.Text))
            {
                // "1" keeps rows with a nonzero Ps_no and "2" keeps rows with a nonzero Ps_co.
                // Other values, such as "*", do not restrict.
                if (txtLoai_ps.Text.Equals("1"))
                {
                    filter += " and (Ps_no <> 0)";
                }
                else if (txtLoai_ps.Text.Equals("2"))
                {
                    filter += " and (Ps_co <> 0)";
                }
            }

            if (!string.IsNullOrEmpty(txtTk.Text))
                filter += " and dbo.InList(tk, '" + txtTk.Text.Trim().Replace("'", "''") + "', ',') = 1";

            if (!string.IsNullOrEmpty(txtTk_du.Text))
                filter += " and tk_du like '" + txtTk_du.Text.Trim().Replace("'", "''") + "%'";

            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
                filter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";


            #endregion Filter_1
                
            // Builds the grid-search conditions. Only the first entry of arrStrFilter is appended,
            // and only when it is non-empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0])){
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
                    
            }
            #endregion Filter
            return filter;
        }
        
        /// <summary>
        /// The checks run in order. The first one that fails shows its message and focuses the
        /// field, and no query runs.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!txtNgay_ct1.IsValueValid)
                {
                    ExMessageBox.Show(3700, StartupBase.SysObj, @"Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct1.Focus();
                }
                else if (!txtNgay_ct2.IsValueValid)
                {
                    ExMessageBox.Show(3705, StartupBase.SysObj, @"Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                }
                else if (txtNgay_ct1.Value == null || txtNgay_ct1.Value == DBNull.Value)
                {
                    ExMessageBox.Show(3710, StartupBase.SysObj, @"Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct1.Focus();
                }
                else if (txtNgay_ct2.Value == null || txtNgay_ct2.Value == DBNull.Value)
                {
                    ExMessageBox.Show(3715, StartupBase.SysObj, @"Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                }
                else if ((DateTime)txtNgay_ct1.Value > (DateTime)txtNgay_ct2.Value)
                {
                    ExMessageBox.Show(3725, StartupBase.SysObj, @"Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNgay_ct2.Focus();
                }
                else if (txtLoc_ps.Text.Trim() == "0" && txtTk.Text.Trim() == "")
                {
                    ExMessageBox.Show(1024, StartupBase.SysObj, @"Chưa vào danh sách tài khoản!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtTk.IsFocus = true;
                }
                else
                {
                    // From the second run on, tbInfo from the last run is still in the DataSet.
                    // Adding a second table with the same name would throw.
                    if(!isFirstLoad)
                        StartUp.DataSourceReport.Tables.Remove("tbInfo");
                    DataTable tbInfo = new DataTable("tbInfo");
                    tbInfo.Columns.Add("StartDateTime");
                    tbInfo.Columns.Add("EndDateTime");
                    // Stores the dates as displayed text, not as DateTime values.
                    tbInfo.Rows.Add(txtNgay_ct1.Text, txtNgay_ct2.Text);
                    StartUp.DataSourceReport.Tables.Add(tbInfo);
                    // The filter is read while the controls still hold the user's values.
                    string filter = GetFilter();
                    // The form is hidden, not closed, so Ctrl+L can show it again. On the first
                    // run the next call blocks while the browse is open.
                    this.Hide();
                    StartUp.CallGridVouchers(isFirstLoad, txtNgay_ct1.Value, txtNgay_ct2.Value, filter);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// An emptied field falls back to "1".
        /// </summary>
        private void txtLoai_ps_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtLoai_ps.Text))
                txtLoai_ps.Value = "1";
        }

        /// <summary>
        /// An emptied field falls back to "1".
        /// </summary>
        private void txtLoc_ps_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtLoc_ps.Text))
                txtLoc_ps.Value = "1";
        }

        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            // Picks the name column with the same M_LAN rule used in Form_Loaded.
            this.lblTen_tk.Text = this.txtTk.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? this.txtTk.RowResult["ten_tk"].ToString() : this.txtTk.RowResult["ten_tk2"].ToString();
        }

        private void txtTk_du_LostFocus(object sender, RoutedEventArgs e)
        {
            this.lblTen_tk_du.Text = this.txtTk_du.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? this.txtTk_du.RowResult["ten_tk"].ToString() : this.txtTk_du.RowResult["ten_tk2"].ToString();
        }

        private void txtMa_td4_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // The label is filled only when there is text and the lookup returned a row. Otherwise
            // it is cleared.
            if (!string.IsNullOrEmpty(txtMa_td4.Text.Trim()) && txtMa_td4.RowResult!= null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTen_ma_td4.Text = txtMa_td4.RowResult["ten_td"].ToString();
                    
                }
                else
                {
                    lblTen_ma_td4.Text = txtMa_td4.RowResult["ten_td"].ToString();
                }
            }
            else
                lblTen_ma_td4.Text = "";
        }

        private void txtMa_vv_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Uses ten_vv when M_LAN is "V", otherwise ten_vv2.
            if (!string.IsNullOrEmpty(txtMa_vv.Text.Trim()) && txtMa_vv.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTen_vv.Text = txtMa_vv.RowResult["ten_vv"].ToString();
                }
                else
                {
                    lblTen_vv.Text = txtMa_vv.RowResult["ten_vv2"].ToString();
                }
            }
            else
            {
                lblTen_vv.Text = "";
            }
            // Rescopes the ma_td4 lookup to the code just entered.
            Set_Filter();
        }

        private void txtMa_td4_PreviewGotFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Recomputes on entry as well, in case txtMa_vv changed without losing focus.
            Set_Filter();
        }

        private void Set_Filter()
        {
            // Restricts the lookup to ma_vv values that start with the typed code. " 1 = 1 "
            // removes the restriction when the code is empty.
            if (!string.IsNullOrEmpty(txtMa_vv.Text.Trim()))
                txtMa_td4.Filter = " ma_vv like '" + txtMa_vv.Text.Trim().Replace("'", "''") + "%'";
            else
                txtMa_td4.Filter = " 1 = 1 ";
        }
    }
}

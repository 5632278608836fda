/*
 * A filter dialog that collects a date range, a ma_kho, a ma_vv, a ma_dvcs prefix and extra grid
 * search conditions, then hands them to StartUp.CallGridVouchers. On OK it checks the dates and
 * rebuilds a one-row tbInfo table in StartUp.DataSourceReport with the entered codes and their
 * names. It then builds a WHERE-style string through GetFilter, hides itself and calls StartUp.
 * The name labels are filled from each lookup's RowResult, using the ten_* column when
 * StartupBase.M_LAN is V and the ten_*2 column otherwise.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmReport;
using LorlaNor;
using SmErrorLib;
using System.Data;
using Infragistics.Windows.Controls;


namespace ZCINSO2
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport.FormFilter
    {
        #region Field
        string M_LAN;
        /// <summary>
        /// Public flag read on OK and passed on to CallGridVouchers. When false, the earlier tbInfo
        /// is removed before the new one is added. When true, none is removed, so a second tbInfo
        /// added to the same DataSet would throw a DuplicateNameException.
        /// </summary>
        public bool isFirstLoad = true;
        #endregion

        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
        }

        #region Event Procedures
        /// <summary>
        /// If txtKho already holds a code when the form opens, SearchInit resolves its RowResult so
        /// the warehouse name label is filled without a lost-focus event. Any exception is logged
        /// through ErrorLog, not rethrown.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
                if (!String.IsNullOrEmpty(txtKho.Text.Trim()))
                {
                    this.txtKho.SearchInit();
                    if (this.txtKho.RowResult != null)
                    {
                        if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        {
                            this.lblTenKho.Text = this.txtKho.RowResult["ten_kho"].ToString();
                        }
                        else
                        {
                            this.lblTenKho.Text = this.txtKho.RowResult["ten_kho2"].ToString();
                        }
                    }
                }

                GridSearch.SysObj = StartupBase.SysObj;
                // Points the grid search control at v_INSO1T; GetFilter later asks it for its
                // generated condition.
                GridSearch.tableList = "v_INSO1T";
                this.TxtStartDateTime.Focus();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }  
        }

        /// <summary>
        /// Starts from "1=1" so each present field can be appended with AND, and an empty form
        /// yields "1=1". Codes are prefix matches with single quotes doubled. For example, txtKho
        /// K1 and txtMaDVCS 01 give: 1=1  AND ma_kho LIKE 'K1%' and ma_kho IN ( SELECT ma_kho FROM
        /// dmkho where ma_dvcs like  '01%').
        /// </summary>
        public string GetFilter()
        {
            string stf = "1=1";
            if (!string.IsNullOrEmpty(this.txtKho.Text))
            {
                stf = stf + "  AND ma_kho LIKE '" + this.txtKho.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(this.txtMavv.Text))
            {
                stf = stf + "  AND ma_vv LIKE '" + this.txtMavv.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(this.txtMaDVCS.Text))
            {
                stf = stf + " and ma_kho IN ( SELECT ma_kho FROM dmkho where ma_dvcs like  '" + this.txtMaDVCS.Text.Replace("'", "''") + "%')";
            }

            // _GenerateSQLString has to run before arrStrFilter is read; only its first element is
            // appended, and only when it is not empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    stf = stf + " and " + GridSearch.arrStrFilter[0];
                }
            }

            return stf;

        }

        /// <summary>
        /// The checks run in order and each failure shows a message with its own code, focuses the
        /// offending field and returns. This leaves tbInfo and the form unchanged. A start date
        /// after the end date focuses the end date.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2025, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.TxtStartDateTime.Focus(); return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2030, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.TxtEndDateTime.Focus(); return;
                }
                if (TxtStartDateTime.Value == System.DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(2035, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.TxtStartDateTime.Focus(); return;
                }
                if (TxtEndDateTime.Value == System.DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(2040, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.TxtEndDateTime.Focus(); return;
                }
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2050, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.TxtEndDateTime.Focus(); return;
                }

                if (!isFirstLoad) StartUp.DataSourceReport.Tables.Remove("tbInfo");
                DataTable dtInfo = new DataTable("tbInfo");
                // Eight untyped columns; the row below fills them in this same order.
                dtInfo.Columns.Add("StartDateTime"); dtInfo.Columns.Add("EndDateTime"); dtInfo.Columns.Add("ma_kho"); dtInfo.Columns.Add("ten_kho");  dtInfo.Columns.Add("ten_kho2");  dtInfo.Columns.Add("ma_vv"); dtInfo.Columns.Add("ten_vv"); dtInfo.Columns.Add("ten_vt2");
                // ten_kho2 is blank when no kho is entered or its lookup found no row. ten_vv2 is
                // blank only when ma_vv is empty.
                dtInfo.Rows.Add(new object[] {
                    this.TxtStartDateTime.Text, 
                    this.TxtEndDateTime.Text,
                    this.txtKho.Text.Trim(),  this.lblTenKho.Text.Trim(), (string.IsNullOrEmpty(txtKho.Text.Trim()) || txtKho.RowResult == null) ? "" : txtKho.RowResult["ten_kho2"].ToString().Trim(),
                    this.txtMavv.Text.Trim(), this.lblTenVV.Text.Trim(), string.IsNullOrEmpty(txtMavv.Text.Trim()) ? "" : txtMavv.RowResult["ten_vv2"].ToString().Trim()
                });
                StartUp.DataSourceReport.Tables.Add(dtInfo);
                // Only a cbMauBaoCao2 value of "1" clears isFreeSheet; any other value keeps it
                // true.
                bool isFreeSheet = true;
                if (this.cbMauBaoCao2.Value.ToString().Equals("1"))
                    isFreeSheet = false;
                /// Giấu FrmLoc khi call GridVouchers
                this.Hide();

                // The filter is read from the controls after hiding; the start and end dates are
                // passed as the editors' raw Value objects.
                string stfilter = GetFilter();

                StartUp.CallGridVouchers(this.isFirstLoad, this.txtKho.Text, this.lblTenKho.Text, 
                    TxtStartDateTime.Value,TxtEndDateTime.Value, stfilter, isFreeSheet);
                

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// The label is cleared when the code is empty or the lookup found no row. M_LAN is trimmed
        /// and upper-cased here, so "v" also selects ten_kho.
        /// </summary>
        private void txtKho_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txtKho.Text.Trim()) && this.txtKho.RowResult != null)
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenKho.Text = this.txtKho.RowResult["ten_kho"].ToString();
                }
                else
                {
                    lblTenKho.Text = this.txtKho.RowResult["ten_kho2"].ToString();
                }
            }
            else lblTenKho.Text = "";
        }

        /// <summary>
        /// Unlike the kho handler, M_LAN must equal "V" exactly. If a code is typed but RowResult
        /// is null, lblTenVV keeps its previous text.
        /// </summary>
        private void txtMavv_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.txtMavv.Text))
            {
                if (this.txtMavv.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        this.lblTenVV.Text = this.txtMavv.RowResult["ten_vv"].ToString();
                    else
                        this.lblTenVV.Text = this.txtMavv.RowResult["ten_vv2"].ToString();
                }
            }
            else
            {
                this.lblTenVV.Text = string.Empty;
            }
        }
        #endregion
    }

}

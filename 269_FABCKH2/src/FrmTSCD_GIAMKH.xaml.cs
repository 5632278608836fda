/*
 * Filter dialog for a report: the user enters a year (txtnam), a period (txtky1) and optional
 * codes, and on OK the input is checked, a tbInfo table is put into StartUp.DataSourceReport,
 * M_ngay_ct1 and the Report properties are set, and StartUp.CallGridVouchers runs the query.
 * GetFilter turns the code boxes and the GridSearch conditions into a SQL condition string, which
 * StartUp also reuses when it refreshes. While isFirstLoad is true, OK opens the browse grid; once
 * StartUp sets it to false, OK only refreshes the grid that is already open. Value-change handlers
 * show the dates of the chosen period, and lost-focus handlers show the name of the picked code.
 */
using System;
using JalroTra;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using SmReport;
using LorlaNor;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors.Events;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows;
using System.Windows.Input;

namespace FABCKH2
{
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Read by OK. StartUp sets it to false when the browse reopens this form, so later runs
        /// refresh the grid instead of building a new one.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
           


            #region [X]
            SysFunc.LoadIcon(this);
            // OK writes M_ngay_ct1 through BindingSysObj, so it must point to the shared SysObj
            // before the form is used.
            BindingSysObj = StartupBase.SysObj;

            #endregion
            
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {


            // GridSearch needs its SysObj and table list set here, before GetFilter asks it to
            // build its condition.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_dmts";


            #region [X]
            // Prefills the year from the M_NGAY_CT1 value; a value that cannot convert to DateTime
            // throws here.
            txtnam.Text = System.Convert.ToDateTime(M_NGAY_CT1).Year.ToString();

            #endregion
            txtnam.Focus();
        }

        /// <summary>
        /// Starts from 1 = 1 so each optional condition can be appended with "and". Codes match as
        /// prefixes and single quotes are doubled, so txtLTS A'B gives: and loai_ts LIKE 'A''B%'.
        /// </summary>
        public string GetFilter()
        {
            string filter = " 1 = 1 ";

            if (!string.IsNullOrEmpty(txtLTS.Text))
            {
                filter += " and loai_ts LIKE '" + txtLTS.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtTS.Text))
            {
                filter += " and so_the_ts LIKE '" + txtTS.Text.Replace("'", "''") + "%'";
            }
            if (!String.IsNullOrEmpty(txtMaDVCS.Text.Trim())) filter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";
            // Must run before arrStrFilter is read. Only its first entry is used, and only when it
            // is not empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
            }

            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checks run in order and stop at the first failure: empty year, period outside
                // 1..12, then year outside 1900..2078. The failing box gets focus and the form
                // stays open.
                if (string.IsNullOrEmpty(txtnam.Text))
                {
                    ExMessageBox.Show(50, StartupBase.SysObj, "Kỳ lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtnam.Focus();
                }
                else if (Convert.ToDecimal(txtky1.Value) < 1 || Convert.ToDecimal(txtky1.Value) > 12)
                {
                    ExMessageBox.Show(60, StartupBase.SysObj, "Từ kỳ phải từ 1 đến 12!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtky1.Focus();
                }
                else if (Convert.ToDecimal(txtnam.Value) < 1900 || Convert.ToDecimal(txtnam.Value) > 2078)
                {
                    ExMessageBox.Show(75, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtnam.Focus();
                }
                else
                {
                    // Clearing all tables also drops the previous tbDetail. CallGridVouchers adds
                    // the new one, and F7 later fills tbInfo.
                    StartUp.DataSourceReport.Tables.Clear();
                    DataTable dtInfo = new DataTable("tbInfo");
                    dtInfo.Columns.Add("Nam");
                    dtInfo.Columns.Add("Ky1");

                    StartUp.DataSourceReport.Tables.Add(dtInfo);
                    string filter = GetFilter();
                    // Hidden, not closed. On first load CallGridVouchers blocks in the browse
                    // dialog and closes this form itself afterwards.
                    this.Hide();
                    bool KindReport = true;
                    // Template value 1 makes KindReport false, which StartUp maps to layout 2. Any
                    // other value gives layout 1.
                    if (cbMauBaoCao2.Value.ToString().Equals("1"))
                        KindReport = false;

                    // The date is built from year and period, whatever the current culture. Period
                    // 3 of 2024 gives 1 Mar 2024.
                    BindingSysObj.SetSysvar("M_ngay_ct1", new DateTime(Convert.ToInt32(txtnam.Text.Trim()), Convert.ToInt32(txtky1.Text.Trim()), 1));

                    Report.Properties["M_NAM"] = txtnam.Value;
                    Report.Properties["M_KY"] = txtky1.Value;
                    // Stopped gives "0", fully depreciated gives "1", both give "0,1" and neither
                    // gives an empty string.
                    string Thoi_kh = "";
                    if (chkStoppedDeprecuation.IsChecked==true)
                        Thoi_kh = "0";
                    if (chkFullydepreciated.IsChecked==true)
                        Thoi_kh += (string.IsNullOrEmpty(Thoi_kh) ? "" : ",") + "1";

                    StartUp.CallGridVouchers(isFirstLoad, txtnam.Text, txtky1.Text, txtBpTS.Text.Trim(),Thoi_kh, filter, KindReport); ;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        private void NamKy1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // Shows the date range only when the year is 1900..2079 and the period is 1..12.
                // Non-numeric text makes Convert.ToInt32 throw, and the catch logs it.
                if (!string.IsNullOrEmpty(txtnam.Text) && Convert.ToInt32(txtnam.Text.Trim()) > 0 && Convert.ToInt32(txtnam.Text.Trim()) >= 1900 && Convert.ToInt32(txtnam.Text.Trim()) <= 2079
                   && !string.IsNullOrEmpty(txtky1.Text) && Convert.ToInt32(txtky1.Text.Trim()) >= 1 && Convert.ToInt32(txtky1.Text.Trim()) <= 12)
                {
                    DateTime tu_ngay = NgayTC.StartOfPeriod(int.Parse(txtnam.Text.ToString()), int.Parse(txtky1.Text.Trim()));
                    DateTime den_ngay = NgayTC.EndOfPeriod(int.Parse(txtnam.Text.ToString()), int.Parse(txtky1.Text.Trim()));
                    lblTuDen1.Text = tu_ngay.ToShortDateString() + " -> " + den_ngay.ToShortDateString();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void NamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Both editors share one handler body.
            NamKy1_ValueChanged(sender, e);
        }

        /// <summary>
        /// Selecting all the text lets typing replace the old value.
        /// </summary>
        private void NamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as XamMaskedEditor).SelectAll();
        }

        /// <summary>
        /// Shows the looked-up name in the language set by M_LAN: column ten_loai when it is V,
        /// ten_loai2 otherwise. When there is no lookup result, the name is cleared. The two
        /// handlers below follow the same rule for their own columns.
        /// </summary>
        private void txtLTS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtLTS.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    txtten_plts.Text = txtLTS.RowResult["ten_loai"].ToString();
            else
                txtten_plts.Text = txtLTS.RowResult["ten_loai2"].ToString();
            }
            else
                txtten_plts.Text = "";

          
           
        }

        private void txtBpTS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtBpTS.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts"].ToString();
                else
                    txtten_Bpts.Text = txtBpTS.RowResult["ten_bpts2"].ToString();
            }
            else
                txtten_Bpts.Text = "";
            
          
        }

        private void txtTS_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtTS.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    txtten_ts.Text = txtTS.RowResult["ten_ts"].ToString();
                else
                    txtten_ts.Text = txtTS.RowResult["ten_ts2"].ToString();
            }
            else
                txtten_ts.Text = "";

           
           
        }
    }


}

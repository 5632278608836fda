/*
 * Collects a year, a start and end period, a unit code and grid search conditions, checks them,
 * and hands them to StartUp to load the report. On load it fills the year and end period from
 * M_NGAY_CT1 and M_NGAY_CT2 and points the search grid at the v_dmts list. On OK it checks the
 * inputs in a fixed order and stops at the first bad one with a message and focus. Otherwise it
 * rebuilds the report data set around an empty tbInfo table, stores the date range and periods,
 * hides itself and calls StartUp.CallGridVouchers. Changing the year or a period refreshes the
 * start and end date labels.
 */
using JalroTra;
using SmErrorLib;
using LorlaNor;
using SysLib;
using System;
using System.Data;
using System.Windows;
using SmReport;

namespace Facdpsts
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Passed to StartUp.CallGridVouchers on every OK; nothing in this form changes it.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid needs the shared remote object and its table list before GetFilter asks it
            // to generate SQL.
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "v_dmts";

            // Only the year of M_NGAY_CT1 and the month of M_NGAY_CT2 are used, so the start
            // period keeps the editor's own default.
            txtnam.Text = Convert.ToDateTime(M_NGAY_CT1).Year.ToString();
            txtky2.Value = Convert.ToDateTime(M_NGAY_CT2).Month.ToString();

            txtnam.Focus();
        }
        public string GetFilter()
        {
            // Starting with an always-true term lets each condition be appended with " and ". Unit
            // text A'B gives " 1 = 1  and ma_dvcs like 'A''B%'", a prefix match with the quote
            // doubled.
            String filter = " 1 = 1 ";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim())) filter += " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            // Filling arrStrFilter comes first; only its first entry is used, and a null array or
            // empty entry leaves the filter unchanged.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter = filter + " and " + GridSearch.arrStrFilter[0];
                }
            }           
            return filter;
        }
        //Man hinh loc                
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Any exception from checking or launching the report is logged through
            // ErrorLog.CatchMessage and not rethrown.
            try
            {
                // Checks run in order: empty year, start period 1 to 12, end period 1 to 12, start
                // not after end, year 1900 to 2078. With start 5 and end 3 the fourth check fires
                // and focus returns to the start period.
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
                else if (Convert.ToDecimal(txtky2.Value) < 1 || Convert.ToDecimal(txtky2.Value) > 12)
                {
                    ExMessageBox.Show(65, StartupBase.SysObj, "Đến kỳ phải từ 1 đến 12!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtky2.Focus();
                }
                else if (Convert.ToDecimal(txtky1.Value) > Convert.ToDecimal(txtky2.Value))
                {
                    ExMessageBox.Show(70, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtky1.Focus();
                }                
                else if (Convert.ToDecimal(txtnam.Value) < 1900 || Convert.ToDecimal(txtnam.Value) > 2078)
                {
                    ExMessageBox.Show(75, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtnam.Focus();
                }
                else
                {
                    // Clearing every table first leaves tbInfo as the only table. Nam, Ky1 and Ky2
                    // are untyped columns and all the totals are decimal.
                    StartUp.DataSourceReport.Tables.Clear();
                    DataTable tmp = new DataTable("tbInfo");
                    tmp.Columns.Add("Nam"); tmp.Columns.Add("Ky1"); tmp.Columns.Add("Ky2");
                    tmp.Columns.Add("t_nguyen_gia_dk", typeof(decimal)); tmp.Columns.Add("t_nguyen_gia_tang", typeof(decimal)); tmp.Columns.Add("t_nguyen_gia_giam", typeof(decimal));
                    tmp.Columns.Add("t_nguyen_gia_ck", typeof(decimal)); tmp.Columns.Add("t_gt_kh_dk", typeof(decimal)); tmp.Columns.Add("t_gt_kh_tang", typeof(decimal));
                    tmp.Columns.Add("t_gt_kh_giam", typeof(decimal)); tmp.Columns.Add("t_gt_kh_ck", typeof(decimal)); tmp.Columns.Add("t_gt_kh_ky", typeof(decimal));

                    tmp.Columns.Add("t_gt_cl_dk", typeof(decimal)); tmp.Columns.Add("t_gt_cl_ck", typeof(decimal)); tmp.Columns.Add("t_nguyen_gia_tg", typeof(decimal));
                    tmp.Columns.Add("t_gt_kh_tg", typeof(decimal));
                    StartUp.DataSourceReport.Tables.Add(tmp);

                    // The filter is read from the grid before the form is hidden.
                    string filter = GetFilter();

                    //Hide filter
                    Hide();

                    //show report                            
                    bool isPostSql = true;
                    // Only the value "1" in cbMauBaoCao2 turns isPostSql off; any other value
                    // keeps it on.
                    if (cbMauBaoCao2.Value.ToString().Equals("1")) isPostSql = false;

                    // The date is built from year and period, so period 3 of 2024 gives 1 Mar 2024.
                    BindingSysObj.SetSysvar("M_ngay_ct1", new System.DateTime(System.Convert.ToInt32(txtnam.Text.Trim()), System.Convert.ToInt32(txtky1.Text.Trim()), 1));
                    // The last day of the end period comes from DaysInMonth. For example, period 2
                    // of 2024 gives 29, so the date is 29 Feb 2024.
                    BindingSysObj.SetSysvar("M_ngay_ct2", new System.DateTime(System.Convert.ToInt32(txtnam.Text.Trim()), System.Convert.ToInt32(txtky2.Text.Trim()), System.DateTime.DaysInMonth(System.Convert.ToInt32(txtnam.Text), System.Convert.ToInt32(txtky2.Text.Trim()))));                    

                    // The report gets the raw editor values, while CallGridVouchers below gets
                    // their text.
                    Report.Properties["M_NAM"] = txtnam.Value;
                    Report.Properties["M_KY1"] = txtky1.Value;
                    Report.Properties["M_KY2"] = txtky2.Value;                    

                    StartUp.CallGridVouchers(isFirstLoad, txtnam.Text, txtky1.Text, txtky2.Text, filter, isPostSql);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }     

        #region ---- Event: Ngay ~ Year ~ month ----

        private void NamKy1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                // The && chain stops at an empty box before any conversion runs; text that is not
                // a number throws and is logged. This label accepts years 1900 to 2079.
                if (!String.IsNullOrEmpty(txtnam.Text) && Convert.ToInt32(txtnam.Text.Trim()) > 0 && Convert.ToInt32(txtnam.Text.Trim()) >= 1900 && Convert.ToInt32(txtnam.Text.Trim()) <= 2079 &&
                    !String.IsNullOrEmpty(txtky1.Text) && Convert.ToInt32(txtky1.Text.Trim()) >= 1 && Convert.ToInt32(txtky1.Text.Trim()) <= 12)
                {
                    // The label shows the date returned by NgayTC.StartOfPeriod in the current
                    // culture's short date format.
                    DateTime tungay = NgayTC.StartOfPeriod(int.Parse(txtnam.Text.ToString()), int.Parse(txtky1.Text.Trim()));
                    lblTuDen1.Text = tungay.ToShortDateString();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void NamKy2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (!String.IsNullOrEmpty(txtnam.Text) && Convert.ToInt32(txtnam.Text.Trim()) > 0 && Convert.ToInt32(txtnam.Text.Trim()) >= 1900 && Convert.ToInt32(txtnam.Text.Trim()) <= 2079 &&
                    !String.IsNullOrEmpty(txtky2.Text) && Convert.ToInt32(txtky2.Text.Trim()) >= 1 && Convert.ToInt32(txtky2.Text.Trim()) <= 12)
                {
                    // Same as the start label, using NgayTC.EndOfPeriod for the end period.
                    DateTime denngay = NgayTC.EndOfPeriod(int.Parse(txtnam.Text.ToString()), int.Parse(txtky2.Text.Trim()));
                    lblTuDen2.Text = denngay.ToShortDateString();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        //Ngay ~ Year ~ month
        private void NamKy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A year change affects both dates, so both labels are refreshed, each guarded by its
            // own checks.
            NamKy1_ValueChanged(sender, e);
            NamKy2_ValueChanged(sender, e);
        }

        /// <summary>
        /// Selecting all text on focus lets typing replace the whole value.
        /// </summary>
        private void NamKy_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.XamMaskedEditor).SelectAll();
        }

        #endregion

    }
}

/*
 * A WPF filter window that collects a date range, an optional range of order numbers, a text for
 * ma_dvcs and grid-search conditions, then passes them to StartUp.QueryData. Accepting runs its
 * checks in a fixed order, and the first failure shows a message and moves focus back to the
 * offending box. Once every check passes, GetFilter builds the two SQL fragments, StartUp.dtInfo
 * is refilled, and the window hides before the query runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using LorlaNor;
using SmReport;
using Infragistics.Windows.Editors;
using System.Windows.Input;

namespace COSXLSX.BKLSX
{
    public partial class FormLoc : FormFilter
    {
        #region Field

        /// <summary>
        /// Passed unchanged to StartUp.QueryData; nothing in this class changes it.
        /// </summary>
        public bool isFirstLoad = true;
        /// <summary>
        /// Both are rebuilt by GetFilter on each accept.
        /// </summary>
        public string filter1 = string.Empty, filter2 = string.Empty;
        public string solsx_tu = string.Empty, solsx_den = string.Empty;
        /// <summary>
        /// Registered under the name ReadOnlyMaDVCS with Window as owner and a default of true; the
        /// MaDVCS property reads and writes it.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty =
           DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window), new PropertyMetadata(true));

        #endregion

        #region Constructor
        public FormLoc()
        {
            InitializeComponent();
            this.BindingSysObj = StartupBase.SysObj;
        }
        #endregion
        #region Property

        public bool MaDVCS
        {
            set { SetValue(MaDVCSProperty, value); }
            get { return (bool)GetValue(MaDVCSProperty); }
        }

        #endregion
        #region Events

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            TxtStartDateTime.Focus();
            // The grid receives the same system object the constructor bound, and the two view
            // names are separated by a semicolon.
            GridSearch.SysObj = this.BindingSysObj;
            GridSearch.tableList = "v_lsxph;v_lsxct";
            SysFunc.LoadIcon(this);
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // The type must match exactly, so a subclass of TextBoxAutoComplete skips this check;
            // if the parent control rejects the pending value, the accept is abandoned.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
            {
                TextBoxAutoComplete myTbAutoComplete = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (myTbAutoComplete.ParentControl != null)
                    if (!myTbAutoComplete.ParentControl.CheckLostFocus())
                        return;
            }

            if (!TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Ngày lọc lệnh sản xuất không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
            }
            else
            {
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(15, StartupBase.SysObj, "Ngày lọc lệnh sản xuất không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else
                {
                    if (this.TxtStartDateTime.Value == null || this.TxtStartDateTime.Value == DBNull.Value)
                    {
                        ExMessageBox.Show(20, StartupBase.SysObj, "Ngày lọc lệnh sản xuất không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        TxtStartDateTime.Focus();
                    }
                    else
                    {
                        if (this.TxtEndDateTime.Value == null || this.TxtEndDateTime.Value == DBNull.Value)
                        {
                            ExMessageBox.Show(25, StartupBase.SysObj, "Ngày lọc lệnh sản xuất không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            TxtEndDateTime.Focus();
                        }
                        else
                        {
                            // The casts rely on both values being non-null, which the previous two
                            // checks ensure; equal dates are accepted.
                            if ((DateTime)this.TxtStartDateTime.Value > (DateTime)this.TxtEndDateTime.Value)
                            {
                                ExMessageBox.Show(35, StartupBase.SysObj, "Ngày lọc lệnh sản xuất không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                TxtEndDateTime.Focus();
                            }
                            else
                            {
                                GetFilter();

                                // Both bounds are reset first, so blank or whitespace-only boxes
                                // leave them empty.
                                solsx_tu = ""; solsx_den = ""; 
                                if (txtTuSo.Text.Trim() != "") solsx_tu = txtTuSo.Text.Trim();
                                if (txtDenSo.Text.Trim() != "") solsx_den = txtDenSo.Text.Trim();

                                // Clearing first leaves dtInfo holding one row, the display texts
                                // of the latest range.
                                StartUp.dtInfo.Rows.Clear();
                                StartUp.dtInfo.Rows.Add(new object[] { TxtStartDateTime.Text, TxtEndDateTime.Text });
                                // Hide keeps the window instance and its field values alive,
                                // unlike Close.
                                this.Hide();
                                StartUp.QueryData(isFirstLoad, this.TxtStartDateTime.Value, this.TxtEndDateTime.Value, solsx_tu, solsx_den, filter1, filter2);
                            }
                        }
                    }
                }
            }
        }

        public void GetFilter()
        {
            filter1 = string.Empty;
            filter2 = string.Empty;
            int maxLength = this.BindingSysObj.GetDatabaseFieldLength("so_ct");

            // Starting with "1=1" lets every later condition be appended with a leading "and".
            filter1 = " and 1=1 ";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text))
                filter1 += " and ma_dvcs LIKE '%" + txtma_dvcs.Text.Replace(" ", "").Replace("'", "''") + "%'";

            // This call must come before reading arrStrFilter, which it fills.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                // Element 0 extends filter1 and element 1 extends filter2; filter2 stays empty
                // when the grid gives no second condition.
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    filter1 = filter1 + " and " + GridSearch.arrStrFilter[0];
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[1]))
                    filter2 = filter2 + " and " + GridSearch.arrStrFilter[1];
            }

        }

        /// <summary>
        /// Every branch wraps the value in single quotes.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string sql = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    // Apostrophes are doubled, so O'Neil becomes 'O''Neil'.
                    sql = string.Format("'{0}'", ((string)value).Replace("'", "''"));
                    break;

                case "System.DateTime":
                    // A DateTime is written as eight digits: year, month, then day.
                    sql = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    // Other types use their default formatting, so the integer 42 becomes '42'.
                    sql = string.Format("'{0}'", value);
                    break;
            }

            return sql;
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window without running the query.
            if (e.Key.Equals(Key.Escape))
                this.Close();
        }

        #endregion


    }
}

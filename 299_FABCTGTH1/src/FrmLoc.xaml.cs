/*
 * Filter dialog for the report, where the user enters a year, a from-period, a to-period,
 * txtnh_ts, a txtMaDVCS prefix and extra GridSearch conditions. On OK the input is checked and a
 * where-clause is built from txtMaDVCS and the grid conditions. txtnh_ts and one grid value are
 * then stored in StartUp statics, and StartUp.CallGridReport runs with the parsed numbers. Leaving
 * either period box fills its label with the start or end date of that period.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Data;
using SmErrorLib;
using System.Linq;

namespace FABCTGTH1
{
    public partial class FrmLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Passed to StartUp.CallGridReport on each OK; this form does not change it.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            // Required to initialize variables
            InitializeComponent();

            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }
        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The year defaults to the current year. The period handlers run only when their boxes
            // already hold text, to show the matching date labels.
            txtNam.Text = DateTime.Now.Year.ToString();
            txtNam.Focus();

            if (!string.IsNullOrEmpty(txtTuKy.Text.Trim()))
                txtTuKy_LostFocus(null, null);
            if (!String.IsNullOrEmpty(txtDenKy.Text.Trim()))
                txtDenKy_LostFocus(null, null);

            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
        }
        /// <summary>
        /// Checks run in this order and stop at the first failure: both periods must parse as
        /// integers, from must not exceed to, the year must lie in 1900..2078, and txtnh_ts must
        /// not be blank. A failure shows a message by number with the given fallback text, moves
        /// focus to the field and returns false.
        /// </summary>
        public bool validateInput()
        {
            int val = 0;
            if (!int.TryParse(txtTuKy.Text.Trim(), out val))
            {
                ExMessageBox.Show(175, StartupBase.SysObj, "Từ kỳ không hợp lệ!");
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }
            if (!int.TryParse(txtDenKy.Text.Trim(), out val))
            {
                ExMessageBox.Show(180, StartupBase.SysObj, "Từ kỳ không hợp lệ!");
                txtDenKy.Focus();
                txtDenKy.SelectAll();
                return false;
            }
            if (int.Parse(txtTuKy.Text.Trim()) > int.Parse(txtDenKy.Text.Trim()))
            {
                ExMessageBox.Show(185, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!");
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }
            // For example, 1899 or 2079 fails, while 1900 and 2078 pass.
            if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(190, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu");
                txtNam.Focus();
                return false;
            }
            if (txtnh_ts.Text.Trim() == "")
            {
                ExMessageBox.Show(1905, StartupBase.SysObj, "Chưa vào nhóm tài sản!", "Xac nhan nhap lieu");
                txtnh_ts.IsFocus = true;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the always-true clause " 1=1 " with nothing added.
        /// </summary>
        public string getCondition()
        {

            string result = " 1=1 ";
         
            return result;
        }

        public string getFilter()
        {
            // For a grid row whose column_id is tk_ck, its giatri1 is copied to StartUp.g_ma_bpsd,
            // and then the row is deleted from the view before GridSearch._GenerateSQLString is
            // called. On a later call the row is already gone, so g_ma_bpsd keeps its earlier
            // value.
            var rowView = GridSearch.GrdSearch.DataSource as DataView;
            var tk_ck = (from row in rowView.Cast<DataRowView>()
                         where row["column_id"].ToString().Trim() == "tk_ck"
                         select row);
            var firstOrDefault = tk_ck.FirstOrDefault();
            if (firstOrDefault != null)
            {
                StartUp.g_ma_bpsd = firstOrDefault["giatri1"].ToString();
                firstOrDefault.Delete();
            }

            // Starting from " 1=1 " lets each condition be added with " and ". A txtMaDVCS of A'B
            // gives " 1=1  and ma_dvcs like 'A''B%'", a prefix match with the quote doubled.
            String result = " 1=1 ";
            if (!String.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                result = result + " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            GridSearch._GenerateSQLString();

            // Only the first entry of arrStrFilter is used, and only when the array exists and
            // that entry is non-empty.
            if (GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    result += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return result;
        }

        /// <summary>
        /// Produces a quoted SQL literal chosen by the runtime type name. Strings have each '
        /// doubled, DateTime becomes yyyyMMdd, and anything else uses its default formatting. A
        /// null value of type System.String throws at Replace.
        /// </summary>
        public string ConvertDataToSql(object value, System.Type ValueType)
        {
            string sqlString = string.Empty;
            switch (ValueType.ToString())
            {
                case "System.String":
                    sqlString = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    sqlString = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    sqlString = string.Format("'{0}'", value);
                    break;
            }
            return sqlString;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // If focus sits in a TextBoxAutoComplete whose ParentControl is set, that
                // control's CheckLostFocus runs first, and a false result cancels OK before
                // validation.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                {
                    TextBoxAutoComplete control = (TextBoxAutoComplete)Keyboard.FocusedElement;
                    if (control.ParentControl != null)
                    {
                        if (!control.ParentControl.CheckLostFocus())
                        {
                            return;
                        }
                    }
                }
                if (validateInput())
                {
                    // getFilter sets StartUp.g_ma_bpsd as a side effect and g_nh_ts is stored just
                    // after, so both are in place when CallGridReport runs. cbMau_bc.Value is
                    // turned into text and parsed as a bool, so it must read True or False.
                    string Filter = getFilter();
                    StartUp.g_nh_ts = txtnh_ts.Text.Trim();
                    this.Hide();
                    StartUp.CallGridReport(isFirstLoad, int.Parse(txtNam.Text.Trim()), int.Parse(txtTuKy.Text.Trim()), int.Parse(txtDenKy.Text.Trim()), Filter, bool.Parse((cbMau_bc.Value).ToString()));
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above, such as a parse failure, goes to
                // ErrorLog.CatchMessage. If it happens after Hide, the form remains hidden.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
            txtNam.SelectAll();
        }

        private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtTuKy.SelectAll();
        }

        /// <summary>
        /// A blank box is filled with the current month. The label is set from
        /// LorlaNor.NgayTC.StartOfPeriod only when both period and year parse and the period is 1
        /// to 12. Otherwise, for example with 13 or a non-numeric year, the label keeps its
        /// previous text.
        /// </summary>
        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtTuKy.Text.Trim().ToString()))
            {
                txtTuKy.Text = DateTime.Now.Month.ToString();
            }
            int tuKy, nam;
            if (int.TryParse(txtTuKy.Text.Trim(), out tuKy) && int.TryParse(txtNam.Text.Trim(), out nam) && tuKy > 0 && tuKy < 13)
            {
                DateTime StartPeriod = LorlaNor.NgayTC.StartOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtTuKy.Text.Trim()));
                lblTuKyDes.Text = StartPeriod.ToShortDateString();
            }
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDenKy.SelectAll();
        }

        /// <summary>
        /// Mirrors txtTuKy_LostFocus, using EndOfPeriod for the label.
        /// </summary>
        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDenKy.Text.Trim().ToString()))
            {
                txtDenKy.Text = DateTime.Now.Month.ToString();
            }
            int denKy, nam;
            if (int.TryParse(txtDenKy.Text.Trim(), out denKy) && int.TryParse(txtNam.Text.Trim(), out nam) && denKy > 0 && denKy < 13)
            {
                DateTime EndPeriod = LorlaNor.NgayTC.EndOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim()));
                lblDenKyDes.Text = EndPeriod.ToShortDateString();
            }
        }

        /// <summary>
        /// Left empty, so changing the year does not recompute the period labels here.
        /// </summary>
        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {

        }

        private void txtnh_ts_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Each else binds to the nearest if, so the last else belongs to the null check.
            // Without a RowResult the label is cleared; with one, it shows ten_nh_ts when
            // StartupBase.M_LAN is "V" and ten_nh_ts2 otherwise.
            if (txtnh_ts.RowResult != null )
            if (StartupBase.M_LAN == "V")
                lblTen_nh_ts.Text = txtnh_ts.RowResult["ten_nh_ts"].ToString();         
            else
                lblTen_nh_ts.Text = txtnh_ts.RowResult["ten_nh_ts2"].ToString();
                else lblTen_nh_ts.Text = "";
        }

    }
}

/*
 * Shows a filter dialog for a report that collects a year, a period range, a report type, optional
 * text filters and a set of checked txtNhom items, then passes them to StartUp.CallGridReport. On
 * load it copies the txtNhom items into nhomlist, publishes their values to StartUp.g_list, and
 * fills in default year and period values. On OK, validateInput runs first. If it passes, the
 * checked values are joined into StartUp.g_Nhom, getFilter builds a WHERE fragment, the form
 * hides, and the report properties are set. txtNhom_OnValueChanged keeps the first item consistent
 * with the rest, using _isrunning as a re-entry guard.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using JalroTra;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using SmReport;

namespace Fathtg3
{
    public partial class FrmLoc
    {
        /// <summary>
        /// Stays null until frmLoc_Loaded fills it, so validateInput and txtNhom_OnValueChanged
        /// rely on Loaded having run first.
        /// </summary>
        ExComboBoxDataItem[] nhomlist = null;
        public FrmLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Forwarded unchanged to StartUp.CallGridReport, and no code here assigns it after
        /// construction.
        /// </summary>
        public bool isFirstLoad = true;

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            nhomlist = (from ExComboBoxDataItem x in txtNhom.Items select x).ToArray();
            StartUp.g_list = nhomlist.Select(x => x.Value.ToString()).ToArray();
            txtNam.Text = DateTime.Now.Year.ToString();
            // The LostFocus handlers are called directly with null arguments, which works because
            // they ignore sender and e. They fill empty period boxes with the current month and
            // show the period dates, reading txtNam, which was set just above.
            txtTuKy_LostFocus(null, null);
            txtDenKy_LostFocus(null, null);
            txtKieu_bc.Value = StartUp.Parameters[0];

            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.tableList;
            // Focus is queued at Background priority, so it runs after the dispatcher work already
            // queued at higher priority.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtNam.Focus();
            }
            ), DispatcherPriority.Background);
        }

        public bool validateInput()
        {
            // iChk only receives the TryParse output, and both period texts are parsed again
            // below.
            int iChk = 0;
            if (!int.TryParse(txtTuKy.Text.Trim(), out iChk))
            {
                ExMessageBox.Show(150, StartupBase.SysObj, "Từ kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus();
                txtTuKy.SelectAll();
                return false;
            }
            if (!int.TryParse(txtDenKy.Text.Trim(), out iChk))
            {
                ExMessageBox.Show(155, StartupBase.SysObj, "Từ kỳ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDenKy.Focus(); txtDenKy.SelectAll();
                return false;
            }

            // Both parses succeed here because the checks above passed. For example, from 5 to 3
            // is rejected, while 3 to 3 is accepted.
            if (int.Parse(txtTuKy.Text.Trim()) > int.Parse(txtDenKy.Text.Trim()))
            {
                ExMessageBox.Show(160, StartupBase.SysObj, "Từ kỳ phải nhỏ hơn hoặc bằng đến kỳ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTuKy.Focus(); txtTuKy.SelectAll(); return false;
            }
            // The accepted range is 1900 to 2078 inclusive, so 2078 passes and 2079 is rejected.
            if (Convert.ToDecimal(txtNam.Value) < 1900 || Convert.ToDecimal(txtNam.Value) > 2078)
            {
                ExMessageBox.Show(165, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus(); return false;
            }
            // At least one item must be checked, and the first item counts.
            if (!nhomlist.Any(x => x.IsChecked == true))
            {
                ExMessageBox.Show(1635, StartupBase.SysObj, "Chưa chọn chỉ tiêu!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNam.Focus(); return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a condition that is always true, with no input from the form.
        /// </summary>
        public string getCondition()
        {
            var tmp = " 1=1 ";
            return tmp;
        }

        public string getFilter()
        {
            var view = GridSearch.GrdSearch.DataSource as DataView;
            // Any ma_bpts row is pulled out of the grid before the SQL is generated, so it stays
            // out of arrStrFilter. Its giatri1 goes to StartUp.g_ma_bp instead. If there is no
            // such row, g_ma_bp keeps its earlier value.
            var ma_bp_row = (from DataRowView x in view where x["column_id"].ToString().Trim() == "ma_bpts" select x).FirstOrDefault();
            if (ma_bp_row != null)
            {
                StartUp.g_ma_bp = ma_bp_row["giatri1"].ToString();
                ma_bp_row.Delete();
            }
            // AcceptChanges removes the deleted row from the table instead of leaving it in the
            // Deleted state. It also commits any other pending grid edits.
            view.Table.AcceptChanges();

            string tmp = " 1=1 ";
            // This is a prefix match with single quotes doubled, so A'B becomes ma_dvcs like
            // 'A''B%'.
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim())) tmp = tmp + " and ma_dvcs like '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%'";

            // This must run before arrStrFilter is read, and only its first element is used.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    tmp = tmp + " and " + GridSearch.arrStrFilter[0];
                }
            }
            return tmp;
        }

        /// <summary>
        /// Every result is wrapped in single quotes. Strings have their quotes doubled, DateTime
        /// values become an eight-digit year-month-day, and other values use their ToString, so 5
        /// becomes '5'. The cast throws if value does not match ValueType.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string retVal = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    retVal = string.Format("'{0}'", ((string)value).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    retVal = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    retVal = string.Format("'{0}'", value);
                    break;
            }
            return retVal;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    // Checked values are joined with semicolons, so checking A and B gives "A;B".
                    StartUp.g_Nhom = string.Join(";", nhomlist.Where(x => x.IsChecked == true).Select(y => y.Value.ToString()).ToArray());
                    StartUp.g_kieu_bc = txtKieu_bc.Text;
                    StartUp.g_ma_tg_ts = txtma_tg_ts.Text.Trim();
                    // getFilter runs before Hide and also sets StartUp.g_ma_bp and edits the
                    // grid's table.
                    var tmp = getFilter();
                    Hide();
                    Report.Properties["M_NAM"] = txtNam.Value;
                    Report.Properties["M_KY1"] = txtTuKy.Value;
                    Report.Properties["M_KY2"] = txtDenKy.Value;

                    // bool.Parse needs cbMau_bc to hold "True" or "False", and any other value
                    // throws into the catch below.
                    StartUp.CallGridReport(isFirstLoad, int.Parse(txtNam.Text.Trim()), int.Parse(txtTuKy.Text.Trim()), int.Parse(txtDenKy.Text.Trim()), tmp, bool.Parse(cbMau_bc.Value.ToString()));
                }
            }

            catch (Exception ex)
            {
                // Exceptions from validation, filtering or the report call are logged here instead
                // of being rethrown.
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

        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box defaults to the current month.
            if (string.IsNullOrEmpty(txtTuKy.Text.Trim().ToString()))
            {
                txtTuKy.Text = DateTime.Now.Month.ToString();
            }
            int tuKy, nam;
            // The label only updates for periods 1 to 12, so a value such as 13 leaves the
            // previous date showing.
            if (int.TryParse(txtTuKy.Text.Trim(), out tuKy) && int.TryParse(txtNam.Text.Trim(), out nam) && tuKy > 0 && tuKy < 13)
            {
                var dtMon = LorlaNor.NgayTC.StartOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtTuKy.Text.Trim()));
                lblTuKyDes.Text = dtMon.ToShortDateString();
            }
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
            txtDenKy.SelectAll();
        }

        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDenKy.Text.Trim().ToString()))
            {
                txtDenKy.Text = DateTime.Now.Month.ToString();
            }
            int denKy, nam;
            if (int.TryParse(txtDenKy.Text.Trim(), out denKy) && int.TryParse(txtNam.Text.Trim(), out nam) && denKy > 0 && denKy < 13)
            {
                // Shows the end date of the last period, while txtTuKy_LostFocus shows the start
                // date of the first.
                var dtMon = LorlaNor.NgayTC.EndOfPeriod(int.Parse(txtNam.Text.ToString()), int.Parse(txtDenKy.Text.Trim()));
                lblDenKyDes.Text = dtMon.ToShortDateString();
            }
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When a row is selected, the name comes from ten_tg_ts if M_LAN is "V" and from
        /// ten_tg_ts2 otherwise. With no row, the name is cleared.
        /// </summary>
        private void txtma_tg_ts_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_tg_ts.RowResult != null)
            {
                if (StartupBase.M_LAN.ToUpper().Equals("V"))
                    txtTen_tg_ts.Text = txtma_tg_ts.RowResult["ten_tg_ts"].ToString();
                else
                    txtTen_tg_ts.Text = txtma_tg_ts.RowResult["ten_tg_ts2"].ToString();
            }
            else
                txtTen_tg_ts.Text = "";
        }

        /// <summary>
        /// The first item acts as a master. A change event from the first item unchecks all the
        /// others. A change to any other item sets the first item to checked only when every other
        /// item is checked.
        /// </summary>
        private void txtNhom_OnValueChanged(object sender, RoutedEventArgs e)
        {
            if (nhomlist.Length == 0) return;
            if (_isrunning) return;
            var all = nhomlist[0];
            if ((object)all == (sender as Control).DataContext)
            {
                // _isrunning makes the IsChecked changes in the loop return early at the guard, so
                // they do not re-enter the handler.
                _isrunning = true;
                foreach (var a in nhomlist)
                {
                    if (a == all) continue;
                    a.IsChecked = false;
                }
                _isrunning = false;
            }
            else
            {
                all.IsChecked = nhomlist.Where(a => a != all).All(b => b.IsChecked == true);
            }
        }
        private bool _isrunning = false;
    }
}

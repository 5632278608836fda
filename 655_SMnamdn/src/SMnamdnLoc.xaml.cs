/*
 * Shows the fiscal-year start day and month (dd-MM) read-only and lets the user change it and save
 * it. The constructor finds the OK and Cancel buttons by name inside grdMain and hides them, so at
 * first only the edit and close buttons can be used. The edit button shows those buttons again and
 * unlocks the text box. The OK handler checks the text with CheckDate, then parses it as a date in
 * the previous year. It copies the first row of the shared StartUp.dt, sets ngay_dn, writes the
 * row back by key, and on success updates the system variables, runs StartUp.CalSd11 and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using JalroTra;
using LordeVik;
using SmErrorLib;

namespace SMnamdn
{
    /// <summary>
    /// Interaction logic for SMnamdnLoc.xaml
    /// </summary>
    public partial class SMnamdnLoc : Form
    {
        private Button btnNhan = null;
        private Button btnHuy = null;
        public SMnamdnLoc()
        {
            InitializeComponent();
            // The buttons are looked up in the visual tree instead of referenced as fields, so
            // either may be missing and stays null; each later use checks for null first.
            btnNhan = (Button)GetButton(grdMain, "btnOk");
            btnHuy = (Button)GetButton(grdMain, "btnCancel");
            if (btnNhan != null)
                btnNhan.Visibility = Visibility.Hidden;
            if (btnHuy != null)
                btnHuy.Visibility = Visibility.Hidden;
            btnSua.Focus();
        }

        /// <summary>
        /// Depth-first search of the visual tree under parent. A Button ends its branch, whether or
        /// not its name matches, so buttons nested inside a Button are not found. The first match
        /// in child order is returned.
        /// </summary>
        private DependencyObject GetButton(DependencyObject parent, String name)
        {
            if (parent == null) return null;
            if (parent is Button)
                if ((parent as Button).Name == name) return parent; else return null;
            else
            {
                int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject v = GetButton(System.Windows.Media.VisualTreeHelper.GetChild(parent, i), name);
                    if (v != null)
                        return v;
                }
            }
            return null;
        }

        /// <summary>
        /// Selecting all the text on focus means typing replaces the whole masked value instead of
        /// inserting into it.
        /// </summary>
        private void TxtDateTime_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as XamMaskedEditor).SelectAll();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // CheckDate shows its own message for each failure, so this branch only needs to
                // put focus back.
                if (CheckDate(TxtDateTime.Text))
                {
                    DateTime dt;
                    // The dd-MM text gets the previous calendar year appended and is parsed with
                    // vi-VN culture, which reads day before month. For example "15-07" is read as
                    // day 15, month 7 of last year.
                    if (!DateTime.TryParse(TxtDateTime.Text.Trim() + "-" + (DateTime.Today.Year - 1), new System.Globalization.CultureInfo("vi-VN"),
                                            System.Globalization.DateTimeStyles.None, out dt))
                    {
                        ExMessageBox.Show(600, StartupBase.SysObj, "Ngày bắt đầu năm tài chính không hợp lệ!");
                        TxtDateTime.Focus();
                        return;
                    }
                    var NewRow = StartUp.dt.NewRow();
                    // The new row starts as a full copy of the current row, so the update compares
                    // old and new values that differ only in ngay_dn. SqlNonUpdate lists the
                    // columns excluded from the write.
                    NewRow.ItemArray = StartUp.dt.Rows[0].ItemArray;
                    NewRow["ngay_dn"] = dt;
                    // Only a result of exactly 1 counts as success. On any other result the dialog
                    // stays open and nothing else changes.
                    if (ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, StartUp.dt.Rows[0],
                                                          NewRow,
                                                          StartupBase.SysObj, StartUp.SqlNonUpdate) == 1)
                    {
                        StartupBase.SysObj.SetSysvar("M_NGAY_DN", dt);
                        StartupBase.SysObj.SetSysvar2("M_NGAY_DN", dt);
                        StartUp.CalSd11();
                        // IsCancel was set to true when editing started, so it becomes false only
                        // on this successful path.
                        IsCancel = false;
                        Close();
                    }
                }
                else
                {
                    TxtDateTime.Focus();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            StartUp.Ks_theo_ct();
        }

        private bool CheckDate(string value)
        {
            // Text shorter than five characters cannot hold both "dd" and "MM", so it is rejected
            // before Substring could throw.
            if (value.Length < 5)
            {
                ExMessageBox.Show(1, StartupBase.SysObj, "Chưa vào ngày đầu năm tài chính!");
                return false;
            }
            // Characters 0–1 are the day and 3–4 are the month; the separator at position 2 is not
            // checked. Any text that does not parse leaves 0, which the range checks below reject.
            string strngay = value.Substring(0, 2), strthang = value.Substring(3, 2);
            int ngay, thang;
            Int32.TryParse(strngay, out ngay);
            Int32.TryParse(strthang, out thang);
            if (ngay < 1)
            {
                ExMessageBox.Show(2, StartupBase.SysObj, "Ngày phải lớn hơn 1!");
                return false;
            }
            if (thang < 1 || thang > 12)
            {
                ExMessageBox.Show(3, StartupBase.SysObj, "Tháng phải trong khoảng từ 1 đến 12!");
                return false;
            }
            switch (thang)
            {
                case 1:
                case 3:
                case 5:
                case 7:
                case 8:
                case 10:
                case 12:
                    if (ngay > 31)
                    {
                        ExMessageBox.Show(4, StartupBase.SysObj, String.Format("Tháng [{0}] chỉ có 31 ngày!", thang));
                        return false;
                    }
                    break;
                case 2:
                    // February's length comes from the current year, so day 29 passes only in a
                    // leap year.
                    int d = DateTime.DaysInMonth(DateTime.Today.Year, 02);
                    if (ngay > d)
                    {
                        ExMessageBox.Show(5, StartupBase.SysObj, String.Format("Tháng [{0}] chỉ có [{1}] ngày!", thang, d));
                        return false;
                    }
                    break;
                default:
                    // The remaining months (4, 6, 9, 11) allow 30 days, so "31-04" gives ngay 31,
                    // thang 4, ends up here and is rejected.
                    if (ngay > 30)
                    {
                        ExMessageBox.Show(6, StartupBase.SysObj, String.Format("Tháng [{0}] chỉ có 30 ngày!", thang));
                        return false;
                    }
                    break;
            }
            return true;
        }

        private void TxtDateTime_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        private void btnSua_Click(object sender, RoutedEventArgs e)
        {
            if (btnNhan != null)
                btnNhan.Visibility = Visibility.Visible;
            if (btnHuy != null)
                btnHuy.Visibility = Visibility.Visible;
            // From here on, closing the window without a successful save counts as a cancel.
            IsCancel = true;
            btnSua.Visibility = Visibility.Hidden;
            btnDong.Visibility = Visibility.Hidden;
            TxtDateTime.IsReadOnly = false;
            // Focus is set at Background priority, after the visibility and read-only changes
            // above have been processed by the dispatcher.
            Dispatcher.BeginInvoke(new System.Action(() => { TxtDateTime.Focus(); }),
                                    System.Windows.Threading.DispatcherPriority.Background);
        }

        private void btnDong_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

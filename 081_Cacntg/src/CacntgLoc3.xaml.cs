/*
 * Validates and applies the period and year a user enters in a filter dialog, turning them into
 * the start and end dates stored in StartUp.Ngay_ct1 and StartUp.Ngay_ct2. The dialog's
 * DataContext is the one-row DataTable built by StartUp, and its ky and nam columns feed both the
 * date preview and the OK checks. On load the dialog limits the txtTk lookup, fills the name
 * labels for txtTk and txtMa_dvcs, and previews the date range. The OK handler rejects a zero
 * period or year, years before the year of M_ngay_ct0, periods the date functions cannot resolve,
 * and start dates before M_ngay_ct0 or M_ngay_ks. Only when every check passes does it set
 * StartUp.IsOK and hide the window so the caller can read the row.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SmReport;
using JalroTra;
using System.Diagnostics;
namespace Cacntg
{
    /// <summary>
    /// Interaction logic for CacntgLoc3.xaml
    /// </summary>
    public partial class CacntgLoc3 : FormFilter
    {
        public CacntgLoc3()
        {
            InitializeComponent();
        }
        #region ***** Khai báo *****
        /// <summary>
        /// Runs when the user confirms the dialog; each failed check shows a message, moves focus
        /// to the field to correct and returns without setting IsOK or hiding the window.
        /// </summary>
        private void
        ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataTable dt = this.DataContext as DataTable;

            // The row values are read first, but the TryParse calls below overwrite both
            // variables; text that does not parse sets them to 0, which the next check then
            // rejects.
            int nPeriod = (int)dt.Rows[0]["ky"];
            int nYear = (int)dt.Rows[0]["nam"];

            int.TryParse(txtPeriod.nValue.ToString(), out nPeriod);
            int.TryParse(txtYear.nValue.ToString(), out nYear);

            if (nPeriod == 0 || nYear == 0)
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Kỳ tính giá không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                if (nPeriod == 0) txtPeriod.Focus();
                else txtYear.Focus();

                return;
            }

            // Years before the year of the opening date M_ngay_ct0 are rejected before any date is
            // computed.
            if (nYear < LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(15, StartupBase.SysObj,
                    "Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!".Replace("{nam_m_so}",
                        LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0).ToString()),
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }

            // Any exception thrown by StartOfPeriod or EndOfPeriod for this period and year is
            // turned into a message instead of leaving the handler.
            try
            {
                StartUp.Ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nYear, nPeriod);
                StartUp.Ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nYear, nPeriod);
            }
            catch (Exception)
            {
                ExMessageBox.Show(20, StartupBase.SysObj, "Kỳ tính giá không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
                return;
            }

            // Even with a valid year, the period's start must not fall before M_ngay_ct0 or
            // M_ngay_ks; Ngay_ct1 and Ngay_ct2 have already been overwritten at this point, even
            // when these checks keep the dialog open.
            if (StartUp.Ngay_ct1 < StartUp.M_ngay_ct0)
            {
                ExMessageBox.Show(25, StartupBase.SysObj,
                    "Kỳ phải lớn hơn kỳ [{thang_m_so}] năm [{nam_m_so}]!"
                        .Replace("{thang_m_so}", LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0).ToString())
                        .Replace("{nam_m_so}", LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0).ToString()),
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
            }
            else if (StartUp.Ngay_ct1 < StartUp.M_ngay_ks)
            {
                ExMessageBox.Show(30, StartupBase.SysObj,
                    "Không thể cập nhật phiếu thuộc kỳ khoá sổ!"
                        .Replace("{thang_m_so}", LorlaNor.NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0).ToString())
                        .Replace("{nam_m_so}", LorlaNor.NgayTC.GetYearOfDate(StartUp.M_ngay_ct0).ToString()),
                    "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtYear.Focus();
            }
            else
            {
                // StartUp.Show reads IsOK after ShowDialog returns to decide whether to run the
                // stored procedure.
                StartUp.IsOK = true;
                this.Hide();
            }


        }

        /// <summary>
        /// The count of dmdvcs rows is queued at background priority, so it runs after the rest of
        /// this handler; with at most one row txtMa_dvcs becomes read-only.
        /// </summary>
        private void FrmCacntgLoc_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                var dt = StartupBase.SysObj.ExcuteReader(new System.Data.SqlClient.SqlCommand("select count(1) from dmdvcs"));
                if (dt != null && dt.Tables.Count > 0 && dt.Tables[0].Rows.Count > 0)
                    txtMa_dvcs.IsReadOnly = ToDec(dt.Tables[0].Rows[0][0]) <= 1;
            }), System.Windows.Threading.DispatcherPriority.Background);

            // The account lookup keeps only rows with loai_tk 1 and a ma_nt other than Ma_nt0.
            // Single quotes in Ma_nt0 are doubled so the value stays one string literal, e.g. VND
            // gives ma_nt != 'VND'.
            txtTk.Filter = "loai_tk = 1 AND ma_nt IS NOT NULL AND ma_nt != '" + (StartUp.Ma_nt0 ?? "").Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtTk.Text.Trim()))
            {
                // SearchInit resolves an already filled code so the name label can be set from
                // RowResult, using ten_tk when M_LAN is V and ten_tk2 otherwise.
                txtTk.SearchInit();
                if (txtTk.RowResult != null)
                {
                    txtTen_tk.Text = (StartupBase.M_LAN == "V") ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
                }
            }

            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
            {
                txtMa_dvcs.SearchInit();
                if (txtMa_dvcs.RowResult != null)
                {
                    txtTen_dvcs.Text = (StartUp.Language == "V") ? txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
                }
            }
            //Focus
            txtYear.Focus();
            // Shows the date range for the initial ky and nam without waiting for a focus change.
            DateChanged();
        }

        /// <summary>
        /// Returns 0 for null or DBNull; any other value must already be a boxed int, because the
        /// cast unboxes and does not convert other numeric types.
        /// </summary>
        public static int ToDec(object value)
        {
            if (value == null || value is DBNull) return 0;
            return (int)value;
        }
        /// <summary>
        /// Reports true for any XamComboEditor sender and defers to FormFilter for every other
        /// control.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Selects the whole text on focus so typing replaces it; the sender is cast to
        /// TextEditorBase.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as Infragistics.Windows.Editors.TextEditorBase).SelectAll();
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }

        /// <summary>
        /// Recomputes the date range from the bound row only, not from the editors' nValue. It
        /// returns silently for a period outside 1 to 12, a year before 1900, or any exception from
        /// the date functions, leaving the labels as they were.
        /// </summary>
        private void DateChanged()
        {
            DataTable dt = this.DataContext as DataTable;

            int nPeriod = (int)dt.Rows[0]["ky"];
            int nYear = (int)dt.Rows[0]["nam"];

            if (nPeriod <= 0 || nPeriod > 12 || nYear < 1900)
            {
                return;
            }

            try
            {
                StartUp.Ngay_ct1 = LorlaNor.NgayTC.StartOfPeriod(nYear, nPeriod);
                StartUp.Ngay_ct2 = LorlaNor.NgayTC.EndOfPeriod(nYear, nPeriod);
            }
            catch (Exception)
            {
                return;
            }
            // Substring(0, 10) keeps the date part of the culture's default text when that part is
            // ten characters, such as dd/MM/yyyy followed by the time.
            lblNgay_ct1.Text = StartUp.Ngay_ct1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
            lblNgay_ct2.Text = StartUp.Ngay_ct2.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);

        }
        /// <summary>
        /// Searches depth first below root and returns the first descendant of type T, or null when
        /// there is none. Each child is tested before its own subtree is searched, and root itself
        /// is never returned.
        /// </summary>
        public static T FindChild<T>(DependencyObject root) where T : DependencyObject
        {
            if (root == null) return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                Debug.WriteLine(child, "Item");
                var childType = child as T;
                if (childType == null)
                {
                    foundChild = FindChild<T>(child);

                    if (foundChild != null)
                        break;
                }
                else
                {
                    foundChild = (T)childType;
                    break;
                }
            }
            return foundChild;
        }

        /// <summary>
        /// Clears the account name when the lookup has no match and otherwise copies ten_tk; an
        /// exception while reading the row is only written to the debug output.
        /// </summary>
        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_tk.Text = "";
            }
            else
            {
                try
                {
                    txtTen_tk.Text = txt.RowResult["ten_tk"].ToString();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Refreshes the unit name when a code is present and matched, choosing ten_dvcs or
        /// ten_dvcs2 by M_LAN, and clears the name otherwise.
        /// </summary>
        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txtMa_dvcs.Text.Trim()) && txtMa_dvcs.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
                else
                    txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
            else
                txtTen_dvcs.Text = "";
        }

        /// <summary>
        /// Works like the unit handler, except that a read-only txtTk also clears the account name.
        /// </summary>
        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(txtTk.Text.Trim()) && !txtTk.IsReadOnly && txtTk.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    txtTen_tk.Text = txtTk.RowResult["ten_tk"].ToString();
                else
                    txtTen_tk.Text = txtTk.RowResult["ten_tk2"].ToString();
            }
            else
                txtTen_tk.Text = "";
        }

    }
}

/*
 * A WPF filter dialog like CacntgLoc but without txtTk: it takes ky and nam through txtPeriod and
 * txtYear and codes in txtMa_dvcs and txtLoai_cl. It turns ky and nam into the static range
 * StartUp.Ngay_ct1 to StartUp.Ngay_ct2, refreshing the date labels on load and whenever a field
 * loses focus. ConfirmGridView_OnOk rechecks the range and only on success sets StartUp.IsOK and
 * hides the window.
 */
using System;
using System.Diagnostics;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using JalroTra;
using LorlaNor;
using Infragistics.Windows.Editors;
using SmReport;
namespace Cacntg
{
    /// <summary>
    /// Interaction logic for CacntgLoc1.xaml
    /// </summary>
    public partial class CacntgLoc1 : FormFilter
    {
        public CacntgLoc1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The first failing check shows its message and moves focus: zero ky or nam, nam before
        /// the year of M_ngay_ct0, a period NgayTC rejects, a start before M_ngay_ct0, then a start
        /// before M_ngay_ks.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            DataTable _dt = DataContext as DataTable;
            int _ky = (int)_dt.Rows[0]["ky"];
            int _nam = (int)_dt.Rows[0]["nam"];
            // TryParse replaces the row values and gives 0 when parsing fails, which lands in the
            // first branch.
            int.TryParse(txtPeriod.nValue.ToString(), out _ky);
            int.TryParse(txtYear.nValue.ToString(), out _nam);
            if (_ky == 0 || _nam == 0)
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Kỳ tính giá không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (_ky == 0) txtPeriod.Focus(); else txtYear.Focus();
            }
            else if (_nam < NgayTC.GetYearOfDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(15, StartupBase.SysObj, string.Format("Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!", NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtYear.Focus();
            }
            else
            {
                try
                {
                    // The dates are written to StartUp before they are checked, so they stay there
                    // even when rejected.
                    StartUp.Ngay_ct1 = NgayTC.StartOfPeriod(_nam, _ky);
                    StartUp.Ngay_ct2 = NgayTC.EndOfPeriod(_nam, _ky);
                }
                catch (Exception)
                {
                    ExMessageBox.Show(20, StartupBase.SysObj, "Kỳ tính giá không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtYear.Focus();
                    return;
                }

                if (StartUp.Ngay_ct1 < StartUp.M_ngay_ct0)
                {
                    ExMessageBox.Show(25, StartupBase.SysObj, string.Format("Kỳ phải lớn hơn kỳ [{0}] năm [{1}]!", NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0), NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtYear.Focus();
                }
                else if (StartUp.Ngay_ct1 < StartUp.M_ngay_ks)
                {
                    ExMessageBox.Show(30, StartupBase.SysObj, string.Format("Không thể cập nhật phiếu thuộc kỳ khoá sổ!", NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0), NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtYear.Focus();
                }
                else
                {
                    // The single path that sets IsOK; hiding keeps the window object alive.
                    StartUp.IsOK = true;
                    Hide();
                }
            }
        }

        private void FrmCacntgLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs at Background priority after the handler returns; with 0 or 1 rows in dmdvcs
            // the unit box becomes read-only.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var reader = StartupBase.SysObj.ExcuteReader(new SqlCommand("select count(1) from dmdvcs"));
                if (reader != null && reader.Tables.Count > 0 && reader.Tables[0].Rows.Count > 0)
                    txtMa_dvcs.IsReadOnly = ToDec(reader.Tables[0].Rows[0][0]) <= 1;
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Resolves a preset txtLoai_cl code and shows ten_loai or ten_loai2 by
            // StartupBase.M_LAN.
            if (!string.IsNullOrEmpty(txtLoai_cl.Text.Trim()))
            {
                txtLoai_cl.SearchInit();
                if (txtLoai_cl.RowResult != null)
                {
                    txtTen_cl.Text = (StartupBase.M_LAN == "V" ? txtLoai_cl.RowResult["ten_loai"].ToString() : txtLoai_cl.RowResult["ten_loai2"].ToString());
                }
            }
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
            {
                txtMa_dvcs.SearchInit();
                if (txtMa_dvcs.RowResult != null)
                {
                    // This box chooses its column by StartUp.Language.
                    txtTen_dvcs.Text = (StartUp.Language == "V" ? txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString());
                }
            }
            txtYear.Focus();

            DateChanged();
        }

        /// <summary>
        /// Null or DBNull give 0; any other value is cast straight to Int32.
        /// </summary>
        public static Int32 ToDec(object value)
        {
            if (value == null || value is DBNull) return 0; else return (Int32)value;
        }

        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor)
                return true;

            return base.IsEnterToPassObject(sender);
        }

        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextEditorBase).SelectAll();
        }

        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }

        /// <summary>
        /// Silently skips out-of-range input (ky outside 1 to 12, nam below 1900) and NgayTC
        /// exceptions, leaving the labels unchanged.
        /// </summary>
        private void DateChanged()
        {
            DataTable _dt = DataContext as DataTable;
            int _ky = (int)_dt.Rows[0]["ky"];
            int _nam = (int)_dt.Rows[0]["nam"];

            if (_ky <= 0 || _ky > 12 || _nam < 1900)
            {
                return;
            }
            try
            {
                StartUp.Ngay_ct1 = NgayTC.StartOfPeriod(_nam, _ky);
                StartUp.Ngay_ct2 = NgayTC.EndOfPeriod(_nam, _ky);
            }
            catch (Exception)
            {
                return;
            }
            // Keeps the first 10 characters of the culture's default text, the date part for a
            // "dd/MM/yyyy HH:mm:ss" layout.
            lblNgay_ct1.Text = StartUp.Ngay_ct1.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10);
            lblNgay_ct2.Text = StartUp.Ngay_ct2.ToString(Thread.CurrentThread.CurrentCulture).Substring(0, 10);
        }

        /// <summary>
        /// Returns the first descendant of type T in depth-first child order, or null; root is not
        /// itself checked.
        /// </summary>
        public static T FindChild<T>(DependencyObject root) where T : DependencyObject
        {
            if (root == null) return null;
            T t = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                Debug.WriteLine(child, "Item");
                T correctlyTyped = child as T;
                if (correctlyTyped == null)
                {
                    t = FindChild<T>(child);
                    if (t != null)
                    {
                        break;
                    }
                }
                else
                {
                    t = correctlyTyped;
                    break;
                }
            }
            return t;
        }
        /// <summary>
        /// Without a matched row or text the name box is emptied.
        /// </summary>
        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()) && txtMa_dvcs.RowResult != null)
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
        /// A null RowResult clears the name regardless of the typed text.
        /// </summary>
        private void txtLoai_cl_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtLoai_cl.RowResult == null) txtTen_cl.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V") txtTen_cl.Text = txtLoai_cl.RowResult["ten_loai"].ToString();
                else txtTen_cl.Text = txtLoai_cl.RowResult["ten_loai2"].ToString();
            }
        }

    }
}

/*
 * Collects a period, a year, an account and a unit code in a dialog, and checks the period before
 * it accepts the input. The bound DataTable row holds ky and nam. DateChanged turns them into
 * StartUp.Ngay_ct1 and Ngay_ct2 and shows both dates. ConfirmGridView_OnOk checks the editors
 * against the opening date and the lock date, sets StartUp.IsOK and then hides the window. The
 * account and unit lookup boxes fill their name labels from the resolved row, in the language
 * chosen by the "V" flag.
 */
#region
#define DEBUG
#endregion

using System;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.Editors;
using JalroTra;
using CheckBox = System.Windows.Controls.CheckBox;
using Debug = System.Diagnostics.Debug;
using MessageBox = System.Windows.MessageBox;
using LorlaNor;
using TextBox = System.Windows.Controls.TextBox;
using ConfirmGridView = JalroTra.ConfirmGridView;

namespace Cacntg
{
    public partial class CacntgLoc2
    {
      public CacntgLoc2()
        {
            InitializeComponent();

            // Runs after InitializeComponent so txtTk exists. The handler is attached only when a
            // TextBox is found somewhere inside txtTk's visual tree.
            var txtTkcl = FindChild<TextBox>(txtTk);
            if (txtTkcl != null) txtTkcl.IsEnabledChanged += txt_IsEnabledChanged;
            // The rate editor's display format comes from the M_IP_TY_GIA system option.
            txtTy_gia.Format = StartupBase.SysObj.GetOption("M_IP_TY_GIA").ToString();
        }

        /// <summary>
        /// Debug output only: writes the inner text box's text under the "Tk" category when its
        /// enabled state changes.
        /// </summary>
        private void txt_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Debug.WriteLine((sender as TextBox).Text, "Tk");
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, which shows a message and
        /// moves focus: a zero period or year, a year before the opening-date year, a period the
        /// date helpers reject, a start before M_ngay_ct0, and a start before M_ngay_ks. Ngay_ct1
        /// and Ngay_ct2 are already written when the last two checks fail.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            var dt = DataContext as DataTable;
            int
                ky = (int) dt.Rows[0]["ky"],
                nam = (int) dt.Rows[0]["nam"];
            // The DataTable values only act as defaults. Each TryParse overwrites them, and a
            // failed parse writes 0, so an unparsable editor value ends up in the zero check
            // below.
            int.TryParse(txtPeriod.nValue.ToString(), out ky);
            int.TryParse(txtYear.nValue.ToString(), out nam);
            if (ky == 0 || nam == 0)
            {
                ExMessageBox.Show(10, StartupBase.SysObj, "Kỳ tính giá không hợp lệ!", "",
                                  MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
		        if (ky == 0) txtPeriod.Focus();
                else txtYear.Focus();
            }
            else if (nam < NgayTC.GetYearOfDate(StartUp.M_ngay_ct0))
            {
                ExMessageBox.Show(15, StartupBase.SysObj,
                                  string.Format("Năm phải lớn hơn hoặc bằng năm của kỳ mở sổ!",
                                                NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)), "", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtYear.Focus();
            }
            else
            {
                try
                {
                    // Any exception from the date helpers is reported as an invalid period, and
                    // the dates are not checked further.
                    StartUp.Ngay_ct1 = NgayTC.StartOfPeriod(nam, ky);
                    StartUp.Ngay_ct2 = NgayTC.EndOfPeriod(nam, ky);
                }
                catch (Exception)
                {
                    ExMessageBox.Show(20, StartupBase.SysObj, "Kỳ tính giá không hợp lệ!", "", MessageBoxButton.OK,
                                      MessageBoxImage.Asterisk);
                    txtYear.Focus();
                    return;
                }
                // Compares the start of the chosen period, not only the year checked above, so an
                // earlier period in the opening year still fails here.
                if (StartUp.Ngay_ct1 < StartUp.M_ngay_ct0)
                {
                    ExMessageBox.Show(25, StartupBase.SysObj,
                                      string.Format("Kỳ phải lớn hơn kỳ [{0}] năm [{1}]!",
                                                    NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0),
                                                    NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)), "", MessageBoxButton.OK,
                                      MessageBoxImage.Asterisk);
                    txtYear.Focus();
                }
                else if (StartUp.Ngay_ct1 < StartUp.M_ngay_ks)
                {
                    ExMessageBox.Show(30, StartupBase.SysObj,
                                      string.Format("Không thể cập nhật phiếu thuộc kỳ khoá sổ!",
                                                    NgayTC.GetPeriodOfDate(StartUp.M_ngay_ct0),
                                                    NgayTC.GetYearOfDate(StartUp.M_ngay_ct0)), "", MessageBoxButton.OK,
                                      MessageBoxImage.Asterisk);
                    txtYear.Focus();
                }
                else
                {
                    // IsOK is the result the caller sees; Hide keeps the window instance rather
                    // than closing it.
                    StartUp.IsOK = true;
                    Hide();
                }
            }
        }

        private void FrmCacntgLoc_Loaded(object sender, RoutedEventArgs e)
        {
            // The unit count query is queued at Background priority so the rest of Loaded runs
            // first. With zero or one unit row, ToDec gives at most 1 and the unit code box
            // becomes read-only.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    var rsc = StartupBase.SysObj.ExcuteReader(new SqlCommand("select count(1) from dmdvcs"));
                    if (rsc != null && rsc.Tables.Count > 0 && rsc.Tables[0].Rows.Count > 0)
                        txtMa_dvcs.IsReadOnly = ToDec(rsc.Tables[0].Rows[0][0]) <= 1;
                }), System.Windows.Threading.DispatcherPriority.Background);

            // Limits the account lookup to rows with loai_tk = 1 and a currency code that is
            // present and differs from StartUp.Ma_nt0. That value is concatenated directly into
            // the filter text.
            txtTk.Filter = "loai_tk = 1 AND ma_nt IS NOT NULL AND ma_nt != '" + StartUp.Ma_nt0 + "'";
            // A pre-filled account is resolved once so its name shows on open: ten_tk when
            // StartupBase.M_LAN is "V", otherwise ten_tk2.
            if(!string.IsNullOrEmpty(txtTk.Text.Trim()))
            {
                txtTk.SearchInit();
                if(txtTk.RowResult != null)
                {
                    txtTen_tk.Text = (StartupBase.M_LAN == "V") ? txtTk.RowResult["ten_tk"].ToString() : txtTk.RowResult["ten_tk2"].ToString();
                }
            }
            // Same as the account, but the language comes from StartUp.Language.
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()))
            {
                txtMa_dvcs.SearchInit();
                if (txtMa_dvcs.RowResult != null)
                {
                    txtTen_dvcs.Text = (StartUp.Language == "V") ? txtMa_dvcs.RowResult["ten_dvcs"].ToString() : txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
                }
            }
            txtYear.Focus();
            // Shows the date range for the bound row's initial period and year.
            DateChanged();
        }

        /// <summary>
        /// Returns 0 for null or DBNull, otherwise unboxes as int, so a boxed value of any other
        /// type throws InvalidCastException.
        /// </summary>
        public static int ToDec(object value)
        {
            if (value == null || value is DBNull) return 0;
            return (int)value;
        }

        /// <summary>
        /// Answers true for every XamComboEditor sender and leaves other controls to the base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }

        /// <summary>
        /// Selecting all text on focus means typing replaces the whole value.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            (sender as TextEditorBase).SelectAll();
        }

        /// <summary>
        /// Refreshes the shown date range each time a wired editor loses focus.
        /// </summary>
        private void txt_LostFocus(object sender, RoutedEventArgs e)
        {
            DateChanged();
        }

        /// <summary>
        /// Reads ky and nam from the bound row, not from the editors, so it reflects only what
        /// binding has pushed. A period outside 1–12 or a year below 1900 leaves the labels and
        /// StartUp dates untouched. A helper exception also returns before the labels change.
        /// </summary>
        private void DateChanged()
        {
            var dt = DataContext as DataTable;
            int
                ky = (int)dt.Rows[0]["ky"],
                nam = (int)dt.Rows[0]["nam"];
            if(ky <=0 || ky > 12 || nam < 1900)
            {

            }
            else
            {
                try
                {
                    StartUp.Ngay_ct1 = NgayTC.StartOfPeriod(nam, ky);
                    StartUp.Ngay_ct2 = NgayTC.EndOfPeriod(nam, ky);
                }
                catch (Exception)
                {
                    return;
                }
                
                // Keeps the first 10 characters of the culture-formatted value to drop the time
                // part. This depends on the culture's date part being exactly 10 characters long.
                lblNgay_ct1.Text = StartUp.Ngay_ct1.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
                lblNgay_ct2.Text = StartUp.Ngay_ct2.ToString(System.Threading.Thread.CurrentThread.CurrentCulture).Substring(0, 10);
            }
        }

        /// <summary>
        /// Depth-first search: a non-matching child's whole subtree is searched before its next
        /// sibling, so the first match in that order is returned. A null root or no match gives
        /// null, and every visited element is logged.
        /// </summary>
        public static T FindChild<T>(DependencyObject root) where T : DependencyObject
        {
            if (root == null) return null;
            T childElement = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); ++i)
            {
                DependencyObject visualObject = VisualTreeHelper.GetChild(root, i);
                Debug.WriteLine(visualObject, "Item");
                T expectedObject = visualObject as T;
                if (expectedObject == null)
                {
                    childElement = FindChild<T>(visualObject);
                    if (childElement != null) break;
                }
                else
                {
                    childElement = expectedObject;
                    break;
                }
            }
            return childElement;
        }

        /// <summary>
        /// Clears the name when nothing was resolved. Otherwise it reads ten_tk whatever the
        /// language, and a failed read is only logged.
        /// </summary>
        private void txtTk_LostFocus(object sender, RoutedEventArgs e)
        {
            var txt = sender as AutoCompleteTextBox;
            if (txt.RowResult == null)
            {
                txtTen_tk.Text = "";
            }
            else
            {
                try{
                    txtTen_tk.Text = txt.RowResult["ten_tk"].ToString();
                }catch(Exception ex)
                {
                    Debug.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// The unit name is filled only when the code text is non-blank and resolved; otherwise it
        /// is cleared.
        /// </summary>
        private void txtMa_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text.Trim()) &&  txtMa_dvcs.RowResult != null)
            {
              if(StartupBase.M_LAN.Equals("V"))  txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs"].ToString();
              else txtTen_dvcs.Text = txtMa_dvcs.RowResult["ten_dvcs2"].ToString();
            }
            else txtTen_dvcs.Text = "";
        }

        private void txtTk_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Also clears the account name while the box is read-only, even if a row is resolved.
            if (!string.IsNullOrEmpty(txtTk.Text.Trim()) && !txtTk.IsReadOnly &&  txtTk.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V")) txtTen_tk.Text = txtTk.RowResult["ten_tk"].ToString();
                else txtTen_tk.Text = txtTk.RowResult["ten_tk2"].ToString();
            }
            else txtTen_tk.Text = "";
        }

    }
}

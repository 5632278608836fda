/*
 * Edits one record that builds a new document book from an existing one. The dialog is bound to a
 * one-row DataTable through DataContext. On load it snapshots that row, sizes the fields from the
 * table's SQL columns and filters the source-book lookup by the working year. Leaving the
 * source-book box fills the new code, names, invoice symbol, number range and a one-year date
 * range by replacing the year's two digits with the next year's. OK runs CheckValid, and only when
 * it passes are bIsOK set and a copy of the edited table stored in tblData for the caller, while
 * View mode just closes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Data;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using JalroTra;

using System.Globalization;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;

namespace SmscQs_hddt
{
    /// <summary>
    /// Interaction logic for SmscQs_hddtF3.xaml
    /// </summary>
    public partial class SmscQs_hddtF3
    {
        #region Variables
        /// <summary>
        /// Copy of the DataContext table taken in this_Loaded, only when it has rows; in Edit mode
        /// CheckValid compares its ma_qs_new with the working row to tell whether the new code was
        /// changed.
        /// </summary>
        DataTable OldRow = null;
        #endregion

        #region Property
        /// <summary>
        /// Registered with a default of false; this_Loaded reads it to choose between edit focus
        /// and focusing the Close button, and LoadForm copies it into IsCancel.
        /// </summary>
        public static readonly DependencyProperty IsEditModeProperty =
            DependencyProperty.Register("IsEditMode", typeof(bool), typeof(SmscQs_hddtF3), new UIPropertyMetadata(false));
        #endregion Property

        #region Properties
        private FormBrowse oBrowse;

        /// <summary>
        /// Filled in the OK handler only after CheckValid passes, as a Copy of the DataContext
        /// table, so the caller gets a snapshot separate from the bound table.
        /// </summary>
        public DataTable
            tblData;

        /// <summary>
        /// Set only on a successful OK, so Cancel, Close, View mode or closing the window makes
        /// ShowDialog return false.
        /// </summary>
        bool
            bIsOK = false;

        public ActionTask currActionTask = ActionTask.None;

        public SmscQs_hddtF3()
        {
            InitializeComponent();
        }

        public bool IsEditMode
        {
            get { return (bool)GetValue(IsEditModeProperty); }
            set { SetValue(IsEditModeProperty, value); }
        }

        public bool ShowDialog()
        {
            // The base ShowDialog blocks until the window closes, so bIsOK is read only after one
            // of the close paths has run.
            base.ShowDialog();
            return bIsOK;
        }

        #endregion

        #region Events function

        /// <summary>
        /// Xử lý khi nhấn nút OK, kiểm tra dữ liệu trước khi thoát Form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkCancelButton_OnOk(object sender, RoutedEventArgs e)
        {
            // View mode skips validation and leaves bIsOK false, so the caller sees no change even
            // though IsCancel is cleared.
            if (currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
                return;
            }

            DataTable tbl = DataContext as DataTable;

            // On failure CheckValid has already shown a message and moved focus, so the window
            // stays open for correction.
            if (CheckValid())
            {
                bIsOK = true;

                IsCancel = false;

                tblData = (DataContext as DataTable).Copy();

                Close();
            }
        }


        /// <summary>
        /// Kiểm tra tính hợp lệ của dữ liệu trong Form
        /// </summary>
        /// <returns></returns>
        private bool CheckValid()
        {
            DataTable tblWorking = DataContext as DataTable;

            // Checks run in a fixed order and stop at the first failure, so the user sees one
            // message at a time, with focus on the field at fault.
            if (txtQsGoc.Text.Trim() == string.Empty)
            {
                ExMessageBox.Show(700, "Chưa vào mã quyển chứng từ gốc!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtQsGoc.Focus();
                return false;
            }
            if (txtQsNew.Text.Trim() == string.Empty)
            {
                ExMessageBox.Show(705, "Chưa vào mã quyển chứng từ mới!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtQsNew.Focus();
                return false;
            }

            if (txtQsNew.Text.Trim() != string.Empty)
            {
                //2.1 Kiem tra tu khong duoc chua ky tu dac biet
                string sInValidResult = SysFunc.CheckInValidCode(StartupBase.SysObj, txtQsNew.Text.Trim());
                if (sInValidResult != "")
                {
                    ExMessageBox.Show(710,
                        "Mã không được chứa các ký tự [" + sInValidResult + "] !",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtQsNew.SelectAll();
                    txtQsNew.Focus();
                    return false;
                }

                try
                {
                    bool flag = true;
                    // Outside Edit mode the list-id duplicate check always applies; in Edit mode
                    // it applies only when ma_qs_new differs from the loaded snapshot, so a record
                    // saved with its own unchanged code is not rejected by it.
                    if (currActionTask == ActionTask.Edit)
                    {
                        flag = false;
                        if (OldRow.Rows[0]["ma_qs_new"].ToString().Trim() != tblWorking.Rows[0]["ma_qs_new"].ToString().Trim())
                            flag = true;
                    }
                    // The stored procedure gets the new code and this record's stt_rec, and any
                    // count above zero rejects the code.
                    SqlCommand cmd = new SqlCommand("exec dbo.CheckExistOriginalBook @ma_qs_new, @stt_rec");
                    cmd.Parameters.Add("@ma_qs_new", SqlDbType.Char).Value = txtQsNew.Text.Trim();
                    cmd.Parameters.Add("@stt_rec", SqlDbType.Char).Value = (DataContext as System.Data.DataTable).Rows[0]["stt_rec"].ToString().Trim();

                    // The scalar result is cast straight to int, so a null or non-int result
                    // throws and lands in the catch below, which logs it and returns false.
                    int nCountTaq = (int)JalroTra.Sql.ExcuteScalar(cmd);
                    if (nCountTaq > 0)
                    {
                        ExMessageBox.Show(732, "Mã quyển chứng từ mới đã có hoặc lồng nhau!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtQsNew.SelectAll();
                        txtQsNew.Focus();
                        return false;
                    }

                    SqlCommand cmd1 = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @ma_qs");
                    cmd1.Parameters.Add("@ma_dm", SqlDbType.Char).Value = "dmqs";
                    cmd1.Parameters.Add("@ma_qs", SqlDbType.Char).Value = txtQsNew.Text.Trim();

                    int nCount = (int)JalroTra.Sql.ExcuteScalar(cmd1);
                    if (nCount > 0 && flag)
                    {
                        ExMessageBox.Show(715, "Mã quyển sổ đã có hoặc lồng nhau!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtQsNew.SelectAll();
                        txtQsNew.Focus();
                        return false;
                    }

                    //Check chuoi ton tai hay lồng nhau
                    if (SysFunc.CheckStringContain(StartupBase.SysObj, "dmqs", txtQsNew.Text.Trim()))
                    {
                        ExMessageBox.Show(715, "Mã quyển sổ đã có hoặc lồng nhau!",
                            MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtQsNew.SelectAll();
                        txtQsNew.Focus();
                        return false;
                    }
                }
                catch (Exception en)
                { ErrorLog.CatchMessage(en); return false; }
            }

            //4. Kiem tra ten quyen so
            if (txtTenQsNew.Text.Trim() == string.Empty)
            {
                ExMessageBox.Show(720, "Chưa vào tên quyển sổ!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTenQsNew.Focus();
                return false;
            }
            // The invoice symbol and date-year checks run only when StartUp.M_TT_AD_HDDT equals
            // "1".
            if (StartUp.M_TT_AD_HDDT.Equals("1"))
            {
                //Kiểm tra năm/tháng ký hiệu
                string strkyhieu = txtky_hieu_mau_hd.Text.Trim();
                // Takes the two characters after the first as the symbol's year; for example
                // "K24AB" gives "24". Symbols shorter than three characters give an empty string,
                // which never matches a two-digit year, so they fail the check below.
                string strnamky = strkyhieu.Length >= 3 ? strkyhieu.Substring(1, 2) : string.Empty;
                // This runs before the start-date validity check below, so a start date that is not
                // a DateTime is reported here.
                if (!(txtngay_qs1.Value is DateTime))
                {
                    ExMessageBox.Show(725, "Ngày mở sổ không hợp lệ!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_qs1.Focus();
                    return false;
                }
                DateTime dtnamsd = (DateTime)txtngay_qs1.Value;
                // The start date's "yy" must equal that year; for example a start of 2025-01-01
                // gives "25", so the symbol year must be "25".
                if (!strnamky.Equals(dtnamsd.ToString("yy")))
                {
                    ExMessageBox.Show(6804, "Năm của ký hiệu hóa đơn khác với năm bắt đầu sử dụng!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtky_hieu_mau_hd.Focus();
                    return false;
                }
                // The end date must fall in the same calendar year as the start; the defaults set
                // in txtQsGoc_LostFocus, 1 January to 31 December of one year, pass.
                if (txtngay_qs2.dValue.Year != txtngay_qs1.dValue.Year)// khácw năm thì thông báo lỗi
                {
                    ExMessageBox.Show(9010, "Năm của ký hiệu hóa đơn khác với năm kết thúc sử dụng!",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtngay_qs2.Focus();
                    return false;
                }
            }
            // The error is shown when the date is invalid and its value is either null or a
            // non-empty string; an invalid value whose text is empty passes this check.
            if ((txtngay_qs1.Value == null || (txtngay_qs1.Value != null && txtngay_qs1.Value.ToString() != "")) && !txtngay_qs1.IsValueValid)
            {
                ExMessageBox.Show(725, "Ngày mở sổ không hợp lệ!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtngay_qs1.Focus();
                txtngay_qs1.SelectAll();
                return false;

            }

            return true;
        }



        private void OkCancelButton_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LoadForm()
        {
            // A view-only window starts with IsCancel false and an edit window with it true, until
            // the OK handler clears it.
            IsCancel = IsEditMode;

            // Field lengths come from the SQL column list of StartUp.sTableName, so the input
            // limits follow the database schema.
            var tblSqlFL = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sTableName);

            txtQsNew.MaxLength = ListFunc.GetLengthColumn(tblSqlFL, "ma_qs_goc");
            txtQsHddtNew.MaxLength = ListFunc.GetLengthColumn(tblSqlFL, "ma_qs_new");
            txtTenQsNew.MaxLength = ListFunc.GetLengthColumn(tblSqlFL, "ten_qs_new");
            txtTenQsNew2.MaxLength = ListFunc.GetLengthColumn(tblSqlFL, "ten_qs_new2");
            // The mask takes the column length as its digit count with no decimals; a length of 7
            // gives "{double:7.0}".
            txtso_ct1.Mask = "{double:" + ListFunc.GetLengthColumn(tblSqlFL, "so_ct1_new") + ".0}";
            txtso_ct2.Mask = "{double:" + ListFunc.GetLengthColumn(tblSqlFL, "so_ct2_new") + ".0}";
        }


        #region Windows Event

        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            // Limits the source-book lookup to series containing the working year's last two
            // digits; for nYear 2024 the filter is so_seri LIKE '%24%'.
            txtQsGoc.FilterAdd = "so_seri LIKE '%" + StartUp.nYear.ToString().Substring(2) + "%'";

            // The snapshot must be taken before any edits so that CheckValid can detect a changed
            // ma_qs_new.
            if ((DataContext as DataTable).Rows.Count > 0)
                OldRow = (DataContext as DataTable).Copy();
            // Initialize
            if (IsEditMode)
            {
                // In Edit mode the source book is fixed and focus goes to the new code; in any
                // other edit task the user starts by picking the source book.
                if (currActionTask == ActionTask.Edit)
                {
                    txtQsGoc.IsReadOnly = true;
                    txtQsNew.Focus();
                }
                else
                    txtQsGoc.IsFocus = true;
            }
            else
                btnClose.Focus();

        }


        /// <summary>
        /// Khởi tạo Cột TAG có Column là CheckBox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Turns the "tag" column into an editable boolean shown with CustomCheckBox.
            Field f = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            f.Settings.EditAsType = typeof(Boolean);
            f.Settings.EditorType = typeof(CustomCheckBox);
            f.Settings.AllowEdit = true;
        }




        // The IsEnterToPassObject override (Enter passes on from a CustomTextBox) is left out:
        // this window holds no CustomTextBox, so it only ever returned the base answer.

        #endregion

        private void txtQsGoc_LostFocus(object sender, RoutedEventArgs e)
        {
            var control = sender as AutoCompleteTextBox;
            // Fields are filled again only when the lookup text has actually changed, so leaving
            // the box without editing keeps any manual changes.
            if (!control.IsDataChanged)
                return;

            {
                control.SearchInit();
                if (control.RowResult == null)
                    lblTenQsGoc.Text = "";
                else
                {
                    try
                    {
                        // Mã qs gốc
                        lblTenQsGoc.Text = control.RowResult["ten_qs"].ToString();
                        // Any language setting other than "V" shows the second-language name
                        // instead.
                        if (StartupBase.M_LAN != "V") lblTenQsGoc.Text = control.RowResult["ten_qs2"].ToString();

                        // The year's last two digits are the token to replace; with nam "2024" the
                        // token is "24" and count becomes 24, so each "24" is replaced by "25",
                        // and "HD24" becomes "HD25". If the token is not numeric nothing below is
                        // filled in.
                        string sMa_qs_goc = StartUp.data.Rows[0]["nam"].ToString().Trim().Substring(2);
                        int count = 0;
                        DataRow row = (DataContext as DataTable).Rows[0];
                        if (int.TryParse(sMa_qs_goc, out count))
                        {
                            // String.Replace changes every occurrence of the token, not just the
                            // year part of the code.
                            if (txtQsGoc.Text.Trim().Contains(sMa_qs_goc))
                                txtQsNew.Text = txtQsGoc.Text.Trim().Replace(sMa_qs_goc, (count + 1).ToString());
                            else
                            {
                                // When the source code holds no year token, the next code comes
                                // from SysFunc.IncreaseCode; it is used only if it fits
                                // txtQsNew.MaxLength, and if the box is then still empty a new
                                // dmqs code from GetNewMadm is used.
                                string str = SysFunc.IncreaseCode(StartupBase.SysObj, txtQsGoc.Text.Trim(), "ma_qs", "dmqs");
                                if (!string.IsNullOrEmpty(str) && str.Length <= txtQsNew.MaxLength)
                                    txtQsNew.Text = str;
                                if (string.IsNullOrEmpty(txtQsNew.Text.Trim()))
                                    txtQsNew.Text = SysFunc.GetNewMadm(StartupBase.SysObj, "dmqs");

                            }
                            txtTenQsNew.Text = control.RowResult["ten_qs"].ToString().Replace(sMa_qs_goc, (count + 1).ToString());
                            txtTenQsNew2.Text = control.RowResult["ten_qs2"].ToString().Replace(sMa_qs_goc, (count + 1).ToString());
                            txtQsHddtGoc.Text = control.RowResult["ma_qs_hddt"].ToString();
                            if (control.RowResult["ma_qs_hddt"].ToString().Contains(sMa_qs_goc))
                                txtQsHddtNew.Text = control.RowResult["ma_qs_hddt"].ToString().Trim().Replace(sMa_qs_goc, (count + 1).ToString());
                            else
                                txtQsHddtNew.Text = "";
                            txtmau_so_hd.Text = control.RowResult["mau_hd"].ToString();
                            txtky_hieu_mau_hd.Text = control.RowResult["so_seri"].ToString().Replace(sMa_qs_goc, (count + 1).ToString());
                            txtso_ct1.Value = "1";
                            txtso_ct2.Value = control.RowResult["so_ct2"];

                            // The new book covers the whole following year; with nYear 2024 this
                            // gives 2025-01-01 to 2025-12-31, which passes the same-year check in
                            // CheckValid.
                            txtngay_qs1.dValue = new DateTime(StartUp.nYear + 1, 1, 1);
                            txtngay_qs2.dValue = txtngay_qs1.dValue.AddYears(1).AddDays(-1);
                            // Called directly to default an empty status to 0; this works because
                            // that handler ignores its sender and event arguments.
                            txtstatus_LostFocus(null, null);
                        }
                    }
                    catch (Exception ex) { System.Diagnostics.Debug.WriteLine(ex.Message); }
                }
            }
        }

        private void txtstatus_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtstatus.Text.Trim() == "")
                txtstatus.Value = 0;
        }

        private void txtstatus_GotFocus(object sender, RoutedEventArgs e)
        {
            txtstatus.SelectAll();
        }
    }


    /// <summary>
    /// Maps true to Visible and false to Hidden; Hidden keeps the element's layout space, unlike
    /// Collapsed.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    internal class VisibleConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast throws if the bound value is null or not a bool.
            bool paramValue = (bool)value;

            if (paramValue)
                return Visibility.Visible;
            else
                return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility paramValue = (Visibility)value;

            // Both Hidden and Collapsed convert back to false.
            return paramValue == Visibility.Visible;
        }
    }


    /// <summary>
    /// The inverse of VisibleConvertor: true hides the element and false shows it.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    internal class ReverseVisibleConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool paramValue = (bool)value;

            if (paramValue)
                return Visibility.Hidden;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Visibility paramValue = (Visibility)value;

            return paramValue != Visibility.Visible;
        }
    }
}


/// <summary>
/// Keeps its state in static fields, so every instance on the grid shares one captured value and
/// one permission flag.
/// </summary>
internal class CustomCheckBox : XamCheckEditor
{
    /// <summary>
    /// A one-shot permission: it must be set to true before a value change for that change to be
    /// recorded in CurrentValue.
    /// </summary>
    private static bool _CurrectValue;

    private static object _Value;

    public static bool AllowValueChange
    {
        get { return _CurrectValue; }
        set { _CurrectValue = value; }
    }

    public static object CurrentValue
    {
        get { return _Value; }
        set { _Value = value; }
    }

    public CustomCheckBox()
    {
        // Each new instance overwrites the shared CurrentValue with its own starting Value.
        CurrentValue = Value;
    }


    /// <summary>
    /// Mỗi khi người dùng thay đổi giá trị ở Cell thì Value trong EditAsType sẽ load tiếp
    /// </summary>
    /// <param name="previousValue"></param>
    /// <param name="currentValue"></param>
    protected override void OnValueChanged(object previousValue, object currentValue)
    {
        // Only the first change after AllowValueChange is set is recorded; the flag is then
        // cleared on every change, recorded or not.
        if (AllowValueChange)
            CurrentValue = currentValue;
        AllowValueChange = false;
        base.OnValueChanged(previousValue, currentValue);
    }
}

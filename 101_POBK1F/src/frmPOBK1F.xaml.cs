/*
 * Filter dialog for a voucher report. On load it takes the code list from
 * StartUp.CommandInfo["parameter"], points GridSearch at v_POBK1F and sets MaDVCS from
 * StartUp.GetCountDVCS(). When the user confirms, btnNhan_Click first lets a focused lookup box
 * finish its own check, then runs validateInput. It then turns the inputs into an SQL condition
 * through GetFilter and writes the dates into StartUp.dtInfo. Last, it hides the form and passes
 * everything to StartUp.CallGridVouchers. The LostFocus handlers fill the name labels from each
 * lookup's RowResult, picking the column by StartupBase.M_LAN.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Windows.Resources;
using Infragistics.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.Licensing;

namespace POBK1F
{
    /// <summary>
    /// Interaction logic for frmPOBK1F.xaml
    /// </summary>
    public partial class FrmPOBK1F : SmReport.FormFilter
    {
        /// <summary>
        /// Passed unchanged to StartUp.CallGridVouchers; nothing in this class sets it to false.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmPOBK1F()
        {
            InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            LorlaNor.SysFunc.LoadIcon(this);
        }


        #region Properties

        /// <summary>
        /// Bound through the dependency property below; it is false when there is more than one
        /// unit count, and true otherwise.
        /// </summary>
        public bool MaDVCS
        {
            get { return (bool)GetValue(MaDVCSProperty); }
            set { SetValue(MaDVCSProperty, value); }
        }

        public static readonly DependencyProperty MaDVCSProperty =
            DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window), new PropertyMetadata(true));

        #endregion Properties

        private void frmPOBK1F_Loaded(object sender, RoutedEventArgs e)
        {
            txtDsManx.Text = StartUp.CommandInfo["parameter"].ToString();

            txtDsManx.Focus();
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "v_POBK1F";


            // With a count above 1 the unit box takes part in Tab navigation and MaDVCS is false;
            // otherwise the box is skipped by Tab.
            if (StartUp.GetCountDVCS() > 1)
            {
                MaDVCS = false;
                txtMa_dvcs.IsTabStop = true;
            }
            else
            {
                MaDVCS = true;
                txtMa_dvcs.IsTabStop = false;
            }

            // After SearchInit the LostFocus handlers are called directly with null event args, so
            // the name labels match any preset code before the user touches the boxes.
            txtMaKhach.SearchInit();
            txtMaKhach_LostFocus(txtMaKhach, null);

            txtMaKho.SearchInit();
            txtMaKho_LostFocus(txtMaKho, null);

        }


        #region Event

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The type check uses exact equality, so subclasses of TextBoxAutoComplete skip
                // this step. If the parent control's CheckLostFocus fails, the click ends silently
                // and the user stays on the field.
                if (Keyboard.FocusedElement.GetType().Equals(typeof(JalroTra.TextBoxAutoComplete)))
                {
                    JalroTra.TextBoxAutoComplete txtTemp = Keyboard.FocusedElement as JalroTra.TextBoxAutoComplete;
                    if (txtTemp.ParentControl != null)
                    {
                        if (!txtTemp.ParentControl.CheckLostFocus())
                        {
                            return;
                        }
                    }
                }


                if (validateInput())
                {
                    string stringFilter = GetFilter();
                    // The dates are stored as culture-dependent short date strings with the time
                    // part dropped.
                    StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date.ToShortDateString();
                    StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date.ToShortDateString();

                    // Hide rather than Close keeps the form instance alive after the grid opens.
                    this.Hide();
                    // int.Parse throws if cbMau_bc has no numeric value; that exception, like any
                    // other here, goes to ErrorLog.CatchMessage.
                    StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, stringFilter, int.Parse(((System.Object)cbMau_bc.Value).ToString()));
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // Unlike the stock and item handlers, this one clears the label whenever RowResult is
            // null, even if text was typed.
            if (txtMaKhach.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN == "V") lblTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString(); else lblTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
            }
            else
            {
                lblTenKhach.Text = "";
            }
        }

        #endregion Event

        #region Logic

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: code list empty, start or end
        /// date missing, start or end date invalid, then start after end. Each failure shows its
        /// own message number and focuses the offending field. The DateTime casts in the last check
        /// are only reached after both values have passed the IsValueValid checks.
        /// </summary>
        public bool validateInput()
        {
            if (string.IsNullOrEmpty(txtDsManx.Text.Trim()))
            {
                JalroTra.ExMessageBox.Show(9, JalroTra.StartupBase.SysObj, "Chưa vào danh sách mã nx (tài khoản nợ)!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtDsManx.Focus();
                return false;
            }
            else if (TxtStartDateTime.Value == null || string.IsNullOrEmpty(TxtStartDateTime.Value.ToString()))
            {
                JalroTra.ExMessageBox.Show(40, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Example Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            else if (TxtEndDateTime.Value == null || string.IsNullOrEmpty(TxtEndDateTime.Value.ToString()))
            {
                JalroTra.ExMessageBox.Show(45, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Example Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            else if (!TxtStartDateTime.IsValueValid)
            {
                JalroTra.ExMessageBox.Show(50, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Example Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            else if (!TxtEndDateTime.IsValueValid)
            {
                JalroTra.ExMessageBox.Show(55, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "Example Accounting 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return false;
            }
            else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                JalroTra.ExMessageBox.Show(65, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds a condition that always starts with " and 1=1 ", so it can only be appended after
        /// an existing condition. Quotes are doubled in every user value. Code fields match by
        /// prefix through like '...%'.
        /// </summary>
        public string GetFilter()
        {
            int leng_soct = base.BindingSysObj.GetDatabaseFieldLength("so_ct");
            string filter = " and 1=1 ";
            if (!string.IsNullOrEmpty(txtSoCtBatDau.Text))
            {
                // The padding is applied before quotes are doubled, so the width counts the user's
                // characters. Example: with leng_soct 8, the input "12" becomes six spaces
                // followed by 12. The check uses untrimmed Text, so input of only spaces still
                // adds a clause of padded blanks.
                filter += " and so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(leng_soct, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtSoCtKetThuc.Text))
            {
                filter += " and so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(leng_soct, ' ').Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
            {
                filter += " and ma_kh like '" + txtMaKhach.Text.Trim().Replace("'", "''") + "%'";
            }

            if (!string.IsNullOrEmpty(txtDsManx.Text.Trim()))
            {
                // The list goes to dbo.[InList] as one comma-separated string, and rows match when
                // their ma_nx is in it.
                filter += " and dbo.[InList](ma_nx,'" + txtDsManx.Text.Trim().Replace("'", "''") + "',',') = 1";
            }
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()))
            {
                filter += " and ma_vt like '" + txtMaVT.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                filter += " and ma_kho like '" + txtMaKho.Text.Trim().Replace("'", "''") + "%'";

            // Rows with no ma_kho always pass. Otherwise ma_kho must belong to a dmkho row whose
            // ma_dvcs starts with the entered value.
            if (!string.IsNullOrEmpty(txtMa_dvcs.Text))
            {
                filter += " and (ISNULL(ma_kho, '') = '' OR ma_kho in (Select ma_kho From dmkho Where ma_dvcs like '" + txtMa_dvcs.Text.Trim().Replace("'", "''") + @"%'" +
                                        "))";
            }

            // _GenerateSQLString must run before arrStrFilter is read; only its first element is
            // appended, and only when it is non-empty.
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

        /// <summary>
        /// Switches on the type's full name. Strings are quoted with their quotes doubled, and a
        /// null string value throws at Replace. DateTime becomes an eight-digit year-month-day
        /// literal. Any other type is quoted through its ToString without escaping.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            String result = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    result = String.Format("'{0}'", (value as String).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    result = String.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    result = String.Format("'{0}'", value);
                    break;
            }
            return result;
        }

        #endregion Logic

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            // If text is present but RowResult is null, the label keeps its earlier text; it is
            // cleared only when the box is empty.
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN == "V") lblTenKho.Text = txtMaKho.RowResult["ten_kho"].ToString(); else lblTenKho.Text = txtMaKho.RowResult["ten_kho2"].ToString();
                }
            }
            else
            {
                lblTenKho.Text = string.Empty;
            }
        }

        /// <summary>
        /// Same label rule as the stock handler, using ten_vt or ten_vt2 depending on M_LAN.
        /// </summary>
        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN == "V") lblTenVT.Text = txtMaVT.RowResult["ten_vt"].ToString(); else lblTenVT.Text = txtMaVT.RowResult["ten_vt2"].ToString();
                }
            }
            else
            {
                lblTenVT.Text = string.Empty;
            }
        }

    }
}

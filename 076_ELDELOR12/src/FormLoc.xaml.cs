/*
 * Builds a filter dialog that checks the date range and code fields, turns them into a SQL WHERE
 * fragment and passes it to StartUp.QueryData. TransactionFrm_Loaded links the lookup boxes to the
 * shared system object and fills their name labels. btnNhan_Click runs CheckValid, then GetFilter,
 * records the dates in StartUp.dtInfo, hides the form and starts the query. Closing the form shuts
 * down the whole application.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using LorlaNor;
using JalroTra;


using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter.Commands;
using SmReport;
using System.Windows.Media.Effects;

namespace ELDELOR1_2
{
    public partial class FormLoc : SmReport.FormFilter
    {
        /// <summary>
        /// Passed unchanged to every StartUp.QueryData call; nothing in this class resets it.
        /// </summary>
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();

            // Must follow InitializeComponent so the controls exist; TransactionFrm_Loaded later
            // copies this object into the lookup boxes and GridSearch.
            this.BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            Style TGBoxStyle = this.FindResource("TabGroupBoxStyle") as Style;

            // The lookup boxes get the system object before SearchInit runs below, so the lookups
            // have it when they start.
            this.txtMaKhach.SysObj = this.txtMaVT.SysObj = base.BindingSysObj;
            this.TxtStartDateTime.Focus();

            this.GridSearch.SysObj = base.BindingSysObj;
            // GridSearch builds its own condition against this table name, and GetFilter appends
            // it to the filter.
            GridSearch.tableList = "v_ct70";
            SysFunc.LoadIcon(this);

            txtMaKhach.SearchInit();
            txtMaKho.SearchInit();
            txtMaVT.SearchInit();

            // A lookup that already resolved a row shows its name at once; with M_LAN "V" the name
            // is read from ten_kh, otherwise from ten_kh2, and the same applies to the other two
            // labels.
            if (txtMaKhach.RowResult != null)
            {
                lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            }
            if (txtMaKho.RowResult != null)
            {
                lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            }
            if (txtMaVT.RowResult != null)
            {
                lblTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
            }

        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // The filter is built before the ma_gd clause so that clause goes on the end; the
                // txtLoaiPN text is also passed on its own to QueryData.
                string sFilter = this.GetFilter();

                this.TxtStartDateTime.ValueToDisplayTextConverter = this.TxtStartDateTime.ValueToDisplayTextConverter;
                if (this.TxtStartDateTime.dValue != default(DateTime))
                {
                    // Only the date part is stored, so a value with a time of day is saved as
                    // midnight of that day in row 0 of the shared info table.
                    StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(TxtStartDateTime.Value).Date;
                }

                if (this.TxtEndDateTime.dValue != default(DateTime))
                {
                    StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(TxtEndDateTime.Value).Date;
                }
                if (!string.IsNullOrEmpty(this.txtLoaiPN.Text.Trim().ToString()))
                {

                    sFilter += " and ma_gd = '" + this.txtLoaiPN.Text.ToString().Replace("'", "''") + "'";
                }
                // Hides the form rather than closing it, because closing would shut down the
                // application through TransactionFrm_Closed.
                this.Hide();
                if (!string.IsNullOrEmpty(txtMaVT.Text))
                {
                    // cbKieuLoc.Value must convert to an int, otherwise Convert.ToInt32 throws
                    // before the query starts.
                    StartUp.QueryData(isFirstLoad, this.TxtStartDateTime.Value, this.TxtEndDateTime.Value, sFilter, Convert.ToInt32(this.cbKieuLoc.Value.ToString()), txtMaVT.Text.Trim(), this.txtLoaiPN.Text);
                }
                else
                {
                    StartUp.QueryData(isFirstLoad, this.TxtStartDateTime.Value, this.TxtEndDateTime.Value, sFilter, Convert.ToInt32(this.cbKieuLoc.Value.ToString()), txtMaVT.Text.Trim(), this.txtLoaiPN.Text);
                }
            }
        }

        /// <summary>
        /// Each check runs only while Result is still true, so the user sees just the first failure
        /// and focus moves to that field; the numbers 50 to 85 are the first argument to
        /// ExMessageBox.Show.
        /// </summary>
        private bool CheckValid()
        {
            bool Result = true;
            if (Result)
            {
                if (TxtStartDateTime.Value == null || TxtStartDateTime.Value.ToString() == "")
                {
                    ExMessageBox.Show(50, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Result = false;
                    TxtStartDateTime.Focus();
                }
            }

            if (Result && !TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Result = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            if (Result)
            {
                if (TxtEndDateTime.Value == null || TxtEndDateTime.Value.ToString() == "")
                {
                    ExMessageBox.Show(65, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    Result = false;
                    TxtEndDateTime.Focus();
                }
            }

            if (Result && !TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(70, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Result = false;
                TxtEndDateTime.Focus();
                TxtEndDateTime.SelectAll();
            }

            // The casts to DateTime rely on the checks above, which have already ruled out a null
            // or invalid value for both dates.
            if (Result && (DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(75, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Result = false;
                TxtStartDateTime.Focus();
                TxtStartDateTime.SelectAll();
            }

            // The two lookup checks run last, so a bad date is reported before a bad code.
            if (Result && !this.txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, StartupBase.SysObj, "Mã khách không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Result = false;
                txtMaKhach.IsFocus = true;
            }
            if (Result && !this.txtMaVT.CheckLostFocus())
            {
                ExMessageBox.Show(85, StartupBase.SysObj, "Mã vật tư không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                Result = false;
                txtMaVT.IsFocus = true;
            }
            return Result;
        }

        /// <summary>
        /// Starts with " and 1=1 " so every later clause can begin with " and ", and the result can
        /// be appended to an existing WHERE clause. Single quotes in typed text are doubled before
        /// it is placed inside a SQL literal.
        /// </summary>
        public string GetFilter()
        {
            // The so_ct column width from the database sets how far the typed bounds are
            // left-padded below.
            int iSoCtLength = BindingSysObj.GetDatabaseFieldLength("so_ct");

            string sFilter = " and 1=1 ";
            if (!string.IsNullOrEmpty(this.TxtStartDateTime.Text))
            {
                sFilter += " and a.ngay_ct >= " + ConvertDataToSql(this.TxtStartDateTime.Value, typeof(DateTime));
            }

            if (!string.IsNullOrEmpty(this.TxtEndDateTime.Text))
            {
                sFilter += " and a.ngay_ct <= " + ConvertDataToSql(this.TxtEndDateTime.Value, typeof(DateTime));
            }

            if (!string.IsNullOrEmpty(this.txtSoCtBatDau.Text))
            {
                // Padding with spaces to the column width makes string comparison follow number
                // length: with a width of 5, "12" becomes "   12", which sorts below "  100",
                // while unpadded "12" would sort above "100". Text already at or over the width is
                // left as it is.
                sFilter += " and a.so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(iSoCtLength, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(this.txtSoCtKetThuc.Text))
            {
                sFilter += " and a.so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(iSoCtLength, ' ').Replace("'", "''") + "'";
            }

            if (!string.IsNullOrEmpty(this.txtMaKhach.Text))
            {
                // The trailing % makes this a prefix match, so typing "A" matches every ma_kh that
                // starts with A; ma_kho, ma_vt and ma_dvcs work the same way.
                sFilter += " and a.ma_kh Like '" + this.txtMaKhach.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(this.txtMaKho.Text))
            {
                sFilter += " and a.ma_kho Like '" + this.txtMaKho.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(this.txtMaVT.Text))
            {
                sFilter += " and a.ma_vt Like '" + this.txtMaVT.Text.Replace("'", "''") + "%'";
            }


            if (!string.IsNullOrEmpty(this.txtMaDVCS.Text))
            {
                sFilter += " and a.ma_dvcs Like '" + this.txtMaDVCS.Text.Replace("'", "''") + "%'";
            }

            // arrStrFilter is read only after this call; its first entry, if not empty, is added
            // as one more AND condition.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                sFilter += " and " + GridSearch.arrStrFilter[0];
            }
            return sFilter;
        }

        /// <summary>
        /// Every branch wraps the value in single quotes. A DateTime becomes an eight-digit
        /// yyyyMMdd string with no time part, so "a.ngay_ct &lt;=" compares against the start of
        /// the end day. A string has its quotes doubled, and any other type uses its default
        /// ToString.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string sResutl = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    sResutl = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    sResutl = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    sResutl = string.Format("'{0}'", value);
                    break;
            }
            return sResutl;
        }

        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the label when the lookup found no row, so an old name does not stay beside a
            // bad code.
            if (txtMaKhach.RowResult != null)
                lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
            else
                lblTenKhach.Text = "";
        }

        private void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Escape))
            {
                Close();
            }


        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box clears the label before RowResult is looked at, so a row left from an
            // earlier value does not show a name.
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                    lblTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
                else
                    lblTenVT.Text = "";
            }
            else
                lblTenVT.Text = string.Empty;
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            // Ending the application here means Cancel, Escape and the window's close button stop
            // the program, unlike the Hide in btnNhan_Click.
            Application.Current.Shutdown();
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            // Follows the same pattern as txtMaVT_LostFocus, reading ten_kho or ten_kho2 depending
            // on M_LAN.
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                    lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
                else
                    lblTenKho.Text = "";
            }
            else
                lblTenKho.Text = string.Empty;
        }


    }
}

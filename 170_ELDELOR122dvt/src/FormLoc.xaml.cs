/*
 * Filter dialog that collects a date range, voucher-number range, customer, warehouse, item, unit
 * and grid-search conditions, checks them and turns them into a SQL condition string for
 * StartUp.QueryData. On the first accept the form hides and StartUp opens the browse grid. Later,
 * the grid's CTRL_L shows this same instance again with isFirstLoad cleared, so an accept
 * refreshes the existing grid instead. The chosen dates are also written into StartUp.dtInfo for
 * the report, and the checkbox is kept in step with StartUp.isgop_ct.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Editors;
using SmReport4;

namespace ELDELOR12_2dvt
{
    /// <summary>
    /// Interaction logic for FormLoc.xaml
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        /// <summary>
        /// True until the browse grid reopens this form through CTRL_L; QueryData uses it to choose
        /// between building the grid and refreshing it.
        /// </summary>
        public bool isFirstLoad = true;

        public FormLoc()
        {
            InitializeComponent();
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {            
            this.TxtStartDateTime.Focus();

            // Names the view the GridSearch control builds its extra conditions against; GetFilter
            // reads those conditions back through arrStrFilter.
            GridSearch.tableList = "v_ct70";

            // The lookup boxes are initialised before their RowResult is read below, so any preset
            // code shows its name at load.
            this.txtMaKhach.SearchInit(); 
            this.txtMaKho.SearchInit();
            this.txtMaVT.SearchInit(); 

          
            // Name labels show the ten_* column when M_LAN is "V" and the ten_*2 column otherwise;
            // the LostFocus handlers use the same rule.
            if (this.txtMaKhach.RowResult != null)
                this.lblTenKhach.Text = (StartupBase.M_LAN.Equals("V")) ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();

            if (this.txtMaKho.RowResult != null)
                this.lblTenKho.Text = (StartupBase.M_LAN.Equals("V")) ? this.txtMaKho.RowResult["ten_kho"].ToString() : this.txtMaKho.RowResult["ten_kho2"].ToString();

            if (this.txtMaVT.RowResult != null)
                this.lblTenVT.Text = (StartupBase.M_LAN.Equals("V")) ? this.txtMaVT.RowResult["ten_vt"].ToString() : this.txtMaVT.RowResult["ten_vt2"].ToString();

            // Restores the checkbox from the shared StartUp.isgop_ct, which keeps its value while
            // the form is hidden and reshown.
            if (StartUp.isgop_ct)
                this.chkgop_ct.IsChecked = true;
            else
                this.chkgop_ct.IsChecked = false;
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless every check passes; CheckValid has already shown the message
            // and moved focus.
            if (this.CheckValid())
            {
                string filter = this.GetFilter();
                this.TxtStartDateTime.ValueToDisplayTextConverter = this.TxtStartDateTime.ValueToDisplayTextConverter;
                // Only row 0 of dtInfo is written, and it is the row the report copies. A dValue
                // of DateTime.MinValue leaves the stored date unchanged.
                if (this.TxtStartDateTime.dValue != DateTime.MinValue) StartUp.dtInfo.Rows[0]["StartDate"] = Convert.ToDateTime(this.TxtStartDateTime.Value).Date;
                if (this.TxtEndDateTime.dValue != DateTime.MinValue) StartUp.dtInfo.Rows[0]["EndDate"] = Convert.ToDateTime(this.TxtEndDateTime.Value).Date;

                // ma_gd is matched exactly and without the a. prefix the other conditions use; the
                // quote is doubled so text like O'B stays one SQL literal.
                if (!String.IsNullOrEmpty(this.txtLoaiPN.Text.Trim().ToString()))
                    filter += " and ma_gd = '" + this.txtLoaiPN.Text.ToString().Replace("'", "''") + "'";

                // Hiding rather than closing keeps this instance alive for the browse grid's
                // CTRL_L and CTRL_R handlers.
                this.Hide();
                // On the first accept, QueryData opens the browse grid modally and the process
                // exits when it closes; later accepts only refresh it.
                if (!string.IsNullOrEmpty(txtMaVT.Text))
                    StartUp.QueryData(this.isFirstLoad, this.TxtStartDateTime.Value, this.TxtEndDateTime.Value, filter, this.txtMaVT.Text.Trim(),txtLoaiPN.Text);
                else
                    StartUp.QueryData(this.isFirstLoad, this.TxtStartDateTime.Value, this.TxtEndDateTime.Value, filter, this.txtMaVT.Text.Trim(), txtLoaiPN.Text);
            }
        }
        /// <summary>
        /// Runs the checks in order and stops at the first failure, because each one is gated by
        /// bOk, so at most one message is shown per click. Example: an empty start date reports
        /// once and skips the end-date, range and code checks.
        /// </summary>
        private bool CheckValid()
        {
            bool bOk = true;
            // Xet ngay can loc
            if (bOk && (this.TxtStartDateTime.Value == null || this.TxtStartDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(50, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                this.TxtStartDateTime.Focus();
            }
            if (bOk && !this.TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(55, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                this.TxtStartDateTime.Focus();
                this.TxtStartDateTime.SelectAll();
            }
            // Xet ngay can loc den ngay
            if (bOk && (this.TxtEndDateTime.Value == null || this.TxtEndDateTime.Value.ToString() == ""))
            {
                ExMessageBox.Show(65, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                this.TxtEndDateTime.Focus();
            }
            if (bOk && !this.TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(70, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                this.TxtEndDateTime.Focus();
                this.TxtEndDateTime.SelectAll();
            }
            // Xet ton tai va hop le cua lai tu ngay - den ngay
            if (bOk && ((DateTime)this.TxtStartDateTime.Value > (DateTime)this.TxtEndDateTime.Value))
            {
                ExMessageBox.Show(75, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                this.TxtStartDateTime.Focus();
                this.TxtStartDateTime.SelectAll();
            }

            // CheckLostFocus validates the typed customer code; the warehouse code is not checked
            // in this method.
            if (bOk && !this.txtMaKhach.CheckLostFocus())
            {
                ExMessageBox.Show(80, "Mã khách không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                this.txtMaKhach.IsFocus = true;
            }

            if (bOk && !this.txtMaVT.CheckLostFocus())
            {
                ExMessageBox.Show(85, "Mã vật tư không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Information);
                bOk = false;
                this.txtMaVT.IsFocus = true;
            }
            return bOk;
        }
        /// <summary>
        /// Builds the WHERE fragment. It starts with " and 1=1 " so every later condition can be
        /// appended with " and ". Empty boxes add nothing, so an empty form yields only that seed
        /// plus any grid-search condition.
        /// </summary>
        public string GetFilter()
        {
            // This is the width of the so_ct column. It is used to left-pad the voucher numbers so
            // that string comparison follows numeric order. With a width of 5, "12" becomes "
            // 12", which sorts before "  100" because a space sorts before a digit.
            int soctLength = StartupBase.SysObj.GetDatabaseFieldLength("so_ct");
            string filter = " and 1=1 ";
            if (!String.IsNullOrEmpty(this.TxtStartDateTime.Text))
                filter = filter + " and a.ngay_ct >= " + this.ConvertDataToSql(this.TxtStartDateTime.Value, typeof(DateTime));
            if (!String.IsNullOrEmpty(this.TxtEndDateTime.Text))
                filter = filter + " and a.ngay_ct <= " + this.ConvertDataToSql(this.TxtEndDateTime.Value, typeof(DateTime));


            //Từ số chứng từ

            if (!String.IsNullOrEmpty(this.txtSoCtBatDau.Text))
                filter += " and a.so_ct >= '" + txtSoCtBatDau.Text.Trim().PadLeft(soctLength, ' ').Replace("'", "''") + "'";

            //Đến số chứng từ
            if (!String.IsNullOrEmpty(this.txtSoCtKetThuc.Text))
                filter = filter + " and a.so_ct <= '" + txtSoCtKetThuc.Text.Trim().PadLeft(soctLength, ' ').Replace("'", "''") + "'";

            // Code boxes match by prefix with Like 'code%', so code AB also selects AB01 and AB02.
            if (!String.IsNullOrEmpty(this.txtMaKhach.Text))
                filter = filter + " and a.ma_kh Like '" + this.txtMaKhach.Text.Replace("'", "''") + "%'";

            if (!String.IsNullOrEmpty(this.txtMaKho.Text))
                filter = filter + " and a.ma_kho Like '" + this.txtMaKho.Text.Replace("'", "''") + "%'";

            if (!String.IsNullOrEmpty(this.txtMaVT.Text))
                filter = filter + " and a.ma_vt Like '" + this.txtMaVT.Text.Replace("'", "''") + "%'";

            //Mã đơn vị cơ sở
            if (!String.IsNullOrEmpty(this.txtMaDVCS.Text))
                filter = filter + " and a.ma_dvcs = '" + this.txtMaDVCS.Text.Replace("'", "''") + "'";

            // _GenerateSQLString must run before arrStrFilter is read; only its first entry is
            // used, and only when it is non-empty.
            this.GridSearch._GenerateSQLString();
            if (this.GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(this.GridSearch.arrStrFilter[0]))
                    filter = filter + " and " + this.GridSearch.arrStrFilter[0];
            }
            return filter;
        }
        /// <summary>
        /// Renders a value as a quoted SQL literal. Strings have their quotes doubled, dates become
        /// 'yyyyMMdd' (date only, time dropped), and anything else uses its ToString.
        /// </summary>
        public string ConvertDataToSql(Object value, Type ValueType)
        {

            string sResult = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    sResult = string.Format("'{0}'", (value as String).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    sResult = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    sResult = string.Format("'{0}'", value);
                    break;
            }
            return sResult;
        }

        /// <summary>
        /// Clears the name when the code no longer resolves, so a stale name is not left beside an
        /// edited code.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null)
                this.lblTenKhach.Text = (StartupBase.M_LAN.Equals("V")) ? this.txtMaKhach.RowResult["ten_kh"].ToString() : this.txtMaKhach.RowResult["ten_kh2"].ToString();
            else
                this.lblTenKhach.Text = "";
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty box clears the label without consulting RowResult.
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                    this.lblTenVT.Text = (StartupBase.M_LAN.Equals("V")) ? this.txtMaVT.RowResult["ten_vt"].ToString() : this.txtMaVT.RowResult["ten_vt2"].ToString();
                else
                    this.lblTenVT.Text = "";
            }
            else this.lblTenVT.Text = string.Empty;
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                    this.lblTenKho.Text = (StartupBase.M_LAN.Equals("V")) ? this.txtMaKho.RowResult["ten_kho"].ToString() : this.txtMaKho.RowResult["ten_kho2"].ToString();
                else
                    this.lblTenKho.Text = "";
            }
            else
            {
                this.lblTenKho.Text = string.Empty;
            }
        }

        private void chkgop_ct_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (chkgop_ct.IsChecked.GetValueOrDefault()) StartUp.isgop_ct = true; else StartUp.isgop_ct = false;
        }      
    }
}

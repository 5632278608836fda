/*
 * Filter dialog for the report. On load it gives the lookup boxes and the grid search the shared
 * system object. On OK it validates the dates and item code and builds a SQL condition with
 * GetFilter. It then stores the chosen dates and item details in StartUp.dtInfo and passes the
 * condition to StartUp.CallGridVouchers. The form is hidden rather than closed there, because
 * closing it shuts the application down, and StartUp calls GetFilter on this same instance again
 * for a Ctrl+R refresh.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmReport;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;

namespace INBK3X
{
    public partial class FormLoc : FormFilter
    {
        #region Load events

        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // Each lookup receives the system object before SearchInit runs; the label lines below
            // read whatever RowResult holds at load and show an empty name when it is null.
            txtMaKhach.SysObj = txtMaVT.SysObj = BindingSysObj;
            txtMaVT.SearchInit();
            txtMaKhach.SearchInit();
            // An M_LAN option equal to "V" selects ten_vt, and any other value selects ten_vt2;
            // the customer label below follows the same rule with ten_kh and ten_kh2.
            lblTenVT.Text = (txtMaVT.RowResult == null) ? "" : ((StartupBase.SysObj.GetOption("M_LAN")
                .ToString() == "V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString());
            lblTenKhach.Text = (txtMaKhach.RowResult == null) ? "" : ((StartupBase.SysObj.GetOption("M_LAN")
                .ToString() == "V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString());
            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "v_INBK3X";
            LorlaNor.SysFunc.LoadIcon(this);

            // Both voucher-number boxes are limited to the database length of so_ct, the same
            // length GetFilter pads them to.
            int soctdodai = BindingSysObj.GetDatabaseFieldLength("so_ct");
            txtso_ct1.MaxLength = soctdodai;
            txtso_ct2.MaxLength = soctdodai;
            txtMaVT.IsFocus = true;

        }
        #endregion
        #region method
        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in this order and stop at the first failure, focusing that box: invalid
            // start, invalid end, empty start, empty end, start after end, empty item code. Equal
            // dates pass, so a one-day range is allowed.
            if (TxtStartDateTime.IsValueValid == false)
            {
                ExMessageBox.Show(240, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }
            if (TxtEndDateTime.IsValueValid == false)
            {
                ExMessageBox.Show(245, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(250, StartupBase.SysObj, "Chưa vào Từ ngày!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus();
                return;
            }
            if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(255, StartupBase.SysObj, "Chưa vào Đến ngày!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(265, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus();
                return;
            }
            if (string.IsNullOrEmpty(txtMaVT.Text.Trim()))
            {
                ExMessageBox.Show(270, StartupBase.SysObj, "Chưa vào mã vật tư!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaVT.IsFocus = true;
                return;
            }
            // dtInfo row 0 is the single row created in StartUp.Run. CallGridVouchers copies it
            // into the report data, so it must be filled before that call.
            string Filter = GetFilter();
            StartUp.dtInfo.Rows[0]["StartDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtStartDateTime.Value));
            StartUp.dtInfo.Rows[0]["EndDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtEndDateTime.Value));
            StartUp.dtInfo.Rows[0]["ma_vt"] = txtMaVT.Text.Trim();
            StartUp.dtInfo.Rows[0]["ten_vt"] = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult["ten_vt"].ToString();
            StartUp.dtInfo.Rows[0]["ten_vt2"] = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult["ten_vt2"].ToString();
            StartUp.dtInfo.Rows[0]["dvt"] = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult["dvt"].ToString();
            // Hide, not Close: the Closed handler ends the application, and this instance must
            // stay alive for later GetFilter calls. CallGridVouchers(true) blocks in ShowDialog
            // until the browse window closes.
            Hide();
            // int.Parse throws when the layout box holds a non-integer; 0 selects the first column
            // list in CallGridVouchers.
            StartUp.CallGridVouchers(true, Filter, int.Parse(cbMauBaoCao2.Value.ToString()));
        }


        //Lấy filter chọn lựa từ form lọc bên ngoài
        public string GetFilter()
        {
            // The fixed leading condition lets every later clause begin with " and ", so the
            // result stays valid whichever boxes are empty.
            string _Condition = " 1=1 and nxt = 2";
            int soctdodai = BindingSysObj.GetDatabaseFieldLength("so_ct");
            if (!string.IsNullOrEmpty(txtso_ct1.Text.Trim()))
            {
                // Left padding with spaces to the field length makes string comparison follow
                // numeric order for right-aligned numbers. With a length of 3, "9" becomes "  9"
                // and sorts before " 10", whereas unpadded "9" sorts after "10". Single quotes are
                // doubled so the text stays inside the SQL literal.
                _Condition += " and so_ct >= '" + txtso_ct1.Text.Trim().PadLeft(soctdodai, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtso_ct2.Text.Trim()))
            {
                _Condition += " and so_ct <= '" + txtso_ct2.Text.Trim().PadLeft(soctdodai, ' ').Replace("'", "''") + "'";
            }
            // Dates go through ConvertDataToSql as quoted yyyyMMdd strings; an empty box adds no
            // clause.
            if (!string.IsNullOrEmpty(TxtStartDateTime.Text)) { _Condition += " and ngay_ct >= " + this.ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime)); }
            if (!string.IsNullOrEmpty(TxtEndDateTime.Text)) { _Condition += " and ngay_ct <= " + this.ConvertDataToSql(TxtEndDateTime.Value, typeof(DateTime)); }
            // ma_dvcs is compared with LIKE, so % or _ typed into the unit box act as wildcards.
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim())) { _Condition += " and ma_dvcs like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "'"; }
            if (!string.IsNullOrEmpty(txtMaKhach.Text)) { _Condition += " and ma_kh = '" + txtMaKhach.Text.Replace("'", "''") + "'"; }
            if (!string.IsNullOrEmpty(txtMaVT.Text)) { _Condition += " and ma_vt = '" + txtMaVT.Text.Replace("'", "''") + "'"; }
            // A cbLoaiHD value of "0" adds no ma_gd clause; any other value is matched exactly.
            if (cbLoaiHD.Value.ToString().Trim() != "0") { _Condition += " and ma_gd = '" + cbLoaiHD.Value.ToString().Replace("'", "''") + "'";}
            // _GenerateSQLString must run before arrStrFilter is read. Only its first entry is
            // appended, and only when it is non-empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            { _Condition += " and " + GridSearch.arrStrFilter[0]; }
            return _Condition;

        }

        /// <summary>
        /// Wraps a value in single quotes as a SQL literal, choosing the branch by the full name of
        /// the given type rather than by the value's runtime type. Strings get their quotes
        /// doubled, and a DateTime becomes eight digits of year, month and day. Any other type is
        /// quoted from its default string form without escaping.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string Result = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    Result = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    Result = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    Result = string.Format("'{0}'", value);
                    break;
            }
            return Result;
        }
    
        /// <summary>
        /// Shows the customer name in the language chosen by M_LAN, or clears the label when the
        /// lookup found no row.
        /// </summary>
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null)
            {
                lblTenKhach.Text = StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();
                return;
            }
            lblTenKhach.Text = "";
        }
        #endregion

        private void TransactionFrm_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key.Equals(System.Windows.Input.Key.Escape))
            {
                Close();
            }
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            // When there is text but no RowResult, the label keeps its previous text; only an
            // empty box clears it.
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                    lblTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();

            }
            else
            {
                lblTenVT.Text = string.Empty;
            }
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            // Ends the whole application; the Cancel button and the Escape key both reach here
            // through Close.
            Application.Current.Shutdown();
        }

    }

}

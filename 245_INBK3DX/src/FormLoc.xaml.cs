/*
 * Runs the filter dialog for a report: it collects a date range, a voucher number range, a unit, a
 * customer, an item code, a transaction type and grid search criteria, and checks them. It turns
 * them into one SQL condition string and writes the header values into row 0 of StartUp.dtInfo. It
 * then hides itself and passes the condition to StartUp.CallGridVouchers. GetFilter is public and
 * reads the controls each time it is called, so StartUp can call it again on the same hidden
 * instance to refresh the grid.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmReport;

namespace INBK3DX
{
    public partial class FormLoc : FormFilter
    {
        /// <summary>
        /// BindingSysObj is set from the shared StartupBase.SysObj here, so it is ready before the
        /// Loaded handler passes it to the lookup controls and the search grid.
        /// </summary>
        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void TransactionFrm_Loaded(object sender, RoutedEventArgs e)
        {
            // Both lookup boxes get the system object before SearchInit is called on them.
            txtMaKhach.SysObj = txtMaVT.SysObj = BindingSysObj;
            txtMaVT.Focus();
            txtMaVT.SearchInit();
            txtMaKhach.SearchInit();
            // The label shows the name from the looked-up row: ten_vt when the M_LAN option is
            // "V", ten_vt2 otherwise, and an empty string when no row was found.
            lblTenVT.Text = txtMaVT.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
            lblTenKhach.Text = txtMaKhach.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString();

            GridSearch.SysObj = BindingSysObj;
            GridSearch.tableList = "v_INBK3X";
            // The width of the so_ct field is read from the database and used as the maximum
            // length of both voucher number boxes; GetFilter pads to the same width.
            int maxLenControls2 = BindingSysObj.GetDatabaseFieldLength("so_ct");
            #region 0151 04/10/2011: Thiết lập chiều dài 
            txtso_ct1.MaxLength = maxLenControls2;
            txtso_ct2.MaxLength = maxLenControls2;
            #endregion

        }
        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {

            // The checks run in this order: unreadable dates, then missing dates, then a start
            // after the end, then a missing item code. On each failure a message is shown, the
            // control is focused and nothing is queried.
            if (!TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(165, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                TxtStartDateTime.Focus();
                return;
            }
            if (!TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(170, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                TxtEndDateTime.Focus();
                return;
            }
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(175, StartupBase.SysObj, "Chưa vào Từ ngày!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                TxtStartDateTime.Focus();
                return;
            }
            if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(180, StartupBase.SysObj, "Chưa vào Đến ngày!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                TxtEndDateTime.Focus();
                return;
            }
            // For example, a start of 10-05-2012 and an end of 01-05-2012 are rejected, and focus
            // moves to the end date.
            if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
            {
                ExMessageBox.Show(190, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                TxtEndDateTime.Focus();
                return;
            }

            // The item code is required here, while the customer code may stay empty.
            if (string.IsNullOrEmpty(txtMaVT.Text.Trim()))
            {
                ExMessageBox.Show(195, StartupBase.SysObj, "Chưa vào mã vật tư!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaVT.Focus();
                return;
            }
            string filter = GetFilter();
            #region 12/07/2012 Khai báo DataTable Info
            // Row 0 of dtInfo was created by StartUp.Run. It must be filled before
            // CallGridVouchers, because that method adds a copy of dtInfo to the report data.
            StartUp.dtInfo.Rows[0]["StartDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtStartDateTime.Value));
            StartUp.dtInfo.Rows[0]["EndDate"] = string.Format("{0:dd-MM-yyyy}", Convert.ToDateTime(TxtEndDateTime.Value));
            StartUp.dtInfo.Rows[0]["ma_vt"] = txtMaVT.Text.Trim();
            StartUp.dtInfo.Rows[0]["ten_vt"] = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult["ten_vt"].ToString();
            StartUp.dtInfo.Rows[0]["ten_vt2"] = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult["ten_vt2"].ToString();
            StartUp.dtInfo.Rows[0]["dvt"] = txtMaVT.RowResult == null ? "" : txtMaVT.RowResult["dvt"].ToString();
            #endregion
            // The form is hidden, not closed. StartUp keeps calling GetFilter and reading
            // cbMauBaoCao2 on this instance when it refreshes, and the Closed handler would shut
            // down the application.
            this.Hide();
            // cbMauBaoCao2 is parsed as an int: 0 selects the first browse layout and any other
            // value selects the second.
            StartUp.CallGridVouchers(true, filter,
                            int.Parse(cbMauBaoCao2.Value.ToString()));
        }
        public string GetFilter()
        {
            // The fixed start lets each later condition be appended with " and " without checking
            // whether it is the first one.
            string filter = " 1=1 and nxt = 2";
            int maxLenControls2 = BindingSysObj.GetDatabaseFieldLength("so_ct");
            #region 29/11/2012 Add so_ct1 and so_ct2
            // Voucher numbers are padded on the left with spaces to the so_ct width before
            // comparison. With a width of 12, "45" becomes ten spaces followed by "45". Single
            // quotes are then doubled.
            if (!string.IsNullOrEmpty(txtso_ct1.Text.Trim()))
            {
                filter += " and so_ct >= '" + txtso_ct1.Text.Trim().PadLeft(maxLenControls2, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtso_ct2.Text.Trim()))
            {
                filter += " and so_ct <= '" + txtso_ct2.Text.Trim().PadLeft(maxLenControls2, ' ').Replace("'", "''") + "'";
            }
            #endregion
            // Date bounds become quoted 'yyyyMMdd' literals through ConvertDataToSql.
            if (!string.IsNullOrEmpty(TxtStartDateTime.Text))
            {
                filter += " and ngay_ct >= " + ConvertDataToSql(TxtStartDateTime.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(TxtEndDateTime.Text))
            {
                filter += " and ngay_ct <= " + ConvertDataToSql(TxtEndDateTime.Value, typeof(DateTime));
            }
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                // ma_dvcs is matched with like, so SQL wildcards such as % in the box widen the
                // match; the other codes are compared for equality.
                filter += " and ma_dvcs like '" + txtma_dvcs.Text.Trim().Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                filter += " and ma_kh = '" + txtMaKhach.Text.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                filter += " and ma_vt = '" + txtMaVT.Text.Replace("'", "''") + "'";
            }
            #region 13/07/2012: Thêm Loại chứng từ
            // A transaction type of "0" adds no condition; any other value must equal ma_gd.
            if (cbLoaiHD.Value.ToString().Trim() != "0")
            {
                filter += " and ma_gd = '" + cbLoaiHD.Value.ToString().Replace("'", "''") + "'";
            }
            #endregion
            #region 13/06/2012: Thêm Tra cứu
            // _GenerateSQLString has to run before arrStrFilter is read. Only the first element,
            // when it is not empty, is appended.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                filter += " and " + GridSearch.arrStrFilter[0];
            }
            #endregion
            return filter;
        }
        /// <summary>
        /// Hàm thục hiện việc chuyển đổi kiểu dữ liệu của C# sang TSQL
        /// </summary>
        /// <param name="value">Giá trị đối tượng chuyển đổi</param>
        /// <param name="ValueType">Loại giá trị đối tượng chuyển đổi</param>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            // The format is chosen by the ValueType argument, not by the value's runtime type.
            // Strings are quoted with their quotes doubled. DateTime becomes 'yyyyMMdd', so 5
            // March 2012 gives '20120305'. Any other value is quoted from its default text form.
            string dataSql = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    dataSql = string.Format("'{0}'", (value as String).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    dataSql = "'" + ((DateTime)value).ToString("yyyyMMdd") + "'";
                    break;
                default:
                    dataSql = string.Format("'{0}'", value);
                    break;
            }
            return dataSql;
        }
        private void txtMaKhach_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKhach.RowResult != null)
            {
                // The language comes from StartupBase.M_LAN and picks ten_kh or ten_kh2.
                lblTenKhach.Text = (StartupBase.M_LAN.Equals("V") ? txtMaKhach.RowResult["ten_kh"].ToString() : txtMaKhach.RowResult["ten_kh2"].ToString());
            }
            else
            {
                lblTenKhach.Text = "";
            }

        }
        void TransactionFrm_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the form, just like the cancel button.
            if (e.Key.Equals(Key.Escape)) this.Close();
        }
        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            // When text is entered but the lookup found no row, the label keeps its previous text;
            // it is cleared only when the box is empty.
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                if (txtMaVT.RowResult != null)
                {
                    lblTenVT.Text = (StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString());
                }
            }
            else
            {
                lblTenVT.Text = string.Empty;
            }
        }

        private void TransactionFrm_Closed(object sender, EventArgs e)
        {
            // Closing this dialog ends the whole application, not just the form.
            System.Windows.Application.Current.Shutdown();
        }
    }
}

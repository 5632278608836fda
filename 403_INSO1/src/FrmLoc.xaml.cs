using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using SmErrorLib;

using System.Windows.Controls.Primitives;

namespace INSO1
{
    public partial class FrmLoc : SmReport.FormFilter
    {
        public FrmLoc()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Names for codes already filled in are looked up on load. An empty code leaves its label
        /// untouched.
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
#region Sm.Check data == default - Check du lieu truoc khi vao chuc nang
            if (!string.IsNullOrEmpty(txtKho.Text.Trim()))
            {
                txtKho.SearchInit();
                if (txtKho.RowResult != null)
                {
                    // M_LAN "V" selects ten_kho; any other language selects ten_kho2.
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    {
                        lblTenKho.Text = txtKho.RowResult["ten_kho"].ToString();
                    }
                    else
                    {
                        lblTenKho.Text = txtKho.RowResult["ten_kho2"].ToString();
                    }
                }
                else lblTenKho.Text = "";
            }
            if (!string.IsNullOrEmpty(txtVatTu.Text.Trim()))
            {
                txtVatTu.SearchInit();
                if (txtVatTu.RowResult != null)
                {
                    if (JalroTra.StartupBase.M_LAN.Equals("V"))
                    {
                        lblTenVT.Text = txtVatTu.RowResult["ten_vt"].ToString();
                    }
                    else
                    {
                        lblTenVT.Text = txtVatTu.RowResult["ten_vt2"].ToString();
                    }
                }
                else lblTenVT.Text = "";
            }
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            GridSearch.tableList = "v_INSO1";
            // The opening date starts out equal to the start date.
            TxtNgayMS.dValue = TxtStartDateTime.dValue;
            txtVatTu.IsFocus = true;
#endregion
        }
        public bool isFirstLoad = true;
        public String GetFilter()
        {
            // Starting with "1=1" lets every condition begin with AND. With no entries, the filter
            // is just "1=1".
            string p_filter = "1=1";
#region Sm.Filter. - Loc du lieu theo dieu kien
            if (!string.IsNullOrEmpty(txtKho.Text))
            {
                // Single quotes are doubled to keep the SQL literal intact. LIKE has no wildcard
                // added here, so it matches the whole code unless the user types % or _.
                p_filter = p_filter + "  AND ma_kho LIKE '" + txtKho.Text.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtVatTu.Text))
            {
                p_filter = p_filter + "  AND ma_vt LIKE '" + txtVatTu.Text.Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // The trailing % makes this a prefix match. For example, "A" keeps warehouses
                // whose unit code starts with A, such as "A01".
                p_filter = p_filter + " and ma_kho IN ( SELECT ma_kho FROM dmkho where ma_dvcs like  '" + txtMaDVCS.Text.Replace("'", "''") + "%')";
            }
#endregion
#region - Loc tren luoi du lieu
            // This is called right before arrStrFilter is read. Only element 0 is appended, and a
            // null array or an empty first entry adds nothing.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    p_filter = p_filter + " and " + GridSearch.arrStrFilter[0];
                }
            }
#endregion
            return p_filter;
        }
#region Sm.Event. - Event cua cac nut trong luoi
        /// <summary>
        /// The checks run in order and stop at the first failure, which shows its message and
        /// focuses that field. Nothing is stored and the report does not open until every check
        /// passes.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtVatTu.Text.Trim()))
                {
                    JalroTra.ExMessageBox.Show(1975, JalroTra.StartupBase.SysObj, "Chưa vào mã vật tư!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtVatTu.IsFocus = true;
                }
                else if (!TxtNgayMS.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(2015, JalroTra.StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtNgayMS.Focus();
                }
                else if (!TxtStartDateTime.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(1980, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (!TxtEndDateTime.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(1985, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    JalroTra.ExMessageBox.Show(1990, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    JalroTra.ExMessageBox.Show(1995, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    JalroTra.ExMessageBox.Show(2005, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if(!TxtNgayLapThe.IsValueValid)
                {
                    JalroTra.ExMessageBox.Show(2010, JalroTra.StartupBase.SysObj, "Ngày lập thẻ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtNgayLapThe.Focus();
                }
                else
                {
                    // Only tbInfo from this run is left in the report data set.
                    StartUp.DataSourceReport.Tables.Clear();
                    DataTable dtInfo = new DataTable("tbInfo");
                    dtInfo.Columns.Add("StartDateTime");
                    dtInfo.Columns.Add("EndDateTime");
                    dtInfo.Columns.Add("ma_kho");
                    dtInfo.Columns.Add("ten_kho");
                    dtInfo.Columns.Add("ten_kho2");
                    dtInfo.Columns.Add("ma_vt");
                    dtInfo.Columns.Add("ten_vt");
                    dtInfo.Columns.Add("ten_vt2");
                    dtInfo.Columns.Add("ngay_lap_the");
                    dtInfo.Columns.Add("to_so");
                    dtInfo.Columns.Add("ngay_ms");
                    dtInfo.Columns.Add("dvt");
                    dtInfo.Columns.Add("tk_vt");


                    
                    // The warehouse is optional. When no row is found, both warehouse names stay
                    // as empty strings.
                    txtKho.SearchInit();
                    string tenkho = string.Empty;
                    string tenkho2 = string.Empty;
                    string tenvt2 = string.Empty;
                    if (txtKho.RowResult != null)
                    {
                        tenkho = txtKho.RowResult["ten_kho"].ToString();
                        tenkho2 = txtKho.RowResult["ten_kho2"].ToString();
                    }
                    if (txtVatTu.RowResult != null)
                    {
                        tenvt2 = txtVatTu.RowResult["ten_vt2"].ToString();
                    }
                    
                    // Values are added by position, so their order must match the columns added
                    // above, from StartDateTime through tk_vt. ten_vt takes the label text, which
                    // already holds the name in the current language. dvt and tk_vt come from the
                    // item row.
                    dtInfo.Rows.Add(TxtStartDateTime.Text,TxtEndDateTime.Text, txtKho.Text.Trim(), tenkho, tenkho2, txtVatTu.Text.Trim(), lblTenVT.Text, tenvt2, TxtNgayLapThe.Text,TxtToSo.Text,TxtNgayMS.Text, txtVatTu.RowResult["dvt"].ToString(), txtVatTu.RowResult["tk_vt"].ToString());

                    StartUp.DataSourceReport.Tables.Add(dtInfo);

                    // Hide keeps the window object and its entries alive.
                    this.Hide();
                    String strFilter = this.GetFilter();
                    StartUp.CallGridVouchers(isFirstLoad, txtKho.Text, lblTenKho.Text, txtVatTu.Text, lblTenVT.Text, TxtStartDateTime.Value, TxtEndDateTime.Value, strFilter, Int32.Parse(cbMauBaoCao2.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
#endregion

        /// <summary>
        /// The label is cleared when the code is empty or has no matching row.
        /// </summary>
        private void txtKho_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtKho.Text.Trim()) && txtKho.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN.Equals("V"))
                {
                    lblTenKho.Text = txtKho.RowResult["ten_kho"].ToString();
                }
                else
                {
                    lblTenKho.Text = txtKho.RowResult["ten_kho2"].ToString();
                }
            }
            else lblTenKho.Text = "";
        }

        private void txtVatTu_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtVatTu.Text.Trim()) && txtVatTu.RowResult != null)
            {
                if (JalroTra.StartupBase.M_LAN.Equals("V"))
                {
                    lblTenVT.Text = txtVatTu.RowResult["ten_vt"].ToString();
                }
                else
                {
                    lblTenVT.Text = txtVatTu.RowResult["ten_vt2"].ToString();
                }
            }
            else lblTenVT.Text = "";
        }

        private void txtKho_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private bool isvaluechanged = false;
        /// <summary>
        /// The opening date follows the start date only when the start date was edited. The flag is
        /// reset on every focus loss, so leaving the field without an edit keeps an opening date
        /// the user typed.
        /// </summary>
        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (isvaluechanged)
            {
                TxtNgayMS.dValue = TxtStartDateTime.dValue;
            }
            isvaluechanged = false;
        }
        /// <summary>
        /// This only marks that a change happened. The copy to the opening date is done when focus
        /// leaves the field.
        /// </summary>
        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            isvaluechanged = true;
        }
    }
}

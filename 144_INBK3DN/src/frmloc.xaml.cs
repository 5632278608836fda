/*
 * Filter dialog for the report, written in the same Vietnamese-and-English style as the rest of
 * the form. On load it sets up the material lookup and GridSearch. On OK it checks the input and
 * builds two WHERE strings: getFilter from GridSearch and dieuKienLoc from the form fields. It
 * then stores the header texts in static fields, hides itself and hands everything to
 * StartUp.CallGridReport, which later reads vattu and vattu2 in CreateTableInfo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using JalroTra;
using SmReport;
using SmErrorLib;


namespace INBK3DN
{
    /// <summary>
    /// Interaction logic for frmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Static so StartUp.CreateTableInfo can read them after this form is hidden. They stay
        /// empty until OK succeeds, and are upper-cased there.
        /// </summary>
        public static string vattu = "";
        public static string vattu2 = "";

        public FrmLoc()
        {
            InitializeComponent();
            // StartUp.SysObj must already be connected, which App does before StartUp.Run creates
            // this form.
            BindingSysObj = StartUp.SysObj;
            SysFunc.LoadIcon(this);
        }
        
        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaVatTu.SearchInit();
            // Shows ten_vt when the M_LAN option is "V" and ten_vt2 otherwise. The label is left
            // empty while no row is selected.
            lblTenVT.Text = txtMaVatTu.RowResult == null ? "" : (StartUp.SysObj.GetOption("M_LAN")).ToString() == "V" ? txtMaVatTu.RowResult["ten_vt"].ToString() : txtMaVatTu.RowResult["ten_vt2"].ToString();
            // GridSearch needs SysObj and the view name ("v_INBK3N") before getFilter or
            // dieuKienLoc call _GenerateSQLString.
            GridSearch.SysObj = StartUp.SysObj;
            GridSearch.tableList = StartUp.tableList;
            txtMaVatTu.IsFocus = true;
        }

        //Kiểm tra dữ liệu bắt buộc nhập trước khi load báo cáo
        public bool validateInput()
        {
            // Checks run in order and stop at the first failure, which shows a message, moves
            // focus to the field and returns false. For example, from 10-03 to 01-03 fails here
            // before the year or material code is looked at.
            if ((DateTime)txtCTTuNgay.Value > (DateTime)txtCTDenNgay.Value)
            {
                ExMessageBox.Show(150, StartUp.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                 txtCTTuNgay.Focus();
                 txtCTTuNgay.SelectAll();
                return false;
            }
            // Only the start date's year is tested, and the range is inclusive, so 1900 and 2078
            // both pass.
            if (((DateTime)txtCTTuNgay.Value).Year < 1900 || ((DateTime)txtCTTuNgay.Value).Year > 2078)
            {
                ExMessageBox.Show(155, StartUp.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtCTTuNgay.Focus();
                return false;
            }      
            // Trim makes a code of only spaces count as missing.
            if (string.IsNullOrEmpty(txtMaVatTu.Text.Trim()))
            {
                ExMessageBox.Show(160, StartUp.SysObj, "Chưa vào mã vật tư!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtMaVatTu.IsFocus = true;
                return false;
            }
            return true;
        }
        //Lọc chứng từ
        public string getCondition()
        {
            String w = " 1=1 ";
            return w;
        }
        //Lọc điều kiện trên tabDK 
        public string getFilter()
        {
            // Starting with " 1=1 " lets every clause be appended with " and ". Only the first
            // entry of arrStrFilter is used, so "ma_kho = 'K1'" gives " 1=1  and ma_kho = 'K1'".
            string w = " 1=1 ";
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    w += " and " + GridSearch.arrStrFilter[0] + "";
                }
            }
            return w;
        }

        /// <summary>
        /// Chooses the format by the type's full name. Strings get doubled single quotes, so O'Neil
        /// becomes 'O''Neil'. Dates become 'yyyyMMdd', for example '20240305'. Any other value is
        /// quoted with its default text.
        /// </summary>
        public string ConvertDataToSql(Object value, Type ValueType)
        {
            string _sql = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    _sql = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;

                case "System.DateTime":
                    _sql = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;

                default:
                    _sql = string.Format("'{0}'", value);
                    break;
            }
            return _sql;
        }

        public string dieuKienLoc()
        {
            string w = " 1=1 ";

            GridSearch._GenerateSQLString();
            // Field clauses are added only when GridSearch produced a filter array; otherwise the
            // result is just " 1=1 ".
            if (GridSearch.arrStrFilter != null)
            {
                long soCt;
                if (!string.IsNullOrEmpty(txtMaVatTu.Text.Trim())) w += " and ma_vt = " + ConvertDataToSql(txtMaVatTu.Text.Trim(), typeof(string)) + "";
                // Document numbers must parse as long, and text that does not parse adds no bound.
                // For example, "10" and "20" give " and so_ct >= 10 and so_ct <= 20".
                if (long.TryParse(txtChungTuTuSo.Text.Trim(), out soCt)) w += " and so_ct >= " + soCt + "";
                if (long.TryParse(txtChungTuDenSo.Text.Trim(), out soCt)) w += " and so_ct <= " + soCt + "";
                // Prefix match: "01" becomes ma_dvcs like '01%'.
                if (!string.IsNullOrEmpty(txtMDVCS.Text.Trim())) w += " and ma_dvcs like " + ConvertDataToSql(txtMDVCS.Text.Trim() + "%", typeof(string)) + "";
                // A value of "0" means no ma_gd restriction; any other value must match exactly.
                if ((cbLoaiPhieuNhap.Value).ToString().Trim() != "0") w += " and ma_gd = " + ConvertDataToSql((cbLoaiPhieuNhap.Value).ToString().Trim(), typeof(string)) + "";
            }
            return w;

        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    // Both strings are built before Hide, while the form's controls still hold the
                    // user's choices.
                    string dieukienloc = getFilter();
                    string chuoiloc = dieuKienLoc();

                    // vattu uses ten_vt and vattu2 uses ten_vt2, both followed by dvt. Any
                    // exception in this block goes to ErrorLog, and if it happens before Hide the
                    // dialog stays open.
                    vattu = String.Format("Vật tư: {0} - {1}, Đvt: {2}", txtMaVatTu.Text.Trim(), txtMaVatTu.RowResult["ten_vt"].ToString().Trim(), txtMaVatTu.RowResult["dvt"].ToString().Trim());
                    vattu2 = String.Format("Suppliers: {0} - {1}, Unit: {2}", txtMaVatTu.Text.Trim(), txtMaVatTu.RowResult["ten_vt2"].ToString().Trim(), txtMaVatTu.RowResult["dvt"].ToString().Trim());
                   
                    // The form is hidden, not closed: CallGridReport closes _frmLoc itself after
                    // the browse window returns. The template number from cbMau_bc is parsed with
                    // int.Parse, so non-numeric text throws into the catch.
                    Hide();
                    StartUp.CallGridReport(true, txtCTTuNgay.Value, txtCTDenNgay.Value, dieukienloc, chuoiloc, int.Parse(cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel closes the dialog without running the report, so the ShowDialog call in
            // StartUp.Run returns.
            this.Close();
        }
        
        private void txtNam_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtTuKy_GotFocus(object sender, RoutedEventArgs e)
        {
        }


        private void txtTuKy_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtDenKy_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtDenKy_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtNam_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        private void txtTinhChiPhi_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Only top-row digit keys count. 0 to 6 select indexes 0 to 6, 9 selects index 7, and any
        /// other key leaves the selection as it is.
        /// </summary>
        private void cbLoaiPhieuNhap_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.D0))
                cbLoaiPhieuNhap.SelectedIndex = 0;
            if (e.Key.Equals(Key.D1))
                cbLoaiPhieuNhap.SelectedIndex = 1;
            if (e.Key.Equals(Key.D2))
                cbLoaiPhieuNhap.SelectedIndex = 2;
            if (e.Key.Equals(Key.D3))
                cbLoaiPhieuNhap.SelectedIndex = 3;
            if (e.Key.Equals(Key.D4))
                cbLoaiPhieuNhap.SelectedIndex = 4;
            if (e.Key.Equals(Key.D5))
                cbLoaiPhieuNhap.SelectedIndex = 5;
            if (e.Key.Equals(Key.D6))
                cbLoaiPhieuNhap.SelectedIndex = 6;
            if (e.Key.Equals(Key.D9))
                cbLoaiPhieuNhap.SelectedIndex = 7;
        }

        private void txtMaVatTu_LostFocus(object sender, RoutedEventArgs e)
        {
            // If text is present but no lookup row exists, the label keeps its previous text.
            if (!string.IsNullOrEmpty(txtMaVatTu.Text))
            {
                if (txtMaVatTu.RowResult != null)
                    lblTenVT.Text = StartUp.M_LAN.Equals("V") ? txtMaVatTu.RowResult["ten_vt"].ToString() : txtMaVatTu.RowResult["ten_vt2"].ToString();
            }
            else
            {
                lblTenVT.Text = string.Empty;
            }
        }
    }
}

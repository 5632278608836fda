/*
 * Runs the filter dialog for a stock report as of a chosen date. The form collects a unit code, a
 * date, a warehouse code, an item code, a report template and extra grid-search conditions. On OK,
 * validateInput checks the fields in a fixed order. It then fills StartUp.dtInfo with one header
 * row, hides itself and passes the date, the GetFilter WHERE text and the template number to
 * StartUp.CallGridINSD4. That call shows the result grid and closes this form when the grid
 * closes. GetFilter and the date value are read again by StartUp when the grid is refreshed, so
 * they must still work while the form is hidden.
 */
using System;
using System.Windows;
using System.Windows.Input;


using LorlaNor;
using SmReport;
using JalroTra;
using SmErrorLib;
using Infragistics.Windows.Editors;
using System.Data;


namespace INSD4
{
    /// <summary>
    /// Interaction logic for FrmINSD4.xaml
    /// </summary>
    public partial class FrmINSD4 : SmReport.FormFilter
    {
        #region Khoi tao

        public FrmINSD4()
        {
            InitializeComponent();
            // Must run before any lookup control uses the system object, because BindingSysObj
            // supplies the connection for lookups and for GetFilter.
            this.BindingSysObj = StartupBase.SysObj;

            SysFunc.LoadIcon(this);
        }

        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The unit code comes from the first column of the first row of DmdvcsInfo, so that
            // table must hold at least one row when the form loads.
            txtma_dvcs.Text = StartupBase.SysObj.DmdvcsInfo.Rows[0][0].ToString();

            // SearchInit fills RowResult for any preset code, and the name lines below read
            // RowResult, so the order matters.
            txtMaKho.SearchInit();
            txtMaVT.SearchInit();

            // When M_LAN is "V" the Vietnamese name column is shown. Any other value selects the
            // column ending in 2. A null RowResult leaves the label empty.
            tblTenKho.Text = txtMaKho.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            tblTenVT.Text = txtMaVT.RowResult == null ? "" : StartupBase.SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaVT.RowResult["ten_tk"].ToString() : txtMaVT.RowResult["ten_tk2"].ToString();

            GridSearch.SysObj = StartupBase.SysObj;
            // The grid search builds its conditions against the view named in StartUp.tableList.
            GridSearch.tableList = StartUp.tableList; 
        }
        #endregion
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    // If the user presses OK while an auto-complete box still has focus, its
                    // lost-focus check has not run yet. It is forced here, and the method stops
                    // without a message when the pending code is rejected.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete txt = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (txt.ParentControl != null && !txt.ParentControl.CheckLostFocus())
                            return;
                    }

                    StartUp.dsReport.Tables.Clear();
                    // A new tbInfo table is built on each confirm. CallGridINSD4 copies it into
                    // dsReport as the report header, and each value in the Rows.Add below fills a
                    // column in the order they are added here.
                    StartUp.dtInfo = new DataTable("tbInfo");
                    StartUp.dtInfo.Columns.Add("DateTime");
                    StartUp.dtInfo.Columns.Add("Ma_Kho");
                    StartUp.dtInfo.Columns.Add("Ten_Kho");
                    StartUp.dtInfo.Columns.Add("title_kho");
                    StartUp.dtInfo.Columns.Add("title_ngay");

                    // An empty warehouse code gives the all-warehouses caption. A code such as
                    // "k1" with the name "Kho A" gives "KHO: K1 - KHO A".
                    string txttitle = "KHO: TẤT CẢ CÁC KHO";
                    if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                        txttitle = "KHO: " + txtMaKho.Text.Trim().ToUpper() + " - " + tblTenKho.Text.ToString().ToUpper();
                    
                    StartUp.dtInfo.Rows.Add(new object[] { txtNgay.Text, txtMaKho.Text.ToString(), tblTenKho.Text.ToString(), txttitle, "TÍNH ĐẾN NGÀY: " + txtNgay.Text });

                    // The form is hidden rather than closed, because the refresh handler in
                    // StartUp still reads txtNgay and GetFilter from it. CallGridINSD4 closes it
                    // after the grid dialog ends.
                    this.Hide();

                    // The template combo value must parse as an int. StartUp.fieldShow maps 0 and
                    // 1 to column lists, and any other number yields an empty list.
                    StartUp.CallGridINSD4(true, txtNgay.Value, GetFilter(), int.Parse(cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception exc)
            {
                ErrorLog.CatchMessage(exc);
            }
        }
      
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaKho.RowResult == null)
            {
                tblTenKho.Text = "";
                return;
            }
            // Uses StartupBase.M_LAN, while the Loaded handler reads the M_LAN option directly.
            tblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaVT.RowResult == null)
            {
                tblTenVT.Text = "";
                return;
            }
            tblTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
        }

        /// <summary>
        /// Checks run in order: date missing, date invalid, warehouse code, item code. The first
        /// failure shows its message with its numeric id, moves focus to that field and returns
        /// false. Later fields are not checked.
        /// </summary>
        public bool validateInput()
        {
            if (txtNgay.Value == null || string.IsNullOrEmpty(txtNgay.Value.ToString()))
            {
                ExMessageBox.Show(1920, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus();
                return false;
            }
            if (!txtNgay.IsValueValid)
            {
                ExMessageBox.Show(1925, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus();
                return false;
            }
            if (!txtMaKho.CheckLostFocus())
            {
                ExMessageBox.Show(1935, StartupBase.SysObj, "Mã kho không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKho.IsFocus = true;
                return false;
            }
            if (!txtMaVT.CheckLostFocus())
            {
                ExMessageBox.Show(1940, StartupBase.SysObj, "Mã vật tư không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaVT.IsFocus = true;
                return false;
            }
            return true;
        }

        public string GetFilter()
        {
            this.BindingSysObj.GetDatabaseFieldLength("so_ct");
            string iListFilter = " 1=1";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim().ToString()))
            {
                iListFilter += " and ma_kho in (SELECT ma_kho from dmkho WHERE ma_dvcs LIKE '"+ txtma_dvcs.Text.ToString().Replace("'", "''")+ "%')";
            }
            if (!string.IsNullOrEmpty(txtMaKho.Text.ToString())) 
            {
                iListFilter += " and ma_kho like '" + txtMaKho.Text.ToString().Replace("'", "''") + "%'";
            }

            if (!string.IsNullOrEmpty(txtMaVT.Text.ToString()))
            {
                iListFilter += " and ma_vt like '" + txtMaVT.Text.ToString().Replace("'", "''") + "%'";
            }

            // _GenerateSQLString must run before arrStrFilter is read. Only its first entry is
            // appended, and only when it is non-empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null && !string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
            {
                iListFilter += " and " + GridSearch.arrStrFilter[0];
            }

            return iListFilter;
        }
      
        /// <summary>
        /// Quotes a value as a SQL literal based on its runtime type name. A string "O'Neil"
        /// becomes 'O''Neil', a DateTime becomes its yyyyMMdd digits in quotes, and any other
        /// value, such as 5, becomes '5' through its ToString.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string sql = "";
            switch (ValueType.ToString())
            {

                case "System.String":
                    sql = string.Format("'{0}'", ((string)value).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    sql = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    sql = string.Format("'{0}'", value);
                    break;
            }
            return sql;
        }
   

    }
}

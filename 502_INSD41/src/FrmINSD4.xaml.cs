/*
 * Filter dialog for the report. It collects the unit, warehouse, item, period, year, the dau_cuoi
 * value and the report template, and checks the warehouse and item codes. It builds an SQL WHERE
 * fragment and passes everything to StartUp.CallGridINSD4. The form hides itself rather than
 * closing, because StartUp shows it again from the browse grid. In that case isFirstLoad is false,
 * so a later OK refreshes the existing grid instead of creating a new one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Data;
using JalroTra;
using SmErrorLib;
using SmReport;
using LorlaNor;
namespace  INSD41 
{
    public partial class FrmINSD4 : SmReport.FormFilter
    {
        /// <summary>
        /// StartUp.oBrowse_CTRL_L sets this to false, and CallGridINSD4 uses it to choose between
        /// building the browse window and refreshing it.
        /// </summary>
        public Boolean isFirstLoad = true;
        public FrmINSD4()
        {
            InitializeComponent();   
            // Year and period both default from the system date M_NGAY_CT1, converted through
            // NgayTC.
            TxtYear.Text = NgayTC.GetYearOfDate((DateTime)M_NGAY_CT1).ToString();
            txtMonth.Text = NgayTC.GetPeriodOfDate((DateTime)M_NGAY_CT1).ToString();
            txtdau_cuoi.Focus();
            
        }

        #region Event

        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // The unit code comes from the first column of the first row of DmdvcsInfo, so that
            // table must have at least one row.
            txtma_dvcs.Text = SysObj.DmdvcsInfo.Rows[0][0].ToString();
            txtMaKho.SearchInit();
            txtMaVT.SearchInit();
            // When M_LAN is "V" the label reads the plain name column, otherwise the "2" column;
            // it is blank when the lookup found no row.
            tblTenKho.Text = txtMaKho.RowResult == null ? "" : SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            tblTenVT.Text = txtMaVT.RowResult == null ? "" : SysObj.GetOption("M_LAN").ToString() == "V" ? txtMaVT.RowResult["ten_tk"].ToString() : txtMaVT.RowResult["ten_tk2"].ToString();
            // GridSearch needs the system object and StartUp.tableList so that GetFilter can
            // append its generated condition.
            this.GridSearch.SysObj = SysObj;
            this.GridSearch.tableList = StartUp.tableList;
        }
        #endregion
        #region functions

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {

                if (validateInput())
                {
                    // A pending lookup in a focused autocomplete box is checked first; if it
                    // fails, OK returns without a message and the form stays open.
                    if (System.Windows.Input.Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {
                        TextBoxAutoComplete temp = System.Windows.Input.Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (temp.ParentControl != null)
                        {
                            if (!temp.ParentControl.CheckLostFocus())
                            {
                                return;
                            }
                            
                        }

                    }

                    // The header table is rebuilt on every OK, and CallGridINSD4 copies it into
                    // dsReport next to the detail rows.
                    StartUp.dsReport.Tables.Clear();
                    StartUp.dtInfo = new DataTable("tbInfo");
                    StartUp.dtInfo.Columns.Add("DateTime");
                    StartUp.dtInfo.Columns.Add("Ma_Kho");
                    StartUp.dtInfo.Columns.Add("Ten_Kho");
                    StartUp.dtInfo.Columns.Add("title_kho");
                    StartUp.dtInfo.Columns.Add("title_ngay");
                    String title_kho = "KHO: TẤT CẢ CÁC KHO";
                    if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
                        title_kho ="KHO: "+ txtMaKho.Text.Trim().ToUpper() + " - " + tblTenKho.Text.ToString().ToUpper();

                    Report.Properties["M_NAM"] = TxtYear.Value;
                    Report.Properties["M_KY"] = txtMonth.Value;
                    
                    // The form is hidden, not closed, because on first load CallGridINSD4 shows
                    // the browse window modally and closes this form afterwards.
                    this.Hide();
                    // The template combo value is parsed to an int; fieldShow has layouts only for
                    // 0 and 1.
                    StartUp.CallGridINSD4(isFirstLoad, txtdau_cuoi.Value, GetFilter(), int.Parse(cbMau_bc.Value.ToString()),(int)txtMonth.Value,(int)TxtYear.Value);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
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
            }

            else
                tblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
        }
        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaVT.RowResult == null)
            {
                tblTenVT.Text = "";
            }

            else
                tblTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
        }
        /// <summary>
        /// The warehouse is checked before the item. Checking stops at the first failure, which
        /// shows its message, moves focus to that box and returns false.
        /// </summary>
        public bool validateInput()
        {
            if (!txtMaKho.CheckLostFocus())
            {
                ExMessageBox.Show(1935, SysObj, "Mã kho không hợp lệ!");
                txtMaKho.IsFocus = true;
                return false;
            }
            else if (!txtMaVT.CheckLostFocus())
            {
                ExMessageBox.Show(1940, SysObj, "Mã vật tư không hợp lệ!");
                txtMaVT.IsFocus = true;
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Starts from " 1=1" so that each condition can be appended with " and ". Single quotes in
        /// typed values are doubled, so warehouse K'1 gives " 1=1 and ma_kho like 'K''1'". LIKE
        /// lets typed wildcards act as patterns. The unit is matched through a subquery on dmkho.
        /// Only the first entry of GridSearch.arrStrFilter is used.
        /// </summary>
        public string GetFilter()
        {
            int DB_ngay_ct_len = base.BindingSysObj.GetDatabaseFieldLength("so_ct");
            string WhereCondition = " 1=1";
            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim().ToString()))
            {
                WhereCondition = WhereCondition + " and ma_kho in (SELECT ma_kho from dmkho WHERE ma_dvcs LIKE '" + txtma_dvcs.Text.ToString().Replace("'", "''") + "')";
            }
            if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()))
            {
                WhereCondition = WhereCondition + " and ma_kho like '" + txtMaKho.Text.ToString().Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()))
            {
                WhereCondition = WhereCondition + " and ma_vt like '" + txtMaVT.Text.ToString().Replace("'", "''") + "'";
            }
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    WhereCondition = WhereCondition + " and " + GridSearch.arrStrFilter[0];
                }
            }
            return WhereCondition;
        }
        /// <summary>
        /// Every value is wrapped in single quotes. Strings have their quotes doubled, and a null
        /// string throws at Replace. A DateTime becomes eight digits in year-month-day order, and
        /// any other type uses its default ToString.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string s = "";
            switch (ValueType.ToString())
            {

                case "System.String":
                    s = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    s = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    s = string.Format("'{0}'", value);
                    break;
            }
            return s;
        }

        /// <summary>
        /// Selecting the whole text on focus means typing replaces the old value; the sender must
        /// be a XamMaskedEditor.
        /// </summary>
        private void txt_GotFocus(object sender, RoutedEventArgs e)
        {
            Infragistics.Windows.Editors.XamMaskedEditor txt = sender as Infragistics.Windows.Editors.XamMaskedEditor;
            txt.SelectAll();
        }

        private void txtPS_LostFocus(object sender, RoutedEventArgs e)
        {
             // An empty dau_cuoi box falls back to "2" when focus leaves it.
             if (string.IsNullOrEmpty(txtdau_cuoi.Text)) txtdau_cuoi.Value = "2";
        }

        #endregion

     
    }
}

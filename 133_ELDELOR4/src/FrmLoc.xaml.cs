/*
 * Collects report filter criteria in a dialog and hands them to StartUp.CallGridVouchers. The
 * criteria are a date range, a required customer code, a unit, a voucher number range, a
 * warehouse, an item, a transaction type and any grid-search conditions. On load, and when focus
 * leaves each lookup box, the name labels are filled in the language given by StartupBase.M_LAN:
 * "V" picks the plain name column and any other value picks the "2" column. On OK, ValidateData
 * runs first, then a one-row tbInfo table is rebuilt in StartUp.DataSourceReport, GetFilter builds
 * the condition, the form hides and the grid opens. StartUp calls GetFilter again on refresh, so
 * it reads the controls' current values each time.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Data;
using JalroTra;
using SmReport;

namespace ELDELOR4
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>

    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Both customer names are cached whatever the display language, so both can go into tbInfo
        /// on OK. They are reset to empty when the customer lookup resolves no row or the box is
        /// left blank.
        /// </summary>
        string ten_kh = "", ten_kh2 = "";

        #region Contructor

        public FrmLoc()
        {
            InitializeComponent();
            LorlaNor.SysFunc.LoadIcon(this);
            // BindingSysObj is what GetFilter later uses to read the database length of so_ct.
            BindingSysObj = StartupBase.SysObj;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaKhach.IsFocus = true;
            // The warehouse lookup only offers rows whose ma_dvcs matches the current unit code
            // from SysObj.
            txtMaKho.Filter = "ma_dvcs LIKE '" + StartupBase.SysObj.M_ma_dvcs + "'";
            GridSearch.SysObj = StartupBase.SysObj;
            // Pointing the grid search at v_CT70 makes the condition it generates in GetFilter
            // refer to that source.
            GridSearch.tableList = "v_CT70";



            // A customer code already present when the form loads is resolved through SearchInit
            // so its name label and cached names are filled before the user edits anything.
            if (!string.IsNullOrEmpty(txtMaKhach.Text))
            {
                txtMaKhach.SearchInit();
                // When no row matches, the names are cleared and the method returns here, so the
                // item and warehouse labels below are left unfilled in that case.
                if (txtMaKhach.RowResult == null) { ten_kh=ten_kh2 = ""; return; }
                    
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        lblTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                        ten_kh = txtMaKhach.RowResult["ten_kh"].ToString();
                        ten_kh2 = txtMaKhach.RowResult["ten_kh2"].ToString();
                    }
                    else
                    {
                        lblTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
                        ten_kh = txtMaKhach.RowResult["ten_kh"].ToString();
                        ten_kh2 = txtMaKhach.RowResult["ten_kh2"].ToString();
                    }
                
            }
            // The item name is only shown when the preset code resolves to a row; an unmatched
            // code leaves the label as it is.
            if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()))
            {
                txtMaVT.SearchInit();
                if (txtMaVT.RowResult != null)
                {
                    if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    {
                        lblTenVT.Text = txtMaVT.RowResult["ten_vt"].ToString();
                    }
                    else
                    {
                        lblTenVT.Text = txtMaVT.RowResult["ten_vt2"].ToString();
                    }
                }
            }
            // The warehouse label is filled only when a row is already resolved, and SearchInit is
            // called after that check.
            if (txtMaKho.RowResult != null)
            {
                txtMaKho.SearchInit();
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                {
                    lblTenKho.Text = txtMaKho.RowResult["ten_kho"].ToString();
                }
                else
                {
                    lblTenKho.Text = txtMaKho.RowResult["ten_kho2"].ToString();
                }

            }
        }
        #endregion

        #region Functions-IsEnterToPassObject
        /// <summary>
        /// Pressing Enter in a XamComboEditor counts as passing to the next control; every other
        /// sender follows the base rule.
        /// </summary>
        protected override bool IsEnterToPassObject(object sender)
        {
            if (sender is Infragistics.Windows.Editors.XamComboEditor) return true;
            return base.IsEnterToPassObject(sender);
        }
        #endregion

        #region Custom_Functions..

        public string GetFilter()
        {
            // Voucher numbers are left-padded with spaces to this field length so both sides of
            // the comparison have the same width; with a length of 12, "15" becomes ten spaces
            // followed by "15".
            var singleChar = BindingSysObj.GetDatabaseFieldLength("so_ct");
            // StartUp.M_MA_CT is inserted as-is inside IN (...), so it must already be a list of
            // quoted codes. nxt = 2 and a non-empty ma_kh are fixed conditions.
            var conditionFilter = " AND ma_ct IN (" + StartUp.M_MA_CT + ")";
            conditionFilter += " AND nxt = 2 AND ma_kh = '" + txtMaKhach.Text.Trim().Replace("'", "''") + "'" ;
            conditionFilter += " AND LEN(ISNULL(ma_kh,'')) <> 0 ";
            if (!string.IsNullOrEmpty(txtMaDonVi.Text))
            {
                // Unit, warehouse, item and type are prefix matches through a trailing %; a unit
                // of "A" also matches "A01".
                conditionFilter += " AND ma_dvcs LIKE '" + txtMaDonVi.Text.Trim().Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtStartNumberVouchers.Text))
            {
                conditionFilter += " AND so_ct >= '" + txtStartNumberVouchers.Text.Trim().PadLeft(singleChar, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtEndNumberVouchers.Text))
            {
                conditionFilter += " AND so_ct <= '" + txtEndNumberVouchers.Text.Trim().PadLeft(singleChar, ' ').Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                conditionFilter += " and ma_kho LIKE '" + txtMaKho.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaVT.Text))
            {
                conditionFilter += " and ma_vt LIKE '" + txtMaVT.Text.Replace("'", "''") + "%'";
            }
            if (!string.IsNullOrEmpty(txtLoaiHDon.Text))
            {
                conditionFilter += " AND ma_gd LIKE '" + txtLoaiHDon.Text.Trim().Replace("'", "''") + "%'";
            }

            // _GenerateSQLString must run before arrStrFilter is read. Only its first element is
            // appended, and only when it is not empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    conditionFilter += " AND " + GridSearch.arrStrFilter[0];
                }
            }
            return conditionFilter;
        }

        #endregion

        #region ValidateData

        /// <summary>
        /// Nothing happens unless validation passes. Clearing every table of the shared
        /// DataSourceReport also drops any tbDetail from an earlier run before tbInfo is added
        /// again.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!ValidateData()) return;

                StartUp.DataSourceReport.Tables.Clear();
                var newTableReport = new DataTable("tbInfo");
                newTableReport.Columns.Add("StartDateTime");
                newTableReport.Columns.Add("EndDateTime");
                newTableReport.Columns.Add("Ma_nt0");
                newTableReport.Columns.Add("ma_kh");
                newTableReport.Columns.Add("ten_kh");
                newTableReport.Columns.Add("ten_kh2");
                // Dates go in as the text shown in the editors, together with the base currency
                // option, the customer code and both cached names.
                newTableReport.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text, StartupBase.SysObj.GetOption("M_MA_NT0").ToString(), txtMaKhach.Text, ten_kh,ten_kh2);
                StartUp.DataSourceReport.Tables.Add(newTableReport);

                // The filter is built before Hide, while the controls still hold the values the
                // user confirmed.
                var condition = GetFilter();
                Hide();
                var kindReport = true;
                // A report-type value of "1" yields false and any other value yields true;
                // CallGridVouchers turns true into style 1 and false into style 2.
                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    kindReport = false;

                StartUp.CallGridVouchers(true, TxtStartDateTime.Value, TxtEndDateTime.Value, txtMaKhach.Text.Trim(), condition ,kindReport);

            }
            catch (Exception ex)
            {
                // Any exception from validation, the query or the grid is logged here and not
                // rethrown.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        /// <summary>
        /// Shared by three lookup boxes and dispatched on the control's Name. Each branch shows the
        /// name only when the box has text and a resolved row, and otherwise clears the label. The
        /// customer branch also clears the cached names, so tbInfo never carries a name for a code
        /// that was removed.
        /// </summary>
        private void AutoCompleteTextBox_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var obj = sender as AutoCompleteTextBox;
            switch (obj.Name)
            {

                case "txtMaVT":
                    if (!string.IsNullOrEmpty(txtMaVT.Text.Trim()) && txtMaVT.RowResult != null)
                    {
                        if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        {
                            lblTenVT.Text = txtMaVT.RowResult["ten_vt"].ToString();
                        }
                        else
                        {
                            lblTenVT.Text = txtMaVT.RowResult["ten_vt2"].ToString();
                        }
                    }
                    else lblTenVT.Text = "";
                    break;
                case "txtMaKho":
                    if (!string.IsNullOrEmpty(txtMaKho.Text.Trim()) && txtMaKho.RowResult != null)
                    {
                        if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        {
                            lblTenKho.Text = txtMaKho.RowResult["ten_kho"].ToString();
                        }
                        else
                        {
                            lblTenKho.Text = txtMaKho.RowResult["ten_kho2"].ToString();
                        }
                    }
                    else lblTenKho.Text = "";
                    break;
                case "txtMaKhach":
                    if (!string.IsNullOrEmpty(txtMaKhach.Text.Trim()) && txtMaKhach.RowResult != null)
                    {
                        if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        {
                            lblTenKhach.Text = txtMaKhach.RowResult["ten_kh"].ToString();
                            ten_kh = txtMaKhach.RowResult["ten_kh"].ToString();
                            ten_kh2 = txtMaKhach.RowResult["ten_kh2"].ToString();
                        }
                        else
                        {
                            lblTenKhach.Text = txtMaKhach.RowResult["ten_kh2"].ToString();
                            ten_kh = txtMaKhach.RowResult["ten_kh"].ToString();
                            ten_kh2 = txtMaKhach.RowResult["ten_kh2"].ToString();
                        }
                    }
                    else
                    {
                        lblTenKhach.Text = "";
                        ten_kh = "";
                        ten_kh2 = "";
                    }
                    break;
            }
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message and moves focus
        /// to the offending control. Both dates must be valid and set, and the customer code must
        /// not be blank.
        /// </summary>
        private bool ValidateData()
        {
            if (!TxtStartDateTime.IsValueValid)
            {
                ExMessageBox.Show(310, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus(); return false;
            }
            if (!TxtEndDateTime.IsValueValid)
            {
                ExMessageBox.Show(315, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus(); return false;
            }
            if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(320, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtStartDateTime.Focus(); return false;

            }
            if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
            {
                ExMessageBox.Show(325, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus(); return false;
            }
            // The DateTime casts rely on the null and DBNull checks above. Equal start and end
            // dates pass, and a reversed range sends focus to the end date.
            if (((DateTime)TxtStartDateTime.Value) > ((DateTime)TxtEndDateTime.Value))
            {
                ExMessageBox.Show(335, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                TxtEndDateTime.Focus(); return false;
            }

            if (string.IsNullOrEmpty(txtMaKhach.Text.Trim()))
            {
                ExMessageBox.Show(340, StartupBase.SysObj, "Chưa vào mã khách hàng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKhach.IsFocus = true;
                return false;
            }
            return true;
        }
    }
}

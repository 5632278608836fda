/*
 * Filter dialog that collects a warehouse, a material, a ma_vv code, a unit prefix and a date
 * range, then hands them to StartUp to build a report. ConfirmGridView_OnOk checks the inputs in a
 * fixed order and stops at the first failure. It then replaces a one-row tbInfo header table in
 * the shared StartUp.DataSourceReport and hides the form. Last, it passes a SQL WHERE string from
 * GetFilter to StartUp.CallGridVouchers. The lost-focus handlers keep the name labels in step with
 * the looked-up codes, and a flag keeps the opening-book date in step with the start date.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorlaNor;
using SmErrorLib;
using SmReport;
using JalroTra;
using System.Data;
using System.Data.SqlClient;

namespace ZCINSO1
{
    public partial class FrmLoc : SmReport.FormFilter
    {
        #region Constructs
        /// <summary>
        /// When false, ConfirmGridView_OnOk first removes the existing tbInfo table, because a
        /// DataSet rejects a second table with the same name. The value is also passed on to
        /// StartUp.CallGridVouchers.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            this.InitializeComponent();
            SysFunc.LoadIcon(this);
            this.BindingSysObj = StartupBase.SysObj;
        }

        #endregion

        #region Báo cáo
        /// <summary>
        /// Load form
        /// </summary>
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            // The opening-book date starts equal to the start date and is later copied again only
            // after the start date is edited.
            TxtNgayMS.dValue = TxtStartDateTime.dValue;
            if (!string.IsNullOrEmpty(txtKho.Text.Trim()))
            {
                // RowResult is read only after SearchInit; when it stays null the label keeps its
                // current text. M_LAN equal to "V" picks ten_kho, and any other value picks
                // ten_kho2.
                txtKho.SearchInit();
                if (txtKho.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        lblTenKho.Text = txtKho.RowResult["ten_kho"].ToString();
                    }
                    else
                    {
                        lblTenKho.Text = txtKho.RowResult["ten_kho2"].ToString();
                    }
                }
            }
            if (!string.IsNullOrEmpty(txtVatTu.Text.Trim()))
            {
                txtVatTu.SearchInit();
                if (txtVatTu.RowResult != null)
                {
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        lblTenVT.Text = txtVatTu.RowResult["ten_vt"].ToString();
                    }
                    else
                    {
                        lblTenVT.Text = txtVatTu.RowResult["ten_vt2"].ToString();
                    }
                }
            }
            // GetFilter later calls GridSearch._GenerateSQLString, so the grid needs the system
            // object and its table list set here first.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = "v_INSO1";
            TxtStartDateTime.Focus();
            
        }

        /// <summary>
        /// Thiết lập giá trị truyền vào bảng tạo báo cáo
        /// </summary>
        public string GetFilter()
        {
            // Starting from "1=1" lets each condition be appended with AND whether or not others
            // exist. Single quotes are doubled, so warehouse K'1 gives "1=1  AND ma_kho LIKE
            // 'K''1'".
            string strFilter = "1=1";
            if (!string.IsNullOrEmpty(txtKho.Text))
            {
                // The text goes into LIKE unchanged, so any wildcard the user types takes effect,
                // and plain text matches exactly.
                strFilter += "  AND ma_kho LIKE '" + txtKho.Text.Trim().Replace("'", "''") + "'";
            }
            
            if (!string.IsNullOrEmpty(txtMavv.Text.Trim()))
            {
                strFilter += " and ma_vv like '" + txtMavv.Text.Trim().Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtVatTu.Text))
            {
                strFilter += "  AND ma_vt LIKE '" + txtVatTu.Text.Trim().Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // A trailing % makes this a prefix match. Unit "01" keeps warehouses whose dmkho
                // row has ma_dvcs starting with 01.
                strFilter += " and ma_kho IN ( SELECT ma_kho FROM dmkho where ma_dvcs like  '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%')";
            }
            // This fills arrStrFilter, and only its first element is used, appended with AND when
            // it is non-empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    strFilter += " and " + GridSearch.arrStrFilter[0];
                }
            }

            return strFilter;
        }
        /// <summary>
        /// Sự kiện khi nhấn nút Chấp nhận
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                // A material is required, and CheckLostFocus must also accept it. Later steps read
                // dvt, tk_vt and ten_vt2 from txtVatTu.RowResult.
                if (string.IsNullOrEmpty(txtVatTu.Text.Trim()) || !txtVatTu.CheckLostFocus())
                {
                    ExMessageBox.Show(1975, StartupBase.SysObj, "Chưa vào vật tư!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtVatTu.IsFocus = true;
                    return;
                }
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1980, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(1985, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }

                // IsValueValid can pass while no date is entered, so null and DBNull are rejected
                // separately before the casts below.
                if (TxtStartDateTime.Value == DBNull.Value || TxtStartDateTime.Value == null)
                {
                    ExMessageBox.Show(1990, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (TxtEndDateTime.Value == DBNull.Value || TxtEndDateTime.Value == null)
                {
                    ExMessageBox.Show(1995, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
                // Equal start and end dates are accepted, and only a start later than the end is
                // refused.
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2005, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    return;
                }
               
                if (!TxtNgayLapThe.IsValueValid)
                {
                    ExMessageBox.Show(2010, StartupBase.SysObj, "Ngày lập thẻ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtNgayLapThe.Focus();
                    return;
                }
                if (!TxtNgayMS.IsValueValid)
                {
                    ExMessageBox.Show(2015, StartupBase.SysObj, "Ngày mở sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtNgayMS.Focus();
                    return;
                }
                // This runs before the new table is built, so DataSourceReport holds at most one
                // tbInfo at a time.
                if (!isFirstLoad)
                {
                    StartUp.DataSourceReport.Tables.Remove("tbInfo");
                }
                // All columns are untyped, and each stores the text or object given for it in the
                // single row below.
                DataTable tbInfo = new DataTable("tbInfo");
                tbInfo.Columns.Add("StartDateTime");
                tbInfo.Columns.Add("EndDateTime");
                tbInfo.Columns.Add("ma_kho");
                tbInfo.Columns.Add("ten_kho");
                tbInfo.Columns.Add("ten_kho2");
                tbInfo.Columns.Add("ma_vt");
                tbInfo.Columns.Add("ten_vt");
                tbInfo.Columns.Add("ten_vt2");
                tbInfo.Columns.Add("ma_vv");
                tbInfo.Columns.Add("ten_vv");
                tbInfo.Columns.Add("ten_vv2");
               
                tbInfo.Columns.Add("ngay_lap_the");
                tbInfo.Columns.Add("to_so");
                tbInfo.Columns.Add("ngay_ms");
                tbInfo.Columns.Add("dvt");
                tbInfo.Columns.Add("tk_vt");


                // Values are positional and must stay in the same order as the Columns.Add calls
                // above. ten_kho2 and ten_vv2 become "" when their code is empty or their lookup
                // found no row.
                tbInfo.Rows.Add(
                    TxtStartDateTime.Text,
                    TxtEndDateTime.Text,
                    txtKho.Text.Trim(),     //3.ma_kho
                    lblTenKho.Text.Trim(),  //ten_kho
                    string.IsNullOrEmpty(txtKho.Text.Trim()) || txtKho.RowResult == null ? "" : (object)txtKho.RowResult["ten_kho2"].ToString().Trim(),//5.ten_kho2
                    txtVatTu.Text.Trim(),   //6.ma_vt
                    lblTenVT.Text.Trim(),   //ten_vt
                    txtVatTu.RowResult["ten_vt2"].ToString().Trim(),  //8.ten_vt2
                    txtMavv.Text.Trim(),    //9.ma_vv
                    lblTenVV.Text.Trim(),   //ten_vv
                    string.IsNullOrEmpty(txtMavv.Text.Trim()) || txtMavv.RowResult == null ? "" : (object)txtMavv.RowResult["ten_vv2"].ToString().Trim(),  //11.ten_vv2
                    TxtNgayLapThe.Text,
                    TxtToSo.Text,
                    TxtNgayMS.Text,
                    txtVatTu.RowResult["dvt"].ToString().Trim(),
                    txtVatTu.RowResult["tk_vt"].ToString().Trim()
                );
                // StartUp reads this header table from the shared DataSourceReport when it builds
                // the report.
                StartUp.DataSourceReport.Tables.Add(tbInfo);
                // The form is hidden before the report call, and CallGridVouchers gets
                // isFirstLoad, the codes, the names, both dates, the filter and the template
                // number.
                this.Hide();


                string strLoc = GetFilter();
                // cbMauBaoCao2.Value must hold an integer. A non-numeric value throws here, and
                // the catch below handles it.
                StartUp.CallGridVouchers(isFirstLoad, txtKho.Text.Trim(), lblTenKho.Text.Trim(), txtVatTu.Text.Trim(), lblTenVT.Text.Trim(), (object)TxtStartDateTime.Value, (object)TxtEndDateTime.Value, strLoc, int.Parse(cbMauBaoCao2.Value.ToString()));
            }
            catch (Exception ex)
            {
                // Any failure in validation, table building or the report call ends here and is
                // passed to ErrorLog.CatchMessage, with nothing rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }

        private void txtKho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The name is cleared when the code is blank or no lookup row exists, so the label
            // never shows a stale name.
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
            else
                lblTenKho.Text = "";
        }

        private void txtVatTu_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtVatTu.Text.Trim())&&txtVatTu.RowResult!=null)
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
            else
                lblTenVT.Text = "";
        }

        /// <summary>
        /// txtngay_ct1_ValueChanged sets this flag, and the next lost-focus event reads it and
        /// clears it. TxtNgayMS is overwritten only after a real edit, so tabbing past an unchanged
        /// start date keeps a hand-entered opening date.
        /// </summary>
        private bool isvaluechanged = false;
        private void txtngay_ct1_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (isvaluechanged)
            {
                TxtNgayMS.dValue = TxtStartDateTime.dValue;
            }
            isvaluechanged = false;
        }

        private void txtngay_ct1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            isvaluechanged = true;
        }

        /// <summary>
        /// Unlike the other handlers, a non-empty code with no lookup row leaves the label text
        /// unchanged, and only an empty code clears it.
        /// </summary>
        private void txtMavv_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMavv.Text))
            {
                if (txtMavv.RowResult != null)

                    if (StartupBase.M_LAN == "V")
                        lblTenVV.Text = txtMavv.RowResult["ten_vv"].ToString();
                    else
                        lblTenVV.Text = txtMavv.RowResult["ten_vv2"].ToString();
            }
            else
            {

                lblTenVV.Text = string.Empty;
            }
        }
        #endregion
    }
}

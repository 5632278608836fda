/*
 * Holds the filter dialog for the stock-card report. On load it restores the print type and fills
 * the warehouse name label. On OK it checks the warehouse and both dates in a fixed order. It then
 * rebuilds the shared report data set with a one-row "tbInfo" table of the chosen parameters.
 * Finally it hides itself and passes the SQL filter from GetFilter, together with the dates and
 * the template choice, to StartUp.CallGridVouchers.
 */
using System;
using System.Windows;
using JalroTra;
using LorlaNor;
using System.Data.SqlClient;
using System.Data;
using SmReport;
using Infragistics.Windows.Editors;

namespace INSO1T
{
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// Loaded from the "M_LAN" system option on form load; the name lookups below read
        /// StartupBase.M_LAN instead.
        /// </summary>
        private String M_LAN;
        /// <summary>
        /// Passed unchanged to StartUp.CallGridVouchers on each OK.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
            // Binds the form to the same system object that App set up at startup.
            this.BindingSysObj = StartupBase.SysObj;
        }
        #region Load Form
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
                txtKieu_in.Text = StartUp.Kieu_in;

                // A warehouse code may already be filled in when the form opens, so it is resolved
                // here to show its name before the user edits anything.
                if (!string.IsNullOrEmpty(txtKho.Text.Trim()))
                {
                    txtKho.SearchInit();
                    if (txtKho.RowResult != null)
                    {
                        // A language code of "V" shows the "ten_kho" name; any other code shows
                        // "ten_kho2".
                        if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                        {
                            lblTenKho.Text = txtKho.RowResult["ten_kho"].ToString();
                        }
                        else
                        {
                            lblTenKho.Text = txtKho.RowResult["ten_kho2"].ToString();
                        }
                    }
                }
                GridSearch.SysObj = StartupBase.SysObj;
                // Points the extra search grid at the "v_INSO1T" source, whose conditions
                // GetFilter appends.
                GridSearch.tableList = "v_INSO1T";

                TxtStartDateTime.Focus();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region Function

        /// <summary>
        /// Builds a WHERE-clause fragment. It starts from "1=1" so every condition can be added
        /// with AND. For example, warehouse "K01" and unit "DV" give "1=1  AND ma_kho LIKE 'K01%'
        /// and ma_kho IN (SELECT ma_kho FROM dmkho where ma_dvcs like 'DV%')". Single quotes in the
        /// input are doubled, and with no input the result is just "1=1".
        /// </summary>
        public string GetFilter()
        {
            string str = "1=1";
            if (!string.IsNullOrEmpty(txtKho.Text))
            {
                str = str + "  AND ma_kho LIKE '" + txtKho.Text.Replace("'", "''") + "%'";
            }
            if (!String.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // The unit filter is applied through the warehouse list: only warehouses whose
                // ma_dvcs starts with the entered text are kept.
                str = str + " and ma_kho IN ( SELECT ma_kho FROM dmkho where ma_dvcs like  '" + txtMaDVCS.Text.Replace("'", "''") + "%')";
            }
            // This call has to run first, because it fills arrStrFilter. Only its first element is
            // used, and it is skipped when null or empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!String.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    str = str + " and " + GridSearch.arrStrFilter[0];
                }
            }
            return str;
        }
        #endregion

        #region Event's

        /// <summary>
        /// Each check shows its message, moves focus to the field at fault and returns without
        /// changing the report data. The checks are: warehouse present, both dates valid, both
        /// dates non-null, and start not after end.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtKho.Text.Trim()))
                {
                    ExMessageBox.Show(2020, StartupBase.SysObj, "Chưa nhập mã kho!", "", MessageBoxButton.OK, icon: MessageBoxImage.Information);
                    txtKho.IsFocus = true;
                    return;
                }
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2025, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, icon: MessageBoxImage.Information);
                    TxtStartDateTime.Focus();
                    return;
                }
                if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(2030, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, icon: MessageBoxImage.Information);
                    TxtEndDateTime.Focus();
                    return;
                }
                if ((TxtStartDateTime.Value == DBNull.Value) || (TxtStartDateTime.Value == null))
                {
                    ExMessageBox.Show(2035, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, icon: MessageBoxImage.Information);
                    TxtStartDateTime.Focus();
                    return;
                }
                if ((TxtEndDateTime.Value == DBNull.Value) || (TxtEndDateTime.Value == null))
                {
                    ExMessageBox.Show(2040, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, icon: MessageBoxImage.Information);
                    TxtEndDateTime.Focus();
                    return;
                }
                // Only a start date later than the end date is rejected; equal dates pass and give
                // a one-day range.
                if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(2050, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, icon: MessageBoxImage.Information);
                    TxtEndDateTime.Focus();
                    return;
                }
                // Clears every table in the shared report data set, then adds "tbInfo" as its only
                // table with exactly one row. Every column is added without a type, so the row
                // holds the text of the controls rather than typed dates.
                StartUp.DataSourceReport.Tables.Clear();
                DataTable dt = new DataTable("tbInfo");
                dt.Columns.Add("StartDateTime");
                dt.Columns.Add("EndDateTime");
                dt.Columns.Add("ma_kho");
                dt.Columns.Add("ten_kho");
                dt.Columns.Add("ten_kho2");
                dt.Columns.Add("ma_vt");
                dt.Columns.Add("ten_vt");
                dt.Columns.Add("ten_vt2");
                dt.Columns.Add("ngay_lap_the");
                dt.Columns.Add("to_so");
                dt.Columns.Add("ngay_ms");
                dt.Columns.Add("dvt");
                dt.Columns.Add("tk_vt");
                dt.Rows.Add(TxtStartDateTime.Text
                            , TxtEndDateTime.Text
                            , txtKho.Text.Trim()
                            , lblTenKho.Text.Trim()
                            , ((string.IsNullOrEmpty(txtKho.Text.Trim()) || txtKho.RowResult == null) ? "" : txtKho.RowResult["ten_kho2"].ToString().Trim())
                            , ""
                            , ""
                            , ""
                            , TxtNgayLapThe.Text
                            , TxtToSo.Text
                            , TxtNgayMS.Text
                            , ""
                            , ""
                            );
                StartUp.DataSourceReport.Tables.Add(dt);


                // A template combo value of "1" passes false; any other value passes true.
                bool lbIsChecked = true;

                if (cbMauBaoCao2.Value.ToString().Equals("1"))
                    lbIsChecked = false;

                // The dialog is hidden rather than closed, so it stays available.
                this.Hide();

                // Stores the print type back on StartUp, where FrmPrintSocthda reads it as the
                // sub-report group and to choose its print mode.
                StartUp.Kieu_in = txtKieu_in.Text.Trim();
                string lsstr = GetFilter();
                StartUp.CallGridVouchers(isFirstLoad, txtKho.Text, lblTenKho.Text, TxtStartDateTime.Value, TxtEndDateTime.Value, lsstr, lbIsChecked);
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Keeps the name label in step with the code when focus leaves the field. The label is
        /// cleared when the code is blank or no lookup row exists.
        /// </summary>
        private void txtKho_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtKho.Text.Trim()) && (txtKho.RowResult != null))
            {
                if (StartupBase.M_LAN.Trim().ToUpper().Equals("V"))
                    lblTenKho.Text = txtKho.RowResult["ten_kho"].ToString();
                else
                    lblTenKho.Text = txtKho.RowResult["ten_kho2"].ToString();
            }
            else
                lblTenKho.Text = "";
        }
        #endregion
    }
}

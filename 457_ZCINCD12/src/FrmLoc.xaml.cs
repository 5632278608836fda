/*
 * Collects report filter input, checks the date range, records the choices in a one-row "tbInfo"
 * table inside StartUp.DataSourceReport, and builds two SQL filter strings before handing off to
 * StartUp.QueryData. Lookup boxes fill their name fields from RowResult, and StartupBase.M_LAN
 * picks the column: "V" reads the first name column, and any other value reads the "2" column.
 * GridSearch must have SysObj and tableList set in Form_Loaded before GetFilter asks it for extra
 * conditions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using SmErrorLib;
using LorlaNor;
using SmReport;
using UControl = System.Windows.Controls.UserControl;
 
namespace ZCINCD12
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : FormFilter
    {
 
        /// <summary>
        /// Passed to StartUp.QueryData. When false, an earlier "tbInfo" table is removed before a
        /// new one is added.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc() 
        {
            InitializeComponent();
            // Binds the form to the shared system object that the application sets up at startup.
            BindingSysObj = StartupBase.SysObj;
         }
 
        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            
            // SearchInit runs before RowResult is read on the next lines, so names show for codes
            // that are already filled in.
            txtMa_kho.SearchInit();
            txtMaterial.SearchInit();
            txtten_kho.Text = txtMa_kho.RowResult == null ? "" : StartupBase.M_LAN.Equals("V") ? txtMa_kho.RowResult["ten_kho"].ToString() : txtMa_kho.RowResult["ten_kho2"].ToString();
            txtTenVT.Text = txtMaterial.RowResult == null ? "" : StartupBase.M_LAN.Equals("V") ? txtMaterial.RowResult["ten_vt"].ToString() : txtMaterial.RowResult["ten_vt2"].ToString();
            
            TxtStartDateTime.Focus();
            // GridSearch needs these two values before GetFilter calls _GenerateSQLString.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
        }

        #region GetFilterString

        /// <summary>
        /// Starts both fragments at "1=1" so each condition can be appended with AND. Example:
        /// txtMa_kho "K01" and txtMaDVCS "A" give fil "1=1  AND ma_kho LIKE 'K01' and ma_dvcs like
        /// 'A%'".
        /// </summary>
        public string GetFilter(out string filterSD)
        {
            string fil = "1=1";
            filterSD = "1=1";
            if (!string.IsNullOrEmpty(txtMa_kho.Text))
            {
                // LIKE gets no added wildcard, so it matches the exact code unless the typed text
                // holds wildcard characters itself. Single quotes are doubled to stay inside the
                // literal.
                fil += "  AND ma_kho LIKE '" + txtMa_kho.Text.Trim().Replace("'", "''") + "'";
                filterSD += "  AND ma_kho LIKE '" + txtMa_kho.Text.Trim().Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMavv.Text.Trim()))
            {
                fil += "  AND ma_vv LIKE '" + txtMavv.Text.Trim().Replace("'", "''") + "'";
                filterSD += "  AND ma_vv LIKE '" + txtMavv.Text.Trim().Replace("'", "''") + "'";
            }
            if (!string.IsNullOrEmpty(txtMaterial.Text))
            {
                fil += "  AND ma_vt LIKE '" + txtMaterial.Text.Trim().Replace("'", "''") + "'";
                filterSD += "  AND ma_vt LIKE '" + txtMaterial.Text.Trim().Replace("'", "''") + "'";
            }
            // "0" keeps rows whose ma_vv is null or empty, and "1" keeps rows where it is filled.
            // Any other value adds no condition.
            switch (txtpsVV.Value.ToString())
            {
                case "0":
                    fil += " and ISNULL(ma_vv,'') like ''";
                    filterSD += " and ISNULL(ma_vv,'') like ''";
                    break;

                case "1":
                    fil += " and ISNULL(ma_vv,'') not like ''";
                    filterSD += " and ISNULL(ma_vv,'') not like ''";
                    break;

            }
            if (!string.IsNullOrEmpty(txtMaDVCS.Text))
            {
                // Only this filter differs between the two strings. fil tests ma_dvcs directly,
                // while filterSD keeps ma_kho values that dmkho lists under that ma_dvcs prefix.
                fil += " and ma_dvcs like  '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
                filterSD += " and ma_kho in (Select ma_kho From dmkho Where ma_dvcs like '" + txtMaDVCS.Text.Replace("'", "''") + "%') ";
            }
            // ISNULL makes a null vt_ton_kho count as 0. Values other than "0" and "1" add
            // nothing.
            switch (txtVtTonkho.Value.ToString())
            {
                case "0":
                    fil += " and ISNULL(vt_ton_kho,0) = 0";
                    filterSD += " and ISNULL(vt_ton_kho,0) = 0";
                    break;

                case "1":
                    fil += " and ISNULL(vt_ton_kho,0) = 1";
                    filterSD += " and ISNULL(vt_ton_kho,0) = 1";
                    break;

            }

            // Regenerates arrStrFilter from the grid's current rows, and only its first element is
            // appended.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    fil += " and " + GridSearch.arrStrFilter[0];
                    filterSD += " and " + GridSearch.arrStrFilter[0];
                }
                
            }
            return fil;
        }

        #endregion
         
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {


                // Checks run in order, and the first failure shows a message with its own code,
                // focuses and selects the offending box, and stops there. The cast comparison is
                // reached only after both values are known to be non-null.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(355, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    TxtStartDateTime.SelectAll();
                }
 
                else if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(360, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                }
 
 
                else if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(365, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                    TxtStartDateTime.SelectAll();
                }
                else if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == DBNull.Value)
                {
                    ExMessageBox.Show(370, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                }
 
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(380, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                    TxtEndDateTime.SelectAll();
                }
                else
                {
                    // DataSet.Tables.Add throws on a duplicate table name, so an earlier "tbInfo"
                    // must be removed first.
                    if (!isFirstLoad)
                        StartUp.DataSourceReport.Tables.Remove("tbInfo");
 
                    // Column order must match the positional values passed to Rows.Add below.
                    DataTable dt = new DataTable("tbInfo");
                    dt.Columns.Add("StartDateTime");
                    dt.Columns.Add("EndDateTime");
                    dt.Columns.Add("Ma_nt0");
                    dt.Columns.Add("Ma_Kho");
                    dt.Columns.Add("Ten_Kho");
                    dt.Columns.Add("tk_vt_dmvt", typeof(string));
                    dt.Columns.Add("ten_tk_vt_dmvt", typeof(string));
                    dt.Columns.Add("ten_tk_vt_dmvt2", typeof(string));
                    string tuKyKeToan = "";
                    string tienVnd = "";
                    string tienVng = "";
                    // Takes giatri1 from the grid row whose column_id is "tk_vt_dmvt". If several
                    // rows match, the last one wins.
                    foreach (Record t in GridSearch.GrdSearch.Records)
                    {

                        var row = (t as DataRecord).DataItem as DataRowView;
                        if (row["column_id"].ToString().Trim() == "tk_vt_dmvt")
                        {
                                tuKyKeToan = row["giatri1"].ToString().Trim();
                        }
                    }
                    if (!string.IsNullOrEmpty(tuKyKeToan))
                    {
                        var cmd = new SqlCommand();
                        cmd.CommandText = "SELECT ten_tk,ten_tk2 from dmtk where rtrim(tk) like '" + tuKyKeToan.Replace("'", "''") + "'";
                        var data = StartupBase.SysObj.ExcuteReader(cmd);
                        // Both names are filled only when exactly one dmtk row matches. With zero
                        // or several matches they stay empty.
                        if (data.Tables[0].Rows.Count == 1)
                        {
                            tienVnd = data.Tables[0].Rows[0]["ten_tk"].ToString().Trim();
                            tienVng = data.Tables[0].Rows[0]["ten_tk2"].ToString().Trim();
                        }

                    }

                    // Base currency comes from the M_MA_NT0 option, and the rest are the form's
                    // texts plus the account values found above.
                    dt.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text, StartupBase.SysObj.GetOption("M_MA_NT0").ToString(), txtMa_kho.Text.Trim().ToString(), txtten_kho.Text.Trim().ToString(),tuKyKeToan,tienVnd,tienVng);
                    StartUp.DataSourceReport.Tables.Add(dt);
 
                    var fil = GetFilter(out var filterSD);
                    // The form is hidden, not closed, before the query runs.
                    Hide();
                    var sua = true;
                    // cbmau_bc value "1" sets sua to false, and any other value leaves it true.
                    if (cbmau_bc.Value.ToString().Equals("1"))
                        sua = false;
                    StartUp.QueryData(isFirstLoad, TxtStartDateTime.Value, TxtEndDateTime.Value, fil, filterSD,
                        txtType.Text, sua, 1);
                }
            }
            catch (Exception ex)
            {
                // Any exception in validation, table building or querying is passed to
                // ErrorLog.CatchMessage and does not propagate.
                ErrorLog.CatchMessage(ex);
            }
        }
        void txtma_kho_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clears first so that a code with no RowResult leaves the name blank.
            txtten_kho.Text = "";
            if (txtMa_kho.RowResult == null) return; 
            txtten_kho.Text = StartupBase.M_LAN.Equals("V") ? txtMa_kho.RowResult["ten_kho"].ToString() : txtMa_kho.RowResult["ten_kho2"].ToString();
        }

        void txtMaterial_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtTenVT.Text = "";
            if (txtMaterial.RowResult == null) return; 
            txtTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaterial.RowResult["ten_vt"].ToString() : txtMaterial.RowResult["ten_vt2"].ToString();
        }

        private void txtVtTonkho_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box empty resets its value to "1".
            if (string.IsNullOrEmpty(((MaskedTextBox) sender).Text))
                ((MaskedTextBox) sender).Value = "1";
        }

        private void txtMavv_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears lblTenVV only when the text is empty. Non-empty text without a RowResult
            // keeps the previous name.
            if (!string.IsNullOrEmpty(txtMavv.Text))
            {
                if (txtMavv.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTenVV.Text = txtMavv.RowResult["ten_vv"].ToString();
                    else
                        lblTenVV.Text = txtMavv.RowResult["ten_vv2"].ToString();

                }
            }
            else
            {
                lblTenVV.Text = string.Empty;
            }
        }
    }
}

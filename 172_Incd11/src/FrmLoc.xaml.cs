/*
 * Runs a filter dialog for a report. On load it prepares the warehouse and material lookups and
 * the grid search. On OK it checks the date range, stores header values as table tbInfo in
 * StartUp.DataSourceReport, builds two SQL filter strings and hands them to StartUp.QueryData
 * after hiding itself. Name boxes beside the lookups show the name column when StartupBase.M_LAN
 * is "V" and the column ending in 2 otherwise, both on load and when a lookup loses focus.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using JalroTra;
using LorlaNor;
using SmErrorLib;
using Infragistics.Windows.Editors;

namespace Incd11
{
    public partial class FrmLoc : SmReport.FormFilter
    { 
        public FrmLoc()
        {
            InitializeComponent();
            // Reads StartupBase.SysObj, which App startup fills through InitClientRemoteObject
            // before StartUp runs.
            BindingSysObj = StartupBase.SysObj; 
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            SysFunc.LoadIcon(this);
            txtMa_kho.SearchInit();
            txtMaterial.SearchInit();
            // When RowResult is null the name box is set to an empty string.
            txtten_kho.Text = txtMa_kho.RowResult == null ? "" : StartupBase.M_LAN.Equals("V") ? txtMa_kho.RowResult["ten_kho"].ToString() : txtMa_kho.RowResult["ten_kho2"].ToString();
            txtTenVT.Text = txtMaterial.RowResult == null ? "" : StartupBase.M_LAN.Equals("V") ? txtMaterial.RowResult["ten_vt"].ToString() : txtMaterial.RowResult["ten_vt2"].ToString();
            // GridSearch needs its system object and table list here, because GetFilter later
            // calls _GenerateSQLString on it.
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            TxtStartDateTime.Focus();
        }

        /// <summary>
        /// Doubles single quotes so that O'Neil becomes O''Neil inside the quoted SQL literal; null
        /// is returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Both filters start at "1=1 " so every condition can be appended with AND, and both
        /// always get the same conditions. All text conditions are prefix matches: unit "01" and
        /// warehouse "K1" give "... ma_dvcs like '01%') AND ma_kho LIKE 'K1%'".
        /// </summary>
        public string GetFilter(out string filterSD)
        {
            string _filter = "1=1 ";
            filterSD = "1=1 ";

            if (!string.IsNullOrEmpty(txtma_dvcs.Text.Trim()))
            {
                _filter += " and ma_kho IN ( SELECT ma_kho FROM dmkho where ma_dvcs like  '" + EscapeSql(txtma_dvcs.Text.Trim()) + "%')";
                filterSD += " and ma_kho IN ( SELECT ma_kho FROM dmkho where ma_dvcs like  '" + EscapeSql(txtma_dvcs.Text.Trim()) + "%')";
            }
            if (!string.IsNullOrEmpty(txtMa_kho.Text))
            {
                _filter += " AND ma_kho LIKE '" + EscapeSql(txtMa_kho.Text) + "%'";
                filterSD += " AND ma_kho LIKE '" + EscapeSql(txtMa_kho.Text) + "%'";
            }
            if (!string.IsNullOrEmpty(txtMaterial.Text))
            {
                _filter += " AND ma_vt LIKE '" + EscapeSql(txtMaterial.Text) + "%'";
                filterSD += " AND ma_vt LIKE '" + EscapeSql(txtMaterial.Text) + "%'";
            }
            // _GenerateSQLString must run before arrStrFilter is read. Only its first entry is
            // used, and it is skipped when the array is null or that entry is empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    _filter += " AND " + GridSearch.arrStrFilter[0];
                    filterSD += " AND " + GridSearch.arrStrFilter[0];
                }
            return _filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            { 
                // A value that is not numeric leaves StartUp.m_Tinh_dc at 0.
                Int32.TryParse(cbct_dc.Value.ToString(), out StartUp.m_Tinh_dc); 
                // The checks run in order and stop at the first failure, which shows its own
                // message code, focuses the field and runs no query.
                if (!TxtStartDateTime.IsValueValid)
                {
                    ExMessageBox.Show(385, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (!TxtEndDateTime.IsValueValid)
                {
                    ExMessageBox.Show(390, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if (TxtStartDateTime.Value == null || TxtStartDateTime.Value == System.DBNull.Value)
                {
                    ExMessageBox.Show(395, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtStartDateTime.Focus();
                }
                else if (TxtEndDateTime.Value == null || TxtEndDateTime.Value == System.DBNull.Value)
                {
                    ExMessageBox.Show(400, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else if ((DateTime)TxtStartDateTime.Value > (DateTime)TxtEndDateTime.Value)
                {
                    ExMessageBox.Show(405, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    TxtEndDateTime.Focus();
                }
                else
                { 
                    // Clearing every table first keeps tbInfo from an earlier run from piling up.
                    StartUp.DataSourceReport.Tables.Clear();
                    System.Data.DataTable dtInfo = new System.Data.DataTable("tbInfo");
                    dtInfo.Columns.Add("StartDateTime");
                    dtInfo.Columns.Add("EndDateTime");
                    dtInfo.Columns.Add("Ma_nt0");                
                    dtInfo.Columns.Add("Ma_Kho");
                    dtInfo.Columns.Add("Ten_Kho"); 
                    dtInfo.Rows.Add(TxtStartDateTime.Text, TxtEndDateTime.Text, JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString(), txtMa_kho.Text.Trim().ToString(), txtten_kho.Text.Trim().ToString());
                    StartUp.DataSourceReport.Tables.Add(dtInfo);
                    this.Hide();
                    Boolean v_view = true;
                    StartUp.madvcs = txtma_dvcs.Text.ToString();
                    // Report template "1" turns viewing off; any other value keeps it on.
                    if (cbmau_bc.Value.ToString().Equals("1")) v_view = false;
                    string filterSD;
                    string strfilter = GetFilter(out filterSD);
                    StartUp.QueryData(true, TxtStartDateTime.Value, TxtEndDateTime.Value, strfilter, filterSD, v_view, 1);
                }
            }
            catch (Exception Ex)
            {
                // Any exception, including one from GetOption or from calling ToString on an empty
                // combo value, is only logged. The form may already be hidden at this point.
                ErrorLog.CatchMessage(Ex);
            }
        }

        /// <summary>
        /// Despite its name, this handles the warehouse lookup. The name box is cleared first, so a
        /// code with no match leaves it blank.
        /// </summary>
        private void txtCustomer_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            txtten_kho.Text = "";
            if (txtMa_kho.RowResult == null) return;
            txtten_kho.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMa_kho.RowResult["ten_kho"].ToString() : txtMa_kho.RowResult["ten_kho2"].ToString();
        }

        private void txtMaterial_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Same as the warehouse handler, using ten_vt or ten_vt2.
            txtTenVT.Text = "";
            if (txtMaterial.RowResult == null) return;
            txtTenVT.Text = JalroTra.StartupBase.M_LAN.Equals("V") ? txtMaterial.RowResult["ten_vt"].ToString() : txtMaterial.RowResult["ten_vt2"].ToString();
        }
    }
}

/*
 * A filter dialog that checks a date range, builds WHERE-style condition strings from its lookup
 * boxes and search grid, then hides itself and passes everything to StartUp.CallGridReport. On
 * load it gives GridSearch the shared system object and table list, presets the txtMa_nx code and
 * fills that code's label. Each condition builder starts from " 1=1 " so every clause can be
 * appended with " and ". The lookup boxes' lost-focus handlers show the matched row's name,
 * picking the Vietnamese or the "2" column by StartupBase.M_LAN.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using SmReport;
using LorlaNor;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using JalroTra;
using SmErrorLib;

namespace COLSXBK2
{
    public partial class FrmLoc : FormFilter
    {
        public static string vattu = "";
        public static string flag = "1";
        public FrmLoc()
        {
            InitializeComponent();
            // Uses the same shared object that App.Application_Startup connected through
            // RemotingClient.
            BindingSysObj = StartupBase.SysObj;
            SysFunc.LoadIcon(this);
        }

        private void frmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            // GridSearch needs both of these set before _GenerateSQLString or its table are used
            // in getFilter and getMa_vt_Nhom_vt.
            GridSearch.tableList = StartUp.tableList;
            txtMa_nx.Text = "621";
            txtMa_nx.SearchInit();
            // Called directly with null arguments so the preset code's label is filled at once;
            // the handler reads neither argument.
            txtMa_nx_PreviewLostFocus(null, null);
            txtCTTuNgay.Focus();
        }

        #region Implementation of IFormControl
        public bool validateInput() //true -> nhap du lieu hop le.
        {
            // Only a start strictly later than the end is rejected, so a one-day range passes;
            // this check runs before the year check.
            if ((DateTime)txtCTTuNgay.Value > (DateTime)txtCTDenNgay.Value)
            {
                ExMessageBox.Show(940, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                txtCTTuNgay.SelectAll();
                return false;
            }
            else if (((DateTime)txtCTTuNgay.Value).Year < 1900 || ((DateTime)txtCTTuNgay.Value).Year > 2078)
            {
                // Only the start date's year is tested: 1899 or 2079 fails, while 1900 and 2078
                // pass.
                ExMessageBox.Show(945, StartupBase.SysObj, "Năm không hợp lệ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtCTTuNgay.Focus();
                return false;
            }
            return true;
        }

        public string getCondition()
        {
            // Always returns the neutral condition; nothing is ever appended.
            string s = " 1=1 ";

            return s;
        }
        #endregion
        public string getFilter()
        {
            string filter = " 1=1 ";
            // Must run first so arrStrFilter holds the grid's current conditions; only its first
            // entry is used, and a null or empty entry leaves just " 1=1 ".
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0];
                }

            return filter;
        }

        public string ConvertDataToSql(object value, Type ValueType)
        {
            string s = "";
            // Dispatches on the full type name, so only exact String and DateTime get special
            // handling.
            switch (ValueType.ToString())
            {
                // Single quotes are doubled inside the literal, e.g. a'b becomes 'a''b'.
                case "System.String": s = string.Format("'{0}'", (value as string).Replace("'", "''")); break;
                // Dates become eight digits with no separators inside quotes.
                case "System.DateTime": s = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd")); break;
                default: s = string.Format("'{0}'", value); break;
            }
            return s;
        }


        public string dieuKienLoc()
        {
            string dk = " 1=1 ";
            // Text "1" selects nxt = 2; any other text, empty included, selects nxt = 1.
            if (txtLoai_ps.Text.Trim() == "1") dk += " AND nxt = 2 ";
            else dk += " AND nxt = 1 ";
            if (!string.IsNullOrEmpty(txtMa_nx.Text.Trim()))
                dk = dk + " and ma_nx LIKE '" + txtMa_nx.Text.Trim().Replace("'", "''") + "%'";
            if (!string.IsNullOrEmpty(txtMa_px.Text.Trim()))
                dk = dk + " and ma_px = '" + txtMa_px.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMa_kho.Text.Trim()))
                dk = dk + " and ma_kho = '" + txtMa_kho.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMDVCS.Text.Trim()))
                dk = dk + " and ma_dvcs like '" + txtMDVCS.Text.Trim().Replace("'", "''") + "%'";
            return dk;
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {
                    // All condition strings are built before Hide, so an exception in them is
                    // logged by the catch and the dialog stays visible.
                    string filter = getFilter();
                    string dklc = dieuKienLoc();

                    string nhVt = getMa_vt_Nhom_vt();
                    Hide();
                    // The report-template value must read as "True" or "False"; other text throws
                    // FormatException, which the catch logs.
                    StartUp.CallGridReport(true, nhVt, txtCTTuNgay.Value, txtCTDenNgay.Value, filter, dklc, bool.Parse(cbMau_bc.Value.ToString()));
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public string getMa_vt_Nhom_vt()
        {
            string condition = " 1 = 1 ";
            if (!string.IsNullOrEmpty(txtMa_vt.Text.Trim()))
                condition = condition + " and ma_vt = '" + txtMa_vt.Text.Trim().Replace("'", "''") + "'";

            DataTable tb = new DataTable();
            // Copies the rows seen through the table's DefaultView, so the view's current filter
            // and sort apply and the grid's own table is not changed.
            tb = GridSearch.tb.DefaultView.ToTable().Copy();

            foreach (DataRow dr in tb.Rows)
            {
                // Each row for nh_vt1, nh_vt2 or nh_vt3 adds a contains-match on giatri1, e.g. AB
                // gives " and nh_vt1 like '%AB%'"; repeated rows add repeated clauses.
                if (dr["column_id"].ToString().Trim() == "nh_vt1")
                {
                    condition = condition + " and nh_vt1 like '%" + dr["giatri1"].ToString().Trim().Replace("'", "''") + "%'";
                }
                if (dr["column_id"].ToString().Trim() == "nh_vt2")
                {
                    condition = condition + " and nh_vt2 like '%" + dr["giatri1"].ToString().Trim().Replace("'", "''") + "%'";
                }
                if (dr["column_id"].ToString().Trim() == "nh_vt3")
                {
                    condition = condition + " and nh_vt3 like '%" + dr["giatri1"].ToString().Trim().Replace("'", "''") + "%'";
                }
            }
            return condition;
        }

        private void gridMain_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel closes the window, whereas OK only hides it.
            Close();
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

        private void txtMa_vt_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // A null RowResult means no matching row, so the name label is cleared.
            if (txtMa_vt.RowResult == null) lblTen_vt.Text = "";
            else
            {
                // M_LAN "V" shows ten_vt; any other language value shows ten_vt2.
                if (StartupBase.M_LAN == "V") lblTen_vt.Text = txtMa_vt.RowResult["ten_vt"].ToString().Trim();
                else lblTen_vt.Text = txtMa_vt.RowResult["ten_vt2"].ToString().Trim();
            }
        }

        private void txtMa_px_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_px.RowResult == null) lblTen_px.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V") lblTen_px.Text = txtMa_px.RowResult["ten_px"].ToString().Trim();
                else lblTen_px.Text = txtMa_px.RowResult["ten_px2"].ToString().Trim();
            }
        }

        private void txtMa_kho_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_kho.RowResult == null) lblTen_kho.Text = "";
            else
            {
                if (StartupBase.M_LAN == "V") lblTen_kho.Text = txtMa_kho.RowResult["ten_kho"].ToString().Trim();
                else lblTen_kho.Text = txtMa_kho.RowResult["ten_kho2"].ToString().Trim();
            }
        }

        private void txtMa_nx_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (txtMa_nx.RowResult == null) lblTen_nx.Text = "";
            else
            {
                // This lookup takes its name from the ten_tk and ten_tk2 columns rather than
                // columns named after the code.
                if (StartupBase.M_LAN == "V") lblTen_nx.Text = txtMa_nx.RowResult["ten_tk"].ToString().Trim();
                else lblTen_nx.Text = txtMa_nx.RowResult["ten_tk2"].ToString().Trim();
            }
        }
    }
}

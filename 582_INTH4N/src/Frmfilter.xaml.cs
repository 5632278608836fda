/*
 * Report filter dialog. On load it sets the opening date and shows the names behind any preset
 * customer, item and warehouse codes. Lost-focus handlers keep those name labels current, choosing
 * the Vietnamese columns when M_LAN is "V" and the "2" columns otherwise. On OK, CheckValid tests
 * both dates and their order. The search grid's filter is then built, pending grid edits are
 * committed and the dialog hides. Finally StartUp.CallReport receives the dates, the SQL condition
 * from GetStringAdvance and the chosen template number.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using JalroTra;


using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
namespace INTH4N
{
    public partial class FrmFilter : SmReport.FormFilter
    {
        /// <summary>
        /// Passed to StartUp.CallReport on every OK; nothing in this class sets it to false.
        /// </summary>
        public bool isFirstLoad = true;


        public FrmFilter()
        {
            InitializeComponent();
            base.BindingSysObj = StartupBase.SysObj;
            base.DisplayLanguage = StartupBase.M_LAN;
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            GridSearch.SysObj = StartupBase.SysObj;
            GridSearch.tableList = StartUp.TableList;
            // The opening date becomes 1 January of the year of txtngay_ct1; a date in March of
            // some year gives 1 January of that year.
            txtngay_ct0.Value = (new DateTime(txtngay_ct1.dValue.Year, 1, 1));

            // Initialises the lookups first so that RowResult is filled for preset codes before
            // the name labels below read it.
            txtma_kh.SearchInit();
            txtma_vt.SearchInit();
            txtMaKho.SearchInit();

            // A label stays blank when the code matched no row.
            lblTenKho.Text = txtMaKho.RowResult == null ? "" : (StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V" ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();

            tblten_kh.Text = txtma_kh.RowResult == null ? "" : (StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V" ? txtma_kh.RowResult["ten_kh"].ToString() : txtma_kh.RowResult["ten_kh2"].ToString();
            tblten_vt.Text = txtma_vt.RowResult == null ? "" : (StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V" ? txtma_vt.RowResult["ten_vt"].ToString() : txtma_vt.RowResult["ten_vt2"].ToString();


            txtngay_ct1.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                // Builds GridSearch.arrStrFilter, which GetStringAdvance reads when it is called
                // for CallReport below.
                GridSearch._GenerateSQLString();
                GridSearch.GrdSearch.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
                this.Hide();
                // Convert.ToInt16 turns a null template value into 0.
                StartUp.CallReport(isFirstLoad, txtngay_ct1.Value, txtngay_ct2.Value, txtngay_ct0.Value, GetStringAdvance(), Convert.ToInt16(cbmau_bc.Value));
            }
        }
        #region Method

        #region GetString
        /// <summary>
        /// Starts from "nxt=1" so that each optional clause can begin with AND, and adds a clause
        /// for each non-blank field. For example, customer "KH01" and unit "A" give "nxt=1 AND
        /// ma_kh like 'KH01' AND ma_dvcs like 'A'". Emptiness is tested on trimmed text, but the
        /// customer, item, warehouse and unit clauses insert the untrimmed text.
        /// </summary>
        public string GetStringAdvance()
        {
            string res = "nxt=1";


            // The comma-separated list is passed whole to dbo.InList, with ',' as its separator.
            res += string.IsNullOrEmpty(txtDsManx.Text.Trim()) ? "" : " and dbo.[InList](ma_nx,'" + EscapeSql(txtDsManx.Text.Trim()) + "',',') = 1";
            res += string.IsNullOrEmpty(txtma_kh.Text.Trim()) ? "" : " AND ma_kh like '" + EscapeSql(txtma_kh.Text) + "'";
            res += string.IsNullOrEmpty(txtma_vt.Text.Trim()) ? "" : " AND ma_vt like '" + EscapeSql(txtma_vt.Text) + "'";

            // Also keeps only warehouses in dmkho whose ma_dvcs starts with the unit text; an
            // empty unit matches every warehouse.
            res += string.IsNullOrEmpty(txtMaKho.Text.Trim()) ? "" : " AND ma_kho like'" + EscapeSql(txtMaKho.Text) + "' AND ma_kho in (select ma_kho from dmkho where ma_dvcs like '" + EscapeSql(txtma_dvcs.Text) + "%')";
            // The trailing % makes this a prefix match on the account.
            res += string.IsNullOrEmpty(txtTkNo.Text.Trim()) ? "" : " and tk_vt like '" + EscapeSql(txtTkNo.Text.Trim()) + "%'";
            res += string.IsNullOrEmpty(txtma_dvcs.Text.Trim()) ? "" : " AND ma_dvcs like '" + EscapeSql(txtma_dvcs.Text) + "'";
            res += string.IsNullOrEmpty(GridSearch.arrStrFilter[0]) ? "" : " AND " + GridSearch.arrStrFilter[0];

            return res;
        }

        /// <summary>
        /// Doubles each single quote, so O'Neil becomes O''Neil and stays inside the quoted
        /// literal; null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }



        #endregion

        #region CheckValid
        /// <summary>
        /// Checks run in order, and the res guard stops at the first failure. Each failure shows
        /// its own message code and focuses the field concerned. The casts in the final comparison
        /// are reached only after both dates have passed as present and valid.
        /// </summary>
        private bool CheckValid()
        {
            bool res = true;
            if (res && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                ExMessageBox.Show(2660, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                res = false;
                txtngay_ct1.Focus();
            }
            if (res && txtngay_ct1.Value != null && !txtngay_ct1.IsValueValid)
            {
                ExMessageBox.Show(2665, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                res = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            if (res && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                ExMessageBox.Show(2675, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                res = false;
                txtngay_ct2.Focus();
            }
            if (res && txtngay_ct2.Value != null && !txtngay_ct2.IsValueValid)
            {
                ExMessageBox.Show(2680, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                res = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }
            if (res && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                ExMessageBox.Show(2685, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Information);
                res = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }
            return res;
        }
        #endregion

        /// <summary>
        /// Clears the customer name when the typed code matched no row.
        /// </summary>
        private void txtma_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_kh.RowResult == null) tblten_kh.Text = "";
            else tblten_kh.Text = StartupBase.M_LAN.Equals("V") ? txtma_kh.RowResult["ten_kh"].ToString() : txtma_kh.RowResult["ten_kh2"].ToString();
        }

        private void txtma_vt_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtma_vt.RowResult == null) tblten_vt.Text = "";
            else tblten_vt.Text = StartupBase.M_LAN.Equals("V") ? txtma_vt.RowResult["ten_vt"].ToString() : txtma_vt.RowResult["ten_vt2"].ToString();
        }

        /// <summary>
        /// Text that matched no row leaves the previous warehouse name in place; only empty text
        /// clears it.
        /// </summary>
        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                    lblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            }
            else
            {
                lblTenKho.Text = string.Empty;
            }
        }

        private void txtngay_ct0_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty opening date falls back to the from date.
            if (string.IsNullOrEmpty(txtngay_ct0.Text))
                txtngay_ct0.Value = txtngay_ct1.Value;
        }

        /// <summary>
        /// Same pattern as the warehouse handler: only empty text clears the account name.
        /// </summary>
        private void txtTkNo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtTkNo.Text))
            {
                if (txtTkNo.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTenTK.Text = txtTkNo.RowResult["ten_tk"].ToString();
                    else
                        lblTenTK.Text = txtTkNo.RowResult["ten_tk2"].ToString();
                }
            }
            else
            {
                lblTenTK.Text = string.Empty;
            }
        }
        #endregion
    }
}

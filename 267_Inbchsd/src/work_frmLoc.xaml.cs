/*
 * Filter dialog for the report: it collects the date, day count, unit, warehouse, material and
 * lot, checks them, and turns them into the header table and WHERE fragment that
 * StartUp.CallGridInbchsd needs. The OK handler writes straight into the shared StartUp.dsReport
 * and passes isFirstLoad, which StartUp sets to false on Ctrl+L so that later OKs refresh the open
 * grid. On lost focus the lookup boxes show their name column in the user's language. The lot
 * lookup is kept limited to the current material code.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Controls;
using DalnoLio;
using SmReport4;
using Infragistics.Windows.Editors;
using SmErrorLib;
using System.Data.SqlClient;

namespace Inbchsd
{
    public partial class FrmLoc : FormFilter
    {
        /// <summary>
        /// True until Ctrl+L in the browse window clears it; decides whether OK builds the browse
        /// window or refreshes it.
        /// </summary>
        public bool isFirstLoad = true;

        public FrmLoc( )
        {
            InitializeComponent();
        }

        private void FrmLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtMaVT.SearchInit();
            txtMaKho.SearchInit();
            // Names are filled on load only if the lookups already hold a row; IsVie chooses
            // ten_vt and ten_kho over their "2" columns.
            tblTenVT.Text = txtMaVT.RowResult == null ? "" : IsVie ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
            tblTenKho.Text = txtMaKho.RowResult == null ? "" : IsVie ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();
            txtNgay.Value = DateTime.Today;
            txtNgay.Focus();
            
            GridSearch.tableList = "v_dmvt"; 
        }
        #region "Event"

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            try
            {
                if (validateInput())
                {

                    // Matches the exact type only. If the focused lookup's parent fails its own
                    // check, OK stops without running the query.
                    if (Keyboard.FocusedElement.GetType().Equals(typeof(TextBoxAutoComplete)))
                    {

                        TextBoxAutoComplete abc = Keyboard.FocusedElement as TextBoxAutoComplete;
                        if (abc.ParentControl != null)
                            if (!abc.ParentControl.CheckLostFocus())
                                return;
                    }

                    // Clearing first drops the previous header and result tables; StartUp.TakeInfo
                    // takes the new tbInfo out again before the query replaces the data set.
                    StartUp.dsReport.Tables.Clear();
                    DataTable tbInfo = new DataTable("tbInfo");
                    tbInfo.Columns.Add("DateTime");
                    tbInfo.Columns.Add("Ma_Kho");
                    tbInfo.Columns.Add("Ten_Kho");
                    tbInfo.Rows.Add(txtNgay.Text, txtMaKho.Text.ToString(), tblTenKho.Text.ToString());
                    StartUp.dsReport.Tables.Add(tbInfo);

                    string strCondition = getCondition();

                    // Hidden rather than closed, so Ctrl+L can show the form again.
                    this.Hide();
                    StartUp.CallGridInbchsd(isFirstLoad, txtNgay.Value, strCondition);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion
        #region "Method"
        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {

            if (txtMaKho.RowResult == null)
                tblTenKho.Text = "";
            else
                tblTenKho.Text = StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();

        }
        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {

            if (txtMaVT.RowResult == null)
                tblTenVT.Text = "";
            else
                tblTenVT.Text = StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString();
            

        }
        /// <summary>
        /// The checks run in order and stop at the first failure, which shows its message number
        /// and moves focus: empty date, invalid date, then an unresolved material code. Warehouse
        /// and lot are not checked here.
        /// </summary>
        public bool validateInput()
        {
            if (txtNgay.Value == null || string.IsNullOrEmpty(txtNgay.Value.ToString()))
            {
                ExMessageBox.Show(1845, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus();
                return false;
            }
            else if (!txtNgay.IsValueValid)
            {
                ExMessageBox.Show(1850, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus();
                return false;
            }
            else if (!txtMaVT.CheckLostFocus())
            {
                ExMessageBox.Show(1865, "Mã vật tư không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtMaVT.IsFocus = true;
                return false;
            }
            return true;
        }
        public string getCondition()
        {
            // Starts from 1=1 so every clause can begin with "and", and quotes in the input are
            // doubled. Example: warehouse K1 and unit 01 give " 1=1  and ma_kho = 'K1' and ma_kho
            // IN ( SELECT ma_kho FROM dmkho where ma_dvcs like  '01%')".
            string strCondition = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMaKho.Text.ToString()))
                strCondition += " and ma_kho = '" + txtMaKho.Text.ToString().Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMaVT.Text.ToString()))
                strCondition += " and ma_vt = '" + txtMaVT.Text.ToString().Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_lot.Text.Trim()))
                strCondition += " AND lot_nbr = '" + txtma_lot.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtMaDVCS.Text.Trim()))
                strCondition += " and ma_kho IN ( SELECT ma_kho FROM dmkho where ma_dvcs like  '" + txtMaDVCS.Text.Trim().Replace("'", "''") + "%')";

            // The grid search filter is appended only when its first entry is non-empty.
            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                    strCondition += " and " + GridSearch.arrStrFilter[0];
            }
            return strCondition;
        }

        private void txtma_lot_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Limits the lot lookup rows to the material code currently typed.
            txtma_lot.FilterAdd = string.Format("ma_vt = '{0}'", txtMaVT.Text.Trim().Replace("'", "''"));
        }

        private void txtma_lot_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A non-empty code with no resolved row leaves the old lot name in place.
            if (!string.IsNullOrEmpty(txtma_lot.Text))
            {
                if (txtma_lot.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTen_lot.Text = txtma_lot.RowResult["ten_lot"].ToString();
                    else lblTen_lot.Text = txtma_lot.RowResult["ten_lot2"].ToString();
                }

            }
            else
                lblTen_lot.Text = string.Empty;
        }

        private void txtMaVT_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // TextChanged can fire while the XAML is still loading, before txtma_lot has been
            // created.
            if (txtma_lot == null)
                return;

            txtma_lot_PreviewGotFocus(null, null);
        }
        #endregion

        private void TxtSo_ngay_GotFocus(object sender, RoutedEventArgs e)
        {
            // Select Text
            TxtSo_ngay.SelectAll();
        }
    }
}

/*
 * This form collects lot-report filter values: date, unit code, warehouse, item, lot and view
 * type, plus grid search criteria. On OK it validates the inputs and builds a SQL condition from
 * prefix LIKE clauses and the grid filter. It then hides itself and hands the date, condition and
 * view type to StartUp.CallGridVoucher. Lookup name labels show the Vietnamese or
 * secondary-language column, and the lot lookup is restricted to the current item code.
 */
using System;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using SmReport4;

namespace INSOLOTSD3
{
    /// <summary>
    /// Interaction logic for FrmLoc.xaml
    /// </summary>
    public partial class FrmLoc : SmReport4.FormFilter
    {
        /// <summary>
        /// Passed as-is to StartUp.CallGridVoucher on every OK.
        /// </summary>
        public bool isFirstLoad = true;
        public FrmLoc()
        {
            InitializeComponent();
        }

        /// <summary>
        /// SearchInit runs first so RowResult can be read when filling the name labels. Here the
        /// language comes from IsVie, while the LostFocus handlers test StartupBase.M_LAN against
        /// "V".
        /// </summary>
        private void formFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // init 
            txtMaKho.SearchInit();
            txtMaVT.SearchInit();
            tblTenKho.Text = txtMaKho.RowResult == null ? "" : (IsVie ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString());
            tblTenVT.Text = txtMaVT.RowResult == null ? "" : (IsVie ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString());

            txtkieu_xem.Focus();
            //load gridsearch
            GridSearch.tableList = StartUp.tableList;

            //ma_dvcs
            txtMDVCS.Text = StartUp.M_MA_DVCS;
        }


        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (!validateInput())
                return;

            // When focus is still in an autocomplete box, its parent control must pass
            // CheckLostFocus before filtering goes ahead; otherwise OK does nothing.
            if (Keyboard.FocusedElement.GetType().Equals(typeof(DalnoLio.TextBoxAutoComplete)))
            {
                TextBoxAutoComplete doesControlExist = Keyboard.FocusedElement as TextBoxAutoComplete;
                if (doesControlExist.ParentControl != null)
                {
                    if (!doesControlExist.ParentControl.CheckLostFocus())
                        return;
                }
            }

            // The date text is stored on StartUp before the form hides.
            StartUp.ngay = txtNgay.Text;
            string filter = GetFilter();
            string condition = GetCondition();
            //close frmLoc show gridView
            this.Hide();
            // GetCondition starts with " 1=1 ", so every appended " AND ..." or " and ..." clause
            // stays valid. For example: " 1=1  AND ma_vt LIKE 'VT1%' and <grid clause>".
            string sqlCondi = condition + filter;
            // int.Parse cannot fail here because validateInput already checked txtkieu_xem with
            // TryParse.
            StartUp.CallGridVoucher(isFirstLoad, txtNgay.Value, sqlCondi, int.Parse(txtkieu_xem.Text));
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
                tblTenKho.Text = (StartupBase.M_LAN.Equals("V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString());
        }

        private void txtMaVT_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtMaVT.RowResult == null)
            {
                tblTenVT.Text = "";
            }
            else
                tblTenVT.Text = (StartupBase.M_LAN.Equals("V") ? txtMaVT.RowResult["ten_vt"].ToString() : txtMaVT.RowResult["ten_vt2"].ToString());

        }

        /// <summary>
        /// Checks run in a fixed order: date present, date valid, warehouse, item, then view type.
        /// The first failure shows its message, moves focus to that field and returns false.
        /// </summary>
        public bool validateInput()
        {
            // A null or empty date is reported separately from one the editor marks as invalid.
            if (txtNgay.Value == null || string.IsNullOrEmpty(txtNgay.Value.ToString()))
            {
                ExMessageBox.Show(1895, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus();
                return false;
            }

            if (!txtNgay.IsValueValid)
            {
                ExMessageBox.Show(1900, "Ngày lọc chứng từ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNgay.Focus();
                return false;
            }

            if (!txtMaKho.CheckLostFocus())
            {
                ExMessageBox.Show(1910, "Mã kho không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaKho.IsFocus = true;
                return false;
            }

            if (!txtMaVT.CheckLostFocus())
            {
                ExMessageBox.Show(1915, "Mã vật tư không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMaVT.IsFocus = true;
                return false;
            }

            int kieuXem;
            if (!int.TryParse(txtkieu_xem.Text, out kieuXem))
            {
                MessageBox.Show("Kiểu xem không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtkieu_xem.Focus();
                return false;
            }

            return true;

        }


        /// <summary>
        /// Regenerates the grid search SQL and uses only its first element, prefixed with " and ".
        /// Returns "" when arrStrFilter is null or that element is empty.
        /// </summary>
        public string GetFilter()
        {
            string filter = "";

            GridSearch._GenerateSQLString();
            if (GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
                {
                    filter += " and " + GridSearch.arrStrFilter[0];
                }
            }
            return filter;
        }
        /// <summary>
        /// Each non-empty box adds a prefix match with single quotes doubled. For example, an item
        /// code of A'B yields " AND ma_vt LIKE 'A''B%'". The unit code is matched through the
        /// warehouses in dmkho that belong to it.
        /// </summary>
        public string GetCondition()
        {
            string result = " 1=1 ";
            if (!string.IsNullOrEmpty(txtMDVCS.Text.ToString()))
            {
                result += (" AND ma_kho IN (SELECT ma_kho FROM dmkho WHERE ma_dvcs LIKE '" + txtMDVCS.Text.ToString().Replace("'", "''") + "%')");
            }

            if (!string.IsNullOrEmpty(txtMaKho.Text.ToString()))
            {
                result += (" AND ma_kho LIKE '" + txtMaKho.Text.ToString().Replace("'", "''") + "%'");
            }
            if (!string.IsNullOrEmpty(txtMaVT.Text.ToString()))
            {
                result += (" AND ma_vt LIKE '" + txtMaVT.Text.ToString().Replace("'", "''") + "%'");
            }
            if (!string.IsNullOrEmpty(txtma_lot.Text.ToString()))
            {
                result += (" AND lot_nbr LIKE '" + txtma_lot.Text.ToString().Replace("'", "''") + "%'");
            }
            return result;
        }

        /// <summary>
        /// The value is formatted as a quoted SQL literal chosen by its type name. Strings get
        /// their quotes doubled, DateTime becomes 'yyyyMMdd', and any other value is quoted from
        /// its default text, so 5 becomes '5'.
        /// </summary>
        public string ConvertDataToSql(object value, Type ValueType)
        {
            string valueReturn = "";
            switch (ValueType.ToString())
            {
                case "System.String":
                    valueReturn = string.Format("'{0}'", (value as string).Replace("'", "''"));
                    break;
                case "System.DateTime":
                    valueReturn = string.Format("'{0}'", ((DateTime)value).ToString("yyyyMMdd"));
                    break;
                default:
                    valueReturn = string.Format("'{0}'", value);
                    break;
            }
            return valueReturn;
        }

        /// <summary>
        /// The lot name is shown only when the lot text is non-empty and the lookup found a row;
        /// otherwise the label is cleared.
        /// </summary>
        private void txtma_lot_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtma_lot.Text.Trim()) && txtma_lot.RowResult != null)
            {
                if (StartupBase.M_LAN.Equals("V"))
                    lblTen_lot.Text = txtma_lot.RowResult["ten_lot"].ToString();
                else
                    lblTen_lot.Text = txtma_lot.RowResult["ten_lot2"].ToString();
            }
            else
                lblTen_lot.Text = "";
        }

        private void txtma_lot_PreviewGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Limits the lot lookup to lots of the item currently typed in txtMaVT.
            txtma_lot.FilterAdd = string.Format("ma_vt = '{0}'", txtMaVT.Text.Trim().Replace("'", "''"));
        }

        private void txtMaVT_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Guards against the event firing before txtma_lot has been assigned.
            if (txtma_lot == null) return;
            // Reapplies the lot lookup filter whenever the item code changes; the handler ignores
            // its arguments, so nulls are passed.
            txtma_lot_PreviewGotFocus(null, null);
        }
    }
}

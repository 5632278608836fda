/*
 * Filter dialog that collects a date range, item, customer and warehouse codes plus a grid-based
 * advanced filter, and reports whether the user confirmed. ShowDialog resets the result flag, and
 * only the OK handler sets it, after CheckValid passes. Unless isFirstLoad is true, OK also
 * rebuilds the SQL and reloads the browse through the StartUp object in XuLy. The load and
 * lost-focus handlers fill the name labels from the lookup rows, choosing the "2" column when the
 * language option is not "V".
 */
using System;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using SmReport;
using System.Windows.Controls.Primitives;
using Infragistics.Windows.Editors;

namespace Poth2
{
    /// <summary>
    /// Interaction logic for Poth2Loc.xaml
    /// </summary>
    public partial class Poth2Loc : FormFilter
    {
        /// <summary>
        /// Set only by a valid OK, so closing the window any other way leaves ShowDialog returning
        /// false.
        /// </summary>
        private bool bResult = false;
        /// <summary>
        /// Registered under the name "ReadOnlyMaDVCS" with Window as owner type, and defaults to
        /// true.
        /// </summary>
        public static readonly DependencyProperty MaDVCSProperty =
           DependencyProperty.Register("ReadOnlyMaDVCS", typeof(bool), typeof(Window),
               new PropertyMetadata(true));
         
        private StartUp g;
        public Poth2Loc()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Regenerates the grid's SQL on every read and returns only the first element of
        /// arrStrFilter.
        /// </summary>
        public string AdvanceFilter
        {
            get
            {
                GridSearch._GenerateSQLString();
                return GridSearch.arrStrFilter[0];
            }
        }
        public StartUp XuLy { get => g; set => g = value; }
        public bool isFirstLoad = true;
        
        /// <summary>
        /// Hide rather than Close keeps this instance and its entered values, so the same dialog
        /// can be shown again.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                //Tải lại dữ liệu
                if (!isFirstLoad)
                {
                    // GenSql runs before the browse reload, so the reload sees the updated filter.
                    XuLy.GenSql();
                    XuLy.oBrowse_CTRL_R(null, null);
                }
                bResult = true;
                this.Hide();
            }
        }
        /// <summary>
        /// Each check is guarded by bRes, so only the first failure shows a message and moves
        /// focus. The order is: start date empty, start date invalid, end date empty, end date
        /// invalid, then start later than end.
        /// </summary>
        private bool CheckValid()
        {
            bool bRes = true;
            DateTime oLockDate = Convert.ToDateTime(StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
            
            if (bRes && (txtNgay_ct1.Value == null || (txtNgay_ct1.Value != null && txtNgay_ct1.Value.ToString() == "")))
            {
                ExMessageBox.Show(1605, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                bRes = false;
                txtNgay_ct1.Focus();
            }
            if (bRes && !txtNgay_ct1.IsValueValid)
            {
                ExMessageBox.Show(1610, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                bRes = false;
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
            }

            if (bRes && (txtNgay_ct2.Value == null || (txtNgay_ct2.Value != null && txtNgay_ct2.Value.ToString() == "")))
            {
                ExMessageBox.Show(1620, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                bRes = false;
                txtNgay_ct2.Focus();
            }
            if (bRes && !txtNgay_ct2.IsValueValid)
            {
                ExMessageBox.Show(1625, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                bRes = false;
                txtNgay_ct2.SelectAll();
                txtNgay_ct2.Focus();
            }

            // Both dates are known to be present and valid here, e.g. start 10 and end 5 of the
            // same month fails with code 1635.
            if (bRes && (Convert.ToDateTime(txtNgay_ct1.Value) > Convert.ToDateTime(txtNgay_ct2.Value)))
            {
                ExMessageBox.Show(1635, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK,
                    MessageBoxImage.Information);
                bRes = false;
                txtNgay_ct1.Focus();
                txtNgay_ct1.SelectAll();
            }
            return bRes;
        }

        /// <summary>
        /// Declared with new, so it applies only when called through a Poth2Loc reference; a call
        /// through Window gets the base dialog and no flag.
        /// </summary>
        public new bool ShowDialog()
        {
            bResult = false;
            base.ShowDialog();
            return bResult;
        }
        public bool MaDVCS
        {
            get
            {
                return (bool)GetValue(MaDVCSProperty);
            }
            set
            {
                SetValue(MaDVCSProperty, value);
            }
        }
        #region override Function
        private void FrmPoth2Loc_Loaded(object sender, RoutedEventArgs e)
        {
            // The list in txtDsManx comes from the "parameter" field of the current command row.
            txtDsManx.Text = StartUp.drCommandInfo["parameter"].ToString();

            txtMa_vt.SearchInit();
            // SearchInit runs first so RowResult reflects the preset code; with no row found, the
            // name is cleared.
            txtTen_vt.Text = (txtMa_vt.RowResult == null)
                ? "" : ((StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V") ? txtMa_vt.RowResult["ten_vt"].ToString() : txtMa_vt.RowResult["ten_vt2"].ToString();
            txtMa_kh.SearchInit();
            txtTen_kh.Text = (txtMa_kh.RowResult == null)
                ? "" : ((StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V") ? txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString();

            txtMaKho.SearchInit();
            lblTenKho.Text = (txtMaKho.RowResult == null)
               ? "" : ((StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V") ? txtMaKho.RowResult["ten_kho"].ToString() : txtMaKho.RowResult["ten_kho2"].ToString();

            // Gives the search grid the system object, filter id and view name it uses when
            // AdvanceFilter builds SQL.
            GridSearch.SysObj = BindingSysObj;
            GridSearch.filterID = "Poth2";
            GridSearch.tableList = "v_Poth2";
            txtNgay_ct1.Focus();
        }

        #endregion

        /// <summary>
        /// XamComboEditor always counts as an Enter-passing control here; every other sender
        /// follows the base rule.
        /// </summary>
        protected override Boolean IsEnterToPassObject(Object sender)
        {
            if (sender is XamComboEditor)
                return true;
            else
                return base.IsEnterToPassObject(sender);
        }

        #region Autocompleted
        private void txtMa_kh_LostFocus(object sender, RoutedEventArgs e)
        {
            txtTen_kh.Text = (txtMa_kh.RowResult == null)
                ? "" : ((StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V") ? txtMa_kh.RowResult["ten_kh"].ToString() : txtMa_kh.RowResult["ten_kh2"].ToString();
        }

        private void txtMa_vt_LostFocus(object sender, RoutedEventArgs e)
        {
            txtTen_vt.Text = (txtMa_vt.RowResult == null)
                ? "" : ((StartupBase.SysObj.GetOption("M_LAN")).ToString() == "V") ? txtMa_vt.RowResult["ten_vt"].ToString() : txtMa_vt.RowResult["ten_vt2"].ToString();
        }
        /// <summary>
        /// Unlike the other two handlers, a non-empty code with no lookup row leaves the previous
        /// warehouse name in place; only an empty code clears it. The language test reads
        /// StartupBase.M_LAN instead of the M_LAN option.
        /// </summary>
        private void txtMaKho_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(txtMaKho.Text))
            {
                if (txtMaKho.RowResult != null)
                {
                    if (StartupBase.M_LAN == "V")
                        lblTenKho.Text = txtMaKho.RowResult["ten_kho"].ToString();
                    else
                        lblTenKho.Text = txtMaKho.RowResult["ten_kho2"].ToString();
                }
            }
            else
            {
                lblTenKho.Text = string.Empty;
            }
        }
        #endregion
    }
}

/*
 * Collects codes in five lookup boxes, checks the required ones, and on OK closes itself and
 * passes StartUp.CallReport a SQL condition string and the status from the bound DataTable. The
 * boxes form a cascade in the order ma_phan_he, ma_nh_nvu, ma_bac, ma_chuc_nang, ma_menu. Leaving
 * a box fills its name label from the chosen row and rebuilds the Filter condition of the boxes
 * after it. Each later list then only offers values that occur in dmcauhoi together with the
 * earlier choices.
 */
using DalnoLio;
using LorlaNor;
using SmReport4;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Smtrnghiem
{
    /// <summary>
    /// Interaction logic for FrmFilter.xaml
    /// </summary>
    public partial class FrmFilter : FormFilter
    {
        public bool isFirstLoad = true;
        /// <summary>
        /// Set by OnClosing whenever the window starts closing, whatever closed it.
        /// </summary>
        public bool iscloseWindow = false;
        public FrmFilter()
        {
            InitializeComponent();
        }

        private void FrmFilter_Loaded(object sender, RoutedEventArgs e)
        {
            // Background priority defers the focus request until after the Loaded handler and
            // pending layout work have run.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                txtma_phan_he.IsFocus = true;
            }));
            // Limits the first lookup to ma_phan_he values that have at least one row in dmcauhoi.
            txtma_phan_he.Filter = "exists(select * from dmcauhoi a where v_dmphanhe_1.ma_phan_he = a.ma_phan_he)";
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Set before base.OnClosing, so it is already true even if a Closing handler later
            // cancels the close.
            this.iscloseWindow = true;
            base.OnClosing(e);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string strAdvance = GetStringAdvance();
            // Read before validation: DataContext must be a DataTable whose first row holds an int
            // in status, or the cast or the index throws.
            int status = (int)(DataContext as DataTable).Rows[0]["status"];

            // On failure the window stays open, and CheckValid has already moved focus to the
            // empty box.
            if (CheckValid()) {
                // The dialog is closed first, so the report call runs after this window is gone.
                Close();
                StartUp.CallReport(strAdvance, status);
            }
        }
        /// <summary>
        /// Starts from the always-true 1=1 and appends one AND clause per non-empty box, so empty
        /// boxes add nothing. Doubling single quotes keeps each value inside its SQL literal.
        /// Example: ma_phan_he "AB" and ma_bac "O'K" with the rest empty give 1=1 AND ma_phan_he =
        /// 'AB' AND ma_bac = 'O''K'.
        /// </summary>
        public string GetStringAdvance()
        {
            string advStr = "1=1";
            if (!string.IsNullOrEmpty(txtma_phan_he.Text.Trim())) advStr += " AND ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_nh_nvu.Text.Trim())) advStr += " AND ma_nh_nvu = '" + txtma_nh_nvu.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_chuc_nang.Text.Trim())) advStr += " AND ma_chuc_nang = '" + txtma_chuc_nang.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_menu.Text.Trim())) advStr += " AND ma_menu = '" + txtma_menu.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_bac.Text.Trim())) advStr += " AND ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "'";
            return advStr;
        }
        /// <summary>
        /// Checks only ma_phan_he, ma_nh_nvu and ma_bac, in that order, so ma_chuc_nang and ma_menu
        /// may stay empty. The isvalid guard stops at the first empty box, so just one message
        /// appears and focus goes to that box.
        /// </summary>
        private bool CheckValid()
        {
            bool isvalid = true;

            if (isvalid && string.IsNullOrEmpty(txtma_phan_he.Text.Trim()))
            {
                ExMessageBox.Show(2490, "Phân hệ không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isvalid = false;
                txtma_phan_he.IsFocus = true;
            }

            if (isvalid && string.IsNullOrEmpty(txtma_nh_nvu.Text.Trim()))
            {
                ExMessageBox.Show(2495, "Nhóm nghiệp vụ không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isvalid = false;
                txtma_nh_nvu.IsFocus = true;
            }

            if (isvalid && string.IsNullOrEmpty(txtma_bac.Text.Trim()))
            {
                ExMessageBox.Show(2505, "Bậc không được để trống!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                isvalid = false;
                txtma_bac.IsFocus = true;
            }

            return isvalid;
        }
        private void txtma_kh_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Close also runs OnClosing, so iscloseWindow becomes true on cancel as well as on OK.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void txtma_phan_he_LostFocus(object sender, RoutedEventArgs e)
        {
            // No selected row clears the name. Otherwise M_LAN "V" picks the ten_phan_he column
            // and any other value picks ten_phan_he2. The other LostFocus handlers fill their
            // names the same way.
            if (txtma_phan_he.RowResult == null) txtten_phan_he.Text = "";
            else txtten_phan_he.Text = StartupBase.M_LAN == "V" ? txtma_phan_he.RowResult["ten_phan_he"].ToString() : txtma_phan_he.RowResult["ten_phan_he2"].ToString();

            // Every later box depends on ma_phan_he, so all four downstream filters are rebuilt
            // from the current texts. An empty upstream box puts a = '' test into the condition.
            txtma_nh_nvu.Filter = "ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "' AND exists(select 1 from dmcauhoi a where v_dmnhnvu.ma_nh_nvu = a.ma_nh_nvu)";
            txtma_bac.Filter = "exists(select 1 from dmcauhoi a where v_dmbac.ma_bac = a.ma_bac AND a.ma_nh_nvu = '" + txtma_nh_nvu.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "')";
            txtma_chuc_nang.Filter = "exists(select 1 from dmcauhoi a where v_dmchucnang.ma_chuc_nang = a.ma_chuc_nang AND a.ma_nh_nvu = '" + txtma_nh_nvu.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "')";
            // ma_chuc_nang is matched with LIKE and a trailing %, so it acts as a prefix. When it
            // is empty the pattern is '%', which accepts any non-null ma_chuc_nang.
            txtma_menu.Filter = "exists(select 1 from dmcauhoi a where v_dmmenu.ma_menu = a.ma_menu AND a.ma_nh_nvu = '" + txtma_nh_nvu.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "' AND a.ma_chuc_nang LIKE '" + txtma_chuc_nang.Text.Trim().Replace("'", "''") + "%'" + " AND a.ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "')";

        }

        /// <summary>
        /// Only the filters of ma_bac, ma_chuc_nang and ma_menu are rebuilt here, because the
        /// ma_nh_nvu filter depends on ma_phan_he alone.
        /// </summary>
        private void txtma_nh_nvu_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_nh_nvu.RowResult == null) txtten_nh_nvu.Text = "";
            else txtten_nh_nvu.Text = StartupBase.M_LAN == "V" ? txtma_nh_nvu.RowResult["ten_nh_nvu"].ToString() : txtma_nh_nvu.RowResult["ten_nh_nvu2"].ToString();

            txtma_bac.Filter = "exists(select 1 from dmcauhoi a where v_dmbac.ma_bac = a.ma_bac AND a.ma_nh_nvu = '" + txtma_nh_nvu.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "')";
            txtma_chuc_nang.Filter = "exists(select 1 from dmcauhoi a where v_dmchucnang.ma_chuc_nang = a.ma_chuc_nang AND a.ma_nh_nvu = '" + txtma_nh_nvu.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "')";
            txtma_menu.Filter = "exists(select 1 from dmcauhoi a where v_dmmenu.ma_menu = a.ma_menu AND a.ma_nh_nvu = '" + txtma_nh_nvu.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "' AND a.ma_chuc_nang LIKE '" + txtma_chuc_nang.Text.Trim().Replace("'", "''") + "%'" + " AND a.ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "')";

        }

        /// <summary>
        /// ma_menu is the only box whose filter uses ma_chuc_nang, so only its filter is rebuilt.
        /// </summary>
        private void txtma_chuc_nang_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_chuc_nang.RowResult == null) txtten_chuc_nang.Text = "";
            else txtten_chuc_nang.Text = StartupBase.M_LAN == "V" ? txtma_chuc_nang.RowResult["ten_chuc_nang"].ToString() : txtma_chuc_nang.RowResult["ten_chuc_nang2"].ToString();

            txtma_menu.Filter = "exists(select 1 from dmcauhoi a where v_dmmenu.ma_menu = a.ma_menu AND a.ma_nh_nvu = '" + txtma_nh_nvu.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "' AND a.ma_chuc_nang LIKE '" + txtma_chuc_nang.Text.Trim().Replace("'", "''") + "%'" + " AND a.ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "')";
        }

        /// <summary>
        /// ma_menu is last in the cascade, so leaving it only refreshes its name label.
        /// </summary>
        private void txtma_menu_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_menu.RowResult == null) txtten_menu.Text = "";
            else txtten_menu.Text = StartupBase.M_LAN == "V" ? txtma_menu.RowResult["ten_menu"].ToString() : txtma_menu.RowResult["ten_menu2"].ToString();

        }

        /// <summary>
        /// The ma_chuc_nang and ma_menu filters both test ma_bac, so those two are rebuilt here.
        /// </summary>
        private void txtma_bac_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtma_bac.RowResult == null) txtten_bac.Text = "";
            else txtten_bac.Text = StartupBase.M_LAN == "V" ? txtma_bac.RowResult["ten_bac"].ToString() : txtma_bac.RowResult["ten_bac2"].ToString();

            txtma_chuc_nang.Filter = "exists(select 1 from dmcauhoi a where v_dmchucnang.ma_chuc_nang = a.ma_chuc_nang AND a.ma_nh_nvu = '" + txtma_nh_nvu.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "')";
            txtma_menu.Filter = "exists(select 1 from dmcauhoi a where v_dmmenu.ma_menu = a.ma_menu AND a.ma_nh_nvu = '" + txtma_nh_nvu.Text.Trim().Replace("'", "''") + "'" + " AND a.ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "' AND a.ma_chuc_nang LIKE '" + txtma_chuc_nang.Text.Trim().Replace("'", "''") + "%'" + " AND a.ma_phan_he = '" + txtma_phan_he.Text.Trim().Replace("'", "''") + "')";
        }
    }
}

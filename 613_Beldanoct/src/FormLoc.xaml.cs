using System;
using System.Data;
using System.Windows;
using DalnoLio;
using SmReport4;

namespace Beldanoct
{
    /// <summary>
    /// Filter window of the check-results report, in the pattern of the Beldano filter
    /// (553_Beldano's FrmFilter): course (học phần), function (menu), level (bậc), user and the
    /// result layout (1 summary, 2 detail), bound to the StartUp's filter row. OK hides the window
    /// and hands the condition to StartUp.CallReport through Xuly; Cancel closes.
    /// </summary>
    public partial class FormLoc : FormFilter
    {
        public bool isFirstLoad = true;
        public StartUp Xuly { get; set; }

        public FormLoc()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
        }

        private void FormLoc_Loaded(object sender, RoutedEventArgs e)
        {
            txtma_hoc_phan.SearchInit();
            txtma_menu.SearchInit();
            txtma_bac.SearchInit();
            txtma_hoc_phan_LostFocus(null, null);
            txtma_menu_LostFocus(null, null);
            txtma_bac_LostFocus(null, null);
            txtma_hoc_phan.IsFocus = true;
        }

        /// <summary>
        /// "1=1" plus an exact match on each filled code (quotes doubled).
        /// </summary>
        public string GetStringAdvance()
        {
            string filter = "1=1";
            if (!string.IsNullOrEmpty(txtma_hoc_phan.Text.Trim()))
                filter += " AND ma_hoc_phan = '" + txtma_hoc_phan.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_menu.Text.Trim()))
                filter += " AND ma_menu = '" + txtma_menu.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_bac.Text.Trim()))
                filter += " AND ma_bac = '" + txtma_bac.Text.Trim().Replace("'", "''") + "'";
            if (!string.IsNullOrEmpty(txtma_nsd.Text.Trim()))
                filter += " AND ma_nsd = '" + txtma_nsd.Text.Trim().Replace("'", "''") + "'";
            return filter;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            int kieu;
            if (!int.TryParse(txtkieukq.Text.Trim(), out kieu))
            {
                ExMessageBox.Show(5, StartupBase.SysObj, "Chưa vào kiểu kết quả!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtkieukq.Focus();
                return;
            }
            string advance = GetStringAdvance();
            // Hide, not Close: CTRL_L shows the same window again.
            Hide();
            Xuly.CallReport(isFirstLoad, advance, kieu);
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtma_hoc_phan_LostFocus(object sender, RoutedEventArgs e)
        {
            txtten_hoc_phan.Text = txtma_hoc_phan.RowResult == null ? "" : txtma_hoc_phan.RowResult[StartupBase.M_LAN == "V" ? "ten_hoc_phan" : "ten_hoc_phan2"].ToString();
        }

        private void txtma_menu_LostFocus(object sender, RoutedEventArgs e)
        {
            txtten_menu.Text = txtma_menu.RowResult == null ? "" : txtma_menu.RowResult[StartupBase.M_LAN == "V" ? "bar" : "bar2"].ToString();
        }

        private void txtma_bac_LostFocus(object sender, RoutedEventArgs e)
        {
            txtten_bac.Text = txtma_bac.RowResult == null ? "" : txtma_bac.RowResult[StartupBase.M_LAN == "V" ? "ten_bac" : "ten_bac2"].ToString();
        }
    }
}

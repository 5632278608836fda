/*
 * Builds the per-tab toolbar buttons of the asset form and shows only the set that belongs to the
 * selected tab; it also copies a checkbox state into a value and asks a stored procedure for the
 * next detail ID. Each Init_*_Toolbar method adds collapsed buttons to the given panel and records
 * them in ItemList under the tab's Name. TabInfor_PreviewGotKeyboardFocus later passes those same
 * names to SetToolbarState to hide the old tab's buttons and show the new one's. The Init methods
 * therefore have to run before the user switches tabs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SmVoucherLib;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SmErrorLib;
// using SmReport.MsAccReports;
using SmDefine;

namespace GALMEVAN
{
    /// <summary>
    /// Interaction logic for fats_form.xaml
    /// </summary>
    public partial class FrmFATS : FormTrans
    {
        #region Toolbar
        /// <summary>
        /// Each button is inserted at index 1, so each later insert pushes the earlier ones right.
        /// Inserting Delete, then View, then Edit leaves the order Edit, View, Delete after
        /// whatever sits at index 0. The buttons start collapsed until their tab is selected.
        /// </summary>
        private void Init_tabThoikc_Toolbar(StackPanel parent)
        {
            ToolBarButton btnDel = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnDel", Text = "Xóa", ToolTip = "F8", ImagePath = "VoucherToolBarImages\\Delete.png", Visibility = System.Windows.Visibility.Collapsed };
            btnDel.Click += (s, e) => { EditThoikh(ActionTask.Delete); };
            parent.Children.Insert(1, btnDel);

            ToolBarButton btnView = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnView", Text = "Xem", ToolTip = "F2", ImagePath = "VoucherToolBarImages\\View.png", Visibility = System.Windows.Visibility.Collapsed };
            btnView.Click += (s, e) => { EditThoikh(ActionTask.View); };
            parent.Children.Insert(1, btnView);

            ToolBarButton btnEdit = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnEdit", Text = "Sửa", ToolTip = "F3", ImagePath = "VoucherToolBarImages\\Edit.png", Visibility = System.Windows.Visibility.Collapsed };
            btnEdit.Click += (s, e) => { EditThoikh(ActionTask.Edit); };
            parent.Children.Insert(1, btnEdit);

            // The key must match the TabItem Name that the focus handler looks up. The array order
            // only matters for toggling visibility, not for the on-screen order.
            ItemList.Add(tabThoikc.Name, new UIElement[] { btnView, btnEdit, btnDel });
        }

        /// <summary>
        /// Adds no buttons and registers no ItemList entry for this tab.
        /// </summary>
        private void Init_tiHT_Toolbar(StackPanel parent)
        {
        }
        
        /// <summary>
        /// Uses the same insert-at-1 pattern, so the final order is New, Edit, View, Delete. "TANG"
        /// and the increase grid are passed to handlers shared with the decrease tab, and that pair
        /// decides which kind of row they work on.
        /// </summary>
        private void Init_tabTanggtts_Toolbar(StackPanel parent)
        {
            ToolBarButton btnDel = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnDel", Text = "Xóa", ToolTip = "F8", ImagePath = "VoucherToolBarImages\\Delete.png", Visibility = System.Windows.Visibility.Collapsed };
            btnDel.Click += (s, e) => { Del_tg_ts(GrdCtTanggtts); };
            parent.Children.Insert(1, btnDel);

            ToolBarButton btnView = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnView", Text = "Xem", ToolTip = "F2", ImagePath = "VoucherToolBarImages\\View.png", Visibility = System.Windows.Visibility.Collapsed };
            btnView.Click += (s, e) => { Edit_tg_ts("TANG", GrdCtTanggtts, ActionTask.View); };
            parent.Children.Insert(1, btnView);

            ToolBarButton btnEdit = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnEdit", Text = "Sửa", ToolTip = "F3", ImagePath = "VoucherToolBarImages\\Edit.png", Visibility = System.Windows.Visibility.Collapsed };
            btnEdit.Click += (s, e) => { Edit_tg_ts("TANG", GrdCtTanggtts, ActionTask.Edit); };
            parent.Children.Insert(1, btnEdit);

            ToolBarButton btnNew = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnNew", Text = "Thêm", ToolTip = "F4", ImagePath = "VoucherToolBarImages\\AddNew.png", Visibility = System.Windows.Visibility.Collapsed };
            btnNew.Click += (s, e) => { New_tg_ts("TANG", GrdCtTanggtts); };
            parent.Children.Insert(1, btnNew);
            
            ItemList.Add(tabTanggtts.Name, new UIElement[] { btnView, btnEdit, btnDel, btnNew });
        }

        /// <summary>
        /// Mirrors the increase tab but passes "GIAM" and GrdCtGiamgtts to the same shared
        /// handlers.
        /// </summary>
        private void Init_tabGiamgtts_Toolbar(StackPanel parent)
        {
            ToolBarButton btnDel = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnDel", Text = "Xóa", ToolTip = "F8", ImagePath = "VoucherToolBarImages\\Delete.png", Visibility = System.Windows.Visibility.Collapsed };
            btnDel.Click += (s, e) => { Del_tg_ts(GrdCtGiamgtts); };
            parent.Children.Insert(1, btnDel);

            ToolBarButton btnView = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnView", Text = "Xem", ToolTip = "F2", ImagePath = "VoucherToolBarImages\\View.png", Visibility = System.Windows.Visibility.Collapsed };
            btnView.Click += (s, e) => { Edit_tg_ts("GIAM", GrdCtGiamgtts, ActionTask.View); };
            parent.Children.Insert(1, btnView);

            ToolBarButton btnEdit = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnEdit", Text = "Sửa", ToolTip = "F3", ImagePath = "VoucherToolBarImages\\Edit.png", Visibility = System.Windows.Visibility.Collapsed };
            btnEdit.Click += (s, e) => { Edit_tg_ts("GIAM", GrdCtGiamgtts, ActionTask.Edit); };
            parent.Children.Insert(1, btnEdit);

            ToolBarButton btnNew = new ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btnNew", Text = "Thêm", ToolTip = "F4", ImagePath = "VoucherToolBarImages\\AddNew.png", Visibility = System.Windows.Visibility.Collapsed };
            btnNew.Click += (s, e) => { New_tg_ts("GIAM", GrdCtGiamgtts); };
            parent.Children.Insert(1, btnNew);
            
            ItemList.Add(tabGiamgtts.Name, new UIElement[] { btnView, btnEdit, btnDel, btnNew });
        }
        #endregion
        
        /// <summary>
        /// Preview focus events fire on every focus move inside the tab control, not only when the
        /// tab changes. The comparison with olditem turns the repeats into no-ops.
        /// </summary>
        private void TabInfor_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var tbCtrl = sender as TabControl;
            TabItem newitem = (TabItem)tbCtrl.SelectedItem;
            if (newitem == null) return;

            if (olditem == newitem) return;

            // On the first call olditem is null, so only the new tab's buttons are shown.
            if (olditem != null) SetToolbarState(olditem.Name, Visibility.Collapsed);
            SetToolbarState(newitem.Name, Visibility.Visible);

            // Remembering the tab lets the next change collapse exactly the buttons that are
            // visible now.
            olditem = newitem;
        }

        private void chkSua_kh_ky_Checked(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and an indeterminate (null) state is stored as false. The
            // Unchecked handler runs the same line, so the value follows the checkbox both ways.
            IsCheckedSua_kh_ky.Value = chkSua_kh_ky.IsChecked ?? false;
        }

        private void chkSua_kh_ky_Unchecked(object sender, RoutedEventArgs e)
        {
            IsCheckedSua_kh_ky.Value = chkSua_kh_ky.IsChecked ?? false;
        }

        /// <summary>
        /// Returns the stored procedure's scalar for the given asset card as an int. If the result
        /// is null or DBNull, for example a card with no detail rows yet, numbering starts at 1.
        /// </summary>
        private int GetCtdmtsNextID(string so_the_ts)
        {
            SqlCommand cmd = new SqlCommand("GetCtdmtsNextID");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@so_the_ts", SqlDbType.VarChar).Value = so_the_ts;

            // Any value that is not null or DBNull goes to Convert.ToInt32. A value that cannot be
            // converted throws there instead of falling back to 1.
            object obj = Sql.ExcuteScalar(cmd);

            if (obj == null || obj == DBNull.Value)
                return 1;
            else
            {
                int res = Convert.ToInt32(obj);
                return res;
            }
        }
    }
}

/*
 * Lets the user assign lots to groups at one of three levels, writing the choice to both the
 * in-memory table and the dmlot table. It loads a list of group names and a grid of lot rows, then
 * filters both views from two shared fields: g_loai_nh picks which of nh_lot1, nh_lot2 or nh_lot3
 * is active, and g_ma_nh holds the selected group code. The user marks grid rows with Space, and
 * btnPhanNhom opens FrmPhanNhom to pick a group code. It then writes that code into every marked
 * row through updateVTIntoGroup, clears the marks and reapplies the filter. Both tables must be
 * loaded before any radio or list handler runs, because those handlers assume the tables exist.
 */
using System;
using System.Data;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using System.Windows.Input;
using SmErrorLib;
using LorlaNor;
using System.Data.SqlClient;

namespace Innhlot
{
    public partial class FrmDMPhanNhom : FormList
    {
        #region Ham khoi tao
        private string lang;
        private int g_loai_nh = 1;  // 1: Nh1. 2: Nh2, 3:Nh3
        /// <summary>
        /// An empty string selects the placeholder "ungrouped" entry added in loadListTenNhom, and
        /// the grid then shows lots whose active group column equals ''.
        /// </summary>
        private string g_ma_nh = "";
        private DataTable dtListTenNhom;
        private DataTable dtListVT;
        public FrmDMPhanNhom()
        {
            InitializeComponent();
            // Also stores the language option in lang, which loadListTenNhom later reads to choose
            // the display column; "V" selects ten_lot here, and any other value selects ten_lot2.
            colTenLot.Name = (lang = StartupBase.SysObj.GetOption("M_LAN").ToString()).Equals("V")
                ? "ten_lot"
                : "ten_lot2";
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            loadListTenNhom();
            loadListVT();
            // Set only after both loads so the rdoNhom1_Checked handler finds dtListTenNhom and
            // dtListVT already filled.
            rdoNhom1.IsChecked = true;
        }
        #endregion
        #region Ham xu ly load list--show data ra Listbox, Datagrid
        public void loadListTenNhom()
        {
            try
            {
                var _cmd = new SqlCommand();
                _cmd.CommandText = "Select loai_nh, ma_nh, ten_nh, ten_nh2 From v_dmnhlot order by loai_nh ASC";
                dtListTenNhom = StartupBase.SysObj.ExcuteReader(_cmd).Tables[0];
                // Placeholder row with loai_nh 0 and ma_nh "" lets the user select "no group" as a
                // target view; the ascending sort puts it ahead of any row with a higher loai_nh.
                dtListTenNhom.Rows.Add(0, "", "<Chưa phân nhóm>", "<Not grouping>");
                // With the startup values (1 and "") this becomes "loai_nh=1 or ma_nh = ''", so
                // the placeholder passes through its empty ma_nh.
                dtListTenNhom.DefaultView.RowFilter = "loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
                dtListTenNhom.DefaultView.Sort = "loai_nh ASC";
                lstNhomlot.ItemsSource = dtListTenNhom.DefaultView;
                lstNhomlot.DisplayMemberPath = lang.Equals("V") ? "ten_nh" : "ten_nh2";
                lstNhomlot.SelectedValuePath = "ma_nh";

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        public void loadListVT()
        {
            try
            {
                var _cmd = new SqlCommand();
                // is_check is a computed bit column that starts false on every row; it only holds
                // the user's marks in memory and is never written back.
                _cmd.CommandText = "Select cast(0 as bit) as is_check, ma_lot, ma_vt, ten_lot, ten_lot2, nh_lot1, nh_lot2, nh_lot3 from v_dmlot order by ma_vt, ma_lot";
                dtListVT = StartupBase.SysObj.ExcuteReader(_cmd).Tables[0];
                // Only values 1 to 3 set a filter; any other g_loai_nh leaves the view unfiltered.
                if (g_loai_nh == 1)
                {
                    dtListVT.DefaultView.RowFilter = "nh_lot1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListVT.DefaultView.RowFilter = "nh_lot2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListVT.DefaultView.RowFilter = "nh_lot3 = '" + g_ma_nh + "'";
                }
                GrdNhVt.DataSource = dtListVT.DefaultView;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Walks the whole table rather than the filtered view, so marks on rows hidden by the
        /// current filter are cleared as well.
        /// </summary>
        public void clearCheckBox()
        {
            for (int i = 0; i < dtListVT.Rows.Count; i++)
            {
                dtListVT.Rows[i]["is_check"] = false;
            }
        }
        #endregion
        #region Ham tinh toan va xu ly dorsarel viec
        /// <summary>
        /// Changes the group column for level loai_nh on one lot in two places. It changes row i of
        /// dtListVT, but only when that row's ma_vt and ma_lot match the arguments. It then runs a
        /// parameterized UPDATE on dmlot keyed by ma_lot and ma_vt. Any exception is logged and not
        /// rethrown, so the caller's loop goes on with the next row.
        /// </summary>
        public void updateVTIntoGroup(int loai_nh, string ma_nh, string ma_vt, string ma_lot, int i)
        {
            try
            {
                var _cmd = new SqlCommand();
                if (loai_nh == 1)
                {
                    // Changing the in-memory row lets the reapplied view filter move the lot out
                    // of the current group's list without reloading from the database.
                    if (dtListVT.Rows[i]["ma_vt"].ToString()==ma_vt && dtListVT.Rows[i]["ma_lot"].ToString() == ma_lot )
                        dtListVT.Rows[i]["nh_lot1"] = ma_nh;

                    _cmd.CommandText = "Update dmlot set nh_lot1=@nh_lot1 where ma_lot=@ma_lot AND ma_vt = @ma_vt";
                    _cmd.Parameters.Add("@nh_lot1", SqlDbType.VarChar).Value = ma_nh;
                    _cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
                    _cmd.Parameters.Add("@ma_lot", SqlDbType.VarChar).Value = ma_lot;
                }
                if (loai_nh == 2)
                {
                    if (dtListVT.Rows[i]["ma_vt"].ToString()==ma_vt && dtListVT.Rows[i]["ma_lot"].ToString() == ma_lot )
                        dtListVT.Rows[i]["nh_lot2"] = ma_nh;
                    _cmd.CommandText = "Update dmlot set nh_lot2=@nh_lot2 where ma_lot=@ma_lot AND ma_vt = @ma_vt";
                    _cmd.Parameters.Add("@nh_lot2", SqlDbType.VarChar).Value = ma_nh;
                    _cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
                    _cmd.Parameters.Add("@ma_lot", SqlDbType.VarChar).Value = ma_lot;
                }
                if (loai_nh == 3)
                {
                    if (dtListVT.Rows[i]["ma_vt"].ToString()==ma_vt && dtListVT.Rows[i]["ma_lot"].ToString() == ma_lot )
                        dtListVT.Rows[i]["nh_lot3"] = ma_nh;
                    _cmd.CommandText = "Update dmlot set nh_lot3=@nh_lot3 where ma_lot=@ma_lot AND ma_vt = @ma_vt";
                    _cmd.Parameters.Add("@nh_lot3", SqlDbType.VarChar).Value = ma_nh;
                    _cmd.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
                    _cmd.Parameters.Add("@ma_lot", SqlDbType.VarChar).Value = ma_lot;
                }
                StartupBase.SysObj.ExcuteNonQuery(_cmd);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        #endregion
        #region Cac hàm xử lý khi có sự kiện xảy ra
        private void lstNhomlot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index can be -1 while a filter change leaves nothing selected, and the guard
            // keeps SelectedValue from being read then.
            if (lstNhomlot.SelectedIndex >= 0)
            {
                // Marks made before the selection changes are kept, so rows marked under one group
                // stay marked after switching to another.
                g_ma_nh = lstNhomlot.SelectedValue.ToString();
                if (g_loai_nh == 1)
                {
                    dtListVT.DefaultView.RowFilter = "nh_lot1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListVT.DefaultView.RowFilter = "nh_lot2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListVT.DefaultView.RowFilter = "nh_lot3 = '" + g_ma_nh + "'";
                }
            }
        }

        /// <summary>
        /// Switching level resets the selection to the placeholder and clears all marks, so no
        /// marks from another level are carried into the next assignment.
        /// </summary>
        private void rdoNhom1_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 1;
            g_ma_nh = "";
            lstNhomlot.SelectedIndex = 0;
            // Adds "loai_nh = 0" so the placeholder stays visible whatever the level; for level 1
            // this gives "loai_nh = 0 or loai_nh=1 or ma_nh = ''".
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            // Shows the lots with no level-1 group, matching the placeholder selection.
            dtListVT.DefaultView.RowFilter = "nh_lot1 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        private void rdoNhom2_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 2;
            g_ma_nh = "";
            lstNhomlot.SelectedIndex = 0;
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListVT.DefaultView.RowFilter = "nh_lot2 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        private void rdoNhom3_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 3;
            g_ma_nh = "";
            lstNhomlot.SelectedIndex = 0;
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListVT.DefaultView.RowFilter = "nh_lot3 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        /// <summary>
        /// Runs the assignment. It points the dialog's lookup at the list for the current level,
        /// shows it modally and, only when the user confirms, writes the chosen code into each
        /// marked row.
        /// </summary>
        private void btnPhanNhom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ma_nh = string.Empty;
                FrmPhanNhom frm = new FrmPhanNhom();
                if (g_loai_nh == 1)
                {
                    frm.txtNhVt.ListID = "dmnhlot1";
                }
                if (g_loai_nh == 2)
                {
                    frm.txtNhVt.ListID = "dmnhlot2";
                }
                if (g_loai_nh == 3)
                {
                    frm.txtNhVt.ListID = "dmnhlot3";
                }
                // ShowDialog blocks until FrmPhanNhom closes, so IsNhan and RowResult are final
                // when read below.
                frm.ShowDialog();
                if (frm.IsNhan)
                {
                    if (frm.txtNhVt != null)
                    {
                        // If no row was chosen, ma_nh stays empty and the marked lots are written
                        // with '', which moves them to the ungrouped view.
                        if (frm.txtNhVt.RowResult != null)
                        {
                            ma_nh = frm.txtNhVt.RowResult["ma_nh"].ToString();
                        }    
                    }
                    
                    // The loop runs over all table rows, not just the visible ones, and passes the
                    // index so updateVTIntoGroup can change the same row it reads.
                    for (int i = 0; i < dtListVT.Rows.Count; i++)
                    {
                        if ((bool)dtListVT.Rows[i]["is_check"])
                        {
                            updateVTIntoGroup(g_loai_nh, ma_nh,dtListVT.Rows[i]["ma_vt"].ToString(), dtListVT.Rows[i]["ma_lot"].ToString(), i);
                        }
                    }
                }
                // Runs whether or not the dialog was confirmed, so a cancel also drops every mark.
                clearCheckBox();
                // Reapplying the filter refreshes the grid so lots just moved to another group
                // leave the current view.
                if (g_loai_nh == 1)
                {
                    dtListVT.DefaultView.RowFilter = "nh_lot1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListVT.DefaultView.RowFilter = "nh_lot2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListVT.DefaultView.RowFilter = "nh_lot3 = '" + g_ma_nh + "'";
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void btnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void GrdNhVt_PreviewKeyDown(object sender, KeyEventArgs e)

        {
            // ActiveRecord can be a record that is not a DataRecord, so the cast and the DataItem
            // check below guard the toggle.
            if (GrdNhVt.ActiveRecord == null) return;
            if (e.Key == Key.Space)
            {
                DataRecord record = GrdNhVt.ActiveRecord as DataRecord;
                DataRowView row = record == null ? null : record.DataItem as DataRowView;
                if (row != null)
                    row["is_check"] = !(bool)row["is_check"];
            }

        }
        #endregion
    }
}

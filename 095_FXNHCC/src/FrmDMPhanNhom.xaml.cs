/*
 * Assigns items from dmcc to groups from dmnhcc at one of three levels, each level stored in its
 * own column, nh_cc1 to nh_cc3. Loaded reads both tables into DataTables and then checks the first
 * radio button to pick level 1. The level (g_loai_nh) and the active group code (g_ma_nh) are
 * shared state that the handlers turn into RowFilters on the two views. The user activates a group
 * to list its items, ticks items, and either moves them to a group picked in FrmPhanNhom or clears
 * their group. Both actions go through updateTSIntoGroup, which writes the local row and the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using System.Data.OleDb;
using Infragistics.Windows.DataPresenter.Events;
using SmErrorLib;


namespace FXNHCC
{
    /// <summary>
    /// Interaction logic for FrmDMPhanNhom.xaml
    /// </summary>

    public partial class FrmDMPhanNhom : FormList
    {
        /// <summary>
        /// Its Value is set in Loaded to whether StartupBase.M_LAN is "V".
        /// </summary>
        CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Current group level, 1 to 3. It chooses which nh_cc column the filters and updates use.
        /// </summary>
        int g_loai_nh = 1;
        /// <summary>
        /// Code of the active group. Empty means the placeholder entry, so the grid lists items
        /// whose column at the current level is empty.
        /// </summary>
        string g_ma_nh = "";
        DataTable dtListTenNhom;
        DataTable dtListTS;
        public FrmDMPhanNhom()
        {
            InitializeComponent();
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            // Both tables must be loaded before rdoNhom1 is checked below, because its Checked
            // handler filters and clears them.
            this.loadListTenNhom();
            this.loadListTS();
            rdoNhom1.IsChecked = true;
            FormDMPhanNhom.Title = StartupBase.M_LAN.Equals("V") ? "Danh muc phan nhom dorsarel cu" : "List";

            Voucher_Lan0 = (CodeValueBindingObject)FormDMPhanNhom.FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");

        }

        public void loadListTenNhom()
        {
            try
            {
                var xSql = new SqlCommand();
                xSql.CommandText = "Select loai_nh, ma_nh, ten_nh,ten_nh2 From dmnhcc order by loai_nh ASC";

                dtListTenNhom = StartupBase.SysObj.ExcuteReader(xSql).Tables[0];
                // Adds a level-0 placeholder with an empty code, so items with no group at the
                // current level can be listed. It exists only in this DataTable.
                dtListTenNhom.Rows.Add(0, "", "<Chưa phân nhóm>", "<Not have grouping>");
                // With g_loai_nh 1 and g_ma_nh "", the filter is loai_nh=1 or ma_nh = '', which
                // keeps the level-1 groups plus the placeholder.
                dtListTenNhom.DefaultView.RowFilter = "loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
                dtListTenNhom.DefaultView.Sort = "loai_nh ASC";
                lstNhomTS.DataSource = dtListTenNhom.DefaultView;


            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }

        }

        public void loadListTS()
        {
            try
            {
                var xSql = new SqlCommand();
                // is_check is computed as a false bit in the query and only holds the user's ticks
                // in memory.
                xSql.CommandText = "Select cast(0 as bit) as is_check, ma_cc_me, ten_cc,ten_cc2, nh_cc1, nh_cc2, nh_cc3,loai_cc,ma_bpcc,ma_dvcs from dmcc order by ma_dvcs,loai_cc,ma_bpcc";

                dtListTS = StartupBase.SysObj.ExcuteReader(xSql).Tables[0];
                if (g_loai_nh == 1) { dtListTS.DefaultView.RowFilter = "nh_cc1 = '" + g_ma_nh + "'"; }
                if (g_loai_nh == 2) { dtListTS.DefaultView.RowFilter = "nh_cc2 = '" + g_ma_nh + "'"; }
                if (g_loai_nh == 3) { dtListTS.DefaultView.RowFilter = "nh_cc3 = '" + g_ma_nh + "'"; }

                GrdNhTs.DataSource = dtListTS.DefaultView;

            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }

        }

        public void clearCheckBox()
        {
            // Walks every table row, including rows hidden by the filter, because the assign and
            // cancel loops also read is_check on every row.
            for (int i = 0; i < dtListTS.Rows.Count; i++)
            {
                dtListTS.Rows[i]["is_check"] = false;
            }

        }


        /// <summary>
        /// Sets the group column for level loai_nh of item ma_cc_me to ma_nh, in table row i and in
        /// dmcc; an empty ma_nh ungroups the item. The local row changes only if row i holds that
        /// item code, while the UPDATE matches every dmcc row with that code. A failure is logged
        /// and the method returns, so the calling loops go on to the next item.
        /// </summary>
        public void updateTSIntoGroup(int loai_nh, string ma_nh, string ma_cc_me,int i)
        {
            try
            {
                var xSql = new SqlCommand();
                if (loai_nh == 1)
                {
                    if (dtListTS.Rows[i]["ma_cc_me"].ToString() == ma_cc_me)
                    {
                        dtListTS.Rows[i]["nh_cc1"] = ma_nh;
                    }
                    xSql.CommandText = "Update dmcc set nh_cc1=@nh_cc1 where ma_cc_me=@ma_cc_me";
                    xSql.Parameters.Add("@nh_cc1", SqlDbType.VarChar).Value = ma_nh;
                    xSql.Parameters.Add("@ma_cc_me", SqlDbType.VarChar).Value = ma_cc_me;
                }
                if (loai_nh == 2)
                {
                    if (dtListTS.Rows[i]["ma_cc_me"].ToString() == ma_cc_me)
                    {
                        dtListTS.Rows[i]["nh_cc2"] = ma_nh;
                    }
                    xSql.CommandText = "Update dmcc set nh_cc2=@nh_cc2 where ma_cc_me=@ma_cc_me";
                    xSql.Parameters.Add("@nh_cc2", SqlDbType.VarChar).Value = ma_nh;
                    xSql.Parameters.Add("@ma_cc_me", SqlDbType.VarChar).Value = ma_cc_me;
                }
                if (loai_nh == 3)
                {
                    if (dtListTS.Rows[i]["ma_cc_me"].ToString() == ma_cc_me)
                    {
                        dtListTS.Rows[i]["nh_cc3"] = ma_nh;
                    }
                    xSql.CommandText = "Update dmcc set nh_cc3=@nh_cc3 where ma_cc_me=@ma_cc_me";
                    xSql.Parameters.Add("@nh_cc3", SqlDbType.VarChar).Value = ma_nh;
                    xSql.Parameters.Add("@ma_cc_me", SqlDbType.VarChar).Value = ma_cc_me;
                }
                StartupBase.SysObj.ExcuteNonQuery(xSql);


            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }

        }
        #region Events
        private void lstNhomTS_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            try
            {
                if (lstNhomTS.ActiveRecord != null)
                {
                    // Stores the chosen group's code and re-filters the grid to that group's items
                    // at the current level; the placeholder gives an empty code.
                    g_ma_nh = (lstNhomTS.ActiveRecord as DataRecord).Cells["ma_nh"].Value.ToString();
                    if (g_loai_nh == 1) { dtListTS.DefaultView.RowFilter = "nh_cc1 = '" + g_ma_nh + "'"; }
                    if (g_loai_nh == 2) { dtListTS.DefaultView.RowFilter = "nh_cc2 = '" + g_ma_nh + "'"; }
                    if (g_loai_nh == 3) { dtListTS.DefaultView.RowFilter = "nh_cc3 = '" + g_ma_nh + "'"; }
                }
            }
            catch (Exception) { }
        }
        private void rdoNhom1_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 1;
            g_ma_nh = "";
            // Queued at Background priority, so the activation runs after higher-priority
            // dispatcher work such as binding and layout; this handler first fires from Loaded
            // itself.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                lstNhomTS.ActiveRecord = lstNhomTS.Records[0];
            }));
            // Level 0 stays in the filter so the placeholder is listed beside the chosen level's
            // groups.
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh="+g_loai_nh+" or ma_nh = '" + g_ma_nh + "'";
            dtListTS.DefaultView.RowFilter = "nh_cc1 = '" + g_ma_nh + "'";
            // Ticks made at the previous level are dropped so they are not applied at the new
            // level.
            clearCheckBox();
        }
        private void rdoNhom2_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 2;
            g_ma_nh = "";
            lstNhomTS.ActiveRecord = lstNhomTS.Records[0];
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListTS.DefaultView.RowFilter = "nh_cc2 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        private void rdoNhom3_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 3;
            g_ma_nh = "";
            lstNhomTS.ActiveRecord = lstNhomTS.Records[0];
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListTS.DefaultView.RowFilter = "nh_cc3 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        private void btnPhanNhom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stays empty if the dialog returns no lookup row; OK then ungroups the ticked
                // items, just as cancel-grouping does.
                var ma_nh_ts="";
                FrmPhanNhom frm = new FrmPhanNhom();
                if (g_loai_nh == 1) { frm.txtNhCc.ListID = "dmnhcc1"; }
                if (g_loai_nh == 2) { frm.txtNhCc.ListID = "dmnhcc2"; }
                if (g_loai_nh == 3) { frm.txtNhCc.ListID = "dmnhcc3"; }

                frm.ShowDialog();

                // When the dialog was not closed through OK, nothing is written, but the ticks are
                // still cleared below.
                if (frm.IsNhan == true)
                {
                    if (frm.txtNhCc != null && frm.txtNhCc.RowResult != null)
                    {
                        ma_nh_ts = frm.txtNhCc.RowResult["ma_nh"].ToString();
                    }

                    // Every ticked row in the table is updated, visible or not. The row index is
                    // passed so the in-memory copy changes along with the database.
                    for (int i = 0; i < dtListTS.Rows.Count; i++)
                    {
                        if ((bool)dtListTS.Rows[i]["is_check"] == true)
                        {
                            updateTSIntoGroup(g_loai_nh, ma_nh_ts, dtListTS.Rows[i]["ma_cc_me"].ToString(),i);
                        }
                    }

                }
                clearCheckBox();
                // Re-applying the current level's filter keeps the grid on the active group. For
                // example, at level 2 with group A active, items just moved to group B now have
                // nh_cc2 = 'B' and drop out of view.
                if (g_loai_nh == 1) { dtListTS.DefaultView.RowFilter = "nh_cc1 = '" + g_ma_nh + "'"; }
                if (g_loai_nh == 2) { dtListTS.DefaultView.RowFilter = "nh_cc2 = '" + g_ma_nh + "'"; }
                if (g_loai_nh == 3) { dtListTS.DefaultView.RowFilter = "nh_cc3 = '" + g_ma_nh + "'"; }

            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }
        }

        private void btnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnHuyPhanNhom_Click(object sender, RoutedEventArgs e)
        {
            // Answering No, which is also the default button, leaves every grouping unchanged.
            if (ExMessageBox.Show(1145, StartupBase.SysObj, "Có chắn chắn hủy phân nhóm không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            for (int i = 0; i < dtListTS.Rows.Count; i++)
            {
                if ((bool)dtListTS.Rows[i]["is_check"] == true)
                {
                    // The empty code clears the item's group at the current level, so the item
                    // then appears under the placeholder entry.
                    updateTSIntoGroup(g_loai_nh, string.Empty, dtListTS.Rows[i]["ma_cc_me"].ToString(),i);
                }
            }
            clearCheckBox();
            if (g_loai_nh == 1) { dtListTS.DefaultView.RowFilter = "nh_cc1 = '" + g_ma_nh + "'"; }
            if (g_loai_nh == 2) { dtListTS.DefaultView.RowFilter = "nh_cc2 = '" + g_ma_nh + "'"; }
            if (g_loai_nh == 3) { dtListTS.DefaultView.RowFilter = "nh_cc3 = '" + g_ma_nh + "'"; }
        }



        #endregion
      }
}

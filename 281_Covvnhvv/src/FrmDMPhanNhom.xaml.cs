/*
 * Lets the user sort the projects in dmvv into groups from dmnhvv, for one of three group types at
 * a time. A radio button sets the group type, and the list box shows that type's groups plus an
 * in-memory ungrouped entry. Choosing an entry filters the project grid to projects whose nh_vv1,
 * nh_vv2 or nh_vv3 column, matching the type, holds that group code. Ticked projects are moved
 * through a dialog, which writes each one to the database and to the loaded table. All handlers
 * share the two tables and the fields g_loai_nh and g_ma_nh, so both tables must be loaded before
 * any selection or radio event runs.
 */
using System;
using System.Windows;
using System.Data;
using System.Windows.Controls;
using SmErrorLib;
using LorlaNor;
using System.Data.SqlClient;

namespace Covvnhvv
{
    
    public partial class FrmDMPhanNhom : JalroTra.FormList
    {
        private DataTable dtListTenNhom;
        private DataTable dtListVV;
        private JalroTra.CodeValueBindingObject Voucher_Lan0;
        /// <summary>
        /// Current group type, 1 to 3, set by the radio buttons; it picks which nh_vv column the
        /// filters and updates use.
        /// </summary>
        int g_loai_nh = 1;
        /// <summary>
        /// Code of the group picked in the list box; the empty string means the ungrouped entry, so
        /// the grid then shows projects whose column for the current type is empty.
        /// </summary>
        string  g_ma_nh = "";

        public FrmDMPhanNhom()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            // Both tables are loaded before the radio button is checked, because its Checked
            // handler sets row filters on them.
            loadListTenNhom();
            loadListVV();
            
            rdoNhom1.IsChecked = true;

            // The resource flag is true only when the interface language is V.
            this.Voucher_Lan0 = (JalroTra.CodeValueBindingObject)this.FindResource("Voucher_Lan0");
            this.Voucher_Lan0.Value = JalroTra.StartupBase.M_LAN.Equals("V");
        }
        public void loadListTenNhom()
        {
            try
            {
                SqlCommand cmd1 = new SqlCommand();
                cmd1.CommandText = "Select loai_nh, ma_nh, ten_nh,ten_nh2 From dmnhvv order by loai_nh ASC";
                dtListTenNhom = JalroTra.StartupBase.SysObj.ExcuteReader(cmd1).Tables[0];

                // This row exists only in memory, with type 0 and an empty code, and stands for
                // ungrouped projects: picking it lists projects with an empty code for the current
                // type.
                dtListTenNhom.Rows.Add( new object[] {0, "", "<Chưa phân nhóm>","<Empty>"});

                // With g_loai_nh 1 and g_ma_nh empty, the filter reads loai_nh=1 or ma_nh = '',
                // which keeps the type 1 groups and the ungrouped row.
                dtListTenNhom.DefaultView.RowFilter = "loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
                dtListTenNhom.DefaultView.Sort = "loai_nh ASC";
                lstNhomVV.ItemsSource = dtListTenNhom.DefaultView;

                lstNhomVV.DisplayMemberPath = JalroTra.StartupBase.M_LAN.Equals("V") ? "ten_nh" : "ten_nh2";
                lstNhomVV.SelectedValuePath = "ma_nh";

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public void loadListVV()
        {
            try
            {
                SqlCommand cmd2 = new SqlCommand();
                // is_check is a bit set to 0, so the grid gets a tick box for each project that
                // starts cleared and lives only in memory.
                cmd2.CommandText = "Select cast(0 as bit) as is_check, ma_vv, ten_vv,ten_vv2, nh_vv1, nh_vv2, nh_vv3 from dmvv";
                dtListVV = JalroTra.StartupBase.SysObj.ExcuteReader(cmd2).Tables[0];

                // Only the column for the current type is filtered; at load this shows projects
                // whose code there equals g_ma_nh.
                if(g_loai_nh == 1){
                    dtListVV.DefaultView.RowFilter = "nh_vv1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListVV.DefaultView.RowFilter = "nh_vv2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListVV.DefaultView.RowFilter = "nh_vv3 = '" + g_ma_nh + "'";
                }

                dtListVV.DefaultView.Sort = "ma_vv";
                GrdNhvv.DataSource = dtListVV.DefaultView;
                

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Clears the ticks on every row of the table, including rows hidden by the filter.
        /// </summary>
        public void clearCheckBox()
        {
            for (int i = 0; i < dtListVV.Rows.Count; i++)
            {
                dtListVV.Rows[i]["is_check"] = false;
            }
        }

        /// <summary>
        /// i is the project's row index in dtListVV. The loaded row changes only when its ma_vv
        /// matches, while the database row is updated by code either way. Errors are logged here,
        /// so one failing project does not stop the caller's loop.
        /// </summary>
        public void updateVVIntoGroup(int loai_nh, string ma_nh, string ma_vv, int i)
        {
            try
            {
                SqlCommand cmd3 = new SqlCommand();

                if (loai_nh == 1)
                {
                    if (dtListVV.Rows[i]["ma_vv"].ToString() == ma_vv)
                    {
                        dtListVV.Rows[i]["nh_vv1"] = ma_nh;
                    }
                    cmd3.CommandText = "Update dmvv set nh_vv1=@nh_vv1 where ma_vv=@ma_vv";
                    cmd3.Parameters.Add("@nh_vv1", SqlDbType.VarChar).Value = ma_nh;
                    cmd3.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                }
                if (loai_nh == 2)
                {
                    if (dtListVV.Rows[i]["ma_vv"].ToString() == ma_vv)
                    {
                        dtListVV.Rows[i]["nh_vv2"] = ma_nh;
                    }
                    cmd3.CommandText = "Update dmvv set nh_vv2=@nh_vv2 where ma_vv=@ma_vv";
                    cmd3.Parameters.Add("@nh_vv2", SqlDbType.VarChar).Value = ma_nh;
                    cmd3.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                }
                if (loai_nh == 3)
                {
                    if (dtListVV.Rows[i]["ma_vv"].ToString() == ma_vv)
                    {
                        dtListVV.Rows[i]["nh_vv3"] = ma_nh;
                    }
                    cmd3.CommandText = "Update dmvv set nh_vv3=@nh_vv3 where ma_vv=@ma_vv";
                    cmd3.Parameters.Add("@nh_vv3", SqlDbType.VarChar).Value = ma_nh;
                    cmd3.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = ma_vv;
                }
                JalroTra.StartupBase.SysObj.ExcuteNonQuery(cmd3);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private void lstNhomVV_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstNhomVV.SelectedIndex < 0) return;
            // Ticks from the previous group are dropped so hidden projects are not moved.
            clearCheckBox();
            g_ma_nh = lstNhomVV.SelectedValue.ToString();
            
            // The grid filter is rebuilt from the new group code, on the column for the current
            // type.
            if (g_loai_nh == 1)
            {
                dtListVV.DefaultView.RowFilter = "nh_vv1 = '" + g_ma_nh + "'";
            }
            if (g_loai_nh == 2)
            {
                dtListVV.DefaultView.RowFilter = "nh_vv2 = '" + g_ma_nh + "'";
            }
            if (g_loai_nh == 3)
            {
                dtListVV.DefaultView.RowFilter = "nh_vv3 = '" + g_ma_nh + "'";
            }
        }

        private void rdoNhom1_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 1;
            g_ma_nh = "";
            // Switching type resets to the ungrouped state: the code is emptied, the first list
            // entry is selected, and both filters are rebuilt for the new type.
            lstNhomVV.SelectedIndex = 0;
            // Unlike the filter at load, this one names type 0 explicitly, so the ungrouped row
            // stays listed whatever its code.
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListVV.DefaultView.RowFilter = "nh_vv1 = '"+g_ma_nh+"'";
            // Ticks are cleared because they were set in the previous type's view.
            clearCheckBox();
        }

        private void rdoNhom2_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 2;
            g_ma_nh = "";
            lstNhomVV.SelectedIndex = 0;
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListVV.DefaultView.RowFilter = "nh_vv2 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        private void rdoNhom3_Checked(object sender, RoutedEventArgs e)
        {
            // Same steps as rdoNhom1_Checked, for the third group type and nh_vv3.
            g_loai_nh = 3;
            g_ma_nh = "";
            lstNhomVV.SelectedIndex = 0;
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListVV.DefaultView.RowFilter = "nh_vv3 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        private void btnPhanNhom_Click(object sender, RoutedEventArgs e)
        {
        
            try
            {
                string ma_nh = "";
                FrnPhanNhom frmPhanNhom = new FrnPhanNhom();
                if (JalroTra.StartupBase.M_LAN != "V") frmPhanNhom.Title = "Project group";
                if (g_loai_nh == 1)
                {
                    // The dialog's lookup list is chosen by type, so only groups of the current
                    // type can be picked.
                    frmPhanNhom.txtNhvv.ListID = "dmnhvv1";
                }
                if (g_loai_nh == 2)
                {
                    frmPhanNhom.txtNhvv.ListID = "dmnhvv2";
                }
                if (g_loai_nh == 3)
                {
                    frmPhanNhom.txtNhvv.ListID = "dmnhvv3";
                }
                frmPhanNhom.ShowDialog();
                // Ticked projects are updated only when IsNhan is true after the dialog closes.
                if (frmPhanNhom.IsNhan)
                {
                    if (frmPhanNhom.txtNhvv != null)
                    {
                        if (frmPhanNhom.txtNhvv.RowResult != null)
                        {
                            // If no row was picked, ma_nh stays empty and the ticked projects are
                            // written with an empty code, which places them under the ungrouped
                            // entry.
                            ma_nh = frmPhanNhom.txtNhvv.RowResult["ma_nh"].ToString();
                        }
                    }

                    for (int i = 0; i < dtListVV.Rows.Count; i++)
                    {
                        // This scans the whole table, not the filtered view. No ticks remain on
                        // projects of another group, because choosing a different group clears
                        // them.
                        if ((bool)dtListVV.Rows[i]["is_check"])
                        {
                            updateVVIntoGroup(g_loai_nh, ma_nh, dtListVV.Rows[i]["ma_vv"].ToString(), i);

                        }
                    }
                }
                // Ticks are cleared even when IsNhan was false.
                clearCheckBox();
                // Reapplying the filter for the still-selected group refreshes the grid, so
                // projects just moved to another group drop out of view.
                if (g_loai_nh == 1)
                {
                    dtListVV.DefaultView.RowFilter = "nh_vv1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListVV.DefaultView.RowFilter = "nh_vv2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListVV.DefaultView.RowFilter = "nh_vv3 = '" + g_ma_nh + "'";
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
    }
}

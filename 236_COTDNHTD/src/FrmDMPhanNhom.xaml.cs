/*
 * Lets the user assign free-field items to groups at one of three levels. A radio button picks the
 * level. The left list shows that level's groups plus a placeholder for ungrouped items, and the
 * grid shows the items whose level column matches the selected group code. The fields g_loai_nh
 * and g_ma_nh carry that choice between handlers, and the filters are rebuilt from them, so both
 * tables must be loaded before the radio handlers run. Reassigning opens the group picker dialog
 * and writes the chosen code to each checked item, both in memory and in the database.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using JalroTra;
using SmErrorLib;
using System.Data;
using LordeVik;
using LorlaNor;


namespace COTDNHTD
{
    /// <summary>
    /// Interaction logic for FrmDMPhanNhom.xaml
    /// </summary>
    public partial class FrmDMPhanNhom : FormList
    {

        /// <summary>
        /// Groups of every level, filtered per level through its DefaultView; it also holds one
        /// placeholder row that is added in memory only.
        /// </summary>
        private DataTable dtListTenNhom = null;
        /// <summary>
        /// Free-field items with a check column and one group code column per level; the grid binds
        /// to its DefaultView.
        /// </summary>
        private DataTable dtListTD = null;
        private CodeValueBindingObject Voucher_Lan0;

        /// <summary>
        /// Current group level, 1 to 3; it picks which nh_td column the filters and updates use.
        /// </summary>
        private int g_loai_nh = 1;
        /// <summary>
        /// Code of the selected group; empty means the ungrouped placeholder.
        /// </summary>
        private string g_ma_nh = "";
        public FrmDMPhanNhom()
        {
            InitializeComponent();

            SysFunc.LoadIcon(this);
        }

        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            // Both tables must exist before the radio button is checked below, because its Checked
            // handler sets filters on both of them.
            loadListTenNhom();
            loadListTD();
            rdoNhom1.IsChecked = true;
            // The conditional binds looser than the concatenation, so only the English title gets
            // the Tudo text; with Tudo "A" the title reads "Free field A group list ".
            this.FormDMPhanNhom.Title = StartupBase.M_LAN.Equals("V") ? "Danh muc phan nhom tu do " : "Free field " + (StartUp.Tudo.Equals("") ? "" : StartUp.Tudo + " ") + "group list ";

            // Found by key in the form's resources; its Value becomes true only when the language
            // code is V.
            Voucher_Lan0 = (CodeValueBindingObject)this.FormDMPhanNhom.FindResource("Voucher_Lan0");
            Voucher_Lan0.Value = StartupBase.M_LAN.Equals("V");
        }
        /// <summary>
        /// Reads every group ordered by level, appends a placeholder with level 0 and an empty
        /// code, and binds the list to the filtered, sorted view, showing the first or second name
        /// by language.
        /// </summary>
        public void loadListTenNhom()
        {
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Select loai_nh, ma_nh, ten_nh,ten_nh2 From " + StartUp.SqlTableName + " order by loai_nh ASC";
                dtListTenNhom = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                // Them vao <Chua phan nhom>
                dtListTenNhom.Rows.Add(new object[] { 0, "", "<Chưa phân nhóm>", "<Not have grouping>" });
                // The ma_nh clause lets the placeholder through: with the initial empty g_ma_nh,
                // level 1 shows its own groups plus the placeholder, which sorts first because its
                // level is 0.
                dtListTenNhom.DefaultView.RowFilter = "loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
                dtListTenNhom.DefaultView.Sort = "loai_nh ASC";
                lstNhomTD.ItemsSource = dtListTenNhom.DefaultView;
                lstNhomTD.DisplayMemberPath = StartupBase.M_LAN.Equals("V") ? "ten_nh" : "ten_nh2";
                lstNhomTD.SelectedValuePath = "ma_nh";
            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }
        }
        /// <summary>
        /// Reloads all items with is_check false, then filters the view to the current group code
        /// in the current level's column; a level outside 1 to 3 leaves the new view unfiltered.
        /// </summary>
        public void loadListTD()
        {
            try
            {
                SqlCommand cmd = new SqlCommand();

                // is_check is a computed bit, so the grid gets an editable bool column that lives
                // only in memory and is never written back.
                cmd.CommandText = "Select cast(0 as bit) as is_check, ma_td, ten_td,ten_td2, nh_td1, nh_td2, nh_td3 from " + StartUp.TableName;

                dtListTD = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

                if (g_loai_nh == 1)
                {
                    dtListTD.DefaultView.RowFilter = "nh_td1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListTD.DefaultView.RowFilter = "nh_td2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListTD.DefaultView.RowFilter = "nh_td3 = '" + g_ma_nh + "'";
                }

                GrdNHTD.DataSource = dtListTD.DefaultView;

            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }
        }

        /// <summary>
        /// Unchecks every row in the table, including rows hidden by the current filter, so ticks
        /// never carry over to another level or group.
        /// </summary>
        public void clearCheckBox()
        {
            for (int i = 0; i < dtListTD.Rows.Count; i++)
            {
                dtListTD.Rows[i]["is_check"] = false;
            }

        }

        /// <summary>
        /// Moves one item to group ma_nh at level loai_nh. It mirrors the change into in-memory row
        /// i when that row's code matches ma_td, then runs a parameterized update of that level's
        /// column keyed by ma_td. Errors are logged and swallowed, so a caller looping over rows
        /// goes on with the next one.
        /// </summary>
        public void updateTSIntoGroup(int loai_nh, string ma_nh, string ma_td, int i)
        {
            try
            {
                SqlCommand cmd = new SqlCommand();

                if (loai_nh == 1)
                {
                    // i indexes dtListTD.Rows, not the filtered view; the code check keeps a
                    // mismatched index from changing the wrong row.
                    if (dtListTD.Rows[i]["ma_td"].ToString() == ma_td)
                    {
                        dtListTD.Rows[i]["nh_td1"] = ma_nh;
                    }

                    cmd.CommandText = "Update " + StartUp.TableName + " set nh_td1=@nh_td1 where ma_td=@ma_td";
                    cmd.Parameters.Add("@nh_td1", SqlDbType.VarChar).Value = ma_nh;
                    cmd.Parameters.Add("@ma_td", SqlDbType.VarChar).Value = ma_td;
                }
                if (loai_nh == 2)
                {
                    if (dtListTD.Rows[i]["ma_td"].ToString() == ma_td)
                    {
                        dtListTD.Rows[i]["nh_td2"] = ma_nh;
                    }

                    cmd.CommandText = "Update " + StartUp.TableName + " set nh_td2=@nh_td2 where ma_td=@ma_td";
                    cmd.Parameters.Add("@nh_td2", SqlDbType.VarChar).Value = ma_nh;
                    cmd.Parameters.Add("@ma_td", SqlDbType.VarChar).Value = ma_td;
                }
                if (loai_nh == 3)
                {
                    if (dtListTD.Rows[i]["ma_td"].ToString() == ma_td)
                    {
                        dtListTD.Rows[i]["nh_td3"] = ma_nh;
                    }

                    cmd.CommandText = "Update " + StartUp.TableName + " set nh_td3=@nh_td3 where ma_td=@ma_td";
                    cmd.Parameters.Add("@nh_td3", SqlDbType.VarChar).Value = ma_nh;
                    cmd.Parameters.Add("@ma_td", SqlDbType.VarChar).Value = ma_td;
                }
                StartupBase.SysObj.ExcuteNonQuery(cmd);
            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }
        }

        private void lstNhomTD_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With nothing selected the index is -1, and the grid filter is left as it is.
            if (lstNhomTD.SelectedIndex >= 0)
            {
                // SelectedValue is the ma_nh of the chosen row, per SelectedValuePath.
                g_ma_nh = lstNhomTD.SelectedValue.ToString();

                if (g_loai_nh == 1)
                {
                    dtListTD.DefaultView.RowFilter = "nh_td1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListTD.DefaultView.RowFilter = "nh_td2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListTD.DefaultView.RowFilter = "nh_td3 = '" + g_ma_nh + "'";
                }
            }
        }

        /// <summary>
        /// Switches to level 1 and starts on the ungrouped placeholder. The group filter always
        /// admits level 0, so the placeholder stays at index 0 of the level-sorted view, and the
        /// grid shows the items whose nh_td1 is empty.
        /// </summary>
        private void rdoNhom1_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 1;
            g_ma_nh = "";

            // Selecting index 0 can raise SelectionChanged, which then sets g_ma_nh to that row's
            // code before the filters below use it.
            lstNhomTD.SelectedIndex = 0;
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListTD.DefaultView.RowFilter = "nh_td1 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        /// <summary>
        /// Same steps as the level 1 handler, for level 2 and column nh_td2.
        /// </summary>
        private void rdoNhom2_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 2;
            g_ma_nh = "";

            lstNhomTD.SelectedIndex = 0;
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListTD.DefaultView.RowFilter = "nh_td2 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        /// <summary>
        /// Same steps as the level 1 handler, for level 3 and column nh_td3.
        /// </summary>
        private void rdoNhom3_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 3;
            g_ma_nh = "";

            lstNhomTD.SelectedIndex = 0;
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListTD.DefaultView.RowFilter = "nh_td3 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        /// <summary>
        /// Opens the picker on the current level's group view; at level 2, for example, ListID is
        /// sqlTableView followed by 2. On OK, each checked row in the whole table, visible or not,
        /// gets the picked code. If no group was picked the code stays empty, and the items become
        /// ungrouped. Ticks are cleared and the level filter is reapplied whether the dialog was
        /// confirmed or not.
        /// </summary>
        private void btnPhanNhom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ma_nh = string.Empty;
                FrmPhanNhom _frmPhanNhom = new FrmPhanNhom();
                _frmPhanNhom.txtNHTD.ListID = StartUp.sqlTableView + g_loai_nh;
                _frmPhanNhom.ShowDialog();
                if (_frmPhanNhom.IsNhan)
                {
                    if (_frmPhanNhom.txtNHTD != null)
                    {
                        if (_frmPhanNhom.txtNHTD.RowResult != null)
                        {
                            ma_nh = _frmPhanNhom.txtNHTD.RowResult["ma_nh"].ToString();
                        }
                    }
                    // Loops over the table rather than the view, so the index passed on matches
                    // dtListTD.Rows.
                    for (int i = 0; i < dtListTD.Rows.Count; i++)
                    {
                        if ((bool)dtListTD.Rows[i]["is_check"] == true)
                        {
                            updateTSIntoGroup(g_loai_nh, ma_nh, dtListTD.Rows[i]["ma_td"].ToString(), i);
                        }
                    }
                }
                clearCheckBox();

                if (g_loai_nh == 1)
                {
                    dtListTD.DefaultView.RowFilter = "nh_td1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListTD.DefaultView.RowFilter = "nh_td2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListTD.DefaultView.RowFilter = "nh_td3 = '" + g_ma_nh + "'";
                }
            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }
        }

        /// <summary>
        /// Closes without any further save, since each reassignment was written when it was made.
        /// </summary>
        private void btnThoat_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

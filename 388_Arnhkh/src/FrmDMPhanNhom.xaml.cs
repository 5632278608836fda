/*
 * Lets the user put customers into groups of one of three group types. Group rows from dmnhkh and
 * customer rows from dmkh are loaded once into two DataTables. Views of those tables are then
 * filtered in memory by the shared fields g_loai_nh (the current type) and g_ma_nh (the selected
 * group code). The radio handlers switch the type, the list selection picks the group, and the
 * assign button writes a chosen group code to every checked customer, both in the database and in
 * the cached table. Both tables must be loaded before any radio or list handler runs, because
 * those handlers read them without null checks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;

namespace Arnhkh
{
    /// <summary>
    /// Interaction logic for FrmDMPhanNhom.xaml
    /// </summary>
    public partial class FrmDMPhanNhom : FormList
    {
        public FrmDMPhanNhom()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }
        /// <summary>
        /// Cache of all group rows plus one added "ungrouped" row; the group list is bound to its
        /// DefaultView, so filters set here change what the list shows.
        /// </summary>
        private System.Data.DataTable dtListTenNhom;
        /// <summary>
        /// Cache of all customers; the grid is bound to its DefaultView, and is_check holds the
        /// grid's checkbox state.
        /// </summary>
        private System.Data.DataTable dtListKH;
        private CodeValueBindingObject Voucher_Lan0;

        /// <summary>
        /// Current group type, 1 to 3, which picks the nh_kh1, nh_kh2 or nh_kh3 column; g_ma_nh is
        /// the selected group code, where "" means customers with no group of that type.
        /// </summary>
        int g_loai_nh = 1;
        string g_ma_nh = "";
        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            loadListTenNhom();
            loadListKH();
            // This runs after both loads because setting IsChecked fires rdoNhom1_Checked, which
            // filters both tables.
            rdoNhom1.IsChecked = true;
            FormDMPhanNhom.Title = StartupBase.M_LAN == "V" ? "Danh muc phan " + StartUp.TableName :
                                                                StartUp.TableName + " category";
            Voucher_Lan0 = (CodeValueBindingObject)FormDMPhanNhom.FindResource("Voucher_Lan0");
            // The resource's Value is true when the language is V and false otherwise.
            Voucher_Lan0.Value = StartupBase.M_LAN == "V";
        }
        //load danh sach ten nhom
        public void loadListTenNhom()
        {
            try
            {
                SqlCommand sqlcmd = new SqlCommand();
                sqlcmd.CommandText = "Select loai_nh, ma_nh, ten_nh, ten_nh2 From dmnhkh order by loai_nh ASC";
                dtListTenNhom = StartupBase.SysObj.ExcuteReader(sqlcmd).Tables[0];
                // This row is added in memory only. It has type 0 and an empty code, so selecting
                // it shows customers whose column for the current type is empty.
                dtListTenNhom.Rows.Add(0, "", "<Chưa phân nhóm>", "<Empty>");
                // With g_ma_nh "" and type 2 the filter is "loai_nh=2 or ma_nh = ''", which also
                // keeps the added empty-code row.
                dtListTenNhom.DefaultView.RowFilter = "loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
                dtListTenNhom.DefaultView.Sort = "loai_nh ASC";
                lstNhomKH.ItemsSource = dtListTenNhom.DefaultView;
                // The display column follows the language, and the selected value is always the
                // group code.
                lstNhomKH.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_nh" : "ten_nh2";
                lstNhomKH.SelectedValuePath = "ma_nh";
            }
            catch (Exception Err)
            {
                SmErrorLib.ErrorLog.CatchMessage(Err);
            }
        }
        //load danh sach khach hang
        public void loadListKH()
        {
            try
            {
                SqlCommand sqlcmd = new SqlCommand();
                // is_check is not a dmkh column; it is made here as false so the grid has a
                // checkbox per row.
                sqlcmd.CommandText = "Select cast(0 as bit) as is_check, ma_kh, ten_kh, ten_kh2, nh_kh1, nh_kh2, nh_kh3 from dmkh";
                dtListKH = StartupBase.SysObj.ExcuteReader(sqlcmd).Tables[0];
                // Only the column for the current type is compared, so a customer can be in
                // different groups of each type; a type outside 1 to 3 leaves the view unfiltered.
                if (g_loai_nh == 1)
                {
                    dtListKH.DefaultView.RowFilter = "nh_kh1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListKH.DefaultView.RowFilter = "nh_kh2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListKH.DefaultView.RowFilter = "nh_kh3 = '" + g_ma_nh + "'";
                }
                dtListKH.DefaultView.Sort = "ma_kh";
                GrdNhKh.DataSource = dtListKH.DefaultView;
            }
            catch (Exception Err)
            {
                SmErrorLib.ErrorLog.CatchMessage(Err);
            }
        }
        //clear chek box
        public void clearCheckBox()
        {
            // This walks every row of the table, including rows hidden by the current filter.
            for (int i = 0; i < dtListKH.Rows.Count; i++)
            {
                dtListKH.Rows[i]["is_check"] = false;
            }
        }
        //luu 1 khach hang vao database
        public void updateKHIntoGroup(int loai_nh, string ma_nh, string ma_kh, int i)
        {
            try
            {
                //Cập nhật dữ liệu vào DataTable --> Không load lại DataTable 
                SqlCommand sqlcmd = new SqlCommand();
                // i indexes dtListKH.Rows, not the filtered view. The cached row is changed only
                // when its ma_kh matches, so the table stays in step with the database without a
                // reload. The UPDATE then runs with parameters for the same column.
                if (loai_nh == 1)
                {
                    if (dtListKH.Rows[i]["ma_kh"].ToString() == ma_kh)
                    {
                        dtListKH.Rows[i]["nh_kh1"] = ma_nh;
                    }
                    sqlcmd.CommandText = "Update dmkh set nh_kh1=@nh_kh1 where ma_kh=@ma_kh";
                    sqlcmd.Parameters.Add("nh_kh1", System.Data.SqlDbType.VarChar).Value = ma_nh;
                    sqlcmd.Parameters.Add("ma_kh", System.Data.SqlDbType.VarChar).Value = ma_kh;
                }
                if (loai_nh == 2)
                {
                    if (dtListKH.Rows[i]["ma_kh"].ToString() == ma_kh)
                    {
                        dtListKH.Rows[i]["nh_kh2"] = ma_nh;
                    }
                    sqlcmd.CommandText = "Update dmkh set nh_kh2=@nh_kh2 where ma_kh=@ma_kh";
                    sqlcmd.Parameters.Add("nh_kh2", System.Data.SqlDbType.VarChar).Value = ma_nh;
                    sqlcmd.Parameters.Add("ma_kh", System.Data.SqlDbType.VarChar).Value = ma_kh;
                }
                if (loai_nh == 3)
                {

                    if (dtListKH.Rows[i]["ma_kh"].ToString() == ma_kh)
                    {
                        dtListKH.Rows[i]["nh_kh3"] = ma_nh;
                    }
                    sqlcmd.CommandText = "Update dmkh set nh_kh3=@nh_kh3 where ma_kh=@ma_kh";
                    sqlcmd.Parameters.Add("nh_kh3", System.Data.SqlDbType.VarChar).Value = ma_nh;
                    sqlcmd.Parameters.Add("ma_kh", System.Data.SqlDbType.VarChar).Value = ma_kh;
                }
                StartupBase.SysObj.ExcuteNonQuery(sqlcmd);
            }
            catch (Exception Err)
            {
                SmErrorLib.ErrorLog.CatchMessage(Err);
            }
        }
        //chon du lieu hien thi danh sach khach hang theo nhom duoc chon
        private void lstNhomKH_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is -1 when the list has no selection, and SelectedValue would then be
            // null.
            if (lstNhomKH.SelectedIndex == -1) return;
            // The new group code drives a filter on the column for the current type; the
            // checkboxes are kept.
            g_ma_nh = lstNhomKH.SelectedValue.ToString();
            if (g_loai_nh == 1)
            {
                dtListKH.DefaultView.RowFilter = "nh_kh1 = '" + g_ma_nh + "'";
            }
            if (g_loai_nh == 2)
            {
                dtListKH.DefaultView.RowFilter = "nh_kh2 = '" + g_ma_nh + "'";
            }
            if (g_loai_nh == 3)
            {
                dtListKH.DefaultView.RowFilter = "nh_kh3 = '" + g_ma_nh + "'";
            }
        }
        //chon loai nh = 1
        private void rdoNhom1_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 1;
            g_ma_nh = "";
            // Setting the index can itself raise SelectionChanged and reset g_ma_nh from the row
            // now at index 0.
            lstNhomKH.SelectedIndex = 0;
            // Unlike the filter at load, this one keeps loai_nh = 0, so the "ungrouped" row shows
            // under every type; for type 1 it reads "loai_nh = 0 or loai_nh=1 or ma_nh = ''".
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListKH.DefaultView.RowFilter = "nh_kh1 = '" + g_ma_nh + "'";
            // Checks are cleared so that rows ticked under the previous type are not assigned
            // under the new one.
            clearCheckBox();
        }
        //chon loai nh = 2
        private void rdoNhom2_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 2;
            g_ma_nh = "";
            lstNhomKH.SelectedIndex = 0;
            // This is the same filter as type 1 but for type 2.
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListKH.DefaultView.RowFilter = "nh_kh2 = '" + g_ma_nh + "'";
            clearCheckBox();
        }
        //chon loai nh = 3
        private void rdoNhom3_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 3;
            g_ma_nh = "";
            lstNhomKH.SelectedIndex = 0;
            // This is the same filter as type 1 but for type 3.
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListKH.DefaultView.RowFilter = "nh_kh3 = '" + g_ma_nh + "'";
            clearCheckBox();
        }
        //hien thi form phan khach hang vao nhom
        private void btnPhanNhom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ma_nh = string.Empty;
                // The dialog's lookup list is set per type to dmnhkh1, dmnhkh2 or dmnhkh3 before
                // it is shown.
                FrnPhanNhom phan = new FrnPhanNhom();
                if (g_loai_nh == 1)
                {
                    phan.txtNhKh.ListID = "dmnhkh1";
                }
                if (g_loai_nh == 2)
                {
                    phan.txtNhKh.ListID = "dmnhkh2";
                }
                if (g_loai_nh == 3)
                {
                    phan.txtNhKh.ListID = "dmnhkh3";
                }
                phan.ShowDialog();
                // Changes are made only when the dialog sets IsNhan; otherwise the code falls
                // through to clearing checks and refiltering.
                if (phan.IsNhan)
                {
                    if (phan.txtNhKh != null)
                    {
                        if (phan.txtNhKh.RowResult != null)
                        {
                            // If no row was chosen, ma_nh stays empty, so the checked customers
                            // are written with "" and become ungrouped for this type.
                            ma_nh = phan.txtNhKh.RowResult["ma_nh"].ToString();
                        }
                    }

                    // Every checked row in the table is updated, including rows checked earlier
                    // under another group of the same type that the current filter hides.
                    for (int i = 0; i < dtListKH.Rows.Count; i++)
                    {
                        if ((bool)dtListKH.Rows[i]["is_check"])
                        {
                            // Each customer is sent as its own UPDATE, and an error inside one is
                            // logged there without stopping the loop.
                            updateKHIntoGroup(g_loai_nh, ma_nh, dtListKH.Rows[i]["ma_kh"].ToString(), i);
                        }
                    }
                }
                // Checks are cleared whether or not the dialog was confirmed.
                clearCheckBox();
                // The filter for the current type and group is applied again so the grid matches
                // the new group codes.
                if (g_loai_nh == 1)
                {
                    dtListKH.DefaultView.RowFilter = "nh_kh1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListKH.DefaultView.RowFilter = "nh_kh2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListKH.DefaultView.RowFilter = "nh_kh3 = '" + g_ma_nh + "'";
                }
            }
            catch (Exception Err)
            {
                SmErrorLib.ErrorLog.CatchMessage(Err);
            }
        }
        //thoat ra
        private void btnThoat_Click(object sender, RoutedEventArgs e)
        {
            // Changes are already saved per customer, so closing needs no save step.
            this.Close();
        }
    }
}

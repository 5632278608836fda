/*
 * Screen for assigning fees (dmphi rows) to groups of one of three kinds, where kind 1, 2 or 3
 * picks the column nh_phi1, nh_phi2 or nh_phi3. Both tables are loaded once. The radio buttons set
 * g_loai_nh, the group list sets g_ma_nh, and these two fields drive the row filters on both
 * views. The grouping button opens FrmPhanNhom to choose a target group, then writes it into each
 * checked fee, both in the local table and in the database.
 */
using System;
using System.Linq;
using System.Data;
using JalroTra;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;
using LorlaNor;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;

namespace Conhphi
{
    public partial class FrmDMPhanNhom : FormList
    {
        #region Declaration
        /// <summary>
        /// Cached query results whose DefaultViews feed the list and the grid, so filtering is done
        /// on the views rather than by querying again.
        /// </summary>
        DataTable dtListTenNhom, dtListPhi;
        /// <summary>
        /// Group kind in use, 1 to 3; it chooses which nh_phi column the fee filter and the update
        /// use.
        /// </summary>
        private int g_loai_nh = 1;
        /// <summary>
        /// Code of the selected group; empty means the fees that have no group of the current kind.
        /// </summary>
        private string g_ma_nh = "";
        #endregion

        public FrmDMPhanNhom()
        {
            InitializeComponent();
            SysFunc.LoadIcon(this);
        }

        //===================== Private Function ===========================
        private void FormList_Loaded(object sender, RoutedEventArgs e)
        {
            // Both tables must exist before the radio button is checked below, because its Checked
            // handler sets filters on them.
            loadListTenNhom();
            loadListPhi();
            rdoNhom1.IsChecked = true;

        }

        public void loadListTenNhom()
        {
            try
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "Select loai_nh, ma_nh, ten_nh From dmnhphi order by loai_nh ASC";
                dtListTenNhom = StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                // Adds a local-only placeholder row with loai_nh 0 and empty ma_nh; selecting it
                // gives g_ma_nh "" so the fee view shows fees not yet in any group.
                dtListTenNhom.Rows.Add(new object[]{
                    0,"","<Chưa phân nhóm>"
                });

                // With the starting values this keeps kind-1 groups plus rows with empty ma_nh,
                // which includes the placeholder; sorting by loai_nh ascending puts the
                // placeholder first.
                dtListTenNhom.DefaultView.RowFilter = "loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
                dtListTenNhom.DefaultView.Sort = "loai_nh ASC";
                lstNhomPhi.ItemsSource = dtListTenNhom.DefaultView;
                lstNhomPhi.DisplayMemberPath = "ten_nh";
                lstNhomPhi.SelectedValuePath = "ma_nh";
            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }
        }

        public void loadListPhi()
        {
            try
            {
                SqlCommand cmd1 = new SqlCommand();
                // is_check is a bit cast from 0, so every row starts unchecked and the (bool)
                // casts on it never meet a null.
                cmd1.CommandText = "Select cast(0 as bit) as is_check, ma_phi, ten_phi, nh_phi1, nh_phi2, nh_phi3 from dmphi order by ma_phi";
                dtListPhi = StartupBase.SysObj.ExcuteReader(cmd1).Tables[0];

                // Shows only fees whose column for the current kind equals g_ma_nh; with g_ma_nh
                // empty, these are the fees with no group of that kind.
                if (g_loai_nh == 1)
                {
                    dtListPhi.DefaultView.RowFilter = "nh_phi1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListPhi.DefaultView.RowFilter = "nh_phi2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListPhi.DefaultView.RowFilter = "nh_phi3 = '" + g_ma_nh + "'";
                }

                GrdNhPhi.DataSource = dtListPhi.DefaultView;
            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }
        }

        public void clearCheckBox()
        {
            // Walks the table rows, not the view, so checks on fees hidden by the current filter
            // are cleared too.
            for (int i = 0; i < dtListPhi.Rows.Count; i++)
            {
                dtListPhi.Rows[i]["is_check"] = false;
            }
        }

        /// <summary>
        /// Moves one fee into group ma_nh for kind loai_nh: row i is changed locally only when its
        /// ma_phi matches, then the value is written to dmphi with a parameterized UPDATE. An
        /// exception is logged and swallowed, so a caller looping over rows continues with the next
        /// one.
        /// </summary>
        public void updatePhiIntoGroup(int loai_nh, string ma_nh, string ma_phi, int i)
        {
            try
            {
                SqlCommand cmdNh1 = new SqlCommand();

                if (loai_nh == 1)
                {
                    if (dtListPhi.Rows[i]["ma_phi"].ToString() == ma_phi)
                    {
                        dtListPhi.Rows[i]["nh_phi1"] = ma_nh;
                    }
                    cmdNh1.CommandText = "Update dmphi set nh_phi1=@nh_phi1 where ma_phi=@ma_phi";
                    cmdNh1.Parameters.Add("@nh_phi1", SqlDbType.VarChar).Value = ma_nh;
                    cmdNh1.Parameters.Add("@ma_phi", SqlDbType.VarChar).Value = ma_phi;
                }

                if (loai_nh == 2)
                {
                    if (dtListPhi.Rows[i]["ma_phi"].ToString() == ma_phi)
                    {
                        dtListPhi.Rows[i]["nh_phi2"] = ma_nh;
                    }
                    cmdNh1.CommandText = "Update dmphi set nh_phi2=@nh_phi2 where ma_phi=@ma_phi";
                    cmdNh1.Parameters.Add("@nh_phi2", SqlDbType.VarChar).Value = ma_nh;
                    cmdNh1.Parameters.Add("@ma_phi", SqlDbType.VarChar).Value = ma_phi;
                }
                if (loai_nh == 3)
                {
                    if (dtListPhi.Rows[i]["ma_phi"].ToString() == ma_phi)
                    {
                        dtListPhi.Rows[i]["nh_phi3"] = ma_nh;
                    }
                    cmdNh1.CommandText = "Update dmphi set nh_phi3=@nh_phi3 where ma_phi=@ma_phi";
                    cmdNh1.Parameters.Add("@nh_phi3", SqlDbType.VarChar).Value = ma_nh;
                    cmdNh1.Parameters.Add("@ma_phi", SqlDbType.VarChar).Value = ma_phi;
                }

                StartupBase.SysObj.ExcuteNonQuery(cmdNh1);

            }
            catch (Exception Err)
            {
                ErrorLog.CatchMessage(Err);
            }
        }
        //===================== Event ===========================
        private void lstNhomPhi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and the guard keeps SelectedValue from
            // being read then.
            if (lstNhomPhi.SelectedIndex >= 0)
            {
                g_ma_nh = lstNhomPhi.SelectedValue.ToString();
                if (g_loai_nh == 1)
                {
                    dtListPhi.DefaultView.RowFilter = "nh_phi1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListPhi.DefaultView.RowFilter = "nh_phi2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListPhi.DefaultView.RowFilter = "nh_phi3 = '" + g_ma_nh + "'";
                }
            }

        }

        private void rdoNhom1_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 1;
            g_ma_nh = "";
            // Selecting index 0 fires lstNhomPhi_SelectionChanged, which sets g_ma_nh from the
            // first visible item (empty when that is the placeholder). The lines after this then
            // set both filters from g_ma_nh.
            lstNhomPhi.SelectedIndex = 0;
            // loai_nh = 0 keeps the placeholder visible; for example, with kind 2 the list shows
            // the placeholder plus the kind-2 groups.
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListPhi.DefaultView.RowFilter = "nh_phi1 = '" + g_ma_nh + "'";
            // Checks made under the previous kind are dropped so they are not written into this
            // kind's column.
            clearCheckBox();

        }

        private void rdoNhom2_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 2;
            g_ma_nh = "";
            lstNhomPhi.SelectedIndex = 0;
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListPhi.DefaultView.RowFilter = "nh_phi2 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        private void rdoNhom3_Checked(object sender, RoutedEventArgs e)
        {
            g_loai_nh = 3;
            g_ma_nh = "";
            lstNhomPhi.SelectedIndex = 0;
            dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
            dtListPhi.DefaultView.RowFilter = "nh_phi3 = '" + g_ma_nh + "'";
            clearCheckBox();
        }

        private void btnPhanNhom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ma_nh = "";

                FrmPhanNhom frmPhanNhom = new FrmPhanNhom();

                // The lookup list given to the picker follows the current kind, so only groups of
                // that kind can be chosen.
                if (g_loai_nh == 1)
                {
                    frmPhanNhom.txtNhPhi.ListID = "dmnhphi1";
                }
                if (g_loai_nh == 2)
                {
                    frmPhanNhom.txtNhPhi.ListID = "dmnhphi2";
                }
                if (g_loai_nh == 3)
                {
                    frmPhanNhom.txtNhPhi.ListID = "dmnhphi3";
                }

                frmPhanNhom.ShowDialog();

                // IsNhan is true only when the picker was confirmed with OK; otherwise nothing is
                // written.
                if (frmPhanNhom.IsNhan)
                {
                    if (frmPhanNhom.txtNhPhi != null)
                    {
                        if (frmPhanNhom.txtNhPhi.RowResult != null)
                        {
                            // If no group was picked, ma_nh stays empty and the checked fees are
                            // written with an empty group, leaving them ungrouped for this kind.
                            ma_nh = frmPhanNhom.txtNhPhi.RowResult["ma_nh"].ToString();
                        }
                    }
                    // Every checked row is written, including checked rows that the current filter
                    // hides.
                    for (int i = 0; i < dtListPhi.Rows.Count; i++)
                    {
                        if ((bool)dtListPhi.Rows[i]["is_check"])
                        {
                            updatePhiIntoGroup(g_loai_nh, ma_nh, dtListPhi.Rows[i]["ma_phi"].ToString(), i);
                        }
                    }
                }

                // Checks are cleared whether or not the picker was confirmed, and the current
                // group's filter is set again so that moved fees drop out of the grid.
                clearCheckBox();
                if (g_loai_nh == 1)
                {
                    dtListPhi.DefaultView.RowFilter = "nh_phi1 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 2)
                {
                    dtListPhi.DefaultView.RowFilter = "nh_phi2 = '" + g_ma_nh + "'";
                }
                if (g_loai_nh == 3)
                {
                    dtListPhi.DefaultView.RowFilter = "nh_phi3 = '" + g_ma_nh + "'";
                }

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
    }
}

/*
 * Lets the user view items by one of three grouping levels and move checked items into another
 * group at that level. On load, both tables are filled and level 1 is checked, and its handler
 * sets filters on both tables. Picking a group in lstNhomVT sets g_ma_nh, and the grid then shows
 * only items whose nh_vtN column for the current level equals it. Space toggles is_check on a grid
 * row. btnPhanNhom asks FrmPhanNhom for a target group, then writes it to each checked row, both
 * locally and in dmvt.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmErrorLib;

namespace Innhvt
{
	/// <summary>
	/// Interaction logic for FrmDMPhanNhom.xaml
	/// </summary>
	public partial class FrmDMPhanNhom : FormList
	{
		/// <summary>
		/// Groups from v_dmnhvt plus one added row with loai_nh 0 and empty ma_nh; lstNhomVT is
		/// bound to its DefaultView.
		/// </summary>
		private DataTable dtListTenNhom = null;
		/// <summary>
		/// Every item, with an extra is_check column that starts false; the grid shows its
		/// DefaultView filtered by group.
		/// </summary>
		private DataTable dtListVT = null;
		/// <summary>
		/// Current grouping level, 1 to 3; it picks which nh_vtN column the filters and updates
		/// use.
		/// </summary>
		int g_loai_nh = 1;
		/// <summary>
		/// Selected group code; the empty string matches items that have no group at the current
		/// level.
		/// </summary>
		string g_ma_nh = "";
		public FrmDMPhanNhom()
		{
			InitializeComponent();
			colTenVT.Name = IsVie ? "ten_vt" : "ten_vt2";

		}

		#region INIT DATA
		/// <summary>
		/// Both tables must exist before rdoNhom1 is checked, because the Checked handler sets row
		/// filters on both of them.
		/// </summary>
		private void FormList_Loaded(object sender, RoutedEventArgs e)
		{
			loadListTenNhom();
			loadListVT();
			rdoNhom1.IsChecked = true;
		}
		public void loadListTenNhom() // lay danh sach danh muc nhom
		{
			try
			{
				SqlCommand cmd = new SqlCommand();
				cmd.CommandText = "Select loai_nh, ma_nh, ten_nh, ten_nh2 From v_dmnhvt WHERE loai_ct = 1 order by loai_nh ASC";
				dtListTenNhom = Sql.ExcuteReader(cmd).Tables[0];
				// This added row lets the user pick ungrouped items; because g_ma_nh starts as "",
				// the filter below keeps it visible.
				dtListTenNhom.Rows.Add(new object[] { 0, "", "<Chưa phân nhóm>", "<Not grouping>" });
				// Example: with g_loai_nh 1 and g_ma_nh "", the filter is "loai_nh=1 or ma_nh =
				// ''", which shows the level-1 groups and the added row.
				dtListTenNhom.DefaultView.RowFilter = "loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
				dtListTenNhom.DefaultView.Sort = "loai_nh ASC";
				lstNhomVT.ItemsSource = dtListTenNhom.DefaultView;
				lstNhomVT.DisplayMemberPath = IsVie ? "ten_nh" : "ten_nh2";
				lstNhomVT.SelectedValuePath = "ma_nh";

			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
		public void loadListVT() // lay danh sach vat tu
		{
			try
			{
				SqlCommand cmd = new SqlCommand();
				// is_check is cast to bit so the column is boolean, which the toggle and the
				// (bool) casts later rely on.
				cmd.CommandText = "Select cast(0 as bit) as is_check, ma_vt, ten_vt, ten_vt2, tk_vt, nh_vt1, nh_vt2, nh_vt3 from v_dmvt order by ma_vt";
 				dtListVT = Sql.ExcuteReader(cmd).Tables[0];
				// At load g_ma_nh is empty, so only the items with no group at the current level
				// are shown.
				if (g_loai_nh == 1) dtListVT.DefaultView.RowFilter = "nh_vt1 = '" + g_ma_nh + "'";
				if (g_loai_nh == 2) dtListVT.DefaultView.RowFilter = "nh_vt2 = '" + g_ma_nh + "'";
				if (g_loai_nh == 3) dtListVT.DefaultView.RowFilter = "nh_vt3 = '" + g_ma_nh + "'";
				GrdNhVt.DataSource = dtListVT.DefaultView;

			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
		#endregion

		#region METHOD
		/// <summary>
		/// Resets every row, including rows hidden by the current filter.
		/// </summary>
		public void clearCheckBox()
		{
			for (int i = 0; i < dtListVT.Rows.Count; i++)
				dtListVT.Rows[i]["is_check"] = false;
		}
		/// <summary>
		/// i is the row index in dtListVT; the local column is set only when that row's ma_vt
		/// matches, while the database row is chosen by ma_vt. Changing nh_vtN locally makes the
		/// row fall out of the current group filter, so moved items leave the grid.
		/// </summary>
		public void updateVTIntoGroup(int loai_nh, String ma_nh, String ma_vt, int i) // cap nhat lai nhom
		{
			try
			{
				SqlCommand cmd = new SqlCommand();
				if (loai_nh == 1)
				{
					if (dtListVT.Rows[i]["ma_vt"].ToString() == ma_vt)
						dtListVT.Rows[i]["nh_vt1"] = ma_nh;
					cmd.CommandText = "Update dmvt set nh_vt1=@nh_vt1 where ma_vt=@ma_vt";
					cmd.Parameters.Add("nh_vt1", SqlDbType.VarChar).Value = ma_nh;
					cmd.Parameters.Add("ma_vt", SqlDbType.VarChar).Value = ma_vt;
				}
				if (loai_nh == 2) {
					if (dtListVT.Rows[i]["ma_vt"].ToString() == ma_vt)
						dtListVT.Rows[i]["nh_vt2"] = ma_nh;
					cmd.CommandText = "Update dmvt set nh_vt2=@nh_vt2 where ma_vt=@ma_vt";
					cmd.Parameters.Add("nh_vt2", SqlDbType.VarChar).Value = ma_nh;
					cmd.Parameters.Add("ma_vt", SqlDbType.VarChar).Value = ma_vt;
				}
				if (loai_nh == 3) {
					if (dtListVT.Rows[i]["ma_vt"].ToString() == ma_vt)
						dtListVT.Rows[i]["nh_vt3"] = ma_nh;
					cmd.CommandText = "Update dmvt set nh_vt3=@nh_vt3 where ma_vt=@ma_vt";
					cmd.Parameters.Add("nh_vt3", SqlDbType.VarChar).Value = ma_nh;
					cmd.Parameters.Add("ma_vt", SqlDbType.VarChar).Value = ma_vt;
				}
				Sql.ExcuteNonQuery(cmd);
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}
		}
		 

		#endregion

		#region EVENTS
		private void lstNhomVT_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Skips a cleared selection, where SelectedIndex is -1.
			if (lstNhomVT.SelectedIndex >= 0)
			{
				g_ma_nh = lstNhomVT.SelectedValue.ToString();
				if(g_loai_nh == 1) dtListVT.DefaultView.RowFilter = "nh_vt1 = '" + g_ma_nh + "'";
				if(g_loai_nh == 2) dtListVT.DefaultView.RowFilter = "nh_vt2 = '" + g_ma_nh + "'";
				if(g_loai_nh == 3) dtListVT.DefaultView.RowFilter = "nh_vt3 = '" + g_ma_nh + "'";
			}
		}

		private void rdoNhom1_Checked(object sender, RoutedEventArgs e)
		{
			g_loai_nh = 1;
			g_ma_nh = "";
			lstNhomVT.SelectedIndex = 0;	
			// The group filter includes loai_nh = 0, so the ungrouped row stays listed whatever
			// g_ma_nh holds.
			dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
			dtListVT.DefaultView.RowFilter = "nh_vt1 = '" + g_ma_nh + "'";
			clearCheckBox();
		}

		private void rdoNhom2_Checked(object sender, RoutedEventArgs e)
		{
			g_loai_nh = 2;
			g_ma_nh = "";			
			lstNhomVT.SelectedIndex = 0;
			dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
			dtListVT.DefaultView.RowFilter = "nh_vt2 = '" + g_ma_nh + "'";
			clearCheckBox();
		}

		private void rdoNhom3_Checked(object sender, RoutedEventArgs e)
		{
			g_loai_nh = 3;
			g_ma_nh = "";			
			lstNhomVT.SelectedIndex = 0;
			dtListTenNhom.DefaultView.RowFilter = "loai_nh = 0 or loai_nh=" + g_loai_nh + " or ma_nh = '" + g_ma_nh + "'";
			dtListVT.DefaultView.RowFilter = "nh_vt3 = '" + g_ma_nh + "'";
			clearCheckBox();
		}

		private void btnPhanNhom_Click(object sender, RoutedEventArgs e)
		{	
			try
			{
				string maNh = string.Empty;
				FrmPhanNhom frm = new FrmPhanNhom();
				// Limits the lookup to groups at the current level, e.g. "loai_ct=1 AND loai_nh =
				// '2'" when level 2 is active.
				frm.txtNhVt.FilterAdd = string.Format("loai_ct=1 AND loai_nh = '{0}'", g_loai_nh);
				frm.ShowDialog();
				// If confirmed with no lookup row, maNh stays empty, and checked items become
				// ungrouped at this level.
				if (frm.IsNhan)
				{
					if (frm.txtNhVt != null)
						if (frm.txtNhVt.RowResult != null)
							maNh = frm.txtNhVt.RowResult["ma_nh"].ToString();
					// Scans every row, not just the visible ones, so items checked under an
					// earlier group selection at the same level are moved too.
					for (int i = 0; i < dtListVT.Rows.Count; i++)
					{
						if ((bool)dtListVT.Rows[i]["is_check"])
						{
							updateVTIntoGroup(g_loai_nh, maNh, dtListVT.Rows[i]["ma_vt"].ToString(), i);
						}
					}

				}
				// Checks are cleared whether or not the dialog was confirmed; the filter is
				// rebuilt from the level and code, e.g. "nh_vt2 = 'A'".
				clearCheckBox();
				dtListVT.DefaultView.RowFilter = string.Format("nh_vt{0} = '{1}'", g_loai_nh, g_ma_nh);				
			}
			catch (Exception ex)
			{
				ErrorLog.CatchMessage(ex);
			}			
		}

		private void btnThoat_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		#endregion

		private void GrdNhVt_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// With no active record there is nothing to toggle.
			if (GrdNhVt.ActiveRecord == null)
				return;
			if (e.Key == System.Windows.Input.Key.Space)
			{
				// Flips is_check on the active record's DataRowView; records that are not
				// DataRecords are ignored.
				Infragistics.Windows.DataPresenter.DataRecord record = GrdNhVt.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
				DataRowView rowView = record != null ? record.DataItem as DataRowView : null;
				if (rowView != null)
					rowView["is_check"] = !(bool)rowView["is_check"];
			}
		}
	}
}

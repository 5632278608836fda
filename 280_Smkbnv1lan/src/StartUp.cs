/*
 * Shows a reminder list for one menu. Run loads the menu's command row and shows a filter dialog,
 * then QueryData prepares notifications, loads rows with the menu's stored procedure, sorts and
 * numbers them, and on first load opens a FormBrowse grid; the process exits when that grid
 * closes. Toolbar buttons and function keys all lead to ShowForm or the delete handler, which save
 * through SQL and then update the grid's table in place. Every handler reads the static oBrowse
 * and CommandInfo, so QueryData(true) must have run first.
 */
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using SmDefine;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using ToolBarButton = JalroTra.ToolBarButton;
using SmcbnvLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data.SqlClient;

namespace Smkbnv1lan {
	class StartUp : StartupBase {
		private static FormBrowse oBrowse;
		/// <summary>
		/// Menu row from GetCommandInfo, which supplies the captions ("bar"/"bar2"), the data
		/// procedure name and the browse layout names.
		/// </summary>
		private static DataRow CommandInfo;
		internal static string title = "";

		#region Save Parameters
		static NotifyList lstnv = null;
		/// <summary>
		/// Report parameters that QueryData sends to SQL; the date defaults to today, and the unit
		/// and user codes default to empty.
		/// </summary>
		internal static object Ngay_bc = DateTime.Today;
		internal static string Ma_dvcs = "";
		internal static string Ma_nsd = "";
		#endregion
		public override void Run() {
			Namespace = "Smkbnv1lan";
			try {
				// With no command row for Menu_Id, Run returns quietly and shows no UI.
				CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
				if (CommandInfo == null)
					return;
				// M_LAN "V" picks the Vietnamese caption "bar", and any other value picks "bar2";
				// both pass through Cat_Dau.
				title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
				var frmLoc = new FrmLoc { Title = title };
				// A false or null dialog result (cancel or close) ends Run without querying.
				if (!frmLoc.ShowDialog().GetValueOrDefault())
					return;
				// Builds and shows the browse window; this call blocks until that window closes.
				QueryData(true);
			}
			catch (Exception ex) { MessageBox.Show(ex.Message); }
		}

		#region Query Data

		public void QueryData(bool isFirstLoad) {
			try {
				// Executed before the data procedure on every load and refresh, with the same unit
				// and user codes.
				var cmd = new SqlCommand("EXEC Smtlcbnv_PrepareNotify @Ma_dvcs, @User");
				cmd.Parameters.Add("@User", SqlDbType.VarChar).Value = Ma_nsd;
				cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
				Sql.ExcuteNonQuery(cmd);

				// data
				cmd = new SqlCommand(CommandInfo["store_proc"].ToString()) { CommandType = CommandType.StoredProcedure };
				// Ngay_bc is typed object and is sent as SmallDateTime.
				cmd.Parameters.Add("@Ngay_bc", SqlDbType.SmallDateTime).Value = Ngay_bc;
				cmd.Parameters.Add("@User", SqlDbType.VarChar).Value = Ma_nsd;
				cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
				// Only the first table of the result set is used.
				var ds = Sql.ExcuteReader(cmd);
				var dt = ds.Tables[0];

				// sort
				dt.DefaultView.Sort = "co_nhac_viec DESC, ngay_nhac_viec DESC, noi_dung_nhac_viec";
				UpdateStt(dt.DefaultView);
				if (isFirstLoad) {
					// browse
					var browseControl = CommandInfo[IsVie ? "VBrowse1" : "EBrowse1"].ToString();
					// The grid is bound to the table's DefaultView, so later row changes in
					// ShowForm and the delete handler show up without rebinding.
					oBrowse = new FormBrowse(dt.DefaultView, browseControl);
					(oBrowse as FormBrowse).CTRL_L += OBrowse_CTRL_L;
					(oBrowse as FormBrowse).CTRL_R += oBrowse_CTRL_R;

					// Catches shortcut keys before the grid acts on them; the handler does not
					// mark them handled.
					oBrowse.frmBrw.PreviewKeyDown += FrmBrw_PreviewKeyDown;

					oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

					InitToolbar();
					oBrowse.frmBrw.LanguageID = "Smkbnv1lanBrw";
					oBrowse.ShowDialog();
					// Ends the process with code 0 once the browse dialog is closed, so Run never
					// resumes after QueryData(true).
					Environment.Exit(0);
				}
				else {
					// Refresh path: rebinds to the new view and re-enables the row-dependent
					// buttons from its row count.
					oBrowse.DataGrid.DataSource = dt.DefaultView;
					UpdateToolbar();
				}
			}
			catch (Exception ex) { MessageBox.Show(ex.Message); }
		}

		/// <summary>
		/// Plain F2/F3/F4/F8 map to View/Edit/New/Delete and Ctrl+F4 to Copy; the handlers ignore
		/// their null arguments. Keys with other modifiers, such as Shift+F4, do nothing here.
		/// </summary>
		private static void FrmBrw_PreviewKeyDown(object sender, KeyEventArgs e) {
			if (Keyboard.Modifiers == ModifierKeys.None)
				switch (e.Key) {
					case Key.F2: btnView_Click(null, null); break;
					case Key.F3: btnSua_Click(null, null); break;
					case Key.F4: btnMoi_Click(null, null); break;
					case Key.F8: btnXoa_Click(null, null); break;
				}
			if (Keyboard.Modifiers == ModifierKeys.Control)
				switch (e.Key) {
					case Key.F4: btnCopy_Click(null, null); break;
				}
		}
		#endregion

		#region Toolbar button
		/// <summary>
		/// Hides Detail, Option, Edit and Print, inserts five record buttons at positions 0–4, then
		/// moves Refresh and Filter to 5 and 6. The order becomes New, Edit, Copy, View, Delete,
		/// Refresh, Filter, followed by the remaining items.
		/// </summary>
		private static void InitToolbar() {
			var tbReprot = (ToolBar)oBrowse.frmBrw.ToolBar.FindName("tbReport");
			if (tbReprot == null)
				return;
			ToolBarButton btnRefesh = null;
			ToolBarButton btnFilter = null;
			foreach (Button button in tbReprot.Items) {
				switch (button.Name) {
					case "btnDetail":
					case "btnOption":
					case "btnEdit":
					case "btnPrint":
						button.Visibility = Visibility.Collapsed;
						break;
					case "btnFilter":
						btnFilter = button as ToolBarButton;
						break;
					case "btnRefresh":
						btnRefesh = button as ToolBarButton;
						break;
				}
			}
			var btnMoi = new ToolBarButton() { Text = "Mới", Text2 = "New", Name = "btnMoi", ToolTip = "F4", ImagePath = @"Images\AddNew.png", BorderBrush = null };
			btnMoi.Click += btnMoi_Click;
			// Buttons that need a selected row start disabled when the view is empty; New is
			// always enabled.
			var btnSua = new ToolBarButton() { Text = "Sửa", Text2 = "Edit", Name = "btnSua", ToolTip = "F3", ImagePath = @"Images\Edit.png", BorderBrush = null, IsEnabled = oBrowse.ObrowseView.Count > 0 };
			btnSua.Click += btnSua_Click;
			var btnCopy = new ToolBarButton() { Text = "Copy", Text2 = "Copy", Name = "btnCopy", ToolTip = "Ctrl+F4", ImagePath = @"Images\Copy.png", BorderBrush = null, IsEnabled = oBrowse.ObrowseView.Count > 0 };
			btnCopy.Click += btnCopy_Click;
			var btnView = new ToolBarButton() { Text = "Xem", Text2 = "View", Name = "btnView", ToolTip = "F2", ImagePath = @"Images\View.png", BorderBrush = null, IsEnabled = oBrowse.ObrowseView.Count > 0 };
			btnView.Click += btnView_Click;
			var btnXoa = new ToolBarButton() { Text = "Xóa", Text2 = "Delete", Name = "btnXoa", ToolTip = "F8", ImagePath = @"Images\Delete.png", BorderBrush = null, IsEnabled = oBrowse.ObrowseView.Count > 0 };
			btnXoa.Click += btnXoa_Click;

			tbReprot.Items.Insert(0, btnMoi);
			tbReprot.Items.Insert(1, btnSua);
			tbReprot.Items.Insert(2, btnCopy);
			tbReprot.Items.Insert(3, btnView);
			tbReprot.Items.Insert(4, btnXoa);
			if (btnRefesh != null) {
				tbReprot.Items.Remove(btnRefesh);
				tbReprot.Items.Insert(5, btnRefesh);
			}
			if (btnFilter != null) {
				tbReprot.Items.Remove(btnFilter);
				tbReprot.Items.Insert(6, btnFilter);
			}
		}

		/// <summary>
		/// Re-checks only the four row-dependent buttons against the current data source's row
		/// count.
		/// </summary>
		private static void UpdateToolbar() {
			var tbReprot = (ToolBar)oBrowse.frmBrw.ToolBar.FindName("tbReport");
			if (tbReprot == null)
				return;
			foreach (Button button in tbReprot.Items) {
				switch (button.Name) {
					case "btnSua":
					case "btnCopy":
					case "btnView":
					case "btnXoa":
						button.IsEnabled = (oBrowse.DataGrid.DataSource as DataView).Count > 0;
						break;
				}
			}
		}
		#endregion

		#region ButtonClick

		private static void btnMoi_Click(object sender, RoutedEventArgs e) {
			ShowForm(ActionTask.Add);
		}

		private static void btnSua_Click(object sender, RoutedEventArgs e) {
			ShowForm(ActionTask.Edit);
		}

		private static void btnCopy_Click(object sender, RoutedEventArgs e) {
			ShowForm(ActionTask.Copy);
		}

		private static void btnView_Click(object sender, RoutedEventArgs e) {
			ShowForm(ActionTask.View);
		}

		/// <summary>
		/// Deletes only rows whose loai is "1LAN"; other types get message 202. The confirmation
		/// dialog defaults to No.
		/// </summary>
		private static void btnXoa_Click(object sender, RoutedEventArgs e) {
			if (oBrowse.DataGrid.ActiveRecord == null)
				return;
			DataRecord rec = oBrowse.DataGrid.ActiveRecord as DataRecord;
			var row = rec.DataItem as DataRowView;
			if (row == null)
				return;
			var vLoai = row["loai"].ToString().Trim();
			if (vLoai != "1LAN") {
				ExMessageBox.Show(202, "Không được xóa nhắc việc này ở đây.", MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.OK);
				return;
			}
			if (ExMessageBox.Show(200, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
				return;
			var cmd = new SqlCommand("DELETE ctcbnv WHERE id = @Id");
			cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Sys.Data.ToInt(row["id"]);
			Sql.ExcuteNonQuery(cmd);
			// Deleting from the database first, then the DataRow, removes it from the default
			// view, which shows only current rows.
			row.Delete();
			// Deferred at Background priority so the grid processes the removal before the toolbar
			// and numbering are refreshed.
			oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() => {
				UpdateToolbar();
				UpdateStt(oBrowse.DataGrid.DataSource as DataView);
			}), System.Windows.Threading.DispatcherPriority.Background);
		}

		/// <summary>
		/// Add needs no selection; Edit, Copy and View need an active record. The form edits a
		/// one-row clone of the table, so cancelling leaves the grid data untouched.
		/// </summary>
		private static void ShowForm(ActionTask mode) {
			DataRecord rec = oBrowse.DataGrid.ActiveRecord as DataRecord;
			DataRowView oldRow = null;
			if (mode != ActionTask.Add && (rec == null || rec.DataItem == null))
				return;
			var view = oBrowse.DataGrid.DataSource as DataView;
			var tbNew = view.Table.Clone();
			if (mode != ActionTask.Add) {
				oldRow = rec.DataItem as DataRowView;
				// Copies every value of the selected row, including its id.
				tbNew.Rows.Add((oldRow.Row.ItemArray));
			}
			else tbNew.Rows.Add(tbNew.NewRow());
			var frmDetail = new newForm(mode) { DataContext = tbNew.DefaultView[0] };
			if (!frmDetail.ShowDialog().GetValueOrDefault())
				return;
			// An id of zero or less is treated as failure, and nothing is merged into the grid.
			int id = InsertOrUpdate(frmDetail);
			if (id <= 0)
				return;
			var row = frmDetail.DataContext as DataRowView;
			UpdateInfo(row);
			// Add and Copy append the row with the id returned by the procedure; Edit copies each
			// column back into the original row. View has no merge case.
			switch (mode) {
				case ActionTask.Copy:
				case ActionTask.Add:
					row["id"] = id;
					view.Table.Rows.Add(row.Row.ItemArray);
					break;
				case ActionTask.Edit:
					foreach (DataColumn column in tbNew.Columns)
						oldRow[column.ColumnName] = row[column.ColumnName];
					break;
			}
			// Commits all pending changes in the grid table, including rows deleted earlier, so no
			// row stays marked as added or modified.
			view.Table.AcceptChanges();
			oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() => {
				UpdateToolbar();
				UpdateStt(oBrowse.DataGrid.DataSource as DataView);
				// Reselects the saved row by its id after the grid refreshes; if no row matches,
				// the selection is left unchanged.
				var newRec = oBrowse.DataGrid.Records.Cast<DataRecord>().FirstOrDefault(x => {
					if (x == null)
						return false;
					var xr = x.DataItem as DataRowView;
					if (xr == null)
						return false;
					return Sys.Data.ToInt(xr["id"]) == id;
				});
				if (newRec == null)
					return;
				oBrowse.DataGrid.ActiveRecord = newRec;
			}), System.Windows.Threading.DispatcherPriority.Background);
		}

		/// <summary>
		/// Strips the time from the reminder date, saves through Smkbnv1lan_InsertOrUpdate, then
		/// calls Smkbnv1lan_UpdateBack with loai, stt_rec, the flag and the note. It returns the
		/// scalar converted with ToInt.
		/// </summary>
		private static int InsertOrUpdate(newForm frm) {
			var row = frm.DataContext as DataRowView;
			if (row["ngay_nhac_viec"] != DBNull.Value)
				row["ngay_nhac_viec"] = Sys.Data.ToDate(row["ngay_nhac_viec"]).Date;
			var cmd = new SqlCommand("EXEC dbo.Smkbnv1lan_InsertOrUpdate @Id, @Nhac, @Ma_dvcs, @Noi_dung, @Ngay, @So_ngay,@Menu_id,@Users,@Gc_nhac_viec,@Ma_phan_he");
			cmd.Parameters.Add("@Id", SqlDbType.Int).Value = Sys.Data.ToInt(row["id"]);
			cmd.Parameters.Add("@Nhac", SqlDbType.Bit).Value = row["co_nhac_viec"];
			cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = row["ma_dvcs"];
			cmd.Parameters.Add("@Noi_dung", SqlDbType.NVarChar).Value = row["noi_dung_nhac_viec"];
			cmd.Parameters.Add("@Ngay", SqlDbType.SmallDateTime).Value = row["ngay_nhac_viec"];
			cmd.Parameters.Add("@So_ngay", SqlDbType.Int).Value = Sys.Data.ToInt(row["so_ngay"]);
			cmd.Parameters.Add("@Menu_id", SqlDbType.NVarChar).Value = row["menu_id"];
			cmd.Parameters.Add("@Users", SqlDbType.NVarChar).Value = row["user_nhac_viec"];
			cmd.Parameters.Add("@Gc_nhac_viec", SqlDbType.NVarChar).Value = row["gc_nhac_viec"];
			cmd.Parameters.Add("@Ma_phan_he", SqlDbType.VarChar).Value = row["ma_phan_he"];
			var newId = Sql.ExcuteScalar(cmd);
			cmd = new SqlCommand("EXEC Smkbnv1lan_UpdateBack @Loai, @Stt_rec, @Nhac, @Gc_nhac_viec");
			cmd.Parameters.Add("@Loai", SqlDbType.VarChar).Value = row["loai"];
			cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = row["stt_rec"];
			cmd.Parameters.Add("@Nhac", SqlDbType.Bit).Value = row["co_nhac_viec"];
			cmd.Parameters.Add("@Gc_nhac_viec", SqlDbType.NVarChar).Value = row["gc_nhac_viec"];
			Sql.ExcuteNonQuery(cmd);
			return Sys.Data.ToInt(newId);
		}
		#endregion

		#region browse events

		/// <summary>
		/// Ctrl+L reopens the filter dialog and reloads only if it is confirmed; Ctrl+R reloads
		/// with the current parameters.
		/// </summary>
		private void OBrowse_CTRL_L(object sender, EventArgs e) {
			var frmLoc = new FrmLoc { Title = title };
			if (!frmLoc.ShowDialog().GetValueOrDefault())
				return;
			QueryData(false);
		}

		private void oBrowse_CTRL_R(object sender, EventArgs e) {
			QueryData(false);
		}
		#endregion

		#region Support Method

		/// <summary>
		/// Inclusive range: GetList(1, 3) gives [1, 2, 3], and start &gt; end gives an empty array.
		/// </summary>
		internal static int[] GetList(int start, int end) {
			var list = new List<int>();
			for (var i = start; i <= end; i++)
				list.Add(i);
			return list.ToArray();
		}

		/// <summary>
		/// Sets the status text from co_nhac_viec in the language chosen by IsVie, e.g. true gives
		/// "1 - Reminder" in English.
		/// </summary>
		private static void UpdateInfo(DataRowView r) {
			bool co_nhac_viec = Sys.Data.ToBool(r["co_nhac_viec"]);
			if (co_nhac_viec)
				r["ten_trang_thai"] = IsVie ? "1 - Có nhắc" : "1 - Reminder";
			else
				r["ten_trang_thai"] = IsVie ? "0 - Không nhắc" : "0 - Not reminder";
		}

		/// <summary>
		/// Numbers rows 1..n in the view's sort order; deleted rows are not in the view, so the
		/// numbers stay contiguous.
		/// </summary>
		private static void UpdateStt(DataView dv) {
			var i = 1;
			foreach (DataRowView dr in dv)
				dr["stt"] = (i++);
		}
		#endregion
	}
}

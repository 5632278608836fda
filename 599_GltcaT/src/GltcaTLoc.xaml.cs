using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using NorvaVia;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmDefine;
using LorlaNor;
using SmReport;


namespace GltcaT
{
	/// <summary>
	/// Filter of GltcaT, after the sibling 527_GltccT's GltccTLoc (both taken over from Gltca99T's
	/// Gltca99TLoc), with the template key Gltca and the module's own edit window GltcaTF.
	/// </summary>
	public partial class GltcaTLoc : FormFilter
	{
		public GltcaTLoc()
		{

			InitializeComponent();
			LoadReportTemplate();
			manager = new Manager(StartupBase.SysObj, "Gltca", StartUp.TemplateFields, "stt;ma_so");
            // SearchInit is deferred to background priority, so it runs after the pending load
            // work.
            Dispatcher.BeginInvoke(new Action(() =>
			{
				txtMaDVCS.SearchInit();
			}), DispatcherPriority.Background);
		}
		#region button Event

		private bool bResult=false;
		public StartUp Xuly{get;set;}


		private void txt_GotFocus(object sender, RoutedEventArgs e)
		{
			(sender as NumericTextBox).SelectAll();
		}

		public string AdvanceFilter
		{
			get
			{
				// The SQL is rebuilt on every read, and only the first filter string is returned.
				GridSearch._GenerateSQLString();
				return GridSearch.arrStrFilter[0];
			}
		}

		#endregion
        public bool isFirstLoad = true;
		/// <summary>
		/// Steps run in this order: check the date, require a template, check its lines, mark it as
		/// the default, refresh the report when this is not the first load, then hide.
		/// </summary>
		private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
		{
			StartUp.dtFilter.Rows[0]["ky_bc"] = txtKy_bc.Text;
			// Ngày chứng từ
			if (!txtNgay_ct0.IsValueValid || txtNgay_ct0.Text=="")
			{
				ExMessageBox.Show(2305, StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtNgay_ct0.Focus();
				return;
			}
			// Chọn mau_bc                       
			if (cboChon_mau.SelectedItem == null)
			{
				ExMessageBox.Show(4385, StartupBase.SysObj, "Chưa chọn mẫu báo cáo!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				cboChon_mau.Focus();
				return;
			}
            var mau_bc = ((DataRowView)cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
			((DataTable)DataContext).Rows[0]["chon_mau"] = mau_bc;

			var sSQLArr = @"select DISTINCT ma_so, cach_tinh from dmmaubcct where ma_so IS NOT NULL and mau_bc = @mau_bc";
			var cmdArr = new SqlCommand(sSQLArr);
			cmdArr.Parameters.AddWithValue("@mau_bc", mau_bc);
			var table = Sql.ExcuteReader(cmdArr).Tables[0];
			
			CheckTemplate(table);
            bResult = true;
            DataRowView drv = cboChon_mau.SelectedItem as DataRowView;
            // One statement sets the chosen file to 1 and every other template of this report code
            // to 0. LoadReportTemplate then preselects that file next time.
            var cmdUpdate = new SqlCommand("UPDATE Dmmaubc SET [default] = CASE WHEN file_maubc = @file_maubc THEN 1 ELSE 0 END WHERE ma_maubc = @ma_maubc");
            cmdUpdate.Parameters.AddWithValue("@file_maubc", drv["file_maubc"]);
            cmdUpdate.Parameters.AddWithValue("@ma_maubc", drv["ma_maubc"]);
            Sql.ExcuteNonQuery(cmdUpdate);
            // Later openings regenerate the query and refresh the browse from here.
            if (!isFirstLoad)
            {
                Xuly.GenSql();
                Xuly.oBrowse_CTRL_R(null, null);
            }
            // The dialog is hidden rather than closed so the same instance can be shown again.
            this.Hide();
            
		}
        /// <summary>
        /// Returns true once OK has got past the date and template checks.
        /// </summary>
        public bool ShowDialog()
        {
            base.ShowDialog();
            return bResult;
        }
	
		#region Check Syntax

		/// <summary>
		/// Enter on a check editor moves focus to the next control.
		/// </summary>
		protected override bool IsEnterToPassObject(object sender)
		{
			if (sender is Infragistics.Windows.Editors.XamCheckEditor)
			{
				(sender as Infragistics.Windows.Editors.XamCheckEditor).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
				return true;
			}
			return base.IsEnterToPassObject(sender);
		}
		#endregion
		#region Template Report
		/// <summary>
		/// Khởi tạo đối tượng quản lý mẫu báo cáo: manager
		/// </summary>
		Manager manager;
	
		#region khởi tạo các events

		private void FrmGltcaTLoc_Loaded(object sender, RoutedEventArgs e)
		{
			GridSearch.SysObj = this.BindingSysObj;
			GridSearch.filterID = "GltcaT";
			GridSearch.tableList = "ct00";

			cboKieu_bc.Focus();
		}

		#endregion
		/// <summary>
		/// The index is cleared before rebinding. The first row is selected, then the last row
		/// flagged as default replaces it. The name column follows the language.
		/// </summary>
		private void LoadReportTemplate()
		{
			var cmd = new SqlCommand("SELECT nh_bc,tt_qd, file_maubc, ten_maubc, ten_maubc2, ma_maubc, [default] FROM dmmaubc WHERE ma_maubc = @ma_maubc ORDER BY [order]");
			cmd.Parameters.AddWithValue("@ma_maubc", "Gltca");
			var ds = Sql.ExcuteReader(cmd);
			if (ds.Tables.Count == 0) return;
			cboChon_mau.SelectedIndex = -1;
			cboChon_mau.ItemsSource = ds.Tables[0].DefaultView;
			cboChon_mau.DisplayMemberPath = StartupBase.M_LAN == "V" ? "ten_maubc" : "ten_maubc2";
			cboChon_mau.SelectedIndex = 0;
			for (int i = 0; i < ds.Tables[0].DefaultView.Count; i++)
				if (ds.Tables[0].Rows[i]["default"].ToString().Trim() == "1")
					cboChon_mau.SelectedIndex = i;
		}

		public string Mau_bc { get; set; }

		/// <summary>
		/// Handlers are attached around Show and detached after it returns, so each click leaves no
		/// handlers behind. The list is reloaded afterwards to pick up edits.
		/// </summary>
		private void btnTaoMau_Click(object sender, RoutedEventArgs e)
		{			
			manager.CommandInsert += manager_CommandInsert;
			manager.CommandModify += manager_CommandModify;
			manager.CommandExit += manager_CommandExit;
			manager.CommandView += manager_CommandView;
			manager.CommandCopy += manager_CommandCopy;
			manager.Show();
			manager.CommandInsert -= manager_CommandInsert;
			manager.CommandModify -= manager_CommandModify;
			manager.CommandExit -= manager_CommandExit;
			manager.CommandView -= manager_CommandView;
			manager.CommandCopy -= manager_CommandCopy;
			LoadReportTemplate();
		}

		void manager_CommandCopy(DataRowView drv)
		{
			EditMau(drv, ActionTask.Copy);
		}

		void manager_CommandView(DataRowView drv)
		{
			EditMau(drv, ActionTask.View);
		}

		/// <summary>
		/// Lists codes that occur more than once and ignores blank ones: A1, A1, B2, B2 gives
		/// "A1,B2". This is only a warning, and the formula check still runs.
		/// </summary>
		void manager_CommandExit(object sender, EventArgs e)
		{   
			var dataView = manager.FormDetail.DataGrid.DataSource as DataView;
			var dt = dataView.ToTable(false, new string[] { "ma_so" }).Copy();
			var duplicateCodes = from d in dt.AsEnumerable()
								 where (d.Field<string>("ma_so") != null && d.Field<string>("ma_so").Trim().Length > 0)
								 group d by d.Field<string>("ma_so") into g
								 select new { ma_so = g.Key, count = g.Sum(x => 1) };
			
			var duplicateStr = "";
			foreach (var code in from a in duplicateCodes
								 where a.count > 1
								 select a.ma_so)
			{
				duplicateStr += "," + code.Trim();
			}
			if (duplicateStr.Length>0)
			{
				ExMessageBox.Show(2395, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] khai báo trùng!", duplicateStr.Substring(1)), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
			CheckTemplate(ReportDataTemplate);
		}
		

		/// <summary>
		/// A line with no formula is accepted only if its code appears in some line's formula. The
		/// check stops at the first bad line and returns false.
		/// </summary>
		private bool CheckTemplate(DataTable data)
		{
			var table = data;
			// Lookups use a copy because CheckNorm sets a primary key on the table it receives.
			var templateData = table.Copy();
			foreach (DataRow drv in table.Rows)
			{
				object formula = drv["cach_tinh"];
				object code = drv["ma_so"];

				// ReSharper disable once PossibleNullReferenceException
				if ((formula is DBNull) || formula.ToString().Trim().Length == 0)
				{
					if (!IsInFomula(templateData, code.ToString()))
					{
						ExMessageBox.Show(2400, StartupBase.SysObj, string.Format("Chỉ tiêu [{0}] chưa khai báo công thức tính!", code.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						return false;
					}
				}
				else if (!CheckNorm(templateData, formula.ToString(), false))
				{
					ExMessageBox.Show(2405, StartupBase.SysObj, string.Format("Khai báo sai chỉ tiêu: [{0}]!", code.ToString().Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return false;
				}
			}
			return true;
		}

		public DataTable ReportDataTemplate
		{
			get
			{
				var dataView = manager.FormDetail.DataGrid.DataSource as DataView;
				// The filter is set on the grid's own view, so it stays in effect after this
				// getter.
				dataView.RowFilter = "ma_so NOT IS NULL";
				return dataView.ToTable(true, new string[] { "ma_so", "cach_tinh" }).Copy();
			}
		}

		/// <summary>
		/// Check if a code is in any formula
		/// </summary>
		/// <param name="data"></param>
		/// <param name="code"></param>
		/// <returns></returns>
		private bool IsInFomula(DataTable data, string code)
		{
			foreach (DataRow drv in data.Rows)
			{
				// ReSharper disable once PossibleNullReferenceException
				object formula = drv["cach_tinh"];
				// This is a substring match, so code "A1" is found inside "A12+B3".
				if (formula is DBNull || formula.ToString().Trim().Length == 0 || !formula.ToString().Contains(code.Trim()))
					continue;
				return true;
			}

			return false;
		}

		/// <summary>
		/// A formula is codes joined by + or -, and each term must be a ma_so in data. "A1+B2-C3"
		/// checks A1, B2 and C3. Terms are not trimmed. An empty formula passes, and so does any
		/// table whose ma_so cannot become a key, for example because of duplicates.
		/// </summary>
		public static bool CheckNorm(DataTable data, string norm, bool notify)
		{
			norm = norm.Trim();

			if (norm.Length == 0)
				return true;
			try
			{
				data.PrimaryKey = new[] { data.Columns["ma_so"] };
			}
			catch (Exception)
			{
				return true;
			}
			string[] arr = norm.Split("+-".ToCharArray());
			for (int i = 0; i < arr.Length; i++)
			{
				
				if (!data.Rows.Contains(arr[i]))
				{
					if (notify)
						ExMessageBox.Show(2410, StartupBase.SysObj, "Khai báo công thức sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
					return false;
				}
			}
			return true;
		}


		void manager_CommandInsert(DataRowView drv)
		{
			EditMau(drv, ActionTask.Add);		
		}

		void manager_CommandModify(DataRowView drv)
		{
			EditMau(drv, ActionTask.Edit);			
		}

		/// <summary>
		/// The row is edited through a one-row clone. OK copies the clone back. Cancel deletes an
		/// inserted or copied row and restores a modified one from the snapshot.
		/// </summary>
		private void EditMau(DataRowView drv, ActionTask mode)
		{			
			var cloneItemArray = drv.Row.ItemArray;
			var title = ((manager.ActiveRecordFrmListTemplate as DataRecord).Cells[0].Value).ToString().Trim();
			
			if (StartupBase.M_LAN != "V")
			{
				title = ((manager.ActiveRecordFrmListTemplate as DataRecord).Cells[1].Value).ToString().Trim();
			}
            title = title + " - " + ((manager.ActiveRecordFrmListTemplate as DataRecord).DataItem as DataRowView)["file_maubc"].ToString().Trim();
			
			var readOnly = false;
			if (mode == ActionTask.Edit)
			{
				if (StartupBase.M_LAN == "V") title += " - Sửa"; else title += " - Edit";
			}
			else if (mode == ActionTask.View)
			{
				if (StartupBase.M_LAN == "V") title += " - Xem"; else title += " - View";
				readOnly = true;
			}
			else
			{
				if (StartupBase.M_LAN == "V") title += " - Thêm"; else title += " - New";
				if (manager.FormDetail.ActiveRecord != null && manager.FormDetail.ActiveRecord.DataItem != null && mode == ActionTask.Copy)
				{					
					object id = drv.Row["id"];
					// A copy takes every value of the active detail row but keeps this row's own
					// id.
					drv.Row.ItemArray = (manager.FormDetail.ActiveRecord.DataItem as DataRowView).Row.ItemArray;
					drv.Row["id"] = id;
				}
				else
				{
					// A new row belongs to the template selected in the list.
					drv.Row["mau_bc"] = (manager.ActiveRecordFrmListTemplate as DataRecord).Cells["file_maubc"].Value;
				}
			}
			var cloneTable = drv.Row.Table.Clone();          
			cloneTable.Rows.Add(drv.Row.ItemArray);
			var formDetail = new GltcaTF(mode) { DisplayLanguage = DisplayLanguage, DataContext = cloneTable, IsReadOnly = readOnly, BindingSysObj = BindingSysObj, Title = SysFunc.Cat_Dau(title), Mode = mode, ReportDataTemplate = ReportDataTemplate, CodeIsExisted = CheckCode };
			if (!formDetail.ShowDialog())
			{
				if (mode == ActionTask.Add||mode == ActionTask.Copy)
				{
					drv.Delete();
					drv.EndEdit();
				}					
				else
				{
					drv.Row.ItemArray = cloneItemArray;
				}					
			}else
			{				
				drv.Row.ItemArray = cloneTable.Rows[0].ItemArray;				
			}				
		}

		/// <summary>
		/// Returns true, with a warning, when the code already exists, and false for a blank code.
		/// It searches the underlying table, so rows hidden by the view's filter count too.
		/// </summary>
		private bool CheckCode(string ma_so)
		{
			if (ma_so.Trim() == "")
				return false;			
			var data = manager.FormDetail.DataGrid.DataSource as DataView;           
			var find = data.Table.Select(string.Format("ma_so = '{0}'", ma_so));
			if (find.Any())
			{
				ExMessageBox.Show(2415, StartupBase.SysObj, string.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return true;
			}		
			return false;
		}

		#endregion

		/// <summary>
		/// Closing is cancelled and the window is hidden, so its state survives for the next
		/// ShowDialog.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = true;
			base.OnClosing(e);
			this.Hide();
		}		
	}
}

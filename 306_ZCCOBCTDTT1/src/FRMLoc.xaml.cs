/*
 * Collects the filter for this report and maintains the account pairs stored in dmtdtt. OnOk
 * checks the date and project code, builds a SQL where clause in GetFilter, fills the one-row
 * StartUp.tbinfo with the date and project names, and hands everything to
 * StartUp.CallGridVouchers. The account side reads dmtdtt into tbMau and lets the user edit it in
 * a browse dialog, where F3 opens a detail form for the active record. Afterwards every row is
 * written back and the four account boxes are refreshed through LoadAccount, which also runs when
 * the form loads.
 */
#pragma warning disable 1591

using System.Linq;

namespace ZCCOBCTDTT1
{

	/// <summary>
	/// FrmLoc
	/// </summary>
	public partial class FrmLoc : SmReport.FormFilter
	{
		
		
		#region Khai báo các biến
		
		/// <summary>
		/// Copy of dmtdtt edited in the browse dialog; its rows are what UpdateData writes back.
		/// </summary>
		System.Data.DataTable tbMau = new System.Data.DataTable();
		
		/// <summary>
		/// Last record activated in the browse grid; F3 edits this one and does nothing while it is
		/// null.
		/// </summary>
		Infragistics.Windows.DataPresenter.DataRecord DataRec = null;
		
		/// <summary>
		/// Passed to CallGridVouchers and decides whether OnOk adds the tbinfo columns.
		/// </summary>
		public bool isFirstLoad = true;
		#endregion
		
		#region Khởi tạo và load form
		public FrmLoc()
		{
			InitializeComponent();
			LorlaNor.SysFunc.LoadIcon(this);
			BindingSysObj = JalroTra.StartupBase.SysObj;
		}

		private void Form_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			TxtStartDateTime.Focus();
            GridSearch.SysObj = JalroTra.StartupBase.SysObj;
            // The grid filter builds its conditions over v_COBCTDTT1; GetFilter takes the first
            // string it generates.
            GridSearch.tableList = "v_COBCTDTT1";
            LoadAccount();			
		}
		#endregion
		
		#region Xử lý phím Enter trên combobox
		protected override bool IsEnterToPassObject(object sender)
		{
			// Enter on a combo editor counts as moving on to the next control instead of following
			// the base rule.
			if (sender is Infragistics.Windows.Editors.XamComboEditor)
				return true;
			else
			return base.IsEnterToPassObject(sender);
		}
		#endregion
		
		#region Lấy điều kiện lọc
		/// <summary>
		/// Starts from 1=1 so every condition can be appended with and. Unit and project codes
		/// match as prefixes with quotes doubled: unit A'B gives 1=1 and ma_dvcs Like 'A''B%'. The
		/// grid's first generated condition is appended last when it is not empty.
		/// </summary>
		public string GetFilter()
		{
			string Param = " 1=1";
			if (!string.IsNullOrEmpty(txtMaDVCS.Text))
			{
				Param += " and ma_dvcs Like '" + txtMaDVCS.Text.Replace("'", "''") + "%'";
			}
			if (!string.IsNullOrEmpty(txtMaDuAn.Text))
			{
				Param += " and ma_vv Like '" + txtMaDuAn.Text.Replace("'", "''") + "%'";
			}
			GridSearch._GenerateSQLString();
			if (GridSearch.arrStrFilter != null)
			{
				if (!string.IsNullOrEmpty(GridSearch.arrStrFilter[0]))
				{
					Param += " and " + GridSearch.arrStrFilter[0];
				}
			}
			return Param;
		}
		#endregion

		#region Xử lý nút đồng ý thì thay đổi thông tin tìm kiếm
		private void ConfirmGridView_OnOk(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// An empty or invalid date stops here with a message and puts focus back on the
				// date.
				if (!TxtStartDateTime.IsValueValid || TxtStartDateTime.Text.Trim().Equals(""))
				{
					JalroTra.ExMessageBox.Show(115, JalroTra.StartupBase.SysObj, "Ngày lọc chứng từ không hợp lệ!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
					TxtStartDateTime.Focus();
					return;
				}
				// A project code that fails CheckLostFocus stops the run with a message.
				if (!txtMaDuAn.CheckLostFocus())
				{
					JalroTra.ExMessageBox.Show(125, JalroTra.StartupBase.SysObj, "Chưa vào mã dự án!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
					txtMaDuAn.IsFocus = true;
					return;
				}
				string Param = GetFilter();
				
				Hide();
				var gbsoKep = true;				
				// Template value 1 clears the flag; any other value leaves it true.
				if (cbMauBaoCao2.Value.ToString().Equals("1")) gbsoKep = false;
				
				if (isFirstLoad)
				{
					// Adding these columns again to the same table would throw, as DataTable
					// column names must be unique, so this runs only while isFirstLoad is true.
					StartUp.tbinfo.TableName = "tbInfo";
					StartUp.tbinfo.Columns.Add("ngay_ct", typeof(string));
					StartUp.tbinfo.Columns.Add("ma_vv", typeof(string));
					StartUp.tbinfo.Columns.Add("ten_vv", typeof(string));
					StartUp.tbinfo.Columns.Add("ten_vv2", typeof(string));
				}
				StartUp.tbinfo.Rows.Clear();
				txtMaDuAn.SearchInit();
				
				// The single info row holds the date as dd-MM-yyyy, or empty when the date is
				// DBNull, then the trimmed code and both project names, left empty when no project
				// row was found.
				StartUp.tbinfo.Rows.Add
					(new object[]
					 {
						TxtStartDateTime.Value == System.DBNull.Value?"":System.Convert.ToDateTime(TxtStartDateTime.Value).ToString("dd-MM-yyyy"),
						txtMaDuAn.Text.Trim(),txtMaDuAn.RowResult == null?"":txtMaDuAn.RowResult["ten_vv"].ToString().Trim(),
						txtMaDuAn.RowResult == null?"":txtMaDuAn.RowResult["ten_vv2"].ToString().Trim()		               
					});
				
				StartUp.CallGridVouchers(isFirstLoad, TxtStartDateTime.Value, Param, gbsoKep);
			}
			catch (System.Exception ex)
			{
				// Any exception in this handler is passed to the error log instead of propagating.
				SmErrorLib.ErrorLog.CatchMessage(ex);
			}
		}

		#endregion

		/// <summary>
		/// Shows ten_vv when strLan is V, otherwise ten_vv2, and clears the label when no project
		/// row matched; PreviewLostFocus below does the same.
		/// </summary>
		private void txtMaDuAn_LostFocus(object sender, System.Windows.RoutedEventArgs e)
		{

			if(txtMaDuAn.RowResult != null)
			{
				if (StartUp.strLan.Equals("V"))
				{
					lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv"].ToString().Trim();
				}
				else
				{
					lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv2"].ToString().Trim();
				}
			}
			else  lblTenDuAn.Text = "";
			
		}

		private void EditTk()
		{
			// RTrim removes trailing spaces from both account codes before they reach the grid.
			string strSQL = "SELECT ten, ten2, Rtrim(tk_no) as tk_no, RTrim(tk_co) as tk_co FROM dmtdtt";

			System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand (strSQL);
			System.Data.DataSet dsRe = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
			// Without a result the dialog is not shown and nothing is saved.
			if(dsRe == null || dsRe.Tables.Count == 0) return;
				tbMau = dsRe.Tables[0].Copy();
			
			System.Data.DataView dv =tbMau.DefaultView;

			LorlaNor.SM.FormBrowse.FormBrowse oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse (JalroTra.StartupBase.SysObj, 
			                                                                            dv, 
			                                                                            StartUp.GetTableShow(1));
			// Leaving a record uppercases its accounts; activating one stores it in DataRec for
			// F3.
			oBrowse.DataGrid.RecordDeactivating += new System.EventHandler<Infragistics.Windows.DataPresenter.Events.RecordDeactivatingEventArgs>(DataGrid_RecordDeactivating);
			oBrowse.DataGrid.RecordActivated += new System.EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(DataGrid_RecordActivated);
			oBrowse.frmBrw.Title = "Sua tai khoan";
			if (JalroTra.StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = "Edit account";
			oBrowse.F3 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F3(oBrowse_F3);
			oBrowse.frmBrw.LanguageID = "Zccobctdtt1Edit";
			oBrowse.ShowDialog();
			
			// Closing the dialog can leave an edit pending; ending cell edit and updating the
			// record pushes it into tbMau before it is saved.
			if (oBrowse.DataGrid.ActiveCell != null)
				oBrowse.DataGrid.ActiveCell.EndEditMode();
			if (oBrowse.DataGrid.ActiveRecord != null)
				(oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Update();
			
			// Runs synchronously on the UI dispatcher at background priority: every row of tbMau
			// is written back, then the four account boxes are reloaded.
			Dispatcher.Invoke(new System.Action(() =>
			            	                     {
			            	                     	UpdateData(tbMau);
			            	                     	LoadAccount();
			            	                     }), System.Windows.Threading.DispatcherPriority.Background, null);
			

		}

		private void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
		{
			DataRec = e.Record as Infragistics.Windows.DataPresenter.DataRecord;
		}
		
		private void oBrowse_F3(object sender, System.EventArgs e)
		{
			if (DataRec == null) return;
			
			frmF3 oView = new frmF3();
			oView.DisplayLanguage = DisplayLanguage;
			System.Data.DataTable tempTable = tbMau.Copy();
			// The filtered copy shows only rows whose ten equals the active record's, with quotes
			// doubled, so the detail form edits the copy and not tbMau.
			tempTable.DefaultView.RowFilter =" ten = '" + DataRec.Cells["ten"].Value.ToString().Replace("'", "''") + "'";
			
			if (tbMau.DefaultView.Count <= 0)
				return;
			oView.DataContext = tempTable.DefaultView;
			
			oView.BindingSysObj = BindingSysObj;
			oView.Title = "Sua tai khoan";
			LorlaNor.SysFunc.LoadIcon(oView);
			oView.ShowDialog();
			// Only when the detail form reports an edit are the first filtered row's accounts
			// copied to the grid record and committed.
			if (oView.OnEdit == true)
			{
				DataRec.Cells["tk_no"].Value = tempTable.DefaultView[0]["tk_no"];
				DataRec.Cells["tk_co"].Value = tempTable.DefaultView[0]["tk_co"];
				DataRec.Update();
			}
			
		}
		
		/// <summary>
		/// Builds one UPDATE per row into a single newline-separated batch keyed on ten, with
		/// quotes doubled in every value; for ten TIEN_HD, tk_no 131 and tk_co 331 the line reads
		/// UPDATE dmtdtt SET tk_no='131', tk_co = '331' WHERE ten = 'TIEN_HD'. An empty table sends
		/// nothing.
		/// </summary>
		private void UpdateData(System.Data.DataTable data)
		{
			string strSQL = "UPDATE dmtdtt SET tk_no='{0}', tk_co = '{1}' WHERE ten = '{2}'\n";
			string strSQLUpdate = "";
			
			foreach (System.Data.DataRow row in data.Rows)
				strSQLUpdate += string.Format(strSQL,
				                              row["tk_no"].ToString().Replace("'", "''"), row["tk_co"].ToString().Replace("'", "''"), row["ten"].ToString().Replace("'", "''")
				                              );
			System.Diagnostics.Debug.WriteLine(strSQLUpdate);
			if (strSQLUpdate != "")
				JalroTra.StartupBase.SysObj.ExcuteNonQuery(new System.Data.SqlClient.SqlCommand (strSQLUpdate));
		}

		private void DataGrid_RecordDeactivating(object sender, Infragistics.Windows.DataPresenter.Events.RecordDeactivatingEventArgs e)
		{
			Infragistics.Windows.DataPresenter.DataRecord rec = e.Record as Infragistics.Windows.DataPresenter.DataRecord;
			// Accounts are kept upper case whatever the user typed.
			rec.Cells["tk_no"].Value = rec.Cells["tk_no"].Value.ToString().ToUpper();
			rec.Cells["tk_co"].Value = rec.Cells["tk_co"].Value.ToString().ToUpper();
		}

		private void frmCOBCTDTT2_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
		}

		private void txtMaDuAn_PreviewLostFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
		{
			if(txtMaDuAn.RowResult != null)
			{
				if (StartUp.strLan.Equals("V"))
				{
					lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv"].ToString().Trim();
				}
				else
				{
					lblTenDuAn.Text = txtMaDuAn.RowResult["ten_vv2"].ToString().Trim();
				}
			}
			else lblTenDuAn.Text = "";
		}

        private void btnXem_khai_bao_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            EditTk();
        }

        /// <summary>
        /// Reads dmtdtt and fills the boxes from the rows whose trimmed ten is TIEN_HD and TIEN_TT;
        /// a missing row leaves its two boxes as they were.
        /// </summary>
        private void LoadAccount()
        {
            string strSQL = "SELECT ten, ten2, Rtrim(tk_no) as tk_no, RTrim(tk_co) as tk_co FROM dmtdtt";

            System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand(strSQL);
            System.Data.DataSet dsRe = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            if (dsRe == null || dsRe.Tables.Count == 0) return;
            System.Data.DataRow row = dsRe.Tables[0].Rows.Cast<System.Data.DataRow>().FirstOrDefault(x => x["ten"].ToString().Trim() == "TIEN_HD");
            if (row != null)
            {
                txtDa_tk_no_dt.Text = row["tk_no"].ToString().Trim();
                txtDa_tk_co_dt.Text = row["tk_co"].ToString().Trim();
            }
            System.Data.DataRow row2 = dsRe.Tables[0].Rows.Cast<System.Data.DataRow>().FirstOrDefault(x => x["ten"].ToString().Trim() == "TIEN_TT");
            if (row2 != null)
            {
                txtDa_tk_no_tt.Text = row2["tk_no"].ToString().Trim();
                txtDa_tk_co_tt.Text = row2["tk_co"].ToString().Trim();
            }
        }
    }
}

#pragma warning restore 1591

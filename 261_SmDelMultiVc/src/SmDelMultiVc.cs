/*
 * Run loads the menu's command row and shows the filter window FormLoc as a modal dialog.
 * QueryData runs the SmDelMultiVc_Load procedure with the filter values. With isFirstLoad true it
 * builds the browse grid, adds a delete button and key handlers, shows the grid and then ends the
 * process; otherwise it only swaps the grid's data. Deleting copies the ticked rows into the temp
 * table #Dsvc on one connection, runs a check procedure, asks for confirmation, runs the delete
 * procedure and removes the rows from the grid's table. The view-model classes report a tri-state
 * "all checked" value over lists of checkable items.
 */
namespace SmDelMultiVc
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using DalnoLio;
	using Infragistics.Windows.Editors;
	using LorlaNor;
	using System.Collections;
	using System.Windows;
	using System.Linq;
	using Infragistics.Windows.DataPresenter;
	using SmErrorLib;
	using System.Collections.Generic;
	using static DalnoLio.Sys;
	using System.Windows.Input;
	using System.ComponentModel;
	using Microsoft.Win32;
	using ToolBarButton = JalroTra.ToolBarButton;

	internal class StartUp : StartupBase
    {
		#region Declarations
		/// <summary>
		/// Browse window shared by QueryData and every handler below; it stays null until
		/// QueryData(true) has run, so the handlers assume a first load has happened.
		/// </summary>
		static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
		/// <summary>
		/// Command row from GetCommandInfo; it supplies the titles ("bar", "bar2") and the browse
		/// layouts ("VBrowse1", "EBrowse1").
		/// </summary>
		static DataRow CommandInfo;
		/// <summary>
		/// Filter window whose text boxes feed the query parameters; it is reused and hidden rather
		/// than rebuilt.
		/// </summary>
		static FormLoc _frmLoc;
		#endregion

		#region Run
		/// <summary>
		/// Run
		/// </summary>
		public override void Run()
		{
			Namespace = "SmDelMultiVc";
			try
			{
                // When no command row is found, nothing is shown and Run returns without a
                // message.
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                if (CommandInfo != null)
				{
                    _frmLoc = new FormLoc();
                    // M_LAN equal to "V" picks column "bar"; any other value picks "bar2".
                    _frmLoc.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()): SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    // ShowDialog blocks until the filter window closes.
                    _frmLoc.ShowDialog();
                }
			}
			catch (Exception ex)
			{
                // Any failure during startup is reported only as a message box with the exception
                // text.
                MessageBox.Show(ex.Message);
            }
		}
        #endregion

        #region Hàm QueryData
        /// <summary>
        /// Reads every filter value from _frmLoc, so the filter window must exist before this is
        /// called.
        /// </summary>
        public static void QueryData(bool isFirstLoad)
        {
            try
            {
                SqlCommand oCommand = new SqlCommand();
                oCommand.CommandText = "Exec SmDelMultiVc_Load @Ma_dvcs, @Ngay_ct1, @ngay_ct2, @Ma_cts, @Ma_qs, @So_ct1, @So_ct2, @Nguon, @LocNsd";
                oCommand.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _frmLoc.txtMa_dvcs.Text.Trim();
                // Dates are sent as text in yyyyMMdd form, an eight-digit year-month-day string; a
                // null Value formats to an empty string.
                oCommand.Parameters.Add("@Ngay_ct1", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", _frmLoc.TxtNgay_ct1.Value);
                oCommand.Parameters.Add("@Ngay_ct2", SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", _frmLoc.TxtNgay_ct2.Value);
                oCommand.Parameters.Add("@Ma_cts", SqlDbType.VarChar).Value = _frmLoc.txtma_cts.Text.Trim();
                oCommand.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = _frmLoc.txtMa_qs.Text.Trim();
                oCommand.Parameters.Add("@So_ct1", SqlDbType.VarChar).Value = _frmLoc.TxtSo_ct1.Text.Trim();
                oCommand.Parameters.Add("@So_ct2", SqlDbType.VarChar).Value = _frmLoc.TxtSo_ct2.Text.Trim();
                oCommand.Parameters.Add("@Nguon", SqlDbType.VarChar).Value = _frmLoc.txtNguon.Text.Trim();                

                // A value of exactly "1" (after trimming) limits the load to the current user's
                // id; any other value sends an empty string.
                if (_frmLoc.txtLocNsd.Text.Trim() == "1")
                    oCommand.Parameters.Add("@LocNsd", SqlDbType.VarChar).Value = Sys.User.M_User_Id;
                else
                    oCommand.Parameters.Add("@LocNsd", SqlDbType.VarChar).Value = "";

                // Only the first result set is used; any further tables returned by the procedure
                // are ignored.
                DataSet oDataSet = Sql.ExcuteReader(oCommand);
                DataTable ds = oDataSet.Tables[0];


                if (isFirstLoad)
                {
                    // IsVie selects the layout column in the same way M_LAN selects the title
                    // column.
                    string VBrowse = CommandInfo[IsVie ? "VBrowse1" : "EBrowse1"].ToString();
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(ds.DefaultView, VBrowse);

                    // Ctrl+R reloads through QueryData(false); Ctrl+L reopens the filter window.
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;

                    oBrowse.frmBrw.PreviewKeyDown += FrmBrw_PreviewKeyDown;
                    oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    //thêm button xóa
                    var btnHolder = (System.Windows.Controls.ToolBar)oBrowse.frmBrw.ToolBar.FindName("tbReport");
                    // If the toolbar named "tbReport" is not found, no delete button is added, but
                    // the grid is still shown.
                    if (btnHolder != null)
                    {
                        ToolBarButton btn = new ToolBarButton();
                        btn.Name = "btnDel";
                        btn.ImagePath = @"Images\Delete.png";
                        btn.Text = M_LAN.Equals("V")?"Xóa":"Delete";
                        btn.BorderBrush = null;
                        btn.Click += btnDel_cick;
                        // Inserting at position 4 needs at least four items already in the
                        // toolbar; with fewer, Insert throws and the outer catch shows the
                        // message.
                        btnHolder.Items.Insert(4, btn);

                        // Every toolbar item is cast to Button; the items named btnDetail,
                        // btnOption and btnPrint are collapsed.
                        foreach (System.Windows.Controls.Button button in btnHolder.Items)
                        {
                            switch (button.Name)
                            {
                                case "btnDetail":
                                case "btnOption":
                                case "btnPrint":                                    
                                    button.Visibility = Visibility.Collapsed;
                                    break;

                            }

                        }                        
                    }

                    oBrowse.frmBrw.LanguageID = "SmDelMultiVcBrw";

                    // ShowDialog blocks until the browse window closes.
                    oBrowse.ShowDialog();

                    // Closing the browse window ends the whole process with exit code 0, so
                    // control never returns to the filter dialog.
                    Environment.Exit(0);

                }
                else
                {
                    // Later loads only replace the data source; the event handlers and the toolbar
                    // added on the first load stay in place.
                    oBrowse.DataGrid.DataSource = ds.DefaultView;

                }

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Ctrl+A ticks and Ctrl+U unticks every record that passes the grid filter. Space with no
        /// modifier flips the tag of the active record.
        /// </summary>
        private static void FrmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A) SelectAll(true);

                if (Keyboard.IsKeyDown( Key.U)) SelectAll(false);
            }

            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
            {
                // Records that are not data records, such as group rows, cast to null and are
                // ignored.
                var rec = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                if (rec == null) return;
                var tag = Sys.Data.ToBool(rec.Cells["tag"].Value);
                SelectOne(!tag, rec);
            }
            
        }

        private static void btnDel_cick(object sender, EventArgs e)
        {
            // Commits any cell still in edit mode so that a box ticked a moment ago reaches the
            // DataTable before the Select below reads it.
            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            var cell = oBrowse.DataGrid.ActiveCell;
            if (cell != null)
            {
                cell.EndEditMode();
                cell.Record.Update();
            }

                       
            var dv = oBrowse.DataGrid.DataSource as DataView;

            // Select runs on the underlying table, not on the view, so the row filter of the
            // DataView is not applied here.
            var rows = dv.Table.Select("tag = 1");            
            if (rows.Length == 0)
            {                
                ExMessageBox.Show(1234,"Chưa chọn chứng từ cần xóa!");
                return;
            }

            // The whole batch is refused if any one ticked row has an e-invoice status set.
            if(rows.Any(x=> DaPhathangHddt(x["tinh_trang_hddt"].ToString())))
            {
                ExMessageBox.Show(2531, "Đã có phát sinh HĐĐT không được xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The copy must hold the columns stt_rec, ma_ct and ngay_ct, which Upload maps by
            // name.
            var tbl = rows.CopyToDataTable();

            // Upload, the check and the delete all share this connection because #Dsvc is a
            // session temp table that exists only on it.
            var cnn = GetConnection();
            try
            {
            Upload(tbl, cnn);

            var cmd = new SqlCommand("EXEC SmDelMultiVc_Check", cnn);
            var dsCheck = new DataSet();
            var da = new SqlDataAdapter(cmd);
            // Each result set of the check procedure is a reason to refuse: the first is for
            // allocated vouchers, the second for invoiced sales issues, the third for orders that
            // already have documents.
            da.Fill(dsCheck);

            if(dsCheck.Tables.Count > 0)
            {
                #region thong bao
                //co chung tu da duoc phan bo. ko dc xoa
                if (dsCheck.Tables[0].Rows.Count > 0)
                {
                    ExMessageBox.Show(2231, "Có chứng từ đã được phân bổ tiền hàng, không thể xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                //phiếu xuất bán đã dc lập hóa đơn bán ko dc xóa
                if (dsCheck.Tables.Count > 1 && dsCheck.Tables[1].Rows.Count > 0)
                {
                    ExMessageBox.Show(2232, "Có phiếu xuất bán đã được lập hóa đơn bán, không thể xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                //đơn hàng bán đã dc lập hóa đơn ko dc xóa
                if (dsCheck.Tables.Count > 2 && dsCheck.Tables[2].Rows.Count > 0)
                {
                    var tbl3 = dsCheck.Tables[2];
                    // A "type" value of "HDB" in any row of the third table selects the
                    // sales-order message; otherwise the purchase-order message is shown.
                    if (tbl3.Rows.Cast<DataRow>().Any(x => x["type"].ToString() == "HDB"))
                        ExMessageBox.Show(2233, "Có đơn hàng bán đã được lập hóa đơn, không thể xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    else
                        ExMessageBox.Show(2234, "Có đơn hàng mua đã được lập chứng từ, không thể xóa!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    
                    return;
                }
                #endregion
            }

            // The dialog defaults to No, so pressing Enter does not delete.
            if (ExMessageBox.Show(1235,"Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                //xoa
                cmd = new SqlCommand("EXEC SmDelMultiVc_Del", cnn);
                // CommandTimeout is in seconds.
                cmd.CommandTimeout = 900000;
                cmd.ExecuteNonQuery();

                // xóa row dc select trên datatable browse
                foreach (DataRow dataRow in rows)
                    dv.Table.Rows.Remove(dataRow);

                // Rows are dropped from the local table only after the server delete succeeds;
                // AcceptChanges then commits the pending tag edits on the remaining rows.
                dv.Table.AcceptChanges();
            }
            }
            finally
            {
                // The connection is disposed on every path, including the early returns above,
                // which also drops #Dsvc.
                cnn.Dispose();
            }
        }

        /// <summary>
        /// Returns true when the status is non-empty and not "0" after trimming; for example " 1 "
        /// gives true, "0 " gives false and null gives false.
        /// </summary>
        private static bool DaPhathangHddt(string tinh_trang_hdddt)
        {
            if (string.IsNullOrEmpty(tinh_trang_hdddt))
                return false;
            return tinh_trang_hdddt.Trim() != "0";
        }

        #endregion
        #region Những hàm phụ - UpLoad,Connection,...
        private static SqlConnection GetConnection()
        {
            // The connection is returned already open, and the caller must dispose it.
            var cnn = new SqlConnection(SysObj.M_ConnectString);
            cnn.Open();
            return cnn;
        }

        public static void Upload(DataTable tbl, SqlConnection connection)
        {
            // With the condition 1=0, SELECT INTO creates an empty #Dsvc whose three columns take
            // their types from ph81.
            string sql = "Select stt_rec, ma_ct, ngay_ct Into #Dsvc From ph81 Where 1=0";

            using (SqlCommand cmd = new SqlCommand(sql, connection))
            {
                cmd.CommandTimeout = 900000; // Set timeout to 900000
                cmd.ExecuteNonQuery();
            }

            using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
            {
                bulkCopy.ColumnMappings.Add("stt_rec", "stt_rec");
                bulkCopy.ColumnMappings.Add("ma_ct", "ma_ct");
                bulkCopy.ColumnMappings.Add("ngay_ct", "ngay_ct");
                
                // Rows are sent in batches of 100; BulkCopyTimeout is in seconds.
                bulkCopy.BatchSize = 100; 
                bulkCopy.BulkCopyTimeout = 9000000;
                bulkCopy.DestinationTableName = "#Dsvc";

                // Writes every row of tbl to #Dsvc, so the CREATE above must run first on the same
                // open connection.
                bulkCopy.WriteToServer(tbl);
            }                        
        }

        /// <summary>
        /// Only records that pass the grid's current filter change; records hidden by the filter
        /// keep their tag.
        /// </summary>
        public static void SelectAll(bool tag)
        {
            IEnumerable<DataRecord> recs = oBrowse.DataGrid.RecordManager.GetFilteredInDataRecords();
            
            foreach(DataRecord rec in recs)
            {
                Cell cell = rec.Cells["tag"];
                cell.Value = tag;
                cell.EndEditMode();
                rec.Update();
            }
        }

        public static void SelectOne(bool tag, DataRecord rec)
        {
            // A null record, or a record that is not a data record, is ignored.
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;
            Cell cell = rec.Cells["tag"];
            cell.Value = tag;
            cell.EndEditMode();
            rec.Update();
        }

        #endregion Những hàm phụ - UpLoad, Connection

        #region event loc
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            QueryData(false);
        }
        /// <summary>
        /// Shows the filter window again with isFirstLoad false. The Closing handler cancels the
        /// close and hides the window instead, so the same instance can be shown again.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtNgay_ct1.Focus();
            //hide form Loc
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden; ;
            };
        }
        #endregion loc

    }

    /// <summary>
    /// PropertyChanged fires only when IsChecked actually changes value, so setting it to the same
    /// value raises nothing.
    /// </summary>
    public class VoucherViewModel : INotifyPropertyChanged
	{
		private bool _isChecked;
		public bool IsChecked
		{
			get
			{
				return _isChecked;
			}
			set
			{
				if (value == _isChecked) return;
				_isChecked = value;
				OnPropertyChanged("IsChecked");
			}
		}
		public string ma_ct { get; set; }
		public string ten_ct { get; set; }
		public string ten_ct2 { get; set; }
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string prop)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}
	}
	public class UserModel : INotifyPropertyChanged
	{
		private bool _isChecked;
		public bool IsChecked
		{
			get
			{
				return _isChecked;
			}
			set
			{
				if (value == _isChecked) return;
				_isChecked = value;
				OnPropertyChanged("IsChecked");
			}
		}
		public string user_id { get; set; }
		public string user_name { get; set; }
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string prop)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}
	}
	/// <summary>
	/// Only the vouchers in the constructor's list are watched; each one's IsChecked change raises
	/// AllVouchersAreChecked.
	/// </summary>
	public class CommunityViewModel : INotifyPropertyChanged
	{
		private List<VoucherViewModel> _Vouchers;
		public CommunityViewModel(List<VoucherViewModel> vouchers)
		{
			Vouchers = vouchers;
			foreach (var voucher in vouchers)
				voucher.PropertyChanged += (sender, e) =>
				{
					if (e.PropertyName == "IsChecked")
						OnPropertyChanged("AllVouchersAreChecked");
				};
		}
		public List<VoucherViewModel> Vouchers
		{
			get { return _Vouchers; }
			set
			{
				if (value == _Vouchers) return;
				_Vouchers = value;
				OnPropertyChanged("Vouchers");
			}
		}
		/// <summary>
		/// Gives true when every voucher is ticked, false when none is, and null when they are
		/// mixed or the list is empty; for example, [true, true] gives true and [true, false] gives
		/// null.
		/// </summary>
		public bool? AllVouchersAreChecked
		{
			get
			{
				bool? areAllChecked = null;
				for (int i = 0; i < Vouchers.Count; i++)
				{
					if (i == 0)
					{
						areAllChecked = Vouchers[0].IsChecked;
					}
					else if (areAllChecked != Vouchers[i].IsChecked)
					{
						areAllChecked = null;
						break;
					}
				}
				return areAllChecked;
			}
			set
			{
				// A null value is ignored. Setting true or false updates each voucher, and each
				// one that changes raises AllVouchersAreChecked again.
				if (value == null) return;
				foreach (var voucher in Vouchers) voucher.IsChecked = (bool)value;
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string prop)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}
	}
	/// <summary>
	/// Works like CommunityViewModel over users, and it raises the same property name,
	/// AllVouchersAreChecked, for the aggregate.
	/// </summary>
	public class UserCommunityViewModel : INotifyPropertyChanged
	{
		private List<UserModel> _User;
		public UserCommunityViewModel(List<UserModel> users)
		{
			Users = users;
			foreach (var user in users)
				user.PropertyChanged += (sender, e) =>
				{
					if (e.PropertyName == "IsChecked")
						OnPropertyChanged("AllVouchersAreChecked");
				};
		}
		public List<UserModel> Users
		{
			get { return _User; }
			set
			{
				if (value == _User) return;
				_User = value;
				OnPropertyChanged("Users");
			}
		}
		public bool? AllVouchersAreChecked
		{
			get
			{
				bool? areAllChecked = null;
				for (int i = 0; i < Users.Count; i++)
				{
					if (i == 0)
					{
						areAllChecked = Users[0].IsChecked;
					}
					else if (areAllChecked != Users[i].IsChecked)
					{
						areAllChecked = null;
						break;
					}
				}
				return areAllChecked;
			}
			set
			{
				if (value == null) return;
				foreach (var user in Users) user.IsChecked = (bool)value;
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string prop)
		{
			if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
		}
	}
}

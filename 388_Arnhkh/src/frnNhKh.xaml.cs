/*
 * Edits one group record of StartUp.SqlTableName in Add, Edit, View or Copy mode. Loaded loads the
 * row into tempDatatable through StartUp.GetRow, records the old key and binds the row to
 * gridMain. OK runs validateInput and then saveCustomer, which stamps the audit columns and then
 * updates or inserts the row. tempDatatable, OldRow and strOldMa_nh are set in Loaded and read by
 * validation and saving, so Loaded must run before OK. StartUp.LastEditTable returns the saved
 * table to the caller and is null after Cancel, Escape or View.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using JalroTra;

using LordeVik;
using SmErrorLib;
using LorlaNor;
using System.Data.SqlClient;

namespace Arnhkh
{
	public partial class FrmNhkh : JalroTra.FormList
	{
		/// <summary>
		/// Loaded replaces both arrays with the ';'-split key strings, and Edit and Copy read index
		/// 0 as loai_nh and index 1 as ma_nh.
		/// </summary>
		string[] OldKeyValue = new string[2];
        string[] OldKeyCol = new string[2];
		/// <summary>
		/// Filled only in Edit and Copy and left empty for AddNew and View. validateInput compares
		/// against strOldMa_nh to skip the duplicate check when an edit keeps the same code.
		/// </summary>
		private string strOldLoai_nh = string.Empty;
		private string strOldMa_nh = string.Empty;
		
        /// <summary>
        /// Holds the one row that is bound and saved, and every save step reads and writes Rows[0].
        /// </summary>
        DataTable tempDatatable = new DataTable();
		/// <summary>
		/// Set only in Edit, as a snapshot of the loaded row, so updateRowInDatabaseByKey gets the
		/// pre-edit key values. If it stays null, an Edit save writes nothing to the database but
		/// still sets LastEditTable.
		/// </summary>
		DataTable OldRow = null;
        
        private EditModeBindingObject FormInEditMode;
		public FrmNhkh()
		{
			this.InitializeComponent();
            this.BindingSysObj = JalroTra.StartupBase.SysObj;
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");
            
			SysFunc.LoadIcon(this);

			// View shows OK/Cancel buttons from construction on. Loaded sets the same style
			// again.
			if (StartUp.currActionTask == SmDefine.ActionTask.View)
				ConfirmGV.ButtonType = 0; // was ButtonStyle.DeleteCancelButton (OK + Cancel)
		}
		public void EnableEditMode(bool isEditMode)
		{
            FormInEditMode.IsEditMode = isEditMode;
        }

		private void FrmNhkh_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable viewTableStruct = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.SqlTableName);
			txtma_nh.MaxLength = ListFunc.GetLengthColumn(viewTableStruct, "ma_nh");
			txtten_nh.MaxLength = ListFunc.GetLengthColumn(viewTableStruct, "ten_nh");
			txtten_nh2.MaxLength = ListFunc.GetLengthColumn(viewTableStruct, "ten_nh2");

			this.DisplayLanguage = JalroTra.StartupBase.M_LAN;
			OldKeyCol = StartUp.SqlTableKey.Split(';');
            OldKeyValue = StartUp.currSqlTableKey.Split(';');
			this.Title = StartUp.titleWindow;
			int cdcIndex = 0;
            // The name is "txt" plus the second key column, so the key "loai_nh;ma_nh" gives
            // "txtma_nh". SqlTableKey must have at least two ';' parts, or this index throws.
            TextBox firstEntry = this.FindChild<TextBox>("txt" + StartUp.SqlTableKey.Split(';')[1]);
            if (firstEntry != null)
            {
                firstEntry.SelectAll();
                firstEntry.Focus();
            }
            else
            {
                System.Diagnostics.Debug.Write("Findchild not found");
            }

			switch (StartUp.currActionTask)
			{
				case SmDefine.ActionTask.AddNew:
                    try
                    {
                        // The new row gets loai_nh from StartUp.loai_nh, so the group type is
                        // fixed by the caller and not typed in.
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = tempDatatable.NewRow();
                        newRow["loai_nh"] = StartUp.loai_nh;
                        tempDatatable.Rows.Add(newRow);
                    }
                    catch (Exception fEx)
                    {
                        ErrorLog.CatchMessage(fEx);
                    }
					cdcIndex = 0;
					break;
				case SmDefine.ActionTask.Edit:
                    try
                    {
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);

                        if (tempDatatable.Rows.Count > 0)
                        {
                            // Copy() is taken before binding, so edits made in the form do not
                            // reach OldRow.
                            OldRow = tempDatatable.Copy();
                        }
						strOldLoai_nh = OldKeyValue[0];
						strOldMa_nh = OldKeyValue[1];

						// IF EXISTS returns a result set only when some dmkh row has this code in
						// nh_kh1, nh_kh2 or nh_kh3. In that case the code box becomes read-only
						// and the box named from SqlTableObjectName is selected and focused. Both
						// sides are trimmed, so padded char values still match.
						SqlCommand cmdCheckExistInChild = new SqlCommand("IF EXISTS(SELECT 1 FROM dmkh WHERE (LTRIM(RTRIM(nh_kh1)) = @ma_nh) OR (LTRIM(RTRIM(nh_kh2)) = @ma_nh) OR (LTRIM(RTRIM(nh_kh3)) = @ma_nh)) SELECT 1");
						cmdCheckExistInChild.Parameters.Add("@ma_nh", System.Data.SqlDbType.Char).Value = strOldMa_nh.Trim();
						if (JalroTra.StartupBase.SysObj.ExcuteReader(cmdCheckExistInChild).Tables.Count > 0)
						{
							if (firstEntry != null)
								firstEntry.IsReadOnly = true;
							TextBox secondEntry = this.FindChild<TextBox>("txt" + StartUp.SqlTableObjectName);
							if (secondEntry != null)
							{
								secondEntry.SelectAll();
								secondEntry.Focus();
							}
						}
                    }
                    catch (Exception sEx)
                    {
                        ErrorLog.CatchMessage(sEx);
                    }
					cdcIndex = 0;
					break;
				case SmDefine.ActionTask.View:
                    try
                    {
                        StartUp.LastEditTable = null;
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 0; // was ButtonStyle.DeleteCancelButton (OK + Cancel)
                    }
                    catch (Exception deEx)
                    {
                        ErrorLog.CatchMessage(deEx);
                    }
					cdcIndex = 1;
					break;
                case SmDefine.ActionTask.Copy:
                    try
                    {
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
						// Copy keeps the source row's values and only overwrites loai_nh. Because
						// the mode is not Edit, saveCustomer inserts the row as a new record.
						// Rows[0] throws if no row came back, and the exception is logged by the
						// catch below.
						tempDatatable.Rows[0]["loai_nh"] = StartUp.loai_nh;

						strOldLoai_nh = OldKeyValue[0];
						strOldMa_nh = OldKeyValue[1];
                    }
                    catch (Exception fEx)
                    {
                        ErrorLog.CatchMessage(fEx);
                    }
                    cdcIndex = 0;
                    break;
			}
			
			this.gridMain.DataContext = tempDatatable;
			
			// Focus is queued at Background priority so it runs after loading and binding finish.
			// Only View sets cdcIndex to 1, and it focuses OK instead of the code box.
			if (cdcIndex == 0)
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate { txtma_nh.Focus(); }));
			}
			else
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(delegate { this.ConfirmGV.pnlButton.btnOk.Focus(); }));
			}           
         }

		/// <summary>
		/// Checks run in this order: empty code, invalid characters, empty name, code length, then
		/// duplicates. The first failure shows a message, focuses the box and returns false. View
		/// mode skips the duplicate check and passes.
		/// </summary>
		public bool validateInput()
        {
            DataTable viewTableStruct = null;
          
            viewTableStruct = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.SqlTableName);

			if (txtma_nh.Text.Trim().ToString() == string.Empty)
            {
				JalroTra.ExMessageBox.Show(1845, JalroTra.StartupBase.SysObj, "Mã nhóm không được rỗng!", "Ledger Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtma_nh.Focus();
                return false;
            }

			// CheckInValidCode returns the characters it rejects, and an empty result means the
			// code is accepted.
			string cSpecialChar = SysFunc.CheckInValidCode(JalroTra.StartupBase.SysObj, txtma_nh.Text.Trim());
			if (cSpecialChar != "")
			{
				JalroTra.ExMessageBox.Show(3600, JalroTra.StartupBase.SysObj, "Mã không được chứa các ký tự [" + cSpecialChar + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.SelectAll();
                txtma_nh.Focus();
                return false;
            }
            
			if (txtten_nh.Text.Trim().ToString() == string.Empty)
            {
				JalroTra.ExMessageBox.Show(1850, JalroTra.StartupBase.SysObj, "Tên nhóm không được rỗng!", "Ledger Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtten_nh.Focus();
                return false;
            }
            
			int Ma_nhLength = ListFunc.GetLengthColumn(viewTableStruct, "ma_nh");
			

			// For example, if the ma_nh column is 8 long, a 9-character trimmed code is rejected
			// here and TabInfor switches to its first tab.
			if (txtma_nh.Text.Trim().Length > Ma_nhLength)
            {
				((System.Windows.Controls.Primitives.Selector)TabInfor).SelectedIndex = 0; 
				JalroTra.ExMessageBox.Show(1860, JalroTra.StartupBase.SysObj, "Chiều dài mã nhóm không được lớn hơn [" + Ma_nhLength + "] ký tự!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtma_nh.SelectAll();
				txtma_nh.Focus();
                return false;
            }

            

			if (StartUp.currActionTask == SmDefine.ActionTask.AddNew ||
                StartUp.currActionTask == SmDefine.ActionTask.Copy ||
				StartUp.currActionTask == SmDefine.ActionTask.Edit)
            {
                try
                {
					// An Edit that keeps its code would otherwise find its own record and be
					// refused as a duplicate. The comparison is case-sensitive, and
					// txtma_nh_LostFocus upper-cases the text.
					if (txtma_nh.Text.Trim().ToString() == strOldMa_nh.Trim() && StartUp.currActionTask == SmDefine.ActionTask.Edit)
					{
						return true;
					}

                    SqlCommand cmd = new SqlCommand("Select * From " + StartUp.SqlTableName + " where ma_nh=@ma_nh and loai_nh=@loai_nh");
					// int.Parse throws on a non-numeric loai_nh. The catch below then logs the
					// error and rejects the input.
					cmd.Parameters.Add("@loai_nh", System.Data.SqlDbType.Int).Value = int.Parse(StartUp.loai_nh);
					cmd.Parameters.Add("@ma_nh", System.Data.SqlDbType.Char).Value = txtma_nh.Text.Trim().ToString();

                    DataTable DT = JalroTra.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];

					// Any row with the same ma_nh and loai_nh counts as a duplicate.
					if (DT.Rows.Count > 0)
					{
						JalroTra.ExMessageBox.Show(1865, JalroTra.StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Ledger Book 11 .NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
						txtma_nh.Focus();
						return false;
					}
                }
                catch (Exception er)
                {
                    // A failed lookup is treated as invalid input, so nothing is saved.
                    ErrorLog.CatchMessage(er);
                    return false;
                }
            }

            return true;
        }

		

		public void saveCustomer()
		{
			try
			{
                // Cleared first, so a View or an exception leaves the caller no edited row. It
                // is set again only at the end of the Modify or insert branch.
                StartUp.LastEditTable = null;

                if (StartUp.currActionTask == SmDefine.ActionTask.View)
                {
                    return;
                }
                
                // The original key values for the update come from OldRow, not from the row's
                // DataRowVersion, so the bound changes are committed here first.
                tempDatatable.AcceptChanges();
				// This throws if UserInfo has no rows, and the outer catch logs it.
				string M_User_Name = JalroTra.StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

                // The search value is recomputed only when the table has a search column.
                if (tempDatatable.Columns.Contains("search"))
                    SysFunc.SetStrSearch(JalroTra.StartupBase.SysObj, StartUp.SqlTableName, ref tempDatatable);

                if (StartUp.currActionTask == SmDefine.ActionTask.Edit)
                {
					// Edit stamps only the last-change fields (date, time, user_id, user_name) and
					// leaves the creation fields ending in 0 as they were loaded.
					tempDatatable.Rows[0]["date"] = DateTime.Now.Date;
					tempDatatable.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
					tempDatatable.Rows[0].SetField("user_id", StartUp.M_User_Id);
					tempDatatable.Rows[0]["user_name"] = M_User_Name;
					if (OldRow != null)
					{
						ListFunc.updateRowInDatabaseByKey(StartUp.SqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], tempDatatable.Rows[0], JalroTra.StartupBase.SysObj);
					}
					StartUp.LastEditTable = tempDatatable;
                }
                else
                {
					// Insert, used by AddNew and Copy, stamps both the last-change fields and the
					// creation fields with the same moment. Time is stored as text, for example
					// "14:05:09".
					tempDatatable.Rows[0]["date"] = DateTime.Now.Date;
					tempDatatable.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
					tempDatatable.Rows[0].SetField("user_id", StartUp.M_User_Id);
					tempDatatable.Rows[0]["user_name"] = M_User_Name;
					tempDatatable.Rows[0]["date0"] = DateTime.Now.Date;
					tempDatatable.Rows[0].SetField("time0", DateTime.Now.ToString("HH:mm:ss"));
					tempDatatable.Rows[0].SetField("user_id0", StartUp.M_User_Id);
					tempDatatable.Rows[0]["user_name0"] = M_User_Name;
                    ListFunc.inserRowInDataBase(StartUp.SqlTableName, tempDatatable.Rows[0], JalroTra.StartupBase.SysObj);
                    StartUp.LastEditTable = tempDatatable;
                }
			}
			catch (Exception fEx)
			{
				ErrorLog.CatchMessage(fEx);
			}
		}

        /// <summary>
        /// After a save error is logged inside saveCustomer, the window still closes and
        /// currActionTask is reset to None.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (validateInput())
            {
                saveCustomer();
                StartUp.currActionTask = SmDefine.ActionTask.None;
                this.Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            this.Close();
        }

		private void txtma_nh_GotFocus(object sender, RoutedEventArgs e)
		{
			// Trimming on entry and upper-casing on exit turn " ab1 " into "AB1".
			txtma_nh.Text = txtma_nh.Text.Trim().ToString();
		}

		private void txtma_nh_LostFocus(object sender, RoutedEventArgs e)
		{
			txtma_nh.Text = txtma_nh.Text.ToUpper().ToString();
		}

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {

            // PreviewKeyUp on the window catches Escape whichever child has focus, and only an
            // Escape with no modifier keys cancels like the Cancel button.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.Escape:
                        StartUp.LastEditTable = null;
                        this.Close();
                        break;
                }
            }
        }
	}
}

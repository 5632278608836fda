/*
 * A WPF window that adds, edits, views or copies one record of the table named by
 * StartUp.sqlTableName. newForm_Loaded fetches the row through StartUp.GetRow, fills in keys and
 * defaults according to StartUp.currActionTask, and binds the single-row newDataTable to gridMain.
 * On OK, CheckValid checks the key and name. save then inserts or updates the row and stores the
 * table in StartUp.LastEditTable. The static StartUp fields are shared state, and newForm_Loaded
 * must run before CheckValid and save because it fills newDataTable and OldRow. Cancel and closing
 * call RollbackMadm unless a save has already set the task to None.
 */
using System;
using System.Data;
using System.Linq;

using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;

using Infragistics.Windows.DataPresenter;
using System.Data.SqlClient;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using JalroTra;

namespace FABPTS
{
    public partial class newForm : FormList
    {
        /// <summary>
        /// Resource object from the window's resources, looked up once in the constructor;
        /// EnableEditMode sets its IsEditMode flag.
        /// </summary>
        private EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Single-row table bound to gridMain; newForm_Loaded replaces it with the row from
        /// StartUp.GetRow, and CheckValid and save read it.
        /// </summary>
        private System.Data.DataTable newDataTable = new System.Data.DataTable();
        /// <summary>
        /// Snapshot of the row as loaded in Edit mode. save passes it as the before-image of the
        /// keyed update, and CheckValid compares its key with the current key. It stays null in the
        /// other modes.
        /// </summary>
        System.Data.DataTable OldRow = null;
        public newForm()
        {
            this.InitializeComponent();
            // Insert code required on object creation below this point.
            FormInEditMode = (EditModeBindingObject)this.FindResource("IsInEditMode");

            // In View mode IsCancel starts false; in the other modes it stays true until
            // ConfirmGridView_OnOk clears it after a successful save.
            IsCancel = StartUp.currActionTask == ActionTask.View ? false : true;
            if(StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = 1;


        }



        #region khai báo ban đầu

        /// <summary>
        /// Limits the three text boxes to the column lengths read from the table's field list, so
        /// typed codes and names fit their columns.
        /// </summary>
        private void LoadForm()
        {
            DataTable sysTables = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);            
            txtma_bpts.MaxLength = ListFunc.GetLengthColumn(sysTables, "ma_bpts");
            txtten_bpts.MaxLength = ListFunc.GetLengthColumn(sysTables, "ten_bpts");
            txtten_bpts2.MaxLength = ListFunc.GetLengthColumn(sysTables, "ten_bpts2");
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);

        }

        #endregion
       

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();

            // The key box is found by name as "txt" plus the key column name; a key column ma_bpts
            // resolves to txtma_bpts.
            TextBox txt = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txt != null)
            {
                txt.SelectAll();
                txt.Focus();
            }

            #region Thiết lập dữ liệu ban đầu cho bảng dữ liệu

            // Every mode fetches with StartUp.GetRow; only Add builds a new row, while Edit, View
            // and Copy work on the fetched row.
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        System.Data.DataRow dr = newDataTable.NewRow();
                        //tìm kiếm và thay đổi dữ liệu cho các control nhập liệu.
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            // Auto numbering applies only when option M_AUTO_LIST_NUM is "1". The
                            // incremented code is tried first, and only when a current key exists
                            // and the table's catalog entry has increase_type 2.
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = " + 2).Length > 0)
                            {
                                string newID = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                // A generated code longer than the key box allows is dropped. For
                                // example, with a 10-character limit an 11-character code leaves
                                // the key unset, so the fallback below runs.
                                if (!string.IsNullOrEmpty(newID) && newID.Length <= txtma_bpts.MaxLength)
                                    dr[StartUp.SqlTableKey] = newID;
                            }
                            // An unset key reads as an empty string here, so GetNewMadm supplies
                            // the code; the cancel and close handlers call RollbackMadm for the
                            // same table when no save follows.
                            if (string.IsNullOrEmpty(dr[StartUp.SqlTableKey].ToString().Trim()))
                                dr[StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName).Trim();
                        }

                        // New rows take the current unit from SysObj.M_ma_dvcs.
                        dr["ma_dvcs"] = StartupBase.SysObj.M_ma_dvcs;

                        // The row joins the table only after its defaults are set; an exception
                        // before this keeps the new row out of newDataTable.
                        newDataTable.Rows.Add(dr);
                    }
                    catch (Exception exx)
                    {

                        // The error is logged and loading goes on with whatever newDataTable
                        // holds.
                        ErrorLog.CatchMessage(exx);

                    }

                    break;
                case ActionTask.Edit:
					try
					{
						newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        newDataTable.Rows[0]["ma_bpts"] = newDataTable.Rows[0]["ma_bpts"].ToString().Trim();
                        if (newDataTable.Rows.Count > 0)
                        {
                            // Keys are trimmed because the key is sent as a fixed-length Char
                            // parameter; untrimmed padding would make the OldRow comparison in
                            // CheckValid and the typed text disagree.
                            newDataTable.Rows[0][StartUp.SqlTableKey] = newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                            // The snapshot is taken after trimming, so OldRow's key matches the
                            // key shown in the form.
                            OldRow = newDataTable.Copy();
                        }

						#region kiểm tra xem dòng dữ liệu này có phải dòng cha hay không
						// The scalar from CheckDeleteListId decides whether the key stays
						// editable. Zero or less makes the key box read-only and moves focus to
						// the box named "txt" plus SqlTableObjectName.
						SqlCommand sql1=new SqlCommand("exec dbo.CheckDeleteListId @ma_dm, @" + StartUp.SqlTableKey);
						sql1.Parameters.Add("@ma_dm",System.Data.SqlDbType.Char).Value = StartUp.sqlTableName;
						sql1.Parameters.Add("@" + StartUp.SqlTableKey, System.Data.SqlDbType.Char).Value = StartUp.currSqlTableKey;
						// A null or non-int scalar makes this cast throw; the catch logs it and
						// the key box stays editable.
						int valueReturn=(int)StartupBase.SysObj.ExcuteScalar(sql1);
						if (valueReturn <= 0)
						{
							if (txt!= null)
								txt.IsReadOnly = true;
							TextBox txt1 = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableObjectName);
							if (txt1 != null)
							{
								txt1.SelectAll();
								txt1.Focus();
							}

						}
						#endregion kiểm tra xem dòng dữ liệu này có phải dòng cha hay không
					}
					catch (Exception exx)
					{
						ErrorLog.CatchMessage(exx);
					}
                    break;


                case ActionTask.View:

                    #region "Khởi tạo dữ liệu theo EditMode = 3 (Xem dữ liệu)"
                    try
                    {
						// View clears LastEditTable first, so a read-only open leaves no edited
						// table behind.
						StartUp.LastEditTable = null;

                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        ConfirmGV.ButtonType = 1;

                    }
                    catch (Exception exx)
                    {

                        ErrorLog.CatchMessage(exx);
                    }
                    #endregion

                    break;
                case ActionTask.Copy:
                    #region khởi tạo dữ liệu theo EditMode=4 (Sao chép dữ liệu)
                    try
                    {
                        // Copy keeps all values of the fetched row. It replaces only the key, and
                        // only when auto numbering is on; with the option off, the source row's
                        // key stays until the user changes it.
                        newDataTable = StartUp.GetRow(StartUp.sqlTableView);
                        if (StartupBase.SysObj.GetOption("M_AUTO_LIST_NUM").ToString().Equals("1"))
                        {
                            if (!string.IsNullOrEmpty(StartUp.currSqlTableKey) && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.sqlTableName + "' and  increase_type = " + 2).Length > 0)
                            {
                                string newID = SysFunc.IncreaseCode(StartupBase.SysObj, StartUp.currSqlTableKey, StartUp.SqlTableKey, StartUp.sqlTableName);
                                if (!string.IsNullOrEmpty(newID) && newID.Length <= txtma_bpts.MaxLength)
                                    newDataTable.Rows[0][StartUp.SqlTableKey] = newID;
                            }
                            if (string.IsNullOrEmpty(newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim()))
                                newDataTable.Rows[0][StartUp.SqlTableKey] = SysFunc.GetNewMadm(StartupBase.SysObj, StartUp.sqlTableName);
                        }





                    }
                    catch (Exception exx)
                    {
                        ErrorLog.CatchMessage(exx);
                    }
                    #endregion
                    break;
                default:
                    break;
            }
            // Binding comes after the switch, so every mode binds whatever newDataTable holds,
            // including after a failed load.
            this.gridMain.DataContext = newDataTable;

            // Lookup boxes are set up at Background priority, after the data binding has pushed
            // values into them. The lost-focus handlers are then called directly with null
            // arguments to fill the name labels.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
            {
                txtmabpht.SearchInit();
                txtmabpht_PreviewLostFocus(null, null);
                txtma_dvcs.SearchInit();
                txtma_dvcs_PreviewLostFocus(null, null);
            }));
            #endregion Thiết  lập dữ liệu ban đầu cho bảng dữ liệu --------------------------

        }
        /// <summary>
        /// Writes newDataTable to the database. Edit updates by key with OldRow as the
        /// before-image, Add and Copy insert, and View returns without writing. LastEditTable is
        /// cleared first and set only once the write path finishes, so an exception leaves it null.
        /// </summary>
        private void save()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
                return;
            newDataTable.AcceptChanges();

			// The first UserInfo row supplies the audit user; int.Parse throws if user_id is not
			// numeric.
			int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
			string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();

            #region gán giá trị sẵn sàng để cập nhật vào CSDL
			// SetStrSearch runs only for tables that have a search column.
			if (newDataTable.Columns.Contains("search"))
				SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.sqlTableName, ref newDataTable);

            // Edit stamps only the modification fields, while inserts also stamp the creation
            // fields ending in 0 with the same user and time.
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                newDataTable.Rows[0]["date"] = DateTime.Now;
                // Time is stored as 24-hour text; five past two in the afternoon becomes 14:05:09.
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;

				// Without an OldRow snapshot no update is sent, yet LastEditTable below is still
				// set.
				if (OldRow != null)
				{
					ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0], StartupBase.SysObj);
				}
            }
            else // ActionTask New, Copy   -- Thêm field 
            {
				newDataTable.Rows[0]["date"] = DateTime.Now;
				newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
				newDataTable.Rows[0]["user_id"] = user_id;
				newDataTable.Rows[0]["user_name"] = user_name;

				newDataTable.Rows[0]["date0"] = DateTime.Now;
				newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
				newDataTable.Rows[0]["user_id0"] = user_id;
				newDataTable.Rows[0]["user_name0"] = user_name;

				ListFunc.inserRowInDataBase(StartUp.sqlTableName, newDataTable.Rows[0], StartupBase.SysObj);
            }
            #endregion gán giá trị sẵn sàng để cập nhật vào CSDL

            StartUp.LastEditTable = newDataTable;
        }
        /// <summary>
        /// Checks run in order and stop at the first failure: empty key, invalid characters, an
        /// existing or nested key, then an empty name. Each failure shows a message, focuses the
        /// box and returns false, so at most one of these message boxes appears per call.
        /// </summary>
        private bool CheckValid()
        {
            bool result = true;
            
            if (txtma_bpts.Text.Trim() == string.Empty && result)
            {
                JalroTra.ExMessageBox.Show(290, StartupBase.SysObj, "Chưa vào mã bộ phận sử dụng!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_bpts.Focus();
                result = false;
            }
            if (txtma_bpts.Text.Trim() != "" && result)
            {
                // A non-empty result holds the characters that are quoted in the message.
                string sInvalid = LorlaNor.SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_bpts.Text.Trim());
                if (sInvalid != "" && result)
                {
                    JalroTra.ExMessageBox.Show(295, StartupBase.SysObj, "Mã không được chứa các ký tự [" + sInvalid + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_bpts.SelectAll();
                    txtma_bpts.Focus();
                    result = false;
                }
                if (result)
                {
                    #region kiem tra ma ton tai khong
                    try
                    {
                        // checkOpen decides whether a key conflict rejects the input. It is always
                        // true for Add and Copy. In Edit it is true only when the trimmed key
                        // differs from OldRow's: keeping A01 skips both rejections, while changing
                        // it to A02 applies them.
                        bool checkOpen = true;
                        #region kiểm tra xem có lưu bị trùng không
                        if (StartUp.currActionTask == ActionTask.Edit && result)
                        {
                            checkOpen = false;

                            if (OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() != newDataTable.Rows[0][StartUp.SqlTableKey].ToString().Trim())
                                checkOpen = true;

                        }
                        #endregion kiểm tra xem có lưu bị trùng không
                        #region kiem tra ma ton tai khong
                        SqlCommand sql = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @" + StartUp.SqlTableKey);
                        sql.Parameters.Add("@ma_dm",System.Data.SqlDbType.Char).Value = StartUp.sqlTableName;
						sql.Parameters.Add("@" + StartUp.SqlTableKey, System.Data.SqlDbType.Char).Value = txtma_bpts.Text.Trim();

						var valueReturn = (int)StartupBase.SysObj.ExcuteScalar(sql);

                        // CheckExistListId is queried in every mode, but a positive result rejects
                        // the key only when checkOpen is true.
                        if (valueReturn > 0 && checkOpen)
                        {
                            JalroTra.ExMessageBox.Show(300, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            txtma_bpts.SelectAll();
                            txtma_bpts.Focus();
                            result = false;
                        }

                        if (result && checkOpen)
                        {
                            // CheckStringContain gets the original key in Edit and an empty string
                            // otherwise.
                            string oldMa = "";
                            if (StartUp.currActionTask == ActionTask.Edit)
                                oldMa = OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim();
                            if (LorlaNor.SysFunc.CheckStringContain(StartupBase.SysObj, StartUp.sqlTableName, StartUp.SqlTableKey, txtma_bpts.Text.Trim(), oldMa))
                            {
                                JalroTra.ExMessageBox.Show(305, StartupBase.SysObj, "Mã đã có hoặc mã lồng nhau!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                txtma_bpts.SelectAll();
                                txtma_bpts.Focus();
                                result = false;
                            }
                        }
                        #endregion
                    }
                    catch (Exception exx)
                    {
                        // A failed lookup is logged and fails the check.
                        ErrorLog.CatchMessage(exx);
                        result = false;
                    }
                    #endregion
                }
            }
            if (result && txtten_bpts.Text.Trim() == "")
            {
                JalroTra.ExMessageBox.Show(310, StartupBase.SysObj, "Chưa vào tên bộ phận sử dụng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_bpts.Focus();
                result = false;

            }
            return result;
        }


        /// <summary>
        /// Trims the key when the box gains focus, so the selection covers only the code and not
        /// trailing padding.
        /// </summary>
        private void txtma_bpts_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_bpts.Text = txtma_bpts.Text.Trim();
            txtma_bpts.SelectAll();
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        /// <summary>
        /// View closes at once. Other modes close only after CheckValid passes and save returns.
        /// Setting currActionTask to None before Close keeps FormList_Closed from calling
        /// RollbackMadm for a saved record.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {

            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
                return;
            }
            if (CheckValid())
            {
                save();

                StartUp.currActionTask = ActionTask.None;
                IsCancel = false;
                Close();
            }


        }


		/// <summary>
		/// Any close while a task is still set calls RollbackMadm; the task is then reset to None.
		/// </summary>
		private void FormList_Closed(object sender, EventArgs e)
		{
			if (StartUp.currActionTask != ActionTask.None)
				SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
			StartUp.currActionTask = ActionTask.None;

		}

        /// <summary>
        /// Cancel rolls back the reserved code and clears LastEditTable before closing.
        /// </summary>
        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            SysFunc.RollbackMadm(StartupBase.SysObj, StartUp.sqlTableName);
			StartUp.LastEditTable = null;
            Close();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Only Escape with no modifier keys closes; it clears LastEditTable, so the caller
            // gets no edited table.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
				StartUp.LastEditTable = null;
                Close();
            }
        }

		/// <summary>
		/// Shows ten_bpht when StartUp.M_LAN is "V" and ten_bpht2 otherwise; the label is emptied
		/// when no row matched.
		/// </summary>
		private void txtmabpht_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (txtmabpht.RowResult == null)
			{
				tblTen_bpht.Text = "";
				
			}
			else
				tblTen_bpht.Text = (StartUp.M_LAN == "V" ? txtmabpht.RowResult["ten_bpht"].ToString().Trim() : txtmabpht.RowResult["ten_bpht2"].ToString().Trim());
		}

		/// <summary>
		/// Fills the unit name the same way. After a unit is chosen, txtmabpht is cleared when its
		/// value no longer passes CheckLostFocus.
		/// </summary>
		private void txtma_dvcs_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
            if (txtma_dvcs.RowResult == null)
            {
                tblTen_dvcs.Text = "";
                return;
            }
            tblTen_dvcs.Text = (StartUp.M_LAN == "V" ? txtma_dvcs.RowResult["ten_dvcs"].ToString().Trim() : txtma_dvcs.RowResult["ten_dvcs2"].ToString().Trim());
            if (!txtmabpht.CheckLostFocus())
            {
                txtmabpht.Text = "";
                
            }
        }

		/// <summary>
		/// Replaces the unit box text with what GetUnits returns for the current text.
		/// </summary>
		private void btnDsDvcs_Click(object sender, RoutedEventArgs e)
		{
            txtma_dvcs.Text = LorlaNor.SysFunc.GetUnits(txtma_dvcs.Text);
		}
    }
}

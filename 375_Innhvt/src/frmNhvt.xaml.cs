/*
 * Dialog for adding, editing, copying or viewing one group record of the table named by
 * StartUp.SqlTableName, limited to the group kind in StartUp.loai_nh. On load it fetches a one-row
 * DataTable through StartUp.GetRow, prepares the row for the current action (including a generated
 * code when the catalog settings ask for one) and binds it to gridMain. OK runs validateInput and
 * then saveItem. saveItem stamps the audit columns, either updates by the original key or inserts,
 * and then sets StartUp.LastEditRow and refreshes the tree. The old key captured on load is what
 * validation and the update compare against, so loading must finish before OK is handled.
 */
using DalnoLio;
using LorlaNor;
using SmDefine;
using ZalsaNex;
using SmErrorLib;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Innhvt {
    public partial class FrmNhvt : FormList {
        /// <summary>
        /// Resource object whose IsEditMode flag the XAML bindings read; it is changed only through
        /// EnableEditMode.
        /// </summary>
        EditModeBindingObject FormInEditMode;

        /// <summary>
        /// Filled on load by splitting the ';'-separated key names and current key values; the Edit
        /// and Copy branches read index 0 as the group kind and index 1 as the group code.
        /// </summary>
        string[] OldKeyValue = new string[2];
        string[] OldKeyCol = new string[2];

        /// <summary>
        /// Key of the record being edited or copied; validateInput compares the code against
        /// strOldMa_nh to skip the duplicate check when an edit keeps its code.
        /// </summary>
        string strOldLoai_nh = string.Empty;
        string strOldMa_nh = string.Empty;

        /// <summary>
        /// The single-row table bound to gridMain and written by saveItem.
        /// </summary>
        DataTable newDataTable = new DataTable();
        /// <summary>
        /// Copy of the table as loaded in Edit mode, whose first row gives saveItem the original
        /// values. It stays null in other modes, and an Edit save with it null writes nothing.
        /// </summary>
        DataTable OldRow = null;

        public FrmNhvt() {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(FrmNhvt_Loaded);
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            // IsCancel starts true unless only viewing, and OK sets it false after a save, so the
            // caller can tell whether anything was saved.
            IsCancel = StartUp.currActionTask != ActionTask.View;
            // View mode sets ButtonType to 1 on the confirm bar; the View branch of the load
            // handler sets it again.
            if(StartUp.currActionTask==ActionTask.View) ConfirmGV.ButtonType = 1; 

            // The parent-group lookup lists only groups of the same kind; for any other loai_nh
            // value, ListID keeps whatever the XAML gave it.
            switch(StartUp.loai_nh) {
                case "1":
                    txtMa_nh_me.ListID = "dmnhvt1";
                    break;
                case "2":
                    txtMa_nh_me.ListID = "dmnhvt2";
                    break;
                case "3":
                    txtMa_nh_me.ListID = "dmnhvt3";
                    break;
            }
        }

        public void EnableEditMode(bool isEditMode) {
            FormInEditMode.IsEditMode = isEditMode;
        }

        void FrmNhvt_Loaded(object sender, RoutedEventArgs e) {
            // Box lengths come from the column sizes in the table schema. The generated-code check
            // below compares against txtma_nh.MaxLength, so these must be set first.
            DataTable SqlTableSchema = ListFunc.GetSqlTableFieldList(StartUp.SqlTableName);
            txtma_nh.MaxLength = ListFunc.GetLengthColumn(SqlTableSchema,"ma_nh");
            txtten_nh.MaxLength = ListFunc.GetLengthColumn(SqlTableSchema,"ten_nh")  ;
            txtten_nh2.MaxLength = ListFunc.GetLengthColumn(SqlTableSchema,"ten_nh2") ;
            #region  Khởi tạo giá trị

            // For example, a current key of "1;A01" gives OldKeyValue {"1", "A01"}.
            OldKeyCol = StartUp.SqlTableKey.Split(';');
            OldKeyValue = StartUp.currSqlTableKey.Split(';');
            this.Title = SysFunc.Cat_Dau(StartUp.titleWindow);

            DataRow first_row = null;
            switch(StartUp.currActionTask) {
                case ActionTask.Add:
                    try {
                        // lấy giá trị mẫu
                        newDataTable = StartUp.GetRow(StartUp.SqlTableName);
                        // The new row starts from the table's column defaults and gets the group
                        // kind the form was opened for.
                        first_row = newDataTable.NewRow();

                        first_row["loai_nh"] = StartUp.loai_nh;

                        // This local loai_nh is the second key part, not StartUp.loai_nh; with key
                        // "1;A01" it is "A01", and it is passed to IncreaseCode.
                        string[] Value = StartUp.currSqlTableKey.Split(';');
                        string loai_nh = "";
                        if(Value.Length > 1)
                            loai_nh = Value[1];

                        #region  Mã tự tăng
                        // A code is generated only when the catalog info has a row for this table
                        // with increase_type 1 or 2.
                        if(StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.SqlTableName + "' and (increase_type = 2 or increase_type = 1)").Length > 0) {
                            #region Lien tiep
                            // With type 2 and a current key, IncreaseCode derives the next code
                            // within the same loai_nh. A result longer than the code box allows is
                            // dropped.
                            if(!StartUp.currSqlTableKey.IsEmpty() && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.SqlTableName + "' and  increase_type = 2").Length > 0) {
                                string strTemp = SysFunc.IncreaseCode(StartupBase.SysObj, loai_nh, "ma_nh", StartUp.SqlTableName, string.Format("loai_nh='{0}'", StartUp.loai_nh));
                                if(!strTemp.IsEmpty() && strTemp.Length > txtma_nh.MaxLength) strTemp = string.Empty;
                                if(!strTemp.IsEmpty()) first_row["ma_nh"] = strTemp;
                            }
                            #endregion
                            // If no code came out of the step above (type 1, no current key, or a
                            // dropped result), GetNewMadm supplies one.
                            if(first_row["ma_nh"].ToString().Trim().IsEmpty()) first_row["ma_nh"] = SysFunc.GetNewMadm(StartUp.SqlTableName);
                        }
                        #endregion
                        // The row is added only after every step succeeds; if one throws, the
                        // error is logged and the new row is never added.
                        newDataTable.Rows.Add(first_row);
                    } catch(Exception ex) {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Edit:
                    try {
                        newDataTable = StartUp.GetRow(StartUp.SqlTableName);
                        if(newDataTable.Rows.Count > 0) {
                            first_row = newDataTable.Rows[0];
                            // The copy is taken before binding, so it keeps the values as loaded
                            // even after the user edits the bound row.
                            OldRow = newDataTable.Copy();
                        }

                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1].Trim();
                    } catch(Exception ex) {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.View:
                    try {
                        // Clearing LastEditRow tells the caller that nothing was saved from this
                        // view.
                        StartUp.LastEditRow = null;
                        newDataTable = StartUp.GetRow(StartUp.SqlTableName);
                        first_row = newDataTable.Rows[0];
                        ConfirmGV.ButtonType = 1;
                    } catch(Exception ex) {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
                case ActionTask.Copy:
                    try {
                        newDataTable = StartUp.GetRow(StartUp.SqlTableName);
                        // Copy reuses the loaded row, moves it to the current group kind and
                        // clears its code. The same auto-code rules as Add may then refill the
                        // code; otherwise the user must type one.
                        first_row = newDataTable.Rows[0];

                        first_row["loai_nh"] = StartUp.loai_nh;
                        first_row["ma_nh"] = string.Empty;

                        string[] Value = StartUp.currSqlTableKey.Split(';');
                        string loai_nh = "";
                        if(Value.Length > 1)
                            loai_nh = Value[1];

                        #region  Mã tự tăng
                        if(StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.SqlTableName + "' and (increase_type = 2 or increase_type = 1)").Length > 0) {
                            #region Lien tiep
                            if(!StartUp.currSqlTableKey.IsEmpty() && StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + StartUp.SqlTableName + "' and  increase_type = 2").Length > 0) {
                                string strTemp = SysFunc.IncreaseCode(StartupBase.SysObj, loai_nh, "ma_nh", StartUp.SqlTableName, string.Format("loai_nh='{0}'", StartUp.loai_nh));
                                if(!strTemp.IsEmpty() && strTemp.Length > txtma_nh.MaxLength) strTemp = string.Empty;
                                if(!strTemp.IsEmpty()) first_row["ma_nh"] = strTemp;
                            }
                            #endregion
                            if(first_row["ma_nh"].ToString().Trim().IsEmpty()) first_row["ma_nh"] = SysFunc.GetNewMadm(StartUp.SqlTableName);
                        }
                        #endregion
                        // The source key is recorded, though validateInput skips the duplicate
                        // check only for Edit.
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1].Trim();
                    } catch(Exception ex) {
                        ErrorLog.CatchMessage(ex);
                    }
                    break;
            }
            // Trimmed so the code box and the later comparisons with strOldMa_nh see no trailing
            // spaces.
            if(first_row != null) first_row["ma_nh"] = first_row["ma_nh"].ToString().Trim();
            #endregion

            gridMain.DataContext = newDataTable;
            // Queued at Background priority, so focus and the parent lookup run after the bound
            // controls have been rendered.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                // khởi tạo xong thì cho textbox mã nhóm focus
                if(StartUp.currActionTask != ActionTask.View) txtma_nh.Focus();
                else ConfirmGV.pnlButton.btnOk.Focus();
				txtMa_nh_me.SearchInit();
				// Calling the lost-focus handler directly shows the parent-group name for the
				// loaded code; the handler ignores both of its arguments.
				txtMa_nh_me_PreviewLostFocus(null, null);
			}));
        }

        #region Xác nhận
        /// <summary>
        /// Checks run in order: code not empty, no forbidden characters, name not empty, code
        /// within the column length, parent group valid, parent group free of transactions, code
        /// not a duplicate. The first failure shows a message, focuses the field and returns false.
        /// </summary>
        public bool validateInput() {
            DataTable SqlTableSchema = null;

            // Lengths here come from the schema of sqlTableView, not the SqlTableName schema used
            // on load.
            SqlTableSchema = ListFunc.GetSqlTableFieldList(StartUp.sqlTableView);

            string NumberPattern = @"^\d+$";
            Regex NumberRegex = new Regex(NumberPattern);

            //kiểm tra hợp lệ dữ liệu
            #region Kiểm tra dữ liệu rỗng
            if(txtma_nh.Text.Trim().ToString() == string.Empty) {
                ExMessageBox.Show(1665, "Mã nhóm không được rỗng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.Focus();
                return false;
            }

            string invalid = SysFunc.CheckInValidCode(txtma_nh.Text.TrimEnd());
            if(invalid != "") {
                ExMessageBox.Show(2220, "Mã không được chứa các ký tự [" + invalid + "] !", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.SelectAll();
                txtma_nh.Focus();
                return false;
            }

            if(txtten_nh.Text.Trim().ToString() == string.Empty) {
                ExMessageBox.Show(1670, "Tên nhóm không được rỗng!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_nh.Focus();
                return false;
            }
            #endregion
            // Kiểm tra chiều dài dữ liệu

            #region Kiểm tra chiều dài dữ liệu
            int len_loai_nh_field = ListFunc.GetLengthColumn(SqlTableSchema, "loai_nh");
            int len_ma_nh_field = ListFunc.GetLengthColumn(SqlTableSchema,"ma_nh");

            if(txtma_nh.Text.Trim().Length > len_ma_nh_field) {
                // Switches to the first tab so the code box is visible before it is focused.
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1680, "Chiều dài mã nhóm không được lớn hơn [" + len_ma_nh_field.ToString() + "] ký tự!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.SelectAll();
                txtma_nh.Focus();
                return false;
            }

            if(!txtMa_nh_me.CheckLostFocus()) {
                ExMessageBox.Show(6670, "Mã nhóm mẹ không hợp lệ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_nh_me.SetFocus();
                return false; ;
            }

			// Builds a key such as "1;G01" for kind 1 and parent G01; if checkNhVtCoPS reports
			// transactions for it, the save is refused.
			string strTemp = string.Join(";", StartUp.loai_nh, txtMa_nh_me.Text.Trim());
			if(StartUp.checkNhVtCoPS(strTemp)) {
				ExMessageBox.Show(9690, "Đã có phát sinh mã nhóm mẹ, không lưu được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				txtMa_nh_me.SetFocus();
				return false; ;
			}
            #endregion
            //	Kiểm tra trùng mã

            #region Kiểm tra trùng mã
            if((StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy)
                || StartUp.currActionTask == ActionTask.Edit) {
                try {
                    // An edit that keeps its original code is accepted without a lookup, since the
                    // only match would be the record itself.
                    if(txtma_nh.Text.Trim().ToString() == strOldMa_nh.Trim()
                        && StartUp.currActionTask == ActionTask.Edit)
                        return true;

                    SqlCommand cmd = new SqlCommand("Select * From " + StartUp.SqlTableName + " where ma_nh=@ma_nh and loai_nh=@loai_nh");
                    // int.Parse throws on a non-numeric loai_nh; the catch logs the error and
                    // returns false.
                    cmd.Parameters.Add("@loai_nh", SqlDbType.Int).Value = int.Parse(StartUp.loai_nh);
                    cmd.Parameters.Add("@ma_nh", SqlDbType.Char).Value = txtma_nh.Text.Trim().ToString();

                    DataTable dtCodeData = Sql.ExcuteReader(cmd).Tables[0];

                    // Any existing row with the same kind and code blocks Add, Copy, and an Edit
                    // that changes the code.
                    if(dtCodeData.Rows.Count > 0) {
                        ExMessageBox.Show(1685, "Mã đã có hoặc mã lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtten_nh.Focus();
                        return false;
                    }
                } catch(Exception ex) {
                    ErrorLog.CatchMessage(ex);
                    return false;
                }
            }
            #endregion
            // Also reached for View or Other, where no duplicate check runs.
            return true;
        }
        #endregion

		/// <summary>
		/// Called only after validateInput passes. OK sets the action to Other after saving, so a
		/// repeated call returns early.
		/// </summary>
		public void saveItem() {
            StartUp.LastEditRow = null;
            if(StartUp.currActionTask == ActionTask.Other) return;

            // Commits pending edits in the bound table; the row itself is written by the ListFunc
            // calls below.
            newDataTable.AcceptChanges();

            #region Thông tin chung
            // User id and name come from the first row of the session user table; int.Parse needs
            // a numeric user_id.
            int user_id = int.Parse(StartupBase.SysObj.UserInfo.Rows[0]["user_id"].ToString());
            string user_name = StartupBase.SysObj.UserInfo.Rows[0]["user_name"].ToString();
            #endregion
            
            if(newDataTable.Columns.Contains("search")) SysFunc.SetStrSearch(StartUp.SqlTableName, ref newDataTable);

            if(StartUp.currActionTask == ActionTask.Edit) {

                #region Thông tin Sửa
                // An edit updates only the last-change stamps; the creation stamps (date0, time0,
                // user_id0, user_name0) keep their stored values.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;
                #endregion

                // The old row supplies the original key values, so an edit that changes the code
                // still updates the right record.
                if(OldRow != null) ListFunc.updateRowInDatabaseByKey(StartUp.SqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], newDataTable.Rows[0]);
            }
            else {
                #region Thông tin them moi
                // Add and Copy give the last-change and creation stamps the same user, with the
                // time of this save.
                newDataTable.Rows[0]["date"] = DateTime.Now;
                newDataTable.Rows[0]["time"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id"] = user_id;
                newDataTable.Rows[0]["user_name"] = user_name;

                newDataTable.Rows[0]["date0"] = DateTime.Now;
                newDataTable.Rows[0]["time0"] = DateTime.Now.ToString("HH:mm:ss");
                newDataTable.Rows[0]["user_id0"] = user_id;
                newDataTable.Rows[0]["user_name0"] = user_name;
                #endregion

                ListFunc.inserRowInDataBase(StartUp.SqlTableName, newDataTable.Rows[0]);
            }
            // The saved row is published for the caller, and UpdateTree refreshes the list.
            StartUp.LastEditRow = newDataTable.Rows[0];
            StartUp.UpdateTree();
        }

        #region Nút lệnh trên Form
        void ConfirmGridView_OnOk(object sender, RoutedEventArgs e) {
            // The form closes only when validation passes; otherwise it stays open with focus on
            // the failing field.
            if(validateInput()) {
                saveItem();
                StartUp.currActionTask = ActionTask.Other;
                IsCancel = false;
                this.Close();
            }
        }

        void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e) {
            // Cancel clears LastEditTable and closes without saving.
            StartUp.LastEditTable = null;
            this.Close();
        }
        #endregion

        void txtma_nh_LostFocus(object sender, RoutedEventArgs e) {
            // Codes are kept in upper case, converted when the box loses focus.
            txtma_nh.Text = txtma_nh.Text.ToUpper().ToString();
        }

        void FormList_PreviewKeyUp(object sender, KeyEventArgs e) {
            // Trong FormList đã có khai báo Escape ==> tuy nhiên hàm trong FormList k thể ghi đè trong Form con
            if(Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape) {
                StartUp.LastEditTable = null;
                this.Close();
            }
        }

		private void txtMa_nh_me_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e) {
			// Shows the Vietnamese or English name depending on IsVie, or blanks the label when
			// the lookup matched nothing.
			if(txtMa_nh_me.RowResult == null) tbTen_nh_me.Text = "";
			else tbTen_nh_me.Text = txtMa_nh_me.RowResult[IsVie ? "ten_nh" : "ten_nh2"].ToString();
		}
	}
}

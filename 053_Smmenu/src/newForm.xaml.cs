using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalnoLio;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using Sql = DalnoLio.Sql;
using ListFunc = LordeVik.ListFunc;

namespace Smmenu
{
    /// <summary>
    /// The menu edit window StartUp.showWindow opens for View, Add, Edit and Copy. The row is
    /// read through StartUp.GetRow and written to StartUp.sqlTableUpdateName by the menu's four
    /// key columns, the same key the list deletes by.
    /// </summary>
    public partial class newForm : FormList
    {
        private const string KeyFields = "ma_phan_he;ma_nh_nvu;ma_chuc_nang;ma_menu";

        EditModeBindingObject FormInEditMode;
        DataTable newDataTable = new DataTable();
        DataTable OldRow = null;

        public newForm()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            // IsCancel stays true until OK succeeds; View has nothing to cancel.
            IsCancel = StartUp.currActionTask != ActionTask.View;
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void LoadForm()
        {
            DataTable tblHT = ListFunc.GetSqlTableFieldList(StartUp.SysObj, StartUp.sqlTableUpdateName);
            txtma_phan_he.MaxLength = ListFunc.GetLengthColumn(tblHT, "ma_phan_he");
            txtma_nh_nvu.MaxLength = ListFunc.GetLengthColumn(tblHT, "ma_nh_nvu");
            txtma_chuc_nang.MaxLength = ListFunc.GetLengthColumn(tblHT, "ma_chuc_nang");
            txtma_menu.MaxLength = ListFunc.GetLengthColumn(tblHT, "ma_menu");
            txtten_menu.MaxLength = ListFunc.GetLengthColumn(tblHT, "ten_menu");
            txtten_menu2.MaxLength = ListFunc.GetLengthColumn(tblHT, "ten_menu2");

            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        private void newForm_Loaded(object sender, RoutedEventArgs e)
        {
            LoadForm();
            try
            {
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableUpdateName);
                        newDataTable.Rows.Add(newDataTable.NewRow());
                        break;
                    case ActionTask.Edit:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableUpdateName);
                        // The row as loaded: the update finds the record by its original key.
                        if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();
                        break;
                    case ActionTask.Copy:
                        newDataTable = StartUp.GetRow(StartUp.sqlTableUpdateName);
                        break;
                    case ActionTask.View:
                        StartUp.LastEditTable = null;
                        newDataTable = StartUp.GetRow(StartUp.sqlTableUpdateName);
                        ConfirmGV.ButtonType = 1;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            gridMain.DataContext = newDataTable;

            TextBox txtKey = SysFunc.FindChild<TextBox>(this, "txt" + StartUp.SqlTableKey);
            if (txtKey != null)
            {
                txtKey.SelectAll();
                txtKey.Focus();
            }
        }

        /// <summary>
        /// Writes the row: Edit updates the record found by OldRow's key, Add and Copy insert.
        /// LastEditTable is set only after the write, so StartUp reloads the grid on that row.
        /// </summary>
        private void SaveMenu()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View) return;
            newDataTable.AcceptChanges();
            DataRow row = newDataTable.Rows[0];
            string userId = StartUp.SysObj.UserInfo.Rows[0]["user_id"].ToString();
            string userName = StartUp.SysObj.UserInfo.Rows[0]["user_name"].ToString();

            SetStamp(row, "", userId, userName);
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                if (OldRow != null) ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableUpdateName, KeyFields, OldRow.Rows[0], row, StartUp.SysObj);
            }
            else
            {
                SetStamp(row, "0", userId, userName);
                ListFunc.inserRowInDataBase(StartUp.sqlTableUpdateName, row, StartUp.SysObj);
            }

            StartUp.LastEditTable = newDataTable;
        }

        private static void SetStamp(DataRow row, string suffix, string userId, string userName)
        {
            DataColumnCollection cols = row.Table.Columns;
            if (cols.Contains("date" + suffix)) row["date" + suffix] = DateTime.Now;
            if (cols.Contains("time" + suffix)) row["time" + suffix] = DateTime.Now.ToString("HH:mm:ss");
            if (cols.Contains("user_id" + suffix)) row["user_id" + suffix] = userId;
            if (cols.Contains("user_name" + suffix)) row["user_name" + suffix] = userName;
        }

        /// <summary>
        /// The menu code and name must be filled, the code may hold no forbidden character, and
        /// the four key columns must not name a record that already exists (on Edit only when the
        /// key was changed).
        /// </summary>
        private bool CheckValid()
        {
            if (txtma_menu.Text.Trim() == "")
            {
                ExMessageBox.Show(815, "Chưa vào mã [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_menu.Focus();
                return false;
            }

            string strMaLon = SysFunc.CheckInValidCode(StartUp.SysObj, txtma_menu.Text.Trim());
            if (strMaLon != "")
            {
                ExMessageBox.Show(820, "Mã không được chứa các ký tự [" + strMaLon + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_menu.SelectAll();
                txtma_menu.Focus();
                return false;
            }

            if (txtten_menu.Text.Trim() == "")
            {
                ExMessageBox.Show(835, "Chưa vào tên [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtten_menu.Focus();
                return false;
            }

            DataRow row = newDataTable.Rows[0];
            string[] keys = KeyFields.Split(';');
            bool keyChanged = OldRow == null;
            foreach (string key in keys)
                if (OldRow != null && OldRow.Rows[0][key].ToString().Trim() != row[key].ToString().Trim()) keyChanged = true;
            if (!keyChanged) return true;

            try
            {
                SqlCommand cmd = new SqlCommand();
                string where = "";
                foreach (string key in keys)
                {
                    where += (where == "" ? "" : " and ") + key + " = @" + key;
                    cmd.Parameters.Add("@" + key, SqlDbType.VarChar).Value = row[key].ToString().Trim();
                }
                cmd.CommandText = "select count(*) from " + StartUp.sqlTableUpdateName + " where " + where;
                if (Convert.ToInt32(Sql.ExcuteScalar(cmd)) > 0)
                {
                    ExMessageBox.Show(825, "Mã đã có hoặc mã lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_menu.SelectAll();
                    txtma_menu.Focus();
                    return false;
                }
            }
            catch (SqlException ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
            return true;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
            }
            else if (newDataTable.Rows.Count > 0 && CheckValid())
            {
                SaveMenu();
                IsCancel = false;
                Close();
            }
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            Close();
        }

        /// <summary>The task ends with the window, so the list accepts the next F2..F8.</summary>
        private void FormList_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                Close();
            }
        }
    }
}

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

namespace Smbac
{
    /// <summary>
    /// The rank (dmbac) edit window StartUp.showWindow opens for View, Add, Edit and Copy (run
    /// as ActionTask.Lock). The row is read through StartUp.GetRow and written to
    /// StartUp.sqlTableUpdateName by StartUp.SqlTableKey.
    /// </summary>
    public partial class newForm : FormList
    {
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
            txtma_bac.MaxLength = ListFunc.GetLengthColumn(tblHT, "ma_bac");
            txtten_bac.MaxLength = ListFunc.GetLengthColumn(tblHT, "ten_bac");
            txtten_bac2.MaxLength = ListFunc.GetLengthColumn(tblHT, "ten_bac2");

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
                        // The row as loaded: the update finds the record by its original code.
                        if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();
                        break;
                    case ActionTask.Lock:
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
        /// Writes the row: Edit updates the record found by OldRow's code, Add and Copy insert.
        /// LastEditTable is set only after the write, so StartUp reloads the grid on that row.
        /// </summary>
        private void SaveRow()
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
                if (OldRow != null) ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableUpdateName, StartUp.SqlTableKey, OldRow.Rows[0], row, StartUp.SysObj);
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
        /// The code and name must be filled, the code may hold no forbidden character and must
        /// not exist yet (on Edit only when it was changed).
        /// </summary>
        private bool CheckValid()
        {
            string code = txtma_bac.Text.Trim();
            if (code == "")
            {
                ExMessageBox.Show(815, "Chưa vào mã [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_bac.Focus();
                return false;
            }

            string strMaLon = SysFunc.CheckInValidCode(StartUp.SysObj, code);
            if (strMaLon != "")
            {
                ExMessageBox.Show(820, "Mã không được chứa các ký tự [" + strMaLon + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtma_bac.SelectAll();
                txtma_bac.Focus();
                return false;
            }

            if (txtten_bac.Text.Trim() == "")
            {
                ExMessageBox.Show(835, "Chưa vào tên [" + StartUp.TableName + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtten_bac.Focus();
                return false;
            }

            if (OldRow != null && OldRow.Rows[0][StartUp.SqlTableKey].ToString().Trim() == code) return true;
            try
            {
                SqlCommand cmd = new SqlCommand("select count(*) from " + StartUp.sqlTableUpdateName + " where " + StartUp.SqlTableKey + " = @code");
                cmd.Parameters.Add("@code", SqlDbType.VarChar).Value = code;
                if (Convert.ToInt32(Sql.ExcuteScalar(cmd)) > 0)
                {
                    ExMessageBox.Show(825, "Mã đã có hoặc mã lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtma_bac.SelectAll();
                    txtma_bac.Focus();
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
                SaveRow();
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

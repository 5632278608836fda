using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Input;
using JalroTra;
using LordeVik;
using LorlaNor;
using SmDefine;
using SmErrorLib;

namespace GLDVCS
{
    /// <summary>
    /// Entry window of the unit list (dmdvcs) that StartUp.showWindow opens for view, add, copy
    /// and edit: the row comes from StartUp.GetRow, OK saves it through ListFunc and leaves it in
    /// StartUp.LastEditTable for the browse to reload. Same shape as the list windows of
    /// 577_SMDMGD and 568_GLDvcsIn.
    /// </summary>
    public partial class FrmNew : FormList
    {
        EditModeBindingObject FormInEditMode;
        DataTable newDataTable = new DataTable();
        DataTable OldRow = null;

        public FrmNew()
        {
            InitializeComponent();
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            IsCancel = StartUp.currActionTask != ActionTask.View;
            if (StartUp.currActionTask == ActionTask.View) ConfirmGV.ButtonType = 1;
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
            // The code is typed only for a new unit; an existing one changes its code through F6.
            txtMa_dvcs.IsEnabled = isEditMode && (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy);
        }

        private void FrmNew_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable fieldList = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.sqlTableName);
                txtMa_dvcs.MaxLength = ListFunc.GetLengthColumn(fieldList, "ma_dvcs");
                txtTen_dvcs.MaxLength = ListFunc.GetLengthColumn(fieldList, "ten_dvcs");
                txtTen_dvcs2.MaxLength = ListFunc.GetLengthColumn(fieldList, "ten_dvcs2");

                newDataTable = StartUp.GetRow(StartUp.sqlTableName);
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        newDataTable.Rows.Add(newDataTable.NewRow());
                        break;
                    case ActionTask.Copy:
                        if (newDataTable.Rows.Count > 0) newDataTable.Rows[0]["ma_dvcs"] = "";
                        break;
                    case ActionTask.Edit:
                        if (newDataTable.Rows.Count > 0) OldRow = newDataTable.Copy();
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            gridMain.DataContext = newDataTable;
            if (txtMa_dvcs.IsEnabled) txtMa_dvcs.Focus(); else txtTen_dvcs.Focus();
        }

        private bool CheckValid()
        {
            if (txtMa_dvcs.Text.Trim() == "")
            {
                ExMessageBox.Show(860, StartupBase.SysObj, "Chưa vào mã đơn vị!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtMa_dvcs.Focus();
                return false;
            }
            if (txtTen_dvcs.Text.Trim() == "")
            {
                ExMessageBox.Show(865, StartupBase.SysObj, "Chưa vào tên đơn vị!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtTen_dvcs.Focus();
                return false;
            }
            if (StartUp.currActionTask != ActionTask.Edit)
            {
                SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM dmdvcs WHERE ma_dvcs = @ma_dvcs");
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = txtMa_dvcs.Text.Trim();
                if (Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(cmd)) > 0)
                {
                    ExMessageBox.Show(870, StartupBase.SysObj, "Mã đơn vị [" + txtMa_dvcs.Text.Trim() + "] đã có!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtMa_dvcs.Focus();
                    return false;
                }
            }
            return true;
        }

        private void Save()
        {
            StartUp.LastEditTable = null;
            if (newDataTable.Rows.Count == 0) return;
            newDataTable.AcceptChanges();
            DataRow row = newDataTable.Rows[0];
            object userId = StartupBase.SysObj.UserInfo.Rows[0]["user_id"];
            object userName = StartupBase.SysObj.UserInfo.Rows[0]["user_name"];
            Stamp(row, "", userId, userName);
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                if (OldRow != null)
                    ListFunc.updateRowInDatabaseByKey(StartUp.sqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], row, StartupBase.SysObj);
            }
            else
            {
                Stamp(row, "0", userId, userName);
                ListFunc.inserRowInDataBase(StartUp.sqlTableName, row, StartupBase.SysObj);
            }
            StartUp.LastEditTable = newDataTable;
        }

        /// <summary>
        /// Sets the list's date/time/user columns (suffix "" for the last change, "0" for the
        /// creation) where the table has them.
        /// </summary>
        private static void Stamp(DataRow row, string suffix, object userId, object userName)
        {
            if (row.Table.Columns.Contains("date" + suffix)) row["date" + suffix] = DateTime.Now.Date;
            if (row.Table.Columns.Contains("time" + suffix)) row["time" + suffix] = DateTime.Now.ToString("HH:mm:ss");
            if (row.Table.Columns.Contains("user_id" + suffix)) row["user_id" + suffix] = userId;
            if (row.Table.Columns.Contains("user_name" + suffix)) row["user_name" + suffix] = userName;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                IsCancel = false;
                Close();
                return;
            }
            if (!CheckValid()) return;
            Save();
            StartUp.currActionTask = ActionTask.None;
            IsCancel = false;
            Close();
        }

        private void ConfirmGV_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            Close();
        }

        private void FrmNew_Closed(object sender, EventArgs e)
        {
            StartUp.currActionTask = ActionTask.None;
        }

        private void FrmNew_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
                StartUp.LastEditTable = null;
        }
    }
}

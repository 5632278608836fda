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

namespace COTDNHTD
{
    /// <summary>
    /// Edit window of one free-field group (dmnhtd + free field: loai_nh, ma_nh, ten_nh, ten_nh2)
    /// for view, edit, add and copy, after the family's group windows (212_Conhphi's FrmNhPhi,
    /// 095_FXNHCC's FrmNhCc): the row comes from StartUp.GetRow, OK checks the code and saves the
    /// row through ListFunc and hands it back in StartUp.LastEditTable.
    /// </summary>
    public partial class FrmNHTD : FormList
    {
        private EditModeBindingObject FormInEditMode;
        private DataTable tempDatatable = new DataTable();
        private DataTable OldRow = null;
        private string strOldMa_nh = string.Empty;

        public FrmNHTD()
        {
            InitializeComponent();
            BindingSysObj = StartupBase.SysObj;
            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");
            SysFunc.LoadIcon(this);
            // In View mode only a Close button is offered.
            if (StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = ConfirmButtonType.Ok;
        }

        public void EnableEditMode(bool isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }

        private void FrmNHTD_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable tableSchema = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, StartUp.SqlTableName);
            txtma_nh.MaxLength = ListFunc.GetLengthColumn(tableSchema, "ma_nh");
            txtten_nh.MaxLength = ListFunc.GetLengthColumn(tableSchema, "ten_nh");
            txtten_nh2.MaxLength = ListFunc.GetLengthColumn(tableSchema, "ten_nh2");

            DisplayLanguage = StartupBase.M_LAN;
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
            try
            {
                tempDatatable = StartUp.GetRow(StartUp.SqlTableName);
                switch (StartUp.currActionTask)
                {
                    case ActionTask.Add:
                        DataRow newRow = tempDatatable.NewRow();
                        // A new group takes the group type being browsed.
                        newRow["loai_nh"] = StartUp.Loai_nh;
                        tempDatatable.Rows.Add(newRow);
                        break;
                    case ActionTask.Edit:
                        if (tempDatatable.Rows.Count > 0)
                        {
                            // The loaded key values, so the update finds the stored row even
                            // after ma_nh is changed.
                            OldRow = tempDatatable.Copy();
                            strOldMa_nh = tempDatatable.Rows[0]["ma_nh"].ToString();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            gridMain.DataContext = tempDatatable;
            txtma_nh.Focus();
        }

        private bool validateInput()
        {
            if (txtma_nh.Text.Trim() == string.Empty)
            {
                ExMessageBox.Show(1040, StartupBase.SysObj, "Mã nhóm không được rỗng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.Focus();
                return false;
            }
            if (txtten_nh.Text.Trim() == string.Empty)
            {
                ExMessageBox.Show(1045, StartupBase.SysObj, "Tên nhóm không được rỗng!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_nh.Focus();
                return false;
            }
            string invalidcode = SysFunc.CheckInValidCode(StartupBase.SysObj, txtma_nh.Text.Trim());
            if (invalidcode != "")
            {
                ExMessageBox.Show(1090, StartupBase.SysObj, "Mã không được chứa các ký tự [" + invalidcode + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.SelectAll();
                txtma_nh.Focus();
                return false;
            }
            // An unchanged code on edit would match its own row, so the duplicate check is skipped.
            if (StartUp.currActionTask == ActionTask.Edit && txtma_nh.Text.Trim() == strOldMa_nh.Trim())
                return true;
            try
            {
                SqlCommand cmd = new SqlCommand("select count(*) from " + StartUp.SqlTableName + " where ma_nh = @ma_nh and loai_nh = @loai_nh");
                cmd.Parameters.Add("@loai_nh", SqlDbType.Int).Value = int.Parse(StartUp.Loai_nh);
                cmd.Parameters.Add("@ma_nh", SqlDbType.Char).Value = txtma_nh.Text.Trim();
                if ((int)StartupBase.SysObj.ExcuteScalar(cmd) > 0)
                {
                    ExMessageBox.Show(1060, StartupBase.SysObj, "Mã nhóm đã tồn tại!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtma_nh.Focus();
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
                return false;
            }
            return true;
        }

        private void saveRow()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
                return;
            if (tempDatatable.Columns.Contains("search"))
                SysFunc.SetStrSearch(StartupBase.SysObj, StartUp.SqlTableName, ref tempDatatable);
            DataRow row = tempDatatable.Rows[0];
            row["date"] = DateTime.Now.Date;
            row["time"] = DateTime.Now.ToString("HH:mm:ss");
            row["user_id"] = StartUp.M_User_Id;
            row["user_name"] = StartUp.M_User_Name;
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                if (OldRow != null)
                    ListFunc.updateRowInDatabaseByKey(StartUp.SqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], row, StartupBase.SysObj);
            }
            else
            {
                row["date0"] = DateTime.Now.Date;
                row["time0"] = DateTime.Now.ToString("HH:mm:ss");
                row["user_id0"] = StartUp.M_User_Id;
                row["user_name0"] = StartUp.M_User_Name;
                ListFunc.inserRowInDataBase(StartUp.SqlTableName, row, StartupBase.SysObj);
            }
            StartUp.LastEditTable = tempDatatable;
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (StartUp.currActionTask == ActionTask.View)
            {
                StartUp.LastEditTable = null;
                Close();
                return;
            }
            if (validateInput())
            {
                saveRow();
                Close();
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            StartUp.LastEditTable = null;
            Close();
        }

        private void txtma_nh_GotFocus(object sender, RoutedEventArgs e)
        {
            txtma_nh.Text = txtma_nh.Text.Trim();
        }

        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape with no modifier closes without saving.
            if (Keyboard.Modifiers == ModifierKeys.None && e.Key == Key.Escape)
            {
                StartUp.LastEditTable = null;
                Close();
            }
        }
    }
}

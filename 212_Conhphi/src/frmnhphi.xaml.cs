/*
 * A WPF dialog that adds, edits, copies or views a single record keyed by loai_nh and ma_nh,
 * sharing its state through static fields on StartUp (currActionTask, loai_nh, the table names and
 * LastEditTable). On load it reads the current row through StartUp.GetRow into tempDatatable and
 * binds it to gridMain, so the text boxes edit that row directly. Pressing OK runs validateInput
 * and then saveCustomer, which stamps audit columns and inserts or updates through ListFunc.
 * LastEditTable ends up holding the saved table, or null when the dialog is cancelled or nothing
 * is written.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Infragistics.Windows.Controls;
using LordeVik;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using JalroTra;

#endregion

namespace Conhphi
{
    /// <summary>
    /// Interaction logic for frmNhPhi.xaml
    /// </summary>
    public partial class FrmNhPhi
    {
        #region other variable

        /// <summary>
        /// Taken from the "IsInEditMode" resource in the constructor; EnableEditMode flips its
        /// IsEditMode flag so bound controls can react.
        /// </summary>
        private EditModeBindingObject FormInEditMode;
        private System.Data.DataTable tempDatatable = new DataTable();
        /// <summary>
        /// Filled in Loaded by splitting currSqlTableKey on ';'; index 0 is read as loai_nh and
        /// index 1 as ma_nh, so "2;ABC" gives loai_nh "2" and ma_nh "ABC".
        /// </summary>
        private String[] OldKeyValue = new String[2];
        private String[] OldKeyCol = new String[2];
        private String strOldLoai_nh = String.Empty;
        /// <summary>
        /// Compared with the trimmed code in validateInput so that an Edit which keeps its code
        /// skips the duplicate check.
        /// </summary>
        private String strOldMa_nh = String.Empty;
        /// <summary>
        /// Snapshot of the loaded row, used as the original key values when updating; it stays null
        /// for Add and Copy, or when Edit finds no row, and then the Edit save writes nothing to
        /// the database.
        /// </summary>
        private DataTable OldRow=null;
        #endregion

        #region Contructor

        public FrmNhPhi()
        {
            InitializeComponent();
            BindingSysObj = JalroTra.StartupBase.SysObj;
            Loaded += FrmNhPhi_Loaded;

            FormInEditMode = (EditModeBindingObject)FindResource("IsInEditMode");

            SysFunc.LoadIcon(this);

            // In View mode saveCustomer also returns at once, so OK only closes the window.
            if (StartUp.currActionTask == ActionTask.View)
                ConfirmGV.ButtonType = 1; // was ConfirmGridView.ButtonTypes.Close
        }

        public void EnableEditMode(Boolean isEditMode)
        {
            FormInEditMode.IsEditMode = isEditMode;
        }
        #endregion

        #region function

        private void FrmNhPhi_Loaded(object sender, RoutedEventArgs e)
        {
            #region set maxlength
            // Column widths come from the SqlTableName schema so typing is capped at what the
            // database column can hold.
            var tableSchema = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.SqlTableName);

            txtma_nh.MaxLength = ListFunc.GetLengthColumn(tableSchema, "ma_nh");
            txtten_nh.MaxLength = ListFunc.GetLengthColumn(tableSchema, "ten_nh");
            txtten_nh2.MaxLength = ListFunc.GetLengthColumn(tableSchema, "ten_nh2");
            #endregion

            DisplayLanguage = StartupBase.M_LAN;
            OldKeyCol = StartUp.SqlTableKey.Split(';');
            OldKeyValue = StartUp.currSqlTableKey.Split(';');
            Title = SysFunc.Cat_Dau(StartUp.titleWindow);
            switch (StartUp.currActionTask)
            {
                case ActionTask.Add:
                    try
                    {
                        // GetRow supplies a table with the view's columns; the appended row
                        // carries only loai_nh, and the bound controls fill the rest.
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        DataRow newRow = tempDatatable.NewRow();
                        newRow["loai_nh"] = StartUp.loai_nh;
                        tempDatatable.Rows.Add(newRow);
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }

                    break;
                case ActionTask.Edit:
                    try
                    {
                        
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        if (tempDatatable.Rows.Count > 0)
                        {
                            // Copy duplicates structure and data, so later edits through the
                            // binding leave this original intact for the key lookup in
                            // saveCustomer.
                            OldRow = tempDatatable.Copy();
                        }
                        strOldLoai_nh=OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1];
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    
                    break;
                case ActionTask.Copy:
                case ActionTask.View:
                    try
                    {
                        tempDatatable = StartUp.GetRow(StartUp.sqlTableView);
                        // Copy and View reuse the loaded row but force the current loai_nh; in
                        // Copy, saveCustomer then inserts it as a new record.
                        tempDatatable.Rows[0]["loai_nh"] = StartUp.loai_nh;
                        strOldLoai_nh = OldKeyValue[0];
                        strOldMa_nh = OldKeyValue[1];
                    }
                    catch (Exception ex)
                    {
                        ErrorLog.CatchMessage(ex);
                    }
                    
                    break;
            }
            // Bound only after the switch, so the grid sees the prepared row rather than an empty
            // table.
            gridMain.DataContext = tempDatatable;
           
            txtma_nh.Focus();
            

        }

        /// <summary>
        /// Runs checks in a fixed order and stops at the first failure, showing a message, focusing
        /// the code box and returning false: empty code, empty name, code longer than the column (a
        /// 9-character code fails against a width of 8), invalid characters, then a duplicate code
        /// for the same loai_nh.
        /// </summary>
        public Boolean validateInput()
        {
           System.Data.DataTable tableSchema = null;
           tableSchema = ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, StartUp.sqlTableView);
            const string pattern = @"^\d+$";

            var regex = new Regex(pattern);
           if (txtma_nh.Text.Trim().ToString() == String.Empty)
            {
                JalroTra.ExMessageBox.Show(1040, JalroTra.StartupBase.SysObj, "Mã nhóm không được rỗng!", "Fast Book 11 .NET",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtma_nh.Focus();
                return false;
            }
           if (txtten_nh.Text.Trim().ToString() == String.Empty)
           {
               JalroTra.ExMessageBox.Show(1045, JalroTra.StartupBase.SysObj, "Tên nhóm không được rỗng!", "Fast Book 11 .NET",
                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
               txtten_nh.Focus();
               return false;
           }
            #region Check MaximumLenght

            int maxLoaiLength = ListFunc.GetLengthColumn(tableSchema, "loai_nh");
            int maxMaLength = ListFunc.GetLengthColumn(tableSchema, "ma_nh");


            if (txtma_nh.Text.Trim().Length > maxMaLength)
            {
                TabInfor.SelectedIndex = 0;
                ExMessageBox.Show(1055, JalroTra.StartupBase.SysObj, "Chiều dài mã nhóm không được lớn hơn [" + maxMaLength + "] ký tự!", "Xac nhan nhap lieu", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                txtma_nh.SelectAll();
                txtma_nh.Focus();

                return false;
            }    
            

            #endregion

            #region Check validCode
            string invalidcode = SysFunc.CheckInValidCode(JalroTra.StartupBase.SysObj, txtma_nh.Text.Trim());
           

                // CheckInValidCode returns the offending characters, or an empty string when the
                // code is acceptable.
                if (invalidcode != "")
                {
                    TabInfor.SelectedIndex = 0;
                    ExMessageBox.Show(1090, JalroTra.StartupBase.SysObj, "Mã không được chứa các ký tự [" + invalidcode + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK,
                                      MessageBoxImage.Asterisk);
                    txtma_nh.SelectAll();
                    txtma_nh.Focus();

                    return false;
                }

            #endregion


            #region trung ma tao moi

            if (StartUp.currActionTask == ActionTask.Add || StartUp.currActionTask == ActionTask.Copy || StartUp.currActionTask == ActionTask.Edit)
            {
                try
                {
                    // An Edit that keeps its own code would otherwise find itself in the table and
                    // be reported as a duplicate.
                    if (txtma_nh.Text.Trim().ToString() == strOldMa_nh.Trim() && StartUp.currActionTask == ActionTask.Edit)
                    {
                        return true;
                    }
                    var cmd =
                        new SqlCommand("Select * From " + StartUp.SqlTableName + " where ma_nh=@ma_nh and loai_nh=@loai_nh");
                    // int.Parse throws when loai_nh is not numeric; the catch below logs it and
                    // fails validation.
                    cmd.Parameters.Add("@loai_nh", SqlDbType.Int).Value = int.Parse(StartUp.loai_nh);
                    cmd.Parameters.Add("@ma_nh", SqlDbType.Char).Value = txtma_nh.Text.Trim().ToString();
                    DataTable dtTemp = JalroTra.StartupBase.SysObj.ExcuteReader(cmd).Tables[0];
                    if (dtTemp.Rows.Count > 0)
                    {
                        ExMessageBox.Show(1060, JalroTra.StartupBase.SysObj, "Mã nhóm đã tồn tại!", "Fast Book 11 .NET",
                                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtma_nh.Focus();
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                    return false;
                }
            }

            #endregion
            return true;
            
        }

        /// <summary>
        /// Assumes validateInput has passed and tempDatatable holds exactly the row to save in
        /// Rows[0].
        /// </summary>
        public void saveCustomer()
        {
            StartUp.LastEditTable = null;
            if (StartUp.currActionTask == ActionTask.View)
            {
                return;
            }

            // Recomputes the search column from the current field values whenever the table has
            // one.
            if (tempDatatable.Columns.Contains("search"))
                SysFunc.SetStrSearch(JalroTra.StartupBase.SysObj, StartUp.SqlTableName, ref tempDatatable);
            if (StartUp.currActionTask == ActionTask.Edit)
            {
                tempDatatable.Rows[0].SetField("date", DateTime.Now.Date);
                tempDatatable.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                tempDatatable.Rows[0].SetField("user_id", StartUp.M_User_Id);
                tempDatatable.Rows[0].SetField("user_name", StartUp.M_User_Name);
                if (OldRow != null)
                {

                    // Passing the old and new rows lets the key columns themselves change, since
                    // the record is located by its old key values.
                    ListFunc.updateRowInDatabaseByKey(StartUp.SqlTableName, StartUp.SqlTableKey, OldRow.Rows[0], tempDatatable.Rows[0], JalroTra.StartupBase.SysObj);

                }
                // Lets the caller pick up the edited row after the dialog closes.
                StartUp.LastEditTable = tempDatatable;
            }
            else
            {
                // New and copied records get both the last-change stamps and the creation stamps
                // (date0, time0, user_id0, user_name0).
                tempDatatable.Rows[0].SetField("date", DateTime.Now.Date);
                tempDatatable.Rows[0].SetField("time", DateTime.Now.ToString("HH:mm:ss"));
                tempDatatable.Rows[0].SetField("user_id", StartUp.M_User_Id);
                tempDatatable.Rows[0].SetField("user_name", StartUp.M_User_Name);
                tempDatatable.Rows[0].SetField("date0", DateTime.Now.Date);
                tempDatatable.Rows[0].SetField("time0", DateTime.Now.ToString("HH:mm:ss"));
                tempDatatable.Rows[0].SetField("user_id0", StartUp.M_User_Id);
                tempDatatable.Rows[0].SetField("user_name0", StartUp.M_User_Name);
                ListFunc.inserRowInDataBase(StartUp.SqlTableName, tempDatatable.Rows[0], JalroTra.StartupBase.SysObj);
                StartUp.LastEditTable = tempDatatable;
            }
    }
        #endregion
        #region event 

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (validateInput())
            {
                saveCustomer();
                // Clearing the action after saving tells the caller that nothing is left in
                // progress.
                StartUp.currActionTask = ActionTask.None;
                Close();
            }
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Null signals to the caller that nothing was saved.
            StartUp.LastEditTable = null;
            Close();
        }
        private void txtma_nh_GotFocus(object sender, RoutedEventArgs e)
        {
            // Trimming on focus strips padding such as "AB   " down to "AB" before the user edits
            // the code.
            txtma_nh.Text = txtma_nh.Text.Trim().ToString();
        }
        private void FormList_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Escape with no modifier key acts like Cancel, while combinations such as
            // Shift+Escape are ignored.
            if ((Keyboard.Modifiers == ModifierKeys.None) && (e.Key == Key.Escape))
            {
                StartUp.LastEditTable = null;
                Close();
            }
        }
        #endregion

    }
}

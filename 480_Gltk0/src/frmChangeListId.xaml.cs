/*
 * Dialog that renames an account code (OldValue) to a new code placed under a parent account
 * (tk_me). OK runs local checks first: the new code must differ from the old one, must not be
 * empty, and must satisfy StartUp.CheckStringContain against the parent. It then asks the
 * CheckTKContain procedure for conflicts and calls ChangeOrIncludeTK, whose scalar result picks
 * the outcome: "1" is blocked by postings, "2" asks whether to delete detail accounts and reruns
 * the call, and "3" is success. On success the dialog closes with DialogResult true, the optional
 * browse frame reloads the changed row, and StartUp.UpdateAll runs. Form_Loaded limits the new
 * code's length to the table's key column.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;
using LorlaNor.SM;
using System.Data.SqlClient;
using JalroTra;
using System.Data;
using LordeVik;

namespace Gltk0
{
    public partial class frmChangeListId : Form
    {
        /// <summary>
        /// Connection object passed in by the caller; some messages and the CheckTKContain query go
        /// through StartupBase.SysObj instead.
        /// </summary>
        SysLib.SysObject SysObj;
        string OldValue;
        /// <summary>
        /// Optional browse frame, set by the caller; only when it is set does it receive the
        /// reloaded row after a successful change.
        /// </summary>
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;
        public frmChangeListId(SysLib.SysObject SysObj, string OldValue, string tk_me, string tentk)
        {
            this.SysObj = SysObj;
            this.OldValue = OldValue;
            LorlaNor.SysFunc.LoadIcon(this);
            InitializeComponent();
            // The old-name and new-name boxes both start with the same account name.
            tbtentkcu.Text = tbtentkmoi.Text = tentk;
            txttk_me.Text = tk_me;
            txttk_me.SearchInit();
            // Called directly with null arguments so the parent account name is filled in at once;
            // the handler never reads its arguments.
            txttk_me_PreviewLostFocus(null, null);
        }
        public void txttk_me_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // No matched parent account, so the name box is cleared.
            if (txttk_me.RowResult == null)
            {
                txtten_tk_me.Text = "";
                return;
            }
            // Language "V" shows ten_tk0; any other language shows ten_tk02.
            if (StartupBase.M_LAN == "V")
                txtten_tk_me.Text = txttk_me.RowResult["ten_tk0"].ToString();
            else
                txtten_tk_me.Text = txttk_me.RowResult["ten_tk02"].ToString();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Both sides are trimmed, so " 111 " and "111" count as the same code.
            if (OldValue.Trim() == txtNewValue.Text.Trim())
            {
                ExMessageBox.Show(3280, SysObj, "Mã mới không được trùng với mã cũ!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
            }
            else
            {
                if (txtNewValue.Text.Trim() == "")
                {
                    ExMessageBox.Show(3285, SysObj, "Chưa vào mã mới!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNewValue.Focus();
                }
                else
                {
                    Boolean flag = true;
                    flag = StartUp.CheckStringContain(txtNewValue.Text.Trim(), txttk_me.Text.Trim());
                    if (!flag)
                    {
                        ExMessageBox.Show(3295, StartupBase.SysObj, "Khai báo không đúng tài khoản mẹ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txtNewValue.Focus();
                        return;
                    }
                    // The procedure reports conflicts as rows: any returned row means nested
                    // accounts or a wrong parent, so the flag becomes false.
                    SqlCommand newSqlCommand = new SqlCommand("exec dbo.CheckTKContain @table_name, @new_value, @tk_me, @old_value");
                    newSqlCommand.Parameters.Add("@table_name", SqlDbType.Char).Value = StartUp.sqlTableName;
                    newSqlCommand.Parameters.Add("@new_value", SqlDbType.Char).Value = txtNewValue.Text.Trim();
                    newSqlCommand.Parameters.Add("@tk_me", SqlDbType.Char).Value = txttk_me.Text.Trim();
                    // Here @old_value is read from the txtOldValue box, while ChangeOrIncludeTK
                    // below receives the OldValue field.
                    newSqlCommand.Parameters.Add("@old_value", SqlDbType.Char).Value = txtOldValue.Text.Trim();
                    flag = !(StartupBase.SysObj.ExcuteReader(newSqlCommand).Tables[0].Rows.Count > 0);
                    if (!flag)
                    {
                        ExMessageBox.Show(3296, StartupBase.SysObj, "Tài khoản lồng nhau hay khai báo không đúng tài khoản mẹ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        txttk_me.IsFocus=true;
                        return;
                    }
                    else
                    {
                        // Unlike the checks above, these values are passed untrimmed, as VarChar.
                        SqlCommand newSqlCommand2 = new SqlCommand("exec [ChangeOrIncludeTK] @new_value,@tk_me,@old_value,@isDeleted");
                        newSqlCommand2.Parameters.Add("@new_value", SqlDbType.VarChar).Value = txtNewValue.Text;
                        newSqlCommand2.Parameters.Add("@tk_me", SqlDbType.VarChar).Value = txttk_me.Text;
                        newSqlCommand2.Parameters.Add("@old_value", SqlDbType.VarChar).Value = OldValue;
                        // The first call passes @isDeleted = 0 so that detail accounts are not
                        // removed; the returned code decides what happens next.
                        newSqlCommand2.Parameters.Add("@isDeleted",SqlDbType.Int).Value=0;
                       var x =  SysObj.ExcuteScalar(newSqlCommand2);
                        // Only "1", "2" and "3" are handled; any other result leaves the dialog
                        // open with no message.
                        switch (x.ToString())
                        {
                            case "1":
                                JalroTra.ExMessageBox.Show(3298, JalroTra.StartupBase.SysObj, "Đã có phát sinh ở tài khoản chi tiết!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                break;
                            case "2":
                                if (JalroTra.ExMessageBox.Show(3299,
                                    SysObj, "Tài khoản mới là tài khoản tổng hợp và các tài khoản chi tiết chưa có phát sinh (ngoài tài khoản ["+OldValue+"]), có xóa hết tài khoản chi tiết không?", "Xac nhan nhap lieu",
                                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                                        == MessageBoxResult.Yes)
                                {
                                    // Reruns the same command with only @isDeleted changed to 1,
                                    // so the other three parameters stay as they were.
                                    newSqlCommand2.Parameters["@isDeleted"].Value = 1;
                                   switch( SysObj.ExcuteScalar(newSqlCommand2).ToString() )
                                   {
                                       case "1":
                                           JalroTra.ExMessageBox.Show(3298, JalroTra.StartupBase.SysObj, "Đã có phát sinh ở tài khoản chi tiết!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                           break;
                                       // After deletion, a result of "3" takes the same success
                                       // path as a direct "3".
                                       case "3":
                                           {
                                               // DialogResult is set before Close; when oBrowse is
                                               // set, the grid reload happens in between.
                                               this.DialogResult = true;
                                               if (oBrowse != null)
                                               {
                                                   DataRow newDataRow = GetRecordChangeListId();
                                                   if (newDataRow != null)
                                                       oBrowse.frmBrw.ReloadData(newDataRow);
                                               }
                                               // Runs after the browse reload so that both the row
                                               // and the dependent data are refreshed before the
                                               // dialog closes.
                                               StartUp.UpdateAll();
                                               this.Close();
                                               break;
                                           }

                                   }
                                }
                                else
                                    return;
                                // Reached after the second call returns; a "1" result or any other
                                // unhandled code leaves the dialog open.
                                break;

                            // Direct success: the change went through without needing any
                            // deletion.
                            case "3":
                                this.DialogResult = true;
                                {
                                    if (oBrowse != null)
                                    {
                                        DataRow newDataRow = GetRecordChangeListId();
                                        if (newDataRow != null)
                                        {
                                            oBrowse.frmBrw.ReloadData(newDataRow);
                                        }
                                    }
                                    StartUp.UpdateAll();
                                    this.Close();
                                    break;
                                }
                        }
                   
                    }
                }
            }
        }
        /// <summary>
        /// Cancel closes the dialog with DialogResult false and makes no database call.
        /// </summary>
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            txtNewValue.Focus();
            // Requires dmdm to hold a row for StartUp.sqlTableName; its value column names the
            // table's key column, whose length becomes the MaxLength of the new code.
            SqlCommand newSqlCommand = new SqlCommand("select [value] as tablekey from dmdm where ma_dm=@ma_dm");
            newSqlCommand.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
            DataTable tableFromDB1 = SysObj.ExcuteReader(newSqlCommand).Tables[0];
            DataTable tableFromDB2 = ListFunc.GetSqlTableFieldList(SysObj, StartUp.sqlTableName);
            txtNewValue.MaxLength = ListFunc.GetLengthColumn(tableFromDB2, tableFromDB1.Rows[0]["tablekey"].ToString().Trim());
        }
        /// <summary>
        /// Fetches the record stored under the new code and returns the first row of the first
        /// table, or null when no table or no row comes back.
        /// </summary>
        DataRow GetRecordChangeListId()
        {
            DataSet changeListIDData = new DataSet();
            DataRow resultRow = null;
            SqlCommand changeListCmd = new SqlCommand("exec GetRecordChangeListId @ma_dm, @newvalue");
            changeListCmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
            changeListCmd.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
            changeListIDData = SysObj.ExcuteReader(changeListCmd);
            if (!(changeListIDData.Tables.Count <= 0
                || changeListIDData.Tables[0].Rows.Count <= 0))
                resultRow = changeListIDData.Tables[0].Select()[0];

            return resultRow;
        }
    }
}

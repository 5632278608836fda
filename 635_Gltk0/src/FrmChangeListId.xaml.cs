/*
 * Runs a dialog that changes an existing key value, OldValue, to a new one typed in txtNewValue,
 * together with the txttk_me value. On OK it checks the input locally, then asks
 * dbo.CheckTKContain whether the new value conflicts. If nothing conflicts it calls
 * ChangeOrIncludeTK and acts on the code that procedure returns. When that code is "3", the dialog
 * refreshes the caller's browse row if one was supplied, runs StartUp.UpdateAll and closes. On
 * load it limits the length of the new value to the width of the table's key column.
 */
#region Using Directives
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
#endregion

namespace Gltk0
{
    /// <summary>
    /// Interaction logic for frmChangeListId.xaml
    /// </summary>
    public partial class frmChangeListId : Form
    {
        /// <summary>
        /// No value is assigned in this class; when it is null, a successful change skips
        /// refreshing the browse grid but still updates and closes.
        /// </summary>
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;
        private SysLib.SysObject SysObj = null;
        private string OldValue;
        public frmChangeListId(SysLib.SysObject SysObj, string OldValue, string tk_me, string tentk)
        {
            this.SysObj = SysObj;
            this.OldValue = OldValue;
            LorlaNor.SysFunc.LoadIcon(this); 
            InitializeComponent();
            // Both name boxes start with the same text, so the new name defaults to the current
            // one.
            tbtentkcu.Text = tbtentkmoi.Text = tentk;
            txttk_me.Text = tk_me;
            this.txttk_me.SearchInit();
            // Called directly with null arguments after SearchInit so the name label is filled
            // when the dialog opens; the handler never reads its arguments.
            this.txttk_me_PreviewLostFocus(null, null);
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Both sides are trimmed, so "111 " counts as equal to "111". This check runs before
            // the blank check, so a blank OldValue with a blank entry shows this message instead.
            if (OldValue.Trim() == txtNewValue.Text.Trim())
            {
                ExMessageBox.Show(3280, SysObj, "Mã mới không được trùng với mã cũ!", "Doi ma danh muc");
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }

            if (txtNewValue.Text.Trim() == "")
            {
                ExMessageBox.Show(3285, SysObj, "Chưa vào mã mới!", "Doi ma danh muc");
                txtNewValue.Focus();
                return;
            }

            if (!StartUp.CheckStringContain(txtNewValue.Text.Trim(), txttk_me.Text.Trim()))
            {
                ExMessageBox.Show(3295, StartupBase.SysObj, "Khai báo không đúng tài khoản mẹ!", "");
                txtNewValue.Focus();
                return;
            }
            // Any row returned blocks the change; an empty first table lets it continue.
            SqlCommand sqlcmd1 = new SqlCommand("exec dbo.CheckTKContain @table_name, @new_value, @tk_me, @old_value");
            sqlcmd1.Parameters.Add("@table_name", SqlDbType.Char).Value = StartUp.sqlTableName;
            sqlcmd1.Parameters.Add("@new_value", SqlDbType.Char).Value = txtNewValue.Text.Trim();
            sqlcmd1.Parameters.Add("@tk_me", SqlDbType.Char).Value = txttk_me.Text.Trim();
            sqlcmd1.Parameters.Add("@old_value", SqlDbType.Char).Value = txtOldValue.Text.Trim();
            if (StartupBase.SysObj.ExcuteReader(sqlcmd1).Tables[0].Rows.Count > 0)              
            {
                ExMessageBox.Show(3296, StartupBase.SysObj, "Tài khoản lồng nhau hay khai báo không đúng tài khoản mẹ!", "");
                txttk_me.IsFocus = true;
                return;
            }

            
            // The first call passes @isDeleted = 0. The same command object is reused below, and
            // only that parameter changes.
            SqlCommand sqlcmd = new SqlCommand("exec [ChangeOrIncludeTK] @new_value,@tk_me,@old_value,@isDeleted");
            sqlcmd.Parameters.Add("@new_value", SqlDbType.VarChar).Value =txtNewValue.Text;
            sqlcmd.Parameters.Add("@tk_me", SqlDbType.VarChar).Value = txttk_me.Text;
            sqlcmd.Parameters.Add("@old_value", SqlDbType.VarChar).Value = OldValue;
            sqlcmd.Parameters.Add("@isDeleted", SqlDbType.Int).Value =0;
            // Code "1" reports an error and keeps the dialog open. Code "2" asks for confirmation.
            // Code "3" means success. Any other code does nothing, so the dialog stays open.
            switch(SysObj.ExcuteScalar(sqlcmd).ToString())
            {
                case "1":
                    ExMessageBox.Show(3298, StartupBase.SysObj, "Đã có phát sinh ở tài khoản chi tiết!", "");
                    break;
                case "2":
                    // The default button is No, so the rerun with @isDeleted = 1 happens only when
                    // the user explicitly chooses Yes.
                    if (ExMessageBox.Show(3299, SysObj, "Tài khoản mới là tài khoản tổng hợp và các tài khoản chi tiết chưa có phát sinh (ngoài tài khoản [" + OldValue + "])" + ", có xóa hết tài khoản chi tiết không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                     {
                         sqlcmd.Parameters["@isDeleted"].Value = 1;
                         switch (SysObj.ExcuteScalar(sqlcmd).ToString ())
                         {
                             case "1":
                                 ExMessageBox.Show(3298, StartupBase.SysObj, "Đã có phát sinh ở tài khoản chi tiết!", "");
                                 break;
                             case "3":
                                 this.DialogResult = true;
                                 DataRow drCurrent_2 = null;
                                 if (oBrowse != null)
                                 {
                                     // The record is looked up by the new value, so this lookup
                                     // must follow the successful change.
                                     drCurrent_2 = GetRecordChangeListId();
                                     if (drCurrent_2 != null)
                                         oBrowse.frmBrw.ReloadData(drCurrent_2);
                                 }
                                 // The browse row is reloaded before UpdateAll and Close, matching
                                 // the order of the first-pass "3" branch.
                                 StartUp.UpdateAll();
                                 this.Close();
                                 break;
                         }
                    }
                    break;
                case "3":
                    this.DialogResult = true;
                    DataRow drCurrent_1 = null;
                    if(oBrowse != null)
                    {
                        drCurrent_1  = GetRecordChangeListId();
                        if(drCurrent_1!=null)
                        oBrowse.frmBrw.ReloadData (drCurrent_1 );
                    }
                    StartUp.UpdateAll();
                    this.Close();
                    break;
            }
            
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Cancel closes the dialog without any database call.
            this.DialogResult = false;
            this.Close();
            
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
             
            txtNewValue.Focus();
            // Reads from dmdm the name of the key column for StartUp.sqlTableName. Rows[0] below
            // assumes that a matching row exists.
            SqlCommand sqlcmd = new SqlCommand("select [value] as tablekey from dmdm where ma_dm=@ma_dm");
            sqlcmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
            DataTable DtTablekey = SysObj.ExcuteReader(sqlcmd).Tables[0];


            DataTable DtT= LordeVik.ListFunc.GetSqlTableFieldList(SysObj, StartUp.sqlTableName);

             
            
            // Example: if the key column is 20 characters wide, the new-value box accepts at most
            // 20 characters.
            txtNewValue.MaxLength = LordeVik.ListFunc.GetLengthColumn(DtT, DtTablekey.Rows[0]["tablekey"].ToString().Trim());
        }


        /// <summary>
        /// Returns the first row of the first result table, or null when the procedure returns no
        /// table or no rows.
        /// </summary>
        DataRow GetRecordChangeListId()
        {
            DataSet DsTmp = new DataSet();
            DataRow dr = null;
            SqlCommand sqlcmd = new SqlCommand("exec GetRecordChangeListId @ma_dm, @newvalue");
            sqlcmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = StartUp.sqlTableName;
            sqlcmd.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
            DsTmp = SysObj.ExcuteReader(sqlcmd);
            if (DsTmp.Tables.Count > 0 && DsTmp.Tables[0].Rows.Count > 0)
            {
                dr = DsTmp.Tables[0].Select()[0];
            }
            return dr;
        }

        public void txttk_me_PreviewLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // No selected row clears the name, so a stale name is never shown.
            if (txttk_me.RowResult == null)
            {
                txtten_tk_me.Text = "";
                return;
            }
            // M_LAN "V" selects ten_tk0; any other value selects ten_tk02.
            txtten_tk_me.Text = JalroTra.StartupBase.M_LAN == "V" ? txttk_me.RowResult["ten_tk0"].ToString() : txttk_me.RowResult["ten_tk02"].ToString();
        }
    }
}

/*
 * Dialog that changes a record's code in list ListId from OldValue to the value the user types. OK
 * first validates the input locally, then asks the database whether the new code already exists.
 * If it does, the user must confirm and the change runs at once. If not, CheckLong must return no
 * rows before the change runs. After a change, DialogResult becomes true and an attached browse is
 * reloaded with the renamed record. Form_Loaded caps the input length at the key column's size.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using SmDefine;
using SmErrorLib;
using LordeVik;
using System.Windows.Controls;
using System.Linq;
using JalroTra;

namespace GLDVCS
{
    public partial class frmChangeListId : JalroTra.Form
    {
        public SysLib.SysObject SysObj;
        public string ListId;
        public string OldValue;

        /// <summary>
        /// Defaults kept when the constructor gets fewer than two title parts.
        /// </summary>
        public string title_ = "Đổi mã danh mục";
        public string lbl_Name = "";

        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;

        /// <summary>
        /// TitleAndName is optional: element 0 replaces the title and element 1 the name label;
        /// further elements are ignored.
        /// </summary>
        public frmChangeListId(SysLib.SysObject SysObj, string ListId, string OldValue, params string[] TitleAndName)
        {
            this.SysObj = SysObj;
            this.ListId = ListId;
            this.OldValue = OldValue;
            if (TitleAndName.Length > 0) title_ = TitleAndName[0].Trim();
            if (TitleAndName.Length > 1) lbl_Name = TitleAndName[1].Trim();
            InitializeComponent();
        }
        
        //event
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            #region "CheckInputData"
            // The checks run in this order, so a blank entry against a blank old code gets the
            // same-code message, not the empty-code one.
            if (OldValue.Trim() == txtNewValue.Text.Trim())
            {
                ExMessageBox.Show(-450, SysObj, "Mã mới không được trùng với mã cũ!",
                   "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }
            if (txtNewValue.Text.Trim() == "")
            {
                ExMessageBox.Show(-455, SysObj, "Chưa vào mã mới!",
                   "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNewValue.Focus();
                return;
            }
            // Any non-empty result is shown to the user as the characters the code may not
            // contain.
            string stringRealocationNo = SysFunc.CheckInValidCode(SysObj, txtNewValue.Text.Trim());
            if (stringRealocationNo != "")
            {
                ExMessageBox.Show(-456, SysObj, "Mã không được chứa các ký tự [" + stringRealocationNo + "]!",
                   "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }
            #endregion

            SqlCommand sqlComm = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @value");
            sqlComm.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            sqlComm.Parameters.Add("@value", SqlDbType.Char).Value = txtNewValue.Text;
            int result = (int)Sql.ExcuteScalar(sqlComm);

            // flag stays true only when the new code is not yet in the list, so at most one of the
            // two change branches runs. The nesting check is skipped when the new code already
            // exists.
            bool flag = true;

            if (result > 0)
            {
                flag = false;
                // No is the default button; answering No keeps the dialog open with the entry
                // selected.
                if (ExMessageBox.Show(-460, SysObj, "Mã mới trùng với mã đã có trong danh mục, có tiếp tục đổi không?", "",
                       MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    txtNewValue.SelectAll();
                    txtNewValue.Focus();
                    return;
                }

                sqlComm.CommandText = "exec dbo.Change_ma_dvcs @ma_dm, @oldvalue, @newvalue";
                // The command object is reused, so its parameters are cleared before the change
                // call.
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                sqlComm.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
                sqlComm.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
                Sql.ExcuteNonQuery(sqlComm);
                IsCancel = false;
                DialogResult = true;

                // GetRecordChangeListId can return null when nothing matches the new code, and
                // that null is passed to ReloadData as is.
                if(oBrowse != null)
                    oBrowse.frmBrw.ReloadData(GetRecordChangeListId());
            }

            if (flag)
            {
                flag = false;

                SqlCommand sqlCommand = new SqlCommand("exec dbo.CheckLong @ma_dm, @newvalue, @oldvalue");
                sqlCommand.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                sqlCommand.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text.Trim();
                sqlCommand.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue.Trim();
                DataTable tempTable = Sql.ExcuteReader(sqlCommand).Tables[0];

                // Any row returned by CheckLong rejects the new code and keeps the dialog open.
                if (tempTable.Rows.Count > 0)
                {
                    ExMessageBox.Show(-465, SysObj, "Mã không được lồng nhau!", "Doi ma danh muc",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNewValue.SelectAll();
                    txtNewValue.Focus();
                    return;
                }

                sqlComm.CommandText = "exec dbo.Change_ma_dvcs @ma_dm, @oldvalue, @newvalue";
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                sqlComm.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
                sqlComm.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
                Sql.ExcuteNonQuery(sqlComm);
                IsCancel = false;
                DialogResult = true;

                if (oBrowse != null)
                    oBrowse.frmBrw.ReloadData(GetRecordChangeListId());
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // A false result is what ChangeListID returns to its caller.
            DialogResult = false;
            Close();
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Title = SysFunc.Cat_Dau(title_);
            lblName.Text = lblName2.Text = lbl_Name.Trim();
            txtNewValue.Focus();

            // dmdm supplies the name of the list's key column, and MaxLength is set to that
            // column's length from the field list. A missing dmdm row makes Rows[0] throw.
            SqlCommand sqlComm = new SqlCommand("select [value] as tablekey from dmdm where ma_dm=@ma_dm");
            sqlComm.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            DataTable tempTable1 = Sql.ExcuteReader(sqlComm).Tables[0];
            DataTable structDataTable1 = ListFunc.GetSqlTableFieldList(SysObj, ListId);
            txtNewValue.MaxLength = ListFunc.GetLengthColumn(structDataTable1, tempTable1.Rows[0]["tablekey"].ToString().Trim());
        }

        /// <summary>
        /// Returns the first row of the first result set for the new code, or null when no table or
        /// row comes back.
        /// </summary>
        private DataRow GetRecordChangeListId()
        {
            DataSet DS = new DataSet();
            DataRow dr = null;
            SqlCommand sqlComm = new SqlCommand("exec GetRecordChangeListId @ma_dm, @newvalue");
            sqlComm.Parameters.Add("@ma_dm", System.Data.SqlDbType.Char).Value = ListId;
            sqlComm.Parameters.Add("@newvalue", System.Data.SqlDbType.Char).Value = txtNewValue.Text;
            DS = Sql.ExcuteReader(sqlComm);

            if(DS.Tables.Count > 0 && DS.Tables[0].Rows.Count > 0)
                dr = DS.Tables[0].Select()[0];

            return dr;
        }
    }
}

using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using LordeVik;

namespace FXCC
{
    /// <summary>
    /// Change of a tool code (F6, StartUp.BrowseCommands.cs DoiMa): the caller fills the old code and name boxes
    /// and hands the browse. OK checks the new code, renames it through dbo.ChangeListId for the
    /// list ListId and puts the new code into the browse's card row and its detail rows.
    /// </summary>
    public partial class frmChangeListId : Form
    {
        private string ListId;
        private string OldValue;
        public LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse = null;

        public frmChangeListId(string ListId, string OldValue)
        {
            this.ListId = ListId;
            this.OldValue = OldValue;
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            string newValue = txtNewValue.Text.Trim();
            if (OldValue.Trim() == newValue)
            {
                ExMessageBox.Show(1285, "Mã mới không được trùng với mã cũ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }
            if (newValue == "")
            {
                ExMessageBox.Show(1290, "Chưa vào mã mới!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.Focus();
                return;
            }
            if (newValue.Contains(" "))
            {
                ExMessageBox.Show(1295, "Mã mới không được chứa các ký tự đặc biệt!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.Focus();
                return;
            }

            SqlCommand check = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @value");
            check.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            check.Parameters.Add("@value", SqlDbType.Char).Value = newValue;
            if (Convert.ToInt32(StartupBase.SysObj.ExcuteScalar(check)) > 0)
            {
                ExMessageBox.Show(1300, "Mã công cụ [" + newValue + "] đã có. Không đổi được!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }

            SqlCommand change = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
            change.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            change.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
            change.Parameters.Add("@newvalue", SqlDbType.Char).Value = newValue;
            StartupBase.SysObj.ExcuteNonQuery(change);

            if (oBrowse != null)
            {
                string key = StartUp.SqlTableKey;
                if (oBrowse.ObrowseViewCt != null && oBrowse.ObrowseViewCt.Table.Columns.Contains(key))
                    foreach (DataRow row in oBrowse.ObrowseViewCt.Table.Select())
                        if (row[key].ToString().Trim() == OldValue.Trim())
                            row[key] = newValue;
                if (oBrowse.ActiveRecord != null)
                    (oBrowse.ActiveRecord.DataItem as DataRowView).Row[key] = newValue;
            }
            IsCancel = false;
            DialogResult = true;
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            DataTable fields = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, ListId);
            txtNewValue.MaxLength = ListFunc.GetLengthColumn(fields, StartUp.SqlTableKey);
            txtNewValue.SelectAll();
            txtNewValue.Focus();
        }
    }
}

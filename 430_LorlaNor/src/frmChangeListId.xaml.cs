/*
 * Changes a catalog entry's code from OldValue to the code typed by the user, keyed by ListId. On
 * load it sets the title and labels, and limits input length to the width of the list's key
 * column, found through dmdm. OK rejects a code that is equal to the old one, empty, or contains
 * invalid characters. It then calls CheckExistListId: a code that already exists needs the user's
 * confirmation, otherwise CheckLong must return no rows. ChangeListId then performs the change.
 * When a browse frame is attached, the row's before and after snapshots are logged and the browse
 * is reloaded with the renamed record.
 */
using LordeVik;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SmErrorLib;
using SmDefine;
using LorlaNor.SM.FrameBrowse;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using SysLib;
using Smdmlog;

namespace LorlaNor
{
    /// <summary>
    /// Interaction logic for frmChangeListId.xaml
    /// </summary>
    public partial class frmChangeListId : JalroTra.Form
    {
        public String ListId;
        public String OldValue;
        /// <summary>
        /// Default title, replaced by the first extra constructor argument.
        /// </summary>
        public String title_ = "Đổi mã danh mục";
        public String lbl_Name = "";

        /// <summary>
        /// Set by the caller after construction; while it stays null, the dialog does no logging
        /// and no reload.
        /// </summary>
        public FrameBrowse oBrowse = null;
        public DataRow oldRow = null;

        /// <summary>
        /// TitleAndName is optional: the first entry becomes the title and the second the label,
        /// and further entries are ignored. For example, (" X ", "Y ") gives title "X" and label
        /// "Y".
        /// </summary>
        public frmChangeListId(SysObject SysObj, string ListId, string OldValue, params string[] TitleAndName)
        {
            this.ListId = ListId;
            this.OldValue = OldValue;

            if (TitleAndName.Length > 0)
            {
                title_ = TitleAndName[0].Trim();
            }

            if (TitleAndName.Length > 1)
            {
                lbl_Name = TitleAndName[1].Trim();
            }
            InitializeComponent();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // The comparison is trimmed, so "A01 " and "A01" count as the same code.
            if (OldValue.Trim() == txtNewValue.Text.Trim())
            {
                ExMessageBox.Show(-450, StartupBase.SysObj, "Mã mới không được trùng với mã cũ!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }
            if (txtNewValue.Text.Trim() == "")
            {
                ExMessageBox.Show(-455, StartupBase.SysObj, "Chưa vào mã mới!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.Focus();
                return;
            }
            // Returns the disallowed characters found in the code; an empty string means it
            // passed.
            var chr = SysFunc.CheckInValidCode(StartupBase.SysObj, txtNewValue.Text.Trim());
            if (chr != "")
            {
                ExMessageBox.Show(-456, StartupBase.SysObj, "Mã không được chứa các ký tự [" + chr + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }

            //Rule: Check value is exist in list
            SqlCommand command = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @value");
            command.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            command.Parameters.Add("@value", SqlDbType.Char).Value = txtNewValue.Text;

            // The scalar is the number of existing entries with this code. Any count above zero
            // asks the user, with No as the default answer.
            int Count = (int)StartupBase.SysObj.ExcuteScalar(command);
            if (Count > 0)
            {
                if (ExMessageBox.Show(-460, StartupBase.SysObj, "Mã mới trùng với mã đã có trong danh mục, có tiếp tục đổi không?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    txtNewValue.SelectAll();
                    txtNewValue.Focus();
                    return;
                }
            }
            else
            {
                //Rule: Should be check deepth of code
                SqlCommand command1 = new SqlCommand("exec dbo.CheckLong @ma_dm, @newvalue, @oldvalue");
                // Runs only for a code that does not already exist. Any row returned blocks the
                // change as a nested code.
                command1.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                command1.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text.Trim();
                command1.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue.Trim();
                DataTable table1 = Sql.ExcuteReader(command1).Tables[0];
                if (table1.Rows.Count != 0)
                {
                    ExMessageBox.Show(-465, StartupBase.SysObj, "Mã không được lồng nhau!", "Doi ma danh muc", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtNewValue.SelectAll();
                    txtNewValue.Focus();
                    return;
                }
            }

            // Reached only when every check has passed or the user confirmed the duplicate.
            SqlCommand command2 = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
            command2.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            command2.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
            command2.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;

            Sql.ExcuteNonQuery(command2);

            IsCancel = false;
            // Reports success to the caller before the optional logging and reload below.
            DialogResult = true;
            if (oBrowse != null)
            {
                try
                {
                    // NewRow makes detached copies, so the before and after snapshots leave the
                    // grid's row unchanged. Only the code field of newr is then changed.
                    DataRow old = null, newr = null, rof = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
                    if (rof != null)
                    {
                        old = rof.Table.NewRow();
                        newr = rof.Table.NewRow();
                        old.ItemArray = rof.ItemArray;
                        newr.ItemArray = rof.ItemArray;
                        var log = new LogInfo(ListId);
                        // Logs only when LogInfo names a code field and the grid's table has that
                        // column.
                        if (!String.IsNullOrEmpty(log.CodeField) && newr.Table.Columns.Contains(log.CodeField))
                        {
                            newr[log.CodeField] = txtNewValue.Text;
                            Dmlog.WriteF6(log, old, newr);
                        }
                    }
                }
                catch (Exception) { }
                // Runs even if logging failed, because that exception is swallowed. The row passed
                // may be null if the new code is not found.
                oBrowse.frmBrw.ReloadData(GetRecordChangeListId());
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Title = SysFunc.Cat_Dau(title_);
            lblName.Text = lblName2.Text = lbl_Name.Trim();
            txtNewValue.Focus();

            // Looks up the name of the list's key column. MaxLength then takes that column's
            // length, so input cannot exceed the stored width.
            SqlCommand Command = new SqlCommand("select [value] as tablekey from dmdm where ma_dm=@ma_dm");
            Command.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            DataTable Table1 = Sql.ExcuteReader(Command).Tables[0];
            DataTable dtblDataInfo = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, ListId);
            txtNewValue.MaxLength = ListFunc.GetLengthColumn(dtblDataInfo, Table1.Rows[0]["tablekey"].ToString().Trim());
        }

        /// <summary>
        /// Returns the first row of the first result set from GetRecordChangeListId, or null when
        /// no table or row comes back.
        /// </summary>
        DataRow GetRecordChangeListId()
        {
            DataSet ds = new DataSet();
            DataRow dr = null;
            SqlCommand Command = new SqlCommand("exec GetRecordChangeListId @ma_dm, @newvalue");
            Command.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            Command.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;

            ds = Sql.ExcuteReader(Command);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                dr = ds.Tables[0].Select()[0];

            return dr;
        }
    }
}

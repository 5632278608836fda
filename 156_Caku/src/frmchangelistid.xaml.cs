/*
 * Renames the code of one record in the list identified by ListId. The OK handler checks the new
 * code locally, then asks the database through CheckExistListId whether it already exists. A code
 * that already exists needs the user's confirmation, and a new code must pass StartUp.CheckMakuMe.
 * Both paths then run ChangeListId and close the dialog as accepted. When a browse frame is
 * attached, the handler logs the browsed row before and after the change and reloads the browse on
 * the record that GetRecordChangeListId returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data.SqlClient;
using System.Data;
using JalroTra;
using LorlaNor.SM.FrameBrowse;
using LordeVik;
using LorlaNor;
using Smdmlog;

namespace Caku
{
    /// <summary>
    /// Interaction logic for frmChangeListId.xaml
    /// </summary>
    public partial class frmChangeListId : Form
    {
        public string ListId;
        public string OldValue;
        /// <summary>
        /// Default title, replaced by the first TitleAndName argument when one is given.
        /// </summary>
        public string title_ = "Đổi mã danh mục";
        public string lbl_Name = "";

        /// <summary>
        /// Set by the caller before OK is clicked; while it is null no row is read, nothing is
        /// logged and nothing is reloaded.
        /// </summary>
        public FrameBrowse oBrowse = null;
        public DataRow oldRow = null;


        /// <summary>
        /// TitleAndName is optional: the first element overrides the title, the second sets the
        /// label text, both trimmed; further elements are ignored.
        /// </summary>
        public frmChangeListId(string ListId, string OldValue, params string[] TitleAndName)
        {
            this.ListId = ListId;
            this.OldValue = OldValue;
            if (TitleAndName.Length > 0) title_ = TitleAndName[0].Trim();
            if (TitleAndName.Length > 1) lbl_Name = TitleAndName[1].Trim();
            InitializeComponent();
        }
        //--------------------------------------------------------------------------------------
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Local checks run in this order: same as the old code, empty, invalid characters.
            // Each failure shows a message, refocuses the box and returns without touching the
            // database. A blank entry against a blank OldValue therefore gets the first message,
            // not the empty one.
            if (OldValue.Trim() == txtNewValue.Text.Trim())
            {
                ExMessageBox.Show(-450, "Mã mới không được trùng với mã cũ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }

            if (txtNewValue.Text.Trim() == "")
            {
                ExMessageBox.Show(-455, "Chưa vào mã mới!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.Focus();
                return;
            }
            
            // A non-empty result is shown between the brackets of the message as the characters
            // that are not allowed.
            string temp = SysFunc.CheckInValidCode(StartupBase.SysObj, txtNewValue.Text.Trim());
            if (temp != "")
            {
                ExMessageBox.Show(-456, "Mã không được chứa các ký tự [" + temp + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }

            // Taken from the browse's active record before the rename, so the log keeps the values
            // as they were before the change.
            var oldRow = oBrowse == null ? null : ((DataRowView)oBrowse.ActiveRecord.DataItem).Row;

            SqlCommand check_sql = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @value");
            check_sql.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            check_sql.Parameters.Add("@value", SqlDbType.Char).Value = txtNewValue.Text;
            // Any result above zero takes the confirmation branch below.
            int result = (int)Sql.ExcuteScalar(check_sql);

            SqlCommand sql;
            // On No the dialog stays open. On Yes the rename goes ahead without the CheckMakuMe
            // test used on the other path.
            if (result > 0)
            {
                if (ExMessageBox.Show(-460, "Mã mới trùng với mã đã có trong danh mục, có tiếp tục đổi không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    txtNewValue.SelectAll();
                    txtNewValue.Focus();
                    return;
                }

                sql = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
                sql.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                sql.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
                sql.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
                Sql.ExcuteNonQuery(sql);

                // The dialog is marked accepted before logging, so a logging failure does not undo
                // the outcome.
                IsCancel = false;
                DialogResult = true;

                if (oBrowse != null)
                {
                    try
                    {
                        DataRow oldRow1 = null;
                        DataRow newRow = null;
                        if (oldRow != null)
                        {
                            // Two detached copies of the browsed row are made, and only newRow
                            // gets the new code. WriteF6 receives them as the before and after
                            // images. No log is written when LogInfo has no CodeField or the table
                            // lacks that column.
                            oldRow1 = oldRow.Table.NewRow();
                            newRow = oldRow.Table.NewRow();
                            oldRow1.ItemArray = oldRow.ItemArray;
                            newRow.ItemArray = oldRow.ItemArray;
                            LogInfo logInfo = new LogInfo(ListId);
                            if (!string.IsNullOrEmpty(logInfo.CodeField))
                                if (newRow.Table.Columns.Contains(logInfo.CodeField))
                                {
                                    newRow[logInfo.CodeField] = txtNewValue.Text;
                                    Dmlog.WriteF6(logInfo, oldRow1, newRow);
                                }
                        }
                    }
                    catch (Exception exg) { }
                    // Reloads the browse with the renamed record fetched by its new code; that
                    // record may be null.
                    oBrowse.frmBrw.ReloadData(GetRecordChangeListId());
                }

                return;
            }


            // An empty value is used when there is no row or the row has no ma_ku_me column.
            string maKuPenyusutan = (oldRow != null && oldRow.Table.Columns.Contains("ma_ku_me")) ? oldRow["ma_ku_me"].ToString().Trim() : "";
            // A veto returns silently, leaving the dialog open with no message from this method.
            bool allow = StartUp.CheckMakuMe(OldValue, txtNewValue.Text, maKuPenyusutan);
            if (!allow) return;

            // Same rename, log and reload as the confirmed branch, reached only when the new code
            // is not already in the list.
            sql = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
            sql.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            sql.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
            sql.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
            Sql.ExcuteNonQuery(sql);

            IsCancel = false;
            DialogResult = true;

            if (oBrowse != null)
            {
                try
                {
                    DataRow oldRow1 = null;
                    DataRow newRow = null;
                    if (oldRow != null)
                    {
                        oldRow1 = oldRow.Table.NewRow();
                        newRow = oldRow.Table.NewRow();
                        oldRow1.ItemArray = oldRow.ItemArray;
                        newRow.ItemArray = oldRow.ItemArray;
                        LogInfo logInfo = new LogInfo(ListId);
                        if (!string.IsNullOrEmpty(logInfo.CodeField))
                            if (newRow.Table.Columns.Contains(logInfo.CodeField))
                            {
                                newRow[logInfo.CodeField] = txtNewValue.Text;
                                Dmlog.WriteF6(logInfo, oldRow1, newRow);
                            }
                    }
                }
                catch (Exception exg) { }
                oBrowse.frmBrw.ReloadData(GetRecordChangeListId());
            }
        }
        //--------------------------------------------------------------------------------------

        private void ConfirmGridView_OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closes the dialog as rejected with no database call.
            DialogResult = false;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Title = SysFunc.Cat_Dau(title_);
            lblName.Text = lblName2.Text = lbl_Name.Trim();

            txtNewValue.Focus();

            // Reads the key column name of the list from dmdm. Rows[0] below assumes dmdm has a
            // row for ListId; without one the lookup throws.
            SqlCommand sql = new SqlCommand("select [value] as tablekey from dmdm where ma_dm=@ma_dm");
            sql.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            DataTable dt = Sql.ExcuteReader(sql).Tables[0];

            DataTable dtGetFieldList = LordeVik.ListFunc.GetSqlTableFieldList(StartupBase.SysObj, ListId);
            // The input length is capped at the length of that key column in the list's table.
            txtNewValue.MaxLength = LordeVik.ListFunc.GetLengthColumn(dtGetFieldList, dt.Rows[0]["tablekey"].ToString().Trim());
        }

        private DataRow GetRecordChangeListId()
        {
            DataSet ds = new DataSet();
            DataRow ret = null;

            // Fetches the renamed record by its new code.
            SqlCommand sql = new SqlCommand("exec GetRecordChangeListId @ma_dm, @newvalue");
            sql.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            sql.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
            ds = Sql.ExcuteReader(sql);

            // Returns the first row of the first table, or null when no table or no row comes
            // back.
            if (!(ds.Tables.Count <= 0 || ds.Tables[0].Rows.Count <= 0))
                ret = ds.Tables[0].Select()[0];

            return ret;
        }
    }
}

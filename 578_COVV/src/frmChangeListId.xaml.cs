/*
 * A WPF dialog that changes one code in a catalog list. The caller sets ListId, OldValue and
 * oBrowse. On load, the input box's length limit is taken from the list's key column. On OK, the
 * new code is validated, stored procedures check whether it already exists and then rename it, a
 * change-log entry is written, and the browse grid is reloaded with the renamed record. Cancel
 * closes the dialog with a false result and changes nothing.
 */
using COVV;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using DalnoLio;
using Smdmlog4;
using LorlaNor.SM.FrameBrowse;
using LorlaNor;
using ZalsaNex;
using ListFunc = LordeVik.ListFunc;

namespace COVV
{
    /// <summary>
    /// Interaction logic for frmChangeListId.xaml
    /// </summary>
    public partial class frmChangeListId : Form
    {
        /// <summary>
        /// title_ and lbl_Name hold defaults that the optional constructor arguments may replace;
        /// Form_Loaded copies them into the window title and both labels.
        /// </summary>
        public string ListId, OldValue, title_ = "Đổi mã danh mục", lbl_Name = "";
        /// <summary>
        /// The OK handler reads oBrowse first to get the selected row, so the caller assigns it
        /// before the dialog is confirmed; it is also used to reload the grid after a rename.
        /// </summary>
        public FrameBrowse oBrowse = null;
        public DataRow oldRow = null;
        /// <summary>
        /// The first TitleAndName element replaces the title and the second replaces the label
        /// text; both are trimmed and any further elements are ignored.
        /// </summary>
        public frmChangeListId(string ListId, string OldValue, params string[] TitleAndName)
        {
            this.ListId = ListId;
            this.OldValue = OldValue;
            if (TitleAndName.Length > 0) title_ = TitleAndName[0].Trim();
            if (TitleAndName.Length > 1) lbl_Name = TitleAndName[1].Trim();
            this.InitializeComponent();
        }

        /// <summary>
        /// Checks run in this order: same as the old code, empty, then forbidden characters. Any
        /// failure shows a message, refocuses the box and returns with the dialog still open. The
        /// comparison is on trimmed text, so "A01 " against "A01" counts as the same code.
        /// </summary>
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            if (OldValue.Trim() == txtNewValue.Text.Trim())
            {
                ExMessageBox.Show(-450, "Mã mới không được trùng với mã cũ!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                this.txtNewValue.SelectAll();
                this.txtNewValue.Focus();
                return;
            }
            if (txtNewValue.Text.Trim() == "")
            {
                ExMessageBox.Show(-455, "Chưa vào mã mới!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.Focus();
                return;
            }
            // As used here, a non-empty result lists the characters that are not allowed, and an
            // empty result means the code passed.
            string value = SysFunc.CheckInValidCode(DalnoLio.StartupBase.SysObj, txtNewValue.Text.Trim());
            if (value != "")
            {
                ExMessageBox.Show(-456, "Mã không được chứa các ký tự [" + value + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }
            // The selected row is captured before the rename so the log step below still has the
            // record's old values.
            DataRow row = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
            SqlCommand oSQl = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @value");
            oSQl.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            oSQl.Parameters.Add("@value", SqlDbType.Char).Value = txtNewValue.Text;
            // A result above zero means the new code already exists in the list.
            int num = (int)Sql.ExcuteScalar(oSQl);
            if (num > 0)
            {
                // No is the default answer and keeps the dialog open for another try. Yes renames
                // straight away, without the CheckMavvMe step used in the other branch.
                if (ExMessageBox.Show(-460, "Mã mới trùng với mã đã có trong danh mục, có tiếp tục đổi không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    this.txtNewValue.SelectAll();
                    this.txtNewValue.Focus();
                }
                else
                {
                    SqlCommand oSql1 = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
                    oSql1.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                    oSql1.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
                    oSql1.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;

                    Sql.ExcuteNonQuery(oSql1);
                    // Clearing IsCancel and setting DialogResult to true closes the dialog as a
                    // success before the grid is refreshed.
                    IsCancel = false;
                    DialogResult = true;
                    if (oBrowse != null)
                    {
                        // Any exception from building or writing the log entry is swallowed, so
                        // the grid reload after this block still runs.
                        try
                        {
                            // --- Hàm ghi LoGin ---
                            DataRow old1 = null, new1 = null;
                            if (row != null)
                            {
                                // Both rows start as copies of the selected row, and only old1
                                // gets the new code in the log's code field. WriteF6 is called
                                // only when LogInfo names a code field that exists in the table.
                                new1 = row.Table.NewRow();
                                old1 = row.Table.NewRow();
                                new1.ItemArray = row.ItemArray;
                                old1.ItemArray = row.ItemArray;
                                LogInfo log = LogInfo.GetItem(ListId);
                                if (!string.IsNullOrEmpty(log.CodeField))
                                {
                                    if (old1.Table.Columns.Contains(log.CodeField))
                                    {
                                        old1[log.CodeField] = this.txtNewValue.Text;
                                        Dmlog.WriteF6(log, new1, old1);
                                    }
                                }
                            }
                        }
                        catch (Exception) { }
                        // The grid is reloaded with the record fetched under its new code, or with
                        // null if none is found.
                        oBrowse.frmBrw.ReloadData(GetRecordChangeListId());
                    }
                    return;
                }
            }
            else
            {
                // The selected row's ma_vv_me, the old code and the new code go to CheckMavvMe; a
                // false result ends the handler without renaming.
                string current = row["ma_vv_me"].ToString().Trim();
                string old = OldValue;
                string new_ = txtNewValue.Text;
                if (!StartUp.CheckMavvMe(old, new_, current)) return;
                SqlCommand oSql1 = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
                oSql1.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                oSql1.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
                oSql1.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;


                Sql.ExcuteNonQuery(oSql1);
                IsCancel = false;
                DialogResult = true;
                if (oBrowse != null)
                {
                    try
                    {
                        // --- Hàm ghi LoGin ---
                        DataRow old1 = null, new1 = null;
                        if (row != null)
                        {
                            new1 = row.Table.NewRow();
                            old1 = row.Table.NewRow();
                            new1.ItemArray = row.ItemArray;
                            old1.ItemArray = row.ItemArray;
                            LogInfo log = LogInfo.GetItem(ListId);
                            if (!string.IsNullOrEmpty(log.CodeField))
                            {
                                if (old1.Table.Columns.Contains(log.CodeField))
                                {
                                    old1[log.CodeField] = this.txtNewValue.Text;
                                    Dmlog.WriteF6(log, new1, old1);
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                    oBrowse.frmBrw.ReloadData(GetRecordChangeListId());
                }
            }
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult to false closes the dialog with no database change.
            DialogResult = false;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            Title = SysFunc.Cat_Dau(title_);
            lblName.Text = lblName2.Text = lbl_Name.Trim();
            txtNewValue.Focus();
            // dmdm maps ListId to the name of the list's key column. The first row is read
            // directly, so an entry for ListId is expected.
            SqlCommand oSqlx = new SqlCommand("select [value] as tablekey from dmdm where ma_dm=@ma_dm");
            oSqlx.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;

            DataTable dt = Sql.ExcuteReader(oSqlx).Tables[0];
            DataTable aTable = ListFunc.GetSqlTableFieldList(DalnoLio.StartupBase.SysObj, ListId);
            // MaxLength becomes that key column's length, so typed codes cannot exceed what the
            // table stores.
            this.txtNewValue.MaxLength = ListFunc.GetLengthColumn(aTable, dt.Rows[0]["tablekey"].ToString().Trim());
        }
        /// <summary>
        /// Returns the first row of the first result set for the new code, or null when the
        /// procedure returns no rows.
        /// </summary>
        private DataRow GetRecordChangeListId()
        {
            DataRow row = null;
            SqlCommand oSqlx = new SqlCommand("exec GetRecordChangeListId @ma_dm, @newvalue");
            oSqlx.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            oSqlx.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
            DataSet ds = Sql.ExcuteReader(oSqlx);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                row = ds.Tables[0].Select()[0];
            return row;
        }
    }
}

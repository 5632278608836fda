/*
 * Renames a code in the catalogue identified by ListId. It checks the new code typed in
 * txtNewValue, calls stored procedures to test for clashes and apply the change, then logs the
 * before and after values of the browsed row and asks the parent browse to reload the renamed
 * record. Form_Loaded limits the input length to the catalogue's key column. ConfirmGridView_OnOk
 * checks, in order, for a value equal to the old one, an empty value, invalid characters and an
 * existing code. It stops at the first failure and puts focus back in the text box.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SysLib;
using Sql = JalroTra.Sql;
using Smdmlog;
using LordeVik;

namespace LorlaNor
{
    public partial class frmChangeListId : JalroTra.Form
    {  
        public string ListId; 
        /// <summary>
        /// Code being replaced: the trimmed value is compared with the input, but the value as
        /// given goes to ChangeListId.
        /// </summary>
        public string OldValue;
        /// <summary>
        /// Default window title, replaced by the first TitleAndName element and passed through
        /// SysFunc.Cat_Dau on load.
        /// </summary>
        public string title_ = Convert.ToString("Đổi mã danh mục");
        public string lbl_Name = Convert.ToString("");
        /// <summary>
        /// Optional browse: when set, a successful change logs its active record and reloads the
        /// renamed row; when null, only the database is updated.
        /// </summary>
        public LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse = null;
        public DataRow oldRow = null;
        /// <summary>
        /// TitleAndName is optional: element 0 sets the title and element 1 the label text; further
        /// elements are ignored, and both used elements are trimmed.
        /// </summary>
        public frmChangeListId(SysObject SysObj, string ListId, string OldValue, params string[] TitleAndName)
        {
            this.ListId = ListId;
            this.OldValue = OldValue;
            if (TitleAndName.Length > 0) title_ = TitleAndName[0].Trim();
            if (TitleAndName.Length > 1) lbl_Name = TitleAndName[1].Trim();

            InitializeComponent();
        }
        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Both sides are trimmed, so "A01 " against an old "A01" counts as unchanged and is
            // rejected.
            if (OldValue.Trim() == txtNewValue.Text.Trim())
            {
                ExMessageBox.Show(-450, "Mã mới không được trùng với mã cũ!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNewValue.SelectAll();
                txtNewValue.Focus();
                return;
            }
            else if(txtNewValue.Text.Trim() == "")
            {
                // This check runs after the equality check, so if OldValue is blank, blank input
                // gets the first message instead of this one.
                ExMessageBox.Show(-455, "Chưa vào mã mới!", MessageBoxButton.OK, MessageBoxImage.Information);
                txtNewValue.Focus();
                return;
            }
            else 
            {
                // CheckInValidCode returns the offending characters as one string, and those are
                // shown in the message; an empty result means the code passes.
                String listChr = SysFunc.CheckInValidCode(StartupBase.SysObj, txtNewValue.Text.Trim());
                if (listChr != "")
                {
                    ExMessageBox.Show(-456, "Mã không được chứa các ký tự [" + listChr + "]!", MessageBoxButton.OK, MessageBoxImage.Information);
                    txtNewValue.SelectAll();
                    txtNewValue.Focus();
                    return;
                }

                // CheckExistListId must return an int as its scalar; a count above zero means the
                // new code is already in the catalogue.
                var cmd1 = new SqlCommand("exec dbo.CheckExistListId @ma_dm, @value");
                cmd1.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                cmd1.Parameters.Add("@value", SqlDbType.Char).Value = txtNewValue.Text;
                int result = (int)Sql.ExcuteScalar(cmd1);
                if (result > 0)
                {
                    MessageBoxResult flag1;
                    // No is the default button; only an explicit Yes goes on, and that path skips
                    // the CheckLong test run in the other branch.
                    flag1 = ExMessageBox.Show(-460, "Mã mới trùng với mã đã có trong danh mục, có tiếp tục đổi không?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
                    if (flag1 == MessageBoxResult.No)
                    {
                        txtNewValue.SelectAll();
                        txtNewValue.Focus();
                        return;
                    }
                    SqlCommand cmd = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
                    cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                    cmd.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
                    cmd.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
                    Sql.ExcuteNonQuery(cmd);

                    // Marks the dialog as completed before the browse refresh, so the result stays
                    // true even if logging or reloading fails later.
                    this.IsCancel = false;
                    this.DialogResult = true;
                    if (oBrowse != null)
                    {
                        try
                        {
                            DataRow r1 = null;
                            DataRow r2 = null;
                            // r1 keeps the active row's current values and r2 is the same row with
                            // the code column replaced, giving WriteF6 a before/after pair; both
                            // rows come from NewRow and are never added, so the grid's table is
                            // unchanged.
                            DataRow r = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
                            if (r != null)
                            {

                                r1 = r.Table.NewRow();
                                r2 = r.Table.NewRow();
                                r1.ItemArray = r.ItemArray;
                                r2.ItemArray = r.ItemArray;

                                LogInfo logInfo = new LogInfo(ListId);
                                // Logging only happens when LogInfo names a code field for this
                                // catalogue and the browse table has that column.
                                if (!string.IsNullOrEmpty(logInfo.CodeField))
                                {
                                    if (r2.Table.Columns.Contains(logInfo.CodeField))
                                    {
                                        r2[logInfo.CodeField] = txtNewValue.Text;
                                        Dmlog.WriteF6(logInfo, r1, r2);
                                    }
                                }
                            }
                        } catch (Exception e1) { }
                        
                        // Reloads using the record found under the new code, which can be null if
                        // the procedure returns no rows.
                        oBrowse.frmBrw.ReloadData(GetRecordChangeListId());
                    }
                }
                else
                {
                    // CheckLong gets trimmed values; any returned row means the codes would be
                    // nested, and the change is refused.
                    SqlCommand cmd2 = new SqlCommand("exec dbo.CheckLong @ma_dm, @newvalue, @oldvalue");
                    cmd2.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                    cmd2.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text.Trim(); ;
                    cmd2.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue.Trim();
                    DataTable tbLong = Sql.ExcuteReader(cmd2).Tables[0];
                    if (tbLong.Rows.Count != 0)
                    {
                        ExMessageBox.Show(-465, "Mã không được lồng nhau!", MessageBoxButton.OK, MessageBoxImage.Information);
                        txtNewValue.SelectAll();
                        txtNewValue.Focus();
                        return;
                    }
                    SqlCommand cmd = new SqlCommand("exec dbo.ChangeListId @ma_dm, @oldvalue, @newvalue");
                    cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
                    cmd.Parameters.Add("@oldvalue", SqlDbType.Char).Value = OldValue;
                    cmd.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
                    Sql.ExcuteNonQuery(cmd);

                    this.IsCancel = false;
                    this.DialogResult = true;
                    if (oBrowse != null)
                    {
                        try
                        {
                            DataRow r1 = null;
                            DataRow r2 = null;
                            DataRow r = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
                            if (r != null)
                            {

                                r1 = r.Table.NewRow();
                                r2 = r.Table.NewRow();
                                r1.ItemArray = r.ItemArray;
                                r2.ItemArray = r.ItemArray;

                                LogInfo logInfo = new LogInfo(ListId);
                                if (!string.IsNullOrEmpty(logInfo.CodeField))
                                {
                                    if (r2.Table.Columns.Contains(logInfo.CodeField))
                                    {
                                        r2[logInfo.CodeField] = txtNewValue.Text;
                                        Dmlog.WriteF6(logInfo, r1, r2);
                                    }
                                }
                            }
                        }
                        catch (Exception e2) { }
                        oBrowse.frmBrw.ReloadData(GetRecordChangeListId());
                    }
                }
            }
        }
        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {  
            // Sets the title and shows the same label text in both labels before sizing the input.
            this.Title = SysFunc.Cat_Dau(title_);
            lblName.Text = lblName2.Text = lbl_Name.Trim();
            txtNewValue.Focus();
            // dmdm gives the name of the catalogue's key column; Rows[0] requires at least one row
            // for ListId.
            SqlCommand obj = new SqlCommand("select [value] as tablekey from dmdm where ma_dm=@ma_dm");
            obj.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            System.Data.DataTable tmp = Sql.ExcuteReader(obj).Tables[0];
            System.Data.DataTable listColumn = ListFunc.GetSqlTableFieldList(StartupBase.SysObj, ListId);
            // MaxLength comes from that key column's length in the table field list, so users
            // cannot type a code longer than the column.
            txtNewValue.MaxLength = ListFunc.GetLengthColumn(listColumn, tmp.Rows[0]["tablekey"].ToString().Trim());
        }
        /// <summary>
        /// Runs GetRecordChangeListId for the new code and returns the first row of the first
        /// result table, or null if there is no table or no row.
        /// </summary>
        private DataRow GetRecordChangeListId()
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            DataRow result = null;
            var cmd = new SqlCommand("exec GetRecordChangeListId @ma_dm, @newvalue");
            cmd.Parameters.Add("@ma_dm", SqlDbType.Char).Value = ListId;
            cmd.Parameters.Add("@newvalue", SqlDbType.Char).Value = txtNewValue.Text;
            ds = Sql.ExcuteReader(cmd);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) 
                result = ds.Tables[0].Select()[0];
            return result;
        }
    }
}

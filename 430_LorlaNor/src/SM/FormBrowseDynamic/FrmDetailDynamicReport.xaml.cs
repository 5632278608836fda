/*
 * Edits one dynamicreportDetail row, which lists the columns of a table shown through vbrowse and
 * ebrowse for the current FormBrowseDynamic.procedure. The constructor copies the table name and
 * both strings from the given row. In Edit mode, Form_Loaded reads the table's columns from
 * information_schema and ticks those named in either string. Leaving the table-name box reloads
 * the column list for a new name. OK rebuilds both strings from the ticked rows and then updates
 * or inserts the row, keyed by procedure and table name.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using JalroTra;
using SmDefine;

namespace LorlaNor.SM.FormBrowseDynamic
{
    public partial class FrmDetailDynamicReport : Form
    {
        public DataRowView _dvInfo;
        /// <summary>
        /// The caller must set this before the form loads, because Form_Loaded and OnOk both branch
        /// on it; values other than Edit and StoreNew save nothing.
        /// </summary>
        public ActionTask _action;

        /// <summary>
        /// Backs the grid with the columns column_name, IsChecked, vformat and eformat; it stays
        /// null until a column lookup succeeds.
        /// </summary>
        private DataTable _tbdynamicreportDetail;
        public string table_name = "";
        public string key_join = "";
        public string vbrowse = "";
        public string ebrowse = "";

        /// <summary>
        /// dvInfo may be null, leaving every string empty, but Edit mode later reads key_join from
        /// it, so Edit needs a row.
        /// </summary>
        public FrmDetailDynamicReport(DataRowView dvInfo)
        {
            InitializeComponent();
            _dvInfo = dvInfo;

            if(_dvInfo != null)
            {
                table_name = _dvInfo["ten_bang"].ToString();
                vbrowse = _dvInfo["vbrowse"].ToString().Trim();
                ebrowse = _dvInfo["ebrowse"].ToString().Trim();
            }
        }

        private void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (_action == ActionTask.Edit)
            {
                //Tra cứu tên các cột cần cho việc tạo báo cáo động
                SqlCommand select = new SqlCommand("select column_name, 0 as IsChecked, cast('' as nvarchar(max)) as vformat, cast('' as nvarchar(max)) as eformat from information_schema.columns where table_name like @table_name");
                // The name is matched with LIKE, so the same table name in several schemas yields
                // repeated column names.
                select.Parameters.Add("@table_name", SqlDbType.VarChar).Value = table_name;

                _tbdynamicreportDetail = Sql.ExcuteReader(select).Tables[0];

                string[] v;
                string[] ev;

                //Đánh dấu Check_box vào các cột được phép hiện trong báo cáo
                if (!string.IsNullOrEmpty(vbrowse))
                {
                    // Entries are separated by ';' and each is "column" or "column:format"; for
                    // example "a:x:y;b" gives column a the format "x:y" and column b an empty one.
                    v = vbrowse.Split(';');

                    foreach (var c in v)
                    {
                        string[] temp = c.Split(':');

                        // An entry is applied only when exactly one row matches, so repeated or
                        // unknown column names are skipped.
                        DataRow[] temp2 = _tbdynamicreportDetail.Select("column_name LIKE '" + temp[0].Trim() + "'");
                        if(temp2.Length == 1)
                        {
                            // Rejoining from index 1 keeps any colons inside the format; an entry
                            // without ':' stores an empty format.
                            temp2[0]["vformat"] = string.Join(":", temp, 1, temp.Length - 1);
                            temp2[0]["IsChecked"] = 1;
                        }
                    }

                }

                if (!string.IsNullOrEmpty(ebrowse))
                {
                    ev = ebrowse.Split(';');

                    foreach (var c in ev)
                    {
                        string[] temp = c.Split(':');

                        DataRow[] temp2 = _tbdynamicreportDetail.Select("column_name LIKE '" + temp[0].Trim() + "'");
                        if (temp2.Length == 1)
                        {
                            temp2[0]["eformat"] = string.Join(":", temp, 1, temp.Length - 1);
                            // A column named in either string ends up ticked, so OK will write it
                            // to both strings.
                            temp2[0]["IsChecked"] = 1;
                        }
                    }

                }

                GridColumns.DataSource = _tbdynamicreportDetail.DefaultView;

                txtten_bang.Text = table_name;
                txtkey.Text = _dvInfo["key_join"].ToString();

                // The name is locked because the UPDATE's WHERE clause uses this box's text to
                // find the row being edited.
                txtten_bang.IsEnabled = false;


            }
            else
                txtten_bang.Focus();
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            vbrowse = "";
            ebrowse = "";
            // _tbdynamicreportDetail is filled only by Form_Loaded in Update mode or by a
            // table-name lookup that found columns; before either, both lists stay empty.
            for (int i = 0; _tbdynamicreportDetail != null && i < _tbdynamicreportDetail.Rows.Count; i++)
            {

                // IsChecked is compared as text, so only a value that prints as "1" counts as
                // ticked.
                if (_tbdynamicreportDetail.Rows[i]["IsChecked"].ToString().Trim().Equals("1"))
                {
                    vbrowse += _tbdynamicreportDetail.Rows[i]["column_name"].ToString().Trim();

                    if (!string.IsNullOrEmpty(_tbdynamicreportDetail.Rows[i]["vformat"].ToString().Trim()))
                        vbrowse += (_tbdynamicreportDetail.Rows[i]["vformat"].ToString().Trim().StartsWith(":") ? "" : ":") + _tbdynamicreportDetail.Rows[i]["vformat"].ToString().Trim();

                    // Every ticked column is written to both strings, even when its format is
                    // empty; the trailing ';' is trimmed after the loop.
                    vbrowse += ";";

                    ebrowse += _tbdynamicreportDetail.Rows[i]["column_name"].ToString().Trim();

                    if (!string.IsNullOrEmpty(_tbdynamicreportDetail.Rows[i]["eformat"].ToString().Trim()))
                        ebrowse += (_tbdynamicreportDetail.Rows[i]["eformat"].ToString().Trim().StartsWith(":") ? "" : ":") + _tbdynamicreportDetail.Rows[i]["eformat"].ToString().Trim();

                    ebrowse += ";";
                }
            }

            if (vbrowse.Length > 0)
                vbrowse = vbrowse.Substring(0, vbrowse.Length - 1);
            if (ebrowse.Length > 0)
                ebrowse = ebrowse.Substring(0, ebrowse.Length - 1);

            table_name = txtten_bang.Text.Trim();
            key_join = txtkey.Text.Trim();

            // Any other action value skips the database write and just closes the form.
            switch (_action)
            {

                case ActionTask.Edit:

                    // Only vbrowse, ebrowse and key_join change; if no row matches the procedure
                    // and table name, nothing is written.
                    SqlCommand update = new SqlCommand("UPDATE dynamicreportDetail SET vbrowse = @vbrowse,ebrowse = @ebrowse,key_join = @key_join " +
                                                    " WHERE [procedure] = @procedureUpdate AND ten_bang = @ten_bang");
                    update.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
                    update.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = table_name;
                    update.Parameters.Add("@vbrowse", SqlDbType.NVarChar).Value = vbrowse;
                    update.Parameters.Add("@ebrowse", SqlDbType.NVarChar).Value = ebrowse;
                    update.Parameters.Add("@key_join", SqlDbType.NVarChar).Value = key_join;
                    Sql.ExcuteNonQuery(update); 

                    break;

                case ActionTask.StoreNew:

                    SqlCommand insert = new SqlCommand("INSERT INTO dynamicreportDetail([procedure],ten_bang,vbrowse,ebrowse,key_join) VALUES(@procedureUpdate,@ten_bang,@vbrowse,@ebrowse,@key_join)");
                    insert.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = FormBrowseDynamic.procedure;
                    insert.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = table_name;
                    insert.Parameters.Add("@vbrowse", SqlDbType.NVarChar).Value = vbrowse;
                    insert.Parameters.Add("@ebrowse", SqlDbType.NVarChar).Value = ebrowse;
                    insert.Parameters.Add("@key_join", SqlDbType.NVarChar).Value = key_join;
                    Sql.ExcuteNonQuery(insert); 

                    break;

            }

            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Runs only when the trimmed name is new and non-empty; a successful lookup replaces the
        /// grid and discards any ticks and formats already set.
        /// </summary>
        private void txtten_bang_LostFocus(object sender, RoutedEventArgs e)
        {
            //Nếu giống tên bảng trước hoặc bỏ trống thì bỏ qua
            if(string.IsNullOrEmpty(txtten_bang.Text.Trim()) || table_name.Equals(txtten_bang.Text.Trim()))
                return;

            //Ghi nhớ tên bảng hiện tại
            table_name = txtten_bang.Text.Trim();

            //Nếu có chưa table này trong cơ sở dữ liệu thì mới tiếp tục không thì thôi
            SqlCommand select = new SqlCommand("select column_name, 0 as IsChecked, cast('' as nvarchar(max)) as vformat, cast('' as nvarchar(max)) as eformat from information_schema.columns where table_name like @table_name");
            select.Parameters.Add("@table_name", SqlDbType.VarChar).Value = table_name;

            DataTable tb = Sql.ExcuteReader(select).Tables[0];
            // An unknown table leaves the grid and key unchanged.
            if (tb.Rows.Count == 0)
                return;
            // table_name is already updated above, so a failed lookup still blocks re-running it
            // for that same name.
            _tbdynamicreportDetail = tb;

            //Nếu dưới sm_dmdm có key_join thì tự điền key vào key_join
            var key = StartupBase.SysObj.DmdmInfo.Select("ma_dm like '" + table_name.Replace("'", "''") + "'");
            if (key.Length > 0)
                txtkey.Text = key[0]["key"].ToString();

            GridColumns.DataSource = _tbdynamicreportDetail.DefaultView;
        }


    }
}

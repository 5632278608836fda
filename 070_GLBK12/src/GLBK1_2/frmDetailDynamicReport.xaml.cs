/*
 * Edits or adds a dynamicreportDetail row, keyed by StartUp.DynamicProcedure and a table name. The
 * table's columns are read from information_schema into a grid with IsChecked and vformat columns,
 * and in edit mode the existing browse string marks and fills them. On OK the checked rows are
 * joined back into a browse string and written with an UPDATE or an INSERT, depending on _action.
 * The caller must set _action before the form loads.
 */
using System;
using System.Linq;
using System.Data;
using LorlaNor;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowseDynamic;
using JalroTra;
using SmDefine;
namespace GLBK1_2
{
    /// <summary>
    /// Interaction logic for FrmDetailDynamicReport.xaml
    /// </summary>
    public partial class FrmDetailDynamicReport : Form
    {
        /// <summary>
        /// Chooses between edit and add in Form_Loaded and on OK. Any other value means OK only
        /// closes the form.
        /// </summary>
        public ActionTask _action;
        /// <summary>
        /// Columns of the chosen table, with editable check and format columns. It stays null until
        /// a table is loaded.
        /// </summary>
        DataTable _tbdynamicreportDetail;
        public string table_name = "";
        public string key_join = "";
        public string browse = "";
        public DataRowView _dvInfo = null;
        /// <summary>
        /// dvInfo is the existing row. Null is allowed for adding and leaves table_name and browse
        /// empty, but edit mode reads key_join from it in Form_Loaded, so it must not be null then.
        /// </summary>
        public FrmDetailDynamicReport(DataRowView dvInfo)
        {
            InitializeComponent();
            _dvInfo = dvInfo;
            if (_dvInfo != null)
            {
                table_name = _dvInfo["ten_bang"].ToString();
                browse = _dvInfo["browse"].ToString().Trim();
            }
            SysFunc.LoadIcon(this);
        }

        void Form_Loaded(object sender, RoutedEventArgs e)
        {
            if (_action == ActionTask.Edit)
            {
                // LIKE treats the name as a pattern, so wildcard characters in it can match
                // columns of more than one table.
                SqlCommand command = new SqlCommand("select column_name, 0 as IsChecked, cast('' as nvarchar(max)) as vformat, cast('' as nvarchar(max)) as eformat from information_schema.columns where table_name like @table_name");
                command.Parameters.Add("@table_name", SqlDbType.VarChar).Value = table_name;
                _tbdynamicreportDetail = StartUp.SysObj.ExcuteReader(command).Tables[0];

                if (!string.IsNullOrEmpty(browse))
                {
                    // Each entry is a column name followed by its settings after the first ':'.
                    // For example, "tien:120:S" checks tien with vformat "120:S", while "tien"
                    // alone gives "". A name that matches no row, or more than one row, is
                    // skipped.
                    foreach (string s in browse.Split(new char[] { ';' }))
                    {
                        string[] a = s.Split(new char[] { ':' });
                        DataRow[] r = _tbdynamicreportDetail.Select("column_name LIKE '" + a[0].Trim() + "'");
                        if (r.Length == 1)
                        {
                            r[0]["vformat"] = string.Join(":", a, 1, a.Length - 1);
                            r[0]["IsChecked"] = 1;
                        }
                    }
                }

                GridColumns.DataSource = _tbdynamicreportDetail.DefaultView;
                txtten_bang.Text = table_name;
                txtkey.Text = _dvInfo["key_join"].ToString();
                // The table name identifies the row being edited, so its box is locked.
                txtten_bang.IsEnabled = false;
            }
            else
            {
                txtten_bang.Focus();
            }
        }

        private void ConfirmGridView_OnOk(object sender, RoutedEventArgs e)
        {
            // Rebuilt from the checked rows. For example, "tien" and "120:S" become "tien:120:S",
            // entries are joined with ';', and the trailing ';' is removed. With nothing checked,
            // or no table loaded yet, the result is "".
            browse = "";
            // The null check in the loop condition lets OK work before any table has been loaded.
            for (int i = 0; _tbdynamicreportDetail != null && i < _tbdynamicreportDetail.Rows.Count; i++)
            {
                if (_tbdynamicreportDetail.Rows[i]["IsChecked"].ToString().Trim().Equals("1"))
                {
                    browse += _tbdynamicreportDetail.Rows[i]["column_name"].ToString().Trim();
                    if (!string.IsNullOrEmpty(_tbdynamicreportDetail.Rows[i]["vformat"].ToString().Trim()))
                        browse += (_tbdynamicreportDetail.Rows[i]["vformat"].ToString().Trim().StartsWith(":") ? "" : ":")
                            + _tbdynamicreportDetail.Rows[i]["vformat"].ToString().Trim();
                    browse += ";";
                }
            }
            if (browse.Length > 0) browse = browse.Substring(0, browse.Length - 1);
            table_name = txtten_bang.Text.Trim();
            key_join = txtkey.Text.Trim();
            switch (_action)
            {
                case ActionTask.Edit:
                    {
                        // Edit updates by procedure and table name. The name box is disabled in
                        // this mode, so the name still matches the loaded row.
                        SqlCommand comm = new SqlCommand("UPDATE dynamicreportDetail SET [browse] = @browse,key_join = @key_join  WHERE [procedure] = @procedureUpdate AND ten_bang = @ten_bang");
                        comm.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                        comm.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = table_name;
                        comm.Parameters.Add("@browse", SqlDbType.NVarChar).Value = browse;
                        comm.Parameters.Add("@key_join", SqlDbType.NVarChar).Value = key_join;
                        StartUp.SysObj.ExcuteNonQuery(comm);
                        break;
                    }
                case ActionTask.Add:
                    {
                        SqlCommand comm = new SqlCommand("INSERT INTO dynamicreportDetail([procedure],ten_bang,[browse],key_join) VALUES(@procedureUpdate,@ten_bang,@browse,@key_join)");
                        comm.Parameters.Add("@procedureUpdate", SqlDbType.NVarChar).Value = StartUp.DynamicProcedure;
                        comm.Parameters.Add("@ten_bang", SqlDbType.NVarChar).Value = table_name;
                        comm.Parameters.Add("@browse", SqlDbType.NVarChar).Value = browse;
                        comm.Parameters.Add("@key_join", SqlDbType.NVarChar).Value = key_join;
                        StartUp.SysObj.ExcuteNonQuery(comm);
                        break;
                    }
            }
            Close();
        }

        private void ConfirmGridView_OnCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void txtten_bang_LostFocus(object sender, RoutedEventArgs e)
        {
            // Reloads only when the name is not empty and either differs from the loaded table or
            // nothing has been loaded yet.
            if (string.IsNullOrEmpty(txtten_bang.Text.Trim()) || (table_name.Equals(txtten_bang.Text.Trim()) && _tbdynamicreportDetail != null)) return;
            table_name = txtten_bang.Text.Trim();
            SqlCommand command = new SqlCommand("select column_name, 0 as IsChecked, cast('' as nvarchar(max)) as vformat, cast('' as nvarchar(max)) as eformat from information_schema.columns where table_name like @table_name");
            command.Parameters.Add("@table_name", SqlDbType.VarChar).Value = table_name;
            DataTable tb = StartUp.SysObj.ExcuteReader(command).Tables[0];
            // A name with no columns leaves the grid and the key box as they were.
            if (tb.Rows.Count == 0) return;
            _tbdynamicreportDetail = tb;
            // The key box is filled from the matching DmdmInfo entry, if there is one. Otherwise
            // it keeps its text.
            DataRow[] arrkey = StartUp.SysObj.DmdmInfo.Select("ma_dm like '" + table_name + "'");
            if (arrkey.Length > 0) txtkey.Text = arrkey[0]["key"].ToString();
            GridColumns.DataSource = _tbdynamicreportDetail.DefaultView;
        }
    }
}

using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using SysLib;
using JalroTra;
using Sql = JalroTra.Sql;


namespace SmReport
{
    /// <summary>
    /// Interaction logic for ChoseColumnWin3.xaml
    /// </summary>
    public partial class ChoseColumnWin3
    {
        public DataTable dt;
        public string filterID;
        public bool isOK = false;
        public string tableList;
        public SysObject SysObj;
        public ChoseColumnWin3(SysObject _sysObj, string _filterID, string _tableList)
        {
            InitializeComponent();
            filterID = _filterID;
            tableList = _tableList;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (dt != null)
                xamDataGrid1.DataSource = dt.DefaultView;
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            if (dt != null)
                xamDataGrid1.DataSource = null;
            BindingOperations.ClearAllBindings(this);

        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {

            if (dt == null) { Close(); return; }
            isOK = true;

            // The copy is what gets typed and saved, so dt keeps its shown values; the delete
            // below still runs even if no view matches a row.
            DataTable _dt = dt.Copy();
            string[] maViews = tableList.Split(';');
            // Each view in the ';'-separated list is queried in turn; a later view that also has
            // the column overwrites the type set by an earlier one, and a row matched by no view
            // keeps its data_type.
            for (int i = 0; i < maViews.Length; i++)
            {
                string view = maViews[i];
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "select * from  FCreateColumnAdvFilter3 (@filterID, @view)";
                cmd.Parameters.AddWithValue("@filterID", (object)filterID ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@view", (object)view ?? DBNull.Value);
                DataTable tableColumn = Sql.ExcuteReader(cmd).Tables[0];

                for (int j = 0; j < _dt.Rows.Count; j++)
                {
                    // A row with a lookup list is always typed "danhmuc", whatever the database
                    // reports for the column.
                    if (!string.IsNullOrEmpty(_dt.Rows[j]["ma_dm"].ToString().Trim()))
                        _dt.Rows[j]["data_type"] = "danhmuc";
                    else
                    {
                        String column_id = _dt.Rows[j]["column_id"].ToString().Trim();
                        // Single quotes are doubled so a column id or view name containing one
                        // does not break the DataTable.Select filter expression.
                        DataRow[] _rows = tableColumn.Select("column_id ='" + column_id.Replace("'", "''") + "' and table_name='" + view.Replace("'", "''") + "'");

                        if (_rows.Length > 0)
                        {
                            DataRow _r = _rows[0];
                            _dt.Rows[j]["data_type"] = _r["data_type"];
                        }
                    }
                }
            }

            //xoa column cu
            string sqlDelete = "Delete from advFilter3 where filter_id = @filterID";
            SqlCommand cmdDelete = new SqlCommand();
            cmdDelete.CommandText = sqlDelete;
            cmdDelete.Parameters.AddWithValue("@filterID", (object)filterID ?? DBNull.Value);
            Sql.ExcuteNonQuery(cmdDelete);

            // Maps every column to the same-named destination column, e.g.
            // "column_id=column_id;showable=showable", so advFilter3 needs a column with each name
            // in the table.
            string mapCol = "";
            for (int i = 0; i < _dt.Columns.Count; i++)
                mapCol += _dt.Columns[i].ColumnName + "=" + _dt.Columns[i].ColumnName + ";";
            mapCol = mapCol.TrimEnd(';');

            Sql.ExcuteBulkCopy("advFilter3", _dt, mapCol);

            Close();

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.Return))
                btnOK_Click(sender, e);
            if (e.Key.Equals(Key.Escape))
                btnCancel_Click(sender, e);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            isOK = false;
            Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (dt == null) return;
            //chon tat ca
            if (e.Key == Key.A && Keyboard.Modifiers == ModifierKeys.Control)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                    dt.Rows[i]["available"] = true.ToString();
                xamDataGrid1.UpdateLayout();
                // Reassigning the active record after UpdateLayout keeps the same row active once
                // the grid redraws.
                if (xamDataGrid1.ActiveRecord != null)
                    xamDataGrid1.ActiveRecord = xamDataGrid1.Records[xamDataGrid1.ActiveRecord.Index];
            }
            if (e.Key == Key.U && Keyboard.Modifiers == ModifierKeys.Control)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                    dt.Rows[i]["available"] = false.ToString();

                xamDataGrid1.UpdateLayout();
                if (xamDataGrid1.ActiveRecord != null)
                    xamDataGrid1.ActiveRecord = xamDataGrid1.Records[xamDataGrid1.ActiveRecord.Index];
            }
        }

        private void checkboxShowable_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (sender as CheckBox);
            Infragistics.Windows.DataPresenter.CellValuePresenter presenter = VisualTreeHelper.GetParent(cb) as Infragistics.Windows.DataPresenter.CellValuePresenter;
            (presenter.Record.DataItem as DataRowView)["available"] = cb.IsChecked;
        }

        private void checkboxDefaultShow_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (sender as CheckBox);
            Infragistics.Windows.DataPresenter.CellValuePresenter cellAvailabe = VisualTreeHelper.GetParent(cb) as Infragistics.Windows.DataPresenter.CellValuePresenter;
            Infragistics.Windows.DataPresenter.CellValuePresenter cellShowable = Infragistics.Windows.DataPresenter.CellValuePresenter.FromCell(cellAvailabe.Record.Cells["showable"]);
            CheckBox cb_showable = VisualTreeHelper.GetChild(cellShowable, 0) as CheckBox;

            (cellAvailabe.Record.DataItem as DataRowView)["available"] = cb.IsChecked;
            cb_showable.IsChecked = cb.IsChecked;

        }

        private void txtMaDanhMuc_Loaded(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBox acb = sender as AutoCompleteTextBox;
            acb.ReLoadControl();
        }


    }
}

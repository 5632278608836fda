using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using DalnoLio;
using Sql = DalnoLio.Sql;
using SysLib;
using GroupBox = System.Windows.Controls.GroupBox;
using MessageBox = System.Windows.MessageBox;

namespace SmReport4
{
    /// <summary>
    /// The filter columns of an advanced filter (advFilter3 rows of filterID that are showable):
    /// the user ticks the ones to filter on; Nhận saves them and returns the new filter rows in tb
    /// with IsChange, Phục hồi restores the defaults, F3 opens the full column list
    /// (ChoseColumnWin3). The v4 twin of SmReport.ChoseColumnUser3 (662_SmReport).
    /// </summary>
    public partial class ChoseColumnUser3 : Form
    {
        #region Field

        private string SQL_getAvailable = "";
        public string tableList = "";
        public string filterID = "";
        public bool IsChange = false;
        private CodeValueBindingObject Voucher_Lan0;

        #region Field Tra ve

        /// <summary>
        /// tb holds the current filter rows with their operator and values; after Nhận or Phục hồi
        /// it is replaced by a fresh copy, and callers read it together with IsChange.
        /// </summary>
        public DataTable tb, xam2table, grdSelectTable;

        #endregion

        #region GUI

        public ChoseColumnWin3 choseColWin;
        public XamDataGrid grdSelectField;

        #endregion
        #endregion

        #region Constructor

        public ChoseColumnUser3()
        {
            InitializeComponent();
        }

        public ChoseColumnUser3(SysObject _SysObj, string _filterID, string _tableList)
        {
            InitializeComponent();
            filterID = _filterID;
            tableList = _tableList;
        }

        #endregion

        #region Property

        /// <summary>
        /// The getter always returns the shared StartupBase.SysObj and the setter discards its
        /// value, so the object passed to the constructor is never stored.
        /// </summary>
        public SysObject SysObj
        {
            get
            {
                return StartupBase.SysObj;
            }
            set { }
        }
        #endregion

        #region PropertyDependency

        public static readonly DependencyProperty SysOProperty = DependencyProperty.Register("SysObj", typeof(SysObject), typeof(ChoseColumnUser3), new UIPropertyMetadata(null));

        public static readonly DependencyProperty tableNameProperty = DependencyProperty.Register("tableName", typeof(string), typeof(ChoseColumnUser3), new UIPropertyMetadata(""));

        public static readonly DependencyProperty ParentWinProperty = DependencyProperty.Register("ParentWin", typeof(Window), typeof(ChoseColumnUser3), new UIPropertyMetadata(null));
        #endregion

        #region ProPerty

        public string tableName
        {
            get { return (string)GetValue(tableNameProperty); }
            set { SetValue(tableNameProperty, value); }
        }

        public Window ParentWin
        {
            get { return (Window)GetValue(ParentWinProperty); }
            set { SetValue(ParentWinProperty, value); }
        }
        #endregion
        #region Init

        /// <summary>
        /// The grid is filled only when filterID is set; with an empty filterID grdSelectTable
        /// stays null and the buttons and the Ctrl+A and Ctrl+U keys have no table to work on.
        /// </summary>
        private void ControlDetailFilterWin_Loaded(object sender, RoutedEventArgs e)
        {
            Voucher_Lan0 = (CodeValueBindingObject)FindResource("Voucher_Lan0");

            // Voucher_Lan0 is true only when the program language code is exactly "V".
            switch (StartupBase.M_LAN.Equals("V"))
            {
                case false:
                    Voucher_Lan0.Value = false;
                    break;
                default:
                    Voucher_Lan0.Value = true;
                    break;
            }

            if (!string.IsNullOrEmpty(filterID))
            {
                choseColWin = new ChoseColumnWin3(StartupBase.SysObj, filterID, tableList);
                grdSelectField = GrdSelectField;

                choseColWin.dt = xam2table;

                // This query is kept in SQL_getAvailable and reused by the other handlers, so it
                // must be set here before any of them run.
                SQL_getAvailable = "SELECT * FROM advFilter3 WHERE (data_type is not null) and (showable = 'true') AND (filter_id = @filter_id) order by orders";
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = SQL_getAvailable;
                cmd.Parameters.Add("@filter_id", SqlDbType.VarChar).Value = filterID;
                grdSelectTable = Sql.ExcuteReader(cmd).Tables[0];

                grdSelectField.DataSource = grdSelectTable.DefaultView;
            }
        }

        private void Form_Unloaded(object sender, RoutedEventArgs e)
        {
            BindingOperations.ClearAllBindings(this);
        }
        #endregion

        /// <summary>
        /// Saves the shown rows by deleting them and re-inserting them, then rebuilds tb so each
        /// row keeps its entered values.
        /// </summary>
        private void btnNhan_Click(object sender, RoutedEventArgs e)
        {
            // The copy receives the filter_id stamp so that grdSelectTable, which the grid is
            // bound to, is not changed.
            var xam2table1 = grdSelectTable.Copy();
            for (int i = 0; i < xam2table1.Rows.Count; i++) xam2table1.Rows[i]["filter_id"] = filterID;
            foreach (DataRow r in xam2table1.Select("data_type is null")) r.Delete();
            xam2table1.AcceptChanges();
            // Only rows with showable=1 and a data_type are deleted, and the bulk copy then writes back
            // exactly those rows, so all other rows stay as they are.
            String sqlDelete = "Delete from advFilter3 where filter_id = @filter_id and showable=1 and data_type is not null";
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = sqlDelete;
                cmd.Parameters.Add("@filter_id", SqlDbType.VarChar).Value = filterID;
                Sql.ExcuteNonQuery(cmd);
            }
            // Each column maps to a column of the same name, for example
            // "column_id=column_id;table_name=table_name" once the trailing ';' is removed, so the
            // grid table must use the advFilter3 column names.
            string tableMapping = "";
            for (int i = 0; i < xam2table1.Columns.Count; i++)
            {
                tableMapping += xam2table1.Columns[i].ColumnName + "=" + xam2table1.Columns[i].ColumnName + ";";
            }
            tableMapping = tableMapping.TrimEnd(';');
            Sql.ExcuteBulkCopy("advFilter3", xam2table1, tableMapping);

            SqlCommand cmdGetTable1 = new SqlCommand();
            cmdGetTable1.CommandText = SQL_getAvailable;
            cmdGetTable1.Parameters.Add("@filter_id", SqlDbType.VarChar).Value = filterID;
            DataTable src = Sql.ExcuteReader(cmdGetTable1).Tables[0];
            src.Columns.Add("pheptoan");
            src.Columns.Add("giatri1");
            src.Columns.Add("giatri2");

            // Rows match on column_id together with table_name compared case-insensitively, so the
            // same column_id from two tables is kept apart.
            for (int i = 0; i < src.Rows.Count; i++)
            {
                DataRow dr = src.Rows[i];
                bool exists = false;
                for (int j = 0; j < tb.Rows.Count; j++)
                {
                    DataRow dr2 = tb.Rows[j];
                    if (dr2["column_id"].Equals(dr["column_id"]) && dr2["table_name"].ToString().ToLower().Equals(dr["table_name"].ToString().ToLower()))
                    {
                        // The "in" operator is shown by its list label and any other operator is
                        // shown as its code; the values come from the old tb row.
                        if (!dr["ma_pt"].ToString().ToLower().Trim().Equals("in"))
                        {
                            dr["pheptoan"] = dr["ma_pt"]; ;
                        }
                        else
                        {
                            dr["pheptoan"] = "Có trong danh sách";
                        }

                        dr["giatri1"] = dr2["giatri1"];
                        dr["giatri2"] = dr2["giatri2"];
                        exists = true;
                        break;
                    }
                }
                // New rows get a default: text becomes "like" unless it is already "in", a danhmuc
                // row that uses "like" keeps it, and every other row gets "=".
                if (!exists)
                {
                    if (dr["data_type"].ToString().Trim().Equals("text"))
                    {
                        if (!dr["ma_pt"].ToString().ToLower().Trim().Equals("in"))
                        {
                            dr["ma_pt"] = "like";
                            dr["pheptoan"] = "Chứa (like)";
                        }
                        else
                        {
                            dr["pheptoan"] = "Có trong danh sách";
                        }

                    }
                    else if (dr["data_type"].ToString().Trim().Equals("danhmuc") && dr["ma_pt"].ToString().Trim().Equals("like"))
                        dr["pheptoan"] = "like";
                    else
                    {
                        dr["ma_pt"] = "=";
                        dr["pheptoan"] = "=";
                    }
                }
            }
            tb = src.Copy();
            IsChange = true;

            this.Close();
        }

        private void btnHuy_Click(object sender, RoutedEventArgs e)
        {
            IsChange = false;
            this.Close();
        }

        /// <summary>
        /// Resets available and showable to defaultshow for the whole filter, then reloads and
        /// saves through btnNhan_Click.
        /// </summary>
        private void btnPhucHoi_Click(object sender, RoutedEventArgs e)
        {
            SqlCommand cmdRestore = new SqlCommand { CommandText = "update advFilter3 set available = defaultshow,showable = defaultshow where filter_id = @filter_id" };
            cmdRestore.Parameters.Add("@filter_id", SqlDbType.VarChar).Value = filterID;
            // ExcuteReader runs the UPDATE here; its result set is not used.
            Sql.ExcuteReader(cmdRestore);
            SqlCommand cmdGetTable1 = new SqlCommand();
            cmdGetTable1.CommandText = SQL_getAvailable;
            cmdGetTable1.Parameters.Add("@filter_id", SqlDbType.VarChar).Value = filterID;
            DataTable src = Sql.ExcuteReader(cmdGetTable1).Tables[0];
            src.Columns.Add("pheptoan");
            src.Columns.Add("giatri1");
            src.Columns.Add("giatri2");
            for (int i = 0; i < src.Rows.Count; i++)
            {
                var dr = src.Rows[i];
                bool exists = false;

                for (int j = 0; j < tb.Rows.Count; j++)
                {
                    DataRow dr2 = tb.Rows[j];
                    if (dr2["column_id"].Equals(dr["column_id"]) && dr2["table_name"].ToString().ToLower().Equals(dr["table_name"].ToString().ToLower()))
                    {
                        // Unlike btnNhan_Click, matched rows copy ma_pt and pheptoan from tb as
                        // well, so restored rows keep the operator that was already chosen.
                        dr["ma_pt"] = dr2["ma_pt"];
                        dr["pheptoan"] = dr2["pheptoan"];
                        dr["giatri1"] = dr2["giatri1"];
                        dr["giatri2"] = dr2["giatri2"];
                        exists = true;
                        break;
                    }
                }
                if (!exists)
                {
                    if (dr["data_type"].ToString().Trim().Equals("text"))
                    {
                        dr["ma_pt"] = "like";
                        dr["pheptoan"] = "Chứa (like)";

                    }
                    else if (dr["data_type"].ToString().Trim().Equals("danhmuc") && dr["ma_pt"].ToString().Trim().Equals("like"))
                        dr["pheptoan"] = "like";
                    else
                    {
                        dr["ma_pt"] = "=";
                        dr["pheptoan"] = "=";
                    }
                }
            }
            tb = src.Copy();
            SqlCommand cmdGetTable = new SqlCommand();
            // This reload has no data_type condition and no ordering, unlike SQL_getAvailable, so
            // btnNhan_Click saves whatever this query returns.
            cmdGetTable.CommandText = "select * from advFilter3 where showable='true' and filter_id = @filter_id";
            cmdGetTable.Parameters.Add("@filter_id", SqlDbType.VarChar).Value = filterID;
            grdSelectTable = Sql.ExcuteReader(cmdGetTable).Tables[0];

            GrdSelectField.DataSource = grdSelectTable.DefaultView;

            // The restored selection is saved and the form closes with IsChange set to true.
            btnNhan_Click(null, null);
        }

        /// <summary>
        /// UpdateAndGetColumnAdvFilter3
        /// </summary>
        /// <returns>Filter3</returns>
        private DataTable GetFullFilter3()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "UpdateAndGetColumnAdvFilter3";
            cmd.Parameters.Add("@filter_id", SqlDbType.VarChar).Value = filterID;
            cmd.Parameters.Add("@table_List", SqlDbType.VarChar).Value = tableList;
            cmd.Parameters.Add("@IsDelete", SqlDbType.Bit).Value = true;
            cmd.CommandType = CommandType.StoredProcedure;
            DataSet ds = Sql.ExcuteReader(cmd);
            return ds.Tables[0];
        }

        /// <summary>
        /// F3 opens the full field chooser; Ctrl+A ticks every row and Ctrl+U clears every row.
        /// </summary>
        private void GrdSelectField_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.F3))
            {
                if (String.IsNullOrEmpty(filterID) == false)
                {
                    this.choseColWin = new ChoseColumnWin3(StartupBase.SysObj, filterID, tableList);

                    this.choseColWin.dt = GetFullFilter3();
                    this.choseColWin.ShowDialog();
                    if (this.choseColWin.isOK)
                    {
                        // Operators and values are matched from tb by column_id alone, trimmed,
                        // and table_name is not part of the match.
                        DataTable src = tb.Copy();

                        SqlCommand cmd1 = new SqlCommand();
                        cmd1.CommandText = SQL_getAvailable;
                        cmd1.Parameters.Add("@filter_id", SqlDbType.VarChar).Value = filterID;
                        DataTable srcx = Sql.ExcuteReader(cmd1).Tables[0];
                        // The grid is bound to this copy, which is taken before the merge, so the
                        // merged operator columns in srcx are not shown.
                        grdSelectTable = srcx.Copy();
                        srcx.Columns.Add("pheptoan");
                        srcx.Columns.Add("giatri1");
                        srcx.Columns.Add("giatri2");
                        foreach (DataRow dr in srcx.Rows)
                        {
                            bool exists = false;
                            foreach (DataRow dr2 in src.Rows)
                            {
                                if (dr["column_id"].ToString().Trim().Equals(dr2["column_id"].ToString().Trim()))
                                {
                                    dr["ma_pt"] = dr2["ma_pt"];
                                    dr["pheptoan"] = dr2["pheptoan"];
                                    dr["giatri1"] = dr2["giatri1"];
                                    dr["giatri2"] = dr2["giatri2"];
                                    exists = true;
                                    break;
                                }
                            }
                            // Any row with a non-empty ma_dm is treated as danhmuc.
                            if (!String.IsNullOrEmpty(dr["ma_dm"].ToString().Trim()))
                                dr["data_type"] = "danhmuc";

                            if (!exists)
                            {
                                if (dr["data_type"].ToString().Trim().Equals("text"))
                                {
                                    dr["ma_pt"] = "like";
                                    dr["pheptoan"] = "Chứa (like)";

                                }
                                else
                                {
                                    dr["ma_pt"] = "=";
                                    dr["pheptoan"] = "=";
                                }
                            }
                        }
                        GrdSelectField.DataSource = grdSelectTable.DefaultView;
                    }
                    else
                    {
                        // On cancel, edits made in the chooser's table are rolled back.
                        if (this.choseColWin.dt != null) this.choseColWin.dt.RejectChanges();
                    }
                    Focus();
                }
            }
            // Keyboard state is checked directly, so this also runs when the call comes from
            // PreviewKeyDown.
            if (Keyboard.IsKeyDown(Key.A) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                for (int i = 0; i < grdSelectTable.Rows.Count; i++)
                    grdSelectTable.Rows[i]["available"] = true.ToString();
                if (GrdSelectField.ActiveRecord != null && GrdSelectField.ActiveRecord.Index > 0)
                {
                    // Moving the active record back one and forward one again makes the grid show
                    // the new values. This is skipped on the first record, which has no record before it.
                    GrdSelectField.ActiveRecord = GrdSelectField.Records[GrdSelectField.ActiveRecord.Index - 1];
                    GrdSelectField.ActiveRecord = GrdSelectField.Records[GrdSelectField.ActiveRecord.Index + 1];
                }
            }
            if (Keyboard.IsKeyDown(Key.U) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                for (int i = 0; i < grdSelectTable.Rows.Count; i++)
                    grdSelectTable.Rows[i]["available"] = false.ToString();
                if (GrdSelectField.ActiveRecord != null && GrdSelectField.ActiveRecord.Index > 0)
                {
                    GrdSelectField.ActiveRecord = GrdSelectField.Records[GrdSelectField.ActiveRecord.Index - 1];
                    GrdSelectField.ActiveRecord = GrdSelectField.Records[GrdSelectField.ActiveRecord.Index + 1];
                }
            }
        }

        /// <summary>
        /// Every key pressed on the form goes to the grid handler, so the shortcuts work wherever
        /// the focus is.
        /// </summary>
        private void Form_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            GrdSelectField_KeyDown(GrdSelectField, e);
        }
    }
}

/*
 * Reads system options and the menu command row, shows a filter dialog, then runs a stored
 * procedure once per voucher code and merges the results into a master and a detail table. Those
 * tables are shown in a two-grid browse form where users tick the "tag" column and save each row's
 * tag through another stored procedure. All state is shared through static fields: CommandInfo,
 * _frmLoc, oBrowse and the command in cmd. CallGridVouchers must run before any QueryData(false)
 * reload, because the reload reuses the parameters that CallGridVouchers adds to cmd. The toolbar
 * buttons are found by index, so the handlers depend on the order in which CallGridVouchers
 * inserts them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Windows.Input;
using LorlaNor.SM.FormBrowse2;

namespace SmPreExData
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// One-row table built in Run with today's date as both StartDate and EndDate.
        /// </summary>
        public static DataTable dtInfo;
        private static FormBrowse2 oBrowse;
        private static ToolBar tb;
        /// <summary>
        /// Menu command row from GetCommandInfo; the columns read here are bar, bar2, store_proc,
        /// VBrowse1 and EBrowse1.
        /// </summary>
        private static DataRow CommandInfo;
        public static string sqlTableView = "v_SmPreExData", SqlTableKey = "stt_rec", SqlTableObjectName = "ten_kh"
                    , pListVoucher = "HDA;HDX";
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string M_WS_ID_COPY = "";
        /// <summary>
        /// List of voucher codes; its ma_ct column is read whenever an empty code list is passed to
        /// a query.
        /// </summary>
        public static DataTable daCT;
        private static SqlCommand cmd1 = new SqlCommand();
        /// <summary>
        /// Shared query command. CallGridVouchers replaces it and adds five parameters;
        /// QueryData(false) only sets their values, so it throws if CallGridVouchers has not run
        /// first.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        private static FormLoc _frmLoc;
        public static string strLan = string.Empty;
        public static string[] ckFields = new string[] {"t_ck", "t_tien_sau_ck", "tl_ck", "ck", "tien_sau_ck", "tk_ck", "t_ck_nt", "t_tien_sau_ck_nt", "ck_nt", "tien_sau_ck_nt" };
        public static string TableName = "ct70";
        // Store procedure for filling data to grid
        private static string store = string.Empty;

        /// <summary>
        /// Holds the merged master and detail tables of the last query before sorting, so they are
        /// not the table instances bound to the grids.
        /// </summary>
        public static DataSet dsResultTmp ;
        /// <summary>
        /// Starts as a schema-only clone after each query and is replaced by the grid's current
        /// rows when Save is clicked.
        /// </summary>
        public static DataTable daResult;
        /// <summary>
        /// Loads options, then opens the filter dialog modally, but only when a command row was
        /// found for the menu; any exception is shown in a message box.
        /// </summary>
        public override void Run()
        {
            Namespace = "SmPreExData";
            try
            {
                DateTime StartTime = DateTime.Now;

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);

                // The cast throws if the system variable M_NGAY_KY1 is not a DateTime, which ends
                // Run in the catch block.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                M_WS_ID_COPY = SysObj.GetOption("M_WS_ID_COPY").ToString().ToUpper();
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(new object[] { DateTime.Now.Date, DateTime.Now.Date});
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    // The title comes from bar when the language is V and from bar2 otherwise,
                    // passed through Cat_Dau.
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());


                    DateTime StopTime = DateTime.Now;
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        #region Show detail data

        /// <summary>
        /// Builds the master and detail tables for the given codes and date range, opens the browse
        /// form, adds the Save and Cancel buttons, wires the key and click handlers, and blocks
        /// until the form closes.
        /// </summary>
        public static void CallGridVouchers(string ma_ct, object StartDate, object EndDate, string filter, int type)
        {
            try
            {
                string VBrowseYN = "", EBrowseYN = "";

                #region ...




                // store_proc may hold several '|' separated names, but only the first one is
                // executed.
                string[] objList = CommandInfo["store_proc"].ToString().Split('|');
                string[] Macts = ma_ct.Split(';');
                // For an empty code list, every daCT code is joined: rows HDA and HDX give
                // ";HDA;HDX", and Substring(1) gives "HDA;HDX". With no daCT rows, Substring(1,
                // -1) throws and the catch shows the message.
                if (string.IsNullOrEmpty(ma_ct))
                {
                    string ma_cts = "";
                    foreach (DataRow row in daCT.Rows) ma_cts = ma_cts + ";" + row["ma_ct"].ToString();

                    ma_cts = ma_cts.Substring(1, ma_cts.Length - 1);
                    Macts = ma_cts.Split(';');
                }
                cmd = new SqlCommand();
                store = objList[0];

                DataSet ds = null;
                DataTable da1 = null;
                DataTable da2 = null;
                // The procedure gets its arguments by position in this order, so the parameter
                // order must match the procedure's signature.
                cmd.CommandText = "Exec " + objList[0] + " @Ma_ct, @StartDate, @EndDate, @loai_phieu, @Filter";
                cmd.Parameters.Add("@Ma_ct", SqlDbType.NVarChar).Value = ma_ct;
                // Dates are sent as yyyyMMdd strings, or as an empty string when the value's text
                // is empty; a null date throws on ToString.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate));
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(EndDate.ToString())?"":string.Format("{0:yyyyMMdd}", EndDate));
                cmd.Parameters.Add("@loai_phieu", SqlDbType.Int).Value = type;
                cmd.Parameters.Add("@Filter", SqlDbType.NVarChar).Value = filter;

                // Runs one call per code. Each result must contain at least two tables: table 0
                // feeds the master and table 1 the detail. The first result is copied, and later
                // ones are appended through MergeDataTable.
                foreach (string p in Macts)
                {
                    cmd.Parameters["@Ma_ct"].Value = p;

                    ds = SysObj.ExcuteReader(cmd);
                    DataTable temp = ds.Tables[0];
                    DataTable temp2 = ds.Tables[1];
                    if (da1 == null)
                        da1 = temp.Copy();
                    else
                        da1 = MergeDataTable(da1, temp);
                    if (da2 == null)
                        da2 = temp2.Copy();
                    else
                        da2 = MergeDataTable(da2, temp2);
                }

                dsResultTmp = new DataSet();

                dsResultTmp.Tables.Add(da1);
                dsResultTmp.Tables.Add(da2);

                // Copies only the schema; btnSave_cick later replaces it with the grid rows.
                daResult = da1.Clone();

                // All four sort columns must exist in the merged master, or setting Sort throws.
                // The detail table is copied without a new sort.
                da1.DefaultView.Sort = "ma_ct, ma_qs, ngay_ct, so_ct";
                da1 = da1.DefaultView.ToTable();
                da1.TableName = "tbMain";
                da2 = da2.DefaultView.ToTable();
                da2.TableName = "tbDetail";
                string[] temArr;
                // Segment 0 is the master layout and segment 1 the detail layout. When type is 2,
                // segment 2 replaces the detail layout, so the string then needs three segments or
                // indexing throws.
                if (strLan.Equals("V"))
                {
                    temArr = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                }
                else
                {
                    temArr = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                }
                VBrowseYN = temArr[0];
                EBrowseYN = temArr[1];
                if (type == 2) EBrowseYN = temArr[2];


                oBrowse = new FormBrowse2(SysObj, da1.DefaultView, da2.DefaultView, VBrowseYN, EBrowseYN, "stt_rec");

                #region ...

                // Ctrl+R reloads the data with the current filter, and Ctrl+L reopens the filter
                // dialog; both handlers use the GridKeyUp_CTRL_R delegate type.
                oBrowse.CTRL_R += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse2.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                object tbMenu = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                if (tbMenu != null)
                {
                    tb = tbMenu as ToolBar;
                    // Save goes to toolbar index 4 and Cancel to index 5; the handlers below
                    // enable and disable the buttons at these indexes.
                    int iLen = 4;
                    #region add tool bar
                    JalroTra.ToolBarButton btnToolBar = new JalroTra.ToolBarButton();
                    btnToolBar.Name = "btnSave";
                    btnToolBar.ImagePath = "Images\\Save.png";
                    btnToolBar.Text = M_LAN.Equals("V") ? "Lưu" : "Save";
                    btnToolBar.BorderBrush = null;
                    btnToolBar.Click += new RoutedEventHandler(btnSave_cick);
                    tb.Items.Insert(iLen, btnToolBar);
                    iLen++;

                    btnToolBar = new JalroTra.ToolBarButton();
                    btnToolBar.Name = "btnCancel";
                    btnToolBar.ImagePath = "Images\\Cancel.png";
                    btnToolBar.Text = M_LAN.Equals("V") ? "Hủy" : "Cancel";
                    btnToolBar.BorderBrush = null;
                    btnToolBar.Click += new RoutedEventHandler(btnCancel_click);
                    tb.Items.Insert(iLen, btnToolBar);

                    #endregion ...
                }
                #region ...

                // The items at 3 and 6 are hidden after the two inserts, so index 6 is the item
                // that stood at index 4 before them.
                if (tbMenu != null)
                {
                    tb = tbMenu as ToolBar;
                    Button bt = tb.Items[3] as Button;
                    bt.Visibility = Visibility.Collapsed;
                    bt = tb.Items[6] as Button;
                    bt.Visibility = Visibility.Collapsed;
                }

                #endregion ...
                #region get event check change in grid check
                // PreviewKeyDown catches Ctrl+A, Ctrl+U and Space before the grid does.
                // ButtonBase.ClickEvent bubbles from any button in the grid, including row
                // checkboxes, and routes to checkbox_Checked.
                oBrowse.frmBrw.oBrowse.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(chk_KeyDown));
                oBrowse.frmBrw.oBrowse.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(checkbox_Checked));
                
                #endregion
                #endregion ...
             
                oBrowse.frmBrw.LanguageID = "SmPreExData_2";
                // ShowDialog blocks until the browse form closes, and the application then shuts
                // down, so closing the browse ends the module.
                oBrowse.ShowDialog();
                Application.Current.Shutdown();
                #endregion ...
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Enables Save and Cancel, then commits the pending cell edit so the clicked tag value
        /// reaches the underlying row before Save reads it.
        /// </summary>
        private static void checkbox_Checked(object sender, RoutedEventArgs e)
        {
            object tbMenu = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tbMenu != null)
            {
                tb = tbMenu as ToolBar;
                Button bt = tb.Items[4] as Button;
                bt.IsEnabled = true;
                bt = tb.Items[5] as Button;
                bt.IsEnabled = true;
            }
            checkbox_Unchecked(sender, e);
        }

        /// <summary>
        /// processing when body checkbox unchecked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Without this commit, a checkbox change could stay in the grid's edit state and be
            // missing from the DataView that Save reads.
            oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            CheckBox rowCheckBox = e.OriginalSource as CheckBox;
            if (rowCheckBox == null)
                rowCheckBox = e.Source as CheckBox;
        }
        /// <summary>
        /// Click save button event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void btnSave_cick(object sender, EventArgs e)
        {
            // ToTable follows the view's current sort and filter, so only rows visible through the
            // view are saved.
            DataView dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            daResult=dv.ToTable();
            try
            {
                string tag;
                foreach (DataRow row in daResult.Rows)
                {
                    tag = "0";
                    // The cast throws InvalidCastException for a DBNull tag, which ends the loop
                    // in the catch block.
                    if ((bool)row["tag"]) tag = "1";
                    UpdateHd(row["ma_ct"].ToString(), row["stt_rec"].ToString(), tag);

                }
                ExMessageBox.Show(3070, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                object tbMenu = oBrowse.frmBrw.ToolBar.FindName("tbReport");

                if (tbMenu != null)
                {
                    tb = tbMenu as ToolBar;
                    // Only Save is disabled after saving; Cancel stays enabled.
                    Button bt = tb.Items[4] as Button;
                    bt.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        ///  Processing when keydow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void chk_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A ticks every record, and Ctrl with U held down clears them all. Space with no
            // modifier toggles the active record's tag. Modifiers must equal Control exactly, so
            // Ctrl+Shift+A does nothing here, and the event is not marked handled, so the grid
            // still receives the key.
            string eKey = e.Key.ToString();
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (e.Key == Key.A)
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            if (Keyboard.Modifiers.Equals(ModifierKeys.None))
            {
                if (Keyboard.IsKeyDown(Key.Space))
                {
                    DataRecord row = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                    if (row == null || row.RecordType != RecordType.DataRecord) return;
                    if ((bool)row.Cells["tag"].Value) SelectPH(false, row);
                    else SelectPH(true, row);
                }
            }
        }

        /// <summary>
        /// Select all rows in grid set value tag to true
        /// </summary>
        public static void SelectAll(bool tag)
        {
            // Walks the grid's top-level Records; entries that are not data records are skipped
            // inside SelectPH.
            DataRecord tmp;
            for (int i = 0; i < oBrowse.frmBrw.oBrowse.Records.Count; i++)
            {
                tmp = oBrowse.frmBrw.oBrowse.Records[i] as DataRecord;
                SelectPH(tag, tmp);
            }
        }


        /// <summary>
        /// Set tag value of a data record
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="rec"></param>
        public static void SelectPH(bool tag, DataRecord rec)
        {
            // Writes the tag straight into the record's cell and enables Save and Cancel, so
            // keyboard changes can be saved or reverted like clicks.
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;
            Cell cell = rec.Cells["tag"];
            cell.Value = tag;

            object tbMenu = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tbMenu != null)
            {
                tb = tbMenu as ToolBar;
                Button bt = tb.Items[4] as Button;
                bt.IsEnabled = true;
                bt = tb.Items[5] as Button;
                bt.IsEnabled = true;
            }
        }

        /// <summary>
        /// Runs SmUpdateHdThue for one voucher with its code, stt_rec and a "1" or "0" flag. It
        /// uses its own command rather than the shared cmd, and the returned data is ignored.
        /// </summary>
        public static void UpdateHd(string ma_ct, string stt_rec, string isChecked)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "EXEC [SmUpdateHdThue] @Ma_ct, @Stt_rec, @Checked";
            cmd.Parameters.Add("@Ma_ct", SqlDbType.NVarChar).Value = ma_ct;
            cmd.Parameters.Add("@Stt_rec", SqlDbType.NVarChar).Value = stt_rec;
            cmd.Parameters.Add("@Checked", SqlDbType.NVarChar).Value = isChecked;
            SysObj.ExcuteReader(cmd);
        }

        /// <summary>
        /// Click cancel button event. Reload data into grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void btnCancel_click(object sender, EventArgs e)
        {

            // Re-runs the query with the filter dialog's current values, which rebinds fresh data
            // and drops unsaved tag changes; txtLoaiPhieu must hold an integer or int.Parse
            // throws. Cancel is then disabled.
            string filter = _frmLoc.GetFilter();
            QueryData(false, _frmLoc.txtma_cts.Text, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value
                    , filter, int.Parse(_frmLoc.txtLoaiPhieu.Value.ToString()));
            object tbMenu = oBrowse.frmBrw.ToolBar.FindName("tbReport");

            if (tbMenu != null)
            {
                tb = tbMenu as ToolBar;
                Button bt = tb.Items[5] as Button;
                bt.IsEnabled = false;
            }
        }
        /// <summary>
        /// Appends two tables into a new one whose columns are the union of both. Rows of da1 come
        /// first, then rows of da2. Cells for columns that a source lacks stay DBNull.
        /// </summary>
        public static DataTable MergeDataTable(DataTable da1, DataTable da2)
        {
            DataTable temp = new DataTable();
            DataTable cols = new DataTable();
            cols.Clear();
            cols.Columns.Add("name");
            cols.Columns.Add("type");

            foreach (DataColumn c in da1.Columns)
            {
                string name = c.ColumnName;
                string type = c.DataType.ToString();
                DataRow dr = cols.NewRow();
                dr["name"] = name;
                dr["type"] = type;
                cols.Rows.Add(dr);
            }
            foreach (DataColumn c in da2.Columns)
            {
                string name = c.ColumnName;
                string type = c.DataType.ToString();
                DataRow dr = cols.NewRow();
                dr["name"] = name;
                dr["type"] = type;
                cols.Rows.Add(dr);
            }
            // Distinct by name and type pair. If one name appears with two types, the second Add
            // throws and is swallowed, so the first pair in distinct order defines the column; any
            // column whose Add fails is skipped.
            DataTable distinctCols = new DataView(cols).ToTable(true, "name", "type");
            for (int i = 0; i < distinctCols.Rows.Count; i++)
            {
                try
                {
                    temp.Columns.Add(distinctCols.Rows[i]["name"].ToString(), Type.GetType(distinctCols.Rows[i]["type"].ToString()));
                }
                catch (Exception) { }
            }

            // All rows are created empty first. With 3 rows in da1 and 2 in da2, temp gets 5 rows,
            // and da2 row 0 lands in temp row 3.
            for (int i = 0; i < da1.Rows.Count + da2.Rows.Count; i++)
            {
                DataRow dr = temp.NewRow();
                temp.Rows.Add(dr);
            }
            try
            {
                // Copies by matching column names. A value that cannot be stored ends that table's
                // copy loop in the empty catch, and its remaining rows stay empty.
                for (int i = 0; i < da1.Rows.Count; i++)
                {
                    foreach (DataColumn col in da1.Columns)
                    {
                        foreach (DataColumn col1 in temp.Columns)
                        {
                            if (col.ColumnName.Equals(col1.ColumnName))
                                temp.Rows[i][col.ColumnName] = da1.Rows[i][col.ColumnName];
                        }
                    }
                }
            }
            catch (Exception) { }
            try
            {
                for (int i = 0; i < da2.Rows.Count; i++)
                {
                    foreach (DataColumn col in da2.Columns)
                    {
                        foreach (DataColumn col1 in temp.Columns)
                        {
                            if (col.ColumnName.Equals(col1.ColumnName))
                                temp.Rows[i + da1.Rows.Count][col.ColumnName] = da2.Rows[i][col.ColumnName];
                        }
                    }
                }
            }
            catch (Exception) { }
            return temp;
        }
        // query data to show to grid
        public static void QueryData(bool isFirstLoad, string ma_ct, object StartDate, object EndDate, string filter, int type)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(ma_ct, StartDate, EndDate, filter, type);
                }
                else
                {
                    string VBrowseYN = "", EBrowseYN = "";

                    string[] mActs = ma_ct.Split(';');
                    if (string.IsNullOrEmpty(ma_ct))
                    {
                        string ma_cts = "";
                        foreach (DataRow row in daCT.Rows) ma_cts = ma_cts + ";" + row["ma_ct"].ToString();

                        ma_cts = ma_cts.Substring(1, ma_cts.Length - 1);
                        mActs = ma_cts.Split(';');
                    }
                    #region ...
                    string[] temArr;
                    if (strLan.Equals("V"))
                    {
                        temArr = CommandInfo["VBrowse1"].ToString().Trim().Split('|');
                    }
                    else
                    {
                        temArr = CommandInfo["EBrowse1"].ToString().Trim().Split('|');
                    }

                    VBrowseYN = temArr[0];
                    EBrowseYN = temArr[1];
                    // The full code list is set first, then overwritten with each single code
                    // inside the loop.
                    cmd.Parameters["@Ma_ct"].Value = ma_ct;
                    cmd.Parameters["@StartDate"].Value = (string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", StartDate));
                    cmd.Parameters["@EndDate"].Value = (string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", EndDate));
                    cmd.Parameters["@loai_phieu"].Value = type;
                    cmd.Parameters["@Filter"].Value = filter;
                    DataTable da1 = null;
                    DataTable da2 = null;
                    foreach (string p in mActs)
                    {
                        cmd.Parameters["@Ma_ct"].Value = p;

                        DataSet ds = SysObj.ExcuteReader(cmd);
                        DataTable temp = ds.Tables[0];
                        DataTable temp2 = ds.Tables[1];
                        if (da1 == null)
                            da1 = temp.Copy();
                        else
                            da1 = MergeDataTable(da1, temp);
                        if (da2 == null)
                            da2 = temp2.Copy();
                        else
                            da2 = MergeDataTable(da2, temp2);
                    }

                    dsResultTmp = new DataSet();
                    dsResultTmp.Tables.Add(da1);
                    dsResultTmp.Tables.Add(da2);
                    daResult = da1.Clone();

                    da1.DefaultView.Sort = "ma_ct, ma_qs, ngay_ct, so_ct";
                    da1 = da1.DefaultView.ToTable();
                    da1.TableName = "tbMain";
                    da2 = da2.DefaultView.ToTable();
                    da2.TableName = "tbDetail";
                    if (type == 2) EBrowseYN = temArr[2];

                    #region ...

                    // Field layouts are cleared and rebuilt from the new table before DataSource
                    // is set, so columns match the fresh schema.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();

                    FieldLayout field = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, VBrowseYN, da1);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(field);
                    LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowse, VBrowseYN);

                    oBrowse.frmBrw.oBrowse.DataSource = da1.DefaultView;

                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();

                    FieldLayout field2 = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, EBrowseYN, da2);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(field2);
                    LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, EBrowseYN);

                    oBrowse.frmBrw.oBrowseCt.DataSource = da2.DefaultView;

                    // Old summaries are cleared and rebuilt by UpdateSumaryFields, then the active
                    // record is reset on the new data.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    oBrowse.SetActiveRecord();
                    #endregion ...
                    #endregion ...
                }
            }
            catch (Exception e)
            {
                SmErrorLib.ErrorLog.CatchMessage(e);
            }
        }
        #region ...

        /// <summary>
        /// Same reload as Cancel, but the toolbar button states are left unchanged.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();
            QueryData(false, _frmLoc.txtma_cts.Text, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value
                     , filter, int.Parse(_frmLoc.txtLoaiPhieu.Value.ToString()));
        }

        /// <summary>
        /// Shows the filter dialog again as a non-modal window with isFirstLoad false. The Closing
        /// handler cancels the close and hides the window, so _frmLoc stays alive for GetFilter.
        /// Each Ctrl+L attaches one more handler, and all of them do the same cancel and hide.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }
        #endregion ...

        private static void oBrowse_F7(object sender, EventArgs e)
        {
        }


        #endregion
    }
    /// <summary>
    /// Raises PropertyChanged only for IsChecked, and only when its value actually changes. The
    /// other properties raise no notification, so bound views do not refresh on them.
    /// </summary>
    public class VoucherViewModel : INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (value != _isChecked)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        string _ma_ct;
        public string ma_ct
        {
            get { return _ma_ct; }
            set
            {
                _ma_ct = value;
            }
        }
        string _ten_ct;
        public string ten_ct
        {
            get { return _ten_ct; }
            set
            {
                _ten_ct = value;
            }
        }
        string _ten_ct2;
        public string ten_ct2
        {
            get { return _ten_ct2; }
            set
            {
                _ten_ct2 = value;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null check covers the case with no subscribers.
        /// </summary>
        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
    /// <summary>
    /// Follows the same pattern as VoucherViewModel: only IsChecked raises a change notification,
    /// and only when its value changes.
    /// </summary>
    public class UserModel : INotifyPropertyChanged
    {

        private bool _isChecked;
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (value != _isChecked)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        string _user_id;
        public string user_id
        {
            get { return _user_id; }
            set
            {
                _user_id = value;
            }
        }

        string _user_name;
        public string user_name
        {
            get { return _user_name; }
            set
            {
                _user_name = value;
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}

/*
 * Lets a user browse and maintain the detail rows of one report template. Rows for StartUp.Mau_bc
 * are read from v_GlqtttnTT80 and shown in a FormBrowse dialog whose toolbar is reshaped and whose
 * F3, F4, F8 and Ctrl+R keys edit, add, delete and reload rows. Add and edit copy the row into a
 * one-row table, let GlqtttnTT156F change it, stamp user and time columns, copy it back and write
 * it to dmmaubcct. The static InsertData, UpdateDataChanged and DeleteData build SQL text from a
 * row's column values while the thread culture is switched to en-US, then restore it. The oBrowse
 * field ties the handlers to the open dialog.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;
using System.Globalization;
using JalroTra;
using SmDefine;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows.Media;
using SmReport;

namespace GlqtttnTT80
{
    class TemplateHelper
    {
        /// <summary>
        /// Created in EditMau and set back to null once its dialog closes; every key and button
        /// handler reads it, so they are meant to run only while that dialog is open.
        /// </summary>
        private FormBrowse oBrowse;
        /// <summary>
        /// Uses a new helper per call, so each dialog gets its own oBrowse.
        /// </summary>
        public static void EditTemplate()
        {
            TemplateHelper instance = new TemplateHelper();
            instance.EditMau();
        }
        public void EditMau()
        {
            DataTable data = GetTemplate();
            if (data == null)
                return;

            string fieldsLayout = StartUp.TemplateFields;
            // Ordering by stt then ma_so repeats the query's ORDER BY, so rows appended by F4
            // still appear in template order in the view.
            data.DefaultView.Sort = "stt, ma_so";

            oBrowse = new FormBrowse(StartupBase.SysObj, data.DefaultView, fieldsLayout);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
            oBrowse.F8 += new FormBrowse.GridKeyUp_F8(oBrowse_F8);

            // Hide detail, filter, option and print buttons on toolbar
            object found = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            // The loop reads Name from every item cast to JalroTra.ToolBarButton, so it relies on
            // tbReport holding only such buttons; collapsed items keep their index.
            if (found != null)
            {
                ToolBar toolbar = found as ToolBar;
                for (int i = 0; i < toolbar.Items.Count; i++)
                {
                    JalroTra.ToolBarButton item = toolbar.Items[i] as JalroTra.ToolBarButton;
                    string name = item.Name;
                    switch (name)
                    {
                        case "btnDetail":
                        case "btnFilter":
                        case "btnOption":
                        case "btnPrint":
                            item.Visibility = System.Windows.Visibility.Collapsed;
                            break;
                        case "btnEdit":
                            item.Text = "Sửa";
                            break;
                    }
                }

                // The added buttons call the same code as F4 and F8, so mouse and keyboard take
                // one path.
                JalroTra.ToolBarButton but4 = new JalroTra.ToolBarButton()
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnF4",
                    Text = "Thêm",
                    ToolTip = "F4",
                    ImagePath = "Images\\AddNew.png"
                };
                but4.Click += new RoutedEventHandler(newButton_Click);
                toolbar.Items.Insert(1, but4);
                JalroTra.ToolBarButton but8 = new JalroTra.ToolBarButton()
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnF8",
                    Text = "Xoá",
                    ToolTip = "F8",
                    ImagePath = "Images\\Delete.png"
                };
                but8.Click += new RoutedEventHandler(delButton_Click);
                // The index 4 already counts the add button inserted at 1.
                toolbar.Items.Insert(4, but8);
            }

            // The second title replaces the first whenever StartupBase.M_LAN is not "V".
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Sửa mẫu");
            if (StartupBase.M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Edit template");
            oBrowse.frmBrw.LanguageID = "GlqtttnTT80LocF3";

            // ShowDialog blocks until the browse closes, and all add, edit, delete and reload work
            // happens inside it through the handlers.
            oBrowse.ShowDialog();
            oBrowse = null;
        }

        /// <summary>
        /// Reads the template rows by a parameterized mau_bc match and returns the first result
        /// table; when the query yields no table the whole process exits instead of returning.
        /// </summary>
        public static DataTable GetTemplate()
        {
            // StartUp.Mau_bc already carries the "FA_" prefix when M_SETUP_VER55 is 1.
            string mau_bc = StartUp.Mau_bc.Trim();

            // These columns define the grid and the column set that InsertData, UpdateDataChanged
            // and DeleteData walk, so a new column here also enters their generated SQL unless it
            // is in their skip lists.
            string sql = "SELECT id, mau_bc, nam, thu_tu, stt, ma_so1, ma_so, chi_tieu, chi_tieu2, tu_nhap, tu_nhap2, tien, tien_nt, in_ck, bold, tk_no, tk_co, cach_tinh, kind, script1, script2, cell01, cell02, type01, type02, date, time, [user_id], user_name, date0, time0,[user_id0], user_name0  from v_GlqtttnTT80 WHERE mau_bc = @mau_bc order by stt, ma_so";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.AddWithValue("@mau_bc", mau_bc);
            DataSet ds = JalroTra.Sql.ExcuteReader(cmd);
            if ((ds == null) || (ds.Tables.Count == 0))
            {
                Environment.Exit(0);
                return null;
            }
            else
                return ds.Tables[0];
        }

        /// <summary>
        /// Given to the edit dialog as its CodeIsExisted check: returns true and shows a message
        /// when ma_so already appears in the grid's view, and false for a blank or unused code.
        /// </summary>
        private bool CheckCode(string ma_so)
        {
            DataView v = this.oBrowse.DataGrid.DataSource as DataView;
            if (ma_so.Trim() == "")
                return false;
            // ToTable(true, ...) keeps distinct ma_so values, and doubling quotes keeps the filter
            // literal intact: O'B becomes ma_so = 'O''B'.
            if (v.ToTable(true, "ma_so").Select("ma_so = '" + ma_so.Replace("'", "''") + "'").Any())
            {
                ExMessageBox.Show(1560, StartupBase.SysObj, string.Format("Mã số '[{0}]' đã tồn tại!", ma_so.Trim()),
                                "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Checks that a formula refers only to existing ma_so codes. It splits on + and -, and for
        /// terms with * it strips parentheses and splits again, skipping factors that start with
        /// "0.". Tracing "10+(20*0.5)" gives the terms "10" and "(20*0.5)": "10" must be a key, and
        /// the second term gives "20" (checked) and "0.5" (skipped). A blank formula passes, and
        /// notify only controls the message.
        /// </summary>
        public static bool CheckNorm(DataTable data, string norm, bool notify)
        {
            norm = norm.Trim();
            if (norm.Length == 0)
                return true;

            try
            {
                // Rows.Contains below looks up by primary key, so ma_so becomes the key and stays
                // so on the caller's table; duplicate or null ma_so values also make this throw
                // and land in the catch, which passes the formula.
                data.PrimaryKey = new DataColumn[] { data.Columns["ma_so"] };
            }
            catch (Exception)
            {
                // Không có cột ma_so thì nghỉ không kiểm tra nữa.
                return true;
            }
            
            // Terms are used untrimmed, so "10 + 20" looks up "10 " and " 20" rather than the
            // codes.
            string[] arr = norm.Split("+-".ToCharArray());

            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i].Contains("*"))
                {
                    string[] arr2 = arr[i].Replace("(", "").Replace(")", "").Split('*');
                    for (int j = 0; j < arr2.Length; j++)
                    {
                        // Only factors inside a product may be constants; a plain term like "0.5"
                        // still has to be a key.
                        if (!arr2[j].StartsWith("0.") && !data.Rows.Contains(arr2[j])) {
                            if(notify)
                                JalroTra.ExMessageBox.Show(1565, StartupBase.SysObj, "Khai báo công thức sai!",
                                    "", MessageBoxButton.OK, MessageBoxImage.Asterisk);                            
                            return false;
                        }
                    }
                }
                else
                    if (!data.Rows.Contains(arr[i]))
                    {
                        if(notify)
                            JalroTra.ExMessageBox.Show(1565, StartupBase.SysObj, "Khai báo công thức sai!",
                                "", MessageBoxButton.OK, MessageBoxImage.Asterisk);                        
                        return false;
                    }
            }
            return true;
        }

        /// <summary>
        /// Deletes the active row after a Yes/No prompt that defaults to No, first from dmmaubcct
        /// and then from the grid's table.
        /// </summary>
        private void oBrowse_F8(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.DataItem == null)
                return;

            if (JalroTra.ExMessageBox.Show(1570, StartupBase.SysObj, "Có chắc chắn xoá không?",
                "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            // DeleteData must run before r.Delete: it reads the row's current values for its WHERE
            // clause, and a deleted row's current values can no longer be read.
            DataRowView r = oBrowse.ActiveRecord.DataItem as DataRowView;
            DeleteData(r.Row, "dmmaubcct");
            r.Delete();
        }

        private void delButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F8(sender, null);
        }

        /// <summary>
        /// Adds a row. A new row from the grid table's schema, with mau_bc preset, goes through the
        /// edit dialog and joins the table only when the dialog is confirmed; by then Sua_Mau has
        /// already inserted it into the database.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.DataSource == null)
                return;
            var data = oBrowse.DataGrid.DataSource as DataView;
            DataTable dt = data.Table;
            DataRow r = dt.NewRow();
            r["mau_bc"] = StartUp.Mau_bc;
            if (Sua_Mau(r, ActionTask.Add))
                dt.Rows.Add(r);
            // AcceptChanges leaves no pending row states, so the table holds only rows written to
            // the database; a cancelled new row was never added and is dropped.
            dt.AcceptChanges();

            // Background priority defers the search until the grid has handled the new row; then
            // the first view row with the same stt and ma_so becomes active, so for stt 5 and
            // ma_so 120 the added row is selected.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                
                                DataRowView[] selected = (from DataRowView x in data
                                                          where x["stt"].ToString() == r["stt"].ToString()
                                                          where x["ma_so"].ToString() == r["ma_so"].ToString()
                                                          select x).ToArray();
                                if (selected != null && selected.Any())
                                    oBrowse.DataGrid.ActiveDataItem = selected[0];
                            }),
                            DispatcherPriority.Background
                            );
        }

        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(sender, null);
        }

        /// <summary>
        /// Edits the active row in place; AcceptChanges then makes the saved values the row's
        /// original ones, and a cancelled dialog leaves the row unchanged.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.DataItem == null)
                return;

            DataRowView r = oBrowse.ActiveRecord.DataItem as DataRowView;
            Sua_Mau(r.Row, ActionTask.Edit);
            r.Row.Table.AcceptChanges();
        }

        /// <summary>
        /// Runs the add or edit dialog for one row and, on confirm, saves it. The dialog works on a
        /// one-row clone, so the grid row changes only after OK; oldData is captured first so an
        /// edit can be matched against the stored values.
        /// </summary>
        private bool Sua_Mau(DataRow row, ActionTask mode)
        {
            var oldData = row.ItemArray;
            DataTable one = row.Table.Clone();
            one.Rows.Add(row.ItemArray);

            // Titles are "Them" or "Sua" when M_LAN is "V", and otherwise "New" or "Edit".
            string funcName = "Them";
            if (JalroTra.StartupBase.M_LAN == "V")
            {
                if (mode == ActionTask.Edit)
                    funcName = "Sua";
            }
            else
            {
                if (mode == ActionTask.Edit)
                    funcName = "Edit";
                else
                    funcName = "New";
            }

            GlqtttnTT156F f7 = new GlqtttnTT156F();
            f7.DataContext = one;
            f7.Title = funcName;
            f7.Mode = mode;
            // The whole table goes to the dialog as ReportDataTemplate, and CheckCode lets it
            // reject a ma_so already in the grid.
            f7.ReportDataTemplate = row.Table; 
            f7.CodeIsExisted = new GlqtttnTT156F.ValidateCode(CheckCode);
            if (!f7.ShowDialog())            
                return false;                

            // When txtKind holds 3, tu_nhap and tu_nhap2 get their captions (tu_nhap2 gets
            // "Manual"); otherwise both are cleared. These two columns are skipped by every SQL
            // builder below.
            one.Rows[0]["tu_nhap"] = f7.txtKind.Text.Trim() == "3" ? "Tự nhập" : "";
            one.Rows[0]["tu_nhap2"] = f7.txtKind.Text.Trim() == "3" ? "Manual" : "";
            // ma_so1 follows ma_so on each save, and date, time, user_id and user_name record the
            // latest change.
            one.Rows[0]["ma_so1"] = one.Rows[0]["ma_so"];
            one.Rows[0]["date"] = JalroTra.Sys.User.Date;
            one.Rows[0]["time"] = JalroTra.Sys.User.Time;
            one.Rows[0]["user_id"] = JalroTra.Sys.User.M_User_Id;
            one.Rows[0]["user_name"] = JalroTra.Sys.User.M_User_Name;
            
            // Only an add fills the creation stamps date0 to user_name0, so edits keep the
            // original creator.
            if (mode == ActionTask.Add)
            {
                one.Rows[0]["date0"] = JalroTra.Sys.User.Date;
                one.Rows[0]["time0"] = JalroTra.Sys.User.Time;
                one.Rows[0]["user_id0"] = JalroTra.Sys.User.M_User_Id;
                one.Rows[0]["user_name0"] = JalroTra.Sys.User.M_User_Name;
            }
            // Copying back before the write means the grid shows the stamped values; in edit mode
            // this overwrites the grid row, while oldData still holds the prior values.
            row.ItemArray = one.Rows[0].ItemArray;

            // Both writes go to dmmaubcct; the update uses oldData as the old side of its
            // comparison.
            if (mode == ActionTask.Add)
                InsertData(one.Rows[0], "dmmaubcct");
            else
                UpdateDataChanged(oldData, one.Rows[0]);
            return true;
        }

        /// <summary>
        /// Reloads rows from the database and keeps the same record position. For example, with
        /// record 9 active and 5 rows after reload, position 4 becomes active; with no rows nothing
        /// is activated.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int active = 0;
            if (oBrowse.ActiveRecord != null)
                active = oBrowse.ActiveRecord.Index;

            DataTable data = GetTemplate();
            if (data == null)
                return;
            oBrowse.DataGrid.DataSource = data.DefaultView;

            if (active >= oBrowse.DataGrid.Records.Count)           
                active = oBrowse.DataGrid.Records.Count - 1;
            
            if (oBrowse.DataGrid.Records.Count > 0)            
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[active];
        }

        /// <summary>
        /// Applies one XamNumericEditor style to stt, in_ck and bold in the first field layout,
        /// with the mask given here, the thread culture current at layout time as format provider,
        /// and a blank prompt character so empty digit slots show as spaces.
        /// </summary>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // Khử định dạng mặc định, load unmasked value
            XamDataGrid grid = sender as XamDataGrid;
            System.Windows.Style ms = new System.Windows.Style(typeof(XamNumericEditor));
            System.Windows.Setter st0 = new System.Windows.Setter(XamMaskedEditor.MaskProperty, "{double:-16.0}");
            System.Windows.Setter st1 = new System.Windows.Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            System.Windows.Setter st2 = new System.Windows.Setter(XamMaskedEditor.PromptCharProperty, ' ');
            ms.Setters.Add(st0);
            ms.Setters.Add(st1);
            ms.Setters.Add(st2);

            grid.FieldLayouts[0].Fields["stt"].Settings.EditorStyle = ms;
            grid.FieldLayouts[0].Fields["in_ck"].Settings.EditorStyle = ms;
            grid.FieldLayouts[0].Fields["bold"].Settings.EditorStyle = ms;
        }
        /// <summary>
        /// Builds and runs an INSERT from the row. Columns whose value is null, DBNull or of type
        /// byte[] are left out, as are tu_nhap, tu_nhap2, user_name and user_name0, so an unset id
        /// is not sent. If no column remains, nothing runs.
        /// </summary>
        public static void InsertData(DataRow newData, string tableName)
        {
            if (tableName == null || tableName == "")
                return;
            CultureInfo userCulInfo = Thread.CurrentThread.CurrentCulture;
            // With en-US as the current culture, numbers format with a dot: decimal 1234.5 becomes
            // 1234.5 rather than 1234,5. The user's culture is restored at the end.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            #region Create commandText for local and foreign database

            int numCols = newData.Table.Columns.Count;
            string commandText = "";
            object newValue = "";
            Type dataType;
            string value;
            string insFid = "";
            string insLid = "";
            string insBid = "";
            newValue = "";
            try
            {
                for (int i = 0; i < numCols; i++)
                {
                    newValue = newData[i];
                    value = newData.Table.Columns[i].ColumnName;
                    dataType = newData.Table.Columns[i].DataType;
                    if (value == "tu_nhap" || value == "tu_nhap2")
                        continue;
                    if (value == "user_name" || value == "user_name0")
                        continue;

                    // Each kept column adds its bracketed name and its literal in the same step,
                    // so the two comma lists stay aligned.
                    if (dataType != typeof(Byte[]) && newValue != null && !(newValue is DBNull))
                    {
                        insLid += ",[" + value + "]";
                        if (dataType == typeof(DateTime))
                        {
                            // Dates are written as month abbreviation, day and year only, so the
                            // time of day is dropped.
                            insBid = insBid + ",'" + ((DateTime)newValue).ToString("MMM dd yyyy", new CultureInfo("en-US")) + "'";

                        }
                        else if (dataType == typeof(Int32) 
                                || dataType == typeof(Decimal)
                                || dataType == typeof(double))
                        {
                            string tmp = newValue.ToString().Trim();
                            if (tmp == "") tmp = "0";
                            insBid = insBid + "," + tmp;
                        }
                        else
                        {
                            // Other types go as N'' Unicode strings with quotes doubled, so O'B is
                            // sent as N'O''B'.
                            insBid = insBid + ",N'" + newValue.ToString().Replace("'", "''") + "'";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            #endregion

            // Substring(1) drops the leading comma from each list.
            if (insBid != "")
            {
                commandText = "INSERT INTO " + tableName + "("
                    + insLid.Substring(1)
                    + ") VALUES("
                    + insBid.Substring(1) + ")";

                JalroTra.Sql.ExcuteNonQuery(new SqlCommand(commandText));                
            }

            Thread.CurrentThread.CurrentCulture = userCulInfo;
        }

        /// <summary>
        /// Builds an UPDATE of dmmaubcct whose SET lists only the columns whose value differs
        /// between oldData and the new row, skipping tag, tu_nhap, tu_nhap2, user_name and
        /// user_name0. The WHERE clause matches all old values, or just the id when the row has a
        /// positive one. Nothing runs when no column changed.
        /// </summary>
        public static void UpdateDataChanged(Object[] oldData, DataRow newData)
        {
            CultureInfo userCulInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            Object[] newRecordData = newData.ItemArray;
            int numCols = newData.Table.Columns.Count;
            string[] notTo = {"tag", "tu_nhap", "tu_nhap2", "user_name", "user_name0"};
            string localTo = "";
            string localWhere = "";
            string colName = "";
            
            #region Create commandText for local and foreign database
            object oldCell = "", newCell = "";
            try
            {
                for (int i = 0; i < numCols; i++)
                {
                    oldCell = oldData[i];
                    newCell = newRecordData[i];
                    colName = newData.Table.Columns[i].ColumnName;
                    Type dataType = newData.Table.Columns[i].DataType;
                    if (notTo.Any(x => x == colName))
                        continue;
                    // A row with no stored id is matched by its other columns, so id is left out
                    // of both clauses.
                    if (colName == "id" && (oldCell == null || oldCell is DBNull))
                        continue;
                    #region set local update string
                    // DBNull equals DBNull, so a column that is null on both sides adds nothing to
                    // SET.
                    if (!oldCell.Equals(newCell))
                    {
                        if (newCell!=null && !(newCell is DBNull) && (dataType == typeof(DateTime)))
                        {
                            // Dates use the zh-CN short date pattern, year first with slashes, and
                            // lose the time of day.
                            localTo += "," + colName + "='" + ((DateTime)newCell).ToString("d", new CultureInfo("zh-CN")) + "'";
                        }
                        else if (dataType == typeof(Int32) || dataType == typeof(decimal) || dataType == typeof(Double))
                        {
                            // A cleared number is written as 0 and a cleared text as an empty
                            // string, never as NULL.
                            if (newCell == null || newCell is DBNull) newCell = 0;

                            string tmp = newCell.ToString().Trim();
                            if (tmp == "") tmp = "0";
                            localTo += "," + colName + "=" + tmp;
                        }
                        else
                        {
                            if (newCell == null || newCell is DBNull) newCell = "";
                            localTo += "," + colName + "=N'" + newCell.ToString().Replace("'", "''") + "'";
                        }
                    }
                    #endregion
                    #region set local where string
                    
                    // The WHERE clause gets every kept column, changed or not, built from the old
                    // value; null old values match with IS NULL.
                    if (oldCell == null || oldCell is DBNull)
                        localWhere = localWhere + " AND " + colName + " IS NULL";
                    else 
                    {
                        if (dataType == typeof(DateTime))
                        {
                            localWhere += " AND " + colName + "='" + ((DateTime)oldCell).ToString("d", new CultureInfo("zh-CN")) + "'";
                        }
                        else if (dataType == typeof(Int32) || dataType == typeof(decimal) || dataType == typeof(Double))
                        {
                            string tmp = oldCell.ToString().Trim();
                            if (tmp == "") tmp = "0";
                            localWhere += " AND " + colName + "=" + tmp;
                        }
                        else
                        {
                            localWhere += " AND " + colName + "=N'" + oldCell.ToString().Replace("'", "''") + "'";
                        }
                    }
                    #endregion
                        
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            #endregion

            if (localTo != "")
            {
                #region Update local
                // The cast needs id to be an Int32 column. For example, id 42 turns the WHERE into
                // id = 42 and discards the value-by-value match; id 0 or DBNull keeps that match,
                // after Substring(5) has removed the leading " AND ".
                int dmld_id = newData["id"] is DBNull ? 0 : (int)newData["id"];
                localTo = "UPDATE dmmaubcct SET "
                    + localTo.Substring(1);
                localWhere = localWhere.Substring(5);
                if (dmld_id > 0)
                    localWhere = string.Format("id = {0}", dmld_id);
                localTo = localTo + " WHERE " + localWhere;
                SqlCommand cmd = new SqlCommand(localTo);
                JalroTra.Sql.ExcuteNonQuery(cmd);
                #endregion                
            }
            Thread.CurrentThread.CurrentCulture = userCulInfo;
        }        

        /// <summary>
        /// Builds and runs a DELETE whose WHERE lists every column of the row except tu_nhap,
        /// tu_nhap2, user_name and user_name0, so every stored row with those same values is
        /// removed. Non-null byte[] columns add no condition.
        /// </summary>
        public static void DeleteData(DataRow rec, string tableName)
        {
            if (tableName == null || tableName == "")
                return;
            CultureInfo userCulInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            int numCols = rec.Table.Columns.Count;
            string commandText = "", LocalWhere = "";
            string celValue, colName = "";
            object oldCell = "";
            try
            {
                for (int i = 0; i < numCols; i++)
                {
                    oldCell = rec[i];
                    colName = rec.Table.Columns[i].ColumnName;

                    string[] notTo = { "tu_nhap", "tu_nhap2", "user_name", "user_name0" };
                    if (notTo.Any(x => x == colName))
                        continue;

                    Type dataType = rec.Table.Columns[i].DataType;
                    if (oldCell == null || oldCell is DBNull)
                        LocalWhere = LocalWhere + " AND [" + colName + "] IS NULL";
                    else if (dataType != typeof(Byte[]))
                    {
                        if (dataType == typeof(DateTime))
                        {
                            // Both sides are reduced to the date: the column goes through style
                            // 107 text back to a date and is compared with a month-day-year
                            // string, so stored times do not block the match.
                            LocalWhere += " AND " + "CONVERT(SmallDateTime, CONVERT(CHAR(12), [" + colName + "], 107))" + " ='" + ((DateTime)oldCell).ToString("MMM dd yyyy", new CultureInfo("en-US")) + "'";
                        }
                        else if (dataType == typeof(Int32) || dataType == typeof(decimal) || dataType == typeof(Double))
                        {
                            string tmp = oldCell.ToString().Trim();
                            if (tmp == "") tmp = "0";
                            LocalWhere += " AND [" + colName + "]=" + tmp;
                        }
                        else
                        {
                            // RTRIM on the column and TrimEnd on the value let char columns padded
                            // with spaces still match.
                            LocalWhere += " AND RTRIM([" + colName + "])=N'" + oldCell.ToString().TrimEnd().Replace("'", "''") + "'";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Substring(5) drops the leading " AND " before the conditions are joined.
            commandText = "DELETE FROM " + tableName;
            LocalWhere = LocalWhere.Substring(5);
            commandText = commandText + " WHERE " + LocalWhere;

            JalroTra.Sql.ExcuteNonQuery(new SqlCommand(commandText));

            Thread.CurrentThread.CurrentCulture = userCulInfo;
        }        
    }
}

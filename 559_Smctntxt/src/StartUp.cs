/*
 * Shows the rows of a stored procedure in a browse dialog, makes the stt_ctntxt column editable,
 * and writes each edited row back to the dmct table. Run builds a fresh instance and calls Show,
 * which reads the command row for the menu id, runs the procedure, picks the column list by
 * language, opens the dialog and hooks the grid events. When a record is activated its cell values
 * are copied into the static arraySeletedCells. When that record is deactivated, UpdateDataChanged
 * compares the copy with the current cells and builds an UPDATE. Ctrl+R reruns the same command
 * and rebinds the grid, trying to keep the active row position.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using DalnoLio;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.Threading;

namespace Smctntxt
{
    class StartUp : DalnoLio.StartupBase
    {
        /// <summary>
        /// Selects the browse column list; Show sets it to 1 before choosing, so the Vbrowse1 or
        /// Ebrowse1 list is used.
        /// </summary>
        private static Int32 KindStyleReport = -1;
        private System.Data.DataSet dsSmctntxt = null;
        System.Data.DataRow drCommandInfo = null;
        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private String[] sFieldArrays;
        public static String Ma_nt0 = "VND", ReportID = "", ReportGroup = "";
        System.Data.SqlClient.SqlCommand cmdQuery = null;
        /// <summary>
        /// Static snapshot of the active record's cell values, shared by every StartUp instance; it
        /// pairs each RecordActivated with the following RecordDeactivating.
        /// </summary>
        static Object[] arraySeletedCells;
        public override void Run()
        {
            StartupBase.Namespace = "Smctntxt";
            // Show runs on this new instance, so the dataset, command and browse form are fields
            // of that object rather than of the caller.
            StartUp start = new StartUp();
            start.Show(StartupBase.Menu_Id);
        }

        private void Show(String id)
        {
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            // A missing or empty command row leaves the method without opening anything.
            if (drCommandInfo != null && drCommandInfo.ItemArray.Length != 0)
            {
                ReportID = drCommandInfo["rep_file"].ToString();
                // The command has no parameters and is kept in cmdQuery so that the Ctrl+R handler
                // can run the same procedure again.
                cmdQuery = new System.Data.SqlClient.SqlCommand(drCommandInfo["store_proc"].ToString());
                cmdQuery.CommandType = System.Data.CommandType.StoredProcedure;

                this.dsSmctntxt = DalnoLio.Sql.ExcuteReader(cmdQuery);
                // The dialog opens only when the procedure returns at least one table; only
                // Tables[0] is displayed.
                if (this.dsSmctntxt != null && this.dsSmctntxt.Tables.Count > 0)
                {
                    KindStyleReport = 1;
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        // The browse list is pipe-separated; for example, "a|b|c" gives three
                        // entries and sorts the grid by "a".
                        if (KindStyleReport == 1)
                            sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                        else
                            sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                    }
                    else
                    {
                        if (KindStyleReport == 1)
                            sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                        else
                            sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                    }
                    // Splitting an empty string still yields one empty element, so index 0 always
                    // exists.
                    var sortMemberPath = this.sFieldArrays[0];
                  
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, this.dsSmctntxt.Tables[0].DefaultView, sortMemberPath);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    this.oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(this.DataGrid_RecordActivated);
                    this.oBrowse.DataGrid.RecordDeactivating += new EventHandler<RecordDeactivatingEventArgs>(this.DataGrid_RecordDeactivating);
                    this.oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(this.DataGrid_FieldLayoutInitialized);
                    // Language
                    this.oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "Smctntxt_0";
                    // ShowDialog blocks until the browse form closes, and the grid handlers fire
                    // while it is open.
                    oBrowse.ShowDialog();
                }
            }
 
        }
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            var grid = sender as Infragistics.Windows.DataPresenter.XamDataGrid;
            // The decimal count comes from the M_IP_TIEN option; if GetFormatDecimal returns "2",
            // the mask is {double:-2.2}.
            String mask = "{" + String.Format("double:-2.{0}", LorlaNor.SysFunc.GetFormatDecimal((String)DalnoLio.StartupBase.SysObj.GetOption("M_IP_TIEN"))) + "}";
            
            var editorStyle = new Style(typeof(XamNumericEditor));
            var setterMask = new Setter(XamMaskedEditor.MaskProperty, mask);
            // Numbers are formatted with whatever culture the thread has when the layout is
            // initialized.
            var setterformatProvider = new Setter(ValueEditor.FormatProviderProperty, System.Threading.Thread.CurrentThread.CurrentCulture);
            // A space as the prompt character shows unfilled mask positions as blanks.
            var promptsCount = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            editorStyle.Setters.Add(setterMask);
            editorStyle.Setters.Add(setterformatProvider);
            editorStyle.Setters.Add(promptsCount);
            // The numeric style and editing apply only to the stt_ctntxt field of the first field
            // layout.
            grid.FieldLayouts[0].Fields["stt_ctntxt"].Settings.EditorStyle = editorStyle;
            grid.FieldLayouts[0].Fields["stt_ctntxt"].Settings.AllowEdit = true;
        }
        private void DataGrid_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            var drvNew = e.Record as Infragistics.Windows.DataPresenter.DataRecord;
            // The snapshot still holds the values captured when this record was activated, so any
            // edits made since then appear as differences.
            this.UpdateDataChanged(arraySeletedCells, drvNew);
        }
        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var drv = e.Record as Infragistics.Windows.DataPresenter.DataRecord;

            // The array is sized once, from the first activated record, and every later record is
            // assumed to have the same cell count.
            if (arraySeletedCells == null)
                arraySeletedCells = new Object[drv.Cells.Count];
            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = drv.Cells[i].Value;
        }
        
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns the stored command and replaces the dataset the grid is bound to.
            this.dsSmctntxt = DalnoLio.Sql.ExcuteReader(cmdQuery);

            if (this.dsSmctntxt != null && this.dsSmctntxt.Tables.Count > 0)
            {
                int index=0;
                // The active row's position is remembered so that it can be restored after the
                // grid is rebound.
                if(this.oBrowse.DataGrid.ActiveRecord != null)
                    index = this.oBrowse.DataGrid.ActiveRecord.Index;
                this.oBrowse.DataGrid.DataSource = this.dsSmctntxt.Tables[0].DefaultView;
                // The position is clamped to the new row count; for example, index 10 with 8 new
                // rows becomes 7. An empty result gives -1, and the lookup for -1 fails inside the
                // try block.
                if (index >= this.oBrowse.DataGrid.Records.Count)
                    index = this.oBrowse.DataGrid.Records.Count - 1;
                // Queued at Background priority so that the grid builds records for the new source
                // before the active record is set.
                this.oBrowse.frmBrw.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            try
                            {
                                this.oBrowse.DataGrid.ActiveRecord = this.oBrowse.DataGrid.Records[index];
                            }
                            catch (Exception) { }
                        }),
                        System.Windows.Threading.DispatcherPriority.Background);
            }
        }
        /// <summary>
        /// Builds "UPDATE dmct SET changed columns WHERE original values" for one record and runs
        /// it only when at least one column changed.
        /// </summary>
        private void UpdateDataChanged(Object[] oldData, Infragistics.Windows.DataPresenter.DataRecord newData)
        {
            CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            // Switches the thread to en-US while values are converted with ToString; the caller's
            // culture is restored at the end.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            Int32 i, iColumn;
            iColumn = newData.Cells.Count;
            String sqlWhereClause = "";
            String sqlSetClause = "";
            System.Data.SqlClient.SqlCommand cmdUpdate = new System.Data.SqlClient.SqlCommand();
            String paramName;

            Object dataOrginal = "", dataNew = "";
            Type type;
            String fieldName = "";
            try
            {
                for (i = 0; i < iColumn; i++)
                {
                    dataOrginal = oldData[i];
                    dataNew = newData.Cells[i].Value;
                    fieldName = ((Infragistics.Windows.DataPresenter.FieldItem)newData.Cells[i].Field).Name;
                    type = newData.Cells[i].Field.DataType;

                    // Columns whose snapshot value is null, and the tag column, are left out of
                    // both the SET and the WHERE clauses; a DBNull value is not null, so it passes
                    // this check.
                    if (dataOrginal != null && !(fieldName == "tag"))
                    {
                        if (!dataOrginal.Equals(dataNew))
                        {
                            // A new value of null or DBNull is written as a literal NULL.
                            if (dataNew != null && !(dataNew is System.DBNull))
                            {
                                if (type == typeof(DateTime))
                                {
                                    // Parameter names follow the count of parameters already
                                    // added, so they run @p0, @p1 and so on across both clauses.
                                    paramName = "@p" + cmdUpdate.Parameters.Count;
                                    cmdUpdate.Parameters.AddWithValue(paramName, ((DateTime)dataNew).Date);
                                    sqlSetClause += "," + fieldName + "=" + paramName;
                                }
                                else if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                                {
                                    String str = dataNew.ToString().Trim();
                                    // A blank numeric value is stored as NULL, and the grid cell
                                    // is also set to DBNull.
                                    if (str == "")
                                    {
                                        str = "NULL";
                                        newData.Cells[i].Value = System.DBNull.Value;
                                    }
                                    else
                                    {
                                        paramName = "@p" + cmdUpdate.Parameters.Count;
                                        cmdUpdate.Parameters.AddWithValue(paramName, dataNew);
                                        str = paramName;
                                    }
                                    sqlSetClause += "," + fieldName + "=" + str;
                                }
                                else
                                {
                                    paramName = "@p" + cmdUpdate.Parameters.Count;
                                    cmdUpdate.Parameters.AddWithValue(paramName, dataNew.ToString());
                                    sqlSetClause += "," + fieldName + "=" + paramName;
                                }
                            }
                            else
                                sqlSetClause += "," + fieldName + "= NULL";
                        }

                        // An original DBNull becomes an IS NULL test, except for stt_ctntxt.
                        if (dataOrginal == null || dataOrginal is System.DBNull)
                        {
                            if (!fieldName.Equals("stt_ctntxt"))
                            {
                                sqlWhereClause += " AND " + fieldName + " IS NULL";
                                continue;
                            }
                        }
                        // stt_ctntxt is never part of the WHERE clause, so the row is matched only
                        // by the original values of the other columns.
                        if (!fieldName.Equals("stt_ctntxt"))
                        {
                            if (type == typeof(DateTime))
                            {
                                paramName = "@p" + cmdUpdate.Parameters.Count;
                                cmdUpdate.Parameters.AddWithValue(paramName, ((DateTime)dataOrginal).Date);
                                sqlWhereClause += " AND " + fieldName + "=" + paramName;
                            }
                            else if (type == typeof(int) || type == typeof(decimal) || type == typeof(double))
                            {
                                String str = dataOrginal.ToString().Trim();
                                // A blank original numeric value is matched as the literal 0.
                                if (str == "")
                                    str = "0";
                                else
                                {
                                    paramName = "@p" + cmdUpdate.Parameters.Count;
                                    cmdUpdate.Parameters.AddWithValue(paramName, dataOrginal);
                                    str = paramName;
                                }
                                sqlWhereClause += " AND " + fieldName + "=" + str;
                            }
                            else
                            {
                                paramName = "@p" + cmdUpdate.Parameters.Count;
                                cmdUpdate.Parameters.AddWithValue(paramName, dataOrginal.ToString());
                                sqlWhereClause += " AND " + fieldName + "=" + paramName;
                            }
                        }
                    }
           }
            }
            catch (Exception ex)
            {
                // An error is shown to the user, and the clauses built up to that point are still
                // used below.
                MessageBox.Show(ex.Message);
            }
            // If stt_ctntxt is the first cell and changes from 1 to 3, with ma_ct "A" next, the
            // command becomes UPDATE dmct SET stt_ctntxt=@p0 WHERE ma_ct=@p1.
            if (sqlSetClause != "")
            {
                // Substring(1) removes the leading comma from the SET clause.
                sqlSetClause = "UPDATE dmct SET " + sqlSetClause.Substring(1);
                // Substring(5) removes the leading " AND " from the WHERE clause.
                sqlWhereClause = sqlWhereClause.Substring(5);
                sqlSetClause = sqlSetClause + " WHERE " + sqlWhereClause;
                cmdUpdate.CommandText = sqlSetClause;
                DalnoLio.Sql.ExcuteNonQuery(cmdUpdate);
            }
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
        }
    }
}

/*
 * Looks up a command definition for the current menu id, runs its stored procedure and shows the
 * first result table in a modal browse grid. When a grid record becomes active, its cell values
 * are copied into a shared static snapshot. When the record is left, the snapshot is compared with
 * the current cells, and changed columns are written back with a parameterized UPDATE on dmkho
 * that finds the row by its old values. Ctrl+R reruns the same query and puts the cursor back on
 * the same row position. Only the stt_ntxt column is made editable, with a numeric mask.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Helpers;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;


namespace Inkhontxt
{
    class StartUp : StartupBase
    {
        public static string Ma_nt0 = "VND";
        public static string ReportID = "";
        public static string ReportGroup = "";

        #region Run Step 01
        DataSet dsInkhontxt;
        DataRow drCommandInfo;

        FormBrowse oBrowse;
        static int KindStyleReport = -1;
        string[] sFieldArrays;

        SqlCommand cmdQuery;
        /// <summary>
        /// Static snapshot of the active record's values before editing. It is sized once, on the
        /// first activation, to that record's cell count and reused afterwards; UpdateDataChanged
        /// compares against it.
        /// </summary>
        static object[] arraySeletedCells;
        #endregion Run Step 01
        #region Run Step 02
        /// <summary>
        /// Show runs on a new StartUp instance, so instance fields belong to that instance while
        /// the static fields are shared.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Inkhontxt"; // Chọn Project Tsr để cập nhật CVer vào, và đổi lại Namespace
            StartUp oStart = new StartUp();
            oStart.Show(StartupBase.Menu_Id);
        }

        private void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, id);

            // With no command row for the menu id, the method returns and no window is shown.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;
            ReportID = drCommandInfo["rep_file"].ToString();

            //Dataset for browse
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;

            dsInkhontxt = SysObj.ExcuteReader(cmdQuery);
            if (dsInkhontxt == null || dsInkhontxt.Tables.Count == 0) return;
            // KindStyleReport is set to 1 just before the branch below, so one of the "browse1"
            // column lists is picked. M_LAN "V" selects the V-prefixed list and any other value
            // selects the E-prefixed list.
            KindStyleReport = 1;

            if (StartupBase.M_LAN.Equals("V"))
                if (KindStyleReport == 1)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()); 
                else 
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (KindStyleReport == 1)
                    sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            // The list is split on "|", and its first entry becomes the grid's key field; for
            // example "a|b|c" gives key "a".
            string strKey = sFieldArrays[0];
            oBrowse = new FormBrowse(StartupBase.SysObj, dsInkhontxt.Tables[0].DefaultView, strKey);

            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

            // The handlers are attached before ShowDialog, which blocks until the browse form
            // closes.
            oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
            oBrowse.DataGrid.RecordDeactivating += DataGrid_RecordDeactivating;
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
           
            oBrowse.frmBrw.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(drCommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            oBrowse.frmBrw.LanguageID = "Inkhontxt_0";
            oBrowse.ShowDialog();
        }

        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            var sender2 = sender as XamDataGrid;
            // The mask has the form "{double:-2.N}": a signed number with two integer digits and N
            // decimals. N comes from GetFormatDecimal applied to the M_IP_TIEN option.
            var maskFor2Dec = "{double:-2." + SysFunc.GetFormatDecimal((string)StartupBase.SysObj.GetOption("M_IP_TIEN")) + "}";
            var setter = new Style(typeof(XamNumericEditor));
            var setter1 = new Setter(XamMaskedEditor.MaskProperty, maskFor2Dec);
            var setter2 = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            var setter3 = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            setter.Setters.Add(setter1);
            setter.Setters.Add(setter2);
            setter.Setters.Add(setter3);
            // Only stt_ntxt receives this editor style and edit permission. The first field layout
            // is assumed to hold the bound table's columns.
            sender2.FieldLayouts[0].Fields["stt_ntxt"].Settings.EditorStyle = setter;
            sender2.FieldLayouts[0].Fields["stt_ntxt"].Settings.AllowEdit = true;
        }

        private void DataGrid_RecordDeactivating(object sender, RecordDeactivatingEventArgs e)
        {
            // Deactivating fires while the record still holds its edited values, so they can be
            // compared with the snapshot taken on activation.
            var obj = e.Record as DataRecord;
            UpdateDataChanged(arraySeletedCells, obj);
        }

        private void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var obj = e.Record as DataRecord;
            // Copies every cell value of the newly active record so later edits can be detected.
            if (arraySeletedCells == null)
                arraySeletedCells = new object[obj.Cells.Count];
            for (var i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = obj.Cells[i].Value;
        }

        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            dsInkhontxt = SysObj.ExcuteReader(cmdQuery);
            if (dsInkhontxt == null || dsInkhontxt.Tables.Count == 0) return;
            var indexElement = 0;

            // The active row index is saved before rebinding. It is clamped to the last record if
            // the new result is shorter.
            if (oBrowse.DataGrid.ActiveRecord != null) indexElement = oBrowse.DataGrid.ActiveRecord.Index;
            oBrowse.DataGrid.DataSource = dsInkhontxt.Tables[0].DefaultView;
            if (indexElement >= oBrowse.DataGrid.Records.Count) indexElement = oBrowse.DataGrid.Records.Count - 1;

            ((FormBrowse)oBrowse).frmBrw.Dispatcher.BeginInvoke(
            new Action(() => {
                try
                {
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[indexElement];
                }
                catch (Exception)
                { }
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        private static string AddParameter(List<SqlParameter> parameters, object value)
        {
            // Names come from the current count (@p0, @p1, and so on), so SET and WHERE parameters
            // in one command never share a name.
            var name = "@p" + parameters.Count;
            parameters.Add(new SqlParameter(name, value));
            return name;
        }

        private void UpdateDataChanged(object[] oldData, DataRecord newData)
        {
            var CultUfo = Thread.CurrentThread.CurrentCulture;
            // Switches the thread culture to en-US while the statement is built; the original
            // culture is restored at the end.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            var lenght = newData.Cells.Count;

            var text = "";
            var where = "";
            var parameters = new List<SqlParameter>();
            object custom = "", custom2 = "";
            object oldDa = custom2, newDat = custom;

            try
            {
                for (var i = 0; i < lenght; i++)
                {
                    oldDa = oldData[i];
                    newDat = newData.Cells[i].Value;
                    var key = newData.Cells[i].Field.Name;

                    Type colType = newData.Cells[i].Field.DataType;


                    // Columns with a null snapshot value, and the "tag" column, are left out of
                    // both SET and WHERE.
                    if (oldDa == null || key == "tag") continue;

                    if (!oldDa.Equals(newDat))
                    {
                        // A changed value that is null or DBNull is written as a literal NULL.
                        // Dates are stored without their time part, and other non-numeric values
                        // are sent as strings.
                        if (newDat != null && !(newDat is DBNull))
                        {
                            if (colType == typeof(DateTime))
                                text += "," + key + "=" + AddParameter(parameters, ((DateTime)newDat).Date);
                            else if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(double))
                            {
                                    var values = newDat.ToString().Trim();
                                    object paramValue = newDat;
                                    // A blank numeric value is stored as DBNull, and the grid cell
                                    // is cleared to match.
                                    if (values == "")
                                    {
                                        paramValue = DBNull.Value;
                                        newData.Cells[i].Value = DBNull.Value;
                                    }
                                    text += "," + key + "=" + AddParameter(parameters, paramValue);
                            }
                            else text += "," + key + "=" + AddParameter(parameters, newDat.ToString());
                        }
                        else
                            text += "," + key + "= NULL";
                    }


                    // The WHERE clause matches on every remaining column's old value except
                    // stt_ntxt. DBNull becomes IS NULL.
                    if ((oldDa == null || oldDa is DBNull)  && !(key.Equals("stt_ntxt")))
                        where += " AND " + key + " IS NULL";
                    else if (!key.Equals("stt_ntxt"))
                    {
                        if (colType == typeof(DateTime))
                            where += " AND " + key + "=" + AddParameter(parameters, ((DateTime)oldDa).Date);
                        else if (colType == typeof(int) || colType == typeof(decimal) || colType == typeof(double))
                        {
                            var values = oldDa.ToString().Trim();
                            object paramValue = oldDa;
                            // A blank old numeric value is matched as 0.
                            if (values == "") paramValue = 0;
                            where += " AND " + key + "=" + AddParameter(parameters, paramValue);
                        }
                        else where += " AND " + key + "=" + AddParameter(parameters, oldDa.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception shows its message and clears the SET text, so no update is sent.
                MessageBox.Show(ex.Message);
                text = "";
            }
            if (text != "")
            {
                // Substring(1) drops the leading comma and Substring(5) drops the leading " AND ".
                // For example, ",stt_ntxt=@p0" and " AND ma=@p1" give "UPDATE dmkho SET
                // stt_ntxt=@p0 WHERE ma=@p1".
                text = "UPDATE dmkho SET " + text.Substring(1);
                where = where.Substring(5);

                text += " WHERE " + where;

                Debug.WriteLine(text);

                var cmdUpdate = new SqlCommand(text);
                cmdUpdate.Parameters.AddRange(parameters.ToArray());
                SysObj.ExcuteNonQuery(cmdUpdate);
            }
            // Restores the culture saved at the start.
            Thread.CurrentThread.CurrentCulture = CultUfo;
        }
        #endregion Step 02

    }
}

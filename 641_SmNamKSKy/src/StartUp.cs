/*
 * This class runs the lock-date tool. Run looks up the menu's command row, loads dmstt into the
 * shared table dt and shows the main date dialog bound to it. From that dialog, CalSd11 executes
 * the command's stored procedures with the chosen date. Ks_theo_ct opens a browse of dmct rows
 * with a checkbox column named tag, where Ctrl+A, Ctrl+U and Space change the ticks and F3 writes
 * a new date to every ticked row. Every handler shares the static fields, so Run must set
 * CommandInfo and dt before anything else is called.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using LordeVik;
using JalroTra;
using SmErrorLib;

namespace SmNamKSKy
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// This is the command row for Menu_Id. It supplies the window titles (bar and bar2), the
        /// store_proc list and the browse layout names.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Only Rows[0] is read or updated. Its ngay_ks is the main lock date and the fallback
        /// default in F3.
        /// </summary>
        public static DataTable dt;
        /// <summary>
        /// The current browse is replaced on each Ks_theo_ct call, and the handlers below reach the
        /// grid through it.
        /// </summary>
        public static FormBrowse oBrowse;
        private static object[] arraySeletedCells;
        /// <summary>
        /// This holds the browse rows. Grid edits reach it through record Update, and F3 selects
        /// the ticked rows from its first table.
        /// </summary>
        private static DataSet DsTrans;

        #region public override void Run()

        public static string sqlTableName = "dmstt";
        public static string SqlTableKey = "stt_rec";
        /// <summary>
        /// These are comma-separated column names handed to the row update together with the key
        /// column.
        /// </summary>
        public static string SqlNonUpdate = "stt_rec,ngay_dn,ngay_ky1,ngay_ks_ky";
        public static string currentSqlTableKeyValue = "2320";
        /// <summary>
        /// With the defaults, Run's query becomes " Select * from dmstt".
        /// </summary>
        public static string SqlTableObjectName = "*";
        public static string TableName = "dmstt";

        public override void Run()
        {
            Namespace = "SmNamKSKy";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // A missing command row stops the tool before any data is loaded.
                if (CommandInfo == null)
                {
                    // With no command found, the tool exits unless it is hosted in the ZalnoVel
                    // process, where only this run returns.
                    ExMessageBox.Show(605, SysObj, "Chưa khai báo command hoặc command ngầm định sai!",
                           "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }
                SqlCommand cmd = new SqlCommand(" Select " + SqlTableObjectName + " from " + sqlTableName);
                dt = SysObj.ExcuteReader(cmd).Tables[0];
                // An empty table shows no dialog, and Run returns without a message.
                if (dt != null && dt.Rows.Count > 0)
                {
                    // When M_LAN is V the title comes from bar, otherwise from bar2; the same rule
                    // is used for every window here.
                    var f = new FrmNamKSKy();
                    ((Window)f).Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    ((FrameworkElement)f).DataContext = dt;
                    SysFunc.LoadIcon((Window)f);
                    f.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion public override void Run()

        #region public static void CalSd11(DateTime KDate)

        public static void CalSd11(DateTime KDate)
        {
            // A blank or whitespace-only store_proc runs nothing.
            if (!string.IsNullOrEmpty(CommandInfo["store_proc"].ToString().Trim()))
            {
                // Procedure names are separated by semicolons, and each becomes an Exec with the
                // date as an eight-digit yyyyMMdd literal, all sent in one batch. For example,
                // "p1;p2" becomes "Exec p1 'yyyyMMdd';Exec p2 'yyyyMMdd';" with the date filled
                // in.
                string[] tmp = CommandInfo["store_proc"].ToString().Split(';');
                string exec = "";
                for (int i = 0; i < tmp.Length; i++)
                {
                    exec = exec + "Exec " + tmp[i] + " '" + string.Format("{0:yyyyMMdd}", KDate) + "';";
                }
                var sqlCmdUp = new SqlCommand(exec);
                SysObj.ExcuteNonQuery(sqlCmdUp);
            }
        }

        #endregion public static void CalSd11(DateTime KDate)

        public static void Ks_theo_ct()
        {
            SqlCommand command = new SqlCommand();
            // tag is 0 where a document's ngay_ks already equals the main date and 1 otherwise, so
            // the other documents start ticked. A NULL ngay_ks fails the comparison and also gets
            // 1.
            command.CommandText = "SELECT " +
                                    "CASE WHEN ngay_ks = @ngay_ks THEN cast( 0 as Bit) ELSE cast( 1 as Bit) END AS tag," +
                                    "ma_ct, " +
                                    "ten_ct, " +
                                    "ten_ct2, " +
                                    "ngay_ks " +
                                    "FROM dmct " +
                                    "order by stt ";
            command.Parameters.Add("@ngay_ks", SqlDbType.SmallDateTime).Value = dt.Rows[0]["ngay_ks"];
            DsTrans = SysObj.ExcuteReader(command);

            oBrowse = new FormBrowse(SysObj, DsTrans.Tables[0].DefaultView, GetTableShow());
            oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
            oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
            // Editing is switched off for the whole grid, and DataGrid_FieldLayoutInitialized
            // turns it back on for the tag column only.
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

            ((Window)oBrowse.frmBrw).Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            ((Form)oBrowse.frmBrw).LanguageID = Namespace + "_2";
            oBrowse.ShowDialog();
        }

        private static void oBrowse_F3(object sender, EventArgs e)
        {
            // Ending edit mode and committing the active record pushes a pending checkbox change
            // into DsTrans before the ticked rows are selected.
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            DataRow[] dr = DsTrans.Tables[0].Select("tag = 1");
            // When nothing is ticked, a message is shown and no date is asked for.
            if (dr.Count() == 0)
            {
                ExMessageBox.Show(610, SysObj, "Chưa chọn chứng từ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            FrmNamKSKy_CT f = new FrmNamKSKy_CT();
            ((Window)f).Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            // The dialog starts from the active row's ngay_ks and falls back to the main date when
            // there is no active row or its value is NULL.
            if (oBrowse.ActiveRecord != null && (oBrowse.ActiveRecord.DataItem as DataRowView)["ngay_ks"] != DBNull.Value)
            {
                f.TxtDateTime.Value = (oBrowse.ActiveRecord.DataItem as DataRowView)["ngay_ks"];
            }
            else
            {
                f.TxtDateTime.Value = dt.Rows[0]["ngay_ks"];
            }
            f.ShowDialog();
            if (f.isOk)
            {
                // Each ticked row is updated in dmct by ma_ct. The in-memory row changes only when
                // the database reports at least one row updated, so the grid shows saved values.
                // Cancelling the dialog changes nothing.
                for (int i = 0; i < dr.Length; i++)
                {
                    DataRow newRow = dr[i].Table.NewRow();
                    newRow.ItemArray = dr[i].ItemArray;
                    newRow["ngay_ks"] = f.TxtDateTime.dValue;

                    if (ListFunc.updateRowInDatabaseByKey("dmct", "ma_ct", dr[i], newRow, SysObj) > 0)
                    {
                        dr[i]["ngay_ks"] = f.TxtDateTime.dValue;
                    }
                }
            }
        }
        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // The keyboard state is read directly rather than e.Key. With Ctrl, A ticks every row
            // and U clears every row; Space with no modifier flips the active row.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                // Ctrl + A
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.A))
                    SelectAll(true);
                // Ctrl + U
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.U))
                    SelectAll(false);
            }
            // Space
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None && System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Space))
                SelectEntry();
        }
        private static void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                // Each record's tag is set, its edit ended and the record committed, so the ticks
                // reach DsTrans.
                DataRecord record = oBrowse.DataGrid.Records[i] as DataRecord;
                record.Cells["tag"].Value = tag;
                record.Cells["tag"].EndEditMode();
                record.Update();
            }
        }

        private static void SelectEntry()
        {
            var r = oBrowse.DataGrid.ActiveRecord as DataRecord;
            // A missing active record, or one that is not a data record, is ignored.
            if (r == null || r.RecordType != RecordType.DataRecord) return;
            var cell = r.Cells["tag"];
            // A null or DBNull tag becomes false. Otherwise the value flips: true maps to 1, and 1
            // == 0 gives false, while false gives true.
            if (cell.Value == null || cell.Value is DBNull) cell.Value = false;
            else cell.Value = ((bool)cell.Value ? 1 : 0) == 0;
        }
        private static void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            // The array is sized once, from the first activated record, and each later activation
            // overwrites it with that record's cell values.
            if (arraySeletedCells == null)
                arraySeletedCells = new object[record.Cells.Count];

            for (int i = 0; i < arraySeletedCells.Length; i++)
            {
                arraySeletedCells[i] = record.Cells[i].Value;
            }
        }
        private static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            // The tag column in the first field layout is edited as a bool through a checkbox
            // editor.
            Field tagField = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            tagField.Settings.EditAsType = typeof(bool);
            tagField.Settings.EditorType = typeof(XamCheckEditor);
            tagField.Settings.AllowEdit = true;
        }

        /// <summary>
        /// Get Table Name View
        /// </summary>
        /// <returns>Table Name View</returns>
        public static string GetTableShow()
        {
            // This reads the M_LAN option from SysObj. V in any letter case picks Vbrowse1, and
            // anything else picks Ebrowse1.
            string tableShow = String.Empty;
            string mLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (mLan.ToUpper())
            {
                case "V":
                    tableShow = CommandInfo["Vbrowse1"].ToString();
                    break;
                default:
                    tableShow = CommandInfo["Ebrowse1"].ToString();
                    break;
            }
            return tableShow;
        }

    }
}

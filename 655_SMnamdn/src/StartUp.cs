/*
 * Starts the module and holds the state that the dialog and the browse grid share. Run loads the
 * command row for Menu_Id and keeps its parameter in Para. It then reads dmstt into the static dt
 * and, if there are rows, opens SMnamdnLoc with the first row's ngay_dn. After a save, the dialog
 * calls CalSd11, which runs the stored procedures named in the command found by Para. Ks_theo_ct
 * lists the dmct document types in a grid with a checkbox column "tag", which keyboard shortcuts
 * set or toggle.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using SmErrorLib;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

namespace SMnamdn
{
    internal class StartUp : StartupBase
    {
        public static string Para;
        public static DataRow CommandInfo;
        public static string sqlTableName = "dmstt";
        public static string SqlTableKey = "stt_rec";
        /// <summary>
        /// Comma-separated columns passed to the update as the ones not to write, so the key and
        /// these dates keep their database values.
        /// </summary>
        public static string SqlNonUpdate = "stt_rec,ngay_ks,ngay_ky1,ngay_ks_ky";
        public static string currentSqlTableKeyValue = "2320";
        public static string SqlTableObjectName = "*";

        /// <summary>
        /// Filled by Run and read by the dialog and Ks_theo_ct through Rows[0]; it must be loaded
        /// and non-empty before either is used.
        /// </summary>
        public static DataTable dt;
        public static string TableName = "dmstt";

        public override void Run()
        {
            Namespace = "SMnamdn";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(605, SysObj, "Chưa khai báo command hoặc command ngầm định sai!");
                    // The application is shut down only when it runs standalone. Inside the
                    // ZalnoVel host it returns instead, so the host keeps running.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    {
                        Application.Current.Shutdown();
                    }
                    return;
                }
                Para = CommandInfo["parameter"].ToString();
                // SqlTableObjectName is "*", so every column of dmstt is read.
                var loCmd = new SqlCommand(" Select " + SqlTableObjectName + " from " + sqlTableName);
                dt = SysObj.ExcuteReader(loCmd).Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    var frm = new SMnamdnLoc();
                    frm.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")
                                                    ? CommandInfo["bar"].ToString()
                                                    : CommandInfo["bar2"].ToString());
                    // The cast requires ngay_dn to be a non-null DateTime. Only day and month are
                    // shown, matching the dd-MM form that the dialog parses back.
                    frm.TxtDateTime.Text = ((DateTime)dt.Rows[0]["ngay_dn"]).ToString("dd-MM");
                    SysFunc.LoadIcon(frm);
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CalSd11()
        { 
            // Para is the parameter column of the module's own command, used here as the id of a
            // second command whose store_proc field lists the procedures to run.
            var mRowCom = SysFunc.GetCommandInfo(SysObj, Para);
            if (mRowCom == null) return;
            SqlCommand loCmdStt = new SqlCommand(" Select stt_rec,ngay_dn,ngay_ky1,ngay_ks_ky from dmstt");
            // dmstt is read again instead of using dt, which still holds the values from before
            // the save.
            DataTable dtStt = SysObj.ExcuteReader(loCmdStt).Tables[0];
            var ngay_ks_ky = (DateTime)dtStt.Rows[0]["ngay_ks_ky"];
            if (!string.IsNullOrEmpty(mRowCom["store_proc"].ToString().Trim()))
            {
                // Entries are split on ';' and empty ones are skipped. For example "A;B;" gives
                // "Exec A '<date>';Exec B '<date>';", with ngay_ks_ky written as yyyyMMdd, run as
                // a single batch.
                string[] pros = mRowCom["store_proc"].ToString().Split(';');
                string exec = "";
                for (int i = 0; i < pros.Length; i++)
                {
                    if (!string.IsNullOrEmpty(pros[i]))
                    {
                        // exec proc
                        exec = exec + "Exec " + pros[i] + " '" + String.Format("{0:yyyyMMdd}", ngay_ks_ky) + "';";
                    }
                }
                // Run exec proc.
                loCmdStt = new SqlCommand(exec);
                SysObj.ExcuteNonQuery(loCmdStt);
            }
            
        }

        public static FormBrowse oBrowse;
        private static object[] arraySeletedCells;
        private static DataSet DsTrans;
        public static void Ks_theo_ct()
        {
            var lsqlcmd = new SqlCommand();
            // tag is false for document types whose ngay_dn already equals the one in dmstt and
            // true for the rest, so the types still to change start out checked.
            lsqlcmd.CommandText = "SELECT CASE WHEN ngay_dn = @ngay_dn THEN cast( 0 as bit) ELSE cast( 1 as bit) END AS tag,ma_ct, ten_ct, ten_ct2, ngay_dn FROM dmct order by stt";
            lsqlcmd.Parameters.Add("@ngay_dn", SqlDbType.SmallDateTime).Value = dt.Rows[0]["ngay_dn"];
            DsTrans = SysObj.ExcuteReader(lsqlcmd);
            
            oBrowse = new FormBrowse(SysObj, DsTrans.Tables[0].DefaultView, GetTableShow());
            oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);

            oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
            // Editing is turned off for the whole grid. DataGrid_FieldLayoutInitialized then turns
            // it back on for the tag field alone.
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")
                                                   ? CommandInfo["bar"].ToString()
                                                   : CommandInfo["bar2"].ToString());
            oBrowse.frmBrw.LanguageID = "SmNamKSKy_2";
            oBrowse.ShowDialog();            
        }

        private static void oBrowse_F3(object sender, EventArgs e)
        {
        }

        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+A checks every row and Ctrl+U clears
            // every row, but not when Shift or Alt is also held.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.A))
                    SelectAll(true);
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.U))
                    SelectAll(false);
            }
            // Space with no modifier toggles only the active row.
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Space)) 
                    SelectEntry();
        }

        /// <summary>
        /// Ends edit mode on each cell and calls Update, so the new tag value is committed to the
        /// row behind the record and not left pending in the editor.
        /// </summary>
        private static void SelectAll(bool tag)
        {
            DataRecord r;
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                r = oBrowse.DataGrid.Records[i] as DataRecord;
                r.Cells["tag"].Value = tag;
                r.Cells["tag"].EndEditMode();
                r.Update();
            }
        }
        private static void SelectEntry()
        {
            DataRecord r = oBrowse.DataGrid.ActiveRecord as DataRecord;
            // Nothing happens when there is no active record or when the active record is not a
            // data row.
            if (r == null || r.RecordType != RecordType.DataRecord) return;
            Cell p = r.Cells["tag"];
            // A null or DBNull tag becomes false; any other value is negated.
            if (p.Value == null || p.Value is DBNull) p.Value = false;
            else p.Value = !((bool) p.Value == true);
        }

        private static void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var r = e.Record as DataRecord;
            // The array is sized once, from the cell count of the first activated record. Later
            // activations overwrite its values in place.
            if (arraySeletedCells == null) arraySeletedCells = new Object[r.Cells.Count];
            for (int i = 0; i < arraySeletedCells.Length; i++)
            {
                arraySeletedCells[i] = r.Cells[i].Value;
            }
        }

        private static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            var fd = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            // The tag column is shown as a checkbox editor of Boolean values, matching the bit
            // that the query returns.
            fd.Settings.EditAsType = typeof (Boolean);
            fd.Settings.EditorType = typeof (XamCheckEditor);
            fd.Settings.AllowEdit = true;
        }

        public static string GetTableShow()
        {
            string table = string.Empty;
            // An uppercase "V" option selects the Vbrowse1 column layout; any other value selects
            // Ebrowse1.
            var strlan = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (strlan)
            {
                case "V":
                    table = CommandInfo["Vbrowse1"].ToString();
                    break;
                default:
                    table = CommandInfo["Ebrowse1"].ToString();
                    break;

            }
            return table;
        }
    }
}

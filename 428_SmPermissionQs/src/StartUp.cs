/*
 * Runs a browse screen that lists each user with their permission codes and opens an editor for
 * add, copy, edit, view and delete. Run reads the language and the menu's command row, then Show
 * loads data through GetDmUserQs, opens the browse form, swaps its report toolbar and hooks
 * keyboard shortcuts. GetDmUserQs reads one row per user and code, and RefixTable folds these rows
 * into one row per user with comma-joined codes. Each action fills the static fields
 * currActionTask, currSqlTableKey and titleWindow, then calls showWindow, which checks permission
 * and opens FrmPermissionQs. After a change the data is reloaded and the affected record is
 * selected again. An action starts only while currActionTask is None.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using System.Windows;
using JalroTra;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM;
using Microsoft.Win32;
using Infragistics.Windows.DataPresenter;
using System.Windows.Threading;

namespace SmPermissionQs
{
    public class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// The delete call writes to this table, and GetDmUserQs reads from the view named below
        /// it.
        /// </summary>
        public static string sqlTableName = "dmuserqs";
        public static string sqlTableView = "v_dmuserqs";
        public static string SqlTableKey = "user_id";
        public static string Language = "V";

        /// <summary>
        /// Command row for Menu_Id; Show reads the browse layouts Vbrowse1/Ebrowse1 and the titles
        /// bar/bar2 from it.
        /// </summary>
        public static DataRow CommandInfo;//SM.MENU.SYS: 0
        public static LorlaNor.SM.FormBrowse.FormBrowse _browse;//Form Browser
        public static DataTable dtSource;

        /// <summary>
        /// Acts as a guard: each key action returns at once unless this is None.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.None;
        /// <summary>
        /// The user_id text of the record being acted on; GetRow and the reselection after an edit
        /// depend on it.
        /// </summary>
        public static string currSqlTableKey = string.Empty;
        /// <summary>
        /// Holds the window title of the current action, chosen by language; the add and copy
        /// actions share the same text.
        /// </summary>
        public static string titleWindow = string.Empty;

        public override void Run()
        {
            Namespace = "SmPermissionQs";
            try
            {
                M_LAN = SysObj.GetOption("M_LAN").ToString();//Quan trọng: Lấy ngôn ngữ hiện hành
                // M_LAN is compared with "V" throughout to choose Vietnamese or English texts and
                // layouts.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                Show();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void GetDmUserQs()
        {
            // The identity column numbers the rows in user_name order inside a temp table, which
            // is dropped in the same batch; RefixTable then assigns its own stt per user.
            string sql = "SELECT identity(int,1,1) as stt, [user_id],[user_name],[is_admin],[admin_root],[comment],[ma_qs] "
                + "INTO #tmp1 FROM " + sqlTableView + " ORDER BY user_name; "
                + "SELECT * FROM #tmp1; drop table #tmp1";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = sql;
            DataSet ds = SysObj.ExcuteReader(cmd);
            // On an empty result dtSource keeps its earlier contents.
            if (ds == null || ds.Tables.Count == 0) return;
            dtSource = RefixTable(ds.Tables[0]);
        }

        private void Show()
        {
            GetDmUserQs();
            string view = "";
            // Chooses the grid layout by language: Vbrowse1 for "V", otherwise Ebrowse1.
            if (M_LAN.Equals("V"))
                view = CommandInfo["Vbrowse1"].ToString();
            else view = CommandInfo["Ebrowse1"].ToString();
            _browse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtSource.DefaultView, view);
            _browse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

            #region Đổi Toolbar
            // The replacement toolbar is added and GrdBrowse is captured only when tbReport
            // exists; otherwise datagridBrowse stays null and later reloads do not rebind the
            // grid.
            object tbreport = _browse.frmBrw.ToolBar.FindName("tbReport");
            if (tbreport != null)
            {
                System.Windows.Controls.ToolBar tb = tbreport as System.Windows.Controls.ToolBar;
                tb.Visibility = Visibility.Collapsed;
                object grdForm = _browse.frmBrw.FindName("grdFormBrowse");
                if (grdForm != null)
                {
                    System.Windows.Controls.Grid g = grdForm as System.Windows.Controls.Grid;
                    FrmToolBar f = new FrmToolBar();
                    g.Children.Add(f);
                    datagridBrowse = g.FindName("GrdBrowse");
                }
            }
            #endregion

            // PreviewKeyDown lets the shortcuts run before the grid handles the keys.
            _browse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

            _browse.frmBrw.LanguageID = "SmPermissionQs_2";
            _browse.ShowDialog();
        }

        /// <summary>
        /// F4 or Ctrl+N adds, F3 edits, Ctrl+F4 copies, F8 deletes, F2 views and Ctrl+S exports;
        /// the modifier checks keep the two F4 bindings apart, so one key press runs at most one
        /// action.
        /// </summary>
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F4 && Keyboard.Modifiers == ModifierKeys.None)
            {
                Them();
            }
            if (e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Them();
            }
            if (e.Key == Key.F3 && Keyboard.Modifiers == ModifierKeys.None)
            {
                Sua();
            }
            if (e.Key == Key.F4 && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Copy();
            }
            if (e.Key == Key.F8 && Keyboard.Modifiers == ModifierKeys.None)
            {
                Xoa();
            }
            if (e.Key == Key.F2 && Keyboard.Modifiers == ModifierKeys.None)
            {
                Xem();
            }
            if (e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
            {
                ExportExcel();
            }
        }

        /// <summary>
        /// Merges runs of consecutive rows with the same user_id into one row, joining their ma_qs
        /// values with commas. For example, rows (5,"A"), (5,"B"), (7,"C") become user 5 with "A,B"
        /// and stt 1, and user 7 with "C" and stt 2. Rows of one user that are not adjacent give
        /// separate output rows.
        /// </summary>
        public static DataTable RefixTable(DataTable table)
        {
            DataTable ndt = new DataTable();
            DataColumn dtc = new DataColumn("user_id", typeof(int));
            ndt.Columns.Add(dtc);
            dtc = new DataColumn("stt", typeof(int));
            ndt.Columns.Add(dtc);
            dtc = new DataColumn("user_name", typeof(string));
            ndt.Columns.Add(dtc);
            dtc = new DataColumn("comment", typeof(string));
            ndt.Columns.Add(dtc);
            dtc = new DataColumn("ds_qs", typeof(string));
            ndt.Columns.Add(dtc);

            // An empty input returns the empty table, which still has the full column schema, so
            // binding still works.
            if (table.Rows.Count == 0) return ndt;

            int index = 0;
            // Convert.ToInt16 throws OverflowException for ids outside the Int16 range.
            int user_id = Convert.ToInt16(table.Rows[index]["user_id"]);
            string ma_qs = table.Rows[index]["ma_qs"].ToString().Trim();
            int stt = 1;
            DataRow row = ndt.NewRow();
            row["stt"] = stt; stt++;
            row["user_id"] = user_id;
            row["user_name"] = table.Rows[index]["user_name"];
            row["comment"] = table.Rows[index]["comment"];
            int max = table.Rows.Count;
            for (index = 1; index < max; index++)
            {
                if (user_id == Convert.ToInt16(table.Rows[index]["user_id"]))
                {
                    ma_qs = ma_qs + "," + table.Rows[index]["ma_qs"].ToString().Trim();
                }
                else
                {
                    // A change of user closes the pending row: it gets its joined codes, is added,
                    // and a new row starts from the current input row.
                    row["ds_qs"] = ma_qs;
                    ndt.Rows.Add(row);

                    ma_qs = table.Rows[index]["ma_qs"].ToString().Trim();
                    user_id = Convert.ToInt16(table.Rows[index]["user_id"]);
                    row = ndt.NewRow();
                    row["stt"] = stt; stt++;
                    row["user_id"] = user_id;
                    row["user_name"] = table.Rows[index]["user_name"];
                    row["comment"] = table.Rows[index]["comment"];
                }
            }
            // Because the loop starts at 1 and the table has at least one row, index always ends
            // equal to max, so the last pending row is added here.
            if (index == max)
            {
                row["ds_qs"] = ma_qs;
                ndt.Rows.Add(row);
            }
            return ndt;
        }

        private void Copy()
        {
            // Needs an idle state and an active record. The next check rejects group-by and other
            // non-data rows, which have no user_id cell.
            if (currActionTask != ActionTask.None || (_browse.ActiveRecord == null))
                return;
            if (_browse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;

            currActionTask = ActionTask.Copy;
            // The active record's key cell becomes the key for the dialog, for GetRow and for
            // reselection.
            currSqlTableKey = _browse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Them quyen su dung quyen c.tu" : "Add permission";
            showWindow();
        }

        private void Xem()
        {
            if (currActionTask != ActionTask.None || (_browse.ActiveRecord == null))
                return;
            if (_browse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;

            currActionTask = ActionTask.View;
            currSqlTableKey = _browse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Xem thong tin phan quyen su dung quyen chung tu" : "View permission";
            showWindow();
        }

        private void oBrowse_F3(object sender, EventArgs e)
        {
            Sua();
        }

        private void Sua()
        {
            if (currActionTask != ActionTask.None || (_browse.ActiveRecord == null))
                return;
            if (_browse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;

            currActionTask = ActionTask.Edit;
            currSqlTableKey = _browse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            titleWindow = M_LAN.Equals("V") ? "Sua thong tin phan quyen su dung quyen chung tu" : "Modify permission";
            showWindow();
        }

        /// <summary>
        /// Add needs no selected record, and it leaves currSqlTableKey as the last action set it.
        /// </summary>
        private void Them()
        {
            if (currActionTask != ActionTask.None)
                return;

            currActionTask = ActionTask.Add;
            titleWindow = M_LAN.Equals("V") ? "Them quyen su dung quyen c.tu" : "Add permission";
            showWindow();
        }

        private void oBrowse_F8(object sender, EventArgs e)
        {
            Xoa();
        }

        private void Xoa()
        {
            if (currActionTask != ActionTask.None || (_browse.ActiveRecord == null))
                return;
            if (_browse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                return;

            bool f = false;
            int index = -1;
            currSqlTableKey = _browse.ActiveRecord.Cells[SqlTableKey].Value.ToString();
            currActionTask = ActionTask.Delete;
            // The delete permission is checked against Menu_Id before the user is asked to
            // confirm.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                if (ExMessageBox.Show(680, SysObj, "Có thật sự muốn xóa không?", "Xac nhan nhap lieu", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                     == MessageBoxResult.Yes)
                {
                    f = true;
                    // The grid position is saved before the delete so a neighbouring record can be
                    // selected after the reload.
                    index = _browse.ActiveRecord.Index;
                    // GetRow finds the dtSource row by currSqlTableKey, so that key must be set
                    // before this call.
                    LordeVik.ListFunc.deleteRowInDatabaseByKey(sqlTableName, SqlTableKey, GetRow(), SysObj);
                }
            }
            else
            {
                ExMessageBox.Show(685, SysObj, "Không có quyền xóa!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            // The guard is reset whether the delete ran, was cancelled or was refused.
            currActionTask = ActionTask.None;
            if (f)
            {
                GetDmUserQs();
                if (datagridBrowse != null)
                {
                    (datagridBrowse as BasicGridView).DataSource = dtSource.DefaultView;
                    (datagridBrowse as BasicGridView).Dispatcher.BeginInvoke((Action)delegate
                    {
                        // Runs at Background priority so the records are rebuilt from the new
                        // DataSource first. It selects the same position, now the next user, or
                        // the first record if the position is past the end. For example, deleting
                        // index 2 of 3 leaves 2 records, so record 0 is selected.
                        if ((datagridBrowse as BasicGridView).Records.Count > index)
                        {
                            (datagridBrowse as BasicGridView).ActiveRecord = (datagridBrowse as BasicGridView).Records[index];
                        }
                        else if ((datagridBrowse as BasicGridView).Records.Count > 0)
                        {
                            (datagridBrowse as BasicGridView).ActiveRecord = (datagridBrowse as BasicGridView).Records[0];
                        }
                    }, DispatcherPriority.Background, null);
                }
            }
        }

        public void ExportExcel()
        {
            // The executable's folder is saved so the current directory can be restored after the
            // save dialog, which can change the process's current directory.
            string rutPath = Assembly.GetExecutingAssembly().Location;
            rutPath = System.IO.Path.GetDirectoryName(rutPath);

            SaveFileDialog s = new SaveFileDialog();
            // The default name is the window title with ':' and '/' replaced by '_', followed by
            // today's date in the current culture's short date pattern.
            s.FileName = _browse.frmBrw.Title.Trim().Replace(':', '_').Replace('/', '_')
                + " (" + DateTime.Now.Date.ToString(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortDatePattern) + ")";
            s.Filter = "Excel 2003 and before format|*.xls";
            s.Title = "Save an file";
            if (!s.ValidateNames)
            {
                s.FileName = "";
            }

            if (s.ShowDialog() == true)
            {
                if (!String.IsNullOrEmpty(s.FileName))
                {
                    GridViewExporter Exporter1 = new GridViewExporter();
                    // Exports the form's oBrowse grid to the chosen .xls path.
                    Exporter1.Export(_browse.frmBrw.oBrowse, s.FileName, false, SysObj);
                }
            }
            Directory.SetCurrentDirectory(rutPath);
        }

        private void showWindow()
        {
            FrmPermissionQs frmPermission;
            // The permission is checked for the current action type, so view, edit, copy and add
            // can each be allowed or denied separately.
            if (LorlaNor.SysFunc.CheckPermission(SysObj, currActionTask, Menu_Id))
            {
                frmPermission = new FrmPermissionQs();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        // View opens the form read-only; edit, copy and add open it editable.
                        frmPermission.EnableEditMode(false);
                        break;
                    case ActionTask.Edit:
                        frmPermission.EnableEditMode(true);
                        break;
                    case ActionTask.Copy:
                        frmPermission.EnableEditMode(true);
                        break;
                    case ActionTask.Add:
                        frmPermission.EnableEditMode(true);
                        break;
                    default:
                        break;
                }
                frmPermission.ShowDialog();

                // View never reloads, because nothing can have changed.
                if (currActionTask == ActionTask.View)
                {
                    return;
                }
                // The data is reloaded and the grid rebound only when the form reports a change.
                if (_browse != null && frmPermission.isChanged)
                {
                    GetDmUserQs();
                    if (datagridBrowse != null)
                    {
                        (datagridBrowse as BasicGridView).DataSource = dtSource.DefaultView;
                        (datagridBrowse as BasicGridView).Dispatcher.BeginInvoke((Action)delegate
                        {
                            // Runs after the rebind at Background priority and makes the record
                            // whose user_id matches currSqlTableKey active; the last match wins.
                            for (int i = 0; i < (datagridBrowse as BasicGridView).Records.Count; i++)
                            {
                                DataRecord record = (datagridBrowse as BasicGridView).Records[i] as DataRecord;
                                if (record.Cells["user_id"].Value.ToString() == currSqlTableKey)
                                {
                                    (datagridBrowse as BasicGridView).ActiveRecord = (datagridBrowse as BasicGridView).Records[i];
                                }
                            }
                        }, DispatcherPriority.Background, null);
                    }
                }
            }
            else
            {
                // On a refusal the guard is reset here, so another action can start.
                ExMessageBox.Show(690, SysObj, "Không có quyền sửa thông tin quyển sử dụng quyển chứng từ!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// The filter compares user_id with the key text unquoted, so the key must be numeric;
        /// First throws when no row matches.
        /// </summary>
        public static DataRow GetRow()
        {
            DataRow row = (dtSource.Select("user_id = " + currSqlTableKey)).First();
            return row;
        }

        /// <summary>
        /// The grid found in Show, used by reloads to rebind the data and reselect a record.
        /// </summary>
        private object datagridBrowse = null;
    }
}

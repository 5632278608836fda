/*
 * Loads a master/detail set of records from a stored procedure into a modal browse grid and lets
 * the user add, edit, copy, view, print and delete master rows, and append generated detail rows
 * through the F6 dialog. Run reads the command row for the menu and opens FrmLoc.
 * CallGridVouchers(true) builds the query, loads tbMain and tbDetail, links them on stt_rec and
 * shows the browse; later calls with false rerun the same query and rebind the grids. Keys and
 * toolbar buttons call the V_* methods, which set currentAction and open FrmCapNhat through
 * ShowWindow. The static fields are shared by every method, so the first load must run before any
 * refresh or action, because those read oBrowse, cmd and tbInfo.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using SmDefine;
using SmErrorLib;
using LorlaNor;
using SmReport;
using JalroTra;
using LorlaNor.SM.FormBrowse2;

namespace ZCGLDMKCVV
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Row returned for the current menu; it supplies store_proc, the bar/bar2 titles, the
        /// VBrowse1/EBrowse1 grid specs and rep_file.
        /// </summary>
        static public DataRow commandInfo;
        /// <summary>
        /// DsTrans holds tbMain, tbDetail, tbInfo and their relation. DataSourceReport is a copy
        /// taken after each load, so printing shows the data as of the last load and not rows added
        /// later by InsertCt.
        /// </summary>
        static public DataSet DsTrans, DataSourceReport;
        /// <summary>
        /// Built only on the first load and reused by every refresh, so the year written into its
        /// text stays the g_nam value from that first load.
        /// </summary>
        static SqlCommand cmd = null;
        static FormBrowse2 oBrowse;
        /// <summary>
        /// One-row table whose nam column defaults to g_nam; it is created once and moved into each
        /// newly loaded DsTrans.
        /// </summary>
        static DataTable tbInfo;
        static public string ma_dvcs;
        /// <summary>
        /// Year appended to the stored procedure call; it is read only when the first load builds
        /// cmd.
        /// </summary>
        public static int g_nam = 0;
        static string TableName;
        static public string SqlTableName = "dmpbvv";
        /// <summary>
        /// Set by the V_* methods just before ShowWindow, and reset to None by ShowWindow and OnF6.
        /// </summary>
        public static ActionTask currentAction;
		
        public override void Run()
        {
            Namespace = "ZCGLDMKCVV";
            try
            {
                commandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                // With no command row for this menu, the module ends without opening any window.
                if (commandInfo == null)
                    return;

                // TableName is appended to the ShowWindow titles; "V" picks the first text and any
                // other language picks the second.
                TableName = M_LAN.Equals("V") ? "but toan ket syvario gia von theo du an, dorsarel trinh" : "transfer cost by project";

                // The FrmLoc title comes from the bar or bar2 column, passed through Cat_Dau.
                new FrmLoc() { Title = SysFunc.Cat_Dau(commandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString()) }.ShowDialog();
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed start simply ends Run.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// isFirstLoad true builds cmd and tbInfo and shows the browse modally. False disposes the
        /// previous dataset, reloads it and swaps the grid sources in place.
        /// </summary>
        static public void CallGridVouchers(bool isFirstLoad)
        {
            try
            {
                if (isFirstLoad)
                {
                    // The command text is the procedure name followed by the year; with g_nam 0 it
                    // becomes "Exec <store_proc> 0".
                    cmd = new SqlCommand("Exec " + commandInfo["store_proc"] + " " + g_nam + "");
                    tbInfo = new DataTable("tbInfo");
                    tbInfo.Columns.Add("nam", typeof(int)).DefaultValue = g_nam;

                    // Adding one blank row lets nam read its default value.
                    tbInfo.Rows.Add(tbInfo.NewRow());
                }
                else
                {
                    // Relations are cleared before the tables so the tables can be removed.
                    // Clearing the tables also frees tbInfo, because a DataTable can belong to
                    // only one DataSet at a time.
                    DsTrans.Relations.Clear();
                    DsTrans.Tables.Clear();
                    DsTrans.Dispose();
                }
                ma_dvcs = StartupBase.SysObj.M_ma_dvcs.Trim();
                // The procedure must return at least two result sets, master first and detail
                // second; with fewer, Tables[1] throws and the catch logs it.
                DsTrans = StartupBase.SysObj.ExcuteReader(cmd);
                DataTable tbMain = DsTrans.Tables[0];
                DataTable tbDetail = DsTrans.Tables[1];
                tbMain.TableName = "tbMain";
                tbDetail.TableName = "tbDetail";

                DsTrans.Tables.Add(tbInfo);

                DataColumn pk = tbMain.Columns["stt_rec"];
                DataColumn detailfk = tbDetail.Columns["stt_rec"];
                const string temp = "stt_rec_Relation";
                // The last argument false creates no constraints, so orphan detail rows or
                // repeated master keys do not raise errors.
                var rel = new DataRelation(temp, pk, detailfk, false);
                DsTrans.Relations.Add(rel);
                DataSourceReport = DsTrans.Copy();

                if (isFirstLoad)
                {
                    // The spec must contain '|': the part before it is the master grid spec and
                    // the part after it is the detail grid spec. Without '|', temp1[1] throws and
                    // the browse is never shown.
                    string[] temp1 = commandInfo[M_LAN.Equals("V") ? "VBrowse1" : "EBrowse1"].ToString().Trim().Split('|');
                    string temp2 = temp1[0];
                    string temp3 = temp1[1];
                    oBrowse = new FormBrowse2(StartupBase.SysObj, tbMain.DefaultView, tbDetail.DefaultView, temp2, temp3, "stt_rec");

                    InitFormBrowse();
                    // Focus is queued at Background priority so it runs after the window has been
                    // built and laid out.
                    oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                       new System.Action(() => oBrowse.frmBrw.oBrowse.Focus()));
                    oBrowse.frmBrw.LanguageID = "ZCGLDMKCVV_1";
                    // ShowDialog blocks here until the browse closes. Reloads during that time
                    // come through CallGridVouchers(false).
                    oBrowse.ShowDialog();
                    // Outside the ZalnoVel host, closing the browse ends the application.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                }
                else
                {
                    // Both the grid DataSource and the view kept by FormBrowse2 are replaced, so
                    // they stay in step with the new tables.
                    oBrowse.frmBrw.oBrowse.DataSource = tbMain.DefaultView;
                    oBrowse.ObrowseView = tbMain.DefaultView;
                    oBrowse.frmBrw.oBrowseCt.DataSource = tbDetail.DefaultView;
                    oBrowse.ObrowseViewCt = tbDetail.DefaultView;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Wires the key events, hides the stock toolbar buttons and adds this module's own
        /// buttons. It runs only from the first load, inside that method's try block.
        /// </summary>
        static void InitFormBrowse()
        {
            //---- Event
            oBrowse.Esc += oBrowse_Esc;
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.F2 += oBrowse_F2;
            oBrowse.F3 += oBrowse_F3;
            oBrowse.F4 += oBrowse_F4;
            oBrowse.F6 += oBrowse_F6;
            oBrowse.F7 += oBrowse_F7;
            oBrowse.F8 += oBrowse_F8;
            
            // The detail grid gets its own key handler so F3, F4, F6 and F8 also work while focus
            // is in the detail rows.
            oBrowse.frmBrw.oBrowseCt.PreviewKeyDown += oBrowseCt_PreviewKeyDown;
            
            // The master grid is read-only, so changes go through FrmCapNhat.
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
            

            (oBrowse.frmBrw.ToolBar.FindName("btnRefresh") as Button).Visibility = Visibility.Collapsed;
            (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).Visibility = Visibility.Collapsed;
            (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;
            (oBrowse.frmBrw.ToolBar.FindName("btnExport") as Button).Visibility = Visibility.Collapsed;
            (oBrowse.frmBrw.ToolBar.FindName("btnOption") as Button).Visibility = Visibility.Collapsed;
            (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as Button).Visibility = Visibility.Collapsed;

            ToolBar tbrep = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
            // Custom buttons are added only when the toolbar contains tbReport.
            if (tbrep != null)
            {
                // The tooltip only shows the key; the key itself is handled by the F-key events
                // wired above.
                AddToolbarButton(tbrep, "btnMoi", "Mới", "New", "F4", "AddNew.png", btnMoi_Click);
                AddToolbarButton(tbrep, "btnSua", "Sửa", "Edit", "F3", "Edit.png", btnSua_Click);
                AddToolbarButton(tbrep, "btnCopy", "Copy", "Copy", "Ctrl + F4", "Copy.png", btnCopy_Click);
                AddToolbarButton(tbrep, "btnXem", "Xem", "View", "F2", "View.png", btnXem_Click);
                AddToolbarButton(tbrep, "btnIn", "In", "Print", "F7", "Printer.png", btnIn_Click);
                AddToolbarButton(tbrep, "btnTinh", "Khai báo tài khoản nợ", "Delete", "F6", "Preview.png", bF6_Click);
                AddToolbarButton(tbrep, "btnXoa", "Xóa", "Delete", "F8", "Delete.png", btnXoa_Click);
            }


        }

        /// <summary>
        /// Runs the same F6 flow as the F6 key.
        /// </summary>
        private static void bF6_Click(object sender, RoutedEventArgs e)
        {
            OnF6();
        }

        /// <summary>
        /// Creates a toolbar button whose text follows the language, whose image is taken from the
        /// Images folder and whose Click event runs the given handler.
        /// </summary>
        static void AddToolbarButton(ToolBar toolbar, string name, string textV, string textE, string tooltip, string image, RoutedEventHandler action)
        {

            var btn = new ToolBarButton()
            {
                Text = M_LAN.Equals("V") ? textV : textE,
                Name = name,
                ToolTip = tooltip,
                ImagePath = @"Images\" + image,
                BorderBrush = null
            };
            btn.Click += action;
            toolbar.Items.Add(btn);
        }
        /// <summary>
        /// The event is not marked handled, so the key still reaches the grid after the action. F4
        /// here always adds a row; the Ctrl check exists only in oBrowse_F4.
        /// </summary>
        static void oBrowseCt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if (e.Key == System.Windows.Input.Key.F3) //F3
            {
                V_Sua();
            }
            else if (e.Key == System.Windows.Input.Key.F4) //F4
            {
                V_Moi();
            }
            else if (e.Key == System.Windows.Input.Key.F6) //F6
            {
                oBrowse_F6(null, null);
            }
            else if (e.Key == System.Windows.Input.Key.F8) //F8
            {
                V_Xoa();
            }
        }
        private static void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            V_Moi();
        }

        private static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            V_Sua();
        }

        private static void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            V_Copy();
        }

        private static void btnXem_Click(object sender, RoutedEventArgs e)
        {
            V_Xem();
        }

        private static void btnIn_Click(object sender, RoutedEventArgs e)
        {
            V_In();
        }

        private static void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            V_Xoa();
        }

        //----------------------
        static void oBrowse_F2(object sender, EventArgs e)
        {
            V_Xem();
        }
        static void oBrowse_F3(object sender, EventArgs e)
        {
            V_Sua();
        }
        static void oBrowse_F4(object sender, EventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl+Shift+F4 opens a new row instead of a
            // copy.
            if (Keyboard.Modifiers == ModifierKeys.Control) V_Copy(); else V_Moi();
        }
        static void oBrowse_F7(object sender, EventArgs e)
        {
            V_In();
        }
        static void oBrowse_F8(object sender, EventArgs e)
        {
            V_Xoa();
        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Ctrl+R reloads the data with the same command and rebinds the grids.
            CallGridVouchers(false);
        }
        static public void oBrowse_Esc(object sender, EventArgs e)
        {

        }
        static public void oBrowse_F6(object sender, EventArgs e)
        {
            OnF6();
        }

        /// <summary>
        /// Opens the F6 dialog for the active master row. It writes the checked rows through
        /// InsertCt, then updates the in-memory master row.
        /// </summary>
        public static void OnF6()
        {
            // Returns unless the active record is a data row, for example when a group header or
            // nothing is selected.
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            currentAction = ActionTask.None;

            // DataF6 builds a new one-row table on each read, so the dialog starts from its
            // defaults every time.
            DataTable dataF6 = DataF6;
            DataRow PhR = PhRow;
            string stt_rec = PhR["stt_rec"].ToString();

            string kieu_pb = PhR["kieu_pb"].ToString().Trim();
            // A blank or "0" kieu_pb is shown as "1" in the dialog; for example, a stored "0"
            // opens as "1".
            if (kieu_pb == "" || kieu_pb == "0") kieu_pb = "1";
            dataF6.Rows[0]["kieu_pb"] = kieu_pb;

            ZCGLDMKCVVF6 f = new ZCGLDMKCVVF6();
            if (StartupBase.M_LAN == "V") f.Title = "Khai bao tai khoan no"; else f.Title = "Declare debit account";
            f.DataContext = dataF6;
            f.Stt_rec = stt_rec;

            bool? dlr = f.ShowDialog();
            // Both false and null, such as a closed window, end the flow without changes.
            if (!dlr.GetValueOrDefault()) return;
            

            if (f.DataSource == null) return;
            // Only rows whose tag column is true are kept. ToTable copies those rows, and an empty
            // result ends the flow.
            f.DataSource.RowFilter = "tag = true";
            DataTable tbt = f.DataSource.ToTable();
            if (tbt.Rows.Count == 0) return;

            // The offset is one less than the detail record count; InsertCt adds one before each
            // use, so with 3 records the new rows are numbered 003, 004 and so on.
            int offset = oBrowse.frmBrw.oBrowseCt.Records.Count - 1;
            kieu_pb = f.txtKieu_pb.Text.Trim();
            string tk = f.txtTk.Text.Trim();

            DataView DsGrid = (oBrowse.frmBrw.oBrowseCt.DataSource as DataView);
            // The account names come from the lookup's selected row, and InsertCt uses them only
            // when kieu_pb is "1".
            string ten_tk = f.txtTk.RowResult["ten_tk"].ToString();
            string ten_tk2 = f.txtTk.RowResult["ten_tk2"].ToString();

            InsertCt(stt_rec, tbt, offset, kieu_pb, tk, ten_tk, ten_tk2, dataF6);
            // The master row gets the same kieu_pb and account that InsertCt wrote to dmpbvv.
            PhR["kieu_pb"] = kieu_pb;
            PhR["tk_tao_ds"] = tk;
            
            // AcceptChanges marks these values as unchanged so they do not show as pending edits.
            PhR.Table.AcceptChanges();
            // Selection is queued until the detail grid has rebuilt, then set to its first record
            // if there is one.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(delegate
            {
                if (oBrowse.frmBrw.oBrowseCt.Records.Count > 0)
                    oBrowse.frmBrw.oBrowseCt.ActiveRecord = oBrowse.frmBrw.oBrowseCt.Records[0];
            }), DispatcherPriority.Background);
        }
        /// <summary>
        /// Opens FrmCapNhat for currentAction and afterwards selects the affected master row.
        /// </summary>
        private static void ShowWindow()
        {
            FrmCapNhat f = new FrmCapNhat();
            // oldRow is set whenever a data row is active, including for Add, so the form may
            // receive the selected row even when adding.
            if (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
                f.oldRow = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;

            // index stays -1 for Add and Copy; Edit and View take the active record's index.
            var index = -1;
            switch (currentAction)
            {
                case ActionTask.Add:
                    f.Title = (M_LAN.Equals("V") ? "Them " : "Add ") + TableName;
                    break;
                case ActionTask.Copy:
                    f.Title = (M_LAN.Equals("V") ? "Them " : "Add ") + TableName;
                    break;
                case ActionTask.Edit:
                    f.Title = (M_LAN.Equals("V") ? "Sua " : "Edit ") + TableName;
                    index = oBrowse.ActiveRecord.Index;
                    break;
                case ActionTask.View:
                    f.Title = (M_LAN.Equals("V") ? "Xem " : "View ") + TableName;
                    index = oBrowse.ActiveRecord.Index;
                    break;
                // With no action set, the method resets the state and returns without showing the
                // form.
                default:
                    currentAction = ActionTask.None;
                    return;
            }
            f.ShowDialog();
            // For Add and Copy, the new row is found by the first tbMain view row whose stt equals
            // the form's txtstt text.
            if (index == -1)
            {
                if (DsTrans.Tables["tbMain"].DefaultView.Count == 0) return;
                for (var i = 0; i < DsTrans.Tables["tbMain"].DefaultView.Count; i++)
                {
                    if (f.txtstt.Text.Equals(DsTrans.Tables["tbMain"].DefaultView[i]["stt"].ToString()))
                    {
                        index = i;
                        break;
                    }
                }
            }
            if (index != -1)
            {
                // The selection is queued so it runs after the grid has processed its changes.
                oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new System.Action(() => oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index] as DataRecord));
            }
            currentAction = ActionTask.None;
        }

        /// <summary>
        /// Needs no active record, because adding does not read one.
        /// </summary>
        public static void V_Moi()
        {
            currentAction = ActionTask.Add;
            ShowWindow();
        }

        public static void V_Sua()
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            currentAction = ActionTask.Edit;
            ShowWindow();
        }

        // Copy data from F4
        public static void V_Copy()
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            currentAction = ActionTask.Copy;
            ShowWindow();
        }

        public static void V_Xem()
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            currentAction = ActionTask.View;
            ShowWindow();
        }

        /// <summary>
        /// Deletes the active master row and its detail rows after CheckKc passes and the user
        /// confirms, then reloads and picks a nearby row.
        /// </summary>
        public static void V_Xoa()
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            if (!CheckKc()) return;
            // The default button is No, so pressing Enter cancels.
            if (ExMessageBox.Show(600, StartupBase.SysObj, "Có chắc chắn xóa không?",
                   "Ledgerline 11", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                   == MessageBoxResult.No)
                return;
            string stt_rec = oBrowse.ActiveRecord.Cells["stt_rec"].Value.ToString();
            // Both statements share one parameter; detail rows in dmpb1vv are deleted before the
            // master row in dmpbvv.
            SqlCommand cmd = new SqlCommand("delete dmpb1vv where stt_rec = @Stt_rec; delete dmpbvv where stt_rec = @Stt_rec");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = stt_rec;
            SysObj.ExcuteNonQuery(cmd);
            // The position is captured before the reload, which replaces every record.
            var visibleIndex = oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex;
            CallGridVouchers(false);

            oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                new System.Action(() =>
                {
                    // This picks the record just before the deleted position. For example,
                    // deleting at visible index 3 with 5 rows left selects element 2, and deleting
                    // at index 0 selects element 0.
                    if (oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().Count() > visibleIndex)
                    {
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ElementAt(Math.Max(visibleIndex - 1, 0));
                    }
                    else
                    {
                        // When the deleted row was at or beyond the end, the last row is chosen. A
                        // second queued pass selects it again if it still has no visible position.
                        oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                            new System.Action(() =>
                            {
                                if (oBrowse.frmBrw.oBrowse.ActiveRecord != null
                                    && oBrowse.frmBrw.oBrowse.ActiveRecord.VisibleIndex == -1)
                                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().LastOrDefault();
                            }));
                    }
                }));
        }
        /// <summary>
        /// Checks each month from 1 to 12 and returns false at the first month whose stt_recNN
        /// value still has a row in ct00.
        /// </summary>
        private static bool CheckKc()
        {
            // Kiểm tra kết chuyển các tháng rồi thì không cho xoá
            if (oBrowse.frmBrw.oBrowse.ActiveRecord == null) return true;
            // With no active record or no data item, deletion is not blocked.
            if ((oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem == null) return true;
            DataRow curRow = ((oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord).DataItem as DataRowView).Row;
            string stt_rec = "";
            for (int i = 1; i <= 12; i++)
            {
                // The format pads the month to two digits, so month 1 reads column stt_rec01 and
                // month 12 reads stt_rec12. Blank values are still queried.
                stt_rec = curRow[string.Format("stt_rec{0:00}", i)].ToString().Trim();

                string sql = "SELECT TOP 1 1 FROM ct00 WHERE stt_rec = @Stt_rec";
                SqlCommand cmd = new SqlCommand(sql);
                cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = stt_rec;
                DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // The message names the month that blocked the deletion, and the check stops
                    // there.
                    ExMessageBox.Show(603, StartupBase.SysObj, string.Format("Số liệu bút toán tháng [{0}] vẫn tồn tại. Không xoá được!", i), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Previews the report file named in rep_file, using the snapshot taken at the last load.
        /// </summary>
        public static void V_In()
        {
            var url = commandInfo["rep_file"].ToString();
            var manager = new ReportManager(SysObj, url);
            manager.Preview(DataSourceReport);
        }
        /// <summary>
        /// Returns the DataRow behind the active master record, or null when nothing is active.
        /// </summary>
        private static DataRow PhRow
        {
            get
            {
                if (oBrowse.frmBrw.oBrowse.ActiveRecord == null) return null;
                var dataRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                return (dataRecord.DataItem as DataRowView).Row;
            }
        }
        /// <summary>
        /// Calls ZCGLDMKCVV_F6 with null arguments sent as DBNull. It returns the first result
        /// table's default view, or null when no table comes back.
        /// </summary>
        public static DataView GetDsVVF6(string stt_rec, string tk, string kieu)
        {
            SqlCommand cmd = new SqlCommand("EXEC ZCGLDMKCVV_F6 @Stt_rec, @Tk, @Kieu");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = (object)stt_rec ?? DBNull.Value;
            cmd.Parameters.Add("@Tk", SqlDbType.NVarChar).Value = (object)tk ?? DBNull.Value;
            cmd.Parameters.Add("@Kieu", SqlDbType.NVarChar).Value = (object)kieu ?? DBNull.Value;
            Debug.WriteLine(cmd.CommandText);
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmd);

            if (ds == null || ds.Tables.Count == 0) return null;
            else return ds.Tables[0].DefaultView;
        }
        public static DataTable DataF6
        {
            get
            {
                // Nine columns; the single row sets kieu_pb "1", tk "" and sua_ds "1", and the
                // remaining columns stay DBNull unless the dialog's bindings fill them.
                return new DataTable()
                {
                    Columns = { "kieu_pb", "tk", "sua_ds", "tk_hs_no1", "tk_hs_co1", "tk_hs_no2", "tk_hs_co2", "tk_hs_no3", "tk_hs_co3" },
                    Rows = { new object[] { "1", "", "1" } }
                };
            }
        }
        /// <summary>
        /// Writes kieu_pb and the account to the master row in dmpbvv, then inserts one dmpb1vv row
        /// per selected row and adds the same values to the local detail table.
        /// </summary>
        public static void InsertCt(string stt_rec, DataTable dCt, int offset, string kieu_pb, string tk, string ten_tk, string ten_tk2, DataTable dataF6)
        {
            string sql = "UPDATE dmpbvv SET kieu_pb = @Kieu_pb, tk_tao_ds = @Tk_tao_ds WHERE stt_rec = @Stt_rec";
            SqlCommand cmd1 = new SqlCommand(sql);
            cmd1.Parameters.Add("@Tk_tao_ds", SqlDbType.NVarChar).Value = tk;
            cmd1.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = stt_rec;
            cmd1.Parameters.Add("@Kieu_pb", SqlDbType.NVarChar).Value = kieu_pb;
            StartupBase.SysObj.ExcuteNonQuery(cmd1);

            sql = @"INSERT INTO dmpb1vv(stt_rec, stt_rec0, tk, ma_vv, ma_bpht, ma_phi, tk_hs_no1, tk_hs_co1, tk_hs_no2, tk_hs_co2 )";
            sql += " VALUES(@Stt_rec, @Stt_rec0, @Tk, @Ma_vv, @Ma_bpht, @Ma_phi, @Tk_hs_no1, @Tk_hs_co1, @Tk_hs_no2, @Tk_hs_co2 )";
            SqlCommand cmd = new SqlCommand(sql);
            // One command is reused for every row; its parameters are created once here and
            // overwritten on each pass.
            cmd.Parameters.Add("@Stt_rec", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Stt_rec0", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Tk", SqlDbType.Char).Value = "";
            cmd.Parameters.Add("@Ma_vv", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Ma_bpht", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Ma_phi", SqlDbType.NVarChar).Value = "";
            cmd.Parameters.Add("@Tk_hs_no1", SqlDbType.NVarChar).Value = dataF6.Rows[0]["tk_hs_no1"];
            cmd.Parameters.Add("@Tk_hs_co1", SqlDbType.NVarChar).Value = dataF6.Rows[0]["tk_hs_co1"];
            cmd.Parameters.Add("@Tk_hs_no2", SqlDbType.NVarChar).Value = dataF6.Rows[0]["tk_hs_no2"];
            cmd.Parameters.Add("@Tk_hs_co2", SqlDbType.NVarChar).Value = dataF6.Rows[0]["tk_hs_co2"];
            var value = default(object);
            DataRow dr;
            foreach (DataRow ct in dCt.Rows)
            {
                dr = DsTrans.Tables[1].NewRow();
                cmd.Parameters["@Stt_rec"].Value = dr["stt_rec"] = value = stt_rec;
                // The sequence is zero-padded to three digits, so an offset of 2 becomes "003" on
                // the first row.
                cmd.Parameters["@Stt_rec0"].Value = dr["stt_rec0"] = value = string.Format("{0:000}", ++offset);
                // Mode "1" gives every row the chosen account and takes ma_vv from the selected
                // row. Any other mode takes the account and its names from the selected row and
                // leaves ma_vv empty.
                if (kieu_pb == "1")
                {
                    cmd.Parameters["@Tk"].Value = dr["tk"] = value = tk;
                    cmd.Parameters["@Ma_vv"].Value = dr["ma_vv"] = value = ct["ma_vv"];
                    dr["ten_tk"] = ten_tk;
                    dr["ten_tk2"] = ten_tk2;
                }
                else
                {
                    cmd.Parameters["@Tk"].Value = dr["tk"] = value = ct["tk"];
                    cmd.Parameters["@Ma_vv"].Value = dr["ma_vv"] = value = "";
                    dr["ten_tk"] = ct["ten_tk"];
                    dr["ten_tk2"] = ct["ten_tk2"];
                }
                cmd.Parameters["@Ma_bpht"].Value = "";
                cmd.Parameters["@Ma_phi"].Value = "";
                cmd.Parameters["@Tk_hs_no1"].Value = dataF6.Rows[0]["tk_hs_no1"];
                cmd.Parameters["@Tk_hs_co1"].Value = dataF6.Rows[0]["tk_hs_co1"];
                cmd.Parameters["@Tk_hs_no2"].Value = dataF6.Rows[0]["tk_hs_no2"];
                cmd.Parameters["@Tk_hs_co2"].Value = dataF6.Rows[0]["tk_hs_co2"];
                // The insert runs before the local row is added. If it throws, that row is missing
                // locally, and earlier inserts are not undone by this method.
                StartupBase.SysObj.ExcuteNonQuery(cmd);

                dr["tk_hs_no1"] = dataF6.Rows[0]["tk_hs_no1"];
                dr["tk_hs_co1"] = dataF6.Rows[0]["tk_hs_co1"];
                dr["tk_hs_no2"] = dataF6.Rows[0]["tk_hs_no2"];
                dr["tk_hs_co2"] = dataF6.Rows[0]["tk_hs_co2"];
                // Tables[1] is tbDetail; the new rows are left in the Added state.
                DsTrans.Tables[1].Rows.Add(dr);
            }

        }
    }
}

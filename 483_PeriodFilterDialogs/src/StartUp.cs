/*
 * Runs a WPF module that asks for a year, month and unit code, loads allocation entries for that
 * period through the Glctpbdk-Load procedure, and shows them in a master/detail browse window
 * where rows are ticked through a boolean tag column. Show must run first, because it builds the
 * static cmdQuery and oBrowse that every handler reuses. As a result, each reload (CTRL_R) and
 * amount refresh (UpdateAmount) repeats the same year, period and unit, and CheckData reads nYear
 * and nMonth. F4 creates postings for the ticked rows, F8 removes them, and F7 opens a print form
 * for them. F4 and F8 copy their rows into a DataTable named ctpbdk, bulk-load it into a session
 * temp table #ctpbdk, then run Glctpbdk-New or Glctpbdk-Del on that same connection, after which
 * the grid is reloaded and all ticks are cleared.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Linq;
using System.Data.SqlClient;
using JalroTra;
using LordeVik;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;


namespace PeriodFilterDialogs
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Latest result of cmdQuery; Show and oBrowse_CTRL_R replace it each time the data is
        /// loaded.
        /// </summary>
        public static DataSet dsDmpb;
        /// <summary>
        /// Menu command row; it supplies the window titles (Title, Title2), the column layouts for
        /// both grids (Vbrowse1, Ebrowse1) and the report file used by Print.
        /// </summary>
        public static DataRow drCommandInfo;
        /// <summary>
        /// One-row table with two empty date columns; Print copies it to pass extra report fields.
        /// </summary>
        private static DataTable dtInfo;
        private LorlaNor.SM.FormBrowse2.FormBrowse2 oBrowse;
        public static DateTime Ngay_ct;
        public static string Ma_nt0 = "VND";
        /// <summary>
        /// Start at the current year and month as the filter defaults; after the dialog they hold
        /// the chosen period, which CheckData also sends.
        /// </summary>
        public static int nYear = DateTime.Now.Year, nMonth = DateTime.Now.Month;
        public static string ma_dvcs = "";
        private static string sSo_ct;
        /// <summary>
        /// Built once in Show and executed again by oBrowse_CTRL_R and UpdateAmount, so each reload
        /// uses the period and unit picked in the filter dialog.
        /// </summary>
        private static SqlCommand cmdQuery;
        public static DataTable TableFields;
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_KS;
        /// <summary>
        /// Voucher code sent to Glctpbdk-New and Glctpbdk-Del and written into the ma_ct column of
        /// processed rows.
        /// </summary>
        public static string Ma_ct = "PK2";
        /// <summary>
        /// Current user's id, stamped into user_id and user_id0 by UpdateCreateDate.
        /// </summary>
        public static int M_User_Id = 0;
        public override void Run()
        {
            // Namespace is set before Show so it is in place for everything Show does.
            Namespace = "Glctpbdk";
            Show(Menu_Id);
        }

        private void Show(String id)
        {
            // Command info must be fetched first, because every title and browse layout below is
            // read from it.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (String)SysObj.GetOption("M_MA_NT0");
            // Reads the id from the first row of the user info table.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

            // Without command info the module stops. Inside a process named ZalnoVel the
            // application keeps running, and only this call returns.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                {
                    Application.Current.Shutdown();
                }
                return;
            }

            // Tao bang thông tin
            dtInfo = new DataTable("tblInfo");
            // Two date columns with one row; the row is added empty so Print can write into
            // Rows[0] without adding one.
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Rows.Add(new object[] { });

            TableFields = ListFunc.GetSqlTableFieldList(SysObj, "dmkc");
            // A failure reading either system variable is swallowed, leaving that field at its
            // previous value (DateTime.MinValue if never set).
            try
            {
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_KS = (DateTime)SysObj.GetSysVar("M_NGAY_KS");
            }
            catch (Exception)
            { }

            // One-row filter that the dialog edits in place through its DataContext; it is seeded
            // with the current year, month and the user's unit.
            DataTable filter = new DataTable("Filter");
            filter.Columns.Add("nam", typeof(int));
            filter.Columns.Add("thang", typeof(int));
            filter.Columns.Add("ma_dvcs", typeof(string));
            filter.Rows.Add(new object[] { nYear, nMonth, SysObj.M_ma_dvcs });

            PeriodFilterForm oLoc = new PeriodFilterForm();
            oLoc.DataContext = filter;

            oLoc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            // Any language code other than "V" takes the alternate Title2 caption; the same rule
            // picks Ebrowse1 over Vbrowse1 below.
            if (M_LAN != "V")
            {
                oLoc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
            }

            //Bat Loc len
            if (!(bool)oLoc.ShowDialog()) return;

            // Read back by column position: 0 is the year, 1 the month, 2 the trimmed unit code.
            nYear = (int)filter.Rows[0][0];
            nMonth = (int)filter.Rows[0][1];
            ma_dvcs = filter.Rows[0][2].ToString().Trim();

            // Lay thong tin tu cac Hoa don Phan bo
            cmdQuery = new SqlCommand();
            // Parameters are bound here once; later reloads reuse this command object unchanged.
            cmdQuery.CommandText = "Exec [dbo].[Glctpbdk-Load] @Year, @Period, @Ma_dvcs";
            cmdQuery.Parameters.Add("@Year", SqlDbType.Int).Value = nYear;
            cmdQuery.Parameters.Add("@Period", SqlDbType.Int).Value = nMonth;
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

            dsDmpb = SysObj.ExcuteReader(cmdQuery);
            // A null result or an empty DataSet ends the module silently, without showing the
            // browse window.
            if (dsDmpb == null || dsDmpb.Tables.Count == 0) return;

            // The master grid binds the loaded table itself, so tag ticks and values written by
            // the handlers land in dsDmpb.Tables[0].
            DataTable tblPhieunhap = dsDmpb.Tables[0];
            
            // The detail grid gets an independent copy with stt forced to "1" on every row;
            // AcceptChanges puts those rows back in the Unchanged state.
            DataTable tblPhieunhapct = dsDmpb.Tables[0].Copy();
            foreach (DataRow row in tblPhieunhapct.Rows)
            {
                row["stt"] = "1";
            }

            tblPhieunhapct.AcceptChanges();


            String[] tt;
            if (M_LAN == "V")
            {
                // The layout string must contain at least one '|': the part before it describes
                // the master grid columns, the part after it the detail grid.
                tt = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            }
            else
            {
                tt = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            }
            String tt1 = tt[0];
            String tt2 = tt[1];


            // Mo co so du lieu hien thi
            dsDmpb.Tables[0].TableName = "dmpbky";
            // "stt_rec_bt" is the key column shared by master and detail; the handlers also match
            // and join rows by it.
            oBrowse = new LorlaNor.SM.FormBrowse2.FormBrowse2(SysObj, tblPhieunhap.DefaultView,
                                                          tblPhieunhapct.DefaultView, tt1, tt2, "stt_rec_bt");

            // The browse form's function keys are routed here: F4 creates postings, F7 prints, F8
            // deletes, Ctrl+R reloads.
            oBrowse.F4 += oBrowse_F4;
            oBrowse.F7 += oBrowse_F7;
            oBrowse.F8 += oBrowse_F8;
            oBrowse.CTRL_R += oBrowse_CTRL_R;

            oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;

            // Option, filter, edit and detail buttons are hidden, so the toolbar exposes only this
            // module's own actions.
            var btnOption = oBrowse.frmBrw.ToolBar.FindName("btnOption") as ToolBarButton;
            btnOption.Visibility = Visibility.Collapsed;

            var btnFilter = oBrowse.frmBrw.ToolBar.FindName("btnFilter") as ToolBarButton;
            btnFilter.Visibility = Visibility.Collapsed;

            var btnEdit = oBrowse.frmBrw.ToolBar.FindName("btnEdit") as ToolBarButton;
            btnEdit.Visibility = Visibility.Collapsed;

            var btnDetail = oBrowse.frmBrw.ToolBar.FindName("btnDetail") as ToolBarButton;
            btnDetail.Visibility = Visibility.Collapsed;

            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V")
            {
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
            }

            // The create and delete buttons are added only when the window has a tbReport toolbar;
            // otherwise F4 and F8 stay the only entry points.
            var tb = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (tb != null)
            {
                var toolBar = tb as ToolBar;

                ToolBarButton btnMoi = new ToolBarButton();
                btnMoi.BorderBrush = Brushes.Transparent;
                btnMoi.Name = "btnMoi";
                btnMoi.Text = "Tạo bút toán";
                btnMoi.ToolTip = "F4";
                btnMoi.ImagePath = @"Images\AddNew.png";
                btnMoi.Click += newButton_Click;
                // Inserted at position 1; btnXoa then goes to position 3, counted after btnMoi is
                // already in the list.
                toolBar.Items.Insert(1, btnMoi);

                ToolBarButton btnXoa = new ToolBarButton();
                btnXoa.BorderBrush = Brushes.Transparent;
                btnXoa.Name = "btnXoa";
                btnXoa.Text = "Xoá bút toán";
                btnXoa.ToolTip = "F8";
                btnXoa.ImagePath = @"Images\Delete.png";
                btnXoa.Click += delButton_Click;
                toolBar.Items.Insert(3, btnXoa);
            }
            oBrowse.frmBrw.LanguageID = "GlctpbdkBrowse";
            //Bat co so du lieu len
            oBrowse.ShowDialog();
            // Runs only after the modal browse window closes; the filter dialog is closed
            // afterwards.
            oLoc.Close();
        }

        /// <summary>
        /// Reloads the grid with the stored query, and is also called directly after F4 and F8
        /// finish to show the saved state.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Pending cell and record edits are committed first, so a half-edited cell does not
            // hold the grid in edit mode while its source is swapped.
            if(oBrowse.frmBrw.oBrowse.ActiveCell != null)
            {
                oBrowse.frmBrw.oBrowse.ActiveCell.EndEditMode();
            }

            if (oBrowse.frmBrw.oBrowse.ActiveRecord != null)
            {
                ((DataRecord)oBrowse.frmBrw.oBrowse.ActiveRecord).Update();
            }

            int index = -1;
            // Re-executes the stored command; an empty or null result leaves the current grid
            // contents in place.
            dsDmpb = SysObj.ExcuteReader(cmdQuery);
            if (dsDmpb == null || dsDmpb.Tables.Count == 0) return;

            DataTable tblPhieunhap = dsDmpb.Tables[0];

            // As in Show, the detail view is a copy of the master with stt set to "1" and changes
            // accepted.
            DataTable tblPhieunhapct = dsDmpb.Tables[0].Copy();
            foreach (DataRow row in tblPhieunhapct.Rows)
            {
                row["stt"] = "1";
            }

            tblPhieunhapct.AcceptChanges();

            // Both grids are rebound to the fresh tables; every earlier tick is gone because the
            // new rows come straight from the query.
            oBrowse.frmBrw.oBrowse.DataSource = tblPhieunhap.DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = tblPhieunhapct.DefaultView;


            oBrowse.frmBrw.oBrowse.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (index >= oBrowse.frmBrw.oBrowse.Records.Count) index = oBrowse.frmBrw.oBrowse.Records.Count - 1;

                if (index >= 0)
                {
                    oBrowse.frmBrw.oBrowse.ActiveRecord = oBrowse.frmBrw.oBrowse.Records[index];
                }

            }), System.Windows.Threading.DispatcherPriority.Background);

        }

        /// <summary>
        /// The toolbar create button runs the same path as F4.
        /// </summary>
        void newButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(sender, e);
            return;
        }

        /// <summary>
        /// The toolbar delete button runs the same path as F8.
        /// </summary>
        void delButton_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F8(sender, e);
            return;
        }

        /// <summary>
        /// Keys are handled in the preview phase on the browse window, before the grid itself
        /// processes them.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape is marked handled and closes the window in which the key was pressed.
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                (sender as Window).Close();
                return;
            }

            // Đánh dấu
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // Ctrl+A ticks every row and Ctrl+U unticks every row; both check the live
                // keyboard state rather than e.Key.
                if (Keyboard.IsKeyDown(Key.A))
                {
                    SelectAll(true);
                }

                if (Keyboard.IsKeyDown(Key.U))
                {
                    SelectAll(false);
                }
            }

            // Chon F8
            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
            {
                // A plain Space with no modifiers toggles the tick on the active row only.
                SelectEntry();
            }
        }

        /// <summary>
        /// Toggles the tag cell of the active grid row; group or other non-data records are
        /// ignored.
        /// </summary>
        private void SelectEntry()
        {
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;

            if (record == null) return;
            if (record.RecordType != RecordType.DataRecord) return;

            // A null or DBNull tag becomes false, so on such a row the first Space press sets it
            // to false and the second one ticks it.
            if (record.Cells["tag"].Value == null)
            {
                record.Cells["tag"].Value = false;
                return;
            }


            if (record.Cells["tag"].Value is DBNull)
            {
                record.Cells["tag"].Value = false;
                return;
            }

            // The value is assumed to be a bool at this point; true flips to false and back.
            record.Cells["tag"].Value = !(bool)record.Cells["tag"].Value;
        }


        /// <summary>
        /// Writes the same tag value into every top-level record, e.g. SelectAll(false) after F4 or
        /// F8 clears all ticks.
        /// </summary>
        void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord rec = oBrowse.DataGrid.Records[i] as DataRecord;

                rec.Cells["tag"].Value = tag;
                // Ending edit mode and calling Update pushes the new value into the underlying
                // DataRowView, which F4, F7 and F8 read through the DataView.
                rec.Cells["tag"].EndEditMode();

                rec.Update();
            }
        }

        /// <summary>
        /// Creates allocation postings for the ticked rows: collects them, asks for confirmation
        /// when postings already exist, lets the user fill in the voucher, stamps audit fields,
        /// uploads and runs Glctpbdk-New, then reloads.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            // Load du lieu dang duyet
            if(oBrowse.DataGrid.ActiveCell != null)
            {
                // Committing the active cell and record makes a tick the user just clicked visible
                // in the DataView before it is filtered.
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            }

            if (oBrowse.DataGrid.ActiveRecord != null)
            {
                ((DataRecord)oBrowse.DataGrid.ActiveRecord).Update();
            }

            DataView dataview = oBrowse.DataGrid.DataSource as DataView;

            // Ticked rows are read from the DataView behind the grid, so the tag column must
            // already hold committed bool values.
            DataRowView[] entryRows1 =  dataview
                .Cast<DataRowView>()
                .Where(x => (bool)x["tag"])
                .ToArray();


            // With nothing ticked the user is told and no database call is made.
            if ( !entryRows1.Any())
            {
                ExMessageBox.Show(341, SysObj, "Chưa chọn các bút toán phân bổ!");
                return;
            }

            // Lay danh sach ma but toan da chon
            string stt_rec_bt_selected = 
                string.Join( ";", entryRows1
                              .Select(x => x["stt_rec_bt"].ToString())
                              .ToArray());
            
            // Always false here; it is passed unchanged into FrmTaobt.
            bool visibleChk_sdsoct_old = false;

            // CheckData receives the ticked keys joined by ';', e.g. rows A1 and B2 give "A1;B2";
            // when it reports existing data, the run continues only if the user answers Yes to
            // re-allocate.
            if (CheckData ( stt_rec_bt_selected ))
            {
                if (ExMessageBox.Show(343, SysObj, "Các bút toán phân bổ như vậy đã có. Có phân bổ lại không?", "", MessageBoxButton.YesNo, MessageBoxImage.Asterisk)
                    != MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // Luu lai vi tri cua dong hien thoi truoc khi cho phep thuc hien chuc nang nay
            int index = -1;
            // The active row position is saved so focus can return to the same index after the
            // reload.
            if (oBrowse.DataGrid.ActiveRecord != null)
            {
                index = oBrowse.DataGrid.ActiveRecord.Index;
            }

            // Tao bang phan bo tu cac dong da chon
            DataTable Phanbo = entryRows1.Select(x => x.Row).CopyToDataTable();
            // The table name must match the server table: Upload reads that table's columns and
            // creates the temp table #ctpbdk under this name.
            Phanbo.TableName = "ctpbdk";
            // Every copied row came from a ticked row, so this yields views over all of Phanbo;
            // edits made through them change the copy, not the grid rows.
            DataRowView[] entryRows = Phanbo.DefaultView.Cast<DataRowView>().Where(x => (bool)x["tag"]).ToArray();

            
            // Giữ lại Số Quyển chứng từ và số chứng từ của dòng hiện thời

            string Ma_qs = "";
            string So_ct = "";

            DataRowView temp = null;
            // Book code and voucher number are prefilled from the active grid row, or from the
            // first ticked row when none is active.
            if (oBrowse.DataGrid.ActiveDataItem != null)
            {
                temp = oBrowse.DataGrid.ActiveDataItem as DataRowView;
            }
            else
            {
                temp = entryRows[0];
            }

            Ma_qs = temp["ma_qs"].ToString();
            So_ct = temp["so_ct"].ToString();

            // Ho tro giao dien
            FrmTaobt tpBT = new FrmTaobt();

            // The entry form reuses the browse window title and receives the copied rows to edit.
            tpBT.Title = oBrowse.frmBrw.Title;

            tpBT.txtMa_qs .Text = Ma_qs;
            tpBT.txtso_ct1.Text = So_ct;

            tpBT.Rows = entryRows;
            tpBT._visibleChk_sdsoct_old = visibleChk_sdsoct_old;

            // Nhap lieu
            bool? result = tpBT.ShowDialog();

            // Closing or cancelling the entry form (false or null) leaves the database untouched;
            // the audit stamps and uploads below run only after a confirmed result.
            if (result != true) return;

            // Cap nhat ngay ghi so
            UpdateCreateDate(entryRows);

            // Cap nhat ket qua ket syvario
            UpdateInfo(entryRows, entryRows1);

            // Save changes
            using (SqlConnection connection = GetConnection())
            {
                // Upload and Glctpbdk-New share one connection because #ctpbdk is a session temp
                // table: it is visible only there and is dropped when the using block disposes the
                // connection.
                Upload(Phanbo, connection);

                SqlCommand cmd = new SqlCommand("EXEC [dbo].[Glctpbdk-New] @Ma_ct", connection);
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
                cmd.ExecuteNonQuery();
            }

            // Cap nhat so lieu phan bổ
            UpdateAmount(entryRows1);

            // Kich hoạt tải lại dữ liệu ở CTRL_R
            oBrowse_CTRL_R(null, null);
            // Runs after the reload, so it clears ticks on the newly bound rows.
            SelectAll(false);

            //Set lại hàng focus
            if (index == -1)
            {
                // With no saved position the browse form picks its own active row; otherwise the
                // saved index is applied to the reloaded records.
                oBrowse.SetActiveRecord();
            }
            else
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            }

            // Thông báo thực hiện thành công
            ExMessageBox.Show(330, SysObj, "Chương trình đã thực hiện xong!");
        }

        /// <summary>
        /// Copies voucher, status and audit fields from the edited copies (list1) back to the grid
        /// rows (list2) so the grid reflects what was saved.
        /// </summary>
        void UpdateInfo(DataRowView[] list1, DataRowView[] list2)
        {
            foreach (var item in list1)
            {
                var stt_rec_bt = item["stt_rec_bt"].ToString().Trim();
                // Rows are matched by trimmed stt_rec_bt; only the first match is updated, and a
                // copy with no matching grid row is skipped.
                var temp1 =
                    list2
                    .FirstOrDefault(x => x["stt_rec_bt"].ToString().Trim() == stt_rec_bt);

                if (temp1 != null)
                {
                    temp1["status"] = item["status"];
                    temp1["ma_qs"] = item["ma_qs"];
                    temp1["so_ct"] = item["so_ct"];

                    // ma_ct is set from the module constant instead of being copied from the
                    // source row.
                    temp1["ma_ct"] = Ma_ct;
                    temp1["date0"] = item["date0"];
                    temp1["time0"] = item["time0"];
                    temp1["user_id0"] = item["user_id0"];
                    temp1["user_name0"] = item["user_name0"];

                    temp1["date"] = item["date"];
                    temp1["time"] = item["time"];
                    temp1["user_id"] = item["user_id"];
                    temp1["user_name"] = item["user_name"];
                }
            }
        }

        /// <summary>
        /// Marks each row as posted (status "2") and stamps creation and last-change audit fields
        /// with the same moment and the current user.
        /// </summary>
        void UpdateCreateDate(DataRowView[] rows)
        {
            foreach (DataRowView row in rows)
            {
                row["status"] = "2";
                row["ma_ct"] = Ma_ct;

                // The date is written as a short date string in the current culture, and the time
                // as 24-hour text, e.g. 14:05:09.
                row["date"]= row["date0"] = DateTime.Now.Date.ToShortDateString();
                row["time"]= row["time0"] = DateTime.Now.ToString("HH:mm:ss");

                row["user_id"] = row["user_id0"] = M_User_Id;

                // The user name comes from the first row of the session's user info, the same row
                // that supplied M_User_Id.
                row["user_name"]                            = 
                row["user_name0"]                           = 
                    SysObj.UserInfo.Rows[0]["user_name"].ToString();
            }
        }

        /// <summary>
        /// Reverses UpdateCreateDate on the given rows before a delete: status, voucher, audit
        /// dates, times and users become DBNull.
        /// </summary>
        void SetEmptyCreateDate(DataRowView[] rows)
        {
            foreach (DataRowView row in rows)
            {
                row["status"] = DBNull.Value;
                row["ma_qs"] = DBNull.Value;
                row["so_ct"] = DBNull.Value;
                // ma_ct is cleared to an empty string, not to DBNull like the other columns.
                row["ma_ct"] = "";

                row["date"] = row["date0"] = DBNull.Value;
                row["time"] = row["time0"] = DBNull.Value;

                row["user_id"] = row["user_id0"] = DBNull.Value;

                row["user_name"] =
                row["user_name0"] =
                    DBNull.Value;
            }
        }

        /// <summary>
        /// Bulk-loads a DataTable into a temp table named "#" plus the table's name on the caller's
        /// open connection; the caller must run its procedure on that same connection.
        /// </summary>
        public void Upload(DataTable tbl, SqlConnection connection)
        {
            // Xác định xem có tồn tại bảng hay không
            string tableName = tbl.TableName;

            // Tạo bảng tạm
            string tmpSql = "";
            // This call also removes from tbl every column the server table lacks, so the bulk
            // copy below sends only matching columns.
            string strFields = GetMergeFields(tbl, true);

            // Tạo TABLE tạm
            tmpSql = string.Format("Select {0} Into [#{1}] From [{1}] Where 1=0", strFields, tableName);

            // SELECT INTO with WHERE 1=0 creates an empty temp table with the server table's
            // column types, in the same column order as tbl.
            using (SqlCommand cmd = new SqlCommand(tmpSql, connection))
            {
                // CommandTimeout is in seconds, so 15 * 60 * 1000 gives 900000 seconds.
                cmd.CommandTimeout = 15 * 60 * 1000;
                cmd.ExecuteNonQuery();
            }


            // Đẩy dữ liệu vào bảng tạm
            using (SqlBulkCopy s = new SqlBulkCopy(connection))
            {
                // Rows go to the server 100 at a time; BulkCopyTimeout is also in seconds, giving
                // 9000000 here.
                s.BatchSize = 100;
                s.BulkCopyTimeout = 15 * 60 * 10000;
                string destableName = string.Format("[#{0}]", tableName);
                s.DestinationTableName = destableName;
                // No column mappings are set, so columns map by position; this lines up because
                // the temp table was created from the same trimmed column list in tbl's order.
                s.WriteToServer(tbl);
            }

        }

        /// <summary>
        /// Lay ket hop cac truong giong nhau
        /// </summary>
        public string GetMergeFields(DataTable tbl, bool isid)
        {
            // The DataTable's name is used as the server table name whose columns are looked up.
            string tableName = tbl.TableName;

            string[] tblstruct = ReadStruct(tableName, isid);

            string ListStr = "";

            // Columns not in the server list are collected first and removed afterwards, because a
            // column collection cannot change during its own enumeration.
            var deleteCols = tbl.Columns.Cast<DataColumn>().Where(x => !tblstruct.Contains(x.ColumnName)).ToArray();
            foreach (var item in deleteCols)
            {
                tbl.Columns.Remove(item);
            }

            foreach (DataColumn col in tbl.Columns)
            {
                // The first column is written without a leading comma, e.g. remaining columns a,
                // b, c give "a,b,c"; if no columns remain the result is an empty string.
                if (string.IsNullOrEmpty(ListStr.Trim()))
                {
                    ListStr += col.ColumnName;
                    continue;
                }

                ListStr += "," + col.ColumnName;
            }

            // The returned list follows tbl's column order, which Upload relies on for the
            // positional bulk copy.
            return ListStr;
        }

        /// <summary>
        ///Đọc chi tiết cấu trúc bảng
        /// </summary>
        /// <param name="name">Ten bang</param>
        /// <returns>Danh sách tên cột</returns>
        public string[] ReadStruct(string name, bool isid)
        {
            //Creates SQLCommand
            string sql = @"SELECT column_name as name FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @name";
            // With isid false, identity columns are removed from the result through EXCEPT; Upload
            // passes true, so they are kept.
            if (!isid)
            {
                sql +=
                  @"
                    EXCEPT
                    SELECT a.name FROM sys.identity_columns a JOIN sys.objects b ON a.object_id = b.object_id WHERE b.name = @name";
            }

            //Creates DataSet
            DataSet ds = new DataSet();

            // Uses its own short-lived connection, separate from the one Upload is loading into.
            using (SqlConnection connection = GetConnection())
            {
                SqlCommand cmd = new SqlCommand(sql, connection);
                cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = (object)name ?? DBNull.Value;

                //Creates SQLDataAdapter
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                //Fill the Dataset
                adapter.Fill(ds);
            }

            // An empty array means no columns matched, which makes GetMergeFields strip every
            // column.
            if(ds.Tables.Count == 0) return new string[]{};

            // Names are trimmed, and GetMergeFields compares them with an exact, case-sensitive
            // Contains.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(x=> x["name"].ToString().Trim()).ToArray();
        }


        /// <summary>
        /// Tạo kết nối mới
        /// </summary>
        SqlConnection GetConnection()
        {
            // Returns an already opened connection; the caller owns it and must dispose it.
            SqlConnection connection = new SqlConnection(JalroTra.StartupBase.SysObj.M_ConnectString);
            connection.Open();
            return connection;
        }

        // In
        void oBrowse_F7(object sender, EventArgs e)
        {
            // Load du lieu dang duyet
            if (oBrowse.DataGrid.ActiveCell != null)
            {
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            }

            if (oBrowse.DataGrid.ActiveRecord != null)
            {
                ((DataRecord)oBrowse.DataGrid.ActiveRecord).Update();
            }

            // Same commit-then-filter step as F4: only committed ticks are seen.
            DataView dataview = oBrowse.DataGrid.DataSource as DataView;
            DataRowView[] entryRows1 = dataview
                .Cast<DataRowView>()
                .Where(x => (bool)x["tag"])
                .ToArray();
            if (!entryRows1.Any())
            {
                ExMessageBox.Show(16, SysObj, "Phải đánh dấu trước khi thực hiện chức năng này!");
                return;
            }

            // The print form is shown modelessly with the ticked row views.
            FrmIn prnf = new FrmIn();
            prnf.Rows = entryRows1;
            prnf.Show();

            // Ticks are cleared right after the print form opens; the form still holds the same
            // row views.
            SelectAll(false);
        }

        /// <summary>
        /// Removes postings for the ticked rows: requires existing allocation data and a confirmed
        /// prompt, clears the rows' voucher and audit fields, uploads them and runs Glctpbdk-Del,
        /// then reloads.
        /// </summary>
        void oBrowse_F8(object sender, EventArgs e)
        {
            // Load du lieu dang duyet
            if (oBrowse.DataGrid.ActiveCell != null)
            {
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            }

            if (oBrowse.DataGrid.ActiveRecord != null)
            {
                ((DataRecord)oBrowse.DataGrid.ActiveRecord).Update();
            }

            DataView dataview = oBrowse.DataGrid.DataSource as DataView;

            DataRowView[] entryRows1 = dataview
                .Cast<DataRowView>()
                .Where(x => (bool)x["tag"])
                .ToArray();


            if (!entryRows1.Any())
            {
                ExMessageBox.Show(341, SysObj, "Chưa chọn các bút toán phân bổ!");
                return;
            }

            // Lay danh sach ma but toan da chon
            string stt_rec_bt_selected =
                string.Join(";", entryRows1
                              .Select(x => x["stt_rec_bt"].ToString())
                              .ToArray());


            // Deleting goes ahead only when CheckData finds allocation data for the joined keys.
            if (!CheckData(stt_rec_bt_selected))
            {
                ExMessageBox.Show(346, SysObj, "Bút toán này chưa được phân bổ!");
                return;
            }


            // The prompt defaults to No, and a No answer stops before anything is changed.
            if (ExMessageBox.Show(1530, SysObj, "Có chắc chắn xóa không?", "Ledger Suite 11 .NET", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No)
                == MessageBoxResult.No)
            {
                return;
            }

            // Luu lai vi tri cua dong hien thoi truoc khi cho phep thuc hien chuc nang nay
            int index = -1;
            if (oBrowse.DataGrid.ActiveRecord != null)
            {
                index = oBrowse.DataGrid.ActiveRecord.Index;
            }

            // Xóa thông tin về ngày , người ghi sổ
            SetEmptyCreateDate(entryRows1);

            // SetEmptyCreateDate has already cleared the grid rows themselves, so the copies
            // uploaded here carry the emptied fields.
            DataTable Phanbo = entryRows1.Select(x => x.Row).CopyToDataTable();
            Phanbo.TableName = "ctpbdk";

            
            // Save changes
            using (SqlConnection connection = GetConnection())
            {
                // As in F4, the temp table and the Glctpbdk-Del call must share this connection.
                Upload(Phanbo, connection);

                SqlCommand cmd = new SqlCommand("EXEC [dbo].[Glctpbdk-Del] @Ma_ct", connection);
                cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = Ma_ct;
                cmd.ExecuteNonQuery();
            }


            // Cap nhat so lieu phan bổ
            UpdateAmount(entryRows1);

            // Kich hoạt tải lại dữ liệu ở CTRL_R
            oBrowse_CTRL_R(null, null);
            // Clears ticks on the freshly reloaded rows.
            SelectAll(false);

            //Set lại hàng focus
            if (index == -1)
            {
                oBrowse.SetActiveRecord();
            }
            else
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            }

            // Thông báo thực hiện thành công
            ExMessageBox.Show(330, SysObj, "Chương trình đã thực hiện xong!");

        }

        // Lay danh sach cac sct phan bo
        string GetSelectedEntries()
        {
            // Load du lieu dang duyet
            if (oBrowse.DataGrid.ActiveCell != null)
            {
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            }

            if (oBrowse.DataGrid.ActiveRecord != null)
            {
                ((DataRecord)oBrowse.DataGrid.ActiveRecord).Update();
            }

            // Builds a ';'-separated list of the trimmed keys of ticked records, or returns null
            // after warning when none are ticked.
            string ret = "";

            // Lay chứng từ phân bổ
            foreach (DataRecord row in oBrowse.DataGrid.Records)
            {
                if (isSelected(row))
                {
                    // Each key is prefixed with ';', so ticking A1 and B2 builds ";A1;B2".
                    ret += ";" + row.Cells["stt_rec_bt"].Value.ToString().Trim();
                }
            }

            if (ret == "")
            {
                // Thông báo chọn chứng từ phân bổ
                ExMessageBox.Show(341, SysObj, "Chưa chọn các bút toán phân bổ!");
                return null;
            }

            // Dropping the first character strips the leading separator, e.g. ";A1;B2" becomes
            // "A1;B2".
            return ret.Substring(1);
        }

        /// <summary>
        /// Kiem tra dòng đánh dấu hay không
        /// </summary>
        bool isSelected(DataRecord rec)
        {
            // Reads the on-screen editor value when the tag cell has a presenter, and falls back
            // to the stored cell value for rows with no presenter.
            if (rec == null) return false;

            var prenter = CellValuePresenter.FromCell(rec.Cells["tag"]);
            if (prenter == null || prenter.Editor == null)
            {
                return (bool)rec.Cells["tag"].Value;
            }

            return (bool)prenter.Editor.Value;
        }

        // In danh sách
        void Print(DataSet ds)
        {
            // The report layout comes from the command's rep_file column.
            SmReport.ReportManager reportManager = new SmReport.ReportManager(SysObj, drCommandInfo["rep_file"].ToString());

            // A copy of the one-row info table gains an so_ct column filled from sSo_ct.
            DataTable oTable = dtInfo.Copy();
            oTable.Columns.Add("so_ct");

            oTable.Rows[0]["so_ct"] = sSo_ct;
            // The added table is named tblInfo, so ds must not already hold a table with that
            // name.
            ds.Tables.Add(oTable);

            //In phieu
            reportManager.Preview(ds);
        }

        // Sau khi phan bo thi lay lai chi tiet
        void UpdateAmount(DataRowView[] rows)
        {
            // Lay du lieu phan bo
            DataSet dsDmpb = SysObj.ExcuteReader(cmdQuery);

            // Lay tat ca cac dong phan bo
            DataView Dmpb = dsDmpb.Tables[0].DefaultView;
            // Sorting by stt_rec_bt is required for FindRows to search that column.
            Dmpb.Sort = "stt_rec_bt";

            foreach ( DataRowView item in rows)
            {
                string sttrec = item["stt_rec_bt"].ToString().Trim();
                // Looks up the fresh row for each trimmed key; rows with no match keep their old
                // amounts.
                var blrow     = Dmpb.FindRows(sttrec);

                // Only the first match is used; it supplies the eight allocated and remaining
                // amount columns, in both currencies and for both amount sets.
                if (blrow != null && blrow.Length > 0)
                {
                    DataRowView temp = blrow[0];

                    item["tien_pb"]     = temp["tien_pb"];
                    item["tien_pb_nt"]  = temp["tien_pb_nt"];
                    item["tien_cl"]     = temp["tien_cl"];
                    item["tien_cl_nt"] = temp["tien_cl_nt"];

                    item["tien_pb2"] = temp["tien_pb2"];
                    item["tien_pb_nt2"] = temp["tien_pb_nt2"];
                    item["tien_cl2"] = temp["tien_cl2"];
                    item["tien_cl_nt2"] = temp["tien_cl_nt2"];
                }
            }
            

        }

        /// <summary>
        /// Kiem tra du lieu phan bo theo mã bút toán
        /// </summary>
        /// <param name="stt_rec_bt">Danh sách mã bút toán, cách nhau bởi dấu ;</param>
        /// <returns>Có dữ liệu phân bổ hay không</returns>
        public bool CheckData(string stt_rec_bt)
        {
            //Creates SQLCommand
            SqlCommand cmd = new SqlCommand();
            // Asks Glctpbdk-Check whether the period already has allocation data for the given
            // ';'-separated keys.
            cmd.CommandText = @"
                EXEC [dbo].[Glctpbdk-Check] @Year, @Period, @stt_rec_bt";

            cmd.Parameters.Add("@Year",         SqlDbType.Int)      .Value = nYear;
            cmd.Parameters.Add("@Period",       SqlDbType.Int)      .Value = nMonth;
            cmd.Parameters.Add("@stt_rec_bt",   SqlDbType.VarChar)  .Value = stt_rec_bt;

            // Lay du lieu phan bo
            DataSet dataset = SysObj.ExcuteReader(cmd);
            // Assumes the procedure returns at least one table; its first table is renamed
            // tbDetail.
            dataset.Tables[0].TableName = "tbDetail";

            // Any returned row counts as existing data; zero rows means none.
            return dataset.Tables[0].Rows.Count > 0 ;
        }

    }
}

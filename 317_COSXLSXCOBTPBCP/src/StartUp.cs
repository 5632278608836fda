/*
 * Runs a period-based cost allocation entry screen. A start dialog supplies the period; then two
 * checks against the database show warnings, and a header/detail pair of tables is loaded into a
 * two-grid browse window. Toolbar buttons and the F4, F8 and F7 keys act on the grid rows marked
 * in the boolean "tag" column: they create numbered entries, delete them or print them, and a
 * separate button opens a single voucher. The static cmd gets its four period parameters and its
 * list procedure text in Run. CTRL_R reruns that same command to reload both grids, so Run must
 * finish building it before any refresh. After each server call, Update stamps the marked rows in
 * memory with audit and posting-status values.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse2;
using Sql = DalnoLio.Sql;
using ToolBarButton = JalroTra.ToolBarButton;

#endregion


namespace COSXLSX.COBTPBCP
{
    /// <summary>
    /// Holds the period, session and browse state as fields shared by Run and all the grid and
    /// toolbar handlers below.
    /// </summary>
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the "form|grid" browse spec from the command info row; Run splits it on '|' to
        /// name the browse form and its grid.
        /// </summary>
        private string strBrowse = "";
        public static DataTable dt = new();
        public static DataSet ds = new();
        public static DataTable dt_tong = new();
        public static FormBrowse2 oBrowse;
        public static string titleWindow = string.Empty;
        public static int M_User_Id = 0;

        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_DONG_SO;
        public static DataRow CommandInfo;
        public static string M_MA_DVCS = "";
        public static decimal nam, ky;
        public static string Ma_dvcs;

        /// <summary>
        /// Detail table: always the last table of the list procedure's result, bound to the lower
        /// grid.
        /// </summary>
        private DataTable tbCt;
        /// <summary>
        /// Header table: always the second-to-last table of the result, bound to the main grid
        /// whose rows are marked and acted on.
        /// </summary>
        private DataTable tbPh;

        /// <summary>
        /// Shared command whose parameters are added once in Run; CTRL_R reruns it with whatever
        /// CommandText Run left on it.
        /// </summary>
        public static SqlCommand cmd = new();
        public override void Run()
        {
            Namespace = GetType().Namespace;
            // This row supplies the title columns bar/bar2, the list procedure name in store_proc,
            // and the browse specs VBrowse1/EBrowse1.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            M_MA_DVCS = SysObj.M_ma_dvcs.ToString();
            M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_NGAY_DONG_SO = (DateTime)SysObj.GetSysVar("M_NGAY_DONG_SO");
            // Convert.ToInt16 throws OverflowException for a user id above 32767.
            M_User_Id = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
            // The language code "V" selects the bar column; any other value selects bar2.
            titleWindow = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
            StartFrm frmstartup = new();
            frmstartup.Title = titleWindow;
            frmstartup.ShowDialog();
            // Work continues only when the start dialog ended with its window hidden; a dialog
            // closed any other way ends Run before any query.
            if (frmstartup.Visibility != Visibility.Hidden)
                return;

            // These parameters are added only here; adding them again to the same static command
            // would duplicate the names and make the call fail.
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = Ma_dvcs;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_User_Id;
            // The ";2" suffix runs member 2 of the numbered procedure group, which is a SQL Server
            // feature.
            cmd.CommandText = "Exec [Cosxlsx-COBTPBCP_Checkpb];2 @Nam, @ky, @Ma_dvcs, @user_id";

            // The result must have at least two tables. Rows in the first table raise warning 1269
            // and rows in the second raise warning 1270. Neither warning stops the load.
            var Check = Sql.ExcuteReader(cmd);
            if (Check.Tables[0].Rows.Count > 0)
            {
                var read = string.Empty;
                foreach (DataRow item in Check.Tables[0].Rows)
                    read = read + "," + item["ma_sp"].ToString().Trim();
                if (read.Length > 0)
                {
                    // For products A and B the loop builds ",A,B", and Substring(1) drops the
                    // leading comma to give "A,B".
                    read = read.Substring(1, read.Length - 1);
                    ExMessageBox.Show(1269, $"Thành phẩm [{read}] có đối tượng tính giá thành là bpht-sp hoặc lsx - bpht-sp nhưng danh mục bpht chưa vào tk cpdd!",
                        "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }

            if (Check.Tables[1].Rows.Count > 0)
            {
                var read = string.Empty;
                foreach (DataRow item in Check.Tables[1].Rows)
                {
                    read = read + "," + item["ma_sp"].ToString().Trim();
                }

                if (read.Length > 0)
                {
                    read = read.Substring(1, read.Length - 1);
                    ExMessageBox.Show(1270, $"Thành phẩm [{read}] có đối tượng tính giá thành là bpht - sp hoặc bpht - sp - lsx nhưng danh mục bpht chưa vào tk cpdd!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }

            // Swaps in the list procedure named by store_proc while keeping the four parameters;
            // this is the command text CTRL_R later reruns.
            cmd.CommandText = "Exec " + CommandInfo["store_proc"]?.ToString() + " @Nam, @ky, @Ma_dvcs, @user_id";
            ds = Sql.ExcuteReader(cmd);

            // Takes the last two tables whatever the table count is, so the procedure must return
            // at least two.
            tbCt = ds.Tables[ds.Tables.Count - 1];
            tbPh = ds.Tables[ds.Tables.Count - 2];
            var Check_Ke = string.Empty;
            // For each header row, sums ps_co in ct00 for its stt_rec and compares that total to
            // t_tien. For example, t_tien 100 against a sum of 90 lists the row's ma_ytcp in
            // warning 1279.
            foreach (DataRow item in tbPh.Rows)
            {
                var so_ct = item["stt_rec"].ToString().Trim();
                SqlCommand cm = new("SELECT sum(ps_co) ps_co FROM ct00 WHERE stt_rec = @stt_rec");
                cm.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = so_ct;
                // SUM without GROUP BY returns one row even when nothing matches, so the row-count
                // test passes whenever the query succeeds.
                DataSet ds_kc = Sql.ExcuteReader(cm);
                if (ds_kc != null) if (ds_kc.Tables[0].Rows.Count > 0)
                    {
                        var tien_kc = Convert.ToDecimal(item["t_tien"].ToString().Trim());
                        var ps_co = 0m;
                        // A NULL sum fails TryParse and leaves ps_co at 0, so any row with a
                        // nonzero t_tien and no ct00 lines is listed.
                        decimal.TryParse(ds_kc.Tables[0].Rows[0]["ps_co"].ToString().Trim(), out ps_co);
                        if (tien_kc != ps_co)
                            Check_Ke = Check_Ke + "," + item["ma_ytcp"].ToString().Trim();
                    }
            }
            if (Check_Ke.Length > 0)
            {
                Check_Ke = Check_Ke.Substring(1, Check_Ke.Length - 1);
                ExMessageBox.Show(1279, $"Mã thpbcp [{Check_Ke}] có sự thay đổi số liệu chưa được tạo bút toán phân bổ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            if(M_LAN == "V")
                strBrowse = CommandInfo["VBrowse1"].ToString().Trim();
            else
                strBrowse = CommandInfo["EBrowse1"].ToString().Trim();

            // The spec must contain '|'; without it, arr[1] throws IndexOutOfRangeException.
            var arr = strBrowse.Split('|');
            var formName = arr[0];
            var gridName = arr[1];
            // A composite key is passed to FormBrowse2 as a semicolon-separated field list.
            var keyField = "ma_dvcs;ma_ytcp";

            oBrowse = new FormBrowse2(SysObj, tbPh.DefaultView, tbCt.DefaultView, formName, gridName, keyField);
            // PreviewKeyDown sees keys before the grid does, which lets Esc, Space, Ctrl+A/U, F4
            // and F8 be handled here.
            oBrowse.frmBrw.PreviewKeyDown += FrmBrw_PreviewKeyDown;

            oBrowse.F7 += oBrowse_F7;
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.frmBrw.Title = titleWindow;

            // The toolbar is customized only when a tbReport element is found; otherwise the
            // window keeps its default buttons.
            object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (obj != null)
            {
                var toolBar = obj as ToolBar;
                var b = toolBar.FindName("btnPrint") as ToolBarButton;
                if (b != null) { b.Text = "In bút toán"; }

                // Tạo bút toán
                var addNewButton = new ToolBarButton
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnMoi",
                    Text = "Tạo bút toán",
                    ToolTip = "F4",
                    ImagePath = "Images\\AddNew.png",
                };
                addNewButton.Click += newButton_Click;
                // The insert indices refer to the toolbar's item list at the time of each call.
                // Each insert shifts the items after it, so the new, delete and view buttons must
                // be added in this order to land where they do.
                toolBar.Items.Insert(1, addNewButton);

                // Xóa bút toán
                var deleteButton = new ToolBarButton
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnXoa",
                    Text = "Xóa bút toán",
                    ToolTip = "F8",
                    ImagePath = "Images\\Delete.png",
                };
                deleteButton.Click += delButton_Click;
                toolBar.Items.Insert(5, deleteButton);

                var btExPrint = new ToolBarButton
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnExPrint",
                    Text = "Xem, in PKT",
                    Text2 = "View, print",
                };
                // The view button reuses the print button's icon when that button exists;
                // otherwise it shows no image.
                if (b != null) btExPrint.ImagePath = b.ImagePath;
                btExPrint.Click += btnExPrint_Click;

                toolBar.Items.Insert(6, btExPrint);

                // Ẩn các Button không sử dụng
                string[] btns = "btnFilter;btnEdit;btnDetail;btnOption".Split(';');
                // Buttons that are missing are skipped, so only the buttons present are collapsed.
                foreach (var item in btns)
                {
                    if (toolBar.FindName(item) is ToolBarButton _btn)
                    {
                        _btn.Visibility = Visibility.Collapsed;
                    }
                }
            }

            oBrowse.frmBrw.LanguageID = "COSXLSX.COBTPBCP_1";

            // ShowDialog blocks until the browse window closes, and then the whole process exits.
            oBrowse.ShowDialog();
            Environment.Exit(0);
        }

        /// <summary>
        /// Reruns the shared list command with the period chosen in Run and rebinds both grids to
        /// the new tables. It clears the old summary definitions before FormBrowse2 rebuilds its
        /// summaries against the new data.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            ds = Sql.ExcuteReader(cmd);

            tbCt = ds.Tables[ds.Tables.Count - 1];
            tbPh = ds.Tables[ds.Tables.Count - 2];

            oBrowse.frmBrw.oBrowse.DataSource = tbPh.DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = tbCt.DefaultView;

            oBrowse.frmBrw.oBrowse.DefaultFieldLayout.SummaryDefinitions.Clear();
            oBrowse.frmBrw.oBrowseCt.DefaultFieldLayout.SummaryDefinitions.Clear();

            oBrowse.UpdateSumaryFields();
        }
        /// <summary>
        /// Deletes the entries for the marked rows after a confirmation. It then resets their
        /// status and reloads the grids.
        /// </summary>
        private void delButton_Click(object sender, RoutedEventArgs e)
        {
            // Ending the cell edit and updating the active record commits a just-toggled tag
            // checkbox to the DataView before the marked rows are filtered.
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) ((DataRecord)oBrowse.DataGrid.ActiveRecord).Update();
            var v = oBrowse.DataGrid.DataSource as DataView;
            // Each row's tag must hold a boolean; a DBNull there makes the cast throw.
            var rows = v.Cast<DataRowView>().Where(x => (bool)x["tag"]).ToArray();
            if (rows.Length == 0)
            {
                ExMessageBox.Show(16, "Phải đánh dấu trước khi thực hiện chức năng này!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (ExMessageBox.Show(17, "Có chắc chắn xóa không?",
                    MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            // Clears the series code and document number in memory to match the deleted entries.
            foreach (var row in rows)
            {
                row["ma_qs"] = "";
                row["so_ct"] = "";
            }

            // Joins the marked ids into a comma list, for example "12,15", and sends it as @List.
            var ids = string.Join(",", rows.Select(x => x["id"].ToString()).ToArray());

            var cmd = new SqlCommand();
            cmd.CommandText = "Exec [dbo].[Cosxlsx-COBTPBCP_F8] @Nam, @ky, @List, @user_id";
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            cmd.Parameters.Add("@List", SqlDbType.VarChar).Value = ids;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_User_Id;
            Sql.ExcuteNonQuery(cmd);

            // Ma_post "0" selects the CO1 status row used after a delete.
            Update("0", rows);

            v.Table.AcceptChanges();
            // AcceptChanges keeps the in-memory edits from staying pending before the grids are
            // reloaded from the server.
            oBrowse_CTRL_R(null, null);
            ExMessageBox.Show(256, "Chương trình đã thực hiện xong!",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Creates entries for the marked rows. It runs a closed-period check and an existing-entry
        /// check, asks for numbering in FrmTaobt, writes the numbers, calls the F4 procedure and
        /// then marks the rows posted.
        /// </summary>
        private void newButton_Click(object sender, RoutedEventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) ((DataRecord)oBrowse.DataGrid.ActiveRecord).Update();
            var v = oBrowse.DataGrid.DataSource as DataView;
            var rows = v.Cast<DataRowView>().Where(x => (bool)x["tag"]).ToArray();
            if (rows.Length == 0)
            {
                ExMessageBox.Show(16, "Phải đánh dấu trước khi thực hiện chức năng này!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            #region Kiểm tra điều kiện

            // The period bounds come from the year and period. The end date prefills the entry
            // date, and both dates are added to the existence check.
            var ngay_d = NgayTC.StartOfPeriod((int)nam, (int)ky);
            var ngay_c = NgayTC.EndOfPeriod((int)nam, (int)ky);

            // The action is refused when the period starts on or before the closing date. For
            // example, a closing date of 31 March blocks a period starting 1 March but allows one
            // starting 1 April.
            if (ngay_d <= M_NGAY_DONG_SO)
            {
                ExMessageBox.Show(1620, "Số liệu đã khóa sổ không kết chuyển được!",
                     MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            #endregion

            // Kiểm tra bút toán kết chuyển đã tồn tại
            {
                // Only rows that already carry an stt_rec are checked; if none do, no existence
                // query runs.
                var recList = string.Join(",", rows.Where(x => x["stt_rec"].ToString().Trim() != "")
                    .Select(x => x["stt_rec"].ToString()).ToArray());
                if (recList != "")
                {
                    SqlCommand cm = new SqlCommand();
                    // The batch loads the split list into a temp table, then runs the check
                    // procedure with "CO1". Any returned row triggers a re-allocate prompt, and
                    // answering No stops the action.
                    cm.CommandText = "SELECT items as stt_rec INTO #reclist FROM dbo.Split(@recList, ','); " +
                                     "EXEC [Cosxlsx-COBTPBCP_Checkpb] @ma_ct;";
                    cm.Parameters.Add("@recList", SqlDbType.VarChar).Value = recList;
                    cm.Parameters.Add("@ngay_ct1", SqlDbType.DateTime).Value = ngay_d;
                    cm.Parameters.Add("@ngay_ct2", SqlDbType.DateTime).Value = ngay_c;
                    cm.Parameters.Add("@ma_ct", SqlDbType.Char).Value = "CO1";

                    DataTable t = Sql.ExcuteReader(cm).Tables[0];
                    if (t.Rows.Count > 0)
                    {
                        if (ExMessageBox.Show(1625, "Các bút toán phân bổ như vậy đã có. Có phân bổ lại không?", MessageBoxButton.YesNo,
                                MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                    }
                }
            }

            // The series code and document number of the active grid row prefill FrmTaobt.
            string ma_qs = "", so_ct = "";
            if (oBrowse.DataGrid.ActiveDataItem != null)
            {
                var row = oBrowse.DataGrid.ActiveDataItem as DataRowView;
                ma_qs = row["ma_qs"].ToString();
                so_ct = row["so_ct"].ToString();
            }

            var f = new FrmTaobt();
            f.txtNgay_ct.Value = ngay_c;
            f.txtMa_qs.Text = ma_qs;
            f.txtso_ct1.Text = so_ct;
            f.Rows = rows;
            f.ShowDialog();
            // When the dialog is cancelled, nothing is written to the database.
            if (!f.isOk) return;

            #region Cập nhật Số chứng từ

            // The {0} placeholder gets a per-row suffix, so all the row updates go out as one
            // batch with distinct parameter names.
            var updateFormat = @"
UPDATE [cosxlsx-btpbcpph] SET ma_qs = @ma_qs, so_ct = @so_ct{0}, so_ct_num = @so_ct_num{0} WHERE id = @id{0}";
            var updates = "";
            var updateCmd = new SqlCommand();

            var validSoct = @"DECLARE @Result BIT;	
                                EXEC[CheckValidSoct#2] @Ma_qs, @So_ct, @Stt_rec, @Result OUTPUT;
	                            SELECT @Result; ";

            var arr = new List<string>();

            ma_qs = f.txtMa_qs.Text;
            updateCmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs;
            var count = 0;
            double num = 0;
            foreach (var row in rows)
            {
                // Numbers run from So_ct_num upward: with So_ct_num 5 and three rows, num is 5, 6
                // and 7 while the suffixes are 1, 2 and 3. The formatted text is trimmed and then
                // left-padded with spaces to So_ct_length, so "PB7" with length 6 becomes "
                // PB7".
                num = f.So_ct_num + count++;
                so_ct = string.Format(f.So_ct_format, num);
                so_ct = so_ct.Trim().PadLeft(f.So_ct_length);
                row["ma_qs"] = ma_qs;
                row["so_ct"] = so_ct;
                row["so_ct_num"] = num;
                updates += string.Format(updateFormat, count);
                updateCmd.Parameters.Add("@so_ct" + count, SqlDbType.VarChar).Value = so_ct;
                updateCmd.Parameters.AddWithValue("@so_ct_num" + count, num);
                updateCmd.Parameters.AddWithValue("@id" + count, row["id"]);

                // Each number is checked on its own; a result of 1 adds it to the duplicate list.
                SqlCommand cm = new(validSoct);
                cm.Parameters.Add("@Ma_qs", SqlDbType.VarChar).Value = ma_qs;
                cm.Parameters.Add("@So_ct", SqlDbType.VarChar).Value = so_ct;
                cm.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = row["stt_rec"];

                object retVal = Sql.ExcuteScalar(cm);
                if (DalnoLio.Sys.Data.ToInt(retVal) == 1)
                    arr.Add(so_ct.Trim());
            }

            if (arr.Count > 0)
            {
                string validPost = "";
                // SearchInit loads the series lookup row when it is not loaded yet, so chkso_ct
                // can be read.
                if (f.txtMa_qs.RowResult == null) f.txtMa_qs.SearchInit();

                validPost = f.txtMa_qs.RowResult["chkso_ct"].ToString().Trim();
                // With duplicates, chkso_ct "1" shows the last used number and asks whether to
                // continue, and "2" stops the action. Any other value continues without a prompt.
                switch (validPost)
                {
                    case "1":
                        if (ExMessageBox.Show(465, "Có chứng từ trùng số. Số cuối cùng là: [" + GetLastSoct(f.txtMa_qs.Text).Trim() + "]. Có lưu chứng từ này không?", MessageBoxButton.YesNo,
                               MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                            return;
                        break;
                    case "2":
                        ExMessageBox.Show(470, "Số chứng từ đã tồn tại!", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        return;
                }
            }

            // All the per-row updates run in one call.
            updateCmd.CommandText = updates;
            Sql.ExcuteNonQuery(updateCmd);
            #endregion

            var ids = string.Join(",", rows.Select(x => x["id"].ToString()).ToArray());

            var cmd = new SqlCommand();
            cmd.CommandText = "Exec [dbo].[Cosxlsx-COBTPBCP_F4] @Nam, @ky, @List, @user_id";
            cmd.Parameters.Add("@Nam", SqlDbType.Decimal).Value = nam;
            cmd.Parameters.Add("@ky", SqlDbType.Decimal).Value = ky;
            cmd.Parameters.Add("@List", SqlDbType.VarChar).Value = ids;
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_User_Id;
            Sql.ExcuteNonQuery(cmd);

            // Ma_post "2" selects the CO1 status row used after entries are created.
            Update("2", rows);

            // Unlike delete, this path does not reload the grids; the rows keep the values set
            // here.
            v.Table.AcceptChanges();
            ExMessageBox.Show(256, "Chương trình đã thực hiện xong!",
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Finds the DmPostInfo row for voucher code CO1 with the given ma_post and stamps each
        /// row. It clears tag, fills the creation audit columns only when they are null, and always
        /// overwrites the modification columns. The status and name columns are copied only when a
        /// matching row exists.
        /// </summary>
        private void Update(string ma_post, DataRowView[] rows)
        {
            var defaultRow = SysObj.DmPostInfo.Rows.Cast<DataRow>()
                .FirstOrDefault(x => x["ma_ct"].ToString().Trim() == "CO1"
                && x["ma_post"].ToString().Trim() == ma_post);

            foreach (var row in rows)
            {
                row["tag"] = false;

                if (row["date0"] == DBNull.Value) row["date0"] = DateTime.Now;
                if (row["time0"] == DBNull.Value) row["time0"] = DateTime.Now.ToString("HH:mm:ss");
                // The double cast requires user_id to be a boxed int; any other stored type throws
                // InvalidCastException.
                if (row["user_id0"] == DBNull.Value) row["user_id0"] = (decimal)(int)SysObj.UserInfo.Rows[0]["user_id"];
                if (row["user_name0"] == DBNull.Value) row["user_name0"] = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                row["date"] = DateTime.Now;
                row["time"] = DateTime.Now.ToString("HH:mm:ss");
                row["user_id"] = (decimal)(int)SysObj.UserInfo.Rows[0]["user_id"];
                row["user_name"] = SysObj.UserInfo.Rows[0]["user_name"].ToString();
                if (defaultRow != null)
                {
                    row["status"] = defaultRow["ma_post"];
                    row["ten_post"] = defaultRow["ten_post"];
                    row["ten_post2"] = defaultRow["ten_post2"];
                    row["ten_act"] = defaultRow["ten_act"];
                    row["ten_act2"] = defaultRow["ten_act2"];
                }
            }
        }
        #region[Set phím tắt, đánh dấu chọn]
        /// <summary>
        /// Esc closes the window. Ctrl+A marks every row and Ctrl+U unmarks every row. Space
        /// toggles the active row's mark. F4 and F8 with no modifier run create and delete.
        /// </summary>
        private void FrmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                e.Handled = true;
                (sender as Window).Close();
            }
            else
            {
                // Đánh dấu
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (Keyboard.IsKeyDown(Key.A))
                        SelectAll(true);

                    if (Keyboard.IsKeyDown(Key.U))
                        SelectAll(false);
                }

                // Đánh dấu trên lưới
                if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
                {
                    // The key press is marked handled so the grid does not also act on the space
                    // key.
                    e.Handled = true;
                    SelectEntry();
                }

                // Tạo bút toán 
                if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    switch (e.Key)
                    {
                        case Key.F4:
                            newButton_Click(null, null);
                            break;
                        case Key.F8:
                            delButton_Click(null, null);
                            break;
                    }
                }
            }
        }

        private void SelectEntry()
        {
            // Check key space on grid
            var record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            // Filter, summary and other non-data records are ignored.
            if (record == null || record.RecordType != RecordType.DataRecord) return;

            var cell = record.Cells["tag"];
            // An empty tag becomes false rather than true, so the first press on an unset row
            // leaves it unmarked.
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else cell.Value = !(bool)cell.Value;
        }

        /// <summary>
        /// Marks or unmarks every row in the main grid's current DataView.
        /// </summary>
        private void SelectAll(bool tag)
        {
            var v = oBrowse.DataGrid.DataSource as DataView;
            foreach (DataRowView rowView in v)
                rowView["tag"] = tag;
        }
        #endregion
        #region In Bút toán
        /// <summary>
        /// Opens FrmIn for the marked rows. When the dialog closes, the rows are unmarked and the
        /// changes accepted so the tag edits are not left pending.
        /// </summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) ((DataRecord)oBrowse.DataGrid.ActiveRecord).Update();
            var v = oBrowse.DataGrid.DataSource as DataView;
            var rows = v.Cast<DataRowView>().Where(x => (bool)x["tag"]).ToArray();
            if (rows.Length == 0)
            {
                ExMessageBox.Show(16, "Phải đánh dấu trước khi thực hiện chức năng này!",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            FrmIn f = new FrmIn();
            f.Rows = rows;
            f.ShowDialog();

            // Unmark
            foreach (var row in rows) row["tag"] = false;
            v.Table.AcceptChanges();
        }
        #endregion
        #region Xem, In PKT
        /// <summary>
        /// Opens the voucher of the active header row. It does nothing on a filter record or on a
        /// row whose stt_rec is empty.
        /// </summary>
        private void btnExPrint_Click(object sender, EventArgs e)
        {
            var record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (record == null || record is FilterRecord) return;
            var row = record.DataItem as DataRowView;
            var stt_rec = row["stt_rec"].ToString().Trim();
            if (stt_rec == "") return;
            SysFunc.EditVoucherFromBrowse("CO1", stt_rec, "ZalnoVel");
        }
        #endregion

        /// <summary>
        /// Returns the first column of the procedure's first row. A null value, an empty result or
        /// any exception (which is logged) gives an empty string.
        /// </summary>
        public string GetLastSoct(string ma_qs)
        {
            try
            {
                string sql = "EXEC GetLastSoct @ma_qs;";
                var cm = new SqlCommand(sql);
                cm.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs.Trim();
                DataRow row = Sql.ExcuteReader(cm).Tables[0].Rows[0];
                if (row[0] != null && row[0] != DBNull.Value)
                    return row[0].ToString();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            return "";
        }
    }
}

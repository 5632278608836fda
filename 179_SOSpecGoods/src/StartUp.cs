/*
 * Opens a browse grid for the category data, hides the standard toolbar buttons and adds its own
 * Refresh and Save buttons. Save commits the grid edit, checks the unticked codes through the
 * IsExistMaloai procedure, then copies every grid row's chon and ma_loai into a temporary table
 * and updates dmloai from it on one connection. The static fields are the state shared with
 * newForm: Extend_oBrowse_Command records the mode, key and title, showWindow opens newForm, and
 * newForm's Loaded handler calls GetRow, which reads that same state.
 */
using System;
using DalnoLio;
using LorlaNor;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SmDefine;
using SmErrorLib;
using ZalsaNex;
using System.Linq.Expressions;
using System.Data.SqlClient;
using LorlaNor.SM.FrameBrowse;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;

namespace SOSpecGoods
{
    /// <summary>
    /// Its static members are read directly by newForm, so they carry the current mode, key and
    /// title between the browse window and the detail form.
    /// </summary>
    public class StartUp : StartupBase
    {

        #region Constants
        /// <summary>
        /// The browse frame is built from this source, while saving and the detail form both work
        /// on dmloai.
        /// </summary>
        public static string sqlTableName = "dmloai2";
        /// <summary>
        /// May hold several key columns separated by ';', which GetRow splits; newForm also builds
        /// the name of the key textbox from it, giving txtma_loai.
        /// </summary>
        public static string SqlTableKey = "ma_loai";
        #endregion

        #region Static Variables

        /// <summary>
        /// Menu row for the current menu id; Run reads its bar or bar2 column for the window title.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Reset to None whenever a permission check fails.
        /// </summary>
        public static ActionTask currActionTask = ActionTask.View;
        /// <summary>
        /// Key values in the same ';'-separated order as SqlTableKey, so with the key "ma_loai" a
        /// value of "A01" gives one condition.
        /// </summary>
        public static string currSqlTableKey = string.Empty;

        public static LorlaNor.SM.FrameBrowse.FrameBrowse oBrowse;

        /// <summary>
        /// Empty until a View command sets it, so a permission message shown before then reads
        /// "[]".
        /// </summary>
        public static string titleWindow = string.Empty;
        #endregion
        /// <summary>
        /// Namespace is set before the browse frame is built because LanguageID is derived from it.
        /// ShowDialog blocks until the browse window closes, and any failure during setup is logged
        /// instead of being rethrown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "SOSpecGoods";


            try
            {
                CommandInfo = SysFunc.GetCommandInfo(StartupBase.Menu_Id);
                oBrowse = new LorlaNor.SM.FrameBrowse.FrameBrowse(sqlTableName);
                // The bar column is used when M_LAN equals "V", and bar2 otherwise.
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = Namespace + "_1";
                // The toolbar is changed before ShowDialog, so the window opens with the adjusted
                // buttons.
                this.cusListToolBar(oBrowse.frmBrw.ToolBar);
                oBrowse.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }
        /// <summary>
        /// Hides every button named in the list that the toolbar contains, then puts Refresh and
        /// Save at the front of the inner tbList toolbar.
        /// </summary>
        public void cusListToolBar(ListToolBar ToolBar)
        {
            string[] VisibleButtons = new string[] { "btnNew", "btnEdit", "btnCopy", "btnView", "btnChange", "btnPrint", "btnDelete", "btnSetting", "btnSetvalue", "btnHistory", "btnGetChrErr" };

            foreach (string btnName in VisibleButtons)
            {
                // get toolbar button
                var btn = ToolBar.FindName(btnName) as JalroTra.ToolBarButton;
                // A name with no matching button is skipped.
                if (btn == null) continue;

                if (btn.Name != "btnGetChrErr")
                {
                    btn.IsEnabled = false;
                    btn.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    // This button is hidden through the dispatcher at Background priority, so the
                    // change runs only after the window's pending higher-priority work rather than
                    // immediately like the other buttons.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        btn.IsEnabled = false;
                        btn.Visibility = System.Windows.Visibility.Collapsed;
                    }), System.Windows.Threading.DispatcherPriority.Background, new object[] { });
                }
            }

            // thêm nút làm mới và nút lưu
            JalroTra.ToolBarButton btn_refresh = new JalroTra.ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btn_refresh", Text = "Làm mới", Text2 = "Refresh", ImagePath = "Images\\Refresh.png" };
            // Refresh just reloads the browse frame's data.
            btn_refresh.Click += new RoutedEventHandler(this.oBrowse_CTRL_R);
            System.Windows.Controls.ToolBar tbList = ToolBar.FindName(name: "tbList") as System.Windows.Controls.ToolBar;

            JalroTra.ToolBarButton btn_save = new JalroTra.ToolBarButton() { BorderBrush = System.Windows.Media.Brushes.Transparent, Name = "btn_save", Text = "Lưu", Text2 = "Save", ImagePath = "Images\\Save.png" };
            btn_save.Click += new RoutedEventHandler(this.oBrowse_Save);
            // Inserting at 0 and then 1 puts Refresh first and Save second; if tbList is not
            // found, neither button appears.
            if (tbList != null)
            {
                tbList.Items.Insert(0, btn_refresh);
                tbList.Items.Insert(1, btn_save);
            }
        }
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            oBrowse.frmBrw.ReloadData();
        }
        /// <summary>
        /// The save is rejected as a whole when any unticked code already has related records;
        /// otherwise the tick state of every grid row is written back to dmloai.
        /// </summary>
        private void oBrowse_Save(object sender, EventArgs e)
        {
            // Kết thúc chỉnh sửa hiện tại
            oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);


            // Lấy danh sách mã loại không được chọn
            string[] maloaiArray = (oBrowse.frmBrw.oBrowse.DataSource as System.Data.DataView).Table.Rows.Cast<DataRow>()
        .Where(x => !Sys.Data.ToBool(x["chon"]))
        .Select(x => x["ma_loai"].ToString().Trim())
        .ToArray();
            // The existence check runs only when at least one row is unticked; the codes are
            // trimmed and joined with commas, for example "A01,B02".
            if (maloaiArray?.Count() > 0)
            {
                // kiểm tra các loại bỏ chọn đã có phát sinh hay chưa

                string sqlStr = @"exec [dbo].[IsExistMaloai] @dsmaloai;";

                SqlCommand sqlCmd = new SqlCommand(sqlStr);
                sqlCmd.Parameters.Add("@dsmaloai", SqlDbType.VarChar).Value = string.Join(",", maloaiArray);
                var ds = Sql.ExcuteReader(sqlCmd);
                // A null result or any returned row stops the save with a warning naming the first
                // row's result column, and nothing is written.
                if (ds == null || ds.Tables[0]?.Rows.Count > 0)
                {
                    MessageBox.Show($"Loại {ds?.Tables[0]?.Rows[0]?["result"]?.ToString() ?? ""} đã có phát sinh", Sys.Var.M_FAST_VER, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }


            // All three steps share this one open connection because #TempUpdate is a local
            // temporary table that exists only for this connection's session.
            using (SqlConnection conn = new SqlConnection(StartupBase.SysObj.DEFAULT_CONNECTION_STRING))
            #region Lưu trạng thái chọn vào dmloai
            {
                try
                {
                    conn.Open();

                    // 1. Tạo bảng tạm trên SQL Server
                    string createTempTableSql = "SELECT chon, ma_loai INTO #TempUpdate FROM dbo.dmloai WHERE 1 = 0";

                    // The WHERE 1 = 0 clause creates the temporary table with the column types of
                    // dmloai.chon and dmloai.ma_loai but no rows.
                    using (SqlCommand cmdCreateTable = new SqlCommand(createTempTableSql, conn))
                    {
                        cmdCreateTable.ExecuteNonQuery();
                    }

                    // 2. Sử dụng SqlBulkCopy để đổ DataTable vào bảng tạm
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(conn))
                    {
                        // Ánh xạ cột trong DataTable với cột trong bảng tạm
                        DataTable dtCopy = (oBrowse.frmBrw.oBrowse.DataSource as System.Data.DataView).Table.Rows.Cast<DataRow>().CopyToDataTable();
                        // CopyToDataTable throws when the grid has no rows; the catch below then
                        // logs it, and no update runs.
                        bulkCopy.DestinationTableName = "#TempUpdate";
                        // Only these two columns are mapped, so any other grid columns are not
                        // copied.
                        bulkCopy.ColumnMappings.Add("chon", "chon");
                        bulkCopy.ColumnMappings.Add("ma_loai", "ma_loai");

                        bulkCopy.WriteToServer(dtCopy);
                    }



                    // 3. Thực hiện UPDATE
                    string updateSql = @"
                            UPDATE T
                            SET 
                                T.chon = S.chon
                            FROM dmloai T
                            INNER JOIN #TempUpdate S ON T.ma_loai = S.ma_loai;
                        ";

                    // The join is on ma_loai, so dmloai rows that have no grid row keep their
                    // current chon value.
                    using (SqlCommand cmdUpdate = new SqlCommand(updateSql, conn))
                    {
                        cmdUpdate.ExecuteNonQuery();
                    }

                    // This message appears only when all steps succeed; any failure goes to the
                    // error log instead.
                    ExMessageBox.Show(1385, "Đã lưu thành công!", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                }
                catch (Exception ex)
                {
                    ErrorLog.CatchMessage(ex);
                }
            }
            #endregion
        }


        #region Private Methods
        public static DataTable GetRow(string sqlTableName)
        {

            DataTable dtb = null;

            SqlCommand sqlCmd = new SqlCommand();

            try
            {
                string Query = @"select * from " + sqlTableName + " where ";
                if (currActionTask == ActionTask.AddNew)
                {

                    Query += @"1=0";
                    sqlCmd.CommandText = Query;

                    dtb = Sql.ExcuteReader(sqlCmd).Tables[0];
                }
                else
                {
                    DataTable Table = ListFunc.GetSqlTableFieldList(sqlTableName);

                    string[] currSqlTableKeyArray = currSqlTableKey.Split(';');
                    string[] sqlTableKeyArray = SqlTableKey.Split(';');
                    for (int i = 0; i < sqlTableKeyArray.Count(); i++)
                    {
                        // Conditions after the first are joined with " and".
                        if (i > 0) Query += @" and";
                        // The key column must appear in the field list, because dr[0] supplies the
                        // parameter's SQL type from its datatype.
                        DataRow[] dr = Table.Select("name='" + sqlTableKeyArray[i] + "'");
                        Query += @" " + sqlTableKeyArray[i] + "= @" + sqlTableKeyArray[i];
                        // currSqlTableKey must hold at least as many ';' parts as SqlTableKey,
                        // since each key column takes the value at the same index.
                        sqlCmd.Parameters.Add("@" + sqlTableKeyArray[i], ListFunc.GetSqlDBType(dr[0]["datatype"].ToString())).Value = currSqlTableKeyArray[i];
                    }
                    sqlCmd.CommandText = Query;
                    System.Diagnostics.Debug.WriteLine(Query);

                    dtb = Sql.ExcuteReader(sqlCmd).Tables[0];
                }
            }
            catch (SqlException er)
            {
                ErrorLog.CatchMessage(er);
            }

            return dtb;
        }

        /// <summary>
        /// The mode is stored before the permission check so that the check and showWindow both see
        /// it; only View opens a form, and Current_Ma_kh becomes the key that GetRow will read.
        /// </summary>
        public void Extend_oBrowse_Command(ActionTask Mode, string Current_Ma_kh)
        {
            currActionTask = Mode;
            if (SysFunc.CheckPermission(currActionTask, StartupBase.Menu_Id))
            {
                switch (Mode)
                {
                    case ActionTask.View:
                        try
                        {
                            currSqlTableKey = Current_Ma_kh;
                            // The title language follows IsVie.
                            titleWindow = StartupBase.IsVie ? "Xem thông tin Hàng hóa đặc trưng" : "View Specific Goods  information";
                            showWindow();
                        }
                        catch (Exception ex)
                        {
                            ErrorLog.CatchMessage(ex);
                        }
                        break;
                    default:
                        break;
                }

            }
            else
            {
                // On a denied permission the mode is set to None.
                ExMessageBox.Show(855, "Không có quyền [" + titleWindow.ToLower() + "]!", "Xac nhan nhap lieu", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        /// <summary>
        /// Checks permission again for the stored mode, then opens newForm modally, turning edit
        /// mode off first for View.
        /// </summary>
        private void showWindow()
        {
            if (SysFunc.CheckPermission(currActionTask, StartupBase.Menu_Id))
            {
                newForm frmNewForm = new newForm();
                switch (currActionTask)
                {
                    case ActionTask.View:
                        frmNewForm.EnableEditMode(false);
                        break;
                    default:
                        break;
                }

                frmNewForm.ShowDialog();
                if (currActionTask == ActionTask.View)
                { return; }

            }
            else
            {
                ExMessageBox.Show(860, "Không có quyền [" + titleWindow.ToLower() + "]!", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                currActionTask = ActionTask.None;
            }
        }

        #endregion
    }
}

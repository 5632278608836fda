/*
 * Loads reminder settings through a stored procedure named in the menu record and shows them in a
 * browse grid, where the user can add, edit, copy, view or delete them through a dialog form. Run
 * reads the menu record into CommandInfo, then QueryData builds the browse on first load and
 * blocks in ShowDialog; the browse's CTRL_R event calls QueryData again to rebind the grid.
 * ShowForm edits a one-row copy of the active row, saves it through InsertOrUpdate, fills display
 * columns with UpdateInfo and merges the result into the grid's table. After a save or delete,
 * UpdateToolbar and UpdateStt run through the dispatcher. All state is in static fields, so Run
 * has to finish setting it before any handler fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.Data.SqlClient;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmDialogs;
using SmDefine;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using SmcbnvLib;
using ToolBarButton = JalroTra.ToolBarButton;

namespace Smkbnvdk
{
    /// <summary>
    /// Every member is static and shared by the toolbar, key and grid handlers, so there is one
    /// browse per process.
    /// </summary>
    class StartUp : StartupBase
	{
        #region "Public"        
        internal static string title = "";
        /// <summary>
        /// Created once by QueryData(true); every handler dereferences it without a null check, so
        /// they rely on the first load having run.
        /// </summary>
        private static FormBrowse oBrowse;
        private static DataRow CommandInfo;             //  Thông tin của chức năng trong bảng fmenu
        private static NotifyList lstnv = null;
        #endregion

        #region "Cai dat man hinh"
        /// <summary>
        /// Entry point; if the menu record is missing it returns quietly without opening anything,
        /// and any exception is only shown in a message box.
        /// </summary>
        public override void Run()
		{
            Namespace = "Smkbnvdk";
            //
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                if (CommandInfo == null)
                    return;
                //
                title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // On success this call does not come back normally, because QueryData ends the
                // process when the browse closes.
                QueryData(true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region "Data"
        /// <summary>
        /// With isFirstLoad true it builds the browse, toolbar and key handlers; with false it only
        /// binds the grid to a freshly loaded view, keeping the existing toolbar.
        /// </summary>
        public static void QueryData(bool isFirstLoad)
        {
            try
            {
                // The procedure name comes from the menu record and is called with no parameters.
                SqlCommand cmd = new SqlCommand(CommandInfo["store_proc"].ToString());
                cmd.CommandType = CommandType.StoredProcedure;
      
                DataSet ds = Sql.ExcuteReader(cmd);

                // Only the first result set is used; any further tables in the DataSet are
                // ignored.
                DataTable sourcetable = ds.Tables[0];
                // Rows with co_nhac_viec 1 sort ahead of those with 0, and ties fall through the
                // remaining columns in order, e.g. module order, then group 1 to 4, then menu and
                // text.
                sourcetable.DefaultView.Sort = "co_nhac_viec DESC,stt_ph,ma_phan_he,nhom,stt_menu,menu_id,noi_dung_nhac_viec";
                // Numbering runs after the sort is set, since UpdateStt walks the view in its
                // sorted order.
                UpdateStt(sourcetable.DefaultView);

                if (isFirstLoad)
                {
                    BrowseHelper.SetFieldVcno("stt_rec");
                    // Column layout query is chosen by language: VBrowse1 when IsVie, otherwise
                    // EBrowse1.
                    string strQuery = CommandInfo[IsVie ? "VBrowse1" : "EBrowse1"].ToString();
                    oBrowse = new FormBrowse(sourcetable.DefaultView, strQuery);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.frmBrw.PreviewKeyDown += FrmBrw_PreviewKeyDown;
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    // Must follow the FormBrowse construction, because InitToolbar reads
                    // oBrowse.ObrowseView to decide which buttons start enabled.
                    InitToolbar();

                    //languge 
                    oBrowse.frmBrw.LanguageID = "SmkbnvdkBrw";
                    // ShowDialog blocks until the browse closes; the Exit that follows ends the
                    // whole process rather than returning to Run.
                    oBrowse.ShowDialog();
                    Environment.Exit(0);
                }
                else
                {
                    (oBrowse.DataGrid).DataSource = sourcetable.DefaultView;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region "Events"
        /// <summary>
        /// Maps function keys to the toolbar actions; handlers receive null sender and args, which
        /// they ignore, and e.Handled is left unset.
        /// </summary>
        private static void FrmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Exact comparison, so Shift or Alt with these keys does nothing; only plain keys and
            // Ctrl+F4 are mapped.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                switch (e.Key)
                {
                    case Key.F2:
                        btnView_Click(null, null);
                        break;
                    case Key.F3:
                        btnSua_Click(null, null);
                        break;
                    case Key.F4:
                        btnMoi_Click(null, null);
                        break;
                    case Key.F8:
                        btnXoa_Click(null, null);
                        break;
                }
            }
            else if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.F4:
                        btnCopy_Click(null, null);
                        break;
                }
            }
        }

        /// <summary>
        /// Hides five built-in buttons of tbReport, inserts five new ones at the front and moves
        /// Refresh to sit right after them.
        /// </summary>
        private static void InitToolbar()
        {
            ToolBar toolbar = (ToolBar)oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (toolbar == null)
                return;

            ToolBarButton btnRefresh = null;
            // Assumes every item in tbReport is a Button, since the foreach casts each one.
            foreach (Button btn in toolbar.Items)
            {
                switch (btn.Name)
                {
                    case "btnDetail":
                    case "btnOption":
                    case "btnEdit":
                    case "btnPrint":
                    case "btnFilter":
                        {
                            btn.Visibility = Visibility.Collapsed;
                            break;
                        }
                    case "btnRefresh":
                        {
                            // Only remembered here; the reorder happens after the loop because the
                            // Items collection cannot be changed while it is being enumerated.
                            btnRefresh = btn as ToolBarButton;

                            break;
                        }
                }
            }

            ToolBarButton btnMoi = new ToolBarButton();
            // Text is the Vietnamese caption and Text2 the English one; the ToolTip shows the key
            // mapped in FrmBrw_PreviewKeyDown.
            btnMoi.Text = "Mới"; btnMoi.Text2 = "New"; btnMoi.Name = "btnMoi"; btnMoi.ToolTip = "F4";
            btnMoi.ImagePath = @"Images\AddNew.png"; btnMoi.BorderBrush = null;
            btnMoi.Click += new RoutedEventHandler(btnMoi_Click);

            ToolBarButton btnSua = new ToolBarButton();
            btnSua.Text = "Sửa"; btnSua.Text2 = "Edit"; btnSua.Name = "btnSua"; btnSua.ToolTip = "F3";
            btnSua.ImagePath = @"Images\Edit.png"; btnSua.BorderBrush = null;
            // Edit, Copy, View and Delete need a selected row, so they start disabled on an empty
            // list; New is always enabled.
            btnSua.IsEnabled = oBrowse.ObrowseView.Count > 0;
            btnSua.Click += new RoutedEventHandler(btnSua_Click);


            ToolBarButton btnCopy = new ToolBarButton();
            btnCopy.Text = "Copy"; btnCopy.Text2 = "Copy"; btnCopy.Name = "btnCopy"; btnCopy.ToolTip = "Ctrl+F4";
            btnCopy.ImagePath = @"Images\Copy.png"; btnCopy.BorderBrush = null;
            btnCopy.IsEnabled = oBrowse.ObrowseView.Count > 0;
            btnCopy.Click += new RoutedEventHandler(btnCopy_Click);

            ToolBarButton btnXem = new ToolBarButton();
            // Named btnView, not btnXem, and UpdateToolbar matches on that name.
            btnXem.Text = "Xem"; btnXem.Text2 = "View"; btnXem.Name = "btnView"; btnXem.ToolTip = "F2";
            btnXem.ImagePath = @"Images\View.png"; btnXem.BorderBrush = null;
            btnXem.IsEnabled = oBrowse.ObrowseView.Count > 0;
            btnXem.Click += new RoutedEventHandler(btnView_Click);

            ToolBarButton btnXoa = new ToolBarButton();
            btnXoa.Text = "Xóa"; btnXoa.Text2 = "Delete"; btnXoa.Name = "btnXoa"; btnXoa.ToolTip = "F8";
            btnXoa.ImagePath = @"Images\Delete.png"; btnXoa.BorderBrush = null;
            btnXoa.IsEnabled = oBrowse.ObrowseView.Count > 0;
            btnXoa.Click += new RoutedEventHandler(btnXoa_Click);

            toolbar.Items.Insert(0, btnMoi);
            toolbar.Items.Insert(1, btnSua);
            toolbar.Items.Insert(2, btnCopy);
            toolbar.Items.Insert(3, btnXem);
            toolbar.Items.Insert(4, btnXoa);

            // Remove first, then insert at index 5, which is directly after btnXoa at index 4,
            // whatever Refresh's original position was.
            if (btnRefresh != null)
            {
                toolbar.Items.Remove(btnRefresh);
                toolbar.Items.Insert(5, btnRefresh);
            }
        }

        /// <summary>
        /// Re-evaluates the four row-dependent buttons from the current view count after a save or
        /// delete.
        /// </summary>
        private static void UpdateToolbar()
        {
            ToolBar toolbar = (ToolBar)oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (toolbar == null)
                return;

            foreach (Button btn in toolbar.Items)
            {
                switch (btn.Name)
                {
                    case "btnSua":
                    case "btnCopy":
                    case "btnView":
                    case "btnXoa":
                        {
                            btn.IsEnabled = oBrowse.ObrowseView.Count > 0;
                            break;
                        }
                }
            }
        }

        private static void btnMoi_Click(object sender, RoutedEventArgs e)
        {
            ShowForm(ActionTask.Add);
        }

        private static void btnSua_Click(object sender, RoutedEventArgs e)
        {
            ShowForm(ActionTask.Edit);
        }

        private static void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            ShowForm(ActionTask.Copy);
        }

        private static void btnView_Click(object sender, RoutedEventArgs e)
        {
            ShowForm(ActionTask.View);
        }

        private static void btnXoa_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without an active record.
            if (oBrowse.DataGrid.ActiveRecord == null)
                return;
            /// Thực hiện thao tác hủy chứng từ            
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            DataRowView row = record.DataItem as DataRowView; if (row == null)
                return;

            ///  hoi hoan tat
            if (ExMessageBox.Show(200, "Có chắc chắn xóa không?", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                return;

            // The row is deleted on the server first, by its id converted to an integer, and only
            // then removed locally.
            Sql.ExcuteNonQuery(String.Format("EXEC Smkbnvdk_Del {0}", DalnoLio.Sys.Data.ToInt(row["id"])));
            // The view's default row-state filter hides deleted rows, so the row leaves the grid
            // and the count UpdateToolbar reads drops by one.
            row.Delete();

            // update UI
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateToolbar();
                UpdateStt((oBrowse.DataGrid.DataSource as DataView));
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Opens newForm in the given mode on a one-row copy of the data, saves it and then writes
        /// the result back into the grid's table.
        /// </summary>
        private static void ShowForm(ActionTask mode)
        {
            /// Hiển thị form
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord; DataRowView row = null;

            // Add works without a selection; Edit, Copy and View return quietly when no row is
            // active.
            if (mode != ActionTask.Add && (record == null || record.DataItem == null))
                return;

            DataView ds = oBrowse.DataGrid.DataSource as DataView;
            // Clone copies the columns but not the rows, so the dialog edits a detached copy and
            // cancelling leaves the grid row untouched.
            DataTable schema = ds.Table.Clone();
            // Đưa về dòng trống trước
            if (mode != ActionTask.Add)
            {
                row = record.DataItem as DataRowView;
                // ItemArray copies the active row's values into the single row of the clone.
                schema.Rows.Add(row.Row.ItemArray);
            }
            else
            {
                // A new row carries column defaults, or DBNull where none are set.
                schema.Rows.Add(schema.NewRow());
            }

            newForm frm = new newForm(mode);
            // The form binds to this row view; InsertOrUpdate and the merge below read the edited
            // values back from it.
            frm.DataContext = schema.DefaultView[0];

            // Hiển thi len form

            if (frm.ShowDialog() != true)
                return;

            //  Lưu dữ liệu
            int id = InsertOrUpdate(frm);
            // A returned id of zero or less is treated as failure, so nothing is merged and the
            // dialog's edits are dropped.
            if (id <= 0)
                return;

            //
            DataRowView rowCurrent = frm.DataContext as DataRowView;
            // Fills the derived display columns before the row is copied into the grid's table.
            UpdateInfo(rowCurrent);
            switch (mode)
            {
                //Thêm và copy
                case ActionTask.Add:
                case ActionTask.Copy:
                    {
                        // The server's id is stored before the row is appended, so the lookup
                        // after the refresh can find and select it.
                        rowCurrent["id"] = id;
                        ds.Table.Rows.Add(rowCurrent.Row.ItemArray);

                        break;
                    }
                case ActionTask.Edit:
                    {
                        // Cho phép hiển thị case nếu thay đổi trong  Danh sách duyệt                  

                        foreach (DataColumn column in schema.Columns)
                        {
                            // Copies every column back by name into the original grid row,
                            // including the display columns UpdateInfo just set.
                            row[column.ColumnName] = rowCurrent[column.ColumnName];
                        }
                        break;
                    }
            }

            // update UI
            ds.Table.AcceptChanges();

            // Refreshes buttons and numbering, then reselects the saved row by matching id; if no
            // record matches, the selection is left as it is.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                UpdateToolbar();
                UpdateStt((oBrowse.DataGrid.DataSource as DataView));

                DataRecord find = oBrowse.DataGrid.Records.Cast<DataRecord>().FirstOrDefault(x =>
                {
                    if (x == null) return false;
                    DataRowView row2 = x.DataItem as DataRowView; if (row2 == null) return false;

                    // Compared through ToInt so the stored id and the returned id are both read as
                    // integers.
                    return DalnoLio.Sys.Data.ToInt(row2["id"]) == id;
                });
                if (find == null)
                    return;

                oBrowse.DataGrid.ActiveRecord = find;               
            }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Fills the group number, period captions and status text from the flag columns; the four
        /// period checks are separate ifs, so a later one overwrites an earlier one, e.g.
        /// theo_thang and theo_quy both true leave nhom at 3.
        /// </summary>
        private static void UpdateInfo(DataRowView r)
        {
            bool tuan = DalnoLio.Sys.Data.ToBool(r["theo_tuan"]),
                thang = DalnoLio.Sys.Data.ToBool(r["theo_thang"]),
                quy = DalnoLio.Sys.Data.ToBool(r["theo_quy"]),
                nam = DalnoLio.Sys.Data.ToBool(r["theo_nam"]),
                nhac = DalnoLio.Sys.Data.ToBool(r["co_nhac_viec"]);
            //
            int thu_ngay = DalnoLio.Sys.Data.ToInt(r["thu_ngay"]);
            // If no period flag is set, nhom, cua and bat_dau_tu keep their previous values; only
            // the status text below is always rewritten.
            int trongthang = DalnoLio.Sys.Data.ToInt(r["trong_thang"]);

            if (tuan)
            {
                r["nhom"] = 1;
                r["cua"] = "Tuần"; r["cua2"] = "Weekly";
                // The start caption comes from TalraLix.Res.Weeks for language V and E, given
                // thu_ngay.
                r["bat_dau_tu"] = TalraLix.Res.Weeks.GetName("V", thu_ngay);
                r["bat_dau_tu2"] = TalraLix.Res.Weeks.GetName("E", thu_ngay);
            }
            //
            if (thang)
            {
                r["nhom"] = 2;
                r["cua"] = "Tháng"; r["cua2"] = "Monthly";
                // For thu_ngay 15 the Vietnamese text becomes "Ngày 15"; the English text wraps
                // the result of GetDayInMonth.
                r["bat_dau_tu"] = String.Format("Ngày {0}", thu_ngay);
                r["bat_dau_tu2"] = String.Format("{0} day", TalraLix.Res.Months.GetDayInMonth("E", thu_ngay));
            }
            //
            if (quy)
            {
                r["nhom"] = 3;
                r["cua"] = "Quý"; r["cua2"] = "Quarterly";
                // Quarterly and yearly share the same formatting from trong_thang and thu_ngay and
                // differ only in nhom and the period captions.
                r["bat_dau_tu"] = TalraLix.Res.Months.GetFormat("V", trongthang, thu_ngay);
                r["bat_dau_tu2"] = TalraLix.Res.Months.GetFormat("E", trongthang, thu_ngay);
            }
            //
            if (nam)
            {
                r["nhom"] = 4;
                r["cua"] = "Năm"; r["cua2"] = "Yearly";
                r["bat_dau_tu"] = TalraLix.Res.Months.GetFormat("V", trongthang, thu_ngay);
                r["bat_dau_tu2"] = TalraLix.Res.Months.GetFormat("E", trongthang, thu_ngay);
            }
            //
            r["ten_trang_thai"] = nhac ? "1 - Có nhắc" : "0 - Không nhắc";
            // Status text is set on every call, from co_nhac_viec alone.
            r["ten_trang_thai2"] = nhac ? "1 - Reminder" : "0 - Not reminder";
        }

        /// <summary>
        /// Numbers stt1 from 1 in the view's current order, skipping rows the view hides, e.g.
        /// three visible rows get 1, 2 and 3.
        /// </summary>
        private static void UpdateStt(DataView dv)
        {
            int stt = 1;
            foreach (DataRowView row in dv)
                row["stt1"] = stt++;
        }

        /// <summary>
        /// Saves the dialog row and returns the integer the procedure yields, which ShowForm treats
        /// as the row id.
        /// </summary>
        private static int InsertOrUpdate(newForm frm)
        {
            DataRowView v = frm.DataContext as DataRowView;

            // Arguments are passed by position in this EXEC text, so their order has to match the
            // procedure's parameter list.
            SqlCommand cmd = new SqlCommand("EXEC dbo.Smkbnvdk_InsertOrUpdate @Id, @Stt,@Ma_dvcs, @Noi_dung,@Thu_ngay, @So_ngay, @Trongthang, @Theo_tuan, @Theo_thang,@Theo_quy,	@Theo_nam,@Menu_id,@Users,@Gc_nhac_viec,@Content, @Nhac, @Ma_ph");
            // Numeric fields go through ToInt; the other values are passed as they stand, so a
            // DBNull in the row is sent as NULL.
            cmd.Parameters.Add("@Id", SqlDbType.Int).Value = DalnoLio.Sys.Data.ToInt(v["id"]);
            cmd.Parameters.Add("@Stt", SqlDbType.Int).Value = DalnoLio.Sys.Data.ToInt(v["stt"]);
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = v["ma_dvcs"];
            cmd.Parameters.Add("@Noi_dung", SqlDbType.NVarChar).Value = v["noi_dung_nhac_viec"];
            cmd.Parameters.Add("@Thu_ngay", SqlDbType.Int).Value = DalnoLio.Sys.Data.ToInt(v["thu_ngay"]);
            cmd.Parameters.Add("@So_ngay", SqlDbType.Int).Value = DalnoLio.Sys.Data.ToInt(v["so_ngay"]);
            cmd.Parameters.Add("@Trongthang", SqlDbType.Int).Value = DalnoLio.Sys.Data.ToInt(v["trong_thang"]);
            cmd.Parameters.Add("@Theo_tuan", SqlDbType.Bit).Value = v["theo_tuan"];
            cmd.Parameters.Add("@Theo_thang", SqlDbType.Bit).Value = v["theo_thang"];
            cmd.Parameters.Add("@Theo_quy", SqlDbType.Bit).Value = v["theo_quy"];
            cmd.Parameters.Add("@Theo_nam", SqlDbType.Bit).Value = v["theo_nam"];
            cmd.Parameters.Add("@Menu_id", SqlDbType.NVarChar).Value = v["menu_id"];
            cmd.Parameters.Add("@Users", SqlDbType.NVarChar).Value = v["users"];
            cmd.Parameters.Add("@Gc_nhac_viec", SqlDbType.NVarChar).Value = v["gc_nhac_viec"];
            cmd.Parameters.Add("@Content", SqlDbType.NVarChar).Value = v["content"];
            cmd.Parameters.Add("@Nhac", SqlDbType.Bit).Value = v["co_nhac_viec"];
            cmd.Parameters.Add("@Ma_ph", SqlDbType.NVarChar).Value = v["ma_phan_he"];

            object ret = Sql.ExcuteScalar(cmd);
            // The scalar result is converted with ToInt before it is returned, and ShowForm treats
            // zero or less as failure.
            return DalnoLio.Sys.Data.ToInt(ret);
        }

        /// <summary>
        /// Reloads the data and rebinds the grid without rebuilding the form.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            QueryData(false);
        }
        #endregion

        #region "Helpers"
        /// <summary>
        /// Returns the integers from start to end inclusive, e.g. GetList(1, 4) gives 1, 2, 3, 4;
        /// it is empty when start is greater than end.
        /// </summary>
        internal static int[] GetList(int start, int end)
        {
            var list = new List<int>();
            for (int i = start; i <= end; i++)
                list.Add(i);
            return list.ToArray();
        }
        #endregion
    }
}

/*
 * Reads the current user's options and system variables into static fields, then opens a filter
 * dialog. LoadData runs the menu command's stored procedure once for each voucher code in a
 * comma-separated list, merges the result sets into one sorted and numbered table, and on the
 * first call builds a modal browse grid with extra toolbar buttons. Activating a grid row copies
 * that row's keys, status and unit into the static fields ivoice, _info_kylai, M_DVCS, M_MA_CT and
 * convert_hddt. It also reloads the e-invoice account through LoadEinvInfo and enables toolbar
 * items by their position. The toolbar handlers and the Ctrl+Alt+F2 re-sign path then read those
 * statics, so each one acts on whichever row was activated last. All state is static, and the
 * position-based button lookups rely on the insertion order set up in LoadData.
 */
using System;
using JalroTra;
using System.Data;
using LorlaNor;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;
using FA11Einvoice;
using System.Windows;
using System.Windows.Input;
using System.Linq;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter.Events;
using SmErrorLib;
using System.Collections.Generic;
using FastEInvoiceService;
using Microsoft.Win32;
using ToolBar = System.Windows.Controls.ToolBar;
using Button = System.Windows.Controls.Button;

namespace SOBKSDHD
{
    /// <summary>
    /// Run is the only instance member. Every other field and method is static and is shared by the
    /// filter dialog callbacks, the grid events and the toolbar handlers.
    /// </summary>
    class StartUp : StartupBase
    {

        /// <summary>
        /// Created on the first LoadData call and reused on every reload. The handlers dereference
        /// it directly, so they assume a first load has already built the browse window.
        /// </summary>
        static FormBrowse oBrowse;
        /// <summary>
        /// Holds stt_rec, ma_hddt and ten_cty of the last activated row. The download, conversion
        /// and re-mail handlers return early while stt_rec or ten_cty is null or empty.
        /// </summary>
        static inforInvoice ivoice = new inforInvoice();
        /// <summary>
        /// Replaced by a new instance on each row activation. ky_lai reads the status, voucher
        /// code, keys, pattern, serial and number from it.
        /// </summary>
        static info_kylai _info_kylai = new info_kylai();


        /// <summary>
        /// Menu command row returned by GetCommandInfo. It supplies store_proc, parameter, the bar
        /// and bar2 titles and the browse layout columns Vbrowse1, Vbrowse2, Ebrowse1 and Ebrowse2.
        /// </summary>
        static DataRow CommandInfo;
        static SqlCommand cmd1 = new SqlCommand();
        /// <summary>
        /// Rebuilt on every LoadData call. btnSearch_click declares a local named cmd that hides
        /// this field inside that method.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();


        /// <summary>
        /// Set by DataGrid_RecordActivated from the row status and partner. After each load,
        /// LoadData combines it with the row count to enable the toolbar item at indexDown.
        /// </summary>
        static bool isPDF = false;

        /// <summary>
        /// Base toolbar position for the row-dependent buttons: items at indexDown - 1, indexDown,
        /// indexDown + 1 and indexDown + 2 are enabled or disabled by index. Which button sits at
        /// each position follows from the order LoadData inserts them, starting at position 4.
        /// </summary>
        static int indexDown = 5;

        /// <summary>
        /// Command parameter taken from CommandInfo; Run replaces a blank value with "HDA".
        /// </summary>
        public static string _Para = string.Empty;
        /// <summary>
        /// Upper-cased language option. GetTableShow picks the V layout columns when it equals "V"
        /// and the E columns for any other value.
        /// </summary>
        public static string strLan = string.Empty;

        /// <summary>
        /// Holds the single tbDetail table. A reload removes the old tbDetail before adding the new
        /// one, so the name never collides inside the set.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet
           ();
        /// <summary>
        /// Filter dialog created once in Run and kept alive. CTRL_L shows it again, and CTRL_R and
        /// btnUpdateTA read its dates, filter text, voucher codes and report kind.
        /// </summary>
        static FormLoc _frmLoc;

        /// <summary>
        /// Unit code of the activated row. LoadEinvInfo passes it to inforConnectService, so it
        /// must be assigned before the account is loaded.
        /// </summary>
        public static string M_DVCS = string.Empty;
        /// <summary>
        /// Read once in Run. LoadEinvInfo compares it with "0" and "1" to choose how the partner-1
        /// credentials are arranged.
        /// </summary>
        public static string M_SD_TOKEN = string.Empty;
        /// <summary>
        /// Voucher code of the activated row, passed to DanhDauHDSyvarioDoi after a successful
        /// conversion.
        /// </summary>
        public static string M_MA_CT = string.Empty;
        /// <summary>
        /// Conversion flag of the activated row. btnDownloadConv_click treats "1" as already
        /// converted and offers to print again instead of opening the path dialog.
        /// </summary>
        public static string convert_hddt = string.Empty;
        /// <summary>
        /// Passed to every e-invoice service call. btnUpdateTA_click maps "INVOICES" to invoiceType
        /// "1" and any other value to "2".
        /// </summary>
        public static string Type_HD = "INVOICES";
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Base currency code. GetDmnt adds it as the ma_nt0 column on every currency row.
        /// </summary>
        public static string M_ma_nt0;
        public static int M_USER_ID;

        /// <summary>
        /// First entry of a ';'-separated system variable; for example "A;B" gives "A". ky_lai
        /// executes it as the release-data procedure.
        /// </summary>
        public static string M_STORE_PH_HDDT;

        static ToolBar tb;
        /// <summary>
        /// One-row table named TbInfo whose start and end dates are both set to today's date in
        /// Run.
        /// </summary>
        public static DataTable dtInfo;



        /// <summary>
        /// Loads options into the static fields before the filter dialog opens, because LoadData
        /// and every handler read them. Any exception is reported in a message box, and then Run
        /// returns.
        /// </summary>
        public override void Run()
        {
            Namespace = "SOBKSDHD";
            try
            {

                DateTime StartTime = DateTime.Now;
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Convert.ToInt16 parses user_id. A value outside the Int16 range throws and lands
                // in the catch below.
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

                // When no command row is found, CommandInfo stays null, the dialog is never shown
                // and Run ends quietly.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                // Only the first ';'-separated name is kept; any later entries are dropped.
                M_STORE_PH_HDDT = SysObj.GetSysVar("M_STORE_PH_HDDT").ToString().Split(';')[0];
                M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");

                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));

                // Both columns get today's date with the time part removed.
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);

                string verd = SysObj.GetSysVar("M_DATABASE_VERSION").ToString().Trim();
                if (verd.Contains("11.07"))
                    indexDown = 5;

                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _Para = CommandInfo["parameter"].ToString().Trim();
                    if (_Para == "")
                        _Para = "HDA";
                    // The title comes from bar when M_LAN is "V" and from bar2 otherwise, then
                    // passes through Cat_Dau. The browse window title is built the same way.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    DateTime StartTime1 = DateTime.Now;
                    // Blocks until the filter dialog closes. On a first load, the browse window
                    // and the application shutdown in LoadData run while this call is still
                    // waiting.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Queries each voucher code separately, merges the rows, sorts them by ngay_ct then
        /// so_ct_fast, renumbers stt from 1 and trims the three number columns. The first load
        /// builds and shows the browse window; a reload swaps the grid's layout and data source in
        /// place. Errors are logged and not rethrown.
        /// </summary>
        public static void LoadData(bool isFirstLoad, object StartDate, object EndDate, string filter, string ma_ct, int KindReport)
        {
            try
            {
                // An empty code list falls back to InvEnv.DS_MA_CT_SDHD, which is split on commas
                // below like any caller-supplied list.
                if (ma_ct == "")
                {
                    ma_ct = InvEnv.DS_MA_CT_SDHD;
                }

                DataTable dtb = null;
                cmd = new SqlCommand();
                // The procedure name is concatenated from CommandInfo. The voucher code and filter
                // are bound as parameters, and the loop rebinds @ma_ct on the same command for
                // each code.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"]?.ToString() + " @ma_ct, @PhFilter";
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;

                if (isFirstLoad)
                {
                    // For example, "HDA,PXD,HDB" runs the procedure for HDA and HDB only, because
                    // PXD is one of the four skipped codes.
                    string[] lstmact = ma_ct.Split(',');
                    foreach (string maa in lstmact)
                    {
                        // The four codes PXD, PXV, PXE and PX7 are never queried, even if the
                        // caller lists them.
                        if (maa.Equals("PXD") || maa.Equals("PXV") || maa.Equals("PXE") || maa.Equals("PX7"))
                            continue;

                        cmd.Parameters["@ma_ct"].Value = maa;
                        DataSet ds = Sql.ExcuteReader(cmd);
                        // A code whose call returns no DataSet or no tables adds nothing and the
                        // loop moves on.
                        if (ds == null || ds.Tables.Count == 0)
                            continue;
                        DataTable dt = ds.Tables[0];
                        // A DataTable can belong to only one DataSet. Detaching it here lets it
                        // later be added to DataSourceReport without an exception.
                        ds.Tables.Remove(dt);
                        if (dtb == null)
                            dtb = dt;
                        else
                        {
                            try
                            {
                                // Merge with MissingSchemaAction.Add adds columns that exist only
                                // in the new table. If the merge throws, CALMEVIA.MergeDataTable
                                // builds the combined table, and its result replaces dtb.
                                dtb.Merge(dt, true, MissingSchemaAction.Add);
                            }
                            catch
                            {
                                dtb = CALMEVIA.CALMEVIA.MergeDataTable(dtb, dt);
                            }
                        }
                    }
                    // Marks the merged rows as unchanged before the stt numbering and trimming
                    // below edit them.
                    dtb.AcceptChanges();
                    // The loop walks the view in this order, so stt follows date first, then
                    // number. For example, two rows on the same date with so_ct_fast "002" and
                    // "001" get stt 2 and 1.
                    dtb.DefaultView.Sort = "ngay_ct, so_ct_fast";
                    int stt = 1;
                    foreach (DataRowView item in dtb.DefaultView)
                    {
                        item["stt"] = stt++;
                        item["so_ct"] = item["so_ct"].ToString().TrimEnd();
                        item["so_ct_hddt"] = item["so_ct_hddt"].ToString().TrimEnd();
                        item["so_ct_fast"] = item["so_ct_fast"].ToString().TrimEnd();
                    }
                    // ToTable copies the rows in view order. The new table's physical order
                    // therefore matches the sort, and it becomes the grid source and the report's
                    // tbDetail.
                    dtb = dtb.DefaultView.ToTable();
                    dtb.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dtb);


                    // The layout string from GetTableShow decides which columns the browse shows
                    // for the chosen report kind.
                    oBrowse = new FormBrowse(SysObj, dtb.DefaultView, GetTableShow(KindReport));

                    // Ctrl+R reloads the grid with the dialog's current filter, and Ctrl+L shows
                    // the filter dialog again.
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;


                    // Catches Ctrl+Alt+F2 for re-signing before the grid handles the keystroke.
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    var btnDetail = oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button;
                    // The built-in detail button is hidden for this report.
                    btnDetail.Visibility = System.Windows.Visibility.Collapsed;

                    #region tạo nút thêm trên toolbar

                    // The extra buttons are added only when a toolbar named tbReport exists.
                    // Otherwise tb stays null, and every later position-based enable or disable
                    // step is skipped.
                    var tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                    if (tbReport != null)
                    {
                        tb = tbReport as ToolBar;                 

                            #region nút tải hóa đơn
                            // Buttons are inserted at consecutive positions from 4: download at 4
                            // and search at 5. For partners 0 and 4, conversion, re-mail and TA
                            // update follow at 6, 7 and 8; other partners get only the first two.
                            int k = 4;
                            ToolBarButton btn = new ToolBarButton();
                            btn.Name = "btnDownload";
                            btn.ImagePath = "Images\\Template.png";
                            btn.Text = M_LAN.Equals("V") ? "Tải hóa đơn" : "Download invoice";
                            btn.BorderBrush = null;
                            btn.Click += new System.Windows.RoutedEventHandler(btnDownload_click);
                            tb.Items.Insert(k, btn);
                            #endregion

                            #region nút tra cứu hóa đơn
                            k++;
                            btn = new ToolBarButton();
                            btn.Name = "btnSearch";
                            btn.ImagePath = "Images\\Template.png";
                            btn.Text = M_LAN.Equals("V") ? "Tra cứu hđ" : "Search invoice";
                            btn.BorderBrush = null;
                            btn.Click += new System.Windows.RoutedEventHandler(btnSearch_click);
                            tb.Items.Insert(k, btn);
                            #endregion
                        


                        #region nút chuyển đổi hóa đơn giấy
                        // Partner is read from the shared EInfo state as it stands when the grid
                        // is first built. LoadEinvInfo in this class runs only later, on row
                        // activation and button clicks.
                        if (FA11Einvoice.EInfo.Partner == 0 || FA11Einvoice.EInfo.Partner == 4)
                        {
                            k++;
                            btn = new ToolBarButton();
                            btn.Name = "btnDownConv";
                            btn.ImagePath = "Images\\Template.png";
                            btn.Text = M_LAN.Equals("V") ? "Chuyển đổi hóa đơn giấy" : "Convert invoice";
                            btn.BorderBrush = null;
                            btn.Click += new System.Windows.RoutedEventHandler(btnDownloadConv_click);
                            tb.Items.Insert(k, btn);
                        }
                        #endregion

                        #region nút gửi lại e-mail
                        if (FA11Einvoice.EInfo.Partner == 0 || FA11Einvoice.EInfo.Partner == 4)
                        {
                            k++;
                            btn = new ToolBarButton();
                            btn.Name = "btnRemail";
                            btn.ImagePath = "Images\\Template.png";
                            btn.Text = M_LAN.Equals("V") ? "Gửi lại e-mail" : "Re-mail";
                            btn.BorderBrush = null;
                            btn.Click += new System.Windows.RoutedEventHandler(btnRemail_click);
                            tb.Items.Insert(k, btn);
                        }
                        #endregion

                        #region nút cập nhật phản hồi từ CQT
                        if (FA11Einvoice.EInfo.Partner == 0 || FA11Einvoice.EInfo.Partner == 4)
                        {
                            k++;
                            btn = new ToolBarButton();
                            btn.Name = "btnUpdateTA";
                            btn.ImagePath = "Images\\Template.png";
                            btn.Text = M_LAN.Equals("V") ? "Cập nhật phản hồi từ CQT" : "Update TA Response";
                            btn.BorderBrush = null;
                            btn.Click += new System.Windows.RoutedEventHandler(btnUpdateTA_click);
                            tb.Items.Insert(k, btn);
                        }
                        #endregion

                    }


                    #endregion
                    // Subscribed after the toolbar buttons exist, so the activation handler can
                    // find them by index.
                    oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
                }
                else
                {
                    // On a reload, tbDetail is removed first so the rebuilt table can be added
                    // back under the same name.
                    DataSourceReport.Tables.Remove("tbDetail");
                    dtb = null;
                    string[] lstmact = ma_ct.Split(',');
                    foreach (string maa in lstmact)
                    {
                        if (maa.Equals("PXD") || maa.Equals("PXV") || maa.Equals("PXE") || maa.Equals("PX7"))
                            continue;

                        cmd.Parameters["@ma_ct"].Value = maa;
                        DataSet ds = Sql.ExcuteReader(cmd);
                        if (ds == null || ds.Tables.Count == 0)
                            continue;
                        DataTable dt = ds.Tables[0];
                        ds.Tables.Remove(dt);
                        if (dtb == null)
                            dtb = dt;
                        else
                        {
                            try
                            {
                                dtb.Merge(dt, true, MissingSchemaAction.Add);
                            }
                            catch
                            {
                                dtb = CALMEVIA.CALMEVIA.MergeDataTable(dtb, dt);
                            }
                        }
                    }
                    dtb.AcceptChanges();
                    dtb.DefaultView.Sort = "ngay_ct, so_ct_fast";
                    int stt = 1;
                    foreach (DataRowView item in dtb.DefaultView)
                    {
                        item["stt"] = stt++;
                        item["so_ct"] = item["so_ct"].ToString().TrimEnd();
                        item["so_ct_hddt"] = item["so_ct_hddt"].ToString().TrimEnd();
                        item["so_ct_fast"] = item["so_ct_fast"].ToString().TrimEnd();
                    }
                    dtb = dtb.DefaultView.ToTable();
                    dtb.TableName = "tbDetail";
                    // Field layouts are cleared and rebuilt from the new table, because a merge
                    // may have produced a different set of columns than the first load had.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    var fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindReport), dtb);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    // Summary fields are recreated for the same layout string used to build the
                    // columns.
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindReport));
                    // Rebinding to the new table's default view replaces the rows shown in the
                    // existing browse window.
                    oBrowse.frmBrw.oBrowse.DataSource = dtb.DefaultView;
                    DataSourceReport.Tables.Add(dtb);

                    // Old summary definitions are cleared before UpdateSumaryFields and
                    // SetActiveRecord run against the new layout.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                // Runs after both paths. The item at indexDown is enabled only when the loaded
                // table has rows and the last activation left isPDF true; for example, a reload
                // returning zero rows disables it regardless of isPDF.
                if (tb != null)
                {
                    Button btnPDF = tb.Items[indexDown] as Button;
                    if (btnPDF != null)
                    {
                        btnPDF.IsEnabled = (dtb.Rows.Count > 0 && isPDF) ? true : false;
                    }
                }

                // Only the first load shows the browse window. It is modal, and once it closes the
                // WPF application is shut down, so closing the grid ends the program.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "SOBKSDHD_1";
                    oBrowse.ShowDialog();
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                // Any exception from querying, merging or building the grid is handed to
                // ErrorLog.CatchMessage, and the method returns normally.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reads the live keyboard state instead of e.Key, so F2 must be held together with either
        /// Ctrl key and either Alt key. The event is not marked handled.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F2) &&
                (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) &&
                (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                ky_lai();
        }

        /// <summary>
        /// Re-signs the invoice of the last activated row after a chain of gates. The user must
        /// match M_USER_RELEASED; the status must not be 9, 0, 1, 3 or 4; the stored status must
        /// not be 3; and CheckPhanBo must not return 1. Then the user confirms and logs in, release
        /// data is fetched through M_STORE_PH_HDDT, and the result goes to CALMEVIA.ky_lai.
        /// </summary>
        static void ky_lai()
        {
            string userName = SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            string M_USER_RELEASED = SysObj.GetSysVar("M_USER_RELEASED").ToString().Trim();
            // Both names are trimmed, then compared exactly and case-sensitively; any mismatch
            // stops with message 3911.
            if (userName != M_USER_RELEASED)
            {
                ExMessageBox.Show(3911, "Bạn không có quyền thực hiện thức năng ký lại hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Each rejected status shows its own message and returns. Status values outside 9, 0,
            // 1, 3 and 4, such as 2, continue to the database check.
            if (_info_kylai.tinh_trang_hddt == 9)
            {
                ExMessageBox.Show(3914, "Không thể ký lại hóa đơn đã hủy!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (_info_kylai.tinh_trang_hddt == 0 || _info_kylai.tinh_trang_hddt == 1)
            {
                ExMessageBox.Show(3913, "Không thể ký lại hóa đơn chưa phát hành!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (_info_kylai.tinh_trang_hddt == 3)
            {
                ExMessageBox.Show(3916, "Không thể ký lại hóa đơn đã bị điều chỉnh!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (_info_kylai.tinh_trang_hddt == 4)
            {
                ExMessageBox.Show(3917, "Không thể ký lại hóa đơn đã bị thay thế!", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            DataSet dschukyso = new DataSet();
            SqlCommand com = new SqlCommand();
            // The table name is read from dmct.m_phdbf for the voucher code and spliced into a
            // statement inside the server batch. stt_rec is passed to sp_executesql as a
            // parameter, and only rows with a non-empty status come back.
            com.CommandText = "DECLARE @cmd NVARCHAR(4000) SET @cmd = N'SELECT status FROM '+(SELECT TOP 1 m_phdbf FROM dmct WHERE ma_ct = @ma_ct)+N' WHERE stt_rec = @stt_rec AND ISNULL(status,'''') <> ''''' EXEC sp_executesql @cmd, N'@stt_rec VARCHAR(50)', @stt_rec";
            // The cast to object allows ?? here, so a null voucher code or stt_rec is sent as an
            // empty string instead of null.
            com.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = (object)_info_kylai.ma_ct ?? string.Empty;
            com.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = (object)_info_kylai.stt_rec ?? string.Empty;
            SqlCommand pp = com;
            dschukyso = Sql.ExcuteReader(pp);
            // Only the first returned row is checked. Its status is parsed as an integer, and a
            // value of 3 stops with message 3918.
            if (dschukyso.Tables[0].Rows.Count > 0)
            {
                if (int.Parse(dschukyso.Tables[0].Rows[0][0].ToString().Trim()) == 3)
                {
                    ExMessageBox.Show(3918, "Hóa đơn phát hành đã bị xóa bỏ. không thể ký lại!", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            // A result of 1 blocks re-signing with message 3915; any other value continues to the
            // confirmation.
            if (CheckPhanBo(_info_kylai.stt_rec, _info_kylai.ma_ct) == 1)
            {
                ExMessageBox.Show(3915, "Không thể ký lại hóa đơn đã thanh toán!", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                // The invoice description follows M_LAN and lists number, pattern and serial; it
                // is shown in the confirmation prompt.
                string strmaccq1 = M_LAN.Equals("V") ? string.Format("số {0}, mẫu số {1}, ký hiệu {2}", _info_kylai.so_ct, _info_kylai.pattern, _info_kylai.so_seri) : string.Format("number {0}, according to pattern {1}, serial {2}", _info_kylai.so_ct, _info_kylai.pattern, _info_kylai.so_seri);
                if (ExMessageBox.Show(3013, "Bạn có chắc chắn ký lại hóa đơn [" + strmaccq1 + "]?", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.Cancel)
                    return;

                string maso_bimat = string.Empty;
                // The login dialog must report IsLogined. Its maso_bimat goes to CALMEVIA.ky_lai,
                // and a failed or cancelled login ends the method.
                FrmLogin f = new FrmLogin();
                f.ShowDialog();
                if (f.IsLogined)
                    maso_bimat = f.maso_bimat;
                else
                    return;

                if (_info_kylai == null) return;
                string strmaccq = M_LAN.Equals("V") ? string.Format(" theo mẫu số {0}, ký hiệu {1}", _info_kylai.pattern, _info_kylai.so_seri) : string.Format(" according to pattern {0}, serial {1}", _info_kylai.pattern, _info_kylai.so_seri);
                // Each single quote becomes four, because the value sits inside a quoted literal
                // nested within the N'...' argument, and each level doubles it. For example, A'B
                // becomes A''''B in the command text and reads A'B in the final filter.
                string sttRecFilter = (_info_kylai.stt_rec ?? string.Empty).Replace("'", "''''");
                string maQsFilter = (_info_kylai.ma_qs ?? string.Empty).Replace("'", "''''");
                string maDvcsFilter = (_info_kylai.ma_dvcs ?? string.Empty).Replace("'", "''''");
                // With stt_rec X1, ma_qs Q and ma_dvcs D, the text reads N' 1=1  AND stt_rec =
                // ''X1'' AND ma_qs Like ''Q'' AND ma_dvcs Like ''D%'' ',0,'',''. ma_dvcs is
                // matched as a prefix.
                string toFilter = string.Format("N' 1=1  AND stt_rec = ''{0}'' AND ma_qs Like ''{1}'' AND ma_dvcs Like ''{2}%'' ',0,'',''", sttRecFilter, maQsFilter, maDvcsFilter);
                DataSet dstCmd = new DataSet();
                SqlCommand com1 = new SqlCommand();
                com1.CommandText = "exec " + M_STORE_PH_HDDT + " @ma_ct," + toFilter;
                com1.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = (object)_info_kylai.ma_ct ?? string.Empty;
                dstCmd = Sql.ExcuteReader(com1);
                // When the first call returns no rows, the same call is repeated with the second
                // trailing argument set to 1 instead of 0.
                if (dstCmd.Tables[0].Rows.Count == 0)
                {
                    toFilter = string.Format("N' 1=1  AND stt_rec = ''{0}'' AND ma_qs Like ''{1}'' AND ma_dvcs Like ''{2}%'' ',1,'',''", sttRecFilter, maQsFilter, maDvcsFilter);
                    com1 = new SqlCommand();
                    com1.CommandText = "exec " + M_STORE_PH_HDDT + " @ma_ct," + toFilter;
                    com1.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = (object)_info_kylai.ma_ct ?? string.Empty;
                    dstCmd = Sql.ExcuteReader(com1);
                }
                // The first returned row is flagged by setting its tag column to 1 before the data
                // is handed on.
                if (dstCmd.Tables[0].Rows.Count > 0)
                    dstCmd.Tables[0].Rows[0]["tag"] = 1;
                // A copy of the currency table named TableNTInfo is appended as a second table in
                // the set passed to CALMEVIA.ky_lai.
                dstCmd.Tables.Add(GetDmnt().Copy());
                // CALMEVIA's static pattern, serial and description are assigned first, because
                // the ky_lai call itself receives only the status, data, secret and invoice type.
                CALMEVIA.CALMEVIA.pattern = _info_kylai.pattern;
                CALMEVIA.CALMEVIA.serial = _info_kylai.so_seri;
                CALMEVIA.CALMEVIA.despattern = strmaccq;
                CALMEVIA.CALMEVIA.ky_lai(_info_kylai.tinh_trang_hddt, dstCmd, maso_bimat, "INVOICES");
            }
        }

        /// <summary>
        /// Loads the e-invoice account for the unit in M_DVCS into the shared EInfo state. Every
        /// download, search, conversion, re-mail and TA update calls it again first, so each uses
        /// the account of the current row's unit.
        /// </summary>
        static void LoadEinvInfo()
        {
            DataSet dsInfoEInv = new DataSet();
            SqlCommand sqlInfo = new SqlCommand();
            sqlInfo.CommandText = "EXEC inforConnectService @ma_dvcs";
            sqlInfo.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_DVCS;
            dsInfoEInv = Sql.ExcuteReader(sqlInfo);
            // With no account rows, message 3011 is shown and EInfo keeps whatever values it held
            // before.
            if (dsInfoEInv.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(3011, "Đơn vị [" + M_DVCS + "] chưa khai báo tài khoản hóa đơn điện tử!", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                EInfo.urlFastService = SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
                EInfo.proxyServer = SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
                EInfo.Unit = M_DVCS;
                EInfo.Load(dsInfoEInv);
                // For partner 1 the credentials are rearranged. With token option "0" and
                // M_TT_AD_HDDT "1", both passwords are decrypted and re-encrypted by a second
                // routine; otherwise the service and user credential pairs are swapped.
                if (M_SD_TOKEN.Equals("0") && EInfo.Partner.Equals(1))
                {
                    if (SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                    {
                        EInfo.servicePass = FastEInvoiceService.EInvoiceService.DecryptString(EInfo.servicePass);
                        EInfo.servicePass = FA11Einvoice.InvoiceFunc.Encrypt(EInfo.servicePass);
                        EInfo.password = FastEInvoiceService.EInvoiceService.DecryptString(EInfo.password);
                        EInfo.password = FA11Einvoice.InvoiceFunc.Encrypt(EInfo.password);
                    }
                    else
                    {
                        // The service pair is saved in locals so that the swap below exchanges the
                        // two pairs instead of overwriting one with the other.
                        string txtSvuser = EInfo.serviceUser;
                        string txtSvpass = EInfo.servicePass;

                        EInfo.serviceUser = EInfo.username;
                        EInfo.servicePass = EInfo.password;
                        EInfo.username = txtSvuser;
                        EInfo.password = txtSvpass;
                    }
                }
                // With token option "1", partner 1 always gets the credential swap, with no
                // re-encryption step.
                if (M_SD_TOKEN.Equals("1") && EInfo.Partner.Equals(1))
                {
                    string txtSvuser = EInfo.serviceUser;
                    string txtSvpass = EInfo.servicePass;
                    EInfo.serviceUser = EInfo.username;
                    EInfo.servicePass = EInfo.password;
                    EInfo.username = txtSvuser;
                    EInfo.password = txtSvpass;
                }

            }
        }


        /// <summary>
        /// Downloads the activated invoice through the partner-specific call. The file name is
        /// ten_cty followed by so_ct_hddt; for example, ABC and 0000123 give ABC0000123.
        /// </summary>
        static void btnDownload_click(object sender, EventArgs e)
        {
            if (ivoice == null) return;
            if (string.IsNullOrEmpty(ivoice.stt_rec) || string.IsNullOrEmpty(ivoice.ten_cty)) return;
            LoadEinvInfo();

            string resultmsg = string.Empty;

            // Invoice numbers come from the grid's active record, while keys come from ivoice.
            // Both describe the same row once the activation handler has run.
            var datarow = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
            string fileName = string.Format("{0}{1}", ivoice.ten_cty, datarow["so_ct_hddt"].ToString().Trim());

            string soct = datarow["so_ct_hddt"].ToString().Trim();
            string mau = datarow["mau_hddt"].ToString().Trim();
            string seri = datarow["so_seri_hddt"].ToString().Trim();

            string strdate = DateTime.Parse(datarow["ngay_ct"].ToString().Trim()).ToString("yyyyMMddHHmmss");

            // Partner 5 receives the invoice as a one-row detail table of pattern, serial, number
            // and stt_rec instead of separate number, pattern and serial arguments.
            if (EInfo.Partner == 5)
            {
                DataSet dttbl = new DataSet();
                DataTable dtDetail = new DataTable();
                dtDetail.Columns.Add("mau_hddt", typeof(string));
                dtDetail.Columns.Add("so_seri_hddt", typeof(string));
                dtDetail.Columns.Add("so_ct_hddt", typeof(string));
                dtDetail.Columns.Add("stt_rec", typeof(string));
                DataRow rowDetail = dtDetail.NewRow();
                rowDetail["mau_hddt"] = datarow["mau_hddt"];
                rowDetail["so_seri_hddt"] = datarow["so_seri_hddt"];
                rowDetail["so_ct_hddt"] = datarow["so_ct_hddt"];
                rowDetail["stt_rec"] = datarow["stt_rec"];
                dtDetail.Rows.Add(rowDetail);
                dtDetail.AcceptChanges();
                dttbl.Tables.Add(dtDetail);
                dttbl.AcceptChanges();
                resultmsg = EInvoice.EIDownloadInv2
                    (EInfo.Partner, EInfo.proxyServer,
                    EInfo.urlService, string.Empty, EInfo.urlPortalService, ivoice.stt_rec,
                    EInfo.serviceUser, EInfo.servicePass,
                    EInfo.username, EInfo.password,
                    fileName, ivoice.ma_hddt, string.Empty, Type_HD, dttbl);
            }
            else if (EInfo.Partner == 1)
            {
                string strkey = ivoice.stt_rec;

                // When the system variable is "1", the lookup key becomes keysearch from the first
                // row the key-search procedure returns for stt_rec.
                if (SysObj.GetSysVar("M_MA_HOA_VPNT").ToString().Trim().Equals("1"))
                {
                    SqlCommand sql = new SqlCommand("EXEC SearchKeyVNPT @stt_rec");
                    sql.Parameters.Add("@stt_rec", SqlDbType.Char).Value = strkey;
                    DataSet oKeyInfo = Sql.ExcuteReader(sql);
                    strkey = oKeyInfo.Tables[0].Rows[0]["keysearch"].ToString().Trim();
                }


                resultmsg = EInvoice.EIDownloadInv
                (EInfo.Partner, EInfo.proxyServer,
                    EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, strkey,
                    EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password, fileName, ivoice.ma_hddt, string.Empty, Type_HD, soct, mau, seri);
            }
            else
                resultmsg = EInvoice.EIDownloadInv
                (EInfo.Partner, EInfo.proxyServer,
                    EInfo.urlService, string.Empty, EInfo.urlPortalService, ivoice.stt_rec,
                    EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password, fileName, ivoice.ma_hddt, string.Empty, Type_HD, soct, mau, seri);

            // An empty result or "OK" counts as success and shows nothing; any other text is shown
            // in brackets.
            if (resultmsg != string.Empty && resultmsg != "OK")
                ExMessageBox.Show(50, "[" + resultmsg + "]", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// For partners other than 5, 6 and 7, the lookup link and the stored keysearch from dmisk
        /// are opened as link?c=key; for example, L and K give L?c=K. Partner 5 uses
        /// EIDownloadInv3, partner 7 uses EIDownloadInv2 with number, date and serial, and partner
        /// 6 falls to the last branch.
        /// </summary>
        static void btnSearch_click(object sender, EventArgs e)
        {
            if (EInfo.Partner != 6 && EInfo.Partner != 7 && EInfo.Partner != 5)
            {
                if (ivoice == null) return;
                DataRecord record = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                string ma_ct = "";
                if (record != null)
                    ma_ct = record.Cells["ma_ct"].Value.ToString().Trim();
                if (string.IsNullOrEmpty(ivoice.stt_rec) || string.IsNullOrEmpty(ivoice.ten_cty)) return;
                string link = "";
                // The lookup link is read straight from the sysvar table with a scalar query, not
                // through SysObj.
                link = Sql.ExcuteScalar(new SqlCommand("SELECT value FROM sysvar WHERE name = 'M_LINK_TRACUUHD'")).ToString();
                SqlCommand cmd = new SqlCommand("SELECT * FROM dmisk WHERE stt_rec = @stt_rec");
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char).Value = ivoice.stt_rec;
                DataTable dt = Sql.ExcuteReader(cmd).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    string keyinvoice = dt.Rows[0]["keysearch"].ToString().Trim();
                    // Nothing is opened when dmisk has no row for stt_rec or its keysearch is
                    // blank.
                    if (!string.IsNullOrEmpty(keyinvoice))
                        Process.Start(string.Format("{0}?c={1}", link, keyinvoice));
                }
            }
            else if (EInfo.Partner == 5)
            {
                // Reloads the account, then sends a one-row detail table that, unlike the download
                // handler's table, also carries ma_hddt. The output path argument is "-".
                LoadEinvInfo();
                string resultmsg = string.Empty;
                var datarow = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
                string fileName = string.Format("{0}{1}", ivoice.ten_cty, datarow["so_ct_hddt"].ToString().Trim());
                string soct = datarow["so_ct_hddt"].ToString().Trim();
                string seri = datarow["so_seri_hddt"].ToString().Trim();
                string strdate = DateTime.Parse(datarow["ngay_ct"].ToString().Trim()).ToString("yyyyMMddHHmmss");
                DataSet dttbl = new DataSet();
                DataTable dtDetail = new DataTable();
                dtDetail.Columns.Add("mau_hddt", typeof(string));
                dtDetail.Columns.Add("so_seri_hddt", typeof(string));
                dtDetail.Columns.Add("so_ct_hddt", typeof(string));
                dtDetail.Columns.Add("stt_rec", typeof(string));
                dtDetail.Columns.Add("ma_hddt", typeof(string));
                DataRow rowDetail = dtDetail.NewRow();
                rowDetail["mau_hddt"] = datarow["mau_hddt"];
                rowDetail["so_seri_hddt"] = datarow["so_seri_hddt"];
                rowDetail["so_ct_hddt"] = datarow["so_ct_hddt"];
                rowDetail["stt_rec"] = datarow["stt_rec"];
                rowDetail["ma_hddt"] = datarow["ma_hddt"];
                dtDetail.Rows.Add(rowDetail);
                dtDetail.AcceptChanges();
                dttbl.Tables.Add(dtDetail);
                dttbl.AcceptChanges();
                resultmsg = EInvoice.EIDownloadInv3
                    (EInfo.Partner, EInfo.proxyServer,
                    EInfo.urlService, string.Empty, EInfo.urlPortalService, ivoice.stt_rec,
                    EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password,
                    fileName, ivoice.ma_hddt, "-", Type_HD, soct, "", seri, strdate);
            }
            else if (EInfo.Partner == 7)
            {
                // Same detail table as partner 5, but EIDownloadInv2 also receives the invoice
                // number, the 14-digit yyyyMMddHHmmss date and the serial.
                LoadEinvInfo();
                string resultmsg = string.Empty;
                var datarow = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
                string fileName = string.Format("{0}{1}", ivoice.ten_cty, datarow["so_ct_hddt"].ToString().Trim());
                string soct = datarow["so_ct_hddt"].ToString().Trim();
                string seri = datarow["so_seri_hddt"].ToString().Trim();
                string strdate = DateTime.Parse(datarow["ngay_ct"].ToString().Trim()).ToString("yyyyMMddHHmmss");
                DataSet dttbl = new DataSet();
                DataTable dtDetail = new DataTable();
                dtDetail.Columns.Add("mau_hddt", typeof(string));
                dtDetail.Columns.Add("so_seri_hddt", typeof(string));
                dtDetail.Columns.Add("so_ct_hddt", typeof(string));
                dtDetail.Columns.Add("stt_rec", typeof(string));
                dtDetail.Columns.Add("ma_hddt", typeof(string));
                DataRow rowDetail = dtDetail.NewRow();
                rowDetail["mau_hddt"] = datarow["mau_hddt"];
                rowDetail["so_seri_hddt"] = datarow["so_seri_hddt"];
                rowDetail["so_ct_hddt"] = datarow["so_ct_hddt"];
                rowDetail["stt_rec"] = datarow["stt_rec"];
                rowDetail["ma_hddt"] = datarow["ma_hddt"];
                dtDetail.Rows.Add(rowDetail);
                dtDetail.AcceptChanges();
                dttbl.Tables.Add(dtDetail);
                dttbl.AcceptChanges();
                resultmsg = EInvoice.EIDownloadInv2
                    (EInfo.Partner, EInfo.proxyServer,
                    EInfo.urlService, string.Empty, EInfo.urlPortalService, ivoice.stt_rec,
                    EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password,
                    fileName, ivoice.ma_hddt, "", Type_HD, dttbl, soct, strdate, seri);
            }
            else
            {
                // Reached by partner 6 and any other partner value not handled above; it passes
                // only the detail table.
                LoadEinvInfo();
                string resultmsg = string.Empty;
                var datarow = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
                string fileName = string.Format("{0}{1}", ivoice.ten_cty, datarow["so_ct_hddt"].ToString().Trim());
                DataSet dttbl = new DataSet();
                DataTable dtDetail = new DataTable();
                dtDetail.Columns.Add("mau_hddt", typeof(string));
                dtDetail.Columns.Add("so_seri_hddt", typeof(string));
                dtDetail.Columns.Add("so_ct_hddt", typeof(string));
                dtDetail.Columns.Add("stt_rec", typeof(string));
                dtDetail.Columns.Add("ma_hddt", typeof(string));
                DataRow rowDetail = dtDetail.NewRow();
                rowDetail["mau_hddt"] = datarow["mau_hddt"];
                rowDetail["so_seri_hddt"] = datarow["so_seri_hddt"];
                rowDetail["so_ct_hddt"] = datarow["so_ct_hddt"];
                rowDetail["stt_rec"] = datarow["stt_rec"];
                rowDetail["ma_hddt"] = datarow["ma_hddt"];
                dtDetail.Rows.Add(rowDetail);
                dtDetail.AcceptChanges();
                dttbl.Tables.Add(dtDetail);
                dttbl.AcceptChanges();
                resultmsg = EInvoice.EIDownloadInv2
                    (EInfo.Partner, EInfo.proxyServer,
                    EInfo.urlService, string.Empty, EInfo.urlPortalService, ivoice.stt_rec,
                    EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password,
                    fileName, ivoice.ma_hddt, "", Type_HD, dttbl);
            }

        }

        /// <summary>
        /// Converts the activated invoice to a paper copy. If convert_hddt is already "1", the user
        /// may print again with output path "-"; otherwise FrmConv supplies the output path, and a
        /// successful conversion marks the row. Partner 5 shows message 44412 on both paths.
        /// </summary>
        static void btnDownloadConv_click(object sender, EventArgs e)
        {
            if (ivoice == null) return;
            if (string.IsNullOrEmpty(ivoice.stt_rec) || string.IsNullOrEmpty(ivoice.ten_cty)) return;
            LoadEinvInfo();
            string resultmsg = string.Empty;
            // This local shadows the static M_SD_TOKEN with a fresh read of the same option.
            string M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");

            var datarow = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
            string fileName = string.Format("{0}{1}", ivoice.ten_cty, datarow["so_ct_hddt"].ToString().Trim());

            string soct = datarow["so_ct_hddt"].ToString().Trim();
            string mau = datarow["mau_hddt"].ToString().Trim();
            string seri = datarow["so_seri_hddt"].ToString().Trim();

            string strdate = DateTime.Parse(datarow["ngay_ct"].ToString().Trim()).ToString("yyyyMMddHHmmss");

            // convert_hddt comes from the last activated row or from DanhDauHDSyvarioDoi.
            if (convert_hddt.Equals("1"))
            {
                // Yes is the default answer; choosing No leaves without calling any service.
                if (ExMessageBox.Show(693, "Hóa đơn đã được chuyển đổi, cần in lại?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    if (EInfo.Partner == 5)
                    {
                        ExMessageBox.Show(44412, "M-invoice phiên bản mới chưa hỗ trợ chuyển đổi hóa đơn giấy!", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // Partner 1 may swap stt_rec for the search key, partner 7 also sends
                        // number, pattern, serial and date, and all others use stt_rec directly.
                        if (EInfo.Partner == 1)
                        {
                            string strkey = ivoice.stt_rec;

                            if (SysObj.GetSysVar("M_MA_HOA_VPNT").ToString().Trim().Equals("1"))
                            {
                                SqlCommand sql = new SqlCommand("EXEC SearchKeyVNPT @stt_rec");
                                sql.Parameters.Add("@stt_rec", SqlDbType.Char).Value = strkey;
                                DataSet oKeyInfo = Sql.ExcuteReader(sql);
                                strkey = oKeyInfo.Tables[0].Rows[0]["keysearch"].ToString().Trim();
                            }

                            resultmsg = EInvoice.EIDownloadInv
                                (EInfo.Partner, EInfo.proxyServer,
                                EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, strkey,
                                EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password, fileName, ivoice.ma_hddt, "-", Type_HD);
                        }
                        else if (EInfo.Partner == 7)
                            resultmsg = EInvoice.EIDownloadInv3
                            (EInfo.Partner, EInfo.proxyServer,
                                EInfo.urlService, string.Empty, EInfo.urlPortalService, ivoice.stt_rec,
                                EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password, fileName, ivoice.ma_hddt, "-", Type_HD,
                                soct, mau, seri, strdate);
                        else
                            resultmsg = EInvoice.EIDownloadInv
                        (EInfo.Partner, EInfo.proxyServer,
                            EInfo.urlService, string.Empty, EInfo.urlPortalService, ivoice.stt_rec,
                            EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password, fileName, ivoice.ma_hddt, "-", Type_HD);

                        // The print-again path never calls DanhDauHDSyvarioDoi, since the row is
                        // already flagged.
                        if (resultmsg != string.Empty && resultmsg != "OK")
                        {
                            ExMessageBox.Show(50, "[" + resultmsg + "]", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
            }
            else
            {
                // A false or null dialog result aborts before any service call.
                FrmConv f = new FrmConv();
                if (!f.ShowDialog().GetValueOrDefault())
                    return;

                // Partner 5 is stopped here only after the user has confirmed the path dialog.
                if (EInfo.Partner == 5)
                {
                    ExMessageBox.Show(44412, "M-invoice phiên bản mới chưa hỗ trợ chuyển đổi hóa đơn giấy!", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    if (EInfo.Partner == 1)
                    {
                        string strkey = ivoice.stt_rec;

                        if (SysObj.GetSysVar("M_MA_HOA_VPNT").ToString().Trim().Equals("1"))
                        {
                            SqlCommand sql = new SqlCommand("EXEC SearchKeyVNPT @stt_rec");
                            sql.Parameters.Add("@stt_rec", SqlDbType.Char).Value = strkey;
                            DataSet oKeyInfo = Sql.ExcuteReader(sql);
                            strkey = oKeyInfo.Tables[0].Rows[0]["keysearch"].ToString().Trim();
                        }

                        resultmsg = EInvoice.EIDownloadInv
                            (EInfo.Partner, EInfo.proxyServer,
                            EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, strkey,
                            EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password,
                            fileName, ivoice.ma_hddt, f.txtPath.Text.Trim(), Type_HD);
                    }
                    else if (EInfo.Partner == 7)
                        resultmsg = EInvoice.EIDownloadInv3
                        (EInfo.Partner, EInfo.proxyServer,
                            EInfo.urlService, string.Empty, EInfo.urlPortalService, ivoice.stt_rec,
                            EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password,
                            fileName, ivoice.ma_hddt, f.txtPath.Text.Trim(), Type_HD,
                            soct, mau, seri, strdate);
                    else
                        resultmsg = EInvoice.EIDownloadInv
                    (EInfo.Partner, EInfo.proxyServer,
                        EInfo.urlService, string.Empty, EInfo.urlPortalService, ivoice.stt_rec,
                        EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password,
                        fileName, ivoice.ma_hddt, f.txtPath.Text.Trim(), Type_HD);

                    // Only an empty or "OK" result marks the invoice. A failed conversion leaves
                    // convert_hddt unchanged, so the next click opens FrmConv again.
                    if (resultmsg != string.Empty && resultmsg != "OK")
                    {
                        ExMessageBox.Show(50, "[" + resultmsg + "]", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        // Uses the M_MA_CT and stt_rec captured at activation to persist the
                        // converted flag.
                        DanhDauHDSyvarioDoi(M_MA_CT, ivoice.stt_rec);
                    }
                }


            }
        }

        /// <summary>
        /// Sets the static flag to "1" first, so later clicks see the converted state. It then
        /// stores the flag through UpdateConvertHDDT and writes it into the active row so the grid
        /// matches without a reload.
        /// </summary>
        public static void DanhDauHDSyvarioDoi(string ma_ct, string stt_rec)
        {
            convert_hddt = "1";
            SqlCommand sql = new SqlCommand("UpdateConvertHDDT");
            sql.CommandType = CommandType.StoredProcedure;
            sql.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct;
            sql.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            sql.Parameters.Add("@convert_hddt", SqlDbType.Char).Value = convert_hddt;
            Sql.ExcuteNonQuery(sql);

            // Only a data record's bound row is updated; group or summary records are skipped.
            if (oBrowse.ActiveRecord != null && oBrowse.frmBrw.oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                int index = 0;
                // The record's own bound row is updated, so grid sorting or filtering does not
                // change which row is marked.
                index = (oBrowse.ActiveRecord as DataRecord).Index;
                DataRowView rowView = (oBrowse.ActiveRecord as DataRecord).DataItem as DataRowView;
                if (rowView != null)
                    rowView["convert_hddt"] = convert_hddt;
            }
        }

        /// <summary>
        /// Re-sends the issue e-mail. FrmReMail must return true. A non-empty address list goes
        /// through EIRemailNew as a one-row key and email table; an empty list uses the
        /// partner-specific calls for partners 4 and 7.
        /// </summary>
        static void btnRemail_click(object sender, EventArgs e)
        {
            if (ivoice == null) return;
            if (string.IsNullOrEmpty(ivoice.stt_rec) || string.IsNullOrEmpty(ivoice.ten_cty)) return;
            LoadEinvInfo();
            string result = string.Empty;
            FrmReMail f = new FrmReMail(EInfo.Partner);
            if (!f.ShowDialog().GetValueOrDefault())
                return;
            // The key column carries stt_rec, and email carries the address list exactly as the
            // dialog returned it.
            if (!string.IsNullOrEmpty(f.email_list))
            {
                DataSet dstbl = new DataSet();
                DataTable dtDetail = new DataTable();
                dtDetail.Columns.Add("key");
                dtDetail.Columns.Add("email");
                DataRow rowDetail = dtDetail.NewRow();
                rowDetail["key"] = ivoice.stt_rec;
                rowDetail["email"] = f.email_list;
                dtDetail.Rows.Add(rowDetail);
                dstbl.Tables.Add(dtDetail);
                result = FInvoice.EIRemailNew(dstbl, Type_HD);
            }
            else
            {
                if (EInfo.Partner == 4)
                    result = FInvoice.EIRemail(ivoice.stt_rec, Type_HD);
                if (EInfo.Partner == 7)
                    result = SInvoice.ReEmail(EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass, ivoice.stt_rec.ToString());
            }
            if (result != string.Empty && result != "OK")
                ExMessageBox.Show(50, "[" + result + "]", MessageBoxButton.OK, MessageBoxImage.Information);
            else
            {
                ExMessageBox.Show(5120, "Đã gửi lại e-mail thông báo phát hành hóa đơn cho người mua!", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Runs on every activation of a top-level data row. It copies the row's keys into the
        /// statics, reloads the account for the row's unit, and enables toolbar items by position
        /// from the row status and partner.
        /// </summary>
        static void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            if (record == null) return;
            // Records from any other data presenter, such as a nested grid, are ignored so they
            // cannot overwrite the current row state.
            if (record.DataPresenter != oBrowse.frmBrw.oBrowse) return;
            if (record.DataItem == null) return;
            // The unit must be set before LoadEinvInfo, which uses it as the procedure argument;
            // each activation therefore costs one database call and may show message 3011.
            M_DVCS = record.Cells["ma_dvcs"].Value.ToString().Trim();
            LoadEinvInfo();
            // The status is kept as an untrimmed string for the button rules below, while
            // _info_kylai stores it trimmed and parsed as an integer.
            string type = record.Cells["tinh_trang_hddt"].Value.ToString();
            ivoice.stt_rec = record.Cells["stt_rec"].Value.ToString().Trim();
            ivoice.ma_hddt = record.Cells["ma_hddt"].Value.ToString().Trim();
            ivoice.ten_cty = SysFunc.Cat_Dau(record.Cells["ma_kh"].Value.ToString()).Trim();

            // A new object replaces the previous one, so no value from an earlier row survives
            // into ky_lai.
            _info_kylai = new info_kylai();
            _info_kylai.stt_rec = record.Cells["stt_rec"].Value.ToString().Trim();
            _info_kylai.ma_ct = record.Cells["ma_ct"].Value.ToString().Trim();
            M_MA_CT = record.Cells["ma_ct"].Value.ToString().Trim();
            convert_hddt = record.Cells["convert_hddt"].Value.ToString().Trim();
            _info_kylai.ma_qs = record.Cells["ma_qs"].Value.ToString().Trim();
            _info_kylai.ma_dvcs = record.Cells["ma_dvcs"].Value.ToString().Trim();
            _info_kylai.pattern = record.Cells["mau_hddt"].Value.ToString().Trim();
            _info_kylai.so_seri = record.Cells["so_seri"].Value.ToString().Trim();
            _info_kylai.so_ct = record.Cells["so_ct"].Value.ToString().Trim();
            // int.Parse requires a numeric status in every activated row.
            _info_kylai.tinh_trang_hddt = int.Parse(record.Cells["tinh_trang_hddt"].Value.ToString().Trim());

            if (tb != null)
            {
                // The item at indexDown - 1 is enabled for any status other than "0", except under
                // partner 6, where it is always disabled.
                Button btnRemail = tb.Items[indexDown - 1] as Button;
                if (btnRemail != null)
                {
                    if (EInfo.Partner != 6)
                    {
                        if (type != "0")
                            btnRemail.IsEnabled = true;
                        else
                            btnRemail.IsEnabled = false;
                    }
                    else
                        btnRemail.IsEnabled = false;
                }

                // For status 2, 3, 4 or 9 and partner 0, 4, 5, 6 or 7, the item is enabled and
                // isPDF becomes true; every other case clears both. For example, status "2" under
                // partner 1 disables it.
                Button btnPDF = tb.Items[indexDown] as Button;
                if (btnPDF != null)
                {
                    if (type.Equals("2") || type.Equals("3") || type.Equals("4") || type.Equals("9"))
                    {
                        isPDF = true;
                        if ((EInfo.Partner == 0 || EInfo.Partner == 4 || EInfo.Partner == 6 || EInfo.Partner == 7) || EInfo.Partner == 5)
                            btnPDF.IsEnabled = true;
                        else
                        {
                            btnPDF.IsEnabled = isPDF = false;
                        }                            
                    }
                    else
                        btnPDF.IsEnabled = isPDF = false;
                }

                // Partner 6 disables the item at indexDown + 1 regardless of status.
                if (EInfo.Partner == 6)
                {
                    Button btnSearch = tb.Items[indexDown + 1] as Button;
                    if (btnSearch != null)
                        btnSearch.IsEnabled = false;
                }

                // For partner 4, the item at indexDown + 1 follows statuses 2, 3, 4 and 9, and the
                // item at indexDown + 2 follows 2, 3 and 4 only, so status 9 leaves it off.
                if (EInfo.Partner == 4)
                {
                    Button btnDownloadConv = tb.Items[indexDown + 1] as Button;
                    if (btnDownloadConv != null)
                    {
                        if (type.Equals("2") || type.Equals("3") || type.Equals("4") || type.Equals("9"))
                        {
                            btnDownloadConv.IsEnabled = true;
                        }
                        else
                        {
                            btnDownloadConv.IsEnabled = false;
                        }
                    }

                    Button btnUpdateTA = tb.Items[indexDown + 2] as Button;
                    if (btnDownloadConv != null)
                    {
                        if (type.Equals("2") || type.Equals("3") || type.Equals("4"))
                        {
                            btnUpdateTA.IsEnabled = true;
                        }
                        else
                        {
                            btnUpdateTA.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    // Every partner other than 4 first disables the item at indexDown + 2; the
                    // partner 7 block below then re-enables it under the partner-4 rules.
                    Button btnUpdateTA = tb.Items[indexDown + 2] as Button;
                    btnUpdateTA.IsEnabled = false;
                }
                if (EInfo.Partner == 7)
                {
                    Button btnDownloadConv = tb.Items[indexDown + 1] as Button;
                    if (btnDownloadConv != null)
                        if (type.Equals("2") || type.Equals("3") || type.Equals("4") || type.Equals("9"))
                        {
                            btnDownloadConv.IsEnabled = true;
                        }
                        else
                        {
                            btnDownloadConv.IsEnabled = false;
                        }

                    Button btnUpdateTA = tb.Items[indexDown + 2] as Button;
                    if (btnUpdateTA != null)
                    {
                        if (type.Equals("2") || type.Equals("3") || type.Equals("4"))
                        {
                            btnUpdateTA.IsEnabled = true;
                        }
                        else
                        {
                            btnUpdateTA.IsEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Selects the browse layout string. "V" uses the V columns and any other language the E
        /// columns; kind 0 applies EditMaNTFields to browse1, kind 1 returns browse2 unchanged, and
        /// any other kind returns an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string showTable = string.Empty;
            switch (strLan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            showTable = EditMaNTFields(CommandInfo["Vbrowse1"].ToString());
                            break;
                        case 1:
                            showTable = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            showTable = EditMaNTFields(CommandInfo["Ebrowse1"].ToString());
                            break;
                        case 1:
                            showTable = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return showTable;
        }

        /// <summary>
        /// Splits the layout on ';' and appends ":IV" to each entry whose name before the first ':'
        /// is listed in hiddenMaNTFields. For example, "ma_nt:80;t_tien:100;" becomes
        /// "ma_nt:80:IV;t_tien:100;".
        /// </summary>
        public static string EditMaNTFields(string values)
        {
            var fields = values.Split(';').ToArray();
		    // Empty entries, such as the one after a trailing ';', pass through unchanged, so
		    // rejoining keeps the original separators.
		    fields = fields.Select(x =>
		    {
			    if (x == "") return x;
			    var properties = x.Split(':');
			    return (hiddenMaNTFields.Any(a => a == properties[0])) ? x + ":IV" : x;
		    }).ToArray();
		    return string.Join(";", fields);
        }

        /// <summary>
        /// Initialised with the other static fields when the class is first used, so declaring it
        /// after EditMaNTFields makes no difference.
        /// </summary>
        static readonly string[] hiddenMaNTFields = new string[] { "ma_nt", "t_tt_nt" };

        /// <summary>
        /// Reloads the grid from the filter dialog's current values, then activates the first
        /// record and focuses the grid so the row-dependent state has a current row.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var filter = _frmLoc.GetFilter();
            // cbMauBaoCao2 must hold an integer report kind; it picks the layout through
            // GetTableShow.
            LoadData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, _frmLoc.ma_ct_filter, Int32.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
            if (oBrowse.DataGrid.Records.Count > 0)
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                oBrowse.DataGrid.Focus();
            }
        }

        /// <summary>
        /// Shows the existing filter dialog without opening a new one, and marks it as not a first
        /// load. A Closing handler cancels the close and only hides the window, so _frmLoc stays
        /// usable for later reloads.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Collapsed;
            };
        }

        /// <summary>
        /// Returns every dmnt row with two constant columns: ma_nt0, holding the base currency, and
        /// read_num_type, holding the M_READ_NUM option. Copy detaches the table from the reader's
        /// DataSet so callers can add it elsewhere.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand cmdSql = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmdSql.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            cmdSql.Parameters.Add("@Type", SqlDbType.Char, 1).Value = SysObj.GetOption("M_READ_NUM");
            DataTable dmnt = Sql.ExcuteReader(cmdSql).Tables[0].Copy();
            dmnt.TableName = "TableNTInfo";
            return dmnt;
        }

        /// <summary>
        /// Runs CheckEditVoucher for codes in the first list. If that returns 0 and the code is in
        /// the second list, it runs CheckEditVouchertt. Codes in neither list return 0, and both
        /// scalars must come back as int.
        /// </summary>
        public static int CheckPhanBo(string stt_rec, string mct)
        {
            int check = 0;
            string forcedeit_ma_ct = mct;

            string output_check1 = "PN1;PN9;HD9;PN2;PN6;HD1;HD2;HD6;PC1;BN1;PT1;BC1;PNG;PNA;PNB;PNC;HDM;HDA;HDB;HDX;PXF;PNF;HD5";
            string output_check2 = "HD3;HD4;PN9;HD9;PC1;BN1;PT1;BC1;PXF";

            // Contains is a substring test on the ';'-joined text; for example, "HD1" matches the
            // first list.
            if (output_check1.Contains(forcedeit_ma_ct))
            {
                SqlCommand scmd = new SqlCommand("exec [dbo].[CheckEditVoucher] @stt_rec");
                scmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                check = (int)Sql.ExcuteScalar(scmd);
            }

            // Codes in both lists, such as PN9 or PC1, reach the second procedure only when the
            // first one returned 0.
            if (output_check2.Contains(forcedeit_ma_ct) && check == 0)
            {
                SqlCommand scmd = new SqlCommand("exec [dbo].[CheckEditVouchertt] @stt_rec");
                scmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                check = (int)Sql.ExcuteScalar(scmd);
            }
            return check;
        }

        /// <summary>
        /// Requests tax-authority responses for a date and number range chosen in FrmUpdateTA. It
        /// sends them as a one-row table, and on success reloads the grid with the dialog's current
        /// filter.
        /// </summary>
        static void btnUpdateTA_click(object sender, EventArgs e)
        {
            LoadEinvInfo();
            string result = string.Empty;

            FrmUpdateTA f = new FrmUpdateTA();
            if (!f.ShowDialog().GetValueOrDefault())
                return;

            DataTable dtb = new DataTable();
            dtb.Columns.Add("invoiceDateFrom");
            dtb.Columns.Add("invoiceDateTo");
            dtb.Columns.Add("invoiceNumberFrom");
            dtb.Columns.Add("invoiceNumberTo");
            dtb.Columns.Add("voucherBook");
            dtb.Columns.Add("invoiceType");
            DataRow rowDetail = dtb.NewRow();
            // Both dates are sent as eight-digit yyyyMMdd text.
            rowDetail["invoiceDateFrom"] = f.txtNgay_ct1.dValue.ToString("yyyyMMdd");
            rowDetail["invoiceDateTo"] = f.txtNgay_ct2.dValue.ToString("yyyyMMdd");
            rowDetail["invoiceNumberFrom"] = f.txtSo_ct1.Text.Trim();
            rowDetail["invoiceNumberTo"] = f.txtSo_ct2.Text.Trim();
            // The voucher book is mau_hd followed by so_seri of the selected row; for example, 1
            // and C give 1C. It is empty when nothing is selected.
            rowDetail["voucherBook"] = f.txtma_qs.RowResult != null ? string.Format("{0}{1}", f.txtma_qs.RowResult["mau_hd"].ToString().Trim(), f.txtma_qs.RowResult["so_seri"].ToString().Trim()) : "";
            rowDetail["invoiceType"] = Type_HD == "INVOICES" ? "1" : "2";
            dtb.Rows.Add(rowDetail);

            result = FInvoice.EIUpdateTAResponse(dtb, Type_HD);

            if (result != string.Empty && result != "OK")
                ExMessageBox.Show(50, "[" + result + "]", MessageBoxButton.OK, MessageBoxImage.Information);
            else
            {
                ExMessageBox.Show(5520, "Đã thực hiện xong!", MessageBoxButton.OK, MessageBoxImage.Information);
                // The reload uses the same arguments as Ctrl+R, so the grid shows the updated rows
                // under the current filter.
                LoadData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _frmLoc.GetFilter(), _frmLoc.ma_ct_filter, Int32.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
            }
        }
    }
}

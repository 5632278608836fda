/*
 * Runs a tax listing screen. Run builds a one-row parameter table and loads the menu's command
 * settings, then shows the filter form modally and exits the process when that dialog returns.
 * CallGridGLTHUEBK2A runs the configured stored procedure and keeps its first result table in the
 * shared dsReport as tbDetail, after tbInfo. It shows that table in a browse grid filtered to rows
 * whose thong_tu contains 119. Grid keys and toolbar buttons re-query, re-sort and renumber,
 * preview a report with computed totals, export to an Excel template or XML, look up invoices and
 * check taxpayer status. All of this works through static fields, so the first call with
 * isFirstLoad true must come before any re-query or handler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Infragistics.Documents.Excel;
using Infragistics.Windows.Editors;
using Microsoft.Win32;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport4;
using SysLib.SysUtil;
using Ex = LorlaNor.SysFunc;
using Sys = DalnoLio.Sys;
using ToolBarButton = JalroTra.ToolBarButton;

namespace glthuebk2TT119
{
    /// <summary>
    /// Holds every piece of screen state in static fields shared by the grid handlers, so only one
    /// browse session is expected per process.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Single-row tbInfo table with the period and tax-code columns; it is always the first
        /// table of dsReport, and F7 reads M_MA_THUE from its row 0.
        /// </summary>
        public static DataTable dtInfo;
        public static FormBrowse oBrowse;
        public static FrmGLTHUEBK2A _frmGLTHUEBK2A;
        public static DataRow commandInfo;
        /// <summary>
        /// Shared report data: tbInfo at index 0 and tbDetail at index 1, rebuilt by
        /// CallGridGLTHUEBK2A and copied by F7 before printing.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Invoice keys of the active grid row, refreshed on each record activation and read by the
        /// invoice search button.
        /// </summary>
        private static inforInvoice ivoice = new inforInvoice();
        /// <summary>
        /// Stays -1 until the first grid load; 0 or 1 selects the browse column set in fieldShow
        /// and is passed to ReportManager.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string tableList = "V_GLTHUEBK2TT28";
        public static DateTime ngay_ct1, ngay_ct2;
        /// <summary>
        /// One command reused for every load: the first load creates its parameters and later loads
        /// only change their values.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Default tax-rate list, replaced in Run by the command's parameter text when that text is
        /// not blank.
        /// </summary>
        public static string K_XML = "", ds_ma_thue = "00, 05, 08, 10, KT";
        /// <summary>
        /// The report toolbar, set only when the browse form has a tbReport item;
        /// DataGrid_RecordActivated reads its item at index 5.
        /// </summary>
        private static System.Windows.Controls.ToolBar tb;

        #region StartUp
        /// <summary>
        /// Entry point. Loads settings, shows the filter form modally and ends the process when
        /// that form closes or an exception is logged.
        /// </summary>
        public override void Run()
        {
            Namespace = "glthuebk2TT119";
            try
            {
                // tbInfo is created with one row of default dates and empty codes so later code
                // can always read Rows[0].
                dtInfo = new DataTable();
                dtInfo.TableName = "tbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Columns.Add("M_MA_THUE", typeof(string));
                dtInfo.Columns.Add("M_MA_NT0", typeof(string));
                dtInfo.Rows.Add(new object[] { default(DateTime), default(DateTime), "", "" });

                K_XML = SysObj.GetOption("K_XML").ToString();

                // When menu_copy names another menu, the four browse layouts come from that menu's
                // settings, and the rest stays this menu's own.
                commandInfo = SysFunc.GetCommandInfo(Menu_Id);
                var menu_copy = commandInfo["menu_copy"].ToString().Trim();

                if (!string.IsNullOrEmpty(menu_copy))
                {
                    var r = SysFunc.GetCommandInfo(menu_copy);
                    commandInfo["vbrowse1"] = r["vbrowse1"];
                    commandInfo["vbrowse2"] = r["vbrowse2"];
                    commandInfo["ebrowse1"] = r["ebrowse1"];
                    commandInfo["ebrowse2"] = r["ebrowse2"];
                }

                if (commandInfo != null)
                {
                    // The Vietnamese title comes from bar and any other language uses bar2, both
                    // passed through Cat_Dau.
                    if (M_LAN == "V")
                        title = SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    else
                        title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString());

                    // A non-blank parameter value replaces the default tax-rate list; a blank one
                    // keeps it.
                    var ds_thue = commandInfo["parameter"].ToString().Trim();
                    if (ds_thue != "") ds_ma_thue = ds_thue;

                    _frmGLTHUEBK2A = new FrmGLTHUEBK2A();
                    _frmGLTHUEBK2A.Title = title;
                    // ShowDialog blocks here, so Environment.Exit below runs only after the filter
                    // form is closed.
                    _frmGLTHUEBK2A.ShowDialog();
                }
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }

            // Exits unconditionally, even after a caught exception, so no code after Run continues
            // in this process.
            Environment.Exit(0);
        }
        #endregion

        #region browse / commandInfo / nhomCt

        /// <summary>
        /// Value of the grouping choice that means "no grouping"; it adds the _KHONGNHOM report
        /// suffix and clears group codes in the Excel export.
        /// </summary>
        public const int KHONG_NHOM = 2;
        /// <summary>
        /// Last grouping mode passed to CallGridGLTHUEBK2A; -1 until the first load.
        /// </summary>
        private static int nhomCt = -1;
        static string title = "";
        /// <summary>
        /// Unit code of the active grid row, used by LoadEinvInfo for the e-invoice account lookup.
        /// </summary>
        static string cur_MA_DVCS = "";
        /// <summary>
        /// Partner is the dich_vu_hddt value loaded for PartnerUnit; the pair shows which unit's
        /// Partner is cached.
        /// </summary>
        static int Partner = 0;
        static string PartnerUnit = null;
        /// <summary>
        /// Loads or reloads the grid. The first load builds the command, grid, handlers and toolbar
        /// and then blocks in the browse dialog. A later load reuses them, replaces tbDetail and
        /// rebinds the grid layout.
        /// </summary>
        public static void CallGridGLTHUEBK2A(bool isFirstLoad, object StartDate, object EndDate, int Nhom_ct, string strCondition, int kindReport, string loai_kk)
        {
            kindStyleReport = kindReport;
            nhomCt = Nhom_ct;
            // Column spec for the chosen layout, already marked for hidden fields by
            // SetInvisbleFields.
            var fieldbrowse = fieldShow(kindStyleReport);

            if (isFirstLoad)
            {
                // The period is kept only on first load; later reloads pass dates to the procedure
                // but leave ngay_ct1 and ngay_ct2 unchanged.
                ngay_ct1 = Convert.ToDateTime(StartDate);
                ngay_ct2 = Convert.ToDateTime(EndDate);
                // The parameters are added to the shared static command only on first load, after
                // clearing those of an earlier first load. Later loads only reset their values.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @Nhom_ct, @Condition, @Loai_kk";
                cmd.Parameters.Clear();
                // Dates go to the procedure as eight-digit yyyyMMdd text, or empty text when the
                // value prints as empty.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Nhom_ct", SqlDbType.Int).Value = Nhom_ct;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                cmd.Parameters.Add("@Loai_kk", SqlDbType.VarChar).Value = loai_kk;

                // The table is taken out of the returned DataSet first, because a DataTable can
                // belong to only one DataSet at a time.
                var ds = Sql.ExcuteReader(cmd);
                var data = ds.Tables[0];
                ds.Tables.Remove(data);
                data.TableName = "tbDetail";
                // Order matters: tbInfo must be added before tbDetail, because F7 reads the detail
                // table as Tables[1].
                dsReport.Tables.Clear();
                dsReport.Tables.Add(dtInfo);
                dsReport.Tables.Add(data);
                // The grid shows only rows whose thong_tu contains 119; tbDetail still holds every
                // row the procedure returned.
                data.DefaultView.RowFilter = "thong_tu LIKE '%119%'";
                oBrowse = new FormBrowse(data.DefaultView, fieldbrowse);

                #region event đóng mở form

                // Keys wired to the handlers: F7 print preview, Ctrl+R re-query, Ctrl+L reopen the
                // filter form, F4 XML, F5 Excel, F11 sort.
                oBrowse.F7 += oBrowse_F7;
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;
                oBrowse.F4 += oBrowse_F4;
                oBrowse.F5 += oBrowse_F5;
                oBrowse.F11 += oBrowse_F11;

                oBrowse.frmBrw.Title = title;
                // The built-in detail and option buttons are collapsed on the main toolbar.
                var tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = System.Windows.Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as System.Windows.Controls.Button).Visibility = System.Windows.Visibility.Collapsed;
                // The export, search and status buttons are added only when the report toolbar
                // exists; without it, tb stays null and the search-button update is skipped.
                if (tbReport != null)
                {

                    tb = tbReport as System.Windows.Controls.ToolBar;
                    ToolBarButton btnF4 = new ToolBarButton
                    {
                        Name = "btnF4",
                        Text = "Xuất XML",
                        ToolTip = "F4",
                        ImagePath = "Images\\Export.png",
                        BorderBrush = System.Windows.Media.Brushes.Transparent

                    };
                    btnF4.Click += btnXuatXML_Click;
                    // Insert positions count the toolbar's existing items, so a change to the
                    // template's items changes where these buttons land.
                    tb.Items.Insert(2, btnF4);

                    ToolBarButton btnF5 = new ToolBarButton
                    {
                        Name = "btnF5",
                        Text = "Excel HTKK",
                        ToolTip = "F5",
                        ImagePath = "Images\\Export.png",
                        BorderBrush = System.Windows.Media.Brushes.Transparent
                    };
                    btnF5.Click += btHTKK_Click;
                    tb.Items.Insert(3, btnF5);

                    // Renames the btnOption found in the report toolbar, which F11 sorting uses.
                    ToolBarButton btnOption = (tb.FindName("btnOption") as ToolBarButton);
                    btnOption.Text = "Sắp xếp";

                    ToolBarButton btnIG = new ToolBarButton
                    {
                        Name = "btnSearch",
                        ImagePath = "Images\\Template.png",
                        Text = M_LAN.Equals("V") ? "Tra cứu hđ" : "Search invoice",
                        BorderBrush = null
                    };
                    btnIG.Click += btnSearch_click;
                    // Inserted at index 5; DataGrid_RecordActivated finds the search button by
                    // this same index.
                    tb.Items.Insert(5, btnIG);

                    //Thêm nút kiểm tra tình trạng hoạt động công ty
                    var statusBtn = new ToolBarButton
                    {
                        Name = "btnMstInfo",
                        Text = "Kiểm tra tình trạng DN",
                        ImagePath = AppDomain.CurrentDomain.BaseDirectory + "\\" + "Images\\MstInfo.png",
                        BorderBrush = System.Windows.Media.Brushes.Transparent
                    };
                    statusBtn.Click += btnMstInfo_Click;
                    tb.Items.Insert(9, statusBtn);
                }
                #endregion

                // Each row activation refreshes the invoice keys and the search button's enabled
                // state.
                oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
            }
            else
            {
                // Reload path: relies on the parameters created by the first load, and looking
                // them up by name fails if that load never ran.
                cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@Nhom_ct"].Value = Nhom_ct;
                cmd.Parameters["@Condition"].Value = strCondition;
                cmd.Parameters["@Loai_kk"].Value = loai_kk;

                // Drops tbTong and masothue when dsReport holds more than its two base tables,
                // before the new detail table is added.
                if (dsReport.Tables.Count > 2)
                {
                    dsReport.Tables.Remove("tbTong");
                    dsReport.Tables.Remove("masothue");
                }
                // The old tbDetail is removed so the fresh result can take the same name.
                if (dsReport.Tables.Contains("tbDetail"))
                    dsReport.Tables.Remove("tbDetail");

                var ds = Sql.ExcuteReader(cmd);
                var data = ds.Tables[0];
                ds.Tables.Remove(data);
                data.TableName = "tbDetail";
                dsReport.Tables.Add(data);

                // Summaries and field layouts are cleared and rebuilt from the new table, so
                // columns and totals follow the new result.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.DataGrid.FieldLayouts.Clear();
                var fl = Ex.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, fieldbrowse, data);
                oBrowse.DataGrid.FieldLayouts.Add(fl);
                Ex.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, fieldbrowse);
                data.DefaultView.RowFilter = "thong_tu LIKE '%119%'";
                // The filtered view of the new table is bound, and SetActiveRecord then fires a
                // row activation on it.
                oBrowse.frmBrw.oBrowse.DataSource = data.DefaultView;
                oBrowse.SetActiveRecord();
            }

            // The taxpayer status refresh is queued at background priority so it runs after the
            // grid has been shown and bound.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                var xml = GetMst4Check();
                Mst.UpdateStatus(xml);
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Rows whose bold column equals 1 are styled through the tag helper.
            oBrowse.SetRowColorByTag2("bold", "1");

            // Only the first call blocks in the browse dialog; once it closes, the filter form is
            // closed too, which lets Run finish.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "glthuebk2TT28Browse";
                oBrowse.ShowDialog();
                _frmGLTHUEBK2A.Close();
            }
        }

        /// <summary>
        /// Ignores activations of non-data records such as group or summary rows, so only real
        /// detail rows set the invoice keys.
        /// </summary>
        private static void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                return;
            }
            #region Update trạng thái hóa đơn
            var dataRow = (oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).DataItem as DataRowView;
            cur_MA_DVCS = dataRow["ma_dvcs"].ToString();
            var tinh_trang_hddt = dataRow["tinh_trang_hddt"].ToString();

            // Keys copied into the shared ivoice object for btnSearch_click; ten_cty holds ma_kh
            // passed through Cat_Dau.
            ivoice.stt_rec = dataRow["stt_rec"].ToString().Trim();
            ivoice.ma_hddt = dataRow["ma_hddt"].ToString().Trim();
            ivoice.ten_cty = SysFunc.Cat_Dau(dataRow["ma_kh"].ToString()).Trim();

            if (tb != null)
            {
                // Index 5 is where CallGridGLTHUEBK2A inserted the search button; another control
                // there fails the cast and gives null, and the block is skipped.
                var btnSearch = tb.Items[5] as System.Windows.Controls.Button;
                if (btnSearch != null)
                {
                    // The lookup is enabled only for rows whose tinh_trang_hddt is not "0" and
                    // when the row unit's Partner is 0 or 4. Partner is loaded for each new unit.
                    if (tinh_trang_hddt != "0")
                    {
                        // The account is loaded silently only when the cached unit differs. If the
                        // unit has no account, PartnerUnit keeps the old unit, so the next line
                        // disables the button. Example: cached "A", row unit "B" with no account
                        // gives disabled.
                        if (PartnerUnit != cur_MA_DVCS) LoadEinvInfo(false);
                        btnSearch.IsEnabled = PartnerUnit == cur_MA_DVCS && (Partner == 0 || Partner == 4);
                    }
                    else
                        btnSearch.IsEnabled = false;
                }
            }
            #endregion
        }

        /// <summary>
        /// Shows the hidden filter form again for a re-query and queues focus on txtYear2 until it
        /// is visible.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmGLTHUEBK2A.isFirstLoad = false;
            _frmGLTHUEBK2A.Visibility = System.Windows.Visibility.Visible;

            _frmGLTHUEBK2A.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmGLTHUEBK2A.txtYear2.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Closing is cancelled and the form only hidden, so the same instance can be shown by
            // the next Ctrl+L.
            _frmGLTHUEBK2A.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                _frmGLTHUEBK2A.Visibility = System.Windows.Visibility.Hidden;
            });
        }

        private static void oBrowse_F11(object sender, EventArgs e)
        {
            SapXep();
        }

        /// <summary>
        /// Asks for a sort order, applies it to the grid view and tbDetail's view, then renumbers
        /// stt in two passes.
        /// </summary>
        private static void SapXep()
        {
            var dv = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            var f = new FrmGLTHueBK2AOrder();
            f.ShowDialog();

            if (f.isOk)
            {
                // Sorting always starts by group ma_nh. Choice 1 adds so_ct0, choice 2 adds
                // ngay_ct0 then so_ct0, and any other choice sorts by group alone.
                var strSort = "ma_nh";

                switch (f.txtOrder.Text)
                {
                    case "1":
                        strSort += ",so_ct0";
                        break;

                    case "2":
                        strSort += ",ngay_ct0,so_ct0";
                        break;
                }

                dv.Sort = strSort;
                dsReport.Tables["tbDetail"].DefaultView.Sort = strSort;

                string mst_no = "";
                int dem = 1;

                //Đánh lại STT
                for (int i = 0; i < dv.Count; i++)
                {
                    if (!string.IsNullOrEmpty(dv[i]["stt"].ToString().Trim()))
                    {
                        if (!dv[i]["ma_nh"].ToString().Equals(mst_no))
                        {
                            dem = 1;
                            mst_no = dv[i]["ma_nh"].ToString();
                            dv[i]["stt"] = dem.ToString();
                            continue;
                        }
                        else
                        {
                            dem++;
                            dv[i]["stt"] = dem.ToString();
                        }
                    }
                }

                // Second pass on tbDetail's view renumbers each run of numeric stt values from 1,
                // and any non-numeric stt restarts the count. Example: "3","4","x","9" become
                // "1","2","x","1".
                dem = 0;
                int c = -1;

                for (int i = 0; i < dsReport.Tables["tbDetail"].DefaultView.Count; i++)
                {
                    if (int.TryParse(dsReport.Tables["tbDetail"].DefaultView[i]["stt"].ToString(), out c))
                    {
                        dem++;
                        dsReport.Tables["tbDetail"].DefaultView[i]["stt"] = dem.ToString();
                    }
                    else
                    {
                        dem = 0;
                    }
                }
            }
        }

        private static void btHTKK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            XuatExcelHTKK2();
        }

        /// <summary>
        /// Loads the unit's e-invoice account with a message if missing, then opens the lookup link
        /// built from sysvar M_LINK_TRACUUHD and the row's dmisk keysearch.
        /// </summary>
        private static void btnSearch_click(object sender, EventArgs e)
        {
            LoadEinvInfo();
            if (ivoice == null) return;
            if (string.IsNullOrEmpty(ivoice.stt_rec) || string.IsNullOrEmpty(ivoice.ten_cty)) return;

            string url = "";
            url = Sql.ExcuteScalar(new System.Data.SqlClient.SqlCommand("SELECT value FROM sysvar WHERE name = 'M_LINK_TRACUUHD'")).ToString();

            var sql_cmd = new System.Data.SqlClient.SqlCommand("SELECT * FROM dmisk WHERE stt_rec = @stt_rec");
            sql_cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char).Value = ivoice.stt_rec;
            var dt = Sql.ExcuteReader(sql_cmd).Tables[0];
            // The link opens only when a dmisk row exists for the invoice and its keysearch is not
            // blank; otherwise the click does nothing.
            if (dt.Rows.Count >0)
            {
                var keysearch = dt.Rows[0]["keysearch"].ToString().Trim();
                // The address is the configured link with the key as query value c, opened through
                // the shell's default handler.
                if (!string.IsNullOrEmpty(keysearch))
                    Process.Start(string.Format("{0}?c={1}", url, keysearch));
            }   
        }

        /// <summary>
        /// Runs inforConnectService for cur_MA_DVCS. When a row is found it caches dich_vu_hddt in
        /// Partner and the unit in PartnerUnit; int.Parse throws on non-numeric text.
        /// </summary>
        private static void LoadEinvInfo(bool showMessage = true)
        {
            var ds = new DataSet();
            var cmd = new System.Data.SqlClient.SqlCommand();
            cmd.CommandText = "EXEC inforConnectService @ma_dvcs";
            cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.Char).Value = cur_MA_DVCS;
            ds = Sql.ExcuteReader(cmd);
            // With no account row the cached Partner and PartnerUnit stay as they were, and the
            // message appears only when showMessage is true.
            if (ds.Tables[0].Rows.Count == 0)
            {
                if (showMessage) ExMessageBox.Show(3011, "Đơn vị [" + cur_MA_DVCS + "] chưa khai báo tài khoản hóa đơn điện tử!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                Partner = int.Parse(ds.Tables[0].Rows[0]["dich_vu_hddt"].ToString());
                PartnerUnit = cur_MA_DVCS;
            }
        }

        /// <summary>
        /// Builds the export table whose first eleven columns, stt to ghi_chu, map in order to
        /// sheet cells 1 to 11; ma_nh and ten_nh drive grouping only.
        /// </summary>
        public static DataTable FilterData()
        {
            var newData = new DataTable();
            newData.Columns.Add("stt", typeof(int));
            newData.Columns.Add("kh_mau_hd", typeof(string));
            newData.Columns.Add("so_seri", typeof(string));
            newData.Columns.Add("so_ct", typeof(string));
            newData.Columns.Add("ngay_lct", typeof(string));
            newData.Columns.Add("ten_kh", typeof(string));
            newData.Columns.Add("ma_so_thue", typeof(string));
            newData.Columns.Add("ten_vt", typeof(string));
            newData.Columns.Add("t_tien2", typeof(double));
            newData.Columns.Add("t_thue", typeof(double));
            newData.Columns.Add("ghi_chu", typeof(string));
            newData.Columns.Add("ma_nh", typeof(string));
            newData.Columns.Add("ten_nh", typeof(string));

            // ToTable on the default view keeps the grid's filter and sort order, and Select then
            // keeps only rows with ct = 2.
            var data = dsReport.Tables["tbDetail"].DefaultView.ToTable().Select("ct = 2");
            foreach (DataRow dr in data)
            {
                // A row without a document number becomes a blank placeholder line only when its
                // group has no row with a non-blank so_ct0 anywhere in tbDetail.
                if (string.IsNullOrEmpty(dr["so_ct0"].ToString().Trim()))
                {
                    // This check queries the whole tbDetail, so a group with real documents
                    // outside the grid filter still suppresses its placeholder.
                    var count = dsReport.Tables["tbDetail"].Select("ma_nh = '" + dr["ma_nh"].ToString() + "' AND ISNULL(so_ct0,'') NOT LIKE ''");
                    if (count.Length == 0)
                        newData.Rows.Add(new object[] { 1, null, null, null, "  /  /    ", null, null, null, 0, 0, null, dr["ma_nh"], dr["ten_nh"] });
                }
                else
                {
                    // Date printed as dd/MM/yyyy; the cast requires ngay_ct0 to hold a DateTime
                    // whenever so_ct0 is filled.
                    var ngay_ct0 = string.Format("{0}/{1}/{2}", ((DateTime)dr["ngay_ct0"]).ToString("dd"), ((DateTime)dr["ngay_ct0"]).ToString("MM"), ((DateTime)dr["ngay_ct0"]).ToString("yyyy"));
                    newData.Rows.Add(new object[] { dr["stt"], dr["kh_mau_hd"], dr["so_seri"], dr["so_ct0"], ngay_ct0, dr["ten_kh"], dr["ma_so_thue"], dr["ten_vt"], dr["t_tien2"], dr["t_thue"], dr["ghi_chu"], dr["ma_nh"], dr["ten_nh"] });
                }
            }
            return newData;
        }

        /// <summary>
        /// Grouped Excel export: writes rows from template row index 16 under group headings and
        /// writes a total row each time a new group of 1 to 5 starts.
        /// </summary>
        public static void XuatExcelHTKK()
        {
            var openFileDialog = new SaveFileDialog();
            openFileDialog.Filter = "Excel 2003 (.xls)|*.xls";
            if (openFileDialog.ShowDialog() == true)
            {
                var myfilepath = openFileDialog.FileName;

                var myfile = AppDomain.CurrentDomain.BaseDirectory;
                myfile += @"Excel-Mau\GLTHUEBK2TT119.xls";
                // The template is synchronised into the local Excel-Mau folder before it is loaded
                // from the application directory.
                SysObj.SynchroFile(@".\Excel-Mau", "GLTHUEBK2TT119.xls");

                var v = new Workbook();
                v = Workbook.Load(myfile, null);
                var sheet = v.Worksheets.ElementAt(0);

                // Zero-based sheet row index where the first heading or data row is written.
                int start = 16;

                // Each flag marks that a group's heading has been written: found for group 1,
                // found1 for 2, found2 for 3, found3 for 4, found4 for 5.
                var found = false;
                var found3 = found;
                var found1 = found;
                var found4 = found;
                var found2 = found;

                var data = new DataTable();
                data = FilterData();

                decimal t_tien2 = default(decimal);
                decimal t_thue = default(decimal);

                // Ẩn cột
                sheet.Columns[2].Hidden = true;
                sheet.Columns[3].Hidden = true;
                sheet.Columns[8].Hidden = true;

                foreach (DataRow dr in data.Rows)
                {
                    if (dr["ma_nh"].ToString().Trim() == "1")
                    {
                        // The group 1 heading is written once, before its first row, and moves
                        // start down one line.
                        if (found == false)
                        {
                            found = true;
                            sheet.Rows[start].Cells[1].Value = "1." + dr["ten_nh"].ToString().Trim() + ":";
                            start++;
                        }

                        for (int i = 1; i < 12; i++)
                        {
                            if (sheet.Rows[start].Cells[i] != null)
                            {
                                sheet.Rows[start].Cells[i].Value = dr[i - 1];
                            }
                        }
                        t_tien2 += decimal.Parse(dr["t_tien2"].ToString().Trim());
                        t_thue += decimal.Parse(dr["t_thue"].ToString().Trim());
                    }
                    if (dr["ma_nh"].ToString().Trim() == "2")
                    {
                        // On the first group 2 row, the running totals of the previous rows are
                        // written as a total row and reset. If group 1 was absent, that total row
                        // shows 0 and 0.
                        if (found1 == false)
                        {
                            sheet.Rows[start].Cells[1].Value = "Tổng";
                            sheet.Rows[start].Cells[9].Value = t_tien2;
                            sheet.Rows[start].Cells[10].Value = t_thue;

                            t_thue = 0;
                            t_tien2 = t_thue;

                            start++;
                            found1 = true;
                            sheet.Rows[start].Cells[1].Value = "2." + dr["ten_nh"].ToString().Trim() + ":";
                            start++;
                        }
                        for (int i = 1; i < 12; i++)
                        {
                            if (sheet.Rows[start].Cells[i] != null)
                            {
                                sheet.Rows[start].Cells[i].Value = dr[i - 1];
                            }
                        }
                        t_tien2 += decimal.Parse(dr["t_tien2"].ToString().Trim());
                        t_thue += decimal.Parse(dr["t_thue"].ToString().Trim());
                    }
                    if (dr["ma_nh"].ToString().Trim() == "3")
                    {
                        if (found2 == false)
                        {
                            sheet.Rows[start].Cells[1].Value = "Tổng";
                            sheet.Rows[start].Cells[9].Value = t_tien2;
                            sheet.Rows[start].Cells[10].Value = t_thue;
                            t_thue = 0;
                            t_tien2 = t_thue;
                            start++;
                            found2 = true;
                            sheet.Rows[start].Cells[1].Value = "3." + dr["ten_nh"].ToString().Trim() + ":";
                            start++;
                        }
                        for (int i = 1; i < 12; i++)
                        {
                            if (sheet.Rows[start].Cells[i] != null)
                            {
                                sheet.Rows[start].Cells[i].Value = dr[i - 1];
                            }
                        }
                        t_tien2 += decimal.Parse(dr["t_tien2"].ToString().Trim());
                        t_thue += decimal.Parse(dr["t_thue"].ToString().Trim());
                    }
                    if (dr["ma_nh"].ToString().Trim() == "4")
                    {
                        if (found3 == false)
                        {
                            sheet.Rows[start].Cells[1].Value = "Tổng";
                            sheet.Rows[start].Cells[9].Value = t_tien2;
                            sheet.Rows[start].Cells[10].Value = t_thue;
                            t_thue = 0;
                            t_tien2 = t_thue;
                            start++;
                            found3 = true;
                            sheet.Rows[start].Cells[1].Value = "4." + dr["ten_nh"].ToString().Trim() + ":";
                            start++;
                        }

                        for (int i = 1; i < 12; i++)
                        {
                            if (sheet.Rows[start].Cells[i] != null)
                            {
                                sheet.Rows[start].Cells[i].Value = dr[i - 1];
                            }
                        }
                        t_tien2 += decimal.Parse(dr["t_tien2"].ToString().Trim());
                        t_thue += decimal.Parse(dr["t_thue"].ToString().Trim());
                    }
                    if (dr["ma_nh"].ToString().Trim() == "5")
                    {
                        if (found4 == false)
                        {
                            sheet.Rows[start].Cells[1].Value = "Tổng";
                            sheet.Rows[start].Cells[9].Value = t_tien2;
                            sheet.Rows[start].Cells[10].Value = t_thue;

                            t_thue = 0;
                            t_tien2 = t_thue;

                            start++;
                            found4 = true;
                            // Group 5 uses a fixed heading, and its heading and every data row are
                            // hidden in the sheet.
                            sheet.Rows[start].Cells[1].Value = "5. Hàng hóa, dịch vụ không phải tổng hợp trên tờ khai 01/GTGT:";
                            sheet.Rows[start].Hidden = true;
                            start++;

                        }

                        sheet.Rows[start].Hidden = true;

                        for (int i = 1; i < 12; i++)
                        {
                            if (sheet.Rows[start].Cells[i] != null)
                            {
                                sheet.Rows[start].Cells[i].Value = dr[i - 1];
                            }
                        }
                        t_tien2 += decimal.Parse(dr["t_tien2"].ToString().Trim());
                        t_thue += decimal.Parse(dr["t_thue"].ToString().Trim());
                    }

                    // start moves on after every source row, so a row whose ma_nh is none of 1 to
                    // 5 writes nothing yet leaves an empty sheet row.
                    start++;
                }
                // Writes the total row of the last group seen, since no later group start has
                // written it.
                sheet.Rows[start].Cells[1].Value = "Tổng";
                sheet.Rows[start].Cells[9].Value = t_tien2;
                sheet.Rows[start].Cells[10].Value = t_thue;

                // When there is no group 5, a hidden group 5 heading, an empty hidden row and a
                // hidden zero total row are still appended.
                if (data.Select("ma_nh = 5").Count() == 0)
                {
                    start++;
                    sheet.Rows[start].Cells[1].Value = "5. Hàng hóa, dịch vụ không phải tổng hợp trên tờ khai 01/GTGT:";
                    sheet.Rows[start].Hidden = true;
                    start++;
                    sheet.Rows[start].Hidden = true;
                    start++;
                    sheet.Rows[start].Cells[1].Value = "Tổng";
                    sheet.Rows[start].Cells[9].Value = 0;
                    sheet.Rows[start].Cells[10].Value = 0;
                    sheet.Rows[start].Hidden = true;
                }


                v.Save(myfilepath, null);
                if (File.Exists(myfilepath))
                    Process.Start(myfilepath);
            }
        }

        /// <summary>
        /// Excel export used by F5 and the Excel HTKK button. It uses the same layout, but every
        /// row is written and added to the totals whatever its group.
        /// </summary>
        public static void XuatExcelHTKK2()
        {
            var openFileDialog = new SaveFileDialog();
            openFileDialog.Filter = "Excel 2003 (.xls)|*.xls";
            if (openFileDialog.ShowDialog() == true)
            {
                var myfilepath = openFileDialog.FileName;

                var myfile = AppDomain.CurrentDomain.BaseDirectory;
                myfile += @"Excel-Mau\GLTHUEBK2TT119.xls";
                SysObj.SynchroFile(@".\Excel-Mau", "GLTHUEBK2TT119.xls");

                var v = new Workbook();
                v = Workbook.Load(myfile, null);
                var sheet = v.Worksheets.ElementAt(0);

                int start = 16;

                var found = false;
                var found3 = found;
                var found1 = found;
                var found4 = found;
                var found2 = found;

                var data = new DataTable();
                data = FilterData();

                // In ungrouped mode every group code is blanked, so no headings or mid-sheet
                // totals appear: all rows are followed by one total row, then the hidden group 5
                // block.
                if (nhomCt == KHONG_NHOM)
                {
                    foreach (DataRow dr in data.Rows)
                    {
                        dr["ma_nh"] = "";
                    }
                }
                decimal t_tien2 = default(decimal);
                decimal t_thue = default(decimal);

                // Ẩn cột
                sheet.Columns[2].Hidden = true;
                sheet.Columns[3].Hidden = true;
                sheet.Columns[8].Hidden = true;

                foreach (DataRow dr in data.Rows)
                {
                    // Only the group heading and the previous group's total are handled per group
                    // here; the row itself is written after these checks.
                    if (dr["ma_nh"].ToString().Trim() == "1")
                    {
                        if (found == false)
                        {
                            found = true;
                            sheet.Rows[start].Cells[1].Value = "1." + dr["ten_nh"].ToString().Trim() + ":";
                            start++;
                        }
                    }

                    if (dr["ma_nh"].ToString().Trim() == "2")
                    {
                        if (found1 == false)
                        {
                            // Total of the rows since the last reset, written before the next
                            // group's heading; the running sums then restart at zero.
                            sheet.Rows[start].Cells[1].Value = "Tổng";
                            sheet.Rows[start].Cells[9].Value = t_tien2;
                            sheet.Rows[start].Cells[10].Value = t_thue;

                            t_thue = 0;
                            t_tien2 = t_thue;

                            start++;
                            found1 = true;
                            sheet.Rows[start].Cells[1].Value = "2." + dr["ten_nh"].ToString().Trim() + ":";
                            start++;
                        }
                    }

                    if (dr["ma_nh"].ToString().Trim() == "3")
                    {
                        if (found2 == false)
                        {
                            sheet.Rows[start].Cells[1].Value = "Tổng";
                            sheet.Rows[start].Cells[9].Value = t_tien2;
                            sheet.Rows[start].Cells[10].Value = t_thue;
                            t_thue = 0;
                            t_tien2 = t_thue;
                            start++;
                            found2 = true;
                            sheet.Rows[start].Cells[1].Value = "3." + dr["ten_nh"].ToString().Trim() + ":";
                            start++;
                        }
                    }

                    if (dr["ma_nh"].ToString().Trim() == "4")
                    {
                        if (found3 == false)
                        {
                            sheet.Rows[start].Cells[1].Value = "Tổng";
                            sheet.Rows[start].Cells[9].Value = t_tien2;
                            sheet.Rows[start].Cells[10].Value = t_thue;
                            t_thue = 0;
                            t_tien2 = t_thue;
                            start++;
                            found3 = true;
                            sheet.Rows[start].Cells[1].Value = "4." + dr["ten_nh"].ToString().Trim() + ":";
                            start++;
                        }
                    }

                    if (dr["ma_nh"].ToString().Trim() == "5")
                    {
                        if (found4 == false)
                        {
                            sheet.Rows[start].Cells[1].Value = "Tổng";
                            sheet.Rows[start].Cells[9].Value = t_tien2;
                            sheet.Rows[start].Cells[10].Value = t_thue;

                            t_thue = 0;
                            t_tien2 = t_thue;

                            start++;
                            found4 = true;
                            sheet.Rows[start].Cells[1].Value = "5. Hàng hóa, dịch vụ không phải tổng hợp trên tờ khai 01/GTGT:";
                            sheet.Rows[start].Hidden = true;
                            start++;
                        }
                        // Group 5 data rows are hidden like their heading, but their amounts still
                        // go into the group 5 total.
                        sheet.Rows[start].Hidden = true;
                    }

                    // Cells 1 to 11 get the export columns stt to ghi_chu; a null cell object is
                    // skipped.
                    for (int i = 1; i < 12; i++)
                    {
                        if (sheet.Rows[start].Cells[i] != null)
                        {
                            sheet.Rows[start].Cells[i].Value = dr[i - 1];
                        }
                    }

                    // decimal.Parse needs text the current culture can read, which the double
                    // columns of FilterData normally provide, including the placeholder zeros.
                    t_tien2 += decimal.Parse(dr["t_tien2"].ToString().Trim());
                    t_thue += decimal.Parse(dr["t_thue"].ToString().Trim());

                    start++;
                }
                sheet.Rows[start].Cells[1].Value = "Tổng";
                sheet.Rows[start].Cells[9].Value = t_tien2;
                sheet.Rows[start].Cells[10].Value = t_thue;

                // Uses the possibly blanked codes, so in ungrouped mode the hidden group 5 block
                // is always added.
                if (!data.AsEnumerable().Any(r => r["ma_nh"].ToString() == "5"))
                {
                    start++;
                    sheet.Rows[start].Cells[1].Value = "5. Hàng hóa, dịch vụ không phải tổng hợp trên tờ khai 01/GTGT:";
                    sheet.Rows[start].Hidden = true;
                    start++;
                    sheet.Rows[start].Hidden = true;
                    start++;
                    sheet.Rows[start].Cells[1].Value = "Tổng";
                    sheet.Rows[start].Cells[9].Value = 0;
                    sheet.Rows[start].Cells[10].Value = 0;
                    sheet.Rows[start].Hidden = true;
                }


                // Saves to the chosen path and opens the file with its default program when it
                // exists.
                v.Save(myfilepath, null);
                if (File.Exists(myfilepath))
                    Process.Start(myfilepath);
            }
        }
        #endregion

        #region Buttons
        private static void btnXuatXML_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            XuatXML();
        }

        /// <summary>
        /// Collects the distinct tax codes in the grid's current view, skipping blanks and the two
        /// fixed codes, joined with semicolons. Example: codes A, B, A give "A;B".
        /// </summary>
        private static string GetMst4Check()
        {
            DataView view = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            List<string> mstList = new List<string>();

            foreach (DataRowView item in view)
            {
                var mst = item["ma_so_thue"].ToString().Trim();
                if (mst == "" || mst == "100000001" || mst == "1000000001") continue;

                mstList.Add(mst);
            }

            string xmlString = string.Join(";", mstList.Distinct());
            return xmlString;
        }

        /// <summary>
        /// Sends the collected codes to Mst.CheckStatus and shows the returned rows in a browse, or
        /// a message when no rows come back.
        /// </summary>
        static void btnMstInfo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                string xmlString = GetMst4Check();
                // With no codes to check the service is not called at all.
                if (string.IsNullOrEmpty(xmlString))
                {
                    ExMessageBox.Show(2996, "Không có thông tin DN để kiểm tra!", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }

                DataTable response = Mst.CheckStatus(xmlString);

                // Browse column spec for the result, in Vietnamese or, when M_LAN is E, in
                // English.
                var fieldbrowse = "stt:45:h=Stt:N:FL;mst:100:h=Mã số thuế:FL;ten_cty:250:h=Tên công ty;tinh_trang:250:h=Tình trạng";
                if (StartupBase.M_LAN == "E")
                    fieldbrowse = "stt:45:h=No.:N:FL;mst:100:h=Tax code:FL;ten_cty:250:h=Company name;tinh_trang:250:h=Status";

                if (response.Rows.Count > 0)
                    ShowBrowseMST(response, fieldbrowse, StartupBase.M_LAN == "V" ? "Danh sách các DN đóng cửa, tạm dừng" : "List of customers closed or halted");
                else
                    ExMessageBox.Show(2990, "Các DN đều có tình trạng \"Đang hoạt động\"", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
            catch (Exception)
            {
                ExMessageBox.Show(1123, "Lỗi, không lấy được thông tin dữ liệu. Vui lòng kiểm tra lại đường truyền mạng hoặc liên hệ Contoso để hỗ trợ.", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
        }

        /// <summary>
        /// Opens a separate modal browse for the given rows; the local oBrowse hides the static one
        /// inside this method only.
        /// </summary>
        public static void ShowBrowseMST(DataTable data, string fields, string title)
        {
            var oBrowse = new FormBrowse(data.DefaultView, fields);
            oBrowse.frmBrw.Title = Ex.Cat_Dau(title);
            oBrowse.frmBrw.LanguageID = "Glthuebk3TT119_MST";
            // The language change is queued at background priority so it runs after the form is
            // shown.
            oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => { oBrowse.frmBrw.ChangeLanguage(M_LAN); }));
            oBrowse.ShowDialog();
        }

        private static void oBrowse_F4(object sender, EventArgs e)
        {
            XuatXML();
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            XuatExcelHTKK2();
        }

        /// <summary>
        /// Opens the XML export dialog with the screen title; the dialog does the export itself.
        /// </summary>
        private static void XuatXML()
        {
            var fXML = new FrmGLTHUEBK2AF4();
            fXML.Title = title;
            fXML.ShowDialog();
        }
        #endregion

        #region oBrowse_F7
        /// <summary>
        /// Report name from rep_file, with _KHONGNHOM appended in ungrouped mode. Example: rep_file
        /// X and nhomCt 2 give X_KHONGNHOM.
        /// </summary>
        public static string GetReportGroupName()
        {
            return (commandInfo["rep_file"].ToString() + (nhomCt == KHONG_NHOM ? "_KHONGNHOM" : ""));
        }

        /// <summary>
        /// Prints from a copy of dsReport, so blanking names and adding tables never touches the
        /// grid's data.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            var report = new ReportManager(GetReportGroupName(), kindStyleReport);
            var dsReportCopy = dsReport.Copy();
            // Index 1 is tbDetail because CallGridGLTHUEBK2A adds tbInfo first.
            var dataview = dsReportCopy.Tables[1];

            decimal tBanra = 0, tBanraGTGT = 0, tTienThue = 0;
            decimal tBanra_nt = 0, tBanraGTGT_nt = 0, tTienThue_nt = 0;

            // Totals cover only rows with 119 in thong_tu and ct = 2. Rows with a blank ma_ct get
            // empty customer names in the copy.
            foreach (DataRow r in dataview.Select("thong_tu LIKE '%119%' and ct = 2"))
            {
                if (r["ma_ct"].ToString().Trim().Equals(""))
                {
                    r["ten_kh"] = "";
                    r["ten_kh2"] = "";
                }

                var ma_nh = 0;
                int.TryParse(r["ma_nh"].ToString().Trim(), out ma_nh);
                // Only groups 1 to 4 enter the totals; group 5, non-numeric codes and any other
                // value are left out.
                switch (ma_nh)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                        // tBanra and tBanraGTGT receive the same sum, and the _nt fields repeat
                        // the totals in the foreign-currency columns.
                        tBanra += Sys.Data.ToDec(r["t_tien2"]);
                        tBanraGTGT += Sys.Data.ToDec(r["t_tien2"]);
                        tTienThue += Sys.Data.ToDec(r["t_thue"]);
                        tBanra_nt += Sys.Data.ToDec(r["t_tien_nt2"]);
                        tBanraGTGT_nt += Sys.Data.ToDec(r["t_tien_nt2"]);
                        tTienThue_nt += Sys.Data.ToDec(r["t_thue_nt"]);
                        break;
                    default:
                        break;
                }
            }
            // Clears extra tables from the shared dsReport when it holds four, so the copy gets
            // only fresh total tables.
            if (dsReport.Tables.Count == 4)
            {
                dsReport.Tables.Remove("tbTong");
                dsReport.Tables.Remove("masothue");
            }

            var tong = new DataTable();
            tong.TableName = "tbtong";
            tong.Columns.Add("tBanra", typeof(decimal));
            tong.Columns.Add("tBanraGTGT", typeof(decimal));
            tong.Columns.Add("tTienThue", typeof(decimal));
            tong.Columns.Add("tBanra_nt", typeof(decimal));
            tong.Columns.Add("tBanraGTGT_nt", typeof(decimal));
            tong.Columns.Add("tTienThue_nt", typeof(decimal));
            tong.Rows.Add(new object[] { tBanra, tBanraGTGT, tTienThue, tBanra_nt, tBanraGTGT_nt, tTienThue_nt });
            dsReportCopy.Tables.Add(tong);

            var ma_thue = dsReport.Tables[0].Rows[0]["M_MA_THUE"].ToString();
            var masothue = new DataTable();

            // The tax code loses dashes and spaces and gets one char column per digit in a one-row
            // table. Example: "12-3 4" becomes "1234" with columns So0 to So3. An empty code gives
            // no columns.
            ma_thue = ma_thue.Replace("-", "");
            ma_thue = ma_thue.Replace(" ", "");

            masothue.TableName = "masothue";
            var ma_thue_array = new string[ma_thue.Length];
            for (int i = 0; i < ma_thue.Length; i++)
            {
                masothue.Columns.Add("So" + i.ToString(), typeof(char));
                ma_thue_array[i] = ma_thue[i].ToString();
            }
            masothue.Rows.Add(ma_thue_array);
            dsReportCopy.Tables.Add(masothue);
            // The copy's detail view takes the grid's sort and the same filter as the totals, so
            // the preview lists what was summed.
            dataview.DefaultView.Sort = dsReport.Tables["tbDetail"].DefaultView.Sort;
            dataview.DefaultView.RowFilter = "thong_tu LIKE '%119%' and ct = 2";
            report.Preview(dsReportCopy);
        }
        #endregion

        #region oBrowse_CTRL_R
        /// <summary>
        /// Re-queries with the filter form's current values. An empty type list, or one containing
        /// "*", becomes "*"; for example "01,*" gives "*".
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var loai_kk = _frmGLTHUEBK2A.cbLoai_kk.GetListValue();
            if (loai_kk == "" || loai_kk.Split(',').Contains("*")) loai_kk = "*";
            CallGridGLTHUEBK2A(false, _frmGLTHUEBK2A.txtTuNgay.Value, _frmGLTHUEBK2A.txtDenNgay.Value, int.Parse(_frmGLTHUEBK2A.cbNhom_ct.Value.ToString()), _frmGLTHUEBK2A.GetCondition(), kindStyleReport, loai_kk);
        }
        #endregion

        #region fieldbrowse
        /// <summary>
        /// Picks the browse column spec: Vbrowse1 or Vbrowse2 for Vietnamese, otherwise Ebrowse1 or
        /// Ebrowse2. A kindReport other than 0 or 1 yields an empty spec.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string fieldbrowse = string.Empty;

            switch (M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            fieldbrowse = commandInfo["Vbrowse1"].ToString();
                            break;

                        case 1:
                            fieldbrowse = commandInfo["Vbrowse2"].ToString();
                            break;
                    }

                    break;

                default:
                    switch (kindReport)
                    {
                        case 0:
                            fieldbrowse = commandInfo["Ebrowse1"].ToString();
                            break;

                        case 1:
                            fieldbrowse = commandInfo["Ebrowse2"].ToString();
                            break;
                    }

                    break;
            }

            return SetInvisbleFields(fieldbrowse);

        }

        /// <summary>
        /// Appends the IV flag to ten_vt and dia_chi specs as the M_DC_THUE_CK option directs.
        /// ten_vt stays plain only for 2 or 3, and dia_chi only for 1 or 3. Example: with option 1,
        /// "ten_vt:200" becomes "ten_vt:200:IV".
        /// </summary>
        public static string SetInvisbleFields(string fieldbrowse)
        {
            var M_DC_THUE = ((object)Sys.Option["M_DC_THUE_CK"]).ToString().Trim();

            var hiddenFields = new List<string>();
            if (M_DC_THUE != "2" && M_DC_THUE != "3")
                hiddenFields.Add("ten_vt");
            if (M_DC_THUE != "1" && M_DC_THUE != "3")
                hiddenFields.Add("dia_chi");

            // With option 3 nothing is flagged and the spec is returned unchanged.
            if (!hiddenFields.Any()) return fieldbrowse;

            var items = fieldbrowse.Split(';').ToArray();

            items = items.Select(x =>
            {
                // Empty entries, such as the one after a trailing semicolon, are kept so joining
                // restores the original separators.
                if (x == "") return x;
                var properties = x.Split(':');

                if (hiddenFields.Any(a => a == properties[0]))
                {
                    return x + ":" + ("IV");
                }
                return x;
            }).ToArray();

            return string.Join(";", items);
        }
        #endregion
    }
}

/*
 * Lists sales and issue documents for one or more voucher codes in a browse grid and drives
 * electronic-invoice actions on the selected row. Run reads the system options into static fields
 * and opens the filter form; LoadData reads that form, so Run must come first, then queries the
 * report stored procedure once per voucher code, merges, sorts and numbers the rows, and builds or
 * refreshes the grid and toolbar. Activating a row caches its keys in ivoice and _info_kylai,
 * reloads the e-invoice account for the row's unit and enables toolbar buttons by position. The
 * button handlers and the Ctrl+Alt+F2 re-sign path then work only from those cached statics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SmReport;
using System.Windows.Controls;
using System.Windows.Input;
using System.Diagnostics;
using SmErrorLib;
using FA11Einvoice;
using System.ComponentModel;
using FastEInvoiceService;
using FrmConv = SOBKSDHD.FrmConv;
using FrmLogin = SOBKSDHD.FrmLogin;
using FrmReMail = SOBKSDHD.FrmReMail;


namespace INBKSDHD
{
    /// <summary>
    /// Entry point for the module. All state is static, so the filter form, the browse window, the
    /// toolbar and the selected-invoice snapshots are shared by every handler for the life of the
    /// process.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Browse window that LoadData creates on the first load and reuses on every reload; every
        /// handler reads the active record from it.
        /// </summary>
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Menu command row for this module; it supplies the stored procedure name, the window
        /// titles and the browse column strings.
        /// </summary>
        static DataRow CommandInfo;
        /// <summary>
        /// Keys of the invoice in the active grid row, refilled by DataGrid_RecordActivated and
        /// read by the download, search, convert and re-mail handlers.
        /// </summary>
        static inforInvoice ivoice = new inforInvoice();
        /// <summary>
        /// Snapshot of the active row that ky_lai checks before re-signing; it is replaced with a
        /// new instance on each record activation.
        /// </summary>
        static info_kylai _info_kylai = new info_kylai();
        static SqlCommand cmd1 = new SqlCommand();
        /// <summary>
        /// Report command that LoadData rebuilds on each call and reuses for every voucher code in
        /// that call by changing only its parameter values.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Filter form created by Run; LoadData and the Ctrl+R and Ctrl+L handlers read its
        /// customer code, dates, voucher code and report kind.
        /// </summary>
        static FormLoc _frmLoc;
        /// <summary>
        /// Report toolbar found on the first load; buttons are later reached by index into its
        /// Items, so the order of the inserts in LoadData matters.
        /// </summary>
        static ToolBar tb;
        /// <summary>
        /// Set by DataGrid_RecordActivated when the active row has status 2, 3, 4 or 9 and the
        /// partner allows viewing; LoadData uses it to enable the button at indexDown after a
        /// reload.
        /// </summary>
        static bool isPDF = false;
        /// <summary>
        /// Toolbar position that DataGrid_RecordActivated and LoadData use as the base when
        /// locating buttons: indexDown - 1, indexDown, indexDown + 1 and indexDown + 2.
        /// </summary>
        static int indexDown = 5;
        /// <summary>
        /// Field names that CustBrowse drops from the browse string when the report runs for PXD
        /// alone.
        /// </summary>
        static string[] fixPXDFields = new string[] { "ma_khon" };
        /// <summary>
        /// Field names that CustBrowse drops from the browse string when the report runs for PXE or
        /// PXV alone.
        /// </summary>
        static string[] fixPXEFields = new string[] { "ma_kh", "ten_kh", "ten_kh2" };
        /// <summary>
        /// Field names that EditMaNTFields marks with ":IV" in the KindReport 0 browse strings.
        /// </summary>
        static string[] hiddenMaNTFields = new string[] { "ma_nt", "t_tt_nt" };
        //Thamso
        public static string _Para = string.Empty;
        /// <summary>
        /// Upper-cased language option; GetTableShow picks the Vbrowse columns for "V" and the
        /// Ebrowse columns for any other value.
        /// </summary>
        public static string strLan = string.Empty;

        //----------------
        public static System.Data.DataSet DataSourceReport = new System.Data.DataSet();
        /// <summary>
        /// One-row table named TbInfo with today's date as both StartDate and EndDate; Run builds
        /// it.
        /// </summary>
        public static DataTable dtInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static int M_USER_ID;
        /// <summary>
        /// M_DVCS is overwritten with the active row's ma_dvcs before each LoadEinvInfo call from
        /// the grid, so the e-invoice account follows the selected row's unit.
        /// </summary>
        public static string M_DVCS = string.Empty, M_SD_TOKEN = string.Empty;
        /// <summary>
        /// Default comma-separated voucher list that LoadData uses when the filter gives no voucher
        /// code; each entry is queried separately.
        /// </summary>
        public static string DS_MA_CT_SDHD = "PXD,PXV,PXE";
        /// <summary>
        /// convert_hddt holds the active row's conversion flag, and "1" sends the convert button
        /// down the reprint path. M_ADD_GIA_PX "0" hides the t_tien_nt2 and t_tien2 columns.
        /// </summary>
        public static string Type_HD = "ISSUE", M_ADD_GIA_PX = "0", convert_hddt = string.Empty, M_STORE_PH_HDDT = null;

        /// <summary>
        /// Loads the shared options, then shows the filter form modally. Any exception raised while
        /// reading the options is shown as a message box and stops the run.
        /// </summary>
        public override void Run()
        {
            Namespace = "INBKSDHD";

            try
            {
                DateTime dtStart0 = DateTime.Now;
                
                // ==========================================================================
                // LẤY CÁC THAM SỐ CHUNG, BẮT BUỘC PHẢI CÓ
                // ==========================================================================
                //Load options
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Convert.ToInt16 accepts only user ids that fit a 16-bit integer; a larger value
                // throws and ends up in the catch below.
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                // CommandInfo may be null, and in that case the filter form is never shown.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                // Keeps only the second ';'-separated part of the variable as the procedure name
                // used by ky_lai. A value of "a;b" gives "b", while a value with no ';' throws
                // IndexOutOfRangeException here.
                M_STORE_PH_HDDT = SysObj.GetSysVar("M_STORE_PH_HDDT").ToString().Split(new char[] { ';' })[1];
                M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");
                M_ADD_GIA_PX = SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Trim();
                // ==========================================================================

                dtInfo = new DataTable();
                // The columns below are added before the single row so that the row values map to
                // StartDate and EndDate.
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);

                // Whether or not the database version contains 11.07, indexDown ends up as 5.
                string m_database_version = SysObj.GetSysVar("M_DATABASE_VERSION").ToString().Trim();
                if (m_database_version.Contains("11.07"))
                    indexDown = 5;

                DateTime t;
                if (CommandInfo != null)
                {
                    // The form is created before the parameter and title are set, and before
                    // ShowDialog, because LoadData later reads its controls.
                    _frmLoc = new FormLoc();
                    _Para = CommandInfo["parameter"].ToString().Trim();
                    // An empty command parameter falls back to "HDA".
                    if (_Para == "") _Para = "HDA";
                    // The title comes from the bar column when M_LAN is "V" and from bar2
                    // otherwise; the same choice is made for the browse window title in LoadData.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    t = DateTime.Now;
                    // ShowDialog blocks until the filter form closes, so the rest of the program
                    // runs from the form's events.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        /// <summary>
        /// Removes the fixed customer columns from a ';'-separated browse string. Each entry is
        /// named by the text before its first ':', and a matching entry becomes an empty string
        /// that the Replace then collapses. Any voucher code other than PXD, PXE or PXV returns "".
        /// </summary>
        public static string CustBrowse(string browse, string _ma_ct)
        {
            string result = "";
            switch (_ma_ct)
            {
                // Example for PXD: "a:1;ma_khon:2;b:3" splits into "a:1", "", "b:3" and joins back
                // as "a:1;;b:3".
                case "PXD":
                    string[] listProperties = browse.Split(';').Select(x =>
                    {
                        if (x == "") return x;
                        var properties = x.Split(new char[] { ':' });
                        if (fixPXDFields.Any(a => a == properties[0]))
                            return ""; // Hidden column/field
                        else
                            return x; // Show
                    }).ToArray();
                    result = String.Join(";", listProperties);
                    // Collapses the hole left by the one removed entry, so "a:1;;b:3" becomes
                    // "a:1;b:3".
                    result = result.Replace(";;", ";"); // Format results
                    break;
                case "PXE":
                // PXE and PXV share this branch and drop ma_kh, ten_kh and ten_kh2.
                case "PXV":
                    // Nếu filter theo khách hàng thì ẩn khách hàng
                    string[] listProperties2 = browse.Split(';').Select(x =>
                    {
                        if (x == "") return x;
                        var properties = x.Split(new char[] { ':' });
                        if (fixPXEFields.Any(a => a == properties[0]))
                            return ""; // Hidden column/field
                        else
                            return x; // Show
                    }).ToArray();
                    result = String.Join(";", listProperties2);
                    // Three separators are replaced at once: "a;ten_kh;ten_kh2;b" joins as
                    // "a;;;b", which becomes "a;b".
                    result = result.Replace(";;;", ";"); // Format results
                    break;
            }
           
            return result;
        }


        #region Load Data
        /// <summary>
        /// Fills the grid for each voucher code in ma_ct, or in DS_MA_CT_SDHD when ma_ct is empty.
        /// On the first load it builds the browse window and toolbar and blocks in ShowDialog;
        /// later calls swap the data and field layout of the existing window. Exceptions go to
        /// ErrorLog.CatchMessage.
        /// </summary>
        public static void LoadData(bool isFirstLoad, object StartDate, object EndDate, string filter, string ma_ct, int KindReport)
        {
            // The original code is kept because ma_ct may be replaced by the default list below,
            // while the column and customer rules depend on what the caller passed.
            string temp_ma_ct = ma_ct;
            try
            {
                #region Fill ma_ct
                if (ma_ct == "") ma_ct = DS_MA_CT_SDHD;
                DataTable dt = null;
                cmd = new SqlCommand();
                // The procedure name is spliced into the text from the menu row, while the voucher
                // code and filter go in as parameters.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @ma_ct, @PhFilter";
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
                // With a customer code and a PXE or PXV report, the appended always-false
                // predicate is sent in @PhFilter to the procedure. An empty ma_ct gives an empty
                // temp_ma_ct, so this branch is skipped for the default list.
                if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text) 
                    && (temp_ma_ct.Equals("PXE") || temp_ma_ct.Equals("PXV")))
                {
                    filter += " AND 1 = 0";
                    cmd.Parameters["@PhFilter"].Value = filter;
                }
                if (isFirstLoad)
                {
                    #region isFirst
                    // Load được nhiều mã chứng từ
                    string[] arrayMa_ct = ma_ct.Split(',');
                    // Runs the same command once per code. Example: "PXD,PXV,PXE" gives three
                    // calls with @ma_ct set to PXD, PXV and PXE in turn.
                    foreach (string ma in arrayMa_ct)
                    {
                        cmd.Parameters["@ma_ct"].Value = ma;
                        bool btmp = false;
                        string filterTmp = filter;
                        // Only PXD receives the customer-code LIKE predicate. filterTmp keeps the
                        // text from before the append so the next code starts without it.
                        if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text) && ma.Equals("PXD"))
                        {
                            // The prefix match "code%" is applied on the server; the exact match
                            // is applied again after the merge. Single quotes are doubled so that
                            // the value stays inside the literal.
                            filter += " AND ma_kh Like '" + _frmLoc.txtMaKhach.Text.Replace("'", "''") + "%'";
                            cmd.Parameters["@PhFilter"].Value = filter;
                            btmp = true;
                        }
                        DataTable dIn = SysObj.ExcuteReader(cmd).Tables[0];
                        if(btmp)
                        {
                            // Restores the filter and the parameter so the LIKE clause does not
                            // build up across codes.
                            filter = filterTmp;
                            cmd.Parameters["@PhFilter"].Value = filter;
                            btmp = false;
                        }

                        // The first result is copied to set the schema. Later results are merged
                        // with MissingSchemaAction.Ignore, so their columns that the first result
                        // lacks are dropped.
                        if (dt == null) dt = dIn.Copy();
                        else dt.Merge(dIn, false, System.Data.MissingSchemaAction.Ignore);
                    }

                    #region filter ma_kh
                    // Keeps only rows whose ma_kh equals the trimmed customer code exactly.
                    // ToTable replaces dt with the filtered copy, and the step is skipped when the
                    // merged table has no ma_kh column.
                    if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text.Trim()))
                    {
                        if (dt.Columns.Contains("ma_kh"))
                        {
                            dt.DefaultView.RowFilter = "ma_kh = '" + _frmLoc.txtMaKhach.Text.Trim().Replace("'", "''") + "'";
                            dt = dt.DefaultView.ToTable();
                        }
                    }
                    #endregion

                    // Rows are committed first so the edits below are ordinary value changes on
                    // unchanged rows.
                    dt.AcceptChanges();
                    // stt is numbered in view order, so rows sorted by ngay_ct then so_ct_fast get
                    // 1, 2, 3 and so on.
                    dt.DefaultView.Sort = "ngay_ct, so_ct_fast";
                    int i = 1;
                    foreach(DataRowView x in dt.DefaultView)
                    {
                        //--- Sửa grid, ẩn dấu ; ở cuối số chứng từ
                        x["stt"] = i++;
                        // TrimEnd with an empty array removes trailing whitespace from these
                        // document numbers.
                        x["so_ct"] = x["so_ct"].ToString().TrimEnd(new char[] { });
                        x["so_ct_hddt"] = x["so_ct_hddt"].ToString().TrimEnd(new char[] { });
                        x["so_ct_fast"] = x["so_ct_fast"].ToString().TrimEnd(new char[] { });
                    }
                    // Materialises the sorted order so that row positions in tbDetail match stt.
                    dt = dt.DefaultView.ToTable();
                    dt.TableName = "tbDetail";
                    // The report dataset holds this table as tbDetail; the reload branch removes
                    // it by name before adding the new one.
                    DataSourceReport.Tables.Add(dt);
                    // GetTableShow gives the columns for the report kind; CustBrowse and
                    // SetHiddenFields below only rewrite that string.
                    string _strBrowse = GetTableShow(KindReport);
                    if(temp_ma_ct == "PXD" || temp_ma_ct == "PXE" || temp_ma_ct == "PXV")
                    {
                        _strBrowse = CustBrowse(_strBrowse, temp_ma_ct);
                    }

                    // M_ADD_GIA_PX "0" marks t_tien_nt2 and t_tien2 with ":IV" in the browse
                    // string.
                    if (M_ADD_GIA_PX.Equals("0"))
                    {
                        _strBrowse = SetHiddenFields(_strBrowse, "t_tien_nt2,t_tien2".Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    }

                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dt.DefaultView, _strBrowse);

                    // Ctrl+R reloads with the current filter and Ctrl+L reopens the filter form;
                    // both reuse this window.
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    // Watches the key state for Ctrl+Alt+F2, which starts the re-sign flow.
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;

                    #region "btnDownload"
                    // The new buttons are inserted into the toolbar named tbReport, if it exists,
                    // starting at position 4: download, then search, and for partner 0 or 4 also
                    // convert and re-mail. The later index lookups depend on this order.
                    object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                    if (obj != null)
                    {
                        tb = obj as ToolBar;
                        int index = 4;
                        ToolBarButton btnDownload = new ToolBarButton();
                        btnDownload.Name = "btnDownload";
                        btnDownload.ImagePath = "Images\\Template.png";
                        btnDownload.Text = M_LAN.Equals("V") ? "Tải hóa đơn" : "Download invoice";
                        btnDownload.BorderBrush = null;
                        btnDownload.Click += new RoutedEventHandler(btnDownload_click);
                        tb.Items.Insert(index, btnDownload);
                        index++;
                        ToolBarButton btnSearch = new ToolBarButton();
                        btnSearch.Name = "btnSearch";
                        btnSearch.ImagePath = "Images\\Template.png";
                        btnSearch.Text = M_LAN.Equals("V") ? "Tra cứu hđ" : "Search invoice";
                        btnSearch.BorderBrush = null;
                        btnSearch.Click += new RoutedEventHandler(btnSearch_click);
                        tb.Items.Insert(index, btnSearch);
                        if (FA11Einvoice.EInfo.Partner == 0 || FA11Einvoice.EInfo.Partner == 4)
                        {
                            index++;
                            ToolBarButton btnDownConv = new ToolBarButton();
                            btnDownConv.Name = "btnDownConv";
                            btnDownConv.ImagePath = "Images\\Template.png";
                            btnDownConv.Text = M_LAN.Equals("V") ? "Chuyển đổi hóa đơn giấy" : "Convert invoice";
                            btnDownConv.BorderBrush = null;
                            btnDownConv.Click += new RoutedEventHandler(btnDownloadConv_click);
                            tb.Items.Insert(index, btnDownConv);
                            index++;
                            ToolBarButton btnRemail = new ToolBarButton();
                            btnRemail.Name = "btnRemail";
                            btnRemail.ImagePath = "Images\\Template.png";
                            btnRemail.Text = M_LAN.Equals("V") ? "Gửi lại e-mail" : "Re-mail";
                            btnRemail.BorderBrush = null;
                            // Re-mail starts disabled; DataGrid_RecordActivated enables it for
                            // partners 4 and 7 when the row status is 2, 3 or 4.
                            btnRemail.IsEnabled = false;

                            btnRemail.Click += new RoutedEventHandler(btnRemail_click);
                            tb.Items.Insert(index, btnRemail);
                        }
                    }
                    #endregion "done btnDownload"

                    // Record activation is what fills ivoice and _info_kylai, so the button
                    // handlers have nothing to act on until a row has been activated.
                    oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);                 

                    #endregion 2
                }
                else
                {                    

                    #region not first time
                    // DataTableCollection.Remove by name throws if tbDetail is absent, so a reload
                    // needs a table added by an earlier load.
                    DataSourceReport.Tables.Remove("tbDetail");
                    dt = null;
                    // This reload path repeats the query, merge, customer filter, sort and
                    // numbering of the first load so that both paths give the same table shape.
                    string[] arrayMa_ct = ma_ct.Split(new char[] { ',' });
                    foreach (string ma in arrayMa_ct)
                    {
                        cmd.Parameters["@ma_ct"].Value = ma;
                        bool btmp = false;
                        string filterTmp = filter;
                        if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text) && ma.Equals("PXD"))
                        {
                            filter += " AND ma_kh Like '" + _frmLoc.txtMaKhach.Text.Replace("'", "''") + "%'";
                            cmd.Parameters["@PhFilter"].Value = filter;
                            btmp = true;
                        }
                        DataTable dIn = SysObj.ExcuteReader(cmd).Tables[0];
                        if (btmp)
                        {
                            filter = filterTmp;
                            cmd.Parameters["@PhFilter"].Value = filter;
                            btmp = false;
                        }

                        if (dt == null) dt = dIn.Copy();
                        else dt.Merge(dIn, false, System.Data.MissingSchemaAction.Ignore);
                    }

                    #region filter ma_kh
                    if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text.Trim()))
                    {
                        if (dt.Columns.Contains("ma_kh"))
                        {
                            dt.DefaultView.RowFilter = "ma_kh = '" + _frmLoc.txtMaKhach.Text.Trim().Replace("'", "''") + "'";
                            dt = dt.DefaultView.ToTable();
                        }
                    }
                    #endregion
                    
                    dt.AcceptChanges();
                    dt.DefaultView.Sort = "ngay_ct, so_ct_fast";
                    int i = 1;
                    foreach (DataRowView x in dt.DefaultView)
                    {
                        //--- Sửa grid, ẩn dấu ; ở cuối số chứng từ
                        x["stt"] = i++;
                        x["so_ct"] = x["so_ct"].ToString().TrimEnd(new char[] { });
                        x["so_ct_hddt"] = x["so_ct_hddt"].ToString().TrimEnd(new char[] { });
                        x["so_ct_fast"] = x["so_ct_fast"].ToString().TrimEnd(new char[] { });
                    }
                    dt = dt.DefaultView.ToTable();
                    dt.TableName = "tbDetail";
                    string _strBrowse = GetTableShow(KindReport);
                    if (temp_ma_ct == "PXD" || temp_ma_ct == "PXE" || temp_ma_ct == "PXV")
                    {
                        _strBrowse = CustBrowse(_strBrowse, temp_ma_ct);
                    }

                    if (M_ADD_GIA_PX.Equals("0"))
                    {
                        _strBrowse = SetHiddenFields(_strBrowse, "t_tien_nt2,t_tien2".Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                    }

                    // The field layout is rebuilt from the new browse string and table because the
                    // reload may change the voucher code and hidden columns.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, _strBrowse, dt);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    // Summary fields are declared from the browse string before the data source is
                    // replaced; the old summary definitions are cleared further down.
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, _strBrowse);
                    //OVERRIDE lại cái datasource =]]]
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;
                    DataSourceReport.Tables.Add(dt);

                    //Cập nhật summary function
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    // The summaries are rebuilt and a record is set active after the new data
                    // source is in place.
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    #endregion not first time
                }

                //VIEW PDF
                if(tb != null)
                {
                    // The button at indexDown is enabled only when the table has rows and the last
                    // activated row set isPDF.
                    Button btnKyLai = tb.Items[indexDown] as Button;
                    if(btnKyLai != null)
                    {
                        btnKyLai.IsEnabled = dt.Rows.Count > 0 && isPDF == true;
                    }

                    // Tra cứu HDĐT
                    Button btnSearch = tb.Items[8] as Button;
                    if (btnSearch != null)
                        btnSearch.Visibility = Visibility.Collapsed;
                }

                #endregion 1

                if (isFirstLoad)
                {
                    #region isFirst
                    oBrowse.frmBrw.LanguageID = ("INBKSDHD_1"); //Don't translate
                    // Blocks until the browse window closes; the Shutdown that follows ends the
                    // application with it.
                    oBrowse.ShowDialog();
                    Application.Current.Shutdown();
                    #endregion 3
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        /// <summary>
        /// Marks each ';'-separated entry whose name, the text before its first ':', is in
        /// hiddenFields by appending ":IV". Example: "t_tien2:120" becomes "t_tien2:120:IV", and
        /// empty entries stay empty.
        /// </summary>
        public static string SetHiddenFields(string strbrowe, string[] hiddenFields)
        {
            string[] listProperties = strbrowe.Split(';').Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(new char[] { ':' });
                if (hiddenFields.Any(a => a == properties[0]))
                    return x + ":IV"; // Hidden column/field
                else
                    return x; // Show
            }).ToArray();
            return String.Join(";", listProperties);
        }

        /// <summary>
        /// Checks the live keyboard state, not e.Key, so Ctrl and Alt on either side combined with
        /// F2 all trigger the re-sign flow.
        /// </summary>
        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F2)
                && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                && (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)))
                ky_lai();
        }

        /// <summary>
        /// Re-signs the invoice cached in _info_kylai. It rejects by user, status, a status in the
        /// voucher's table and allocation, in that order, then asks for confirmation and a login
        /// secret. It then reloads the invoice through M_STORE_PH_HDDT and hands it to the CALMEVIA
        /// library.
        /// </summary>
        private static void ky_lai()
        {
            string user_name = SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();
            string user_released = SysObj.GetSysVar("M_USER_RELEASED").ToString().Trim();
            // Only the user whose name equals the M_USER_RELEASED system variable may re-sign.
            if(user_name != user_released)
            {
                ExMessageBox.Show(3911, SysObj, "Bạn không có quyền thực hiện thức năng ký lại hóa đơn điện tử!", "Fast Accounting", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Status 9 is rejected for every voucher code, and 0 or 1 is rejected next.
            if(_info_kylai.tinh_trang_hddt == 9)
            {
                ExMessageBox.Show(3914, SysObj, "Không thể ký lại hóa đơn đã hủy!", "Fast Accounting", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (_info_kylai.tinh_trang_hddt == 0 || _info_kylai.tinh_trang_hddt == 1)
            {
                ExMessageBox.Show(3913, SysObj, "Không thể ký lại hóa đơn chưa phát hành!", "Fast Accounting", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Statuses 3 and 4 are rejected only for HDA and HD1; other voucher codes with these
            // statuses go on.
            if(_info_kylai.tinh_trang_hddt == 3 && (_info_kylai.ma_ct == "HDA" || _info_kylai.ma_ct == "HD1"))
            {
                ExMessageBox.Show(3916, SysObj, "Không thể ký lại hóa đơn đã bị điều chỉnh!", "Fast Accounting", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (_info_kylai.tinh_trang_hddt == 4 && (_info_kylai.ma_ct == "HDA" || _info_kylai.ma_ct == "HD1"))
            {
                ExMessageBox.Show(3917, SysObj, "Không thể ký lại hóa đơn đã bị thay thế!", "Fast Accounting", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            //Check status ở bảng b lỗi
            DataSet dtcheck = new DataSet();
            SqlCommand cmd = new SqlCommand();
            // Builds dynamic SQL whose table name comes from dmct.m_phdbf for the voucher code.
            // stt_rec is quoted twice over: O'B becomes O''''B here, O''B inside @cmd and O'B when
            // EXEC runs it.
            cmd.CommandText = "DECLARE @cmd VARCHAR(4000) SET @cmd = 'SELECT status FROM '+(SELECT TOP 1 m_phdbf FROM dmct WHERE ma_ct = '" + _info_kylai.ma_ct.Replace("'", "''") + "')+' "
                            + "WHERE stt_rec = ''" + _info_kylai.stt_rec.Replace("'", "''''") + "'' AND ISNULL(status,'''') <> ''''' EXEC(@cmd)";
            dtcheck = SysObj.ExcuteReader(cmd);
            // Only a non-empty status is returned, and a numeric value of 3 stops the re-sign;
            // int.Parse needs the status to be numeric.
            if (dtcheck.Tables[0].Rows.Count > 0)
            {
                if (int.Parse(dtcheck.Tables[0].Rows[0][0].ToString().Trim()) == 3)
                {
                    ExMessageBox.Show(3918, SysObj, "Hóa đơn phát hành đã bị xóa bỏ. không thể ký lại!", "Fast Accounting", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }


            //Kiểm tra phân bổ phiếu
            int ckPhanBo = CheckPhanBo(_info_kylai.stt_rec, _info_kylai.ma_ct);
            if(ckPhanBo == 1)
            {
                ExMessageBox.Show(3915, SysObj, "Không thể ký lại hóa đơn đã thanh toán!", "Fast Accounting", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            
            //lấy thông tin số hóa đơn, số seri, mẫu số
            string mess = "";
            if (M_LAN.Equals("V")) mess = string.Format("số {0}, mẫu số {1}, ký hiệu {2}", _info_kylai.so_ct, _info_kylai.pattern, _info_kylai.so_seri);
            else mess = string.Format("number {0}, according to pattern {1}, serial {2}", _info_kylai.so_ct, _info_kylai.pattern, _info_kylai.so_seri);
            // Cancel ends the flow; OK goes on to the login dialog.
            if (ExMessageBox.Show(3013, SysObj, "Bạn có chắc chắn ký lại hóa đơn [" + mess + "]?", "Fast Accounting", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                return;
            
            string maso_bimat = string.Empty;
            FrmLogin frmLogin = new FrmLogin();
            frmLogin.ShowDialog();
            // The secret from the login form is passed to CALMEVIA; closing the form without
            // logging in ends the flow.
            if (frmLogin.IsLogined)
                maso_bimat = frmLogin.maso_bimat;
            else
                return;  

            if (_info_kylai == null) return;
            String despattern = M_LAN.Equals("V") ? string.Format(" theo mẫu số {0}, ký hiệu {1}", _info_kylai.pattern, _info_kylai.so_seri) : string.Format(" according to pattern {0}, serial {1}", _info_kylai.pattern, _info_kylai.so_seri);
            // cho bang can ky lai tag =1
            string filter = String.Format("N' 1=1  AND stt_rec = ''{0}'' AND ma_qs Like ''{1}'' AND ma_dvcs Like ''{2}%'' ',0,'',''",
                _info_kylai.stt_rec.Replace("'", "''''"), _info_kylai.ma_qs.Replace("'", "''''"), _info_kylai.ma_dvcs.Replace("'", "''''"));
            DataSet dsInvoice = new DataSet();
            SqlCommand CmdReadDB = new SqlCommand();
            CmdReadDB.CommandText = "exec " + M_STORE_PH_HDDT + " '" + _info_kylai.ma_ct.Replace("'", "''") + "'," + filter;
            dsInvoice = SysObj.ExcuteReader(CmdReadDB);
            // With no rows for the second argument 0, the same lookup is repeated with 1.
            if (dsInvoice.Tables[0].Rows.Count == 0)
            {
                filter = String.Format("N' 1=1  AND stt_rec = ''{0}'' AND ma_qs Like ''{1}'' AND ma_dvcs Like ''{2}%'' ',1,'',''",
                    _info_kylai.stt_rec.Replace("'", "''''"), _info_kylai.ma_qs.Replace("'", "''''"), _info_kylai.ma_dvcs.Replace("'", "''''"));
                CmdReadDB = new SqlCommand();
                CmdReadDB.CommandText = "exec " + M_STORE_PH_HDDT + " '" + _info_kylai.ma_ct.Replace("'", "''") + "'," + filter;
                dsInvoice = SysObj.ExcuteReader(CmdReadDB);
            }

            // Sets tag to 1 on the first returned row; the comment above calls this the row to
            // re-sign.
            if (dsInvoice.Tables[0].Rows.Count > 0)
                dsInvoice.Tables[0].Rows[0]["tag"] = 1;

            // Cần thêm bảng
            dsInvoice.Tables.Add(GetDmnt().Copy());

            // The pattern, serial and description are set on the static CALMEVIA fields before
            // ky_lai is called with the status, the invoice data, the secret and "ISSUE".
            CALMEVIA.CALMEVIA.pattern = _info_kylai.pattern;
            CALMEVIA.CALMEVIA.serial = _info_kylai.so_seri;
            CALMEVIA.CALMEVIA.despattern = despattern;

            CALMEVIA.CALMEVIA.ky_lai(_info_kylai.tinh_trang_hddt, dsInvoice, maso_bimat, "ISSUE");
        }

        /// <summary>
        /// Loads the e-invoice account for M_DVCS into the static FA11Einvoice.EInfo. With no
        /// account row it shows a message and returns, and EInfo keeps whatever it held before.
        /// </summary>
        private static void LoadEinvInfo()
        {
            DataSet dtResult = new DataSet();
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "EXEC inforConnectService @ma_dvcs";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_DVCS;
            dtResult = SysObj.ExcuteReader(cmd);

            if (dtResult.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(3011, SysObj, "Đơn vị [" + M_DVCS + "] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // The service URL, proxy and unit are set before Load is given the account row.
            FA11Einvoice.EInfo.urlFastService = SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
            FA11Einvoice.EInfo.proxyServer = SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
            FA11Einvoice.EInfo.Unit = M_DVCS;
            FA11Einvoice.EInfo.Load(dtResult);

            //Sửa giải mã mật khẩu
            if (M_SD_TOKEN.Equals("0") && FA11Einvoice.EInfo.Partner.Equals(1))
            {
                FA11Einvoice.EInfo.servicePass = FastEInvoiceService.EInvoiceService.DecryptString(FA11Einvoice.EInfo.servicePass);
                FA11Einvoice.EInfo.servicePass = FA11Einvoice.InvoiceFunc.Encrypt(FA11Einvoice.EInfo.servicePass);
                FA11Einvoice.EInfo.password = FastEInvoiceService.EInvoiceService.DecryptString(FA11Einvoice.EInfo.password);
                FA11Einvoice.EInfo.password = FA11Einvoice.InvoiceFunc.Encrypt(FA11Einvoice.EInfo.password);
            }

            //Sửa giải mã user,pass
            if (M_SD_TOKEN.Equals("1") && FA11Einvoice.EInfo.Partner.Equals(1))
            {
                string temp = FA11Einvoice.EInfo.serviceUser;
                string temp1 = FA11Einvoice.EInfo.servicePass;

                FA11Einvoice.EInfo.serviceUser = FA11Einvoice.EInfo.username;
                FA11Einvoice.EInfo.servicePass = FA11Einvoice.EInfo.password;

                FA11Einvoice.EInfo.username = temp;
                FA11Einvoice.EInfo.password = temp1;
            }
        }

        #region Button download
        /// <summary>
        /// Downloads the invoice of the active row. The handler needs an active record and a cached
        /// stt_rec, and it reloads the account first so that Partner and the URLs match the row's
        /// unit.
        /// </summary>
        private static void btnDownload_click(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            if (ivoice == null) return;
            if (string.IsNullOrEmpty(ivoice.stt_rec)) return;
            LoadEinvInfo();

            // ---------------------
            string p_ret = string.Empty;
            // lấy số seri hóa đơn
            DataRow row = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
            string shdon = string.Format("{0}", row["so_ct_hddt"].ToString().Trim());
            string shdon2 = row["so_ct_hddt"].ToString().Trim();
            string partern = row["mau_hddt"].ToString().Trim();
            string seri = row["so_seri_hddt"].ToString().Trim();
            string sdate = DateTime.Parse(row["ngay_ct"].ToString().Trim()).ToString("yyyyMMddHHmmss");
            // Partner 5 is given a one-row key table of pattern, serial, number and stt_rec; the
            // other partners get the number, pattern and serial as separate strings.
            if (FA11Einvoice.EInfo.Partner == 5)
            {
                DataSet dsInvKeys = new DataSet();
                DataTable dtInvKeys = new DataTable();
                dtInvKeys.Columns.Add("mau_hddt", typeof(string));
                dtInvKeys.Columns.Add("so_seri_hddt", typeof(string));
                dtInvKeys.Columns.Add("so_ct_hddt", typeof(string));
                dtInvKeys.Columns.Add("stt_rec", typeof(string));
                DataRow invKeysItem = dtInvKeys.NewRow();
                invKeysItem["mau_hddt"] = row["mau_hddt"];
                invKeysItem["so_seri_hddt"] = row["so_seri_hddt"];
                invKeysItem["so_ct_hddt"] = row["so_ct_hddt"];
                invKeysItem["stt_rec"] = row["stt_rec"];
                dtInvKeys.Rows.Add(invKeysItem);
                dtInvKeys.AcceptChanges();
                dsInvKeys.Tables.Add(dtInvKeys);
                dsInvKeys.AcceptChanges();

                p_ret = EInvoice.EIDownloadInv2(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService,
                            string.Empty, FA11Einvoice.EInfo.urlPortalService, ivoice.stt_rec, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass,
                            FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, shdon, ivoice.ma_hddt, "", Type_HD, dsInvKeys);
            }
            else
            {
                p_ret = EInvoice.EIDownloadInv(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService,
                            string.Empty, FA11Einvoice.EInfo.urlPortalService, ivoice.stt_rec, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass,
                            FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, shdon, ivoice.ma_hddt, "", Type_HD, shdon2, partern, seri);
            }
            // An empty result or "OK" counts as success; any other text is shown in brackets.
            if (p_ret != string.Empty && p_ret != "OK")
                ExMessageBox.Show(50, SysObj, "[" + p_ret + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Partners other than 5, 6 and 7 open a lookup URL in the default browser. Partners 5, 6
        /// and 7 call the e-invoice library with a key table.
        /// </summary>
        private static void btnSearch_click(object sender, EventArgs e)
        {
            if (FA11Einvoice.EInfo.Partner != 6 && FA11Einvoice.EInfo.Partner != 7 && FA11Einvoice.EInfo.Partner != 5)
            {
                if (oBrowse.ActiveRecord == null) return;
                if (ivoice == null) return;
                //Load link tra cuu
                DataRecord dataRecord = (oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord);
                string ma_ct = "";
                if (dataRecord != null)
                    ma_ct = dataRecord.Cells["ma_ct"].Value.ToString().Trim();
                // Without a cached stt_rec the handler returns. An empty ten_cty also returns,
                // except for PXV and PXE rows.
                if (string.IsNullOrEmpty(ivoice.stt_rec) || (string.IsNullOrEmpty(ivoice.ten_cty) && (!ma_ct.Equals("PXV") && !ma_ct.Equals("PXE"))))
                    return;
                
                string noidungip = "";
                // The lookup URL comes from the M_LINK_TRACUUHD system variable and the key from
                // dmisk.keysearch. A URL "u" and key "k" open "u?c=k", and nothing opens when the
                // key is empty.
                noidungip = SysObj.ExcuteScalar(new SqlCommand("SELECT value FROM sysvar WHERE name = 'M_LINK_TRACUUHD'")).ToString();
                //Lấy keysearch từ bảng dmisk
                SqlCommand cmd = new SqlCommand("SELECT * FROM dmisk WHERE stt_rec = @stt_rec");
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char).Value = ivoice.stt_rec;
                DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                if (dt.Rows.Count > 0)
                {
                    string key = dt.Rows[0]["keysearch"].ToString().Trim();
                    if (!string.IsNullOrEmpty(key))
                        System.Diagnostics.Process.Start(string.Format("{0}?c={1}", noidungip, key));
                }
            }
            else
            {
                LoadEinvInfo();
                string p_ret = string.Empty;
                DataRow row = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
                // The number is prefixed with the cached ten_cty: ten_cty "ABC" and number
                // "0000123" give "ABC0000123".
                string shdon = string.Format("{0}{1}", ivoice.ten_cty, row["so_ct_hddt"].ToString().Trim());

                // Bảng khóa hóa đơn cần tra cứu
                DataSet dsInvKeys = new DataSet();
                DataTable dtInvKeys = new DataTable();
                dtInvKeys.Columns.Add("mau_hddt", typeof(string));
                dtInvKeys.Columns.Add("so_seri_hddt", typeof(string));
                dtInvKeys.Columns.Add("so_ct_hddt", typeof(string));
                dtInvKeys.Columns.Add("stt_rec", typeof(string));
                dtInvKeys.Columns.Add("ma_hddt", typeof(string));
                DataRow invKeysItem = dtInvKeys.NewRow();
                invKeysItem["mau_hddt"] = row["mau_hddt"];
                invKeysItem["so_seri_hddt"] = row["so_seri_hddt"];
                invKeysItem["so_ct_hddt"] = row["so_ct_hddt"];
                invKeysItem["stt_rec"] = row["stt_rec"];
                invKeysItem["ma_hddt"] = row["ma_hddt"];
                dtInvKeys.Rows.Add(invKeysItem);
                dtInvKeys.AcceptChanges();
                dsInvKeys.Tables.Add(dtInvKeys);
                dsInvKeys.AcceptChanges();

                // Partner 5 uses EIDownloadInv3 with "-" as the path argument, partner 7 uses
                // EIDownloadInv2 with the key table plus number, date and serial, and partner 6
                // uses the plain EIDownloadInv2 form.
                if (FA11Einvoice.EInfo.Partner == 5 || FA11Einvoice.EInfo.Partner == 7)
                {
                    string shdon2 = row["so_ct_hddt"].ToString().Trim();
                    string seri = row["so_seri_hddt"].ToString().Trim();
                    string sdate = DateTime.Parse(row["ngay_ct"].ToString().Trim()).ToString("yyyyMMddHHmmss");
                    if (FA11Einvoice.EInfo.Partner == 5)
                        p_ret = EInvoice.EIDownloadInv3(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService,
                            string.Empty, FA11Einvoice.EInfo.urlPortalService, ivoice.stt_rec, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass,
                            FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, shdon, ivoice.ma_hddt, "-", Type_HD, shdon2, "", seri, sdate);
                    else
                        p_ret = EInvoice.EIDownloadInv2(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService,
                            string.Empty, FA11Einvoice.EInfo.urlPortalService, ivoice.stt_rec, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass,
                            FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, shdon, ivoice.ma_hddt, "", Type_HD, dsInvKeys, shdon2, sdate, seri);
                }
                else
                {
                    p_ret = EInvoice.EIDownloadInv2(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService,
                            string.Empty, FA11Einvoice.EInfo.urlPortalService, ivoice.stt_rec, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass,
                            FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, shdon, ivoice.ma_hddt, "", Type_HD, dsInvKeys);
                }
            }
        }

        /// <summary>
        /// Converts the active invoice to paper form. When convert_hddt is "1" it offers a reprint;
        /// otherwise FrmConv supplies an output path. Partner 5 is refused in both paths.
        /// </summary>
        private static void btnDownloadConv_click(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            if (ivoice == null) return;
            if (string.IsNullOrEmpty(ivoice.stt_rec)) return;
            LoadEinvInfo();

            // ---------------------
            string sd_token = string.Empty;
            sd_token = (string)SysObj.GetOption("M_SD_TOKEN");
            string p_ret = string.Empty;
            // lấy số seri hóa đơn
            DataRow row = (oBrowse.ActiveRecord.DataItem as DataRowView).Row;
            string shdon = string.Format("{0}", row["so_ct_hddt"].ToString().Trim());
            string shdon2 = row["so_ct_hddt"].ToString().Trim();
            string partern = row["mau_hddt"].ToString().Trim();
            string seri = row["so_seri_hddt"].ToString().Trim();
            string sdate = DateTime.Parse(row["ngay_ct"].ToString().Trim()).ToString("yyyyMMddHHmmss");
            // convert_hddt comes from the active row, or from DanhDauHDSyvarioDoi after a
            // conversion, so a second click in the same session takes this branch.
            if (convert_hddt.Equals("1"))
            {
                if (ExMessageBox.Show(693, SysObj, "Hóa đơn đã được chuyển đổi, cần in lại?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    if (FA11Einvoice.EInfo.Partner == 5)
                    {
                        ExMessageBox.Show(44412, SysObj, "M-invoice phiên bản mới chưa hỗ trợ chuyển đổi hóa đơn giấy!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    else
                    {
                        if (FA11Einvoice.EInfo.Partner == 1)
                        {
                            string stt_rec = ivoice.stt_rec;
                            string MA_HOA_VPNT = SysObj.GetSysVar("M_MA_HOA_VPNT").ToString().Trim();
                            // For partner 1 with M_MA_HOA_VPNT "1", stt_rec is replaced by the
                            // keysearch that a stored procedure returns; the procedure must return
                            // at least one row.
                            if (MA_HOA_VPNT.Equals("1"))
                            {
                                SqlCommand dtRun = new SqlCommand("EXEC SearchKeyVNPT @stt_rec");
                                dtRun.Parameters.Add("@stt_rec", SqlDbType.Char).Value = stt_rec;
                                DataSet dt = SysObj.ExcuteReader(dtRun);
                                stt_rec = dt.Tables[0].Rows[0]["keysearch"].ToString().Trim();
                            }

                            p_ret = EInvoice.EIDownloadInv(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService,
                            string.Empty, FA11Einvoice.EInfo.urlPortalService, stt_rec, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass,
                            FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, shdon, ivoice.ma_hddt, "-", Type_HD);
                        }
                        else if (FA11Einvoice.EInfo.Partner == 7)
                        {
                            p_ret = EInvoice.EIDownloadInv3(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService,
                            string.Empty, FA11Einvoice.EInfo.urlPortalService, ivoice.stt_rec, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass,
                            FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, shdon, ivoice.ma_hddt, "", Type_HD, shdon2, partern, seri, sdate);
                        }
                        else
                        {
                            p_ret = EInvoice.EIDownloadInv(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService,
                            string.Empty, FA11Einvoice.EInfo.urlPortalService, ivoice.stt_rec, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass,
                            FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, shdon, ivoice.ma_hddt, "-", Type_HD);
                        }
                        if (p_ret != string.Empty && p_ret != "OK")
                        {
                            ExMessageBox.Show(50, SysObj, "[" + p_ret + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                }
            }
            else
            {
                FrmConv f = new FrmConv();
                // A dialog result other than true cancels; the text of txtPath is passed as the
                // target path.
                if (f.ShowDialog() != true) return;
                if(FA11Einvoice.EInfo.Partner == 5)
                {
                    ExMessageBox.Show(44412, SysObj, "M-invoice phiên bản mới chưa hỗ trợ chuyển đổi hóa đơn giấy!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (FA11Einvoice.EInfo.Partner == 7)
                {
                    p_ret = EInvoice.EIDownloadInv3(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService,
                            string.Empty, FA11Einvoice.EInfo.urlPortalService, ivoice.stt_rec, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass,
                            FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, shdon, ivoice.ma_hddt, f.txtPath.Text.Trim(), Type_HD, shdon2, partern, seri, sdate);
                }
                else
                {
                    p_ret = EInvoice.EIDownloadInv(FA11Einvoice.EInfo.Partner, FA11Einvoice.EInfo.proxyServer, FA11Einvoice.EInfo.urlService,
                            string.Empty, FA11Einvoice.EInfo.urlPortalService, ivoice.stt_rec, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass,
                            FA11Einvoice.EInfo.username, FA11Einvoice.EInfo.password, shdon, ivoice.ma_hddt, f.txtPath.Text.Trim(), Type_HD);
                    if (p_ret != string.Empty && p_ret != "OK")
                        ExMessageBox.Show(50, SysObj, "[" + p_ret + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Records that an invoice was converted: it sets the shared flag to "1", stores it through
        /// UpdateConvertHDDT and writes it into the active grid row.
        /// </summary>
        public static void DanhDauHDSyvarioDoi(string ma_ct, string stt_rec)
        {
            // Setting the static flag first means the convert button offers a reprint even before
            // another row is activated.
            convert_hddt = "1";
            SqlCommand cmd = new SqlCommand("UpdateConvertHDDT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            cmd.Parameters.Add("@convert_hddt", SqlDbType.Char).Value = convert_hddt;
            SysObj.ExcuteNonQuery(cmd);

            // The view row is written only when FromCell finds a presenter for the cell. The row
            // is located by the active record's data item.
            if (oBrowse.ActiveRecord != null && oBrowse.ActiveRecord.RecordType == RecordType.DataRecord)
            {
                CellValuePresenter p = CellValuePresenter.FromCell(oBrowse.ActiveRecord.Cells["convert_hddt"]);
                if (p != null)
                {
                    int i = 0;
                    i = oBrowse.ActiveRecord.Index;
                    (oBrowse.ActiveRecord.DataItem as DataRowView)["convert_hddt"] = convert_hddt;
                }
            }
        }

        /// <summary>
        /// Sends the issue e-mail again. A non-empty address list from FrmReMail goes through
        /// EIRemailNew as a key/email table; otherwise partners 4 and 7 use their own calls.
        /// </summary>
        private static void btnRemail_click(object sender, EventArgs e)
        {
            if (ivoice == null) return;
            if (string.IsNullOrEmpty(ivoice.stt_rec)) return;
            LoadEinvInfo();

            // ---------------------
            string p_ret = string.Empty;
            FrmReMail f = new FrmReMail(FA11Einvoice.EInfo.Partner);
            if (f.ShowDialog() != true) return;
            
            //Remail ContEasy
            if(!string.IsNullOrEmpty(f.email_list))
            {
                DataSet ds = new DataSet();
                DataTable dt = new DataTable();
                dt.Columns.Add("key");
                dt.Columns.Add("email");
                DataRow dt_row = dt.NewRow();
                dt_row["key"] = ivoice.stt_rec;
                dt_row["email"] = f.email_list;
                dt.Rows.Add(dt_row);
                ds.Tables.Add(dt);

                p_ret = FInvoice.EIRemailNew(ds, Type_HD);
            }
            else
            {
                if (FA11Einvoice.EInfo.Partner == 4) // Contactor
                    p_ret = FInvoice.EIRemail(ivoice.stt_rec, Type_HD);
                if (FA11Einvoice.EInfo.Partner == 7) // Sinvoice
                    p_ret = SInvoice.ReEmail(FA11Einvoice.EInfo.urlPortalService, FA11Einvoice.EInfo.serviceUser, FA11Einvoice.EInfo.servicePass, ivoice.stt_rec);
            }
           

            // For partners other than 4 and 7 with no address list, p_ret stays empty and the
            // success message is shown.
            if (p_ret != string.Empty && p_ret != "OK")
                ExMessageBox.Show(50, SysObj, "[" + p_ret + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            else
            {
                ExMessageBox.Show(5120, SysObj, "Đã gửi lại e-mail thông báo phát hành hóa đơn cho người mua!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        #endregion "done btnDownload"

        /// <summary>
        /// Runs on each record activation in the main grid. It caches the row in ivoice and
        /// _info_kylai, reloads the account for the row's unit and sets the toolbar buttons by
        /// status and partner.
        /// </summary>
        private static void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            // Ignores group rows, records from another presenter and records with no data item.
            if (record == null || record.DataPresenter != oBrowse.frmBrw.oBrowse || record.DataItem == null) return;

            // M_DVCS is set before LoadEinvInfo so that Partner below reflects this row's unit.
            M_DVCS = record.Cells["ma_dvcs"].Value.ToString().Trim();
            LoadEinvInfo();

            string trangthai = record.Cells["tinh_trang_hddt"].Value.ToString();
            //Kiem tra tinh_trang de kich hoat button
            ivoice.stt_rec = record.Cells["stt_rec"].Value.ToString().Trim();
            ivoice.ma_hddt = record.Cells["ma_hddt"].Value.ToString().Trim();
            convert_hddt = record.Cells["convert_hddt"].Value.ToString().Trim();
            try
            {
                // A missing or failing ma_kh leaves ten_cty as it was, because the exception is
                // swallowed.
                ivoice.ten_cty = SysFunc.Cat_Dau(record.Cells["ma_kh"].Value.ToString()).Trim();
            }
            catch (Exception)
            {
            }

            // A new snapshot is made each time, so ky_lai never sees fields left over from an
            // earlier row.
            _info_kylai = new info_kylai();
            _info_kylai.stt_rec = record.Cells["stt_rec"].Value.ToString().Trim();
            _info_kylai.ma_ct = record.Cells["ma_ct"].Value.ToString().Trim();
            _info_kylai.ma_qs = record.Cells["ma_qs"].Value.ToString().Trim();
            _info_kylai.ma_dvcs = record.Cells["ma_dvcs"].Value.ToString().Trim();
            _info_kylai.pattern = record.Cells["mau_hddt"].Value.ToString().Trim();
            _info_kylai.so_seri = record.Cells["so_seri"].Value.ToString().Trim();
            _info_kylai.so_ct = record.Cells["so_ct"].Value.ToString().Trim();
            // int.Parse needs a numeric status; a non-numeric value throws out of the handler.
            _info_kylai.tinh_trang_hddt = int.Parse(record.Cells["tinh_trang_hddt"].Value.ToString().Trim());

            if (tb != null)
            {
                // indexDown - 1 is position 4, which is filled by the first insert in LoadData.
                Button btnDown = tb.Items[indexDown - 1] as Button;
                if (btnDown != null)
                {
                    // Partner 6 always disables it; other partners enable it for any status except
                    // "0".
                    if (FA11Einvoice.EInfo.Partner == 6)
                        btnDown.IsEnabled = false;
                    else
                    {
                        // Cho tải file XML sau khi đã ban hành hóa đơn // Sửa luôn phần partner 1
                        if (trangthai != "0")
                            btnDown.IsEnabled = true;
                        else
                            btnDown.IsEnabled = false;
                    }
                    
                }

                Button btnView = tb.Items[indexDown] as Button;
                if (btnView != null)
                {
                    // Statuses 2, 3, 4 and 9 enable the button at indexDown only for partners 0,
                    // 4, 5, 6 and 7. Otherwise both the button and isPDF are cleared, and LoadData
                    // reuses isPDF after a reload.
                    if (trangthai.Equals("2") || trangthai.Equals("3") || trangthai.Equals("4") || trangthai.Equals("9"))
                    {
                        isPDF = true;
                        if (FA11Einvoice.EInfo.Partner == 0 || FA11Einvoice.EInfo.Partner == 4 || FA11Einvoice.EInfo.Partner == 6 || FA11Einvoice.EInfo.Partner == 7 || FA11Einvoice.EInfo.Partner == 5)
                            btnView.IsEnabled = true;
                        else
                            btnView.IsEnabled = isPDF = false;

                    }
                    else
                        btnView.IsEnabled = isPDF = false;
                }

                if (FA11Einvoice.EInfo.Partner == 6)
                {
                    Button btnConv = tb.Items[indexDown + 1] as Button;
                    if (btnConv != null)
                        btnConv.IsEnabled = false;
                }

                // Partner 4 enables convert for statuses 2, 3, 4 and 9 and re-mail for 2, 3 and 4
                // only.
                if (FA11Einvoice.EInfo.Partner == 4)
                {
                    Button btnConv = tb.Items[indexDown + 1] as Button;
                    if (btnConv != null)
                    {
                        if (trangthai.Equals("2") || trangthai.Equals("3") || trangthai.Equals("4") || trangthai.Equals("9"))
                            btnConv.IsEnabled = true;
                        else
                            btnConv.IsEnabled = false;
                    }
                    Button btnRemail = tb.Items[indexDown + 2] as Button;
                    if (btnConv != null)
                    {
                        if (trangthai.Equals("2") || trangthai.Equals("3") || trangthai.Equals("4"))
                            btnRemail.IsEnabled = true;
                        else
                            btnRemail.IsEnabled = false;
                    }
                }
                else
                {
                    // Every partner other than 4 first disables re-mail; the partner 7 block below
                    // may enable it again, so the two blocks must stay in this order.
                    Button btnRemail = tb.Items[indexDown + 2] as Button;
                    btnRemail.IsEnabled = false;
                }

                if (FA11Einvoice.EInfo.Partner == 7)
                {
                    Button btnConv = tb.Items[indexDown + 1] as Button;
                    if (btnConv != null)
                    {
                        if (trangthai.Equals("2") || trangthai.Equals("3") || trangthai.Equals("4") || trangthai.Equals("9"))
                            btnConv.IsEnabled = true;
                        else
                            btnConv.IsEnabled = false;
                    }
                    Button btnRemail = tb.Items[indexDown + 2] as Button;
                    if (btnRemail != null)
                    {
                        if (trangthai.Equals("2") || trangthai.Equals("3") || trangthai.Equals("4"))
                            btnRemail.IsEnabled = true;
                        else
                            btnRemail.IsEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the browse column string for the language and report kind. Kind 0 also marks the
        /// currency columns with ":IV", kind 1 is returned unchanged, and any other kind gives "".
        /// </summary>
        public static String GetTableShow(int KindReport)
        {
            string temp = string.Empty;
            switch (strLan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            temp = EditMaNTFields(CommandInfo["Vbrowse1"].ToString());
                            break;
                        case 1:
                            temp = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            temp = EditMaNTFields(CommandInfo["Ebrowse1"].ToString());
                            break;
                        case 1:
                            temp = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return temp;
        }

        /// <summary>
        /// Same entry rule as SetHiddenFields but with the fixed list ma_nt and t_tt_nt. Example:
        /// "ma_nt:60" becomes "ma_nt:60:IV".
        /// </summary>
        public static String EditMaNTFields(string values)
        {
            string[] listValues = values.Split(';').Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(new char[] { ':' });
                if (hiddenMaNTFields.Any(a => a == properties[0]))
                    return x + ":IV"; // Hidden column/field
                else
                    return x; // Show
            }).ToArray();
            return String.Join(";", listValues);
        }

        #region Button tabs & keyup event
        /// <summary>
        /// Reloads with the filter form's current values and report kind, then activates and
        /// focuses the first record when any exist.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();
            // isFirstLoad false sends LoadData down the path that reuses the existing window
            // instead of opening a new one.
            LoadData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, _frmLoc.ma_ct_filter, int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
            if (oBrowse.DataGrid.Records.Count > 0)
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                oBrowse.DataGrid.Focus();
            }
        }

        /// <summary>
        /// Shows the filter form again in reload mode. Its close is cancelled and turned into a
        /// hide, so the same form instance stays usable.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
                {
                    ee.Cancel = true;
                    _frmLoc.Visibility = Visibility.Hidden;
                });
        }
        #endregion Xong button tabs & keyup event

        /// <summary>
        /// Returns the currency table with two extra constant columns: ma_nt0, the base currency
        /// option, and read_num_type, the M_READ_NUM option. The copy is named TableNTInfo for the
        /// re-sign data set.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand cmd2 = new SqlCommand();
            cmd2.CommandText = "Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt";
            cmd2.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            cmd2.Parameters.Add("@Type", SqlDbType.Char, 1).Value = SysObj.GetOption("M_READ_NUM");
            DataTable dt = (DataTable)SysObj.ExcuteReader(cmd2).Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            return dt;
        }

        /// <summary>
        /// Returns the result of CheckEditVoucher for codes in DanhSach and, when that is still 0,
        /// of CheckEditVouchertt for codes in DanhSachDT. ky_lai treats 1 as already paid.
        /// </summary>
        public static int CheckPhanBo(string stt_rec, string mct)
        {
            int retVal = 0;
            string ma_ct = mct;
            string DanhSach = "PN1;PN9;HD9;PN2;PN6;HD1;HD2;HD6;PC1;BN1;PT1;BC1;PNG;PNA;PNB;PNC;HDM;HDA;HDB;HDX;PXF;PNF;HD5";
            string DanhSachDT = "HD3;HD4;PN9;HD9;PC1;BN1;PT1;BC1;PXF";

            // Membership uses String.Contains on the ';'-joined text, so any substring of the list
            // matches. "HD1" runs the first check, and "HD3" skips it.
            if (DanhSach.Contains(ma_ct))
            {
                SqlCommand cmdDB = new SqlCommand("exec [dbo].[CheckEditVoucher] @stt_rec");
                cmdDB.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                // The cast needs the procedure to return an int scalar.
                retVal = (int)SysObj.ExcuteScalar(cmdDB);
            }

            // Codes in both lists, such as PC1, run the second check only when the first returned
            // 0.
            if (DanhSachDT.Contains(ma_ct) && retVal == 0)
            {
                SqlCommand cmdDB = new SqlCommand("exec [dbo].[CheckEditVouchertt] @stt_rec");
                cmdDB.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                retVal = (int)SysObj.ExcuteScalar(cmdDB);
            }

            return retVal;
        }
    }
}

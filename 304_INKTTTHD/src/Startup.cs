/*
 * Loads documents through a stored procedure named in the menu's command record and shows them in
 * a read-only browse grid. It then writes back each document's electronic invoice status, as
 * returned by an invoice service. Run reads system options and the command record, then opens the
 * FormLoc filter dialog. LoadData with isFirstLoad true builds the shared SqlCommand, the merged
 * tbDetail table, the grid and the update button, and later calls with false reuse all of them.
 * The update button loads account settings, and Update has checkDataAndUpdate query the service
 * into tbDetailFix before it writes the rows and the grid reloads. All state is static, so the
 * first load must precede any reload or update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using FastEInvoiceService;
using FA11Einvoice;
using SmErrorLib;
using Infragistics.Windows.DataPresenter;

namespace INKTTTHD
{
    /// <summary>
    /// Entry point for the INKTTTHD menu command. The class shares every piece of working state
    /// through static fields between Run, LoadData and the event handlers.
    /// </summary>
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Browse window created on the first load. Reloads, the Ctrl+R and Ctrl+L handlers and the
        /// update button all act on this same instance.
        /// </summary>
        private static FormBrowse oBrowse = null;
        /// <summary>
        /// Menu command record. Run fills it, and it supplies the store_proc name, the bar/bar2
        /// titles and the Vbrowse/Ebrowse column layouts; it must be set before LoadData or
        /// GetTableShow runs.
        /// </summary>
        private static DataRow CommandInfo;

        /// <summary>
        /// Merged, sorted result of all document codes. The grid is bound to its DefaultView, and
        /// updateData looks rows up in it by stt_rec to recover each row's ma_ct.
        /// </summary>
        private static DataTable tbDetail = null;
        /// <summary>
        /// Second table returned by EIGetListInv, replaced on every successful checkDataAndUpdate.
        /// Update gives its rows the service status and gives every other row status "0".
        /// </summary>
        private static DataTable tbDetailFix;
        private static SqlCommand cmd = new SqlCommand();
        private static FormLoc _frmLoc;
        /// <summary>
        /// Read from option M_SD_TOKEN. When Partner is 1, "0" re-encodes the stored passwords and
        /// "1" swaps the service and login credentials.
        /// </summary>
        private static string M_SD_TOKEN = string.Empty;
        public static string M_MA_DVCS = string.Empty;
        private static ToolBar ToolBar = null;
        private static ToolBarButton btnUpdate;
        public static DateTime M_ngay_ct0;
        public static Int32 M_USER_ID;
        public static string M_ma_nt0;
        public static string strLan = string.Empty;
        public static string _Para = string.Empty;
        /// <summary>
        /// Default comma-separated list of document codes used when LoadData gets an empty ma_ct.
        /// LoadData runs the procedure once for each code in the list, so this value gives three
        /// runs.
        /// </summary>
        public static string DS_MA_CT_SDHD = "PXD,PXV,PXE";
        /// <summary>
        /// Invoice type passed as the last argument of every EIGetListInv call.
        /// </summary>
        public static string Type_HD = "ISSUE";
        /// <summary>
        /// Reads options and the command record, then shows the filter dialog modally. Whether the
        /// dialog closes normally or an exception is caught and shown, the process then exits with
        /// code 0. M_USER_ID goes through Convert.ToInt16, so a user_id above 32767 throws
        /// OverflowException, which lands in the catch.
        /// </summary>
        public override void Run()
        {
            Namespace = "INKTTTHD";

            try
            {
                DateTime dt_now1 = DateTime.Now;
                    M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                    M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

                    // If no command record comes back, the dialog is skipped and the method falls
                    // straight through to the exit.
                    CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // strLan, upper-cased here, is what GetTableShow switches on. Titles and button
                // text use M_LAN instead.
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                    M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");

                if (CommandInfo != null)
                    {
                        _Para = CommandInfo["parameter"].ToString();
                        _frmLoc = new FormLoc();
                        // Title comes from bar when M_LAN is "V" and from bar2 otherwise.
                        _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                        DateTime dt_now2 = DateTime.Now;

                        _frmLoc.ShowDialog();
                    }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            // Runs after the try/catch in every case, so closing the filter dialog ends the whole
            // process.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Fills tbDetail and either builds the browse window (isFirstLoad true) or rebinds the
        /// existing one (false). Both branches run the same query loop, customer filtering, sorting
        /// and numbering. StartDate and EndDate are not read; the dates reach the query only
        /// through filter. Exceptions are logged and the method returns, leaving earlier state as
        /// it was.
        /// </summary>
        public static void LoadData(bool isFirstLoad, object StartDate, object EndDate, string filter, string ma_ct, int KindReport)
        {
            // Keeps the caller's code before the empty default is applied. The PXD/PXE/PXV checks
            // below therefore only fire when the caller picked a single code: with ma_ct "" the
            // loop runs all three codes, but cusCode stays "".
            string cusCode = ma_ct;
            try
            {
                if (ma_ct == "") ma_ct = DS_MA_CT_SDHD;
                    if (isFirstLoad)
                    {
                        btnUpdate = new ToolBarButton();
                        cmd = new SqlCommand();
                        // The procedure name is concatenated from the command record, while the
                        // code and filter go in as parameters.
                        cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @ma_ct, @PhFilter";
                        cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                        cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
                        // With a customer code typed and PXE or PXV chosen alone, the condition "
                        // AND 1 = 0" is appended to the filter sent to the procedure.
                        if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text) && (cusCode.Equals("PXE") || cusCode.Equals("PXV")))
                        {
                            filter += " AND 1 = 0";
                            cmd.Parameters["@PhFilter"].Value = filter;
                        }

                        // Runs the procedure once per code. For example, "PXD,PXV,PXE" gives three
                        // executions whose results are merged.
                        string[] tables = ma_ct.Split(',');
                        string originFilter = filter;
                        bool isChangeFilter = false;
                        foreach (string table in tables)
                        {
                            cmd.Parameters["@ma_ct"].Value = table;
                            isChangeFilter = false;
                            // Only for PXD, a typed customer code adds a prefix match with single
                            // quotes doubled. For example, AB becomes " AND ma_kh Like 'AB%'".
                            if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text) && table.Equals("PXD"))
                            {
                                filter += " AND ma_kh Like '" + _frmLoc.txtMaKhach.Text.Replace("'", "''") + "%'";
                                cmd.Parameters["@PhFilter"].Value = filter;
                                isChangeFilter = true;
                            }

                            DataTable _tbDetail = SysObj.ExcuteReader(cmd).Tables[0];

                            // Restores the unmodified filter so the next code in the loop does not
                            // inherit the PXD-only condition.
                            if (isChangeFilter)
                            {
                                filter = originFilter;
                                cmd.Parameters["@PhFilter"].Value = filter;
                            }

                            // tbDetail is null only on the first ever load, so the first result is
                            // copied and later results go through MergeDataTable.
                            if (tbDetail == null)
                                tbDetail = _tbDetail.Copy();
                            else
                                tbDetail = CALMEVIA.CALMEVIA.MergeDataTable(tbDetail, _tbDetail);
                        }

                        // Narrows the merged rows to an exact, trimmed ma_kh match when that
                        // column exists. ToTable replaces tbDetail with a filtered copy whose own
                        // DefaultView has no row filter.
                        if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text.Trim()))
                        {
                            if (tbDetail.Columns.Contains("ma_kh"))
                            {
                                tbDetail.DefaultView.RowFilter = "ma_kh = '" + _frmLoc.txtMaKhach.Text.Trim().Replace("'", "''") + "'";
                                tbDetail = tbDetail.DefaultView.ToTable();
                            }
                        }

                        // Numbers stt in the sorted view's order (ngay_ct, then so_ct), so the
                        // earliest row gets 1. Looping to Rows.Count is valid because the view
                        // carries no row filter here, making its count equal the row count. The
                        // table must contain ngay_ct, so_ct and stt columns.
                        tbDetail.AcceptChanges();
                        tbDetail.DefaultView.Sort = "ngay_ct, so_ct";
                        for (int i = 0; i < tbDetail.Rows.Count; i++)
                        {
                            tbDetail.DefaultView[i]["stt"] = i + 1;
                        }
                        tbDetail.AcceptChanges();
                        tbDetail.TableName = "tbDetail";

                        // Picks the column layout for the chosen report kind. For a single PXD,
                        // PXE or PXV code, CustBrowse then drops the fields that do not apply to
                        // it.
                        string table_show = GetTableShow(KindReport);
                        if (cusCode == "PXD" || cusCode == "PXE" || cusCode == "PXV") table_show = CustBrowse(table_show, cusCode);

                        // The grid is bound to the sorted view, so it shows rows in the same order
                        // as their stt numbers.
                        oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, table_show);

                        // Ctrl+R reloads with the current filter values, and Ctrl+L returns to the
                        // filter form. Both are wired with the same delegate type.
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                        (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;
                        (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as Button).Visibility = Visibility.Collapsed;

                        btnUpdate.Text = M_LAN.Equals("V") ? "Cập nhật trạng thái c.từ" : "Update electronic invoice status";
                        btnUpdate.Name = "btnUpdate";
                        btnUpdate.ImagePath = "Images\\Edit.png";
                        btnUpdate.BorderBrush = null;
                        btnUpdate.Click += new RoutedEventHandler(btnUpdate_Click);

                        // The button is inserted at index 3 of tbReport. oBrowse_CTRL_R later
                        // reads Items[3] as this button, so the position must stay in step with
                        // it.
                        ToolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                        if (ToolBar != null)
                        {
                            ToolBar.Items.Insert(3, btnUpdate);
                        }
                    }
                    else
                    {
                        // Tao bang tam
                        tbDetail = new DataTable();

                        // Reuses the first load's command. If no first load has run, the name
                        // lookup throws, and the catch logs the exception.
                        cmd.Parameters["@PhFilter"].Value = filter;
                        if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text) && (cusCode.Equals("PXE") || cusCode.Equals("PXV")))
                        {
                            filter += " AND 1 = 0";
                            cmd.Parameters["@PhFilter"].Value = filter;
                        }

                        string[] tables = ma_ct.Split(',');
                        string originFilter = filter;
                        bool isChangeFilter = false;
                        foreach (string table in tables)
                        {
                            cmd.Parameters["@ma_ct"].Value = table;
                            isChangeFilter = false;
                            if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text) && table.Equals("PXD"))
                            {
                                filter += " AND ma_kh Like '" + _frmLoc.txtMaKhach.Text.Replace("'", "''") + "%'";
                                cmd.Parameters["@PhFilter"].Value = filter;
                                isChangeFilter = true;
                            }

                            DataTable _tbDetail = SysObj.ExcuteReader(cmd).Tables[0];

                            if (isChangeFilter)
                            {
                                filter = originFilter;
                                cmd.Parameters["@PhFilter"].Value = filter;
                            }

                            if (tbDetail == null)
                                tbDetail = _tbDetail.Copy();
                            else
                                tbDetail = CALMEVIA.CALMEVIA.MergeDataTable(tbDetail, _tbDetail);
                        }

                        if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text.Trim()))
                        {
                            if (tbDetail.Columns.Contains("ma_kh"))
                            {
                                tbDetail.DefaultView.RowFilter = "ma_kh = '" + _frmLoc.txtMaKhach.Text.Trim().Replace("'", "''") + "'";
                                tbDetail = tbDetail.DefaultView.ToTable();
                            }
                        }

                        tbDetail.AcceptChanges();
                        tbDetail.DefaultView.Sort = "ngay_ct, so_ct";
                        for (int i = 0; i < tbDetail.Rows.Count; i++)
                        {
                            tbDetail.DefaultView[i]["stt"] = i + 1;
                        }
                        tbDetail.AcceptChanges();
                        tbDetail.TableName = "tbDetail";

                        // Discards the old field layouts and builds a new one from table_show and
                        // the new table, so columns follow the current report kind and code.
                        oBrowse.DataGrid.FieldLayouts.Clear();

                        string table_show = GetTableShow(KindReport);
                        if (cusCode == "PXD" || cusCode == "PXE" || cusCode == "PXV") table_show = CustBrowse(table_show, cusCode);

                        FieldLayout lty = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, table_show, tbDetail);
                        oBrowse.DataGrid.FieldLayouts.Add(lty);

                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, table_show);
                        oBrowse.DataGrid.DataSource = tbDetail.DefaultView;

                        oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
                        // Clears the old summary definitions before UpdateSumaryFields rebuilds
                        // them for the new data.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                    }

                    // The update button is enabled only when rows are loaded, which matches the
                    // empty-table return at the top of btnUpdate_Click.
                    if (tbDetail.Rows.Count > 0) btnUpdate.IsEnabled = true; else btnUpdate.IsEnabled = false;
                    // Only the first load shows the browse window, modally, and shuts the
                    // application down once it closes.
                    if (isFirstLoad)
                    {
                        oBrowse.frmBrw.LanguageID = "INKTTTHD_1";
                        oBrowse.ShowDialog();
                        Application.Current.Shutdown();
                    }
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); return; }
        }

        /// <summary>
        /// Takes a layout string of entries like "field:props;field:props" and blanks each entry
        /// whose field name is listed for the code, then collapses the leftover separators. For
        /// PXD, "a:1;ma_khon:2;b:3" becomes "a:1;;b:3" and then "a:1;b:3". For PXE or PXV,
        /// "a:1;ma_kh:2;ten_kh:3;c:4" becomes "a:1;;;c:4" and then "a:1;c:4". Any other code
        /// returns an empty string.
        /// </summary>
        public static string CustBrowse(string browse, string _ma_ct)
        {
            string table_show = "";
            switch (_ma_ct)
            {
                case "PXD":
                    {
                        string[] tab = System.Linq.Enumerable.ToArray(browse.Split(';')
                            .Select(x =>
                            {
                                if (x == "") return x;
                                string[] properties = x.Split(':');
                                // Only the part before the first colon is compared, so field
                                // properties never affect the match.
                                if (fixPXDFields.Any(a => a == properties[0])) return "";
                                return x;
                            }));
                        table_show = string.Join(";", tab);
                        table_show = table_show.Replace(";;", ";");
                        break;
                    }
                case "PXE":
                case "PXV":
                    {
                        string[] tab = System.Linq.Enumerable.ToArray(browse.Split(';')
                            .Select(x =>
                            {
                                if (x == "") return x;
                                string[] properties = x.Split(':');
                                if (fixPXEFields.Any(a => a == properties[0])) return "";
                                return x;
                            }));
                        table_show = string.Join(";", tab);
                        // This branch collapses only runs of three separators, the length left
                        // when two adjacent fields are blanked.
                        table_show = table_show.Replace(";;;", ";");
                        break;
                    }
            }
            return table_show;
        }

        static string[] fixPXDFields = { "ma_khon" };
        static string[] fixPXEFields = { "ma_kh", "ten_kh", "ten_kh2" };
        /// <summary>
        /// Fields that EditMaNTFields marks with an extra ":IV" property in the browse1 layouts.
        /// </summary>
        static string[] hiddenMaNTFields = { "ma_nt", "t_tt_nt" };

        /// <summary>
        /// Does nothing when the grid is empty. For Partner 5, it calls Update once for each row,
        /// passing a one-row copy, so every document gets its own service query. Any other partner
        /// sends the whole table in one call. The grid is then reloaded from the filter form's
        /// current values and a completion message is shown.
        /// </summary>
        private static void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (tbDetail.Rows.Count == 0) return;
            // The early return inside LoadEinvInfo does not stop this handler. Update repeats the
            // same account lookup in checkDataAndUpdate and returns there when no account is
            // found.
            LoadEinvInfo();

            if (EInfo.Partner == 5)  // từng hóa đơn chứng từ
            {
                foreach (DataRow dr in tbDetail.Rows)
                {
                    DataTable tem = new DataTable();
                    // Clone copies only the schema, so each temporary table holds a single copy of
                    // the current row.
                    tem = tbDetail.Clone();
                    tem.Rows.Add(dr.ItemArray);
                    tem.AcceptChanges();

                    Update(tem);
                }
            }
            else
            {
                Update(tbDetail);
            }           

            //load lại bảng sau khi update
            LoadData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _frmLoc.GetFilter(), _frmLoc.ma_ct_filter, Convert.ToInt32(_frmLoc.cbMauBaoCao2.Value.ToString()));

            ExMessageBox.Show(1, SysObj, "Chương trình thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Updates every row of da. Rows the service returned in tbDetailFix get their mapped
        /// status, and the remaining rows get "0". For example, with A, B and C in da and only B
        /// returned, B gets its mapped service status while A and C get "0". When
        /// checkDataAndUpdate fails, nothing is written.
        /// </summary>
        public static void Update(DataTable da)
        {
            List<string> stt_recFix = new List<string>();

            if (checkDataAndUpdate(da) == false) return;

            //dữ liệu fix mã
            if (tbDetailFix != null)
            {
                foreach (DataRow _drw in tbDetailFix.Rows)
                {
                    updateData(_drw, true);
                    // stt_rec in tbDetailFix must be a non-null string for this cast.
                    stt_recFix.Add((string)_drw["stt_rec"]);
                }
            }

            //dữ liệu không fix mã
            DataTable da_clone = da.Copy();
            foreach (string stt_rec in stt_recFix)
            {
                DataRow[] dr = da_clone.Select(String.Format("stt_rec='{0}'", stt_rec));
                foreach (DataRow drow in dr)
                {
                    drow.Delete();
                }
                // AcceptChanges removes the deleted rows, so the loop below only sees rows the
                // service did not return.
                da_clone.AcceptChanges();
            }
            foreach (DataRow _drw in da_clone.Rows)
            {
                updateData(_drw, false);
            }
        }

        /// <summary>
        /// Loads the unit's e-invoice account into EInfo from inforConnectService and shows a
        /// message when none is configured. For Partner 1, token "0" decrypts both passwords with
        /// EInvoiceService and encrypts them again with InvoiceFunc, and token "1" swaps
        /// serviceUser and servicePass with username and password. Other partners keep the values
        /// as loaded.
        /// </summary>
        private static void LoadEinvInfo()
        {
            DataSet ds = new DataSet();
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "EXEC inforConnectService @ma_dvcs";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_MA_DVCS;
            ds = SysObj.ExcuteReader(cmd);

            if (ds.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(3011, SysObj, "Đơn vị [" + M_MA_DVCS + "] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            EInfo.urlFastService = SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
            EInfo.proxyServer = SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
            EInfo.Unit = M_MA_DVCS;
            EInfo.Load(ds); // load thông tin tài khoản Einvoice

            // chuyển đổi Password như bên soạn hóa đơn mã token
            if (M_SD_TOKEN.Equals("0") && EInfo.Partner.Equals(1))
            {
                EInfo.servicePass = EInvoiceService.DecryptString(EInfo.servicePass);
                EInfo.servicePass = InvoiceFunc.Encrypt(EInfo.servicePass);

                EInfo.password = EInvoiceService.DecryptString(EInfo.password);
                EInfo.password = InvoiceFunc.Encrypt(EInfo.password);
            }
            // tra cứu hóa đơn dùng mã token
            if (M_SD_TOKEN.Equals("1") && EInfo.Partner.Equals(1))
            {
                string username = EInfo.serviceUser;
                string password = EInfo.servicePass;

                EInfo.serviceUser = EInfo.username;
                EInfo.servicePass = EInfo.password;

                EInfo.username = username;
                EInfo.password = password;
            }
        }


        /// <summary>
        /// Reloads the account as LoadEinvInfo does, then asks the service for the documents in da.
        /// It returns false when no account exists or the service reports an error. On success, it
        /// stores the service's second table in tbDetailFix. da must have at least one row, because
        /// the template and series are read from Rows[0].
        /// </summary>
        private static bool checkDataAndUpdate(DataTable da)
        {
            DataSet ds = new DataSet();
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "EXEC inforConnectService @ma_dvcs";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_MA_DVCS;
            ds = SysObj.ExcuteReader(cmd);

            if (ds.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(3011, SysObj, "Đơn vị [" + M_MA_DVCS + "] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            EInfo.urlFastService = SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
            EInfo.proxyServer = SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
            EInfo.Unit = M_MA_DVCS;
            EInfo.Load(ds); // load thông tin tài khoản Einvoice

            string mau_hd = da.Rows[0]["mau_hddt"].ToString().Trim();
            string seri = da.Rows[0]["so_seri"].ToString().Trim();

            // chuyển đổi Password như bên soạn hóa đơn mã token
            if (M_SD_TOKEN.Equals("0") && EInfo.Partner.Equals(1))
            {
                EInfo.servicePass = EInvoiceService.DecryptString(EInfo.servicePass);
                EInfo.servicePass = InvoiceFunc.Encrypt(EInfo.servicePass);

                EInfo.password = EInvoiceService.DecryptString(EInfo.password);
                EInfo.password = InvoiceFunc.Encrypt(EInfo.password);
            }
            // tra cứu hóa đơn dùng mã token
            if (M_SD_TOKEN.Equals("1") && EInfo.Partner.Equals(1))
            {
                string username = EInfo.serviceUser;
                string password = EInfo.servicePass;

                EInfo.serviceUser = EInfo.username;
                EInfo.servicePass = EInfo.password;

                EInfo.username = username;
                EInfo.password = password;
            }

            // load mẫu hóa đơn
            SqlCommand cmdMauHoaDon = new SqlCommand("Exec layMauHD @ma_dvcs");
            cmdMauHoaDon.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_MA_DVCS;
            DataTable dtMauHoaDon = SysObj.ExcuteReader(cmdMauHoaDon).Tables[0];
            // The first row of layMauHD overrides the template taken from the data. When that
            // leaves the template empty, the first row's mau_hd column is used instead.
            if (dtMauHoaDon.Rows.Count > 0)
                mau_hd = dtMauHoaDon.Rows[0]["mau_hd"].ToString().Trim();
            if (string.IsNullOrEmpty(mau_hd)) if (da.Rows.Count > 0) mau_hd = da.Rows[0]["mau_hd"].ToString().Trim();

            DataSet _getList = new DataSet();
            // Joins the non-null stt_rec values with ";". For example, rows A, null and B give
            // "A;B".
            string ReferenceIDs = string.Join(";", System.Linq.Enumerable.ToArray(
                                  System.Data.EnumerableRowCollectionExtensions.Where(
                                  DataTableExtensions.AsEnumerable(da).Select(r => r.Field<string>("stt_rec")), r => r != null)));
            _getList = EInvoice.EIGetListInv(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser,
                                                EInfo.servicePass, EInfo.username, EInfo.password,
                                                ReferenceIDs, mau_hd, seri,
                                                DateTime.Parse(_frmLoc.TxtStartDateTime.Value.ToString()).ToString("dd-MM-yyyy"),
                                                DateTime.Parse(_frmLoc.TxtEndDateTime.Value.ToString()).ToString("dd-MM-yyyy"), da, Type_HD);
            // Any row in the first returned table counts as an error. Its second column is shown
            // and nothing is updated.
            if (_getList.Tables[0].Rows.Count > 0)
            {
                ExMessageBox.Show(4195, SysObj, "[" + _getList.Tables[0].Rows[0][1].ToString().Trim() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            tbDetailFix = _getList.Tables[1];
            return true;
        }

        /// <summary>
        /// Writes one document's status through UpdateStatusHDDT. ma_ct is taken from the tbDetail
        /// row with the same stt_rec, so that stt_rec must exist in tbDetail; otherwise dr is null
        /// and the next line throws.
        /// </summary>
        private static void updateData(DataRow drw, bool isEinvoice)
        {
            DataRow dr = tbDetail.AsEnumerable().Where(x => x.Field<string>("stt_rec") == drw["stt_rec"].ToString()).FirstOrDefault();
            string stt_rec0 = dr["ma_ct"].ToString();
            SqlCommand cmd = new SqlCommand("UpdateStatusHDDT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = stt_rec0;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = drw["stt_rec"];
            // Service rows get GetStatus's mapping of their tinh_trang_hddt, and all other rows
            // get "0".
            cmd.Parameters.Add("@tinh_trang_hddt", SqlDbType.Char).Value = isEinvoice ? GetStatus(drw["tinh_trang_hddt"].ToString()) : "0";
            cmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = drw["mau_hddt"];
            cmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = drw["so_seri_hddt"];
            // The trimmed number is left-padded with spaces to the so_ct field length. With a
            // length of 12, "123" is sent as nine spaces followed by "123".
            cmd.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = drw["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
            cmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = EInfo.Partner;
            SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Converts a service status to the stored code. For Partner 1, "3" becomes "4", and values
        /// outside "0" to "5" give "0". Partners 2 to 5 pass the value through unchanged, and any
        /// other partner gives "0".
        /// </summary>
        private static string GetStatus(string status)
        {
            string _status = "0";
            switch (EInfo.Partner)
            {
                case 1:
                    switch (status)
                    {
                        case "0":
                            _status = "0"; //Chưa phát hành
                            break;
                        case "1":
                            _status = "2"; //Đã phát hành
                            break;
                        case "2":
                            _status = "10"; //đã bị thay thế
                            break;
                        case "3":
                            _status = "4"; //đã bị xóa bỏ
                            break;
                        case "4":
                            _status = "3"; //bị điều chỉnh bởi chứng từ ngoài hệ thống
                            break;
                        case "5":
                            _status = "9"; //hủy
                            break;

                    }
                    break;
                case 2:
                case 3:
                case 4:
                case 5:
                    _status = status; //Share do EInfo.Partner quy ước trước
                    break;
            }

            return _status;
        }
        /// <summary>
        /// Chooses the Vbrowse columns when strLan is "V" and the Ebrowse columns otherwise.
        /// KindReport 0 uses browse1 after EditMaNTFields, 1 uses browse2 as stored, and any other
        /// value gives an empty layout.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string table_show = string.Empty;
            switch (strLan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            table_show = EditMaNTFields(CommandInfo["Vbrowse1"].ToString());
                            break;
                        case 1:
                            table_show = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            table_show = EditMaNTFields(CommandInfo["Ebrowse1"].ToString());
                            break;
                        case 1:
                            table_show = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return table_show;
        }
        /// <summary>
        /// Appends ":IV" to each entry named ma_nt or t_tt_nt and leaves all other entries
        /// unchanged. For example, "ma_nt:100" becomes "ma_nt:100:IV".
        /// </summary>
        public static string EditMaNTFields(string values)
        {
            string[] tab = System.Linq.Enumerable.ToArray(values.Split(';')
                .Select(x =>
                {
                    if (x == "") return x;
                    string[] properties = x.Split(':');
                    if (hiddenMaNTFields.Any(a => a == properties[0])) return x + ":IV";
                    return x;

                }));
            return string.Join(";", tab);
        }
        /// <summary>
        /// Reloads the grid from the filter form, then sets the button at Items[3], which is the
        /// update button inserted on the first load, enabled exactly when rows were loaded. The
        /// condition assigns IsEnabled and tests the same value, so both branches agree with it.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();

            LoadData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, _frmLoc.ma_ct_filter, Convert.ToInt32(_frmLoc.cbMauBaoCao2.Value.ToString()));
            if (ToolBar != null)
            {
                if ((ToolBar.Items[3] as Button).IsEnabled = (tbDetail.Rows.Count > 0))
                    (ToolBar.Items[3] as Button).IsEnabled = true;
                else
                    (ToolBar.Items[3] as Button).IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows the filter form again instead of closing the browse window. Each press adds
        /// another Closing handler; every one cancels the close and hides the form, so the form
        /// instance is never destroyed.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            // Quay lai form loc
            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Same account setup and service query as the overload with a DataTable, but it works on
        /// tbDetail directly. It has no fallback to the mau_hd column when layMauHD returns no
        /// template. tbDetail must have at least one row.
        /// </summary>
        private static bool checkDataAndUpdate()
        {
            DataSet ds = new DataSet();
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "EXEC inforConnectService @ma_dvcs";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_MA_DVCS;
            ds = SysObj.ExcuteReader(cmd);

            if (ds.Tables[0].Rows.Count == 0)
            {
                ExMessageBox.Show(3011, SysObj, "Đơn vị [" + M_MA_DVCS + "] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            EInfo.urlFastService = SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
            EInfo.proxyServer = SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();
            EInfo.Unit = M_MA_DVCS;
            EInfo.Load(ds); // load thông tin tài khoản Einvoice

            string mau_hd = tbDetail.Rows[0]["mau_hddt"].ToString().Trim();
            string seri = tbDetail.Rows[0]["so_seri"].ToString().Trim();

            // chuyển đổi Password như bên soạn hóa đơn mã token
            if (M_SD_TOKEN.Equals("0") && EInfo.Partner.Equals(1))
            {
                EInfo.servicePass = EInvoiceService.DecryptString(EInfo.servicePass);
                EInfo.servicePass = InvoiceFunc.Encrypt(EInfo.servicePass);

                EInfo.password = EInvoiceService.DecryptString(EInfo.password);
                EInfo.password = InvoiceFunc.Encrypt(EInfo.password);
            }
            // tra cứu hóa đơn dùng mã token
            if (M_SD_TOKEN.Equals("1") && EInfo.Partner.Equals(1))
            {
                string username = EInfo.serviceUser;
                string password = EInfo.servicePass;

                EInfo.serviceUser = EInfo.username;
                EInfo.servicePass = EInfo.password;

                EInfo.username = username;
                EInfo.password = password;
            }

            // load mẫu hóa đơn
            SqlCommand cmdMauHoaDon = new SqlCommand("Exec layMauHD @ma_dvcs");
            cmdMauHoaDon.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_MA_DVCS;
            DataTable dtMauHoaDon = SysObj.ExcuteReader(cmdMauHoaDon).Tables[0];
            if (dtMauHoaDon.Rows.Count > 0)
                mau_hd = dtMauHoaDon.Rows[0]["mau_hd"].ToString().Trim();

            DataSet _getList = new DataSet();
            string ReferenceIDs = string.Join(";", System.Linq.Enumerable.ToArray(
                System.Data.EnumerableRowCollectionExtensions.Where(
                    DataTableExtensions.AsEnumerable(tbDetail).Select(r => r.Field<string>("stt_rec")), r => r != null)));
            _getList = EInvoice.EIGetListInv(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser,
                                                EInfo.servicePass, EInfo.username, EInfo.password,
                                                ReferenceIDs, mau_hd, seri,
                                                DateTime.Parse(_frmLoc.TxtStartDateTime.Value.ToString()).ToString("dd-MM-yyyy"), DateTime.Parse(_frmLoc.TxtEndDateTime.Value.ToString()).ToString("dd-MM-yyyy"), tbDetail, Type_HD);
            if (_getList.Tables[0].Rows.Count > 0)
            {
                ExMessageBox.Show(4195, SysObj, "[" + _getList.Tables[0].Rows[0][1].ToString().Trim() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            tbDetailFix = _getList.Tables[1];
            return true;
        }
    }
}

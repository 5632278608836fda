/*
 * Lists vouchers for a chosen period and voucher filter in a browse grid, then asks the
 * electronic-invoice provider for each voucher's invoice status and writes it back to the
 * database. Run reads options and the menu's command row and opens the filter form. LoadData with
 * isFirstLoad true builds the grid, its update button and hotkey handlers; later calls with false
 * refill the same grid and reuse the report command. The update button loads provider settings
 * into EInfo, fetches the invoice list in checkDataAndUpdate, writes statuses through updateData,
 * deletes the listed r_invoices rows and reloads. All state lives in static fields, so the
 * first-load call must come before reloads and before any update.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using FA11Einvoice;
using SysLib;
using LorlaNor;
using Sql = JalroTra.Sql;

namespace SOKTTTHD
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Browse window wrapper, created once on the first LoadData and reused by every reload.
        /// </summary>
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Menu row from GetCommandInfo; supplies the report procedure name, the parameter text,
        /// the bar/bar2 titles and the Vbrowse/Ebrowse column specifications.
        /// </summary>
        private static DataRow CommandInfo;
        /// <summary>
        /// Rows on screen, rebuilt on each LoadData; updateData and updateData2 look up a voucher's
        /// ma_ct here by stt_rec.
        /// </summary>
        private static DataTable tbDetail = null;
        /// <summary>
        /// Table 1 of the provider's reply, stored by checkDataAndUpdate; Update writes the
        /// provider status for each of its rows.
        /// </summary>
        private static DataTable tbDetailFix;
        /// <summary>
        /// Report command built on the first load; reloads only change its parameter values.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        private static FormLoc _frmLoc;

        /// <summary>
        /// Option value "0" or "1"; together with Partner 1 it decides how EInfo credentials are
        /// swapped or re-encrypted.
        /// </summary>
        private static string M_SD_TOKEN = string.Empty;
        /// <summary>
        /// Unit code sent to inforConnectService and layMauHD in checkDataAndUpdate.
        /// </summary>
        public static string M_MA_DVCS = string.Empty;
        private static ToolBar ToolBar = null;

        /// <summary>
        /// Unit code sent to inforConnectService in LoadEinvInfo.
        /// </summary>
        public static string M_DVCS = string.Empty;

        /// <summary>
        /// Created on the first load and inserted into the report toolbar; enabled only while rows
        /// are shown.
        /// </summary>
        private static ToolBarButton btnUpdate;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Filled through Convert.ToInt16, so a user id above 32767 throws inside Run.
        /// </summary>
        public static int M_USER_ID;
        public static string M_ma_nt0;
        public static string strLan = string.Empty;

        public static string _Para = string.Empty;

        /// <summary>
        /// Document kind passed as the last argument of EIGetListInv.
        /// </summary>
        public static string Type_HD = "INVOICES";

        /// <summary>
        /// Codes compared with the first column of the provider's error row when Partner is 4; on a
        /// match every requested row is written with status "1" by updateData2.
        /// </summary>
        public static string[] error_list_fast = new string[] { "420", "435", "460", "601", "602", "604", "810" };

        /// <summary>
        /// Columns that EditMaNTFields marks with ":IV" in the KindReport 0 layout.
        /// </summary>
        static string[] hiddenMaNTFields = new string[] { "ma_nt", "t_tt_nt" };

        /// <summary>
        /// Reads options into the static fields, then shows the filter form modally; if the menu
        /// has no command row nothing is shown, and any exception is only shown in a message box.
        /// </summary>
        public override void Run()
        {
            Namespace = "SOKTTTHD";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // Must be a DateTime, since the cast throws on any other type.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // strLan drives GetTableShow, while titles below use the base class's M_LAN.
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");
                if (CommandInfo != null)
                {
                    _Para = CommandInfo["parameter"].ToString();
                    _frmLoc = new FormLoc();

                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs the report procedure once per voucher code and merges the results into tbDetail;
        /// isFirstLoad chooses between building the browse window and refreshing the existing one,
        /// and errors go to ErrorLog.
        /// </summary>
        public static void LoadData(bool isFirstLoad, object StartDate, object EndDate, string filter, string ma_ct, int KindReport)
        {
            try
            {
                // An empty code list falls back to the default list of voucher codes.
                if (ma_ct == "")
                {
                    ma_ct = InvEnv.DS_MA_CT_SDHD;
                }

                // The first load creates the command and its two parameters; reloads depend on
                // them existing.
                if (isFirstLoad)
                {
                    btnUpdate = new ToolBarButton();
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @ma_ct, @PhFilter";
                    cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                    cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;

                    // Codes are comma separated and queried one at a time, e.g. "HDA,HDB" gives
                    // two procedure calls whose tables are merged.
                    string[] list_ma_ct = ma_ct.Split(',');
                    foreach (var item in list_ma_ct)
                    {
                        // The test is a substring check on one string, so any item contained in it
                        // is skipped, not only whole codes.
                        if ("PXD,PXV,PXE".Contains(item)) continue;

                        cmd.Parameters["@ma_ct"].Value = item;
                        DataTable table = Sql.ExcuteReader(cmd).Tables[0];
                        // On the first load tbDetail starts null, so the first result is copied
                        // and later ones are merged into it.
                        if (tbDetail == null)
                            tbDetail = table.Copy();
                        else
                            tbDetail = CALMEVIA.CALMEVIA.MergeDataTable(tbDetail, table);
                    }


                    // stt is written through the sorted view, so numbering follows date then
                    // number: the earliest voucher gets 1.
                    tbDetail.DefaultView.Sort = "ngay_ct, so_ct";
                    for (int k = 0; k < tbDetail.Rows.Count; k++)
                    {
                        tbDetail.DefaultView[k]["stt"] = k + 1;
                    }
                    // BUG: sau khi thêm dòng "stt" thì trên EventCtrl_R xảy ra tình trạng thêm dòng chữ "~xlnullcell~" trong tbDetail
                    // phải accepchanges() để fix bug
                    tbDetail.AcceptChanges();
                    tbDetail.TableName = "tbDetail";
                    // CTRL_R reloads with the current filter and CTRL_L reopens the filter form;
                    // both use the same delegate type.
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, tbDetail.DefaultView, GetTableShow(KindReport));
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    // The grid is read-only and the detail and print buttons are hidden.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Hidden;
                    (oBrowse.frmBrw.ToolBar.FindName("btnPrint") as Button).Visibility = Visibility.Hidden;

                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    btnUpdate.Text = M_LAN.Equals("V") ? "Cập nhật trạng thái hóa đơn" : "Update electronic invoice status";
                    btnUpdate.Name = "btnUpdate";
                    btnUpdate.ImagePath = @"Images\Edit.png";
                    btnUpdate.BorderBrush = null;
                    btnUpdate.Click += new RoutedEventHandler(btnUpdate_Click);
                    // The button goes to index 3 of tbReport; oBrowse_CTRL_R reads Items[3] back
                    // as a Button, so both must keep the same position.
                    ToolBar = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                    if (ToolBar != null)
                    {
                        ToolBar.Items.Insert(3, btnUpdate);
                    }
                }
                else
                {
                    // tbDetail is set to an empty table here, so the null branch below is not
                    // taken and every result goes through MergeDataTable.
                    tbDetail = new DataTable();
                    cmd.Parameters["@PhFilter"].Value = filter;

                    string[] list_ma_ct = ma_ct.Split(',');
                    foreach (var item in list_ma_ct)
                    {
                        if ("PXD,PXV,PXE".Contains(item)) continue;

                        cmd.Parameters["@ma_ct"].Value = item;
                        DataTable table = Sql.ExcuteReader(cmd).Tables[0];
                        if (tbDetail == null)
                            tbDetail = table.Copy();
                        else
                            tbDetail = CALMEVIA.CALMEVIA.MergeDataTable(tbDetail, table);
                    }


                    tbDetail.DefaultView.Sort = "ngay_ct, so_ct";
                    for (int k = 0; k < tbDetail.Rows.Count; k++)
                    {
                        tbDetail.DefaultView[k]["stt"] = k + 1;
                    }
                    // BUG: sau khi thêm dòng "stt" thì trên EventCtrl_R xảy ra tình trạng thêm dòng chữ "~xlnullcell~" trong tbDetail
                    // phải accepchanges() để fix bug
                    tbDetail.AcceptChanges();
                    tbDetail.TableName = "tbDetail";

                    // The field layout is rebuilt because KindReport may select a different column
                    // specification than the previous load.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout field = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindReport), tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(field);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindReport));

                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                    oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;

                    // Old summaries are cleared before UpdateSumaryFields adds them again for the
                    // new data.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                // The button can only be used when rows are shown.
                btnUpdate.IsEnabled = tbDetail.Rows.Count > 0;

                // ShowDialog blocks until the browse closes, then the whole application shuts
                // down; reloads return right away.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "SOKTTTHD_1";
                    oBrowse.ShowDialog();
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Partners 5 and 7 get one provider request per voucher, others one request for the whole
        /// table; afterwards the shown vouchers' r_invoices rows are deleted and the grid reloaded.
        /// </summary>
        static void btnUpdate_Click(object sender, RoutedEventArgs e)
        {

            if (tbDetail.Rows.Count == 0) return;

            //Khai báo thông tin hóa đơn điện tử
            LoadEinvInfo();

            if (EInfo.Partner != 5 && EInfo.Partner != 7)
            {
                Update(tbDetail);
            }
            else
            {
                // Each row is put into its own one-row clone, so checkDataAndUpdate reads that
                // row's template and series; with 3 rows the provider is called 3 times.
                foreach (DataRow dr in tbDetail.Rows)
                {
                    DataTable tb = new DataTable();
                    tb = tbDetail.Clone();
                    tb.Rows.Add(dr.ItemArray);
                    tb.AcceptChanges();
                    Update(tb);
                }
            }

            // Every shown voucher is listed, whatever the outcome of the update above.
            string list = string.Join(",", tbDetail.Rows.Cast<DataRow>().Select(x => x["stt_rec"].ToString()).ToArray());

            if (list != "")
            {
                // dbo.InList splits @LstRec on commas and matches each stt_rec against it.
                SqlCommand cmd1 = new SqlCommand("DELETE r_invoices WHERE dbo.InList(stt_rec, @LstRec, ',') = 1");
                cmd1.Parameters.Add("@LstRec", SqlDbType.VarChar).Value = list;
                Sql.ExcuteNonQuery(cmd1);
            }

            // load lại dữ liệu
            LoadData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _frmLoc.GetFilter(), _frmLoc.ma_ct_filter, int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));

            ExMessageBox.Show(1, SysObj, "Chương trình thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
        }


        /// <summary>
        /// Writes statuses for the rows in da: vouchers returned by the provider get the mapped
        /// status, all others get "0". If checkDataAndUpdate fails, nothing is written.
        /// </summary>
        public static void Update(DataTable da)
        {

            List<string> lstRow = new List<string>();

            if (!checkDataAndUpdate(da)) return;

            if (tbDetailFix != null)
            {
                foreach (DataRow drw in tbDetailFix.Rows)
                {
                    // e.g. if da holds A, B and C and the provider returns A and C, those two are
                    // written here with isEinvoice true.
                    updateData(drw, true);

                    lstRow.Add((string)drw["stt_rec"]);
                }
            }

            // A copy is trimmed so the rows already written are not written again; in the example
            // only B remains and gets status "0".
            DataTable tbCheck = da.Copy();

            foreach (var l in lstRow)
            {
                var setOrder = tbCheck.Select(string.Format("stt_rec='{0}'", l));

                foreach (var dr in setOrder)
                {
                    dr.Delete();
                }

                tbCheck.AcceptChanges();
            }

            foreach (DataRow drw in tbCheck.Rows)
            {
                updateData(drw, false);
            }
        }

        /// <summary>
        /// Reads the provider account for M_DVCS into EInfo along with the service link and proxy,
        /// then adjusts the Partner 1 credentials the same way checkDataAndUpdate does.
        /// </summary>
        private static void LoadEinvInfo()
        {
            DataSet loTable = new DataSet();
            SqlCommand loSql = new SqlCommand();
            loSql.CommandText = "EXEC inforConnectService @ma_dvcs";
            loSql.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_DVCS;

            loTable = Sql.ExcuteReader(loSql);

            if (loTable.Tables[0].Rows.Count == 0)
            {
                JalroTra.ExMessageBox.Show(3011, SysObj, "Đơn vị [" + M_DVCS + "] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            EInfo.urlFastService = SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
            EInfo.proxyServer = SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();

            EInfo.Unit = M_DVCS;

            EInfo.Load(loTable);

            //Thực hiện việc mã hóa nếu script cấu hình có quy định.
            if (M_SD_TOKEN.Equals("0") && EInfo.Partner.Equals(1))
            {
                if (SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                {
                    EInfo.servicePass = FastEInvoiceService.EInvoiceService.DecryptString(EInfo.servicePass);
                    EInfo.servicePass = InvoiceFunc.Encrypt(EInfo.servicePass);

                    EInfo.password = FastEInvoiceService.EInvoiceService.DecryptString(EInfo.password);
                    EInfo.password = InvoiceFunc.Encrypt(EInfo.password);
                }
                else
                {
                    var tempTk = EInfo.serviceUser;
                    var tempMk = EInfo.servicePass;
                    EInfo.serviceUser = EInfo.username;
                    EInfo.servicePass = EInfo.password;

                    EInfo.username = tempTk;
                    EInfo.password = tempMk;
                }
            }

            if (M_SD_TOKEN.Equals("1") && EInfo.Partner.Equals(1))
            {
                var tempTk = EInfo.serviceUser;
                var tempMk = EInfo.servicePass;
                EInfo.serviceUser = EInfo.username;
                EInfo.servicePass = EInfo.password;

                EInfo.username = tempTk;
                EInfo.password = tempMk;
            }
        }


        /// <summary>
        /// Writes one voucher's status through UpdateStatusHDDT; ma_ct comes from the matching
        /// tbDetail row, since the provider row is looked up by stt_rec.
        /// </summary>
        private static void updateData(DataRow drw, bool isEinvoice)
        {
            DataRow drow = tbDetail.AsEnumerable().Where(x => x.Field<string>("stt_rec") == drw["stt_rec"].ToString()).FirstOrDefault();
            string ma_ct = drow["ma_ct"].ToString();
            SqlCommand cmd = new SqlCommand("UpdateStatusHDDT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = drw["stt_rec"];
            // Nếu có thông tin HĐĐT thì cập nhật trạng thái, ngược lại xóa thông tin HĐĐT
            cmd.Parameters.Add("@tinh_trang_hddt", SqlDbType.Char).Value = isEinvoice ? GetStatus(drw["tinh_trang_hddt"].ToString()) : "0";
            cmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = drw["mau_hddt"];
            cmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = drw["so_seri_hddt"];
            // The number is trimmed and left-padded to the so_ct field width, e.g. width 12 turns
            // "123" into nine spaces then "123".
            cmd.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = drw["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
            cmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = EInfo.Partner;
            Sql.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Maps a provider status to the stored status: Partner 1 translates codes, e.g. "2"
        /// becomes "10"; Partners 2, 3, 4, 5 and 7 pass it through; any other partner or unlisted
        /// code yields "0".
        /// </summary>
        private static string GetStatus(string status)
        {
            string value = "0";

            switch (EInfo.Partner)
            {
                case 1:
                    switch (status)
                    {
                        case "-1":
                            value = "0";
                            break;
                        case "0":
                            value = "1";
                            break;
                        case "1":
                            value = "2";
                            break;
                        case "2":
                            value = "10";
                            break;
                        case "3":
                            value = "4";
                            break;
                        case "4":
                            value = "3";
                            break;
                        case "5":
                            value = "9";
                            break;
                    }
                    break;
                case 2:
                case 3:
                case 4:
                case 5:
                case 7:
                    value = status;
                    break;
            }

            return value;
        }

        /// <summary>
        /// Picks the column specification by language ("V" or anything else) and report kind; kind
        /// 0 also hides the currency columns, and any other kind returns an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string tableShow = string.Empty;

            switch (strLan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            tableShow = EditMaNTFields(CommandInfo["Vbrowse1"].ToString());
                            break;
                        case 1:
                            tableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            tableShow = EditMaNTFields(CommandInfo["Ebrowse1"].ToString());
                            break;
                        case 1:
                            tableShow = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return tableShow;
        }

        /// <summary>
        /// Entries are split on ';' and an entry's first ':'-part is its column name, e.g.
        /// "ma_nt:80;so_ct:100" becomes "ma_nt:80:IV;so_ct:100"; empty entries are kept so the
        /// separators stay in place.
        /// </summary>
        public static string EditMaNTFields(string values)
        {
            String[] tableShow = values.Split(';').ToArray();
            tableShow = tableShow.Select(x =>
            {
                if (x == "")
                    return x;

                var properties = x.Split(':');
                if (hiddenMaNTFields.Any(a => a == properties[0]))
                    return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", tableShow);
        }
        /// <summary>
        /// Reloads with the form's current filter, then enables or disables the inserted update
        /// button by row count.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string _Filter = _frmLoc.GetFilter();
            // reload

            LoadData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _Filter, _frmLoc.ma_ct_filter, int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));

            if (ToolBar != null)
            {
                (ToolBar.Items[3] as Button).IsEnabled = tbDetail.Rows.Count > 0;
            }
        }

        /// <summary>
        /// Shows the kept filter form again; closing it is cancelled and turned into hiding, so
        /// _frmLoc stays alive for later reads. Each press adds another Closing handler.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            _frmLoc.Closing += delegate (object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }



        /// <summary>
        /// Sets the status fields of one row in the table named by phName; date is stored as
        /// yyyymmdd (style 112) and time as hh:mm:ss (style 108). A null stt_rec is sent as DBNull,
        /// and the shared cmd field is replaced.
        /// </summary>
        private static void updateCho(string _stt_rec, string phName, int tinh_trang, int status)
        {
            cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status] = {2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", phName, tinh_trang, status, M_USER_ID));
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = (object)_stt_rec ?? DBNull.Value;
            Sql.ExcuteNonQuery(cmd);
        }

        //Check khi click button lấy trạng thái hóa đơn
        private static bool checkDataAndUpdate(DataTable da)
        {
            // Loads the account for M_MA_DVCS into EInfo, asks the provider for the invoices of da
            // in the filter period and stores the reply's list in tbDetailFix; returns false when
            // no account exists or the provider reports an error. da needs at least one row.
            DataSet loTable = new DataSet();
            SqlCommand loSql = new SqlCommand();
            loSql.CommandText = "EXEC inforConnectService @ma_dvcs";
            loSql.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_MA_DVCS;

            loTable = Sql.ExcuteReader(loSql);

            if (loTable.Tables[0].Rows.Count == 0)
            {
                JalroTra.ExMessageBox.Show(3011, SysObj, "Đơn vị [" + M_MA_DVCS + "] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            EInfo.urlFastService = SysObj.GetSysVar("M_LINK_HDDT").ToString().Trim();
            EInfo.proxyServer = SysObj.GetOption("M_PROXY_SERVER").ToString().Trim();

            EInfo.Unit = M_MA_DVCS;

            EInfo.Load(loTable);

            // Template and series start from da's first row; the template can be replaced below.
            string mau_hddt = da.Rows[0]["mau_hddt"].ToString().Trim();
            string so_seri = da.Rows[0]["so_seri"].ToString().Trim();

            //Thực hiện việc mã hóa nếu script cấu hình có quy định.
            if (M_SD_TOKEN.Equals("0") && EInfo.Partner.Equals(1))
            {
                if (SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("1"))
                {
                    EInfo.servicePass = FastEInvoiceService.EInvoiceService.DecryptString(EInfo.servicePass);
                    EInfo.servicePass = InvoiceFunc.Encrypt(EInfo.servicePass);

                    EInfo.password = FastEInvoiceService.EInvoiceService.DecryptString(EInfo.password);
                    EInfo.password = InvoiceFunc.Encrypt(EInfo.password);
                }
                else
                {
                    var tempTk = EInfo.serviceUser;
                    var tempMk = EInfo.servicePass;
                    EInfo.serviceUser = EInfo.username;
                    EInfo.servicePass = EInfo.password;

                    EInfo.username = tempTk;
                    EInfo.password = tempMk;
                }
            }

            if (M_SD_TOKEN.Equals("1") && EInfo.Partner.Equals(1))
            {
                var tempTk = EInfo.serviceUser;
                var tempMk = EInfo.servicePass;
                EInfo.serviceUser = EInfo.username;
                EInfo.servicePass = EInfo.password;

                EInfo.username = tempTk;
                EInfo.password = tempMk;
            }

            SqlCommand cmd = new SqlCommand(@"Exec layMauHD @ma_dvcs");
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_MA_DVCS;
            DataTable dataTable = Sql.ExcuteReader(cmd).Tables[0];
            // A template from layMauHD takes precedence over the one read from da.
            if (dataTable.Rows.Count > 0)
                mau_hddt = dataTable.Rows[0]["mau_hd"].ToString().Trim();

            // Nếu không lấy từ CSDL thì lấy từ USQL
            if (string.IsNullOrEmpty(mau_hddt))
                if (da.Rows.Count > 0)
                    mau_hddt = da.Rows[0]["mau_hd"].ToString().Trim();

            DataSet loData = new DataSet();

            // stt_rec values are joined with ';' and nulls dropped, e.g. "A;C".
            string _list_sttrec = string.Join(";", da.AsEnumerable().Select(r => r.Field<string>("stt_rec")).Where(r => r != null).ToArray());

            // Dates come from the filter form and are sent as dd-MM-yyyy.
            loData = EInvoice.EIGetListInv(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass, EInfo.username, EInfo.password, _list_sttrec, mau_hddt, so_seri, DateTime.Parse(_frmLoc.TxtStartDateTime.Value.ToString()).ToString("dd-MM-yyyy"), DateTime.Parse(_frmLoc.TxtEndDateTime.Value.ToString()).ToString("dd-MM-yyyy"), da, Type_HD);
            // Any row in table 0 means an error: its second column is shown, its first column is
            // the code checked for Partner 4, and the method returns false.
            if (loData.Tables[0].Rows.Count > 0)
            {
                ExMessageBox.Show(4195, SysObj, "[" + loData.Tables[0].Rows[0][1].ToString().Trim() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Information);

                string error_code = string.Empty;
                if (EInfo.Partner.Equals(4))
                {


                    error_code = loData.Tables[0].Rows[0][0].ToString().Trim();

                    if (error_list_fast.Any(x => x == error_code))
                    {
                        foreach (DataRow dr in da.Rows)
                        {
                            updateData2(dr);

                        }
                    }
                }
                return false;
            }
            else
            {
                // No error: table 1 holds the invoices Update writes with provider status.
                tbDetailFix = loData.Tables[1];
                return true;
            }
        }

        /// <summary>
        /// Same as updateData, but always stores status "1"; used for the Partner 4 error codes.
        /// </summary>
        private static void updateData2(DataRow drw)
        {
            DataRow drow = tbDetail.AsEnumerable().Where(x => x.Field<string>("stt_rec") == drw["stt_rec"].ToString()).FirstOrDefault();
            string ma_ct = drow["ma_ct"].ToString();
            SqlCommand cmd = new SqlCommand("UpdateStatusHDDT");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct;
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = drw["stt_rec"];
            cmd.Parameters.Add("@tinh_trang_hddt", SqlDbType.Char).Value = "1";
            cmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = drw["mau_hddt"];
            cmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = drw["so_seri_hddt"];
            cmd.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = drw["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
            cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
            cmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = EInfo.Partner;
            Sql.ExcuteNonQuery(cmd);
        }
    }

}

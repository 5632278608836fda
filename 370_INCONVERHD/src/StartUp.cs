/*
 * Lists vouchers returned by a stored procedure, lets the user tag rows, and converts the tagged
 * invoices through the e-invoice service. Run reads options and the menu command row, then shows
 * the filter form. LoadData with isFirstLoad true builds the grid, adds a convert button and opens
 * the browse window; later calls refill the same grid. Activating a record loads that unit's
 * e-invoice account into EInfo and the invoice into ivoice, and sets the toolbar buttons by
 * invoice status. The convert click uses that activated state, then marks the tagged rows in the
 * database and removes them from daConvert, so all handlers share the static fields below.
 */
namespace INCONVERHD
{
    using FA11Einvoice;
    using FastEInvoiceService;
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.DataPresenter.Events;
    using Infragistics.Windows.Editors;
    using LorlaNor.SM.FormBrowse;
    using JalroTra;
    using SmErrorLib;
    using LorlaNor;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the invoice of the last activated record; the convert click returns silently while
        /// its stt_rec is still empty, so a record must be activated first.
        /// </summary>
        private static inforInvoice ivoice = new inforInvoice();
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;   // qly hoa don syvario doi
        private static SqlCommand cmd1 = new SqlCommand();
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Menu command row: supplies store_proc, the titles bar/bar2 and the browse layouts
        /// Vbrowse1/Vbrowse2/Ebrowse1/Ebrowse2; when it is null, Run shows no form.
        /// </summary>
        private static DataRow CommandInfo;
        private static FormLoc _frmLoc;
        private static ToolBar tb;

        /// <summary>
        /// Set by record activation when the status is 2, 3, 4 or 9; LoadData enables the download
        /// button only when this is true and the result has rows.
        /// </summary>
        private static bool isPDF = false;
        /// <summary>
        /// Position of the PDF download button inside the tbReport toolbar; record activation also
        /// reads indexDown-1 as the view button and indexDown+1 and indexDown+2 as the next two
        /// buttons.
        /// </summary>
        private static int indexDown = 5;  // tool button Download hoa đơn gốc
        public static string _Para = string.Empty;
        public static string strLan = string.Empty;
        public static DataTable dtInfo;
        public static DataSet DataSourceReport = new DataSet();
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static int M_USER_ID;
        public static string M_DVCS = string.Empty;
        public static string M_SD_TOKEN = string.Empty;

        public static string M_MA_CT = string.Empty;
        /// <summary>
        /// Used when ma_ct comes in empty; LoadData runs the procedure once for each
        /// comma-separated code.
        /// </summary>
        public static string DS_MA_CT_SDHD = "PXD,PXV,PXE";
        public static string Type_HD = "ISSUE";

        public static string convert_hddt = string.Empty;
        /// <summary>
        /// The rows currently shown; the convert click reads its tag column, and dropRow removes
        /// converted rows from it.
        /// </summary>
        public static DataTable daConvert;
        /// <summary>
        /// Browse layout entries whose field name matches one of these get ":IV" appended by
        /// EditMaNTFields.
        /// </summary>
        private static string[] hiddenMaNTFields =  {
                        "ma_nt", "t_tt_nt"
                    };

        /// <summary>
        /// Loads options and user info into static fields, then opens the filter form modally; any
        /// exception is shown in a message box instead of being rethrown.
        /// </summary>
        public override void Run()
        {
            Namespace = "INCONVERHD";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                CommandInfo = SysFunc.GetCommandInfo(SysObj, StartupBase.Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();


                M_SD_TOKEN = (string)SysObj.GetOption("M_SD_TOKEN");

                // One row with today as both start and end date.
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(DateTime.Now.Date, DateTime.Now.Date);

                string mversion = ((object)StartupBase.SysObj.GetSysVar("M_DATABASE_VERSION")).ToString().Trim();
                if (mversion.Contains("11.07"))
                    indexDown = 5;         // định nghĩa lại gia tri vi khac phien ban 11.4 5;

                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    // An empty command parameter falls back to "HDA".
                    _Para = CommandInfo["parameter"].ToString().Trim();
                    if (_Para == "")
                        _Para = "HDA";
                    _frmLoc.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    // Blocks until the filter form is closed.
                    _frmLoc.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Fetches and merges the voucher list, numbers it, and either builds the browse window
        /// (first load) or rebinds the existing grid (refresh); errors are logged through ErrorLog
        /// rather than thrown.
        /// </summary>
        public static void LoadData(bool isFirstLoad, object StartDate, object EndDate, string filter, string ma_ct, int KindReport)
        {
            try
            {
                #region Hien thi
                if (ma_ct == "")
                {
                    ma_ct = DS_MA_CT_SDHD;
                }

                DataTable tbdata = null;

                cmd = new SqlCommand();
                // The procedure name comes from the command row; voucher code and filter go in as
                // parameters.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @ma_ct, @PhFilter";
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;

                if (isFirstLoad)
                {

                    // Example: "PXD,PXV,PXE" runs the procedure three times; the first result is
                    // copied and later ones merged with MissingSchemaAction.Ignore, so columns
                    // missing from the first result are dropped.
                    string[] vMa_ct = ma_ct.Split(',');

                    foreach (string str in vMa_ct)
                    {
                        string _ma_ct = str;
                        cmd.Parameters["@ma_ct"].Value = _ma_ct;
                        DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                        if (tbdata == null)
                            tbdata = dt.Copy();
                        else
                            tbdata.Merge(dt, false, MissingSchemaAction.Ignore);
                    }

                    // Commits the merged rows before the view edits below change them.
                    tbdata.AcceptChanges();
                    tbdata.DefaultView.Sort = "ngay_ct, so_ct_fast";

                    int i = 1;
                    // stt is numbered in sorted view order, so row 1 has the earliest ngay_ct,
                    // ties broken by so_ct_fast; trailing spaces are trimmed from the three number
                    // columns.
                    foreach (DataRowView drview in tbdata.DefaultView)
                    {
                        drview["stt"] = i++;
                        drview["so_ct"] = drview["so_ct"].ToString().TrimEnd();
                        drview["so_ct_hddt"] = drview["so_ct_hddt"].ToString().TrimEnd();
                        drview["so_ct_fast"] = drview["so_ct_fast"].ToString().TrimEnd();
                    }
                    // ToTable copies the rows in view order, so the new table itself is sorted.
                    tbdata = tbdata.DefaultView.ToTable();
                    tbdata.TableName = "tbDetail";
                    daConvert = tbdata;
                    // A later load removes tbDetail by name before adding the new table, because a
                    // DataSet rejects two tables with the same name.
                    DataSourceReport.Tables.Add(daConvert);

                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, daConvert.DefaultView, GetTableShow(KindReport));
                    // Ctrl+R refreshes with the filter form's current values; Ctrl+L reopens the
                    // filter form.
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    //✓ Remove button Details
                    (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;

                    object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");  // button inxuat word - excel
                    if (obj != null)
                    {
                        tb = obj as ToolBar;
                        // The convert button is added only for partner 0 or 4; inserting it at
                        // index 4 shifts every toolbar item after it by one position.
                        if ((FA11Einvoice.EInfo.Partner == 0) || (FA11Einvoice.EInfo.Partner == 4))
                        {

                            int i_index = 4; //vị trí | - điểm chen tool button

                            ToolBarButton btnDowload = new ToolBarButton();
                            btnDowload.Name = "btnDownConv";
                            btnDowload.ImagePath = "Images\\Template.png";
                            btnDowload.Text = M_LAN.Equals("V") ? "Chuyển đổi hóa đơn giấy" : "Convert invoice";
                            btnDowload.BorderBrush = null;
                            btnDowload.Click += new RoutedEventHandler(btnDownloadConv_click);
                            tb.Items.Insert(i_index, btnDowload);
                        }

                      
                    }
                    // Activation is what fills ivoice, M_DVCS and EInfo and sets the toolbar
                    // button states.
                    oBrowse.DataGrid.RecordActivated += new EventHandler<RecordActivatedEventArgs>(DataGrid_RecordActivated);

                }
                else
                {
                    // Refresh path: same query and numbering as the first load, but the existing
                    // window is rebound instead of created.
                    DataSourceReport.Tables.Remove("tbDetail");
                    tbdata = null;

                    string[] vMa_ct = ma_ct.Split(',');
                    foreach (string str in vMa_ct)
                    {
                        string _ma_ct = str;
                        {
                            cmd.Parameters["@ma_ct"].Value = _ma_ct;
                            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                            if (tbdata == null)
                                tbdata = dt.Copy();
                            else
                                tbdata.Merge(dt, false, MissingSchemaAction.Ignore);
                        }
                    }

                    tbdata.AcceptChanges();
                    tbdata.DefaultView.Sort = "ngay_ct, so_ct_fast";

                    int i = 1;
                    foreach (DataRowView drview in tbdata.DefaultView)
                    {
                        drview["stt"] = i++;
                        drview["so_ct"] = drview["so_ct"].ToString().TrimEnd();
                        drview["so_ct_hddt"] = drview["so_ct_hddt"].ToString().TrimEnd();
                        drview["so_ct_fast"] = drview["so_ct_fast"].ToString().TrimEnd();
                    }
                    tbdata = tbdata.DefaultView.ToTable();
                    tbdata.TableName = "tbDetail";

                    // The field layout is rebuilt from the new table, then sums and summaries are
                    // recreated so totals match the new rows.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindReport), tbdata);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindReport));
                    daConvert = tbdata;
                    // The grid now shows tbdata's view, and daConvert points to the same table, so
                    // later row removals show in the grid.
                    oBrowse.frmBrw.oBrowse.DataSource = tbdata.DefaultView;
                    DataSourceReport.Tables.Add(tbdata);


                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                // After either load, the download button is enabled only when rows exist and isPDF
                // is true; the item at index 5 is then collapsed.
                if (tb != null)
                {
                    Button btnDowloadpdf = tb.Items[indexDown] as Button;
                    if (btnDowloadpdf != null)
                        btnDowloadpdf.IsEnabled = (tbdata.Rows.Count > 0 && isPDF);

                    Button btn = tb.Items[5] as Button;
                    if (btn != null)
                        btn.Visibility = Visibility.Collapsed;
                }
                #endregion

                // The first load shows the browse window modally and shuts the application down
                // when it closes.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INCONVERHD_1";
                    oBrowse.ShowDialog();
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Ctrl+A tags every row, Ctrl+U untags every row, Space alone toggles the active row's
        /// tag; Modifiers must equal Control exactly, so Ctrl+Shift+A does nothing.
        /// </summary>
        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Preview keys combinator Ctrl + A, combin Ctrl + u;
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }
            //Preview keys Space
            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
            {
                DataRecord dataRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                // Header or summary records are ignored; the tag cell is expected to hold a bool.
                if (dataRow == null || dataRow.RecordType != RecordType.DataRecord)
                    return;
                Cell cell = dataRow.Cells["tag"];
                cell.Value = !(bool)dataRow.Cells["tag"].Value;
            }
        }

        /// <summary>
        /// Sets tag on the records in order and stops at the first record that is not a data
        /// record.
        /// </summary>
        private static void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.frmBrw.oBrowse.Records.Count; i++)
            {
                DataRecord dataRow = oBrowse.frmBrw.oBrowse.Records[i] as DataRecord;

                if (dataRow == null || dataRow.RecordType != RecordType.DataRecord)
                    return;
                Cell cell = dataRow.Cells["tag"];
                cell.Value = tag;
            }
        }

        /// <summary>
        /// Reads the account of unit M_DVCS through inforConnectService and loads it into EInfo,
        /// adjusting credentials by M_SD_TOKEN and the partner.
        /// </summary>
        private static void LoadEinvInfo()
        {
            DataSet dsInforConnect = new DataSet();
            SqlCommand command = new SqlCommand();

            command.CommandText = "EXEC inforConnectService @ma_dvcs";
            command.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = M_DVCS;

            dsInforConnect = SysObj.ExcuteReader(command);
            // With no connection row, the message is shown, the unit is cleared and the rest of
            // EInfo keeps whatever an earlier call loaded.
            if (dsInforConnect.Tables[0].Rows.Count == 0)
            {
                EInfo.Unit = string.Empty;
                ExMessageBox.Show(3011, SysObj, "Đơn vị [" + M_DVCS + "] chưa khai báo tài khoản hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK,
                   MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                // URL and proxy come from system settings before EInfo.Load reads the connection
                // row.
                EInfo.urlFastService = ((object)SysObj.GetSysVar("M_LINK_HDDT")).ToString().Trim();
                EInfo.proxyServer = ((object)StartupBase.SysObj.GetOption("M_PROXY_SERVER")).ToString().Trim();
                EInfo.Unit = M_DVCS;
                EInfo.Load(dsInforConnect);
                // With M_SD_TOKEN "0" and partner 1, both passwords are decrypted with
                // EInvoiceService and encrypted again with InvoiceFunc; any other token or partner
                // skips this.
                if (M_SD_TOKEN.Equals("0") && EInfo.Partner.Equals(1))      // Neu la S-invoice giai ma lai
                {
                    EInfo.servicePass = EInvoiceService.DecryptString(EInfo.servicePass);
                    EInfo.servicePass = InvoiceFunc.Encrypt(EInfo.servicePass);
                    EInfo.password = EInvoiceService.DecryptString(EInfo.password);
                    EInfo.password = InvoiceFunc.Encrypt(EInfo.password);
                }
                // With M_SD_TOKEN "1" and partner 1, the service and user credential pairs swap
                // places.
                if (M_SD_TOKEN.Equals("1") && EInfo.Partner.Equals(1))   // Neu la Token giai ma hoan doi
                {
                    string t_user = EInfo.serviceUser;
                    string t_pass = EInfo.servicePass;
                    EInfo.serviceUser = EInfo.username;
                    EInfo.servicePass = EInfo.password;
                    EInfo.username = t_user;
                    EInfo.password = t_pass;
                }
            }

        }


        /// <summary>
        /// Converts every tagged row in one call to the e-invoice service, then marks those rows as
        /// converted and removes them from the list.
        /// </summary>
        private static void btnDownloadConv_click(object sender, EventArgs e)
        {
            // avoid click on DataGrid and focus on cell
            oBrowse.DataGrid.ActiveCell?.EndEditMode();
            (oBrowse.DataGrid.ActiveRecord as DataRecord)?.Update();   // trong button_clicked
            // Tagged rows are copied into a clone of daConvert.
            DataTable DataUpdadeDTThue = daConvert.Clone();
            daConvert.AsEnumerable().Where(x => x.Field<bool>("tag")).ToList()
            .CopyToDataTable(DataUpdadeDTThue, LoadOption.PreserveChanges);
            DataRow[] rvc = DataUpdadeDTThue.Select();
            int count = rvc.Count();

            if (count == 0)
            {
                ExMessageBox.Show(30501, SysObj, "Chọn hóa đơn trước khi chuyển đổi!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (ivoice == null) return;
            if (String.IsNullOrEmpty(ivoice.stt_rec)) return;
            // Reloads EInfo for the unit of the last activated row, which applies to every tagged
            // row; it stops when that unit has no account, because Unit was then cleared.
            LoadEinvInfo();
            if (EInfo.Unit != M_DVCS) return;

            FrmConv frmConv = new FrmConv();
            // The dialog must close with true; its txtPath text becomes convertName.
            if (frmConv.ShowDialog() != true) return;

            // Only partner 4 gets past this check, so the partner test further down is true
            // whenever it is reached.
            if (EInfo.Partner != 4)      // Chi ho tro FAST-invoice
            {
                ExMessageBox.Show(6868, SysObj, "Chuyển đổi hóa đơn giấy hàng loạt chỉ hỗ trợ Fast-Invoice", "Thong bao", MessageBoxButton.OK,
                      MessageBoxImage.Asterisk);
                return;
            }
            #region Tạo dataset
            // The request carries table "data" with stt_rec and the invoice date as eight-digit
            // yyyyMMdd text, plus table "convertName" with one row.
            DataTable dataL10n = new DataTable();
            dataL10n.TableName = "data";
            dataL10n.Columns.Add("stt_rec");
            dataL10n.Columns.Add("ngay_ct");

            DataTable ConvertName = new DataTable();
            ConvertName.TableName = "convertName";
            ConvertName.Columns.Add("convertName");

            foreach (DataRow row in DataUpdadeDTThue.Rows)
            {
                DataRow dr = dataL10n.NewRow();
                dr["stt_rec"] = row["stt_rec"];
                dr["ngay_ct"] = ((DateTime)row["ngay_ct"]).ToString("yyyyMMdd");             // ngay hoa don
                dataL10n.Rows.Add(dr);
            }

            DataRow drL10n = ConvertName.NewRow();
            drL10n["convertName"] = frmConv.txtPath.Text.Trim();
            ConvertName.Rows.Add(drL10n);

            DataSet _ds = new DataSet();
            _ds.Tables.Add(dataL10n.Copy());
            _ds.Tables.Add(ConvertName.Copy());
            #endregion Tạo dataset

            if (((EInfo.Partner == 0) || (EInfo.Partner == 4)))
            {
                // Company name and ma_hddt come from ivoice, so they belong to the last activated
                // row, not to each tagged row; Type_HD is "ISSUE".
                string str = FA11Einvoice.EInvoice.EIConvertInv(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, string.Empty, EInfo.urlPortalService, _ds, EInfo.serviceUser, EInfo.servicePass,
                    EInfo.username, EInfo.password, ivoice.ten_cty, ivoice.ma_hddt, Type_HD);

                // An empty reply or "OK" counts as success; any other reply is shown in brackets
                // and no row is marked.
                if (str != string.Empty && str != "OK")
                {
                    ExMessageBox.Show(50, SysObj, "[" + str + "]", "Thong bao", MessageBoxButton.OK,
                       MessageBoxImage.Asterisk);
                    return;
                }
                else
                {
                    DanhDauHDSyvarioDoi(DataUpdadeDTThue);

                    ExMessageBox.Show(6868, SysObj, "Chuyển đổi hóa đơn giấy thành công!", "Thong bao", MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                }
            }

    }

        /// <summary>
        /// Sets convert_hddt to "1" and calls UpdateConvertHDDT for each row with its ma_ct and
        /// stt_rec, then removes the same stt_rec values from daConvert so the grid drops them.
        /// </summary>
        public static void DanhDauHDSyvarioDoi(DataTable da)
        {
            convert_hddt = "1";
            foreach (DataRow row in da.Rows)
            {
                SqlCommand com = new SqlCommand("UpdateConvertHDDT");
                com.CommandType = CommandType.StoredProcedure;
                com.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = row["ma_ct"].ToString();
                com.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = row["stt_rec"].ToString();
                com.Parameters.Add("@convert_hddt", SqlDbType.Char).Value = convert_hddt;
                SysObj.ExcuteNonQuery(com);
            }
            for (int i = 0; i < da.Rows.Count; i++)
                dropRow(daConvert, da.Rows[i]["stt_rec"].ToString());
        }

        /// <summary>
        /// Removes rows whose stt_rec matches, using a Select filter with the value in single
        /// quotes; does nothing when the view is empty and logs any error.
        /// </summary>
        private static void dropRow(DataTable da, string stt_rec) // bỏ dòng đã chuyển đổi khỏi danh sách
        {
            try
            {
                if (da.DefaultView.Count > 0)
                {
                    DataRow[] rows = da.Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow row in rows)
                        da.Rows.Remove(row);
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Runs when a grid row becomes active; ignores non-data records, records of another
        /// presenter and records without a data item.
        /// </summary>
        private static void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord dataRecord = e.Record as DataRecord;
            if (dataRecord == null)
                return;
            if (dataRecord.DataPresenter != oBrowse.frmBrw.oBrowse)
                return;

            if (dataRecord.DataItem == null)
                return;

            // M_DVCS must be set before LoadEinvInfo, which reads it; a unit without an account
            // shows the message on every activation.
            M_DVCS = dataRecord.Cells["ma_dvcs"].Value.ToString().Trim();
            LoadEinvInfo();
            string tinh_trang_hddt = dataRecord.Cells["tinh_trang_hddt"].Value.ToString();
            ivoice.stt_rec = dataRecord.Cells["stt_rec"].Value.ToString().Trim();
            ivoice.ma_hddt = dataRecord.Cells["ma_hddt"].Value.ToString().Trim();
            ivoice.ten_cty = SysFunc.Cat_Dau(dataRecord.Cells["ma_kh"].Value.ToString()).Trim();

            M_MA_CT = dataRecord.Cells["ma_ct"].Value.ToString().Trim();
            convert_hddt = dataRecord.Cells["convert_hddt"].Value.ToString().Trim();

            if (tb != null)
            {
                Button btnXemHoadon = tb.Items[indexDown - 1] as Button;
                if (btnXemHoadon != null)
                {
                    // The view button is enabled for every status except "0".
                    if (tinh_trang_hddt != "0")
                        btnXemHoadon.IsEnabled = true;
                    else
                        btnXemHoadon.IsEnabled = false;
                }

                Button btnDowloadpdf = tb.Items[indexDown] as Button;
                if (btnDowloadpdf != null)
                {
                    // Statuses 2, 3, 4 and 9 set isPDF; the button is enabled only for partner 0
                    // or 4, otherwise its state is left as it was.
                    if (tinh_trang_hddt.Equals("2") || tinh_trang_hddt.Equals("3") || tinh_trang_hddt.Equals("4") || tinh_trang_hddt.Equals("9"))
                    {
                        isPDF = true;
                        if (EInfo.Partner == 0 || EInfo.Partner == 4)
                            btnDowloadpdf.IsEnabled = true;
                    }
                    else
                    {
                        btnDowloadpdf.IsEnabled = isPDF = false;
                    }
                }

                // For partner 4, the next button follows the same 2/3/4/9 rule, while the one
                // after it is enabled only for 2, 3 and 4.
                if (EInfo.Partner == 4)
                {
                    Button btnDowloadpdforg = tb.Items[indexDown + 1] as Button;
                    if (btnDowloadpdforg != null)
                    {
                        if (tinh_trang_hddt.Equals("2") || tinh_trang_hddt.Equals("3") || tinh_trang_hddt.Equals("4") || tinh_trang_hddt.Equals("9"))
                        {
                            btnDowloadpdforg.IsEnabled = true;
                        }
                        else
                        {
                            btnDowloadpdforg.IsEnabled = false;
                        }
                    }
                    Button btnDowloadConv = tb.Items[indexDown + 2] as Button;
                    if (btnDowloadConv != null)
                    {
                        if (tinh_trang_hddt.Equals("2") || tinh_trang_hddt.Equals("3") || tinh_trang_hddt.Equals("4"))
                        {
                            btnDowloadConv.IsEnabled = true;
                        }
                        else
                        {
                            btnDowloadConv.IsEnabled = false;
                        }
                    }
                }
                else
                {
                    // For other partners the item at indexDown+2 is always disabled.
                    Button btnDowloadConv = tb.Items[indexDown + 2] as Button;
                    btnDowloadConv.IsEnabled = false;
                }
            }


        }
        /// <summary>
        /// Picks the browse layout: strLan "V" uses the V columns and any other language the E
        /// columns; KindReport 0 goes through EditMaNTFields, 1 is used as is, and any other value
        /// returns an empty string.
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
        /// Example: "ma_nt:100;ten:200" becomes "ma_nt:100:IV;ten:200"; only the part before the
        /// first colon is compared, and empty entries are kept, so trailing semicolons survive.
        /// </summary>
        public static string EditMaNTFields(string values)
        {
            string[] attributes = values.Split(';').ToArray();

            attributes = attributes.Select(x =>
            {
                if (x == "")
                    return x;

                string[] properties = x.Split(':');

                if (hiddenMaNTFields.Any(p => p == properties[0]))
                    return x + ":IV";
                else
                    return x;

            }).ToArray();


            return string.Join(";", attributes);
        }

        /// <summary>
        /// Reloads with the filter form's current filter, voucher codes and report kind, then makes
        /// the first row active and focuses the grid if there are rows.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();

            LoadData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, _frmLoc.ma_ct_filter,
                int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));

            if (oBrowse.DataGrid.Records.Count > 0)
            {
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0] as DataRecord;
                oBrowse.DataGrid.Focus();
            }
        }

        /// <summary>
        /// Shows the hidden filter form again; the Closing handler cancels the close and hides the
        /// form, so the same instance can be reopened.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;

            };
        }
        /// <summary>
        /// Returns every dmnt row with two extra columns: the base currency M_MA_NT0 as ma_nt0 and
        /// the M_READ_NUM option as read_num_type, copied into a table named TableNTInfo.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = StartupBase.SysObj.GetOption("M_READ_NUM");

            DataTable dt = StartupBase.SysObj.ExcuteReader(cmd).Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            return dt;
        }

        /// <summary>
        /// Returns the result of CheckEditVoucher when mct appears in the first list, and, if that
        /// is still 0 and mct appears in the second list, the result of CheckEditVouchertt;
        /// otherwise 0.
        /// </summary>
        public static int CheckPhanBo(string stt_rec, string mct)
        {
            int check = 0;
            string frm_mct = mct;
            #region kiem tra dieu kien xoa phan bo
            string M_FRMCT_MER = "PN1;PN9;HD9;PN2;PN6;HD1;HD2;HD6;PC1;BN1;PT1;BC1;PNG;PNA;PNB;PNC;HDM;HDA;HDB;HDX;PXF;PNF;HD5";
            string M_FRMCT_ORD = "HD3;HD4;PN9;HD9;PC1;BN1;PT1;BC1;PXF";

            // Contains tests the whole list string, so any substring matches. Example: "PC1" is in
            // both lists, so CheckEditVouchertt runs only when CheckEditVoucher returned 0, while
            // "HD3" reaches only CheckEditVouchertt.
            if (M_FRMCT_MER.Contains(frm_mct))
            {
                SqlCommand cmdm = new SqlCommand("exec [dbo].[CheckEditVoucher] @stt_rec");
                cmdm.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                check = (int)StartupBase.SysObj.ExcuteScalar(cmdm);
            }
            if (M_FRMCT_ORD.Contains(frm_mct) & check == 0)
            {
                SqlCommand cmdm = new SqlCommand("exec [dbo].[CheckEditVouchertt] @stt_rec");
                cmdm.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                check = (int)StartupBase.SysObj.ExcuteScalar(cmdm);
            }
            #endregion
            return check;

        }
    }
}

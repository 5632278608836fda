/*
 * Builds and shows a purchase summary report grid, with a drill-down for one item and a report
 * preview. Run loads the command record into CommandInfo, reads system options and opens the
 * FrmLoc search dialog. CallGridVouchers runs the first stored procedure named in store_proc. On
 * the first load it builds the FormBrowse grid and wires its keys. Later calls refill that same
 * grid. The static fields carry state between calls: the dates, the condition, the report style
 * and the open forms. Run must complete first, because every later step reads CommandInfo and
 * _frmSearch, and a refresh needs an oBrowse built by an earlier first load.
 */
using LorlaNor.SM.FormBrowse;
using System;
using System.Data;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;


namespace INTH1XTG
{
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Replaced on every call to CallGridVouchers. It holds the procedure's four result tables,
        /// renamed in order, plus the tbInfo table added here.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static string ngay_ct00 = String.Empty;
        public static string ngay_ct01 = String.Empty;
        public static int ky_bc = 1;
        /// <summary>
        /// Set only on the first load; a refresh and the drill-down read GetStringCondition from
        /// the search form again instead.
        /// </summary>
        public static string Condition = String.Empty;
        public static int KindStyleReport = -1;

        public static FrmLoc _frmSearch;
        public static FormBrowse oBrowse;
        public static FormBrowse _formDetail;
        public static DataRow CommandInfo = null;
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;
        private static System.Data.SqlClient.SqlCommand cmd;

        /// <summary>
        /// Stops early when no command record is found, and otherwise blocks in the search dialog
        /// until it closes.
        /// </summary>
        public override void Run()
        {
            Namespace = "POTH1TG";
            try
            {
                // Every later step reads columns such as store_proc, bar, bar2, rep_file and the
                // browse strings from this row.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    JalroTra.ExMessageBox.Show(1235, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Shutdown happens only when running outside a process named "ZalnoVel".
                    // Inside that host the method just returns and leaves the host running.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                //** Thuoc tinh he thong
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // The cast throws if the variable is not a DateTime; the catch below then logs the
                // error.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                // The title comes from bar when the language is "V" and from bar2 otherwise.
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Modal call, so the code below runs only after the search form closes.
                _frmSearch.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
            }

            catch (Exception exp)
            {
                // Errors are logged and not rethrown, so Run returns normally after a failure.
                SmErrorLib.ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Called with isFirstLoad true to build the grid, and with false (from CTRL_R) to refill
        /// the grid that already exists. ngayct00 must be a DateTime, because it is cast before
        /// anything else runs.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object ngayct00, string kieubc, string kybc, string AdvFilter, int KindReport)
        {
            try
            {
                // The start date in dd-MM-yyyy form, used only for the header row in tbInfo.
                string ngay_ctbd = string.Format("{0:dd-MM-yyyy}", (DateTime)ngayct00);
                string ngay_ctkt = string.Empty;
                string StringBrowse = string.Empty;


                string ReportTitleVn = "BÁO CÁO TỔNG HỢP HÀNG NHẬP MUA TRONG ";
                string ReportTitleEn = "PURCHASE REPORT IN ";

                // kieubc chooses the title suffix. For example, "3" yields "...TRONG THÁNG" and
                // "PURCHASE REPORT IN MONTHS". A value outside "1" to "5" leaves both titles
                // without a suffix.
                if (kieubc.Equals("1"))
                {
                    ReportTitleVn += "NGÀY";
                    ReportTitleEn += "DAYS";
                }
                else if (kieubc.Equals("2"))
                {
                    ReportTitleVn += "TUẦN";
                    ReportTitleEn += "WEEKS";
                }
                else if (kieubc.Equals("3"))
                {
                    ReportTitleVn += "THÁNG";
                    ReportTitleEn += "MONTHS";
                }
                else if (kieubc.Equals("4"))
                {
                    ReportTitleVn += "QUÝ";
                    ReportTitleEn += "QUARTERS";
                }
                else if (kieubc.Equals("5"))
                {
                    ReportTitleVn += "6 THÁNG";
                    ReportTitleEn += "HALF-YEAR";
                }

                DataTable dInfo = null;
                Infragistics.Windows.DataPresenter.FieldLayout _FLayout;
                if (isFirstLoad)
                {
	                // A non-numeric kybc makes int.Parse throw, and the catch at the end logs it.
	                ky_bc = int.Parse(kybc);
	                ngay_ct00 = string.IsNullOrEmpty(ngayct00.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngayct00);
	                Condition = _frmSearch.GetStringCondition();
	                KindStyleReport = KindReport;
	                //Database
	                cmd = new System.Data.SqlClient.SqlCommand();
	                // Only the part of store_proc before the first '|' is run; for "A|B" the text
	                // becomes "Exec A @Kieu_bc,@Ky_bc,...". The user's values travel as typed
	                // parameters.
	                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Kieu_bc,@Ky_bc,@Ngay_ct00,@Condition,@Maubc,@mLan";
	                cmd.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = kieubc;
	                cmd.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = kybc;
	                cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = ngay_ct00;
	                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition;
	                cmd.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindStyleReport;
	                cmd.Parameters.Add("@mLan", SqlDbType.Char).Value = JalroTra.StartupBase.M_LAN;
	                // The procedure must return at least four tables in this order, because they
	                // are renamed by position.
	                DataSourceReport = SysObj.ExcuteReader(cmd);
	                DataSourceReport.Tables[0].TableName = "tbDetail";
	                DataSourceReport.Tables[1].TableName = "tbStringBrowse";
	                DataSourceReport.Tables[2].TableName = "tbNgayct2";
	                DataSourceReport.Tables[3].TableName = "tbListnhom";
	
	                // Parameter
	                ngay_ct01 = string.IsNullOrEmpty(DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"].ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)(DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"]));
	                ngay_ctkt = string.Format("{0:dd-MM-yyyy}", (DateTime)(DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"]));
	
	
	                // Info
	                dInfo = new DataTable("tbInfo");
	                dInfo.Columns.Add("ngaybd", typeof(string));
	                dInfo.Columns.Add("ngaykt", typeof(string));
	                dInfo.Columns.Add("ReportTitleVn", typeof(string));
	                dInfo.Columns.Add("ReportTitleEn", typeof(string));
	                dInfo.Rows.Add(ngay_ctbd, ngay_ctkt, ReportTitleVn, ReportTitleEn);
	                DataSourceReport.Tables.Add(dInfo);
	
	                // The choice of layout string follows KindStyleReport.
	                StringBrowse = KindStyleReport == 0 ? DataSourceReport.Tables["tbStringBrowse"].Rows[0]["StringBrowse"].ToString() : DataSourceReport.Tables[1].Rows[0]["StringBrowseNT"].ToString();
	
	
	                // Grid
	
	                oBrowse = new FormBrowse(SysObj, DataSourceReport.Tables["tbDetail"].DefaultView, StringBrowse);
	                // F7 previews the report, F5 and a plain F5 key press open the drill-down,
	                // CTRL_R reruns the query and CTRL_L brings the search form back.
	                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
	                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
	                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
	                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
	                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
	                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "INTH1XTG_1"; // Mã ngôn ngữ cho cửa sổ browse
                    // Blocks until the grid window closes; the search form is closed only after
                    // that.
                    oBrowse.ShowDialog();
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    _frmSearch.Close();
                    return;
                }
                else
                {
	                // Reuses the existing oBrowse, so this branch needs an earlier first load.
	                cmd = new System.Data.SqlClient.SqlCommand();
	                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Kieu_bc,@Ky_bc,@Ngay_ct00,@Condition,@Maubc,@mLan";
	                cmd.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = kieubc;
	                cmd.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = kybc;
	                // The start date and report style come from this call and are stored for
	                // later reruns and the F5 drill-down.
	                ngay_ct00 = string.IsNullOrEmpty(ngayct00.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngayct00);
	                KindStyleReport = KindReport;
	                cmd.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = ngay_ct00;
	                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = _frmSearch.GetStringCondition();
	                cmd.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindStyleReport;
	                cmd.Parameters.Add("@mLan", SqlDbType.Char).Value = JalroTra.StartupBase.M_LAN;
	                DataSourceReport = SysObj.ExcuteReader(cmd);
	                DataSourceReport.Tables[0].TableName = "tbDetail";
	                DataSourceReport.Tables[1].TableName = "tbStringBrowse";
	                DataSourceReport.Tables[2].TableName = "tbNgayct2";
	                DataSourceReport.Tables[3].TableName = "tbListnhom";
	
	                // Parameter
	                ngay_ct01 = string.IsNullOrEmpty(DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"].ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)(DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"]));
	                ngay_ctkt = string.Format("{0:dd-MM-yyyy}", (DateTime)(DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"]));
	
	                // Info
	                dInfo = new DataTable("tbInfo");
	                dInfo.Columns.Add("ngaybd", typeof(string));
	                dInfo.Columns.Add("ngaykt", typeof(string));
	                dInfo.Columns.Add("ReportTitleVn", typeof(string));
	                dInfo.Columns.Add("ReportTitleEn", typeof(string));
	                dInfo.Rows.Add(ngay_ctbd, ngay_ctkt, ReportTitleVn, ReportTitleEn);
	                DataSourceReport.Tables.Add(dInfo);
	
	                // Grid
	                StringBrowse = KindStyleReport == 0 ? DataSourceReport.Tables["tbStringBrowse"].Rows[0]["StringBrowse"].ToString() : DataSourceReport.Tables[1].Rows[0]["StringBrowseNT"].ToString();
	                // The layouts are cleared and rebuilt, because a new report type or period can
	                // return a different set of columns than the current layout describes.
	                oBrowse.DataGrid.FieldLayouts.Clear();
	                _FLayout = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, StringBrowse, DataSourceReport.Tables["tbDetail"]);
	                oBrowse.DataGrid.FieldLayouts.Add(_FLayout);
	
	                LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, StringBrowse);
	
	                oBrowse.frmBrw.oBrowse.DataSource = DataSourceReport.Tables["tbDetail"].DefaultView;
	                // Old summary definitions are cleared before UpdateSumaryFields, so totals
	                // from the previous data are not kept alongside the new ones.
	                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
	                oBrowse.UpdateSumaryFields();
	                oBrowse.SetActiveRecord();
                }
                

            }

            catch (Exception exp)
            {
                SmErrorLib.ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Reads the current search form values and refills the open grid without creating a new
        /// window.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.txtKieuBc.Value.ToString().Trim(), _frmSearch.txtSokyBc.Text.Trim(), Condition, KindStyleReport);
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks the search form so that its next search is not treated as a first load.
            _frmSearch.isFirstLoad = false;

            _frmSearch.Visibility = Visibility.Visible;
            // Focus is set at Background priority, once the form has become visible. txtKieuBc is
            // focused last, so it ends up with focus.
            _frmSearch.Dispatcher.BeginInvoke((Action)(() =>
            {
                _frmSearch.txtSokyBc.Focus();
                _frmSearch.txtKieuBc.Focus();
            }),
                System.Windows.Threading.DispatcherPriority.Background);

            // Cancelling Closing and hiding the form keeps the same _frmSearch instance alive for
            // later refreshes. Each CTRL_L adds another such handler.
            _frmSearch.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Reacts only to F5 pressed with no modifier keys.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                oBrowse_F5(null, null);

            }
        }

        /// <summary>
        /// Opens a modal detail grid for the item on the active row, using the second stored
        /// procedure.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Group-by and summary rows are skipped; only data records carry an item code.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                    return;

                string ma_vt = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim();
                string ten_vt = "";
                // The item name shown in the title comes from ten_vt for language "V" and from
                // ten_vt2 otherwise.
                if (JalroTra.StartupBase.M_LAN == "V")
                    ten_vt = oBrowse.ActiveRecord.Cells["ten_vt"].Value.ToString().Trim();
                else
                    ten_vt = oBrowse.ActiveRecord.Cells["ten_vt2"].Value.ToString().Trim();

                if (string.IsNullOrEmpty(ma_vt))
                    return;
                

	            System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand();
	            // Runs the part of store_proc after the first '|', which is the drill-down
	            // procedure.
	            command.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate,@EndDate,@mavt,@Condition,@Maubc,@mLan";
	            // Uses the dates saved by the last CallGridVouchers run, so the detail covers the
	            // same period as the grid.
	            command.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = ngay_ct00;
	            command.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = ngay_ct01;
	            command.Parameters.Add("@mavt", SqlDbType.VarChar).Value = ma_vt;
	            command.Parameters.Add("@Condition", SqlDbType.VarChar).Value = _frmSearch.GetStringCondition();
	            command.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindStyleReport;
	            command.Parameters.Add("@mLan", SqlDbType.Char).Value = JalroTra.StartupBase.M_LAN;
	            DataSet dds = SysObj.ExcuteReader(command);
	            dds.Tables[0].TableName = "tbDetail";
	
	            // The detail grid is bound to a copy of the result table rather than to the table
	            // itself.
	            DataTable dt = dds.Tables[0].Copy();
	
	            string VBrowse1 = "";
	            string EBrowse1 = "";
	
	            String[] VBrowse2 = null;
	
	
	            // Vietnamese uses VBrowse1 and VBrowse2, and any other language switches to
	            // EBrowse1 and EBrowse2. Each string is split on '|' and only its first segment is
	            // kept.
	            string VLBrowse1 = CommandInfo["VBrowse1"].ToString().Trim();
	            String[] arrVBrowse_Grp = VLBrowse1.Split('|');
	            string VLBrowse2 = CommandInfo["VBrowse2"].ToString().Trim();
	            VBrowse2 = VLBrowse2.Split('|');
	
	
	            if (JalroTra.StartupBase.M_LAN != "V")
	            {
	                string ELBrowse1 = CommandInfo["EBrowse1"].ToString().Trim();
	                arrVBrowse_Grp = ELBrowse1.Split('|');
	                string ELBrowse2 = CommandInfo["EBrowse2"].ToString().Trim();
	                VBrowse2 = ELBrowse2.Split('|');
	            }
	
	
	            VBrowse1 = arrVBrowse_Grp[0];
	            EBrowse1 = VBrowse2[0];
	            // For example, with language "E" and KindStyleReport 1, the layout is the first
	            // segment of EBrowse2.
	            string StringBrowse2 = KindStyleReport == 0 ? VBrowse1 : EBrowse1;


	            _formDetail = new FormBrowse(SysObj, dt.DefaultView, StringBrowse2);
	            // Owned by the main grid window, so the detail window stays in front of it.
	            _formDetail.frmBrw.Owner = oBrowse.frmBrw;
	            _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
	            
	
	            _formDetail.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((JalroTra.StartupBase.M_LAN.Equals("V") ? "Chi tiet ps cua " : "Details of item: ") + ma_vt + " - " + ten_vt);
	
	            _formDetail.frmBrw.LanguageID = "INTH1XTG_2"; // Mã ngôn ngữ cho cửa sổ browse
	            _formDetail.ShowDialog();
            }

            catch (Exception exp)
            {
                SmErrorLib.ErrorLog.CatchMessage(exp);
            }
            
        }

        /// <summary>
        /// Splits fieldList on ';' and takes the text before ':' in each entry as a column name.
        /// Each name missing from data is written to the debug output; for "ma_vt:100;xx:50" with
        /// no xx column, it writes "Column xx is invalid.". A null or empty table or list returns
        /// at once.
        /// </summary>
        static void Verify(DataTable data, String fieldList)
        {
            if ((data == null) || (data.Columns.Count == 0)) return;

            if ((fieldList == null) || (fieldList.Length == 0)) return;

            bool isValidField = false;

            System.Data.DataColumnCollection columns = data.Columns;

            string[] fieldsInformation = fieldList.Split(";".ToCharArray());
            string[] fieldModel;
            int i;


            foreach (string fInfo in fieldsInformation)
            {
                fieldModel = fInfo.Split(":".ToCharArray());
                isValidField = false;

                for (i = 0; i < columns.Count; i++)
                {
                    if (columns[i].ColumnName == fieldModel[0])
                    {
                        isValidField = true;
                        break;
                    }
                }

                if (!isValidField)
                    System.Diagnostics.Debug.WriteLine(string.Format("Column {0} is invalid.", fieldModel[0]));
            }
        }


        /// <summary>
        /// Copies the grid's data, with its current filter, into DataSourceReport as tbPh, then
        /// previews the report file named by rep_file.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager reportManager = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            reportManager.Preview(DataSourceReport);
        }

        static void Print()
        {
            FrmIn _frmIn = new FrmIn();
            // FrmIn receives a copy, so its column removals leave DataSourceReport untouched.
            _frmIn.dsPrint = DataSourceReport.Copy();
            _frmIn.ShowDialog();

            return;
        }

        /// <summary>
        /// Language "V" (compared in upper case) reads the Vbrowse columns and any other language
        /// reads the Ebrowse columns. A KindReport other than 1 or 2 returns an empty string.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport)
        {
            string local = string.Empty;
            switch (JalroTra.StartupBase.M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            local = CommandInfo["Vbrowse1"].ToString();
                            break;

                        case 2:
                            local = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    return local;
            }
            switch (KindReport)
            {
                case 1:
                    local = CommandInfo["Ebrowse1"].ToString();
                    break;

                case 2:
                    local = CommandInfo["Ebrowse2"].ToString();
                    break;
            }
            return local;
        }

    }
}




namespace INTH1XTG.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {

        /// <summary>
        /// Created once and wrapped by Synchronized, so every caller shares one thread-safe
        /// settings instance.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
    }
}

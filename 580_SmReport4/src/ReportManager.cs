/*
 * Loads a report group's print templates and the user's saved choice into static tables, keeps the
 * data to print, and maintains templates through stored procedures. A constructor, or
 * CreateReportManager for voucher print windows, fills dt and dtdmbcuser through ReadTemplates.
 * InitDataReportManager or Preview stores the data in DataSetReport, and Preview then opens the
 * template window, which works from these statics. Since every table, filter and choice is static,
 * the last load holds for the whole process, and the insert, modify, delete and user-choice
 * methods act on the group in SqlTableObjectMa_File. Most methods log failures with
 * ErrorLog.CatchMessage; GetSignature, the path builders, CheckExistsReport and setActiveReportUNC
 * let exceptions reach the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DalnoLio;
using Sql = DalnoLio.Sql;
using SmErrorLib;
using SysLib;
using SysReport;

namespace SmReport4
{
    /// <summary>
    /// The v4 report manager (written from its callers; no copy of it is in the tree): the v4 twin
    /// of SmReport.ReportManager (072_SmReport), on the v4 session (DalnoLio.StartupBase.SysObj,
    /// DalnoLio.Sql). A module builds one for its report group (dmbc.ma_file) and calls Preview
    /// with its data, which opens the template list window (FrmManageReport with
    /// ControlFilterReport). The template table, the user's saved choice and the data are static
    /// and shared with the report window, as in v3.
    /// </summary>
    public class ReportManager
    {
        /// <summary>
        /// Every select here reads the v_dmbc view; CopyReport's update names the dmbc table
        /// directly.
        /// </summary>
        public static string sqlTableName = "dmbc";
        public static string sqlViewName = "v_dmbc";
        // The columns every select of the template table reads; [default] is a T-SQL keyword.
        public static string SqlTableObjectName = "id,stt,ma_file,nhom_bc,mau,lan,report,caption,caption2,title,status,[default],subreport," +
                                                "hidden,refreport,nd51,mau_tu_in,so_lien,sl_dong,pre_show,is_hddt,mau_ttqd,tt68,rpt_inlt,is_rptlt,is_gopvt,is_signature";
        /// <summary>
        /// Holds the group of the last Load or CreateReportManager; ReloadTemplates, UpdateDmbcuser
        /// and setActiveReportUNC act on it, so they must follow one of those loads.
        /// </summary>
        public static string SqlTableObjectMa_File;
        /// <summary>
        /// Holds the data the report prints: InitDataReportManager stores a reshaped copy here,
        /// Preview stores the caller's DataSet as is, and GetSignature writes into its
        /// TableSysObject.
        /// </summary>
        public static DataSet DataSetReport = null;
        public static SqlDataAdapter DataAdapterReport = null;

        /// <summary>
        /// Set by Load and CreateReportManager; UserName falls back to StartupBase.SysObj while
        /// this is still null.
        /// </summary>
        public static SysObject SysObj;
        /// <summary>
        /// Filled by reference through SysLib.RemotingClient.InitClientRemoteReportObject on each
        /// load.
        /// </summary>
        public static ReportObject ReportObj;

        /// <summary>Templates of the group (dmbc) and the user's saved choice (dmbcuser).</summary>
        public static DataTable dt = new DataTable();
        /// <summary>
        /// ReadTemplates replaces this reference on each load and setActiveReportUNC may replace
        /// it; the row ReadTemplates adds for a user with no saved choice exists only in memory.
        /// </summary>
        public static DataTable dtdmbcuser = new DataTable();

        public static string reportfilter = "";
        // -1: every kind; 0, 1, 2: only kind 01, 02, 03.
        public static int KindStyleReport = -1;
        /// <summary>
        /// Set only by the four-argument constructor; being static, it keeps its value for later
        /// instances that don't pass one.
        /// </summary>
        public static string nh_bc = string.Empty;
        /// <summary>
        /// The extra WHERE text Load builds from the invoice-form options; it stays here after the
        /// load.
        /// </summary>
        public static string _mau_ttqd = string.Empty;

        /// <summary>
        /// GetPath supplies the folder prefix that both path builders put before the layout file
        /// names.
        /// </summary>
        public static ReportDrive Drive = new ReportDrive();

        /// <summary>The signature the user typed for a template that needs one (is_signature = 1).</summary>
        public static string stringSignature = string.Empty;
        /// <summary>Set when the user cancelled the signature prompt.</summary>
        public static bool isSignatureCancel = false;

        /// <summary>
        /// Each instance has its own window, which Preview shows modally.
        /// </summary>
        public FrmManageReport _frm;

        /// <summary>
        /// KindStyleReport and nh_bc are static, so a constructor that doesn't set them leaves
        /// whatever an earlier instance put there.
        /// </summary>
        public ReportManager(string ReportGroupName)
            : this(StartupBase.SysObj, ReportGroupName)
        {
        }

        public ReportManager(string ReportGroupName, int _KindStyleReport)
            : this(StartupBase.SysObj, ReportGroupName, _KindStyleReport)
        {
        }

        public ReportManager(string ReportGroupName, int _KindStyleReport, string nhom_bc)
            : this(StartupBase.SysObj, ReportGroupName, _KindStyleReport, nhom_bc)
        {
        }

        public ReportManager(SysObject LocalSysObj, string ReportGroupName)
        {
            // The window is made first, so Preview still shows it when loading fails.
            _frm = new FrmManageReport();
            try
            {
                Load(LocalSysObj, ReportGroupName);
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so the object is still built; if it came
                // before ReadTemplates ran, dt and dtdmbcuser still hold what an earlier load
                // left.
                ErrorLog.CatchMessage(ex);
            }
        }

        public ReportManager(SysObject LocalSysObj, string ReportGroupName, int _KindStyleReport)
        {
            _frm = new FrmManageReport();
            try
            {
                // A value outside -1..2 is ignored and the static keeps its previous value; for
                // example 5 on a fresh start leaves -1.
                if (_KindStyleReport >= -1 && _KindStyleReport <= 2)
                    KindStyleReport = _KindStyleReport;
                Load(LocalSysObj, ReportGroupName);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public ReportManager(SysObject LocalSysObj, string ReportGroupName, int _KindStyleReport, string nhom_bc)
        {
            _frm = new FrmManageReport();
            try
            {
                // Stored before Load, so it is in place even when loading fails.
                nh_bc = nhom_bc;
                if (_KindStyleReport >= -1 && _KindStyleReport <= 2)
                    KindStyleReport = _KindStyleReport;
                Load(LocalSysObj, ReportGroupName);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static string UserName
        {
            // Reads user_name from the first UserInfo row of the loaded session, or of the startup
            // session when none is loaded yet.
            get { return (SysObj ?? StartupBase.SysObj).UserInfo.Rows[0]["user_name"].ToString(); }
        }

        /// <summary>
        /// Loads the templates of the group that fit the invoice form options (M_MAU_TT_QD, and
        /// M_TT_AD_HDDT for the tt68 forms) and the user's saved choice into dt and dtdmbcuser.
        /// </summary>
        private static void Load(SysObject LocalSysObj, string ReportGroupName)
        {
            // A null session falls back to the startup one, so the later static calls run on the
            // same session.
            SysObj = LocalSysObj ?? StartupBase.SysObj;
            SysLib.RemotingClient.InitClientRemoteReportObject(ref ReportObj);

            // Only the text before the first ';' of M_MAU_TT_QD is used, as a prefix; rows with an
            // empty mau_ttqd always pass. Quotes are doubled because the value goes into the SQL text.
            string[] arrMattqd = SysObj.GetOption("M_MAU_TT_QD").ToString().Split(';');
            // Only the trimmed option text "2" selects the tt68 = 1 templates; any other value,
            // e.g. "1", selects tt68 = 0. Rows with no tt68 pass either way.
            bool TT_AD_HDDT = SysObj.GetOption("M_TT_AD_HDDT").ToString().Trim().Equals("2");
            // Split always yields at least one element, so [0] exists even without a ';'. With
            // M_MAU_TT_QD = "A;B" this adds " and (mau_ttqd like 'A%' or isnull(mau_ttqd,'')='')".
            _mau_ttqd = " and (mau_ttqd like '" + arrMattqd[0].Trim().Replace("'", "''") + "%' or isnull(mau_ttqd,'')='')";
            _mau_ttqd += TT_AD_HDDT ? " and (tt68 like '1' or isnull(tt68,'')='')" : " and (tt68 like '0' or isnull(tt68,'')='')";

            // Set before the command runs so ReadTemplates can stamp the in-memory choice with
            // this group.
            SqlTableObjectMa_File = ReportGroupName;
            // Two result sets in this order: the templates of the group, then the user's choice.
            SqlCommand myCommand = new SqlCommand(
                " Select " + SqlTableObjectName + " From " + sqlViewName
                + " where ma_file=@ma_file" + _mau_ttqd
                + " and ISNULL(is_rptlt, '') = '' ORDER BY lan,mau,stt;"
                + " SELECT * FROM dmbcuser WHERE ma_file LIKE @ma_file AND user_name LIKE @user_name");
            // A null group is sent as an empty string, which matches only rows whose ma_file is
            // empty.
            myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
            myCommand.Parameters.Add(new SqlParameter("@user_name", UserName));
            // The template select drops rows that have an is_rptlt value. The dmbcuser select uses
            // LIKE, so a % or _ in the group or user name works as a wildcard.
            ReadTemplates(myCommand);
        }

        /// <summary>
        /// Fills dt and dtdmbcuser from the two result sets of the command. A user with no saved
        /// choice gets one in memory: the VND/Việt row among the default rows, else the first
        /// default row, else the VND/Việt row, else the first row.
        /// </summary>
        private static void ReadTemplates(SqlCommand command)
        {
            // Any failure here reaches the caller; the constructors and CreateReportManager log
            // it.
            DataSet data_src = Sql.ExcuteReader(command);
            dt = data_src.Tables[0];
            // This runs after each fill of dt, both here and in ReloadTemplates.
            QuickReport.AddQuickReport(dt);
            dtdmbcuser = data_src.Tables[1];

            // No choice is made when the group has no templates, and a saved choice is kept
            // exactly as read.
            if (dt.Rows.Count == 0 || dtdmbcuser.Rows.Count > 0) return;
            DataRow[] dRowdeft = dt.Select("[default] = 1");
            // Example: default rows A and B, where only B has mau VND and lan Việt, pick B. With
            // no such default row the first default row wins; with no default rows it is dt's
            // VND/Việt row, else its first row. The row may come from a copy, but only its id is
            // read.
            DataRow chosen = dRowdeft.Length > 0
                ? (get_Start_VND_V(dRowdeft.CopyToDataTable()) ?? dRowdeft[0])
                : (get_Start_VND_V(dt) ?? dt.Rows[0]);
            // The row is only added to the in-memory table and nothing here writes it to dmbcuser,
            // so each load repeats this until UpdateDmbcuser stores a row.
            DataRow dr = dtdmbcuser.NewRow();
            dr["ma_file"] = SqlTableObjectMa_File;
            dr["user_name"] = UserName;
            dr["id"] = chosen["id"];
            dtdmbcuser.Rows.Add(dr);
        }

        /// <summary>
        /// Loads the templates of a voucher's print window: the group's, and with M_MAU_IN_HDDT = 1
        /// also the customer templates of the voucher type (StartupBase.Ma_ct).
        /// </summary>
        public static void CreateReportManager(string ReportGroupName)
        {
            try
            {
                // This always uses the startup session, unlike Load, which can take another.
                SysObj = StartupBase.SysObj;
                SysLib.RemotingClient.InitClientRemoteReportObject(ref ReportObj);

                SqlTableObjectMa_File = ReportGroupName;
                // Unlike Load, no invoice-form filter on mau_ttqd or tt68 applies here.
                string sql = " Select " + SqlTableObjectName + " From " + sqlViewName
                             + " where (ma_file LIKE @ma_file and ISNULL(is_rptlt, '') = '')";
                // With option "1" the select also returns CUST templates whose ma_file or report
                // contains the voucher type, whatever their group or is_rptlt. For example,
                // voucher type X matches ma_file "aXb".
                if (SysObj.GetOption("M_MAU_IN_HDDT").ToString().Trim().Equals("1"))
                {
                    sql += " OR((ma_file LIKE '%' + @ma_ct + '%' OR report LIKE '%' + @ma_ct + '%')" +
                           "AND ISNULL(nhom_bc, '') LIKE '%CUST%')";
                }
                sql += " ORDER BY lan,mau,stt;";
                // The dmbcuser select still filters on the group only, so the saved choice stays
                // per group even when customer templates are listed.
                SqlCommand myCommand = new SqlCommand(sql + " SELECT * FROM dmbcuser WHERE ma_file LIKE @ma_file AND user_name LIKE @user_name");
                myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
                // A null voucher type becomes "", and '%' + '' + '%' matches any non-null ma_file
                // or report, so every CUST template is then listed.
                myCommand.Parameters.Add(new SqlParameter("@ma_ct", StartupBase.Ma_ct ?? string.Empty));
                myCommand.Parameters.Add(new SqlParameter("@user_name", UserName));
                ReadTemplates(myCommand);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Returns the first match of Select whose mau is 'VND' and lan is 'Việt', or null;
        /// ReadTemplates falls back when it gets null.
        /// </summary>
        public static DataRow get_Start_VND_V(DataTable dt)
        {
            DataRow[] rows = dt.Select("mau = 'VND' AND lan = 'Việt'");
            return rows.Length > 0 ? rows[0] : null;
        }

        /// <summary>
        /// Keeps a copy of the data for the report: the rows each table's view shows, in its order,
        /// with so_ct trimmed, and the relations.
        /// </summary>
        public static void InitDataReportManager(DataSet LocalDataSet)
        {
            try
            {
                // Copy brings schema, rows and relations; the rows are replaced below, so only the
                // structure of the copy is kept.
                DataSet DataSetMain = LocalDataSet.Copy();
                DataRelation[] drArray = null;
                if (LocalDataSet.Relations.Count > 0)
                {
                    // The array is filled from the copy, so the relations point at DataSetMain's
                    // own tables and can be added back to it.
                    drArray = new DataRelation[DataSetMain.Relations.Count];
                    DataSetMain.Relations.CopyTo(drArray, 0);
                }
                // The relations are detached while rows are cleared and re-added, and put back
                // only after every table is filled.
                DataSetMain.Relations.Clear();

                for (int i = 0; i < LocalDataSet.Tables.Count; i++)
                {
                    DataSetMain.Tables[i].Rows.Clear();
                    // ToTable applies the view's filter and sort, so hidden rows are dropped and
                    // the view's order is kept. It also keeps the column order that the ItemArray
                    // copy below relies on.
                    DataTable dtMain = LocalDataSet.Tables[i].DefaultView.ToTable();
                    // Uses the calling thread's culture, which governs string comparison and
                    // sorting inside the table.
                    DataSetMain.Tables[i].Locale = Thread.CurrentThread.CurrentCulture;
                    for (int j = 0; j < dtMain.Rows.Count; j++)
                    {
                        // Trimming happens on the view copy, so the caller's tables keep their
                        // so_ct values unchanged; a null so_ct stays null.
                        if (dtMain.Columns.Contains("so_ct") && dtMain.Rows[j]["so_ct"] != DBNull.Value)
                            dtMain.Rows[j]["so_ct"] = dtMain.Rows[j]["so_ct"].ToString().Trim();
                        DataSetMain.Tables[i].Rows.Add(dtMain.Rows[j].ItemArray);
                    }
                }
                if (drArray != null)
                    DataSetMain.Relations.AddRange(drArray);
                // Stored only after every table is copied; on an exception DataSetReport keeps its
                // previous value.
                DataSetReport = DataSetMain;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// A copy of the data in which rows in the home currency (M_MA_NT0) have no ma_nt and
        /// ty_gia, for the foreign-currency templates.
        /// </summary>
        public static DataSet ChangeMa_nt0DataReportManager(DataSet DataSetMain, SysObject SysO)
        {
            // Returns null in two cases, no session or a failure while copying, and callers must
            // handle both.
            if (SysO == null) return null;
            try
            {
                // Works on a copy, so the caller's data keep their home-currency codes.
                DataSet dsNew = DataSetMain.Copy();
                string ma_nt0 = SysO.GetOption("M_MA_NT0").ToString();
                foreach (DataTable table in dsNew.Tables)
                {
                    // Tables without ma_nt are left as they are, and ty_gia is cleared only where
                    // the table has that column.
                    if (!table.Columns.Contains("ma_nt")) continue;
                    bool blTyGia = table.Columns.Contains("ty_gia");
                    foreach (DataRow row in table.Rows)
                    {
                        // This is an exact, case-sensitive match. With M_MA_NT0 = "VND", a row
                        // with "VND" loses ma_nt and ty_gia while "vnd" or "USD" keep them. A null
                        // ma_nt reads as "" and matches only an empty option.
                        if (!row["ma_nt"].ToString().Equals(ma_nt0)) continue;
                        row["ma_nt"] = DBNull.Value;
                        if (blTyGia) row["ty_gia"] = DBNull.Value;
                    }
                }
                return dsNew;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return null;
        }

        public void Preview(DataSet LocalDataSet)
        {
            // The caller's DataSet is used as is, not the reshaped copy InitDataReportManager
            // makes; the window reads it from this static.
            DataSetReport = LocalDataSet;
            DataAdapterReport = null;
            // Blocks until the template window closes.
            _frm.ShowDialog();
        }

        /// <summary>
        /// Asks the user for the signature of a template that needs one and puts it in the
        /// report's TableSysObject. False when the user cancels or gives none.
        /// </summary>
        public static bool GetSignature()
        {
            bool vie = StartupBase.IsVie;
            // The owner is the application's active window, or none when there is no active window
            // or no WPF Application, in which case CenterOwner has nothing to center on.
            Window window = new Window
            {
                Title = vie ? "Chữ ký" : "Signature",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current != null ? Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) : null
            };
            // Prefilled with the last signature, so a repeated print offers it again.
            TextBox text = new TextBox { Width = 260, Margin = new Thickness(0, 4, 0, 8), Text = stringSignature };
            Button ok = new Button { Content = vie ? "Nhận" : "OK", Width = 80, IsDefault = true };
            Button cancel = new Button { Content = vie ? "Hủy bỏ" : "Cancel", Width = 80, IsCancel = true, Margin = new Thickness(6, 0, 0, 0) };
            // Setting DialogResult closes the modal window with true. Cancel or Escape (through
            // IsCancel), or closing the window, makes ShowDialog return false.
            ok.Click += (s, e) => window.DialogResult = true;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel root = new StackPanel { Margin = new Thickness(10) };
            root.Children.Add(new TextBlock { Text = vie ? "Nhập chữ ký in trên báo cáo:" : "Signature printed on the report:" });
            root.Children.Add(text);
            root.Children.Add(buttons);
            window.Content = root;
            // Focus is set once the window has loaded, when the box can take it.
            window.Loaded += (s, e) => text.Focus();

            // A blank or whitespace-only entry counts as a cancel: "  " clears the stored
            // signature and sets isSignatureCancel.
            if (window.ShowDialog() != true || string.IsNullOrEmpty(text.Text.Trim()))
            {
                stringSignature = string.Empty;
                isSignatureCancel = true;
                return false;
            }
            stringSignature = text.Text.Trim();
            isSignatureCancel = false;
            // Written only when the data has a TableSysObject with at least one row, and that
            // first row must have a Signature column.
            if (DataSetReport != null && DataSetReport.Tables.Contains("TableSysObject") && DataSetReport.Tables["TableSysObject"].Rows.Count > 0)
                DataSetReport.Tables["TableSysObject"].Rows[0]["Signature"] = stringSignature;
            return true;
        }

        /// <summary>
        /// The layout file(s) of a template row: its folder plus report.repx, then each subreport
        /// joined with '|'. "" when the row has no mau, lan or report.
        /// </summary>
        public static string GetPathTemplateReport(Infragistics.Windows.DataPresenter.DataRecord currentRecord)
        {
            // The folder comes from the row behind the grid record, while mau, lan and report come
            // from its cells; a DBNull cell reads as "".
            string path = Drive.GetPath(currentRecord.DataItem as DataRowView);
            string mau = currentRecord.Cells["mau"].Value.ToString().Trim();
            string lan = currentRecord.Cells["lan"].Value.ToString().Trim();
            string report = currentRecord.Cells["report"].Value.ToString().Trim();
            string[] subreport = null;
            // A DBNull or blank subreport means no subreports are added.
            if (currentRecord.Cells["subreport"].Value != DBNull.Value && !string.IsNullOrEmpty(currentRecord.Cells["subreport"].Value.ToString().Trim()))
                subreport = currentRecord.Cells["subreport"].Value.ToString().Trim().Split('|');
            if (string.IsNullOrEmpty(lan) || string.IsNullOrEmpty(mau) || string.IsNullOrEmpty(report))
                return "";

            string folder = path;
            // Example: folder F, report R and subreport "S1|S2" give "FR.repx|FS1.repx|FS2.repx",
            // with every part getting the same folder.
            path += report + ".repx";
            if (subreport != null)
                foreach (string sub in subreport)
                    path += "|" + folder + sub + ".repx";
            return path;
        }

        /// <summary>The layout file of a template row's batch print (rpt_inlt), or "".</summary>
        public static string GetPathTemplateRpt_PreviewLT(Infragistics.Windows.DataPresenter.DataRecord currentRecord)
        {
            string path = Drive.GetPath(currentRecord.DataItem as DataRowView);
            string mau = currentRecord.Cells["mau"].Value.ToString().Trim();
            string lan = currentRecord.Cells["lan"].Value.ToString().Trim();
            string report_lt = (currentRecord.DataItem as DataRowView)["rpt_inlt"].ToString().Trim();
            if (string.IsNullOrEmpty(lan) || string.IsNullOrEmpty(mau) || string.IsNullOrEmpty(report_lt))
                return "";
            // Example: folder F and rpt_inlt "L" give "FL.repx"; a blank mau, lan or rpt_inlt
            // gives "".
            return path + report_lt + ".repx";
        }

        public static bool CheckExistsReport(TemplateReport template, DataTable tb)
        {
            // Counts matches across every group, since ma_file is not tested. LIKE treats % and _
            // in the values as wildcards, and a null field is sent as "".
            SqlCommand myCommand = new SqlCommand(" Select COUNT(*) From " + sqlViewName + " where mau LIKE @mau AND lan LIKE @lan AND report LIKE @report");
            myCommand.Parameters.Add(new SqlParameter("@mau", (object)template.mau ?? string.Empty));
            myCommand.Parameters.Add(new SqlParameter("@lan", (object)template.lan ?? string.Empty));
            myCommand.Parameters.Add(new SqlParameter("@report", (object)template.report ?? string.Empty));
            // COUNT(*) comes back as an int, so the cast holds; any failure reaches the caller.
            return (int)Sql.ExcuteScalar(myCommand) > 0;
        }

        // dmbc stores the currency and the language as numbers.
        private static int MauCode(string mau)
        {
            // Only the exact text "Ngoại tệ" gives 1; anything else, null included, gives 0.
            return mau == "Ngoại tệ" ? 1 : 0;
        }

        private static int LanCode(string lan)
        {
            // Only exact matches count: "Anh" gives 1, the text " Việt - Anh" exactly as written
            // gives 2, and every other value, null included, gives 0.
            if (lan == "Anh") return 1;
            if (lan == " Việt - Anh") return 2;
            return 0;
        }

        /// <summary>Reads the group's templates again after a change.</summary>
        private static void ReloadTemplates(string sort)
        {
            // Unlike Load, this reads every template of the group with no invoice-form or is_rptlt
            // filter, and it leaves dtdmbcuser untouched.
            SqlCommand myCommand = new SqlCommand(" Select " + SqlTableObjectName + " From " + sqlViewName + " where ma_file=@ma_file");
            myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File ?? string.Empty));
            // Replaces the dt reference, so anything still holding the old table keeps the old
            // rows.
            dt = Sql.ExcuteReader(myCommand).Tables[0];
            QuickReport.AddQuickReport(dt);
            // The sort applies to the view only; rows in dt stay in the order the query returned
            // them.
            dt.DefaultView.Sort = sort;
        }

        /// <summary>Adds a template (Proc_InsertDmbc); the new id, or "0" when it failed.</summary>
        public static string InsertTemplateReport(TemplateReport newTemplate, string mau_tu_in)
        {
            try
            {
                // The procedure's first cell of its first result is the new id, with "0" meaning
                // nothing was added.
                SqlCommand myCommand = new SqlCommand("Proc_InsertDmbc");
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add(new SqlParameter("@ma_file", newTemplate.ma_file));
                // mau and lan are sent as the numeric codes from MauCode and LanCode, not as text.
                myCommand.Parameters.Add(new SqlParameter("@mau", MauCode(newTemplate.mau)));
                myCommand.Parameters.Add(new SqlParameter("@nhom_bc", newTemplate.nhom_bc));
                myCommand.Parameters.Add(new SqlParameter("@lan", LanCode(newTemplate.lan)));
                myCommand.Parameters.Add(new SqlParameter("@report", newTemplate.report));
                myCommand.Parameters.Add(new SqlParameter("@caption", newTemplate.caption));
                myCommand.Parameters.Add(new SqlParameter("@caption2", newTemplate.caption2));
                myCommand.Parameters.Add(new SqlParameter("@title", newTemplate.title));
                myCommand.Parameters.Add(new SqlParameter("@status", newTemplate.status));
                myCommand.Parameters.Add(new SqlParameter("@default", newTemplate.def));
                myCommand.Parameters.Add(new SqlParameter("@nd51", newTemplate.nd51));
                myCommand.Parameters.Add(new SqlParameter("@subreport", newTemplate.subreport));
                myCommand.Parameters.Add(new SqlParameter("@refreport", newTemplate.refreport));
                myCommand.Parameters.Add(new SqlParameter("@hidden", newTemplate.hidden));
                myCommand.Parameters.Add(new SqlParameter("@mau_tu_in", mau_tu_in));
                myCommand.Parameters.Add(new SqlParameter("@so_lien", newTemplate.so_lien));
                myCommand.Parameters.Add(new SqlParameter("@stt", newTemplate.stt));
                myCommand.Parameters.Add(new SqlParameter("@sl_dong", newTemplate.sl_dong));
                myCommand.Parameters.Add(new SqlParameter("@pre_show", newTemplate.pre_show));

                string result = Sql.ExcuteReader(myCommand).Tables[0].Rows[0][0].ToString();
                if (!result.Equals("0"))
                {
                    // Refreshes dt only after a success, sorted by lan and mau descending, then by
                    // stt.
                    ReloadTemplates("lan desc,mau desc, stt");
                    return result;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Reached both after a "0" result and after a logged exception.
            return "0";
        }

        /// <summary>Adds a copy of a template row (Proc_InsertDmbc); the new id, or "0".</summary>
        public static string InsertTemplateReport(DataRow newTemplate, string mau_tu_in)
        {
            // Copies the row's fields into a TemplateReport. mau and lan are read as text, and the
            // overload codes them again through MauCode and LanCode.
            TemplateReport template = new TemplateReport
            {
                ma_file = newTemplate["ma_file"].ToString(),
                mau = newTemplate["mau"].ToString(),
                nhom_bc = newTemplate["nhom_bc"].ToString(),
                lan = newTemplate["lan"].ToString(),
                report = newTemplate["report"].ToString(),
                caption = newTemplate["caption"].ToString(),
                caption2 = newTemplate["caption2"].ToString(),
                title = newTemplate["title"].ToString(),
                status = Sys.Data.ToInt(newTemplate["status"]),
                def = Sys.Data.ToInt(newTemplate["default"]),
                nd51 = Sys.Data.ToInt(newTemplate["nd51"]),
                subreport = newTemplate["subreport"].ToString(),
                refreport = newTemplate["refreport"].ToString(),
                hidden = Sys.Data.ToInt(newTemplate["hidden"]),
                so_lien = Sys.Data.ToDec(newTemplate["so_lien"]),
                stt = Sys.Data.ToDec(newTemplate["stt"]),
                sl_dong = Sys.Data.ToDec(newTemplate["sl_dong"]),
                pre_show = Sys.Data.ToInt(newTemplate["pre_show"])
            };
            return InsertTemplateReport(template, mau_tu_in);
        }

        /// <summary>Saves a template's settings (Proc_ModifyDmbc); true when done.</summary>
        public static bool ModifyTemplateReport(TemplateReport newTemplate)
        {
            try
            {
                SqlCommand myCommand = new SqlCommand("Proc_ModifyDmbc");
                myCommand.CommandType = CommandType.StoredProcedure;
                myCommand.Parameters.Add(new SqlParameter("@ma_file", newTemplate.ma_file));
                myCommand.Parameters.Add(new SqlParameter("@mau", MauCode(newTemplate.mau)));
                myCommand.Parameters.Add(new SqlParameter("@nhom_bc", newTemplate.nhom_bc));
                myCommand.Parameters.Add(new SqlParameter("@lan", LanCode(newTemplate.lan)));
                myCommand.Parameters.Add(new SqlParameter("@report", newTemplate.report));
                myCommand.Parameters.Add(new SqlParameter("@caption", newTemplate.caption));
                myCommand.Parameters.Add(new SqlParameter("@caption2", newTemplate.caption2));
                myCommand.Parameters.Add(new SqlParameter("@title", newTemplate.title));
                myCommand.Parameters.Add(new SqlParameter("@status", newTemplate.status));
                myCommand.Parameters.Add(new SqlParameter("@default", newTemplate.def));
                myCommand.Parameters.Add(new SqlParameter("@nd51", newTemplate.nd51));
                myCommand.Parameters.Add(new SqlParameter("@mau_ttqd", newTemplate.mau_ttqd));
                myCommand.Parameters.Add(new SqlParameter("@subreport", newTemplate.subreport));
                myCommand.Parameters.Add(new SqlParameter("@refreport", newTemplate.refreport));
                myCommand.Parameters.Add(new SqlParameter("@hidden", newTemplate.hidden));
                myCommand.Parameters.Add(new SqlParameter("@so_lien", newTemplate.so_lien));
                myCommand.Parameters.Add(new SqlParameter("@stt", newTemplate.stt));
                myCommand.Parameters.Add(new SqlParameter("@sl_dong", newTemplate.sl_dong));
                myCommand.Parameters.Add(new SqlParameter("@pre_show", newTemplate.pre_show));

                // Success means the first cell reads exactly "1"; any other value returns false
                // without reloading.
                if (Sql.ExcuteReader(myCommand).Tables[0].Rows[0][0].ToString().Equals("1"))
                {
                    ReloadTemplates("lan desc,mau desc, stt");
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return false;
        }

        /// <summary>Removes a template (Proc_DeleteDmbc); true when done.</summary>
        public static bool DeleteTemplateReport(TemplateReport newTemplate)
        {
            try
            {
                SqlCommand myCommand = new SqlCommand("Proc_DeleteDmbc");
                myCommand.CommandType = CommandType.StoredProcedure;
                // The template to remove is identified by its group, coded mau and lan, and report
                // name.
                myCommand.Parameters.Add(new SqlParameter("@ma_file", newTemplate.ma_file));
                myCommand.Parameters.Add(new SqlParameter("@mau", MauCode(newTemplate.mau)));
                myCommand.Parameters.Add(new SqlParameter("@lan", LanCode(newTemplate.lan)));
                myCommand.Parameters.Add(new SqlParameter("@report", newTemplate.report));

                if (Sql.ExcuteReader(myCommand).Tables[0].Rows[0][0].ToString().Equals("1"))
                {
                    // This reload sorts by lan and mau only, without stt as insert and modify use.
                    ReloadTemplates("lan desc,mau desc");
                    return true;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return false;
        }

        /// <summary>Saves the user's template and printer for the group (Proc_UpdateDmbcuser).</summary>
        public static bool UpdateDmbcuser(int id, string printer)
        {
            try
            {
                SqlCommand myCommand = new SqlCommand("[Proc_UpdateDmbcuser]");
                myCommand.CommandType = CommandType.StoredProcedure;
                // Uses the group of the last load.
                myCommand.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File));
                myCommand.Parameters.Add(new SqlParameter("@user_name", UserName));
                myCommand.Parameters.Add(new SqlParameter("@id", id));
                myCommand.Parameters.Add(new SqlParameter("@printer", printer));
                // Returns true whenever the call raises no exception, whatever the procedure
                // changed.
                Sql.ExcuteNonQuery(myCommand);
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return false;
        }

        /// <summary>
        /// Stores a layout file as the cached copy of a template that already has one (rpt_data,
        /// with its MD5 and this machine's name); the rows changed, or -1 on failure.
        /// </summary>
        public static int CopyReport(string id, string filename)
        {
            try
            {
                // A missing or unreadable file, or an id that is not a number, is logged and gives
                // -1.
                byte[] data = File.ReadAllBytes(filename);
                string hash_code;
                using (MD5 md5 = MD5.Create())
                    hash_code = string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));

                // Only a template whose rpt_data is already set is updated, so a template with no
                // stored copy, or an unknown id, gives 0 rather than -1.
                SqlCommand cmdInsertRpt = new SqlCommand("UPDATE dmbc SET rpt_data = @rpt_data, hash_code = @hash_code, host = @host " +
                                                         " WHERE id = @id AND rpt_data IS NOT NULL");
                cmdInsertRpt.Parameters.Add("@rpt_data", SqlDbType.Image).Value = data;
                cmdInsertRpt.Parameters.Add("@hash_code", SqlDbType.VarChar).Value = hash_code;
                // The name of this computer is stored in host alongside the file.
                cmdInsertRpt.Parameters.Add("@host", SqlDbType.VarChar).Value = Environment.MachineName;
                cmdInsertRpt.Parameters.Add("@id", SqlDbType.Int).Value = id;
                return Sql.ExcuteNonQuery(cmdInsertRpt);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            return -1;
        }

        /// <summary>
        /// Template ids kept as text; setActiveReportUNC parses them, and a blank or non-numeric id
        /// becomes 0.
        /// </summary>
        public static string _idreport_v = string.Empty;
        public static string _idreport_e = string.Empty;
        public static string _idreport_b = string.Empty;
        public static bool isActiveReportUNC = false;
        public static DataTable _dtReportUNC;

        /// <summary>
        /// Reads the payment-order templates (GetReportUNC) for the chosen Vietnamese, English and
        /// bilingual ids; when the first result has rows it becomes the user's choice.
        /// </summary>
        public static void setActiveReportUNC()
        {
            int id_rpt, id_rpt_e, id_rpt_b;
            int.TryParse(_idreport_v.Trim(), out id_rpt);
            int.TryParse(_idreport_e.Trim(), out id_rpt_e);
            int.TryParse(_idreport_b.Trim(), out id_rpt_b);

            // Nothing here is wrapped in a try, so a failed call, or a null SqlTableObjectMa_File
            // at the Trim below, reaches the caller.
            SqlCommand cmd = new SqlCommand("[GetReportUNC]");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add(new SqlParameter("@ma_file", SqlTableObjectMa_File.Trim()));
            cmd.Parameters.Add(new SqlParameter("@user_name", UserName.Trim()));
            cmd.Parameters.Add(new SqlParameter("@id_v", id_rpt));
            cmd.Parameters.Add(new SqlParameter("@id_e", id_rpt_e));
            cmd.Parameters.Add(new SqlParameter("@id_b", id_rpt_b));
            DataSet ds = Sql.ExcuteReader(cmd);
            DataTable dttemp = ds.Tables[0];
            bool rp = false;
            // When the first result has rows, it replaces dtdmbcuser and is removed from the set,
            // so the remaining tables move down by one.
            if (dttemp.Rows.Count > 0)
            {
                ds.Tables.Remove(dttemp);
                rp = true;
                dtdmbcuser = dttemp;
            }
            // Either way this is the second result set: with results U, T, X and rows in U,
            // removal makes T index 0; with U empty, ds.Tables[1] is again T.
            _dtReportUNC = rp ? ds.Tables[0] : ds.Tables[1];
        }
    }
}

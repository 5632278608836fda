/*
 * Loads system options for one report menu entry, shows a filter dialog bound to a one-row filter
 * table, and turns the chosen dates, unit code and template into parameters for the menu's stored
 * procedure. The result set is shown in an Infragistics browse grid, whose key handlers rerun the
 * same query (Ctrl+R), drill into ledger lines for one row (F5), open the XML window (F4) and
 * print the flagged rows (F7). Show fills the static fields (dsGltcd, dtGltcd, cmdQuery,
 * sFieldArrays, dates, unit code, tk60) that every handler reads afterwards, so the handlers only
 * work after Show has run its query branch. The static caption and number-format members expose
 * the same state to code outside this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;

using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using JalroTra;
using LorlaNor;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter;
using System.Diagnostics;
using System.Windows.Data;

using SysLib;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Threading;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using SmReport;
using LorlaNor.SM.FormBrowse;

namespace Gltcd133
{
    /// <summary>
    /// Report startup whose state is held in static fields, so the grid handlers and the public
    /// static members read whatever the last Show call stored.
    /// </summary>
    public class StartUp : JalroTra.StartupBase
    {
        #region Fields
        /// <summary>
        /// Query result set; after a query, dtFilter is appended after the procedure's tables, and
        /// Ctrl+R carries tables past the new result's count over into the fresh set.
        /// </summary>
        static DataSet dsGltcd;
        static DataRow drCommandInfo;
        /// <summary>
        /// One-row table of the two period dates and the two names read in Show; F7 passes a copy
        /// as the report's first table.
        /// </summary>
        static DataTable dtInfo;
        /// <summary>
        /// Single-row filter table used as the dialog's DataContext; Show rebuilds it on every
        /// call, so this initializer only matters before Show.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// First table of dsGltcd, shown in the grid and scanned by OtherAccounts; Ctrl+R replaces
        /// it with the rerun result.
        /// </summary>
        public static DataTable dtGltcd;

        /// <summary>
        /// Kept after Show so Ctrl+R can run the same stored procedure with identical parameter
        /// values.
        /// </summary>
        static SqlCommand cmdQuery;

        /// <summary>
        /// Browse definition split on '|'; index 0 is the default grid layout, 1 the F5 detail
        /// layout, 2 the GND/TT244 layout, 3 TemplateFields and 4 the NOIBO layout.
        /// </summary>
        static string[] sFieldArrays;
        static string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;

        LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        #endregion Fields

        #region Properties
        /// <summary>
        /// _ngay_ct1 and _ngay_ct2 come from the dialog; _ngay_ct3 and _ngay_ct4 fall back to
        /// twelve months before them when the filter row leaves them empty.
        /// </summary>
        public static DateTime _ngay_ct1;
        public static DateTime _ngay_ct2;
        public static DateTime _ngay_ct3;
        public static DateTime _ngay_ct4;
        /// <summary>
        /// Default used until Show overwrites it from the M_MA_NT0 option; ReportTypeCaption embeds
        /// it.
        /// </summary>
        public static string M_ma_nt0 = "VND";
        public static string M_VERSION_HTKK = "";
        static string sMau_report = "", _ma_dvcs = "";
        /// <summary>
        /// Taken from segment 3 of the first browse split, which Show makes before the template is
        /// known.
        /// </summary>
        public static string TemplateFields = "";
        public static string K_XML = "", M_TT_QD = "";
        /// <summary>
        /// Compared with "GND" when the grid layout initializes and passed to ReportManager in F7;
        /// StartUp itself never assigns it.
        /// </summary>
        public static string NH_BC = "";
        public static int NH_DH;
        /// <summary>
        /// Starts as the command row's parameter column and is replaced by the template's line-60
        /// account when that lookup returns text; OtherAccounts prepends it to the exclusion list.
        /// </summary>
        public static string tk60 = "";
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// 0 or 1 from the filter's luy_ke column; when 1, the cumulative columns also get the
        /// numeric editor styles.
        /// </summary>
        public static int _Luy_ke = 0;
        /// <summary>
        /// Kiểm tra mẫu báo cáo hiện tại là BC nội tệ hay ngoại tệ
        /// 0 - BCTC Nội tệ
        /// 1 - BCTC Ngoại tệ
        /// </summary>
        static int mau_bc_nt = 0;

        /// <summary>
        /// Money format string loaded by the static constructor and reloaded in Show; NumToString
        /// formats with it.
        /// </summary>
        public static string M_Ip_Tien
        {
            get { return sIp_tien; }
        }
        public static string M_Ip_Tien_nt
        {
            get { return sIp_tien_nt; }
        }
        #endregion Properties

        /// <summary>
        /// Connects SysObj through the remoting client and loads the two money formats so
        /// NumToString and NumToStringFC can run before Run; any exception is swallowed and the
        /// formats stay unset.
        /// </summary>
        static StartUp()
        {
            try
            {
                RemotingClient.InitClientRemoteObject(ref SysObj);
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Entry point: records the namespace on StartupBase and then runs the whole
        /// dialog-query-grid flow for the current menu id.
        /// </summary>
        public override void Run()
        {
            #region Hiển thị form
            StartupBase.Namespace = "Gltcd133";
            Show(StartupBase.Menu_Id);
            #endregion Hiển thị form
        }

        /// <summary>
        /// Runs the module end to end: reads options, shows the filter dialog, builds and runs the
        /// query, then wires and shows the grid modally, returning only after the grid closes.
        /// </summary>
        private void Show(string id)
        {
            // The command row supplies the browse definitions, titles, stored procedure name,
            // parameter and report file used below and by the handlers.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");

            M_VERSION_HTKK = (string)SysObj.GetOption("M_VERSION_HTKK");

            sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
            sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
            sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
            sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
            sIp_sl = (string)SysObj.GetOption("M_IP_SL");
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            K_XML = SysObj.GetOption("K_XML").ToString();
            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            string M_ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            string M_ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();

            // Options are already loaded at this point; without a command row nothing is shown and
            // the method just returns.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");

            // Column order here must match the value order in Rows.Add below, since that call
            // fills columns by position.
            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3", typeof(DateTime)), new DataColumn("ngay_ct4", typeof(DateTime)), new DataColumn("ngay_ct5", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("luy_ke", typeof(Int32)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(Int32)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string)) });
            // Values by position: ngay_ct1, ngay_ct2, ngay_ct3 and ngay_ct4 empty, ngay_ct5 set to
            // the M_NGAY_KY1 system date, luy_ke from the last run, mau_bc 1 and chon_mau
            // "Gltcd133".
            dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2, null, null, M_ngay_ct0, _Luy_ke, 1, "Gltcd133");

            if (JalroTra.StartupBase.M_LAN == "V") sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split('|');
            else sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split('|');

            // Needs at least four '|' segments, otherwise the index throws before the dialog
            // appears.
            TemplateFields = sFieldArrays[3];

            GltcdLoc gltcdLoc = new GltcdLoc();
            gltcdLoc.DisplayLanguage = JalroTra.StartupBase.M_LAN;
            gltcdLoc.DataContext = dtFilter;
            gltcdLoc.BindingSysObj = JalroTra.StartupBase.SysObj;
            gltcdLoc.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString());
            SysFunc.LoadIcon(gltcdLoc);
            if (JalroTra.StartupBase.M_LAN != "V")
                gltcdLoc.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());

            // Cancelling the filter window shuts the whole application down, except when it runs
            // inside the ZalnoVel host, which must stay alive.
            if (gltcdLoc.ShowDialog() == false)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
            }
            else
            {
                // Both values go through ToString and DateTime.Parse, so they must be text that
                // the current culture can parse back.
                _ngay_ct1 = DateTime.Parse(gltcdLoc.M_NGAY_CT1.ToString());
                _ngay_ct2 = DateTime.Parse(gltcdLoc.M_NGAY_CT2.ToString());
                // 2014/07/11 add _ngay_ct3, _ngay_ct4 .For xuất xml four các cột dữ liệu luỹ kế trên mẫu 06
                object dtNgayCt3 = dtFilter.Rows[0]["ngay_ct3"];
                // An empty ngay_ct3 becomes _ngay_ct1 minus twelve months, e.g. a start on 1 March
                // gives 1 March of the year before; the stored procedure still receives the raw
                // column value, not this default.
                if (dtNgayCt3 == null || dtNgayCt3 is DBNull)
                    _ngay_ct3 = _ngay_ct1.AddMonths(-12);
                else
                    _ngay_ct3 = (DateTime)dtFilter.Rows[0]["ngay_ct3"];

                object dtNgayCt4 = dtFilter.Rows[0]["ngay_ct4"];
                if (dtNgayCt4 == null || dtNgayCt4 is DBNull)
                    _ngay_ct4 = _ngay_ct2.AddMonths(-12);
                else
                    _ngay_ct4 = (DateTime)dtFilter.Rows[0]["ngay_ct4"];
                sMau_report = dtFilter.Rows[0]["chon_mau"].ToString().Trim();
                // Underscore is wrapped as [_] so LIKE treats it literally: a code "A_1" becomes
                // "A[_]1", and the '%' appended below makes it a prefix match.
                _ma_dvcs = gltcdLoc.txtMaDVCS.Text.Trim().Replace("_", "[_]");
                tk60 = drCommandInfo["parameter"].ToString().Trim();
                SqlCommand sCmd = new SqlCommand();
                // Reads the account of line '60' in the chosen template; a non-blank answer
                // replaces the command row's tk60.
                sCmd.CommandText = "Select TOP 1 tk_no FROM dmmaubcct WHERE ltrim(rtrim(ma_so)) = '60' and mau_bc = @Mau";
                sCmd.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
                object obj60 = SysObj.ExcuteScalar(sCmd);
                if (obj60 != null)
                {
                    if (!string.IsNullOrEmpty(obj60.ToString().Trim()))
                        tk60 = obj60.ToString().Trim();
                }

                // Throws if the report-type combo holds no numeric value.
                mau_bc_nt = int.Parse(gltcdLoc.cbmau_bc.Value.ToString());

                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
                cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
                cmdQuery.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
                cmdQuery.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
                cmdQuery.Parameters.Add("@Ngay_ct5", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct5"];
                // Appending '%' to the escaped unit code gives a prefix match, and an empty code
                // matches every unit.
                cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + '%';
                cmdQuery.Parameters.Add("@Tk60", SqlDbType.VarChar).Value = tk60;
                cmdQuery.Parameters.Add("@Luyke", SqlDbType.Bit).Value = dtFilter.Rows[0]["luy_ke"];
                cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
                // The advanced filter is passed only when it is non-empty and does not contain
                // "1=1"; otherwise the procedure gets no @Advance parameter.
                if (gltcdLoc.AdvanceFilter != null && gltcdLoc.AdvanceFilter.Length > 0 && gltcdLoc.AdvanceFilter.IndexOf("1=1") == -1)
                    cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = gltcdLoc.AdvanceFilter;

                dsGltcd = SysObj.ExcuteReader(cmdQuery);
                // An empty result closes the application except when the process has the host name
                // checked above, in which case Show just returns.
                if (dsGltcd == null || dsGltcd.Tables.Count == 0)
                {
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown(0);
                }
                else
                {
                    dtGltcd = dsGltcd.Tables[0];

                    // When the procedure returns one table, dtFilter becomes Tables[1], the index
                    // F5 reads.
                    dsGltcd.Tables.Add(dtFilter);
                    dtInfo.Rows.Add(_ngay_ct1, _ngay_ct2, M_ten_gd, M_ten_ktt);

                    // Browse definition is chosen again now that the report type is known: type 0
                    // uses the *browse1 column, any other value the *browse2 column, per language.
                    if (JalroTra.StartupBase.M_LAN == "V")
                    {
                        if (int.Parse(gltcdLoc.cbmau_bc.Value.ToString()) == 0)
                            sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split('|');
                        else
                            sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split('|');
                    }
                    else
                    {
                        if (int.Parse(gltcdLoc.cbmau_bc.Value.ToString()) == 0)
                            sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split('|');
                        else
                            sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split('|');
                    }

                    // Direct cast works because the luy_ke column was created as Int32 and filled
                    // with an int.
                    _Luy_ke = (int)dtFilter.Rows[0]["luy_ke"];
                    string sFieldArray;
                    // The selected template's nh_bc, trimmed and upper-cased, picks the layout:
                    // "GND…" or "TT244…" uses segment 2, "NOIBO…" segment 4, anything else segment
                    // 0; e.g. " tt244b" picks segment 2.
                    if (((DataRowView)(gltcdLoc.cboChon_mau.SelectedItem)).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("GND") ||
                            ((DataRowView)(gltcdLoc.cboChon_mau.SelectedItem)).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("TT244"))
                        sFieldArray = sFieldArrays[2];
                    else if (((DataRowView)(gltcdLoc.cboChon_mau.SelectedItem)).Row["nh_bc"].ToString().ToUpper().Trim().StartsWith("NOIBO"))
                        sFieldArray = sFieldArrays[4];
                    else
                        sFieldArray = sFieldArrays[0];

                    // Rows appear in stt order with ma_so as tie-breaker.
                    dtGltcd.DefaultView.Sort = "stt, ma_so";
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtGltcd.DefaultView, sFieldArray);
                    // Handlers subscribed here all rely on the static fields filled above.
                    oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(_browser_F5);
                    oBrowse.F4 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F4(oBrowse_F4);
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(_browser_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.DataGrid.Loaded += DataGrid_Loaded;
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
                    oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
                    // When the report toolbar exists, an "Xuất XML" button is inserted at position
                    // 5 that does the same as F4.
                    object outlook = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                    if (outlook != null)
                    {
                        var toolBar = outlook as ToolBar;
                        ToolBarButton btnF4 = new ToolBarButton();
                        btnF4.BorderBrush = System.Windows.Media.Brushes.Transparent;
                        btnF4.Name = "btnF4";
                        btnF4.Text = "Xuất XML";
                        btnF4.ToolTip = "F4";
                        btnF4.ImagePath = @"Images\AddNew.png";
                        btnF4.Click += exportXml_Click;
                        toolBar.Items.Insert(5, btnF4);
                    }


                    SysFunc.LoadIcon(oBrowse.frmBrw);
                    oBrowse.frmBrw.DisplayLanguage = JalroTra.StartupBase.M_LAN;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString().Trim());
                    if (JalroTra.StartupBase.M_LAN != "V")
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString().Trim());

                    // Grid shows only rows whose in_ck equals 1, the same rows F7 sends to the
                    // report.
                    RecordFilter rdFilter = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
                    rdFilter.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

                    oBrowse.frmBrw.LanguageID = "Gltcd133Browse";
                    // Blocks until the grid window closes; the handlers run while it is open.
                    oBrowse.ShowDialog();
                }
            }

        }

        #region Method

        /// <summary>
        /// Builds one read-only numeric editor style for the foreign-currency columns, with a mask
        /// whose decimals come from M_IP_TIEN_NT, and a trigger that makes cells editable only on
        /// rows whose ma_so is "62".
        /// </summary>
        private void AddStyleNT(XamDataGrid grid)
        {
            // Style FC
            string maskFC = "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN_NT"))) + "}";
            // The ";#" suffix adds a negative section to the .NET format, so negative values show
            // their digits without a minus sign.
            string formatFC = (string)SysObj.GetOption("M_IP_TIEN_NT") + ";#";
            var editorStyleFC = new Style(typeof(XamNumericEditor));
            var valueMaskFC = new Setter(XamMaskedEditor.MaskProperty, maskFC);
            var valueFormatFC = new Setter(ValueEditor.FormatProperty, formatFC);
            var valueFormatProviderFC = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            var valuePromptFC = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            var valueReadOnlyFC = new Setter(ValueEditor.IsReadOnlyProperty, true);

            editorStyleFC.Setters.Add(valueMaskFC);
            editorStyleFC.Setters.Add(valueFormatFC);
            editorStyleFC.Setters.Add(valueFormatProviderFC);
            editorStyleFC.Setters.Add(valuePromptFC);
            editorStyleFC.Setters.Add(valueReadOnlyFC);

            var dataTriggerFC = new DataTrigger();
            Binding bindingFC = new Binding();
            // Climbs from the editor to its CellValuePresenter to read the ma_so cell of the same
            // record, which the trigger compares with "62".
            bindingFC.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            bindingFC.Path = new PropertyPath("Record.Cells[ma_so].Value");
            var editorReadOnlyFC = new Setter();
            editorReadOnlyFC.Property = ValueEditor.IsReadOnlyProperty;
            editorReadOnlyFC.Value = false;
            dataTriggerFC.Binding = bindingFC;
            dataTriggerFC.Value = "62";
            dataTriggerFC.Setters.Add(editorReadOnlyFC);
            editorStyleFC.Triggers.Add(dataTriggerFC);

            
            // Both columns of a pair must exist in the first layout or neither gets the style.
            if (grid.FieldLayouts[0].Fields.Any(x => x.Name == "ky_nay_nt") && grid.FieldLayouts[0].Fields.Any(x => x.Name == "ky_truocnt"))
            {
                Field fieldKyNayFC = grid.FieldLayouts[0].Fields["ky_nay_nt"];
                Field fieldKyTruocFC = grid.FieldLayouts[0].Fields["ky_truocnt"];
                // Style cho cột Kỳ này FC
                fieldKyNayFC.Settings.EditorStyle = editorStyleFC;
                fieldKyTruocFC.Settings.EditorStyle = editorStyleFC;
            }
            // Cumulative columns are styled only when the report was run with luy_ke set to 1.
            if (_Luy_ke == 1)
            {
                if (grid.FieldLayouts[0].Fields.Any(x => x.Name == "luy_ke_nt") && grid.FieldLayouts[0].Fields.Any(x => x.Name == "lk_kt_nt"))
                {
                    Field fieldKyNayFC = grid.FieldLayouts[0].Fields["luy_ke_nt"];
                    Field fieldKyTruocFC = grid.FieldLayouts[0].Fields["lk_kt_nt"];
                    fieldKyNayFC.Settings.EditorStyle = editorStyleFC;
                    fieldKyTruocFC.Settings.EditorStyle = editorStyleFC;
                }
            }
        }

        /// <summary>
        /// Same scheme as AddStyleNT but with the M_IP_TIEN format and the local-currency columns
        /// ky_nay, ky_truoc, luy_ke and lk_kt.
        /// </summary>
        private void AddStyleVND(XamDataGrid grid)
        {
            // Style VND
            string maskVND = "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN"))) + "}";
            string formatVND = (string)SysObj.GetOption("M_IP_TIEN") + ";#";
            var editorStyleVND = new Style(typeof(XamNumericEditor));
            var valueMaskVND = new Setter(XamMaskedEditor.MaskProperty, maskVND);
            var valueFormatVND = new Setter(ValueEditor.FormatProperty, formatVND);
            var valueFormatProviderVND = new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture);
            var valuePromptVND = new Setter(XamMaskedEditor.PromptCharProperty, ' ');
            var valueReadOnlyVND = new Setter(ValueEditor.IsReadOnlyProperty, true);

            editorStyleVND.Setters.Add(valueMaskVND);
            editorStyleVND.Setters.Add(valueFormatVND);
            editorStyleVND.Setters.Add(valueFormatProviderVND);
            editorStyleVND.Setters.Add(valuePromptVND);
            editorStyleVND.Setters.Add(valueReadOnlyVND);

            var dataTriggerVND = new DataTrigger();
            Binding bindingVND = new Binding();
            bindingVND.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            bindingVND.Path = new PropertyPath("Record.Cells[ma_so].Value");
            var editorReadOnlyVND = new Setter();
            editorReadOnlyVND.Property = ValueEditor.IsReadOnlyProperty;
            editorReadOnlyVND.Value = false;
            dataTriggerVND.Binding = bindingVND;
            dataTriggerVND.Value = "62";
            dataTriggerVND.Setters.Add(editorReadOnlyVND);
            editorStyleVND.Triggers.Add(dataTriggerVND);
            
            if (grid.FieldLayouts[0].Fields.Any(x => x.Name == "ky_nay") && grid.FieldLayouts[0].Fields.Any(x => x.Name == "ky_truoc"))
            {
                Field fieldKyNayVND = grid.FieldLayouts[0].Fields["ky_nay"];
                Field fieldKyTruocVND = grid.FieldLayouts[0].Fields["ky_truoc"];
                fieldKyNayVND.Settings.EditorStyle = editorStyleVND;
                fieldKyTruocVND.Settings.EditorStyle = editorStyleVND;
            }
            if (_Luy_ke == 1)
            {
                if (grid.FieldLayouts[0].Fields.Any(x => x.Name == "luy_ke") && grid.FieldLayouts[0].Fields.Any(x => x.Name == "lk_kt"))
                {
                    Field fieldLuyKyNayVND = grid.FieldLayouts[0].Fields["luy_ke"];
                    Field fieldLuyKyTruocVND = grid.FieldLayouts[0].Fields["lk_kt"];
                    fieldLuyKyNayVND.Settings.EditorStyle = editorStyleVND;
                    fieldLuyKyTruocVND.Settings.EditorStyle = editorStyleVND;
                }
            }
        }

        static string LikeAny(SqlCommand cmd, string column, string list, string prefix)
        {
            // An empty list yields one empty item whose "%" pattern matches every non-null value;
            // each prefix must be unique per command or parameter names collide.
            string[] items = list.Split(',');
            string[] parts = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                string name = "@" + prefix + i;
                cmd.Parameters.Add(name, SqlDbType.VarChar).Value = items[i] + "%";
                parts[i] = column + " LIKE " + name;
            }
            return "(" + string.Join(" OR ", parts) + ")";
        }

        #endregion Method

        #region SubmitWindow

        /// <summary>
        /// Editor styles are applied only when NH_BC is exactly "GND" after trimming.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            if (NH_BC.ToString().Trim().Equals("GND"))
            {
                XamDataGrid grid = sender as XamDataGrid;
                // Style mẫu FC
                AddStyleNT(grid);
                // style mẫu VND
                AddStyleVND(grid);
            }
        }

        void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
        }

        /// <summary>
        /// A letter or digit key on an active cell first puts the cell into edit mode so the key
        /// reaches the editor; the read-only style still blocks rows other than ma_so "62".
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell == null) return;
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                (e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.A && e.Key <= Key.Z))
                CellValuePresenter.FromCell(oBrowse.DataGrid.ActiveCell).StartEditMode();
        }

        /// <summary>
        /// Toolbar button shares the F4 path, passing null sender and arguments.
        /// </summary>
        private void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        /// <summary>
        /// Opens the XML window modally, titled from Bar or Bar2 depending on language.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            GltcdF4 win = new GltcdF4();
            if (JalroTra.StartupBase.M_LAN == "V")
                win.Title = SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                win.Title = SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            win.ShowDialog();
        }

        /// <summary>
        /// Attaches a handler that re-applies bold weight whenever the visible records change, then
        /// unsubscribes from Loaded so the handler is added only once.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += delegate(object s, Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs args)
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        // A presenter exists only for records currently realized on screen, hence
                        // the null check; rows with bold equal to "1" get bold, all others are
                        // reset to normal.
                        RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);

                        if (recordPresenter != null && record.RecordType == RecordType.DataRecord)
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                            {
                                recordPresenter.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                recordPresenter.FontWeight = FontWeights.Normal;
                            }
                    }
                }
            };

            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Reruns the stored query, swaps the new data into the grid, rebuilds the summaries and
        /// reselects the previously active record index when it still exists.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet ds = SysObj.ExcuteReader(cmdQuery);

            // When either set is missing the grid keeps its current data.
            if (dsGltcd == null || ds == null)
                return;

            string filter = dtGltcd.DefaultView.RowFilter;
            DataRecord dataRecord = oBrowse.ActiveRecord;
            int recordIdx = 0;

            if (dataRecord != null)
                recordIdx = dataRecord.Index;

            // Tables beyond the new result's count, such as the appended filter table, are moved
            // from the old set into the new one before it replaces dsGltcd.
            for (int iTable = ds.Tables.Count; iTable < dsGltcd.Tables.Count; iTable++)
            {
                DataTable workTable = dsGltcd.Tables[iTable];
                dsGltcd.Tables.RemoveAt(iTable);
                ds.Tables.Add(workTable);
            }

            dsGltcd = ds;
            dtGltcd = dsGltcd.Tables[0];

            oBrowse.DataGrid.DataSource = dtGltcd.DefaultView;

            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            // The old index is kept only if it is still within the refreshed record count.
            if (recordIdx < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[recordIdx];
        }

        /// <summary>
        /// Drill-down for a row whose kind is "2": lists ledger lines for the row's accounts in the
        /// report period and unit, in a second browse window.
        /// </summary>
        void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;

            CellCollection cells = oBrowse.ActiveRecord.Cells;
            string kind = (oBrowse.ActiveRecord.DataItem as DataRowView)["kind"].ToString().Trim();
            if (!kind.Equals("2"))
                return;

            SqlCommand sCmd = new SqlCommand();
            string tk_no, tk_co, sWhere = string.Empty, tkdu = string.Empty;
            // Spaces are stripped, so "131, 136" becomes "131,136" before it is split into LIKE
            // items.
            tk_no = cells["tk_no"].Value.ToString().Trim().Replace(" ", "");
            tk_co = cells["tk_co"].Value.ToString().Trim().Replace(" ", "");

            if (tk_co == "" && tk_no == "")
            {
                return;
            }
            else if (tk_no.Length > 0 && tk_no != "#")
            {
                sWhere = " AND (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt)) != 0";
                sWhere = sWhere + " AND " + LikeAny(sCmd, "ct00.tk", tk_no, "Tk");
                if (tk_co.Length > 0 && tk_co != "#")
                    sWhere = sWhere + " AND " + LikeAny(sCmd, "ct00.tk_du", tk_co, "Tk_du");
                else
                {
                    if (tk_co.Length > 0)
                    {
                        tkdu = OtherAccounts(tk_no, "CO");
                        if (tkdu.Length > 0)
                            sWhere = sWhere + " AND NOT " + LikeAny(sCmd, "ct00.tk_du", tkdu, "Tk_du");
                    }
                }
            }
            else
            {
                sWhere = " AND (ABS(ct00.ps_co) + ABS(ct00.ps_co_nt)) != 0";
                sWhere = sWhere + " AND " + LikeAny(sCmd, "ct00.tk", tk_co, "Tk");
                if (tk_no == "#")
                {
                    tkdu = OtherAccounts(tk_co, "NO");
                    if (tkdu.Length > 0)
                        sWhere = sWhere + " AND NOT " + LikeAny(sCmd, "ct00.tk_du", tkdu, "Tk_du");
                }
            }
            // IDENTITY numbers the rows in ngay_ct, so_ct order inside the temp table; dates are
            // written as yyyyMMdd literals, e.g. the period start and end become '20240101'-style
            // text.
            sCmd.CommandText = "SELECT IDENTITY(INT,1,1) as stt, "
                    + " ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 "
                + " INTO #tmp "
                + " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh "
                + "WHERE ngay_ct BETWEEN '" + _ngay_ct1.ToString("yyyyMMdd") + "' AND '" + _ngay_ct2.ToString("yyyyMMdd") + "'" + sWhere + " AND ct00.ma_dvcs LIKE @Ma_dvcs "
                + " ORDER BY ngay_ct, so_ct; SELECT * FROM #tmp";
            sCmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            Debug.WriteLine(sCmd.CommandText);
            DataSet ds = SysObj.ExcuteReader(sCmd);
            // Detail grid uses segment 1 of the current browse definition.
            string strFieldArray = sFieldArrays[1];
            LorlaNor.SM.FormBrowse.FormBrowse oBr = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, ds.Tables[0].DefaultView, strFieldArray);
            SysFunc.LoadIcon(oBr.frmBrw);
            if (JalroTra.StartupBase.M_LAN == "V")
                oBr.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết các Tk: " + tk_no + "," + tk_co);
            else
                oBr.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: " + tk_no + "," + tk_co);

            DataTable dtP = dsGltcd.Tables[1];
            // Adds a fixed language-dependent caption as a summary under the dien_giai column.
            oBr.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new Infragistics.Windows.DataPresenter.SummaryDefinition()
            {
                Calculator = new ValueSummaryCalculator() { Value = JalroTra.StartupBase.M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:" },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });

            oBr.frmBrw.LanguageID = "Gltcd133Detail";
            oBr.ShowDialog();
        }

        /// <summary>
        /// Collects the counterpart accounts of kind-2 rows whose own side covers every account in
        /// tk, returning them with tk60 and tk so F5 can exclude them together.
        /// </summary>
        string OtherAccounts(string tk, string type)
        {
            DataRow[] drSelect;

            // For "CO", rows with a real credit side are scanned and matched on their debit side;
            // for "NO" the roles swap.
            if (type == "CO")
                drSelect = dtGltcd.Select("tk_co <> '#' AND TRIM(tk_co) <> '' AND kind = '2'");
            else
                drSelect = dtGltcd.Select("tk_no <> '#' AND TRIM(tk_no) <> '' AND kind = '2'");

            object tk_no, tk_co;
            string tk_i, tk_du, tkdu;
            int ndu = 0;
            tkdu = "";
            foreach (DataRow row in drSelect)
            {
                tk_no = row["tk_no"];
                tk_co = row["tk_co"];
                if (tk_no == null || tk_no is System.DBNull)
                    tk_no = "";
                if (tk_co == null || tk_co is System.DBNull)
                    tk_co = "";
                ndu = 0;
                if (type == "CO")
                {
                    tk_i = tk_no.ToString();
                    tk_du = tk_co.ToString();
                }
                else
                {
                    tk_i = tk_co.ToString();
                    tk_du = tk_no.ToString();
                }
                
                // ndu counts prefix matches over all pairs of searched and row accounts; a row
                // counts only when ndu equals the number of searched accounts.
                string[] atk = tk.Split(',');
                foreach (string tkTim in atk)
                {
                    string[] atk_i = tk_i.Split(',');
                    foreach (string tk_iloop in atk_i)
                    {
                        if (tk_iloop.StartsWith(tkTim))
                            ndu++;
                    }
                }
                // E.g. tk "131" and a row with tk_no "131,136" and tk_co "511" give ndu 1,
                // appending ",511"; with tk60 "421" the result is "421,131,511".
                if (ndu == atk.Length)
                {
                    tkdu = tkdu + "," + tk_du.Trim();
                }
            }
            // No matching row returns an empty string, and F5 then adds no exclusion.
            if (tkdu.Length == 0)
                return "";
            else
                return (tk60.Length > 0 ? tk60 + "," : "") + tk + tkdu;
        }

        /// <summary>
        /// Prints the report file named in the command row with a dataset of dtInfo first and the
        /// in_ck = 1 rows second, named "Table".
        /// </summary>
        void _browser_F7(object sender, EventArgs e)
        {
            ReportManager oR = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), 0, NH_BC);
            DataSet dsR = new DataSet();

            dsR.Tables.Add(dtInfo.Copy());

            // Runs before row selection, so the printed rows come from whatever dsGltcd holds
            // after this helper.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltcd, "Table");

            // Tạo dữ liệu cho báo cáo chỉ lấy in_ck = 1
            DataRow[] printRows = dsGltcd.Tables[0].Select("in_ck = 1");
            // When no row is flagged, an empty clone keeps the schema so the report still receives
            // a "Table" table.
            dsR.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dsGltcd.Tables[0].Clone());
            dsR.Tables[1].TableName = "Table";

            oR.Preview(dsR);


        }
        #endregion SubmitWindow

        #region Static member
        /// <summary>
        /// Captions switch on M_LAN, with "V" giving the Vietnamese text and any other value the
        /// English one.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Ngoại tệ";
                else
                    return "FC";
            }
        }
        public static string ReportTypeCaption
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Mẫu " + M_ma_nt0 +  "/Ngoại tệ";
                else
                    return "Report form " + M_ma_nt0 + "/Fc";
            }
        }
        public static string Bu_tru0
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Không";
                else
                    return "No";
            }
        }
        public static string Bu_tru1
        {
            get
            {
                if (JalroTra.StartupBase.M_LAN == "V")
                    return "Có";
                else
                    return "Yes";
            }
        }
        /// <summary>
        /// Null, DBNull or unparseable input counts as 0; negatives are shown in parentheses, e.g.
        /// -1500 with format "#,##0" gives "(1,500)".
        /// </summary>
        public static string NumToString(object value)
        {
            if (value is DBNull || value == null) value = 0;
            decimal num = 0;

            if (!decimal.TryParse(value.ToString(), out num)) num = 0;

            if (num < 0)
                return string.Format("({0})", (-num).ToString(M_Ip_Tien));
            else
                return string.Format("{0}", num.ToString(M_Ip_Tien));
        }
        /// <summary>
        /// Same as NumToString but formatted with the foreign-currency format M_Ip_Tien_nt.
        /// </summary>
        public static string NumToStringFC(object value)
        {
            if (value is DBNull || value == null) value = 0;
            decimal num = 0;
            if (!decimal.TryParse(value.ToString(), out num)) num = 0;

            if (num < 0)
                return string.Format("({0})", (-num).ToString(M_Ip_Tien_nt));
            else
                return string.Format("{0}", num.ToString(M_Ip_Tien_nt));
        }
        #endregion Static member

    }
}

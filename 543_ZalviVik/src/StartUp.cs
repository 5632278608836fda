/*
 * Lets a user filter invoice records, splits them into numbered packages and sends the selected
 * packages one at a time to CALMEVIA.ProcessEI, showing each package's status in a browse window.
 * QueryData runs one stored-procedure call per voucher code and merges the results into DsTrans.
 * setDataToPackages and SetDataToDataSource then cut those rows into the packages and pksdetail
 * tables held in DataSource, and UploadPackage writes both tables to the database. A first
 * QueryData call with isFirstLoad true creates oBrowse and wires every grid, key and toolbar
 * handler, so it must happen before any of them fire. The mode in xuLy[0] decides which single
 * handler is attached (SHIFT_R, SHIFT_A or Replace), and each handler builds a per-package dataset
 * with GetDsSourcePH.
 */
using FA11Einvoice;
using DalnoLio;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowseHDDT2;
using CALMEVIA;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DataGrid = Infragistics.Windows.DataPresenter.DataGrid;
using DataRecord = Infragistics.Windows.DataPresenter.DataRecord;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using System.Security;
using ToolBarButton = JalroTra.ToolBarButton;
using static DalnoLio.Sys;

namespace ZalviVik
{ 
    /// <summary>
    /// Every field and member other than the constructors and Run is static, so all handlers share
    /// one set of filter values, datasets and one browse window.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Filled by DataGrid_RecordActivated with the cell values of the last activated record;
        /// the array is sized once, from the first record activated.
        /// </summary>
        static object[] arraySeletedCells;
        /// <summary>
        /// The filter form shown by Run; the F5 and Ctrl+R handlers read its text boxes and xuly
        /// array again later, so it is still used after its ShowDialog returns.
        /// </summary>
        static FormLoc _frmLoc;
        /// <summary>
        /// Holds whichever toolbar was last looked up by QueryData, reload or ReLoadBtnDetail.
        /// </summary>
        static ToolBar tb;
        /// <summary>
        /// Created by the first QueryData; every grid, key and toolbar handler below dereferences
        /// it without a null check.
        /// </summary>
        static FormBrowseHDDT2 oBrowse;

        /// <summary>
        /// Reassigned by QueryData to the stored-procedure call, which is then reused across the
        /// per-code loop by changing only its parameter values.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Set on first load to pattern and serial joined by a bar, e.g. pattern "P" and serial "S"
        /// give "P|S".
        /// </summary>
        public static string qshdddt = string.Empty;
        /// <summary>
        /// The code list from the first load; the extra filter in QueryData is applied only when
        /// this equals one of six single codes.
        /// </summary>
        public static string M_MA_CT = string.Empty;
        public static string M_MA_QS = string.Empty;
        /// <summary>
        /// pattern, serial and despattern are loaded from dmqs for the chosen ma_qs and copied into
        /// CALMEVIA's static fields before each ProcessEI call; they stay empty when ma_qs is empty
        /// or dmqs has no matching row.
        /// </summary>
        public static string serial = string.Empty;
        public static string pattern = string.Empty;
        private static string despattern = string.Empty;
        public static string M_PH_HDDT_HD4 = string.Empty;
        public static string M_DVCS = string.Empty;
        public static string _Para = string.Empty;
        /// <summary>
        /// The processing mode set on first load: 2, 3 or 4, the same number the attached handler
        /// passes to ProcessEI; it stays -1 when xuLy[1] is not "0".
        /// </summary>
        public static int Xuly0 = -1;
        private static ToolBarButton _btnEdit = null;

        /// <summary>
        /// Passed as the type argument of every ProcessEI call.
        /// </summary>
        public static string Type_HD = "INVOICES";
        /// <summary>
        /// Built by setDataToPackages: table 0 "packages" holds one row per package with tag and
        /// status, table 1 "pksdetail" maps each package number to its stt_rec values. The grids
        /// bind to their default views, so status writes appear in the window.
        /// </summary>
        public static DataSet DataSource = null;
        /// <summary>
        /// Parsed in Run from a system variable; a non-numeric value throws there and is shown as a
        /// message.
        /// </summary>
        public static int M_LOC_NSD = 0;

        /// <summary>
        /// Menu command row loaded in Run; it supplies the window captions (bar/bar2,
        /// VBrowse/EBrowse columns) and the parameter text.
        /// </summary>
        static DataRow CommandInfo;
        static DataRow Command_strbrw;
        /// <summary>
        /// The full result of the last QueryData: tbMain, tbDetail, a log table of the per-code
        /// calls and TableNTInfo. GetDsSourcePH always works on a copy, so every package is cut
        /// from the same unchanged set.
        /// </summary>
        public static DataSet DsTrans;

        /// <summary>The ZalnoVel host makes the StartUp with no arguments, then calls FastLoader.</summary>
        public StartUp() { }

        /// <summary>The stand-alone start (App): { "F", Config_Path, Menu_Splash_Path }.</summary>
        public StartUp(string[] config_connection) : base(config_connection) { }

        /// <summary>
        /// Reads the system variables, loads the menu command for Menu_Id and opens the filter form
        /// modally; if no command row is found nothing is shown. Any exception on the way, such as
        /// a non-numeric M_LOC_NSD, is shown in a message box and Run returns.
        /// </summary>
        public override void Run()
        {
            Namespace = "ZalviVik";
            try
            {
                // biến môi trường
                SysObj.SynchroFile(".", "EvreDex.Crypto.dll");
                CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
                M_PH_HDDT_HD4 = SysObj.GetSysVar("M_PH_HDDT_HD4").ToString().Trim();
                M_LOC_NSD = int.Parse(SysObj.GetSysVar("M_LOC_NSD").ToString().Trim());

                if (CommandInfo != null)
                {
                    // Kept in _Para for later use as the command's parameter text.
                    _Para = CommandInfo["parameter"].ToString();

                    _frmLoc = new FormLoc();
                    // M_LAN "V" picks the bar column; any other language picks bar2.
                    _frmLoc.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()));
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs when the SHIFT_A key event fires, which is wired only when xuLy[0] is "2". As an
        /// async void method started on the UI thread, each await resumes on the UI thread, so all
        /// DataRow writes stay on the dispatcher.
        /// </summary>
        private async static void oBrowse_SHIFT_A(object sender, EventArgs e)
        {
            // Commits a checkbox still in edit mode, so the last tag the user clicked is in
            // DataSource before the selection is read.
            oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

            // Snapshot of the tagged package rows; the array does not change while statuses are
            // rewritten below.
            var selPacks = DataSource.Tables["packages"].Rows.Cast<DataRow>().Where(x => Sys.Data.ToBool(x["tag"])).ToArray();
            var kind_data = new Dictionary<string, object>();
            for (int i = 0; i < selPacks.Length; i++)
            {
                // Position of the selected row in the packages table; every status write goes
                // through this index.
                int index = DataSource.Tables["packages"].Rows.IndexOf(selPacks[i]);
                // Status 3 means completed, so packages already sent are skipped when the command
                // is run again; status 1 and status 4 packages are sent.
                if (Sys.Data.ToInt(DataSource.Tables["packages"].Rows[index]["status"]) == 3)
                {
                    continue;
                }
                var kind = false;
                // A dataset holding only this package's invoices, with tag set true on each main
                // row.
                var ds = GetDsSourcePH(selPacks[i]["stt_package"].ToString());
                // Status 2 marks the package as processing, and date0 records the start time as
                // text in dd-MM-yyyy HH:mm:ss form.
                DataSource.Tables["packages"].Rows[index]["status"] = 2;
                DataSource.Tables["packages"].Rows[index]["status_name"] = "Đang thực hiện";
                DataSource.Tables["packages"].Rows[index]["status_name2"] = "Processing";
                DataSource.Tables["packages"].Rows[index]["date0"] = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                DataSource.Tables["packages"].Rows[index].AcceptChanges();

                // The short await hands control back to the dispatcher so the grid can repaint the
                // processing status before the synchronous ProcessEI call occupies the UI thread.
                await Task.Delay(50);

                // CALMEVIA is configured through static fields, so they are set again before each
                // call from the values loaded for the chosen ma_qs.
                CALMEVIA.CALMEVIA.pattern = pattern;
                CALMEVIA.CALMEVIA.serial = serial;
                CALMEVIA.CALMEVIA.despattern = despattern;
                // Mode 3 matches Xuly0 for this handler. kind_data is one dictionary shared by all
                // packages in this run, and a kind returned true is handled as failure below.
                CALMEVIA.CALMEVIA.ProcessEI(3, ds, Type_HD, false, true, ref kind_data, ref kind);

                // The finish time is stamped whether the call succeeded or failed.
                DataSource.Tables["packages"].Rows[index]["date"] = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                // On failure the package gets status 4 and the loop stops, so the remaining
                // selected packages keep their previous status and can be retried.
                if (kind)
                {
                    DataSource.Tables["packages"].Rows[index]["status"] = 4;
                    DataSource.Tables["packages"].Rows[index]["status_name"] = "Lỗi";
                    DataSource.Tables["packages"].Rows[index]["status_name2"] = "Error";
                    DataSource.Tables["packages"].Rows[index].AcceptChanges();
                    break;
                }
                else
                {
                    // Status 3 on success makes later runs skip this package.
                    DataSource.Tables["packages"].Rows[index]["status"] = 3;
                    DataSource.Tables["packages"].Rows[index]["status_name"] = "Hoàn thành";
                    DataSource.Tables["packages"].Rows[index]["status_name2"] = "Completed";
                    DataSource.Tables["packages"].Rows[index].AcceptChanges();
                }
                await Task.Delay(50);
                ds = null;
            };

            // Refreshes the View button from the current package count.
            ReLoadBtnDetail();
        }

        /// <summary>
        /// Same flow as the SHIFT_A handler but wired when xuLy[0] is "1" and calling ProcessEI
        /// with mode 2. A failed package still stops the loop, and completed packages are still
        /// skipped.
        /// </summary>
        private async static void oBrowse_SHIFT_R(object sender, EventArgs e)
        {
            oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

            var selPacks = DataSource.Tables["packages"].Rows.Cast<DataRow>().Where(x => Sys.Data.ToBool(x["tag"])).ToArray();
            var kind_data = new Dictionary<string, object>();
            for (int i = 0; i < selPacks.Length; i++)
            {
                var index = DataSource.Tables["packages"].Rows.IndexOf(selPacks[i]);
                if (Sys.Data.ToInt(DataSource.Tables["packages"].Rows[index]["status"]) == 3)
                {
                    continue;
                }
                var kind = false;
                var ds = GetDsSourcePH(selPacks[i]["stt_package"].ToString());
                DataSource.Tables["packages"].Rows[index]["status"] = 2;
                DataSource.Tables["packages"].Rows[index]["status_name"] = "Đang thực hiện";
                DataSource.Tables["packages"].Rows[index]["status_name2"] = "Processing";
                DataSource.Tables["packages"].Rows[index]["date0"] = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                DataSource.Tables["packages"].Rows[index].AcceptChanges();

                await Task.Delay(50);

                CALMEVIA.CALMEVIA.pattern = pattern;
                CALMEVIA.CALMEVIA.serial = serial;
                CALMEVIA.CALMEVIA.despattern = despattern;
                // Mode 2 matches the Xuly0 value set for this handler in QueryData.
                CALMEVIA.CALMEVIA.ProcessEI(2, ds, Type_HD, false, true, ref kind_data, ref kind);
                DataSource.Tables["packages"].Rows[index]["date"] = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                if (kind)
                {
                    DataSource.Tables["packages"].Rows[index]["status"] = 4;
                    DataSource.Tables["packages"].Rows[index]["status_name"] = "Lỗi";
                    DataSource.Tables["packages"].Rows[index]["status_name2"] = "Error";
                    DataSource.Tables["packages"].Rows[index].AcceptChanges();
                    break;
                }
                else
                {
                    DataSource.Tables["packages"].Rows[index]["status"] = 3;
                    DataSource.Tables["packages"].Rows[index]["status_name"] = "Hoàn thành";
                    DataSource.Tables["packages"].Rows[index]["status_name2"] = "Completed";
                    DataSource.Tables["packages"].Rows[index].AcceptChanges();
                }
                await Task.Delay(50);

                ds = null;
            };

            ReLoadBtnDetail();
        }

        /// <summary>
        /// Returns true as soon as one tagged row of table 0 has a dmhdtt record whose ngay_ct0
        /// fails SysFunc.CheckValidNgayKs. Rows with no dmhdtt record pass, and an empty or
        /// untagged table returns false. tag is read with bool.Parse, so it must hold a boolean; in
        /// datasets from GetDsSourcePH every kept main row is tagged true.
        /// </summary>
        static bool check_CT_KS_tt(DataSet ds)
        {
            var kind = false;
            var lst_ct0 = ds.Tables[0].Select().Where(x => bool.Parse(x["tag"].ToString())).ToList();

            if (lst_ct0.Count > 0)
            {
                foreach (System.Data.DataRow drtt in lst_ct0)
                {
                    string sql_ct = "SELECT ngay_ct0 FROM dmhdtt";
                    sql_ct += " WHERE stt_rec1 = @stt_rec1";
                    sql_ct += " AND ma_ct = @ma_ct";
                    SqlCommand cmd_ct = new SqlCommand(sql_ct);
                    cmd_ct.Parameters.AddWithValue("@stt_rec1", drtt["stt_rec"].ToString().Trim());
                    cmd_ct.Parameters.AddWithValue("@ma_ct", drtt["ma_ct"].ToString().Trim());
                    // One query per tagged row; only the first returned row's date is checked.
                    DataTable dtb_ct = Sql.ExcuteReader(cmd_ct).Tables[0];

                    if (dtb_ct != null && dtb_ct.Rows.Count > 0)
                    {
                        // The stored value is turned back into a DateTime by parsing its text with
                        // the current culture.
                        DateTime ngay_ct0 = DateTime.Parse(dtb_ct.Rows[0]["ngay_ct0"].ToString().Trim());
                        // The date is checked first with the row's ma_ct and then with the general
                        // form; either failure ends the scan.
                        if (!SysFunc.CheckValidNgayKs(ngay_ct0, drtt["ma_ct"].ToString().Trim()))
                        {
                            kind = true;
                            break;
                        }
                        else if (!SysFunc.CheckValidNgayKs(ngay_ct0)) //Tất cả
                        {
                            kind = true;
                            break;
                        }
                    }
                }
            }
            return kind;
        }


        /// <summary>
        /// Replace handler wired to the toolbar's Cm_Replace when xuLy[0] is "3". It follows the
        /// SHIFT handlers' status flow but adds a closing-date check per package and a single login
        /// prompt, and calls ProcessEI with mode 4.
        /// </summary>
        static async void oBrowse_Replace()
        {
            oBrowse.frmBrw.oBrowse.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);

            var selPacks = DataSource.Tables["packages"].Rows.Cast<DataRow>().Where(x => Sys.Data.ToBool(x["tag"])).ToArray();
            var kind_data = new Dictionary<string, object>();

            // The login form is shown at most once per run, before the first package that passes
            // the closing-date check.
            var login = true;
            for (int i = 0; i < selPacks.Length; i++)
            {
                var index = DataSource.Tables["packages"].Rows.IndexOf(selPacks[i]);
                if (Sys.Data.ToInt(DataSource.Tables["packages"].Rows[index]["status"]) == 3)
                {
                    continue;
                }
                var kind = false;
                var ds = GetDsSourcePH(selPacks[i]["stt_package"].ToString());
                // A package whose records fail the closing-date check is marked as error and ends
                // the run; ProcessEI is not called for it and date0 is not stamped.
                if (check_CT_KS_tt(ds))
                {
                    ExMessageBox.Show(1710, "Dữ liệu đã khóa sổ, không được thay thế hóa đơn?", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    kind = true;
                }

                if (!kind)
                {
                    CALMEVIA.CALMEVIA.pattern = pattern;
                    CALMEVIA.CALMEVIA.serial = serial;
                    CALMEVIA.CALMEVIA.despattern = despattern;
                    // A failed login marks the current package as error and stops the loop; the
                    // flag is cleared either way.
                    if (login)
                    {
                        var frm = new FrmLogin();
                        frm.ShowDialog();
                        if (!frm.IsLogined)
                            kind = true;
                        login = false;
                        frm = null;
                    }
                }
                if (!kind)
                {
                    DataSource.Tables["packages"].Rows[index]["status"] = 2;
                    DataSource.Tables["packages"].Rows[index]["status_name"] = "Đang thực hiện";
                    DataSource.Tables["packages"].Rows[index]["status_name2"] = "Processing";
                    DataSource.Tables["packages"].Rows[index]["date0"] = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                    DataSource.Tables["packages"].Rows[index].AcceptChanges();

                    await Task.Delay(50);

                    // Mode 4 matches the Xuly0 value set for the replace handler.
                    CALMEVIA.CALMEVIA.ProcessEI(4, ds, Type_HD, false, true, ref kind_data, ref kind);
                }

                DataSource.Tables["packages"].Rows[index]["date"] = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
                if (kind)
                {
                    DataSource.Tables["packages"].Rows[index]["status"] = 4;
                    DataSource.Tables["packages"].Rows[index]["status_name"] = "Lỗi";
                    DataSource.Tables["packages"].Rows[index]["status_name2"] = "Error";
                    DataSource.Tables["packages"].Rows[index].AcceptChanges();
                    break;
                }
                else
                {
                    DataSource.Tables["packages"].Rows[index]["status"] = 3;
                    DataSource.Tables["packages"].Rows[index]["status_name"] = "Hoàn thành";
                    DataSource.Tables["packages"].Rows[index]["status_name2"] = "Completed";
                    DataSource.Tables["packages"].Rows[index].AcceptChanges();
                }
                await Task.Delay(50);

                ds = null;
            };

            ReLoadBtnDetail();
        }

        /// <summary>
        /// Runs the invoice query for every code in ma_ct and rebuilds DsTrans and DataSource. With
        /// isFirstLoad true it also reads the dmqs pattern, builds and wires the browse window,
        /// shows it modally and shuts the application down when it closes. With false, as on
        /// Ctrl+R, it rebinds the existing grids through reload. xuLy[0] picks the mode; xuLy[1]
        /// must be "0" for a handler to be attached. Any exception is logged and the window is not
        /// updated.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string[] xuLy, object StartDate, object EndDate, string filter, string ma_ct, int KindReport, string ma_qs, int maxpackage, int maxinpackage)
        {
            // An empty code list is replaced by the default list from InvEnv.DS_MA_CT_SDHD.
            if (ma_ct == "")
                ma_ct = FA11Einvoice.InvEnv.DS_MA_CT_SDHD;
            if (isFirstLoad)
            {
                M_MA_CT = ma_ct.Trim();
                M_MA_QS = ma_qs;
                // Pattern and serial are read only on first load; a refresh keeps the values from
                // the first call even if ma_qs differs.
                if (ma_qs != string.Empty)
                {
                    SqlCommand cmd = new SqlCommand("SELECT mau_hd, so_seri FROM dmqs where ma_qs=@ma_qs");
                    cmd.Parameters.Add("@ma_qs", SqlDbType.Char).Value = ma_qs;

                    DataTable ds = Sql.ExcuteReader(cmd).Tables[0];
                    if (ds.Rows.Count > 0)
                    {
                        pattern = ds.Rows[0]["mau_hd"].ToString().Trim();
                        serial = ds.Rows[0]["so_seri"].ToString().Trim();
                        qshdddt = string.Format("{0}|{1}", pattern, serial);                        
                        // despattern is the language-dependent phrase built from pattern and
                        // serial.
                        despattern = (M_LAN.Equals("V") ? string.Format(" theo mẫu số {0}, ký hiệu {1}", pattern, serial) : string.Format(" according to pattern {0}, serial {1}", pattern, serial));
                    }
                }
            }
            try
            {
                string frmCaption = "";
                string frmCaption2 = "";
                if (isFirstLoad)
                {
                    // KindReport 0 uses the Browse1 columns; any other value uses Browse2. The
                    // chosen value must contain a '|', or index 1 throws and the whole query is
                    // abandoned through the catch below.
                    if (KindReport == 0)
                    {
                        if (M_LAN.Equals("V"))
                        {
                            frmCaption = CommandInfo["VBrowse1"].ToString().Trim().Split('|')[0];
                            frmCaption2 = CommandInfo["VBrowse1"].ToString().Trim().Split('|')[1];
                        }
                        else
                        {
                            frmCaption = CommandInfo["EBrowse1"].ToString().Trim().Split('|')[0];
                            frmCaption2 = CommandInfo["EBrowse1"].ToString().Trim().Split('|')[1];
                        }
                    }
                    else
                    {
                        if (M_LAN.Equals("V"))
                        {
                            frmCaption = CommandInfo["VBrowse2"].ToString().Trim().Split('|')[0];
                            frmCaption2 = CommandInfo["VBrowse2"].ToString().Trim().Split('|')[1];
                        }
                        else
                        {
                            frmCaption = CommandInfo["EBrowse2"].ToString().Trim().Split('|')[0];
                            frmCaption2 = CommandInfo["EBrowse2"].ToString().Trim().Split('|')[1];
                        }
                    }
                }

                // The stored-procedure name is the text before the first ';' of the
                // M_STORE_PH_HDDT system variable.
                string procedure = SysObj.GetSysVar("M_STORE_PH_HDDT").ToString().Split(';')[0];

                #region [Where]
                // isRep is 1 only for mode "3"; modes "1" and "2" send 0.
                int isRep = 0;

                switch (xuLy[0])
                {
                    case "3": isRep = 1; break;
                }

                string strwhere = "1=1";
                // M_MA_CT is compared as a whole, so this applies only to a single code: "HD4"
                // with mode "1" gets the ct23 condition, while "HD4,HD3" does not.
                if ((M_MA_CT == "HD4" || M_MA_CT == "HD3" || M_MA_CT == "HD8" || M_MA_CT == "HDR" || M_MA_CT == "PNF" || M_MA_CT == "HD5") && xuLy[0].Equals("1"))
                    strwhere += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct23 WHERE stt_rec IN(SELECT stt_rec FROM ct23 WHERE ISNULL(stt_rec_hdb, '') = '' OR (ISNULL(so_hdb,'')='' AND ngay_hdb IS NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";
                #endregion [Where]

                #region [Query data]
                // The procedure name goes into the command text; the five values are passed
                // positionally as parameters.
                cmd = new SqlCommand("exec " + procedure + " @ma_ct, @PhFilter,@isRep, @CtFilter, @GtFilter");
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
                cmd.Parameters.Add("@isRep", SqlDbType.Int).Value = isRep;
                cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = strwhere;
                cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";

                DsTrans = new DataSet();
                DataTable tableDetail = null, tableMain = null;
                DataTable tableSql = new DataTable();


                tableSql.Columns.Add("text", typeof(string));
                tableSql.Columns.Add("ma_ct", typeof(string));
                tableSql.Columns.Add("PhFilter", typeof(string));
                tableSql.Columns.Add("isRep", typeof(string));
                tableSql.Columns.Add("CtFilter", typeof(string));
                tableSql.Columns.Add("GtFilter", typeof(string));
                tableSql.Columns.Add("lst_stt_rec", typeof(string));

                // The list is split on commas without trimming, e.g. "HD4,HD3" gives "HD4" and
                // "HD3", but "HD4, HD3" gives " HD3", which matches none of the per-code
                // conditions below.
                string[] arrMaCT = ma_ct.Split(',');
                string CtFilterSql = strwhere;

                // Cap on invoices: with maxpackage 3 and maxinpackage 50 it is 150. Once the
                // merged main rows exceed it, the remaining codes are not queried, and
                // setDataToPackages trims the surplus rows.
                var num = maxinpackage * maxpackage;
                foreach (var item in arrMaCT)
                {
                    if (tableMain != null && tableMain.Rows.Count > num)
                    {
                        break;
                    }
                    // When several codes are listed, any code that occurs inside this string is
                    // not queried.
                    if (arrMaCT.Length == 1 || !"PXD,PXV,PXE".Contains(item))
                    {
                        // In mode "1" each code adds a condition on its own table (HD3 ct23, HD4
                        // ct24, HD8 ct28, HDR ct30, PNF CT76, HD5 ct25) that leaves out records
                        // having stt_rec_hdb, or so_hdb together with ngay_hdb, filled there.
                        if (xuLy[0].Equals("1"))
                        {
                            if (item == "HD3") strwhere += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct23 WHERE stt_rec IN(SELECT stt_rec FROM ct23 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";
                            if (item == "HD4") strwhere += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct24 WHERE stt_rec IN(SELECT stt_rec FROM ct24 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";
                            if (item == "HD8") strwhere += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct28 WHERE stt_rec IN(SELECT stt_rec FROM ct28 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";
                            if (item == "HDR") strwhere += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct30 WHERE stt_rec IN(SELECT stt_rec FROM ct30 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";
                            if (item == "PNF") strwhere += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM CT76 WHERE stt_rec IN(SELECT stt_rec FROM CT76 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";
                            if (item == "HD5") strwhere += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct25 WHERE stt_rec IN(SELECT stt_rec FROM ct25 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";
                        }
                        // In mode "2" only PNF and HD5 are restricted, keeping only records that
                        // do have those fields filled in their tables.
                        if (xuLy[0].Equals("2"))
                        {
                            if (item == "PNF") strwhere += " AND stt_rec IN(SELECT DISTINCT stt_rec FROM CT76 WHERE stt_rec IN(SELECT stt_rec FROM CT76 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) ";
                            if (item == "HD5") strwhere += " AND stt_rec IN(SELECT DISTINCT stt_rec FROM ct25 WHERE stt_rec IN(SELECT stt_rec FROM ct25 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) ";
                        }
                        // The per-code filter is copied into the parameter, then strwhere is reset
                        // to the base filter so the next code does not inherit this code's
                        // condition.
                        cmd.Parameters["@CtFilter"].Value = strwhere;
                        strwhere = CtFilterSql;
                        cmd.Parameters["@ma_ct"].Value = item;

                        // The procedure must return the main table first and the detail table
                        // second; both are detached from their DataSet so they can be merged and
                        // later added to DsTrans, since a DataTable can belong to only one
                        // DataSet.
                        var ds = Sql.ExcuteReader(cmd);
                        var tableMain1 = ds.Tables[0];
                        var tableDetail1 = ds.Tables[1];
                        ds.Tables.Remove(tableMain1);
                        ds.Tables.Remove(tableDetail1);

                        // One log row is added for each code actually queried.
                        tableSql.Rows.Add(cmd.CommandText, item, filter, isRep, strwhere, "1=1", "");

                        //Merge result data to main table.
                        if (tableMain == null)
                            tableMain = tableMain1;
                        else
                            tableMain = CALMEVIA.CALMEVIA.MergeDataTable(tableMain, tableMain1);

                        if (tableDetail == null)
                            tableDetail = tableDetail1;
                        else
                            tableDetail = CALMEVIA.CALMEVIA.MergeDataTable(tableDetail, tableDetail1);
                    }
                }
                // Sorting by ngay_ct then so_ct and copying through ToTable puts the rows
                // physically in date order, which the package numbering in setDataToPackages
                // relies on.
                tableMain.DefaultView.Sort = "ngay_ct, so_ct";
                tableMain = tableMain.DefaultView.ToTable();
                tableMain.TableName = "tbMain";
                // Only an exact "PXD" list gets the decimal t_tt and t_tt_nt columns, added when
                // the procedure did not return them.
                if (ma_ct.Equals("PXD"))
                {
                    if (!tableMain.Columns.Contains("t_tt")) tableMain.Columns.Add("t_tt", typeof(decimal));
                    if (!tableMain.Columns.Contains("t_tt_nt")) tableMain.Columns.Add("t_tt_nt", typeof(decimal));
                }
                tableDetail = tableDetail.DefaultView.ToTable();
                tableDetail.TableName = "tbDetail";

                // DsTrans always holds tbMain, tbDetail, the query log and TableNTInfo, in that
                // order.
                DsTrans.Tables.Add(tableMain);
                DsTrans.Tables.Add(tableDetail);
                DsTrans.Tables.Add(tableSql);
                DsTrans.Tables.Add(GetDmnt());
                #endregion [Query data]
                // Phân package tại đây
                setDataToPackages(DsTrans, maxpackage, maxinpackage);
                // The database tables packages and pksdetail are emptied and refilled on every
                // query, first load or refresh.
                UploadPackage("packages", DataSource.Tables["packages"]);
                UploadPackage("pksdetail", DataSource.Tables["pksdetail"]);

                if (isFirstLoad)
                {
                    // The upper grid shows the packages view and the lower grid the pksdetail
                    // view, linked by stt_package.
                    oBrowse = new FormBrowseHDDT2(SysObj, DataSource.Tables["packages"].DefaultView, DataSource.Tables["pksdetail"].DefaultView, frmCaption, frmCaption2, "stt_package");
                    oBrowse.SetHiddenCt(true);
                    oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
                    oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    oBrowse.CTRL_R += new FormBrowseHDDT2.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.F5 += new FormBrowseHDDT2.GridKeyUp_F5(oBrowse_F5);
                    // Editing is switched off for all fields; DataGrid_FieldLayoutInitialized
                    // turns it back on for the tag field only.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.oBrowse.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(MouseLeftButtonDownFunc);
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()));

                    // Exactly one processing handler is attached per session, chosen by the mode
                    // at first load; later refreshes do not change it.
                    switch (xuLy[1])
                    {
                        case "0":
                            switch (xuLy[0])
                            {
                                case "1":
                                    oBrowse.SHIFT_R += new FormBrowseHDDT2.GridKeyUp_SHIFT_R(oBrowse_SHIFT_R);
                                    Xuly0 = 2;
                                    break;
                                case "2":
                                    oBrowse.SHIFT_A += new FormBrowseHDDT2.GridKeyUp_SHIFT_A(oBrowse_SHIFT_A);
                                    Xuly0 = 3;
                                    break;
                                case "3":
                                    oBrowse.frmBrw.ToolBar.Cm_Replace += new ToolBarHDDT.Execute(oBrowse_Replace);
                                    Xuly0 = 4;
                                    break;
                            }
                            break;
                    }
                }
                else
                    reload();

                //enable/visible toolbar button
                var tbHDDT = oBrowse.frmBrw.ToolBar.FindName("tbHDDT");
                if (tbHDDT != null)
                {
                    tb = tbHDDT as ToolBar;
                    // Table 0 is packages and table 1 is pksdetail, as laid out by DataStructure.
                    int count = DataSource.Tables[0].Rows.Count;
                    Button btnView = tb.Items[2] as Button;
                    if (DataSource.Tables[1].Rows.Count == 0) btnView.IsEnabled = false;
                    Button btnM5_HDKT = tb.Items[6] as Button;
                    btnM5_HDKT.IsEnabled = false;
                    btnM5_HDKT.Visibility = Visibility.Collapsed;
                    // The action button for the current mode is enabled when at least one package
                    // exists; nothing here disables it again.
                    if (count > 0)
                    {
                        switch (xuLy[1])
                        {
                            case "0":
                                switch (xuLy[0])
                                {
                                    case "1": (tb.FindName("btnReleased") as Button).IsEnabled = true; break;
                                    case "2": (tb.FindName("btnAdjusted") as Button).IsEnabled = true; break;
                                    case "3": (tb.FindName("btnReplace") as Button).IsEnabled = true; break;
                                }
                                break;
                        }
                    }
                }
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ZalviVik_1";
                    // ShowDialog blocks until the browse window closes, after which the whole
                    // application is shut down.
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
        /// Mouse-down on the grid: if the active cell is shown with a check editor, its
        /// ValueChanged is hooked. Each such click adds one subscription, which removes itself
        /// after the next value change.
        /// </summary>
        static void MouseLeftButtonDownFunc(object sender, System.Windows.Input.MouseButtonEventArgs e) 
        {
            if (oBrowse.frmBrw.oBrowse.ActiveCell == null) return;
            CellValuePresenter presenter = CellValuePresenter.FromCell(oBrowse.frmBrw.oBrowse.ActiveCell);
            if (presenter == null) return;
            XamCheckEditor editor = presenter.Editor as XamCheckEditor;
            if (editor == null) return;
            presenter.Editor.ValueChanged += new System.Windows.RoutedPropertyChangedEventHandler<object>(RoutedPropertyChangedFunc);
        }        
        
        /// <summary>
        /// Ends edit mode on the record's tag cell when the checkbox value actually changed, so the
        /// tick reaches the package row at once without leaving the cell. The handler always
        /// unsubscribes, even when the value did not change.
        /// </summary>
        static void RoutedPropertyChangedFunc(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e)
        {
            ValueEditor editor = sender as ValueEditor;
            if(editor == null) return;
            if (!Object.Equals(e.NewValue, e.OldValue))
            {              
                Infragistics.Windows.DataPresenter.DataRecord row = editor.DataContext as Infragistics.Windows.DataPresenter.DataRecord;
                if (row != null) row.Cells["tag"].EndEditMode();
            }
            // Removal matches the earlier subscription because delegates to the same static method
            // compare equal.
            editor.ValueChanged -= new System.Windows.RoutedPropertyChangedEventHandler<object>(RoutedPropertyChangedFunc);
        }

        /// <summary>
        /// Trims tbMain to maxpackage × maxnuminpackage rows, numbers the kept rows into packages,
        /// drops detail rows whose invoice was trimmed, then replaces DataSource with the package
        /// tables. Nothing happens if ds is null or lacks tbMain or tbDetail.
        /// </summary>
        static void setDataToPackages(DataSet ds, int maxpackage, int maxnuminpackage)
        {
            var num = maxpackage * maxnuminpackage;
            if (ds != null && ds.Tables.Contains("tbMain") && ds.Tables.Contains("tbDetail"))
            {
                int count = ds.Tables["tbMain"].DefaultView.Count;
                // Deletes from the end down to the cap: with 170 rows and a cap of 150, indexes
                // 169 to 150 go. A cap of 0 removes every row.
                for (int i = count - 1; i + 1 > num; i--)
                    ds.Tables["tbMain"].DefaultView.Delete(i);

                // The column is dropped and re-added so no old package numbers remain.
                if (ds.Tables["tbMain"].Columns.Contains("stt_package")) ds.Tables["tbMain"].Columns.Remove("stt_package");
                ds.Tables["tbMain"].Columns.Add(new DataColumn("stt_package", typeof(int)));
                for (int i = 0; i < ds.Tables["tbMain"].DefaultView.Count; i++)
                    ds.Tables["tbMain"].Rows[i]["stt_package"] = maxnuminpackage != 0 ? i / maxnuminpackage + 1 : 0;

                count = ds.Tables["tbDetail"].DefaultView.Count;
                // Runs backwards because deleting through the view shifts the indexes after the
                // deleted row; each detail row is kept only if some main row has the same stt_rec.
                for (int i = count - 1; i >= 0; i--)
                {
                    if (!ds.Tables["tbMain"].DefaultView.Cast<DataRowView>().Any(y => y["stt_rec"].ToString() == ds.Tables["tbDetail"].DefaultView[i]["stt_rec"].ToString()))
                        ds.Tables["tbDetail"].DefaultView.Delete(i);
                }
                DataSource = SetDataToDataSource(ds);
            }
        }

        /// <summary>
        /// Builds the two-table package structure from tbMain. Each non-zero stt_package becomes
        /// one packages row with the earliest and latest ngay_ct, the invoice count and status 1
        /// (not yet processed). Every tbMain row also becomes a pksdetail row. AcceptChanges leaves
        /// all rows unchanged.
        /// </summary>
        static DataSet SetDataToDataSource(DataSet input)
        {
            var output = DataStructure();
            var packs = input.Tables["tbMain"].Rows.Cast<DataRow>().Where(x => Sys.Data.ToInt(x["stt_package"]) != 0).GroupBy(x => x["stt_package"]).ToArray();
            foreach (var pack in packs)
            {
                var row = output.Tables["packages"].NewRow();
                row["stt_package"] = pack.Key;
                row["ngay_ct_beg"] = pack.Min(y => y["ngay_ct"]);
                row["ngay_ct_end"] = pack.Max(y => y["ngay_ct"]);
                row["so_luong"] = pack.Count();
                row["status"] =1; // Chưa xủ lý
                row["status_name"] = "Chưa thực hiện";
                row["status_name2"] = "Unfulfilled";
                output.Tables["packages"].Rows.Add(row);
            }
            foreach (var item in input.Tables["tbMain"].Rows.Cast<DataRow>())
            {
                var row = output.Tables["pksdetail"].NewRow();
                row["stt_package"] = item["stt_package"];
                row["stt_rec"] = item["stt_rec"];
                output.Tables["pksdetail"].Rows.Add(row);
            }
            output.AcceptChanges();
            return output;
        }

        /// <summary>
        /// Empties the named database table, then inserts each row of db through its own connection
        /// and INSERT command. Only columns present in both the database table and db are written.
        /// A SqlException on one row leaves that row out and the loop continues; other exceptions
        /// reach the caller.
        /// </summary>
        public static void UploadPackage(string tableName, DataTable db)
        {
            DeleteTableOld(tableName);
            // WHERE 1 = 0 returns no rows, only the table's column list and types, used to build
            // the insert commands.
            DataSet data = Sql.ExcuteReader(string.Format("SELECT * FROM {0} WHERE 1 = 0", tableName));
            DataTable dsupload = data.Tables[0];
            foreach (DataRow item in db.Rows)
            {
                // Connect Timeout in a SQL Server connection string is in seconds, so 10000 allows
                // a very long connect wait.
                SqlConnection _cnup = new SqlConnection(GetConnectionString(10000));
                _cnup.Open();
                try
                {
                    SqlCommand cmdup = GetUploadCommand(tableName, item, dsupload);
                    cmdup.Connection = _cnup;
                    cmdup.ExecuteNonQuery();
                }
                catch (SqlException)
                {
                }
                finally { _cnup.Close(); }
            }
        }

        /// <summary>
        /// HÀM TRẢ VỀ THAM SỐ KẾT NỐI
        /// </summary>
        public static string GetConnectionString(int _time)
        {
            // Appends a timeout unless the connection string already mentions one in any letter
            // case, e.g. "…;Connect Timeout = 10000". On any exception the error is logged and an
            // empty string is returned.
            string f = "";
            try
            {
                f = SysObj.M_ConnectString;
                if (!f.ToUpper().Contains("TIMEOUT"))
                    f = f + ";Connect Timeout = " + _time;
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
                return "";
            }

            return f;
        }

        /// <summary>
        /// TRUNCATE removes every row of the named table; an error opening the connection or
        /// running the statement propagates to the caller.
        /// </summary>
        public static void DeleteTableOld(string tableName)
        {
            SqlConnection _cn = new SqlConnection(GetConnectionString(10000));
            _cn.Open();
            SqlCommand _cm = new SqlCommand();
            _cm.CommandText = string.Format("TRUNCATE TABLE {0}", tableName);
            _cm.Connection =_cn;
            _cm.ExecuteNonQuery();
            _cn.Close();
        }

        private static SqlCommand GetUploadCommand(string tableName, DataRow row, DataTable dsup)
        {
            string paramsor = "";
            SqlCommand cm = new SqlCommand();

            for (int i = 0;i < dsup.Columns.Count; i++)
            {
                if ( row.Table.Columns.Cast<DataColumn>().Any(x => x.ColumnName == dsup.Columns[i].ColumnName)) //Nếu tồn tại trường trong database nguồn
                {
                    string columnName = dsup.Columns[i].ColumnName.Trim();
                    if (paramsor == "")
                        paramsor = string.Format("@{0}", columnName);
                    else
                        paramsor += string.Format(",@{0}", columnName);
                    cm.Parameters.Add(GetParameter(columnName, dsup.Columns[i].DataType, row[columnName]));
                }
            }

            // The column list is the parameter list with every '@' removed.
            cm.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})",
                tableName, paramsor.Replace("@", ""), paramsor);
            return cm;
        }

        /// <summary>
        /// Decimal, Double and Single columns are sent as SqlDbType.Decimal, with the value
        /// converted to decimal; null and DBNull pass through unchanged. Every other type gets a
        /// parameter whose SQL type is inferred from the value.
        /// </summary>
        private static SqlParameter GetParameter(string name, Type datatype, object value)
        {
            var code = Type.GetTypeCode(datatype);
            switch (code)
            {
                case TypeCode.Decimal:
                case TypeCode.Double:
                case TypeCode.Single:
                    SqlParameter param = new SqlParameter(string.Format("@{0}", name), SqlDbType.Decimal);
                    if (value == null || value == DBNull.Value)
                        param.Value = value;
                    else
                        param.Value = Convert.ToDecimal(value);
                    return param;
                default:
                    return new SqlParameter(string.Format("@{0}", name), value);
            }
        }

        /// <summary>
        /// Empty schema for DataSource: table 0 packages (package number, tag, date range, count,
        /// status code with two status texts, start and end time as text) and table 1 pksdetail
        /// (package number to stt_rec). tag defaults to false, so new packages start unselected.
        /// </summary>
        private static DataSet DataStructure()
        {
            DataSet output = new DataSet();
            DataTable table = new DataTable("packages");
            table.Columns.Add(new DataColumn("stt_package", typeof(int)));
            table.Columns.Add(new DataColumn("tag", typeof(bool)));
            table.Columns.Add(new DataColumn("ngay_ct_beg", typeof(DateTime)));
            table.Columns.Add(new DataColumn("ngay_ct_end", typeof(DateTime)));
            table.Columns.Add(new DataColumn("so_luong", typeof(int)));
            table.Columns.Add(new DataColumn("status", typeof(int)));
            table.Columns.Add(new DataColumn("status_name", typeof(string)));
            table.Columns.Add(new DataColumn("status_name2", typeof(string)));
            table.Columns.Add(new DataColumn("date0", typeof(string)));
            table.Columns.Add(new DataColumn("date", typeof(string)));
            table.Columns["tag"].DefaultValue = false;
            DataTable subTable = new DataTable("pksdetail");
            subTable.Columns.Add(new DataColumn("stt_package", typeof(int)));
            subTable.Columns.Add(new DataColumn("stt_rec", typeof(string)));
            output.Tables.Add(table);
            output.Tables.Add(subTable);
            return output;
        }

        /// <summary>
        /// F5 opens command 04.30.19 for the active package, passing one string made of the filter
        /// form's values and the package number joined by '#', with every "&lt;" replaced by "3C".
        /// The command's x86 flag picks ZalnoVel86 instead of ZalnoVel. Nothing happens with no
        /// active record or no command row.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;

            var maCT = "04.30.19";
            var command = SysFunc.GetCommandInfo(maCT);
            if (command == null) return;
            var assembly = command["procedure"].ToString();
            var procedure = "ZalnoVel";
            if (Sys.Data.ToBool(command["x86"])) procedure = "ZalnoVel86";

            string[] param = new string[] {
                maCT, (_frmLoc.txtXuLy.Text + "#" + _frmLoc.TxtStartDateTime.Text + "#" + _frmLoc.TxtEndDateTime.Text + "#" + _frmLoc.txtMaCT.Text + "#" +
                     _frmLoc.txtma_qs.Text + "#" + _frmLoc.txtMaKhach.Text + "#" + _frmLoc.txtNguoiSD.Text + "#" + _frmLoc.txtMaDVCS.Text + "#" +
                     _frmLoc.cbMauBaoCao2.Value.ToString() + "#" + _frmLoc.filter + "#" + _frmLoc.xuly[0] + "#" +_frmLoc.xuly[1]+ "#" +
                    (oBrowse.ActiveRecord.DataItem as System.Data.DataRowView)["stt_package"].ToString()).Replace("<","3C") //ADD RẤT NHIỀU THAM SỐ => LẤY THÔNG TIN
            };
            SysFunc.CallModule(assembly, param, Sys.Env.AppPath, procedure);

        }

        /// <summary>
        /// Ctrl+R reruns QueryData as a refresh with the filter form's current values; an empty
        /// code box falls back to the form's ma_ct_filter. The report kind must parse as an int, or
        /// the handler throws before querying.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string ma_ct = _frmLoc.txtMaCT.Text.Trim();
            QueryData(false, _frmLoc.xuly, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _frmLoc.filter,
                                string.IsNullOrEmpty(ma_ct) ? _frmLoc.ma_ct_filter : ma_ct,
                                int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()), _frmLoc.txtma_qs.Text.Trim(),
                                Sys.Data.ToInt(_frmLoc.txtMaxPackages.Value), //số lượng package lớn nhất
                                Sys.Data.ToInt(_frmLoc.txtMaxPackage.Value)); //số lượng hóa đơn lớn nhất trong 1 package

            ReLoadBtnDetail();
        }

        /// <summary>
        /// Ctrl+A tags every record in the current filter, Ctrl+U untags them and a plain Space
        /// toggles the active record. The modifier state must be exactly Control or exactly none.
        /// </summary>
        private static void frmBrw_PreviewKeyDown (object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.A))
                    SelectAll(true);

                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.U))
                    SelectAll(false);
            }
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Space))
                    SelectEntry();
        }

        /// <summary>
        /// Toggles tag on the active data record; a null or DBNull tag becomes false, not true.
        /// EndEditMode and Update push the value into the package row.
        /// </summary>
        static void SelectEntry()
        {
            var row = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (row == null || row.RecordType != RecordType.DataRecord) return;
            var cell = row.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = !(bool)cell.Value;
            row.Cells["tag"].EndEditMode();
            row.Update();
        }

        /// <summary>
        /// Sets tag to the given value on records inside the grid's current filter; filtered-out
        /// records keep their tag but are still committed.
        /// </summary>
        static void SelectAll(bool tag)
        {
            var _filter_records = oBrowse.frmBrw.oBrowse.RecordManager.GetFilteredInDataRecords().ToList();            
            for (int i = 0; i < oBrowse.frmBrw.oBrowse.Records.Count; i++)
            {
                DataRecord dr = oBrowse.DataGrid.Records[i] as DataRecord;
                if (oBrowse.frmBrw.oBrowse.Records.Any(x => _filter_records.Contains(oBrowse.frmBrw.oBrowse.Records[i])))
                    dr.Cells["tag"].Value = tag;
                dr.Cells["tag"].EndEditMode();
                dr.Update();
            }
        }

        /// <summary>
        /// Copies the activated record's cell values into arraySeletedCells. The array keeps the
        /// size of the first record activated, so later records copy only that many cells.
        /// </summary>
        static void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record = e.Record as DataRecord;
            if (arraySeletedCells == null) arraySeletedCells = new object[record.Cells.Count];
            // save all cell values
            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = record.Cells[i].Value;
        }

        /// <summary>
        /// Makes the tag field of the first field layout a checkbox bound as bool and editable,
        /// overriding the grid-wide AllowEdit false set in QueryData.
        /// </summary>
        static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Style style = new Style(typeof(XamCheckEditor));

            Field field = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            field.Settings.EditAsType = typeof(bool);
            field.Settings.EditorType = typeof(XamCheckEditor);
            field.Settings.AllowEdit = true;
            field.Settings.EditorStyle = style;
        }

        /// <summary>
        /// Refresh path of QueryData: rebinds both grids and the browse view to the rebuilt
        /// DataSource, clears and recomputes the summaries, and enables item 2 of the tbListHDDT
        /// toolbar when any package exists.
        /// </summary>
        static void reload()
        {
            oBrowse.frmBrw.oBrowse.DataSource = DataSource.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = DataSource.Tables[1].DefaultView;
            oBrowse.ObrowseView = DataSource.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            var tbListHDDT = oBrowse.frmBrw.ToolBar.FindName("tbListHDDT");
            if (tbListHDDT != null)
            {
                tb = tbListHDDT as ToolBar;
                if (DataSource.Tables["packages"].Rows.Count > 0)
                {
                    Button btnEdit_List = tb.Items[2] as Button;
                    btnEdit_List.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Enables the View button (item 2 of tbHDDT) only while at least one package exists; it
        /// does nothing if the toolbar is not found.
        /// </summary>
        public static void ReLoadBtnDetail()
        {
            var tbHDDT = oBrowse.frmBrw.ToolBar.FindName("tbHDDT");
            if (tbHDDT != null)
            {
                tb = tbHDDT as ToolBar;
                int countMain = DataSource.Tables["packages"].Rows.Count;
                //View
                Button btnView = tb.Items[2] as Button;
                if (countMain == 0)
                    btnView.IsEnabled = false;
                else
                    btnView.IsEnabled = true;

            }
        }

        /// <summary>
        /// Reads dmnt with two extra constant columns: the base currency code and the M_READ_NUM
        /// option. The table is detached from its query DataSet and renamed TableNTInfo so it can
        /// be added to DsTrans.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = StartupBase.M_MA_NT0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = SysObj.GetOption("M_READ_NUM");
            DataSet ds1 = Sql.ExcuteReader(cmd);
            DataTable tableNTInfo = ds1.Tables[0];
            ds1.Tables.Remove(tableNTInfo);
            tableNTInfo.TableName = "TableNTInfo";
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0) DsTrans.Tables.Remove("TableNTInfo");
            return tableNTInfo;
        }

        /// <summary>
        /// Returns a copy of DsTrans cut down to one package: main and detail rows whose stt_rec is
        /// not listed for that package in pksdetail are deleted, and every kept main row is tagged
        /// true. Package numbers and stt_rec are compared as strings.
        /// </summary>
        public static DataSet GetDsSourcePH(string _stt_package)
        {
            var output = DsTrans.Copy();

            var dv = DataSource.Tables["packages"].DefaultView;
            var filterSttRec = DataSource.Tables["pksdetail"].Rows.Cast<DataRow>().Where(x => _stt_package == x["stt_package"].ToString()).Select(x => x["stt_rec"].ToString()).ToArray();
            // Runs backwards because deleting through the view shifts the indexes of later rows.
            for (int i = output.Tables["tbMain"].DefaultView.Count - 1; i >= 0; i--)
            {
                if (!filterSttRec.Contains(output.Tables["tbMain"].DefaultView[i]["stt_rec"].ToString()))
                    output.Tables["tbMain"].DefaultView.Delete(i);
                else
                    output.Tables["tbMain"].DefaultView[i]["tag"] = true;
            }

            for (int i = output.Tables["tbDetail"].DefaultView.Count - 1; i >= 0; i--)
            {
                if (!filterSttRec.Contains(output.Tables["tbDetail"].DefaultView[i]["stt_rec"].ToString()))
                    output.Tables["tbDetail"].DefaultView.Delete(i);
            }

            return output;
        }

        /// <summary>
        /// Same cut as the single-package overload but keeps the invoices of every tagged package
        /// together in one dataset; returns null when no package is tagged.
        /// </summary>
        public static DataSet GetDsSourcePH()
        {
            var output = DsTrans.Copy();

            var sttpacklist = DataSource.Tables["packages"].Rows.Cast<DataRow>().Where(x => Sys.Data.ToBool(x["tag"])).Select(x => x["stt_package"].ToString()).ToArray();
            if (sttpacklist.Length == 0)
                return null;
            var filterSttRec = DataSource.Tables["pksdetail"].Rows.Cast<DataRow>().Where(x => sttpacklist.Contains(x["stt_package"].ToString())).Select(x => x["stt_rec"].ToString()).ToArray();
            for (int i = output.Tables["tbMain"].DefaultView.Count - 1; i >= 0; i--)
            {
                if (!filterSttRec.Contains(output.Tables["tbMain"].DefaultView[i]["stt_rec"].ToString()))
                    output.Tables["tbMain"].DefaultView.Delete(i);
                else
                    output.Tables["tbMain"].DefaultView[i]["tag"] = true;
            }

            for (int i = output.Tables["tbDetail"].DefaultView.Count - 1; i >= 0; i--)
            {
                if (!filterSttRec.Contains(output.Tables["tbDetail"].DefaultView[i]["stt_rec"].ToString()))
                    output.Tables["tbDetail"].DefaultView.Delete(i);
            }

            return output;
        }
    }
}

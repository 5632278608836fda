using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using JalroTra;

using LorlaNor;
using LordeVik;
using LorlaNor.SM.FormBrowseHDDT;
using LorlaNor.SM.FormBrowse;
using System.Xml.Linq;

using FastEInvoiceService;
using FA11Einvoice;
using SmErrorLib;
using FrmLogin = SOBKSDHD.FrmLogin;



namespace INBK_hddt
{
    /// <summary>
    /// All members are static, so one browse session owns this state at a time. SysObj, Menu_Id and
    /// M_LAN are not declared here and come from the StartupBase chain; nearly every method reads
    /// options or runs SQL through SysObj.
    /// </summary>
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Filter form opened by Run. QueryData reads its customer and warehouse text boxes on
        /// every load, and oBrowse_CTRL_R and oBrowse_F5 read its stored filter values and
        /// report-template combo, so it must stay alive for the whole browse session.
        /// </summary>
        static FormLoc _frmLoc;
        /// <summary>
        /// Shared command object that QueryData, HDDT, getListCT, updateCho and UpdateThayThe each
        /// replace with a new SqlCommand. Because it is reassigned freely, no method can rely on
        /// its contents after calling another method of this class.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Result flag of the most recent HDDT call: true means the service accepted the voucher
        /// and the database was updated. ProcessEI reads it right after each HDDT call to decide
        /// whether to drop the row from the grid and show the completion message.
        /// </summary>
        static bool chekacc = true;
        /// <summary>
        /// Toolbar named tbListHDDT inside the browse window, looked up again by QueryData,
        /// ReLoadBtnDetail and reload; its third item (index 2) is the button whose enabled state
        /// they keep in step with the row counts.
        /// </summary>
        static ToolBar tb;

        /// <summary>
        /// Pattern and serial of the selected invoice book joined as "pattern|serial"; set by
        /// QueryData on first load when a book code is given.
        /// </summary>
        public static string qshdddt = string.Empty;
                
        static LorlaNor.SM.FormBrowseHDDT.FormBrowseHDDT oBrowse;
        /// <summary>
        /// CommandInfo is the menu's command row (browse strings, store_proc, bar titles).
        /// Command_strbrw holds the browse strings for the current voucher code and also the
        /// sp_post name that Post executes, so F5, which reloads it for the active row's code,
        /// changes which posting procedure Post uses afterwards.
        /// </summary>
        static DataRow CommandInfo, Command_strbrw;
        /// <summary>
        /// M_AR_CK and M_KM_CK are set by getSTTmau; 0 hides the discount and promotion columns.
        /// M_KT_NGAY_HDDT equal to 1 turns on the date-order check in isDateHDDT. M_IMPORT_HDDT
        /// selects the issue branch in HDDT (0 or 1). stt_mau_temlate stays -1 until getSTTmau
        /// finds a matching user template.
        /// </summary>
        private static int M_AR_CK, M_KM_CK, M_KT_NGAY_HDDT = 0, M_IMPORT_HDDT = 0, stt_mau_temlate = -1;
        public static String M_SD_HDDT = string.Empty;
        /// <summary>
        /// "1" makes every send ask EInvoice.GetCertificate for a certificate and pass a true flag
        /// to the service; Run forces it to "0" whenever M_SD_HDDT is not "1".
        /// </summary>
        public static string M_SD_TOKEN = String.Empty;
        static string LanID = string.Empty;
        public static String M_KHONG_THUE = string.Empty;
        public static String M_TIEN_0_THUE = String.Empty;
        public static String M_THEM_CK_HDDT = String.Empty;
        /// <summary>
        /// M_MA_CT is the voucher code (or comma list) fixed at first load and used to choose
        /// tables and adjustment rules. sttDieuChinh is the record key of the original invoice
        /// being adjusted; ProcessEI sets it and HDDT reads it as the origin for action 3. pattern
        /// and serial start from the selected book but HDDT overwrites them for adjust, replace and
        /// cancel, so later calls in the same session see the last values written.
        /// </summary>
        public static String M_MA_CT = string.Empty, M_MA_QS = string.Empty, sttDieuChinh = string.Empty, 
            serial = string.Empty, pattern = string.Empty,
            M_PH_HDDT_HD4 = string.Empty;
        /// <summary>
        /// sttThayThe and phThayThe (original record key and its header table) are filled by HDDT
        /// action 4 and reused in its final status update. phDieuChinh comes from tbdctt for HD7
        /// adjustments. despattern is the pattern/serial sentence appended to the confirmation
        /// prompts.
        /// </summary>
        static String sttThayThe = String.Empty, phThayThe = string.Empty, phDieuChinh = string.Empty,
            ma_ctDieuChinh = string.Empty, despattern = string.Empty;
        /// <summary>
        /// Row returned by GetHdInfor for the original of an HD7 adjustment; ProcessEI fills it and
        /// HDDT action 3 reads its mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct and ph columns, so
        /// ProcessEI must run before HDDT for that path.
        /// </summary>
        static DataTable tbdctt;
        /// <summary>
        /// Upper bound on how many grid rows Ctrl+A or Ctrl+U touch in SelectAll; Run replaces the
        /// default with the M_LIMIT_HDDT system variable, and a value of 0 makes SelectAll do
        /// nothing.
        /// </summary>
        public static int M_LIMIT_HDDT = 100;
        public static DataRow DmctInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static int M_USER_ID;
        public static string M_DVCS = string.Empty;
        /// <summary>
        /// One-row table holding today's date as both StartDate and EndDate, built in Run and
        /// exposed publicly.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Tables by index: 0 is the voucher list shown in the grid (named tbMain), 1 the detail
        /// lines (named tbDetail), 2 the per-code query log, 3 the currency table TableNTInfo.
        /// Every handler addresses them by index, so the order in which QueryData adds them must
        /// not change.
        /// </summary>
        public static DataSet DsTrans;
        public static String _Para = string.Empty;
        public static string strLan = string.Empty;
        /// <summary>
        /// Single progress window reused by ShowWaiting for every service call; it is created once
        /// with the class and only shown or hidden afterwards.
        /// </summary>
        static LorlaNor.FrmWaiting frmWaiting = new LorlaNor.FrmWaiting(10);
        /// <summary>
        /// Action code chosen by QueryData from xuLy when wiring the grid (2, 3, 4 or 9), -1 before
        /// that. oBrowse_SHIFT_V passes it to CALMEVIA, and ProcessEI(20) uses it as the real
        /// action when previewing.
        /// </summary>
        public static int Xuly0 = -1;
        /// <summary>
        /// Voucher codes queried when the caller passes an empty ma_ct; QueryData splits this on
        /// commas and runs the procedure once per code.
        /// </summary>
        public static string DS_MA_CT_SDHD = "PXD,PXV,PXE";
        /// <summary>
        /// When "0", QueryData and oBrowse_F5 mark the second price and amount columns with ":IV"
        /// through SetHiddenFields.
        /// </summary>
        public static string M_ADD_GIA_PX = "0";
        public static string Type_HD = "ISSUE";
        /// <summary>
        /// Columns CustBrowse removes from the PXD browse string; fixPXEFields below is used for
        /// both PXE and PXV.
        /// </summary>
        static string[] fixPXDFields = new string[] { "ma_khon" };
        static string[] fixPXEFields = new string[] { "ma_kh", "ten_kh", "ten_kh2" };
        /// <summary>
        /// Record key of the original invoice linked to an HD3/HD4 line, set by ProcessEI action 3
        /// from the detail row and read by HDDT action 3 to look up the original's pattern, serial
        /// and number in ph81 or ph21.
        /// </summary>
        static string stt_rec_hdb = string.Empty;
        /// <summary>
        /// Set to true by the first cancel in HDDT; from then on Post runs the procedure listed in
        /// dmct instead of sp_post. Nothing in this class sets it back to false, so later posts in
        /// the same session keep using the dmct procedure.
        /// </summary>
        static bool isHuyHDDT = false;

        /// <summary>
        /// Loads options into the static fields, then shows the filter form as a modal dialog. Any
        /// failure, such as a non-numeric option parsed with int.Parse or a missing user row, is
        /// caught and shown in a message box, and the filter form is then never opened.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "INBK_hddt";
            try
            {
                SysObj.SynchroFile(".", "EvreDex.Crypto.dll");
                DateTime dt = DateTime.Now;

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Convert.ToInt16 throws for a user_id outside the short range; the value is
                // widened back to int in M_USER_ID and later sent to Update_hddt and written into
                // status updates.
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                // The progress text follows M_LAN, while browse-string choices in QueryData use
                // strLan; both come from the language setting but are read separately.
                frmWaiting.pgStatus = M_LAN.Equals("V") ? "Đang thực hiện ..." : "Processing ...";
                M_SD_HDDT = (String)SysObj.GetOption("M_SD_HDDT");
                M_SD_TOKEN = (String)SysObj.GetOption("M_SD_TOKEN");
                M_ADD_GIA_PX = SysObj.GetSysVar("M_ADD_GIA_PX").ToString().Trim();
                // These two options must hold integer text; an empty or non-numeric value throws
                // here and aborts Run before the filter form opens.
                M_KT_NGAY_HDDT = int.Parse(SysObj.GetOption("M_KT_NGAY_HDDT").ToString().Trim());
                M_IMPORT_HDDT = int.Parse(SysObj.GetOption("M_IMPORT_HDDT").ToString().Trim());
                
                M_KHONG_THUE = SysObj.GetOption("M_KHONG_THUE").ToString().Trim();
                M_TIEN_0_THUE = SysObj.GetOption("M_TIEN_0_THUE").ToString().Trim();
                M_THEM_CK_HDDT = SysObj.GetSysVar("M_THEM_CK_HDDT").ToString().Trim();
                M_PH_HDDT_HD4 = SysObj.GetSysVar("M_PH_HDDT_HD4").ToString().Trim();
                M_LIMIT_HDDT = int.Parse(SysObj.GetSysVar("M_LIMIT_HDDT").ToString().Trim());

                // Token use depends on e-invoicing being on: if M_SD_HDDT is anything but "1",
                // M_SD_TOKEN becomes "0" so HDDT never asks for a certificate.
                if (!M_SD_HDDT.Equals("1")) M_SD_TOKEN = "0";

                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(new object[] { DateTime.Now.Date, DateTime.Now.Date });

                // Without a command row for Menu_Id nothing is shown and Run returns; with one,
                // its parameter column is kept in _Para and the bar or bar2 title (by language)
                // titles the filter form.
                if (CommandInfo != null)
                {
                    _Para = CommandInfo["parameter"].ToString();

                    _frmLoc = new FormLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    // ShowDialog blocks until the filter form closes; QueryData's first load ends
                    // with Application.Current.Shutdown once its browse window is closed.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// The current pattern, serial and description are handed to CALMEVIA before each call. The
        /// first argument is the action code, 3 (adjust) here.
        /// </summary>
        static void oBrowse_SHIFT_A(object sender, EventArgs e)
        {
            // Ending edit mode and calling Update on the active record pushes a just-clicked tag
            // checkbox into the underlying DataRow; without it the last tick would be missing from
            // DsTrans when CALMEVIA reads it.
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;
            CALMEVIA.CALMEVIA.ProcessEI(3, DsTrans, Type_HD, false);
        }

        /// <summary>
        /// Shift+R handler wired for xuLy "1"/"0": sends action 2 through CALMEVIA with the current
        /// pattern, serial and description, then ReLoadBtnDetail re-enables or disables toolbar
        /// item 2 according to how many rows table 0 still holds.
        /// </summary>
        static void oBrowse_SHIFT_R(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;
            CALMEVIA.CALMEVIA.ProcessEI(2, DsTrans, Type_HD, false);
            ReLoadBtnDetail();
        }

        /// <summary>
        /// Returns true as soon as one ticked row has a date inside a closed period. Each row is
        /// checked twice through SysFunc.CheckValidNgayKs, first with its voucher code and then
        /// without, and either failure stops the loop. Every row's tag must parse as a boolean,
        /// since bool.Parse throws on an empty value, and ngay_ct must parse as a date. With no
        /// ticked rows the result is false.
        /// </summary>
        static bool check_CT_KS(DataSet ds)
        {
            bool tag = false;
            List<DataRow> lst = ds.Tables[0].Select().Where(x => bool.Parse(x["tag"].ToString())).ToList();
            if (lst.Count > 0)
            {
                foreach (DataRow dr in lst)
                {
                    DateTime ngay_ct = DateTime.Parse(dr["ngay_ct"].ToString().Trim());
                    if (!SysFunc.CheckValidNgayKs(SysObj, ngay_ct, dr["ma_ct"].ToString().Trim()))
                    {
                        tag = true;
                        break;
                    }
                    if (!SysFunc.CheckValidNgayKs(SysObj, ngay_ct))
                    {
                        tag = true;
                        break;
                    }
                }
            }
            return tag;
        }

        /// <summary>
        /// Shift+C handler for cancelling. The closed-period check runs before anything is sent;
        /// only when it passes is the user asked to log in again through FrmLogin, and action 9
        /// goes to CALMEVIA only if that login succeeds.
        /// </summary>
        static void oBrowse_SHIFT_C(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            if (check_CT_KS(DsTrans))
            {
                ExMessageBox.Show(1610, SysObj, "Dữ liệu đã khóa sổ, không được hủy hóa đơn?", "Fast Accounting", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                CALMEVIA.CALMEVIA.pattern = pattern;
                CALMEVIA.CALMEVIA.serial = serial;
                CALMEVIA.CALMEVIA.despattern = despattern;
                FrmLogin frmlogin = new FrmLogin();
                frmlogin.ShowDialog();
                if (frmlogin.IsLogined)
                {
                    CALMEVIA.CALMEVIA.ProcessEI(9, DsTrans, Type_HD, false);
                    ReLoadBtnDetail();
                }
            }
        }

        /// <summary>
        /// Shift+V handler, wired only when EInfo.Partner is 4; it sends the action chosen at load
        /// (Xuly0) with the final argument true, unlike the other handlers, which pass false.
        /// </summary>
        static void oBrowse_SHIFT_V(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;
            CALMEVIA.CALMEVIA.ProcessEI(Xuly0, DsTrans, Type_HD, true);
        }

        /// <summary>
        /// Same closed-period test as check_CT_KS but on the date of the invoice being replaced:
        /// for each ticked row the dmhdtt row whose stt_rec1 and ma_ct match gives ngay_ct0. Rows
        /// with no dmhdtt match are not checked, and only the first match's date is used.
        /// </summary>
        static bool check_CT_KS_tt(DataSet ds)
        {
            bool tag = false;
            List<DataRow> lst = ds.Tables[0].Select().Where(x => bool.Parse(x["tag"].ToString())).ToList();
            if (lst.Count > 0)
            {
                foreach (DataRow dr in lst)
                {
                    string qry = "SELECT ngay_ct0 FROM dmhdtt";
                    qry += " WHERE stt_rec1 = @stt_rec";
                    qry += " AND ma_ct = @ma_ct";
                    SqlCommand cmd = new SqlCommand(qry);
                    cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = dr["stt_rec"].ToString().Trim();
                    cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = dr["ma_ct"].ToString().Trim();
                    DataTable tb = SysObj.ExcuteReader(cmd).Tables[0];
                    if (tb != null && tb.Rows.Count > 0)
                    {
                        DateTime ngay_ct = DateTime.Parse(tb.Rows[0]["ngay_ct0"].ToString().Trim());
                        if (!SysFunc.CheckValidNgayKs(SysObj, ngay_ct, dr["ma_ct"].ToString().Trim()))
                        {
                            tag = true;
                            break;
                        }
                        if (!SysFunc.CheckValidNgayKs(SysObj, ngay_ct))
                        {
                            tag = true;
                            break;
                        }
                    }
                }
            }
            return tag;
        }

        /// <summary>
        /// Toolbar Cm_Replace handler wired for xuLy "3"/"0": blocks replacement when the replaced
        /// invoice's date is in a closed period, otherwise asks for a fresh login and sends action
        /// 4 through CALMEVIA.
        /// </summary>
        static void oBrowse_Replace()
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            if (check_CT_KS_tt(DsTrans))
            {
                ExMessageBox.Show(1710, SysObj, "Dữ liệu đã khóa sổ, không được thay thế hóa đơn?", "Fast Accounting", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                CALMEVIA.CALMEVIA.pattern = pattern;
                CALMEVIA.CALMEVIA.serial = serial;
                CALMEVIA.CALMEVIA.despattern = despattern;
                FrmLogin frmlogin = new FrmLogin();
                frmlogin.ShowDialog();
                if (frmlogin.IsLogined)
                {
                    CALMEVIA.CALMEVIA.ProcessEI(4, DsTrans, Type_HD, false);
                }
            }
        }

        /// <summary>
        /// Removes fixed columns from a browse string whose entries are "name:..." separated by
        /// ';'. For PXD, "ma_ct:50;ma_khon:80;so_ct:60" becomes "ma_ct:50;;so_ct:60" and then
        /// "ma_ct:50;so_ct:60". For PXE/PXV only runs of three separators collapse, so
        /// "a;ma_kh;ten_kh;ten_kh2;b" gives "a;;;;b" and then "a;;b"; the empty entries that remain
        /// pass unchanged through the Edit*Fields helpers. Any other code returns an empty string.
        /// </summary>
        public static string CustBrowse(string browse, string _ma_ct)
        {
            string result = "";
            switch (_ma_ct)
            {
                case "PXD":
                    {
                        string[] properties = browse.Split(';').ToArray();
                        properties = properties.Select(x =>
                        {
                            if (x == "") return x;
                            string[] ps = x.Split(':');
                            // The match is on the exact text before the first colon, so a name
                            // with surrounding spaces is not removed.
                            if (fixPXDFields.Any(a => a == ps[0])) return "";
                            else return x;
                        }).ToArray();
                        result = string.Join(";", properties);
                        result = result.Replace(";;", ";");
                    }
                    break;
                case "PXE":
                case "PXV":
                    {
                        string[] properties = browse.Split(';').ToArray();
                        properties = properties.Select(x =>
                        {
                            if (x == "") return x;
                            string[] ps = x.Split(':');
                            if (fixPXEFields.Any(a => a == ps[0])) return "";
                            else return x;
                        }).ToArray();
                        result = string.Join(";", properties);
                        result = result.Replace(";;;", ";");
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Loads the voucher list for the filter and, on first load, builds and shows the browse
        /// window; later calls (Ctrl+R) only refresh DsTrans and rebind the grid. xuLy[0] is the
        /// action (1 issue, 2 adjust, 3 replace, 9 cancel, as mapped to Xuly0 below) and xuLy[1] a
        /// second mode code; both must be present. KindReport 0 picks the first browse layout and
        /// hides currency columns. Any exception is logged and the method returns.
        /// </summary>
        public static void QueryData(bool isFirstLoad, String[] xuLy, Object StartDate, Object EndDate, String filter, String ma_ct, int KindReport, string ma_qs)
        {
            // ma_kh keeps the code exactly as the caller passed it (empty when all codes are
            // wanted); it later decides the customer filtering and CustBrowse, while ma_ct may be
            // replaced by the default list.
            string ma_kh = ma_ct;

            if (ma_ct == "") ma_ct = DS_MA_CT_SDHD;

            // First-load state is fixed here and not changed by refreshes: the voucher code, the
            // book code, the dmct row and the browse strings for that code.
            if (isFirstLoad)
            {
                M_MA_CT = ma_ct.Trim();
                M_MA_QS = ma_qs;

                DmctInfo = LordeVik.DataLoader.GetSqlFieldValue(SysObj, "dmct", "ma_ct", ma_ct);
                Command_strbrw = SysFunc.GetStringBrowse(SysObj, ma_ct, Menu_Id, strLan);
                // With a book code, its mau_hd and so_seri become pattern and serial, and
                // despattern is built in the user's language for the confirmation prompts; with no
                // book or no matching row they keep their previous values.
                if (ma_qs != string.Empty)
                {
                    SqlCommand cmd = new SqlCommand("SELECT mau_hd, so_seri FROM dmqs where ma_qs=@ma_qs");
                    cmd.Parameters.Add("@ma_qs", SqlDbType.Char).Value = ma_qs;
                    DataTable tb = SysObj.ExcuteReader(cmd).Tables[0];
                    if (tb.Rows.Count > 0)
                    {
                        pattern = tb.Rows[0]["mau_hd"].ToString().Trim();
                        serial = tb.Rows[0]["so_seri"].ToString().Trim();
                        qshdddt = string.Format("{0}|{1}", pattern, serial);
                        despattern = M_LAN.Equals("V") ? string.Format(" theo mẫu số {0}, ký hiệu {1}", pattern, serial) : string.Format(" according to pattern {0}, serial {1}", pattern, serial);
                    }
                }
            }
            try
            {
                String x = "", x2 = "", z = "", z2 = "";

                // x and x2 are the master and detail layouts of the grid; z and z2 come from the
                // second browse column and receive the same edits.
                if (isFirstLoad)
                {
                    getSTTmau();
                    if (Command_strbrw != null)
                    {
                        String[] browses, browsesDtl;
                        if (strLan.Equals("V"))
                        {
                            browses = Command_strbrw["VBrowse1"].ToString().Trim().Split('|');
                            browsesDtl = Command_strbrw["VBrowse2"].ToString().Trim().Split('|');
                        }
                        else
                        {
                            browses = Command_strbrw["EBrowse1"].ToString().Trim().Split('|');
                            browsesDtl = Command_strbrw["EBrowse2"].ToString().Trim().Split('|');
                        }
                        // Each browse column must contain a '|' so that the split yields two
                        // parts; otherwise indexing [1] throws and the whole load is abandoned
                        // through the catch below.
                        x = browses[0];
                        x2 = browses[1];
                        z = browsesDtl[0];
                        z2 = browsesDtl[1];
                    }

                    // The master layout x is then taken from the command row instead:
                    // VBrowse1/EBrowse1 when KindReport is 0, otherwise VBrowse2/EBrowse2. x2
                    // keeps the value from Command_strbrw, and stays empty if no browse string was
                    // found.
                    if (KindReport == 0)
                        if (M_LAN.Equals("V"))
                            x = CommandInfo["VBrowse1"].ToString().Trim();
                        else
                            x = CommandInfo["EBrowse1"].ToString().Trim();
                    else
                        if (M_LAN.Equals("V"))
                            x = CommandInfo["VBrowse2"].ToString().Trim();
                        else
                            x = CommandInfo["EBrowse2"].ToString().Trim();

                    // CustBrowse runs only when exactly one of PXD, PXE or PXV was requested; a
                    // list of several codes keeps the layout unchanged.
                    if (ma_kh == "PXD" || ma_kh == "PXE" || ma_kh == "PXV") x = CustBrowse(x, ma_kh);

                    // The report template with KindReport 0 marks foreign-currency and
                    // exchange-rate columns with ":IV" in all four layouts.
                    if (KindReport == 0)
                    {
                        x = EditMaNTFields(x);
                        x2 = EditMaNTFields(x2);
                        z = EditMaNTFields(z);
                        z2 = EditMaNTFields(z2);

                        x = EditTyGiaFields(x);
                        x2 = EditTyGiaFields(x2);
                        z = EditTyGiaFields(z);
                        z2 = EditTyGiaFields(z2);
                    }
                    // Both flags come from getSTTmau, called just above; when the user has no
                    // matching template they are 0 and the discount and promotion columns are
                    // marked too.
                    if (M_AR_CK.Equals(0))
                    {
                        x = EditCkFields(x);
                        x2 = EditCkFields(x2);
                        z = EditCkFields(z);
                        z2 = EditCkFields(z2);
                    }
                    if (M_KM_CK.Equals(0))
                    {
                        x = EditKmFields(x);
                        x2 = EditKmFields(x2);
                        z = EditKmFields(z);
                        z2 = EditKmFields(z2);
                    }
                    // For the replace action, AddDcFields first inserts the replacement date and
                    // number columns after so_ct_hddt, then ChangeDcFields swaps names.
                    // "so_ct_hddt:80:h=X" becomes
                    // "so_ct_hddt:80:h=X;ngay_ct_tt0:85:...;so_ct_tt0:100:..." and then
                    // "so_ct_tt0:80:h=X;ngay_lct:85:...;so_ct_hddt:100:...", so each header text
                    // ends up over the other field.
                    if (xuLy[0].Equals("3"))
                    {
                        x = AddDcFields(x);
                        x2 = AddDcFields(x2);
                        z = AddDcFields(z);
                        z2 = AddDcFields(z2);

                        x = ChangeDcFields(x);
                        x2 = ChangeDcFields(x2);
                        z = ChangeDcFields(z);
                        z2 = ChangeDcFields(z2);
                    }
                    // For HD4 the second customer-code columns are marked hidden in every layout.
                    if (M_MA_CT == "HD4")
                    {
                        x = SetHiddenFields(x, new string[] { "ma_kh2", "ma_kh2_i" });
                        x2 = SetHiddenFields(x2, new string[] { "ma_kh2", "ma_kh2_i" });
                        z = SetHiddenFields(z, new string[] { "ma_kh2", "ma_kh2_i" });
                        z2 = SetHiddenFields(z2, new string[] { "ma_kh2", "ma_kh2_i" });
                    }
                }
                // The command row's store_proc holds '|'-separated procedure names; only the first
                // one is run here.
                string[] store_proc = CommandInfo["store_proc"].ToString().Split('|');

                // Action "3" sends isRep 1, "9" sends 2, and every other action sends 0.
                int isRep = 0;
                switch (xuLy[0])
                {
                    case "3":
                        isRep = 1;
                        break;
                    case "9":
                        isRep = 2;
                        break;
                }

                string CtFilter = "1=1";
                // For HD4 in issue mode only lines not yet linked to an original (empty
                // stt_rec_hdb) are selected.
                if (M_MA_CT == "HD4" && xuLy[0].Equals("1")) CtFilter="ISNULL(stt_rec_hdb, '') = ''";
                // The procedure name is placed into the command text, while the voucher code and
                // filters go in as parameters; each filter parameter is NVARCHAR(4000), so longer
                // filters would be cut.
                cmd = new SqlCommand("exec " + store_proc[0] + " @ma_ct, @PhFilter,@isRep, @CtFilter, @GtFilter");
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
                cmd.Parameters.Add("@isRep", SqlDbType.Int).Value = isRep;
                cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = CtFilter;
                cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";
                DsTrans = new DataSet();

                DataTable tbMaster = null, tbDetail = null;
                string[] arrMaCt = ma_ct.Split(',');
                string store_procCtFilter = CtFilter;

                // A customer code together with PXE or PXV alone appends " AND 1 = 0" to the
                // header filter, so the procedure returns no rows for that load.
                if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text) && (ma_kh.Equals("PXE") || ma_kh.Equals("PXV")))
                {
                    filter += " AND 1 = 0";
                    cmd.Parameters["@PhFilter"].Value = filter;
                }

                // Log table added to DsTrans as table 2: one row per voucher code with the command
                // text, code, header filter, isRep and filters used for that code.
                DataTable dtlist = new DataTable();
                dtlist.Columns.Add("text", typeof(string));
                dtlist.Columns.Add("ma_ct", typeof(string));
                dtlist.Columns.Add("PhFilter", typeof(string));
                dtlist.Columns.Add("isRep", typeof(string));
                dtlist.Columns.Add("CtFilter", typeof(string));
                dtlist.Columns.Add("GtFilter", typeof(string));
                dtlist.Columns.Add("lst_stt_rec", typeof(string));
                foreach (String arrMa_ct in arrMaCt)
                {
                    // The extra HD4 condition is applied to this code's parameter only, and
                    // CtFilter is restored to its saved value right after, so the condition never
                    // accumulates over later codes.
                    if (arrMa_ct == "HD4" && xuLy[0].Equals("1")) CtFilter += " AND ISNULL(stt_rec_hdb, '') = ''";
                    cmd.Parameters["@CtFilter"].Value = CtFilter;
                    CtFilter = store_procCtFilter;
                    cmd.Parameters["@ma_ct"].Value = arrMa_ct;
                    string temp_filter = filter;
                    bool isTtFilter = false;
                    // For PXD the typed customer code becomes a prefix match with single quotes
                    // doubled, so a code AB'C gives "AND ma_kh Like 'AB''C%'". The filter is put
                    // back afterwards so other codes in the same loop are not restricted.
                    if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text) && arrMa_ct.Equals("PXD"))
                    {
                        filter += " AND ma_kh Like '" + _frmLoc.txtMaKhach.Text.Replace("'", "''") + "%'";
                        cmd.Parameters["@PhFilter"].Value = filter;
                        isTtFilter = true;
                    }
                    // The procedure must return at least two result sets. The first accumulates in
                    // tbDetail, which becomes table 0 "tbMain" shown in the grid; the second
                    // accumulates in tbMaster, which becomes table 1 "tbDetail".
                    DataTable temp_Master = SysObj.ExcuteReader(cmd).Tables[0];
                    DataTable temp_detail = SysObj.ExcuteReader(cmd).Tables[1];
                    dtlist.Rows.Add(new object[] { cmd.CommandText, arrMa_ct, filter, isRep, CtFilter, "1=1", "" });
                    if (isTtFilter)
                    {
                        filter = temp_filter;
                        cmd.Parameters["@PhFilter"].Value = filter;
                        isTtFilter = false;
                    }
                    // The first code's tables are copied; each further code's rows are combined
                    // with CALMEVIA.MergeDataTable, so rows of all requested codes end up in one
                    // list.
                    if (tbDetail == null)
                        tbDetail = temp_Master.Copy();
                    else
                        tbDetail = CALMEVIA.CALMEVIA.MergeDataTable(tbDetail, temp_Master);

                    if (tbMaster == null)
                        tbMaster = temp_detail.Copy();
                    else
                        tbMaster = CALMEVIA.CALMEVIA.MergeDataTable(tbMaster, temp_detail);
                }
                // Sorting the view and materialising it with ToTable fixes the row order by
                // voucher date and number; ProcessEI's continuity check depends on the ticked rows
                // arriving in this order.
                tbDetail.DefaultView.Sort = "ngay_ct, so_ct";
                tbDetail = tbDetail.DefaultView.ToTable();
                tbDetail.TableName = "tbMain";
                // t_tt and t_tt_nt are added as empty decimal columns when the procedure did not
                // return them.
                if (!tbDetail.Columns.Contains("t_tt")) tbDetail.Columns.Add("t_tt", typeof(decimal));
                if (!tbDetail.Columns.Contains("t_tt_nt")) tbDetail.Columns.Add("t_tt_nt", typeof(decimal));
                tbMaster = tbMaster.DefaultView.ToTable();
                tbMaster.TableName = "tbDetail";

                string temp_MaKhoX = _frmLoc.txtMaKhoX.Text.Trim();
                string temp_MaKhoN = _frmLoc.txtMaKhoN.Text.Trim();
                // Warehouse and customer filters are applied client-side as exact matches, each
                // only when its column exists; a warehouse K1 keeps only rows with ma_kho = 'K1'.
                // The typed value is placed into the RowFilter text unchanged.
                if (!string.IsNullOrEmpty(temp_MaKhoX))
                {
                    if (tbDetail.Columns.Contains("ma_kho"))
                    {
                        tbDetail.DefaultView.RowFilter = "ma_kho = '" + temp_MaKhoX + "'";
                        tbDetail = tbDetail.DefaultView.ToTable();
                    }
                }
                if (!string.IsNullOrEmpty(temp_MaKhoN))
                {
                    if (tbDetail.Columns.Contains("ma_khon"))
                    {
                        tbDetail.DefaultView.RowFilter = "ma_khon = '" + temp_MaKhoN + "'";
                        tbDetail = tbDetail.DefaultView.ToTable();
                    }
                }
                if (!string.IsNullOrEmpty(_frmLoc.txtMaKhach.Text.Trim()))
                {
                    if (tbDetail.Columns.Contains("ma_kh"))
                    {
                        tbDetail.DefaultView.RowFilter = "ma_kh = '" + _frmLoc.txtMaKhach.Text.Trim() + "'";
                        tbDetail = tbDetail.DefaultView.ToTable();
                    }
                }
                // AcceptChanges leaves every row Unchanged, so later tag edits are the only
                // changes on the table.
                tbDetail.AcceptChanges();
                // Table order fixes the indexes used everywhere: 0 list, 1 detail, 2 log, 3
                // currencies.
                DsTrans.Tables.Add(tbDetail);
                DsTrans.Tables.Add(tbMaster);
                DsTrans.Tables.Add(dtlist);
                DsTrans.Tables.Add(GetDmnt().Copy());

                if (M_ADD_GIA_PX.Equals("0")) x = SetHiddenFields(x, new string[] { "t_tien_nt2", "t_tien2" });
                if (isFirstLoad)
                {
                    // The grid shows table 0 with table 1 as its detail, keyed by stt_rec. Editing
                    // is switched off for the grid as a whole; DataGrid_FieldLayoutInitialized
                    // makes the tag column editable again.
                    oBrowse = new LorlaNor.SM.FormBrowseHDDT.FormBrowseHDDT(SysObj, DsTrans.Tables[0].DefaultView, DsTrans.Tables[1].DefaultView, x, x2, "stt_rec");
                    oBrowse.DataGrid.RecordActivated += new EventHandler<Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs>(DataGrid_RecordActivated);
                    oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                    oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowseHDDT.FormBrowseHDDT.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.F5 += new FormBrowseHDDT.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    // xuLy[1] "0" with action 1 wires Shift+R (Xuly0 2), with 2 Shift+A (3), with
                    // 3 the toolbar Replace (4), plus Shift+V when Partner is 4. xuLy[1] "1" with
                    // action 9 wires Shift+C (9). xuLy[1] "2" does the same only when Partner is
                    // not 4. Other combinations leave Xuly0 at its previous value and wire no
                    // action.
                    switch (xuLy[1])
                    {
                        case "0":
                            if (FA11Einvoice.EInfo.Partner == 4) oBrowse.SHIFT_V += new FormBrowseHDDT.GridKeyUp_SHIFT_V(oBrowse_SHIFT_V);
                            switch (xuLy[0])
                            {
                                case "1":
                                    oBrowse.SHIFT_R += new FormBrowseHDDT.GridKeyUp_SHIFT_R(oBrowse_SHIFT_R);
                                    Xuly0 = 2;
                                    break;
                                case "2":
                                    oBrowse.SHIFT_A += new FormBrowseHDDT.GridKeyUp_SHIFT_A(oBrowse_SHIFT_A);
                                    Xuly0 = 3;
                                    break;
                                case "3":
                                    oBrowse.frmBrw.ToolBar.Cm_Replace += new LorlaNor.ToolBarHDDT.Execute(oBrowse_Replace);
                                    Xuly0 = 4;
                                    break;
                            }
                            break;
                        case "1":
                            switch (xuLy[0])
                            {
                                case "9":
                                    oBrowse.SHIFT_C += new FormBrowseHDDT.GridKeyUp_SHIFT_C(oBrowse_SHIFT_C);
                                    Xuly0 = 9;
                                    break;
                            }
                            break;
                        case "2":
                            if (FA11Einvoice.EInfo.Partner != 4)
                            {
                                switch (xuLy[0])
                                {
                                    case "9":
                                        oBrowse.SHIFT_C += new FormBrowseHDDT.GridKeyUp_SHIFT_C(oBrowse_SHIFT_C);
                                        Xuly0 = 9;
                                        break;
                                }
                            }
                            break;
                    }
                }
                else
                    reload();

                // Toolbar item 2 follows whether table 1 has rows. The action button matching the
                // same xuLy table, and the view button when Partner is 4, are enabled only when
                // the list is not empty; the method never disables them. A button name missing
                // from the toolbar throws and is caught below.
                object o = oBrowse.frmBrw.ToolBar.FindName("tbListHDDT");
                if (o != null)
                {
                    tb = o as ToolBar;
                    int count = DsTrans.Tables[0].Rows.Count;
                    Button btnP = tb.Items[2] as Button;
                    if (DsTrans.Tables[1].Rows.Count == 0) btnP.IsEnabled = false;
                    else btnP.IsEnabled = true;

                    if (count > 0)
                    {
                        if (FA11Einvoice.EInfo.Partner == 4) (tb.FindName("btnView") as Button).IsEnabled = true;
                        switch (xuLy[1])
                        {
                            case "0":
                                switch (xuLy[0])
                                {
                                    case "1":
                                        (tb.FindName("btnReleased") as Button).IsEnabled = true;
                                        break;
                                    case "2":
                                        (tb.FindName("btnAdjusted") as Button).IsEnabled = true;
                                        break;
                                    case "3":
                                        (tb.FindName("btnReplace") as Button).IsEnabled = true;
                                        break;
                                }
                                break;
                            case "1":
                                switch (xuLy[0])
                                {
                                    case "9":
                                        (tb.FindName("btnCancelling") as Button).IsEnabled = true;
                                        break;
                                }
                                break;
                            case "2":
                                if (FA11Einvoice.EInfo.Partner != 4)
                                {
                                    switch (xuLy[0])
                                    {
                                        case "9":
                                            (tb.FindName("btnCancelling") as Button).IsEnabled = true;
                                            break;
                                    }
                                }
                                break;
                        }

                    }
                }

                // On first load the browse window is modal; when it closes the whole application
                // shuts down, so QueryData with isFirstLoad true is the end of the program's life.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INBK_hddt_1";
                    DataSet dsparam = new DataSet();
                    dsparam = DsTrans;                    
                    oBrowse.ShowDialog();
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// F5 opens a read-only window with the detail lines of the active voucher, titled with its
        /// invoice number. It does nothing when no row is active or its stt_rec is null; the row
        /// must also have an so_ct_hddt value.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            string stt_rec_F5 = "", browstr = "", so_ct_hddt = "";
            if (oBrowse.ActiveRecord == null) return;
            if (oBrowse.ActiveRecord.Cells["stt_rec"].Value != null)
            {
                stt_rec_F5 = oBrowse.ActiveRecord.Cells["stt_rec"].Value.ToString().Trim();
                so_ct_hddt = oBrowse.ActiveRecord.Cells["so_ct_hddt"].Value.ToString().Trim();
            }
            else return;
            // The detail layout is the part after '|' of the browse string for the active row's
            // voucher code. This call also replaces Command_strbrw, which Post later reads for
            // sp_post.
            Command_strbrw = SysFunc.GetStringBrowse(SysObj,
                                                     oBrowse.ActiveRecord.Cells["ma_ct"].Value.ToString().Trim(),
                                                     Menu_Id, strLan);
            if (int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()) == 0)
                if (M_LAN.Equals("V")) browstr = Command_strbrw["Vbrowse1"].ToString().Trim().Split('|')[1];
                else browstr = Command_strbrw["Ebrowse1"].ToString().Trim().Split('|')[1];
            else
                if (M_LAN.Equals("V")) browstr = Command_strbrw["Vbrowse2"].ToString().Trim().Split('|')[1];
                else browstr = Command_strbrw["Ebrowse2"].ToString().Trim().Split('|')[1];

            // Detail rows are matched to the active voucher on stt_rec; Field<string> requires
            // that column to be a string column.
            DataTable tbdl = DsTrans.Tables[1].Copy();
            var query = from b in tbdl.AsEnumerable() where b.Field<string>("stt_rec") == stt_rec_F5 select b;
            DataView dv = query.AsDataView();
            tbdl = new DataTable();
            tbdl = dv.ToTable();
            if (M_ADD_GIA_PX.Equals("0")) browstr = SetHiddenFields(browstr, new string[] { "gia2", "gia_nt2", "tien2", "tien_nt2" });
            try
            {
                if (tbdl != null && tbdl.Rows.Count > 0)
                {
                    // This local variable hides the static oBrowse inside the block, so the main
                    // grid and its handlers are unaffected by this window.
                    LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse();
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, tbdl.DefaultView, browstr);
                    oBrowse.frmBrw.EscToClose = true;
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiết hóa đơn " : "Detail of invoice ") + so_ct_hddt);
                    oBrowse.frmBrw.LanguageID = "INBK_hddt_2";
                    oBrowse.ShowDialog();
                }
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Re-evaluates toolbar item 2 after an external action: disabled when table 0 is empty,
        /// enabled otherwise. Nothing happens when the toolbar is not found.
        /// </summary>
        public static void ReLoadBtnDetail()
        {
            object o = oBrowse.frmBrw.ToolBar.FindName("tbListHDDT");
            if (o != null)
            {
                tb = o as ToolBar;
                int count = DsTrans.Tables[0].Rows.Count;
                Button btnP = tb.Items[2] as Button;
                if (count == 0) btnP.IsEnabled = false;
                else btnP.IsEnabled = true;
            }
        }

        /// <summary>
        /// Ctrl+R reloads with the values still held by the filter form and isFirstLoad false, so
        /// no new window opens and the first-load state (voucher code, book, browse strings) stays
        /// as it was.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            QueryData(false, _frmLoc.xuly, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value,
                                _frmLoc.filter, _frmLoc.ma_ct_filter, int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()), _frmLoc.txtma_qs.Text.Trim());
        }

        /// <summary>
        /// When M_KT_NGAY_HDDT is 1, returns false if any invoice in the same serial, already sent
        /// (tinh_trang_hddt not 0) with pattern, serial and number filled, is dated later than
        /// _ngay_ct; otherwise, and whenever the check is off, it returns true. _ngay_ct must be
        /// dd/MM/yyyy (SQL style 103); both sides are compared as yyyy/mm/dd text (style 111), so
        /// text order matches date order: an invoice on day 6 of a month blocks one on day 5.
        /// </summary>
        static bool isDateHDDT(string _so_seri, string _ngay_ct)
        {
            if (M_KT_NGAY_HDDT == 1)
            {
                // The two lists are paired by position: the first code goes with the first header
                // table and so on, so both must keep the same length and order. Each SELECT tags
                // its row as "code - table" for the result.
                const string MA_CT = "HDA;HD1;PXF;HD7;HD3;HD4;PXD;PXE;PXV";
                const string PH_CT = "PH81;PH21;PH86;PH27;PH23;PH24;PH84;PH85;PH95";
                string[] mang_ph = PH_CT.Split(';');
                string[] mang_ma_ct = MA_CT.Split(';');
                string cmdStr = string.Empty;
                for (int i = 0; i < mang_ph.Count(); i++)
                {
                    cmdStr += string.Format(@"SELECT TOP 1 stt_rec,'{0}' FROM {1} 
                                               WHERE so_seri=@so_seri 
                                               AND tinh_trang_hddt<>0 
                                               AND ISNULL(mau_hddt,'')<>'' 
                                               AND ISNULL(so_seri_hddt,'')<>'' 
                                               AND ISNULL(so_ct_hddt,'')<>'' 
                                               AND convert(varchar,ngay_ct,111) > CONVERT(VARCHAR,CONVERT(SMALLDATETIME,@ngay_ct,103),111)", mang_ma_ct[i].ToString() + " - " + mang_ph[i].ToString(), mang_ph[i].ToString());

                    // UNION ALL is placed between the SELECTs but not after the last one, so the
                    // nine queries form a single statement.
                    if (i < mang_ph.Count() - 1) cmdStr += "\n\t UNION ALL \n";
                }
                SqlCommand cmd = new SqlCommand(cmdStr);
                cmd.Parameters.Add("@so_seri", SqlDbType.VarChar).Value = _so_seri;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.VarChar).Value = _ngay_ct;
                DataSet dsHDDT = SysObj.ExcuteReader(cmd);
                if (dsHDDT.Tables[0].Rows.Count > 0) return false;

            }
            return true;
        }

        /// <summary>
        /// Local action runner over the ticked rows: 2 issue, 3 adjust, 4 replace, 9 cancel, 20
        /// preview. It checks selection, payments, numbering and dates, asks for confirmation,
        /// calls HDDT, and after each success (chekacc true) drops the row from the grid. Any
        /// exception is logged.
        /// </summary>
        static void ProcessEI(int st)
        {
            EInfo.IsPreview = 0;
            // Preview is possible only when Partner is 4; otherwise the call returns silently. It
            // sets EInfo.IsPreview to 1 and runs the action wired at load, and HDDT then stops
            // before writing any result.
            if (st == 20)
            {
                if (EInfo.Partner != 4) return;
                EInfo.IsPreview = 1;
                st = Xuly0;
            }
            try
            {
                if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
                if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
                // Works on a copy of table 0 filtered to ticked rows, so removing grid rows inside
                // the loop does not disturb the rows being processed.
                DataTable dtt = DsTrans.Tables[0].Copy();
                dtt.DefaultView.RowFilter = "tag = 1";
                dtt = dtt.DefaultView.ToTable();
                DataRow[] dresult = dtt.Select();
                int count = dresult.Count();
                if (st == 2 && count == 0)
                {
                    ExMessageBox.Show(3050, SysObj, "Chọn hóa đơn trước khi phát hành!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                // Cancelling stops at the first ticked voucher that has a payment document, before
                // anything is sent.
                foreach (DataRow dr in dresult)
                {
                    if (st == 9)
                    {
                        if (CheckPhanBo(dr["stt_rec"].ToString()) == 1)
                        {
                            ExMessageBox.Show(1129, SysObj, "Không thể hủy, đã có chứng từ thanh toán cho hoá đơn này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                    }
                }
                int so_ct_current = 0;

                // Numbering continuity: the first ticked voucher's so_ct is compared with the last
                // number recorded in dmscthddt for this pattern and serial. With a last number of
                // 41, voucher 42 passes silently while 45 asks whether to go on; answering No
                // cancels everything. so_ct must parse as an integer.
                if (dtt.Rows.Count > 0 && st != 9)
                {
                    so_ct_current = int.Parse(dtt.Rows[0]["so_ct"].ToString());
                    SqlCommand cmd = new SqlCommand("SELECT so_ct_hddt from dmscthddt WHERE mau_hddt = @mau_hddt and so_seri_hddt = @so_seri_hddt");
                    cmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = pattern;
                    cmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = serial;
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        int so_ct_new = int.Parse(ds.Tables[0].Rows[0]["so_ct_hddt"].ToString());
                        if (so_ct_current != so_ct_new + 1)
                        {
                            if (ExMessageBox.Show(31, SysObj, "Số hóa đơn không liên tục, mẫu số ["+ pattern + "], ký hiệu ["+ serial + "] có số cuối cùng là ["+ so_ct_new.ToString().PadLeft(7, '0') + "]. Có chắc chắn phát hành hóa đơn?", "Fast Accounting", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                return;
                        }
                    }
                }

                switch (st)
                {
                    case 2:
                        if (dtt.Rows.Count > 0)
                        {
                            // Issue also checks that the ticked vouchers follow each other: 42,
                            // 43, 45 prompts once at 45. so_ct_current moves on even after a Yes,
                            // so each further gap prompts again.
                            for (int i = 1; i < dtt.Rows.Count; i++)
                            {
                                int so_ct_next = int.Parse(dtt.Rows[i]["so_ct"].ToString());
                                if (so_ct_next != so_ct_current + 1)
                                {
                                    if (ExMessageBox.Show(30, SysObj, "Các hóa đơn đã chọn không liên tục, có chắc chắn phát hành hóa đơn?", "Fast Accounting", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
                                        return;
                                }
                                so_ct_current = so_ct_next;
                            }
                        }
                        if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", "Fast Accounting", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                        {
                            switch (M_SD_TOKEN)
                            {
                                // Without a token, each voucher is date-checked and then sent in
                                // order. The first date failure stops the loop and shows the
                                // message, but vouchers sent before it stay sent and removed from
                                // the grid.
                                case "0":
                                    {
                                        bool tag = true;
                                        string date = string.Empty;
                                        for (int i = 0; i < dtt.Rows.Count; i++)
                                        {
                                            if (M_KT_NGAY_HDDT == 1)
                                            {
                                                var so_seri = dtt.Rows[i]["so_seri"].ToString().Trim();
                                                date = dtt.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                if (!isDateHDDT(so_seri, date))
                                                {
                                                    tag = false;
                                                    break;
                                                }
                                            }
                                            HDDT(dtt.Rows[i]["stt_rec"].ToString(), st, null);
                                            if (chekacc) dropRow(dtt.Rows[i]["stt_rec"].ToString());
                                        }
                                        if (!tag)
                                        {
                                            ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            return;
                                        }
                                    }
                                    break;
                                case "1":
                                    // With a token the certificate is requested once for the whole
                                    // batch; a null certificate ends the action before any voucher
                                    // is sent. In preview no certificate is requested.
                                    X509Certificate2 chung_thuc = null;
                                    if (EInfo.IsPreview != 1)
                                    {
                                        chung_thuc = EInvoice.GetCertificate();
                                        if (chung_thuc == null)
                                            return;
                                    }
                                    {
                                        bool tag = true;
                                        string date = string.Empty;
                                        for (int i = 0; i < dtt.Rows.Count; i++)
                                        {
                                            if (M_KT_NGAY_HDDT == 1)
                                            {
                                                var so_seri = dtt.Rows[i]["so_seri"].ToString().Trim();
                                                date = dtt.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                                if (!isDateHDDT(so_seri, date))
                                                {
                                                    tag = false;
                                                    break;
                                                }
                                            }
                                            HDDT(dtt.Rows[i]["stt_rec"].ToString(), st, chung_thuc);
                                            if (chekacc) dropRow(dtt.Rows[i]["stt_rec"].ToString());
                                        }
                                        if (!tag)
                                        {
                                            ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Warning);
                                            return;
                                        }
                                            
                                    }
                                    
                                    break;
                            }
                        }
                        else
                            return;
                        // The completion message depends on chekacc, which reflects only the last
                        // HDDT call in the loop.
                        if (chekacc) ExMessageBox.Show(3070, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        break;
                    case 3:
                        // Adjusting takes exactly one ticked voucher, and the date check runs
                        // before the voucher code decides the path.
                        if (count == 0) { ExMessageBox.Show(3055, SysObj, "Chọn hóa đơn trước khi điều chỉnh!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                        if (count > 1) { ExMessageBox.Show(3060, SysObj, "Điều chỉnh hóa đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                        {
                            var so_seri = dtt.DefaultView[0]["so_seri"].ToString().Trim();
                            var date = dtt.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                            if (!isDateHDDT(so_seri, date))
                            {
                                ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                        switch (M_MA_CT)
                        {
                            // HD7 adjusts a specific original: its record key and code come from
                            // stt_rec_dc and ma_ct_dc, and GetHdInfor must report it with
                            // tinh_trang_hddt 2 or 3. Any other state, or no result table, shows
                            // the invalid-process message with the original's invoice number,
                            // falling back to this voucher's number.
                            case "HD7":
                                sttDieuChinh = dtt.DefaultView[0]["stt_rec_dc"].ToString();
                                ma_ctDieuChinh = dtt.DefaultView[0]["ma_ct_dc"].ToString();
                                tbdctt = new DataTable();
                                {
                                    SqlCommand cmdGetHdInfor = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                    cmdGetHdInfor.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ctDieuChinh;
                                    cmdGetHdInfor.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                                    DataSet dsHdInfor = SysObj.ExcuteReader(cmdGetHdInfor);
                                    if (dsHdInfor.Tables.Count > 0)
                                    {
                                        if (dsHdInfor.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || dsHdInfor.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3"))
                                        {
                                            tbdctt = dsHdInfor.Tables[0];
                                            if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", "Fast Accounting", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                                            {
                                                switch (M_SD_TOKEN)
                                                {
                                                    case "0":
                                                        HDDT(dtt.DefaultView[0]["stt_rec"].ToString(), st, null);
                                                        break;
                                                    case "1":
                                                        X509Certificate2 chung_thuc = EInvoice.GetCertificate();
                                                        if (chung_thuc == null)
                                                            return;
                                                        HDDT(dtt.DefaultView[0]["stt_rec"].ToString(), st, chung_thuc);
                                                        break;
                                                }
                                            }
                                            else return;
                                            if (chekacc)
                                            {
                                                dropRow(dtt.DefaultView[0]["stt_rec"].ToString());
                                                ExMessageBox.Show(3090, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            }
                                        }
                                        else
                                        {
                                            var so_ct_dc = tbdctt != null && tbdctt.Rows.Count > 0 && tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty
                                                                ? tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() : dtt.DefaultView[0]["so_ct"].ToString().Trim();

                                            ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + so_ct_dc + "] không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        var so_ct_dc = tbdctt != null && tbdctt.Rows.Count > 0 && tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty
                                                                ? tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() : dtt.DefaultView[0]["so_ct"].ToString().Trim();

                                        ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + so_ct_dc + "] không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        return;
                                    }
                                }
                                break;
                            // HD3 and HD4 adjust through the first detail line of the voucher:
                            // stt_rec_hdb, ngay_hdb and so_hdb must all be filled, and
                            // checkIsAdjust (given ma_ct "HD1" only for HD4) must report the
                            // original in state 2 or 3. That original's key and code become
                            // sttDieuChinh and ma_ctDieuChinh for HDDT. When the procedure returns
                            // no rows, or the voucher has no detail lines, nothing is sent and no
                            // message is shown; other voucher codes send nothing either.
                            case "HD3":
                            case "HD4":

                                #region But toan dieu chinh
                                DataTable dtCthhd = DsTrans.Tables[1].Copy();
                                dtCthhd.DefaultView.RowFilter = "stt_rec='" + dtt.DefaultView[0]["stt_rec"] + "'";
                                dtCthhd = dtCthhd.DefaultView.ToTable();

                                string so_ct_hddt = string.Empty;
                                if (dtCthhd.Rows.Count > 0)
                                {
                                    stt_rec_hdb = dtCthhd.DefaultView[0]["stt_rec_hdb"].ToString();
                                    if (stt_rec_hdb != string.Empty && dtCthhd.DefaultView[0]["ngay_hdb"].ToString() != string.Empty && dtCthhd.DefaultView[0]["so_hdb"].ToString() != string.Empty)
                                    {
                                        cmd = new SqlCommand("checkIsAdjust");
                                        cmd.CommandType = CommandType.StoredProcedure;
                                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                                        if (M_MA_CT == "HD4") cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "HD1";
                                        DataTable dtCheckIsAdjust = SysObj.ExcuteReader(cmd).Tables[0];
                                        if (dtCheckIsAdjust.Rows.Count > 0)
                                        {
                                            if (dtCheckIsAdjust.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2") || dtCheckIsAdjust.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3"))
                                            {
                                                sttDieuChinh = dtCheckIsAdjust.DefaultView[0]["stt_rec"].ToString();
                                                ma_ctDieuChinh = dtCheckIsAdjust.DefaultView[0]["ma_ct"].ToString();
                                                if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", "Fast Accounting", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                                                {
                                                    switch (M_SD_TOKEN)
                                                    {
                                                        case "0":
                                                            HDDT(dtt.DefaultView[0]["stt_rec"].ToString(), st, null);
                                                            break;
                                                        case "1":
                                                            X509Certificate2 chung_thuc = EInvoice.GetCertificate();
                                                            if (chung_thuc == null) return;
                                                            HDDT(dtt.DefaultView[0]["stt_rec"].ToString(), st, chung_thuc);
                                                            break;
                                                    }
                                                }
                                                else return;
                                                if (chekacc)
                                                {
                                                    dropRow(dtt.DefaultView[0]["stt_rec"].ToString());
                                                    ExMessageBox.Show(3090, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                }
                                            }
                                            else
                                            {
                                                so_ct_hddt = dtCheckIsAdjust.DefaultView[0]["so_ct_hddt"].ToString().Trim() == string.Empty
                                                                    ? dtCheckIsAdjust.DefaultView[0]["so_ct"].ToString().Trim() : dtCheckIsAdjust.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                                                ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + so_ct_hddt + "] không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                return;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        so_ct_hddt = dtt.DefaultView[0]["so_ct"].ToString().Trim();
                                        ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + so_ct_hddt + "] không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        return;
                                    }

                                }
                                #endregion
                                break;
                        }
                        break;
                    case 4:
                        // Replacing also takes exactly one ticked voucher and passes the date
                        // check, and the user must log in again before the confirmation prompt.
                        if (count == 0) { ExMessageBox.Show(4112, SysObj, "Chọn hóa đơn trước khi thay thế!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                        if (count > 1) { ExMessageBox.Show(4113, SysObj, "Thay thế đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                        {
                            var so_seri = dtt.DefaultView[0]["so_seri"].ToString().Trim();
                            var date = dtt.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                            if (!isDateHDDT(so_seri, date))
                            {
                                ExMessageBox.Show(3154, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }
                        }
                        FrmLogin frmlogin = new FrmLogin();
                        frmlogin.ShowDialog();
                        if (frmlogin.IsLogined)
                        {
                            if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", "Fast Accounting", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                            {
                                switch (M_SD_TOKEN)
                                {
                                    case "0":
                                        HDDT(dtt.DefaultView[0]["stt_rec"].ToString(), st, null);
                                        break;
                                    case "1":
                                        X509Certificate2 chung_thuc = EInvoice.GetCertificate();
                                        if (chung_thuc == null) return;
                                        HDDT(dtt.DefaultView[0]["stt_rec"].ToString(), st, chung_thuc);
                                        break;
                                }
                            }
                            else return;
                            if (chekacc)
                            {
                                dropRow(dtt.DefaultView[0]["stt_rec"].ToString());
                                ExMessageBox.Show(3070, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            }
                        }
                        break;
                    case 9:
                        // Cancelling takes one voucher with no payment documents; HDDT itself asks
                        // for the fresh login and does the closed-book checks for this action.
                        if (count == 0) { ExMessageBox.Show(4111, SysObj, "Chọn hóa đơn trước khi hủy!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                        if (count > 1) { ExMessageBox.Show(4191, SysObj, "Hủy hóa đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk); return; }
                        if (CheckPhanBo(dtt.DefaultView[0]["stt_rec"].ToString().Trim()) == 1)
                        {
                            ExMessageBox.Show(3153, SysObj, "Không thể hủy, đã có chứng từ thanh toán cho hoá đơn này!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return;
                        }

                        HDDT(dtt.DefaultView[0]["stt_rec"].ToString(), st, null);
                        if (chekacc)
                        {
                            dropRow(dtt.DefaultView[0]["stt_rec"].ToString());
                            ExMessageBox.Show(3070, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        break;
                }
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Sends one voucher (stt_rec) for action st and records the outcome. InvData.CreateStruct
        /// and PrepareData build the payload from a copy of DsTrans; GetDataFromPartner reshapes it
        /// for the configured partner; the branch for st calls the matching EInvoice method. On
        /// success the shared Update_hddt procedure stores pattern, serial and number, related
        /// originals get their status, and Post reposts the voucher. Every failure leaves chekacc
        /// false.
        /// </summary>
        private static void HDDT(string stt_rec, int st, X509Certificate2 chung_thuc)
        {
            #region Xử lý Hóa đơn điện tử
            cmd = new SqlCommand();
            DataSet kqData=new DataSet();
            DataTable kqTable = new DataTable();
            try
            {
                #region Kiểm tra tk hóa đơn điện tử trên Fast
                
                // No partner account information loaded means no invoice can be sent; the method
                // returns with chekacc false and no message.
                if (EInfo.dsInfor.Tables.Count == 0)
                {
                    chekacc = false;
                    return;
                }

                // Both service URLs must be declared; otherwise the user is told to check the
                // e-invoice connection account and nothing is sent.
                if (EInfo.urlVNPT_Business == string.Empty || EInfo.urlFastService == string.Empty)
                {
                    ExMessageBox.Show(4133, SysObj, "Kiểm tra lại khai báo tài khoản kết nối hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chekacc = false;
                    return;
                }
                #endregion
               
                string so_ct_hddt = string.Empty;
                int sl_in = 0;
                // CreateStruct must run before PrepareData, which fills TablePH, TableCT,
                // TableOption and data from the copy of DsTrans for this voucher only; everything
                // below reads those tables.
                InvData.CreateStruct(st);
                InvData.PrepareData(DsTrans.Copy(), stt_rec, st);
                // For adjustments the origin is the original invoice chosen by ProcessEI; for the
                // other actions it starts as this voucher's own key, and the replace branch
                // changes it.
                string origin = st == 3 ? sttDieuChinh : InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                string mauHD = string.Empty,
                    so_seri = string.Empty, str_date = string.Empty,
                    stt_rec0 = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                int _st = st;
                // The header's current tinh_trang_hddt and status are saved so that every failure
                // path can write them back through updateCho; tinh_trang_hddt is the value later
                // sent as @Sl_in.
                int tinh_trang_hddt = 1,
                    _status = Convert.ToInt32(InvData.TablePH.Rows[0]["tinh_trang_hddt"].ToString().Trim()),
                    _tt_dc = Convert.ToInt32(InvData.TablePH.Rows[0]["status"].ToString().Trim());

                InvData.data = GetDataFromPartner(EInfo.Partner, st, InvData.data);

                switch (st)
                {
                    case 2:
                        #region PHÁT HÀNH
                        switch (M_IMPORT_HDDT)
                        {
                            // Import-and-publish marks the voucher with state 1 before calling the
                            // service, keeping its status, so a voucher in flight can be seen in
                            // the table; every failure path writes the saved state back.
                            case 0:
                                updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), 
                                    InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 1, _tt_dc);
                                try
                                {
                                    ShowWaiting(true);
                                    int time_out = 0;
                                    string msg = string.Empty;

                                    // The service returns a DataSet whose first table lists errors
                                    // (message in column 1) and whose second table holds the
                                    // issued invoice; time_out and sl_in go in as 0, and the token
                                    // flag is true whenever M_SD_TOKEN is not "0".
                                    kqData = EInvoice.EIImportAndPublish(EInfo.Partner, EInfo.proxyServer,
                                                        EInfo.urlService,
                                                        EInfo.urlVNPT_Business, EInfo.urlPortalService,
                                                        EInfo.serviceUser, EInfo.servicePass,
                                                        EInfo.username, EInfo.password,
                                                        pattern, serial,
                                                        chung_thuc, InvData.data, time_out, sl_in,
                                                        M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, M_LAN, Type_HD);
                                }
                                catch (Exception ex)
                                {
                                    ShowWaiting(false);
                                    ExMessageBox.Show(4695, SysObj, "[" + ex.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), 
                                    InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), 
                                    _status, _tt_dc);
                                    chekacc = false;
                                    return;
                                }


                                if (kqData.Tables[0].Rows.Count > 0)
                                {
                                    ShowWaiting(false);
                                    ExMessageBox.Show(4194, SysObj, "[" + kqData.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), _status, _tt_dc);
                                    chekacc = false;
                                }
                                else
                                {
                                    // A preview must leave no trace: the saved state is restored
                                    // and chekacc set false, so ProcessEI keeps the row and shows
                                    // no completion message.
                                    if (EInfo.IsPreview == 1)
                                    {
                                        ShowWaiting(false);
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), _status, _tt_dc);
                                        chekacc = false;
                                        return;
                                    }
                                    kqTable = kqData.Tables[1];
                                    if (kqTable.Columns.Contains("xml_inv"))
                                        UpdateXML(InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), stt_rec, kqTable.Rows[0]["xml_inv"].ToString());
                                    mauHD = kqTable.Rows[0]["mau_hddt"].ToString().Trim();
                                    so_seri = kqTable.Rows[0]["so_seri_hddt"].ToString().Trim();
                                    // The returned number is left-padded with spaces to the
                                    // database length of so_ct; with a length of 12, "42" becomes
                                    // ten spaces then "42".
                                    so_ct_hddt = kqTable.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                    stt_rec0 = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                                    _st = st;
                                    tinh_trang_hddt = 1;
                                    // ma_hddt is stored only when the service returns that column,
                                    // using the header table named in m_phdbf.
                                    if (kqTable.Columns.Contains("ma_hddt"))
                                    {
                                        string strMa_hddt = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec",
                                                                InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                        SqlCommand cmdMa_hddt = new SqlCommand(strMa_hddt);
                                        cmdMa_hddt.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = kqTable.Rows[0]["ma_hddt"].ToString().Trim();
                                        cmdMa_hddt.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                        SysObj.ExcuteNonQuery(cmdMa_hddt);
                                    }

                                    // Partner 4 also runs Hddt_Update_Cthhd so the detail lines
                                    // receive the new number along with the voucher code and book.
                                    if (EInfo.Partner == 4)
                                    {
                                        string storeDetail = "Hddt_Update_Cthhd";
                                        SqlCommand cmdDetail = new SqlCommand(storeDetail);
                                        cmdDetail.CommandType = CommandType.StoredProcedure;
                                        cmdDetail.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec0;
                                        cmdDetail.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = M_MA_CT;
                                        cmdDetail.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = M_MA_QS;
                                        cmdDetail.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = so_ct_hddt;
                                        SysObj.ExcuteNonQuery(cmdDetail);
                                    }
                                    chekacc = true;
                                }
                                break;
                            // Import-only: no state is written beforehand. For partner 1 with a
                            // token the user credentials are sent; without a token the service
                            // credentials are sent, with the password decrypted and re-encrypted
                            // through InvoiceFunc. Other partners always send the service
                            // credentials.
                            case 1:
                                string Account = string.Empty,
                                        Acpass = string.Empty;
                                if (EInfo.Partner.Equals(1))
                                {
                                    Account = M_SD_TOKEN.Equals("1") ? EInfo.username : EInfo.serviceUser;
                                    Acpass = M_SD_TOKEN.Equals("1") ? EInfo.password
                                                            : InvoiceFunc.Encrypt(EInvoiceService.DecryptString(EInfo.servicePass));
                                }
                                else
                                {
                                    Account = EInfo.serviceUser;
                                    Acpass = EInfo.servicePass;
                                }
                                try
                                {
                                    ShowWaiting(true);

                                    kqData = EInvoice.EIImportInv(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, Account, Acpass,
                                            InvData.data, sl_in, M_SD_TOKEN.Equals("1") ? true : false);
                                }
                                catch (Exception ex)
                                {
                                    ShowWaiting(false);
                                    ExMessageBox.Show(4195, SysObj, "[" + ex.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), _status, _tt_dc);
                                    chekacc = false;
                                    return;
                                }


                                if (kqData.Tables[0].Rows.Count > 0)
                                {
                                    ShowWaiting(false);
                                    try
                                    {
                                        ExMessageBox.Show(4194, SysObj, "[" + kqData.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(), InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), _status, _tt_dc);
                                        chekacc = false;
                                    }
                                    catch { chekacc = false; }
                                }
                                else
                                {
                                    kqTable = kqData.Tables[1];
                                    if (kqTable.Columns.Contains("xml_inv"))
                                        UpdateXML(InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), stt_rec, kqTable.Rows[0]["xml_inv"].ToString());
                                    mauHD = kqTable.Rows[0]["mau_hddt"].ToString().Trim();
                                    so_seri = kqTable.Rows[0]["so_seri_hddt"].ToString().Trim();
                                    // Here the recorded number is the voucher's own so_ct, not a
                                    // number from the service, and _st 1 is recorded as the state.
                                    so_ct_hddt = InvData.TablePH.DefaultView[0]["so_ct"].ToString().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                    stt_rec0 = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                                    _st = 1;
                                    tinh_trang_hddt = 1;
                                    if (kqTable.Columns.Contains("ma_hddt"))
                                    {
                                        string strMa_hddt = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec",
                                                                InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                        SqlCommand cmdMa_hddt = new SqlCommand(strMa_hddt);
                                        cmdMa_hddt.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = kqTable.Rows[0]["ma_hddt"].ToString().Trim();
                                        cmdMa_hddt.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                        SysObj.ExcuteNonQuery(cmdMa_hddt);
                                    }
                                    chekacc = true;
                                }
                                break;
                        }
                        break;
                        #endregion
                    // Adjustment: the original header (ph81, or ph21 for HD4) is looked up by
                    // stt_rec_hdb, which only ProcessEI's HD3/HD4 path sets. pattern and serial
                    // are taken from it only when still empty, while its number and date always
                    // become the original's reference.
                    case 3:
                        #region ĐIỀU CHỈNH

                        _st = 3;

                        
                        string get_Pattern_Serial = "select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph81 where stt_rec=@stt_rec";
                        if (M_MA_CT == "HD4") get_Pattern_Serial = "select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph21 where stt_rec=@stt_rec";
                        SqlCommand cmdPattern_Serial = new SqlCommand(get_Pattern_Serial);
                        cmdPattern_Serial.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                        DataTable dtPattern_Serial = SysObj.ExcuteReader(cmdPattern_Serial).Tables[0];
                        string so_ct_dd = string.Empty;
                        string date_hd = string.Empty;
                        if (dtPattern_Serial.Rows.Count > 0)
                        {
                            pattern = pattern == string.Empty ? dtPattern_Serial.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                            serial = serial == string.Empty ? dtPattern_Serial.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                            so_ct_dd = dtPattern_Serial.Rows[0]["so_ct_hddt"].ToString().Trim();
                            date_hd = DateTime.Parse(dtPattern_Serial.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }
                        // Partner 2 takes the original's serial, pattern, number and date in the
                        // *00 master columns that ColumnThaiSon added.
                        if (EInfo.Partner.Equals(2))
                        {
                            InvData.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct_dd;
                            InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = date_hd;
                            
                        }
                        // For HD7 partner 2 is refused with a message naming the partner from
                        // dmncc; other partners send _st 4 and take the original's details and
                        // header table from tbdctt, filled by ProcessEI.
                        if (M_MA_CT.Equals("HD7"))
                        {
                            // Phát trió không hỗ trợ điều chỉnh thông tin
                            if (EInfo.Partner.Equals(2))
                            {
                                // The partner number is formatted straight into the query as
                                // ma_ncc.
                                SqlCommand cmdTenNCC = new SqlCommand(string.Format("select ten_ncc,ten_ncc2 from dmncc where ma_ncc = {0}", EInfo.Partner));
                                string tenNCC = string.Empty;
                                DataSet dsTenNCC = SysObj.ExcuteReader(cmdTenNCC);
                                if (dsTenNCC.Tables.Count > 0 && dsTenNCC.Tables[0].Rows.Count > 0)
                                    tenNCC = M_LAN.Equals("V") ? dsTenNCC.Tables[0].Rows[0]["ten_ncc"].ToString() : dsTenNCC.Tables[0].Rows[0]["ten_ncc2"].ToString();                                
                                ExMessageBox.Show(3391, SysObj, "[" + tenNCC + "] không hỗ trợ chức năng điều chỉnh thông tin!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                chekacc = false;
                                return;
                            }

                            #region Phát trién

                            _st = 4;

                            if (tbdctt.Rows.Count > 0)
                            {
                                pattern = pattern == string.Empty ? tbdctt.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                                serial = serial == string.Empty ? tbdctt.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                                so_ct_dd = tbdctt.Rows[0]["so_ct_hddt"].ToString().Trim();
                                date_hd = DateTime.Parse(tbdctt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                                origin = sttDieuChinh;
                                phDieuChinh = tbdctt.Rows[0]["ph"].ToString();
                                
                            }
                            #endregion
                        }
                        // Partner 4 identifies the original through FInvoice.GetKeySearch(origin)
                        // and adds an adjustment type to TableOption: "1" for HD3 and HD4, "3" for
                        // HD7, and none for other codes.
                        if (EInfo.Partner == 4)
                        { 
                            InvData.TableOption.Rows.Add("originalInvoice",
                                                      FInvoice.GetKeySearch(origin));
                            switch (M_MA_CT)
                            {
                                case "HD3":
                                case "HD4":
                                    InvData.TableOption.Rows.Add("adjustmentType", "1");
                                    break;
                                case "HD7":
                                    InvData.TableOption.Rows.Add("adjustmentType", "3");
                                    break;
                            }
                        }

                        try
                        {
                            ShowWaiting(true);
                            kqData = EInvoice.EIAdjustment(EInfo.Partner, EInfo.proxyServer, EInfo.urlService, 
                                                        EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass,
                                                                EInfo.username, EInfo.password,
                                                                pattern, serial, so_ct_dd,
                                                                chung_thuc, InvData.data, _st, sl_in,
                                                                M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, M_LAN, origin);
                        }
                        catch (Exception ex)
                        {
                            // Unlike issuing, adjustment writes no state before the call, so a
                            // failure only reports the message and leaves chekacc false.
                            ShowWaiting(false);
                            ExMessageBox.Show(4695, SysObj, "[" + ex.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false; 
                            return;
                        }


                        if (kqData.Tables[0].Rows.Count > 0)
                        {
                            ShowWaiting(false);
                            ExMessageBox.Show(4193, SysObj, "[" + kqData.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return ;
                        }
                        else
                        {
                            if (EInfo.IsPreview == 1)
                            {
                                ShowWaiting(false);
                                chekacc = false;
                                return;
                            }
                            kqTable = kqData.Tables[1];
                            if (kqTable.Columns.Contains("xml_inv"))
                                UpdateXML(InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), stt_rec, kqTable.Rows[0]["xml_inv"].ToString());
                            mauHD = kqTable.Rows[0]["mau_hddt"].ToString().Trim();
                            so_seri = kqTable.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_ct_hddt = kqTable.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            stt_rec0 = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                            _st = st;
                            tinh_trang_hddt = 1;
                            if (kqTable.Columns.Contains("ma_hddt"))
                            {
                                string strMa_hddt = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec",
                                                        InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                SqlCommand cmdMa_hddt = new SqlCommand(strMa_hddt);
                                cmdMa_hddt.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = kqTable.Rows[0]["ma_hddt"].ToString().Trim();
                                cmdMa_hddt.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                SysObj.ExcuteNonQuery(cmdMa_hddt);
                            }
                            chekacc = true;
                        }

                        #endregion
                        break;
                    // Replacement: dmhdtt links this voucher (stt_rec1) to the original
                    // (stt_rec0), whose voucher code gives its header and detail table names from
                    // dmct. With no link the original key is empty. A replaced invoice with
                    // payment documents is refused.
                    case 4:
                        #region THAY THẾ
                        _st = 1;
                        origin = string.Empty;

                        cmd = new SqlCommand("SELECT stt_rec0,ngay_ct0, so_ct1,dmct.ma_ct,m_phdbf,m_ctdbf FROM dmhdtt inner join dmct on dmhdtt.ma_ct=dmct.ma_ct WHERE stt_rec1=@stt_rec");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                        DataTable dtMaCT_STT_REC = SysObj.ExcuteReader(cmd).Tables[0];
                        string ngay_ct_new = string.Empty;
                        string m_ctdbf = "", ma_ctpxx="",so_ct_pxx="";
                        sttThayThe = string.Empty;
                        phThayThe = string.Empty;
                        if (dtMaCT_STT_REC.Rows.Count > 0)
                        {
                            sttThayThe = dtMaCT_STT_REC.Rows[0]["stt_rec0"].ToString().Trim();
                            phThayThe = dtMaCT_STT_REC.Rows[0]["m_phdbf"].ToString().Trim();
                            m_ctdbf = dtMaCT_STT_REC.Rows[0]["m_ctdbf"].ToString().Trim();
                            ma_ctpxx = dtMaCT_STT_REC.Rows[0]["ma_ct"].ToString().Trim();
                            so_ct_pxx = dtMaCT_STT_REC.Rows[0]["so_ct1"].ToString().Trim();
                            origin = sttThayThe;
                        }
                        if (CheckPhanBo(sttThayThe) == 1)
                        {
                            ExMessageBox.Show(1124, SysObj, "Không thể thay thế, đã có chứng từ thanh toán cho hoá đơn này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }
                        // For HD3/HD4 the new voucher's detail lines must all point to an original
                        // invoice; a line with empty stt_rec_hdb makes the replace process
                        // invalid.
                        if (M_MA_CT == "HD3" || M_MA_CT == "HD4")
                        {
                            cmd = new SqlCommand("select stt_rec from " + m_ctdbf + " where stt_rec=@stt_rec AND ISNULL(stt_rec_hdb, '') = ''");
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                            DataTable dtCthdd20 = SysObj.ExcuteReader(cmd).Tables[0];
                            if (dtCthdd20.Rows.Count > 0)
                            {
                                chekacc = false;
                                ExMessageBox.Show(3299, SysObj, "Qui trình thay thế của hóa đơn số [" + so_ct_pxx + "] không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                        }
                        // The original's pattern and serial overwrite the shared pattern and
                        // serial, so later actions in this session see them until something else
                        // changes them.
                        cmd = new SqlCommand("select mau_hddt, so_seri_hddt, so_ct_hddt,ngay_ct from " + phThayThe + " where stt_rec=@stt_rec");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        DataTable dtPattern_Serial1 = SysObj.ExcuteReader(cmd).Tables[0];
                        string so_ct_dd1 = string.Empty;
                        if (dtPattern_Serial1.Rows.Count > 0)
                        {
                            pattern = dtPattern_Serial1.Rows[0]["mau_hddt"].ToString().Trim();
                            serial = dtPattern_Serial1.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_ct_dd1 = dtPattern_Serial1.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_ct_new = DateTime.Parse(dtPattern_Serial1.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }
                        if (EInfo.Partner.Equals(2))
                        {
                            InvData.data.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            InvData.data.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            InvData.data.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct_dd1;
                            InvData.data.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_ct_new;
                        }
                        if (EInfo.Partner == 4)
                        {
                            InvData.TableOption.Rows.Add("originalInvoice",
                                                      FInvoice.GetKeySearch(origin));
                            InvData.TableOption.Rows.Add("adjustmentType", "4");
                        }
                        // chekacc is cleared before the call so every early return below leaves it
                        // false.
                        chekacc = false;

                        try
                        {
                            ShowWaiting(true);
                            kqData = EInvoice.EIReplace(EInfo.Partner, EInfo.proxyServer, EInfo.urlService,
                                                    EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass,
                                                    EInfo.username, EInfo.password,
                                                    pattern, serial, so_ct_dd1, chung_thuc, InvData.data, _st, sl_in,
                                                M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, M_LAN, origin);
                        }
                        catch (Exception ex)
                        {
                            ShowWaiting(false);
                            ExMessageBox.Show(4695, SysObj, "[" + ex.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }


                        if (kqData.Tables[0].Rows.Count > 0)
                        {
                            ShowWaiting(false);
                            ExMessageBox.Show(4193, SysObj, "[" + kqData.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }
                        else
                        {
                            if (EInfo.IsPreview == 1)
                            {
                                ShowWaiting(false);                                
                                chekacc = false;
                                return;
                            }
                            kqTable = kqData.Tables[1];
                            if (kqTable.Columns.Contains("xml_inv"))
                                UpdateXML(InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(), stt_rec, kqTable.Rows[0]["xml_inv"].ToString());
                            mauHD = kqTable.Rows[0]["mau_hddt"].ToString().Trim();
                            so_seri = kqTable.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_ct_hddt = kqTable.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                            stt_rec0 = InvData.TablePH.DefaultView[0]["stt_rec"].ToString().Trim();
                            _st = st;
                            tinh_trang_hddt = 1;
                            if (kqTable.Columns.Contains("ma_hddt"))
                            {
                                string strMa_hddt = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec",
                                                        InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim());
                                SqlCommand cmdMa_hddt = new SqlCommand(strMa_hddt);
                                cmdMa_hddt.Parameters.Add("@ma_hddt", SqlDbType.VarChar).Value = kqTable.Rows[0]["ma_hddt"].ToString().Trim();
                                cmdMa_hddt.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                                SysObj.ExcuteNonQuery(cmdMa_hddt);
                            }
                            chekacc = true;
                        }
                        // Reached only after a successful replacement: the original header gets
                        // status 3 and is reposted under its own voucher code.
                        cmd = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        SysObj.ExcuteNonQuery(cmd);
                        Post(0, ma_ctpxx, sttThayThe);
                        #endregion
                        break;
                    // Cancellation. When the book has an invoice pattern (CheckND51), CheckQS must
                    // return 0 or 3: 1 (book start date after the voucher date) and 2 (user not
                    // assigned to the book) show a message and stop. A fresh login is required,
                    // and the voucher is set to state 8 with status 3 and reposted before the
                    // service is called.
                    case 9:
                        #region HỦY
                        
                        bool isNd51 = false;
                        isHuyHDDT = true;
                        if (CheckND51(InvData.TablePH.Rows[0]["ma_qs"].ToString().Trim()))
                        {
                            if (InvData.TablePH.Rows[0]["ma_qs"].ToString() != null && InvData.TablePH.Rows[0]["ngay_ct"].ToString() != null)
                            {
                                int is_login = CheckQS(InvData.TablePH.Rows[0]["ma_qs"].ToString(), DateTime.Parse(InvData.TablePH.Rows[0]["ngay_ct"].ToString()).ToString("yyyyMMdd"), Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                                if (is_login == 1) { ExMessageBox.Show(460, SysObj, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); isNd51 = true; }
                                else if (is_login == 2) { ExMessageBox.Show(465, SysObj, "Quyền sử dụng quyển sổ không hợp lệ!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk); isNd51 = true; }
                            }
                        }
                        if (!isNd51)
                        {
                            FrmLogin frmlogin = new FrmLogin();
                            frmlogin.ShowDialog();
                            if (frmlogin.IsLogined)
                            {
                                try
                                {
                                    updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(),
                                                InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(),
                                                8, 3);
                                    Post(0, M_MA_CT, stt_rec);
                                    chekacc = true;
                                }
                                catch (Exception ex)
                                {
                                    chekacc = false;
                                    ErrorLog.CatchMessage(ex);
                                }
                                if (chekacc)
                                {


                                    // The stored pattern, serial and number are read back from the
                                    // header; with no header row the saved state is restored and
                                    // nothing is sent. They also replace the shared pattern and
                                    // serial.
                                    cmd = new SqlCommand(string.Format("select mau_hddt, so_seri_hddt, so_ct_hddt from {0} where stt_rec=@stt_rec",
                                                                        InvData.TablePH.DefaultView[0]["m_phdbf"].ToString().Trim()));
                                    cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.DefaultView[0]["stt_rec"].ToString();
                                    DataTable dtmauHD = SysObj.ExcuteReader(cmd).Tables[0];

                                    pattern = string.Empty;
                                    serial = string.Empty;
                                    so_ct_hddt = string.Empty;
                                    if (dtmauHD.Rows.Count > 0)
                                    {
                                        mauHD = pattern = dtmauHD.Rows[0]["mau_hddt"].ToString().Trim();
                                        so_seri = serial = dtmauHD.Rows[0]["so_seri_hddt"].ToString().Trim();
                                        so_ct_hddt = so_ct_hddt = dtmauHD.Rows[0]["so_ct_hddt"].ToString().Trim();
                                    }
                                    else
                                    {
                                        chekacc = false;
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(),
                                                InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(),
                                                _status, _tt_dc);
                                        return;
                                    }
                                    string ngay_ct = string.Empty;
                                    try
                                    {
                                        ShowWaiting(true);
                                        // The action code 9 is passed explicitly, and the voucher
                                        // key stt_rec goes in along with the invoice type; the
                                        // second result table is not read for cancellation.
                                        kqData = EInvoice.EIDestroy(EInfo.Partner, EInfo.proxyServer, EInfo.urlService,
                                        EInfo.urlVNPT_Business, EInfo.urlPortalService, EInfo.serviceUser, EInfo.servicePass,
                                                EInfo.username, EInfo.password,
                                                InvData.data, 9, M_SD_TOKEN.Equals("0") ? false : true, EInfo.urlFastService, EInfo.CustomerID, EInfo.networkKey, M_LAN, stt_rec, Type_HD);
                                    }
                                    catch (Exception ex)
                                    {
                                        ShowWaiting(false);

                                        ExMessageBox.Show(4695, SysObj, "[" + ex.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        chekacc = false;
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(),
                                                InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(),
                                                _status, _tt_dc);
                                        return;
                                    }


                                    if (kqData.Tables[0].Rows.Count > 0)
                                    {
                                        ShowWaiting(false);
                                        ExMessageBox.Show(4193, SysObj, "[" + kqData.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        chekacc = false;
                                        updateCho(InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim(),
                                                InvData.TablePH.Rows[0]["m_phdbf"].ToString().Trim(),
                                                _status, _tt_dc);
                                        return;
                                    }
                                    else
                                    {
                                        chekacc = true;
                                        _st = st;
                                    }
                                }
                            }
                            else
                            {
                                chekacc = false;
                                return;
                            }
                        }
                        else { chekacc = false; }
                        #endregion
                        break;
                }

                // Shared tail for every successful action. The status sent is 2 for adjust and
                // replace, otherwise _st: 2 for import-and-publish, 1 for import-only, 9 for
                // cancel.
                if (chekacc)
                {
                    #region Update hddt
                    cmd = new SqlCommand();
                    cmd.CommandText = "Update_hddt";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = M_MA_CT;
                    cmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = mauHD;
                    cmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = so_seri;
                    cmd.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = so_ct_hddt.PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                    cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = InvData.TablePH.Rows[0]["stt_rec"].ToString().Trim();
                    cmd.Parameters.Add("@Sl_in", SqlDbType.Int).Value = tinh_trang_hddt;
                    cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
                    cmd.Parameters.Add("@tinh_trang_hddt", SqlDbType.Int).Value = st == 3 || st == 4 ? 2 : _st;
               
                    cmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = EInfo.Partner;
                    SysObj.ExcuteNonQuery(cmd);
                    // The original invoice gets its own status. Adjust writes _st (3, or 4 for
                    // HD7) to phDieuChinh for HD7, PH81 for HD3, and PH21 otherwise. Replace
                    // writes 4 to the original's header.
                    switch (st)
                    {
                        case 3:
                            switch (M_MA_CT)
                            {
                                case "HD7":
                                    cmd = new SqlCommand("UPDATE  " + phDieuChinh + " set tinh_trang_hddt = LTRIM(STR(" + _st + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD3":
                                    cmd = new SqlCommand("UPDATE  PH81" + " set tinh_trang_hddt = LTRIM(STR(" + _st + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                case "HD4":
                                    cmd = new SqlCommand("UPDATE  PH21" + " set tinh_trang_hddt = LTRIM(STR(" + _st + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                                default:
                                    cmd = new SqlCommand("UPDATE  PH21" + " set tinh_trang_hddt = LTRIM(STR(" + _st + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                            }
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                            SysObj.ExcuteNonQuery(cmd);
                            break;
                        case 4:
                            cmd = new SqlCommand("UPDATE  " + phThayThe + " set tinh_trang_hddt = LTRIM(STR(" + _st + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                            SysObj.ExcuteNonQuery(cmd);
                            break;
                        case 9:
                            // For partner 4 a cancellation resets the invoice it adjusted: HD7
                            // finds it through GetHdInfor, HD3 and HD4 use the first detail line's
                            // stt_rec_hdb with HDA/ph81 or HD1/ph21. Update_hdb does nothing if
                            // any of the three values is empty.
                            if (EInfo.Partner == 4)
                            {
                                #region update hdb
                                string stt = "";
                                string ma = "";
                                string ph = "";
                                switch (M_MA_CT)
                                {
                                    case "HD7":
                                        stt = InvData.TablePH.Rows[0]["stt_rec_dc"].ToString().Trim();
                                        ma = InvData.TablePH.Rows[0]["ma_ct_dc"].ToString().Trim();
                                        tbdctt = new DataTable();
                                        {
                                            SqlCommand cmdGetHdInfor = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                            cmdGetHdInfor.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma;
                                            cmdGetHdInfor.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt;
                                            DataSet dsHdInfor = SysObj.ExcuteReader(cmdGetHdInfor);
                                            if (dsHdInfor.Tables[0].Rows.Count > 0) ph = dsHdInfor.Tables[0].Rows[0]["ph"].ToString();
                                        }
                                        break;
                                    case "HD3":
                                        stt = InvData.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                        ma = "HDA";
                                        ph = "ph81";
                                        break;
                                    case "HD4":
                                        stt = InvData.TableCT.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                        ma = "HD1";
                                        ph = "ph21";
                                        break;
                                }
                                Update_hdb(stt, ma, ph);
                                #endregion
                            }
                            break;
                    }
                    // Cancellation already reposted the voucher before calling the service, so
                    // only the other actions post here.
                    if (!st.Equals(9)) Post(0, M_MA_CT, stt_rec);
                    #endregion
                }
                ShowWaiting(false);

            }
            catch (Exception ex) { ShowWaiting(false); chekacc = false; ErrorLog.CatchMessage(ex); }
            #endregion

        }

        /// <summary>
        /// Sets the original invoice back to state 2 and reposts it, unless hddt_EnableCancel
        /// returns a non-null value for it, in which case nothing changes. The header table name
        /// and user id are written into the statement text.
        /// </summary>
        private static void Update_hdb(string stt_rec, string ma_ct, string ph)
        {
            if (stt_rec == "" || ma_ct == "" || ph == "") return;
            SqlCommand cmdEC = new SqlCommand("EXEC hddt_EnableCancel @Stt_rec");
            cmdEC.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            object check = SysObj.ExcuteScalar(cmdEC);
            if (check != null && check != DBNull.Value) return;

            string cho = "2";
            SqlCommand cmdU = new SqlCommand("UPDATE  " + ph + " set tinh_trang_hddt = LTRIM(STR(" + cho + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
            cmdU.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            SysObj.ExcuteNonQuery(cmdU);
            Post(0, ma_ct, stt_rec);
        }

        /// <summary>
        /// StrExecute is "file;type;method"; the file is loaded from the current directory, the
        /// type created with its parameterless constructor and the method invoked on it.
        /// "X.dll;N.T;M" calls N.T.M from X.dll. A missing type or method gives a null that throws
        /// on use.
        /// </summary>
        public static Object CallModule(String StrExecute, object[] parameters)
        {
            String path = Directory.GetCurrentDirectory();
            String[] strparams = StrExecute.Split(';');
            path += (path.Substring(path.Length - 1, 1) == @"\") ? "" : @"\";
            System.Reflection.Assembly SampleAssembly = System.Reflection.Assembly.LoadFile(path + strparams[0]);
            Type myType = SampleAssembly.GetType(strparams[1]);
            System.Reflection.MethodInfo m = myType.GetMethod(strparams[2]);
            object t = (object)Activator.CreateInstance(myType);
            return (object)m.Invoke(t, parameters);
        }

        /// <summary>
        /// Exactly Ctrl (no other modifier) with A ticks and with U unticks up to M_LIMIT_HDDT
        /// rows; Space with no modifier toggles the active row.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A)) SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U)) SelectAll(false);
            }

            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                if (Keyboard.IsKeyDown(Key.Space)) SelectEntry();
            }
        }
        /// <summary>
        /// Toggles the tag cell of the active data row; an empty tag becomes false, not true.
        /// Non-data records such as group rows are ignored.
        /// </summary>
        private static void SelectEntry()
        {
            DataRecord activeRecord = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (activeRecord == null || activeRecord.RecordType != RecordType.DataRecord)
                return;
            Cell c = activeRecord.Cells["tag"];
            if (c.Value == null || c.Value is System.DBNull)
                c.Value = false;
            else
                c.Value = !(bool)c.Value;
        }

        //Select - Deselect
        private static void SelectAll(bool tag)
        {
            // Touches the first min(M_LIMIT_HDDT, row count) records: with a limit of 100 and 250
            // rows only rows 0 to 99 change. Each cell leaves edit mode and its record is updated
            // so the value reaches DsTrans.
            DataRecord dr;
            int rcount = 0;
            if (M_LIMIT_HDDT > oBrowse.DataGrid.Records.Count) rcount = oBrowse.DataGrid.Records.Count;
            else rcount = M_LIMIT_HDDT;
            if (M_LIMIT_HDDT != 0)
            {
                for (int i = 0; i < rcount; i++)
                {
                    dr = oBrowse.DataGrid.Records[i] as DataRecord;
                    dr.Cells["tag"].Value = tag;
                    dr.Cells["tag"].EndEditMode();
                    dr.Update();
                }
            }
        }

        //Lưu dòng đang chọn trước khi chọn dòng khác
        static void DataGrid_RecordActivated(object sender, Infragistics.Windows.DataPresenter.Events.RecordActivatedEventArgs e)
        {
            // Copies every cell value of the newly active record into arraySeletedCells; the array
            // is sized from the first record activated and reused afterwards.
            DataRecord dataRecord = e.Record as DataRecord;
            if (arraySeletedCells == null)
                arraySeletedCells = new object[dataRecord.Cells.Count];

            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = dataRecord.Cells[i].Value;
        }

        /// <summary>
        /// Snapshot of the active record's cell values, filled by DataGrid_RecordActivated.
        /// </summary>
        private static object[] arraySeletedCells;

        //Định dạng kiểu hiển thị của CheckBox
        static void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            // The tag field is shown as a check box editing a bool and is made editable at field
            // level, while QueryData disables editing on the grid's FieldSettings.
            Field field = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            field.Settings.EditAsType = typeof(bool);
            field.Settings.EditorType = typeof(XamCheckEditor);
            field.Settings.AllowEdit = true;
        }

        /// <summary>
        /// Returns all currencies with two constant columns added, the base currency (ma_nt0) and
        /// the M_READ_NUM option (read_num_type), as a table named TableNTInfo. It first removes
        /// any TableNTInfo already in DsTrans so the caller can add the new copy without a
        /// duplicate-name error; DsTrans must not be null.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = SysObj.GetOption("M_READ_NUM");
            DataTable temp = SysObj.ExcuteReader(cmd).Tables[0].Copy();
            temp.TableName = "TableNTInfo";
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0) DsTrans.Tables.Remove("TableNTInfo");
            return temp;
        }

        /// <summary>
        /// Appends ":IV" to entries whose name before the first colon is a discount field, the same
        /// marker SetHiddenFields uses: "tl_ck:60" becomes "tl_ck:60:IV". Empty entries and other
        /// fields are kept, and the order of entries does not change.
        /// </summary>
        public static string EditCkFields(string values)
        {
            string[] hiddenFields = new string[] { "t_ck_nt", "t_ck", "tl_ck", "ck_nt", "tk_ck", "ck" };
            string[] properties = values.Split(';');
            properties = properties.Select(x =>
            {
                if (x == "") return x;
                string[] ps = x.Split(':');
                if (hiddenFields.Any(a => a == ps[0])) return x + ":IV";
                else return x;

            }).ToArray();
            return string.Join(";", properties);
        }


        /// <summary>
        /// Same ":IV" marking for the promotion fields km_ck and tk_km_i.
        /// </summary>
        public static string EditKmFields(string values)
        {
            string[] hiddenFields = new string[] { "km_ck", "tk_km_i" };
            string[] properties = values.Split(';');
            properties = properties.Select(x =>
            {
                if (x == "") return x;
                string[] ps = x.Split(':');
                if (hiddenFields.Any(a => a == ps[0])) return x + ":IV";
                else return x;

            }).ToArray();
            return string.Join(";", properties);
        }

        /// <summary>
        /// Inserts the replacement date and number columns right after each so_ct_hddt entry, with
        /// headers in the user's language; a string without so_ct_hddt comes back unchanged.
        /// </summary>
        public static string AddDcFields(string values)
        {
            string dcFields = "ngay_ct_tt0:85:h=Ngày hđ thay thế:FL:D;so_ct_tt0:100:h=Số hđ thay thế:FL";
            if (!M_LAN.Equals("V")) dcFields = "ngay_ct_tt0:85:h=Replace date:D:FL;so_ct_tt0:100:h=Voucher replace no.:FL";
            string[] properties = values.Split(';');
            properties = properties.Select(x =>
            {
                if (x == "") return x;
                string[] ps = x.Split(':');
                if (ps[0].Trim().Equals("so_ct_hddt")) return x + ";" + dcFields;
                else return x;
            }).ToArray();
            return string.Join(";", properties);
        }

        /// <summary>
        /// Swaps ngay_lct with ngay_ct_tt0 and so_ct_hddt with so_ct_tt0 in each entry. Replace
        /// changes every occurrence inside the entry, so a header text containing the same name
        /// would change too.
        /// </summary>
        public static string ChangeDcFields(string values)
        {
            string[] properties = values.Split(';');
            properties = properties.Select(x =>
            {
                if (x == "") return x;
                string[] ps = x.Split(':');
                if (ps[0].Trim().Equals("ngay_lct")) return x.Replace("ngay_lct", "ngay_ct_tt0");
                else if (ps[0].Trim().Equals("so_ct_hddt")) return x.Replace("so_ct_hddt", "so_ct_tt0");
                else if (ps[0].Trim().Equals("so_ct_tt0")) return x.Replace("so_ct_tt0", "so_ct_hddt");
                else if (ps[0].Trim().Equals("ngay_ct_tt0")) return x.Replace("ngay_ct_tt0", "ngay_lct");                
                else return x;
            }).ToArray();
            return string.Join(";", properties);
        }

        /// <summary>
        /// Same ":IV" marking for the exchange-rate fields ty_gia and ty_giaf.
        /// </summary>
        public static string EditTyGiaFields(string values)
        {
            string[] hiddenFields = new string[] { "ty_gia", "ty_giaf" };
            string[] properties = values.Split(';');
            properties = properties.Select(x =>
            {
                if (x == "") return x;
                string[] ps = x.Split(':');
                if (hiddenFields.Any(a => a == ps[0])) return x + ":IV";
                else return x;

            }).ToArray();
            return string.Join(";", properties);
        }

        /// <summary>
        /// Same ":IV" marking for the currency code, foreign price and foreign amount fields.
        /// </summary>
        public static string EditMaNTFields(string values)
        {
            string[] hiddenFields = new string[] { "ma_nt", "gia_nt", "tien_nt" };
            string[] properties = values.Split(';');
            properties = properties.Select(x =>
            {
                if (x == "") return x;
                string[] ps = x.Split(':');
                if (hiddenFields.Any(a => a == ps[0])) return x + ":IV";
                else return x;

            }).ToArray();
            return string.Join(";", properties);
        }

        /// <summary>
        /// General form of the Edit*Fields helpers: marks with ":IV" every entry whose name before
        /// the first colon exactly equals one of hiddenFields.
        /// </summary>
        public static string SetHiddenFields(string strbrowe, string[] hiddenFields)
        {
            string[] properties = strbrowe.Split(';');
            properties = properties.Select(x =>
            {
                if (x == "") return x;
                string[] ps = x.Split(':');
                if (hiddenFields.Any(a => a == ps[0])) return x + ":IV";
                else return x;
            }).ToArray();
            return string.Join(";", properties);
        }


        /// <summary>
        /// Two queries in one command: the templates for LanID, and the user's template choice.
        /// Only when templates exist and the user has exactly one choice is M_KM_CK and M_AR_CK
        /// read from that template's options; stt_mau_temlate changes only if exactly one template
        /// has that number, so otherwise the options are read under its previous value. In all
        /// other cases both flags are 0.
        /// </summary>
        private static void getSTTmau()
        {
            SqlCommand command = new SqlCommand();
            command.CommandText = "SELECT a.stt_mau, a.dien_giai, a.dien_giai2, b.* FROM dmtemplate a INNER JOIN dmfile b ON a.path = b.path AND a.file_name = b.file_name WHERE a.languageid LIKE @languageid ORDER BY stt_mau;";
            command.CommandText += "SELECT * FROM template_user WHERE languageid LIKE @language_id AND user_name LIKE @user_name";
            command.Parameters.Add(new SqlParameter("@languageid", System.Data.SqlDbType.NVarChar)).Value = LanID;
            command.Parameters.Add(new SqlParameter("@language_id", System.Data.SqlDbType.NVarChar)).Value = LanID;
            command.Parameters.Add(new SqlParameter("@user_name", System.Data.SqlDbType.Char)).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            DataSet ds = SysObj.ExcuteReader(command);
            if (ds.Tables[0].Rows.Count > 0 && ds.Tables[1].Rows.Count == 1)
            {
                DataRow[] dr = ds.Tables[0].Select("stt_mau = " + ds.Tables[1].Rows[0]["stt_mau"].ToString());
                if (dr.Length == 1)
                {
                    stt_mau_temlate = Convert.ToInt32(ds.Tables[1].Rows[0]["stt_mau"].ToString());
                }


                M_KM_CK = Convert.ToInt16(SysObj.GetOption(stt_mau_temlate.ToString(), "M_KM_CK"));
                M_AR_CK = Convert.ToInt16(SysObj.GetOption(stt_mau_temlate.ToString(), "M_AR_CK"));
            }
            else
            {
                M_KM_CK = 0;
                M_AR_CK = 0;
            }

        }


        /// <summary>
        /// Removes the voucher's rows from tables 0 and 1 after a successful action, then rebinds
        /// the grid through reload. Errors are logged, not rethrown, so ProcessEI still shows its
        /// message.
        /// </summary>
        private static void dropRow(string stt_rec)
        {
            try
            {
                if (DsTrans.Tables[0].DefaultView.Count > 0)
                {
                    DataRow[] rows = DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");
                    foreach (var row in rows) DsTrans.Tables[0].Rows.Remove(row);
                }

                if (DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    DataRow[] rows = DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (var row in rows) DsTrans.Tables[1].Rows.Remove(row);
                }
                reload();
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Rebinds the grid to table 0's view, clears and recomputes the summary rows, and enables
        /// toolbar item 2 if rows remain; it never disables it.
        /// </summary>
        static void reload()
        {
            oBrowse.frmBrw.oBrowse.DataSource = DsTrans.Tables[0].DefaultView;
            oBrowse.ObrowseView = DsTrans.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            object o = oBrowse.frmBrw.ToolBar.FindName("tbListHDDT");
            if (o != null)
            {
                tb = o as ToolBar;
                int count = DsTrans.Tables[0].Rows.Count;
                if (count > 0)
                {
                    Button btnP = tb.Items[2] as Button;
                    btnP.IsEnabled = true;
                }
            }
        }

        static void Post(int ispostck, string ma_ct, string _stt_rec)
        {
            SqlCommand command = null;
            string post = Command_strbrw["sp_post"].ToString();
            if (post != string.Empty)
            {
                command = new SqlCommand("exec [dbo].[" + post + "] @stt_rec");
                if (isHuyHDDT)
                {
                    string qrPost = "SELECT [procedure] FROM dmct WHERE ma_ct = @ma_ct";
                    SqlCommand cmdPost = new SqlCommand(qrPost);
                    cmdPost.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct;
                    command = new SqlCommand(SysObj.ExcuteReader(cmdPost).Tables[0].Rows[0][0].ToString());
                }
                command.Parameters.Add("@stt_rec", System.Data.SqlDbType.VarChar, 50).Value = _stt_rec;
                SysObj.ExcuteNonQuery(command);
            }
        }
        /// <summary>
        /// colName names a user column holding '/'-separated menu ids. Non-admins get the codes
        /// whose menu_id_ct is in that list, admins get every code for the menu; the trailing comma
        /// is dropped, so "A,B," returns "A,B". A missing or non-numeric is_admin counts as 0.
        /// </summary>
        public static string getListCT(string colName)
        {
            int admin = 0;
            int.TryParse(SysObj.UserInfo.Rows[0]["is_admin"] == DBNull.Value ? "0" : SysObj.UserInfo.Rows[0]["is_admin"].ToString(), out admin);
            string a = "";
            string[] arrListMact = SysObj.UserInfo.Rows[0][colName].ToString().Split('/');
            cmd = new SqlCommand("SELECT ma_ct, menu_id_ct FROM command_hddt WHERE menu_id = @menu_id");
            cmd.Parameters.Add("@menu_id", SqlDbType.VarChar).Value = Menu_Id;
            DataRowCollection drc = SysObj.ExcuteReader(cmd).Tables[0].Rows;
            if (admin == 0)
            {
                foreach (DataRow dr in drc)
                {
                    if (Array.Exists(arrListMact, ele => ele == dr["menu_id_ct"].ToString().Trim()))
                        a += dr["ma_ct"].ToString().Trim() + ",";
                }
            }
            else
            {
                foreach (DataRow dr in drc)
                    a += dr["ma_ct"].ToString().Trim() + ",";
            }
            if (a != string.Empty) a = a.Substring(0, a.Length - 1);
            return a;
        }

        /// <summary>
        /// Writes the given e-invoice state and status to the header table, stamping date (style
        /// 112), time (style 108) and user id. Table name and numbers are formatted into the
        /// statement text; only the record key is a parameter.
        /// </summary>
        private static void updateCho(string _stt_rec, string phName, int tinh_trang, int status)
        {
            cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status] = {2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", phName, tinh_trang, status, M_USER_ID));
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = _stt_rec;
            SysObj.ExcuteNonQuery(cmd);
        }

        /// <summary>
        /// Partner 2 gets ColumnThaiSon with a code picked by action: 1 for issue and cancel, 5 for
        /// adjust, 3 for replace. Partner 3 gets DataMinvoice. Partner 1 and any other value send
        /// the data unchanged.
        /// </summary>
        private static DataSet GetDataFromPartner(int Partner, int st, DataSet data)
        {
            switch (Partner)
            {
                case 1:
                    break;
                case 2:
                    switch (st)
                    {
                        case 2:
                            data = ColumnThaiSon(data, 1);
                            break;
                        case 3:
                            data = ColumnThaiSon(data, 5);
                            break;
                        case 4:
                            data = ColumnThaiSon(data, 3);
                            break;
                        case 9:
                            data = ColumnThaiSon(data, 1);
                            break;
                    }
                    break;
                case 3:
                    data = DataMinvoice(data);
                    break;
            }
            return data;
        }

        /// <summary>
        /// Returns 1 when no book matching ma_qs has a start date (ngay_qs1) on or before ngay_ct,
        /// else 2 when the user is not assigned to it, else 3 when no matching book has ngay_ct on
        /// or before the date, else 0. The first failing test wins; ngay_ct is yyyyMMdd text
        /// compared in SQL, and ma_qs is used with LIKE, so wildcards in it match.
        /// </summary>
        public static int CheckQS(string ma_qs, string ngay_ct, int user_id)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "if not exists (select 1 from dmqs where ngay_qs1 <= '" + ngay_ct + "' and ma_qs like '" + ma_qs.Replace("'", "''") + "' )";
            cmd.CommandText += "\tselect 1";
            cmd.CommandText += "\nelse";
            cmd.CommandText += "\tif not exists (select 1 from dmqs where ma_qs in (select ma_qs from dmuserqs where [user_id] = " + user_id + ") and ma_qs like '" + ma_qs.Replace("'", "''") + "' )";
            cmd.CommandText += "\t\tselect 2";
            cmd.CommandText += "\telse";
            cmd.CommandText += "\t    if not exists (select 1 from dmqs where ngay_ct <= '" + ngay_ct + "' and ma_qs like '" + ma_qs.Replace("'", "''") + "' )";
            cmd.CommandText += "\t\t    select 3";
            cmd.CommandText += "\t    else";
            cmd.CommandText += "\t\t    select 0";
            return Convert.ToInt32(SysObj.ExcuteScalar(cmd));
        }

        /// <summary>
        /// Kiểm tra nghị định 51
        /// </summary>
        /// <param name="ma_qs"></param>
        /// <returns>True: đủ, False: Chưa sử dụng nghị định 51</returns>
        private static bool CheckND51(string ma_qs)
        {
            // GetQs returns the first matching book joined to its pattern row; a book with no row
            // or a blank mau_hd counts as not using the decree.
            bool temp = false;

            DataRow dr = GetQs(ma_qs);
            if (dr != null && !String.IsNullOrEmpty(dr["mau_hd"].ToString().Trim()))
            {
                temp = true;
            }
            else { temp = false; }

            return temp;
        }

        /// <summary>
        /// Returns the first row matched by LIKE on ma_qs, or null when none matches.
        /// </summary>
        static DataRow GetQs(string ma_qs)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "SELECT * FROM dmqs a LEFT JOIN dmmauhd b ON a.mau_hd = b.mau_hd WHERE ma_qs LIKE @ma_qs;";
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs;
            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
            return dt.Rows.Count == 0 ? null : dt.Rows[0];
        }


        /// <summary>
        /// Writes the same pattern, number and serial into four detail tables for one record key,
        /// one UPDATE per table through the shared cmd.
        /// </summary>
        private static void UpdateThayThe(string stt_rec, string mau, string so_ct, string so_seri)
        {
            string[] detail = new string[] { "ct00", "ctgt20", "ctgt30", "cttt20" };
            string ph;
            foreach (var item in detail)
            {
                ph = item;
                cmd = new SqlCommand(string.Format("UPDATE {0} SET mau_hddt = @mau, so_ct_hddt=@so_ct, so_seri_hddt= @so_seri where stt_rec = @stt_rec",
                                                    ph));
                cmd.Parameters.Add("@mau", SqlDbType.VarChar).Value = mau;
                cmd.Parameters.Add("@so_ct", SqlDbType.VarChar).Value = so_ct;
                cmd.Parameters.Add("@so_seri", SqlDbType.VarChar).Value = so_seri;
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                SysObj.ExcuteNonQuery(cmd);
            }
        }

        /// <summary>
        /// Format theo tt thai son
        /// </summary>
        /// <param name="dsData"></param>
        /// <param name="trang_thai_dc">
        /// 1: Tạo mới, 2: Điều chỉnh, 3: Thay thế, 4: Xóa bỏ, 5: Hủy, 6: Khác
        /// </param>
        /// <returns></returns>
        private static DataSet ColumnThaiSon(DataSet dsData, int trang_thai_dc)
        {
            // Works only on row 0 of Master and adds each column only when it is missing, so
            // values from PrepareData are kept. Company name and address come from rows 1 and 4 of
            // the registration table, which must have at least five rows when present.
            DataTable tbRegInfo = SysObj.GetRegInfo();
            if (dsData.Tables.Contains("Master"))
            {
                if (dsData.Tables["Master"].Columns.Contains("loai_kh"))
                {
                    // Customer type "0" blanks the customer code and name in the payload.
                    if (dsData.Tables["Master"].Rows[0]["loai_kh"].ToString().Equals("0"))
                    {
                        dsData.Tables["Master"].Rows[0]["ma_kh"] = string.Empty;
                        dsData.Tables["Master"].Rows[0]["ten_kh"] = string.Empty;
                    }
                }
                if (!dsData.Tables["Master"].Columns.Contains("ma_loai_hd"))
                {
                    dsData.Tables["Master"].Columns.Add("ma_loai_hd");
                    dsData.Tables["Master"].Rows[0]["ma_loai_hd"] = "01";
                }
                if (!dsData.Tables["Master"].Columns.Contains("ten_loai_hd"))
                {
                    dsData.Tables["Master"].Columns.Add("ten_loai_hd");
                    dsData.Tables["Master"].Rows[0]["ten_loai_hd"] = string.Empty;
                }
                if (dsData.Tables["Master"].Columns.Contains("ngay_hd"))
                    dsData.Tables["Master"].Rows[0]["ngay_hd"] = DateTime.Parse(dsData.Tables["Master"].Rows[0]["ngay_hd"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('/', '-');

                #region Them cac truong: ma_dvcs, ngay_xuat, mst_cty, ten_cty, dia_chi_cty, tam_ung
                if (!dsData.Tables["Master"].Columns.Contains("ma_dvcs"))
                {
                    dsData.Tables["Master"].Columns.Add("ma_dvcs");
                    dsData.Tables["Master"].Rows[0]["ma_dvcs"] = M_DVCS;
                }
                if (!dsData.Tables["Master"].Columns.Contains("ngay_xuat"))
                {
                    dsData.Tables["Master"].Columns.Add("ngay_xuat");
                    dsData.Tables["Master"].Rows[0]["ngay_xuat"] = DateTime.Parse(dsData.Tables["Master"].Rows[0]["ngay_lct"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('/', '-');
                }
                if (!dsData.Tables["Master"].Columns.Contains("mst_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("mst_cty");
                    dsData.Tables["Master"].Rows[0]["mst_cty"] = SysObj.GetOption("M_MA_THUE");
                }
                if (!dsData.Tables["Master"].Columns.Contains("ten_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("ten_cty");
                    dsData.Tables["Master"].Rows[0]["ten_cty"] = tbRegInfo != null ? tbRegInfo.Rows[1]["content"].ToString() : string.Empty;
                }
                if (!dsData.Tables["Master"].Columns.Contains("dia_chi_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("dia_chi_cty");
                    dsData.Tables["Master"].Rows[0]["dia_chi_cty"] = tbRegInfo != null ? tbRegInfo.Rows[4]["content"].ToString() : string.Empty;
                }
                if (!dsData.Tables["Master"].Columns.Contains("tam_ung"))
                {
                    dsData.Tables["Master"].Columns.Add("tam_ung", typeof(decimal));
                    dsData.Tables["Master"].Rows[0]["tam_ung"] = 0;
                }
                #endregion

                if (!dsData.Tables["Master"].Columns.Contains("trang_thai_dc"))
                {
                    dsData.Tables["Master"].Columns.Add("trang_thai_dc", typeof(int));
                    dsData.Tables["Master"].Rows[0]["trang_thai_dc"] = trang_thai_dc;

                }
                if (!dsData.Tables["Master"].Columns.Contains("user_name"))
                {
                    dsData.Tables["Master"].Columns.Add("user_name");
                    dsData.Tables["Master"].Rows[0]["user_name"] = SysObj.UserInfo.Rows[0]["user_name"];
                }
                if (!dsData.Tables["Master"].Columns.Contains("so_ct_hddt00")) dsData.Tables["Master"].Columns.Add("so_ct_hddt00");
                if (!dsData.Tables["Master"].Columns.Contains("mau_hddt00")) dsData.Tables["Master"].Columns.Add("mau_hddt00");
                if (!dsData.Tables["Master"].Columns.Contains("so_seri_hddt00")) dsData.Tables["Master"].Columns.Add("so_seri_hddt00");
                if (!dsData.Tables["Master"].Columns.Contains("sign"))
                {
                    dsData.Tables["Master"].Columns.Add("sign", typeof(int));
                    dsData.Tables["Master"].Rows[0]["sign"] = 0;
                }
                if (!dsData.Tables["Master"].Columns.Contains("sent_mail"))
                {
                    dsData.Tables["Master"].Columns.Add("sent_mail", typeof(int));
                    dsData.Tables["Master"].Rows[0]["sent_mail"] = 0;
                }
                //Giam tien hoa don dieu chinh gốc
                if (M_MA_CT.Equals("HD3") || M_MA_CT.Equals("HD4"))
                {
                    // For HD3 and HD4 the totals are sent negative: a t_tt of 1000 goes out as
                    // -1000. The casts require decimal, non-null values in t_tt, t_thue and
                    // t_tien.
                    dsData.Tables["Master"].Rows[0]["t_tt"] = -((decimal)dsData.Tables["Master"].Rows[0]["t_tt"]);
                    dsData.Tables["Master"].Rows[0]["t_thue"] = -((decimal)dsData.Tables["Master"].Rows[0]["t_thue"]);
                    dsData.Tables["Master"].Rows[0]["t_tien"] = -((decimal)dsData.Tables["Master"].Rows[0]["t_tien"]);
                }
                

            }
            // Detail lines are numbered from 1. HD1 and HD4 take each line's own rate from
            // thue_suati, other codes the master rate, which must parse as a decimal. Line tax is
            // copied from thue, and loai_dc becomes -1 when that column exists.
            if (dsData.Tables.Contains("detail"))
            {
                if (!dsData.Tables["detail"].Columns.Contains("stt")) dsData.Tables["detail"].Columns.Add("stt", typeof(int));
                if (!dsData.Tables["detail"].Columns.Contains("thue_suat")) dsData.Tables["detail"].Columns.Add("thue_suat", typeof(decimal));
                if (!dsData.Tables["detail"].Columns.Contains("t_thue")) dsData.Tables["detail"].Columns.Add("t_thue", typeof(decimal));
                int i = dsData.Tables["detail"].Rows.Count;
                decimal thue_suat = decimal.Parse(dsData.Tables["Master"].Rows[0]["thue_suat"].ToString());
                bool checkddct = false;
                if (dsData.Tables["detail"].Columns.Contains("loai_dc")) checkddct = true;
                for (int j = 0; j < i; j++)
                {
                    dsData.Tables["detail"].Rows[j]["stt"] = j + 1;
                    if (M_MA_CT.Equals("HD1") || M_MA_CT.Equals("HD4")) dsData.Tables["detail"].Rows[j]["thue_suat"] = dsData.Tables["detail"].Rows[j]["thue_suati"];
                    else
                        dsData.Tables["detail"].Rows[j]["thue_suat"] = thue_suat;
                    dsData.Tables["detail"].Rows[j]["t_thue"] = dsData.Tables["detail"].Rows[j]["thue"];
                    if (checkddct) dsData.Tables["detail"].Rows[j]["loai_dc"] = -1;
                }
            }
            return dsData;
        }

        private static DataSet DataMinvoice(DataSet data)
        {
            // The invoice date is sent as yyyy/MM/dd: the yyyy-MM-dd text has its hyphens replaced
            // with slashes.
            if (data.Tables["Master"].Columns.Contains("ngay_hd"))
                data.Tables["Master"].Rows[0]["ngay_hd"] = DateTime.Parse(data.Tables["Master"].Rows[0]["ngay_hd"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('-', '/');

            // Same detail-line numbering, rate and tax copying as ColumnThaiSon, without the
            // loai_dc change.
            if (data.Tables.Contains("detail"))
            {
                if (!data.Tables["detail"].Columns.Contains("stt")) data.Tables["detail"].Columns.Add("stt", typeof(int));
                if (!data.Tables["detail"].Columns.Contains("thue_suat")) data.Tables["detail"].Columns.Add("thue_suat", typeof(decimal));
                if (!data.Tables["detail"].Columns.Contains("t_thue")) data.Tables["detail"].Columns.Add("t_thue", typeof(decimal));
                int i = data.Tables["detail"].Rows.Count;
                decimal thue_suat = decimal.Parse(data.Tables["Master"].Rows[0]["thue_suat"].ToString());
                for (int j = 0; j < i; j++)
                {
                    data.Tables["detail"].Rows[j]["stt"] = j + 1;
                    if (M_MA_CT.Equals("HD1") || M_MA_CT.Equals("HD4")) data.Tables["detail"].Rows[j]["thue_suat"] = data.Tables["detail"].Rows[j]["thue_suati"];
                    else
                        data.Tables["detail"].Rows[j]["thue_suat"] = thue_suat;
                    data.Tables["detail"].Rows[j]["t_thue"] = data.Tables["detail"].Rows[j]["thue"];
                }
            }
            return data;
        }

        /// <summary>
        /// Stores the signed XML returned by the service in the header's xml_inv column; any error
        /// is swallowed, so a failed write never stops the action.
        /// </summary>
        private static void UpdateXML(string m_phdbf, string stt_rec, string xml)
        {
            try
            {
                SqlCommand cmdU = new SqlCommand(string.Format("update {0} set xml_inv = @Xml where stt_rec = @stt_rec", m_phdbf));
                cmdU.Parameters.Add("@Xml", SqlDbType.NVarChar).Value = xml;
                cmdU.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                SysObj.ExcuteNonQuery(cmdU);
            }
            catch { }
        }

        /// <summary>
        /// Both passwords are decrypted and re-encrypted through InvoiceFunc before asking the
        /// service for invoices with this key. An error list, or any invoice already using the key,
        /// shows a message and returns false; a null result or no match returns true.
        /// </summary>
        private static bool CheckDup(int ma_ncc, string Account, string Acpass, string username, string pass, string stt_rec, string proxyServer, string urlPortalService)
        {
            pass = EInvoiceService.DecryptString(pass);
            pass = InvoiceFunc.Encrypt(pass);

            Acpass = EInvoiceService.DecryptString(Acpass);
            Acpass = InvoiceFunc.Encrypt(Acpass);
            DataSet kqData = EInvoice.EIGetListInv(ma_ncc, proxyServer, string.Empty, string.Empty, urlPortalService , Account, Acpass, username, pass, stt_rec, pattern, serial, string.Empty, string.Empty, null, Type_HD);
            if (kqData != null)
            {
                if (kqData.Tables[0].Rows.Count > 0)
                {
                    ShowWaiting(false);
                    ExMessageBox.Show(422, SysObj, "[" + kqData.Tables[0].Rows[0][1].ToString().Trim() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
                if (kqData.Tables[1].Rows.Count > 0)
                {
                    ShowWaiting(false);
                    ExMessageBox.Show(423, SysObj, "Key [" + stt_rec + "] của hóa đơn đã sử dụng!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Set(7) is called each time the window is shown; nothing happens when frmWaiting is null.
        /// </summary>
        static void ShowWaiting(bool IsShow)
        {
            if (frmWaiting != null)
            {
                if (IsShow)
                {
                    frmWaiting.Show();
                    frmWaiting.Set(7);
                }
                else
                    frmWaiting.Hide();
            }
        }


        /// <summary>
        /// Returns 1 when the voucher already has payment documents. The code lists are tested with
        /// string Contains, so M_MA_CT matches when its text appears anywhere in a list. HD1 runs
        /// only CheckEditVoucher, HD3 only CheckEditVouchertt, and PXF runs the second procedure
        /// only if the first returned 0. Both procedures must return an int scalar for the cast.
        /// </summary>
        public static int CheckPhanBo(string stt_rec)
        {
            int check = 0;
            string MA_CT = M_MA_CT;
            string MA_CTHD = "PN1;PN9;HD9;PN2;PN6;HD1;HD2;HD6;PC1;BN1;PT1;BC1;PNG;PNA;PNB;PNC;HDM;HDA;HDB;HDX;PXF;PNF;HD5";
            string MA_CTTT = "HD3;HD4;PN9;HD9;PC1;BN1;PT1;BC1;PXF";

            SqlCommand cmd;
            if (MA_CTHD.Contains(MA_CT))
            {
                cmd = new SqlCommand("exec [dbo].[CheckEditVoucher] @stt_rec");
                cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = stt_rec;
                check = (int)SysObj.ExcuteScalar(cmd);
            }

            if (MA_CTTT.Contains(MA_CT) && check == 0)
            {
                cmd = new SqlCommand("exec [dbo].[CheckEditVouchertt] @stt_rec");
                cmd.Parameters.Add("@stt_rec", System.Data.SqlDbType.Char, 11).Value = stt_rec;
                check = (int)SysObj.ExcuteScalar(cmd);
            }

            return check;
        }
    }
}

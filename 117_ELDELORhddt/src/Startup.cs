/*
 * Drives a screen that lists invoice vouchers and processes the ones the user ticks. Run reads
 * system options into static fields and opens the FormLoc filter dialog. QueryData runs the
 * configured stored procedure once per voucher code and merges the master and detail results into
 * DsTrans. On its first call it also builds a FormBrowseHDDT2 grid and wires the keyboard and
 * toolbar handlers chosen by the xuLy action codes. Those handlers either pass DsTrans to
 * CALMEVIA.CALMEVIA.ProcessEI or go through the local ProcessEI and HDDT, which reshape one
 * record, call FA11Einvoice.EInvoice, write the returned identifiers back through Update_hddt and
 * Post, and remove the row. All of this shares static state (DsTrans, oBrowse, pattern, serial,
 * chekacc, cmd), so QueryData must have run before any handler fires.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using LorlaNor;
using ToolBarButton = JalroTra.ToolBarButton;
using ExMessageBox = JalroTra.ExMessageBox;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls;
using Infragistics.Windows.Editors;
using System.Linq;

using System.Reflection;

using LorlaNor.SM.FormBrowseHDDT2;
using LorlaNor.SM.FormBrowse;
using FA11Einvoice;
using FastEInvoiceService;
using LordeVik;
using SmErrorLib;
using SmVoucherLib;
using CALMEVIA;

namespace ELDELOR_hddt
{
    /// <summary>
    /// Every member is static, so everything opened in the process shares one DsTrans, one grid,
    /// one pattern/serial pair and the shared cmd. Run overrides JalroTra.StartupBase.Run. M_LAN is
    /// read unqualified throughout and is named in full as JalroTra.StartupBase.M_LAN where HDDT
    /// calls CallModule.
    /// </summary>
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// DataGrid_RecordActivated fills this with the active record's cell values. It is sized
        /// from the first activated record and never resized, so a later record with more cells
        /// only has its first cells copied.
        /// </summary>
        static object[] arraySeletedCells;
        /// <summary>
        /// Created only by the first-load branch of QueryData. Every handler, reload, dropRow and
        /// ReLoadBtnDetail dereferences it, so none of them may run before that first call finishes
        /// building the grid.
        /// </summary>
        static FormBrowseHDDT2 oBrowse;
        /// <summary>
        /// Menu command row read in Run. QueryData reads its parameter, bar/bar2, VBrowse/EBrowse
        /// and store_proc columns. When it is null, Run never shows the filter dialog, so nothing
        /// else in the class runs.
        /// </summary>
        static DataRow CommandInfo = null;
        /// <summary>
        /// Browse-definition row, reloaded by QueryData and oBrowse_F5 for whatever voucher code
        /// they handle. Post reads sp_post from it, so Post uses the row that was loaded last, not
        /// necessarily the one for the voucher being posted.
        /// </summary>
        static DataRow Command_strbrw = null;
        /// <summary>
        /// Tax code compared with detail ma_thue_i and master ma_thue in HDDT. A match turns the
        /// tax rate sent to the service into -1.
        /// </summary>
        static string M_KHONG_THUE = string.Empty;
        /// <summary>
        /// Parsed in HDDT into the t_thue value sent for untaxed invoices. An empty value leaves
        /// -1. A non-numeric value gives 0, because int.TryParse writes 0 on failure.
        /// </summary>
        static string M_TIEN_0_THUE = string.Empty;
        /// <summary>
        /// Set only on the first QueryData call, to the ma_ct argument. That argument may be a
        /// comma list such as DS_MA_CT_SDHD, and then equality tests like "HD1" in HDDT and
        /// ProcessEI match nothing.
        /// </summary>
        static string M_MA_CT = string.Empty;
        /// <summary>
        /// When this is "1", HDDT's replace branch skips the stt_rec_hdb check for HD4 vouchers.
        /// </summary>
        public static string M_PH_HDDT_HD4 = string.Empty;

        /// <summary>
        /// Chooses how ProcessEI signs: "0" calls HDDT without a certificate, "1" asks
        /// FA11Einvoice.EInvoice.GetCertificate first. Any other value matches neither switch case,
        /// so no HDDT call is made for publish, adjust or replace.
        /// </summary>
        static string M_SD_TOKEN = string.Empty;
        /// <summary>
        /// Voucher book code kept from the first load. HDDT passes it to FInvoice.GetQs for the
        /// voucherBook option row when EInfo.Partner is 4.
        /// </summary>
        public static string M_MA_QS = string.Empty;
        /// <summary>
        /// When this is "1", HDDT adds the discount detail line even for services other than
        /// dich_vu_hddt 1.
        /// </summary>
        public static string M_THEM_CK_HDDT = string.Empty;
        /// <summary>
        /// Only the value 1 makes isDateHDDT query the database. Any other value makes that check
        /// always pass.
        /// </summary>
        static int M_KT_NGAY_HDDT = 0;
        /// <summary>
        /// Selects the publish call in HDDT: 0 uses EIImportAndPublish, 1 uses EIImportInv. Other
        /// values make neither call, and chekacc keeps its earlier value.
        /// </summary>
        static int M_IMPORT_HDDT = 0;
        /// <summary>
        /// getSTTmau sets M_AR_CK and M_KM_CK. A value of 0 makes QueryData hide the discount or km
        /// columns. stt_mau_temlate stays -1 until a user template matches.
        /// </summary>
        static int M_AR_CK = 0, M_KM_CK = 0, stt_mau_temlate = -1;
        /// <summary>
        /// Bound to both language parameters of the getSTTmau query, which compare with LIKE.
        /// </summary>
        static string LanID = string.Empty;

        /// <summary>
        /// Command object shared by QueryData, ProcessEI, HDDT, updateCho and getListCT. Each of
        /// them replaces it before use, so after any of those calls it no longer holds the browse
        /// query.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// The filter dialog. QueryData, oBrowse_F5 and oBrowse_CTRL_R read its cbMauBaoCao2 value
        /// (0 picks layout 1, anything else layout 2), and oBrowse_CTRL_R also reads its code,
        /// filter and date fields.
        /// </summary>
        static FormLoc _frmLoc = null;
        /// <summary>
        /// Outcome flag of the last HDDT call. Every failure path in HDDT clears it, and ProcessEI
        /// checks it before dropping a row or reporting completion. QueryData and ProcessEI reset
        /// it to true on entry.
        /// </summary>
        static bool chekacc = true;
        /// <summary>
        /// pattern and serial come from dmqs on the first load and feed qshdddt and despattern.
        /// HDDT's adjust, replace and cancel branches overwrite them with the original invoice's
        /// values, and those values stay for every later call in the session.
        /// </summary>
        static string serial = string.Empty, pattern = string.Empty, despattern = string.Empty, sttDieuChinh = string.Empty;
        /// <summary>
        /// Set by HDDT's replace branch from dmhdtt, then used after success to mark the replaced
        /// record in table phThayThe.
        /// </summary>
        static string sttThayThe = string.Empty, phThayThe = string.Empty, phDieuChinh = string.Empty;
        /// <summary>
        /// Voucher code of the record being adjusted for HD7, read from ma_ct_dc in ProcessEI and
        /// passed to GetHdInfor.
        /// </summary>
        static string ma_ctDieuChinh = string.Empty;
        /// <summary>
        /// GetHdInfor result for the HD7 original, kept so HDDT's adjust branch can read the
        /// original's pattern, serial, number, date and header table name.
        /// </summary>
        static DataTable tbdctt = null;
        /// <summary>
        /// Holds "pattern|serial". HDDT splits it on '|' and sends empty strings unless it splits
        /// into exactly two parts.
        /// </summary>
        static string qshdddt = string.Empty;
        /// <summary>
        /// Single progress window that ShowWaiting shows and hides around every service call.
        /// </summary>
        static FrmWaiting frmWaiting = new FrmWaiting(10);

        /// <summary>
        /// Action code 2, 3, 4 or 9 chosen by QueryData from xuLy. ProcessEI(20) and
        /// oBrowse_SHIFT_V replay it as a preview. It stays -1 when no action handler was wired.
        /// </summary>
        public static int Xuly0 = -1;
        /// <summary>
        /// True while the Edit button and F3 key are active, which happens only when the list holds
        /// a single voucher code. frmBrw_PreviewKeyDown reads it to route F3 to editClick.
        /// </summary>
        private static bool isF3 = false;
        /// <summary>
        /// Created once and then only shown or hidden, so the toolbar never gets a second Edit
        /// button across refreshes.
        /// </summary>
        private static ToolBarButton _btnEdit = null;
        /// <summary>
        /// HDDT reads row 0 of table 0 for account and service settings and passes the whole set to
        /// EInfo.Load. With no rows, HDDT stops with chekacc false.
        /// </summary>
        public static DataSet dsInfor = new DataSet();
        /// <summary>
        /// Copy of CommandInfo's parameter column, set in Run.
        /// </summary>
        public static string _Para = string.Empty;
        /// <summary>
        /// Upper-cased M_LAN option. QueryData chooses the V/E browse strings by this value, while
        /// other code in the class compares M_LAN directly.
        /// </summary>
        public static string strLan = string.Empty;

        /// <summary>
        /// Loaded from the M_NGAY_KY1 system variable in Run.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static int M_USER_ID;
        /// <summary>
        /// Passed to EInfo.Unit and, through ColumnThaiSon, to the ma_dvcs column.
        /// </summary>
        public static string M_DVCS = string.Empty;
        /// <summary>
        /// Single-row table with StartDate and EndDate, both set to today in Run.
        /// </summary>
        public static DataTable dtInfo;
        /// <summary>
        /// Table 0 holds the master rows, table 1 the detail rows, table 2 the query trace and
        /// table 3 TableNTInfo. Every handler uses these positions.
        /// </summary>
        public static DataSet DsTrans;
        /// <summary>
        /// dmct row for the first-load voucher code.
        /// </summary>
        public static DataRow DmctInfo;

        /// <summary>
        /// Codes queried when the filter gives no code. The loop in QueryData runs the procedure
        /// once for each entry.
        /// </summary>
        public static string DS_MA_CT_SDHD = "HDA,HD1,HD3,HD4,HD7,PXF,HDS";
        /// <summary>
        /// Upper bound on the rows SelectAll ticks. Zero turns SelectAll off entirely.
        /// </summary>
        public static int M_LIMIT_HDDT = 100;
        /// <summary>
        /// When this is "2", AddStyle disables the isdelete_voucher checkbox on rows whose
        /// allow_check is false.
        /// </summary>
        public static string M_TT_AD_HDDT = string.Empty;
        /// <summary>
        /// Passed unchanged to CALMEVIA and FA11Einvoice calls as the document type.
        /// </summary>
        public static string Type_HD = "INVOICES";

        /// <summary>
        /// Toolbar found by name "tbListHDDT". QueryData, reload and ReLoadBtnDetail overwrite it
        /// each time they look it up.
        /// </summary>
        static ToolBar tb = null;
        /// <summary>
        /// Linked original record taken by ProcessEI's HD4 adjust path. HDDT's adjust branch reads
        /// the original's header with it.
        /// </summary>
        static string stt_rec_hdb = string.Empty;
        /// <summary>
        /// Set to true by HDDT's cancel branch and never cleared. After one cancel, every Post in
        /// the process runs the dmct procedure instead of sp_post.
        /// </summary>
        static bool isHuyHDDT = false;
        /// <summary>
        /// Loads every option into the static fields, then shows the filter dialog modally. Any
        /// failed option parse or cast lands in the catch, and the dialog never opens.
        /// </summary>
        public override void Run()
        {
            Namespace = "ELDELOR_hddt";
            try
            {
                // Called before anything else so the listed assembly is synchronized before any
                // code that may load it runs.
                SysObj.SynchroFile(".", "EvreDex.Crypto.dll");
                DateTime t0 = DateTime.Now;

                M_ma_nt0 = ((object)SysObj.GetOption("M_MA_NT0")).ToString();
                
                M_TT_AD_HDDT = ((object)SysObj.GetOption("M_TT_AD_HDDT")).ToString();
                // Convert.ToInt16 limits user ids to 32767; a larger id throws and stops Run.
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                M_SD_TOKEN = (string)((object)SysObj.GetOption("M_SD_TOKEN")); // check ký Token
                // int.Parse throws on an empty or non-numeric option, which also ends Run through
                // the catch.
                M_IMPORT_HDDT = int.Parse(((object)SysObj.GetOption("M_IMPORT_HDDT")).ToString().Trim()); // phương thức nhập hóa đơn
                M_KT_NGAY_HDDT = int.Parse(((object)SysObj.GetOption("M_KT_NGAY_HDDT")).ToString().Trim());
                // GetCommandInfo returns null for an unknown Menu_Id, and then the if below skips
                // the dialog.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                frmWaiting.pgStatus = M_LAN.Equals("V") ? "Đang thực hiện ..." : "Processing ...";

                M_ngay_ct0 = (DateTime)(object)SysObj.GetSysVar("M_NGAY_KY1");
                M_KHONG_THUE = ((object)SysObj.GetOption("M_KHONG_THUE")).ToString().Trim();
                M_TIEN_0_THUE = ((object)SysObj.GetOption("M_TIEN_0_THUE")).ToString().Trim();
                M_THEM_CK_HDDT = ((object)SysObj.GetSysVar("M_THEM_CK_HDDT")).ToString().Trim();
                M_PH_HDDT_HD4 = ((object)SysObj.GetSysVar("M_PH_HDDT_HD4")).ToString().Trim();
                // Upper-cased here, so "v" and "V" both select Vietnamese browse strings in
                // QueryData.
                strLan = ((object)SysObj.GetOption("M_LAN")).ToString().ToUpper();
                // Parsed once per run. SelectAll caps how many rows it ticks by this value.
                M_LIMIT_HDDT = int.Parse(((object)SysObj.GetSysVar("M_LIMIT_HDDT")).ToString().Trim());
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(new object[] { DateTime.Now.Date, DateTime.Now.Date });

                // The filter form is shown only when the menu command exists. Its title is the
                // command's bar text in the current language with accents removed through
                // SysFunc.Cat_Dau.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _Para = CommandInfo["parameter"].ToString();
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception exp)
            {
                // Shows only the exception text and returns, so a failed option read leaves the
                // program with no window open.
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Turns null and DBNull into 0 and anything else through Convert.ToDecimal, which still
        /// throws on text that is not a number.
        /// </summary>
        public static decimal ToDec( object value ) {
            if ( value == null || value == DBNull.Value )
                return 0;
            else
                return Convert.ToDecimal( value );
        }

        /// <summary>
        /// Returns the voucher code only when every master row shares one ma_ct. For rows with HDA,
        /// HDA and HD1 there are two groups, so the result is an empty string, which QueryData
        /// treats as a mixed list.
        /// </summary>
        private static string isOneVoucher(DataTable tbMaster)
        {
            string ma_ct = string.Empty;
            var res =
                from p in tbMaster.AsEnumerable()
                group p by p.Field<string>("ma_ct") into g
                select new { Key = g.Key };
            // Each group key becomes one array entry, so the array length is the number of
            // distinct codes.
            string[] arr = res.Select(x => x.Key.ToString()).ToArray();
            if (arr.Length == 1)
            {
                ma_ct = arr[0];
            }
            return ma_ct;
        }

        /// <summary>
        /// Loads the tagged-list data and, on the first call, builds and wires the browse window,
        /// which blocks until it closes. Later calls with isFirstLoad false only reload data and
        /// the detail layout. xuLy[0] picks the action (1, 2, 3 or 9) and xuLy[1] the variant;
        /// KindReport picks browse layout 1 or 2.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string[] xuLy, object StartDate, object EndDate, string filter, string ma_ct, int KindReport, string ma_qs)
        {
            // An empty code means every code in DS_MA_CT_SDHD, queried one at a time below.
            if (ma_ct == "") ma_ct = DS_MA_CT_SDHD;
            chekacc = true;
            string BrowseFields = string.Empty;
            string Vbrowse1 = string.Empty;
            string Ebrowse1 = string.Empty;
            string Vbrowse2 = string.Empty;
            string Ebrowse2 = string.Empty;
            // Only the first call records the code and voucher book. A refresh through
            // oBrowse_CTRL_R with a different code still leaves M_MA_CT at the first value, which
            // HDDT's branches depend on.
            if (isFirstLoad)
            {
                M_MA_CT = ma_ct;
                M_MA_QS = ma_qs;
                DmctInfo = DataLoader.GetSqlFieldValue(SysObj, "dmct", "ma_ct", ma_ct);
                Command_strbrw = SysFunc.GetStringBrowse(SysObj, ma_ct, Menu_Id, strLan);
                // The pattern and serial come from the active invoice-type row of dmqs. When no
                // row matches, the previous values remain, which are empty strings on the first
                // run.
                if (ma_qs != string.Empty)
                {
                    SqlCommand command_qs = new SqlCommand("SELECT mau_hd, so_seri FROM dmqs where ma_qs=@ma_qs AND is_hddt = 1 and [status] = 1");
                    command_qs.Parameters.Add("@ma_qs", SqlDbType.Char).Value = ma_qs;
                    DataTable dt_qs = (DataTable)SysObj.ExcuteReader(command_qs).Tables[0];
                    if (dt_qs.Rows.Count > 0)
                    {
                        pattern = dt_qs.Rows[0]["mau_hd"].ToString().Trim();
                        serial = dt_qs.Rows[0]["so_seri"].ToString().Trim();
                        qshdddt = string.Format("{0}|{1}", pattern, serial);
                        // despattern is the language-specific suffix inserted into the
                        // confirmation prompts in ProcessEI.
                        despattern = M_LAN.Equals("V") ? string.Format(" theo mẫu số {0}, ký hiệu {1}", pattern, serial) : string.Format(" according to pattern {0}, serial {1}", pattern, serial);
                    }
                }
            }
            try
            {
                if (isFirstLoad)
                {
                    // Must run before the M_AR_CK and M_KM_CK checks below, because it is the code
                    // that sets them.
                    getSTTmau();
                    if (Command_strbrw != null)
                    {
                        // Each browse string holds two layouts separated by '|'. A string without
                        // '|' makes index 1 throw, and the outer catch logs it.
                        if (strLan.Equals("V"))
                        {
                            string[] strV1 = Command_strbrw["VBrowse1"].ToString().Trim().Split('|');
                            string[] strV2 = Command_strbrw["VBrowse2"].ToString().Trim().Split('|');
                            Vbrowse1 = strV1[0];
                            Vbrowse2 = strV2[0];
                            Ebrowse1 = strV1[1];
                            Ebrowse2 = strV2[1];
                        }
                        else
                        {
                            string[] strE1 = Command_strbrw["EBrowse1"].ToString().Trim().Split('|');
                            string[] strE2 = Command_strbrw["EBrowse2"].ToString().Trim().Split('|');
                            Vbrowse1 = strE1[0];
                            Vbrowse2 = strE2[0];
                            Ebrowse1 = strE1[1];
                            Ebrowse2 = strE2[1];
                        }
                    }

                    // Replaces the master layout with CommandInfo's own VBrowse or EBrowse column,
                    // VBrowse1/EBrowse1 for KindReport 0 and VBrowse2/EBrowse2 otherwise. The
                    // inner if/else is complete, so each else pairs as indented.
                    if ( KindReport == 0 )
                        if ( M_LAN.Equals( "V" ) ) Vbrowse1 = CommandInfo["VBrowse1"].ToString().Trim(); else Vbrowse1 = CommandInfo["EBrowse1"].ToString().Trim();
                    else
                        if ( M_LAN.Equals( "V" ) ) Vbrowse1 = CommandInfo["VBrowse2"].ToString().Trim(); else Vbrowse1 = CommandInfo["EBrowse2"].ToString().Trim();

                    // Layout 0 hides the currency and exchange-rate columns by appending ":IV" to
                    // their entries.
                    if ( KindReport == 0 ) {
                        Vbrowse1 = EditMaNTFields( Vbrowse1 );
                        Vbrowse2 = EditMaNTFields( Vbrowse2 );
                        Ebrowse1 = EditMaNTFields( Ebrowse1 );
                        Ebrowse2 = EditMaNTFields( Ebrowse2 );

                        Vbrowse1 = EditTyGiaFields( Vbrowse1 );
                        Vbrowse2 = EditTyGiaFields( Vbrowse2 );
                        Ebrowse1 = EditTyGiaFields( Ebrowse1 );
                        Ebrowse2 = EditTyGiaFields( Ebrowse2 );
                    }

                    // Template option 0 hides the discount columns in all four layout strings.
                    if (M_AR_CK.Equals(0))
                    {
                        Vbrowse1 = EditCkFields(Vbrowse1);
                        Vbrowse2 = EditCkFields(Vbrowse2);
                        Ebrowse1 = EditCkFields(Ebrowse1);
                        Ebrowse2 = EditCkFields(Ebrowse2);
                    }

                    // Template option 0 hides the km columns in all four layout strings.
                    if (M_KM_CK.Equals(0))
                    {
                        Vbrowse1 = EditKmFields(Vbrowse1);
                        Vbrowse2 = EditKmFields(Vbrowse2);
                        Ebrowse1 = EditKmFields(Ebrowse1);
                        Ebrowse2 = EditKmFields(Ebrowse2);
                    }

                    // Action 3 first inserts ngay_ct_tt0 and so_ct_tt0 right after so_ct_hddt,
                    // then ChangeDcFields swaps those names with ngay_lct and so_ct_hddt. The
                    // column positions and headers stay where they are while the bound fields
                    // trade places.
                    if ( xuLy[0].Equals( "3" ) ) {
                        Vbrowse1 = AddDcFields( Vbrowse1 );
                        Vbrowse2 = AddDcFields( Vbrowse2 );
                        Ebrowse1 = AddDcFields( Ebrowse1 );
                        Ebrowse2 = AddDcFields( Ebrowse2 );

                        Vbrowse1 = ChangeDcFields( Vbrowse1 );
                        Vbrowse2 = ChangeDcFields( Vbrowse2 );
                        Ebrowse1 = ChangeDcFields( Ebrowse1 );
                        Ebrowse2 = ChangeDcFields( Ebrowse2 );
                    }

                    // isdelete_voucher stays visible only for actions 9 and 3.
                    if (!xuLy[0].Equals("9") && !xuLy[0].Equals("3"))
                    {
                        Vbrowse1 = EditFieldsDel(Vbrowse1);
                        Vbrowse2 = EditFieldsDel(Vbrowse2);
                        Ebrowse1 = EditFieldsDel(Ebrowse1);
                        Ebrowse2 = EditFieldsDel(Ebrowse2);
                    }

                    // HD4 lists always hide the ma_kh2 and ma_kh2_i columns.
                    if (M_MA_CT == "HD4")
                    {
                        Vbrowse1 = SetHiddenFields(Vbrowse1, new string[] { "ma_kh2", "ma_kh2_i" });
                        Vbrowse2 = SetHiddenFields(Vbrowse2, new string[] { "ma_kh2", "ma_kh2_i" });
                        Ebrowse1 = SetHiddenFields(Ebrowse1, new string[] { "ma_kh2", "ma_kh2_i" });
                        Ebrowse2 = SetHiddenFields(Ebrowse2, new string[] { "ma_kh2", "ma_kh2_i" });
                    }
                }
                // Maps the action to the procedure's @isRep argument: action 3 gives 1, action 9
                // gives 2, anything else gives 0.
                int _isRep = 0;
                if ( xuLy[0].Equals( "3" ) ) _isRep = 1;
                else if ( xuLy[0].Equals( "9" ) ) _isRep = 2;
                else _isRep = 0;
                string CtFilter = "1=1";
                // The first '|' segment of store_proc is the procedure name executed for every
                // code.
                string[] store_proc = CommandInfo["store_proc"].ToString().Split( '|' );
                cmd = new SqlCommand("exec " + store_proc[0] + " @ma_ct, @PhFilter, @isRep, @CtFilter, @GtFilter");
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
                cmd.Parameters.Add("@isRep", SqlDbType.Int).Value = _isRep;
                cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = CtFilter;
                cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";

                DsTrans = new DataSet();

                DataTable tbDetail = null;
                DataTable tbMaster = null;

                DataTable tbTrace = new DataTable();
                tbTrace.Columns.Add("text", typeof(string));
                tbTrace.Columns.Add("ma_ct", typeof(string));
                tbTrace.Columns.Add("PhFilter", typeof(string));
                tbTrace.Columns.Add("isRep", typeof(string));
                tbTrace.Columns.Add("CtFilter", typeof(string));
                tbTrace.Columns.Add("GtFilter", typeof(string));
                tbTrace.Columns.Add("lst_stt_rec", typeof(string));

                // One procedure call per code. The master and detail results are combined after
                // each call.
                string[] arrMa_ct = ma_ct.Split(',');

                string tempCtFilter = CtFilter;
                foreach (string ele in arrMa_ct)
                {
                    // These codes are never queried, even when they appear in the list.
                    if(ele == "PXD" || ele == "PXV" || ele == "PXE")
                    {
                        continue;
                    }
                    // Only action 1 narrows HD3, HD4, HD8 and HD6. It drops records whose detail
                    // lines in ct23, ct24, ct28 or ct30 already reference a stt_rec_hdb, or carry
                    // both so_hdb and ngay_hdb.
                    if (xuLy[0].Equals("1"))
                    {
                        if (ele == "HD3")
                            CtFilter += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct23 " +
                         "WHERE stt_rec IN(SELECT stt_rec FROM ct23 " +
                         "WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) " +
                         "AND ISNULL(stt_rec_hdb, '') = '' ";
                        if (ele == "HD4")
                            CtFilter += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct24 " +
                         "WHERE stt_rec IN(SELECT stt_rec FROM ct24 " +
                         "WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) " +
                         "AND ISNULL(stt_rec_hdb, '') = '' ";
                        if (ele == "HD8")
                            CtFilter += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct28 " +
                         "WHERE stt_rec IN(SELECT stt_rec FROM ct28 " +
                         "WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) " +
                         "AND ISNULL(stt_rec_hdb, '') = '' ";
                        if (ele == "HD6")
                            CtFilter += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct30 " +
                         "WHERE stt_rec IN(SELECT stt_rec FROM ct30 " +
                         "WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) " +
                         "AND ISNULL(stt_rec_hdb, '') = '' ";
                    }
                    // The extended filter goes into the parameter, and CtFilter is then reset to
                    // "1=1". Conditions for one code never carry into the next, and the trace row
                    // records the reset value, not the one sent.
                    cmd.Parameters["@CtFilter"].Value = CtFilter;
                    CtFilter = tempCtFilter;

                    cmd.Parameters["@ma_ct"].Value = ele;
                    // The command runs twice: the first run supplies the master table, the second
                    // the detail table.
                    DataTable tbMaster1 = (DataTable)SysObj.ExcuteReader(cmd).Tables[0];
                    DataTable tbDetail1 = (DataTable)SysObj.ExcuteReader(cmd).Tables[1];
                    tbTrace.Rows.Add(cmd.CommandText, ele, filter, _isRep, CtFilter, "1=1", "");
                    // The first voucher code's tables are copied. Each later code is merged in
                    // with CALMEVIA.MergeDataTable, so the codes can return different column sets.
                    if (tbMaster == null) tbMaster = tbMaster1.Copy();
                    else tbMaster = (DataTable)CALMEVIA.CALMEVIA.MergeDataTable(tbMaster, tbMaster1);
                    if (tbDetail == null) tbDetail = tbDetail1.Copy();
                    else tbDetail = (DataTable)CALMEVIA.CALMEVIA.MergeDataTable(tbDetail, tbDetail1);
                }

                // Master rows are ordered by ngay_ct then so_ct and copied with ToTable, so the
                // DsTrans row order itself is sorted. ProcessEI relies on that order when it
                // checks that invoice numbers are consecutive.
                tbMaster.DefaultView.Sort = "ngay_ct, so_ct";
                tbMaster = tbMaster.DefaultView.ToTable();
                tbMaster.TableName = "tbMain";

                // ToTable keeps the detail rows in merge order.
                tbDetail = tbDetail.DefaultView.ToTable();
                tbDetail.TableName = "tbDetail";

                // The order of these three adds fixes table indices 0, 1 and 2, which all the
                // handlers use.
                DsTrans.Tables.Add(tbMaster);
                DsTrans.Tables.Add(tbDetail);
                DsTrans.Tables.Add(tbTrace);

                // Local copies are taken after the add. The refresh branch builds the detail field
                // layout from this tbDetail.
                tbDetail = DsTrans.Tables[1].Copy();
                tbMaster = DsTrans.Tables[0].Copy();
                tbMaster.TableName = "tbMain";

                // Only for an exact HD7 code. Each detail row takes thue_suat and tk_thue_no from
                // its master row, and its thue becomes (tien2 - ck) * thue_suati / 100. The last
                // row of each stt_rec group instead gets master t_thue minus the group's running
                // sum, so the group adds up to t_thue exactly.
                if (ma_ct == "HD7")
                {
                    string str_stt_rec_detail = string.Empty;
                    decimal sumtax = 0;
                    for (int i = 0; i < DsTrans.Tables[1].Rows.Count; i++)
                    {
                        DsTrans.Tables[1].Rows[i]["thue_suati"] = DsTrans.Tables[0].Select().Where(x => x["stt_rec"].ToString().Trim() == DsTrans.Tables[1].Rows[i]["stt_rec"].ToString().Trim()).FirstOrDefault()["thue_suat"];
                        DsTrans.Tables[1].Rows[i]["tk_thue_i"] = DsTrans.Tables[0].Select().Where(x => x["stt_rec"].ToString().Trim() == DsTrans.Tables[1].Rows[i]["stt_rec"].ToString().Trim()).FirstOrDefault()["tk_thue_no"];
                        // Detail rows must arrive grouped by stt_rec. A group ends when the next
                        // row's stt_rec differs from str_stt_rec_detail.
                        if (i == 0)
                            str_stt_rec_detail = DsTrans.Tables[1].Rows[i]["stt_rec"].ToString().Trim();
                        if (i < DsTrans.Tables[1].Rows.Count - 1)
                        {
                            if (str_stt_rec_detail != DsTrans.Tables[1].Rows[i + 1]["stt_rec"].ToString().Trim())
                            {
                                str_stt_rec_detail = DsTrans.Tables[1].Rows[i + 1]["stt_rec"].ToString().Trim();
                                // Closing row of a group. With t_thue 100 and an earlier row of
                                // 33.3, this row gets 66.7, and sumtax restarts at 0 for the next
                                // group.
                                DsTrans.Tables[1].Rows[i]["thue"] = decimal.Parse(DsTrans.Tables[0].Select().Where(x => x["stt_rec"].ToString().Trim() == DsTrans.Tables[1].Rows[i]["stt_rec"].ToString().Trim()).FirstOrDefault()["t_thue"].ToString().Trim()) - sumtax;
                                sumtax = 0;
                            }
                            else
                            {
                                // A row inside a group. With tien2 333, ck 0 and a rate of 10,
                                // thue is 33.3, which is added to sumtax.
                                DsTrans.Tables[1].Rows[i]["thue"] = (decimal.Parse(DsTrans.Tables[1].Rows[i]["tien2"].ToString().Trim())
                                    - decimal.Parse(DsTrans.Tables[1].Rows[i]["ck"].ToString().Trim())
                                    ) * decimal.Parse(DsTrans.Tables[1].Rows[i]["thue_suati"].ToString().Trim()) / 100;
                                sumtax += decimal.Parse(DsTrans.Tables[1].Rows[i]["thue"].ToString().Trim());
                            }
                        }
                        else
                        {
                            // The table's final row always closes its group the same way.
                            DsTrans.Tables[1].Rows[i]["thue"] = decimal.Parse(DsTrans.Tables[0].Select().Where(x => x["stt_rec"].ToString().Trim() == DsTrans.Tables[1].Rows[i]["stt_rec"].ToString().Trim()).FirstOrDefault()["t_thue"].ToString().Trim()) - sumtax;
                        }
                    }
                }

                // GetDmnt returns the currency table named TableNTInfo, which HDDT passes to the
                // amount-to-words module.
                DsTrans.Tables.Add(GetDmnt().Copy());
                string ma_ct_tao_bb = string.Empty;
                // With no master rows, ma_ct_tao_bb stays empty and the list is treated as mixed.
                if (DsTrans.Tables[0].Rows.Count > 0)
                    ma_ct_tao_bb = isOneVoucher(DsTrans.Tables[0]);
                if (isFirstLoad)
                {
                    // The detail layout comes from the browse string of the single code, or of HDA
                    // for a mixed or empty list. Part 1 of layout 1 or 2 is taken according to
                    // cbMauBaoCao2.
                    Command_strbrw = SysFunc.GetStringBrowse(SysObj, string.IsNullOrEmpty(ma_ct_tao_bb) ? "HDA" : ma_ct_tao_bb, Menu_Id, strLan);
                    if (int.Parse(((Infragistics.Windows.Editors.ValueEditor)_frmLoc.cbMauBaoCao2).Value.ToString()) == 0)
                        if (M_LAN.Equals("V")) BrowseFields = Command_strbrw["Vbrowse1"].ToString().Trim().Split('|')[1]; else BrowseFields = Command_strbrw["Ebrowse1"].ToString().Trim().Split('|')[1];
                    else
                        if (M_LAN.Equals("V")) BrowseFields = Command_strbrw["Vbrowse2"].ToString().Trim().Split('|')[1]; else BrowseFields = Command_strbrw["Ebrowse2"].ToString().Trim().Split('|')[1];

                    // Without a single code, the detail layout is reduced to the stt column, and
                    // the detail pane is hidden below.
                    if (string.IsNullOrEmpty(ma_ct_tao_bb)) BrowseFields = "stt:50:h=Stt:HC:FL";

                    // The master view is bound with Vbrowse1 as its layout, and stt_rec is the key
                    // that links master to detail.
                    oBrowse = new FormBrowseHDDT2(SysObj, DsTrans.Tables[0].DefaultView, DsTrans.Tables[1].DefaultView, Vbrowse1, BrowseFields, "stt_rec");

                    // Nếu không có DSCT chỉ hiện tbMaster
                    if (string.IsNullOrEmpty(ma_ct_tao_bb)) oBrowse.SetHiddenCt(true);

                    // These handlers are attached only here, on the first load, so refreshes never
                    // attach them twice.
                    oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
                    oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;

                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    
                    // Nếu không có DSCT đổi phím tắt
                    if (string.IsNullOrEmpty(ma_ct_tao_bb)) oBrowse.F5 += oBrowse_F5;

                    // Watches raw key state for F3, Ctrl+A, Ctrl+U and Space (see
                    // frmBrw_PreviewKeyDown).
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    // The master grid is read-only; DataGrid_FieldLayoutInitialized re-enables
                    // editing for the tag column only.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                    // Each (xuLy[1], xuLy[0]) pair wires one action handler and stores its code in
                    // Xuly0. For example ("0","1") wires SHIFT_R with Xuly0 2, and ("1","9") wires
                    // SHIFT_C with Xuly0 9. Pairs not listed wire nothing and leave Xuly0 at -1.
                    switch (xuLy[1])
                    {
                        case "0":
                            // Preview through SHIFT_V exists only for EInfo.Partner 4 and variant
                            // "0".
                            if (EInfo.Partner == 4) oBrowse.SHIFT_V += oBrowse_SHIFT_V;
                            switch (xuLy[0]) {
                                case "1":
                                    oBrowse.SHIFT_R += oBrowse_SHIFT_R;
                                    Xuly0 = 2;
                                    break;
                                case "2":
                                    oBrowse.SHIFT_A += oBrowse_SHIFT_A;
                                    Xuly0 = 3;
                                    break;
                                case "3":
                                    oBrowse.frmBrw.ToolBar.Cm_Replace += oBrowse_Replace;
                                    Xuly0 = 4;
                                    break;
                            }
                            break;

                        case "1":
                            switch (xuLy[0])
                            {
                                case "9":
                                    oBrowse.SHIFT_C += oBrowse_SHIFT_C;
                                    Xuly0 = 9;
                                    break;
                            }
                            break;

                        // Variant "2" offers cancelling only when EInfo.Partner is not 4.
                        case "2":
                            switch (xuLy[0])
                            {
                                case "9":
                                    if (EInfo.Partner != 4)
                                    {
                                        oBrowse.SHIFT_C += oBrowse_SHIFT_C;
                                        Xuly0 = 9;
                                    }
                                    break;
                            }
                            break;
                    }
                }
                else
                {
                    // Refresh path. The detail layout is rebuilt for the new code mix, and reload
                    // rebinds both grids to the new DsTrans tables.
                    Command_strbrw = SysFunc.GetStringBrowse(SysObj, string.IsNullOrEmpty(ma_ct_tao_bb) ? "HDA" : ma_ct_tao_bb, Menu_Id, strLan);
                    if (int.Parse(((Infragistics.Windows.Editors.ValueEditor)_frmLoc.cbMauBaoCao2).Value.ToString()) == 0)
                        if (M_LAN.Equals("V")) BrowseFields = Command_strbrw["Vbrowse1"].ToString().Trim().Split('|')[1]; else BrowseFields = Command_strbrw["Ebrowse1"].ToString().Trim().Split('|')[1];
                    else
                        if (M_LAN.Equals("V")) BrowseFields = Command_strbrw["Vbrowse2"].ToString().Trim().Split('|')[1]; else BrowseFields = Command_strbrw["Ebrowse2"].ToString().Trim().Split('|')[1];

                    if (string.IsNullOrEmpty(ma_ct_tao_bb)) BrowseFields = "stt:50:h=Stt:HC:FL";
                    
                    // The old detail layout is cleared before the new one is added, so only one
                    // FieldLayout remains; summaries are then created for the new fields.
                    oBrowse.BrowseFieldsCt = BrowseFields;
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, BrowseFields, tbDetail);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, BrowseFields);

                    // Nếu không có DSCT chỉ hiện tbMaster
                    if (string.IsNullOrEmpty(ma_ct_tao_bb)) oBrowse.SetHiddenCt(true); else oBrowse.SetHiddenCt(false);
                    
                    reload();
                }

                // Toolbar buttons are found by name inside "tbListHDDT". Items[2] is taken as the
                // button that reload and ReLoadBtnDetail also switch on and off.
                var findName = oBrowse.frmBrw.ToolBar.FindName("tbListHDDT");
                if (findName != null)
                {
                    tb = findName as ToolBar;
                    int count = DsTrans.Tables[0].Rows.Count;

                    Button btnReportTaxs = tb.Items[2] as Button;

                    // With no detail rows there is nothing for that button to show.
                    if (DsTrans.Tables[1].Rows.Count == 0) btnReportTaxs.IsEnabled = false;

                    // Button states change only when the list is not empty. With zero rows the
                    // previous states stay.
                    if (count > 0)
                    {
                        // Nếu không có DSCT thay đổi sửa -> F3, F5
                        if (!string.IsNullOrEmpty(ma_ct_tao_bb))
                        {
                            (tb.FindName("btnDetail") as Button).Visibility = Visibility.Collapsed;
                            // Single-code lists hide the detail button and move editing to F3.
                            // isF3 keeps the Click handler from being attached more than once
                            // across refreshes.
                            oBrowse.F5 -= oBrowse_F5;
                            if (isF3 == false)
                            {
                                bool _isNew = false;
                                // The Edit button is created and inserted once. Later refreshes
                                // only make it visible again.
                                if (_btnEdit == null)
                                {
                                    _btnEdit = new ToolBarButton();
                                    _isNew = true;
                                }
                                _btnEdit.Name = "btnEdit";
                                _btnEdit.ImagePath = @"Images\Edit.png";
                                _btnEdit.Text = M_LAN.Equals("V") ? "Sửa" : "Edit";
                                _btnEdit.BorderBrush = null;
                                _btnEdit.ToolTip = "F3";
                                _btnEdit.Click += editF3_click;
                                if (_isNew) tb.Items.Insert(2, _btnEdit);
                                if (!_isNew && _btnEdit.Visibility != Visibility.Visible) _btnEdit.Visibility = Visibility.Visible;
                                isF3 = true;
                            }
                        }
                        else
                        {
                            (tb.FindName("btnDetail") as Button).Visibility = Visibility.Visible;
                            // Thêm phím tắt F5
                            oBrowse.F5 -= oBrowse_F5;
                            // Removing before adding leaves exactly one F5 handler, whatever was
                            // attached before.
                            oBrowse.F5 += oBrowse_F5;
                            if (_btnEdit != null)
                            {
                                // Detaching here lets the next single-code refresh re-attach the
                                // click handler exactly once.
                                _btnEdit.Click -= editF3_click;
                                _btnEdit.Visibility = Visibility.Collapsed;
                            }
                            isF3 = false;
                        }
                        // EInfo.Partner 4 also enables the preview button.
                        if (EInfo.Partner == 4) (tb.FindName("btnView") as Button).IsEnabled = true;

                        // Enables only the toolbar button that matches the handler wired on the
                        // first load, using the same (xuLy[1], xuLy[0]) table.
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
                                switch (xuLy[0])
                                {
                                    case "9":
                                        if (EInfo.Partner != 4) (tb.FindName("btnCancelling") as Button).IsEnabled = true;
                                        break;
                                }
                                break;
                        }
                    }
                }

                // Only the first call shows the window. ShowDialog blocks until it closes, and
                // then the whole WPF application shuts down.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ELDELOR_hddt_1";
                    oBrowse.ShowDialog();
                    Application.Current.Shutdown();
                }
            }
            catch (Exception exp)
            {
                // Any error, including a bad browse string or a procedure failure, is only logged.
                // On a first load that leaves oBrowse null.
                ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Routes the toolbar Edit click to the same edit action as the F3 key.
        /// </summary>
        static void editF3_click(object sender, RoutedEventArgs e) { oBrowse.editClick(); }
        
        /// <summary>
        /// Returns true as soon as one tagged row's linked date fails either lock check. The date
        /// is ngay_ct0 from the dmhdtt row whose stt_rec1 and ma_ct match. Tagged rows without a
        /// dmhdtt row are skipped. Every row's tag must be a boolean, because an empty value makes
        /// bool.Parse throw.
        /// </summary>
        static bool check_CT_KS_tt(DataSet ds)
        {
            bool _isRecord = false;
            var tags = ds.Tables[0].Select().Where(x => bool.Parse(x["tag"].ToString())).ToList();
            if(tags.Count > 0)
            {
                foreach(DataRow drTag in tags)
                {
                    // The query text is fixed and both values are parameters. ngay_ct0 of the
                    // first matching row is the date tested.
                    string command = "SELECT ngay_ct0 FROM dmhdtt";
                    command += " WHERE stt_rec1 = @stt_rec1";
                    command += " AND ma_ct = @ma_ct";
                    SqlCommand cmdMASTER = new SqlCommand(command);
                    cmdMASTER.Parameters.Add("@stt_rec1", SqlDbType.VarChar).Value = drTag["stt_rec"].ToString().Trim();
                    cmdMASTER.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = drTag["ma_ct"].ToString().Trim();
                    DataTable dtstt_rec_mt = (DataTable)SysObj.ExcuteReader(cmdMASTER).Tables[0];
                    if (dtstt_rec_mt != null && dtstt_rec_mt.Rows.Count > 0)
                    {
                        DateTime ngay_ct0 = DateTime.Parse(dtstt_rec_mt.Rows[0]["ngay_ct0"].ToString().Trim());
                        // The voucher-specific lock check runs first, then the general one without
                        // a code. Failing either one counts.
                        if (!LorlaNor.SysFunc.CheckValidNgayKs(SysObj, ngay_ct0, drTag["ma_ct"].ToString().Trim()))
                        {
                            _isRecord = true;
                            break;
                        }
                        if ( !LorlaNor.SysFunc.CheckValidNgayKs( SysObj, ngay_ct0 ) ) {
                            _isRecord = true;
                            break;
                        }
                    }
                }
            }
            return _isRecord;
        }

        /// <summary>
        /// Handles the Replace toolbar command. The grid edit is committed, the lock dates are
        /// checked, a non-empty selection is required and a login is taken before CALMEVIA handles
        /// action 4. ReLoadBtnDetail runs afterwards even when the login is cancelled.
        /// </summary>
        static void oBrowse_Replace()
        {
            // Ending the cell edit and updating the record pushes a tag just ticked into the
            // DataTable before the tag filters read it.
            if ( oBrowse.DataGrid.ActiveCell != null ) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if ( oBrowse.DataGrid.ActiveRecord != null ) ( oBrowse.DataGrid.ActiveRecord as DataRecord ).Update();

            if (check_CT_KS_tt(DsTrans))
            {
                ExMessageBox.Show(1710, SysObj, "Dữ liệu đã khóa sổ, không được thay thế hóa đơn?", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else
            {
                // An empty selection is stopped here, before the login prompt. CALMEVIA.ProcessEI
                // receives all of DsTrans, not only these rows.
                DataTable _tblMaster = DsTrans.Tables[0].Clone();
                // Field<bool> throws on a row whose tag is DBNull, so every row must have a tag
                // value. CopyToDataTable into an existing table adds nothing for an empty
                // sequence.
                DsTrans.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(_tblMaster, LoadOption.PreserveChanges);
                DataRow[] arr_muti = _tblMaster.Select();

                int count_arr_muti = arr_muti.Count();
                if (count_arr_muti == 0)
                {
                    ExMessageBox.Show(4112, SysObj, "Chọn hóa đơn trước khi thay thế!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // CALMEVIA reads pattern, serial and despattern from its own static fields, so
                // they must be set before ProcessEI.
                CALMEVIA.CALMEVIA.pattern = pattern;
                CALMEVIA.CALMEVIA.serial = serial;
                CALMEVIA.CALMEVIA.despattern = despattern;
                FrmLogin frmLogin = new FrmLogin();
                frmLogin.ShowDialog();
                if (frmLogin.IsLogined)
                {
                    // Only a successful login reaches the service call. Action code 4 is the same
                    // code QueryData stores in Xuly0 for replacing.
                    CALMEVIA.CALMEVIA.ProcessEI(4, DsTrans, Type_HD);
                }
                ReLoadBtnDetail();
            }
        }

        /// <summary>
        /// Rebinds both grids to the current DsTrans views and rebuilds the master summaries. It
        /// enables toolbar Items[2] when master rows exist but never disables it; ReLoadBtnDetail
        /// does both.
        /// </summary>
        static void reload()
        {
            oBrowse.frmBrw.oBrowse.DataSource = DsTrans.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = DsTrans.Tables[1].DefaultView;

            oBrowse.ObrowseView = DsTrans.Tables[0].DefaultView;
            // The old summary definitions are cleared first so UpdateSumaryFields does not add
            // duplicates.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();            
            var findName = oBrowse.frmBrw.ToolBar.FindName("tbListHDDT");
            if (findName != null)
            {
                tb = findName as ToolBar;
                if(DsTrans.Tables[0].Rows.Count > 0)
                {
                    Button btnTaxs = tb.Items[2] as Button;
                    btnTaxs.IsEnabled = true;
                }                
            }
        }

        /// <summary>
        /// Handler for action 3. It commits the pending edit and hands all of DsTrans to CALMEVIA
        /// with code 3, with no lock-date check and no login.
        /// </summary>
        static void oBrowse_SHIFT_A(object sender, EventArgs e)
        {
            if ( oBrowse.DataGrid.ActiveCell != null ) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if ( oBrowse.DataGrid.ActiveRecord != null ) ( oBrowse.DataGrid.ActiveRecord as DataRecord ).Update();
            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;
            CALMEVIA.CALMEVIA.ProcessEI(3, DsTrans, Type_HD);
            ReLoadBtnDetail();
        }

        /// <summary>
        /// Handler for action 2. The CALMEVIA call runs between FInvoice.StartLog and StopLog, so
        /// its trace goes to Released.log.
        /// </summary>
        static void oBrowse_SHIFT_R(object sender, EventArgs e)
        {
            FA11Einvoice.FInvoice.StartLog("Released.log");
            if ( oBrowse.DataGrid.ActiveCell != null ) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if ( oBrowse.DataGrid.ActiveRecord != null ) ( oBrowse.DataGrid.ActiveRecord as DataRecord ).Update();

            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;
            // Code 2 matches Xuly0 for xuLy[0] "1". The selection is left for CALMEVIA to read
            // from the tag column.
            CALMEVIA.CALMEVIA.ProcessEI(2, DsTrans, Type_HD);
            ReLoadBtnDetail();
            FA11Einvoice.FInvoice.StopLog();
        }

        /// <summary>
        /// Same loop as check_CT_KS_tt, but it tests each tagged row's own ngay_ct instead of a
        /// linked dmhdtt date, so it needs no extra query.
        /// </summary>
        static bool check_CT_KS(DataSet ds)
        {
            bool _isRecord = false;
            var tags = ds.Tables[0].Select().Where(x => bool.Parse(x["tag"].ToString())).ToList();
            if (tags.Count > 0)
            {
                foreach (DataRow drTag in tags)
                {
                    // DateTime.Parse uses the current culture. A row whose ngay_ct text does not
                    // parse throws, and nothing here catches it.
                    var ngay_ct = DateTime.Parse(drTag["ngay_ct"].ToString().Trim());
                    if (!LorlaNor.SysFunc.CheckValidNgayKs(SysObj, ngay_ct, drTag["ma_ct"].ToString().Trim()))
                    {
                        _isRecord = true;
                        break;
                    }
                    if ( !LorlaNor.SysFunc.CheckValidNgayKs( SysObj, ngay_ct ) ) {
                        _isRecord = true;
                        break;
                    }
                }
            }
            return _isRecord;
        }

        /// <summary>
        /// Handler for cancelling. It refuses when any tagged row falls in a locked period,
        /// otherwise asks for login and passes code 9 to CALMEVIA.
        /// </summary>
        static void oBrowse_SHIFT_C(object sender, EventArgs e)
        {
            if ( oBrowse.DataGrid.ActiveCell != null ) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if ( oBrowse.DataGrid.ActiveRecord != null ) ( oBrowse.DataGrid.ActiveRecord as DataRecord ).Update();

            // The check runs before the login prompt, so a locked period never asks for
            // credentials.
            if (check_CT_KS(DsTrans))
            {
                ExMessageBox.Show(1610, SysObj, "Dữ liệu đã khóa sổ, không được hủy hóa đơn?", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Question);
                return;
            }
            else
            {
                CALMEVIA.CALMEVIA.pattern = pattern;
                CALMEVIA.CALMEVIA.serial = serial;
                CALMEVIA.CALMEVIA.despattern = despattern;
                FrmLogin frmLogin = new FrmLogin();
                frmLogin.ShowDialog();
                if (frmLogin.IsLogined)
                {
                    CALMEVIA.CALMEVIA.ProcessEI(9, DsTrans, Type_HD);
                }
                ReLoadBtnDetail();
            }
        }

        /// <summary>
        /// Opens the detail lines of the active master record in a separate read-only FormBrowse,
        /// using the layout of that record's own voucher code. After the window closes, it rereads
        /// isrecieve_mail from the record's header table into the grid cell.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            string stt_rec_F5 = "";
            string BrowseFields = "";
            string so_ct = "";
            // Without an active record there is nothing to show.
            if (oBrowse.ActiveRecord == null) return;
            // When stt_rec is null, stt_rec_F5 stays empty. The filter below then matches only
            // detail rows whose stt_rec is an empty string, so usually no window opens.
            if (oBrowse.ActiveRecord.Cells["stt_rec"].Value != null)
            {
                stt_rec_F5 = oBrowse.ActiveRecord.Cells["stt_rec"].Value.ToString().Trim();
                so_ct = oBrowse.ActiveRecord.Cells["so_ct_hddt"].Value.ToString().Trim();
            }
            // Command_strbrw is reloaded for the active record's code, which also changes the
            // sp_post that Post reads later.
            Command_strbrw = SysFunc.GetStringBrowse(SysObj, oBrowse.ActiveRecord.Cells["ma_ct"].Value.ToString().Trim(), Menu_Id, strLan);
            if (int.Parse(((Infragistics.Windows.Editors.ValueEditor)_frmLoc.cbMauBaoCao2).Value.ToString()) == 0)
                if (M_LAN.Equals("V")) BrowseFields = Command_strbrw["Vbrowse1"].ToString().Trim().Split('|')[1]; else BrowseFields = Command_strbrw["Ebrowse1"].ToString().Trim().Split('|')[1];
            else
                if (M_LAN.Equals("V")) BrowseFields = Command_strbrw["Vbrowse2"].ToString().Trim().Split('|')[1]; else BrowseFields = Command_strbrw["Ebrowse2"].ToString().Trim().Split('|')[1];

            // Filters a copy of the detail table, so the main detail grid is not touched.
            DataTable tbDetail = DsTrans.Tables[1].Copy();
            var rows = from b in tbDetail.AsEnumerable() where b.Field<string>("stt_rec") == stt_rec_F5 select b;
            DataView dataview = rows.AsDataView();
            tbDetail = new DataTable();
            tbDetail = dataview.ToTable();

            try
            {
                // The window and the mail refresh happen only when the record has detail lines.
                if (tbDetail != null && tbDetail.Rows.Count > 0)
                {
                    FormBrowse oBrowseCt = new FormBrowse();
                    oBrowseCt = new FormBrowse(SysObj, tbDetail.DefaultView, BrowseFields);
                    oBrowseCt.frmBrw.EscToClose = true;
                    oBrowseCt.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowseCt.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiết hóa đơn " : "Detail of invoice ") + so_ct);
                    oBrowseCt.frmBrw.LanguageID = "ELDELOR_hddt_2";
                    oBrowseCt.ShowDialog();

                    // dmct.m_phdbf gives the header table name of the voucher code. Rows[0]
                    // requires the code to exist in dmct.
                    SqlCommand command_phdbf = new SqlCommand("SELECT m_phdbf FROM dmct WHERE ma_ct=@ma_ct");
                    command_phdbf.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = oBrowse.ActiveRecord.Cells["ma_ct"].Value.ToString().Trim();
                    string phName = SysObj.ExcuteReader(command_phdbf).Tables[0].Rows[0]["m_phdbf"].ToString().Trim();
                    SqlCommand command_receive = new SqlCommand("SELECT isrecieve_mail FROM " + phName + " WHERE stt_rec=@stt_rec");
                    command_receive.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_F5;
                    DataTable tblMaster = SysObj.ExcuteReader(command_receive).Tables[0];
                    // "0" becomes false and any other value, including an empty one, becomes true.
                    oBrowse.ActiveRecord.Cells["isrecieve_mail_hddt"].Value = tblMaster.Rows[0]["isrecieve_mail"].ToString().Trim().Equals("0") ? false : true;
                }

            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Ctrl+R refresh. It re-runs QueryData without a first load, so M_MA_CT, M_MA_QS, pattern
        /// and serial keep their first-load values.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // An empty code box falls back to the form's ma_ct_filter.
            string _ma_ct = _frmLoc.txtMaCT.Text.Trim();
            QueryData(false, _frmLoc.xuly, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _frmLoc.filter, string.IsNullOrEmpty(_ma_ct) ? _frmLoc.ma_ct_filter : _ma_ct, int.Parse(((Infragistics.Windows.Editors.ValueEditor)_frmLoc.cbMauBaoCao2).Value.ToString()), _frmLoc.txtma_qs.Text.Trim());
            ReLoadBtnDetail();
        }

        /// <summary>
        /// Enables toolbar Items[2] when master rows remain and disables it when the list is empty.
        /// Callers run it after each action because processed rows are removed.
        /// </summary>
        public static void ReLoadBtnDetail()
        {
            var findName = oBrowse.frmBrw.ToolBar.FindName("tbListHDDT");
            if (findName != null)
            {
                tb = findName as ToolBar;
                int count = DsTrans.Tables[0].Rows.Count;
                Button btnTaxs = tb.Items[2] as Button;
                if (count == 0) btnTaxs.IsEnabled = false; else btnTaxs.IsEnabled = true;
            }
        }


        /// <summary>
        /// Preview handler (wired only for EInfo.Partner 4). It sends the stored action code Xuly0
        /// with the extra true argument, without lock checks or login.
        /// </summary>
        static void oBrowse_SHIFT_V(object sender, EventArgs e)
        {
            if ( oBrowse.DataGrid.ActiveCell != null ) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if ( oBrowse.DataGrid.ActiveRecord != null ) ( oBrowse.DataGrid.ActiveRecord as DataRecord ).Update();
            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;
            CALMEVIA.CALMEVIA.ProcessEI(Xuly0, DsTrans, Type_HD, true);
        }

        #region Hàm xử lý HDDT ----------------------------------------------------------------
        
        /// <summary>
        /// Returns false when a published record with the same so_seri is dated after _ngay_ct, so
        /// invoices cannot be issued out of date order. This applies only when M_KT_NGAY_HDDT is 1;
        /// otherwise it is always true.
        /// </summary>
        private static bool isDateHDDT(string _so_seri, string _ngay_ct)
        {
            if (M_KT_NGAY_HDDT == 1)
            {
                // The two lists pair by position: HDA with PH81, HD1 with PH21, PXF with PH86 and
                // HD7 with PH27. Each pair becomes one SELECT, and the label goes into the second
                // column.
                string BrowseFieldArr = "HDA;HD1;PXF;HD7";
                string BrowseFields = "PH81;PH21;PH86;PH27";
                string[] _arr = BrowseFields.Split(';');
                string[] _fArr = BrowseFieldArr.Split(';');
                string command = string.Empty;

                for (int i = 0; i < _arr.Count(); i++)
                {
                    // A record counts as published when tinh_trang_hddt is not 0 and pattern,
                    // serial and number are all filled. @ngay_ct is read as style 103 (dd/mm/yyyy)
                    // and both sides are compared as style 111 yyyy/mm/dd text, which sorts the
                    // same way as the dates.
                    command += string.Format(@"SELECT TOP 1 stt_rec,'{0}' FROM {1} 
                                               WHERE so_seri=@so_seri 
                                               AND tinh_trang_hddt<>0 
                                               AND ISNULL(mau_hddt,'')<>'' 
                                               AND ISNULL(so_seri_hddt,'')<>'' 
                                               AND ISNULL(so_ct_hddt,'')<>'' 
                                               AND convert(varchar,ngay_ct,111) > CONVERT(VARCHAR,CONVERT(SMALLDATETIME,@ngay_ct,103),111)", _fArr[i].ToString() + " - " + _arr[i].ToString(), _arr[i].ToString());
                    // UNION ALL joins the parts without removing duplicates, because any single
                    // row is enough to fail the check.
                    if (i < _arr.Count() - 1)
                        command += "\n\t UNION ALL \n";
                }
                SqlCommand cmd2 = new SqlCommand(command);
                cmd2.Parameters.Add("@so_seri", SqlDbType.VarChar).Value = _so_seri;
                cmd2.Parameters.Add("@ngay_ct", SqlDbType.VarChar).Value = _ngay_ct;
                DataSet ds2 = SysObj.ExcuteReader(cmd2);
                // Only the row count matters. One later-dated published record in any of the four
                // tables blocks the call.
                if (ds2.Tables[0].Rows.Count > 0) return false;
            }
            return true;
        }

        /// <summary>
        /// Validates the tagged rows for action st and runs HDDT for each accepted row. Each
        /// success is removed from the grid through dropRow. st 20 is a preview that replays Xuly0,
        /// and only for EInfo.Partner 4.
        /// </summary>
        static void ProcessEI(int st)
        {
            chekacc = true;
            try
            {
                // Each call starts as a real run; only the st 20 branch switches preview on.
                EInfo.IsPreview = 0;
                if (st == 20)
                {
                    if (EInfo.Partner != 4) return;
                    EInfo.IsPreview = 1;
                    st = Xuly0;
                }

                // Commits an unfinished checkbox edit so the tag=1 filter sees it.
                if ( oBrowse.DataGrid.ActiveCell != null ) oBrowse.DataGrid.ActiveCell.EndEditMode();
                if ( oBrowse.DataGrid.ActiveRecord != null ) ( oBrowse.DataGrid.ActiveRecord as DataRecord ).Update();

                // The tagged rows keep the DsTrans master order, which is sorted by ngay_ct and
                // so_ct.
                DataTable dt = DsTrans.Tables[0].Copy();
                dt.DefaultView.RowFilter = "tag=1";
                dt = dt.DefaultView.ToTable();
                DataRow[] arr_muti = dt.Select();
                int count_arr_muti = arr_muti.Count();
                // Publishing with nothing tagged stops here. Actions 3, 4 and 9 have their own
                // empty checks below.
                if (st == 2 && count_arr_muti == 0)
                {
                    ExMessageBox.Show(3050, SysObj, "Chọn hóa đơn trước khi phát hành!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // For every action except cancel, the first tagged so_ct must follow the last
                // so_ct_hddt stored in dmscthddt for this pattern and serial. With a last number
                // of 41 and a first tagged number of 43, the user is asked, and the prompt shows
                // 41 padded to "0000041".
                int _so_ct = 0;
                if (dt.Rows.Count > 0 && st != 9)
                {
                    // int.Parse requires a numeric so_ct; any other value throws into the catch
                    // below.
                    _so_ct = int.Parse(dt.Rows[0]["so_ct"].ToString());

                    SqlCommand cmdSoHD = new SqlCommand("SELECT so_ct_hddt from dmscthddt WHERE mau_hddt = @mau_hddt and so_seri_hddt = @so_seri_hddt");
                    cmdSoHD.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = pattern;
                    cmdSoHD.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = serial;
                    DataSet dsSoHD = SysObj.ExcuteReader(cmdSoHD);
                    if (dsSoHD.Tables.Count > 0 && dsSoHD.Tables[0].Rows.Count > 0)
                    {
                        int _last_so_ct = int.Parse(dsSoHD.Tables[0].Rows[0]["so_ct_hddt"].ToString());
                        if (_so_ct != _last_so_ct + 1)
                        {
                            if (ExMessageBox.Show(31, SysObj, "Số hóa đơn không liên tục, mẫu số [" + pattern + "], ký hiệu [" + serial + "] có số cuối cùng là [" + _last_so_ct.ToString().PadLeft(7, '0') + "]. Có chắc chắn phát hành hóa đơn?", "Ledger Suite", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                        }
                    }
                }
                // process
                switch (st)
                {
                    // Tagged numbers must also follow each other. For 43, 44 and 46 the prompt
                    // appears at 46. After Yes, _so_ct moves to 46, so each later gap prompts
                    // again.
                    case 2:
                        if (dt.Rows.Count > 0)
                        {
                            for (int i = 1; i < dt.Rows.Count; i++)
                            {
                                int __so_ct = int.Parse(dt.Rows[i]["so_ct"].ToString());
                                if (__so_ct != _so_ct + 1)
                                {
                                    if (ExMessageBox.Show(30, SysObj, "Các hóa đơn đã chọn không liên tục, có chắc chắn phát hành hóa đơn?", "Ledger Suite", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                                }
                                _so_ct = __so_ct;
                            }
                        }

                        // Continues only when the user confirms with OK.
                        if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", "Ledger Suite", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                        {
                            // With "0", HDDT is called only while chekacc is still true, so the
                            // first failed row stops the rest. With "1", HDDT is called for every
                            // row. Both branches remove a row only after that row succeeds.
                            switch (M_SD_TOKEN)
                            {
                                case "0":
                                    bool isDateHD = true;
                                    string p_ngay_ct = string.Empty;
                                    for (int i = 0; i < dt.Rows.Count; i++)
                                    {
                                        string p_so_seri = dt.Rows[i]["so_seri"].ToString().Trim();
                                        // The first 10 characters of ngay_ct's text are passed as
                                        // the date. isDateHDDT needs them in day/month/year order.
                                        p_ngay_ct = dt.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                        if (!isDateHDDT(p_so_seri, p_ngay_ct))
                                        {
                                            isDateHD = false;
                                            break;
                                        }
                                        // Rows before a failing date check have already been sent
                                        // and removed, because the check runs row by row inside
                                        // the loop.
                                        if (chekacc) HDDT(dt.Rows[i]["stt_rec"].ToString(), st, null);
                                        if (chekacc) dropRow(dt.Rows[i]["stt_rec"].ToString());
                                    }
                                    if (!isDateHD)
                                    {
                                        ExMessageBox.Show(3151, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                        return;
                                    }
                                    break;

                                // Outside preview, a certificate is required. Cancelling the
                                // certificate choice returns before any row is sent.
                                case "1":
                                    X509Certificate2 chung_thuc = null;
                                    if (EInfo.IsPreview != 1)
                                    {
                                        chung_thuc = FA11Einvoice.EInvoice.GetCertificate();
                                        if (chung_thuc == null)
                                            return;
                                    }
                                    isDateHD = true;
                                    p_ngay_ct = string.Empty;
                                    for (int i = 0; i < dt.Rows.Count; i++)
                                    {
                                        string p_so_seri = dt.Rows[i]["so_seri"].ToString().Trim();
                                        p_ngay_ct = dt.Rows[i]["ngay_ct"].ToString().Trim().Substring(0, 10);
                                        if (!isDateHDDT(p_so_seri, p_ngay_ct))
                                        {
                                            isDateHD = false;
                                            break;
                                        }
                                        HDDT(dt.Rows[i]["stt_rec"].ToString(), st, chung_thuc);
                                        if (chekacc) dropRow(dt.Rows[i]["stt_rec"].ToString());
                                    }
                                    if (!isDateHD)
                                    {
                                        ExMessageBox.Show(3151, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                        return;
                                    }
                                    break;
                            }
                            // The completion message appears only when chekacc is still true after
                            // the last row.
                            if (chekacc) ExMessageBox.Show(3070, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                        }
                        break;

                    // Adjusting takes exactly one tagged record, which must pass the date check
                    // and the confirmation. The rest depends on M_MA_CT: only HD7 and HD4 are
                    // handled, and any other code sends nothing.
                    case 3:
                        if (count_arr_muti == 0)
                        {
                            ExMessageBox.Show(3055, SysObj, "Chọn hóa đơn trước khi điều chỉnh!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        if (count_arr_muti > 1)
                        {
                            ExMessageBox.Show(3060, SysObj, "Điều chỉnh hóa đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        string p_so_seri1 = dt.DefaultView[0]["so_seri"].ToString().Trim();
                        string p_ngay_ct1 = dt.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                        if (!isDateHDDT(p_so_seri1, p_ngay_ct1))
                        {
                            ExMessageBox.Show(3151, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }

                        if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", "Ledger Suite", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                        {
                            // HD7 reads its original record through GetHdInfor. Only originals
                            // whose tinh_trang_hddt is 2 or 3 may be adjusted, and tbdctt keeps
                            // that row for HDDT.
                            switch (M_MA_CT) {
                                case "HD7":
                                    sttDieuChinh = dt.DefaultView[0]["stt_rec_dc"].ToString();
                                    ma_ctDieuChinh = dt.DefaultView[0]["ma_ct_dc"].ToString();
                                    tbdctt = new DataTable();
                                    SqlCommand cmdMt = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                    cmdMt.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ctDieuChinh;
                                    cmdMt.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                                    DataSet dsMt = SysObj.ExcuteReader(cmdMt);
                                    if (dsMt.Tables.Count > 0)
                                    {
                                        if (dsMt.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2")
                                            || dsMt.Tables[0].DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3"))
                                        {
                                            tbdctt = dsMt.Tables[0];
                                            switch (M_SD_TOKEN)
                                            {
                                                case "0":
                                                    HDDT(dt.DefaultView[0]["stt_rec"].ToString(), st, null);
                                                    break;
                                                case "1":
                                                    X509Certificate2 chung_thuc = FA11Einvoice.EInvoice.GetCertificate();
                                                    if (chung_thuc == null) return;
                                                    HDDT(dt.DefaultView[0]["stt_rec"].ToString(), st, chung_thuc);
                                                    break;
                                            }
                                            if (chekacc)
                                            {
                                                dropRow(dt.DefaultView[0]["stt_rec"].ToString());
                                                ExMessageBox.Show(3090, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            }
                                        } else
                                        {
                                            // The message shows the original's so_ct_hddt when
                                            // tbdctt has one, otherwise the tagged record's own
                                            // so_ct.
                                            string so_ct = (tbdctt != null && tbdctt.Rows.Count > 0 && tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty) ? tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() : dt.DefaultView[0]["so_ct"].ToString().Trim();
                                            ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + so_ct + "] không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            return;
                                        }
                                        
                                    } else
                                    {
                                        string so_ct = (tbdctt != null && tbdctt.Rows.Count > 0 && tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() != string.Empty) ? tbdctt.DefaultView[0]["so_ct_hddt"].ToString().Trim() : dt.DefaultView[0]["so_ct"].ToString().Trim();
                                        ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + so_ct + "] không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        return;
                                    }
                                    break;
                                // HD4 takes its original from the record's first detail line.
                                // stt_rec_hdb, ngay_hdb and so_hdb must all be filled, and
                                // checkIsAdjust (with ma_ct HD1) must return the original with
                                // tinh_trang_hddt 2 or 3.
                                case "HD4":
                                    // The detail lines are filtered on a copy, so the grid's
                                    // detail view is not filtered.
                                    DataTable dtDetailPH = DsTrans.Tables[1].Copy();
                                    dtDetailPH.DefaultView.RowFilter = "stt_rec='" + dt.DefaultView[0]["stt_rec"] + "'";
                                    dtDetailPH = dtDetailPH.DefaultView.ToTable();
                                    string so_ct_tao_bb_cu = "";
                                    if (dtDetailPH.Rows.Count > 0)
                                    {
                                        stt_rec_hdb = dtDetailPH.DefaultView[0]["stt_rec_hdb"].ToString();
                                        if (stt_rec_hdb != string.Empty && dtDetailPH.DefaultView[0]["ngay_hdb"].ToString() != string.Empty && dtDetailPH.DefaultView[0]["so_hdb"].ToString() != string.Empty)
                                        {
                                            // This replaces the shared cmd with a stored-procedure
                                            // call.
                                            cmd = new SqlCommand("checkIsAdjust");
                                            cmd.CommandType = CommandType.StoredProcedure;
                                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                                            if (M_MA_CT == "HD4") cmd.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = "HD1";
                                            var tbl_ct = SysObj.ExcuteReader(cmd).Tables[0];
                                            if (tbl_ct.Rows.Count > 0)
                                            {
                                                // The same 2-or-3 status rule as HD7. sttDieuChinh
                                                // and ma_ctDieuChinh record the original for the
                                                // status update after success.
                                                if (tbl_ct.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("2")
                                                || tbl_ct.DefaultView[0]["tinh_trang_hddt"].ToString().Equals("3"))
                                                {
                                                    sttDieuChinh = tbl_ct.DefaultView[0]["stt_rec"].ToString();
                                                    ma_ctDieuChinh = tbl_ct.DefaultView[0]["ma_ct"].ToString();
                                                    {
                                                        switch (M_SD_TOKEN)
                                                        {
                                                            case "0":
                                                                HDDT(dt.DefaultView[0]["stt_rec"].ToString(), st, null);
                                                                break;
                                                            case "1":
                                                                X509Certificate2 chung_thuc = FA11Einvoice.EInvoice.GetCertificate();
                                                                if (chung_thuc == null) return;
                                                                HDDT(dt.DefaultView[0]["stt_rec"].ToString(), st, chung_thuc);
                                                                break;
                                                        }
                                                        if (chekacc)
                                                        {
                                                            dropRow(dt.DefaultView[0]["stt_rec"].ToString());
                                                            ExMessageBox.Show(3090, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // The message names the original by its so_ct_hddt,
                                                    // or by its so_ct when that is empty.
                                                    so_ct_tao_bb_cu = (tbl_ct.DefaultView[0]["so_ct_hddt"].ToString().Trim() == string.Empty) ? tbl_ct.DefaultView[0]["so_ct"].ToString().Trim() : tbl_ct.DefaultView[0]["so_ct_hddt"].ToString().Trim();
                                                    ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + so_ct_tao_bb_cu + "] không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                                    return;
                                                }
                                            }
                                        } else
                                        {
                                            so_ct_tao_bb_cu = dt.DefaultView[0]["so_ct"].ToString().Trim();
                                            ExMessageBox.Show(3291, SysObj, "Qui trình điều chỉnh của hóa đơn số [" + so_ct_tao_bb_cu + "] không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                            return;
                                        }
                                    }
                                    break;
                            }
                        }
                        break;

                    // Replacing needs exactly one tagged record and a passing date check, then a
                    // login and a confirmation, in that order, before HDDT.
                    case 4:
                        if (count_arr_muti == 0)
                        {
                            ExMessageBox.Show(4112, SysObj, "Chọn hóa đơn trước khi thay thế!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        if (count_arr_muti > 1)
                        {
                            ExMessageBox.Show(4113, SysObj, "Thay thế đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }

                        string p_so_seri2 = dt.DefaultView[0]["so_seri"].ToString().Trim();
                        string p_ngay_ct2 = dt.DefaultView[0]["ngay_ct"].ToString().Trim().Substring(0, 10);
                        if (!isDateHDDT(p_so_seri2, p_ngay_ct2))
                        {
                            ExMessageBox.Show(3151, SysObj, "Không phát hành được, ngày của hóa đơn nhỏ hơn ngày hóa đơn đã được phát hành trước đó!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }

                        FrmLogin frmLogin = new FrmLogin();
                        frmLogin.ShowDialog();
                        if (frmLogin.IsLogined)
                        {
                            if (ExMessageBox.Show(3012, SysObj, "Hệ thống sẽ xác thực các hóa đơn đang được chọn[" + despattern + "], bạn có chắc chắn thực hiện không?", "Ledger Suite", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                            {
                                switch (M_SD_TOKEN)
                                {
                                    case "0":
                                        HDDT(dt.DefaultView[0]["stt_rec"].ToString(), st, null);
                                        break;
                                    case "1":
                                        X509Certificate2 chung_thuc = FA11Einvoice.EInvoice.GetCertificate();
                                        if (chung_thuc == null) return;
                                        HDDT(dt.DefaultView[0]["stt_rec"].ToString(), st, chung_thuc);
                                        break;
                                }
                                if (chekacc)
                                {
                                    dropRow(dt.DefaultView[0]["stt_rec"].ToString());
                                    ExMessageBox.Show(3070, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                            }
                        }
                        break;

                    // Cancelling needs exactly one tagged record whose payment allocation check is
                    // not 1. HDDT is called without a certificate and asks for the login itself.
                    case 9:
                        if (count_arr_muti == 0)
                        {
                            ExMessageBox.Show(4190, SysObj, "Chọn hóa đơn trước khi hủy!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        if (count_arr_muti > 1)
                        {
                            ExMessageBox.Show(4191, SysObj, "Hủy hóa đơn điện tử mỗi lần chỉ được chọn 1 bản ghi!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        // CheckPhanBo returns 1 when payment documents already reference the
                        // record, and then cancelling is refused.
                        if (CheckPhanBo(dt.DefaultView[0]["stt_rec"].ToString().Trim()) == 1)
                        {
                            ExMessageBox.Show(3153, SysObj, "Không thể hủy, đã có chứng từ thanh toán cho hoá đơn này!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }
                        HDDT(dt.DefaultView[0]["stt_rec"].ToString(), st, null);
                        if (chekacc)
                        {
                            dropRow(dt.DefaultView[0]["stt_rec"].ToString());
                            ExMessageBox.Show(3070, SysObj, "Chương trình đã thực hiện xong!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                        break;
                }
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Sends one DsTrans record to the invoice service for action st (2 publish, 3 adjust, 4
        /// replace, 9 cancel, as routed by ProcessEI). It builds Master and detail tables,
        /// customizes and reshapes them for the service, calls the matching FA11Einvoice.EInvoice
        /// method and writes the results back. A non-empty Tables[0] in the reply means an error
        /// whose text is in column 1; Tables[1] row 0 holds the returned values. chekacc reports
        /// the outcome.
        /// </summary>
        static void HDDT(string stt_rec, int st, X509Certificate2 chung_thuc)
        {
            try
            {
                DataSet dsEnd = new DataSet();
                cmd = new SqlCommand();
                DataSet dsOut = new DataSet();
                DataTable dtReturn = new DataTable();
                // Without an account row nothing is sent and the caller sees chekacc false.
                if (dsInfor.Tables[0].Rows.Count == 0)
                {
                    chekacc = false;
                    return;
                }
                DataRow dr = dsInfor.Tables[0].Rows[0];
                // M_LINK_HDDT is read here as url_base3 and again for EInfo.urlFastService.
                string url_base3 = ((object)SysObj.GetSysVar("M_LINK_HDDT")).ToString().Trim();
                string proxy_server = ((object)SysObj.GetOption("M_PROXY_SERVER")).ToString().Trim();

                string user_module = dr["ten_tk"].ToString();
                string password_module = dr["mk_tk"].ToString();

                int dich_vu_hddt = int.Parse(dr["dich_vu_hddt"].ToString());
                string user_base3 = dr["ten_tk_hddt"].ToString();
                string password_base3 = dr["mk_tk_hddt"].ToString();
                string url_base1 = dr["url_hddt1"].ToString();
                string url_base2 = dr["url_hddt2"].ToString();
                string url_base4 = dr["url_hddt3"].ToString();
                // url_hddt2 and the M_LINK_HDDT system variable must both be set; either one empty
                // stops the call.
                if (url_base2 == string.Empty || url_base3 == string.Empty)
                {
                    ExMessageBox.Show(4133, SysObj, "Kiểm tra lại khai báo tài khoản kết nối hóa đơn điện tử!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    chekacc = false;
                    return;
                }
                string username_hddt = dr["user_hddt"].ToString();
                string password_hddt = dr["pass_hddt"].ToString();

                // EInfo is filled before the EInfo.Partner checks further down read it.
                EInfo.urlFastService = ((object)SysObj.GetSysVar("M_LINK_HDDT")).ToString().Trim();
                EInfo.proxyServer = ((object)SysObj.GetOption("M_PROXY_SERVER")).ToString().Trim();
                EInfo.Unit = M_DVCS;
                EInfo.Load(dsInfor);

                string stt_rec_hddt = string.Empty;
                int flag = 0;
                string lang = M_LAN;
                DataTable dtMaster = new DataTable("Master");
                dsEnd.Tables.Add(dtMaster);

                DataTable dtDetail = new DataTable("detail");
                dsEnd.Tables.Add(dtDetail);

                // Columns added without a type hold strings. Totals, rate, period and exchange
                // rate are decimals.
                dtMaster.Columns.Add("key");
                dtMaster.Columns.Add("stt_rec");
                dtMaster.Columns.Add("ma_kh");
                dtMaster.Columns.Add("ten_kh");
                dtMaster.Columns.Add("ten_kh_thue");
                dtMaster.Columns.Add("ong_ba");
                dtMaster.Columns.Add("ma_so_thue");
                dtMaster.Columns.Add("dia_chi");
                dtMaster.Columns.Add("dien_thoai");
                dtMaster.Columns.Add("e_mail");
                dtMaster.Columns.Add("ten_nh");
                dtMaster.Columns.Add("hinh_thuc_tt");
                dtMaster.Columns.Add("ht_tt0");
                dtMaster.Columns.Add("so_tk_nh");
                dtMaster.Columns.Add("tk_nh");
                dtMaster.Columns.Add("ngay_hd");
                dtMaster.Columns.Add("ngay_lct");
                dtMaster.Columns.Add("t_tt", typeof(decimal));
                dtMaster.Columns.Add("t_tien", typeof(decimal));
                dtMaster.Columns.Add("t_thue", typeof(decimal));
                dtMaster.Columns.Add("t_ck", typeof(decimal));
                dtMaster.Columns.Add("thue_suat", typeof(decimal));
                dtMaster.Columns.Add("ky", typeof(decimal));
                dtMaster.Columns.Add("t_tt_in_word");
                dtMaster.Columns.Add("dien_giai");
                dtMaster.Columns.Add("loai_hd");
                dtMaster.Columns.Add("mau_hddt");
                dtMaster.Columns.Add("so_seri_hddt");
                dtMaster.Columns.Add("so_ct_hddt");
                dtMaster.Columns.Add("fax");
                dtMaster.Columns.Add("ma_nt");
                dtMaster.Columns.Add("loai_kh");
                dtMaster.Columns.Add("user_name");
                dtMaster.Columns.Add("ma_tt");
                dtMaster.Columns.Add("ghi_chu0");
                dtMaster.Columns.Add("gc_thue");
                dtMaster.Columns.Add("ty_gia", typeof(decimal));
                // Cancel adds ghi_chu_huy. Adjust and replace add ghi_chu_dc and ngay_hddt0.
                if (st.Equals(9))
                    dtMaster.Columns.Add("ghi_chu_huy");
                if (st.Equals(4) || st.Equals(3))
                {
                    dtMaster.Columns.Add("ghi_chu_dc");
                    dtMaster.Columns.Add("ngay_hddt0");
                }

                // One detail row is built per source line, plus an optional discount line.
                dtDetail.Columns.Add("key");
                dtDetail.Columns.Add("stt_rec0");
                dtDetail.Columns.Add("ma_vt");
                dtDetail.Columns.Add("ten_vt");
                dtDetail.Columns.Add("dvt");
                dtDetail.Columns.Add("so_luong", typeof(decimal));
                dtDetail.Columns.Add("gia", typeof(decimal));
                dtDetail.Columns.Add("tien", typeof(decimal));
                dtDetail.Columns.Add("thue", typeof(decimal));
                dtDetail.Columns.Add("tl_ck", typeof(decimal));
                dtDetail.Columns.Add("ck", typeof(decimal));
                dtDetail.Columns.Add("km_ck", typeof(decimal)); 
                // Only HD1 and HD4 send a rate per line. Adjusting adds loai_dc, which
                // ColumnThaiSon later fills with -1.
                if (M_MA_CT.Equals("HD1") || M_MA_CT.Equals("HD4")) dtDetail.Columns.Add("thue_suati", typeof(decimal)); //DATA THUẾ CHI TIẾT
                if ( st.Equals( 3 ) ) dtDetail.Columns.Add( "loai_dc", typeof( int ) );

                // Tạo hóa đơn điện tử mới cho hóa đơn đang chọn
                DataSet dsTemp = new DataSet();
                // Works on a copy, so the row filters below and the HD4 ma_thue write do not
                // change the grid's data.
                dsTemp = DsTrans.Copy();

                DataTable tblBill = dsTemp.Tables[0];
                // The stt_rec value is placed inside quotes in the filter expression. Only this
                // record's master row remains.
                tblBill.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                tblBill = tblBill.DefaultView.ToTable();

                DataTable tblItem = dsTemp.Tables[1];
                string ma_nt2 = string.Empty;
                tblItem.DefaultView.RowFilter = "stt_rec= '" + stt_rec + "'";
                tblItem = tblItem.DefaultView.ToTable();

                string thue_suat_max = string.Empty;
                decimal max_thue_suat = 0;

                // dsTemp now holds just this record's master and detail rows, and DataCustomize
                // reads extra columns from it.
                dsTemp.Tables.Clear();
                dsTemp.Tables.Add(tblBill);
                dsTemp.Tables.Add(tblItem);
                int detailrows = tblItem.Rows.Count;
                if (detailrows > 0)
                {
                    for (int i = 0; i < detailrows; i++)
                    {
                        DataRow newrow = dtDetail.NewRow();
                        // HD1 tracks the highest line rate and its tax code. Because the test is
                        // >=, a tie goes to the later line, so rates 5, 10 and 10 pick the code of
                        // the third line.
                        if (M_MA_CT.Equals("HD1") && decimal.Parse(tblItem.Rows[i]["thue_suati"].ToString().Trim()) >= max_thue_suat)
                        {
                            max_thue_suat = decimal.Parse(tblItem.Rows[i]["thue_suati"].ToString().Trim());
                            thue_suat_max = tblItem.Rows[i]["ma_thue_i"].ToString().Trim();
                        }

                        if (M_MA_CT.Equals("HD1") || M_MA_CT.Equals("HD4"))
                        {
                            if (tblItem.Columns.Contains("thue_suati"))
                            {
                                if (!string.IsNullOrEmpty(tblItem.Rows[i]["thue_suati"].ToString().Trim()))
                                {
                                    // Lines with the untaxed code send a rate of -1 instead of
                                    // their stored rate.
                                    if (tblItem.Rows[i]["ma_thue_i"].ToString().Trim().Equals(M_KHONG_THUE))
                                        newrow["thue_suati"] = -1;
                                    else
                                    newrow["thue_suati"] = tblItem.Rows[i]["thue_suati"].ToString().Trim();
                                }
                            }
                            if (M_MA_CT.Equals("HD4")) tblBill.Rows[0]["ma_thue"] = tblItem.Rows[i]["ma_thue_i"];
                        }

                        if (tblItem.Columns.Contains("ma_vt"))
                        {
                            if (!string.IsNullOrEmpty(tblItem.Rows[i]["ma_vt"].ToString().Trim())) newrow["ma_vt"] = tblItem.Rows[i]["ma_vt"].ToString().Trim();
                            else newrow["ma_vt"] = newrow["stt_rec0"];
                        }
                        // The line tax is copied only when the source value is not empty.
                        if (tblItem.Columns.Contains("thue"))
                        {
                            if (!string.IsNullOrEmpty(tblItem.Rows[i]["thue"].ToString().Trim())) newrow["thue"] = tblItem.Rows[i]["thue"].ToString().Trim();
                        }
                        // HDA, PXF and HD7 name the line from ten_vt. Every other code uses the
                        // dien_giaii description.
                        if (M_MA_CT.Equals("HDA") || M_MA_CT.Equals("PXF") || M_MA_CT.Equals("HD7")) newrow["ten_vt"] = tblItem.Rows[i]["ten_vt"].ToString().Trim();
                        else newrow["ten_vt"] = tblItem.Rows[i]["dien_giaii"].ToString().Trim();

                        // Codes other than HD4 copy unit, quantity, price, amount and discounts.
                        // Empty values become 0.
                        if(!M_MA_CT.Equals("HD4"))
                        {
                            newrow["dvt"] = tblItem.Rows[i]["dvt"].ToString().Trim();
                            newrow["key"] = tblItem.Rows[i]["stt_rec"].ToString().Trim();
                            newrow["stt_rec0"] = tblItem.Rows[i]["stt_rec0"].ToString().Trim();

                            newrow["so_luong"] = 0;
                            if (!string.IsNullOrEmpty(tblItem.Rows[i]["so_luong"].ToString().Trim()))
                                newrow["so_luong"] = decimal.Parse(tblItem.Rows[i]["so_luong"].ToString().Trim());

                            newrow["gia"] = 0;
                            // gia2 is used instead of gia whenever the column exists, even when
                            // its value is empty, and then the price stays 0.
                            if (tblItem.Columns.Contains("gia2"))
                            {
                                if (!string.IsNullOrEmpty(tblItem.Rows[i]["gia2"].ToString().Trim()))
                                    newrow["gia"] = decimal.Parse(tblItem.Rows[i]["gia2"].ToString().Trim());
                            } else
                            {
                                if (!string.IsNullOrEmpty(tblItem.Rows[i]["gia"].ToString().Trim()))
                                    newrow["gia"] = decimal.Parse(tblItem.Rows[i]["gia"].ToString().Trim());
                            }

                            newrow["tien"] = 0;
                            // Same rule for the amount: tien2 is preferred over tien when the
                            // column exists.
                            if (tblItem.Columns.Contains("tien2"))
                            {
                                if (!string.IsNullOrEmpty(tblItem.Rows[i]["tien2"].ToString().Trim()))
                                    newrow["tien"] = decimal.Parse(tblItem.Rows[i]["tien2"].ToString().Trim());
                            } else
                            {
                                if (!string.IsNullOrEmpty(tblItem.Rows[i]["tien"].ToString().Trim()))
                                    newrow["tien"] = decimal.Parse(tblItem.Rows[i]["tien"].ToString().Trim());
                            }


                            // tl_ck, ck and km_ck default to 0 and are copied only when the source
                            // has the column and a value.
                            newrow["tl_ck"] = 0;
                            if (tblItem.Columns.Contains("tl_ck"))
                            {
                                if (!string.IsNullOrEmpty(tblItem.Rows[i]["tl_ck"].ToString().Trim()))
                                    newrow["tl_ck"] = decimal.Parse(tblItem.Rows[i]["tl_ck"].ToString().Trim());
                            }

                            newrow["ck"] = 0;
                            if (tblItem.Columns.Contains("ck"))
                            {
                                if (!string.IsNullOrEmpty(tblItem.Rows[i]["ck"].ToString().Trim()))
                                    newrow["ck"] = decimal.Parse(tblItem.Rows[i]["ck"].ToString().Trim());
                            }
                            newrow["km_ck"] = 0;
                            if (tblItem.Columns.Contains("km_ck"))
                            {
                                if (!string.IsNullOrEmpty(tblItem.Rows[i]["km_ck"].ToString().Trim()))
                                    newrow["km_ck"] = decimal.Parse(tblItem.Rows[i]["km_ck"].ToString().Trim());
                            }
                        } else
                        {
                            newrow["dvt"] = string.Empty;
                            newrow["key"] = tblItem.Rows[i]["stt_rec"].ToString().Trim();
                            newrow["stt_rec0"] = tblItem.Rows[i]["stt_rec0"].ToString().Trim();

                            newrow["so_luong"] = 0;
                            newrow["gia"] = 0;
                            if (!string.IsNullOrEmpty(tblItem.Rows[i]["tien2"].ToString().Trim()))
                                newrow["tien"] = decimal.Parse(tblItem.Rows[i]["tien2"].ToString().Trim());
                            else
                                newrow["tien"] = 0;
                        }
                        
                        dtDetail.Rows.Add(newrow);
                    }
                    // A discount line is added for every service except 2, when the master t_ck is
                    // filled and non-zero, and when the service is 1 or M_THEM_CK_HDDT is "1". The
                    // line has the text "Chiết khấu", the amount t_ck and the key of the first
                    // detail line.
                    if (!(dich_vu_hddt == 2))
                        if (tblBill.Columns.Contains("t_ck"))
                            if (!string.IsNullOrEmpty(tblBill.Rows[0]["t_ck"].ToString().Trim())) 
                            {
                                decimal t_ck = decimal.Parse(tblBill.Rows[0]["t_ck"].ToString().Trim());
                                decimal t_ck_nt = 0;
                                if (tblItem.Columns.Contains("ck_nt")) Convert.ToDecimal(tblItem.DefaultView[0]["ck_nt"]);
                                if (dich_vu_hddt == 1 || M_THEM_CK_HDDT == "1")
                                {
                                    if (t_ck != 0 || t_ck_nt != 0)
                                    {
                                        DataRow newrow = dtDetail.NewRow();
                                        newrow["ten_vt"] = "Chiết khấu";
                                        newrow["key"] = tblItem.DefaultView[0]["stt_rec"].ToString().Trim();
                                        newrow["tien"] = t_ck;
                                        dtDetail.Rows.Add(newrow);
                                    }
                                }
                            }
                        
                }
                // Builds the single Master row from the filtered source row.
                if (tblBill.Rows.Count > 0)
                {
                    DataRow newrowMaster = dtMaster.NewRow();
                    ma_nt2 = tblBill.Rows[0]["ma_nt"].ToString().Trim();

                    newrowMaster["key"] = tblBill.Rows[0]["stt_rec"].ToString().Trim();
                    newrowMaster["stt_rec"] = tblBill.Rows[0]["stt_rec"].ToString().Trim();
                    newrowMaster["ma_kh"] = tblBill.Rows[0]["ma_kh"].ToString().Trim();
                    newrowMaster["ong_ba"] = tblBill.Rows[0]["ong_ba"].ToString().Trim();
                    // HD7 takes the buyer's name, tax number and address from its _dc columns.
                    newrowMaster["ten_kh"] = M_MA_CT.Equals("HD7") ? tblBill.Rows[0]["ten_kh_dc"].ToString().Trim() : tblBill.Rows[0]["ten_kh"].ToString().Trim();
                    // ten_kh_thue comes from ten_kh for HD1, otherwise from ten_kh_thue when that
                    // column exists, otherwise it is empty.
                    if (tblBill.Columns.Contains("ten_kh") && M_MA_CT.Equals("HD1")) newrowMaster["ten_kh_thue"] = tblBill.Rows[0]["ten_kh"].ToString().Trim();
                    else if (tblBill.Columns.Contains("ten_kh_thue")) newrowMaster["ten_kh_thue"] = tblBill.Rows[0]["ten_kh_thue"].ToString().Trim();
                    else newrowMaster["ten_kh_thue"] = string.Empty;

                    // Both the bank account number and the account take tk_nh.
                    newrowMaster["so_tk_nh"] = tblBill.Rows[0]["tk_nh"].ToString().Trim();
                    newrowMaster["tk_nh"] = tblBill.Rows[0]["tk_nh"].ToString().Trim();

                    // In a .NET format string "/" is the culture's date separator, so a culture
                    // using '-' would print dashes. The Replace turns them back into slashes to
                    // give dd/MM/yyyy.
                    newrowMaster["ngay_hd"] = DateTime.Parse(tblBill.Rows[0]["ngay_ct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                    newrowMaster["ngay_lct"] = DateTime.Parse(tblBill.Rows[0]["ngay_lct"].ToString().Trim()).ToString("dd/MM/yyyy").Replace('-', '/');
                    
                    newrowMaster["ma_so_thue"] = M_MA_CT.Equals("HD7") ? tblBill.Rows[0]["ma_so_thue_dc"].ToString().Trim() : tblBill.Rows[0]["ma_so_thue"].ToString().Trim();
                    newrowMaster["dia_chi"] = M_MA_CT.Equals("HD7") ? tblBill.Rows[0]["dia_chi_dc"].ToString().Trim() : tblBill.Rows[0]["dia_chi"].ToString().Trim();
                    newrowMaster["dien_thoai"] = tblBill.Rows[0]["dien_thoai"].ToString().Trim();
                    newrowMaster["e_mail"] = tblBill.Rows[0]["e_mail"].ToString().Trim();
                    newrowMaster["ten_nh"] = tblBill.Rows[0]["ten_nh"].ToString().Trim();
                    newrowMaster["loai_kh"] = tblBill.Rows[0]["loai_kh"].ToString().Trim();
                    newrowMaster["user_name"] = SysObj.UserInfo.DefaultView[0]["user_name"].ToString().Trim();
                    // An empty payment code falls back to SysFunc.GetMaHTTT of the M_HTTT option.
                    newrowMaster["ma_tt"] = tblBill.Rows[0]["ma_tt"].ToString().Trim() == string.Empty ? SysFunc.GetMaHTTT(((object)SysObj.GetOption("M_HTTT")).ToString()) : tblBill.Rows[0]["ma_tt"].ToString().Trim();
                    newrowMaster["ghi_chu0"] = tblBill.Columns.Contains("ghi_chu0") ? tblBill.Rows[0]["ghi_chu0"].ToString().Trim() : string.Empty;
                    newrowMaster["gc_thue"] = tblBill.Columns.Contains("gc_thue") ? tblBill.Rows[0]["gc_thue"].ToString().Trim() : string.Empty;
                    // PXF sends ghi_chu as gc_thue in place of the value set just above.
                    if (M_MA_CT.Equals("PXF")) newrowMaster["gc_thue"] = tblBill.Columns.Contains("ghi_chu") ? tblBill.Rows[0]["ghi_chu"].ToString().Trim() : string.Empty;

                    // Publish, adjust and replace take pattern and serial from qshdddt; cancel
                    // takes the record's mau_hddt0 and so_seri_hddt0. DataCustomize later
                    // overwrites both Master values with the static pattern and serial.
                    newrowMaster["mau_hddt"] = !(st.Equals(2) || st.Equals(3) || st.Equals(4)) ? tblBill.Rows[0]["mau_hddt0"].ToString().Trim() : (qshdddt.Split('|').Count() != 2 ? string.Empty : qshdddt.Split('|')[0]);
                    newrowMaster["so_seri_hddt"] = !(st.Equals(2) || st.Equals(3) || st.Equals(4)) ? tblBill.Rows[0]["so_seri_hddt0"].ToString().Trim() : (qshdddt.Split('|').Count() != 2 ? string.Empty : qshdddt.Split('|')[1]);
                    newrowMaster["so_ct_hddt"] = tblBill.Rows[0]["so_ct_hddt0"].ToString().Trim();

                    newrowMaster["fax"] = tblBill.Rows[0]["fax"].ToString().Trim();
                    newrowMaster["ma_nt"] = tblBill.Rows[0]["ma_nt"].ToString().Trim();
                    // decimal.Parse requires ty_gia to be filled, because an empty value throws
                    // into the outer catch.
                    newrowMaster["ty_gia"] = decimal.Parse(tblBill.Rows[0]["ty_gia"].ToString().Trim());
                    if (tblBill.Columns.Contains("ht_tt0")) newrowMaster["ht_tt0"] = tblBill.Rows[0]["ht_tt0"].ToString().Trim();
                    newrowMaster["hinh_thuc_tt"] = tblBill.Rows[0]["ht_tt"].ToString().Trim();

                    stt_rec_hddt = tblBill.DefaultView[0]["stt_rec"].ToString().Trim();

                    newrowMaster["t_tt"] = 0;
                    if (!string.IsNullOrEmpty(tblBill.Rows[0]["t_tt"].ToString().Trim())) newrowMaster["t_tt"] = decimal.Parse(tblBill.Rows[0]["t_tt"].ToString().Trim());

                    newrowMaster["t_tien"] = 0;
                    // With M_IN_TIEN_HANG "1", t_tien is the amount after discount. Otherwise HD1
                    // uses tien_hg, HD7, HDA and PXF use t_tien2, and any other code sends 0.
                    if(SysObj.GetOption("M_IN_TIEN_HANG").ToString().Trim().Equals("1"))
                    {
                        if (!string.IsNullOrEmpty(tblBill.Rows[0]["t_tien_sau_ck"].ToString().Trim()))
                            newrowMaster["t_tien"] = decimal.Parse(tblBill.Rows[0]["t_tien_sau_ck"].ToString().Trim());
                    } else
                    {
                        switch (M_MA_CT)
                        {
                            case "HD1":
                                if (!string.IsNullOrEmpty(tblBill.Rows[0]["tien_hg"].ToString().Trim()))
                                    newrowMaster["t_tien"] = decimal.Parse(tblBill.Rows[0]["tien_hg"].ToString().Trim());
                                break;

                            case "HD7":
                            case "HDA":
                            case "PXF":
                                if (!string.IsNullOrEmpty(tblBill.Rows[0]["t_tien2"].ToString().Trim()))
                                    newrowMaster["t_tien"] = decimal.Parse(tblBill.Rows[0]["t_tien2"].ToString().Trim());
                                break;

                        }
                    }

                    // ky is the month number of ngay_lct, so a document dated in March gives 3.
                    newrowMaster["ky"] = 0;
                    if (!string.IsNullOrEmpty(tblBill.Rows[0]["ngay_lct"].ToString().Trim()))
                        newrowMaster["ky"] = decimal.Parse(DateTime.Parse(tblBill.Rows[0]["ngay_lct"].ToString().Trim()).Month.ToString());

                    // The master rate is the record's own thue_suat for HDA, PXF and HD7, the
                    // tracked maximum for HD1, and the highest line rate for HD4.
                    newrowMaster["thue_suat"] = 0;
                    if (M_MA_CT.Equals("HDA") || M_MA_CT.Equals("PXF") || M_MA_CT.Equals("HD7"))
                    {
                        if (!string.IsNullOrEmpty(tblBill.Rows[0]["thue_suat"].ToString().Trim()))
                            newrowMaster["thue_suat"] = decimal.Parse(tblBill.Rows[0]["thue_suat"].ToString().Trim());
                    }
                    else if (M_MA_CT.Equals("HD1"))
                        newrowMaster["thue_suat"] = max_thue_suat;
                    else if (M_MA_CT.Equals("HD4"))
                    {
                        // Every HD4 line must carry a parseable thue_suati for this maximum.
                        decimal max_tx = 0;foreach (DataRow drTx in tblItem.Rows)
                        {
                            if (max_tx < decimal.Parse(drTx["thue_suati"].ToString())) max_tx = decimal.Parse(drTx["thue_suati"].ToString());
                        }
                        newrowMaster["thue_suat"] = max_tx;
                    }

                    newrowMaster["t_thue"] = 0;
                    if (!string.IsNullOrEmpty(tblBill.Rows[0]["t_thue"].ToString().Trim())) newrowMaster["t_thue"] = decimal.Parse(tblBill.Rows[0]["t_thue"].ToString().Trim());

                    newrowMaster["t_ck"] = 0;
                    if (tblBill.Columns.Contains("t_ck"))
                        if (!string.IsNullOrEmpty(tblBill.Rows[0]["t_ck"].ToString().Trim())) 
                            newrowMaster["t_ck"] = decimal.Parse(tblBill.Rows[0]["t_ck"].ToString().Trim());
                    // loai_hd is 2 by default, 3 for HD4, and 4 for HD7 unless giam_gia is "1",
                    // which gives 3.
                    int lhd = 2;
                    if (M_MA_CT.Equals("HD4")) lhd = 3;
                    else if (M_MA_CT.Equals("HD7"))
                    {
                        lhd = 4;
                        if (tblBill.Rows[0]["giam_gia"].ToString().Trim() == "1")
                        {
                            lhd = 3;
                        }
                    }
                    newrowMaster["loai_hd"] = lhd;
                    // A master ma_thue column, when present, overrides the code found in the line
                    // loop.
                    if (tblBill.Columns.Contains("ma_thue")) thue_suat_max = tblBill.Rows[0]["ma_thue"].ToString().Trim();
                    // An untaxed record sends rate -1 and t_thue from M_TIEN_0_THUE: -1 when that
                    // option is empty, its number when it parses, 0 otherwise.
                    if (thue_suat_max.Equals(M_KHONG_THUE))
                    {
                        newrowMaster["thue_suat"] = -1;
                        int t_thue_khong = -1;
                        if (M_TIEN_0_THUE != string.Empty) int.TryParse(M_TIEN_0_THUE, out t_thue_khong);
                        newrowMaster["t_thue"] = t_thue_khong;
                    }
                    // CallModule loads SmLib.dll and invokes SmLib.DocSo.Read with the language,
                    // the TableNTInfo rows, the currency (USD when ma_nt is empty), t_tt as a
                    // double and false. The returned object's text becomes t_tt_in_word.
                    newrowMaster["t_tt_in_word"] = (CallModule("SmLib.dll;SmLib.DocSo;Read",
                    new object[] { JalroTra.StartupBase.M_LAN, DsTrans.Tables["TableNTInfo"].Rows, ma_nt2.Trim().Equals(string.Empty) ? "USD" : ma_nt2, Convert.ToDouble(newrowMaster["t_tt"].ToString()), false })).ToString();

                    dtMaster.Rows.Add(newrowMaster);
                    // Buyer fields are reshaped by loai_kh. Types other than "0" and "1" are sent
                    // as built.
                    string loai_kh = dtMaster.Rows[0]["loai_kh"].ToString().Trim();
                    string v_ma_so_thue = string.Empty;
                    switch (loai_kh)
                    {
                        // Type "0" sends ten_kh_thue as the name, or "-" when the contact person
                        // equals that name.
                        case "0":
                            v_ma_so_thue = dtMaster.Rows[0]["ma_so_thue"].ToString().Trim();
                            dtMaster.Rows[0]["ten_kh"] = dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim();
                            if (!dtMaster.Rows[0]["ong_ba"].ToString().Trim().Equals(string.Empty))
                            {
                                if (dtMaster.Rows[0]["ong_ba"].ToString().Trim() == dtMaster.Rows[0]["ten_kh_thue"].ToString().Trim())
                                {
                                    dtMaster.Rows[0]["ten_kh"] = "-";
                                }
                            }
                            break;

                        // Type "1" with tax number "-" sends an empty tax number. When the name
                        // also equals the contact person, the name becomes "-".
                        case "1":
                            v_ma_so_thue = dtMaster.Rows[0]["ma_so_thue"].ToString().Trim();
                            if (v_ma_so_thue.Equals("-"))
                            {
                                if (dtMaster.Rows[0]["ong_ba"].ToString().Trim().Equals(string.Empty))
                                    dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                else
                                {
                                    if (dtMaster.Rows[0]["ten_kh"].ToString().Trim() == dtMaster.Rows[0]["ong_ba"].ToString().Trim())
                                    {
                                        dtMaster.Rows[0]["ten_kh"] = "-";
                                        dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                    }
                                    else
                                    {
                                        dtMaster.Rows[0]["ma_so_thue"] = string.Empty;
                                    }
                                }
                            }
                            break;
                    }
                }
                
                // Copies any configured extra columns from the source record and sets pattern,
                // serial and number on the Master row.
                dsEnd = DataCustomize(dsEnd, dsTemp);
                string mau_hddt = string.Empty;
                string so_seri_hddt = string.Empty;
                string so_ct_hddt = string.Empty;
                // Default values for the Update_hddt call. The service branches overwrite them on
                // success.
                string stt_rec1 = tblBill.DefaultView[0]["stt_rec"].ToString().Trim();
                int st_dc = st;
                int sl_in = 1;
                // The record's current tinh_trang_hddt and status are kept so a failed call can
                // restore them with updateCho.
                int tinh_trang = Convert.ToInt32(tblBill.Rows[0]["tinh_trang_hddt"].ToString());
                int status = Convert.ToInt32(tblBill.Rows[0]["status"].ToString());

                // Adds or reformats columns for service 2 or 3; other services get dsEnd
                // unchanged.
                dsEnd = GetDataFromPartner(dich_vu_hddt, st, dsEnd);
                
                // EInfo.Partner 4 receives its options as name/value rows in a table named
                // "option", starting with the voucher book.
                DataTable dtOption = new DataTable("option");
                if (EInfo.Partner == 4)
                {
                    dtOption.Columns.Add("name");
                    dtOption.Columns.Add("value");
                    dtOption.Rows.Add("voucherBook", FInvoice.GetQs(M_MA_QS));
                    dsEnd.Tables.Add(dtOption);
                }
                switch (st)
                {
                    case 2:
                        // Publishing uses one of two service calls chosen by M_IMPORT_HDDT.
                        switch (M_IMPORT_HDDT)
                        {
                            case 0:
                                // tinh_trang_hddt is set to 1 before the call. Every failure path
                                // below writes back the saved tinh_trang and status.
                                updateCho(tblBill.Rows[0]["stt_rec"].ToString().Trim(), tblBill.Rows[0]["m_phdbf"].ToString().Trim(), 1, status);
                                try
                                {
                                    ShowWaiting(true);
                                    int in_convert = 0;
                                    // The last flag asks for signing whenever M_SD_TOKEN is not
                                    // "0".
                                    dsOut = FA11Einvoice.EInvoice.EIImportAndPublish(dich_vu_hddt, proxy_server, url_base1, url_base2, url_base4, user_base3, password_base3, username_hddt, password_hddt, pattern, serial, chung_thuc, dsEnd, in_convert, flag, !M_SD_TOKEN.Equals("0"), url_base3, user_module, password_module, lang, Type_HD);
                                } catch(Exception SynEx)
                                {
                                    ShowWaiting(false);
                                    ExMessageBox.Show(4195, SysObj, "[" + SynEx.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    updateCho(tblBill.Rows[0]["stt_rec"].ToString().Trim(), tblBill.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang, status);
                                    chekacc = false;
                                    return;
                                }

                                // Any error row means the service refused. The record is restored
                                // and the message from column 1 is shown.
                                if (dsOut.Tables[0].Rows.Count > 0)
                                {
                                    ShowWaiting(false);
                                    updateCho(tblBill.Rows[0]["stt_rec"].ToString().Trim(), tblBill.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang, status);
                                    ExMessageBox.Show(888, SysObj, "[" + dsOut.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    chekacc = false;
                                    return;
                                }

                                // A preview returns before anything is written. chekacc false
                                // keeps the caller from removing the row.
                                if (EInfo.IsPreview == 1)
                                {
                                    ShowWaiting(false);
                                    updateCho(tblBill.Rows[0]["stt_rec"].ToString().Trim(), tblBill.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang, status);
                                    chekacc = false;
                                    return;
                                }
                                // Row 0 of Tables[1] carries the issued pattern, serial and
                                // number. xml_inv is stored when returned, and UpdateXML ignores
                                // its own failures.
                                dtReturn = dsOut.Tables[1];
                                if (dtReturn.Columns.Contains("xml_inv")) UpdateXML(tblBill.Rows[0]["m_phdbf"].ToString().Trim(), stt_rec, dtReturn.Rows[0]["xml_inv"].ToString());
                                mau_hddt = dtReturn.Rows[0]["mau_hddt"].ToString().Trim();
                                so_seri_hddt = dtReturn.Rows[0]["so_seri_hddt"].ToString().Trim();
                                // Left-padded with spaces to the so_ct field length: with length
                                // 12, "123" becomes nine spaces followed by "123".
                                so_ct_hddt = dtReturn.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                stt_rec1 = tblBill.DefaultView[0]["stt_rec"].ToString().Trim();
                                st_dc = st;
                                sl_in = 1;

                                // ma_hddt is written to the record's header table only when the
                                // reply has that column.
                                if (dtReturn.Columns.Contains("ma_hddt"))
                                {
                                    string sqlUp = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", tblBill.Rows[0]["m_phdbf"].ToString().Trim());
                                    SqlCommand cmdUp = new SqlCommand(sqlUp);
                                    cmdUp.Parameters.Add("@ma_hddt", SqlDbType.NVarChar).Value = dtReturn.Rows[0]["ma_hddt"].ToString().Trim();
                                    cmdUp.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = tblBill.Rows[0]["stt_rec"].ToString().Trim();
                                    SysObj.ExcuteNonQuery(cmdUp);
                                }

                                chekacc = true;
                                break;
                            // Import without publishing. Service 1 uses user_hddt and pass_hddt
                            // when M_SD_TOKEN is "1"; otherwise ten_tk_hddt with its password
                            // passed through DecryptString and then InvoiceFunc.Encrypt. Other
                            // services use the stored pair as is.
                            case 1:
                                string taikhoan = string.Empty;
                                string matkhau = string.Empty;
                                if (dich_vu_hddt.Equals(1))
                                {
                                    taikhoan = M_SD_TOKEN.Equals("1") ? username_hddt : user_base3;
                                    matkhau = M_SD_TOKEN.Equals("1") ? password_hddt : InvoiceFunc.Encrypt(FastEInvoiceService.EInvoiceService.DecryptString(password_base3));
                                }
                                else
                                {
                                    taikhoan = user_base3;
                                    matkhau = password_base3;
                                }
                                try
                                {
                                    ShowWaiting(true);
                                    dsOut = FA11Einvoice.EInvoice.EIImportInv(dich_vu_hddt, proxy_server, url_base1, taikhoan, matkhau, dsEnd, flag, M_SD_TOKEN.Equals("1"), Type_HD);
                                }
                                catch (Exception SynEx)
                                {
                                    ShowWaiting(false);
                                    ExMessageBox.Show(4195, SysObj, "[" + SynEx.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    updateCho(tblBill.Rows[0]["stt_rec"].ToString().Trim(), tblBill.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang, status);
                                    chekacc = false;
                                    return;
                                }
                                // On an error reply, the message and restore sit in a try, so an
                                // exception there still leaves chekacc false.
                                if (dsOut.Tables[0].Rows.Count > 0)
                                {
                                    ShowWaiting(false);
                                    try
                                    {
                                        ExMessageBox.Show(4194, SysObj, "[" + dsOut.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        updateCho(tblBill.Rows[0]["stt_rec"].ToString().Trim(), tblBill.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang, status);
                                        chekacc = false;
                                    }
                                    catch
                                    {
                                        chekacc = false;
                                    }
                                }
                                else
                                {
                                    dtReturn = dsOut.Tables[1];
                                    if (dtReturn.Columns.Contains("xml_inv")) UpdateXML(tblBill.Rows[0]["m_phdbf"].ToString().Trim(), stt_rec, dtReturn.Rows[0]["xml_inv"].ToString());
                                    mau_hddt = dtReturn.Rows[0]["mau_hddt"].ToString().Trim();
                                    so_seri_hddt = dtReturn.Rows[0]["so_seri_hddt"].ToString().Trim();
                                    // This path keeps the record's own so_ct as the number and
                                    // sets st_dc to 1, so Update_hddt stores tinh_trang_hddt 1,
                                    // where the publish path stores 2.
                                    so_ct_hddt = tblBill.DefaultView[0]["so_ct"].ToString().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                                    stt_rec1 = tblBill.DefaultView[0]["stt_rec"].ToString().Trim();
                                    st_dc = 1;
                                    sl_in = 1;

                                    if (dtReturn.Columns.Contains("ma_hddt"))
                                    {
                                        string sqlUp = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", tblBill.Rows[0]["m_phdbf"].ToString().Trim());
                                        SqlCommand cmdUp = new SqlCommand(sqlUp);
                                        cmdUp.Parameters.Add("@ma_hddt", SqlDbType.NVarChar).Value = dtReturn.Rows[0]["ma_hddt"].ToString().Trim();
                                        cmdUp.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = tblBill.Rows[0]["stt_rec"].ToString().Trim();
                                        SysObj.ExcuteNonQuery(cmdUp);
                                    }

                                    chekacc = true;
                                }


                                break;

                        }
                        break;

                    // Adjusting. The original's header (ph81, or ph21 for HD4) is read by
                    // stt_rec_hdb, and ma_ncc starts at 3.
                    case 3:
                        int ma_ncc = 3;
                        string so_ct00 = string.Empty;
                        string ngay_ct00 = string.Empty;
                        string command = "select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph81 where stt_rec=@stt_rec";
                        if (M_MA_CT == "HD4") command = "select mau_hddt, so_seri_hddt, so_ct_hddt, ngay_ct from ph21 where stt_rec=@stt_rec";
                        stt_rec_hddt = stt_rec_hdb;
                        SqlCommand cmdS = new SqlCommand(command);
                        cmdS.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec_hdb;
                        DataTable tblShhd = SysObj.ExcuteReader(cmdS).Tables[0];
                        so_ct00 = string.Empty;
                        ngay_ct00 = string.Empty;
                        // pattern and serial are filled from the original only when they are still
                        // empty; the number and yyyy-MM-dd date always come from it.
                        if (tblShhd.Rows.Count > 0)
                        {
                            pattern = pattern == string.Empty ? tblShhd.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                            serial = serial == string.Empty ? tblShhd.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                            so_ct00 = tblShhd.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_ct00 = DateTime.Parse(tblShhd.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }

                        // For EInfo.Partner 2, the original's identifiers go into the *00 columns
                        // that ColumnThaiSon adds.
                        if (EInfo.Partner.Equals(2))
                        {
                            dsEnd.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            dsEnd.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            dsEnd.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct00;
                            dsEnd.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_ct00;
                        }
                        // HD7 with EInfo.Partner 2 is refused. Otherwise ma_ncc is 4, or 3 when
                        // giam_gia is "1", and tbdctt's original values take over stt_rec_hddt and
                        // phDieuChinh.
                        if (M_MA_CT.Equals("HD7"))
                        {
                            if (EInfo.Partner.Equals(2))
                            {
                                SqlCommand cmdGetNCCName = new SqlCommand(string.Format("select ten_ncc,ten_ncc2 from dmncc where ma_ncc = {0}", EInfo.Partner));
                                string tenNCC = string.Empty;
                                DataSet dataset_tenNCC = SysObj.ExcuteReader(cmdGetNCCName);
                                if (dataset_tenNCC.Tables.Count > 0 && dataset_tenNCC.Tables[0].Rows.Count > 0) tenNCC = M_LAN.Equals("V") ? dataset_tenNCC.Tables[0].Rows[0]["ten_ncc"].ToString() : dataset_tenNCC.Tables[0].Rows[0]["ten_ncc2"].ToString();
                                ExMessageBox.Show(3391, SysObj, "[" + tenNCC + "] không hỗ trợ chức năng điều chỉnh thông tin!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                chekacc = false;
                                return;
                            }
                            ma_ncc = 4;
                            if (tblBill.Rows[0]["giam_gia"].ToString().Trim() == "1") ma_ncc = 3;

                            if (tbdctt.Rows.Count > 0)
                            {
                                pattern = pattern == string.Empty ? tbdctt.Rows[0]["mau_hddt"].ToString().Trim() : pattern;
                                serial = serial == string.Empty ? tbdctt.Rows[0]["so_seri_hddt"].ToString().Trim() : serial;
                                so_ct00 = tbdctt.Rows[0]["so_ct_hddt"].ToString().Trim();
                                ngay_ct00 = DateTime.Parse(tbdctt.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                                stt_rec_hddt = sttDieuChinh;
                                phDieuChinh = tbdctt.Rows[0]["ph"].ToString();
                            }
                        }
                        // EInfo.Partner 4 names the original through FInvoice.GetKeySearch.
                        // adjustmentType is "1" for HD3, HD4 and HD7 with giam_gia "1", and "3"
                        // for other HD7 records.
                        if (EInfo.Partner == 4)
                        {
                            dtOption.Rows.Add("originalInvoice", FInvoice.GetKeySearch(stt_rec_hddt));
                            switch (M_MA_CT)
                            {
                                case "HD3":
                                case "HD4":
                                    dtOption.Rows.Add("adjustmentType", "1");
                                    break;

                                case "HD7":
                                    switch (tblBill.Rows[0]["giam_gia"].ToString().Trim())
                                    {
                                        case "1":
                                            dtOption.Rows.Add("adjustmentType", "1");
                                            break;

                                        default:
                                            dtOption.Rows.Add("adjustmentType", "3");
                                            break;
                                    }
                                    break;
                            }
                        }
                        try
                        {
                            ShowWaiting(true);
                            // The adjust call gets the original's pattern, serial, number and
                            // stt_rec_hddt together with the new data.
                            dsOut = FA11Einvoice.EInvoice.EIAdjustment(dich_vu_hddt, proxy_server, url_base1, url_base2, url_base4, user_base3, password_base3, username_hddt, password_hddt, pattern, serial, so_ct00, chung_thuc, dsEnd, ma_ncc, flag, !M_SD_TOKEN.Equals("0"), url_base3, user_module, password_module, lang, stt_rec_hddt);
                        } catch(Exception SynEx)
                        {
                            ShowWaiting(false);
                            ExMessageBox.Show(4195, SysObj, "[" + SynEx.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }
                        // Unlike publishing, no status was changed before the call, so an error
                        // only reports and fails.
                        if (dsOut.Tables[0].Rows.Count > 0)
                        {
                            ShowWaiting(false);
                            ExMessageBox.Show(4193, SysObj, "[" + dsOut.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }

                        if (EInfo.IsPreview == 1)
                        {
                            ShowWaiting(false);
                            chekacc = false;
                            return;
                        }
                        dtReturn = dsOut.Tables[1];
                        if (dtReturn.Columns.Contains("xml_inv")) UpdateXML(tblBill.Rows[0]["m_phdbf"].ToString().Trim(), stt_rec, dtReturn.Rows[0]["xml_inv"].ToString());
                        mau_hddt = dtReturn.Rows[0]["mau_hddt"].ToString().Trim();
                        so_seri_hddt = dtReturn.Rows[0]["so_seri_hddt"].ToString().Trim();
                        so_ct_hddt = dtReturn.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                        stt_rec1 = tblBill.DefaultView[0]["stt_rec"].ToString().Trim();
                        st_dc = st;
                        sl_in = 1;

                        if (dtReturn.Columns.Contains("ma_hddt"))
                        {
                            string sqlUp = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", tblBill.Rows[0]["m_phdbf"].ToString().Trim());
                            SqlCommand cmdUp = new SqlCommand(sqlUp);
                            cmdUp.Parameters.Add("@ma_hddt", SqlDbType.NVarChar).Value = dtReturn.Rows[0]["ma_hddt"].ToString().Trim();
                            cmdUp.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = tblBill.Rows[0]["stt_rec"].ToString().Trim();
                            SysObj.ExcuteNonQuery(cmdUp);
                        }

                        chekacc = true;
                        break;

                    // Replacing. dmhdtt, joined to dmct on stt_rec1 = this record, gives the
                    // replaced record's stt_rec0, header and detail table names, and voucher code.
                    case 4:
                        ma_ncc = 1;
                        stt_rec_hddt = string.Empty;
                        
                        string tbl_print_dt = "";
                        string ma_ct_replace = "";
                        string m_ctdbf = "";
                        cmd = new SqlCommand("SELECT stt_rec0,dmct.ma_ct,m_phdbf, m_ctdbf FROM dmhdtt inner join dmct on dmhdtt.ma_ct=dmct.ma_ct WHERE stt_rec1=@stt_rec");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;

                        tblShhd = SysObj.ExcuteReader(cmd).Tables[0];


                        if (tblShhd.Rows.Count > 0)
                        {
                            sttThayThe = tblShhd.Rows[0]["stt_rec0"].ToString().Trim();
                            phThayThe = tblShhd.Rows[0]["m_phdbf"].ToString().Trim();
                            m_ctdbf = tblShhd.Rows[0]["m_ctdbf"].ToString().Trim();
                            ma_ct_replace = tblShhd.Rows[0]["ma_ct"].ToString().Trim();
                            stt_rec_hddt = sttThayThe;
                        }

                        // A replaced record that already has payment documents cannot be replaced.
                        if (CheckPhanBo(sttThayThe) == 1)
                        {
                            ExMessageBox.Show(1124, SysObj, "Không thể thay thế, đã có chứng từ thanh toán cho hoá đơn này!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }
                        // HD3, and HD4 unless M_PH_HDDT_HD4 is "1", require every detail line of
                        // this record to reference a stt_rec_hdb. One line without it stops the
                        // call.
                        if (M_MA_CT == "HD3" || (M_MA_CT == "HD4" && M_PH_HDDT_HD4 != "1"))
                        {
                            cmd = new SqlCommand("select stt_rec from " + m_ctdbf + " where stt_rec=@stt_rec AND ISNULL(stt_rec_hdb, '') = ''");
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                            var tbl_ct = SysObj.ExcuteReader(cmd).Tables[0];

                            if (tbl_ct.Rows.Count > 0)
                            {
                                chekacc = false;
                                ExMessageBox.Show(3299, SysObj, "Qui trình thay thế của hóa đơn số [" + tbl_print_dt + "] không hợp lệ!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }
                        }

                        // pattern and serial are overwritten unconditionally with the replaced
                        // record's values, which stay in the static fields afterwards.
                        cmd = new SqlCommand("select mau_hddt, so_seri_hddt, so_ct_hddt,ngay_ct from " + phThayThe + " where stt_rec=@stt_rec");
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                        tblShhd = SysObj.ExcuteReader(cmd).Tables[0];

                        so_ct00 = string.Empty; ngay_ct00 = string.Empty;
                        if (tblShhd.Rows.Count > 0)
                        {
                            pattern = tblShhd.Rows[0]["mau_hddt"].ToString().Trim();
                            serial = tblShhd.Rows[0]["so_seri_hddt"].ToString().Trim();
                            so_ct00 = tblShhd.Rows[0]["so_ct_hddt"].ToString().Trim();
                            ngay_ct00 = DateTime.Parse(tblShhd.Rows[0]["ngay_ct"].ToString().Trim()).ToString("yyyy-MM-dd");
                        }
                        
                        // Service 2 gets the replaced invoice's identifiers in the *00 columns.
                        if (dich_vu_hddt.Equals(2))
                        {
                            dsEnd.Tables["Master"].Rows[0]["so_seri_hddt00"] = serial;
                            dsEnd.Tables["Master"].Rows[0]["mau_hddt00"] = pattern;
                            dsEnd.Tables["Master"].Rows[0]["so_ct_hddt00"] = so_ct00;
                            dsEnd.Tables["Master"].Rows[0]["ngay_hddt0"] = ngay_ct00;
                        }
                        // EInfo.Partner 4 gets the replaced invoice's key and adjustmentType "4".
                        if (EInfo.Partner == 4)
                        {
                            dtOption.Rows.Add("originalInvoice", FInvoice.GetKeySearch(stt_rec_hddt));
                            dtOption.Rows.Add("adjustmentType", "4");
                        }
                        // Cleared before the call so that every early return below reports
                        // failure.
                        chekacc = false;
                        try
                        {
                            ShowWaiting(true);
                            dsOut = FA11Einvoice.EInvoice.EIReplace(dich_vu_hddt, proxy_server, url_base1, url_base2, url_base4, user_base3, password_base3, username_hddt, password_hddt, pattern, serial, so_ct00, chung_thuc, dsEnd, ma_ncc, flag, !M_SD_TOKEN.Equals("0"), url_base3, user_module, password_module, lang, stt_rec_hddt, so_ct00);
                        } catch(Exception SynEx)
                        {
                            ShowWaiting(false);
                            ExMessageBox.Show(4195, SysObj, "[" + SynEx.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }
                        if (dsOut.Tables[0].Rows.Count > 0)
                        {
                            ShowWaiting(false);
                            ExMessageBox.Show(4193, SysObj, "[" + dsOut.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            chekacc = false;
                            return;
                        }

                        if (EInfo.IsPreview == 1)
                        {
                            ShowWaiting(false);
                            chekacc = false;
                            return;
                        }
                        dtReturn = dsOut.Tables[1];
                        if(dsOut.Tables[0].Columns.Contains("xml_inv")) UpdateXML(tblBill.Rows[0]["m_phdbf"].ToString().Trim(), stt_rec, dtReturn.Rows[0]["xml_inv"].ToString());

                        mau_hddt = dtReturn.Rows[0]["mau_hddt"].ToString().Trim();
                        so_seri_hddt = dtReturn.Rows[0]["so_seri_hddt"].ToString().Trim();
                        so_ct_hddt = dtReturn.Rows[0]["so_ct_hddt"].ToString().Trim().PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                        stt_rec1 = tblBill.DefaultView[0]["stt_rec"].ToString().Trim();
                        st_dc = st;
                        sl_in = 1;

                        if (dtReturn.Columns.Contains("ma_hddt"))
                        {
                            string sqlUp = string.Format("update {0} set ma_hddt = @ma_hddt where stt_rec = @stt_rec", tblBill.Rows[0]["m_phdbf"].ToString().Trim());
                            SqlCommand cmdUp = new SqlCommand(sqlUp);
                            cmdUp.Parameters.Add("@ma_hddt", SqlDbType.NVarChar).Value = dtReturn.Rows[0]["ma_hddt"].ToString().Trim();
                            cmdUp.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = tblBill.Rows[0]["stt_rec"].ToString().Trim();
                            SysObj.ExcuteNonQuery(cmdUp);
                        }

                        chekacc = true;
                        // After success, both updates go to phThayThe: the replaced record gets
                        // status 3 and this record sysflag 'P'. Then the replaced record is posted
                        // with its own code.
                        cmd = new SqlCommand("UPDATE  " + phThayThe + " set [status] = 3 WHERE stt_rec = @stt_rec_tt; UPDATE  " + phThayThe + " set sysflag = 'P' WHERE stt_rec = @stt_rec");
                        cmd.Parameters.Add("@stt_rec_tt", SqlDbType.VarChar).Value = sttThayThe;
                        cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                        SysObj.ExcuteNonQuery(cmd);
                        Post(0, ma_ct_replace, sttThayThe);

                        break;

                    // Cancelling. From here on isHuyHDDT makes Post run the dmct procedure.
                    case 9:
                        bool isDestroy = false;
                        isHuyHDDT = true;
                        // The voucher-book check runs only when the book has a mau_hd. CheckQS
                        // results 1 and 2 block the cancel; result 3 does not.
                        if (CheckND51(tblBill.Rows[0]["ma_qs"].ToString().Trim()))
                        {
                            int check_qs = CheckQS(tblBill.Rows[0]["ma_qs"].ToString(), DateTime.Parse(tblBill.Rows[0]["ngay_ct"].ToString()).ToString("yyyyMMdd"), Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString()));
                            if (check_qs == 1)
                            {
                                ExMessageBox.Show(460, SysObj, "Ngày bắt đầu sử dụng quyển sổ không hợp lệ!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                isDestroy = true;
                            }
                            else if (check_qs == 2)
                            {
                                ExMessageBox.Show(465, SysObj, "Quyền sử dụng quyển sổ không hợp lệ!", string.Empty, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                isDestroy = true;
                            }
                        }
                        // Local changes happen before the service call: tinh_trang_hddt 8, status
                        // 3, UpdateTkSd13 and Post.
                        if (!isDestroy)
                        {
                            FrmLogin frmLogin = new FrmLogin();
                            frmLogin.ShowDialog();
                            if (frmLogin.IsLogined)
                            {
                                try
                                {
                                    updateCho(tblBill.Rows[0]["stt_rec"].ToString().Trim(), tblBill.Rows[0]["m_phdbf"].ToString().Trim(), 8, 3);
                                    // Called right after the status change; any exception from it
                                    // or from Post sets chekacc false and skips the service call.
                                    SmVoucherLib.StartUpTrans.UpdateTkSd13(1, 0);
                                    Post(0, M_MA_CT, stt_rec);
                                    chekacc = true;
                                }
                                catch (Exception obError)
                                {
                                    chekacc = false;
                                    ErrorLog.CatchMessage(obError);
                                }
                                if (chekacc)
                                {
                                    // The record's stored pattern, serial and number are read
                                    // again; pattern and serial are cleared first so they hold
                                    // only this record's values.
                                    cmd = new SqlCommand(string.Format("select mau_hddt, so_seri_hddt, so_ct_hddt from {0} where stt_rec=@stt_rec", tblBill.DefaultView[0]["m_phdbf"].ToString().Trim()));
                                    cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = tblBill.DefaultView[0]["stt_rec"].ToString();
                                    tblShhd = SysObj.ExcuteReader(cmd).Tables[0];
                                    pattern = string.Empty;
                                    serial = string.Empty;
                                    so_ct00 = string.Empty;
                                    if (tblShhd.Rows.Count > 0)
                                    {
                                        mau_hddt = pattern = tblShhd.Rows[0]["mau_hddt"].ToString().Trim();
                                        so_seri_hddt = serial = tblShhd.Rows[0]["so_seri_hddt"].ToString().Trim();
                                        so_ct_hddt = so_ct00 = tblShhd.Rows[0]["so_ct_hddt"].ToString().Trim();
                                    }
                                    else
                                    {
                                        chekacc = false;
                                        return;
                                    }
                                    try
                                    {
                                        ShowWaiting(true);
                                        // The cancel call passes the constant 9 and the record's
                                        // stt_rec.
                                        dsOut = FA11Einvoice.EInvoice.EIDestroy(dich_vu_hddt, proxy_server, url_base1, url_base2, url_base4, user_base3, password_base3, username_hddt, password_hddt, dsEnd, 9, !M_SD_TOKEN.Equals("0"), url_base3, user_module, password_module, lang, stt_rec, Type_HD);
                                    }
                                    catch (Exception SynEx)
                                    {
                                        ShowWaiting(false);
                                        ExMessageBox.Show(4195, SysObj, "[" + SynEx.Message + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        updateCho(tblBill.Rows[0]["stt_rec"].ToString().Trim(), tblBill.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang, status);
                                        chekacc = false;
                                        return;
                                    }
                                    // A failed cancel restores tinh_trang_hddt and status, but the
                                    // Post that already ran is not reversed here.
                                    if (dsOut.Tables[0].Rows.Count > 0)
                                    {
                                        ShowWaiting(false);
                                        updateCho(tblBill.Rows[0]["stt_rec"].ToString().Trim(), tblBill.Rows[0]["m_phdbf"].ToString().Trim(), tinh_trang, status);
                                        ExMessageBox.Show(4000, SysObj, "[" + dsOut.Tables[0].Rows[0][1].ToString() + "]", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                        chekacc = false;
                                        return;
                                    }
                                    chekacc = true;
                                    st_dc = st;
                                }
                                else chekacc = false;
                            }
                            else
                            {
                                chekacc = false; return;
                            }
                        }
                        else chekacc = false;

                        break;
                }
                // Success: Update_hddt stores the identifiers. tinh_trang_hddt is 2 for adjust and
                // replace, and st_dc otherwise: 2 for publish, 1 for the import-only path, 9 for
                // cancel.
                if (chekacc)
                {
                    cmd = new SqlCommand();
                    cmd.CommandText = "Update_hddt";
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@Ma_ct", SqlDbType.VarChar).Value = M_MA_CT;
                    cmd.Parameters.Add("@mau_hddt", SqlDbType.VarChar).Value = mau_hddt;
                    cmd.Parameters.Add("@so_seri_hddt", SqlDbType.VarChar).Value = so_seri_hddt;
                    cmd.Parameters.Add("@so_ct_hddt", SqlDbType.VarChar).Value = so_ct_hddt.PadLeft(SysObj.GetDatabaseFieldLength("so_ct"), ' ');
                    cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec1;
                    cmd.Parameters.Add("@Sl_in", SqlDbType.Int).Value = sl_in;
                    cmd.Parameters.Add("@user_id", SqlDbType.Int).Value = M_USER_ID;
                    // Adjust and replace mark the new record 2, while their originals are marked 3
                    // or 4 in the switch below.
                    cmd.Parameters.Add("@tinh_trang_hddt", SqlDbType.Int).Value = st == 3 || st == 4 ? 2 : st_dc;
                    cmd.Parameters.Add("@ma_ncc", SqlDbType.Int).Value = dich_vu_hddt;
                    SysObj.ExcuteNonQuery(cmd);
                    // Adjusting marks the original (sttDieuChinh) with st_dc, which is 3, in
                    // phDieuChinh for HD7, PH81 for HD3 and PH21 otherwise, and stamps date, time
                    // and user.
                    switch (st)
                    {
                        case 3:
                            switch (M_MA_CT)
                            {
                                case "HD7":
                                    cmd = new SqlCommand("UPDATE  " + phDieuChinh + " set tinh_trang_hddt = LTRIM(STR(" + st_dc + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;

                                case "HD3":
                                    cmd = new SqlCommand("UPDATE  PH81 set tinh_trang_hddt = LTRIM(STR(" + st_dc + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;

                                case "HD4":
                                    cmd = new SqlCommand("UPDATE  PH21 set tinh_trang_hddt = LTRIM(STR(" + st_dc + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;

                                default:
                                    cmd = new SqlCommand("UPDATE  PH21 set tinh_trang_hddt = LTRIM(STR(" + st_dc + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                                    break;
                            }
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttDieuChinh;
                            SysObj.ExcuteNonQuery(cmd);
                            break;
                        case 4:
                            // Replacing marks the replaced record's tinh_trang_hddt as 4.
                            cmd = new SqlCommand("UPDATE  " + phThayThe + " set tinh_trang_hddt = LTRIM(STR(" + st_dc + ")),[date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
                            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = sttThayThe;
                            SysObj.ExcuteNonQuery(cmd);

                            break;

                        // For EInfo.Partner 4, cancelling resets the original of an adjustment.
                        // HD7 finds it through stt_rec_dc and GetHdInfor, HD3 through the first
                        // line's stt_rec_hdb in ph81, and HD4 in ph21.
                        case 9:
                            if (EInfo.Partner == 4)
                            {
                                string original_stt_rec = string.Empty;
                                string original_ma_ct = string.Empty;
                                string original_m_phdbf = string.Empty;
                                switch (M_MA_CT)
                                {
                                    case "HD7":
                                        original_stt_rec = tblBill.Rows[0]["stt_rec_dc"].ToString().Trim();
                                        original_ma_ct = tblBill.Rows[0]["ma_ct_dc"].ToString().Trim();

                                        tbdctt = new DataTable();
                                        SqlCommand cmdMt = new SqlCommand("exec GetHdInfor @ma_ct, @stt_rec");
                                        cmdMt.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = original_ma_ct;
                                        cmdMt.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = original_stt_rec;
                                        DataSet dsMt = SysObj.ExcuteReader(cmdMt);
                                        if (dsMt.Tables[0].Rows.Count > 0) original_m_phdbf = dsMt.Tables[0].Rows[0]["ph"].ToString();
                                        break;
                                    case "HD3":
                                        original_stt_rec = tblItem.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                        original_ma_ct = "HDA";
                                        original_m_phdbf = "ph81";
                                        break;
                                    case "HD4":
                                        original_stt_rec = tblItem.Rows[0]["stt_rec_hdb"].ToString().Trim();
                                        original_ma_ct = "HD1";
                                        original_m_phdbf = "ph21";
                                        break;
                                }

                                // Update_hdb does nothing when any of the three values is empty,
                                // for example for codes outside this switch.
                                Update_hdb(original_stt_rec, original_ma_ct, original_m_phdbf);
                            }
                            break;

                    }
                    // Every action except cancel posts the record afterwards; cancel already
                    // posted before the service call.
                    if (st != 9) Post(0, M_MA_CT, stt_rec);
                }
                ShowWaiting(false);
            }
            catch (Exception exp)
            {
                // Any unexpected error hides the progress window and reports failure through
                // chekacc.
                ShowWaiting(false);
                chekacc = false;
                ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Only services 2 and 3 reshape the data. For 2 the trang_thai_dc passed is 1 for publish
        /// and cancel, 5 for adjust and 3 for replace. Service 3 uses DataMinvoice. Other services
        /// get the data unchanged.
        /// </summary>
        static DataSet GetDataFromPartner(int Partner, int st, DataSet data)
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
        /// Writes tinh_trang_hddt, status and user into table phName, with date as yyyymmdd (style
        /// 112) and time as hh:mi:ss (style 108). The table name and the three numbers are placed
        /// into the SQL text; stt_rec is a parameter.
        /// </summary>
        static void updateCho(string _stt_rec, string phName, int tinh_trang, int status)
        {
            cmd = new SqlCommand(string.Format("UPDATE  {0} SET tinh_trang_hddt = {1},[status]={2},[date] = CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]={3} WHERE stt_rec = @stt_rec", phName, tinh_trang, status, M_USER_ID));
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = _stt_rec;
            SysObj.ExcuteNonQuery(cmd);
        }

        #endregion

        /// <summary>
        /// StrExecute is "file;type;method". The file is loaded from the current directory, the
        /// type is created through its parameterless constructor, and the method is invoked with
        /// parameters, returning its result.
        /// </summary>
        static object CallModule(string StrExecute, object[] parameters)
        {
            string _path = Directory.GetCurrentDirectory();
            string[] arrInfo = StrExecute.Split(';');

            // A backslash is added only when the directory path does not already end with one.
            _path += ((_path.Substring(_path.Length - 1, 1) == "\\") ? string.Empty : "\\");
            Assembly obAssembly = Assembly.LoadFile(_path + arrInfo[0]);
            Type obType = obAssembly.GetType(arrInfo[1]);
            MethodInfo obMethod = obType.GetMethod(arrInfo[2]);
            object ctFromString = System.Activator.CreateInstance(obType);
            return obMethod.Invoke(ctFromString, parameters);
        }
        /// <summary>
        /// Reads the keyboard state instead of e.Key and never marks the event handled, so the grid
        /// still receives every key.
        /// </summary>
        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // F3 edits only while the single-code Edit mode is on.
            if (isF3 && Keyboard.IsKeyDown(Key.F3)) oBrowse.editClick();

            // Ctrl alone is required: Ctrl+A ticks and Ctrl+U unticks through SelectAll.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A))
                    SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U))
                    SelectAll(false);
            }

            // Space with no modifier toggles the active row's tag.
            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
                SelectEntry();
        }

        /// <summary>
        /// Toggles the tag cell of the active data record. A null or DBNull tag becomes false, so a
        /// fresh row needs a second press to be ticked.
        /// </summary>
        private static void SelectEntry()
        {
            DataRecord record = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (record == null || record.RecordType != RecordType.DataRecord) return;
            Cell cell = record.Cells["tag"];
            // Group or summary rows are skipped by the RecordType test above.
            if (cell.Value == null || cell.Value is DBNull) cell.Value = false;
            else cell.Value = !((bool)cell.Value);
        }

        /// <summary>
        /// Ticks or unticks the first min(M_LIMIT_HDDT, record count) records: with a limit of 100
        /// and 250 records, records 0 to 99. A limit of 0 changes nothing.
        /// </summary>
        private static void SelectAll(bool tag)
        {
            DataRecord record;
            int count_dr = 0;
            if (M_LIMIT_HDDT > oBrowse.DataGrid.Records.Count)
                count_dr = oBrowse.DataGrid.Records.Count;
            else
                count_dr = M_LIMIT_HDDT;
            if (M_LIMIT_HDDT != 0)
            {
                for (int i = 0; i < count_dr; i++)
                {
                    record = oBrowse.DataGrid.Records[i] as DataRecord;
                    // Each cell edit is ended and the record updated at once, so the DataTable tag
                    // value changes before any action reads it.
                    record.Cells["tag"].Value = tag;
                    record.Cells["tag"].EndEditMode();
                    record.Update();
                }
            }
        }

        /// <summary>
        /// Copies the activated record's cell values into arraySeletedCells, sized by the first
        /// record seen.
        /// </summary>
        static void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            DataRecord record_New = e.Record as DataRecord;
            if (arraySeletedCells == null)
                arraySeletedCells = new object[record_New.Cells.Count];
            for (int i = 0; i < arraySeletedCells.Length; i++)
                arraySeletedCells[i] = record_New.Cells[i].Value;
        }

        /// <summary>
        /// Makes the tag column a checkbox editor, the only editable column, because the browse
        /// window turned editing off for the grid. Then the row-dependent checkbox styles are
        /// added.
        /// </summary>
        static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field tag = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            tag.Settings.EditAsType = typeof(bool);
            tag.Settings.EditorType = typeof(XamCheckEditor);
            tag.Settings.AllowEdit = true;

            var grid = sender as XamDataGrid;
            AddStyle(grid);
        }

        /// <summary>
        /// Adds data triggers that disable checkbox cells per row. isrecieve_mail_hddt is disabled
        /// when the row's loai_kh equals 0m. isdelete_voucher is disabled when allow_check is
        /// false, and only when M_TT_AD_HDDT is "2".
        /// </summary>
        private static void AddStyle(XamDataGrid grid)
        {
            // b recieve mail
            Style style = new Style(typeof(XamCheckEditor));

            // The binding goes up to the enclosing CellValuePresenter and reads the row value by
            // column name through Record.DataItem.
            DataTrigger temp = new DataTrigger();
            Binding binding = new Binding();
            binding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            binding.Path = new PropertyPath("Record.DataItem[loai_kh]");

            Setter set = new Setter();
            set.Property = Control.IsEnabledProperty;
            set.Value = false;

            temp.Binding = binding;
            // The trigger compares with a decimal zero, so it fires when the bound loai_kh value
            // equals 0m.
            temp.Value = 0m;
            temp.Setters.Add(set);
            style.Triggers.Add(temp);
            grid.FieldLayouts[0].Fields["isrecieve_mail_hddt"].Settings.EditorStyle = style;

            // voi xoa 
            Style style2 = new Style(typeof(XamCheckEditor));

            DataTrigger temp2 = new DataTrigger();
            Binding binding2 = new Binding();
            binding2.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            binding2.Path = new PropertyPath("Record.DataItem[allow_check]");

            Setter set2 = new Setter();
            set2.Property = Control.IsEnabledProperty;
            set2.Value = false;

            temp2.Binding = binding2;
            temp2.Value = false;
            temp2.Setters.Add(set2);
            style2.Triggers.Add(temp2);
            // Without the "2" option, the isdelete_voucher column keeps the default editor style.
            if (M_TT_AD_HDDT.Equals("2"))
                grid.FieldLayouts[0].Fields["isdelete_voucher"].Settings.EditorStyle = style2;
        }

        /// <summary>
        /// Returns every dmnt row plus the constant columns ma_nt0 (the base currency) and
        /// read_num_type (the M_READ_NUM option), under the name TableNTInfo that HDDT passes to
        /// the amount-to-words module.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand cmd = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cmd.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            cmd.Parameters.Add("@Type", SqlDbType.Char, 1).Value = SysObj.GetOption("M_READ_NUM");

            DataTable dmnt = SysObj.ExcuteReader(cmd).Tables[0].Copy();
            dmnt.TableName = "TableNTInfo";

            // Removes any earlier TableNTInfo from DsTrans so the caller can add the new one
            // without a duplicate name.
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0)
                DsTrans.Tables.Remove("TableNTInfo");

            return dmnt;
        }

        /// <summary>
        /// Fields hidden when discounts are switched off.
        /// </summary>
        private static string[] hiddenCkFields = new string[] { "t_ck_nt", "t_ck", "tl_ck", "ck_nt", "tk_ck", "ck" };
        /// <summary>
        /// A browse string is a ';' list of entries, each a ':' list whose first part is the field
        /// name. Listed fields get ":IV" appended: "ck:80:h=CK;ten_vt:200" becomes
        /// "ck:80:h=CK:IV;ten_vt:200". Empty entries stay, so the ';' positions are kept.
        /// </summary>
        public static string EditCkFields(string values)
        {
            string[] arraySplit = values.Split(';');
            arraySplit = arraySplit.Select(x =>
            {
                if (x == string.Empty) return x;

                string[] properties = x.Split(':');
                // The match is exact on the untrimmed name, so " ck" with a leading space is not
                // hidden.
                if (hiddenCkFields.Any(a => a == properties[0])) return x + ":IV";

                return x;
            }).ToArray();

            return string.Join(";", arraySplit);
        }

        /// <summary>
        /// Field shown only for actions 9 and 3.
        /// </summary>
        private static string[] hiddenFieldsDel = new string[] { "isdelete_voucher" };
        /// <summary>
        /// Hides isdelete_voucher with ":IV", using the same entry rules as EditCkFields.
        /// </summary>
        public static string EditFieldsDel(string values)
        {
            string[] arraySplit = values.Split(';');
            arraySplit = arraySplit.Select(x =>
            {
                if (x == string.Empty) return x;

                string[] properties = x.Split(':');
                if (hiddenFieldsDel.Any(a => a == properties[0])) return x + ":IV";

                return x;
            }).ToArray();

            return string.Join(";", arraySplit);
        }

        /// <summary>
        /// Fields hidden when the km option is off.
        /// </summary>
        private static string[] hiddenKmFields = new string[] { "km_ck", "tk_km_i" };
        /// <summary>
        /// Appends ":IV" to km_ck and tk_km_i entries, using the same entry rules as EditCkFields.
        /// </summary>
        public static string EditKmFields(string values)
        {
            string[] arraySplit = values.Split(';');
            arraySplit = arraySplit.Select(x =>
            {
                if (x == string.Empty) return x;

                string[] properties = x.Split(':');
                if (hiddenKmFields.Any(a => a == properties[0])) return x + ":IV";

                return x;
            }).ToArray();

            return string.Join(";", arraySplit);
        }
        /// <summary>
        /// Exchange-rate fields hidden in layout 0.
        /// </summary>
        private static string[] hiddenTyGiaFields = new string[] { "ty_gia", "ty_giaf" };
        /// <summary>
        /// Appends ":IV" to ty_gia and ty_giaf entries, using the same entry rules as EditCkFields.
        /// </summary>
        public static string EditTyGiaFields(string values)
        {
            string[] arraySplit = values.Split(';');
            arraySplit = arraySplit.Select(x =>
            {
                if (x == string.Empty) return x;

                string[] properties = x.Split(':');
                if (hiddenTyGiaFields.Any(a => a == properties[0])) return x + ":IV";

                return x;
            }).ToArray();

            return string.Join(";", arraySplit);
        }

        /// <summary>
        /// Currency fields hidden in layout 0.
        /// </summary>
        private static string[] hiddenMaNTFields = new string[] { "ma_nt", "gia_nt", "tien_nt" };
        /// <summary>
        /// Appends ":IV" to ma_nt, gia_nt and tien_nt entries, using the same entry rules as
        /// EditCkFields.
        /// </summary>
        public static string EditMaNTFields(string values)
        {
            string[] arraySplit = values.Split(';');
            arraySplit = arraySplit.Select(x =>
            {
                if (x == string.Empty) return x;

                string[] properties = x.Split(':');
                if (hiddenMaNTFields.Any(a => a == properties[0])) return x + ":IV";

                return x;
            }).ToArray();

            return string.Join(";", arraySplit);
        }

        /// <summary>
        /// Finds the user's template and reads M_KM_CK and M_AR_CK from that template's options.
        /// When there are no templates, or the user does not have exactly one template_user row,
        /// both are 1 and no columns are hidden.
        /// </summary>
        static void getSTTmau()
        {
            SqlCommand sqlCmd = new SqlCommand();
            // Two result sets in one call: all templates for the language, then the user's
            // template row.
            sqlCmd.CommandText = "SELECT a.stt_mau, a.dien_giai, a.dien_giai2, b.* FROM dmtemplate a INNER JOIN dmfile b ON a.path = b.path AND a.file_name = b.file_name WHERE a.languageid LIKE @languageid ORDER BY stt_mau;";
            sqlCmd.CommandText += "SELECT * FROM template_user WHERE languageid LIKE @language_id AND user_name LIKE @user_name";
            sqlCmd.Parameters.Add(new SqlParameter("@languageid", SqlDbType.NVarChar)).Value = LanID;
            sqlCmd.Parameters.Add(new SqlParameter("@language_id", SqlDbType.NVarChar)).Value = LanID;
            sqlCmd.Parameters.Add(new SqlParameter("@user_name", SqlDbType.Char)).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();

            DataSet ds1 = SysObj.ExcuteReader(sqlCmd);
            if (ds1.Tables[0].Rows.Count > 0 && ds1.Tables[1].Rows.Count == 1)
            {
                // stt_mau_temlate is updated only when exactly one template has that number.
                // Otherwise the options below are read with the previous value, -1 at the start.
                DataRow[] dr_temp = ds1.Tables[0].Select("stt_mau = " + ds1.Tables[1].Rows[0]["stt_mau"].ToString());
                if (dr_temp.Length == 1)
                {
                    stt_mau_temlate = Convert.ToInt32(ds1.Tables[1].Rows[0]["stt_mau"].ToString());
                }
                // The options are read by template number; Convert.ToInt16 throws when an option
                // is not a number.
                M_KM_CK = Convert.ToInt16(SysObj.GetOption(stt_mau_temlate.ToString(), "M_KM_CK"));
                M_AR_CK = Convert.ToInt16(SysObj.GetOption(stt_mau_temlate.ToString(), "M_AR_CK"));
            }
            else
            {
                M_KM_CK = 1;
                M_AR_CK = 1;
            }
        }

        /// <summary>
        /// Removes every master and detail row with this stt_rec from DsTrans and rebinds the
        /// grids. Errors are logged, and the caller's chekacc is not changed.
        /// </summary>
        static void dropRow(string stt_rec)
        {
            try
            {
                DataRow[] drs;
                // An empty view skips the Select; the stt_rec value is placed inside quotes in the
                // filter expression.
                if (DsTrans.Tables[0].DefaultView.Count > 0)
                {
                    drs = DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow dr in drs)
                        DsTrans.Tables[0].Rows.Remove(dr);
                }
                if (DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    drs = DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow dr in drs)
                        DsTrans.Tables[1].Rows.Remove(dr);
                }
                reload();
            }
            catch(Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Builds a comma list of the voucher codes in command_hddt for this menu. Admins get every
        /// row; other users only rows whose menu_id_ct appears in their '/'-separated colName
        /// value. A user with "A/B" and rows (HDA, A) and (HD1, C) gets "HDA".
        /// </summary>
        public static string getListCT(string colName)
        {
            int value;
            // A null is_admin counts as 0, and a value that does not parse as an integer also
            // leaves 0.
            int.TryParse(SysObj.UserInfo.Rows[0]["is_admin"] == DBNull.Value ? "0" : SysObj.UserInfo.Rows[0]["is_admin"].ToString(), out value);
            string list_ma_ct = string.Empty;

            // The member list is compared with trimmed menu_id_ct values, so the entries must
            // match exactly.
            string[] member_menu_id_nhom_ct = SysObj.UserInfo.Rows[0][colName].ToString().Split('/');
            cmd = new SqlCommand("SELECT ma_ct, menu_id_ct FROM command_hddt WHERE menu_id = @menu_id");
            cmd.Parameters.Add("@menu_id", SqlDbType.VarChar).Value = (object)Menu_Id ?? string.Empty;
            DataRowCollection drs = SysObj.ExcuteReader(cmd).Tables[0].Rows;
            if (value == 0)
            {
                foreach (DataRow dr in drs)
                {
                    if (Array.Exists(member_menu_id_nhom_ct, ele => ele == dr["menu_id_ct"].ToString().Trim()))
                        list_ma_ct += dr["ma_ct"].ToString().Trim() + ",";
                }
            }
            else
            {
                foreach (DataRow dr in drs)
                    list_ma_ct += dr["ma_ct"].ToString().Trim() + ",";
            }
            // Removes the trailing comma; an empty list stays empty.
            if (list_ma_ct != string.Empty) list_ma_ct = list_ma_ct.Substring(0, list_ma_ct.Length - 1);
            return list_ma_ct;
        }
        private static void Post(int ispostck, string ma_ct, string _stt_rec)
        {
            SqlCommand cmd = null;
            // Command_strbrw is whatever row was loaded last, by QueryData or oBrowse_F5.
            string postsp = Command_strbrw["sp_post"].ToString();
            if (postsp != string.Empty)
            {
                cmd = new SqlCommand("exec [dbo].[" + postsp + "] @stt_rec");
                if (isHuyHDDT)
                {
                    string comm = "SELECT [procedure] FROM dmct WHERE ma_ct = @ma_ct";
                    SqlCommand cmdProc = new SqlCommand(comm);
                    cmdProc.Parameters.Add("@ma_ct", SqlDbType.VarChar).Value = ma_ct;
                    // Rows[0] requires a dmct row for ma_ct, and its procedure text is executed as
                    // the whole command.
                    cmd = new SqlCommand(SysObj.ExcuteReader(cmdProc).Tables[0].Rows[0][0].ToString());
                }
                // Both command forms receive the same @stt_rec parameter.
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar, 50).Value = _stt_rec;
                SysObj.ExcuteNonQuery(cmd);
            }
        }
        /// <summary>
        /// Returns 1 when no book matching ma_qs has ngay_qs1 on or before ngay_ct, 2 when the user
        /// has no dmuserqs right to it, 3 when none has ngay_ct on or before ngay_ct, and 0 when
        /// all three pass. ngay_ct is a yyyyMMdd string. ma_qs is matched with LIKE.
        /// </summary>
        public static int CheckQS(string ma_qs, string ngay_ct, int user_id)
        {
            SqlCommand cmd_Check = new SqlCommand();


            cmd_Check.CommandText = "if not exists (select 1 from dmqs where ngay_qs1 <= @ngay_ct and ma_qs like @ma_qs )";
            cmd_Check.CommandText += "\tselect 1";

            cmd_Check.CommandText += "else";
            cmd_Check.CommandText += "\tif not exists (select 1 from dmqs where ma_qs in (select ma_qs from dmuserqs where [user_id] = @user_id) and ma_qs like @ma_qs )";
            cmd_Check.CommandText += "\t\tselect 2";
            cmd_Check.CommandText += "\telse";
            cmd_Check.CommandText += "\t    if not exists (select 1 from dmqs where ngay_ct <= @ngay_ct and ma_qs like @ma_qs )";
            cmd_Check.CommandText += "\t\t    select 3";
            cmd_Check.CommandText += "\t    else";
            cmd_Check.CommandText += "\t\t    select 0";
            cmd_Check.Parameters.Add("@ngay_ct", SqlDbType.VarChar).Value = ngay_ct ?? string.Empty;
            cmd_Check.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ma_qs;
            cmd_Check.Parameters.Add("@user_id", SqlDbType.Int).Value = user_id;

            // ExcuteScalar returns the single number selected by whichever branch ran.
            return Convert.ToInt32(SysObj.ExcuteScalar(cmd_Check));
        }
        /// <summary>
        /// Swaps bound fields in a browse string: ngay_lct with ngay_ct_tt0, and so_ct_hddt with
        /// so_ct_tt0. Only the name changes; width and header stay in place. "so_ct_tt0:100:h=X"
        /// becomes "so_ct_hddt:100:h=X". The static dcFields assigned first is not read by the
        /// loop.
        /// </summary>
        public static string ChangeDcFields(string values)
        {
            dcFields = "ngay_ct_tt0:85:h=Ngày thay thế:D;so_ct_tt0:100:h=Số hđ thay thế";
            if ( !M_LAN.Equals( "V" ) ) dcFields = "ngay_ct_tt0:85:h=Replace date:D;so_ct_tt0:100:h=Voucher replace no.";
            string[] arraySplit = values.Split(';');
            arraySplit = arraySplit.Select(x =>
            {
                if (x == string.Empty) return x;

                string[] properties = x.Split(':');
                // Replace changes every occurrence of the name inside the entry, including any in
                // its header text.
                if (properties[0].Trim().Equals("ngay_lct")) return x.Replace("ngay_lct", "ngay_ct_tt0");
                else if (properties[0].Trim().Equals("so_ct_hddt")) return x.Replace("so_ct_hddt", "so_ct_tt0");
                else if (properties[0].Trim().Equals("so_ct_tt0")) return x.Replace("so_ct_tt0", "so_ct_hddt");
                else if (properties[0].Trim().Equals("ngay_ct_tt0")) return x.Replace("ngay_ct_tt0", "ngay_lct");
                else return x;
            }).ToArray();

            return string.Join(";", arraySplit);
        }
        /// <summary>
        /// Written by ChangeDcFields. AddDcFields declares a local with the same name and never
        /// reads this one.
        /// </summary>
        static string dcFields = string.Empty;
        /// <summary>
        /// Inserts the ngay_ct_tt0 and so_ct_tt0 entries right after the so_ct_hddt entry. Both are
        /// frozen (FL), and the header text depends on M_LAN. A string without so_ct_hddt is
        /// returned unchanged.
        /// </summary>
        public static string AddDcFields(string values)
        {
            string dcFields = "ngay_ct_tt0:85:h=Ngày hđ thay thế:FL:D;so_ct_tt0:100:h=Số hđ thay thế:FL";
            if ( !M_LAN.Equals( "V" ) ) dcFields = "ngay_ct_tt0:85:h=Replace date:D:FL;so_ct_tt0:100:h=Voucher replace no.:FL";
            string[] arraySplit = values.Split(';');
            arraySplit = arraySplit.Select(x =>
            {
                if (x == string.Empty) return x;

                string[] properties = x.Split(':');
                // The inserted text contains ';', so after the join the two new fields become
                // separate entries.
                if (properties[0].Trim().Equals("so_ct_hddt")) return x + ";" + dcFields;

                return x;
            }).ToArray();

            return string.Join(";", arraySplit);
        }
        /// <summary>
        /// True when StartUpTrans.GetQs finds the book and its mau_hd is filled. HDDT's cancel runs
        /// CheckQS only then.
        /// </summary>
        private static bool CheckND51(string ma_qs)
        {
            bool temp = false;
            DataRow qs = StartUpTrans.GetQs(ma_qs);
            if (qs != null && !string.IsNullOrEmpty(qs["mau_hd"].ToString().Trim())) temp = true;
            else temp = false;
            return temp;
        }

        /// <summary>
        /// Prepares dsEnd for service 2. Master columns are added with defaults only when missing;
        /// all writes go to Master row 0. HD3 and HD4 totals are negated, so a t_tt of 500 is sent
        /// as -500. Detail lines get a 1-based stt, a rate, t_thue copied from thue, and loai_dc -1
        /// when that column exists.
        /// </summary>
        private static DataSet ColumnThaiSon(DataSet dsData, int trang_thai_dc)
        {
            // Company name and address are taken from rows 1 and 4 of the registration table; a
            // null table gives empty strings.
            DataTable regInfo = SysObj.GetRegInfo();
            if (dsData.Tables.Contains("Master"))
            {
                if (dsData.Tables["Master"].Columns.Contains("loai_kh"))
                {
                    // Customer type "0" sends neither customer code nor name.
                    if (dsData.Tables["Master"].Rows[0]["loai_kh"].ToString().Equals("0"))
                    {
                        dsData.Tables["Master"].Rows[0]["ma_kh"] = string.Empty;
                        dsData.Tables["Master"].Rows[0]["ten_kh"] = string.Empty;
                    }
                }
                // ma_loai_hd defaults to "01" and ten_loai_hd to empty when missing.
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
                {
                    // ngay_hd, built as dd/MM/yyyy in HDDT, is parsed with the current culture and
                    // rewritten as yyyy-MM-dd.
                    dsData.Tables["Master"].Rows[0]["ngay_hd"] = DateTime.Parse(dsData.Tables["Master"].Rows[0]["ngay_hd"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('/', '-');
                }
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
                    // The seller's tax number comes from the M_MA_THUE option.
                    dsData.Tables["Master"].Rows[0]["mst_cty"] = SysObj.GetOption("M_MA_THUE");
                }
                if (!dsData.Tables["Master"].Columns.Contains("ten_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("ten_cty");
                    dsData.Tables["Master"].Rows[0]["ten_cty"] = regInfo != null ? regInfo.Rows[1]["content"].ToString() : string.Empty;
                }
                if (!dsData.Tables["Master"].Columns.Contains("dia_chi_cty"))
                {
                    dsData.Tables["Master"].Columns.Add("dia_chi_cty");
                    dsData.Tables["Master"].Rows[0]["dia_chi_cty"] = regInfo != null ? regInfo.Rows[4]["content"].ToString() : string.Empty;
                }
                if (!dsData.Tables["Master"].Columns.Contains("tam_ung"))
                {
                    dsData.Tables["Master"].Columns.Add("tam_ung", typeof(decimal));
                    dsData.Tables["Master"].Rows[0]["tam_ung"] = 0;
                }
                // trang_thai_dc holds the value chosen by GetDataFromPartner for the action.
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

                // The *00 columns start empty; HDDT's adjust and replace branches fill them for
                // service 2.
                if (!dsData.Tables["Master"].Columns.Contains("so_ct_hddt00"))
                {
                    dsData.Tables["Master"].Columns.Add("so_ct_hddt00");
                }
                if (!dsData.Tables["Master"].Columns.Contains("mau_hddt00"))
                {
                    dsData.Tables["Master"].Columns.Add("mau_hddt00");
                }
                if (!dsData.Tables["Master"].Columns.Contains("so_seri_hddt00"))
                {
                    dsData.Tables["Master"].Columns.Add("so_seri_hddt00");
                }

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

                // The totals are cast to decimal and negated in place; HDDT built them as
                // decimals.
                if (M_MA_CT.Equals("HD3") || M_MA_CT.Equals("HD4"))
                {
                    dsData.Tables["Master"].Rows[0]["t_tt"] = -(decimal)dsData.Tables["Master"].Rows[0]["t_tt"];
                    dsData.Tables["Master"].Rows[0]["t_thue"] = -(decimal)dsData.Tables["Master"].Rows[0]["t_thue"];
                    dsData.Tables["Master"].Rows[0]["t_tien"] = -(decimal)dsData.Tables["Master"].Rows[0]["t_tien"];
                }
            }
            if (dsData.Tables.Contains("detail"))
            {
                if (!dsData.Tables["detail"].Columns.Contains("stt")) dsData.Tables["detail"].Columns.Add("stt", typeof(int));
                if (!dsData.Tables["detail"].Columns.Contains("thue_suat")) dsData.Tables["detail"].Columns.Add("thue_suat", typeof(decimal));
                if (!dsData.Tables["detail"].Columns.Contains("t_thue")) dsData.Tables["detail"].Columns.Add("t_thue", typeof(decimal));
                int rowCount = dsData.Tables["detail"].Rows.Count;

                // The master rate is used for every line except with HD1 and HD4, whose lines
                // carry their own thue_suati.
                decimal thue_suat_master = decimal.Parse(dsData.Tables["Master"].Rows[0]["thue_suat"].ToString());
                bool isReturnCredit = false;
                // loai_dc exists only when HDDT built the tables for an adjustment.
                if (dsData.Tables["detail"].Columns.Contains("loai_dc")) isReturnCredit = true;

                for (int i = 0; i < rowCount; i++)
                {
                    // stt numbers the lines from 1 in dsEnd order, which includes any discount
                    // line at the end.
                    dsData.Tables["detail"].Rows[i]["stt"] = i + 1;
                    if (M_MA_CT.Equals("HD1") || M_MA_CT.Equals("HD4")) dsData.Tables["detail"].Rows[i]["thue_suat"] = dsData.Tables["detail"].Rows[i]["thue_suati"];
                    else dsData.Tables["detail"].Rows[i]["thue_suat"] = thue_suat_master;
                    dsData.Tables["detail"].Rows[i]["t_thue"] = dsData.Tables["detail"].Rows[i]["thue"];
                    if (isReturnCredit)
                    {
                        dsData.Tables["detail"].Rows[i]["loai_dc"] = -1;
                    }
                }
            }
            return dsData;
        }
        /// <summary>
        /// Prepares dsEnd for service 3. ngay_hd is rewritten as yyyy/MM/dd, and detail lines get
        /// stt, thue_suat and t_thue the same way as in ColumnThaiSon, without loai_dc or master
        /// changes.
        /// </summary>
        private static DataSet DataMinvoice(DataSet data)
        {
            #region master if
            if (data.Tables["Master"].Columns.Contains("ngay_hd"))
            {
                // "yyyy-MM-dd" has literal dashes, so the Replace gives slashes, for example day 5
                // of month 3 becomes yyyy/03/05.
                data.Tables["Master"].Rows[0]["ngay_hd"] = DateTime.Parse(data.Tables["Master"].Rows[0]["ngay_hd"].ToString().Trim()).ToString("yyyy-MM-dd").Replace('-', '/');
            }
            #endregion master if
            #region detail if
            if (data.Tables.Contains("detail"))
            {
                if (!data.Tables["detail"].Columns.Contains("stt")) data.Tables["detail"].Columns.Add("stt", typeof(int));
                if (!data.Tables["detail"].Columns.Contains("thue_suat")) data.Tables["detail"].Columns.Add("thue_suat", typeof(decimal));
                if (!data.Tables["detail"].Columns.Contains("t_thue")) data.Tables["detail"].Columns.Add("t_thue", typeof(decimal));
                int rowCount = data.Tables["detail"].Rows.Count;
                decimal thue_suat_master = decimal.Parse(data.Tables["Master"].Rows[0]["thue_suat"].ToString());
                for (int i = 0; i < rowCount; i++)
                {
                    data.Tables["detail"].Rows[i]["stt"] = i + 1;
                    if (M_MA_CT.Equals("HD1") || M_MA_CT.Equals("HD4")) data.Tables["detail"].Rows[i]["thue_suat"] = data.Tables["detail"].Rows[i]["thue_suati"];
                    else data.Tables["detail"].Rows[i]["thue_suat"] = thue_suat_master;
                    data.Tables["detail"].Rows[i]["t_thue"] = data.Tables["detail"].Rows[i]["thue"];
                }
            }
            #endregion detail if
            return data;
        }
        /// <summary>
        /// Stores the returned xml in xml_inv of table m_phdbf. Any error is swallowed, so a failed
        /// write never fails the invoice action.
        /// </summary>
        private static void UpdateXML(string m_phdbf, string stt_rec, string xml)
        {
            try
            {
                SqlCommand cmd = new SqlCommand(string.Format("update {0} set xml_inv = @Xml where stt_rec = @stt_rec", m_phdbf));
                cmd.Parameters.Add("@Xml", SqlDbType.NVarChar).Value = xml;
                cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
                SysObj.ExcuteNonQuery(cmd);
            }
            catch { }
        }
        /// <summary>
        /// Copies the extra columns named in the M_INV_CUS_PH (master) and M_INV_CUS_CT (detail)
        /// options, ';'-separated, from the filtered source record into dsEnd. It then sets the
        /// Master pattern and serial from the static fields and so_ct_hddt from the source row.
        /// </summary>
        private static DataSet DataCustomize(DataSet data0, DataSet dsFilter)
        {
            string p_ph = ((object)SysObj.GetOption("M_INV_CUS_PH")).ToString().Trim();
            string p_ct = ((object)SysObj.GetOption("M_INV_CUS_CT")).ToString().Trim();
            string[] F0 = p_ph.Split(';');
            string[] F1 = p_ct.Split(';');
            Type tpe;
            // An empty option is skipped. Otherwise each named master column not already in dsEnd
            // is added with the source column's type and value.
            if (F0.Count() > 0 && p_ph != string.Empty)
            {
                if (data0.Tables.Contains("Master"))
                {
                    foreach (string Fl0 in F0)
                    {
                        // A name that is not in the source table makes Columns[Fl0] null, and
                        // reading its type throws into HDDT's catch.
                        if (!data0.Tables["Master"].Columns.Contains(Fl0))
                        {
                            tpe = dsFilter.Tables[0].Columns[Fl0].DataType;
                            data0.Tables["Master"].Columns.Add(Fl0, tpe);
                            data0.Tables["Master"].Rows[0][Fl0] = dsFilter.Tables[0].Rows[0][Fl0];
                        }
                    }
                }
            }
            if (F1.Count() > 0 && p_ct != string.Empty)
            {
                if (data0.Tables.Contains("detail"))
                {
                    // Detail columns are added only when missing, but the copy loop below writes
                    // every listed column, so a listed column that already exists is overwritten
                    // with the source value.
                    int detailCount = data0.Tables["detail"].Rows.Count;
                    foreach (string Fl1 in F1)
                    {
                        if (!data0.Tables["detail"].Columns.Contains(Fl1))
                        {
                            tpe = dsFilter.Tables[1].Columns[Fl1].DataType;
                            data0.Tables["detail"].Columns.Add(Fl1, tpe);
                        }
                    }
                    // Rows are matched by position and the loop stops at the shorter table, so an
                    // extra discount line at the end of dsEnd gets no copied values.
                    for (int i = 0; i < detailCount && i < dsFilter.Tables[1].Rows.Count; i++)
                    {
                        foreach (string Fl1 in F1)
                        {
                            data0.Tables["detail"].Rows[i][Fl1] = dsFilter.Tables[1].Rows[i][Fl1];
                        }
                    }
                }
            }
            // The Master row always ends with the static pattern and serial, replacing what HDDT
            // put there.
            if (!data0.Tables["Master"].Columns.Contains("mau_hddt"))
            {
                tpe = dsFilter.Tables[0].Columns["mau_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("mau_hddt", tpe);
            }
            data0.Tables["Master"].Rows[0]["mau_hddt"] = pattern;

            if (!data0.Tables["Master"].Columns.Contains("so_seri_hddt"))
            {
                tpe = dsFilter.Tables[0].Columns["so_seri_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_seri_hddt", tpe);
            }
            data0.Tables["Master"].Rows[0]["so_seri_hddt"] = serial;

            if (!data0.Tables["Master"].Columns.Contains("so_ct_hddt"))
            {
                tpe = dsFilter.Tables[0].Columns["so_ct_hddt"].DataType;
                data0.Tables["Master"].Columns.Add("so_ct_hddt", tpe);
            }
            // The number comes from the source row's so_ct_hddt column.
            data0.Tables["Master"].Rows[0]["so_ct_hddt"] = dsFilter.Tables[0].Rows[0]["so_ct_hddt"];


            return data0;
        }
        /// <summary>
        /// Shows the shared progress window (with Set(7)) or hides it, and does nothing when it is
        /// null.
        /// </summary>
        private static void ShowWaiting(bool IsShow)
        {
            if (frmWaiting != null)
            {
                if (IsShow)
                {
                    frmWaiting.Show();
                    frmWaiting.Set(7);
                }
                else frmWaiting.Hide();
            }
        }

        /// <summary>
        /// Resets an original invoice to tinh_trang_hddt '2' and posts it, unless hddt_EnableCancel
        /// returns a value for it. Empty arguments return at once.
        /// </summary>
        private static void Update_hdb(string stt_rec, string ma_ct, string ph)
        {
            if (stt_rec == "" || ma_ct == "" || ph == "") return;
            SqlCommand cmd = new SqlCommand("EXEC hddt_EnableCancel @Stt_rec");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            // Only a null or DBNull scalar lets the reset go ahead.
            object scobj = SysObj.ExcuteScalar(cmd);

            if (scobj != null && scobj != DBNull.Value) return; // Chứng từ có chứng từ thanh toán tham chiếu thì bỏ qua post
            // Placed into the SQL text through LTRIM(STR(...)), so the column receives '2'.
            string tinh_trang_hddt = "2";

            cmd = new SqlCommand("UPDATE  " + ph + " set tinh_trang_hddt = LTRIM(STR(" + tinh_trang_hddt + ")), [date]=CONVERT(varchar(8), getdate(), 112),[time]=CONVERT(VARCHAR(8),GETDATE(),108),[user_id]=CONVERT(varchar(10)," + M_USER_ID + ") WHERE stt_rec = @stt_rec");
            cmd.Parameters.Add("@stt_rec", SqlDbType.VarChar).Value = stt_rec;
            SysObj.ExcuteNonQuery(cmd);
            // Post runs the dmct procedure here, because HDDT's cancel set isHuyHDDT before
            // calling this.
            Post(0, ma_ct, stt_rec);
        }

        /// <summary>
        /// Returns hddt_GetStt_rec_tt's scalar as a string, or "" for an empty input or a null or
        /// DBNull result.
        /// </summary>
        private static string GetStt_rec_tt(string stt_rec)
        {
            if (stt_rec == "") return "";
            SqlCommand cmd = new SqlCommand("EXEC hddt_GetStt_rec_tt @Stt_rec");
            cmd.Parameters.Add("@Stt_rec", SqlDbType.VarChar).Value = stt_rec;
            object scobj = SysObj.ExcuteScalar(cmd);

            if (scobj != null && scobj != DBNull.Value) return scobj.ToString();
            else return "";
        }

        /// <summary>
        /// Returns 1 when payment documents already reference the record, otherwise the procedure's
        /// value, 0 when neither check runs. Codes in the first list run CheckEditVoucher; codes in
        /// the second list run CheckEditVouchertt, only if the first gave 0.
        /// </summary>
        public static int CheckPhanBo(string stt_rec)
        {
            int status = 0;
            string checkMaCT = M_MA_CT;
            string checkMaCtPN = "PN1;PN9;HD9;PN2;PN6;HD1;HD2;HD6;PC1;BN1;PT1;BC1;PNG;PNA;PNB;PNC;HDM;HDA;HDB;HDX;PXF;PNF;HD5";
            string checkMaCtPC = "HD3;HD4;PN9;HD9;PC1;BN1;PT1;BC1;PXF";
            // Contains is a substring test on the ';' string: "HD4" is not in the first list but
            // is in the second, so only CheckEditVouchertt runs. A comma list such as "HDA,HD1"
            // matches neither list and returns 0.
            if (checkMaCtPN.Contains(checkMaCT))
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[CheckEditVoucher] @stt_rec");
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                status = (int)SysObj.ExcuteScalar(cmd);
            }
            // PXF is in both lists, so its second check runs only when the first returns 0. The
            // (int) cast requires the procedure to return an int.
            if (checkMaCtPC.Contains(checkMaCT) && status == 0)
            {
                SqlCommand cmd = new SqlCommand("exec [dbo].[CheckEditVouchertt] @stt_rec");
                cmd.Parameters.Add("@stt_rec", SqlDbType.Char, 11).Value = stt_rec;
                status = (int)SysObj.ExcuteScalar(cmd);
            }
            return status;
        }

        /// <summary>
        /// Appends ":IV" to the entries whose first ':' part equals one of hiddenFields, keeping
        /// empty entries and order. QueryData uses it to hide ma_kh2 and ma_kh2_i for HD4.
        /// </summary>
        public static string SetHiddenFields(string strbrowe, string[] hiddenFields)
        {
            string[] arraySplit = strbrowe.Split(';');
            arraySplit = arraySplit.Select(x =>
            {
                if (x == "") return x;
                string[] properties = x.Split(':');
                if (hiddenFields.Any(a => a == properties[0]))
                {
                    return x + ":IV";
                }
                return x;
            }).ToArray();
            return string.Join(";", arraySplit);
        }
    }
}

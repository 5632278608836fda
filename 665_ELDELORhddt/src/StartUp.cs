/*
 * Drives a WPF invoice browse screen over SQL Server. Run reads system options, builds a
 * date-range table and shows the FormLoc filter dialog. QueryData runs the configured stored
 * procedure once per comma-separated ma_ct, merges the results into DsTrans and shows them in a
 * FormBrowseHDDT2 master/detail grid. On first load QueryData edits the ';'/':' browse layout
 * strings, creates the grid and wires keyboard and toolbar handlers chosen by the two xuLy codes;
 * later calls, such as the one from oBrowse_CTRL_R, reuse and rebind that grid. The SHIFT and
 * Replace handlers commit grid edits, copy pattern, serial and despattern into CALMEVIA and call
 * CALMEVIA.ProcessEI on DsTrans. All state lives in static fields, so QueryData must have run with
 * isFirstLoad true before any handler, reload or ReLoadBtnDetail touches oBrowse or DsTrans.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using FA11Einvoice;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using LordeVik;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FormBrowseHDDT2;
using CALMEVIA;
using JalroTra;
using Button = System.Windows.Controls.Button;
using ToolBar = System.Windows.Controls.ToolBar;

namespace ELDELOR_hddt
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Snapshot of the cell values of the last activated grid record, filled by
        /// DataGrid_RecordActivated. It is sized once from the first activated record's cell count
        /// and reused after that.
        /// </summary>
        private static object[] arraySeletedCells;
        /// <summary>
        /// Shared command that QueryData replaces on each call with the stored-procedure call, then
        /// reuses for every ma_ct in its loop by changing parameter values only.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Menu command row from SysFunc.GetCommandInfo. QueryData reads its store_proc,
        /// VBrowse/EBrowse and bar columns. Run shows FormLoc only when this row is non-null.
        /// </summary>
        private static DataRow CommandInfo;
        private static FormLoc _frmLoc;
        private static ToolBar tb;
        private static FormBrowseHDDT2 oBrowse;
        /// <summary>
        /// Browse layout row from SysFunc.GetStringBrowse. It is fetched for the whole ma_ct list
        /// on first load, re-fetched for the single loaded code (or HDA) after each query, and
        /// fetched per active row in oBrowse_F5.
        /// </summary>
        private static DataRow Command_strbrw;
        /// <summary>
        /// Set by getSTTmau from template options. A value of zero makes QueryData append :IV to
        /// the ck entries of the layout strings.
        /// </summary>
        private static int M_AR_CK;
        /// <summary>
        /// Same as M_AR_CK, but a value of zero marks the km_ck and tk_km_i entries.
        /// </summary>
        private static int M_KM_CK;
        /// <summary>
        /// Template number used as the key for the M_KM_CK and M_AR_CK options. It stays -1 unless
        /// getSTTmau finds exactly one matching template.
        /// </summary>
        private static int stt_mau_temlate = -1;
        private static string LanID = string.Empty;
        public static string M_MA_CT = string.Empty;
        public static string M_MA_QS = string.Empty;
        /// <summary>
        /// serial, pattern and despattern come from the dmqs row for ma_qs on first load. They are
        /// copied into the matching CALMEVIA fields before every ProcessEI call. despattern is
        /// language-dependent text built from the other two.
        /// </summary>
        public static string serial = string.Empty;
        public static string pattern = string.Empty;
        private static string despattern = string.Empty;
        public static string M_PH_HDDT_HD4 = string.Empty;
        /// <summary>
        /// Cap on how many rows Ctrl+A or Ctrl+U change in SelectAll. Run overwrites it from the
        /// M_LIMIT_HDDT system variable, and a value of 0 makes SelectAll change nothing.
        /// </summary>
        public static int M_LIMIT_HDDT = 100;
        /// <summary>
        /// dmct row for the ma_ct list, loaded once on first load.
        /// </summary>
        public static DataRow DmctInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static int M_USER_ID;
        public static string M_DVCS = string.Empty;
        public static DataTable dtInfo;
        public static DataSet DsTrans;
        public static string _Para = string.Empty;
        public static string qshdddt = string.Empty;
        public static string strLan = string.Empty;
        /// <summary>
        /// Mode value QueryData picks from the xuLy pair on first load (2, 3, 4 or 9);
        /// oBrowse_SHIFT_V passes it to ProcessEI. It stays -1 when no case matches.
        /// </summary>
        public static int Xuly0 = -1;
        /// <summary>
        /// True while a single ma_ct is loaded and the View button is shown. It gates the F3 key
        /// and keeps QueryData from adding the button or its Click handler twice.
        /// </summary>
        private static bool isF3 = false;

        /// <summary>
        /// Created once, then only shown or collapsed, so it keeps its place in the toolbar across
        /// reloads.
        /// </summary>
        private static ToolBarButton _btnEdit = null;

        /// <summary>
        /// Passed unchanged as the invoice type to every ProcessEI call.
        /// </summary>
        public static string Type_HD = "INVOICES";
        public static string M_TT_AD_HDDT;

        /// <summary>
        /// Field names that the Edit...Fields helpers match exactly against the first ':'-separated
        /// part of a layout entry.
        /// </summary>
        private static string[] hiddenCkFields = new[]{"t_ck_nt","t_ck","tl_ck","ck_nt","tk_ck","ck"};
        private static string[] hiddenKmFields = new[] { "km_ck", "tk_km_i" };
        private static string[] hiddenTyGiaFields = new[] { "ty_gia", "ty_giaf" };
        private static string[] hiddenMaNTFields = new[] { "ma_nt", "gia_nt", "tien_nt" };
        private static string[] hiddenFieldsDel = new[] { "isdelete_voucher" };


        /// <summary>
        /// Entry point. It loads options and system variables into static fields, then opens the
        /// filter dialog modally when a command row exists for Menu_Id. Any exception is shown in a
        /// message box.
        /// </summary>
        public override void Run()
        {
            Namespace = "ELDELOR_hddt";

            try 
            {

                SysObj.SynchroFile(".", "EvreDex.Crypto.dll");

                DateTime d2 = DateTime.Now;

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                M_TT_AD_HDDT = SysObj.GetOption("M_TT_AD_HDDT").ToString();

                // Convert.ToInt16 only accepts -32768 to 32767, so a larger user_id throws and
                // ends Run in the catch below.
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());

                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();
                M_PH_HDDT_HD4 = SysObj.GetSysVar("M_PH_HDDT_HD4").ToString().Trim();
                // int.Parse throws on an empty or non-numeric variable, which also ends Run before
                // FormLoc is shown.
                M_LIMIT_HDDT = int.Parse(SysObj.GetSysVar("M_LIMIT_HDDT").ToString().Trim());

                // dtInfo holds a single row with today's date in both StartDate and EndDate.
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(DateTime));
                dtInfo.Columns.Add("EndDate", typeof(DateTime));
                dtInfo.Rows.Add(new object[] { DateTime.Now.Date, DateTime.Now.Date });
                if (CommandInfo != null)
                {
                    _Para = CommandInfo["parameter"].ToString();
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = (M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()).Cat_Dau();
                    _frmLoc.ShowDialog();
                }

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Ends any open cell edit and writes the active record back, so a freshly ticked tag
        /// reaches DsTrans. It then hands the loaded invoice settings and DsTrans to ProcessEI with
        /// mode 3 and refreshes the toolbar button.
        /// </summary>
        private static void oBrowse_SHIFT_A(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            // Settings are copied into the CALMEVIA static fields right before the call, so the
            // values from this screen are in place for it.
            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;

            CALMEVIA.CALMEVIA.ProcessEI(3, DsTrans, Type_HD, false);
            ReLoadBtnDetail();
        }

        /// <summary>
        /// Same sequence as oBrowse_SHIFT_A but with mode 2, the value QueryData also stores in
        /// Xuly0 for action "1" in view "0".
        /// </summary>
        private static void oBrowse_SHIFT_R(object sender, EventArgs e)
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
        /// Returns true as soon as one tagged row fails either SysFunc.CheckValidNgayKs call, the
        /// first with its ma_ct and the second without. Returns false when no row is tagged or all
        /// rows pass. Each tag is read with bool.Parse on its text.
        /// </summary>
        private static bool check_CT_KS(DataSet ds)
        {
            bool flag = false;
            List<DataRow> arrTag = ds.Tables[0].Select().Where(x => bool.Parse(x["tag"].ToString())).ToList();
            if (arrTag.Count > 0)
            {
                foreach (DataRow row in arrTag)
                {
                    DateTime ngayCt = DateTime.Parse(row["ngay_ct"].ToString().Trim());


                    if (!SysFunc.CheckValidNgayKs(SysObj, ngayCt, row["ma_ct"].ToString().Trim()))
                    {
                        flag = true;
                        break;
                    }
                    if (!SysFunc.CheckValidNgayKs(SysObj, ngayCt))
                    {
                        flag = true;
                        break;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Stops with message 1610 when check_CT_KS flags a tagged row. Otherwise it asks for a
        /// login through FrmLogin, and only on success calls ProcessEI with mode 9 and refreshes
        /// the toolbar button.
        /// </summary>
        private static void oBrowse_SHIFT_C(object sender, EventArgs e)
        {

            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            if (check_CT_KS(DsTrans))
            {
                ExMessageBox.Show(1610, SysObj, "Dữ liệu đã khóa sổ, không được hủy hóa đơn?", "Fast Accounting",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;


            // The login dialog is modal. When IsLogined is false, DsTrans and the toolbar are left
            // as they are.
            FrmLogin frm = new FrmLogin();
            frm.ShowDialog();
            if (frm.IsLogined)
            {
                CALMEVIA.CALMEVIA.ProcessEI(9, DsTrans, Type_HD, false);

                ReLoadBtnDetail();
            }
            
        }

        /// <summary>
        /// Unlike the other shortcuts, it passes Xuly0 (the mode chosen on first load) with true as
        /// the last argument. It neither checks tags nor refreshes the toolbar afterwards.
        /// </summary>
        private static void oBrowse_SHIFT_V(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;

            CALMEVIA.CALMEVIA.ProcessEI(Xuly0, DsTrans, Type_HD, true);
        }

        /// <summary>
        /// Variant of check_CT_KS that checks ngay_ct0 from dmhdtt instead of the row's own
        /// ngay_ct. The lookup uses the row's stt_rec as stt_rec1 plus its ma_ct. Tagged rows with
        /// no dmhdtt match are skipped, so they never set the flag.
        /// </summary>
        private static bool check_CT_KS_tt(DataSet ds)
        {
            bool flag = false;
            List<DataRow> arrTag = ds.Tables[0].Select().Where(x => bool.Parse(x["tag"].ToString())).ToList();
            if (arrTag.Count > 0)
            {
                foreach (DataRow row in arrTag)
                {
                    string sql = "SELECT ngay_ct0 FROM dmhdtt";
                    sql += " WHERE stt_rec1 = @stt_rec1";
                    sql += " AND ma_ct = @ma_ct";
                    SqlCommand cmd = new SqlCommand(sql);
                    cmd.Parameters.Add("@stt_rec1", SqlDbType.NVarChar).Value = row["stt_rec"].ToString().Trim();
                    cmd.Parameters.Add("@ma_ct", SqlDbType.NVarChar).Value = row["ma_ct"].ToString().Trim();
                    DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                    if (dt != null && dt.Rows.Count > 0)
                    {

                        DateTime ngayCt = DateTime.Parse(dt.Rows[0]["ngay_ct0"].ToString().Trim());
                        if (!SysFunc.CheckValidNgayKs(SysObj, ngayCt, row["ma_ct"].ToString().Trim()))
                        {
                            flag = true;
                            break;
                        }
                        if (!SysFunc.CheckValidNgayKs(SysObj, ngayCt))
                        {
                            flag = true;
                            break;
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Toolbar Replace handler. It commits grid edits and stops when check_CT_KS_tt flags a row
        /// or when nothing is tagged. It runs ProcessEI with mode 4 only after a successful login,
        /// but ReLoadBtnDetail runs even if the login is cancelled.
        /// </summary>
        private static void oBrowse_Replace()
        {
            if (oBrowse.DataGrid.ActiveCell != null) oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null) (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            if (check_CT_KS_tt(DsTrans))
            {
                ExMessageBox.Show(1710, SysObj, "Dữ liệu đã khóa sổ, không được thay thế hóa đơn?", "Fast Accounting",
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Tagged rows are copied into a clone of tbMain only to count them; ProcessEI still
            // receives the whole DsTrans.
            DataTable dt = DsTrans.Tables[0].Clone();
            DsTrans.Tables[0].AsEnumerable().Where(x => x.Field<bool>("tag")).CopyToDataTable(dt, LoadOption.PreserveChanges);
            DataRow[] dr = dt.Select();
            int check = dr.Count();
            if (check == 0)
            {
                ExMessageBox.Show(4112, SysObj, "Chọn hóa đơn trước khi thay thế!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;

            }

            CALMEVIA.CALMEVIA.pattern = pattern;
            CALMEVIA.CALMEVIA.serial = serial;
            CALMEVIA.CALMEVIA.despattern = despattern;

            FrmLogin frm = new FrmLogin();
            frm.ShowDialog();
            if (frm.IsLogined)
            {
                CALMEVIA.CALMEVIA.ProcessEI(4, DsTrans, Type_HD, false);
            }

            ReLoadBtnDetail();
        }

        /// <summary>
        /// Kiểm tra có nhiều hơn 1 chứng từ được chọn
        /// </summary>
        /// <param name="tbMaster"></param>
        /// <returns></returns>
        private static string isOneVoucher(DataTable tbMaster)
        {
            // Groups rows by ma_ct and returns the code only when all rows share it, otherwise an
            // empty string. For example, HD3, HD3 gives "HD3" while HD3, HD4 gives "". QueryData
            // calls it only when tbMain has rows.
            string voucherCode = string.Empty;
            var item = from p in tbMaster.AsEnumerable() group p by p.Field<string>("ma_ct") into g select new { Key = g.Key };
            string[] vouchercodes = item.Select(x => x.Key.ToString()).ToArray();
            if (vouchercodes.Length == 1) voucherCode = vouchercodes[0];
            return voucherCode;
        }

        /// <summary>
        /// Loads, merges and shows the invoice rows; errors go to ErrorLog. With isFirstLoad true
        /// it also sets the shared settings, edits the layout strings, creates oBrowse and wires
        /// handlers, then blocks in ShowDialog and finally shuts the application down. With false
        /// it rebinds the existing grid. xuLy[0] selects the action and xuLy[1] the view.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string[] xuLy, object StartDate, object EndDate, string filter, string ma_ct, int KindReport, string ma_qs)
        {
            // An empty ma_ct falls back to the code list InvEnv.DS_MA_CT_SDHD, which the loop
            // below splits on commas.
            if (ma_ct == "")
                ma_ct = InvEnv.DS_MA_CT_SDHD;

            if (isFirstLoad)
            {
                // These values are set only on first load and kept for later reloads, even if the
                // filter form has changed ma_ct or ma_qs since.
                M_MA_CT = ma_ct.Trim();
                M_MA_QS = ma_qs;
                DmctInfo = DataLoader.GetSqlFieldValue(SysObj, "dmct", "ma_ct", ma_ct);

                Command_strbrw = SysFunc.GetStringBrowse(SysObj, ma_ct, Menu_Id, strLan);

                // pattern, serial, qshdddt and despattern change only when ma_qs is non-empty and
                // dmqs has a row for it. For example, mau_hd "P1" and so_seri "S1" give qshdddt
                // "P1|S1".
                if (ma_qs != string.Empty)
                {
                    SqlCommand cmdQS = new SqlCommand("SELECT mau_hd, so_seri FROM dmqs where ma_qs=@ma_qs");
                    cmdQS.Parameters.Add("@ma_qs", SqlDbType.Char).Value = ma_qs;
                    DataTable qs = SysObj.ExcuteReader(cmdQS).Tables[0];
                    if (qs.Rows.Count > 0)
                    {
                        pattern = qs.Rows[0]["mau_hd"].ToString().Trim();
                        serial = qs.Rows[0]["so_seri"].ToString().Trim();
                        qshdddt = pattern + "|" + serial;
                        despattern = M_LAN.Equals("V")
                        ? " theo mẫu số " + pattern + ", ký hiệu " + serial
                        : " according to pattern " + pattern + ", serial " + serial;
                    }
                }
            }

            try
            {
                // Lay cac chuoi trinh bay luoi Browse
                string sVCT = "", sVMT = "", sVCTFields = "", sVMAFields = "";
                if (isFirstLoad)
                {
                    // getSTTmau must run first because it sets M_AR_CK and M_KM_CK, which the
                    // checks below read.
                    getSTTmau();
                    if (Command_strbrw != null)
                    {
                        string[] sV1;
                        string[] sV2;
                        if (strLan.Equals("V"))
                        {
                            // Each browse column holds two layouts split by '|'. Index 0 goes to
                            // the master grid string and index 1 to the detail grid string, so a
                            // value without '|' makes index 1 throw.
                            sV1 = Command_strbrw["VBrowse1"].ToString().Trim().Split('|');
                            sV2 = Command_strbrw["VBrowse2"].ToString().Trim().Split('|');
                        }
                        else
                        {
                            sV1 = Command_strbrw["EBrowse1"].ToString().Trim().Split('|');
                            sV2 = Command_strbrw["EBrowse2"].ToString().Trim().Split('|');
                        }

                        sVCT = sV1[0];
                        sVMT = sV1[1];

                        sVCTFields = sV2[0];
                        sVMAFields = sV2[1];
                    }

                    if (KindReport == 0)
                    {
                        // The master layout is then replaced by the one from CommandInfo: Browse1
                        // for KindReport 0, Browse2 otherwise.
                        sVCT = M_LAN.Equals("V") ? CommandInfo["VBrowse1"].ToString().Trim() : CommandInfo["EBrowse1"].ToString().Trim();
                    }

                    else
                    {
                        sVCT = M_LAN.Equals("V") ? CommandInfo["VBrowse2"].ToString().Trim() : CommandInfo["EBrowse2"].ToString().Trim();
                    }


                    if (KindReport == 0)
                    {
                        // Each Edit/Set helper appends :IV to matching entries of all four
                        // strings. For example, with M_AR_CK 0 the entry "ck:80:h=CK" becomes
                        // "ck:80:h=CK:IV". KindReport 0 marks the ma_nt and ty_gia groups.
                        sVCT = EditMaNTFields(sVCT);
                        sVMT = EditMaNTFields(sVMT);
                        sVCTFields = EditMaNTFields(sVCTFields);
                        sVMAFields = EditMaNTFields(sVMAFields);

                        sVCT = EditTyGiaFields(sVCT);
                        sVMT = EditTyGiaFields(sVMT);
                        sVCTFields = EditTyGiaFields(sVCTFields);
                        sVMAFields = EditTyGiaFields(sVMAFields);
                    }
                    if (M_AR_CK.Equals(0))
                    {
                        sVCT = EditCkFields(sVCT);
                        sVMT = EditCkFields(sVMT);
                        sVCTFields = EditCkFields(sVCTFields);
                        sVMAFields = EditCkFields(sVMAFields);
                    }
                    if (M_KM_CK.Equals(0))
                    {
                        sVCT = EditKmFields(sVCT);
                        sVMT = EditKmFields(sVMT);
                        sVCTFields = EditKmFields(sVCTFields);
                        sVMAFields = EditKmFields(sVMAFields);

                    }

                    // 		---<EDIT THAY THE FIELD>---	//
                    // 		---CHANGE>---	//
                    if (xuLy[0].Equals("3"))
                    {
                        // For action "3", AddDcFields first inserts ngay_ct_tt0 and so_ct_tt0
                        // entries after so_ct_hddt. ChangeDcFields then swaps names, so the
                        // original column binds so_ct_tt0 and the inserted columns bind ngay_lct
                        // and so_ct_hddt under the inserted headers. Reversing the two calls would
                        // give a different layout.
                        sVCT = AddDcFields(sVCT);
                        sVMT = AddDcFields(sVMT);
                        sVCTFields = AddDcFields(sVCTFields);
                        sVMAFields = AddDcFields(sVMAFields);
                        // thay thé cho Dc
                        sVCT = ChangeDcFields(sVCT);
                        sVMT = ChangeDcFields(sVMT);
                        sVCTFields = ChangeDcFields(sVCTFields);
                        sVMAFields = ChangeDcFields(sVMAFields);
                    }
                    // 		---DEL--->	//
                    if (!xuLy[0].Equals("9") && !xuLy[0].Equals("3"))
                    {
                        // isdelete_voucher is marked for every action other than "9" and "3".
                        sVCT = EditFieldsDel(sVCT);
                        sVMT = EditFieldsDel(sVMT);
                        sVCTFields = EditFieldsDel(sVCTFields);
                        sVMAFields = EditFieldsDel(sVMAFields);
                    }
                    
                    // 		---<SET HIDDEN FIELD>---	//
                    if (M_MA_CT == "HD4")
                    {
                        // For HD4, ma_kh2 and ma_kh2_i are marked as well.
                        sVCT = SetHiddenFields(sVCT, new[] { "ma_kh2", "ma_kh2_i" });
                        sVMT = SetHiddenFields(sVMT, new[] { "ma_kh2", "ma_kh2_i" });

                        sVCTFields = SetHiddenFields(sVCTFields, new[] { "ma_kh2", "ma_kh2_i" });
                        sVMAFields = SetHiddenFields(sVMAFields, new[] { "ma_kh2", "ma_kh2_i" });
                    }
                }

                int xuly;

                // Only the first '|'-separated part of store_proc is used. It is the procedure
                // name, concatenated into the exec text, while the five arguments are bound as
                // parameters.
                string sProcess = CommandInfo["store_proc"].ToString();
                string[] sProcs = sProcess.Split('|');

                // Action "3" becomes @isRep 1, "9" becomes 2, and any other action becomes 0.
                xuly = 0;
                switch (xuLy[0])
                {
                    case "3":
                        xuly = 1;
                        break;
                    case "9":
                        xuly = 2;
                        break;
                }
                // sFilter8 starts as "1=1" so clauses can always be added with AND. For action "1"
                // with M_MA_CT HD4, HD3, HD8 or HDR it gets a ct23 clause that applies to every
                // code in the loop.
                string sFilter8 = "1=1";
                if ((M_MA_CT == "HD4" || M_MA_CT == "HD3" || M_MA_CT == "HD8" || M_MA_CT == "HDR")
                    && xuLy[0].Equals("1"))
                    sFilter8 += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct23 WHERE stt_rec IN(SELECT stt_rec FROM ct23 WHERE ISNULL(stt_rec_hdb, '') = '' OR (ISNULL(so_hdb,'')='' AND ngay_hdb IS NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";
                cmd = new SqlCommand("exec " + sProcs[0] + " @ma_ct, @PhFilter,@isRep, @CtFilter, @GtFilter");
                cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;
                cmd.Parameters.Add("@isRep", SqlDbType.Int).Value = xuly;
                cmd.Parameters.Add("@CtFilter", SqlDbType.NVarChar, 4000).Value = sFilter8;
                cmd.Parameters.Add("@GtFilter", SqlDbType.NVarChar, 4000).Value = "1=1";

                DsTrans = new DataSet();
                DataTable dtTrans0 = null;
                DataTable dtTrans1 = null;
                DataTable dtQueries = new DataTable();
                dtQueries.Columns.Add("text", typeof(string));
                dtQueries.Columns.Add("ma_ct", typeof(string));
                dtQueries.Columns.Add("PhFilter", typeof(string));
                dtQueries.Columns.Add("isRep", typeof(string));
                dtQueries.Columns.Add("CtFilter", typeof(string));
                dtQueries.Columns.Add("GtFilter", typeof(string));
                dtQueries.Columns.Add("lst_stt_rec", typeof(string));

                string[] ma_cts;
                string sFilter9 = sFilter8;

                // sFilter9 keeps the shared filter, so each code's extra clause can be dropped
                // after use.
                ma_cts = ma_ct.Split(',');
                sFilter9 = sFilter8;

                foreach (string s in ma_cts)
                    {
                        // This is a substring test on a fixed string, so when several codes are
                        // listed any code that appears inside "PXD,PXV,PXE" is skipped, including
                        // an empty entry left by a trailing comma.
                        if (ma_cts.Length > 1 && "PXD,PXV,PXE".Contains(s)) continue;
                        // For action "1", HD3, HD4, HD8 and HDR each add their own clause on ct23,
                        // ct24, ct28 or ct30 respectively.
                        if (xuLy[0].Equals("1"))
                        {
                            if (s == "HD3")
                                sFilter8 += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct23 WHERE stt_rec IN(SELECT stt_rec FROM ct23 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";

                            if (s == "HD4")
                                sFilter8 += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct24 WHERE stt_rec IN(SELECT stt_rec FROM ct24 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";

                            if (s == "HD8")
                                sFilter8 += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct28 WHERE stt_rec IN(SELECT stt_rec FROM ct28 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";

                            if (s == "HDR")
                                sFilter8 += " AND stt_rec NOT IN(SELECT DISTINCT stt_rec FROM ct30 WHERE stt_rec IN(SELECT stt_rec FROM ct30 WHERE ISNULL(stt_rec_hdb, '') != '' OR (ISNULL(so_hdb,'')!='' AND ngay_hdb IS NOT NULL))) AND ISNULL(stt_rec_hdb, '') = '' ";
                        }

                        // The per-code filter is bound first and sFilter8 is restored after, so
                        // the HD3 clause never carries over to HD4 in the next iteration.
                        cmd.Parameters["@CtFilter"].Value = sFilter8;
                        sFilter8 = sFilter9;

                        string temp_ma_ct = s;

                        cmd.Parameters["@ma_ct"].Value = temp_ma_ct;

                        // The procedure must return at least two tables: the first feeds tbMain
                        // and the second tbDetail.
                        DataSet ds = SysObj.ExcuteReader(cmd); DataTable dt0 = ds.Tables[0]; DataTable dt1 = ds.Tables[1];
                        dtQueries.Rows.Add(cmd.CommandText, s, filter, xuly, sFilter8, "1=1", "");

                        // The first code's tables are copied; later codes are merged into them
                        // through CALMEVIA.MergeDataTable.
                        if (dtTrans0 == null)
                            dtTrans0 = dt0.Copy();
                        else
                            dtTrans0 = CALMEVIA.CALMEVIA.MergeDataTable(dtTrans0, dt0);
                        if (dtTrans1 == null)
                            dtTrans1 = dt1.Copy();
                        else
                            dtTrans1 = CALMEVIA.CALMEVIA.MergeDataTable(dtTrans1, dt1);
                    }

                // Sorting the default view and calling ToTable materialises the rows in ngay_ct,
                // so_ct order. The detail table is also rebuilt through ToTable, but without a
                // sort.
                dtTrans0.DefaultView.Sort = "ngay_ct, so_ct";
                dtTrans0 = dtTrans0.DefaultView.ToTable();

                dtTrans0.TableName = "tbMain";

                // Only when ma_ct is exactly PXD are absent t_tt and t_tt_nt columns added, as
                // empty decimal columns.
                if (ma_ct.Equals("PXD"))
                {
                    if (!dtTrans0.Columns.Contains("t_tt")) dtTrans0.Columns.Add("t_tt", typeof(decimal));
                    if (!dtTrans0.Columns.Contains("t_tt_nt")) dtTrans0.Columns.Add("t_tt_nt", typeof(decimal));
                }

                dtTrans1 = dtTrans1.DefaultView.ToTable();

                dtTrans1.TableName = "tbDetail";
                // Table order matters: the rest of the class reads tbMain as Tables[0] and
                // tbDetail as Tables[1]. The query log and TableNTInfo follow them.
                DsTrans.Tables.Add(dtTrans0);
                DsTrans.Tables.Add(dtTrans1);
                DsTrans.Tables.Add(dtQueries);
                DsTrans.Tables.Add(GetDmnt().Copy());

                string voucherCode = string.Empty;
                // voucherCode is non-empty only when every loaded row has the same ma_ct. It
                // selects the detail layout and decides whether the detail pane or the View button
                // is used.
                if (DsTrans.Tables[0].Rows.Count > 0) voucherCode = isOneVoucher(DsTrans.Tables[0]);

                if (isFirstLoad)
                {
                    // The detail layout is fetched for that single code, or for HDA when codes are
                    // mixed or no rows were loaded. It is taken from index 1 of Browse1 or
                    // Browse2, according to the form's report choice.
                    Command_strbrw = SysFunc.GetStringBrowse(SysObj, string.IsNullOrEmpty(voucherCode) ? "HDA" : voucherCode, Menu_Id, strLan);

                    if (int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()) == 0)
                        sVMT = M_LAN.Equals("V") ? Command_strbrw["Vbrowse1"].ToString().Trim().Split('|')[1] : Command_strbrw["Ebrowse1"].ToString().Trim().Split('|')[1];
                    else
                        sVMT = M_LAN.Equals("V") ? Command_strbrw["Vbrowse2"].ToString().Trim().Split('|')[1] : Command_strbrw["Ebrowse2"].ToString().Trim().Split('|')[1];

                    // With mixed codes, the detail layout shrinks to a single stt column and the
                    // detail pane is hidden; oBrowse_F5 then opens details per row.
                    if (string.IsNullOrEmpty(voucherCode)) sVMT = "stt:50:h=Stt:HC:FL";

                    oBrowse = new FormBrowseHDDT2(SysObj, DsTrans.Tables[0].DefaultView, DsTrans.Tables[1].DefaultView, sVCT, sVMT, "stt_rec");
                    if (string.IsNullOrEmpty(voucherCode)) oBrowse.SetHiddenCt(true);
                    oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
                    oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;

                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    if (string.IsNullOrEmpty(voucherCode)) oBrowse.F5 += oBrowse_F5;

                    // Editing is off for the master grid; DataGrid_FieldLayoutInitialized reopens
                    // only the tag field.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = (M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString()).Cat_Dau();

                    // xuLy[1] picks the view and xuLy[0] the action; together they decide which
                    // shortcut is wired and which mode Xuly0 holds. For example, view "0" with
                    // action "2" wires SHIFT_A and sets Xuly0 to 3. View "2" wires nothing when
                    // EInfo.Partner is 4.
                    switch (xuLy[1])
                    {
                        
                        //Gợi Ý
                        case "0":
                            // With EInfo.Partner 4, view "0" also gets SHIFT_V, which reuses
                            // Xuly0.
                            if (EInfo.Partner == 4) oBrowse.SHIFT_V += oBrowse_SHIFT_V;
                            switch (xuLy[0])
                            {
                                case "1":
                                        //Phát Hành
                                        oBrowse.SHIFT_R += oBrowse_SHIFT_R;
                                        Xuly0 = 2;
                                        break;
                                case "2":
                                        //Điều Chỉnh
                                        oBrowse.SHIFT_A += oBrowse_SHIFT_A;
                                        Xuly0 = 3;
                                        break;
                                case "3":
                                        //Thay Thế
                                        oBrowse.frmBrw.ToolBar.Cm_Replace += oBrowse_Replace;
                                        Xuly0 = 4;
                                        break;
                            }
                            break;

                        //Kết quả
                        case "1":
                            switch (xuLy[0])
                            {
                                case "9":
                                        oBrowse.SHIFT_C += oBrowse_SHIFT_C;
                                        Xuly0 = 9;
                                    break;
                                
                            }

                            break;

                        //Chưa ký
                        case "2":
                            if (EInfo.Partner == 4) break;
                            switch (xuLy[0])
                            {
                                case "9":
                                    oBrowse.SHIFT_C += oBrowse_SHIFT_C;
                                    Xuly0 = 9;
                                    break;
                            }

                            break;
                    }
                }
                else
                {
                    // On reload the grid keeps its master layout. Only the detail layout, field
                    // layouts and sums are rebuilt from the refreshed tables before reload rebinds
                    // the data.
                    Command_strbrw = SysFunc.GetStringBrowse(SysObj, string.IsNullOrEmpty(voucherCode) ? "HDA" : voucherCode, Menu_Id, strLan);
                    if (int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()) == 0)
                        sVMT = M_LAN.Equals("V") ? Command_strbrw["Vbrowse1"].ToString().Trim().Split('|')[1] : Command_strbrw["Ebrowse1"].ToString().Trim().Split('|')[1];
                    else
                        sVMT = M_LAN.Equals("V") ? Command_strbrw["Vbrowse2"].ToString().Trim().Split('|')[1] : Command_strbrw["Ebrowse2"].ToString().Trim().Split('|')[1];

                    if (string.IsNullOrEmpty(voucherCode)) sVMT = "stt:50:h=Stt:HC:FL";

                    oBrowse.BrowseFieldsCt = sVMT;
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowseCt, sVMT, dtTrans1);
                    oBrowse.frmBrw.oBrowseCt.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.frmBrw.oBrowseCt, sVMT);

                    if (string.IsNullOrEmpty(voucherCode)) oBrowse.SetHiddenCt(true);
                    else oBrowse.SetHiddenCt(false);

                    reload();
                }

                // When tbHDDT exists, its third item is disabled if no detail rows were loaded.
                object tbHDDT = oBrowse.frmBrw.ToolBar.FindName("tbHDDT");
                if (tbHDDT != null)
                {
                    tb = tbHDDT as ToolBar;
                    int number = dtTrans0.Rows.Count;
                    Button btn = tb.Items[2] as Button;
                    if (dtTrans1.Rows.Count == 0) btn.IsEnabled = false;
                    if (number > 0)
                    {

                        /**
                         * Kiểm tra string voucherCode
                         */
                        if (!string.IsNullOrEmpty(voucherCode))
                        {
                            ((Button)tb.FindName("btnDetail")).Visibility = Visibility.Collapsed;
                            oBrowse.F5 -= oBrowse_F5;

                            // This block runs once per switch into the single-code state. The
                            // mixed-code branch removes the Click handler and resets isF3, so each
                            // showing adds the handler back exactly once.
                            if (!isF3)
                            {
                                bool create = false;
                                if (_btnEdit == null)
                                {
                                    _btnEdit = new ToolBarButton();
                                    create = true;
                                }
                                _btnEdit.Name = "btnEdit";
                                _btnEdit.ImagePath = @"Images\Edit.png";
                                _btnEdit.Text = M_LAN.Equals("V") ? "Xem" : "View";
                                _btnEdit.BorderBrush = null;
                                _btnEdit.ToolTip = "F3";
                                _btnEdit.Click += editF3_click;

                                // Once inserted, _btnEdit sits at index 2 of tbHDDT, the index
                                // that the check above and ReLoadBtnDetail address.
                                if (create) tb.Items.Insert(2, _btnEdit);
                                if (!create && _btnEdit.Visibility != Visibility.Visible)
                                {
                                    _btnEdit.Visibility = Visibility.Visible;
                                }
                                isF3 = true;
                            }
                        }
                        else
                        {
                            ((Button)tb.FindName("btnDetail")).Visibility = Visibility.Visible;
                            // Removing before adding keeps oBrowse_F5 subscribed exactly once,
                            // however many reloads pass through here.
                            oBrowse.F5 -= oBrowse_F5;
                            oBrowse.F5 += oBrowse_F5;

                            if (_btnEdit!=null)
                            {
                                _btnEdit.Click -= editF3_click;
                                _btnEdit.Visibility = Visibility.Collapsed;
                            }
                            isF3 = false;
                        }
                        // Action buttons are only enabled here, and only when rows exist,
                        // following the same view and action pairs that chose the shortcuts.
                        if (EInfo.Partner == 4) (tb.FindName("btnView") as Button).IsEnabled = true;
                        switch (xuLy[1])
                        {
                            //Gợi ý
                            case "0":
                                switch (xuLy[0])
                                {
                                    // Phát hành
                                    case "1":
                                        (tb.FindName("btnReleased") as Button).IsEnabled = true;
                                        break;
                                    //Điều chỉnh
                                    case "2":
                                        (tb.FindName("btnAdjusted") as Button).IsEnabled = true;
                                    break;
                                    //Thay thế
                                    case "3":
                                        (tb.FindName("btnReplace") as Button).IsEnabled = true;
                                    break;

                                }
                                break;
                            //Kêt quả
                            case "1":
                                switch (xuLy[0])
                                {
                                    //Hủy hóa đơn
                                    case "9":
                                        (tb.FindName("btnCancelling") as Button).IsEnabled = true;
                                    break;
                                }
                                break;

                            //Chưa ký
                            case "2":
                                if (EInfo.Partner == 4) break;
                                switch (xuLy[0])
                                {
                                    //Hủy hóa đơn
                                    case "9":
                                        (tb.FindName("btnCancelling") as Button).IsEnabled = true;
                                        break;
                                }
                                break;


                        }

                    }

                }


                // ShowDialog blocks until the browse window closes, and then the whole application
                // shuts down. On reload this block is skipped.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ELDELOR_hddt_1";

                    DataSet dsData = new DataSet();
                    dsData = DsTrans;
                    oBrowse.ShowDialog();
                    Application.Current.Shutdown();
                }
            }
                   
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Forwards the View button to oBrowse.editClick, the same call the F3 key makes.
        /// </summary>
        private static void editF3_click(object sender, RoutedEventArgs e)
        {
            oBrowse.editClick();
        }

        /// <summary>
        /// Shows the active record's detail rows in a separate read-only FormBrowse. It uses the
        /// layout for that row's own ma_ct and the report choice in FormLoc. Nothing opens when
        /// there is no active record or no detail row shares its stt_rec.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            string stt_rec_F5 = "";
            string sV2 = "", so_ct = "";
            if (oBrowse.ActiveRecord == null) return;

            if (oBrowse.ActiveRecord.Cells["stt_rec"].Value != null)
            {
                stt_rec_F5 = oBrowse.ActiveRecord.Cells["stt_rec"].Value.ToString().Trim();
                so_ct = oBrowse.ActiveRecord.Cells["so_ct_hddt"].Value.ToString().Trim();
            }
            Command_strbrw = SysFunc.GetStringBrowse(SysObj, oBrowse.ActiveRecord.Cells["ma_ct"].Value.ToString().Trim(), 
                Menu_Id, strLan);
            if (int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()) == 0)
            {
                sV2 = M_LAN.Equals("V") ? Command_strbrw["Vbrowse1"].ToString().Trim().Split('|')[1] : Command_strbrw["Ebrowse1"].ToString().Trim().Split('|')[1];
            }
            else
            {
                sV2 = M_LAN.Equals("V") ? Command_strbrw["Vbrowse2"].ToString().Trim().Split('|')[1] : Command_strbrw["Ebrowse2"].ToString().Trim().Split('|')[1];
            }

            // Filtering works on a copy of tbDetail, so the popup never changes DsTrans.
            DataTable tempDT = DsTrans.Tables[1].Copy();
            System.Data.EnumerableRowCollection<DataRow> query = from b in tempDT.AsEnumerable()
                                                                  where b.Field<string>("stt_rec") == stt_rec_F5
                                                                  select b;
            DataView view = query.AsDataView();
            tempDT = new DataTable();
            tempDT = view.ToTable();
            try
            {
                if (tempDT != null && tempDT.Rows.Count > 0)
                {
                    FormBrowse detailBrowser = new FormBrowse();
                    detailBrowser = new FormBrowse(SysObj, tempDT.DefaultView, sV2);
                    detailBrowser.frmBrw.EscToClose = true;
                    detailBrowser.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    detailBrowser.frmBrw.Title = ((M_LAN.Equals("V") ? "Chi tiết hóa đơn " : "Detail of invoice ") + so_ct).Cat_Dau();
                    detailBrowser.frmBrw.LanguageID = "ELDELOR_hddt_2";
                    detailBrowser.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Re-runs QueryData without first-load setup, using the current FormLoc values, then
        /// refreshes the toolbar button. A non-empty txtMaCT overrides ma_ct_filter.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string frm_new = _frmLoc.txtMaCT.Text.Trim();
            QueryData(false, _frmLoc.xuly, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, _frmLoc.filter,
                string.IsNullOrEmpty(frm_new) ? _frmLoc.ma_ct_filter : frm_new, 
                int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()), _frmLoc.txtma_qs.Text.Trim());
            ReLoadBtnDetail();

        }

        /// <summary>
        /// F3 opens the record view only while isF3 is set. Ctrl+A tags and Ctrl+U untags up to
        /// M_LIMIT_HDDT rows. Space without modifiers toggles the active row.
        /// </summary>
        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (isF3 && System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F3))
                oBrowse.editClick();

            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.A))
                    SelectAll(true);
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.U))
                    SelectAll(false);
            }
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.Space))
                {
                    SelectEntry();
                }
            }
        }

        /// <summary>
        /// Toggles tag on the active data record. A null or DBNull tag becomes false rather than
        /// true, so such a row needs a second Space to be tagged. The int comparison is a negation:
        /// true gives 1, and 1 == 0 is false.
        /// </summary>
        private static void SelectEntry()
        {
            DataRecord rw = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (rw == null || rw.RecordType != RecordType.DataRecord) return;
            Cell cell = rw.Cells["tag"];
            if (cell.Value == null || cell.Value is DBNull)
                cell.Value = false;
            else
                cell.Value = ((bool)cell.Value ? 1 : 0) == 0;

        }

        /// <summary>
        /// Sets tag on the first min(M_LIMIT_HDDT, record count) records in grid order and commits
        /// each one. For example, limit 100 with 250 records changes records 0 to 99, limit 100
        /// with 40 records changes all 40, and limit 0 changes none.
        /// </summary>
        private static void SelectAll(bool tag)
        {
            int limir = 0;
            if (M_LIMIT_HDDT > oBrowse.DataGrid.Records.Count)
                limir = oBrowse.DataGrid.Records.Count;
            else
                limir = M_LIMIT_HDDT;
            if (M_LIMIT_HDDT != 0)
            {
                for (int i = 0; i < limir; i++)
                {

                    DataRecord rw = oBrowse.DataGrid.Records[i] as DataRecord;
                    rw.Cells["tag"].Value = tag;
                    rw.Cells["tag"].EndEditMode();
                    rw.Update();
                }
            }
        }
        /// <summary>
        /// Copies the newly activated record's cell values into arraySeletedCells. Because the
        /// array keeps its first size, a later record with more cells only has its first cells
        /// copied.
        /// </summary>
        static void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {

            DataRecord rw = e.Record as DataRecord;
            if (arraySeletedCells == null) arraySeletedCells = new object[rw.Cells.Count];
            for (int i = 0; i < arraySeletedCells.Length; i++)
            {
                arraySeletedCells[i] = rw.Cells[i].Value;

            }
        }
        /// <summary>
        /// Makes tag an editable check box, the one editable field in the master grid, then
        /// attaches the conditional styles from AddStyle. It expects the first field layout to
        /// contain a tag field.
        /// </summary>
        static void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field field = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            field.Settings.EditAsType = typeof(bool);
            field.Settings.EditorType = typeof(XamCheckEditor);
            field.Settings.AllowEdit = true;

            XamDataGrid xmldg = sender as XamDataGrid;
            AddStyle(xmldg);
        }
        /// <summary>
        /// Builds two check-box styles whose DataTrigger reads a column of the row behind the cell,
        /// through the nearest CellValuePresenter ancestor. isrecieve_mail_hddt is disabled when
        /// loai_kh equals decimal 0. isdelete_voucher is disabled when allow_check is false, but
        /// only when M_TT_AD_HDDT is "2".
        /// </summary>
        private static void AddStyle(XamDataGrid grid)
        {

            Style ckEditorStyle = new Style(typeof(XamCheckEditor));
            DataTrigger dtTrigger = new DataTrigger();
            var databinding = new System.Windows.Data.Binding()
            {
                RelativeSource = new System.Windows.Data.RelativeSource(
                    System.Windows.Data.RelativeSourceMode.FindAncestor,
                    typeof(CellValuePresenter),
                    1),
                Path = new PropertyPath("Record.DataItem[loai_kh]")
            };
            Setter s = new Setter();
            s.Property = XamCheckEditor.IsEnabledProperty;
            s.Value = false;
            dtTrigger.Binding = databinding;
            dtTrigger.Value = 0m;
            dtTrigger.Setters.Add(s);
            ckEditorStyle.Triggers.Add(dtTrigger);
            grid.FieldLayouts[0].Fields["isrecieve_mail_hddt"].Settings.EditorStyle = ckEditorStyle;

            Style ckEditorStyle1 = new Style(typeof(XamCheckEditor));
            DataTrigger dtTrigger1 = new DataTrigger();
            var databinding1 = new System.Windows.Data.Binding()
            {
                RelativeSource = new System.Windows.Data.RelativeSource(
                    System.Windows.Data.RelativeSourceMode.FindAncestor,
                    typeof(CellValuePresenter),
                    1),
                Path = new PropertyPath("Record.DataItem[allow_check]")
            };
            Setter s1 = new Setter();
            s1.Property = XamCheckEditor.IsEnabledProperty;
            s1.Value = false;
            dtTrigger1.Binding = databinding1;
            dtTrigger1.Value = false;
            dtTrigger1.Setters.Add(s1);
            ckEditorStyle1.Triggers.Add(dtTrigger1);
            if (M_TT_AD_HDDT.Equals("2")) grid.FieldLayouts[0].Fields["isdelete_voucher"].Settings.EditorStyle = ckEditorStyle1;
        }

        /// <summary>
        /// Reads every dmnt row plus two constant columns: ma_nt0 from M_ma_nt0 and read_num_type
        /// from the M_READ_NUM option. It names the copy TableNTInfo and removes any table of that
        /// name from DsTrans, so the caller can add the new one without a name clash.
        /// </summary>
        public static DataTable GetDmnt()
        {
            SqlCommand cm = new SqlCommand("Select *,@ma_nt as ma_nt0, @Type as read_num_type from dmnt");
            cm.Parameters.Add("@ma_nt", SqlDbType.Char, 3).Value = M_ma_nt0;
            cm.Parameters.Add("@Type", SqlDbType.Char, 1).Value = SysObj.GetOption("M_READ_NUM");
            DataTable dt = SysObj.ExcuteReader(cm).Tables[0].Copy();
            dt.TableName = "TableNTInfo";
            if (DsTrans.Tables.IndexOf("TableNTInfo") >= 0) DsTrans.Tables.Remove("TableNTInfo");
            return dt;
        }
        
        ////--------------------------------EDIT CÁC FIELDS CẦN ẨN------------------------------------
        public static string EditCkFields(string values)
        {
            var valueItems = values.Split(';').ToArray();
            valueItems = valueItems.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenCkFields.Any(a => a == properties[0])) return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", valueItems);
        }

        /// <summary>
        /// Same rule as EditCkFields, using hiddenKmFields. For example, "km_ck:80" becomes
        /// "km_ck:80:IV" while "km_ck2:80" is left alone.
        /// </summary>
        public static string EditKmFields(string values)
        {
            var valueItems = values.Split(';').ToArray();
            valueItems = valueItems.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenKmFields.Any(a => a == properties[0])) return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", valueItems);
        }

        /// <summary>
        /// Inserts two entries, ngay_ct_tt0 then so_ct_tt0, right after each so_ct_hddt entry.
        /// Headers are Vietnamese when M_LAN is V and English otherwise. A string without
        /// so_ct_hddt comes back unchanged.
        /// </summary>
        public static string AddDcFields(string values)
        {
            string dcFields = "ngay_ct_tt0:85:h=Ngày hđ thay thế:FL:D" + ";so_ct_tt0:100:h=Số hđ thay thế:FL";
            if(!M_LAN.Equals("V"))
                dcFields = "ngay_ct_tt0:85:h=Replace date:D:FL" + ";so_ct_tt0:100:h=Voucher replace no.:FL";
            var valueItems = values.Split(';').ToArray();
            valueItems = valueItems.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (properties[0].Trim().Equals("so_ct_hddt"))
                    return x + ";" + dcFields;

                return x;
            }).ToArray();
            return string.Join(";", valueItems);
        }

        /// <summary>
        /// Swaps ngay_lct with ngay_ct_tt0 and so_ct_hddt with so_ct_tt0, matching by entry name.
        /// Each entry is tested once, so a swapped name is never swapped back. For example,
        /// "so_ct_hddt:100:h=No" becomes "so_ct_tt0:100:h=No".
        /// </summary>
        public static string ChangeDcFields(string values)
        {

            var valueItems = values.Split(';').ToArray();
            valueItems = valueItems.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (properties[0].Trim().Equals("ngay_lct")) return x.Replace("ngay_lct", "ngay_ct_tt0");
                if (properties[0].Trim().Equals("so_ct_hddt")) return x.Replace("so_ct_hddt", "so_ct_tt0");
                if (properties[0].Trim().Equals("so_ct_tt0")) return x.Replace("so_ct_tt0", "so_ct_hddt");
                if (properties[0].Trim().Equals("ngay_ct_tt0")) return x.Replace("ngay_ct_tt0", "ngay_lct");
                return x;
            }).ToArray();
            return string.Join(";", valueItems);
        }
        /// <summary>
        /// Same rule as EditCkFields, using hiddenTyGiaFields (ty_gia and ty_giaf).
        /// </summary>
        public static string EditTyGiaFields(string values)
        {
            var valueItems = values.Split(';').ToArray();
            valueItems = valueItems.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenTyGiaFields.Any(a => a == properties[0])) return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", valueItems);
        }
        /// <summary>
        /// Same rule as EditCkFields, using hiddenMaNTFields (ma_nt, gia_nt and tien_nt).
        /// </summary>
        public static string EditMaNTFields(string values)
        {
            var valueItems = values.Split(';').ToArray();
            valueItems = valueItems.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenMaNTFields.Any(a => a == properties[0])) return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", valueItems);
        }
        /// <summary>
        /// Same rule as EditCkFields, using hiddenFieldsDel, which holds only isdelete_voucher.
        /// </summary>
        public static string EditFieldsDel(string values)
        {
            var valueItems = values.Split(';').ToArray();
            valueItems = valueItems.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenFieldsDel.Any(a => a == properties[0])) return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", valueItems);
        }
        /// <summary>
        /// General form of the helpers above, taking the names as an argument. Matching is exact
        /// and case-sensitive.
        /// </summary>
        public static string SetHiddenFields(string strbrowe, string[] hiddenFields)
        {
            var valueItems = strbrowe.Split(';').ToArray();
            valueItems = valueItems.Select(x =>
            {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenFields.Any(a => a == properties[0])) return x + ":IV";
                return x;
            }).ToArray();
            return string.Join(";", valueItems);
        }

        /// <summary>
        /// Runs two queries in one batch: templates joined with dmfile for LanID, and this user's
        /// template_user rows. The option pair is read only when templates exist and the user has
        /// exactly one row, keyed by stt_mau_temlate. That key changes only if exactly one template
        /// has the user's stt_mau; otherwise it keeps -1 or its earlier value. In every other case
        /// M_KM_CK and M_AR_CK become 0.
        /// </summary>
        private static void getSTTmau()
        {
            SqlCommand cmdMau = new SqlCommand();
            cmdMau.CommandText = "SELECT a.stt_mau, a.dien_giai, a.dien_giai2, b.* FROM dmtemplate a INNER JOIN dmfile b ON a.path = b.path AND a.file_name = b.file_name WHERE a.languageid LIKE @languageid ORDER BY stt_mau;";
            cmdMau.CommandText += "SELECT * FROM template_user WHERE languageid LIKE @language_id AND user_name LIKE @user_name";
            cmdMau.Parameters.Add(new SqlParameter("@languageid", SqlDbType.NVarChar)).Value = LanID;
            cmdMau.Parameters.Add(new SqlParameter("@language_id", SqlDbType.NVarChar)).Value = LanID;
            cmdMau.Parameters.Add(new SqlParameter("@user_name", SqlDbType.Char)).Value = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            DataSet ds = SysObj.ExcuteReader(cmdMau);
            if (ds.Tables[0].Rows.Count > 0 && ds.Tables[1].Rows.Count == 1)
            {
                // The user's stt_mau is put into the Select expression as text, so it must be
                // numeric for the expression to parse.
                DataRow[] rows = ds.Tables[0].Select("stt_mau = " + ds.Tables[1].Rows[0]["stt_mau"].ToString());
                if (rows.Length == 1)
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
        /// Removes every master and detail row with the given stt_rec, then rebinds the grids
        /// through reload; errors are logged. The stt_rec text is placed in the filter inside
        /// single quotes.
        /// </summary>
        private static void dropRow(string stt_rec)
        {
            try
            {
                if (DsTrans.Tables[0].DefaultView.Count > 0)
                {
                    DataRow[] rows = DsTrans.Tables[0].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow row in rows)
                        DsTrans.Tables[0].Rows.Remove(row);
                }
                if (DsTrans.Tables[1].DefaultView.Count > 0)
                {
                    DataRow[] rows = DsTrans.Tables[1].Select("stt_rec='" + stt_rec + "'");
                    foreach (DataRow row in rows)
                        DsTrans.Tables[1].Rows.Remove(row);
                }
                reload();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Rebinds both grids to the current DefaultViews of tbMain and tbDetail, then clears and
        /// recomputes the master summaries. It enables the third item of tbListHDDT when rows exist
        /// but never disables it.
        /// </summary>
        private static void reload()
        {
            oBrowse.frmBrw.oBrowse.DataSource = DsTrans.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowseCt.DataSource = DsTrans.Tables[1].DefaultView;
            oBrowse.ObrowseView = DsTrans.Tables[0].DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            object tbListHDDT = oBrowse.frmBrw.ToolBar.FindName("tbListHDDT");
            if (tbListHDDT != null)
            {
                tb = tbListHDDT as ToolBar;
                if (DsTrans.Tables[0].Rows.Count > 0)
                {
                    Button btn = tb.Items[2] as Button;
                    btn.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Enables the third item of tbHDDT when tbMain has rows and disables it when tbMain is
        /// empty. It does nothing when the toolbar has no tbHDDT.
        /// </summary>
        public static void ReLoadBtnDetail()
        {
            object tbHDDT = oBrowse.frmBrw.ToolBar.FindName("tbHDDT");
            if (tbHDDT != null)
            {
                tb = tbHDDT as ToolBar;
                int number = DsTrans.Tables[0].Rows.Count;
                Button btn = tb.Items[2] as Button;
                if (number == 0) btn.IsEnabled = false;
                else btn.IsEnabled = true;
            }
        }
    }
}

/*
 * Builds a receipt/payment ledger report for one account. Run reads system variables and the
 * menu's command row, then opens a filter dialog. CallReport runs the configured stored procedure
 * and marks each detail row's voucher number as a receipt or a payment. It then puts the detail,
 * balance and info tables into the shared dataset and shows them in a browse grid with opening,
 * period and closing summary rows. Keys in the browse call back into the class: Ctrl+R reruns
 * CallReport with the filter's current values, Ctrl+L shows the filter form again, and F7 adds
 * running totals and previews the report. All state is static, so Run must come first to fill
 * CommandInfo and the lookup fields, and a first-load call must come before any refresh.
 */
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Collections.Generic;


namespace Glso1D
{
    /// <summary>
    /// Every field is static, so both load paths and all the browse handlers work on the same
    /// dataset, browse and filter form.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// After CallReport it holds tabledk_tk_ck, tableDetail and tableInfo, and Print previews
        /// it as the report's data.
        /// </summary>
        public static DataSet dsGlso1D = new DataSet();
        /// <summary>
        /// Report layout from the last CallReport, where 0 and 1 select the browse strings; it
        /// stays -1 until then, and Ctrl+R and Print reuse it.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string TableList = "v_Glso1D";
        public static DataRow CommandInfo;
        public static string Title = "";
        /// <summary>
        /// Shared by both load paths of CallReport; its parameters are cleared before each run so
        /// they don't pile up.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Holds the last stored-procedure result; its tables are moved into dsGlso1D, and the
        /// refresh path returns early if it is null.
        /// </summary>
        private static DataSet dstmp = new DataSet();
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static string M_ma_nt;
        public static string Tk_loc = "333";
        public static string Parameter = "";
        private static FrmFilter _Form;
        /// <summary>
        /// Set only after the browse dialog returns; until then the Closing handler added by Ctrl+L
        /// cancels closing of the filter form.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Created on first load and reused by every refresh, which rebinds its grid instead of
        /// building a new one.
        /// </summary>
        private static FormBrowse oBrowse;
        /// <summary>
        /// Vietnamese label for the period-total summary row; GetTableShow sets it and CallReport
        /// reads it later in the same call.
        /// </summary>
        private static string _strSum = string.Empty;

        #region Run

        public override void Run()
        {
            Namespace = "Glso1D";
            // These two variables are read first because setSoctThuChi depends on the dicTk,
            // dicCT1 and dicCT2 built from them.
            M_SOQUY_TKTG = SysObj.GetSysVar("M_SOQUY_TKTG").ToString().Trim();
            M_SOQUY_CTTG = SysObj.GetSysVar("M_SOQUY_CTTG").ToString().Trim();
            // M_SOQUY_TKTG is a ';' list of pairs such as "T:111", which becomes the dicTk entry
            // "111" → "T"; M_SOQUY_CTTG holds two ';' lists of voucher codes, separated by '|'.
            string[] arrTk = M_SOQUY_TKTG.Split(';');
            string[] arrCt = M_SOQUY_CTTG.Split('|');
            dicTk = new Dictionary<string, string>();
            foreach (string item in arrTk)
            {
                // Entries without ':' are skipped, and a repeated account part makes
                // Dictionary.Add throw. For "a:b:c" only "b" → "a" is kept.
                if (item.Contains(":"))
                {
                    string[] pair = item.Split(':');
                    dicTk.Add(pair[1].ToString().Trim(), pair[0].ToString().Trim());
                }
            }
            // string.Split always returns at least one element, so dicCT1 is always set; dicCT2
            // stays null when there is no '|', and setSoctThuChi covers that case with ??.
            if (arrCt.Length > 0) dicCT1 = arrCt[0].ToString().Trim();
            if (arrCt.Length > 1) dicCT2 = arrCt[1].ToString().Trim();

            // The currency code and number formats feed the info table and the summary rows;
            // M_NGAY_KY1 must hold a DateTime, or the cast throws.
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            // When the menu has no command row, nothing is shown and Run simply returns.
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

            if (CommandInfo != null)
            {
                // The Vietnamese title is taken first and is replaced by title2 for any other
                // language.
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                Parameter = CommandInfo["parameter"].ToString().Trim();
                if (M_LAN != "V")
                    Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                _Form = new FrmFilter();
                // Reset so that the Closing handler added by Ctrl+L again cancels closes during
                // this session.
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Modal: Run does not return until the filter form closes, and CallReport closes
                // it after its first-load browse dialog ends.
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Tạo DataTable truyền đến Report
        /// </summary>
        public static System.Data.DataTable CreateTableInfo(object tu_ngay, object den_ngay, object ngay_ms, string tk, string ten_tk, string ten_tk2)
        {
            // Every value is stored as a column DefaultValue, so the single row added at the end
            // picks all of them up.
            DataTable dt = new System.Data.DataTable();
            dt.TableName = "tableInfo";
            System.Data.DataColumn col = new System.Data.DataColumn("M_ma_nt0", typeof(System.String));
            col.DefaultValue = M_ma_nt0; dt.Columns.Add(col);
            col = new System.Data.DataColumn("M_ma_nt", typeof(System.String));
            // The account's own currency code comes from dmtk; the account must exist there,
            // because Rows[0] needs a matching row.
            SqlCommand str = new SqlCommand(); str.CommandText = "select ma_nt from dmtk where tk = @tkk";
            str.Parameters.Add("@tkk", SqlDbType.VarChar).Value = tk;
            DataSet ds = SysObj.ExcuteReader(str);
            col.DefaultValue = ds.Tables[0].Rows[0][0].ToString(); dt.Columns.Add(col);
            col = new System.Data.DataColumn("M_IP_TIEN", typeof(System.String));
            col.DefaultValue = M_IP_TIEN; dt.Columns.Add(col);
            col = new System.Data.DataColumn("M_IP_TIEN_NT", typeof(System.String));
            col.DefaultValue = M_IP_TIEN_NT; dt.Columns.Add(col);
            col = new System.Data.DataColumn("ngay_ct1", typeof(System.DateTime));
            col.DefaultValue = tu_ngay; dt.Columns.Add(col);
            col = new System.Data.DataColumn("ngay_ct2", typeof(System.DateTime));
            col.DefaultValue = den_ngay; dt.Columns.Add(col);
            col = new System.Data.DataColumn("tk", typeof(System.String));
            col.DefaultValue = tk; dt.Columns.Add(col);
            col = new System.Data.DataColumn("ten_tk", typeof(System.String));
            col.DefaultValue = ten_tk; dt.Columns.Add(col);
            col = new System.Data.DataColumn("ten_tk2", typeof(System.String));
            col.DefaultValue = ten_tk2; dt.Columns.Add(col);
            col = new System.Data.DataColumn("ngay_ms", typeof(System.DateTime));
            col.DefaultValue = ngay_ms; dt.Columns.Add(col);

            // The labels default to receipt/payment wording. Menu 03.02.04 adds a second line to
            // the column headers, and accounts not matched by Parameter (checkTK returns 1) switch
            // every label to debit/credit wording.
            var v_so_ct_thu = "THU";
            var v_so_ct_chi = "CHI";
            var e_so_ct_thu = "RECEIPT";
            var e_so_ct_chi = "PAYMENT";
            var vF_thu = "THU";
            var vF_chi = "CHI";
            var eF_thu = "RECEIPT";
            var eF_chi = "PAYMENT";
            if (Menu_Id == "03.02.04")
            {
                vF_thu = "THU\n(GỞI VÀO)";
                vF_chi = "CHI\n(RÚT RA)";
                eF_thu = "RECEIPT\n(DEPOSIT)";
                eF_chi = "PAYMENT\n(WITHDRAW)";
            }

            var vT_thu = "TỔNG SỐ THU:";
            var vT_chi = "TỔNG SỐ CHI:";
            var snvT_thu = "TỔNG SỐ THU/";
            var snvT_chi = "TỔNG SỐ CHI/";
            var eT_thu = "TOTAL RECEIPT AMOUNT:";
            var eT_chi = "TOTAL PAYMENT AMOUNT:";
            if (checkTK(tk) == 1)
            {
                v_so_ct_thu = "TĂNG";
                v_so_ct_chi = "GIẢM";
                e_so_ct_thu = "INCREASE";
                e_so_ct_chi = "DECREASE";
                vF_thu = "PS NỢ";
                vF_chi = "PS CÓ";
                eF_thu = "DEBIT";
                eF_chi = "CREDIT";
                if (Menu_Id == "03.02.04")
                {
                    vF_thu = "PS NỢ\n(GỞI VÀO)";
                    vF_chi = "PS CÓ\n(RÚT RA)";
                    eF_thu = "DEBIT\n(DEPOSIT)";
                    eF_chi = "CREDIT\n(WITHDRAW)";
                }

                vT_thu = "TỔNG PHÁT SINH NỢ:";
                vT_chi = "TỔNG PHÁT SINH CÓ:";
                snvT_thu = "TỔNG PHÁT SINH NỢ/";
                snvT_chi = "TỔNG PHÁT SINH CÓ/";
                eT_thu = "TOTAL DEBIT AMOUNT:";
                eT_chi = "TOTAL CREDIT AMOUNT:";
            }
            // Joins the Vietnamese and English labels; with the default wording this gives "TỔNG
            // SỐ THU/ TOTAL RECEIPT AMOUNT:".
            var snT_thu = $"{snvT_thu} {eT_thu}";
            var snT_chi = $"{snvT_chi} {eT_chi}";

            col = new System.Data.DataColumn("snT_chung_thu", typeof(System.String));
            col.DefaultValue = snT_thu;
            dt.Columns.Add(col);

            col = new System.Data.DataColumn("snT_chung_chi", typeof(System.String));
            col.DefaultValue = snT_chi;
            dt.Columns.Add(col);

            col = new System.Data.DataColumn("v_so_ct_thu", typeof(System.String));
            col.DefaultValue = v_so_ct_thu; dt.Columns.Add(col);

            col = new System.Data.DataColumn("v_so_ct_chi", typeof(System.String));
            col.DefaultValue = v_so_ct_chi; dt.Columns.Add(col);

            col = new System.Data.DataColumn("e_so_ct_thu", typeof(System.String));
            col.DefaultValue = e_so_ct_thu; dt.Columns.Add(col);

            col = new System.Data.DataColumn("e_so_ct_chi", typeof(System.String));
            col.DefaultValue = e_so_ct_chi; dt.Columns.Add(col);

            col = new System.Data.DataColumn("vF_thu", typeof(System.String));
            col.DefaultValue = vF_thu; dt.Columns.Add(col);

            col = new System.Data.DataColumn("vF_chi", typeof(System.String));
            col.DefaultValue = vF_chi; dt.Columns.Add(col);

            col = new System.Data.DataColumn("vT_thu", typeof(System.String));
            col.DefaultValue = vT_thu; dt.Columns.Add(col);

            col = new System.Data.DataColumn("vT_chi", typeof(System.String));
            col.DefaultValue = vT_chi; dt.Columns.Add(col);

            col = new System.Data.DataColumn("snvT_thu", typeof(System.String));
            col.DefaultValue = snvT_thu; dt.Columns.Add(col);

            col = new System.Data.DataColumn("snvT_chi", typeof(System.String));
            col.DefaultValue = snvT_chi; dt.Columns.Add(col);

            col = new System.Data.DataColumn("eF_thu", typeof(System.String));
            col.DefaultValue = eF_thu; dt.Columns.Add(col);

            col = new System.Data.DataColumn("eF_chi", typeof(System.String));
            col.DefaultValue = eF_chi; dt.Columns.Add(col);

            col = new System.Data.DataColumn("eT_thu", typeof(System.String));
            col.DefaultValue = eT_thu; dt.Columns.Add(col);

            col = new System.Data.DataColumn("eT_chi", typeof(System.String));
            col.DefaultValue = eT_chi; dt.Columns.Add(col);

            // Added after all columns exist, so the row takes every DefaultValue set above.
            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);

            return dt;
        }

        /// <summary>
        /// Turns Parameter into rows of (ma_ct, tk_thu, tk_chi), splitting segments on '|' and
        /// fields on ';'. For example, "A;1;2|B;3;4" gives two rows.
        /// </summary>
        public static DataTable GetdaPra()
        {
            DataTable dtpra = new DataTable();
            dtpra.Columns.Add("ma_ct");
            dtpra.Columns.Add("tk_thu");
            dtpra.Columns.Add("tk_chi");
            string[] mtmp = StartUp.Parameter.Split('|');
            for (int j = 0; j < mtmp.Length; j++)
            {
                // A single short segment makes the whole result null rather than being skipped;
                // fields after the third are ignored.
                if (mtmp[j].Split(';').Length < 3) return null;
                string mct = mtmp[j].Split(';')[0].ToString();
                string mthu = mtmp[j].Split(';')[1].ToString();
                string mchi = mtmp[j].Split(';')[2].ToString();
                var drow = dtpra.NewRow();
                drow["ma_ct"] = mct; drow["tk_thu"] = mthu; drow["tk_chi"] = mchi;
                dtpra.Rows.Add(drow);
            }
            // Marks the rows as unchanged, so the returned table carries no pending additions.
            dtpra.AcceptChanges();
            return dtpra;
        }

        private static string M_SOQUY_CTTG; // CTTG dùng phân biệt THU/CHI
        private static string M_SOQUY_TKTG; // TK_DU dùng phân biệt THU/CHI

        /// <summary>
        /// Maps an account group (the part after ':') to its logic letter. "T" treats debit as a
        /// receipt, and any other letter reverses that.
        /// </summary>
        private static Dictionary<string, string> dicTk;
        /// <summary>
        /// ';' lists of voucher codes that place rows with no amounts. Under "T", dicCT1 codes go
        /// to receipts and dicCT2 codes to payments; under any other letter they are swapped.
        /// </summary>
        private static string dicCT1;
        private static string dicCT2;
        /// <summary>
        /// For each detail row, copies the trimmed so_ct into either so_ct_thu or so_ct_chi and
        /// blanks the other, deciding from the amounts and the account group. Run must have been
        /// called first so that dicCT1 and dicTk exist.
        /// </summary>
        private static void setSoctThuChi(DataSet ds, int mau_bc)
        {
            string[] ct1 = dicCT1.Split(';');
            string[] ct2 = (dicCT2 ?? string.Empty).Split(';');

            for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
            {
                var ps_no = 0M;
                // Layout 1 reads the foreign-currency amounts ps_no_nt and ps_co_nt, and any other
                // layout reads the base amounts; text that fails to parse counts as 0.
                decimal.TryParse(ds.Tables[0].Rows[j][$"ps_no{(mau_bc == 1 ? "_nt" : string.Empty)}"].ToString(), out ps_no);
                var ps_co = 0M;
                decimal.TryParse(ds.Tables[0].Rows[j][$"ps_co{(mau_bc == 1 ? "_nt" : string.Empty)}"].ToString(), out ps_co);

                var tk = ds.Tables[0].Rows[j]["nh_tk0"].ToString().Trim();
                // nh_tk0 must be a key of dicTk; otherwise the indexer throws
                // KeyNotFoundException, which CallReport logs.
                var logic = dicTk[tk].ToString();

                // Debit is tested first, so ps_no 100 with ps_co 50 goes to receipts, while ps_no
                // 0 with ps_co 50 goes to payments.
                if (logic == "T")
                {
                    if (ps_no > 0)
                    {
                        ds.Tables[0].Rows[j]["so_ct_thu"] = ds.Tables[0].Rows[j]["so_ct"].ToString().Trim();
                        ds.Tables[0].Rows[j]["so_ct_chi"] = string.Empty;
                        continue;
                    }

                    if (ps_co > 0 && ps_no == 0)
                    {
                        ds.Tables[0].Rows[j]["so_ct_chi"] = ds.Tables[0].Rows[j]["so_ct"].ToString().Trim();
                        ds.Tables[0].Rows[j]["so_ct_thu"] = string.Empty;
                        continue;
                    }

                    // With both amounts zero, the voucher code decides. A code in neither list, or
                    // a negative amount, leaves both fields as the procedure returned them.
                    if (ps_co == 0 && ps_no == 0)
                    {
                        if (ct1.Contains(ds.Tables[0].Rows[j]["ma_ct"].ToString().Trim()))
                        {
                            ds.Tables[0].Rows[j]["so_ct_thu"] = ds.Tables[0].Rows[j]["so_ct"].ToString().Trim();
                            ds.Tables[0].Rows[j]["so_ct_chi"] = string.Empty;
                            continue;
                        }

                        if (ct2.Contains(ds.Tables[0].Rows[j]["ma_ct"].ToString().Trim()))
                        {
                            ds.Tables[0].Rows[j]["so_ct_chi"] = ds.Tables[0].Rows[j]["so_ct"].ToString().Trim();
                            ds.Tables[0].Rows[j]["so_ct_thu"] = string.Empty;
                            continue;
                        }
                    }
                }
                else
                {
                    // Mirror of the "T" case: debit alone is a payment and any credit is a
                    // receipt, so ps_no 100 with ps_co 50 also lands on receipts here.
                    if (ps_no > 0 && ps_co == 0)
                    {
                        ds.Tables[0].Rows[j]["so_ct_chi"] = ds.Tables[0].Rows[j]["so_ct"].ToString().Trim();
                        ds.Tables[0].Rows[j]["so_ct_thu"] = string.Empty;
                        continue;
                    }

                    if (ps_co > 0)
                    {
                        ds.Tables[0].Rows[j]["so_ct_thu"] = ds.Tables[0].Rows[j]["so_ct"].ToString().Trim();
                        ds.Tables[0].Rows[j]["so_ct_chi"] = string.Empty;
                        continue;
                    }

                    // Zero-amount rows use the voucher lists swapped: dicCT1 codes become payments
                    // and dicCT2 codes become receipts.
                    if (ps_co == 0 && ps_no == 0)
                    {
                        if (ct1.Contains(ds.Tables[0].Rows[j]["ma_ct"].ToString().Trim()))
                        {
                            ds.Tables[0].Rows[j]["so_ct_chi"] = ds.Tables[0].Rows[j]["so_ct"].ToString().Trim();
                            ds.Tables[0].Rows[j]["so_ct_thu"] = string.Empty;
                            continue;
                        }

                        if (ct2.Contains(ds.Tables[0].Rows[j]["ma_ct"].ToString().Trim()))
                        {
                            ds.Tables[0].Rows[j]["so_ct_thu"] = ds.Tables[0].Rows[j]["so_ct"].ToString().Trim();
                            ds.Tables[0].Rows[j]["so_ct_chi"] = string.Empty;
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// nhóm hàm gọi báo cáo default/excel
        /// </summary>
        public static void CallReport(bool isFirstLoad, string tk, string ma_dvcs, string ten_tk, string ten_tk2, object tu_ngay, object den_ngay, object ngay_ms, int mau_bc, object gop_tk)
        {
            // store_proc names the procedure. Its first result set must be the detail rows and its
            // second the balance row, because Tables[1] is read below.
            string store_pro = ((System.Data.DataRow)CommandInfo)["store_proc"].ToString();

            // Called before the query because it also sets _strSum, which the period-total label
            // reads further down.
            string str_tableShow = GetTableShow(mau_bc, tk);
            KindStyleReport = mau_bc;
            try
            {
                DataTable dtct = new DataTable(), dtdk_ck = new DataTable();
                Infragistics.Windows.DataPresenter.FieldLayout lay;
                if (isFirstLoad)
                {
                    // In T-SQL, EXEC @store runs the procedure whose name is held in the variable,
                    // so the name is passed as a parameter like the filter values.
                    cmd.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @Ma_dvcs";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store_pro;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    dstmp = JalroTra.Sql.ExcuteReader(cmd);

                    // Voucher numbers are split into the receipt and payment columns before the
                    // tables leave dstmp; AcceptChanges then clears the row states those edits
                    // set.
                    setSoctThuChi(dstmp, mau_bc);
                    dstmp.AcceptChanges();
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dtct = dstmp.Tables[0];
                        dtdk_ck = dstmp.Tables[1];

                        // A DataTable can belong to only one DataSet, so both tables are removed
                        // from dstmp before they are added to dsGlso1D.
                        dstmp.Tables.Remove(dtdk_ck);
                        dstmp.Tables.Remove(dtct);

                        // Print and CreateTableInfo's companion tables are looked up by these
                        // names.
                        dtct.TableName = "tableDetail";
                        dtdk_ck.TableName = "tabledk_tk_ck";
                        dsGlso1D.Tables.Clear();
                        dsGlso1D.Tables.Add(dtdk_ck);
                        dsGlso1D.Tables.Add(dtct);
                        // tableInfo is rebuilt on each load, so its labels and dates match the
                        // account and period just queried.
                        dsGlso1D.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, ngay_ms, tk, ten_tk, ten_tk2).Copy());

                        // The grid binds to the detail table's default view. The hotkeys are wired
                        // only here, since later refreshes reuse this browse.
                        oBrowse = new FormBrowse(SysObj, dtct.DefaultView, str_tableShow);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += oBrowse_CTRL_L;
                        oBrowse.frmBrw.Title = StartUp.Title + ": Tk " + tk;
                        if (M_LAN != "V")
                            oBrowse.frmBrw.Title = StartUp.Title + ": Account " + tk;
                    }
                }
                else
                {
                    // The refresh path relies on the browse and the three named tables from an
                    // earlier first load; DataTableCollection.Remove by name throws when a table
                    // is absent.
                    if (dsGlso1D == null || dstmp == null) return; // dstmp return bởi sql
                    if (dstmp.Tables["tableDetail"] != null) dstmp.Tables.Remove("tableDetail");
                    if (dstmp.Tables["tabledk_tk_ck"] != null) dstmp.Tables.Remove("tabledk_tk_ck");

                    cmd.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @Ma_dvcs";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store_pro;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    dstmp = JalroTra.Sql.ExcuteReader(cmd);

                    setSoctThuChi(dstmp, mau_bc);
                    dstmp.AcceptChanges();

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dtct = dstmp.Tables[0];
                        dtdk_ck = dstmp.Tables[1];
                        dstmp.Tables.Remove(dtdk_ck);
                        dstmp.Tables.Remove(dtct);
                        dtct.TableName = "tableDetail";
                        dtdk_ck.TableName = "tabledk_tk_ck";
                        dsGlso1D.Tables.Remove("tableDetail");
                        dsGlso1D.Tables.Remove("tabledk_tk_ck");
                        dsGlso1D.Tables.Remove("tableInfo");
                        dsGlso1D.Tables.Add(dtdk_ck);
                        dsGlso1D.Tables.Add(dtct);
                        dsGlso1D.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, ngay_ms, tk, ten_tk, ten_tk2).Copy());

                        // The grid's layout and sum list are rebuilt from str_tableShow and the
                        // new detail table, then the grid is pointed at its view.
                        oBrowse.DataGrid.FieldLayouts.Clear();
                        lay = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, str_tableShow, dtct);
                        oBrowse.DataGrid.FieldLayouts.Add(lay);
                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, str_tableShow);
                        oBrowse.DataGrid.DataSource = dtct.DefaultView;

                        // Old summary definitions are cleared before the sums are updated and the
                        // three summary rows below are added again.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.frmBrw.Title = StartUp.Title + ": Tk " + tk;
                        if (M_LAN != "V")
                            oBrowse.frmBrw.Title = StartUp.Title + ": Account " + tk;
                        oBrowse.SetActiveRecord();
                    }
                }

                // Labels for the three summary rows. The Vietnamese period-total label is _strSum,
                // so it reads either receipts/payments or debit/credit, depending on the account.
                string o_dauky = M_LAN == "V" ? "Số tồn đầu:" : "Opening balance:";
                string p_tonggiatrital = M_LAN == "V" ? StartUp._strSum : "Total receipt,payment amount:";
                string q_dauiky = M_LAN == "V" ? "Số tồn cuối:" : "Closing balance:";
                // Only the first balance row is read. Base amounts use the M_IP_TIEN format and
                // foreign amounts use M_IP_TIEN_NT, and empty values show as 0.
                if (dtdk_ck.Rows.Count > 0)
                {
                    Decimal no_dk = DecimalTryParse(dtdk_ck.Rows[0]["no_dk"]);
                    Decimal co_dk = DecimalTryParse(dtdk_ck.Rows[0]["co_dk"]);
                    Decimal no_dk_nt = DecimalTryParse(dtdk_ck.Rows[0]["no_dk_nt"]);
                    Decimal co_dk_nt = DecimalTryParse(dtdk_ck.Rows[0]["co_dk_nt"]);
                    if (no_dk > 0) o_dauky = M_LAN == "V" ? "Số tồn đầu:" : "Opening balance:";
                    else if (co_dk > 0) o_dauky = M_LAN == "V" ? "Số tồn đầu:" : "Opening balance:";

                    Decimal no_ck = DecimalTryParse(dtdk_ck.Rows[0]["no_ck"]);
                    Decimal co_ck = DecimalTryParse(dtdk_ck.Rows[0]["co_ck"]);
                    Decimal no_ck_nt = DecimalTryParse(dtdk_ck.Rows[0]["no_ck_nt"]);
                    Decimal co_ck_nt = DecimalTryParse(dtdk_ck.Rows[0]["co_ck_nt"]);
                    if (no_ck > 0) q_dauiky = M_LAN == "V" ? "Số tồn cuối:" : "Closing balance:";
                    else if (co_ck > 0) q_dauiky = M_LAN == "V" ? "Số tồn cuối:" : "Closing balance:";

                    // Period totals come from the balance row returned by the procedure, not from
                    // summing the grid.
                    Decimal no = DecimalTryParse(dtdk_ck.Rows[0]["ps_no"]);
                    Decimal co = DecimalTryParse(dtdk_ck.Rows[0]["ps_co"]);
                    Decimal no_nt = DecimalTryParse(dtdk_ck.Rows[0]["ps_no_nt"]);
                    Decimal co_nt = DecimalTryParse(dtdk_ck.Rows[0]["ps_co_nt"]);

                    // Adds the summary rows in the order opening, period totals, closing; each one
                    // fills dien_giai with its label and the four amount columns with values.
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                        new string[] { o_dauky, no_dk.ToString(StartUp.M_IP_TIEN), co_dk.ToString(StartUp.M_IP_TIEN), no_dk_nt.ToString(StartUp.M_IP_TIEN_NT), co_dk_nt.ToString(StartUp.M_IP_TIEN_NT) });
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                        new string[] { p_tonggiatrital, no.ToString(StartUp.M_IP_TIEN), co.ToString(StartUp.M_IP_TIEN), no_nt.ToString(StartUp.M_IP_TIEN_NT), co_nt.ToString(StartUp.M_IP_TIEN_NT) });
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                        new string[] { q_dauiky, no_ck.ToString(StartUp.M_IP_TIEN), co_ck.ToString(StartUp.M_IP_TIEN), no_ck_nt.ToString(StartUp.M_IP_TIEN_NT), co_ck_nt.ToString(StartUp.M_IP_TIEN_NT) });
                }
                else
                {
                    // With no balance row, the summary rows carry only their labels.
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { o_dauky });
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { p_tonggiatrital });
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { q_dauiky });

                }

                // Only the first load opens the browse. ShowDialog blocks until it closes, then
                // browseClosed lets the filter form's Closing handler allow the close.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GLSO1DBrowse";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();

                }

            }
            catch (Exception ex)
            {
                // Any failure, such as a missing table, account or dicTk key, is logged and
                // swallowed, so callers never see an exception.
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Reruns the query with the filter form's current values and the last layout, refreshing
        /// the open browse in place.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, _Form.txttk.Text.Trim(), _Form.txtMaDVCS.Text, _Form.Ten_tk, _Form.Ten_tk2, _Form.txtngay_ct1.Value
                , _Form.txtngay_ct2.Value, _Form.txtngay_ms.Value, KindStyleReport, _Form.cbGop_tk.Text);
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Shows the same filter form again with isFirstLoad cleared, so its next run takes
            // CallReport's refresh path.
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            SysFunc.GetControl(_Form);
            // Focus is set through the dispatcher at Background priority, so it runs after the
            // form has become visible.
            _Form.Dispatcher.BeginInvoke(new Action(() => { _Form.txttk.IsFocus = true; }), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse is open, closing is cancelled and the form only collapses. The same
            // instance is then reused on the next press.
            _Form.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                // A handler is added on each Ctrl+L press; once browseClosed is true, every one of
                // them returns without cancelling.
                if (browseClosed) return;
                ee.Cancel = true;
                SysFunc.SetControl(_Form);
                _Form.Visibility = Visibility.Collapsed;
            });
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }


        /// <summary>
        /// hàm xử lý lọc dữ liệu theo layout report
        /// </summary>
        private static void Print()
        {
            // The report file comes from the command row and the layout from the last CallReport.
            SmReport.ReportManager rm = new SmReport.ReportManager(StartUp.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            // The grid and dsGlso1D are passed for tableDetail before the rows are edited, and
            // ResetFilter is called on the same table after the preview.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGlso1D, "tableDetail");
            // One blank row is appended so that, after the loop, it holds the totals of all the
            // rows above it.
            DataRow dr = dsGlso1D.Tables["tableDetail"].NewRow();
            dsGlso1D.Tables["tableDetail"].Rows.Add(dr);
            // idu_* are running totals of the rows before each row; with ps_no 100 and 50, idu_no
            // becomes 0, 100, then 150 on the blank row. Each earlier row's ps_* must hold a
            // decimal, since a DBNull fails the cast.
            for (int i = 0; i < dsGlso1D.Tables["tableDetail"].Rows.Count; i++)
            {
                if (i == 0)
                {
                    dsGlso1D.Tables["tableDetail"].Rows[i]["idu_no"] = 0;
                    dsGlso1D.Tables["tableDetail"].Rows[i]["idu_co"] = 0;
                    dsGlso1D.Tables["tableDetail"].Rows[i]["idu_no_nt"] = 0;
                    dsGlso1D.Tables["tableDetail"].Rows[i]["idu_co_nt"] = 0;
                }
                else
                {
                    dsGlso1D.Tables["tableDetail"].Rows[i]["idu_no"] = (decimal)dsGlso1D.Tables["tableDetail"].Rows[i - 1]["idu_no"] + (decimal)dsGlso1D.Tables["tableDetail"].Rows[i - 1]["ps_no"];
                    dsGlso1D.Tables["tableDetail"].Rows[i]["idu_co"] = (decimal)dsGlso1D.Tables["tableDetail"].Rows[i - 1]["idu_co"] + (decimal)dsGlso1D.Tables["tableDetail"].Rows[i - 1]["ps_co"];
                    dsGlso1D.Tables["tableDetail"].Rows[i]["idu_no_nt"] = (decimal)dsGlso1D.Tables["tableDetail"].Rows[i - 1]["idu_no_nt"] + (decimal)dsGlso1D.Tables["tableDetail"].Rows[i - 1]["ps_no_nt"];
                    dsGlso1D.Tables["tableDetail"].Rows[i]["idu_co_nt"] = (decimal)dsGlso1D.Tables["tableDetail"].Rows[i - 1]["idu_co_nt"] + (decimal)dsGlso1D.Tables["tableDetail"].Rows[i - 1]["ps_co_nt"];

                }
            }
            rm.Preview(dsGlso1D);
            SysFunc.ResetFilter(ref dsGlso1D, "tableDetail");
        }

        /// <summary>
        /// lấy chuỗi tableGrid_show,tableDetail_show
        /// </summary>
        private static string genStrBrowse(string str, int index)
        {
            // Returns the part at index in a '|' list, falling back to the first part. "A|B" with
            // index 1 gives "B", and "A" with index 1 gives "A".
            string[] tmp = str.Split('|');
            if (tmp.Count() > index)
                return tmp[index];

            return tmp[0]; //mặc định sẽ là chuỗi đầu tiên

        }

        /// <summary>
        /// kiểm tra tài khoản thuộc TK_thu,TK_chi
        /// </summary>
        private static int checkTK(String tk)
        {
            // Returns 0 when tk starts with any ';' item of Parameter, and 1 otherwise. With
            // Parameter "111;112", "1111" gives 0 and "131" gives 1. The result also indexes the
            // browse strings.
            int check = 1;
            var tkk = Parameter.Split(';'); //Parameter: tham số cho biết Tk nào là thu,chi
            foreach (var item in tkk)
            {
                // Items longer than tk are skipped so Substring stays in range; because the
                // lengths match, Contains acts as a prefix test.
                if (tk.Length >= item.Length)
                if (tk.Substring(0, item.Length).Contains(item))
                {
                    check = 0;
                    break;
                }
            }
            return check;
        }

        /// <summary>
        /// Lấy chuỗi tableGrid,tableDetail_Show
        /// </summary>
        private static string GetTableShow(int mau_bc, string tk)
        {
            // mặc định lấy cột thu trước
            _strSum = "Tổng số thu, chi:";
            // A result of 0 picks the first '|' part and keeps the receipt/payment total label; 1
            // picks the second part, if there is one, and the debit/credit label.
            int check = checkTK(tk); //kiểm tra tài khoản nào là thu/chi
            if (check == 1) //TK chỉ Nợ/có
                _strSum = "Tổng số ps nợ, có:";

            string result = string.Empty;
            // Vietnamese uses the Vbrowse strings and any other language uses the Ebrowse ones; a
            // mau_bc other than 0 or 1 leaves the result empty.
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0: result = genStrBrowse(CommandInfo["Vbrowse1"].ToString(), check); break;
                        case 1: result = genStrBrowse(CommandInfo["Vbrowse2"].ToString(), check); break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0: result = genStrBrowse(CommandInfo["Ebrowse1"].ToString(), check); break;
                        case 1: result = genStrBrowse(CommandInfo["Ebrowse2"].ToString(), check); break;
                    }
                    break;
            }
            return result;

        }

        /// <summary>
        /// Null, DBNull and text that doesn't parse all come back as 0, so blank balance values
        /// still give a number to format.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }

        #endregion

        /// <summary>
        /// Counts dmdvcs rows with a non-null ma_dvcs, since COUNT(column) skips NULLs; a local
        /// SqlCommand keeps the shared static cmd untouched.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.Text;
            cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";
            int _ret = int.Parse(SysObj.ExcuteScalar(cmd).ToString());
            return _ret;
        }
    }
}

/*
 * Builds and shows a report for one account (tk) over a date range. Run reads two system variables
 * into shared static lookups, shows the filter form modally, and ends the process when that dialog
 * returns. CallReport runs the stored procedure named in the command info row and moves its two
 * result tables, plus a one-row header table, into dsCaso1col. It then fills the so_ct_thu and
 * so_ct_chi columns and shows the detail in a dynamic browse grid with three summary rows. The
 * browse handlers for refresh (CTRL_R), reopening the filter (CTRL_L), template load and print
 * (F7) all reuse the same static command, dataset and forms, so CallReport must first run with
 * isFirstLoad true.
 */
namespace Caso1col
{
    using Infragistics.Windows.DataPresenter;
    using Infragistics.Windows.Editors;
    using DalnoLio;
    using static DalnoLio.Sys;
    using SmErrorLib;
    using LorlaNor;
    using LorlaNor.SM.FormBrowseDynamic;
    using SmReport4;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Windows;

    public class StartUp : StartupBase
    {
        /// <summary>
        /// Row loaded from Menu_Id in Run; its "bar"/"bar2", "parameter", "store_proc" and
        /// "rep_file" columns feed the title, checkTK, the query and the print layout.
        /// </summary>
        public static DataRow CommandInfo;

        /// <summary>
        /// Filter window created in Run; the CTRL_L and CTRL_R handlers read its controls and show
        /// it again.
        /// </summary>
        private static FrmFilter _Form;
        /// <summary>
        /// Created only on the first CallReport; every later handler and AddSummary assume it
        /// exists.
        /// </summary>
        private static FormBrowseDynamic oBrowse;

        /// <summary>
        /// Holds up to three tables by name, "tableInfo", "tabledk_tk_ck" and "tableDetail", and is
        /// the dataset handed to the report preview.
        /// </summary>
        public static DataSet dsCaso1col = new DataSet();
        /// <summary>
        /// Stays -1 until the first load sets it: 0 when the browse is in VND style, otherwise 1. A
        /// value of 1 also makes setSoctThuChi read the _nt amount columns.
        /// </summary>
        private static int KindStyleReport = -1;

        public static string Title = "";

        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Last stored-procedure result; a refresh returns early while it is null.
        /// </summary>
        private static DataSet dstmp = new DataSet();
        /// <summary>
        /// Label for the middle summary row, chosen by CallReport from checkTK.
        /// </summary>
        private static string _strSum = String.Empty;
        /// <summary>
        /// Always merged into the selected columns because setSoctThuChi reads nh_tk0, so_ct and
        /// ma_ct from every detail row.
        /// </summary>
        static string[] lstLeaseFields = "nh_tk0,so_ct,stt_rec,ma_ct".Split(',');

        /// <summary>
        /// Keyed by the account part of each M_SOQUY_TKTG pair, with the rule part as the value.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, string> dicTk;  //list TK tien mặt, NH
        static string dicCT1;  // dicCT_Thu  --> loai phieu thu tien mat
        static string dicCT2;  // dicCT_Chi  --> loai phieu chi tien mat

        static string M_SOQUY_CTTG;  // So quy truong hop cho chi tiết tài khoản
        static string M_SOQUY_TKTG;  // Các cặp quy tắc:tk, phân cách bởi ;
        /// <summary>
        /// Semicolon-separated account prefixes that checkTK tests against.
        /// </summary>
        static string _parameter; 

        /// <summary>
        /// Hàm thực thi chinh của báo cáo
        /// </summary>
        public override void Run()
        {
            // Trim runs before splitting, so only the outer ends of the whole value lose spaces;
            // each piece is trimmed again below.
            M_SOQUY_TKTG = SysObj.GetSysVar("M_SOQUY_TKTG").ToString().Trim();  // Các cặp quy tắc:tk, phân cách bởi ;
            M_SOQUY_CTTG = SysObj.GetSysVar("M_SOQUY_CTTG").ToString().Trim(); // So quy truong hop cho chi tiết tài khoản

            string[] arrs_soquy_tktg = M_SOQUY_TKTG.Split(';'); // Phân tích các cặp tk thu : tk chi
            string[] arrs_soquy_cttg = M_SOQUY_CTTG.Split('|');
            dicTk = new System.Collections.Generic.Dictionary<string, string>();

            // Example: "T:A1;X:B2" yields dicTk["A1"] = "T" and dicTk["B2"] = "X". Pieces without
            // ':' are skipped, only the first two parts of a piece are used, and a repeated
            // account makes Dictionary.Add throw.
            foreach (string item in arrs_soquy_tktg)
            {
                if (item.Contains(":"))
                {
                    string[] tkritem = item.Split(':');
                    dicTk.Add(tkritem[1].ToString().Trim(), tkritem[0].ToString().Trim());
                }
            }

            // String.Split always returns at least one element, so dicCT1 is always set; dicCT2
            // stays null when the value has no '|', which setSoctThuChi handles.
            if (arrs_soquy_cttg.Length != 0)
                dicCT1 = arrs_soquy_cttg[0].ToString().Trim();

            if (arrs_soquy_cttg.Length > 1)
                dicCT2 = arrs_soquy_cttg[1].ToString().Trim();

            Namespace = "Caso1col";
            CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
            // Uses the "bar" column when IsVie is true and "bar2" otherwise.
            Title = SysFunc.Cat_Dau(CommandInfo[IsVie ? "bar" : "bar2"].ToString());

            _parameter = CommandInfo["parameter"].ToString();

            _Form = new FrmFilter();  //Tạo form filter
            _Form.Title = Title;
            // ShowDialog blocks here for as long as the filter form, and the browse opened from
            // it, stays up.
            _Form.ShowDialog();

            // Ends the whole process once the filter dialog returns, so nothing after Run
            // executes.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Tạo bảng thông tin 
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2, object ngay_ms)
        {
            // Each column carries its value as DefaultValue, so the single row added at the end
            // picks up every value with no per-field assignment.
            DataTable dt = new DataTable();
            dt.TableName = "tableInfo";

            var dc = new DataColumn("M_MA_NT0", typeof (string));
            dc.DefaultValue = M_MA_NT0;
            dt.Columns.Add(dc);

            dc = new DataColumn("M_IP_TIEN", typeof (string));
            dc.DefaultValue = Option.M_IP_TIEN;
            dt.Columns.Add(dc);

            dc = new DataColumn("M_IP_TIEN_NT", typeof (string));
            dc.DefaultValue = Option.M_IP_TIEN_NT;
            dt.Columns.Add(dc);


            // tu_ngay, den_ngay and ngay_ms are passed as objects and must be DateTime-compatible
            // or DBNull, because DataColumn rejects a default that does not fit the column type.
            dc = new DataColumn("ngay_ct1", typeof (DateTime));
            dc.DefaultValue = tu_ngay;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct2", typeof (DateTime));
            dc.DefaultValue = den_ngay;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ms", typeof (DateTime));
            dc.DefaultValue = ngay_ms;
            dt.Columns.Add(dc);

            dc = new DataColumn("tk", typeof (string));
            dc.DefaultValue = tk;
            dt.Columns.Add(dc);

            dc = new DataColumn("ten_tk", typeof (string));
            dc.DefaultValue = ten_tk;
            dt.Columns.Add(dc);

            dc = new DataColumn("ten_tk2", typeof (string));
            dc.DefaultValue = ten_tk2;
            dt.Columns.Add(dc);

            dc = new DataColumn("M_THU_QUY", typeof (string));
            // Both cashier options are read on every call, so a changed option shows up on the
            // next refresh.
            dc.DefaultValue = SysObj.GetOption("M_THU_QUY").ToString();
            dt.Columns.Add(dc);

            dc = new DataColumn("M_THU_QUY2", typeof (string));
            dc.DefaultValue = SysObj.GetOption("M_THU_QUY2").ToString();
            dt.Columns.Add(dc);

            #region Xác định text CY: Thu/Chi/Tổng thu/Tổng chi

            string v_so_ct_thu = "THU";
            string v_so_ct_chi = "CHI";
            string e_so_ct_thu = "RECEIPT";
            string e_so_ct_chi = "PAYMENT";
            string vF_thu = "THU";
            string vF_chi = "CHI";
            string vT_thu = "TỔNG SỐ THU:";
            string vT_chi = "TỔNG SỐ CHI:";
            string snvT_thu = "TỔNG SỐ THU/";
            string snvT_chi = "TỔNG SỐ CHI/";
            string eF_thu = "RECEIPT";
            string eF_chi = "PAYMENT";
            string eT_thu = "TOTAL RECEIPT AMOUNT:";
            string eT_chi = "TOTAL PAYMENT AMOUNT:";
            // When checkTK returns 1 (tk matches no prefix in _parameter), the receipt/payment
            // captions become increase/decrease and debit/credit captions; a matching tk keeps the
            // receipt/payment text.
            if (checkTK(tk) == 1)
            {
                v_so_ct_thu = "TĂNG";
                v_so_ct_chi = "GIẢM";
                e_so_ct_thu = "INCREASE";
                e_so_ct_chi = "DECREASE";
                vF_thu = "PS NỢ";
                vF_chi = "PS CÓ";
                vT_thu = "TỔNG PHÁT SINH NỢ:";
                vT_chi = "TỔNG PHÁT SINH CÓ:";
                snvT_thu = "TỔNG PHÁT SINH NỢ/";
                snvT_chi = "TỔNG PHÁT SINH CÓ/";
                eF_thu = "DEBIT";
                eF_chi = "CREDIT";
                eT_thu = "TOTAL DEBIT AMOUNT:";
                eT_chi = "TOTAL CREDIT AMOUNT:";
            }
            dc = new DataColumn("v_so_ct_thu", typeof(string));
            dc.DefaultValue = v_so_ct_thu;
            dt.Columns.Add(dc);

            dc = new DataColumn("v_so_ct_chi", typeof(string));
            dc.DefaultValue = v_so_ct_chi;
            dt.Columns.Add(dc);

            dc = new DataColumn("e_so_ct_thu", typeof(string));
            dc.DefaultValue = e_so_ct_thu;
            dt.Columns.Add(dc);

            dc = new DataColumn("e_so_ct_chi", typeof(string));
            dc.DefaultValue = e_so_ct_chi;
            dt.Columns.Add(dc);

            dc = new DataColumn("vF_thu", typeof(string));  // Phại sinh nợ
            dc.DefaultValue = vF_thu;
            dt.Columns.Add(dc);

            dc = new DataColumn("vF_chi", typeof(string));  // Phát sinh có
            dc.DefaultValue = vF_chi;
            dt.Columns.Add(dc);

            dc = new DataColumn("vT_thu", typeof(string));  // Tổng phat sinh nợ
            dc.DefaultValue = vT_thu;
            dt.Columns.Add(dc);

            dc = new DataColumn("vT_chi", typeof(string));  // Tổng phat sinh có
            dc.DefaultValue = vT_chi;
            dt.Columns.Add(dc);

            dc = new DataColumn("snvT_thu", typeof(string));  // Tổng số phại sinh nợ
            dc.DefaultValue = snvT_thu;
            dt.Columns.Add(dc);

            dc = new DataColumn("snvT_chi", typeof(string));  // Tổng số phat sinh có
            dc.DefaultValue = snvT_chi;
            dt.Columns.Add(dc);

            dc = new DataColumn("eF_thu", typeof(string)); // Phát sinh nợ
            dc.DefaultValue = eF_thu;
            dt.Columns.Add(dc);

            dc = new DataColumn("eF_chi", typeof(string)); // Phat sinh có
            dc.DefaultValue = eF_chi;
            dt.Columns.Add(dc);

            dc = new DataColumn("eT_thu", typeof(string)); // Total PS nợ
            dc.DefaultValue = eT_thu;
            dt.Columns.Add(dc);

            dc = new DataColumn("eT_chi", typeof(string)); // Total PS có
            dc.DefaultValue = eT_chi;
            dt.Columns.Add(dc);

            
            
            #endregion

            // NewRow fills all columns from their defaults; adding it gives exactly one header row
            // for the report.
            DataRow tbl = dt.NewRow();
            dt.Rows.Add(tbl);
            return dt;
        }

        // Gan cot so_ct_thu ; so_ct_chi
        private static void setSoctThuChi(DataTable tbl, int mau_bc)
        {
            


            // Lấy cột số chứng từ có là thu tiền hay chi tiền
            string[] _SohieuCT1 = dicCT1.Split(';');
            // dicCT1 is set in Run in every case, while dicCT2 may be null, so a null dicCT2 falls
            // back to an empty list that matches nothing.
            string[] _SohieuCT2 = dicCT2 == null ? new string[0] : dicCT2.Split(';');

            // The loop only writes so_ct_thu and so_ct_chi; a row whose amounts fit no branch,
            // such as a negative debit with zero credit, keeps its previous values.
            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                decimal ps_no;
                ps_no = 0;
                // Base-currency columns are read unless mau_bc is 1, which selects the _nt
                // columns. A value that does not parse leaves the amount at 0 because TryParse
                // sets its out value to 0 on failure.
                Decimal.TryParse(tbl.Rows[i]["ps_no" + (mau_bc == 1 ? "_nt" : String.Empty)].ToString(), out ps_no);

                decimal ps_co;
                ps_co = 0;
                Decimal.TryParse(tbl.Rows[i]["ps_co" + (mau_bc == 1 ? "_nt" : String.Empty)].ToString(), out ps_co);

                var tk = tbl.Rows[i]["nh_tk0"].ToString().Trim();
                // Accounts missing from dicTk get an empty rule and take the else branch.
                var rule = dicTk.ContainsKey(tk) ? dicTk[tk].ToString() : "";

                // Rule "T": a debit makes the document a receipt. Example: ps_no = 500, ps_co = 0
                // puts so_ct into so_ct_thu and clears so_ct_chi; ps_no = 0, ps_co = 300 puts it
                // into so_ct_chi. When both are positive, the debit test wins.
                if (rule == "T") // TIEN MAT
                {
                    if (ps_no > 0)
                    {
                        tbl.Rows[i]["so_ct_thu"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                        tbl.Rows[i]["so_ct_chi"] = string.Empty;
                    }
                    else
                        if (ps_co > 0 && ps_no == 0)
                        {
                            tbl.Rows[i]["so_ct_chi"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                            tbl.Rows[i]["so_ct_thu"] = string.Empty;
                        }
                    else
                           // Cả 2 điều kiện đều không thoả: xét loại chứng từ theo M_SOQUY_CTTG (loại phiếu thu)
                            if (ps_co == 0 && ps_no == 0)
                    {
                        // With no amounts, the voucher type ma_ct decides: a code in the first
                        // M_SOQUY_CTTG list gives a receipt, a code in the second list gives a
                        // payment, and any other code leaves the row unchanged.
                        if (_SohieuCT1.Contains(tbl.Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            tbl.Rows[i]["so_ct_thu"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                            tbl.Rows[i]["so_ct_chi"] = string.Empty;
                        }
                        else if (_SohieuCT2.Contains(tbl.Rows[i]["ma_ct"].ToString().Trim()))  //M_SOQUY_CTTG (loại phiếu chi)
                        {
                            tbl.Rows[i]["so_ct_chi"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                            tbl.Rows[i]["so_ct_thu"] = string.Empty;
                        }
                    }

                }
                else
                {
                    // Every other rule uses the opposite mapping. Example: ps_no = 500, ps_co = 0
                    // puts so_ct into so_ct_chi, and any positive ps_co, even with a debit, puts
                    // it into so_ct_thu.
                    if (ps_no > 0 && ps_co == 0)
                    {
                        tbl.Rows[i]["so_ct_chi"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                        tbl.Rows[i]["so_ct_thu"] = string.Empty;
                    }
                    else
                        if (ps_co > 0)
                    {
                        tbl.Rows[i]["so_ct_thu"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                        tbl.Rows[i]["so_ct_chi"] = string.Empty;
                    }
                    else if (ps_co == 0 && ps_no == 0)
                    {
                        // With no amounts, the voucher lists also swap roles here: first-list
                        // codes go to so_ct_chi and second-list codes go to so_ct_thu.
                        if (_SohieuCT1.Contains(tbl.Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            tbl.Rows[i]["so_ct_chi"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                            tbl.Rows[i]["so_ct_thu"] = string.Empty;
                        }
                        else if (_SohieuCT2.Contains(tbl.Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            tbl.Rows[i]["so_ct_thu"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                            tbl.Rows[i]["so_ct_chi"] = string.Empty;
                        }
                    }

                }

            }
        }
        /// <summary>
        /// Gọi báo cáo: checkTK = 0 --> thu/chi, checkTK = 1 --> phát sinh nợ/có
        /// </summary>
        public static void CallReport(bool isFirstLoad, string tk, string ten_tk, string ten_tk2, object tu_ngay, object den_ngay, object ngay_ms, object ma_dvcs)
        {
            // Sets the Vietnamese middle-summary label before loading, because AddSummary reads
            // _strSum.
            _strSum = "Tổng số thu, chi:";
            int _checkTK = checkTK(tk);
            if (_checkTK == 1) _strSum = "Tổng số ps nợ, có:";
            // The procedure name comes from the command info row and is joined into the EXEC text;
            // the values themselves go in as typed parameters.
            string proc = CommandInfo["store_proc"].ToString();

        try
            {
                DataTable tblInfo = new DataTable();
                DataTable tableDetail = new DataTable();
                if (isFirstLoad)
                {
                    // The browse object has to exist before the command is built, because
                    // @SelectCol is made from its SelectedFields.
                    oBrowse = new FormBrowseDynamic("Caso1col.exe", "V_caso1col");
                    cmd.CommandText = "EXEC " + proc + " @tk, @ngay_ct1, @ngay_ct2, @ma_dvcs,@SelectCol";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@SelectCol", SqlDbType.VarChar).Value = FormBrowseDynamic.AddIfNotExist(oBrowse.SelectedFields, lstLeaseFields);

                    // The procedure is expected to return the detail rows first and the balance
                    // row second.
                    dstmp = Sql.ExcuteReader(cmd);

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        tableDetail = dstmp.Tables[0];
                        DataTable tabledk_tk_ck = dstmp.Tables[1];
                        // Both tables are removed from dstmp first, because a DataTable can belong
                        // to only one DataSet and adding it to dsCaso1col would otherwise throw.
                        dstmp.Tables.Remove(tabledk_tk_ck);
                        dstmp.Tables.Remove(tableDetail);

                        tableDetail.TableName = "tableDetail";
                        tabledk_tk_ck.TableName = "tabledk_tk_ck";

                        dsCaso1col.Tables.Clear();
                        // A copy of the header table is added, named "tableInfo", so later passes
                        // can remove it by that name.
                        dsCaso1col.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk.Trim(), ten_tk, ten_tk2, ngay_ms).Copy());
                        dsCaso1col.Tables.Add(tabledk_tk_ck);
                        dsCaso1col.Tables.Add(tableDetail);

                        // The handlers are attached only on the first load, so each browse
                        // instance gets one subscription per event.
                        oBrowse.F7 += oBrowse_F7;
                        oBrowse.CTRL_R += oBrowse_CTRL_R;
                        oBrowse.CTRL_L += oBrowse_CTRL_L;
                        oBrowse.LoadTemplate += oBrowse_LoadTemplate;
                        oBrowse.frmBrw.Title = Title + (IsVie ? ": Tk " : ": Account ") + tk;
                        oBrowse.ObrowseView = tableDetail.DefaultView;
                        // InitFormBrowse runs on the view set just above; KindStyleReport is read
                        // from the browse only after this call.
                        oBrowse.InitFormBrowse();

                        KindStyleReport = oBrowse.IsMauVND ? 0 : 1;
                        // Runs on the same DataTable that backs the grid view, so the filled
                        // columns show in the grid without rebinding.
                        setSoctThuChi(tableDetail, KindStyleReport);
                    }
                }
                else
                {
                    // A refresh needs the dataset and a previous result; when either is missing it
                    // returns before touching the browse.
                    if (dsCaso1col == null || dstmp == null) return;
                    cmd.Parameters.Clear();
                    cmd.CommandText = "EXEC " + proc + " @tk, @ngay_ct1, @ngay_ct2, @ma_dvcs,@SelectCol";
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@SelectCol", SqlDbType.VarChar).Value = FormBrowseDynamic.AddIfNotExist(oBrowse.SelectedFields, lstLeaseFields);
                    dstmp = Sql.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        tableDetail = dstmp.Tables[0];
                        DataTable tabledk_tk_ck = dstmp.Tables[1];
                        dstmp.Tables.Remove(tabledk_tk_ck);
                        dstmp.Tables.Remove(tableDetail);
                        
                        tableDetail.TableName = "tableDetail";
                        tabledk_tk_ck.TableName = "tabledk_tk_ck";
                        // The old tables are removed by name before the new ones are added,
                        // because DataSet refuses two tables with the same name.
                        dsCaso1col.Tables.Remove("tableDetail");
                        dsCaso1col.Tables.Remove("tabledk_tk_ck");
                        dsCaso1col.Tables.Remove("tableInfo");
                        dsCaso1col.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk.Trim(), ten_tk, ten_tk2, ngay_ms).Copy());
                        dsCaso1col.Tables.Add(tabledk_tk_ck);
                        dsCaso1col.Tables.Add(tableDetail);

                        // Keeps the style chosen on the first load, so a refresh reads the same
                        // amount columns.
                        setSoctThuChi(tableDetail, KindStyleReport);
                        ((Infragistics.Windows.DataPresenter.DataPresenterBase)oBrowse.DataGrid).DataSource = tableDetail.DefaultView;
                        oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                        oBrowse.SetActiveRecord();
                    }
                }

                // Summary rows are rebuilt after every load, because tabledk_tk_ck was just
                // replaced.
                AddSummary();

                if (isFirstLoad)
                {
                    ((JalroTra.Form)oBrowse.frmBrw).LanguageID = "Caso1colBrw";
                    // Blocks until the browse closes; the filter form is closed after that, which
                    // lets Run continue to Exit.
                    oBrowse.ShowDialog();
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading or displaying is handed to ErrorLog and CallReport
                // returns normally.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Called when the browse loads a template with the column list in select. The query runs
        /// again only if the current detail table lacks one of those columns.
        /// </summary>
        private static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            DataView tbview = ((DataPresenterBase)oBrowse.frmBrw.oBrowse).DataSource as DataView;
            var strSelect = select;
            string[] lstSelect = strSelect.Split(',');
            // Updates @SelectCol on the shared command even when no reload follows, so the next
            // refresh also uses the template's columns.
            cmd.Parameters["@SelectCol"].Value = FormBrowseDynamic.AddIfNotExist(strSelect, lstLeaseFields);
            if (tbview != null)
                if (lstSelect.Any(a => !tbview.Table.Columns.Contains(a)))
                {
                    var ds = Sql.ExcuteReader(cmd);
                    if (ds != null && ds.Tables.Count > 0)
                    {
                        DataTable tableDetail = ds.Tables[0];
                        DataTable tabledk_tk_ck = ds.Tables[1];
                        // Clearing ds detaches both tables so they can be added to dsCaso1col;
                        // "tableInfo" is left as it is.
                        ds.Tables.Clear();
                        tableDetail.TableName = "tableDetail";
                        tabledk_tk_ck.TableName = "tabledk_tk_ck";
                       
                        // Filled before the grid is reinitialised, using the style chosen on the
                        // first load.
                        setSoctThuChi(tableDetail, KindStyleReport);
                        if (dsCaso1col.Tables.Contains(tableDetail.TableName)) dsCaso1col.Tables.Remove(tableDetail.TableName);
                        if (dsCaso1col.Tables.Contains(tabledk_tk_ck.TableName)) dsCaso1col.Tables.Remove(tabledk_tk_ck.TableName);
                        dsCaso1col.Tables.Add(tabledk_tk_ck);
                        dsCaso1col.Tables.Add(tableDetail);
                        oBrowse.InitFormBrowse();
                        oBrowse.ObrowseView = tableDetail.DefaultView;

                        AddSummary();
                        oBrowse.SetActiveRecord();
                    }
                }

        }
        /// <summary>
        /// Replaces the grid's summary definitions with three rows: opening balance, total movement
        /// and closing balance.
        /// </summary>
        private static void AddSummary()
        {
            oBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Clear();
            DataTable tabledk_tk_ck = dsCaso1col.Tables["tabledk_tk_ck"];
           
            string strTK = (IsVie ? "Số tồn đầu:" : "Opening balance:");
            string strPS = (IsVie ? _strSum : "Total arising amount:");
            string strTC = (IsVie ? "Số tồn cuối:" : "Closing balance:");

            // Amounts come only from the first row of the balance table; when that table is empty,
            // the three rows show labels without values.
            if (tabledk_tk_ck.Rows.Count > 0)
            {
                decimal no_dk = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["no_dk"]);
                decimal co_dk = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["co_dk"]);
                decimal no_dk_nt = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["no_dk_nt"]);
                decimal co_dk_nt = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["co_dk_nt"]);
                if ((no_dk != 0 && co_dk == 0) || (no_dk_nt != 0 && co_dk_nt == 0))
                    strTK = M_LAN.Equals("V") ? "Số dư nợ đầu kỳ:" : "Opening debit balance:";
                else if ((no_dk == 0 && co_dk != 0) || (no_dk_nt == 0 && co_dk_nt != 0))
                    strTK = (IsVie ? "Số dư có đầu kỳ:" : "Opening credit balance:");

                decimal no_ck = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["no_ck"]);
                decimal co_ck = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["co_ck"]);
                decimal no_ck_nt = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["no_ck_nt"]);
                decimal co_ck_nt = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["co_ck_nt"]);
                if ((no_ck != 0 && co_ck == 0) || (no_ck_nt != 0 && co_ck_nt == 0))
                    strTC = (IsVie ? "Số dư nợ cuối kỳ:" : "Closing debit balance:");
                else if ((no_ck == 0 && co_ck != 0) || (no_ck_nt == 0 && co_ck_nt != 0))
                    strTC = (IsVie ? "Số dư có cuối kỳ:" : "Closing credit balance:");

                strTK = (IsVie ? "Số tồn đầu:" : "Opening balance:");
                strPS = (IsVie ? _strSum : "Total arising amount:");
                strTC = (IsVie ? "Số tồn cuối:" : "Closing balance:");
   
                // Base amounts use the M_IP_TIEN format and _nt amounts use M_IP_TIEN_NT, matching
                // the columns they sit under.
                decimal ps_no = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["ps_no"]);
                decimal ps_co = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["ps_co"]);
                decimal ps_no_nt = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["ps_no_nt"]);
                decimal ps_co_nt = DalnoLio.Sys.Data.ToDec(tabledk_tk_ck.Rows[0]["ps_co_nt"]);
                // Each call pairs a column name with the text shown under it, so both arrays must
                // keep the same order and length.
                oBrowse.AddValueSummary(new[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" 
                }, new[] { strTK, no_dk.ToString(Option.M_IP_TIEN), co_dk.ToString(Option.M_IP_TIEN) , no_dk_nt.ToString(Option.M_IP_TIEN_NT), co_dk_nt.ToString(Option.M_IP_TIEN_NT) });
                oBrowse.AddValueSummary(new[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt"
                }, new[] { strPS, ps_no.ToString(Option.M_IP_TIEN), ps_co.ToString(Option.M_IP_TIEN), ps_no_nt.ToString(Option.M_IP_TIEN_NT), ps_co_nt.ToString(Option.M_IP_TIEN_NT) });
                oBrowse.AddValueSummary(new[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt"
                }, new[] { strTC, no_ck.ToString(Option.M_IP_TIEN), co_ck.ToString(Option.M_IP_TIEN), no_ck_nt.ToString(Option.M_IP_TIEN_NT), co_ck_nt.ToString(Option.M_IP_TIEN_NT) });
            }
            else
            {
                oBrowse.AddValueSummary(new[] { "dien_giai" }, new[] { strTK });
                oBrowse.AddValueSummary(new[] { "dien_giai" }, new[] { strPS });
                oBrowse.AddValueSummary(new[] { "dien_giai" }, new[] { strTC });
            }
        }

        /// <summary>
        /// Reruns the report with the filter's current values, reusing the open browse.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, System.EventArgs e)
        {
            string sTen_tk2 = "";
            // ten_tk2 is taken only when the account lookup has a selected row; otherwise an empty
            // string is passed.
            if (_Form.txttk.RowResult != null)
                sTen_tk2 = _Form.txttk.RowResult["ten_tk2"].ToString();
            CallReport(false, _Form.txttk.Text.Trim(), _Form.tblten_tk.Text.Trim(),sTen_tk2, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txtngay_ms.Value, _Form.txtMa_dvcs.Text);
        }

        private static void oBrowse_CTRL_L(object sender, System.EventArgs e)
        {
            // Marks the form as not first load before showing it again, so its next run takes the
            // refresh path.
            _Form.isFirstLoad = false;
            _Form.Visibility = System.Windows.Visibility.Visible;
            // Focus is set at Background priority, so it happens after the form becomes visible.
            _Form.Dispatcher.BeginInvoke(new System.Action(() => { _Form.txttk.IsFocus = true; }), System.Windows.Threading.DispatcherPriority.Background);
            ((Window)_Form).Closing += new CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            });
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            // The layout file comes from the command info row; KindStyleReport is passed as the
            // report style.
            ReportManager oRpt = new ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport);
            // The grid's view is copied into "tableDetail" before the preview, and ResetFilter
            // runs afterwards on the same table, so keep these calls in this order around Preview.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsCaso1col, "tableDetail");
            oRpt.Preview(dsCaso1col);
            SysFunc.ResetFilter(ref dsCaso1col, "tableDetail");
        }

        /// <summary>
        /// Returns 0 when tk starts with any prefix in _parameter, otherwise 1. Example: with
        /// "111;112", tk "1121" returns 0 and tk "131" returns 1; a tk shorter than a prefix skips
        /// that prefix.
        /// </summary>
        private static int checkTK(string tk)
        {
            var checkTK = 1;
            string[] arrayCheck = _parameter.Split(';');
            for (int i = 0; i < arrayCheck.Length; i++)
            {
                if (tk.Length >= arrayCheck[i].Length && tk.Substring(0, arrayCheck[i].Length).Contains(arrayCheck[i]))
                {
                    checkTK = 0;
                    break;
                }
            }
            return checkTK;
        }
    }
}

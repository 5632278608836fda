/*
 * Runs a ledger-style browse report for one account. Run reads system settings and the menu
 * command row, then opens a filter form as a modal dialog. CallReport, with isFirstLoad true for
 * the first opening, runs the command's stored procedure and marks each detail row's document
 * number as a receipt or a payment through setSoctThuChi. It keeps the result in dstmp, which the
 * grid is bound to, and copies it into dsCaso1, which F7 printing uses. Ctrl+R reruns the query
 * with the filter form's current values into the same browse window, and Ctrl+L brings the hidden
 * filter form back. Because all state is static, Run must fill dicTk, _parameter and CommandInfo
 * before any other method is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.CodeDom;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Data;
using Infragistics.Windows.DataPresenter.Events;
using System.Windows;
using System.Windows.Controls;


using SmErrorLib;
using LorlaNor;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace Caso1
{
    /// <summary>
    /// Every field is static, so a later opening reuses the command, data sets and browse
    /// references left by an earlier one.
    /// </summary>
    public class StartUp : StartupBase
    {
        
        //C?u h?nh tham s?
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;        
        /// <summary>
        /// Number formats for base and foreign currency amounts, used for the summary rows and
        /// copied into tableInfo, plus the base currency code.
        /// </summary>
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0;

        /// <summary>
        /// Filter form opened by Run; the key handlers read its fields and switch its visibility.
        /// </summary>
        private static FrmFilter _Form;
        /// <summary>
        /// False until the first browse dialog returns; while it is false, the Closing handler
        /// added by Ctrl+L cancels closing.
        /// </summary>
        private static bool browseClosed;
        private static FormBrowse oBrowse;        
        /// <summary>
        /// Latest stored-procedure result: its first table is what the grid shows, and its second
        /// holds the opening, arising and closing totals.
        /// </summary>
        private static DataSet dstmp = new DataSet();
        /// <summary>
        /// One command shared by every CallReport; its parameters are cleared before each run.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Copies of the balance, detail and info tables handed to the report printer; CallReport
        /// replaces all three on every run.
        /// </summary>
        public static DataSet dsCaso1 = new DataSet();
        /// <summary>
        /// Template from the last CallReport (0 or 1 picks the browse layout, and 1 also picks the
        /// _nt amount columns); -1 before any call. Ctrl+R and Print reuse it.
        /// </summary>
        private static int KindStyleReport = -1;
        public static string TableList = "v_Caso1";
        public static string Title = "";
        /// <summary>
        /// Maps the text right of ':' in each M_SOQUY_TKTG entry to the text on its left;
        /// setSoctThuChi looks up each row's nh_tk0 here and treats "T" as one direction.
        /// </summary>
        private static Dictionary<string, string> dicTk;
        /// <summary>
        /// Receipt document codes, ';'-separated, from the first half of M_SOQUY_CTTG.
        /// </summary>
        private static string dicCT1;
        /// <summary>
        /// Payment document codes from the second half; stays null when there is no '|'.
        /// </summary>
        private static string dicCT2;
        private static string M_SOQUY_CTTG;
        private static string M_SOQUY_TKTG;
        /// <summary>
        /// The command's parameter column; checkTK reads it as ';'-separated account prefixes,
        /// GetdaPra as '|'-separated groups.
        /// </summary>
        private static string _parameter;

        public override void Run()
        {
            M_SOQUY_TKTG = SysObj.GetSysVar("M_SOQUY_TKTG").ToString().Trim();
            M_SOQUY_CTTG = SysObj.GetSysVar("M_SOQUY_CTTG").ToString().Trim();
            // ';' separates account entries, while '|' splits the code setting into its receipt
            // and payment halves.
            string[] tktg = M_SOQUY_TKTG.Split(';');
            string[] cttg = M_SOQUY_CTTG.Split('|');
            string[] stripde;

            dicTk = new Dictionary<string, string>();

            foreach (var itemde in tktg)
            {
                if (itemde.Contains(":"))
                {
                    stripde = itemde.Split(':');

                    // For entry "T:111", dicTk["111"] = "T"; entries without ':' are skipped, and
                    // a repeated right-hand value makes Add throw.
                    dicTk.Add(stripde[1].ToString().Trim(), stripde[0].ToString().Trim());
                }
            }

            // M_SOQUY_CTTG holds "receipt codes|payment codes", each list ';'-separated. A
            // missing payment part counts as an empty list.
            if (cttg.Length>0) dicCT1 = cttg[0].ToString().Trim();
            if (cttg.Length > 1) dicCT2 = cttg[1].ToString().Trim();

            Namespace = "Caso1";
                        
            // Currency settings are read on every Run; they feed the amount formats and tableInfo.
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)(SysObj.GetSysVar("M_NGAY_KY1"));
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            
            
            // With no command row for Menu_Id, no form opens and Run simply returns.
            if (CommandInfo != null)
            {
                // Uses the bar column when M_LAN is "V" and bar2 otherwise.
                Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _parameter = CommandInfo["parameter"].ToString();
                _Form = new FrmFilter();
                // Reset so that the Closing handler added by Ctrl+L hides the form instead of
                // closing it until a browse dialog ends.
                browseClosed = false;
                LorlaNor.SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Modal, so Run returns only when the filter form closes, which CallReport does
                // after its browse dialog ends.
                _Form.ShowDialog();              
            }                      
        }

        /// <summary>
        /// Builds a one-row table of report header values; each column carries its value as
        /// DefaultValue, so the single new row picks them all up. Labels default to receipt/payment
        /// wording and switch to debit/credit wording when checkTK returns 1, meaning tk starts
        /// with none of the prefixes in _parameter. CallReport stores a copy of it as tableInfo in
        /// dsCaso1.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2, object ngay_ms)
        {
            DataTable table = new DataTable();
            table.TableName = "tableInfo";
            
            DataColumn dc = new DataColumn("M_ma_nt0", typeof(string));
            dc.DefaultValue = M_ma_nt0;
            table.Columns.Add(dc);

            dc = new DataColumn("M_IP_TIEN", typeof(string));
            dc.DefaultValue = M_IP_TIEN;
            table.Columns.Add(dc);

            dc = new DataColumn("M_IP_TIEN_NT", typeof(string));
            dc.DefaultValue = M_IP_TIEN_NT;
            table.Columns.Add(dc);

            dc = new DataColumn("ngay_ct1", typeof(DateTime));
            dc.DefaultValue = tu_ngay;
            table.Columns.Add(dc);

            dc = new DataColumn("ngay_ct2", typeof(DateTime));
            dc.DefaultValue = den_ngay;
            table.Columns.Add(dc);

            dc = new DataColumn("ngay_ms", typeof(DateTime));
            dc.DefaultValue = ngay_ms;
            table.Columns.Add(dc);
            
            dc = new DataColumn("tk", typeof(string));
            dc.DefaultValue = tk;
            table.Columns.Add(dc);

            dc = new DataColumn("ten_tk", typeof(string));
            dc.DefaultValue = ten_tk;
            table.Columns.Add(dc);

            dc = new DataColumn("ten_tk2", typeof(string));
            dc.DefaultValue = ten_tk2;
            table.Columns.Add(dc);

            dc = new DataColumn("M_THU_QUY", typeof(string));
            // Cashier names are read from the options on each call, not cached in Run.
            dc.DefaultValue = SysObj.GetOption("M_THU_QUY").ToString();
            table.Columns.Add(dc);

            dc = new DataColumn("M_THU_QUY2", typeof(string));
            dc.DefaultValue = SysObj.GetOption("M_THU_QUY2").ToString();
            table.Columns.Add(dc);

            string v_so_ct_thu = "THU"; string v_so_ct_chi = "CHI";
            string e_so_ct_thu = "RECEIPT"; string e_so_ct_chi = "PAYMENT";
            string vF_thu = "THU"; string vF_chi = "CHI";
            string vT_thu = "TỔNG SỐ THU:"; string vT_chi = "TỔNG SỐ CHI:";
            string snvT_thu = "TỔNG SỐ THU/";string snvT_chi = "TỔNG SỐ CHI/";
            string eF_thu = "RECEIPT"; string eF_chi = "PAYMENT";
            string eT_thu = "TOTAL RECEIPT AMOUNT:"; string eT_chi = "TOTAL PAYMENT AMOUNT:";

            if (checkTK(tk) == 1)
            {
                v_so_ct_thu = "TĂNG";v_so_ct_chi = "GIẢM";
                e_so_ct_thu = "INCREASE"; e_so_ct_chi = "DECREASE";
                vF_thu = "PS NỢ"; vF_chi = "PS CÓ";
                vT_thu = "TỔNG PHÁT SINH NỢ:"; vT_chi = "TỔNG PHÁT SINH CÓ:";
                snvT_thu = "TỔNG PHÁT SINH NỢ/"; snvT_chi = "TỔNG PHÁT SINH CÓ/";
                eF_thu = "DEBIT"; eF_chi = "CREDIT";
                eT_thu = "TOTAL DEBIT AMOUNT:"; eT_chi = "TOTAL CREDIT AMOUNT:";
            }

            dc = new DataColumn("v_so_ct_thu", typeof(string));dc.DefaultValue = v_so_ct_thu;table.Columns.Add(dc);
            dc = new DataColumn("v_so_ct_chi", typeof(string));dc.DefaultValue = v_so_ct_chi;table.Columns.Add(dc);

            dc = new DataColumn("e_so_ct_thu", typeof(string));dc.DefaultValue = e_so_ct_thu;table.Columns.Add(dc);
            dc = new DataColumn("e_so_ct_chi", typeof(string));dc.DefaultValue = e_so_ct_chi;table.Columns.Add(dc);
            
            dc = new DataColumn("vF_thu", typeof(string));dc.DefaultValue = vF_thu;table.Columns.Add(dc);
            dc = new DataColumn("vF_chi", typeof(string));dc.DefaultValue = vF_chi;table.Columns.Add(dc);
            dc = new DataColumn("vT_thu", typeof(string));dc.DefaultValue = vT_thu;table.Columns.Add(dc);
            dc = new DataColumn("vT_chi", typeof(string));dc.DefaultValue = vT_chi;table.Columns.Add(dc);
            dc = new DataColumn("snvT_thu", typeof(string));dc.DefaultValue = snvT_thu;table.Columns.Add(dc);
            dc = new DataColumn("snvT_chi", typeof(string));dc.DefaultValue = snvT_chi;table.Columns.Add(dc);
            
            dc = new DataColumn("eF_thu", typeof(string));dc.DefaultValue = eF_thu;table.Columns.Add(dc);
            dc = new DataColumn("eF_chi", typeof(string));dc.DefaultValue = eF_chi;table.Columns.Add(dc);
            dc = new DataColumn("eT_thu", typeof(string));dc.DefaultValue = eT_thu;table.Columns.Add(dc);
            dc = new DataColumn("eT_chi", typeof(string));dc.DefaultValue = eT_chi;table.Columns.Add(dc);

            // Added with no explicit values, so every field holds its column's DefaultValue.
            DataRow dr = table.NewRow();
            table.Rows.Add(dr);
                    
            return table;
        }

        /// <summary>
        /// Parses _parameter as '|'-separated groups of "ma_ct;tk_thu;tk_chi": "A;1;2|B;3;4" gives
        /// rows (A,1,2) and (B,3,4). Returns null as soon as a group has fewer than three parts,
        /// even if earlier groups parsed, so an empty _parameter also gives null; extra parts are
        /// ignored.
        /// </summary>
        public static DataTable GetdaPra()
        {
            DataTable dapra = new DataTable();
            dapra.Columns.Add("ma_ct");
            dapra.Columns.Add("tk_thu");
            dapra.Columns.Add("tk_chi");

            string[] strpra = _parameter.Split('|');
            
            for (int index = 0; index < strpra.Length; index++)
            {
                if (strpra[index].Split(';').Length < 3) return null;

                string ma_ct = strpra[index].Split(';')[0].ToString();
                string tk_thu = strpra[index].Split(';')[1].ToString();
                string tk_chi = strpra[index].Split(';')[2].ToString();

                DataRow dr = dapra.NewRow();
                dr["ma_ct"] = ma_ct;
                dr["tk_thu"] = tk_thu;
                dr["tk_chi"] = tk_chi;

                dapra.Rows.Add(dr);
            }
            dapra.AcceptChanges();
            return dapra;
        }

        /// <summary>
        /// Works in place on ds.Tables[0], copying each row's so_ct into so_ct_thu or so_ct_chi and
        /// blanking the other. Template 1 compares ps_no_nt/ps_co_nt, other templates ps_no/ps_co,
        /// and text that fails to parse counts as 0. For rows whose nh_tk0 maps to "T", debit means
        /// receipt; for all other rows, debit means payment.
        /// </summary>
        private static void setSoctThuChi(DataSet ds,int mau_bc)
        {

            string[] ct_thu = dicCT1.Split(';');
            // A missing payment half gives a single empty code, so a blank ma_ct can still match
            // it.
            string[] ct_chi = (dicCT2 ?? string.Empty).Split(';');

            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                decimal ps_no = 0;
                decimal ps_co = 0;
                decimal.TryParse(ds.Tables[0].Rows[i]["ps_no" + (mau_bc == 1 ? "_nt" : string.Empty)].ToString(), out ps_no);
                decimal.TryParse(ds.Tables[0].Rows[i]["ps_co" + (mau_bc == 1 ? "_nt" : string.Empty)].ToString(), out ps_co);
                string nh_tk0 = ds.Tables[0].Rows[i]["nh_tk0"].ToString().Trim();
                // Throws KeyNotFoundException when nh_tk0 is not in dicTk, which ends the run
                // inside CallReport's catch.
                string tkThaoTacNH = dicTk[nh_tk0].ToString();
                
                // Example under "T": ps_no 500 with ps_co 0 fills so_ct_thu, and ps_no 0 with
                // ps_co 300 fills so_ct_chi.
                if (tkThaoTacNH == "T")
                {
                    // Debit decides here even when credit is also positive.
                    if (ps_no > 0)
                    {
                        ds.Tables[0].Rows[i]["so_ct_thu"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                        ds.Tables[0].Rows[i]["so_ct_chi"] = string.Empty;
                    }
                    else if (ps_co > 0 && ps_no == 0)
                    {
                        ds.Tables[0].Rows[i]["so_ct_chi"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                        ds.Tables[0].Rows[i]["so_ct_thu"] = string.Empty;
                    }
                    else if (ps_co == 0 && ps_no == 0)
                    {
                        // With both amounts zero, the document code decides, and receipt codes are
                        // checked before payment codes.
                        if (ct_thu.Contains(ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            ds.Tables[0].Rows[i]["so_ct_thu"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                            ds.Tables[0].Rows[i]["so_ct_chi"] = string.Empty;
                        }
                        else if (ct_chi.Contains(ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            ds.Tables[0].Rows[i]["so_ct_chi"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                            ds.Tables[0].Rows[i]["so_ct_thu"] = string.Empty;
                        }
                    }
                }
                else
                {
                    // Outside "T" the mapping is mirrored: a pure debit is a payment, and any
                    // positive credit is a receipt whatever the debit.
                    if (ps_no > 0 && ps_co == 0)
                    {
                        ds.Tables[0].Rows[i]["so_ct_chi"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                        ds.Tables[0].Rows[i]["so_ct_thu"] = string.Empty;
                    }
                    else if (ps_co > 0 )
                    {
                        ds.Tables[0].Rows[i]["so_ct_thu"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                        ds.Tables[0].Rows[i]["so_ct_chi"] = string.Empty;
                    }
                    else if (ps_co == 0 && ps_no == 0)
                    {
                        // Zero-amount rows are mirrored too, so a receipt code lands in so_ct_chi;
                        // rows matching neither list, or with negative amounts, keep what the
                        // procedure returned.
                        if (ct_thu.Contains(ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            ds.Tables[0].Rows[i]["so_ct_chi"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                            ds.Tables[0].Rows[i]["so_ct_thu"] = string.Empty;
                        }
                        else if (ct_chi.Contains(ds.Tables[0].Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            ds.Tables[0].Rows[i]["so_ct_thu"] = ds.Tables[0].Rows[i]["so_ct"].ToString().Trim();
                            ds.Tables[0].Rows[i]["so_ct_chi"] = string.Empty;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs the command's stored procedure for one account, period and unit. It then builds the
        /// browse window (isFirstLoad) or refreshes the open one, and in both cases appends
        /// opening, arising and closing summary rows. Any exception is logged through ErrorLog and
        /// the method returns.
        /// </summary>
        public static void CallReport(bool isFirstLoad, string tk, string ten_tk, string ten_tk2, object tu_ngay, object den_ngay, int mau_bc, object ngay_ms, object ma_dvcs)
        {            
            string store = CommandInfo["store_proc"].ToString();
            // Called first because it also sets _strSum, which the arising-row label uses below.
            string tableShow = GetTableShow(mau_bc, tk);
            KindStyleReport = mau_bc;
            try 
            {
                if (isFirstLoad)
                {
                    // EXEC on a variable runs the procedure whose name @store holds, so the
                    // procedure name is passed as a value, not built into the text.
                    cmd.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @ma_dvcs";
                    
                    // The shared command may still hold parameters from an earlier opening, so
                    // they are cleared first, because adding the same names twice would fail.
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

                    dstmp = SysObj.ExcuteReader(cmd);
                    // Receipt and payment numbers are filled in before AcceptChanges, so the grid
                    // receives them as unchanged data.
                    setSoctThuChi(dstmp,mau_bc);
                    dstmp.AcceptChanges();

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        //get table
                        dstmp.Tables[0].TableName = "tableDetail";
                        // Detail rows come first and the one-row balance table second; both are
                        // renamed so dsCaso1 and the report can find them by name.
                        dstmp.Tables[1].TableName = "tabledk_tk_ck";
                        // Cleared so a first load after an earlier opening starts with only these
                        // three tables.
                        dsCaso1.Tables.Clear();
                        //get ds
                        dsCaso1.Tables.Add(dstmp.Tables["tabledk_tk_ck"].Copy()); 
                        dsCaso1.Tables.Add(dstmp.Tables["tableDetail"].Copy());                        
                        
                        dsCaso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk.Trim(), ten_tk, ten_tk2, ngay_ms).Copy());
                        //capturing event
                        oBrowse = new FormBrowse(SysObj, dstmp.Tables[0].DefaultView, tableShow);                        
                        // F7 prints, Ctrl+R reruns with the filter form's values, and Ctrl+L
                        // reopens the filter form; Ctrl+L reuses the Ctrl+R delegate type.
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                        oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                    }
                }                                                    
                else
                {
                    // A refresh needs the data set left by an earlier first load; without one it
                    // does nothing.
                    if (dsCaso1 == null || dstmp == null) return;

                    cmd.Parameters.Clear();
                    cmd.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @ma_dvcs";
                    
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

                    dstmp = SysObj.ExcuteReader(cmd);
                    setSoctThuChi(dstmp, mau_bc);
                    dstmp.AcceptChanges();

                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        //get table
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tabledk_tk_ck";
                        //get ds
                        
                        dsCaso1.Tables.Remove("tableDetail");
                        dsCaso1.Tables.Remove("tabledk_tk_ck");
                        dsCaso1.Tables.Remove("tableInfo");

                        dsCaso1.Tables.Add(dstmp.Tables["tabledk_tk_ck"].Copy());
                        dsCaso1.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        dsCaso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk.Trim(), ten_tk, ten_tk2, ngay_ms).Copy());

                        //reload
                        oBrowse.DataGrid.FieldLayouts.Clear();

                        FieldLayout newFL;
                        newFL = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, dstmp.Tables[0]);
                        oBrowse.DataGrid.FieldLayouts.Add(newFL);
                        SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                        oBrowse.DataGrid.DataSource = dstmp.Tables[0].DefaultView;

                        // Existing summary definitions are dropped before UpdateSumaryFields runs
                        // for the new layout.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.frmBrw.Title = Title + (M_LAN.Equals("V") ? ": Tk " : ": Account ") + tk;
                        oBrowse.SetActiveRecord();//contro lưới đang ở filter thì quay ve data
                    }
                }

                // Default labels, used as they are when the balance table has no row; in
                // Vietnamese, strClose takes _strSum from GetTableShow.
                string strOpen = M_LAN.Equals("V") ? "Số tồn đầu:" : "Opening balance:";
                string strClose = M_LAN.Equals("V") ? _strSum : "Total arising amount:";
                string strBalance = M_LAN.Equals("V") ? "Số tồn cuối:" : "Closing balance:";
                
                if (dstmp.Tables[1].Rows.Count > 0)
                {
                    // DecimalTryParse turns DBNull or text that fails to parse into 0.
                    decimal no_dk = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_dk"]), co_dk = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_dk"]),
                            no_dk_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_dk_nt"]), co_dk_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_dk_nt"]);

                    if (no_dk != 0 && co_dk == 0 || no_dk_nt != 0 && co_dk_nt == 0)
                        strOpen = M_LAN.Equals("V") ? "Số dư nợ đầu kỳ:" : "Opening debit balance:";
                    else if (no_dk == 0 && co_dk != 0 || no_dk_nt == 0 && co_dk_nt != 0)
                        strOpen = M_LAN.Equals("V") ? "Số dư có đầu kỳ:" : "Opening credit balance:";

                    decimal no_ck = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_ck"]), co_ck = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_ck"]),
                            no_ck_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_ck_nt"]), co_ck_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_ck_nt"]);
                    
                    if ( no_ck != 0 && co_ck == 0 || no_ck_nt != 0 && co_ck_nt == 0 )
                        strBalance = M_LAN.Equals("V") ? "Số dư nợ cuối kỳ:" : "Closing debit balance:";
                    else if (no_ck == 0 && co_ck != 0 || no_ck_nt == 0 && co_ck_nt != 0)
                        strBalance = M_LAN.Equals("V") ? "Số dư có cuối kỳ:" : "Closing credit balance:";
                    
                    strOpen = M_LAN.Equals("V") ? "Số tồn đầu:" : "Opening balance:";
                    strClose = M_LAN.Equals("V") ? _strSum : "Total arising amount:";
                    strBalance = M_LAN.Equals("V") ? "Số tồn cuối:" : "Closing balance:";

                    decimal ps_no = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_no"]), ps_co = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_co"]),
                            ps_no_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_no_nt"]), ps_co_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_co_nt"]);
                    
                    // Three summary rows: opening balance, arising in the period, closing balance,
                    // each with base amounts in M_IP_TIEN format and foreign amounts in
                    // M_IP_TIEN_NT format; for example no_dk 1500 with "#,##0" shows as "1,500"
                    // under en-US.
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { strOpen, (no_dk).ToString(M_IP_TIEN), (co_dk).ToString(M_IP_TIEN), (no_dk_nt).ToString(M_IP_TIEN_NT), (co_dk_nt).ToString(M_IP_TIEN_NT) });
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { strClose, ps_no.ToString(M_IP_TIEN), ps_co.ToString(M_IP_TIEN), ps_no_nt.ToString(M_IP_TIEN_NT), ps_co_nt.ToString(M_IP_TIEN_NT) });
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { strBalance, (no_ck).ToString(M_IP_TIEN), (co_ck).ToString(M_IP_TIEN), (no_ck_nt).ToString(M_IP_TIEN_NT), (co_ck_nt).ToString(M_IP_TIEN_NT) });
                }
                else
                {
                    // With no balance row, only the three labels appear, without amounts.
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { strOpen });
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { strClose });
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { strBalance });
                }

                // Only the first load shows the browse; a refresh has just updated the window that
                // is already open.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Caso1_1";
                    // Modal, so this call blocks until the browse window is closed.
                    oBrowse.ShowDialog();
                    // With the browse closed, a Closing handler attached by Ctrl+L lets this close
                    // through.
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }

        /// <summary>
        /// Reruns the report with whatever the filter form now holds and the last template. ten_tk2
        /// comes from the account lookup's selected row and stays empty when no row is selected.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string tentk2 = "";
            if (_Form.txttk.RowResult != null) tentk2 = _Form.txttk.RowResult["ten_tk2"].ToString();

            CallReport(false,
                        _Form.txttk.Text.Trim(), _Form.tblten_tk.Text.Trim(), tentk2,
                        _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, KindStyleReport, _Form.txtngay_ms.Value, _Form.txtMa_dvcs.Text);
        }

        /// <summary>
        /// Shows the filter form again over the browse, with its isFirstLoad set to false. The
        /// account box gets focus at Background priority, after pending layout and input work. The
        /// Closing handler cancels closing and hides the form while browseClosed is false, keeping
        /// it alive for the next Ctrl+R; each Ctrl+L attaches one more such handler.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.Dispatcher.BeginInvoke(new Action(new Action(() => { _Form.txttk.IsFocus = true; })), System.Windows.Threading.DispatcherPriority.Background);

            _Form.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) => { if (browseClosed) return; ee.Cancel = true; _Form.Visibility = Visibility.Hidden; });
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Previews the rep_file report with template KindStyleReport over dsCaso1.
        /// DSCopyWithFilter gets the grid and the tableDetail name before the preview, and
        /// ResetFilter gets the same name after it returns.
        /// </summary>
        private static void Print()
        {
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsCaso1, "tableDetail");
            rpt.Preview(dsCaso1);
            LorlaNor.SysFunc.ResetFilter(ref dsCaso1, "tableDetail");
        }

        /// <summary>
        /// Returns the index-th '|'-separated part of str, falling back to the first part when
        /// there are too few: "a|b" with index 1 gives "b", and "a" with index 1 gives "a".
        /// </summary>
        private static string genStrBrowse(string  str, int index)
        { 
            string[] arrBrowse = str.Split(new char[] { '|' });
            return arrBrowse.Count() > index ? arrBrowse[index] : arrBrowse[0];
        }
        /// <summary>
        /// Returns 0 when tk starts with any ';'-separated entry of _parameter, else 1. With
        /// _parameter "111;112", tk "1111" gives 0 and "131" gives 1. An empty entry matches every
        /// tk, so an empty _parameter always gives 0, and entries longer than tk are skipped.
        /// </summary>
        private static int checkTK(string tk)
        {
            int rtn = 1;
            string[] stTk = _parameter.Split(new char[] { ';' });
            foreach (string atk in stTk)
            {
                // Contains on a prefix of the same length as atk amounts to an exact prefix match.
                if (tk.Length >= atk.Length  && tk.Substring(0,atk.Length).Contains(atk))
                {
                    rtn = 0; break;
                }
            }

            return rtn;
        }

        /// <summary>
        /// Picks the browse layout string from CommandInfo: Vbrowse* when M_LAN is "V" and Ebrowse*
        /// otherwise, column set 1 or 2 for template 0 or 1, and checkTK's result as the '|' part
        /// index. Any other template gives an empty string. It also sets _strSum to receipt/payment
        /// wording for rt 0 and debit/credit wording for rt 1.
        /// </summary>
        private static string GetTableShow(int mau_bc, string tk)
        {
            _strSum = "Tổng số thu, chi:";
            int rt = checkTK(tk);
            if (rt == 1)  _strSum = "Tổng số ps nợ, có:";
            
            string result = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0: result = genStrBrowse(CommandInfo["Vbrowse1"].ToString(), rt); break;
                        case 1: result = genStrBrowse(CommandInfo["Vbrowse2"].ToString(), rt); break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0: result = genStrBrowse(CommandInfo["Ebrowse1"].ToString(), rt); break;
                        case 1: result = genStrBrowse(CommandInfo["Ebrowse2"].ToString(), rt); break;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Written by GetTableShow and read by CallReport as the Vietnamese label of the arising
        /// row.
        /// </summary>
        private static string _strSum = string.Empty;

        /// <summary>
        /// Null, DBNull (whose text is empty) and text that fails to parse all give 0, since
        /// TryParse leaves 0 on failure.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null) decimal.TryParse(value.ToString(), out result);

            return result;
        }
    }  
}

/*
 * Builds a report for one account. Run reads two system variables and the menu's command row into
 * static fields, then shows the FrmFilter window, and the process exits when that window closes.
 * CallReport runs the menu's stored procedure with the filter values and puts its detail and
 * balance tables, plus a one-row caption table, into the shared dataset dsGlso1Dcol. It then fills
 * the receipt or payment voucher column of each row through setSoctThuChi and shows the rows in a
 * FormBrowseDynamic grid with summary rows from AddSummary. Browse handlers reuse that state to
 * reload, reopen the filter, preview the report or react to a template change, so Run must come
 * before all of them.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowseDynamic;
using SmReport4;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Glso1Dcol
{
    /// <summary>
    /// Apart from Run, every member is static, so the windows, command and dataset held here are
    /// shared by all handlers for the life of the process.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Menu command row loaded in Run; its bar/bar2, parameter, store_proc and rep_file columns
        /// supply the title, the account prefix list, the procedure name and the report file.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Filter window created in Run; CTRL_R reads its fields, and CTRL_L hides it instead of
        /// letting it close.
        /// </summary>
        private static FrmFilter _Form;
        /// <summary>
        /// Browse created only on the first CallReport; later loads rebind its DataGrid and keep
        /// the same instance and event handlers.
        /// </summary>
        static FormBrowseDynamic oBrowse;
        /// <summary>
        /// Dataset handed to ReportManager; it holds tableInfo, tabledk_tk_ck and tableDetail, and
        /// each of these is removed by name and added again on reload.
        /// </summary>
        public static DataSet dsGlso1Dcol = new DataSet();
        /// <summary>
        /// Stays -1 until the first load sets it from oBrowse.IsMauVND. A value of 1 makes
        /// setSoctThuChi read the _nt amount columns, and the same value is passed to
        /// ReportManager.
        /// </summary>
        static int KindStyleReport = -1;

        public static string Title = "";

        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Receives each raw result set; its two tables are removed from it before they go into
        /// dsGlso1Dcol, because a DataTable can belong to only one DataSet.
        /// </summary>
        static DataSet dstmp = new DataSet();

        public static string Tk_loc = "333";

        //Parameter: CAC MA TAI KHOAN DUOC COI LA TAI KHOAN QUY THU CHI
        public static string Parameter = "";

        /// <summary>
        /// Maps an account code to the flag written before the colon in M_SOQUY_TKTG; setSoctThuChi
        /// looks up each row's nh_tk0 here and treats flag "T" differently from every other value.
        /// </summary>
        static Dictionary<string, string> dicTk;
        /// <summary>
        /// Semicolon list of voucher codes taken from the text before '|'; setSoctThuChi consults
        /// it only for rows whose debit and credit are both zero.
        /// </summary>
        static string dicCT1;
        /// <summary>
        /// Voucher codes after '|'; stays null when M_SOQUY_CTTG has no '|', and setSoctThuChi then
        /// treats it as an empty list.
        /// </summary>
        static string dicCT2;

        //lay ma ctu coi la thu va chi
        static string M_SOQUY_TKTG;
        /// <summary>
        /// Raw text that Run splits on '|' into dicCT1 and dicCT2.
        /// </summary>
        static string M_SOQUY_CTTG;

        /// <summary>
        /// Vietnamese caption for the movement summary row; CallReport sets it on every call and
        /// AddSummary reads it.
        /// </summary>
        private static string _strSum = string.Empty;

        //lstLeaseFields las cac field de get du lieu, du co trong string SelectedFields hay khong
        static string[] lstLeaseFields = ("nh_tk0,so_ct,stt_rec,ma_ct,idu_no_nt,idu_no,idu_co_nt,idu_co,ps_no_nt,ps_co_nt,ps_no,ps_co").Split(',');


        /// <summary>
        /// Lookup fields and CommandInfo are filled before the filter dialog opens, because
        /// CallReport, CreateTableInfo and setSoctThuChi read them.
        /// </summary>
        public override void Run()
        {
            Namespace = "Glso1Dcol";
            // Both system variables are read only here.
            M_SOQUY_TKTG = SysObj.GetSysVar("M_SOQUY_TKTG").ToString().Trim();
            M_SOQUY_CTTG = SysObj.GetSysVar("M_SOQUY_CTTG").ToString().Trim();

            // Each ';' entry of the form flag:account adds dicTk[account] = flag; for example,
            // "T:1111" gives dicTk["1111"] = "T". Entries without ':' are skipped, text after a
            // second ':' is ignored, and a repeated account makes Add throw.
            string[] dicCt1 = M_SOQUY_TKTG.Split(';');

            string[] dicCt2 = M_SOQUY_CTTG.Split('|');

            dicTk = new Dictionary<string, string>();

            foreach (string item in dicCt1)
            {
                if (item.Contains(":"))
                {
                    string[] tmp = item.Split(':');
                    dicTk.Add(tmp[1].ToString().Trim(), tmp[0].ToString().Trim());
                }
            }

            // Text before the first '|' is the voucher-code list for dicCT1 and text after it is
            // for dicCT2. A missing part after '|' counts as an empty list.
            if (dicCt2.Length > 0)
                dicCT1 = dicCt2[0].ToString().Trim();
            if (dicCt2.Length > 1)
                dicCT2 = dicCt2[1].ToString().Trim();

            CommandInfo = SysFunc.GetCommandInfo(Menu_Id);
            // Vietnamese sessions take the caption from column bar and others from bar2; the
            // result is used as the title of the filter window and of the browse.
            Title = SysFunc.Cat_Dau((CommandInfo[IsVie ? "bar" : "bar2"]).ToString());

            // Semicolon list of account prefixes tested by checkTK.
            Parameter = CommandInfo["parameter"].ToString().Trim();

            _Form = new FrmFilter();
            _Form.Title = Title;
            // ShowDialog blocks until the filter window closes, and the process then exits with
            // code 0.
            _Form.ShowDialog();

            System.Environment.Exit(0);

        }

        /// <summary>
        /// Tao tong bang tableInfo de truyen vao report
        /// </summary>
        /// <param name="tu_ngay"></param>
        /// <param name="den_ngay"></param>
        /// <param name="ngay_ms"></param>
        /// <param name="tk"></param>
        /// <param name="ten_tk"></param>
        /// <param name="ten_tk2"></param>
        /// <returns></returns>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, object ngay_ms, string tk, string ten_tk, string ten_tk2)
        {
            // Every value is carried as a column DefaultValue, so the single NewRow at the end
            // picks all of them up; a new caption needs only a column with a DefaultValue here to
            // reach the report.
            DataTable tableInfo = new DataTable
            {
                TableName = "tableInfo"
            };
            DataColumn c = new DataColumn("M_MA_NT0", typeof(string))
            {
                DefaultValue = M_MA_NT0
            };
            tableInfo.Columns.Add(c);


            c = new DataColumn("M_ma_nt", typeof(string));
            // The account must exist in dmtk, because the first column of the first returned row
            // becomes M_ma_nt.
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "select ma_nt from dmtk where tk = @tkk";
            cmd.Parameters.Add("@tkk", SqlDbType.VarChar).Value = tk;
            DataSet ds = Sql.ExcuteReader(cmd);
            c.DefaultValue = ds.Tables[0].Rows[0][0].ToString();
            tableInfo.Columns.Add(c);

            c = new DataColumn("M_IP_TIEN", typeof(string))
            {
                DefaultValue = DalnoLio.Sys.Option.M_IP_TIEN
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("M_IP_TIEN_NT", typeof(string))
            {
                DefaultValue = DalnoLio.Sys.Option.M_IP_TIEN_NT
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("ngay_ct1", typeof(DateTime))
            {
                DefaultValue = tu_ngay
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("ngay_ct2", typeof(DateTime))
            {
                DefaultValue = den_ngay
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("tk", typeof(string))
            {
                DefaultValue = tk
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("ten_tk", typeof(string))
            {
                DefaultValue = ten_tk
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("ten_tk2", typeof(string))
            {
                DefaultValue = ten_tk2
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("ngay_ms", typeof(DateTime))
            {
                DefaultValue = ngay_ms
            };
            tableInfo.Columns.Add(c);

            // Default captions are the receipt/payment set. Menu 03.02.04 adds deposit and
            // withdraw notes, and accounts for which checkTK returns 1 switch to the
            // increase/decrease and debit/credit wording.
            string v_so_ct_thu = "THU";
            string v_so_ct_chi = "CHI";

            string e_so_ct_thu = "RECEIPT";
            string e_so_ct_chi = "PAYMENT";

            string vF_thu = "THU";
            string vF_chi = "CHI";

            string eF_thu = "RECEIPT";
            string eF_chi = "PAYMENT";

            // '\n' separates each caption from its added note.
            if (Menu_Id == "03.02.04")
            {
                //03.02.04 Giấy báo nợ, báo có
                vF_thu = "THU\n(GỞI VÀO)";
                vF_chi = "CHI\n(RÚT RA)";

                eF_thu = "RECEIPT\n(DEPOSIT)";
                eF_chi = "PAYMENT\n(WITHDRAW)";
            }

            string vT_thu = "TỔNG SỐ THU:";
            string vT_chi = "TỔNG SỐ CHI:";

            string snvT_thu = "TỔNG SỐ THU/";
            string snvT_chi = "TỔNG SỐ CHI/";

            string eT_thu = "TOTAL RECEIPT AMOUNT:";
            string eT_chi = "TOTAL PAYMENT AMOUNT:";

            // checkTK returns 1 when tk starts with none of the prefixes in Parameter; for
            // example, Parameter "111;112" with tk "1311" gives 1, so the debit/credit captions
            // are chosen.
            if (checkTK(tk) == 1)
            {
                v_so_ct_thu = "TĂNG";
                v_so_ct_chi = "GIẢM";

                e_so_ct_thu = "INCREASE";
                e_so_ct_chi = "DECREASE";

                vF_thu = "PS NỢ"; //vF = variable field
                vF_chi = "PS CÓ";

                eF_thu = "DEBIT";
                eF_chi = "CREDIT";

                // The 03.02.04 notes are applied again here because the lines above replaced the
                // earlier captions.
                if (Menu_Id == "03.02.04")
                {
                    //03.02.04 Giấy báo nợ, báo có
                    vF_thu = "PS NỢ\n(GỞI VÀO)";
                    vF_chi = "PS CÓ\n(RÚT RA)";

                    eF_thu = "DEBIT\n(DEPOSIT)";
                    eF_chi = "CREDIT\n(WITHDRAW)";
                }

                vT_thu = "TỔNG PHÁT SINH NỢ:"; //vT = variable total, là tổng thu
                vT_chi = "TỔNG PHÁT SINH CÓ:";

                snvT_thu = "TỔNG PHÁT SINH NỢ/";//snvT = sum of variable total, là Sum của tổng thu
                snvT_chi = "TỔNG PHÁT SINH CÓ/";

                eT_thu = "TOTAL DEBIT AMOUNT:";
                eT_chi = "TOTAL CREDIT AMOUNT:";
            }

            // Joins the Vietnamese and English totals; for example, "TỔNG SỐ THU/" and "TOTAL
            // RECEIPT AMOUNT:" give "TỔNG SỐ THU/ TOTAL RECEIPT AMOUNT:".
            string snT_chung_thu = snvT_thu + " " + eT_thu;
            string snT_chung_chi = snvT_chi + " " + eT_chi;

            c = new DataColumn("snT_chung_thu", typeof(string))
            {
                DefaultValue = snT_chung_thu
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("snT_chung_chi", typeof(string))
            {
                DefaultValue = snT_chung_chi
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("v_so_ct_thu", typeof(string))
            {
                DefaultValue = v_so_ct_thu
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("v_so_ct_chi", typeof(string))
            {
                DefaultValue = v_so_ct_chi
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("e_so_ct_thu", typeof(string))
            {
                DefaultValue = e_so_ct_thu
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("e_so_ct_chi", typeof(string))
            {
                DefaultValue = e_so_ct_chi
            };
            tableInfo.Columns.Add(c);


            c = new DataColumn("vF_thu", typeof(string))
            {
                DefaultValue = vF_thu
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("vF_chi", typeof(string))
            {
                DefaultValue = vF_chi
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("vT_thu", typeof(string))
            {
                DefaultValue = vT_thu
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("vT_chi", typeof(string))
            {
                DefaultValue = vT_chi
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("snvT_thu", typeof(string))
            {
                DefaultValue = snvT_thu
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("snvT_chi", typeof(string))
            {
                DefaultValue = snvT_chi
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("eF_thu", typeof(string))
            {
                DefaultValue = eF_thu
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("eF_chi", typeof(string))
            {
                DefaultValue = eF_chi
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("eT_thu", typeof(string))
            {
                DefaultValue = eT_thu
            };
            tableInfo.Columns.Add(c);

            c = new DataColumn("eT_chi", typeof(string))
            {
                DefaultValue = eT_chi
            };
            tableInfo.Columns.Add(c);

            // NewRow takes every column's DefaultValue, and the row has to be added to the table
            // for the report to read any of them.
            DataRow row = tableInfo.NewRow();
            tableInfo.Rows.Add(row);
            return tableInfo;
        }

        /// <summary>
        /// Writes each row's so_ct into either so_ct_thu or so_ct_chi and blanks the other. The
        /// side depends on the dicTk flag of nh_tk0, on which amount is positive and, for zero
        /// rows, on ma_ct. Rows that match no branch, such as a zero row whose ma_ct is in neither
        /// list or some rows with negative amounts, keep both columns as the query returned them.
        /// </summary>
        private static void setSoctThuChi(DataTable tbl, int mau_bc)
        {
            // Run must have set dicCT1 before this is called; dicCT2 may be null.
            string[] dicCt1 = dicCT1.Split(';');

            string[] dicCt2 = (dicCT2 ?? string.Empty).Split(';');

            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                decimal ps_no = 0;
                // TryParse leaves 0 for DBNull or non-numeric text, so such rows fall into the
                // zero-amount branch; mau_bc 1 reads ps_no_nt and ps_co_nt, and any other value
                // reads ps_no and ps_co.
                decimal.TryParse(tbl.Rows[i]["ps_no" + (mau_bc == 1 ? "_nt" : string.Empty)].ToString(), out ps_no);
                decimal ps_co = 0;
                decimal.TryParse(tbl.Rows[i]["ps_co" + (mau_bc == 1 ? "_nt" : string.Empty)].ToString(), out ps_co);

                string tk_co = tbl.Rows[i]["nh_tk0"].ToString().Trim();
                // Accounts missing from dicTk get an empty flag and take the else branch.
                string TheoodoiCoNo = dicTk.ContainsKey(tk_co) ? dicTk[tk_co].ToString() : "";


                // With flag "T", debit goes to the receipt side; for example, ps_no 500 and ps_co
                // 0 put so_ct into so_ct_thu, while ps_no 0 and ps_co 500 put it into so_ct_chi.
                if (TheoodoiCoNo == "T")
                {
                    // A positive debit wins even when the credit is also positive.
                    if (ps_no > 0)
                    {
                        tbl.Rows[i]["so_ct_thu"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                        tbl.Rows[i]["so_ct_chi"] = string.Empty;
                    }
                    else if (ps_co > 0 && ps_no == 0)
                    {
                        tbl.Rows[i]["so_ct_chi"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                        tbl.Rows[i]["so_ct_thu"] = string.Empty;
                    }
                    else if (ps_co == 0 && ps_no == 0)
                    {

                        // With no amount, the voucher code decides: a dicCT1 code goes to
                        // so_ct_thu and a dicCT2 code goes to so_ct_chi; dicCT1 is tested first.
                        if (dicCt1.Contains(tbl.Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            tbl.Rows[i]["so_ct_thu"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                            tbl.Rows[i]["so_ct_chi"] = string.Empty;
                        }
                        else if (dicCt2.Contains(tbl.Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            tbl.Rows[i]["so_ct_chi"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                            tbl.Rows[i]["so_ct_thu"] = string.Empty;
                        }

                    }
                }
                else
                {
                    // Other accounts invert the mapping: debit alone goes to so_ct_chi and any
                    // positive credit goes to so_ct_thu, so ps_no 0 and ps_co 500 put so_ct into
                    // so_ct_thu.
                    if (ps_no > 0 && ps_co == 0)
                    {
                        tbl.Rows[i]["so_ct_chi"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                        tbl.Rows[i]["so_ct_thu"] = string.Empty;
                    }
                    else if (ps_co > 0)
                    {
                        tbl.Rows[i]["so_ct_thu"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                        tbl.Rows[i]["so_ct_chi"] = string.Empty;
                    }
                    else if (ps_co == 0 && ps_no == 0)
                    {

                        // Zero rows are inverted as well: dicCT1 codes go to so_ct_chi and dicCT2
                        // codes go to so_ct_thu.
                        if (dicCt1.Contains(tbl.Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            tbl.Rows[i]["so_ct_chi"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                            tbl.Rows[i]["so_ct_thu"] = string.Empty;
                        }
                        else if (dicCt2.Contains(tbl.Rows[i]["ma_ct"].ToString().Trim()))
                        {
                            tbl.Rows[i]["so_ct_thu"] = tbl.Rows[i]["so_ct"].ToString().Trim();
                            tbl.Rows[i]["so_ct_chi"] = string.Empty;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// The first call builds and shows the browse, then exits the process when the browse
        /// closes. Later calls, from CTRL_R, rerun the same procedure and swap the tables in place.
        /// Any exception is passed to ErrorLog.CatchMessage and the method returns.
        /// </summary>
        public static void CallReport(bool isFirstLoad, string tk, string ma_dvcs, string ten_tk, string ten_tk2, object tu_ngay,
            object den_ngay, object ngay_ms, object gop_tk)
        {
            _strSum = "Tổng số thu, chi:";

            // A value of 1 from checkTK switches the summary caption to the debit/credit wording.
            int tkTienmat = checkTK(tk);

            if (tkTienmat == 1)
                _strSum = "Tổng số ps nợ, có:";

            string procName = CommandInfo["store_proc"].ToString();

            try
            {
                DataTable tableDetail = new DataTable();
                DataTable dktkck = new DataTable();

                if (isFirstLoad)
                {
                    oBrowse = new FormBrowseDynamic("Glso1Dcol.exe", "V_Glso1Dcol");

                    //Load lần đầu bình thường                
                    cmd.CommandText = "EXEC " + procName + " @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @Ma_dvcs,@SelectCol";
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@SelectCol", SqlDbType.VarChar).Value = FormBrowseDynamic.AddIfNotExist(oBrowse.SelectedFields, lstLeaseFields);// lAdd các field cần dùng có trong lstLeaseFields vào selectedFields

                    // The result must hold the detail rows first and the balance row second;
                    // AddSummary reads only the first row of the second table.
                    dstmp = Sql.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        tableDetail = dstmp.Tables[0];
                        dktkck = dstmp.Tables[1];
                        // Both tables are detached from dstmp before they go into dsGlso1Dcol,
                        // since a DataTable cannot sit in two DataSets.
                        dstmp.Tables.Remove(dktkck);
                        dstmp.Tables.Remove(tableDetail);

                        tableDetail.TableName = "tableDetail";
                        dktkck.TableName = "tabledk_tk_ck";

                        // tableInfo is rebuilt from the current filter values on every load, and
                        // Copy adds a separate instance of it to the dataset.
                        dsGlso1Dcol.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, ngay_ms, tk, ten_tk, ten_tk2).Copy());
                        dsGlso1Dcol.Tables.Add(dktkck);
                        dsGlso1Dcol.Tables.Add(tableDetail);

                        // Handlers are attached only on the first load, so reloads do not attach
                        // them again.
                        oBrowse.F7 += oBrowse_F7;
                        oBrowse.CTRL_R += oBrowse_CTRL_R;
                        oBrowse.CTRL_L += oBrowse_CTRL_L;
                        oBrowse.LoadTemplate += oBrowse_LoadTemplate;

                        // The Vietnamese title is overwritten for any other language, so only one
                        // of the two titles remains.
                        oBrowse.frmBrw.Title = Title + ": Tk " + tk;
                        if (StartupBase.M_LAN != "V")
                        {
                            oBrowse.frmBrw.Title = Title + ": Account " + tk;
                        }

                        oBrowse.ObrowseView = tableDetail.DefaultView;

                        oBrowse.InitFormBrowse();

                        // IsMauVND gives style 0 and anything else gives 1; only this branch sets
                        // the style, so it stays fixed for later reloads and prints.
                        KindStyleReport = oBrowse.IsMauVND ? 0 : 1;

                        // The grid is already bound to tableDetail.DefaultView, and the view shows
                        // the column values that setSoctThuChi writes.
                        setSoctThuChi(tableDetail, KindStyleReport);
                    }
                }
                else
                {
                    // Skips the reload when an earlier query left dstmp null.
                    if (dsGlso1Dcol == null || dstmp == null) return;

                    if (dstmp.Tables["tableDetail"] != null)
                        dstmp.Tables.Remove("tableDetail");
                    if (dstmp.Tables["tabledk_tk_ck"] != null)
                        dstmp.Tables.Remove("tabledk_tk_ck");
                    //Load lần tiếp theo
                    cmd.CommandText = "EXEC " + procName + " @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @Ma_dvcs,@SelectCol";
                    // cmd still holds the previous run's parameters, so they are cleared before
                    // being added again; otherwise each name would be added twice.
                    cmd.Parameters.Clear();

                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@SelectCol", SqlDbType.VarChar).Value = FormBrowseDynamic.AddIfNotExist(oBrowse.SelectedFields, lstLeaseFields);// lAdd các field cần dùng có trong lstLeaseFields vào selectedFields

                    dstmp = Sql.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        tableDetail = dstmp.Tables[0];
                        dktkck = dstmp.Tables[1];
                        dstmp.Tables.Remove(dktkck);
                        dstmp.Tables.Remove(tableDetail);

                        tableDetail.TableName = "tableDetail";
                        dktkck.TableName = "tabledk_tk_ck";

                        // Old tables are removed by name first, because a DataSet cannot hold two
                        // tables with the same name.
                        dsGlso1Dcol.Tables.Remove("tableDetail");
                        dsGlso1Dcol.Tables.Remove("tabledk_tk_ck");
                        dsGlso1Dcol.Tables.Remove("tableInfo");

                        dsGlso1Dcol.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, ngay_ms, tk, ten_tk, ten_tk2).Copy());
                        dsGlso1Dcol.Tables.Add(dktkck);
                        dsGlso1Dcol.Tables.Add(tableDetail);

                        setSoctThuChi(tableDetail, KindStyleReport);

                        // The existing grid is rebound to the new rows without calling
                        // InitFormBrowse again.
                        oBrowse.DataGrid.DataSource = tableDetail.DefaultView;

                        oBrowse.frmBrw.Title = Title + ": Tk " + tk;

                        if (StartupBase.M_LAN != "V")
                        {
                            oBrowse.frmBrw.Title = Title + ": Account " + tk;
                        }

                        oBrowse.SetActiveRecord();
                    }
                }

                // Summaries are rebuilt after every load because the balance table has been
                // replaced.
                AddSummary();

                if (isFirstLoad)
                {
                    // Only the first call reaches this block; ShowDialog blocks until the browse
                    // closes, and then the filter window is closed and the process exits.
                    oBrowse.frmBrw.LanguageID = "Glso1DcolBrowse"; //ten bang

                    oBrowse.ShowDialog();

                    _Form.Close();
                    System.Environment.Exit(0);
                }

            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            DataView oView = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            DataTable dt = oView.Table;
            string strSelect = select;

            // Them moi selectField
            string[] strLstSelect = strSelect.Split(',');
            cmd.Parameters["@SelectCol"].Value = FormBrowseDynamic.AddIfNotExist(strSelect, lstLeaseFields);
            // For example, select "so_ct,dien_giai" against a table without dien_giai triggers a
            // rerun, while a select of existing columns reuses the current rows.
            if (!strLstSelect.All(a => oView.Table.Columns.Contains(a)))
            {
                DataSet ds = Sql.ExcuteReader(cmd);

                if (ds == null || ds.Tables.Count == 0)
                    return;

                dt = ds.Tables[0];
                DataTable dk_tk_ck = ds.Tables[1];

                // Clearing ds detaches both tables so that they can be added to dsGlso1Dcol.
                ds.Tables.Clear();

                dt.TableName = "tableDetail";
                dk_tk_ck.TableName = "tabledk_tk_ck";

                // The voucher columns are filled again because these rows are new.
                setSoctThuChi(dt, KindStyleReport);

                // The Contains checks let Remove run only for tables that are present.
                if ((dsGlso1Dcol.Tables.Contains(dt.TableName)))
                    dsGlso1Dcol.Tables.Remove(dt.TableName);

                if (dsGlso1Dcol.Tables.Contains(dk_tk_ck.TableName))
                    dsGlso1Dcol.Tables.Remove(dk_tk_ck.TableName);

                dsGlso1Dcol.Tables.Add(dk_tk_ck);
                dsGlso1Dcol.Tables.Add(dt);
            }

            // The grid is reinitialised for the template and then bound to dt, which is still the
            // old table when no rerun happened.
            oBrowse.InitFormBrowse();
            oBrowse.ObrowseView = dt.DefaultView;

            AddSummary();
            oBrowse.SetActiveRecord();

        }

        /// <summary>
        /// Rebuilds the grid summaries from the first row of tabledk_tk_ck as an opening row, a
        /// movement row and a closing row. Nothing happens when that table is absent, and when it
        /// has no rows only the three captions are added.
        /// </summary>
        private static void AddSummary()
        {
            if (dsGlso1Dcol.Tables.Contains("tabledk_tk_ck") == true)
            {
                DataTable dk_tk_ck = dsGlso1Dcol.Tables["tabledk_tk_ck"];
                // Old definitions are cleared so that repeated loads do not pile up summary rows.
                oBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Clear();
                string strDKT = IsVie ? "Số tồn đầu:" : "Opening balance:";
                // English sessions use a fixed caption; Vietnamese ones use _strSum as set by
                // CallReport.
                string strPS = IsVie ? _strSum : "Total receipt,payment amount:" ;
                string strCKT = IsVie ? "Số tồn cuối:" : "Closing balance:";

                if (dk_tk_ck.Rows.Count > 0)
                {
                    // Opening and closing balances go through ToDec; base amounts are formatted
                    // with M_IP_TIEN and the _nt amounts with M_IP_TIEN_NT.
                    decimal no_dk = DalnoLio.Sys.Data.ToDec(dk_tk_ck.Rows[0]["no_dk"]);
                    decimal co_dk = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["co_dk"]));
                    decimal no_dk_nt = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["no_dk_nt"]));
                    decimal co_dk_nt = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["co_dk_nt"]));

                    if (no_dk > 0)
                        strDKT = IsVie ? "Số tồn đầu:" : "Opening balance:";
                    else if (co_dk > 0)
                        strDKT = IsVie ? "Số tồn đầu:" : "Opening balance:";

                    decimal no_ck = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["no_ck"]));
                    decimal co_ck = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["co_ck"]));
                    decimal no_ck_nt = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["no_ck_nt"]));
                    decimal co_ck_nt = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["co_ck_nt"]));
                    if (no_ck > 0)
                        strCKT = IsVie ? "Số tồn cuối:" : "Closing balance:";
                    else if (co_ck > 0)
                        strCKT = IsVie ? "Số tồn cuối:" : "Closing balance:";

                    decimal ps_no = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["ps_no"]));
                    decimal ps_co = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["ps_co"]));
                    decimal ps_no_nt = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["ps_no_nt"]));
                    decimal ps_co_nt = DalnoLio.Sys.Data.ToDec((dk_tk_ck.Rows[0]["ps_co_nt"]));


                    // The opening row places the caption under dien_giai, debit balances under
                    // ps_no and ps_no_nt, and credit balances under ps_co and ps_co_nt.
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                        new string[] { strDKT, no_dk.ToString(DalnoLio.Sys.Option.M_IP_TIEN), co_dk.ToString(DalnoLio.Sys.Option.M_IP_TIEN),
                            no_dk_nt.ToString(DalnoLio.Sys.Option.M_IP_TIEN_NT), co_dk_nt.ToString(DalnoLio.Sys.Option.M_IP_TIEN_NT) });

                    // The movement row passes each ps field with the option name of its format
                    // after the ';'.
                    SysFunc.oBrowseAddSummary(oBrowse.DataGrid,
                        new string[] { "dien_giai;dien_giai", strPS + ";" + strPS },
                        new string[] { "ps_no;M_IP_TIEN", "ps_co;M_IP_TIEN", "ps_no_nt;M_IP_TIEN_NT", "ps_co_nt;M_IP_TIEN_NT" });

                    // The closing row uses the same cells and formats as the opening row.
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                        new string[] {
                                strCKT,
                                no_ck.ToString(DalnoLio.Sys.Option.M_IP_TIEN), co_ck.ToString(DalnoLio.Sys.Option.M_IP_TIEN),
                                no_ck_nt.ToString(DalnoLio.Sys.Option.M_IP_TIEN_NT), co_ck_nt.ToString(DalnoLio.Sys.Option.M_IP_TIEN_NT) });
                }
                else
                {
                    // Without a balance row, only the three captions are shown, with no amounts.
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { strDKT });
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { strPS });
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { strCKT });
                }
            }

        }

        /// <summary>
        /// Reloads through CallReport with the current filter values; txttk is trimmed and the
        /// other fields are passed as they are.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, _Form.txttk.Text.Trim(), _Form.txtMaDVCS.Text, _Form.Ten_tk, _Form.Ten_tk2,
                _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txtngay_ms.Value, _Form.cbGop_tk.Text);
        }

        /// <summary>
        /// Brings the filter window back with isFirstLoad set to false and restores its saved
        /// controls through GetControl.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {

            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;

            SysFunc.GetControl(_Form);// restore control

            // Focus is set through BeginInvoke at Background priority, so it runs after the
            // dispatcher has handled the higher-priority work queued when the window became
            // visible.
            _Form.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                _Form.txttk.IsFocus = true;
            }), DispatcherPriority.Background);

            // Closing is cancelled and the window is hidden after SetControl saves its values, so
            // _Form stays alive for CTRL_R.
            _Form.Closing += (ss, ee) =>
            {
                ee.Cancel = true;

                LorlaNor.SysFunc.SetControl(_Form);// save control

                _Form.Visibility = Visibility.Hidden;
            };

            return;
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Fills running totals in tableDetail and previews the report named by rep_file, using the
        /// style set on the first load; errors are logged and the method returns.
        /// </summary>
        private static void Print()
        {
            try
            {
                ReportManager _RM = new ReportManager(CommandInfo["rep_file"].ToString(), KindStyleReport);

                SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGlso1Dcol, "tableDetail");
                // An empty row is appended so that the running totals carry past the last detail
                // row; that row ends up holding the totals of every row.
                DataRow r = dsGlso1Dcol.Tables["tableDetail"].NewRow();
                dsGlso1Dcol.Tables["tableDetail"].Rows.Add(r);//add dong dorsarel phat sinh
                // Row 0 starts at 0, and each later idu_ value is the previous row's idu_ value
                // plus its ps_ amount; for example, ps_no 100 then 50 gives idu_no 0, 100 and 150
                // on the added row. Each ps_ value of every detail row must be a non-null decimal
                // for the casts to succeed.
                for (int i = 0; i < dsGlso1Dcol.Tables["tableDetail"].Rows.Count; i++)
                {
                    if (i == 0)
                    {
                        dsGlso1Dcol.Tables["tableDetail"].Rows[i]["idu_no"] = 0;
                        dsGlso1Dcol.Tables["tableDetail"].Rows[i]["idu_co"] = 0;
                        dsGlso1Dcol.Tables["tableDetail"].Rows[i]["idu_no_nt"] = 0;
                        dsGlso1Dcol.Tables["tableDetail"].Rows[i]["idu_co_nt"] = 0;
                    }
                    else
                    {
                        decimal _tmpno = (decimal)dsGlso1Dcol.Tables["tableDetail"].Rows[i - 1]["idu_no"];
                        decimal _tmpps_no = (decimal)dsGlso1Dcol.Tables["tableDetail"].Rows[i - 1]["ps_no"];

                        dsGlso1Dcol.Tables["tableDetail"].Rows[i]["idu_no"] =
                            _tmpno + _tmpps_no;
                        dsGlso1Dcol.Tables["tableDetail"].Rows[i]["idu_co"] = (decimal)dsGlso1Dcol.Tables["tableDetail"].Rows[i - 1]["idu_co"] + (decimal)dsGlso1Dcol.Tables["tableDetail"].Rows[i - 1]["ps_co"];
                        dsGlso1Dcol.Tables["tableDetail"].Rows[i]["idu_no_nt"] = (decimal)dsGlso1Dcol.Tables["tableDetail"].Rows[i - 1]["idu_no_nt"] + (decimal)dsGlso1Dcol.Tables["tableDetail"].Rows[i - 1]["ps_no_nt"];
                        dsGlso1Dcol.Tables["tableDetail"].Rows[i]["idu_co_nt"] = (decimal)dsGlso1Dcol.Tables["tableDetail"].Rows[i - 1]["idu_co_nt"] + (decimal)dsGlso1Dcol.Tables["tableDetail"].Rows[i - 1]["ps_co_nt"];
                    }
                }

                _RM.Preview(dsGlso1Dcol);
                // ResetFilter is called on tableDetail after the preview, once dsGlso1Dcol has
                // been passed to it.
                SysFunc.ResetFilter(ref dsGlso1Dcol, "tableDetail");
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Returns 0 when tk starts with any ';' entry of Parameter and returns 1 otherwise; for
        /// example, Parameter "111;112" with tk "1121" gives 0.
        /// </summary>
        private static int checkTK(string tk)
        {
            int Kq = 1;

            string[] tmp = Parameter.Split(';');
            foreach (var item in tmp)
            {
                // The Substring is exactly as long as item, so Contains works as a prefix test; an
                // empty entry, such as one left by a trailing ';', matches every account.
                if (tk.Length >= item.Length && tk.Substring(0, item.Length).Contains(item))
                {
                    Kq = 0;
                    break;
                }
            }
            return Kq;
        }

    }
}

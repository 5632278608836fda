/*
 * Runs an account report screen. Run reads currency options and the menu's command row from the
 * shared system object, then shows a filter dialog modally. CallReport executes the command's
 * stored procedure with the chosen filters. It copies the two result tables, plus a one-row info
 * table, into the shared dataset dsGlso1DC. On the first load it also builds a browse window whose
 * F7, CTRL_R and CTRL_L events call back into this class. Later refreshes reuse the same static
 * SqlCommand, browse window and dataset, so a first load must succeed before any refresh or print.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SysLib;
using LorlaNor;
using Microsoft.Win32;
using SmErrorLib;
using System.Security.Cryptography;
using SmReport;
using LorlaNor.SM.FormBrowse;


namespace Glso1DC
{
    public class StartUp : StartupBase
    {
        #region Biến nội bộ

        /// <summary>
        /// Dataset handed to the report. After each successful query it holds three tables in this
        /// order: tabledk_tk_ck, tableDetail, then tableInfo.
        /// </summary>
        public static DataSet dsGlso1DC = new DataSet();
        /// <summary>
        /// Report template index last passed to CallReport, and -1 until then. Print and the CTRL_R
        /// refresh reuse it.
        /// </summary>
        static int KindStyleReport = -1;
        public static string TableList = "v_Glso1DC";
        public static string Title = "";
        public static DataRow CommandInfo;
        /// <summary>
        /// Command row of menu_copy, or null when the menu has none; CallReport switches Menu_Id to
        /// its menu_id whenever it is set.
        /// </summary>
        public static DataRow cmdcopy;
        
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// Shared across calls. Only the first load adds the parameters; refreshes look them up by
        /// name and change their values.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Latest stored-procedure result. Its first table's view is what the browse grid shows.
        /// </summary>
        static DataSet dstmp = new DataSet();

        static FrmFilter _Form;
        /// <summary>
        /// Stays false until the browse dialog returns. While false, the Closing handlers added in
        /// oBrowse_CTRL_L cancel the close and only hide the filter form.
        /// </summary>
        static bool browseClosed;
        static FormBrowse oBrowse;
        /// <summary>
        /// Overwritten by Run from the command row's parameter column.
        /// </summary>
        public static string Tk_thue = "333";
        #endregion

        #region Run()

        /// <summary>
        /// Options are read first because CallReport formats every summary amount with M_IP_TIEN
        /// and M_IP_TIEN_NT.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Glso1DC";
            M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
            CommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
            string menu_copy = CommandInfo["menu_copy"].ToString().Trim();
            // With a non-empty menu_copy, only the four browse layout columns come from the copied
            // command. The title, store_proc and rep_file stay this menu's own.
            if (menu_copy != "")
            {
                cmdcopy = SysFunc.GetCommandInfo(StartupBase.SysObj, menu_copy);
                CommandInfo["vbrowse1"] = cmdcopy["vbrowse1"];
                CommandInfo["vbrowse2"] = cmdcopy["vbrowse2"];
                CommandInfo["ebrowse1"] = cmdcopy["ebrowse1"];
                CommandInfo["ebrowse2"] = cmdcopy["ebrowse2"];
            }
            Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
            Tk_thue = SysFunc.Cat_Dau(CommandInfo["parameter"].ToString()).Trim();
            // Any language code other than "V" takes the title from title2.
            if (StartupBase.M_LAN != "V")
                Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
            if (CommandInfo != null)
            {
                _Form = new FrmFilter();
                browseClosed = false;
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Blocks Run until the filter form really closes, which CallReport does after the
                // first browse dialog returns.
                _Form.ShowDialog();
            }
        }
        #endregion

        #region Event

        /// <summary>
        /// Refresh handler. It re-reads the filter form's current controls and reruns CallReport
        /// with isFirstLoad false, keeping the current template and passing 0 for gop_tk. Both
        /// account names stay empty when no account row is selected.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string ten_tk = "", ten_tk2 = "";
            if (_Form.txttk.RowResult != null)
            {
                ten_tk = _Form.txttk.RowResult["ten_tk"].ToString();
                ten_tk2 = _Form.txttk.RowResult["ten_tk2"].ToString();
            }
            CallReport(false, _Form.txtYear2.Value, _Form.txttk.Text.Trim(), _Form.txtMaDVCS.Text, ten_tk, ten_tk2, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txtngay_ms.Value, KindStyleReport, 0);
        }

        /// <summary>
        /// Shows the hidden filter form again so the filters can be changed. Every call adds one
        /// more Closing handler, and each one hides rather than closes the form until browseClosed
        /// is true.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.IsFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.txttk.IsFocus = true;
            _Form.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _Form.Visibility = Visibility.Hidden; };
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        #endregion

        #region Function

        /// <summary>
        /// Builds the report from rep_file and the current template. DSCopyWithFilter gets the live
        /// grid and tableDetail before Preview, and ResetFilter runs on the same table afterward,
        /// so the preview follows what the grid currently shows.
        /// </summary>
        private static void Print()
        {
            SmReport.ReportManager oRpt = new SmReport.ReportManager(StartupBase.SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGlso1DC, "tableDetail");
            oRpt.Preview(dsGlso1DC);
            SysFunc.ResetFilter(ref dsGlso1DC, "tableDetail");
        }

        /// <summary>
        /// Builds the one-row header table for the report. Every column carries its value as
        /// DefaultValue, so the single NewRow below picks up all of them. nam goes through
        /// Convert.ToInt16, so "2024" becomes 2024, while text that is not numeric or outside Int16
        /// throws.
        /// </summary>
        public static DataTable CreateTableInfo(object nam, object tu_ngay, object den_ngay, object ngay_ms, string tk, string ten_tk, string ten_tk2)
        {
            DataTable table = new DataTable();
            table.TableName = "tableInfo";
            DataColumn column = new DataColumn("M_ma_nt0", typeof(string));
            column.DefaultValue = M_ma_nt0;
            table.Columns.Add(column);

            column = new DataColumn("nam", typeof(int));
            column.DefaultValue = Convert.ToInt16(nam);
            table.Columns.Add(column);

            column = new DataColumn("M_IP_TIEN", typeof(string));
            column.DefaultValue = M_IP_TIEN;
            table.Columns.Add(column);

            column = new DataColumn("M_IP_TIEN_NT", typeof(string));
            column.DefaultValue = M_IP_TIEN_NT;
            table.Columns.Add(column);

            column = new DataColumn("ngay_ct1", typeof(DateTime));
            column.DefaultValue = tu_ngay;
            table.Columns.Add(column);

            column = new DataColumn("ngay_ct2", typeof(DateTime));
            column.DefaultValue = den_ngay;
            table.Columns.Add(column);

            column = new DataColumn("tk", typeof(string));
            column.DefaultValue = tk;
            table.Columns.Add(column);

            column = new DataColumn("ten_tk", typeof(string));
            column.DefaultValue = ten_tk;
            table.Columns.Add(column);

            column = new DataColumn("ten_tk2", typeof(string));
            column.DefaultValue = ten_tk2;
            table.Columns.Add(column);

            column = new DataColumn("ngay_ms", typeof(DateTime));
            column.DefaultValue = ngay_ms;
            table.Columns.Add(column);

            // NewRow copies each column default into its cell; adding the row makes those values
            // reach the report.
            DataRow newRow = table.NewRow();

            table.Rows.Add(newRow);

            return table;
        }

        /// <summary>
        /// Runs the query and fills dsGlso1DC. On the first load it creates and shows the browse
        /// dialog; otherwise it rebinds the existing grid. In both cases it adds three summary
        /// lines for opening balance, movement and closing balance.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object nam, string tk, string ma_dvcs, string ten_tk, string ten_tk2, object tu_ngay, object den_ngay, object ngay_ms, int mau_bc, object gop_tk)
        {
            // Runs before the query, so with a copied command every later step sees the copied
            // menu's id.
            if (cmdcopy != null)
                StartupBase.Menu_Id = cmdcopy["menu_id"].ToString().Trim();
            string store_proc = CommandInfo["store_proc"].ToString();
            // mau_bc selects the grid layout; storing it in KindStyleReport lets Print and
            // refreshes reuse the same template.
            string tableShow = GetTableShow(mau_bc);
            KindStyleReport = mau_bc;
            try
            {
                if (isFirstLoad)
                {
                    cmd.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @Ma_dvcs";
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = store_proc;
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    dstmp = SysObj.ExcuteReader(cmd);
                    // The code needs at least two result tables: detail rows first, then the
                    // balance row at index 1.
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tabledk_tk_ck";
                        // The tables are copied because a DataTable can belong to only one
                        // DataSet, and dstmp still owns the originals.
                        dsGlso1DC.Tables.Clear();
                        dsGlso1DC.Tables.Add(dstmp.Tables["tabledk_tk_ck"].Copy());
                        dsGlso1DC.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        dsGlso1DC.Tables.Add(CreateTableInfo(nam, tu_ngay, den_ngay, ngay_ms, tk, ten_tk, ten_tk2).Copy());
                        // The grid binds to dstmp's first table rather than the copy in dsGlso1DC,
                        // so Print copies rows from the grid to get what is shown.
                        oBrowse = new FormBrowse(SysObj, dstmp.Tables[0].DefaultView, tableShow);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        // CTRL_L is wired with the CTRL_R delegate type, so both handlers share
                        // one signature.
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.Title = Title + ": Tk " + tk.Trim() + "-" + SysFunc.Cat_Dau(ten_tk);
                        if (StartupBase.M_LAN != "V")
                            oBrowse.frmBrw.Title = Title + ": Account " + tk.Trim() + "-" + SysFunc.Cat_Dau(ten_tk2);
                    }
                }
                else
                {
                    // Returns early when there is no earlier result to refresh.
                    if (dsGlso1DC == null || dstmp == null)
                        return;
                    dstmp.Tables.Remove("tableDetail");
                    dstmp.Tables.Remove("tabledk_tk_ck");
                    // The parameter set built on the first load is kept; only the values change.
                    cmd.Parameters["@store"].Value = store_proc;
                    cmd.Parameters["@tk"].Value = tk;
                    cmd.Parameters["@ngay_ct1"].Value = tu_ngay;
                    cmd.Parameters["@ngay_ct2"].Value = den_ngay;
                    cmd.Parameters["@gop_tk"].Value = gop_tk;
                    cmd.Parameters["@Ma_dvcs"].Value = ma_dvcs;
                    dstmp = SysObj.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[0].TableName = "tableDetail";
                        dstmp.Tables[1].TableName = "tabledk_tk_ck";
                        dsGlso1DC.Tables.Clear();
                        dsGlso1DC.Tables.Add(dstmp.Tables["tabledk_tk_ck"].Copy());
                        dsGlso1DC.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        dsGlso1DC.Tables.Add(CreateTableInfo(nam, tu_ngay, den_ngay, ngay_ms, tk, ten_tk, ten_tk2).Copy());
                        // Rebinds the grid to the new result. The old summary definitions are
                        // cleared and the totals rebuilt before the balance lines below are added.
                        oBrowse.frmBrw.oBrowse.DataSource = dstmp.Tables[0].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();
                        oBrowse.frmBrw.Title = Title + ": Tk " + tk.Trim() + "-" + SysFunc.Cat_Dau(ten_tk);
                        if (StartupBase.M_LAN != "V")
                            oBrowse.frmBrw.Title = Title + ": Account " + tk.Trim() + "-" + SysFunc.Cat_Dau(ten_tk2);
                    }
                }
                #region Hiển thị tài khoản đầu và cuối kỳ.

                // Neutral labels by default, replaced below with debit or credit wording from the
                // sign of the balances.
                string dkName, psName, ckName;

                if (StartupBase.M_LAN == "V")
                {
                    dkName = "Số dư đầu kỳ:";
                    psName = "Tổng phát sinh trong kỳ:";
                    ckName = "Số dư cuối kỳ:";
                }
                else
                {
                    dkName = "Opening balance:";
                    psName = "Total arising amount:";
                    ckName = "Closing balance:";
                }

                // With no balance row, the three labels still appear in dien_giai but without
                // amounts.
                if (dstmp.Tables[1].Rows.Count > 0)
                {
                    //dk
                    decimal no_dk = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_dk"]);
                    decimal co_dk = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_dk"]);
                    decimal no_dk_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_dk_nt"]);
                    decimal co_dk_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_dk_nt"]);

                    // Debit wins: when both no_dk and co_dk are positive the label says debit, yet
                    // both amounts still show. For example, no_dk 0 and co_dk 150 give the credit
                    // label.
                    if (no_dk > 0)
                    {
                        if (StartupBase.M_LAN == "V")
                            dkName = "Số dư nợ đầu kỳ:";
                        else
                            dkName = "Opening debit balance:";
                    }
                    else if (co_dk > 0)
                    {
                        if (StartupBase.M_LAN == "V")
                            dkName = "Số dư có đầu kỳ:";
                        else
                            dkName = "Opening credit balance:";
                    }

                    //ck
                    decimal ck_no = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_ck"]);
                    decimal ck_co = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_ck"]);
                    decimal ck_no_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["no_ck_nt"]);
                    decimal ck_co_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["co_ck_nt"]);

                    // Same precedence for closing balances, with ck_no checked before ck_co.
                    if (ck_no > 0)
                    {
                        if (StartupBase.M_LAN == "V")
                            ckName = "Số dư nợ cuối kỳ:";
                        else
                            ckName = "Closing debit balance:";
                    }
                    else if (ck_co > 0)
                    {
                        if (StartupBase.M_LAN == "V")
                            ckName = "Số dư có cuối kỳ:";
                        else
                            ckName = "Closing credit balance:";
                    }

                    decimal no = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_no"]);
                    decimal co = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_co"]);
                    decimal no_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_no_nt"]);
                    decimal co_nt = DecimalTryParse(dstmp.Tables[1].Rows[0]["ps_co_nt"]);
                    // Lines are added in the order opening, movement, closing. Base amounts use
                    // the M_IP_TIEN format string and the _nt amounts use M_IP_TIEN_NT.
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { dkName, no_dk.ToString(M_IP_TIEN), co_dk.ToString(M_IP_TIEN), no_dk_nt.ToString(M_IP_TIEN_NT), co_dk_nt.ToString(M_IP_TIEN_NT) });
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { psName, no.ToString(M_IP_TIEN), co.ToString(M_IP_TIEN), no_nt.ToString(M_IP_TIEN_NT), co_nt.ToString(M_IP_TIEN_NT) });
                    oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { ckName, ck_no.ToString(M_IP_TIEN), ck_co.ToString(M_IP_TIEN), ck_no_nt.ToString(M_IP_TIEN_NT), ck_co_nt.ToString(M_IP_TIEN_NT) });
                }
                else
                {
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { dkName });
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { psName });
                    oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { ckName });
                }
                #endregion

                // Only the first load shows the browse modally. After it returns, browseClosed
                // lets the Closing handlers through, so _Form.Close ends the dialog Run is waiting
                // on.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "Glso1DCBrowse";
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _Form.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure in the query, binding or summaries is logged and CallReport returns
                // normally. A failed first load shows no browse window.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }



        /// <summary>
        /// Picks the grid layout by language and template: "V" reads Vbrowse1 or Vbrowse2, and any
        /// other language reads Ebrowse1 or Ebrowse2. A mau_bc other than 0 or 1 returns an empty
        /// string. DataRow name lookup falls back to case-insensitive matching, so these read the
        /// same columns Run copies.
        /// </summary>
        static string GetTableShow(int mau_bc)
        {
            string result = string.Empty;
            switch (StartupBase.M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            result = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            result = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            result = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            result = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Null yields 0, and so does DBNull, whose ToString is empty. Text that fails to parse
        /// under the current culture also yields 0.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// COUNT(ma_dvcs) counts only non-null ma_dvcs values in dmdvcs. The scalar is parsed from
        /// its string form through the shared system object.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand command = new SqlCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = "Select count(ma_dvcs) From dmdvcs";
            int count = int.Parse(StartupBase.SysObj.ExcuteScalar(command).ToString());
            return count;
        }

        #endregion

    }
}

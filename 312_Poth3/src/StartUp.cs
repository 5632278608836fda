/*
 * Runs a report screen: a filter dialog collects criteria, which become a stored-procedure call
 * whose result sets feed a browse grid with totals. Show drives the whole flow and stores the
 * command row, query command, result DataSet, filter table and field-layout strings in fields so
 * the grid's key handlers can reuse them. The F5 handler opens a grid of the detail rows from the
 * second result table that match the selected row, CTRL_R reruns the same command and rebinds, and
 * F7 previews a report built from the grid's rows plus a caption table. Totals always come from
 * the first row of the third result table. When the process is not named ZalnoVel, the end of each
 * path through Show shuts the application down.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Infragistics;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using StartupBase = JalroTra.StartupBase;
using Infragistics.Windows.Editors;

#endregion

namespace Poth3
{
    /// <summary>
    /// Report entry point: Run hands control to Show on a fresh instance, and the instance fields
    /// below carry state from Show to the grid event handlers.
    /// </summary>
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Report style read from txtMau_bc once results arrive; stays -1 until then. A value of 1
        /// selects the Vbrowse1/Ebrowse1 layouts, any other value the second set, and it is passed
        /// on to ReportManager in F7.
        /// </summary>
        private static int KindStyleReport = -1;

        /// <summary>
        /// Result sets of the stored procedure: table 0 feeds the main grid, table 1 the F5
        /// details, table 2 row 0 the totals; dtFilter is appended after them.
        /// </summary>
        private DataSet dsPoth3;

        /// <summary>
        /// Command row whose Title, Title2, parameter, store_proc, Vbrowse/Ebrowse and rep_file
        /// columns configure the whole screen.
        /// </summary>
        private DataRow drCommandInfo;

        /// <summary>
        /// Holds one caption row, chosen by ct_theo, with the two dates; a copy goes to the report
        /// in F7.
        /// </summary>
        private DataTable dtInfo; //infoReport

        /// <summary>
        /// Filter values from the dialog; its row is read back as Rows[0] by the query setup, F5
        /// and F7.
        /// </summary>
        private DataTable dtFilter;

        private LorlaNor.SM.FormBrowse.FormBrowse oBrowse;

        /// <summary>
        /// Static so the static caption properties can use it; Show replaces the default with the
        /// M_MA_NT0 option.
        /// </summary>
        public static string Ma_nt0 = "VND";
        /// <summary>
        /// Pipe-separated layout strings from the command row; index ct_theo picks the main grid
        /// layout and 12 plus mau the detail layout.
        /// </summary>
        private string[] sFieldArrays;
        /// <summary>
        /// Kept so CTRL_R can rerun the exact same query with the same parameters.
        /// </summary>
        private SqlCommand cmdQuery;
        /// <summary>
        /// Number format strings from system options, used when totals are turned into text.
        /// </summary>
        private string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator;

        /// <summary>
        /// Show runs on a new instance, so the fields it fills belong to that instance, not to this
        /// one.
        /// </summary>
        public override void Run()
        {
            Namespace = "Poth3";
            new StartUp().Show(Menu_Id);
        }

        private void Show(string id)
        {
            // A null or empty command row means the screen cannot be configured, so it ends at
            // once.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            else
            {
                // Columns ma/ma2 and ten/ten2 pair Vietnamese and English captions; the report
                // reads them with the dates.
                dtInfo = new DataTable("tblInfo");
                dtInfo.Columns.Add(new DataColumn("ma", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ma2", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ten", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ten2", typeof(string)));
                dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
                dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));


                try
                {
                    // If any option read throws, the empty catch leaves that string and all later
                    // ones null; decimal.ToString(null) then uses the general format instead of
                    // failing.
                    sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                    sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                    sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                    sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                    sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                    sIp_sl = (string)SysObj.GetOption("M_IP_SL");
                }
                catch (Exception)
                {
                }

                // Column order matters: Rows.Add below fills loai_bc, ct_theo, mau, gd, ma_kh,
                // ma_vt, ma_kho by position.
                dtFilter = new DataTable("Filter");
                dtFilter.Columns.AddRange(new[]
                                              {
                                                  new DataColumn("loai_bc", typeof (int)),new DataColumn("ct_theo", typeof (int)),
                                              });
                dtFilter.Columns.AddRange(new[]
                                              {
                                                  new DataColumn("mau", typeof (int))
                                              });
                dtFilter.Columns.AddRange(new[]
                                              {
                                                  new DataColumn("gd", typeof (string))
                                              });
                dtFilter.Columns.AddRange(new[]
                                              {
                                                  new DataColumn("ma_kh", typeof (string))
                                              });
                dtFilter.Columns.AddRange(new[]
                                              {
                                                  new DataColumn("ma_vt", typeof (string))
                                              });
                dtFilter.Columns.AddRange(new[]
                                              {
                                                  new DataColumn("ma_kho", typeof (string))
                                              });

                // The dialog binds to dtFilter through DataContext and needs SysObj for its own
                // lookups.
                var frm = new Poth3Loc
                              {
                                  DisplayLanguage = M_LAN,

                                  DataContext = dtFilter,
                                  BindingSysObj = SysObj,
                                  Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString())
                              };
                if (M_LAN != "V") frm.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

                SysFunc.LoadIcon(frm);

                // ShowDialog returns false on cancel; nothing is queried then.
                if (frm.ShowDialog() == false)
                {
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                }
                else
                {
                    // These int.Parse calls throw unless the form controls hold integer text.
                    int loai_bc = int.Parse(frm.txtMau_bc.Value.ToString());
                    int loai_ct = int.Parse(frm.cboloai_bc.Value.ToString());
                    string ma_gd = frm.txtMa_gd.Text;
                    string ma_vt = frm.txtMa_vt.Text;
                    string ma_kh = frm.txtMa_kh.Text;
                    string ma_kho = frm.txtMaKho.Text;
                    int ct_theo = int.Parse(frm.cbCt_theo.Value.ToString());
                    // Stays 0, so browsstr uses index ct_theo and the mau column, and with it F5's
                    // layout and F7's report name, follow from this value.
                    int sortby = 0;

                    // The loai_bc column receives loai_ct from cboloai_bc, not the local loai_bc
                    // from txtMau_bc; @loai_bc is later taken from this column.
                    dtFilter.Rows.Add(loai_ct,
                        int.Parse(frm.cbCt_theo.Value.ToString()),
                        sortby, ma_gd, ma_kh, ma_vt, ma_kho);
                    // Starting with 1=1 lets every later condition be appended with a leading AND,
                    // and leaves a valid condition when no filter is set.
                    string sAdvance = "1=1";
                    // A blank entry and an explicit 0 both take the list branch: with parameter
                    // "1,2" the filter gains "AND dbo.InList(ma_gd, '1,2', ',') = 1".
                    ma_gd = string.IsNullOrEmpty(ma_gd.Trim()) ? "0" : ma_gd;
                    // Quotes in user text are doubled before being placed inside SQL string
                    // literals, here and in each LIKE below.
                    if (ma_gd == "0") sAdvance += " AND dbo.InList(ma_gd, '" + drCommandInfo["parameter"].ToString() + "', ',') = 1";
                    else
                        sAdvance += " AND ma_gd = '" + ma_gd.Replace("'", "''") + "'";

                    // Each LIKE uses a trailing %, so entries match as prefixes: "K01" matches
                    // "K01" and "K015".
                    if (frm.txtMa_dvcs.Text.Length > 0)
                        sAdvance += " AND ma_kho in (select ma_kho from dmkho where ma_dvcs LIKE '" + frm.txtMa_dvcs.Text.Replace("'", "''") +
                                    "%')";
                    if (ma_kh.Length > 0) sAdvance += " AND ma_kh LIKE '" + ma_kh.Replace("'", "''") + "%'";
                    if (ma_vt.Length > 0) sAdvance += " AND ma_vt LIKE '" + ma_vt.Replace("'", "''") + "%'";
                    if (ma_kho.Length > 0) sAdvance += " AND ma_kho LIKE '" + ma_kho.Replace("'", "''") + "%'";
                    // The dialog's extra condition is appended unless it is empty or the neutral
                    // 1=1.
                    if (frm.AdvanceFilter != null && frm.AdvanceFilter.Length > 0 && frm.AdvanceFilter != "1=1")
                        sAdvance += " AND " + frm.AdvanceFilter;
                    Debug.WriteLine(sAdvance);
                    // The procedure name comes from the command row; all criteria travel as
                    // parameters, the composed condition as @Advance.
                    cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
                    cmdQuery.CommandType = CommandType.StoredProcedure;
                    cmdQuery.Parameters.Add("@loai_bc", SqlDbType.VarChar).Value =
                        dtFilter.Rows[0]["loai_bc"].ToString().Trim();
                    cmdQuery.Parameters.Add("@ct_theo", SqlDbType.VarChar).Value =
                        dtFilter.Rows[0]["ct_theo"].ToString().Trim();
                    cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = frm.txtNgay_ct1.Value;
                    cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = frm.txtNgay_ct2.Value;
                    cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = sAdvance;
                    // dsPoth3 must hold at least three tables for the totals below; only null or
                    // zero tables is checked here.
                    dsPoth3 = SysObj.ExcuteReader(cmdQuery);


                    if (dsPoth3 == null || dsPoth3.Tables.Count == 0)
                    {
                        if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                            Application.Current.Shutdown();
                    }
                    else
                    {
                        // dtFilter joins the result set, so it must not already belong to another
                        // DataSet.
                        dsPoth3.Tables.Add(dtFilter);
                        KindStyleReport = Convert.ToInt16(frm.txtMau_bc.Value);
                        #region sFieldArrays

                        // Col 0-7: E-NTE-Table column name
                        //         8-11: Format
                        //         12-14: Report Detail
                        // Row 0: Item
                        //     1: Customer
                        //     2: Job 
                        //     3: Reason (Tai Xuat)
                        if (M_LAN == "V")
                            if (KindStyleReport == 1)
                            {
                                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                            }
                            else
                            {
                                sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                            }
                        else if (KindStyleReport == 1)
                        {
                            sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                        }
                        else
                        {
                            sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                        }

                        #endregion
                        // The dates feed dtInfo, which makes them available as report headings.
                        var ngay_ct1 = Convert.ToDateTime(frm.txtNgay_ct1.Value);
                        var ngay_ct2 = Convert.ToDateTime(frm.txtNgay_ct2.Value);
                        // With sortby 0 the index is ct_theo, e.g. ct_theo 2 takes the third
                        // layout string; an array shorter than that throws here.
                        var browsstr = sFieldArrays[sortby * 4 + ct_theo].ToString();
                        // ct_theo values 0, 1 and 2 get item, customer and job captions; any other
                        // value gets the reason captions.
                        switch (ct_theo)
                        {
                            case 0:
                                dtInfo.Rows.Add("MÃ VẬT TƯ", "ITEM ID", "TÊN VẬT TƯ", "ITEM NAME", ngay_ct1, ngay_ct2);
                                break;
                            case 1:
                                dtInfo.Rows.Add("MÃ KHÁCH HÀNG", "CUSTOMER ID", "TÊN KHÁCH HÀNG", "CUSTOMER NAME", ngay_ct1, ngay_ct2);
                                break;
                            case 2:
                                dtInfo.Rows.Add("MÃ DỰ ÁN", "JOB ID", "TÊN DỰ ÁN", "JOB NAME", ngay_ct1, ngay_ct2);
                                break;
                            default:
                                dtInfo.Rows.Add("MÃ NHẬP XUẤT", "REASON ID", "TÊN NHẬP XUẤT", "REASON NAME", ngay_ct1, ngay_ct2);
                                break;
                        }
                        // The grid binds to the DefaultView of table 0, and the browser raises the
                        // events handled below.
                        oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsPoth3.Tables[0].DefaultView, browsstr);
                        oBrowse.F5 += _browser_F5;
                        oBrowse.F7 += _browser_F7;
                        oBrowse.CTRL_R += oBrowse_CTRL_R;

                        // Labels and totals pair by position: the name column shows the total
                        // caption, each amount column its t_ value from table 2 row 0, formatted
                        // with the matching option.
                        oBrowse.AddValueSummary(new[]
                                                    {
                                                        M_LAN == "V" ? "ten" : "ten2", "tien", "tien_nt", "tien0",
                                                        "tien_nt0", "thue", "thue_nt", "cp", "cp_nt", "nk","nk_nt"
                                                    },
                                                new[]
                                                    {
                                                        M_LAN == "V" ? "Tổng cộng:" : "Total:",
                                                        ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_tien"], 0).ToString(sIp_tien),
                                                        ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_tien_nt"], 0).ToString(
                                                            sIp_tien_nt),
                                                        ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_tien0"], 0).ToString(sIp_tien),
                                                        ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_tien_nt0"], 0).ToString(
                                                            sIp_tien_nt),
                                                        ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_thue"], 0).ToString(sIp_tien),
                                                        ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_thue_nt"], 0).ToString(
                                                            sIp_tien_nt),
                                                        ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_cp"], 0).ToString(sIp_tien),
                                                        ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_cp_nt"], 0).ToString(
                                                            sIp_tien_nt),
                                                        ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_nk"], 0).ToString(sIp_tien),
                                                        ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_nk_nt"], 0).ToString(
                                                            sIp_tien_nt)
                                                    }
                            );

                        SysFunc.LoadIcon(oBrowse.frmBrw);
                        oBrowse.frmBrw.DisplayLanguage = M_LAN;
                        oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
                        oBrowse.SetRowColorByTag("tag", "0");
                        if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
                        oBrowse.frmBrw.LanguageID = "Poth3Browse";
                        // Modal: the shutdown check runs only after the browse window closes.
                        oBrowse.ShowDialog();
                        if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    }
                }
            }
        }
        // convert to decimal
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            // TryParse overwrites output even on failure, so unparsable text such as DBNull's
            // empty string gives 0 rather than defaultvalue.
            decimal output = defaultvalue;
            // A null obj parses defaultvalue's own text, so defaultvalue is returned in that case.
            decimal.TryParse((obj != null) ? obj.ToString() : defaultvalue.ToString(), out output);
            return output;
        }

        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns the stored command with the parameters from Show, so a refresh cannot change
            // the criteria.
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (dsPoth3 == null || ds == null) return;
            DataRecord dataRecord = oBrowse.ActiveRecord;
            var index = 0;
            if (dataRecord != null) index = dataRecord.Index;

            // Tables past the new result count, such as dtFilter appended in Show, are carried
            // over from the old DataSet.
            int nTableCount = ds.Tables.Count;
            for (; nTableCount < dsPoth3.Tables.Count; nTableCount++)
            {
                var dt1 = dsPoth3.Tables[nTableCount];
                // A DataTable can belong to only one DataSet, so it is removed from the old one
                // before Add.
                dsPoth3.Tables.RemoveAt(nTableCount);
                ds.Tables.Add(dt1);
            }

            // Later handlers read dsPoth3, so they see the refreshed tables and F5 searches the
            // new details.
            dsPoth3 = ds;

            // Rebinding resets the grid, which is why the active index was saved first and the
            // summaries are rebuilt below.
            oBrowse.DataGrid.DataSource = dsPoth3.Tables[0].DefaultView;

            // Old summary definitions are cleared so totals are not added a second time on each
            // refresh.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            // The saved position is restored only when it still exists; a refresh returning fewer
            // rows leaves the default.
            if (index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];

            // Summary columns are refilled from table 2 of the refreshed data; this list holds
            // nine entries, ending at cp_nt.
            oBrowse.AddValueSummary(new[]
                                        {
                                            M_LAN == "V" ? "ten" : "ten2", "tien", "tien_nt", "tien0", "tien_nt0",
                                            "thue", "thue_nt", "cp", "cp_nt"
                                        },
                                    new[]
                                        {
                                            (M_LAN.Equals("V") ? "Tổng cộng:" : "Total:"),
                                            ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_tien"], 0).ToString(sIp_tien),
                                            ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_tien_nt"], 0).ToString(sIp_tien_nt),
                                            ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_tien0"], 0).ToString(sIp_tien),
                                            ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_tien_nt0"], 0).ToString(
                                                sIp_tien_nt),
                                            ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_thue"], 0).ToString(sIp_tien),
                                            ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_thue_nt"], 0).ToString(
                                                sIp_tien_nt),
                                            ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_cp"], 0).ToString(sIp_tien),
                                            ParseDecimal(dsPoth3.Tables[2].Rows[0]["t_cp_nt"], 0).ToString(sIp_tien_nt)
                                        }
                );
        }

        private void _browser_F5(object sender, EventArgs e)
        {
            // Only a real data row with a valid index can open details; header or summary records
            // are ignored.
            if (oBrowse.DataGrid.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                return;
            if (oBrowse.DataGrid.ActiveRecord.Index < 0) return;
            DataTable tbl = dsPoth3.Tables[1];
            var rv_current = (oBrowse.ActiveRecord.DataItem as DataRowView);
            // Rows with blank ma and null stt have no details and are skipped.
            if (rv_current["ma"].ToString().Trim() == "" && rv_current["stt"] == DBNull.Value)
                return;
            DataTable data = null;
            // Details are the table 1 rows with the same ma0 and ma1 as the selected row.
            var query =  tbl.Select("ma0='" + rv_current["ma0"] + "' and ma1='" + rv_current["ma1"] + "'");
            if (query.Any())
            {
                data = query.CopyToDataTable();
            }
            else
            {
                // With no match, an empty table with the same column names is built, so the detail
                // grid can still bind to the layout's columns.
                data = new DataTable();
                for (int i = 0; i < tbl.Columns.Count; i++)
                {
                    data.Columns.Add(tbl.Columns[i].ColumnName);
                }
                data.NewRow();
            }
            // mau holds the value stored in Show; 0 selects sFieldArrays[12].
            int loai_bc = int.Parse(dtFilter.Rows[0]["mau"].ToString());
            string fieldarray = sFieldArrays[12 + loai_bc];
            var view = data.DefaultView;
            // data.DefaultView returns the same view each time, so the sort set here applies to
            // the view handed to the browser.
            view.Sort = "ngay_ct, stt_ct_nkc, so_ct"; 
            var br = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, data.DefaultView, fieldarray);
            
            SysFunc.LoadIcon(br.frmBrw);
            br.frmBrw.EscToClose = true;

            // The Vietnamese title shows ma1 with ten1, the English one ma1 with ten2.
            if (M_LAN == "V")
                br.frmBrw.Title = string.Format("Chi tiết phát sinh của {0} - {1}", rv_current["ma1"].ToString().Trim(),
                                                rv_current["ten1"].ToString().Trim());
            else
                br.frmBrw.Title = string.Format("Details of {0} - {1}", rv_current["ma1"].ToString().Trim(),
                    rv_current["ten2"].ToString().Trim());

            br.frmBrw.Title = SysFunc.Cat_Dau(br.frmBrw.Title);
            br.frmBrw.ShowInTaskbar = false;
            br.frmBrw.LanguageID = "Poth3_3";
            br.ShowDialog();
        }

        /// <summary>
        /// SumFunction
        /// </summary>
        /// <param name="datatable"></param>
        /// <param name="columnname"></param>
        /// <param name="strKey"></param>
        /// <param name="valueKey"></param>
        /// <returns></returns>
        private decimal SumFunction(DataTable datatable, string columnname, string strKey, string valueKey)
        {
            // Sums columnname over rows where both key columns equal the given values; both
            // strings are ';'-separated and need at least two parts.
            decimal d = 0;
            string[] key = strKey.Split(';');
            string[] value = valueKey.Split(';');
            // With strKey "ma0;ma1" and valueKey "A;B", only rows with ma0 = A and ma1 = B count;
            // null amounts are skipped.
            var s = datatable.AsEnumerable()
                .Where(b => b.Field<string>(key[0]) == value[0] && b.Field<string>(key[1]) == value[1])
                .Sum(x => x.Field<decimal?>(columnname));
            if (s != null) d = ParseDecimal(s, 0);
            return d;
        }

        private void _browser_F7(object sender, EventArgs e)
        {
            DataTable dtb = null;
            var pre = new DataSet();
            // pre starts from a copy of table 0, or an empty clone with the same schema when there
            // are no rows.
            if (dsPoth3.Tables[0].Rows.Count > 0)
            {
                dtb = dsPoth3.Tables[0].Copy();
            }
            else
            {
                dtb = new DataTable();
                dtb = dsPoth3.Tables[0].Clone();
            }
            pre.Tables.Add(dtb);
            ReportManager report = null;
            // The report name follows mau: 0 gives POTH3, 1 POTH3A, 2 POTH3B.
            switch (dtFilter.Rows[0]["mau"].ToString())
            {
                case "0":
                    report = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), KindStyleReport, "POTH3");
                    break;
                case "1":
                    report = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), KindStyleReport, "POTH3A");
                    break;
                case "2":
                    report = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString(), KindStyleReport, "POTH3B");
                    break;
            }
            // pre is passed by reference, so the call may replace it; the code reads pre only
            // afterwards.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref pre);
            // Only rows with nonzero stt go to the report.
            var query = pre.Tables[0].Select("stt<>0");
            if (query.Any())
            {
                dtb = query.CopyToDataTable();
            }
            else
            {
                // With no such rows, an empty table with table 0's column names is still sent, so
                // the report gets its expected columns.
                dtb = new DataTable();
                for (int i = 0; i < dsPoth3.Tables[0].Columns.Count; i++)
                {
                    dtb.Columns.Add(dsPoth3.Tables[0].Columns[i].ColumnName);
                }
                dtb.NewRow();
            }
            var ds = new DataSet();
            ds.Tables.Add(dtb);
            // A copy is added because dtInfo would otherwise be tied to this DataSet, and a second
            // F7 would then fail to add it again.
            ds.Tables.Add(dtInfo.Copy());
            report.Preview(ds);
        }

        /// <summary>
        /// Static so the dialog can bind to it; it follows M_LAN.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                return M_LAN == "V" ? "Ngoại tệ" : "Fc";
            }
        }
        /// <summary>
        /// With Ma_nt0 left at VND and an English display, this gives "Report form VND/Fc".
        /// </summary>
        public static string ReportTypeCaption
        {
            get
            {
                return M_LAN == "V" ? "Mẫu " + Ma_nt0 + "/Ngoại tệ" : "Report form " + Ma_nt0 + "/Fc"; ;
            }
        }
        /// <summary>
        /// Grid summary that sums numeric values only for records whose ma cell is not blank after
        /// trimming.
        /// </summary>
        private class SumIfSummaryCalculator : SummaryCalculator
        {
            /// <summary>
            /// Running total; valid only between BeginCalculation and EndCalculation.
            /// </summary>
            private decimal nSum;

            #region SummaryCalculator Members

            public override String Description
            {
                get { return "Sum"; }
            }

            public override String DisplayName
            {
                get { return "Sum"; }
            }

            public override String Name
            {
                get { return "Sum"; }
            }

            /// <summary>
            /// A record that is not a DataRecord or lacks an ma cell throws here; blank ma rows are
            /// left out of the sum.
            /// </summary>
            public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
            {
                decimal val;
                string ma =
                    ((record as DataRecord).Cells["ma"].Value).ToString().Trim();
                if (ToDecimal(dataValue, out val, summaryResult, record) && ma.Length > 0)
                {
                    nSum += val;
                }

            }

            public override void BeginCalculation(SummaryResult summaryResult)
            {
                // Resetting here stops totals from a previous calculation leaking into the next.
                nSum = 0;
            }

            /// <summary>
            /// Offered only for numeric columns, after unwrapping nullable types.
            /// </summary>
            public override bool CanProcessDataType(Type dataType)
            {
                Type type = CoreUtilities.GetUnderlyingType(dataType);
                return Utilities.IsNumericType(type);
            }

            public override object EndCalculation(SummaryResult summaryResult)
            {
                return nSum;
            }

            #endregion SummaryCalculator Members

            #region IsNullOrEmpty

            /// <summary>
            /// Determines whether the specified value is either null or empty
            /// </summary>
            /// <param name="value">Object to examine</param>
            /// <returns>True if the specified value is null or it is a zero-length string.</returns>
            /// <remarks>
            /// <para>If value is DbNull.Value or an empty string, this method will return True. Otherwise it will return False.</para>
            /// </remarks>
            public bool IsNullOrEmpty(object value)
            {
                // DBNull counts as empty because database-bound cells hold DBNull rather than
                // null.
                if (null == value || DBNull.Value == value)
                    return true;

                string strValue = value as string; // more performant than calling ToString()
                if (null != strValue && 0 == strValue.Length)
                    return true;

                return false;
            }

            #endregion IsNullOrEmpty

            #region ToDecimal

            /// <summary>
            /// Returns true only when val ends up as a decimal; number is 0 on every false result.
            /// </summary>
            private bool ToDecimal(object val, out decimal number, SummaryResult summaryResult, Record record)
            {
                number = 0;

                // if we don't have a value then return a failure response
                if (IsNullOrEmpty(val))
                    return false;

                // if the value is double, float or decimal and it is NaN or Infinity
                // then return failure.
                if (!(val is decimal))
                {
                    if (val is Double)
                    {
                        if (Double.IsNaN((Double)val) || Double.IsInfinity((Double)val))
                            return false;
                    }
                    else if (val is Single)
                    {
                        if (Single.IsNaN((Single)val) || Single.IsInfinity((Single)val))
                            return false;
                    }

                    // Double and single NaN or infinity are rejected first, since decimal cannot
                    // represent them; other values are converted.
                    val = CoreUtilities.ConvertDataValue(val, typeof(decimal), null, null);
                }

                // A value is counted only when the conversion actually produced a decimal.
                if (val is decimal)
                {
                    number = (decimal)val;
                    return true;
                }
                return false;
            }
            #endregion ToDecimal
        }
    }
}

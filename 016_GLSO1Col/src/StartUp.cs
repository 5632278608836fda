/*
 * Run shows the filter dialog, whose OK calls CallReport. CallReport runs the stored procedure
 * named in CommandInfo. It puts the procedure's detail table and one-row balance table, with a
 * one-row info table, into the static DataSet dsGLSO1Col. The first call builds the
 * FormBrowseDynamic window, wires its F7, CTRL_R, CTRL_L and LoadTemplate events, shows it modally
 * and then ends the process. Those events call back into this class to rerun the query, reopen the
 * filter, refetch for new columns or print. All state is static, and the later paths rely on the
 * oBrowse and _Form set up by then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorlaNor.SM.FormBrowseDynamic;
using System.Windows;
using DalnoLio;
using SmReport4;
using GLSO1Col;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;

namespace GLSO1Col
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Loaded in Run; its bar/bar2, store_proc and rep_file columns give the title, the
        /// procedure name and the report file.
        /// </summary>
        public static DataRow CommandInfo = null;
        /// <summary>
        /// The filter form, whose controls CreateTableInfo and the browse handlers read directly,
        /// so it must outlive the browse window.
        /// </summary>
        private static FrmFilter _Form = null;
        /// <summary>
        /// Holds tableInfo, tabledk_tk_ck and tableDetail under these names; AddSummary finds the
        /// balances by name and Print passes the whole set.
        /// </summary>
        public static DataSet dsGLSO1Col = new DataSet();
        public static string Title = "";
        public static string Parameter { get; set; }
        private static LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic oBrowse = null;
        private static SqlCommand cmd = new SqlCommand();
        private static DataSet dstmp = new DataSet();

       
        static string[] LeastFields = "stt_rec,ma_ct".Split(',');

        /// <summary>
        /// The title comes from bar or bar2 depending on IsVie; ShowDialog blocks until the filter
        /// closes, then the process ends with code 0.
        /// </summary>
        public override void Run()
        {
            Namespace = "GLSO1Col";
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(Menu_Id);
            Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo[(IsVie) ? "bar" : "bar2"].ToString());
            _Form = new FrmFilter();
            _Form.Title = Title;
            _Form.ShowDialog();
            System.Environment.Exit(0);
        }
        /// <summary>
        /// Every value comes from a column DefaultValue: NewRow fills a new row with the defaults,
        /// so the empty row added last carries them all. ten_tk and ten_tk2 are read from the
        /// filter's txttk.RowResult, which must be set. A DBNull ngay_ms, as CTRL_R sends, leaves
        /// that column null.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, object ngay_ms)
        {
            DataTable tbinfo = new DataTable();
            tbinfo.TableName = "tableInfo";

            DataColumn dc = new DataColumn("M_MA_NT0", typeof(string));
            dc.DefaultValue = DalnoLio.StartupBase.M_MA_NT0;
            tbinfo.Columns.Add(dc);

            dc = new DataColumn("M_IP_TIEN", typeof(string));
            dc.DefaultValue = Sys.Option.M_IP_TIEN;
            tbinfo.Columns.Add(dc);

            dc = new DataColumn("M_IP_TIEN_NT", typeof(string));
            dc.DefaultValue = Sys.Option.M_IP_TIEN_NT;
            tbinfo.Columns.Add(dc);

            dc = new DataColumn("ngay_ct1", typeof(DateTime));
            dc.DefaultValue = tu_ngay;
            tbinfo.Columns.Add(dc);

            dc = new DataColumn("ngay_ct2", typeof(DateTime));
            dc.DefaultValue = den_ngay;
            tbinfo.Columns.Add(dc);

            dc = new DataColumn("tk", typeof(string));
            dc.DefaultValue = tk;
            tbinfo.Columns.Add(dc);

            dc = new DataColumn("ten_tk", typeof(string));
            dc.DefaultValue = _Form.txttk.RowResult["ten_tk"].ToString().Trim();
            tbinfo.Columns.Add(dc);

            dc = new DataColumn("ten_tk2", typeof(string));
            dc.DefaultValue = _Form.txttk.RowResult["ten_tk2"].ToString().Trim();
            tbinfo.Columns.Add(dc);

            dc = new DataColumn("ngay_ms", typeof(DateTime));
            dc.DefaultValue = ngay_ms;
            tbinfo.Columns.Add(dc);

            DataRow row = tbinfo.NewRow();
            tbinfo.Rows.Add(row);
            return tbinfo;
        }

        public static void CallReport(bool isFirstLoad, string tk, string ma_dvcs, string ten_tk, object tu_ngay, object den_ngay, object gop_tk, object ngay_ms, int isAddColNgay_sohd)
        {
            // The procedure name is placed in the EXEC text; every filter value travels as a
            // parameter.
            string proc = CommandInfo["store_proc"].ToString();
            try
            {
                DataTable tbDetail = null, tbDKTkState = null;
                if (isFirstLoad)
                {
                    oBrowse = new LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic("GLSO1Col.exe", "V_GLSO1Col");
                    // The arguments are positional, so their order must match the procedure's
                    // parameter list.
                    cmd = new SqlCommand("EXEC " + proc + " @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @Ma_dvcs,@add_sohd_ngay_hd, @SelectCol");
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    // Dates go as yyyyMMdd text, or as an empty string when the value prints as
                    // empty; day 5 of month 3 becomes the four-digit year followed by 0305.
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", tu_ngay);
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", den_ngay);
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@add_sohd_ngay_hd", SqlDbType.Int).Value = isAddColNgay_sohd;
                    cmd.Parameters.Add("@SelectCol", SqlDbType.VarChar).Value = FormBrowseDynamic.AddIfNotExist(oBrowse.SelectedFields, LeastFields);
                    dstmp = Sql.ExcuteReader(cmd);
                    // Result table 0 holds the detail rows and table 1 the balances read by
                    // AddSummary.
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        tbDetail = dstmp.Tables[0];
                        tbDKTkState = dstmp.Tables[1];
                        tbDetail.TableName = "tableDetail";
                        tbDKTkState.TableName = "tabledk_tk_ck";
                        // A DataTable can belong to only one DataSet, so both are detached from
                        // dstmp before being added to dsGLSO1Col.
                        dstmp.Tables.Clear();
                        dsGLSO1Col.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ngay_ms));
                        dsGLSO1Col.Tables.Add(tbDKTkState);
                        dsGLSO1Col.Tables.Add(tbDetail);
                        // The events are wired only here, because later calls reuse the same
                        // oBrowse.
                        oBrowse.F7 += oBrowse_F7;
                        oBrowse.CTRL_R += oBrowse_CTRL_R;
                        oBrowse.CTRL_L += oBrowse_CTRL_L;
                        oBrowse.LoadTemplate += oBrowse_LoadTemplate;

                        oBrowse.frmBrw.Title = Title
                            + (DalnoLio.StartupBase.M_LAN.Equals("V") ? ": Tk " : ": Account ")
                            + tk + " - " + ten_tk;
                        oBrowse.ObrowseView = tbDetail.DefaultView;

                        oBrowse.InitFormBrowse();
                    }
                }
                else
                {
                    // Stops when there is nothing to refresh, as when the first query returned no
                    // data set.
                    if (dsGLSO1Col == null || dstmp == null) return;
                    cmd = new SqlCommand("EXEC " + proc + " @tk, @ngay_ct1, @ngay_ct2, @gop_tk, @Ma_dvcs,@add_sohd_ngay_hd, @SelectCol");
                    cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", tu_ngay);
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", den_ngay);
                    cmd.Parameters.Add("@gop_tk", SqlDbType.Int).Value = gop_tk;
                    cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@add_sohd_ngay_hd", SqlDbType.Int).Value = isAddColNgay_sohd;
                    cmd.Parameters.Add("@SelectCol", SqlDbType.VarChar).Value = FormBrowseDynamic.AddIfNotExist(oBrowse.SelectedFields, LeastFields);
                    dstmp = Sql.ExcuteReader(cmd);
                    if (dstmp == null || dstmp.Tables.Count == 0) return;
                    tbDetail = dstmp.Tables[0];
                    tbDKTkState = dstmp.Tables[1];
                    tbDetail.TableName = "tableDetail";
                    tbDKTkState.TableName = "tabledk_tk_ck";
                    // Table names in a DataSet must be unique, so the old tables go before new
                    // ones with the same names are added.
                    dsGLSO1Col.Tables.Clear();
                    dstmp.Tables.Clear();
                    dsGLSO1Col.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ngay_ms));
                    dsGLSO1Col.Tables.Add(tbDKTkState);
                    dsGLSO1Col.Tables.Add(tbDetail);

                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;

                    oBrowse.frmBrw.Title = Title
                            + (DalnoLio.StartupBase.M_LAN.Equals("V") ? ": Tk " : ": Account ")
                            + tk + " - " + ten_tk;
                    oBrowse.SetActiveRecord();
                }

                // On every call, the checkbox value decides whether ngay_ct0 and so_ct0 are shown.
                if(isAddColNgay_sohd == 0)
                {
                    oBrowse.SetFieldVisibility("ngay_ct0", false);
                    oBrowse.SetFieldVisibility("so_ct0", false);
                }
                else
                {
                    oBrowse.SetFieldVisibility("ngay_ct0", true);
                    oBrowse.SetFieldVisibility("so_ct0", true);
                }

                AddSummary();
                // Only the first call opens the window. ShowDialog blocks until the user closes
                // it, and then the filter closes and the process ends. Later calls come from
                // inside the open window and just return.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GLSO1ColBrowse";
                    oBrowse.ShowDialog();
                    _Form.Close();
                    System.Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                // Failures in the query or the window setup are logged through
                // ErrorLog.CatchMessage and not rethrown.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            DataView tbview = oBrowse.frmBrw.oBrowse.DataSource as DataView;
            DataTable tb = tbview.Table;
            string strSelect = select;
            string[] array = strSelect.Split(new char[] { ',' });
            // This is set even when no query runs, so the stored cmd keeps the latest column list.
            cmd.Parameters["@SelectCol"].Value = FormBrowseDynamic.AddIfNotExist(strSelect, LeastFields);

            if (!array.All(a => tbview.Table.Columns.Contains(a)))
            {
                DataSet ds = Sql.ExcuteReader(cmd);
                if (ds == null || ds.Tables.Count == 0) return;
                tb = ds.Tables[0];
                DataTable tbDKTkState = ds.Tables[1];
                tb.TableName = "tableDetail";
                tbDKTkState.TableName = "tabledk_tk_ck";
                ds.Tables.Clear();
                // ds.Tables.Clear above detaches the new tables from ds; the old ones are removed
                // by name so the names stay unique.
                if (dsGLSO1Col.Tables.Contains(tb.TableName))
                    dsGLSO1Col.Tables.Remove(tb.TableName);
                if (dsGLSO1Col.Tables.Contains(tbDKTkState.TableName))
                    dsGLSO1Col.Tables.Remove(tbDKTkState.TableName);
                dsGLSO1Col.Tables.Add(tbDKTkState);
                dsGLSO1Col.Tables.Add(tb);
            }

            oBrowse.InitFormBrowse();
            oBrowse.ObrowseView = tb.DefaultView;
            AddSummary();
        }
        /// <summary>
        /// Rebuilds the grid footer from the first row of tabledk_tk_ck: opening balance, period
        /// totals, closing balance. Labels go under dien_giai, and amounts go under ps_no, ps_co,
        /// ps_no_nt and ps_co_nt. Old summary definitions are cleared first, so repeated calls do
        /// not stack rows.
        /// </summary>
        private static void AddSummary()
        {
            if (!dsGLSO1Col.Tables.Contains("tabledk_tk_ck")) return;
            var tab = dsGLSO1Col.Tables["tabledk_tk_ck"];

            (oBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions).Clear();
            string title_1 = (StartupBase.IsVie) ? "Số dư đầu kỳ:" : "Opening balance:";
            string title = (StartupBase.IsVie) ? "Tổng phát sinh trong kỳ:" : "Total arising amount:";
            string title_2 = (StartupBase.IsVie) ? "Số dư cuối kỳ:" : "Closing balance:";
            if (tab.Rows.Count > 0)
            {
                DataRow row = tab.Rows[0];
                decimal no_dk = Sys.Data.ToDec(row["no_dk"]),
                    co_dk = Sys.Data.ToDec(row["co_dk"]),
                no_dk_nt =Sys.Data.ToDec(row["no_dk_nt"]),
                    co_dk_nt = Sys.Data.ToDec(row["co_dk_nt"]);

                // A positive debit side picks the debit label, otherwise a positive credit side
                // picks the credit one. With no_dk 0 and co_dk 500 the opening label becomes the
                // credit one; with both 0 the generic label stays.
                if (no_dk > 0)
                    title_1 = (StartupBase.IsVie) ? "Số dư nợ đầu kỳ:" : "Opening debit balance:";
                else if (co_dk > 0)
                    title_1 = (StartupBase.IsVie) ? "Số dư có đầu kỳ:" : "Opening credit balance:";

                decimal no_ck =Sys.Data.ToDec(row["no_ck"]),
                    co_ck = Sys.Data.ToDec(row["co_ck"]),
                    no_ck_nt = Sys.Data.ToDec(row["no_ck_nt"]),
                    co_ck_nt =Sys.Data.ToDec(row["co_ck_nt"]);
                if (no_ck > 0)
                    title_2 = (StartupBase.IsVie) ? "Số dư nợ cuối kỳ:" : "Closing debit balance:";
                else if (co_ck > 0)
                    title_2 = (StartupBase.IsVie) ? "Số dư có cuối kỳ:" : "Closing credit balance:";

                decimal ps_no = Sys.Data.ToDec(row["ps_no"]),
                   ps_co =Sys.Data.ToDec(row["ps_co"]),
                   ps_no_nt =Sys.Data.ToDec(row["ps_no_nt"]),
                    ps_co_nt =Sys.Data.ToDec(row["ps_co_nt"]);
                // Amounts in the base columns use the M_IP_TIEN format and the _nt columns use
                // M_IP_TIEN_NT.
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co",
                    "ps_no_nt", "ps_co_nt" }, new string[] { title_1, no_dk.ToString(Sys.Option.M_IP_TIEN), co_dk.ToString(Sys.Option.M_IP_TIEN),
                        no_dk_nt.ToString(Sys.Option.M_IP_TIEN_NT), co_dk_nt.ToString(Sys.Option.M_IP_TIEN_NT)});
                // The middle row is built by SysFunc.oBrowseAddSummary from semicolon-joined pairs
                // such as ps_no;M_IP_TIEN, with fixed labels in place of title.
                LorlaNor.SysFunc.oBrowseAddSummary(oBrowse.DataGrid, new string[] { "dien_giai;dien_giai", "Tổng phát sinh trong kỳ:;Total arising amount:" }
                  , new string[] { "ps_no;M_IP_TIEN", "ps_co;M_IP_TIEN", "ps_no_nt;M_IP_TIEN_NT", "ps_co_nt;M_IP_TIEN_NT" });
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co",
                    "ps_no_nt", "ps_co_nt" }, new string[] { title_2, no_ck.ToString(Sys.Option.M_IP_TIEN), co_ck.ToString(Sys.Option.M_IP_TIEN),
                        no_ck_nt.ToString(Sys.Option.M_IP_TIEN_NT), co_ck_nt.ToString(Sys.Option.M_IP_TIEN_NT)});
            }
            else
            {
                // With no balance row, only the three labels are shown.
                oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { title_1 });
                oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { title });
                oBrowse.AddValueSummary(new string[] { "dien_giai" }, new string[] { title_2 });
            }

        }

        /// <summary>
        /// Reruns the report with the filter's current values without showing it; ngay_ms goes as
        /// DBNull, so tableInfo's ngay_ms is null after this refresh.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int add_ngay_sohd = 0;
            if(_Form.chk_addngay_sohd.IsChecked.GetValueOrDefault())
                add_ngay_sohd = 1;
            CallReport(false, _Form.txttk.Text.Trim(), _Form.txtMaDVCS.Text, _Form.tblten_tk.Text.Trim(),
                _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txtLoaibc.Value, DBNull.Value, add_ngay_sohd);
        }

        /// <summary>
        /// With isFirstLoad false, the filter's OK refreshes this window instead of building
        /// another.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            // Focus is set at Background priority so it runs after the form has been shown.
            _Form.Dispatcher.BeginInvoke(new Action(() =>
            {
                _Form.txttk.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);
            // Closing is cancelled and the form only hidden, so _Form stays usable for CTRL_R and
            // CreateTableInfo.
            _Form.Closing += delegate (object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        private static void oBrowse_F7(object sender, System.EventArgs e)
        {
            Print();
        }

        private static void Print()
        {
            // Loads the report file named by rep_file and previews all of dsGLSO1Col: info,
            // balances and detail.
            SmReport4.ReportManager oReport = new SmReport4.ReportManager(CommandInfo["rep_file"].ToString());

            oReport.Preview(dsGLSO1Col);

        }
    }
}

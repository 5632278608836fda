/*
 * Shows a parameter dialog for the current menu command and turns its choices into a grid of the
 * command's stored-procedure result, with print preview. The dialog is expected to call
 * CallGridReport. CallGridReport runs the procedure and keeps its first result table as summary
 * rows 0 to 2 and its second as the grid's detail rows. It also appends a one-row info table that
 * CreateTableInfo builds from those summary rows. All state is static and shared between the
 * dialog, the grid's key handlers and the report, so Run must fill commandInfo before anything
 * else reads it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using DalnoLio;
using LorlaNor;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using ARSO1C.Properties;
using System.Windows.Threading;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using System.Linq;
using SmReport4;

namespace ARSO1C
{
    /// <summary>
    /// Entry point for the command. The host calls Run, and everything afterwards flows through the
    /// static members below.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// The one grid window for the whole session. It is created on the first load and reused,
        /// and rebuilt in place, on each refresh.
        /// </summary>
        public static FormBrowse oBrowse;
        /// <summary>
        /// After a load this holds "tbtong" (three summary rows), "tbDetail" and "tableInfo".
        /// oBrowse_F7 passes it to the report.
        /// </summary>
        public static System.Data.DataSet dsReport = new System.Data.DataSet();
        /// <summary>
        /// Reused for every load; its parameters are cleared before being rebuilt so names are not
        /// added twice.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        private static SqlCommand cmd_detail = new SqlCommand();
        /// <summary>
        /// 1 selects the layout with only ps_no/ps_co, and 2 also shows the ps_no_nt/ps_co_nt
        /// columns. It stays -1 until the first CallGridReport.
        /// </summary>
        public static int kindStyleReport = -1;
        public static FrmLoc _frmLoc = null;
        /// <summary>
        /// Read by the Closing handler attached in oBrowse_CTRL_L. While false, closing the filter
        /// form only hides it; it is set true once the grid's modal dialog returns.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Row for Menu_Id. Its columns bar/bar2, store_proc, rep_file, parameter and the browse
        /// layouts drive titles, the query, the report file and the grid columns.
        /// </summary>
        public static System.Data.DataRow commandInfo;

        /// <summary>
        /// Last arguments passed to CallGridReport, kept so oBrowse_CTRL_R can re-run the same
        /// query without reopening the filter form.
        /// </summary>
        public static string g_ma_tk = string.Empty;
        public static string g_ma_kh = string.Empty;
        public static string g_chitiet = string.Empty;
        public static int g_goptk = 0;
        public static string g_ma_dvcs = string.Empty;
        public static string g_strFilter = string.Empty;
        /// <summary>
        /// Option strings used as .NET numeric format strings. For example, a value of "#,##0"
        /// makes totals format as "{0:#,##0}".
        /// </summary>
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0;
        public static DateTime g_ctTuNg;
        public static DateTime g_ctDenNg;

        /// <summary>
        /// Loads the number-format options and the command row, then opens the filter form modally.
        /// Any exception is handed to ErrorLog instead of escaping to the host.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "ARSO1C";
            try
            {
                // These must be loaded before any grid or summary is built, because every amount
                // is formatted with them.
                StartUp.M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                StartUp.M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                StartUp.M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

                // If no command row is found, the method ends without showing anything.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;

                    // The language flag "V" selects the bar column and any other value selects
                    // bar2; the same rule picks dien_giai versus dien_giai2 further down.
                    _frmLoc.Title = SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());

                    _frmLoc.ShowDialog();

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Loads the report and either opens the grid (isFirstLoad true) or rebuilds the open grid
        /// in place. ctTuNg and ctDenNg must be boxed DateTime values, since they are cast
        /// directly. chitiet must parse as an int, because fieldShow uses it to pick the browse
        /// layout.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, string ma_tk, string ma_kh, object ctTuNg,
            object ctDenNg, string chitiet, int gop_tk, string ma_dvcs, string filter, bool kindReport, int isAddColNgay_sohd)
        {
            g_ma_tk = ma_tk;
            g_ma_kh = ma_kh;
            g_ctTuNg = (DateTime)ctTuNg;
            g_ctDenNg = (DateTime)ctDenNg;
            g_chitiet = chitiet;
            g_goptk = gop_tk;
            g_ma_dvcs = ma_dvcs;
            g_strFilter = filter;


            // The first load creates the grid window and wires its key events. A later load only
            // swaps data, columns and summaries in the existing window.
            if (isFirstLoad)
            {
                if (cmd != null && cmd.Parameters.Count > 0)
                    cmd.Parameters.Clear();
                // The procedure name comes from the command row, while user values travel only as
                // named parameters. Dates are sent as yyyyMMdd text, eight digits with no
                // separators.
                cmd.CommandText = "Exec " + commandInfo["store_proc"]?.ToString() + " @ma_tk, @ma_kh, @ctTuNg, @ctDenNg, @chitiet, @Gop_tk, @ma_dvcs, @filter";
                cmd.Parameters.Add("@ma_tk", SqlDbType.Char).Value = ma_tk;
                cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = ma_kh;
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg));
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg));
                cmd.Parameters.Add("@chitiet", SqlDbType.Char, 5).Value = chitiet;
                cmd.Parameters.Add("@Gop_tk", SqlDbType.Char, 5).Value = gop_tk;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char, 5).Value = ma_dvcs;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = filter;
                // The result must contain at least two tables, and the first needs at least three
                // rows, because rows 0, 1 and 2 are read below and in CreateTableInfo.
                dsReport = SysObj.ExcuteReader(cmd);

                // The grid binds to this copy rather than to dsReport's own tbDetail, so grid
                // sorting or filtering does not alter the table the report receives.
                var dtDetail = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                dtDetail.TableName = "tbDetail";

                // This has to follow the query, because CreateTableInfo reads summary rows from
                // dsReport.Tables[0].
                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg).Copy());

                kindStyleReport = kindReport == true ? 1 : 2;   // chi tiết tk
                // The layout string is computed from kindStyleReport, so kindStyleReport has to be
                // set first.
                oBrowse = new FormBrowse(SysObj, dtDetail.DefaultView, fieldShow(kindStyleReport, int.Parse(chitiet), isAddColNgay_sohd));
                // These handlers are attached only once, on the first load; later loads reuse the
                // same window and keep them.
                oBrowse.F7 += oBrowse_F7;
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                if (M_LAN.Equals("V"))
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar"].ToString()) + ": Tk " + ma_tk + ", Khach hang " + ma_kh + " - " + FrmLoc.ten_kh;
                else
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString()) + ": Tk " + ma_tk + ", Customer " + ma_kh + " - " + FrmLoc.ten_kh2;
                oBrowse.SetRowColorByTag("ftag", "1");
            }
            else
            {
                // Refresh path: the same command text and parameters are built again from the
                // arguments.
                cmd.Parameters.Clear();

                cmd.CommandText = "Exec " + commandInfo["store_proc"]?.ToString() + " @ma_tk, @ma_kh, @ctTuNg, @ctDenNg, @chitiet, @Gop_tk, @ma_dvcs, @filter";
                cmd.Parameters.Add("@ma_tk", SqlDbType.Char).Value = ma_tk;
                cmd.Parameters.Add("@ma_kh", SqlDbType.Char).Value = ma_kh;
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg));
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg));
                cmd.Parameters.Add("@chitiet", SqlDbType.Char, 5).Value = chitiet;
                cmd.Parameters.Add("@Gop_tk", SqlDbType.Char, 5).Value = gop_tk;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char, 5).Value = ma_dvcs;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = filter;
                // The tables are emptied before the new result replaces the DataSet; the info
                // table is added again further down.
                dsReport.Tables.Clear();

                dsReport = SysObj.ExcuteReader(cmd);

                var dtDetail = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                dtDetail.TableName = "tbDetail";

                // Queued at background priority so the first record is activated after the grid
                // has processed the rebinding below. When there are no records, nothing is
                // selected.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (oBrowse.DataGrid.Records.Count > 0)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[0];
                }),
                    DispatcherPriority.Background);
                if (M_LAN.Equals("V"))
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar"].ToString()) + ": Tk " + ma_tk + ", Khach hang " + ma_kh + " - " + FrmLoc.ten_kh;
                else
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString()) + ": Tk " + ma_tk + ", Customer " + ma_kh + " - " + FrmLoc.ten_kh2;

                // Recomputed because the caller may switch between the two layouts on a refresh,
                // which changes the columns.
                kindStyleReport = kindReport == true ? 1 : 2;

                string fieldShowstr = fieldShow(kindStyleReport, int.Parse(chitiet), isAddColNgay_sohd);

                dsReport.Tables.Add(CreateTableInfo(ctTuNg, ctDenNg).Copy());

                // The old layout is removed and a new one built from fieldShowstr, so columns
                // added or dropped by the new kind or detail flag take effect before the data
                // source is set.
                oBrowse.DataGrid.FieldLayouts.Clear();

                FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fieldShowstr, dtDetail);
                oBrowse.DataGrid.FieldLayouts.Add(fl);

                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fieldShowstr);

                oBrowse.DataGrid.DataSource = dtDetail.DefaultView;

                // Existing summaries are cleared here because the block below adds them again on
                // every load; without this they would pile up on each refresh.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();

                oBrowse.SetActiveRecord();
            }

            // Builds three summary lines from the summary rows. Row 0 shows its label and amounts,
            // row 1's label is shown beside a sum of the grid's ps_no/ps_co, and row 2 shows its
            // label and amounts.
            if (kindStyleReport == 1)
            {
                // Each amount passes through DecimalTryParse, so a null or non-numeric cell is
                // shown as 0 in M_IP_TIEN format.
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { dsReport.Tables[0].Rows[0][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]).ToString(M_IP_TIEN) });

                // Only the label text of row 1 is taken from the data; the amounts on that line
                // come from the grid sum added next, not from row 1.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = dsReport.Tables[0].Rows[1][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(),
                    Calculator = new ValueSummaryCalculator()
                });

                // The sum covers whatever rows the grid currently holds.
                oBrowse.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + M_IP_TIEN + "}", SummaryCalculator.Sum);
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co" }, new string[] { dsReport.Tables[0].Rows[2][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co"]).ToString(M_IP_TIEN) });
            }
            else
            {
                // Kind 2 repeats the same three lines, adding foreign-currency columns formatted
                // with M_IP_TIEN_NT instead of M_IP_TIEN.
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { dsReport.Tables[0].Rows[0][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no_nt"]).ToString(M_IP_TIEN_NT), DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co_nt"]).ToString(M_IP_TIEN_NT) });

                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
                {
                    SourceFieldName = "dien_giai",
                    StringFormat = dsReport.Tables[0].Rows[1][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(),
                    Calculator = new ValueSummaryCalculator()
                });

                oBrowse.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + M_IP_TIEN + "}", SummaryCalculator.Sum);
                // Sums the foreign-currency columns separately so each set keeps its own format
                // string.
                oBrowse.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + M_IP_TIEN_NT + "}", SummaryCalculator.Sum);
                oBrowse.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" }, new string[] { dsReport.Tables[0].Rows[2][M_LAN.Equals("V") ? "dien_giai" : "dien_giai2"].ToString().Trim(), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co"]).ToString(M_IP_TIEN), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no_nt"]).ToString(M_IP_TIEN_NT), DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co_nt"]).ToString(M_IP_TIEN_NT) });
            }

            // ShowDialog blocks until the browse window closes, and only then is the filter form
            // closed, even after oBrowse_CTRL_L has attached its handler.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "ARSO1C_1";
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }



        }

        /// <summary>
        /// Never throws on bad input: null gives 0, and a failed parse leaves result at 0. A DBNull
        /// cell's ToString is the empty string, which also yields 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                Decimal.TryParse(value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// Print preview. The report gets the file named in rep_file, the current layout kind and
        /// the detail flag.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oReportViewer = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport, g_chitiet);
            // Empties tbtong before the copy from the grid. The balances the report uses are
            // already stored in the tableInfo row that CreateTableInfo built.
            dsReport.Tables[0].Clear();
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            oReportViewer.Preview(dsReport);

            // Runs after the preview so the filtering applied for printing is undone on tbDetail.
            LorlaNor.SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        /// <summary>
        /// Shows the hidden filter form again so the user can change criteria while the grid stays
        /// open.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            // Focus is set at background priority so it happens after the form has become visible
            // and laid out.
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtTk.IsFocus = true;
            }),
        DispatcherPriority.Background);
            // While the grid is open, closing the filter form is cancelled and the form is hidden
            // instead, so it can be shown again. Once browseClosed is true, the close goes ahead.
            _frmLoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };

        }

        /// <summary>
        /// Refresh with the stored criteria. Only the layout kind is read again, from the form's
        /// cbMau_bc value, which must be text that bool.Parse accepts ("True" or "False").
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool bChangeReport = true;    // chi tiet tk
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))    // nhom tk
                bChangeReport = false;
            int isAddColNgay_sohd = 0;
            // Passing 0 makes fieldShow drop the so_ct0 and ngay_ct0 columns on every refresh from
            // this handler.
            CallGridReport(false, g_ma_tk, g_ma_kh, g_ctTuNg, g_ctDenNg, g_chitiet, g_goptk, g_ma_dvcs, g_strFilter, bChangeReport, isAddColNgay_sohd);
        }

        /// <summary>
        /// Returns the grid column spec for a language, kind and detail flag. Any kindReport other
        /// than 1 or 2 returns an empty string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail, int isAddColNgay_sohd)
        {
            string fieldstring = string.Empty;
            string[] tmp = new string[2];

            DataRow rowParam = commandInfo;

            // A non-empty parameter value names another menu_id whose command row supplies the
            // browse layouts. If that row is not found, the current command row is used.
            if (!string.IsNullOrEmpty(commandInfo["parameter"].ToString().Trim()))
            {
                var cmdParam = new SqlCommand("SELECT * FROM command WHERE menu_id = @menu_id");
                cmdParam.Parameters.Add("@menu_id", SqlDbType.VarChar).Value = commandInfo["parameter"].ToString().Trim();
                var dsParam = SysObj.ExcuteReader(cmdParam);
                if (dsParam.Tables[0].Rows.Count > 0)
                    rowParam = dsParam.Tables[0].Rows[0];
            }

            switch (M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:

                            // The stored value holds two layouts separated by '|'. For example,
                            // "a:10;b:20|a:10;c:30" gives "a:10;b:20" when isDetail is 0 and
                            // "a:10;c:30" otherwise.
                            tmp = rowParam["Vbrowse1"].ToString().Split(new char[1] { '|' });
                            if (isDetail == 0)
                                fieldstring = tmp[0];
                            else
                                fieldstring = tmp[1];

                            break;
                        case 2:

                            tmp = rowParam["Vbrowse2"].ToString().Split(new char[1] { '|' });
                            if (isDetail == 0)
                                fieldstring = tmp[0];
                            else
                                fieldstring = tmp[1];
                            break;
                    }
                    break;
                default:

                    switch (kindReport)
                    {
                        case 1:
                            tmp = rowParam["Ebrowse1"].ToString().Split(new char[1] { '|' });
                            if (isDetail == 0)
                                fieldstring = tmp[0];
                            else
                                fieldstring = tmp[1];
                            break;
                        case 2:
                            tmp = rowParam["Ebrowse2"].ToString().Split(new char[1] { '|' });
                            if (isDetail == 0)
                                fieldstring = tmp[0];
                            else
                                fieldstring = tmp[1];
                            break;
                    }
                    break;
            }

            if (isAddColNgay_sohd.Equals(0))    // KO cần các cột so_ct0, ngay_ct0
            {
                // Entries are separated by ';' and only the text before the first ':' is compared.
                // For example, "ngay_ct:80;so_ct0:60;ps_no:100" becomes "ngay_ct:80;ps_no:100".
                var listFieldString = fieldstring.Split(';');
                string newString = string.Empty;
                foreach (string item in listFieldString)
                {
                    var tmpstr = item.Split(':');
                    if (!tmpstr[0].Equals("so_ct0") && !tmpstr[0].Equals("ngay_ct0"))
                        newString += (string.IsNullOrEmpty(newString) ? string.Empty : ";") + item;
                }
                fieldstring = newString;
            }
            return fieldstring;
        }
        public static System.Data.DataTable CreateTableInfo(object ctTuNg, object ctDenNg) //create table object
        {
            // The table's single row gets its values from column DefaultValue settings, which
            // DataTable.NewRow copies into the new row. Every column is therefore set before the
            // row is created.
            System.Data.DataTable dt = new System.Data.DataTable();

            dt.TableName = "tableInfo";

            // Both dates are printed as dd-MM-yyyy in this header text, while the two DateTime
            // columns below keep the raw values.
            string ngayInBaoCao = "TỪ NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctTuNg) + " ĐẾN NGÀY: " + string.Format("{0:dd-MM-yyyy}", (DateTime)ctDenNg);
            System.Data.DataColumn dataC = new System.Data.DataColumn("ctNgDenNg", typeof(string));
            dataC.DefaultValue = ngayInBaoCao;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ngay_ct1", typeof(DateTime));
            dataC.DefaultValue = (DateTime)ctTuNg;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ngay_ct2", typeof(DateTime));
            dataC.DefaultValue = (DateTime)ctDenNg;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("tk", typeof(string));
            dataC.DefaultValue = FrmLoc.tk;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("kh", typeof(string));
            dataC.DefaultValue = FrmLoc.kh;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ten_tk", typeof(string));
            dataC.DefaultValue = FrmLoc.ten_tk;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ten_tk2", typeof(string));
            dataC.DefaultValue = FrmLoc.ten_tk2;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ten_kh", typeof(string));
            dataC.DefaultValue = FrmLoc.ten_kh;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ten_kh2", typeof(string));
            dataC.DefaultValue = FrmLoc.ten_kh2;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("titlekhachhang", typeof(string));
            dataC.DefaultValue = FrmLoc.title_khachhang;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("titlekhachhang2", typeof(string));
            dataC.DefaultValue = FrmLoc.title_khachhang2;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("titletaikhoan", typeof(string));
            dataC.DefaultValue = FrmLoc.title_taikhoan;
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("titletaikhoan2", typeof(string));
            dataC.DefaultValue = FrmLoc.title_taikhoan2;
            dt.Columns.Add(dataC);

            // Summary row 0 feeds the ndu_dau_ky_* columns, row 2 the ndu_cuoi_ky_* columns, and
            // row 1 the tong_ps_* columns. The labels are trimmed and upper-cased.
            dataC = new System.Data.DataColumn("ten_so_du_dk", typeof(string));
            dataC.DefaultValue = dsReport.Tables[0].Rows[0]["dien_giai"].ToString().Trim().ToUpper();
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ten_so_du_dk2", typeof(string));
            dataC.DefaultValue = dsReport.Tables[0].Rows[0]["dien_giai2"].ToString().Trim().ToUpper();
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ndu_dau_ky_no", typeof(decimal));
            // Amounts are stored as absolute values, so -250 becomes 250 and the sign is lost in
            // tableInfo.
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no"]));
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ndu_dau_ky_co", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co"]));
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ndu_dau_ky_no_nt", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_no_nt"]));
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ndu_dau_ky_co_nt", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[0]["ps_co_nt"]));
            dt.Columns.Add(dataC);

            dataC = new System.Data.DataColumn("ten_so_du_ck", typeof(string));
            dataC.DefaultValue = dsReport.Tables[0].Rows[2]["dien_giai"].ToString().Trim().ToUpper();
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ten_so_du_ck2", typeof(string));
            dataC.DefaultValue = dsReport.Tables[0].Rows[2]["dien_giai2"].ToString().Trim().ToUpper();
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ndu_cuoi_ky_no", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no"]));
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ndu_cuoi_ky_co", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co"]));
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ndu_cuoi_ky_no_nt", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_no_nt"]));
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("ndu_cuoi_ky_co_nt", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[2]["ps_co_nt"]));
            dt.Columns.Add(dataC);

            dataC = new System.Data.DataColumn("tong_ps_no", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no"]));
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("tong_ps_co", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co"]));
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("tong_ps_no_nt", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_no_nt"]));
            dt.Columns.Add(dataC);
            dataC = new System.Data.DataColumn("tong_ps_co_nt", typeof(decimal));
            dataC.DefaultValue = Math.Abs(DecimalTryParse(dsReport.Tables[0].Rows[1]["ps_co_nt"]));
            dt.Columns.Add(dataC);

            // The row is added with all defaults applied, giving a one-row table that the caller
            // copies into dsReport.
            System.Data.DataRow dataR = dt.NewRow();
            dt.Rows.Add(dataR);

            return dt;
        }
    }
}

/*
 * Lets the user pick a tax period range and reporting unit in a filter dialog, runs the command's
 * stored procedure, and shows the result set in a browse grid whose hotkeys edit, reload,
 * refilter, recall, export and print it. Run calls Show, which must finish first: it fills
 * drCommandInfo, cmdQuery, dtFilter, dtInfo, dtZcglthuetk1TT80 and oBrowse, which every handler
 * later reads and replaces. Editing a row with F3 recomputes its tax, writes the amounts back to
 * the database, then re-sums the summary row and writes that as well. F7 builds a report data set
 * from the header info, the detail rows and a summed row.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using DalnoLio;
using SmErrorLib;
using SmLib4;
using SmLib4.SM.FormBrowse;
using SmReport4;
using TorriLix;
using System.Collections.Generic;
using System.Data;

namespace Zcglthuetk1TT80
{
    public class StartUp : StartupBase
    {
        public StartUp()
        {
        }

        /// <summary>
        /// Latest stored procedure result; its first table is the grid's data source and gets
        /// replaced on each reload.
        /// </summary>
        private static DataSet dsZcglthuetk1TT80;
        /// <summary>
        /// Command metadata row. It supplies browse templates, titles, stored procedure name and
        /// report file to every handler.
        /// </summary>
        private static DataRow drCommandInfo;
        private FormBrowse oBrowse;
        /// <summary>
        /// Selected layout from the filter dialog: 0 picks the Vbrowse1/Ebrowse1 template, any
        /// other value picks Vbrowse2/Ebrowse2.
        /// </summary>
        private int nmau_bc = 0;
        /// <summary>
        /// Single-row header table (dates, signer names, company details) passed to the report as
        /// its first table.
        /// </summary>
        private static DataTable dtInfo;
        public static DataTable dtZcglthuetk1TT80;
        private static SqlCommand cmdQuery;
        /// <summary>
        /// Chosen template split on '|'. Only the first piece is used as the grid layout.
        /// </summary>
        private static string[] sFieldArrays;
        internal static DateTime M_ngay_ct0;
        public static DateTime lanps;
        public static int Nam1, Ky1, Nam2, Ky2;
        /// <summary>
        /// Holds one row of int columns (periods, years, revision number, layout) that the filter
        /// dialog binds to and edits in place.
        /// </summary>
        private static DataTable dtFilter = new DataTable("Filter");
        public static int nLanbosung = 0;
        public static string Ip_gia, Ip_gia_nt, Ip_tien, Ip_tien_nt, Ip_sl;
        private static string M_MST = "";
        private static string M_DIA_CHI = "Liên hệ với Kestrelsoft để biết thêm chi tiết";
        private static string M_DIA_CHI2 = "Liên hệ với Kestrelsoft để biết thêm chi tiết";
        private static string M_TINH_THANH = "";
        private static string M_QUAN_HUYEN = "";
        private static string M_PHONE = "";
        private static string M_FAX = "";
        private static string M_EMAIL = "";
        public static string K_XML = "";
        /// <summary>
        /// Columns that UpdateSummaryRow totals from the detail rows into the summary row.
        /// </summary>
        public static List<string> monetaryCols = new List<string>() { "ds", "ds_nt", "thue", "thue_nt" };

        public override void Run()
        {
            // Namespace is set before Show so that base class code can resolve resources for this
            // module.
            Namespace = MethodBase.GetCurrentMethod().DeclaringType.Namespace;
            Show(Menu_Id);
        }

        public static string TemplateFields { get; set; }

        /// <summary>
        /// Nạp Browser
        /// </summary>
        /// <param name="id"></param>
        private void Show(string id)
        {
            // Loads the command's metadata row by menu id. Every later step reads its columns.
            drCommandInfo = SysFunc.GetCommandInfo(id);

            TemplateFields = drCommandInfo[IsVie ? "Vbrowse1": "Ebrowse1"].ToString();
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));

            var ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            var ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            // Company address and tax code come from the registration info of the current unit.
            // Phone, fax and email come from options.
            var ttRegInfo = Sys.RegInfo.LoadReginfo(SysObj.M_ma_dvcs.Trim());
            M_DIA_CHI = ttRegInfo.M_DIA_CHI;
            M_DIA_CHI2 = ttRegInfo.M_DIA_CHI2;
            M_MST = ttRegInfo.M_MA_THUE;
            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = SysObj.GetOption("M_PHONE").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();
            Ip_gia = (string)SysObj.GetOption("M_IP_GIA");
            Ip_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
            Ip_tien = (string)SysObj.GetOption("M_IP_TIEN");
            Ip_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
            Ip_sl = (string)SysObj.GetOption("M_IP_SL");

            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            // Untyped columns added by the second overload default to string.
            dtInfo = new DataTable("tblInfo");
            AddBulkColumns<DateTime>(dtInfo, "ngay_ct", "ngay_ctbd", "ngay_phatsinh");
            AddBulkColumns(dtInfo, "ten_gd", "ten_ktt", "bosunglan", "M_MST", "M_DIA_CHI", "M_DIA_CHI2",
                "M_TINH_THANH", "M_QUAN_HUYEN", "M_PHONE", "M_FAX", "M_EMAIL");

            dtFilter = new DataTable("Filter");
            AddBulkColumns<int>(dtFilter, "ky1", "nam1", "ky2", "nam2", "lanbosung", "mau_bc");

            // Both months default to 1. If the lookup or conversion below throws, they stay 1
            // because the exception is only logged.
            int m1 = 1, m2 = 1;
            var ngay_dk1 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            var ngay_dk2 = ngay_dk1;
            try
            {
                var vm1 = SysObj.GetSysVar("M_THANG1");
                var vm2 = SysObj.GetSysVar("M_THANG2");
                // An empty system variable falls back to the current month. A value that does not
                // convert throws, and the catch keeps the earlier defaults.
                m1 = vm1.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(vm1);
                m2 = vm2.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(vm2);
                ngay_dk1 = new DateTime(DateTime.Now.Year, m1, 1);
                ngay_dk2 = new DateTime(DateTime.Now.Year, m2, 1);
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

            // Seeds the one filter row with the two months, the current year for both, revision 0
            // and layout 1, in the column order declared above.
            dtFilter.Rows.Add(m1, DateTime.Now.Year, m2, DateTime.Now.Year, 0, 1);

            var dlg = new Glthuetk1nALoc
            {
                DataContext = dtFilter,
                Title = SysFunc.Cat_Dau(drCommandInfo[IsVie ? "bar" : "bar2"].ToString())
            };

            // Cancelling the filter closes the whole application, except inside ZalnoVel, where
            // only this browse is skipped.
            if (dlg.ShowDialog() == false)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return;
            }

            // Reads back the values the dialog edited in the bound filter row.
            Ky1 = (int)dtFilter.Rows[0]["ky1"]; Nam1 = (int)dtFilter.Rows[0]["nam2"];
            Ky2 = (int)dtFilter.Rows[0]["ky2"]; Nam2 = (int)dtFilter.Rows[0]["nam2"];
            nLanbosung = (int)dtFilter.Rows[0]["lanbosung"];

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());

            cmdQuery.CommandType = CommandType.StoredProcedure;
            // @ReCall starts empty. F5 later fills it with a list of tagged record numbers.
            cmdQuery.Parameters.Add("@ReCall", SqlDbType.VarChar).Value = "";
            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = dlg.txtMaDVCS.Text.Trim();
            // The advanced filter is only sent when it is non-empty and does not contain "1=1".
            // Otherwise the parameter is left out entirely.
            if (dlg.AdvanceFilter != null && dlg.AdvanceFilter.Length > 0 && dlg.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = dlg.AdvanceFilter;

            dsZcglthuetk1TT80 = Sql.ExcuteReader(cmdQuery);
            // With no result tables the browse is never shown, yet the application keeps running.
            if (dsZcglthuetk1TT80 == null || dsZcglthuetk1TT80.Tables.Count == 0) return;

            dtZcglthuetk1TT80 = dsZcglthuetk1TT80.Tables[0];
            // Adds the filter row to the result set. This works because dtFilter was just created
            // and belongs to no other DataSet; adding a table that already belongs to one throws.
            dsZcglthuetk1TT80.Tables.Add(dtFilter);

            // The header row gets the start of period 2 as ngay_ct and the start of period 1 as
            // both ngay_ctbd and ngay_phatsinh.
            var ngay1 = NgayTC.StartOfPeriod(Nam1, Ky1);
            var ngay2 = NgayTC.StartOfPeriod(Nam2, Ky2);
            dtInfo.Rows.Add(ngay2, ngay1, ngay1, ten_gd, ten_ktt, nLanbosung, M_MST, M_DIA_CHI, M_DIA_CHI2,
                M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL);

            nmau_bc = 0;
            // When the combo value does not parse, TryParse leaves 0, so the first template is
            // used.
            int.TryParse(dlg.cbmau_bc.Value.ToString(), out nmau_bc);
            if (StartupBase.M_LAN == "V")
                if (nmau_bc == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split('|');
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split('|');
            else
                if (nmau_bc == 0)
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split('|');
            else
                sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split('|');

            var temp = sFieldArrays[0];
            oBrowse = new FormBrowse(dtZcglthuetk1TT80.DefaultView, temp);
            oBrowse.F3 += oBrowse_F3;
            oBrowse.F4 += oBrowse_F4;
            oBrowse.F5 += oBrowse_F5;
            oBrowse.F7 += oBrowse_F7;
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.CTRL_L += OBrowse_CTRL_L;
            // The Loaded handler attaches bold styling for summary rows once the grid exists.
            oBrowse.DataGrid.Loaded += DataGrid_Loaded;
            // Hides the detail button and inserts an XML export button at toolbar position 2. The
            // item that was at position 2 moves to 3 and is relabelled, so this relies on the
            // toolbar's existing item order.
            var o = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            System.Diagnostics.Debug.WriteLine(o, "tbReport");
            if (o != null)
            {
                var toolbar = o as ToolBar;
                var btnDetail = toolbar.Items.Cast<ToolBarButton>().Where(x => x.Name == "btnDetail").ToArray();
                if (btnDetail.Length > 0)
                    btnDetail[0].Visibility = Visibility.Collapsed;
                var btnXmlE = new ToolBarButton
                {
                    BorderBrush = Brushes.Transparent,
                    Name = "btnF4",
                    Text = "Xuất XML",
                    Text2 = "Export XML",
                    ToolTip = "F4",
                    ImagePath = "Images\\AddNew.png"
                };
                btnXmlE.Click += ExportXml_Click;
                toolbar.Items.Insert(2, btnXmlE);
                (toolbar.Items[3] as ToolBarButton).Text = "Tính";
                (toolbar.Items[3] as ToolBarButton).Text2 = "Edit";
            }
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo[IsVie ? "bar" : "bar2"].ToString().Trim());
            oBrowse.frmBrw.LanguageID = "Zcglthuetk1TT80Browse";
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Adds one column of type T for each name, in the order given, which fixes the positional
        /// order used by Rows.Add.
        /// </summary>
        private void AddBulkColumns<T>(DataTable dt, params string[] columns)
        {
            foreach (var c in columns)
            {
                dt.Columns.Add(c, typeof(T));
            }
        }

        private void AddBulkColumns(DataTable dt, params string[] columns)
        {
            foreach (var c in columns)
            {
                dt.Columns.Add(c);
            }
        }

        /// <summary>
        /// Reopens the filter dialog on the same filter row, then rebuilds the grid's field layout
        /// for the chosen template and reloads the data. Cancelling leaves the grid unchanged,
        /// although the bound filter row may already hold the edited values.
        /// </summary>
        private void OBrowse_CTRL_L(object sender, EventArgs e)
        {
            var dlg = new Glthuetk1nALoc
            {
                DataContext = dtFilter,
                Title = SysFunc.Cat_Dau(drCommandInfo[IsVie ? "bar" : "bar2"].ToString())
            };

            if (dlg.ShowDialog() == false) return;

            Ky1 = (int)dtFilter.Rows[0]["ky1"]; Nam1 = (int)dtFilter.Rows[0]["nam2"];
            Ky2 = (int)dtFilter.Rows[0]["ky2"]; Nam2 = (int)dtFilter.Rows[0]["nam2"];
            nLanbosung = (int)dtFilter.Rows[0]["lanbosung"];
            dlg.Close();

            var ngay1 = NgayTC.StartOfPeriod(Nam1, Ky1);
            var ngay2 = NgayTC.StartOfPeriod(Nam2, Ky2);

            var ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            var ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            // Replaces the single header row so the report uses the new period dates.
            dtInfo.Rows.Clear();
            dtInfo.Rows.Add(ngay2, ngay1, ngay1, ten_gd, ten_ktt, nLanbosung, M_MST, M_DIA_CHI, M_DIA_CHI2, M_TINH_THANH, M_QUAN_HUYEN, M_PHONE, M_FAX, M_EMAIL);

            nmau_bc = 0;
            int.TryParse(dlg.cbmau_bc.Value.ToString(), out nmau_bc);
            if (StartupBase.M_LAN == "V")
                if (nmau_bc == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split('|');
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split('|');
            else
            if (nmau_bc == 0)
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split('|');
            else
                sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split('|');

            var temp = sFieldArrays[0];
            // Old summaries and layouts are cleared before the new template's layout and sum
            // fields are built, so columns from the previous template do not remain.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.DataGrid.FieldLayouts.Clear();
            var oFieldLayout = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, temp, dtZcglthuetk1TT80);
            oBrowse.DataGrid.FieldLayouts.Add(oFieldLayout);
            SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, temp);

            // GetData rebuilds cmdQuery from the new periods, so later Ctrl+R and F5 reuse this
            // query.
            oBrowse.DataGrid.DataSource = GetData(dlg.txtMaDVCS.Text.Trim(), dlg.AdvanceFilter).DefaultView;

            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// Rebuilds cmdQuery with the current static periods and the given unit and filter, then
        /// runs it. It returns the first result table and also stores it in the shared fields.
        /// </summary>
        public DataTable GetData(string maDvcs, string advFilter)
        {
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());

            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@ReCall", SqlDbType.VarChar).Value = "";
            cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
            cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
            cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
            cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
            cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = maDvcs;
            if (advFilter != null && advFilter.Length > 0 && advFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = advFilter;

            dsZcglthuetk1TT80 = Sql.ExcuteReader(cmdQuery);
            if (dsZcglthuetk1TT80 == null || dsZcglthuetk1TT80.Tables.Count == 0)
            {
                // An empty reload closes the application unless it runs inside ZalnoVel. Inside
                // ZalnoVel the grid gets an empty table instead.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown(0);
                return new DataTable();
            }

            dtZcglthuetk1TT80 = dsZcglthuetk1TT80.Tables[0];
            return dtZcglthuetk1TT80;
        }

        /// <summary>
        /// Reruns the last query and rebinds the grid. It tries to keep the same row index active;
        /// if the new result has fewer rows, the selection is left to the grid.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var row = 0;
            if (oBrowse.DataGrid.ActiveRecord != null)
                row = oBrowse.DataGrid.ActiveRecord.Index;

            var ds = Sql.ExcuteReader(cmdQuery);
            // A null result leaves the current data in place. A result with no tables would throw
            // at Tables[0].
            if (ds == null) return;

            dsZcglthuetk1TT80 = ds;
            dtZcglthuetk1TT80 = dsZcglthuetk1TT80.Tables[0];
            oBrowse.DataGrid.DataSource = dtZcglthuetk1TT80.DefaultView;
            if (row < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[row];
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// The toolbar export button shares the F4 handler. The null sender and args are not used
        /// there.
        /// </summary>
        private void ExportXml_Click(object sender, RoutedEventArgs e) => oBrowse_F4(null, null);

        /// <summary>
        /// Opens the export dialog modally and does nothing with its result.
        /// </summary>
        private void oBrowse_F4(object sender, EventArgs e)
        {
            var dlg = new Glthuetk1nAF4
            {
                Title = SysFunc.Cat_Dau(drCommandInfo[IsVie ? "Bar" : "Bar2"].ToString().Trim())
            };

            dlg.ShowDialog();
        }

        /// <summary>
        /// On each change of records in view, every data record whose row is a summary row is shown
        /// bold and all others normal. Presenters are recycled, so non-summary rows must be reset
        /// explicitly.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (var i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        var recordPresenter = RecordPresenter.FromRecord(record);
                        if (recordPresenter != null && record.RecordType == RecordType.DataRecord)
                        {
                            if (IsSummaryRow((record.DataItem as DataRowView).Row))
                            {
                                recordPresenter.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                recordPresenter.FontWeight = FontWeights.Normal;
                            }
                        }
                    }
                }
            };
            // Unhooks itself so a later Loaded event does not stack another RecordsInViewChanged
            // handler.
            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Edits a copy of the active row in a dialog. Summary rows cannot be edited. Cancelling
        /// leaves the grid row untouched because only the cloned table was bound.
        /// </summary>
        private void oBrowse_F3(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;

            var dataRecord = oBrowse.ActiveRecord;
            var dataRow = (dataRecord.DataItem as DataRowView).Row;
            if (IsSummaryRow(dataRow))
                return;
            var tbEdit = dtZcglthuetk1TT80.Clone();
            tbEdit.Rows.Add((dataRecord.DataItem as DataRowView).Row.ItemArray);

            var dlg = new Glthuetk1nAF3
            {
                DataContext = tbEdit
            };
            if (StartupBase.M_LAN != "V")
            {
                dlg.Title = "Edit";
            }
            if (dlg.ShowDialog() == false) return;
            // Recomputes and saves the tax before the values are copied back into the grid row.
            // The summary is then re-totalled from the updated details.
            UpdateTax(tbEdit.Rows[0]);
            (dataRecord.DataItem as DataRowView).Row.ItemArray = tbEdit.Rows[0].ItemArray;
            UpdateSummaryRow();
        }

        /// <summary>
        /// A row counts as a summary row when its stt column, trimmed, equals "3". Editing, bolding
        /// and tax recomputation all depend on this test.
        /// </summary>
        private bool IsSummaryRow(DataRow r) => r["stt"].ToString().Trim() == "3";

        /// <summary>
        /// Detail rows are those with a non-blank ma_nhs. Each monetary column of the summary row
        /// becomes their sum; for example, ds values 100 and 200 give 300. The summary is then
        /// saved through UpdateTax, which does not recompute tax for it.
        /// </summary>
        private void UpdateSummaryRow()
        {
            var dataView = oBrowse.DataGrid.DataSource as DataView;
            var details = dataView.Cast<DataRowView>().Where(x => x["ma_nhs"].ToString().Trim() != "").ToArray();
            var summary = dataView.Cast<DataRowView>().Where(x => x["stt"].ToString().Trim() == "3").FirstOrDefault();
            // Without a summary row nothing is totalled or saved.
            if (summary == null) return;

            foreach (string col in monetaryCols)
            {
                // TryToDec converts each cell. Blank or DBNull cells are not filtered out here.
                summary[col] = details.Sum(x => Sys.Data.TryToDec(x[col]));
            }
            UpdateTax(summary.Row);
        }

        /// <summary>
        /// Recomputes thue and thue_nt for a detail row from ds, ds_nt and thue_suat, rounding with
        /// the configured price precisions. It then updates the matching database row, keyed by
        /// period 2's year and period together with stt.
        /// </summary>
        private void UpdateTax(DataRow dataRow)
        {
            var ci = Thread.CurrentThread.CurrentCulture;
            // Switches to en-US so decimal.TryParse in GetThue reads '.' as the decimal separator.
            // The finally block restores the caller's culture even if the update throws.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            try
            {

            var stt = dataRow["stt"];
            object tax_nt, ds = dataRow["ds"];
            var ds_nt = dataRow["ds_nt"];
            var tax_suat = dataRow["thue_suat"];
            object tax = dataRow["thue"], tax_nt1 = dataRow["thue_nt"];
            if (!IsSummaryRow(dataRow))
            {
                // With no sales amount, zeros are sent to the database, but the row's own thue and
                // thue_nt are not changed.
                if (ds == null || ds is DBNull)
                {
                    ds = 0;
                    tax = 0;
                }
                else
                {
                    // For example, ds 1,500,000 at rate 10 gives 150,000, which is then rounded to
                    // M_ROUND_GIA places.
                    tax = SysFunc.Round(GetThue(ds, tax_suat), Sys.Var.M_ROUND_GIA);
                    tax_nt1 = SysFunc.Round(GetThue(ds_nt, tax_suat), Sys.Var.M_ROUND_GIA_NT);
                    dataRow["thue"] = tax;
                    dataRow["thue_nt"] = tax_nt1;
                }
            }
            // Summary rows skip the recalculation and save their existing totals as they are.
            var query = "update Ctthuetk3tt80 " + "set ds = @ds, thue = @thue, ds_nt = @ds_nt, thue_nt = @thue_nt "
                     + "where nam = @nam and ky = @ky and stt = @stt";
            Debug.WriteLine(query);

            var cmdUpdate = new SqlCommand(query);
            cmdUpdate.Parameters.AddWithValue("@ds", ds ?? DBNull.Value);
            cmdUpdate.Parameters.AddWithValue("@thue", tax ?? DBNull.Value);
            cmdUpdate.Parameters.AddWithValue("@ds_nt", ds_nt ?? DBNull.Value);
            cmdUpdate.Parameters.AddWithValue("@thue_nt", tax_nt1 ?? DBNull.Value);
            cmdUpdate.Parameters.AddWithValue("@nam", Nam2);
            cmdUpdate.Parameters.AddWithValue("@ky", Ky2);
            cmdUpdate.Parameters.AddWithValue("@stt", stt ?? DBNull.Value);
            Sql.ExcuteNonQuery(cmdUpdate);
            }
            finally
            {
            Thread.CurrentThread.CurrentCulture = ci;
            }
        }

        /// <summary>
        /// Tax is the sales amount times the rate as a percent. For example, ds 1,500,000 at
        /// thue_suat 10 gives 150,000. A value that does not read as a number, such as an empty
        /// DBNull, counts as 0.
        /// </summary>
        private decimal GetThue(object ds, object thue_suat)
        {
            decimal nDs, nSuat;
            decimal.TryParse(ds.ToString(), out nDs);
            decimal.TryParse(thue_suat.ToString(), out nSuat);
            return nDs * nSuat / 100m;
        }

        /// <summary>
        /// Builds the report data set: a copy of the header row, the detail rows and one summed
        /// row. The browse grid's filtered rows are then added as TableTT156 before previewing.
        /// </summary>
        private void oBrowse_F7(object sender, EventArgs e)
        {
            var report = new ReportManager(drCommandInfo["rep_file"].ToString());
            var ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            var tbDetails = GetDetailsTable(dtZcglthuetk1TT80);
            ds.Tables.Add(tbDetails);
            ds.Tables.Add(GetSummaryTable(dtZcglthuetk1TT80, tbDetails));
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref ds, "TableTT156");
            report.Preview(ds);
        }

        /// <summary>
        /// Copies the shown result table and drops its last row. The src argument is not read.
        /// </summary>
        private DataTable GetDetailsTable(DataTable src)
        {
            var dt = dtZcglthuetk1TT80.Copy();
            var rowCount = dt.Rows.Count;
            if (rowCount > 0) dt.Rows.RemoveAt(rowCount - 1);
            return dt;
        }

        /// <summary>
        /// Produces one row in a table named tbSum. Each decimal column holds the sum of that
        /// column over the detail table; every other column stays empty.
        /// </summary>
        private DataTable GetSummaryTable(DataTable src, DataTable tbDetails)
        {
            // Returns an empty table when there is no source data, so the report still receives a
            // third table.
            if (src == null || src.Rows.Count == 0) return new DataTable();

            var dt = src.Clone();
            dt.TableName = "tbSum";
            var row = dt.NewRow();
            foreach (DataColumn col in row.Table.Columns)
            {
                if (col.DataType != typeof(decimal))
                    continue;
                row[col.ColumnName] = tbDetails.AsEnumerable().Sum(r => r.Field<decimal>(col.ColumnName));
            }
            dt.Rows.Add(row);
            return dt;
        }

        private void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            var activeRecord = oBrowse.DataGrid.ActiveRecord != null ? oBrowse.DataGrid.ActiveRecord.Index : 0;
            var selexcludedRows = dtZcglthuetk1TT80.Select("tag = true");
            if (!selexcludedRows.Any())
            {
                if (oBrowse.DataGrid.Records.Count > 0)
                    oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
            }
            else
            {
                var viewString = "";
                // Each recno is cast to long and formatted to three digits, with a leading comma
                // that is stripped below. For example, recno 5 and 12 give "005,012".
                foreach (var item in selexcludedRows)
                    viewString += "," + ((long)item["recno"]).ToString("000");
                viewString = viewString.Substring(1);
                Debug.WriteLine(viewString);
                // Sets the value on the shared command, so later Ctrl+R reloads send the same
                // list.
                cmdQuery.Parameters["@ReCall"].Value = viewString;
                var ds = Sql.ExcuteReader(cmdQuery);
                // When the rerun returns nothing, the grid keeps its data and only the selection
                // moves.
                if (dsZcglthuetk1TT80 == null || ds == null)
                {
                    if (oBrowse.DataGrid.Records.Count > 0)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                }
                else
                {
                    dsZcglthuetk1TT80 = ds;
                    dtZcglthuetk1TT80 = dsZcglthuetk1TT80.Tables[0];
                    oBrowse.DataGrid.DataSource = dtZcglthuetk1TT80.DefaultView;
                    if (oBrowse.DataGrid.Records.Count > 0)
                        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                    // Summary definitions are cleared and rebuilt for the new data source.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
            }
        }


    }
}

/*
 * Shows a lot-based browse report: a filter form collects the date, view type and filter, and
 * `CallGridVoucher` runs the stored procedure named in the menu's command info and shows its first
 * result table in a `FormBrowse` grid. Everything is kept in static fields, so `Run` must set
 * `commandInfo` and `frmLoc` before any grid call. The second result table supplies one pair of
 * columns per lot. The grid's keys then refresh the data (Ctrl+R), reopen the filter form (Ctrl+L)
 * and preview the printed report (F7). Clicks on the `ma` cell drill down by item and lot.
 */
using System.Data;
using System;
using System.Windows;
using DalnoLio;
using SmErrorLib;
using System.Windows.Threading;
using System.Windows.Documents;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Windows.Media;
using System.Data.Common;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using System.Linq;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using System.Windows.Input;
using SmReport4;


namespace INSOLOTSD3
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the last stored-procedure result: table 0 is the grid detail, table 1 lists the
        /// lots used to build columns, and `tbInfo` is added after them for the report.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// One-column table named "DateTime" whose single row carries `ngay` into the report data
        /// set.
        /// </summary>
        public static DataTable tbInfo = new DataTable();
        public static FrmLoc frmLoc;
        public static int kindStyleReport = 0;
        public static string tableList = "v_ct70";
        /// <summary>
        /// Stays empty when `SysObj.DmdvcsInfo` has no rows.
        /// </summary>
        public static string M_MA_DVCS = "";
    
        public static FormBrowse oBrowse;
        public static DataRow commandInfo;
        /// <summary>
        /// Shared by the first load. A refresh replaces it with a fresh command, so parameters are
        /// not added twice.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// A copy of result table 0, used as the grid's data source.
        /// </summary>
        public static DataTable tbDetail = null;
        public static string ngay;
        public override void Run()
        {
            Namespace = "INSOLOTSD3";
            try
            {
                if (SysObj.DmdvcsInfo.Rows.Count > 0)
                    M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString();
                // Every later method reads this row's `store_proc`, browse-layout, title and
                // `rep_file` columns. Without a row for `Menu_Id`, no form opens.
                commandInfo = SysFunc.GetCommandInfo(Menu_Id);
                if (commandInfo != null)
                {
                    frmLoc = new FrmLoc();
                    // The title comes from column `bar` when the language is "V", otherwise from
                    // `bar2`.
                    frmLoc.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    frmLoc.ShowDialog();
                }


            }
            catch (Exception ex)
            {
                // Any exception while starting is passed to the error log instead of propagating.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Loads report data. On the first load it also builds and shows the browse window modally;
        /// later calls rebind the existing grid in place. `EndDate` must be a boxed `DateTime`, or
        /// the cast throws.
        /// </summary>
        public static void CallGridVoucher(bool isFirstLoad, object EndDate, string strFilter, int kieu_xem)
        {

            if (isFirstLoad)
            {

                // The procedure name is joined into the text, while filter, dates and view type go
                // as parameters.
                cmd.CommandText = " exec " + commandInfo["store_proc"].ToString() + " @advfilter, @ngay_ct2, @ngay_ct0, @Type";
                cmd.Parameters.Add("@advfilter", SqlDbType.NVarChar).Value = strFilter;
                // Dates are sent as eight-digit year-month-day strings.
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char, 16).Value = string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@ngay_ct0", SqlDbType.Char, 16).Value = string.Format("{0:yyyyMMdd}", DalnoLio.Sys.Var.M_NGAY_KY1);
                cmd.Parameters.Add("@Type", SqlDbType.Char).Value = kieu_xem;
                dsReport = Sql.ExcuteReader(cmd);

                // The table is renamed before it is copied so that `tbDetail` inherits the name
                // "tbDetail".
                dsReport.Tables[0].TableName = "tbDetail";
                tbDetail = dsReport.Tables[0].Copy();
                tbInfo.Columns.Add("DateTime");

                tbInfo.Rows.Add(new object[]
                 {
                    ngay
                 });
                tbInfo.TableName = "tbInfo";
                // The table itself is added here. A refresh adds a copy, because a DataTable
                // already inside one DataSet cannot be added to another.
                dsReport.Tables.Add(tbInfo);
                // Must run after `dsReport` is filled, because the layout string is built from
                // table 1.
                string str = GetStringBrowse(kieu_xem);
                oBrowse = new FormBrowse(tbDetail.DefaultView, str);
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                oBrowse.frmBrw.oBrowse.FieldLayoutInitialized += oBrowse_FieldLayoutInitialized;
                oBrowse.frmBrw.oBrowse.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(GrdBrowse_PreviewMouseLeftButtonDown);
                // Registers `DrillDown` for clicks on link cells.
                DrillDownFunc.Registry(new DrillDownHandler(DrillDown));
                BrowseHelper.SetFieldVcno("ma");
                // View type 2 colours the rows whose `tag` is "0".
                if (kieu_xem == 2)
                    oBrowse.SetRowColorByTag("tag", "0");
            }

            else
            {
                // New command, so the parameters from the previous call are not added again.
                cmd = new SqlCommand();
                cmd.CommandText = " exec " + commandInfo["store_proc"].ToString() + " @advfilter, @ngay_ct2, @ngay_ct0, @Type";
                cmd.Parameters.Add("@advfilter", SqlDbType.NVarChar).Value = strFilter;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char, 16).Value = string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@ngay_ct0", SqlDbType.Char, 16).Value = string.Format("{0:yyyyMMdd}", DalnoLio.Sys.Var.M_NGAY_KY1);
                cmd.Parameters.Add("@Type", SqlDbType.Char).Value = kieu_xem;
                dsReport = Sql.ExcuteReader(cmd);
                tbDetail = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbDetail";
                // The copy is taken before the rename here, so it is named explicitly.
                tbDetail.TableName = "tbDetail";
                tbInfo.Rows.Clear();
                tbInfo.Rows.Add(new object[] { ngay });
                dsReport.Tables.Add(tbInfo.Copy());

                string strBrowse = GetStringBrowse(kieu_xem);
                // The layout is rebuilt because the lot columns depend on the rows now in table 1.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout mainLayout = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, strBrowse, tbDetail);
                oBrowse.DataGrid.FieldLayouts.Add(mainLayout);
                oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, strBrowse);
                
                oBrowse.SetActiveRecord();
                oBrowse.RemoveSetRowColor();
                if (kieu_xem == 2)
                    oBrowse.SetRowColorByTag("tag", "0");
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button).IsEnabled = false;
            }
            // `ShowDialog` blocks until the browse window closes, and only then is the filter form
            // closed.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "Inlotsd3_brw";
                oBrowse.ShowDialog();
                frmLoc.Close();
            }
        }
        /// <summary>
        /// Swallows left clicks on data rows whose `tag` is "0", so the grid does not react to
        /// them. The filter row and rows without a `tag` column are left alone.
        /// </summary>
        private static void GrdBrowse_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var cell = (CellValuePresenter)BrowseHelper.FindAncestor(e.OriginalSource as DependencyObject);

            if (cell == null || cell.Record is FilterRecord)
                return;

            DataRecord record = cell.Record;

            if (record == null)
                return;

            var drView = record.DataItem as DataRowView;
            if (drView == null)
                return;

            if (drView.Row.Table.Columns.Contains("tag") && drView["tag"].ToString().Trim() == "0")
                e.Handled = true;
        }
        /// <summary>
        /// Styles the `ma` column only when drill-down type is "1" and the grid allows drill-down.
        /// The style is decided per editor as each one loads.
        /// </summary>
        private static void oBrowse_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            if (grid == null)
                return;
            if (BrowseHelper.DrillDownType != "1" || !grid.AllowDrillDown)
                return;

            Field maField = null;
            if (grid.FieldLayouts[0].Fields.Any(x => x.Name == "ma"))
                maField = grid.FieldLayouts[0].Fields["ma"];
            if (maField == null)
                return;

            Style cellStyle = new Style(typeof(XamTextEditor));
            // Runs for each loaded cell editor. Rows with `tag` "0" get green text (RGB 0,128,64)
            // and no link. Other rows, and all rows when there is no `tag` column, get the link
            // style.
            cellStyle.Setters.Add(new EventSetter(XamTextEditor.LoadedEvent, new RoutedEventHandler((s, ev) =>
            {
                var editor = s as XamTextEditor;
                if (editor == null)
                    return;

                if (!(editor.DataContext != null 
                    && editor.DataContext is DataRecord) 
                    || (editor.DataContext as DataRecord).DataItem as DataRowView == null)
                 return;

                DataRowView drView = (editor.DataContext as DataRecord).DataItem as DataRowView;

                if (drView.Row.Table.Columns.Contains("tag"))
                {
                    string tagValue = ((editor.DataContext as DataRecord).DataItem as DataRowView)["tag"].ToString().Trim();
                    if (tagValue == "0")
                        editor.Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 128, 64));
                    else
                    {
                        Style style = BrowseHelper.GetLinkPadCellStyle(maField.Name);
                        editor.Style = style;
                    }
                }
                else
                {
                    Style style = BrowseHelper.GetLinkPadCellStyle(maField.Name);
                    editor.Style = style;
                }
                
            })));

            maField.Settings.EditorStyle = cellStyle;
        }

        /// <summary>
        /// Only the `ma` field is handled. Its value and `ma_vt` are joined as "ma_vt;ma" and
        /// passed with "lot_nbr", e.g. `ma_vt` "VT01" and `ma` "L05" give "VT01;L05".
        /// </summary>
        private static void DrillDown(object sender, DrillDownArgs e)
        {
            switch (e.Field.Name)
            {
                case "ma":
                    DataRowView drView = e.Record.DataItem as DataRowView;
                    string so_lot, ma_vt;
                    so_lot = drView["ma"].ToString().Trim();
                    ma_vt = drView["ma_vt"].ToString().Trim();
                    if (so_lot != "" && ma_vt != "")
                        BrowseHelper.DrillDownCodeBy("lot_nbr", string.Concat(ma_vt, ";", so_lot));
                    // Set even when either value is blank and no drill-down happens.
                    e.Handle = true;
                    break;
            }
        }
        /// <summary>
        /// Builds the grid's field-list string. The language picks `vbrowse1` or `ebrowse1`, whose
        /// text is split on '|'. View type 2 uses part 1 as is. Otherwise part 0's ';'-separated
        /// entries are kept, except that each entry starting "{0}" or "{1}" is expanded into one
        /// field per row of table 1.
        /// </summary>
        private static string GetStringBrowse(int kieu_xem)
        {
            string[] val = commandInfo[M_LAN == "V" ? "vbrowse1" : "ebrowse1"].ToString().Split('|');

            if (kieu_xem == 2)
                return val[1];

            string fieldFormat_sl = "{0}:H=SL mã lô {1}";
            string fieldFormat_du = "{0}:H=Tiền mã lô {1}";
            if (StartupBase.M_LAN == "V")
            {
                fieldFormat_sl = "{0}:H=SL mã lô {1}";
                fieldFormat_du = "{0}:H=Tiền mã lô {1}";
            }
            else
            {
                fieldFormat_sl = "{0}:H=Lot stock {1}";
                fieldFormat_du = "{0}:H=Lot amount {1}";
            }


            // With no lots, the placeholder entries are removed from the list.
            if (dsReport.Tables[1].Rows.Count == 0)
                return val[0].Replace(";{1}", "").Replace(";{0}", "");
            string str = string.Join(";", val[0].Split(';').Select(x => 
            {
                if (x.StartsWith("{0}"))
                {
                    var d = string.Join(";", dsReport.Tables[1].Rows.Cast<DataRow>().Select(a =>

                    {
                        // The value in column `sl` becomes the field name, e.g. rows (sl "sl_1",
                        // lot "L1") and (sl "sl_2", lot "L2") in English give "sl_1:H=Lot stock
                        // L1;sl_2:H=Lot stock L2".
                        return string.Format(x, string.Format(fieldFormat_sl, a["sl"].ToString().Trim(), a["lot_nbr"].ToString().Trim()));
                    }).ToArray());
                    return d;
                }
                else if (x.StartsWith("{1}"))
                {
                    // Renumbered so the single-argument `string.Format` can fill it with the
                    // amount field built from `du`.
                    x = x.Replace("{1}", "{0}");
                    var d = string.Join(";", dsReport.Tables[1].Rows.Cast<DataRow>().Select(a =>
                    {
                        return string.Format(x, string.Format(fieldFormat_du, a["du"].ToString().Trim(), a["lot_nbr"].ToString().Trim()));
                    }).ToArray());
                    return d;
                }
                else
                    return x;
            }).ToArray());
            return str;
        }
        /// <summary>
        /// `mau_bc` 0 selects browse1 and 1 selects browse2. Any other value leaves `SplitStr`
        /// null, so the indexing below throws.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string tableShow = string.Empty;
            string[] SplitStr = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            SplitStr = commandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            SplitStr = commandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }

                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            SplitStr = commandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            SplitStr = commandInfo["Ebrowse2"].ToString().Split('|');
                            break;
                    }

                    break;
            }

            if (isDetail == false)
                tableShow = SplitStr[0];
            else
                tableShow = SplitStr[1];
            return tableShow;
        }

        public static string GetFieldList(string str1, string str2)
        {
            // For example, "1" and "Qty" give "F1:H=Qty".
            return "F" + str1 + ":H=" + str2;
        }

        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads with the filter form's current values. `int.Parse` throws if the view-type
            // box is not numeric.
            CallGridVoucher(false, frmLoc.txtNgay.Value, frmLoc.GetFilter() + frmLoc.GetCondition(), int.Parse(frmLoc.txtkieu_xem.Text));
        }
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            frmLoc.isFirstLoad = false;
            frmLoc.Visibility = Visibility.Visible;
            // Background priority defers the focus until the form has become visible.
            frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                (frmLoc.txtkieu_xem as UIElement).Focus();

            }), DispatcherPriority.Background);
            // Closing is turned into hiding, so the same form instance can be shown again. Each
            // Ctrl+L adds one more such handler.
            frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                frmLoc.Visibility = Visibility.Hidden;
            };
        }
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report receives a snapshot, so a later refresh does not change data already
            // being previewed.
            DataSet dataSet = dsReport.Copy();
            ReportManager reportManager = new ReportManager(commandInfo["rep_file"].ToString(), 0);
            reportManager.Preview(dataSet);
        }
        /// <summary>
        /// Unlike `GetTableShow`, this takes 1 and 2 and reads the language option directly. Any
        /// other `kindReport` returns an empty string.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string fieldList = string.Empty;
            string BrowseFont = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (BrowseFont)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            fieldList = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            fieldList = commandInfo["Vbrowse2"].ToString();
                            break;
                    }

                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            fieldList = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            fieldList = commandInfo["Ebrowse2"].ToString();
                            break;
                    }

                    break;
            }

            return fieldList;
        }
    }
}

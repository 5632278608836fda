/*
 * Runs a period-by-period balance report. It shows the filter dialog, builds a stored-procedure
 * command from the dialog's values and runs it. The first result table is shown in a browse grid,
 * and one period column is added for each name listed in the second table. Static fields hold the
 * data set, the command, the browse definition and the pivot column names, and the key handlers
 * read them: F5 drills into ledger lines, F7 prints, Ctrl+R re-runs the same command and Ctrl+L
 * reopens the filter. GenSql must run after the dialog closes and before any query, because every
 * later step reads what it stores.
 */
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace GltcdT
{
    /// <summary>
    /// Most report state is static, so the grid event handlers and the Ctrl+R reload path all see
    /// the same data set, command and column list.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Kept for the object's lifetime: GenSql reads its controls, and Ctrl+L makes the same
        /// dialog visible again.
        /// </summary>
        private GltcdTLoc loc = null;
        /// <summary>
        /// Show replaces this with a new empty table and appends it to dsGltcdT after the query's
        /// own tables.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");

        public StartUp()
        {

        }
        /// <summary>
        /// Table 0 holds the detail rows and table 1 holds one cell listing the pivot column names.
        /// Any tables after those, such as Filter, are carried over by oBrowse_CTRL_R.
        /// </summary>
        public static DataSet dsGltcdT;
        public static DataRow drCommandInfo;
        /// <summary>
        /// Single-row header table that is copied into the print data set on F7.
        /// </summary>
        static DataTable dtInfo;
        static DataTable dtGltcdT;

        public static string M_MA_NT0 = "VND";
        public static string M_MAU_TT_QD = "";
        public static string sMau_report = "GltcdT";

        private static SqlCommand cmdQuery;
        static string _ma_dvcs = "";
        /// <summary>
        /// Browse definition split on '|'. Index 0 holds the leading columns, 1 the drill-down grid
        /// columns, 3 TemplateFields and 4 the columns placed after the pivot columns.
        /// </summary>
        static string[] sFieldArrays;

        public static string TemplateFields = "";
        public static bool _Luy_ke = false;
        /// <summary>
        /// While 0, the browse1 definitions are chosen and the foreign-currency pivot columns get
        /// the extra ":IV" token.
        /// </summary>
        public static int mau_bc_nt = 0;

        /// <summary>
        /// Period unit read by GenSql and GetDateStr: 1 day, 2 week, 3 month, 4 quarter, 5 six
        /// months.
        /// </summary>
        public static int Kieu_bc = 2;
        /// <summary>
        /// Number of periods of unit Kieu_bc that the report covers.
        /// </summary>
        public static int Ky_bc = 4;

        /// <summary>
        /// _ngay_ct1 and _ngay_ct2 bound the whole report range; GenSql sets them and the F5
        /// drill-down query uses them.
        /// </summary>
        DateTime _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4;
        public static DateTime Ngay_ct0;
        /// <summary>
        /// Filled by GetStringBrowse. It stays empty until the first query, so the style helpers
        /// match no field before that.
        /// </summary>
        public static string[] pivotFields = new string[0];
        public static int Month, Year;
        public static FormBrowse oBrowse;

        public override void Run()
        {
            // Set before Show so that code running during Show sees this report's namespace.
            StartupBase.Namespace = "GltcdT";
            Show(Menu_Id);
        }

        void Show(string id)
        {
            M_MAU_TT_QD = SysObj.GetOption("M_MAU_TT_QD").ToString();

            // Menu row that supplies the stored procedure name, the titles, the browse definitions
            // and the "parameter" value.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            M_MA_NT0 = (string)SysObj.GetOption("M_MA_NT0");
            string tenGD = SysObj.GetOption("M_TEN_GD").ToString();
            string tenKTT = SysObj.GetOption("M_TEN_KTT").ToString();

            // An unknown menu id ends here, before dtInfo or the dialog is created.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            //Khởi tạo table for report
            dtInfo = new DataTable("tbInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");
            dtInfo.Columns.Add(new DataColumn("ngay_ct0", typeof(DateTime)));
            dtInfo.Columns.AddRange(new DataColumn[1] { new DataColumn("kieu_bc", typeof(Int32)) });
            dtInfo.Columns.AddRange(new DataColumn[1] { new DataColumn("ky_bc", typeof(Int32)) });
            dtInfo.Columns.Add("M_IP_TIEN");
            dtInfo.Columns.Add("M_IP_TIEN_NT");

            // Needs at least four '|'-separated parts, because index 3 is read next.
            if (M_LAN == "V") sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            TemplateFields = sFieldArrays[3];

            //Show luon màn hình LOC
            loc = new GltcdTLoc();
            // Gives the dialog a reference back to this instance.
            loc.Xuly = this;  // De goi Xlybrowse current
            loc.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString());
            if (M_LAN != "V") loc.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString());
            // Closing the dialog without confirming returns false.
            if (!(bool)loc.ShowDialog())
            {
                // Outside a process named ZalnoVel, cancelling ends the whole application.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            // Must follow the dialog, because GenSql reads the dates, report type and template
            // from its controls.
            GenSql();
            dsGltcdT = Sql.ExcuteReader(cmdQuery);
            if (dsGltcdT == null || dsGltcdT.Tables.Count == 0)
            {
                // Outside a process named ZalnoVel, an empty result ends the whole application.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                return;
            }

            dtGltcdT = dsGltcdT.Tables[0];
            // Added after the query tables, so the Ctrl+R table transfer moves it into each new
            // data set.
            dtFilter = new DataTable("Filter");
            dsGltcdT.Tables.Add(dtFilter);

            string M_IP_TIEN = Sys.Option.M_IP_TIEN;
            string M_IP_TIEN_NT = Sys.Option.M_IP_TIEN_NT;

            // With option value "2", only the negative section of each number format is rewritten
            // into parentheses; for example "#,##0;-#,##0" becomes "#,##0;(#,##0)". A format with
            // a single section is left unchanged.
            if (SysObj.GetOption("M_KIEU_SO_AM").ToString().Equals("2"))
            {
                string[] arr = M_IP_TIEN.Split(new char[] { ';' });
                if (arr.Length > 1)
                {
                    if (arr[1].StartsWith("-"))
                    {
                        arr[1] = "(" + arr[1].Substring(1).Trim() + ")";
                    }
                }
                M_IP_TIEN = string.Join(";", arr);

                arr = M_IP_TIEN_NT.Split(new char[] { ';' });
                if (arr.Length > 1)
                {
                    if (arr[1].StartsWith("-"))
                    {
                        arr[1] = "(" + arr[1].Substring(1).Trim() + ")";
                    }
                }
                M_IP_TIEN_NT = string.Join(";", arr);
            }


            // Values follow the column order of dtInfo. ngay_ct1 receives _ngay_ct1, which GenSql
            // sets to the same date as Ngay_ct0.
            dtInfo.Rows.Add(new object[] {
                _ngay_ct1, _ngay_ct2, tenGD, tenKTT,Ngay_ct0,Kieu_bc,Ky_bc,
                M_IP_TIEN, M_IP_TIEN_NT
            });

            //11/08/2019 luôn lấy mẫu VND
            mau_bc_nt = 0;

            // The else clauses pair by language first. Because mau_bc_nt was just set to 0, this
            // always picks Vbrowse1 or Ebrowse1.
            if (M_LAN == "V")
                if (mau_bc_nt == 0) sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (mau_bc_nt == 0) sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            //Hiển thị lưới browse chi tiết dựa trên 2 field00, field01
            string fieldBrowse = sFieldArrays[0];
            // Joins the leading columns, then each pivot column as its own ';'-prefixed fragment,
            // then ';' and the trailing columns from index 4.
            fieldBrowse = fieldBrowse + GetStringBrowse(dsGltcdT.Tables[1]) + ";" + sFieldArrays[4];

            // The name tbDetail is what the print path filters and looks up.
            dtGltcdT.TableName = "tbDetail";
            // Create Browse Form  
            oBrowse = new FormBrowse(SysObj, dtGltcdT.DefaultView, fieldBrowse);
            //Set event for grid
            oBrowse.F5 += _browser_F5;
            // Also routes a plain F5 keypress in the window to the drill-down handler.
            oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.F7 += _browser_F7;
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.CTRL_L += oBrowse_CTRL_L;
            // The handler removes itself after it first runs, so the bold-row logic is attached
            // only once.
            oBrowse.DataGrid.Loaded += DataGrid_Loaded; // for bold font
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar"].ToString().Trim());
            if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["bar2"].ToString().Trim());

            //Chỉ hiện các dòng in_ck = 1
            RecordFilter recFilter1 = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            recFilter1.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

            oBrowse.frmBrw.LanguageID = "GltcdTBrowse";
            // Modal call, so Show returns only after the browse window closes.
            oBrowse.ShowDialog();
        }

        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            XamDataGrid grid = sender as XamDataGrid;
            AddStyleNT(grid);
            AddStyleVND(grid);

            // The account columns are shown as read-only links; these are the values F5 uses to
            // build its drill-down.
            grid.FieldLayouts[0].Fields["tk_no"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
            grid.FieldLayouts[0].Fields["tk_no"].Settings.AllowEdit = false;
            grid.FieldLayouts[0].Fields["tk_co"].Settings.EditorStyle = LinkEditor.LinkCellStyle;
            grid.FieldLayouts[0].Fields["tk_co"].Settings.AllowEdit = false;
        }
        private void AddStyleNT(XamDataGrid grid)
        {
            // The mask takes the decimal count from the foreign-currency format option. The ";#"
            // suffix gives a two-section format a third, zero section, and "#" displays zero as
            // blank.
            string mask = "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal(Sys.Option.M_IP_TIEN_NT)) + "}";
            string format = Sys.Option.M_IP_TIEN_NT + ";#";
            Style editorStyle = new Style(typeof(XamNumericEditor));
            editorStyle.Setters.Add(new Setter(XamMaskedEditor.MaskProperty, mask));
            editorStyle.Setters.Add(new Setter(ValueEditor.FormatProperty, format));
            editorStyle.Setters.Add(new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture));
            editorStyle.Setters.Add(new Setter(XamMaskedEditor.PromptCharProperty, ' '));
            editorStyle.Setters.Add(new Setter(ValueEditor.IsReadOnlyProperty, true));

            // Pivot cells start read-only, and this trigger makes them editable when the row's
            // "kind" cell equals "4". The binding reaches the row through the nearest
            // CellValuePresenter ancestor.
            DataTrigger trigger1 = new DataTrigger();

            Binding bindingPSNo_g = new Binding();
            bindingPSNo_g.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            bindingPSNo_g.Path = new PropertyPath("Record.Cells[kind].Value");

            Setter setterMultiColLine = new Setter();
            setterMultiColLine.Property = ValueEditor.IsReadOnlyProperty;
            setterMultiColLine.Value = false;
            trigger1.Binding = bindingPSNo_g;
            trigger1.Value = "4";
            trigger1.Setters.Add(setterMultiColLine);

            editorStyle.Triggers.Add(trigger1);

            // Pivot names are trimmed of spaces and square brackets before they are compared with
            // grid field names, so "[T_A]" matches the field T_A.
            var arr = grid.FieldLayouts[0].Fields.Where(f => pivotFields.Any(x => x.Trim().Trim('[').Trim(']') == f.Name)).ToArray();

            foreach (var item in arr)
            {
                foreach (var setField in arr)
                    setField.Settings.EditorStyle = editorStyle;
            }
        }
        private void AddStyleVND(XamDataGrid grid)
        {
            // Same construction as AddStyleNT, but it uses the local-currency format option
            // M_IP_TIEN.
            string mask = "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal(Sys.Option.M_IP_TIEN)) + "}";
            string format = Sys.Option.M_IP_TIEN + ";#";
            Style editorStyle = new Style(typeof(XamNumericEditor));
            editorStyle.Setters.Add(new Setter(XamMaskedEditor.MaskProperty, mask));
            editorStyle.Setters.Add(new Setter(ValueEditor.FormatProperty, format));
            editorStyle.Setters.Add(new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture));
            editorStyle.Setters.Add(new Setter(XamMaskedEditor.PromptCharProperty, ' '));
            editorStyle.Setters.Add(new Setter(ValueEditor.IsReadOnlyProperty, true));


            DataTrigger trigger1 = new DataTrigger();

            Binding bindingPSNo_g = new Binding();
            bindingPSNo_g.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            bindingPSNo_g.Path = new PropertyPath("Record.Cells[kind].Value");

            Setter setterMultiColLine = new Setter();
            setterMultiColLine.Property = ValueEditor.IsReadOnlyProperty;
            setterMultiColLine.Value = false;
            trigger1.Binding = bindingPSNo_g;
            trigger1.Value = "4";
            trigger1.Setters.Add(setterMultiColLine);

            editorStyle.Triggers.Add(trigger1);

            var arr = grid.FieldLayouts[0].Fields.Where(f => pivotFields.Any(x => x.Trim().Trim('[').Trim(']') == f.Name)).ToArray();

            foreach (var item in arr)
            {
                foreach (var setField in arr)
                    setField.Settings.EditorStyle = editorStyle;
            }
        } // end AddStyle

        private void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Reshows the existing filter dialog without a modal call. The focus request is queued
            // at Background priority, so it runs after the dialog has rendered.
            loc.isFirstLoad = false;
            loc.Visibility = Visibility.Visible;
            loc.Dispatcher.BeginInvoke(
                  new Action(() =>
                  {
                      loc.cboKieu_bc.Focus();
                  }),
                  DispatcherPriority.Background
                  );
        }

        /// <summary>
        /// Tạo SQL từ LOC
        /// </summary>
        public void GenSql()
        {
            // The start date is stored twice: once as Ngay_ct0 for the command and headers, and
            // once as _ngay_ct1 for the range.
            Ngay_ct0 = (DateTime)loc.txtNgay_ct0.Value;
            Kieu_bc = Convert.ToInt32(loc.cboKieu_bc.Value);
            Ky_bc = (int)loc.txtKy_bc.nValue;
            _ngay_ct1 = DateTime.Parse(loc.txtNgay_ct0.Value.ToString());

            // The end date is the start plus Ky_bc units, minus one day. For example, quarterly
            // with 4 periods gives start + 12 months − 1 day. Any other type value leaves
            // _ngay_ct2 at its previous value.
            switch (loc.cboKieu_bc.Value.ToString())
            {
                case "1":       //Ngày
                    _ngay_ct2 = _ngay_ct1.AddDays(Convert.ToDouble(Ky_bc)).AddDays(-1);
                    break;
                case "2":       //Tuần
                    _ngay_ct2 = _ngay_ct1.AddDays(Convert.ToDouble(Ky_bc * 7)).AddDays(-1);
                    break;
                case "3":       //Tháng
                    _ngay_ct2 = _ngay_ct1.AddMonths(Convert.ToInt16(Ky_bc)).AddDays(-1);
                    break;
                case "4":       //Quý
                    _ngay_ct2 = _ngay_ct1.AddMonths(Convert.ToInt16(Ky_bc * 3)).AddDays(-1);
                    break;
                case "5":       //6 tháng
                    _ngay_ct2 = _ngay_ct1.AddMonths(Convert.ToInt16(Ky_bc * 6)).AddDays(-1);
                    break;
            }


            // Requires the selected template item to be a DataRowView that has a file_maubc
            // column.
            sMau_report = ((System.Data.DataRowView)loc.cboChon_mau.SelectedItem).Row["file_maubc"].ToString();
            _ma_dvcs = loc.txtMaDVCS.Text.Trim();
            string tk60 = drCommandInfo["parameter"].ToString().Trim();

            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct0", SqlDbType.SmallDateTime).Value = Ngay_ct0;
            // The trailing "%" turns the unit code into a prefix match, so an empty code matches
            // every unit.
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            cmdQuery.Parameters.Add("@Tk60", SqlDbType.VarChar).Value = tk60;
            cmdQuery.Parameters.Add("@Luyke", SqlDbType.Bit).Value = _Luy_ke;
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
            cmdQuery.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = Kieu_bc;
            cmdQuery.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = Ky_bc;

            // @Advance is added only when the advanced filter is non-empty and does not contain
            // "1=1".
            if (loc.AdvanceFilter != null && loc.AdvanceFilter.Length > 0 && loc.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = loc.AdvanceFilter;
        }
        // end of GenSQL

        // Hàm dành cho GetStringBrowse
        string GetStringBrowse(DataTable dataTable)
        {
            // Reads the first cell of the table as a ';'-separated list, sorts it with
            // StringBrowseCompare and turns each entry into a browse fragment. It returns "" when
            // the table or cell is empty, and then pivotFields keeps its previous value.
            if (dataTable.Rows.Count == 0) return "";
            string field01 = dataTable.Rows[0][0].ToString();
            if (field01 == "") return "";
            string item = "";
            // Also stored for later, because the style helpers match grid fields against these
            // names.
            pivotFields = field01.Split(new char[] { ';' });
            //Đổi thứ tự FIELD Trước khi hiển thị Grid Browse
            Array.Sort(pivotFields, new StringBrowseCompare());
            foreach (string str0 in pivotFields)
                item += ConvertStringBrowse(str0.Trim());

            return item;
        }

        string ConvertStringBrowse(string item)
        {
            // The first character decides the branch. "A3" gives ";A3:H=" plus the date range of
            // period 3 and the foreign-currency suffix. "B3" gives the range with ":N0:130:I0". A
            // bracketed "[T_B]" gives ";T_B:H=" plus the total caption. Any other entry returns ""
            // and drops out of the browse.
            string str3 = item.Substring(0, 1); ;
            string str0 = ";" + item + ":H=";

            // For a bracketed name, only the three characters after '[' become the field name.
            if (str3 == "[") str0 = ";" + item.Substring(1, 3) + ":H=";
            switch (str3)
            {
                case "A":
                    if (M_LAN == "V") str0 = str0 + GetDateStr(int.Parse(item.Substring(1))) + " (n.tệ):N1:I0";
                    else str0 = str0 + "FC " + GetDateStr(int.Parse(item.Substring(1))) + ":N1:I0";
                    // With mau_bc_nt at 0, ":IV" is appended to the foreign-currency column
                    // definitions.
                    if (mau_bc_nt == 0) str0 = str0 + ":IV";
                    break;
                case "B":
                    str0 = str0 + GetDateStr(int.Parse(item.Substring(1))) + ":N0:130:I0";
                    break;
                default:
                    str3 = item.Substring(1, 3);
                    switch (str3)
                    {
                        case "T_A":
                            if (M_LAN == "V") str0 = str0 + "Tổng cộng n.tệ:N1:I0";
                            else str0 = str0 + "FC total:N1:I0";
                            if (mau_bc_nt == 0) str0 = str0 + ":IV";
                            break;
                        case "T_B":
                            if (M_LAN == "V") str0 = str0 + "Tổng cộng:N0:I0";
                            else str0 = str0 + "Total:N0:I0";
                            break;
                        default:
                            return "";
                    }
                    break;
            }
            return str0;
        }

        /// <summary>
        /// Periods are numbered from 1 and counted from Ngay_ct0. Monthly period 2 runs from start
        /// + 1 month to start + 2 months − 1 day. Period 1 always begins on Ngay_ct0, and a type
        /// outside 1..5 gives an empty header.
        /// </summary>
        private string GetDateStr(int period)
        {
            DateTime begin, end;
            begin = end = Ngay_ct0;

            switch (Kieu_bc)
            {
                case 1:
                    // Daily periods are single days, so begin and end both equal start + (period −
                    // 1) days.
                    if (period > 1)
                        begin = end = Ngay_ct0.AddDays(period - 1);
                    break;
                case 2:
                    if (period > 1)
                        begin = Ngay_ct0.AddDays((period - 1) * 7);
                    end = Ngay_ct0.AddDays(period * 7).AddDays(-1);
                    break;
                case 3:
                    if (period > 1)
                        begin = Ngay_ct0.AddMonths((period - 1));
                    end = Ngay_ct0.AddMonths(period).AddDays(-1);
                    break;
                case 4:
                    if (period > 1)
                        begin = Ngay_ct0.AddMonths((period - 1) * 3);
                    end = Ngay_ct0.AddMonths(period * 3).AddDays(-1);
                    break;
                case 5:
                    if (period > 1)
                        begin = Ngay_ct0.AddMonths((period - 1) * 6);
                    end = Ngay_ct0.AddMonths(period * 6).AddDays(-1);
                    break;
                default:
                    return "";
            }

            // Day columns show only their date; all other units show "begin -> end".
            if (Kieu_bc == 1) return DTOC(end);
            else return DTOC(begin) + " -> " + DTOC(end);
        }

        #region "Format value & fontweight(bold)"

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Bolds every row whose "bold" column is "1" and resets the others to normal. This
            // runs again each time the visible records change, because rows that are not realized
            // have no presenter and are skipped.
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (object s, RecordsInViewChangedEventArgs args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        RecordPresenter recordControl = RecordPresenter.FromRecord(record);

                        if (recordControl != null && record.RecordType == RecordType.DataRecord)
                        {
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                            {
                                recordControl.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                recordControl.FontWeight = FontWeights.Normal;
                            }
                        }
                    }
                }
            };
            // Loaded can fire again, for example after the window is re-shown. Unsubscribing stops
            // a second RecordsInViewChanged handler from being added.
            grid.Loaded -= DataGrid_Loaded;
        }

        #endregion

        public void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            //Load lại dữ liệu từ SQL
            DataSet ds1 = Sql.ExcuteReader(cmdQuery);
            if (dsGltcdT == null || ds1 == null) return;
            // Moves each table beyond the new result's count from the old set into the new one.
            // The count shrinks as each table is removed, so the loop ends. For example, 2 result
            // tables plus Filter with a new 2-table result moves only Filter.
            for (int i = ds1.Tables.Count; i < dsGltcdT.Tables.Count; )
            {
                DataTable _dt = dsGltcdT.Tables[i];
                dsGltcdT.Tables.RemoveAt(i);
                ds1.Tables.Add(_dt);
            }
            dsGltcdT = ds1;
            dtGltcdT = dsGltcdT.Tables[0];

            //11/08/2019 luôn lấy mẫu VND
            mau_bc_nt = 0;

            if (M_LAN == "V")
                if (mau_bc_nt == 0) sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (mau_bc_nt == 0) sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            //Hiển thị lưới browse chi tiết dựa trên 2 field00, field01
            string fieldBrowse = sFieldArrays[0];
            fieldBrowse = fieldBrowse + GetStringBrowse(dsGltcdT.Tables[1]) + ";" + sFieldArrays[4];

            // re-create field layout
            oBrowse.DataGrid.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fieldBrowse, dtGltcdT);
            oBrowse.DataGrid.FieldLayouts.Add(fl);
            SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fieldBrowse);

            dtGltcdT.TableName = "tbDetail";
            oBrowse.DataGrid.DataSource = dtGltcdT.DefaultView;

            //Chỉ hiện các dòng in_ck = 1
            RecordFilter recFilter1 = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            recFilter1.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

            // Summary definitions are cleared before UpdateSumaryFields, presumably so totals are
            // not duplicated when the layout is rebuilt.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
            oBrowse.SetActiveRecord();
        }

        #region "F5 & F7 event"
        private void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Reacts only to F5 with no modifier keys held.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                _browser_F5(null, null);
            }
        }
        /// <summary>
        /// F5 => Xem chứng từ liên quan
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            CellCollection cells = oBrowse.ActiveRecord.Cells;
            // Only rows whose kind is "2" can be drilled into.
            if (!cells["kind"].Value.ToString().Trim().Equals("2")) return;

            string tk_no = cells["tk_no"].Value.ToString().Trim().Replace(" ", "");
            string tk_co = cells["tk_co"].Value.ToString().Trim().Replace(" ", "");

            if (tk_co == "" && tk_no == "") return;

            string sSqlConds = "";
            SqlCommand cmd = new SqlCommand();
            DataSet reportDataSource = null;

            // Debit side: the row must have nonzero debit amounts and its account must match each
            // debit prefix. A real credit list also filters the contra account. A "#" credit
            // instead excludes contra accounts that other rows pair with the same debit accounts.
            if ((tk_no.Length > 0 && tk_no != "#"))
            {
                sSqlConds = " AND (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt)) != 0";
                sSqlConds = sSqlConds + " AND " + LikeAccounts(cmd, "ct00.tk", tk_no, "@tk");

                if (tk_co.Length > 0 && tk_co != "#")
                    sSqlConds = sSqlConds + " AND " + LikeAccounts(cmd, "ct00.tk_du", tk_co, "@tk_du");
                else
                {
                    if (tk_co.Length > 0)
                    {
                        string sAccCoWithAccNo = OtherAccounts(tk_no, "CO");
                        sSqlConds = sSqlConds + " AND NOT " + LikeAccounts(cmd, "ct00.tk_du", sAccCoWithAccNo, "@tk_du");
                    }
                }
            }
            else
            {
                // Used when the debit cell is empty or "#": the match is on the credit amounts and
                // accounts. A "#" debit cell excludes contra accounts that other rows pair with
                // these credit accounts.
                sSqlConds = " AND (ABS(ct00.ps_co) + ABS(ct00.ps_co_nt)) != 0";
                sSqlConds = sSqlConds + " AND " + LikeAccounts(cmd, "ct00.tk", tk_co, "@tk");

                if (tk_no == "#")
                {
                    string sAccNoWithAccCo = OtherAccounts(tk_co, "NO");

                    sSqlConds = sSqlConds + " AND NOT " + LikeAccounts(cmd, "ct00.tk_du", sAccNoWithAccCo, "@tk_du");
                }
            }

            // Lines are numbered into the stt column of a temporary table, which is then selected
            // as the drill-down result. The conditions built above are appended to the WHERE
            // clause.
            cmd.CommandText = "SELECT IDENTITY(INT,1,1) as stt, ct00.* , dmct.ma_ct_in AS ma_ct0"
                            + ", dmkh.ten_kh, dmkh.ten_kh2 "
                            + "INTO #tmp "
                            + " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct"
                            + " LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh"
                            + " WHERE ngay_ct BETWEEN @Ngay_ct1 AND @Ngay_ct2" + sSqlConds
                            + " AND ct00.ma_dvcs LIKE @Ma_dvcs"
                            + " ORDER BY ngay_ct, so_ct; SELECT * FROM #tmp";
            // The range comes from the last GenSql call, so it matches the main report's period.
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";

            Debug.WriteLine(cmd.CommandText);
            reportDataSource = Sql.ExcuteReader(cmd);

            // Index 1 of the browse definition holds the drill-down grid's columns.
            string fieldBrowse = sFieldArrays[1];

            FormBrowse oBrowse08 = new FormBrowse(StartupBase.SysObj, reportDataSource.Tables[0].DefaultView, fieldBrowse);
            if (M_LAN == "V") oBrowse08.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết các Tk: " + tk_no + "," + tk_co);
            else oBrowse08.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: " + tk_no + "," + tk_co);

            // Adds a labelled summary entry on the dien_giai column of the drill-down grid.
            oBrowse08.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
            {
                Calculator = new ValueSummaryCalculator() { Value = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total in period:" },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai",
            });

            oBrowse08.frmBrw.LanguageID = "GltcdTDetail";
            oBrowse08.ShowDialog();
        }

        // Tạo điều kiện LIKE theo danh sách tài khoản
        string LikeAccounts(SqlCommand cmd, string column, string accounts, string prefix)
        {
            // For example, "111,112" with prefix "@tk" produces "(ct00.tk LIKE @tk0 OR ct00.tk
            // LIKE @tk1)" with values "111%" and "112%". Parameters are added to the shared
            // command, which is why callers pass distinct prefixes.
            string[] arr = accounts.Split(",".ToCharArray());
            string cond = "";
            for (int i = 0; i < arr.Length; i++)
            {
                string name = prefix + i;
                if (i > 0) cond = cond + " OR ";
                cond = cond + column + " LIKE " + name;
                cmd.Parameters.Add(name, SqlDbType.VarChar).Value = arr[i] + "%";
            }
            return "(" + cond + ")";
        }

        // Lấy tài khoản từ field1 gán cho field 2
        string OtherAccounts(string tk, string type)
        {
            // For "CO", this scans kind-2 rows that have a real tk_co. When every account in tk
            // prefixes an entry of the row's tk_no list, the row's tk_co is appended. For example,
            // tk "131" with a row of 131/511 returns "131,511". "NO" works the same way with the
            // two sides swapped.
            DataRow[] dr;
            if (type == "CO")
            {
                dr = dtGltcdT.Select("tk_co <> '#' AND TRIM(tk_co) <> '' and kind = '2'");
            }
            else
            {
                dr = dtGltcdT.Select("tk_no <> '#' AND TRIM(tk_no) <> '' and kind = '2'");
            }
            object tknoI, tkcoI;
            string account, other, tkFilter;

            int key = 0;
            tkFilter = "";
            foreach (DataRow item in dr)
            {
                tknoI = item["tk_no"];
                tkcoI = item["tk_co"];

                if (tknoI is DBNull || tknoI == null) tknoI = "";
                if (tkcoI is DBNull || tkcoI == null) tkcoI = "";

                key = 0;
                if (type == "CO")
                {
                    account = tknoI.ToString();
                    other = tkcoI.ToString();
                }
                else
                {
                    account = tkcoI.ToString();
                    other = tknoI.ToString();
                }

                string[] arr = tk.Split(",".ToCharArray());
                foreach (string strAccItem in arr)
                {
                    string[] arrNO = account.Split(",".ToCharArray());
                    foreach (string strNO in arrNO)
                        if (strNO.StartsWith(strAccItem)) key++;
                }

                if (key == arr.Length)
                    tkFilter = tkFilter + "," + other.Trim();
            }

            // With no matching rows, only the input accounts come back.
            if (tkFilter.Length == 0) return tk;
            return tk + tkFilter;
        }

        private void _browser_F7(object sender, EventArgs e)
        {
            // Builds the print set: table 0 is the header copy, and table 1 holds the detail rows
            // with in_ck = 1.
            GltcdTIn oIn = new GltcdTIn();
            DataSet ds = new DataSet();
            ds.Tables.Add(dtInfo.Copy());
            //lọc và copy dataset báo cáo vào
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltcdT, "tbDetail");

            DataRow[] printRows = dsGltcdT.Tables[0].Select("in_ck = 1");
            // When no row qualifies, an empty clone keeps the columns so the report can still
            // bind.
            ds.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dsGltcdT.Tables[0].Clone());
            ds.Tables[1].TableName = "tbDetail";

            oIn.dsPrint = ds;
            oIn.ShowDialog();
        }

        #endregion "F5 & F7 event"

        #region "Method"

        public static string FcCaption
        {
            // Each of these captions is returned in Vietnamese when M_LAN is "V" and in English
            // otherwise.
            get
            {
                if (M_LAN == "V") return "Ngoại tệ";
                else return "FC";
            }
        }

        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN == "V") return "Mẫu " + M_MA_NT0 + "/Ngoại tệ";
                else return "Report form " + M_MA_NT0 + "/FC";
            }
        }

        public static string Bu_tru0
        {
            get
            {
                if (M_LAN == "V") return "Không";
                else return "No";
            }
        }

        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V") return "Có";
                else return "Yes";
            }
        }

        public static string NumToString(object value)
        {
            // Null, DBNull and unparseable values become 0. A negative value is formatted from its
            // absolute value and wrapped in parentheses, so −1234 with "#,##0" gives "(1,234)".
            if (value is System.DBNull || value == null) value = 0;
            decimal dc;
            bool ok = decimal.TryParse(value.ToString(), out dc);
            if (!ok) dc = 0;

            if (dc < 0)
                return string.Format("({0})",
                              (-dc).ToString(Sys.Option.M_IP_TIEN)
                              );
            else
                return string.Format("{0}",
                              dc.ToString(Sys.Option.M_IP_TIEN)
                              );
        }

        public static string NumToStringFC(object value)
        {
            // Same as NumToString, but it uses the foreign-currency format option.
            if (value is System.DBNull || value == null) value = 0;
            decimal dc;
            bool ok = decimal.TryParse(value.ToString(), out dc);
            if (!ok) dc = 0;

            if (dc < 0)
                return string.Format("({0})",
                              (-dc).ToString(Sys.Option.M_IP_TIEN_NT)
                              );
            else
                return string.Format("{0}",
                              dc.ToString(Sys.Option.M_IP_TIEN_NT)
                              );
        }

        public static string DTOC(DateTime? ngay)
        {
            // A missing date returns a fixed placeholder string.
            if (!ngay.HasValue) return " -  -  ";
            else
            {
                DateTimeFormatInfo format = new CultureInfo("VI-vn").DateTimeFormat;
                // The "/" in the pattern is the date separator placeholder, so dates come out as
                // dd-MM-yyyy.
                format.DateSeparator = "-";
                return ngay.Value.ToString("dd/MM/yyyy", format);
            }
        }

        #endregion "Method"
    }
}

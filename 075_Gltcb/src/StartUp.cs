/*
 * Runs a financial report screen. A filter dialog edits a one-row filter table, and the chosen
 * date, offset mode, template and unit prefix are passed to the stored procedure named in the
 * command info. The result is shown in a browse grid. Static fields such as dsGltcb, dtGltcb,
 * dtFilter, dtInfo, cmdQuery, sFieldArrays, _ma_dvcs, Ngay_ct and mau_bc_nt are set by Show and
 * read later by the grid handlers, so Show must get past the query before any handler can run. F5
 * opens a detail grid for the active row's account, with opening, period and closing summaries.
 * CTRL_R reruns the saved query, F7 prints, and F4 or an added toolbar button opens an export
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JalroTra;
using LorlaNor.SM.FormBrowse;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Interop;
using Infragistics.Windows.DataPresenter;
using System.Windows.Controls;
using LorlaNor;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using System.Threading;

using System.Windows.Resources;
using System.Linq.Expressions;
using System.IO;
using System.Diagnostics;

namespace Gltcb
{
    public class StartUp :StartupBase
    {
        /// <summary>
        /// Procedure result with dtFilter appended after its tables. F5 reads Tables[1].Rows[0][0]
        /// as a start date, so a second table starting with a date column must be present.
        /// </summary>
        public static DataSet dsGltcb;
        /// <summary>
        /// Command-info row for this menu entry. It supplies the browse field lists, titles, export
        /// dialog titles and the stored procedure name.
        /// </summary>
        public static DataRow drCommandInfo;
        LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// One-row filter table bound as the filter dialog's DataContext, so the dialog's edits
        /// land in Rows[0]. Show recreates it each time, and later code reads bu_tru, chon_mau and
        /// mau_bc from that row.
        /// </summary>
        static DataTable dtFilter = new DataTable("Filter");
        static DataTable dtInfo ;
        public static DataTable dtGltcb;
        /// <summary>
        /// Kept after Show so CTRL_R can rerun exactly the same procedure call with the same
        /// parameter values.
        /// </summary>
        static SqlCommand cmdQuery;
        /// <summary>
        /// Pipe-separated field lists from the command info. [0] feeds the main grid, [1] the F5
        /// detail grid and [2] TemplateFields, so the source text needs at least three parts.
        /// </summary>
        static string[] sFieldArrays;
        public static string M_ma_nt0 = "VND";
        /// <summary>
        /// Unit-code prefix with underscores escaped for LIKE. It is reused unchanged by F5's
        /// detail query and balance calls.
        /// </summary>
        static string _ma_dvcs = "";
		public static DateTime Ngay_ct;
        /// <summary>
        /// Offset mode read back from the filter row as text. Only the value "2" turns on the
        /// netting in F5's balance grouping.
        /// </summary>
        string _bu_tru;
        bool bIsShowAll = false;
        public static string TemplateFields = "";
        public static string K_XML = "";
        static string sIp_gia;
        static string sIp_gia_nt;
        static string sIp_tien;
        static string sIp_tien_nt;
        static string sIp_sl;
        static string sNum_separator;
        /// <summary>
        /// 0 selects the browse1 field lists and the two-column editor layout. Any other value
        /// selects browse2 and styles four amount columns.
        /// </summary>
        static int mau_bc_nt = 0;
        /// <summary>
        /// When it holds text like "x: a / b", the parts a and b replace the two total prefixes
        /// below. Otherwise the defaults are kept.
        /// </summary>
        public static string M_TT_QD = "";
        public static DateTime M_ngay_ct0;
        public static string NH_BC = "";
        /// <summary>
        /// FieldLayoutInitialized hides three flag columns unless this text contains TT200 or
        /// TT133.
        /// </summary>
        public static string nh_bc = "";
        /// <summary>
        /// ma_so prefixes of the two total rows that Show compares after loading.
        /// </summary>
        string sTong_ts = "270";
        string sTong_nv = "440";

        /// <summary>
        /// Namespace is set before Show so that anything Show triggers already sees it.
        /// </summary>
        public override void Run()
        {
            Namespace = "Gltcb";
            Show(Menu_Id);
        }

        /// <summary>
        /// Builds and shows the whole report. It loads options, collects the filter, runs the query
        /// and checks the totals, then builds the browse grid with its handlers and a toolbar
        /// button. It finally blocks in ShowDialog until the grid closes. It returns early, closing
        /// the app outside the host process, when the command info is empty, the filter is
        /// cancelled or the query returns nothing.
        /// </summary>
        void Show(string id)
        {
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
            M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

            var M_TEN_GD = SysObj.GetOption("M_TEN_GD").ToString();
            var M_TEN_KTT = SysObj.GetOption("M_TEN_KTT").ToString();

            // An empty command-info row means there is nothing to run. The earlier option reads
            // still happen before this check.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            // Any failure while reading the number formats or the period-start variable is
            // swallowed. The affected fields then keep earlier or null values. A null format
            // string given to decimal.ToString yields the general format.
            try
            {

                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");

                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");

                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

            }
            catch (Exception)
            {
            }
            // Header table for printing. It gets one row (date, kieu_in "1", pagenum "0") once the
            // query succeeds, and F7 copies it into the print set.
            dtInfo = new DataTable("tblInfo");
            dtInfo.Columns.Add(new DataColumn("ngay_ct", typeof(DateTime)));
            dtInfo.Columns.Add("kieu_in");
            dtInfo.Columns.Add("pagenum");
            // Default date shown in the filter. The dialog's chosen date replaces it after OK.
            Ngay_ct = DateTime.Now.Date;
            K_XML= ((object)SysObj.GetOption("K_XML")).ToString();

            dtFilter = new DataTable("Filter");
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct", typeof(DateTime)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("bu_tru", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string)) });

            // Initial filter values: today, bu_tru 1, mau_bc 1 and template code "GLTCB". The
            // dialog edits them in place.
            dtFilter.Rows.Add(Ngay_ct, 1, 1, "GLTCB");

            // This first split only serves TemplateFields. The field lists are split again after
            // the dialog, once mau_bc_nt is known.
            sFieldArrays = M_LAN == "V" ? drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            TemplateFields = sFieldArrays[2];
            // The dialog binds to dtFilter and gets SysObj for its own lookups. Its title comes
            // from Title, or Title2 when the language is not "V".
            var filter = new GltcbLoc() { DisplayLanguage = M_LAN, DataContext = dtFilter, BindingSysObj = SysObj, Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString()) };
            SysFunc.LoadIcon(filter);
            if (M_LAN != "V")
                filter.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            // Cancelling the filter ends the application unless it runs inside ZalnoVel.
            if (!(bool)filter.ShowDialog())
            {
					if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) 
						Application.Current.Shutdown(0);
                return;
            }

            // Cast to DateTime, so the dialog must have set a date by the time OK is pressed.
            Ngay_ct = (DateTime)filter.M_NGAY_CT2;
            _bu_tru = dtFilter.Rows[0]["bu_tru"].ToString().Trim();

            // Brackets make an underscore match literally in LIKE. For example, unit "A_1" becomes
            // "A[_]1", sent as "A[_]1%". An empty box gives "%", which matches every unit.
            _ma_dvcs = filter.txtMaDVCS.Text.Trim().Replace("_", "[_]");

            // The procedure comes from the command info. Its four fixed parameters carry the date,
            // offset mode, template code and unit prefix.
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@Ngay_ct", SqlDbType.SmallDateTime).Value = Ngay_ct;
            cmdQuery.Parameters.Add("@Bu_tru", SqlDbType.VarChar).Value = _bu_tru;
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = dtFilter.Rows[0]["chon_mau"].ToString().Trim();
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            // The extra filter is sent only when it is non-empty and lacks "1=1". For example, "tk
            // LIKE '1%'" is passed, while "1=1 AND tk LIKE '1%'" is dropped.
            if (filter.AdvanceFilter != null && filter.AdvanceFilter.Length > 0 && filter.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = filter.AdvanceFilter;

            dsGltcb = SysObj.ExcuteReader(cmdQuery);

            // Same exit rule as a cancelled filter: no result sets means no report.
            if (dsGltcb == null || dsGltcb.Tables.Count == 0)
            {
				if(!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
					Application.Current.Shutdown(0);

                return;
            }

            // The first result table is the report body. dtFilter is added to the same set so
            // later code finds it after the procedure's tables.
            dtGltcb = dsGltcb.Tables[0];
            dsGltcb.Tables.Add(dtFilter);

            dtInfo.Rows.Add(Ngay_ct, "1", "0");
            // Read from the dialog rather than from dtFilter. It decides which browse field list
            // and editor layout are used.
            mau_bc_nt = (int)filter.M_MAU_BC_NT;


            // For M_TT_QD "Q: 271 / 441", s[1] is " 271 / 441", t becomes {" 271 ", " 441"} and
            // the prefixes become "271" and "441". Text without ':' or '/' keeps 270 and 440.
            string[] s = M_TT_QD.Split(':');
            string[] t;
            if (s.Length > 1)
            {
                t = s[1].Split('/');
                if (t.Length > 1)
                {
                    sTong_ts = t[0].Trim();
                    sTong_nv = t[1].Trim();
                }
            }

            // Only the first matching row of each Select is compared. With the defaults, rows
            // whose ma_so starts with 270 and with 440 are checked.
            DataRow[] foundRowsTS = dtGltcb.Select("ma_so LIKE '" + sTong_ts + "%'");
            DataRow[] foundRowsNV = dtGltcb.Select("ma_so LIKE '" + sTong_nv + "%'");
            if (foundRowsTS.Any() && foundRowsNV.Any())
            {
                // The casts need non-null decimal tien and tien0 columns in those rows.
                decimal tien_ts = (decimal)foundRowsTS[0]["tien"];
                decimal tien_nv = (decimal)foundRowsNV[0]["tien"];
                decimal tien0_ts = (decimal)foundRowsTS[0]["tien0"]; 
                decimal tien0_nv = (decimal)foundRowsNV[0]["tien0"];

                // The warning shows when either the current amounts or the tien0 amounts differ.
                // The else branch shows the same message under another id when either total row is
                // missing.
                if (tien_ts != tien_nv || tien0_ts != tien0_nv)
                    ExMessageBox.Show(2270, SysObj, "Tổng tài sản không bằng tổng nguồn vốn!", "", MessageBoxButton.OK,
                        MessageBoxImage.Asterisk);
            }
            else
                ExMessageBox.Show(2275, SysObj, "Tổng tài sản không bằng tổng nguồn vốn!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

            dtGltcb.DefaultView.Sort = "stt";

            // Non-zero mau_bc_nt switches to the browse2 lists, in either language.
            if (M_LAN == "V")
                sFieldArrays = mau_bc_nt == 0 ? drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = mau_bc_nt == 0 ? drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray()) : drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string fields = sFieldArrays[0];
            Debug.WriteLine(fields, "Fields");

            // The grid shows the default view, so this sort, and any later RowFilter, apply
            // directly to what is displayed.
            dtGltcb.DefaultView.Sort = "stt, ma_so";
            oBrowse = new FormBrowse(SysObj, dtGltcb.DefaultView, fields);
            // F4 and the toolbar button open the same export dialog. F5 opens account detail, F7
            // prints and CTRL_R reloads.
            oBrowse.F4 += oBrowse_F4;
            oBrowse.F5 += _browser_F5;
            oBrowse.F7 += _browser_F7;
            oBrowse.CTRL_R += oBrowse_CTRL_R;
            oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
            oBrowse.DataGrid.FieldLayoutInitialized += DataGrid_FieldLayoutInitialized;
            oBrowse.DataGrid.RecordActivated += DataGrid_RecordActivated;
            oBrowse.DataGrid.Loaded += DataGrid_Loaded;

            //Thêm nút xuat XML
            object obj = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            // The button is only added when the toolbar named tbReport exists. It is inserted at
            // position 5, so that toolbar must already hold at least five items.
            if (obj != null)
            {
                var tbReport = obj as System.Windows.Controls.ToolBar;

                ToolBarButton btnXML = new ToolBarButton();
                btnXML.BorderBrush = System.Windows.Media.Brushes.Transparent;
                btnXML.Name = "btnF4";
                btnXML.Text = "Xuất XML";
                btnXML.ToolTip = "F4";
                btnXML.ImagePath = "Images\\AddNew.png";
                btnXML.Click += exportXml_Click;
                tbReport.Items.Insert(5, btnXML);
            }

            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = M_LAN;
            oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());

            if (M_LAN != "V")
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            // This starts the grid with a record filter on in_ck equal to 1. It is separate from
            // the DefaultView.RowFilter that ShowOption changes.
            var tcaTest = oBrowse.DataGrid.DefaultFieldLayout.RecordFilters["in_ck"];
            tcaTest.Conditions.Add(new ComparisonCondition(ComparisonOperator.Equals, 1));

            oBrowse.frmBrw.LanguageID = "GltcbBrowse";
            oBrowse.ShowDialog();
        }


        /// <summary>
        /// Opens the export dialog titled from Bar, or Bar2 when the language is not "V". It
        /// behaves the same as the F4 handler below.
        /// </summary>
        void exportXml_Click(object sender, RoutedEventArgs e)
        {
            var x = new GltcbF4();
            if (M_LAN == "V")
                x.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                x.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            x.ShowDialog();
        }

        void oBrowse_F4(object sender, EventArgs e)
        {
            var x = new GltcbF4();
            if (M_LAN == "V")
                x.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                x.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());
            x.ShowDialog();
        }

        /// <summary>
        /// Toolbar click routed to the view-mode dialog.
        /// </summary>
        private void StartUp_Click(object sender, RoutedEventArgs e)
        {
            ShowOption();
        }
        void oBrowse_F11(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs once. It attaches a handler that, on every RecordsInViewChanged, walks all
        /// top-level records and makes a row bold when its "bold" column reads "1", and normal
        /// otherwise. Records without a presenter (not realized) are skipped. Unsubscribing stops
        /// later Loaded events from stacking extra handlers.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        RecordPresenter presenter = RecordPresenter.FromRecord(record);
                        if (presenter != null && record.RecordType == RecordType.DataRecord)
                        {
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                                presenter.FontWeight = FontWeights.Bold;
                            else
                                presenter.FontWeight = FontWeights.Normal;
                        }
                    }
                }
            };
            grid.Loaded -= DataGrid_Loaded;
        }
        /// <summary>
        /// Reruns the saved query and swaps the new data in. It keeps the current RowFilter and
        /// moves the appended tables, such as dtFilter, into the new set. It then restores the
        /// active row by position and rebuilds the summaries. A null result leaves the grid
        /// unchanged.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var result = SysObj.ExcuteReader(cmdQuery);
            if (dsGltcb == null || result == null) return;

            var filter = dtGltcb.DefaultView.RowFilter;
            DataRecord dr = oBrowse.ActiveRecord;
            var index = 0;
            if (dr != null)
                index = dr.Index;
            // Tables past the new result's count are moved over. RemoveAt shrinks the old set, so
            // i never needs incrementing. For example, an old set with two tables and a new one
            // with one moves Tables[1] once, then stops. Each table is removed before it is added
            // because a DataTable belongs to only one DataSet.
            for (int i = result.Tables.Count; i < dsGltcb.Tables.Count; )
            {
                var table = dsGltcb.Tables[i];
                dsGltcb.Tables.RemoveAt(i);
                result.Tables.Add(table);
            }

            dsGltcb = result;
            dtGltcb = dsGltcb.Tables[0];
            dtGltcb.DefaultView.RowFilter = filter;
            oBrowse.DataGrid.DataSource = dtGltcb.DefaultView;
            // The active row is restored by index, not by key, and only if the index is still in
            // range. If rows were added or removed, another row may become active.
            if (index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            // Old summary definitions are cleared first so that UpdateSumaryFields does not add
            // duplicates.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// Sets the edit rights of columns 3 and 4, plus 5 and 6 when mau_bc_nt is 1, from the
        /// active row's ngoai_bang. Only 1 allows editing, and DBNull locks the cells. The setting
        /// is on the field, so it applies to the whole column and follows whichever row is active.
        /// The cast expects ngoai_bang to be decimal.
        /// </summary>
        void DataGrid_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var grid = sender as XamDataGrid;
            if (grid.ActiveRecord == null || grid.ActiveRecord.RecordType != RecordType.DataRecord) return;
            var record = grid.ActiveRecord as DataRecord;
            var value = record.Cells["ngoai_bang"].Value;
            record.Cells[3].Field.Settings.AllowEdit = value is DBNull ? false : ((decimal)value == 1);
            record.Cells[4].Field.Settings.AllowEdit = value is DBNull ? false : ((decimal)value == 1);
            if (mau_bc_nt == 1)
            {
                record.Cells[5].Field.Settings.AllowEdit = value is DBNull ? false : ((decimal)value == 1);
                record.Cells[6].Field.Settings.AllowEdit = value is DBNull ? false : ((decimal)value == 1);
            }
        }



        /// <summary>
        /// Runs when the layout is built. It attaches the currency editor styles, then collapses
        /// three flag columns to zero width unless nh_bc names TT200 or TT133.
        /// </summary>
        void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            var grid = sender as XamDataGrid;
            AddStyleNT(grid);
            AddStyleVND(grid);

            if (!nh_bc.Contains("TT200") && !nh_bc.Contains("TT133"))
            {
                grid.FieldLayouts[0].Fields["ngoai_bang"].Width = new FieldLength(0);
                grid.FieldLayouts[0].Fields["khong_am"].Width = new FieldLength(0);
                grid.FieldLayouts[0].Fields["ts_nv"].Width = new FieldLength(0);
            }
        }

        /// <summary>
        /// Builds a numeric editor style with the foreign-currency decimals. For a GetFormatDecimal
        /// result N, the mask reads "{double:-16.N}". A DataTrigger bound to the hosting cell's row
        /// makes the editor read-only when ngoai_bang matches 0. The style is applied to fields 4
        /// and 6 only when mau_bc_nt is non-zero.
        /// </summary>
        void AddStyleNT(XamDataGrid grid)
        {

            var mask = "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN_NT"))) + "}";
            Style newEditorStyle = new Style(typeof(XamNumericEditor));
            newEditorStyle.Setters.Add(new Setter(XamMaskedEditor.MaskProperty, mask));
            newEditorStyle.Setters.Add(new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture));
            newEditorStyle.Setters.Add(new Setter(XamMaskedEditor.PromptCharProperty, ' '));

            DataTrigger myDataTrigger = new DataTrigger();
            Binding myTriggerBinding = new Binding();
            myTriggerBinding.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            myTriggerBinding.Path = new PropertyPath("Record.Cells[ngoai_bang].Value");
            Setter myTriggerSetter = new Setter();
            myTriggerSetter.Property = ValueEditor.IsReadOnlyProperty;
            myTriggerSetter.Value = true;
            myDataTrigger.Binding = myTriggerBinding;
            myDataTrigger.Value = 0;
            myDataTrigger.Setters.Add(myTriggerSetter);
            newEditorStyle.Triggers.Add(myDataTrigger);
            if (mau_bc_nt != 0)
            {
                grid.FieldLayouts[0].Fields[4].Settings.EditorStyle = newEditorStyle;
                grid.FieldLayouts[0].Fields[6].Settings.EditorStyle = newEditorStyle;
            }

        }

        /// <summary>
        /// Same style as AddStyleNT but with the base-currency decimals from M_IP_TIEN. It goes on
        /// fields 3 and 5 when mau_bc_nt is non-zero, and on 3 and 4 otherwise. The two methods
        /// never share a field index, so their order does not matter.
        /// </summary>
        void AddStyleVND(XamDataGrid grid)
        {
            var mask = "{" + string.Format("double:-16.{0}", SysFunc.GetFormatDecimal((string)SysObj.GetOption("M_IP_TIEN"))) + "}";
            var newEditorStyle1 = new Style(typeof(XamNumericEditor));
            newEditorStyle1.Setters.Add(new Setter(XamMaskedEditor.MaskProperty, mask));
            newEditorStyle1.Setters.Add(new Setter(ValueEditor.FormatProviderProperty, Thread.CurrentThread.CurrentCulture));
            newEditorStyle1.Setters.Add(new Setter(XamMaskedEditor.PromptCharProperty, ' '));

            DataTrigger myDataTrigger1 = new DataTrigger();
            Binding myTriggerBinding1 = new Binding();
            myTriggerBinding1.RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(CellValuePresenter), 1);
            myTriggerBinding1.Path = new PropertyPath("Record.Cells[ngoai_bang].Value");
            Setter myTriggerSetter1 = new Setter();
            myTriggerSetter1.Property = ValueEditor.IsReadOnlyProperty;
            myTriggerSetter1.Value = true;
            myDataTrigger1.Binding = myTriggerBinding1;
            myDataTrigger1.Value = 0;
            myDataTrigger1.Setters.Add(myTriggerSetter1);
            newEditorStyle1.Triggers.Add(myDataTrigger1);
            if (mau_bc_nt != 0)
            {
                grid.FieldLayouts[0].Fields[3].Settings.EditorStyle = newEditorStyle1;
                grid.FieldLayouts[0].Fields[5].Settings.EditorStyle = newEditorStyle1;
            }
            else
            {
                grid.FieldLayouts[0].Fields[3].Settings.EditorStyle = newEditorStyle1;
                grid.FieldLayouts[0].Fields[4].Settings.EditorStyle = newEditorStyle1;
            }

        }

        /// <summary>
        /// Typing a digit, on the main or keypad keys, or a letter enters edit mode on the active
        /// cell first, so the key goes into it. Without an active cell nothing happens.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell == null) return;
            if ((e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.A && e.Key <= Key.Z))
                CellValuePresenter.FromCell(oBrowse.DataGrid.ActiveCell).StartEditMode();

        }

        /// <summary>
        /// Shows the view-mode dialog with the current flag. It does nothing when the dialog is
        /// cancelled or the flag is unchanged. Otherwise it clears the view filter to show all
        /// rows, or filters to in_ck = 1.
        /// </summary>
        void ShowOption()
        {
            var f = new GltcbF10();
            f.IsShowAll = this.bIsShowAll;
            f.DisplayLanguage = M_LAN;
            f.BindingSysObj = SysObj;
            f.Title = SysFunc.Cat_Dau("Kiểu xem");
            SysFunc.LoadIcon(f);
            if (!(bool)f.ShowDialog() || (bool)f.IsShowAll == this.bIsShowAll)
                return;

            bIsShowAll = (bool)f.IsShowAll;
            if (bIsShowAll)
                dtGltcb.DefaultView.RowFilter = "";
            else
                dtGltcb.DefaultView.RowFilter = "in_ck = 1";
        }

        void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            var cells = oBrowse.ActiveRecord.Cells;
            var tk = cells["tk"].Value.ToString().Trim();
            // The start date is read before the empty-account check, so the second table must be
            // present even for rows without an account.
            var ngay = (DateTime)dsGltcb.Tables[1].Rows[0][0];
            if (tk.Length == 0) return;

            var query = new SqlCommand();
            // The date range, account prefix and unit prefix are passed as parameters. Lines are
            // ordered by date, then stt_ct_nkc, then so_ct.
            query.CommandText = "SELECT ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 "
                + " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct "
                + " LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh "
                + " WHERE ngay_ct BETWEEN @Tu_ngay AND @Den_ngay AND ct00.tk LIKE @Tk AND ma_dvcs LIKE @Ma_dvcs"
                + " ORDER BY ngay_ct, stt_ct_nkc, so_ct";
            query.Parameters.Add("@Tu_ngay", SqlDbType.DateTime).Value = ngay.Date;
            query.Parameters.Add("@Den_ngay", SqlDbType.DateTime).Value = Ngay_ct.Date;
            // Prefix match: account "131" also pulls lines posted to "1311" or "1312".
            query.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk + "%";
            query.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            Debug.WriteLine(query.CommandText);

            DataSet result = SysObj.ExcuteReader(query);
            // The detail grid uses the second field list from the command info.
            var fields = sFieldArrays[1];
            var f = new FormBrowse(SysObj, result.Tables[0].DefaultView, fields);
            f.frmBrw.ShowInTaskbar = false;
            SysFunc.LoadIcon(f.frmBrw);
            f.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết  " + tk);

            if(M_LAN != "V")
                f.frmBrw.Title = SysFunc.Cat_Dau("Detail of " + tk);
            
            // Row flags are compared as trimmed text below. For each of them, only the value "1"
            // (and "0" for dorsarel_no) changes the result.
            var dorsarel_no = cells["dorsarel_no"].Value.ToString().Trim();
            var khong_am = cells["khong_am"].Value.ToString().Trim();
            var ts_nv = cells["ts_nv"].Value.ToString().Trim();
            // Getsdtk is used for plain accounts (dorsarel_no "0") and Getsdkh for customer accounts.
            // @Type 0 with the start date gives the opening balance; the second call below uses
            // @Type 1 with Ngay_ct for the closing one.
            if (dorsarel_no == "0")
                query = new SqlCommand("dbo.Getsdtk");
            else
                query = new SqlCommand("dbo.Getsdkh");

            query.CommandType = CommandType.StoredProcedure;
            query.Parameters.Add("@Type", SqlDbType.Int).Value = 0;
            query.Parameters.Add("@Ngay_ct", SqlDbType.DateTime).Value = ngay;
            // Quotes are doubled before being embedded. For example, account "131" and an empty
            // unit give "tk LIKE '131%' AND ma_dvcs LIKE '%'".
            query.Parameters.Add("@Advance", SqlDbType.VarChar).Value = string.Format("tk LIKE '{0}%' AND ma_dvcs LIKE '{1}%'", tk.Replace("'", "''"),
                _ma_dvcs.Replace("'", "''"));

            DataSet dsSum = SysObj.ExcuteReader(query);
            Debug.WriteLine(query.CommandText);
            object so_du_no;
            object so_du_co;
            object so_du_no_nt;
            object so_du_co_nt;
            // No balance rows means a zero opening balance on every side.
            if (dsSum == null || dsSum.Tables.Count == 0 || dsSum.Tables[0].Rows.Count == 0)
            {
                so_du_co_nt = so_du_no_nt = so_du_co = so_du_no = 0m;
            }
            else
            {
                // When offsetting applies, each account is cut to its first three characters so
                // sub-accounts group together. For example, "1311" and "1312" both become "131".
                // The code needs at least three characters in tk.
                if (_bu_tru == "2" && dorsarel_no == "1")
                {
                    foreach (DataRow drTable in dsSum.Tables[0].Rows)
                        drTable["tk"] = drTable["tk"].ToString().Substring(0, 3); ;
                }

                // With dorsarel_no "0" the key's ma_kh is just tk, so the grouping is per account;
                // otherwise it is per customer and account. With offsetting on, each group nets
                // one side against the other, and a negative side is dropped to 0 when summed
                // below. Example: du_no00 100 and du_co00 30 give du_no00 70 and du_co00 -70, so
                // only the 70 debit counts.
                var grouped = from DataRow ck in dsSum.Tables[0].AsEnumerable()
                              group ck by new
                              {
                                  ma_kh = (dorsarel_no == "0") ? ck["tk"] : ck["ma_kh"],
                                  tk = ck["tk"]
                              } into g
                              select new
                              {
                                  g.Key,
                                  du_no00 = g.Sum(x => Cal(_bu_tru == "2" && dorsarel_no == "1", x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                  du_co00 = g.Sum(x => Cal(_bu_tru == "2" && dorsarel_no == "1", x.Field<decimal>("du_co00"), x.Field<decimal>("du_no00"))),
                                  du_no_nt00 = g.Sum(x => Cal(_bu_tru == "2" && dorsarel_no == "1", x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                                  du_co_nt00 = g.Sum(x => Cal(_bu_tru == "2" && dorsarel_no == "1", x.Field<decimal>("du_co_nt00"), x.Field<decimal>("du_no_nt00"))),
                              };
                // Each sum adds only the non-negative group values. For example, groups with debit
                // 70, -20 and 50 give 120.
                so_du_co_nt = grouped.Sum(x => x.du_co_nt00 < 0 ? 0 : x.du_co_nt00);
                so_du_no_nt = grouped.Sum(x => x.du_no_nt00 < 0 ? 0 : x.du_no_nt00);
                so_du_co = grouped.Sum(x => x.du_co00 < 0 ? 0 : x.du_co00);
                so_du_no = grouped.Sum(x => x.du_no00 < 0 ? 0 : x.du_no00);
            }

            // Suffix 001 is the opening balance, 002 the period movement and 003 the closing
            // balance. Each has base and foreign debit and credit, and all start at 0.
            decimal so_du_no001 = 0, so_du_co001 = 0, so_du_no_nt001 = 0, so_du_co_nt001 = 0;
            decimal so_du_no002 = 0, so_du_co002 = 0, so_du_no_nt002 = 0, so_du_co_nt002 = 0;
            decimal so_du_no003 = 0, so_du_co003 = 0, so_du_no_nt003 = 0, so_du_co_nt003 = 0;
            if (so_du_no != null && !(so_du_no is DBNull))
                so_du_no001 = (decimal)so_du_no;
            if (so_du_co != null && !(so_du_co is DBNull))
                so_du_co001 = (decimal)so_du_co;
            if (so_du_no_nt != null && !(so_du_no_nt is DBNull))
                so_du_no_nt001 = (decimal)so_du_no_nt;
            if (so_du_co_nt != null && !(so_du_co_nt is DBNull))
                so_du_co_nt001 = (decimal)so_du_co_nt;

            // When ts_nv is "1", the opening balance is shown on the debit side only. In account
            // mode, credit is subtracted first. For example, debit 100 and credit 150 give -50,
            // which becomes 0 when khong_am is "1". With ts_nv not "1", the opening figures are
            // left as summed.
            if (ts_nv == "1")
            {
                if (dorsarel_no == "0")
                {
                    so_du_no001 -= so_du_co001;
                    so_du_no_nt001 -= so_du_co_nt001;
                }
                so_du_co001 = 0;
                so_du_co_nt001 = 0;
                if (khong_am == "1")
                {
                    so_du_no001 = so_du_no001 < 0 ? 0 : so_du_no001;
                    so_du_no_nt001 = so_du_no_nt001 < 0 ? 0 : so_du_no_nt001;
                }
            }
            // These sum the listed lines with the same account prefix. With no matching lines,
            // Compute returns DBNull and the totals stay 0.
            var ps_no = result.Tables[0].Compute("Sum(ps_no)", "tk LIKE '" + tk + "%'");
            var ps_co = result.Tables[0].Compute("Sum(ps_co)", "tk LIKE '" + tk + "%'");
            var ps_no_nt = result.Tables[0].Compute("Sum(ps_no_nt)", "tk LIKE '" + tk + "%'");
            var ps_co_nt = result.Tables[0].Compute("Sum(ps_co_nt)", "tk LIKE '" + tk + "%'");
            if (ps_no != null && !(ps_no is DBNull))
                so_du_no002 = (decimal)ps_no;
            if (ps_co != null && !(ps_co is DBNull))
                so_du_co002 = (decimal)ps_co;
            if (ps_no_nt != null && !(ps_no_nt is DBNull))
                so_du_no_nt002 = (decimal)ps_no_nt;
            if (ps_co_nt != null && !(ps_co_nt is DBNull))
                so_du_co_nt002 = (decimal)ps_co_nt;

            // Second balance call: same procedure choice and filter, with @Type 1 and the report
            // date Ngay_ct.
            if (dorsarel_no == "0")
                query = new SqlCommand("dbo.Getsdtk");
            else
                query = new SqlCommand("dbo.Getsdkh");
            query.CommandType = CommandType.StoredProcedure;
            query.Parameters.Add("@Type", SqlDbType.Int).Value = 1;
            query.Parameters.Add("@Ngay_ct", SqlDbType.DateTime).Value = Ngay_ct;
            query.Parameters.Add("@Advance", SqlDbType.VarChar).Value = string.Format("tk LIKE '{0}%' AND ma_dvcs LIKE '{1}%'", tk.Replace("'", "''"),
                _ma_dvcs.Replace("'", "''"));

            dsSum = SysObj.ExcuteReader(query);
            Debug.WriteLine(query.CommandText);
            if (dsSum == null || dsSum.Tables.Count == 0 || dsSum.Tables[0].Rows.Count == 0)
            {
                so_du_co_nt = so_du_no_nt = so_du_co = so_du_no = 0m;
            }
            else
            {
                if (_bu_tru == "2" && dorsarel_no == "1")
                {
                    foreach (DataRow drTable in dsSum.Tables[0].Rows)
                        drTable["tk"] = drTable["tk"].ToString().Substring(0, 3);
                }

                var grouped = from ck in dsSum.Tables[0].AsEnumerable()
                              group ck by new
                              {
                                  ma_kh = (dorsarel_no == "0") ? ck["tk"] : ck["ma_kh"],
                                  tk = ck["tk"]
                              } into g
                              select new
                              {
                                  g.Key,
                                  du_no00 = g.Sum(x => Cal(_bu_tru == "2" && dorsarel_no == "1", x.Field<decimal>("du_no00"), x.Field<decimal>("du_co00"))),
                                  du_co00 = g.Sum(x => Cal(_bu_tru == "2" && dorsarel_no == "1", x.Field<decimal>("du_co00"), x.Field<decimal>("du_no00"))),
                                  du_no_nt00 = g.Sum(x => Cal(_bu_tru == "2" && dorsarel_no == "1", x.Field<decimal>("du_no_nt00"), x.Field<decimal>("du_co_nt00"))),
                                  du_co_nt00 = g.Sum(x => Cal(_bu_tru == "2" && dorsarel_no == "1", x.Field<decimal>("du_co_nt00"), x.Field<decimal>("du_no_nt00"))),
                              };
                so_du_co_nt = grouped.Sum(x => x.du_co_nt00 < 0 ? 0 : x.du_co_nt00);
                so_du_no_nt = grouped.Sum(x => x.du_no_nt00 < 0 ? 0 : x.du_no_nt00);
                so_du_co = grouped.Sum(x => x.du_co00 < 0 ? 0 : x.du_co00);
                so_du_no = grouped.Sum(x => x.du_no00 < 0 ? 0 : x.du_no00);
            }
            if (so_du_no != null && !(so_du_no is DBNull))
                so_du_no003 = (decimal)so_du_no;
            if (so_du_co != null && !(so_du_co is DBNull))
                so_du_co003 = (decimal)so_du_co;
            if (so_du_no_nt != null && !(so_du_no_nt is DBNull))
                so_du_no_nt003 = (decimal)so_du_no_nt;
            if (so_du_co_nt != null && !(so_du_co_nt is DBNull))
                so_du_co_nt003 = (decimal)so_du_co_nt;

            // The closing balance is put on one side. With ts_nv "1" it goes to debit, otherwise
            // to credit, and the other side is zeroed. For example, in account mode with credit
            // 300 and debit 120, the credit becomes 180 and the debit 0. Negatives go to 0 only
            // when khong_am is "1".
            if (ts_nv == "1")
            {
                if (dorsarel_no == "0")
                {
                    so_du_no003 -= so_du_co003;
                    so_du_no_nt003 -= so_du_co_nt003;
                }
                so_du_co_nt003 = 0;
                so_du_co003 = 0;
                if (khong_am == "1")
                {
                    so_du_no003 = so_du_no003 < 0 ? 0 : so_du_no003;
                    so_du_no_nt003 = so_du_no_nt003 < 0 ? 0 : so_du_no_nt003;
                }
            }
            else
            {
                if (dorsarel_no == "0")
                {
                    so_du_co003 -= so_du_no003;
                    so_du_co_nt003 -= so_du_no_nt003;
                }
                so_du_no_nt003 = 0;
                so_du_no003 = 0;
                if (khong_am == "1")
                {
                    so_du_co003 = so_du_co003 < 0 ? 0 : so_du_co003;
                    so_du_co_nt003 = so_du_co_nt003 < 0 ? 0 : so_du_co_nt003;
                }
            }

            string _cv;
            string _cv2;

            // Labels name the side that is positive. When neither side is above 0, a neutral label
            // is used.
            if (M_LAN == "V")
            {
                _cv = so_du_no001 > 0 ? "Số dư nợ đầu kỳ:" : so_du_co001 > 0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:";
                _cv2 = so_du_no003 > 0 ? "Số dư nợ cuối kỳ:" : so_du_co003 > 0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:";
            }
            else
            {
                _cv = so_du_no001 > 0 ? "Opening debit balance:" : so_du_co001 > 0 ? "Opening credit balance:" : "Opening balance:";
                _cv2 = so_du_no003 > 0 ? "Closing debit balance:" : so_du_co003 > 0 ? "Closing credit balance:" : "Closing balance:";
            }

            // Summaries are pinned to the bottom. Each definition puts a precomputed text in the
            // summary row of one column. Labels go under dien_giai, debit amounts under ps_no and
            // credit amounts under ps_co, formatted with the base-currency format.
            f.DataGrid.FieldSettings.SummaryDisplayArea = SummaryDisplayAreas.BottomFixed;
            f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = _cv },
                Key = "tcSddk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            }); // Số dư đầu kỳ
            f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = so_du_no001.ToString(sIp_tien) },
                Key = "tcNo_dk",
                StringFormat = "{0}",
                SourceFieldName = "ps_no"
            }); //ps_no dư đầu kỳ;
            f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = so_du_co001.ToString(sIp_tien) },
                Key = "tcCo_dk",
                StringFormat = "{0}",
                SourceFieldName = "ps_co"
            }); //ps_co dư đầu kỳ;
            //--------------------------
            f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator
                {
                    Value = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:"
                },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            }); // "Tổng phát sinh trong kỳ :"
            f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = so_du_no002.ToString(sIp_tien) },
                Key = "tcPs_no",
                StringFormat = "{0}",
                SourceFieldName = "ps_no"
            }); //ps_no trong ky;
            f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = so_du_co002.ToString(sIp_tien) },
                Key = "tcPs_co",
                StringFormat = "{0}",
                SourceFieldName = "ps_co"
            }); //ps_co trong ky;
            //--------------------------
            f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = _cv2 },
                Key = "tcSdck",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            }); //"Số dư cuối kỳ :"
            f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = so_du_no003.ToString(sIp_tien) },
                Key = "tcNo_ck",
                StringFormat = "{0}",
                SourceFieldName = "ps_no"
            }); //ps_no dư cuối kỳ;
            f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = so_du_co003.ToString(sIp_tien) },
                Key = "tcCo_ck",
                StringFormat = "{0}",
                SourceFieldName = "ps_co"
            }); //ps_co dư cuối kỳ;

            // Read from the filter row, not from mau_bc_nt. The column is typed int, so the cast
            // holds. Foreign amounts use the foreign-currency format.
            if ((int)dtFilter.Rows[0]["mau_bc"] == 1)
            {
                f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                                                                   {
                                                                       Calculator =
                                                                           new ValueSummaryCalculator
                                                                           {
                                                                               Value =
                                                                                   so_du_no_nt001.ToString(
                                                                                       sIp_tien_nt)
                                                                           },
                                                                       Key = "tcNo_dk_nt",
                                                                       StringFormat = "{0}",
                                                                       SourceFieldName = "ps_no_nt"
                                                                   }); //ps_no dư đầu kỳ;
                f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                                                                   {
                                                                       Calculator =
                                                                           new ValueSummaryCalculator
                                                                           {
                                                                               Value =
                                                                                   so_du_co_nt001.ToString(
                                                                                       sIp_tien_nt)
                                                                           },
                                                                       Key = "tcCo_dk_nt",
                                                                       StringFormat = "{0}",
                                                                       SourceFieldName = "ps_co_nt"
                                                                   }); //ps_co dư đầu kỳ;
                //--------------------------
                f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                                                                   {
                                                                       Calculator =
                                                                           new ValueSummaryCalculator
                                                                           {
                                                                               Value =
                                                                                   so_du_no_nt002.ToString(
                                                                                       sIp_tien_nt)
                                                                           },
                                                                       Key = "tcPs_no_nt",
                                                                       StringFormat = "{0}",
                                                                       SourceFieldName = "ps_no_nt"
                                                                   }); //ps_no trong ky;
                f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                                                                   {
                                                                       Calculator =
                                                                           new ValueSummaryCalculator
                                                                           {
                                                                               Value =
                                                                                   so_du_co_nt002.ToString(
                                                                                       sIp_tien_nt)
                                                                           },
                                                                       Key = "tcPs_co_nt",
                                                                       StringFormat = "{0}",
                                                                       SourceFieldName = "ps_co_nt"
                                                                   }); //ps_co trong ky;
                //--------------------------
                f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                                                                   {
                                                                       Calculator =
                                                                           new ValueSummaryCalculator
                                                                           {
                                                                               Value =
                                                                                   so_du_no_nt003.ToString(
                                                                                       sIp_tien_nt)
                                                                           },
                                                                       Key = "tcNo_ck_nt",
                                                                       StringFormat = "{0}",
                                                                       SourceFieldName = "ps_no_nt"
                                                                   }); //ps_no dư cuối kỳ;
                f.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
                                                                   {
                                                                       Calculator =
                                                                           new ValueSummaryCalculator
                                                                           {
                                                                               Value =
                                                                                   so_du_co_nt003.ToString(
                                                                                       sIp_tien_nt)
                                                                           },
                                                                       Key = "tcCo_ck_nt",
                                                                       StringFormat = "{0}",
                                                                       SourceFieldName = "ps_co_nt"
                                                                   }); //ps_co dư cuối kỳ;
            }

            // Sets the language id for the detail form, then blocks until it closes.
            f.frmBrw.LanguageID = "GltcbDetail";
            f.ShowDialog();

        }

        /// <summary>
        /// Prepares the print dataset. It holds a copy of the header table as the first table and
        /// the printable report rows as a second table named "Table", which is handed to the print
        /// form.
        /// </summary>
        void _browser_F7(object sender, EventArgs e)
        {
            var f = new GltcbIn();
            if (M_LAN != "V") f.Title = "Report form list";
            var dSource = dtGltcb.DefaultView.RowFilter;
            var dsPrint = new DataSet();
            // A copy is added because a DataTable can belong to only one DataSet. This also leaves
            // dtInfo free for the next print.
            dsPrint.Tables.Add(dtInfo.Copy());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltcb, "Table");
            dtGltcb.DefaultView.Sort = "stt,ma_so";            
            // Only rows with in_ck = 1 are printed, in stt, ma_so order, whatever the view filter
            // is. With none, an empty table of the same columns is printed.
            DataRow[] printRows = dtGltcb.DefaultView.ToTable().Select("in_ck = 1");
            dsPrint.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dtGltcb.Clone());
            // The printed-rows table is given the name "Table" whichever of the two sources
            // produced it.
            dsPrint.Tables[1].TableName = "Table";
            f.DsPrint = dsPrint;
            f.ShowDialog();
        }

        /// <summary>
        /// Static captions that switch between the Vietnamese and English text by M_LAN.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                return M_LAN == "V" ? "Ngoại tệ" : "Fc";
            }
        }

        /// <summary>
        /// Includes the base currency code. For example, "VND" gives "Report form VND/Fc" in
        /// English.
        /// </summary>
        public static string ReportTypeCaption
        {
            get
            {
                return M_LAN == "V" ? "Mẫu " + M_ma_nt0 + "/Ngoại tệ" : "Report form " + M_ma_nt0 + "/Fc";
            }
        }

        public static string Bu_tru0
        {
            get
            {
                return M_LAN == "V" ? "Không" : "No";
            }
        }
        public static string Bu_tru1
        {
            get
            {
                return M_LAN == "V" ? "Có" : "Yes";
            }
        }
        /// <summary>
        /// Returns value1 as a decimal, or value1 minus value2 when bu_tru is true. Null or DBNull
        /// counts as 0. For example, 100 and 30 give 70 with netting and 100 without. Both values
        /// must be boxed decimals when present.
        /// </summary>
        public static decimal Cal(bool bu_tru, object value1, object value2)
        {
            decimal number = 0;
            decimal number2 = 0;
            if (!(value1 is DBNull) && value1 != null) number = (decimal)value1;
            if (!(value2 is DBNull) && value2 != null) number2 = (decimal)value2;
            return bu_tru ? number - number2 : number;
        }
    }
}

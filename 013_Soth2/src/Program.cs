/*
 * Runs a summary report: the user filters it in a dialog, the data comes from a stored procedure,
 * and the result shows in a grid browser with totals, drill-down, sorting and printing. Run
 * creates a StartUp and calls Show, which reads the command row for the menu id, collects filter
 * values, calls the procedure named in that row and opens the browser. From then on, the browser's
 * key events call back into this class. The handlers share dsSoth2, whose first three result
 * tables hold main rows, detail rows and group names, plus a filter table and a "tbSum" totals
 * table added locally. Grouping and sorting go through one SortTable, whose settings are rebuilt
 * on each reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using JalroTra;
using System.Globalization;
using System.Windows;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using System.Diagnostics;
using System.Windows.Threading;
using SmReport;
using System.Data;
using Arcd1;

#region Referents

namespace Soth2
{
    /// <summary>
    /// Entry class for the report; static fields such as DataOption, KindStyleReport and the number
    /// formats are shared by all instances, while the data set, browser and query are per instance.
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Drives the whole report run and blocks in two modal dialogs, first the filter form and
        /// then the browser, so it returns only after the user closes the browser or an exit path
        /// is taken.
        /// </summary>
        private void Show(string id)
        {
            // The command row supplies the report file, window titles, stored procedure name and
            // the browse field lists used further down.
            drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);

            Ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");
            // Nếu tìm không thấy dòng lệnh thoát ra
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                // In a process named ZalnoVel the method only returns and the application keeps
                // running; elsewhere Shutdown ends the whole application.
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    return;
                else
                {
                    // Every failure or cancel path in this method repeats the same check, so the
                    // ZalnoVel process survives a closed report while a standalone run ends.
                    Application.Current.Shutdown();
                    return;
                }
            }
            // Passed later to ReportManager when F7 prints.
            ReportID = drCommandInfo["rep_file"].ToString();

            //Tạo thông tin tiêu đề báo cáo
            dtInfo = new DataTable("tblInfo");
            // Header table for printing: two code captions, two name captions and the date range;
            // one row is added per run, chosen by report kind.
            dtInfo.Columns.Add(new System.Data.DataColumn("ma", typeof(string)));
            dtInfo.Columns.Add(new System.Data.DataColumn("ma2", typeof(string)));
            dtInfo.Columns.Add(new System.Data.DataColumn("ten", typeof(string)));
            dtInfo.Columns.Add(new System.Data.DataColumn("ten2", typeof(string)));
            dtInfo.Columns.Add(new System.Data.DataColumn("ngay_ct1", typeof(System.DateTime)));
            dtInfo.Columns.Add(new System.Data.DataColumn("ngay_ct2", typeof(System.DateTime)));
            // Tạo các thông tin ẩn
            try
            {
                // If reading any option throws, the rest are skipped and stay null;
                // decimal.ToString with a null format then falls back to the general format in
                // ToS.
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");

                // These strings are .NET numeric format strings that ToS applies to quantities,
                // prices and amounts in local and foreign currency.
                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");

            }
            catch (Exception) { }


            /* Tạo DataTable để lưu thông tin điều kiện lộc */
            dtFilter = new DataTable("Filter");
            // The filter form binds to this one-row table through DataContext, so the dialog
            // writes the user's choices straight into row 0.
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("loai_bc", typeof(int)),
                 new DataColumn("ct_theo", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau", typeof(int)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("gd", typeof(string)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_kh", typeof(string)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_vt", typeof(string)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_kho", typeof(string)) });
            dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ma_dvcs", typeof(string)) });
            
            /* Quy dinh mac dinh hien thi thong tin dieu kien loc */
            dtFilter.Rows.Add(new object[] { 1, 1, 1, 0,"","","","" });
           
          

            // Hien thi dieu kien loc
            Soth2Loc frmSoth2 = new Soth2Loc();
            // DataContext must be set before ShowDialog so the form's bindings see the default
            // row.
            frmSoth2.DataContext = dtFilter;
            frmSoth2.BindingSysObj = SysObj;
           
            // Vietnamese ("V") uses the bar column; any other language uses bar2.
            frmSoth2.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
            SysFunc.LoadIcon(frmSoth2);
           
            // Ket thuc neu nhan Cancel
            if (frmSoth2.ShowDialog() == false)
            {
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    return;
                else
                {
                    Application.Current.Shutdown();
                    return;
                }
            }

            /* Lay thong tin nguoi dung nhap vao */
            int nIndexStyle = (int)dtFilter.Rows[0]["mau"];

            // Ma khach / Ma vat tu / Ma kho / Ma don vi
            Ma_kh = dtFilter.Rows[0]["ma_kh"].ToString().Trim();
            // These are read from the bound table, while the SQL condition below reads the text
            // boxes directly; the two agree only through the form's bindings.
            Ma_vt = dtFilter.Rows[0]["ma_vt"].ToString().Trim();
            Ma_kho = dtFilter.Rows[0]["ma_kho"].ToString().Trim();
            Ma_dvcs = dtFilter.Rows[0]["ma_dvcs"].ToString().Trim();
            // The transaction code is matched exactly, unlike the other codes.
            Ma_gd = frmSoth2.txtMa_gd.Text.Trim();

            // Loai bao cao (khach / du an / nhan vien / nhap xuat)
            string sLoaiBC = dtFilter.Rows[0]["loai_bc"].ToString();

            // Tao dieu kien loc
            string sAdv = "1=1";
            // Quotes are doubled so a value like KH'1 becomes ma_kh like 'KH''1%'; LIKE with a
            // trailing % matches any code that starts with the typed text.
            if (Ma_gd != "") sAdv += " AND ma_gd = '" + Ma_gd.Replace("'", "''") + "'";
            if (!String.IsNullOrEmpty(frmSoth2.txtMa_kh.Text)) sAdv += " AND ma_kh like '" + frmSoth2.txtMa_kh.Text.Trim().Replace("'", "''") + "%'";
            if (!String.IsNullOrEmpty(frmSoth2.txtMa_vt.Text)) sAdv += " AND ma_vt like '" + frmSoth2.txtMa_vt.Text.Trim().Replace("'", "''") + "%'";
            if (!String.IsNullOrEmpty(frmSoth2.txtMaKho.Text)) sAdv += " AND ma_kho like '" + frmSoth2.txtMaKho.Text.Trim().Replace("'", "''") + "%'";
            if (!String.IsNullOrEmpty(frmSoth2.txtMa_dvcs.Text)) sAdv += " AND ma_dvcs LIKE '" + frmSoth2.txtMa_dvcs.Text.Trim().Replace("'", "''") + "%'";
            // The form's own advanced condition is appended unless it is empty or the neutral 1=1
            // it starts from.
            if (frmSoth2.AdvanceFilter != null && frmSoth2.AdvanceFilter.Length > 0 && frmSoth2.AdvanceFilter != "1=1")
                sAdv += " AND " + frmSoth2.AdvanceFilter;

            // The full condition string is passed to the procedure as @Advance, not applied on the
            // client.
            Debug.WriteLine(sAdv);
            /* Lay du lieu bao cao */
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            // The command is kept in cmdQuery so Ctrl+R can run the same query again with the same
            // parameters.
            cmdQuery.CommandType = CommandType.StoredProcedure;
            cmdQuery.Parameters.Add("@loai_bc", SqlDbType.VarChar).Value = dtFilter.Rows[0]["loai_bc"].ToString().Trim();
            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = frmSoth2.txtNgay_ct1.Value;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = frmSoth2.txtNgay_ct2.Value;
            cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = sAdv;
            // On a null result or a set with no tables the report ends like a cancel; later code
            // reads table indexes 0, 1 and 2.
            dsSoth2 = SysObj.ExcuteReader(cmdQuery);

            // Neu sai du lieu bao cao, ket thuc
            if (dsSoth2 == null || dsSoth2.Tables.Count == 0)
            {
                if (Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    return;
                else
                {
                    Application.Current.Shutdown();
                    return;
                }
            }

            // Table 2 holds group codes and names (ma_nh / ten_nh) that SortTable uses to label
            // group rows when OnOption sorts.
            _groupList = dsSoth2.Tables[2];
            // SumColumns lists the columns SortTable totals per group; TagColumn lets it tell
            // detail rows from the rows it adds.
            _tableSort.NameList = new SortTableNameList(_groupList) { CodeColumn = "ma_nh", NameColumn = "ten_nh" };
            _tableSort.DescriptColumn = "ten";
            _tableSort.SumColumns = new string[] { "so_luong", "tien2", "tien_nt2", "thue", "thue_nt","ck","ck_nt","pt","pt_nt", "t_tien", "t_tien_nt", "tien", "tien_nt","lai","lai_nt" };
            _tableSort.TagColumn = "tag";

           
            //Ket hop voi thong tin dieu kien bao de bao cao tao Summaries
            dsSoth2.Tables.Add(dtFilter);
            // Xac dinh kieu bao cao
            KindStyleReport = Convert.ToInt16(frmSoth2.txtMau_bc.Value);
            // Tao cac truong thong tin
            if (M_LAN.Equals("V")) if (KindStyleReport == 1) sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray()); else sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else if (KindStyleReport == 1) sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray()); else sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());


           
            //De tao truong nhap tom tat
            DateTime dtTu = Convert.ToDateTime(frmSoth2.txtNgay_ct1.Value);
            // These dates go into every header row added below.
            DateTime dtDen = Convert.ToDateTime(frmSoth2.txtNgay_ct2.Value);

            // Replaces the [ma], [ma2], [ten], [ten2] placeholders in the field list with captions
            // matching the report kind; "[ma]" does not match inside "[ma2]", so the order of the
            // replacements is free.
            string sFields = sFieldArrays[0];
            switch (frmSoth2.txtLoai_bc.Value.ToString())
            {
                // Kind 1 reports by customer, 2 by project, 3 by staff; any other value is treated
                // as import/export reason.
                case "1" :
                    sFields=sFields.Replace("[ma]", "Mã khách hàng");
                    sFields = sFields.Replace("[ma2]", "Customer ID");
                    sFields = sFields.Replace("[ten]","Tên khách hàng");
                    sFields = sFields.Replace("[ten2]","Customer name");
                    dtInfo.Rows.Add(new object[] {"MÃ KHÁCH","CUSTOMER ID","TÊN KHÁCH HÀNG","CUSTOMER NAME", dtTu,dtDen });
                    break;
                case "2":
                    sFields=sFields.Replace("[ma]", "Mã dự án");
                    sFields = sFields.Replace("[ma2]", "Project ID");
                    sFields = sFields.Replace("[ten]", "Tên dự án");
                    sFields = sFields.Replace("[ten2]", "Project name");
                    dtInfo.Rows.Add(new object[] {"MÃ DỰ ÁN","PROJECT ID","TÊN DỰ ÁN", "PROJECT NAME", dtTu,dtDen });
                    break;
                case "3":
                    sFields=sFields.Replace("[ma]", "Mã nhân viên");
                    sFields = sFields.Replace("[ma2]", "Staff ID");
                    sFields = sFields.Replace("[ten]", "Tên nhân viên");
                    sFields = sFields.Replace("[ten2]", "Staff name");
                    dtInfo.Rows.Add(new object[] {"MÃ NHÂN VIÊN","STAFF ID", "TÊN NHÂN VIÊN","STAFF NAME", dtTu,dtDen }); 
                    break;
                default:
                    sFields=sFields.Replace("[ma]", "Mã nhập xuất");
                    sFields = sFields.Replace("[ma2]", "Reason ID");
                    sFields = sFields.Replace("[ten]", "Tên nhập xuất");
                    sFields = sFields.Replace("[ten2]", "Reason name");
                    dtInfo.Rows.Add(new object[] {"MÃ NHẬP XUẤT","REASON ID","TÊN NHẬP XUẤT", "REASON NAME", dtTu,dtDen });
                    break;
            }        
            // Tao browser
            oBrowse = new FormBrowse(SysObj, dsSoth2.Tables[0].DefaultView, sFields);
            // F5 opens the detail view, F7 prints, F11 opens the sort and filter options, and
            // Ctrl+R reloads the data.
            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

            // Bold styling is set up once the grid is loaded, because the records it styles exist
            // only then.
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);
            
            SysFunc.LoadIcon(oBrowse.frmBrw);
            // The sixth toolbar button's text is set to "Sort", probably the button that opens the
            // options handled by OnOption.
            var uielementTool = oBrowse.frmBrw.ToolBar.FindName("tbReport");
            if (uielementTool != null)
            {
                var toolbar = uielementTool as ToolBar;
                (toolbar.Items[5] as ToolBarButton).Text = M_LAN.Equals("V") ? "Sắp xếp" : "Sort";
            }
           
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? drCommandInfo["bar"].ToString() : drCommandInfo["bar2"].ToString());
            // Must come after oBrowse is created, because AddSummeries clears and sets summaries
            // on the browser's grid; the returned "tbSum" table is what F7 prints.
            DataTable dtSum = AddSummeries(dsSoth2.Tables[0]);
            dsSoth2.Tables.Add(dtSum);

            oBrowse.frmBrw.LanguageID = "Soth2_2"; //Language ID 
            // Blocks until the browser closes; the key handlers run while it is open.
            oBrowse.ShowDialog();
        }         

        /// <summary>
        /// Styles each visible data row bold when its tag is blank and normal otherwise; the tag
        /// test matches the one OnOption uses to number rows.
        /// </summary>
        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            BasicGridView grid = (BasicGridView)sender;
            // RecordsInViewChanged fires as rows scroll into view, and RecordPresenter.FromRecord
            // returns null for rows without a visual, so styling is redone on every change.
            grid.RecordsInViewChanged += delegate(object d, Infragistics.Windows.DataPresenter.Events.RecordsInViewChangedEventArgs args)
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    DataRecord record = grid.Records[i] as DataRecord;
                    if (record == null) continue;

                    RecordPresenter recordPresenter = RecordPresenter.FromRecord(record);

                    if (recordPresenter != null)
                    {
                        if (record.RecordType == RecordType.DataRecord)
                        {
                            if ((record.DataItem as DataRowView)["tag"].ToString().Trim() == "")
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

            // Unsubscribing keeps a second Loaded event from adding another copy of the scroll
            // handler.
            grid.Loaded -= DataGrid_Loaded;
        }

        /// <summary>
        /// Returns a one-row table named "tbSum" with the same columns as the input, holding
        /// "Total:" in ten and the column totals. As a side effect it replaces the grid's summary
        /// row.
        /// </summary>
        private DataTable AddSummeries(DataTable dtTotal)
        {
            DataTable dt= dtTotal.Clone();
            dt.TableName = "tbSum";
            DataRow r = dt.NewRow();
            // The row is added before the empty check, so an empty or null input still yields a
            // table with just the caption row.
            dt.Rows.Add(r);
            r["ten"] = M_LAN.Equals("V") ? "Tổng cộng:" : "Total:";
            if (dtTotal == null || dtTotal.Rows.Count == 0) return dt;

            try
            {
                // Only rows with a non-blank ma count, which leaves out rows without a code. Every
                // key is the empty string from Substring(0, 0), so all counted rows fall into one
                // group and the loop runs at most once.
                var query = from t in dtTotal.AsEnumerable()
                            where (t.Field<string>("ma") != null && t.Field<string>("ma").ToString().Trim() != "")
                            group t by ( t.Field<string>("tag").Substring(0, 0))  into g
                            select new
                            {
                                // ToDec turns null and DBNull into 0, so missing amounts add
                                // nothing.
                                so_luong = g.Sum(x => ToDec(x.Field<object>("so_luong"))),
                                tien_nt2 = g.Sum(x => ToDec(x.Field<object>("tien_nt2"))),
                                tien2 = g.Sum(x => ToDec(x.Field<object>("tien2"))),
                                thue_nt = g.Sum(x => ToDec(x.Field<object>("thue_nt"))),
                                thue = g.Sum(x => ToDec(x.Field<object>("thue"))),
                                ck_nt = g.Sum(x => ToDec(x.Field<object>("ck_nt"))),
                                ck = g.Sum(x => ToDec(x.Field<object>("ck"))),
                                pt_nt = g.Sum(x => ToDec(x.Field<object>("pt_nt"))),
                                pt = g.Sum(x => ToDec(x.Field<object>("pt"))),
                                lai_nt = g.Sum(x => ToDec(x.Field<object>("lai_nt"))),
                                lai = g.Sum(x => ToDec(x.Field<object>("lai"))),
                                tien_nt = g.Sum(x => ToDec(x.Field<object>("tien_nt"))),
                                tien = g.Sum(x => ToDec(x.Field<object>("tien"))),
                            };
               
                foreach (var n in query)
                {
                    Debug.WriteLine(n.so_luong, "so_luong");
                    // Summary definitions are cleared before AddValueSummary so repeated calls,
                    // such as after Ctrl+R, leave one summary row and not several.
                    this.oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.AddValueSummary(
                    new string[] { "ten", "so_luong", "tien_nt2", "tien2", "thue_nt", "thue", "ck_nt", "ck", "pt_nt", "pt", "lai_nt", "lai", "tien_nt", "tien" },
                     new string[] { M_LAN.Equals("V") ? "Tổng cộng:" : "Total:", ToS(n.so_luong, sIp_sl), ToS(n.tien_nt2, sIp_tien_nt), ToS(n.tien2, sIp_tien), ToS(n.thue_nt, sIp_tien_nt), ToS(n.thue, sIp_tien), ToS(n.ck_nt, sIp_tien_nt), ToS(n.ck, sIp_tien), ToS(n.pt_nt, sIp_tien_nt), ToS(n.pt, sIp_tien), ToS(n.lai_nt, sIp_tien_nt), ToS(n.lai, sIp_tien), ToS(n.tien_nt, sIp_tien_nt), ToS(n.tien, sIp_tien) });
    
                    // The same totals are stored as numbers in the tbSum row for printing, while
                    // the grid gets them as formatted strings.
                    r["so_luong"] = n.so_luong;
                    r["tien_nt2"] = n.tien_nt2;
                    r["tien2"] = n.tien2;
                    r["thue_nt"] = n.thue_nt;
                    r["thue"] = n.thue;
                    r["ck_nt"] = n.ck_nt;
                    r["ck"] = n.ck;
                    r["pt_nt"] = n.pt_nt;
                    r["pt"] = n.pt;
                    r["lai_nt"] = n.lai_nt;
                    r["lai"] = n.lai;
                    r["tien_nt"] = n.tien_nt;
                    r["tien"] = n.tien;
                    
                }
            }
            catch (Exception ex)
            {
                // Any failure in the totals, such as a missing column, is only logged, and the
                // caption-only row is returned.
                Debug.WriteLine(ex.Message);
            }

            return dt;
        }

        // Riêng class này
        private string ToS(object value, string format)
        {
            // Returns "" for null or DBNull, so a missing total shows as blank and not as 0.
            if (value == null || value is DBNull) return "";
            return Convert.ToDecimal(value).ToString(format);
        }

        /// <summary>
        /// Always formats with en-US rules so the decimal point is "." as DataTable filter
        /// expressions expect; null and DBNull give "0", which GetFilter treats as no bound.
        /// </summary>
        private string ToS(object value)
        {
            if (value == null || value is DBNull) return "0";
            return Convert.ToDecimal(value).ToString(new System.Globalization.CultureInfo("en-US"));
        }

        /// <summary>
        /// Maps null and DBNull to 0 so sums skip missing values without throwing.
        /// </summary>
        private decimal ToDec(object value)
        {
            if (value == null || value is DBNull) return 0;
            return Convert.ToDecimal(value);
        }

        private void oBrowse_F11(object sender, EventArgs e)
        {
            // Hiển thị thông tin tùy chọn
            OnOption();
        }

        /// <summary>
        /// Shows the option dialog, then filters, groups and sorts the main rows on the client and
        /// puts the result in the grid; the stored procedure is not called again.
        /// </summary>
        public void OnOption()
        {
            // DataOption is static and null until the first confirmed dialog; the dialog gets the
            // previous choices so they are kept between uses.
            Soth2F10 frmSortOption = new Soth2F10 (DataOption);
            if (frmSortOption.ShowDialog() != true) return;

            // Get new data of option
            DataOption = (frmSortOption as FrameworkElement).DataContext as DataTable;

            // Get filter string
            string filter = GetFilter();
            Debug.WriteLine(filter);
            // Filter data
            DataRow[] foundRows = dsSoth2.Tables[0].Select(filter);
            // CopyToDataTable throws on an empty sequence, so the Any check comes first; with no
            // match the grid keeps its current rows.
            if (foundRows.Any()) _tableSort.OriginalData = foundRows.CopyToDataTable();
            else
            {
                return;
            }
            
            // Group and sort data
            _tableSort.GroupColumns = GroupFields();
            // GroupFields and SortFields both read DataOption, which has just been replaced.
            _tableSort.SortExpression = SortFields();

            // Handing event outside
            oBrowse.frmBrw.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Queued at Background priority on the browser's dispatcher, so sorting runs after
                // the dialog has closed and pending UI work is done.
                DataTable dtTable = _tableSort.Sort();
                int n = 1;

                foreach (DataRow r in dtTable.Rows)
                {
                    // Only rows with a non-blank tag are numbered, so rows SortTable adds for
                    // groups keep no stt and the count runs 1, 2, 3 over detail rows.
                    if (r["tag"].ToString().Trim() != "") r["stt"] = n++;
                }
                oBrowse.DataGrid.DataSource = dtTable.DefaultView;
            }), DispatcherPriority.Background);
        }

        
        /// <summary>
        /// Turns the three group choices into SortTable column names: group1 "2", group2 "0",
        /// group3 "1" gives ";nh2;nh1", then ["nh2", "nh1"]. It returns null when all three are
        /// "0", meaning no grouping.
        /// </summary>
        private string[] GroupFields()
        {
            // Get group fields
            string groupfield = "";
            string g1 = DataOption.Rows[0]["group1"].ToString();
            string g2 = DataOption.Rows[0]["group2"].ToString();
            string g3 = DataOption.Rows[0]["group3"].ToString();
            if (g1 != "0") groupfield += ";nh" + g1;
            if (g2 != "0") groupfield += ";nh" + g2;
            if (g3 != "0") groupfield += ";nh" + g3;
            if (groupfield == "") return null;
            return groupfield.Substring(1).Split(";".ToCharArray());
        }

        /// <summary>
        /// Builds the sort expression: group columns first, then tag so rows inside a group stay
        /// together, then the chosen order column. For groups 2, 0, 1 and sortby "3" the string
        /// ",nh2,nh1,tag,so_luong" loses its first comma.
        /// </summary>
        private string SortFields()
        {
            // Get group
            string sortfield = "";
            string g1 = DataOption.Rows[0]["group1"].ToString();
            string g2 = DataOption.Rows[0]["group2"].ToString();
            string g3 = DataOption.Rows[0]["group3"].ToString();
            string orderby = DataOption.Rows[0]["sortby"].ToString();
            if (g1 != "0") sortfield += ",nh" + g1;
            if (g2 != "0") sortfield += ",nh" + g2;
            if (g3 != "0") sortfield += ",nh" + g3;
            if (sortfield != "") sortfield += ",tag";
            switch(orderby)
            {
                // sortby 1 to 4 pick code, name, quantity or amount; any other value adds no order
                // column.
                case "1": sortfield += ",ma"; break;
                case "2": sortfield += ",ten"; break;
                case "3": sortfield += ",so_luong"; break;
                case "4": sortfield += ",tien"; break;
            }
            return sortfield.Substring(1);
        }

        /// <summary>
        /// Builds a DataTable.Select expression from the quantity and amount bounds. A bound of 0
        /// means no limit. For example, so_luong1 = 10 and tien2 = 5000 give "so_luong &gt;= 10 and
        /// tien2 &lt;= 5000".
        /// </summary>
        private string GetFilter()
        {
            string filter = "";
            string temp;
            // Lay dieu kien so luong
            temp = ToS(DataOption.Rows[0]["so_luong1"]).Trim();
            if (temp != "0") filter += " and so_luong >= " + temp;
            temp = ToS(DataOption.Rows[0]["so_luong2"]).Trim();
            if (temp != "0") filter += " and so_luong <= " + temp;
            // Lay dieu kien tien
            temp = ToS(DataOption.Rows[0]["tien1"]).Trim();
            Debug.WriteLine(temp);
            // The amount bounds apply to column tien2, not tien.
            if (temp != "0") filter += " and tien2 >= " + temp;
            temp = ToS(DataOption.Rows[0]["tien2"]).Trim();
            if (temp != "0") filter += " and tien2 <= " + temp;
            // return
            if (filter.Length > 0) return filter.Substring(5);
            return "";
        }

        /// <summary>
        /// Logs each name in a "name:rest;name:rest" field list that is not a column of the table.
        /// For "ma:100;ten:200" it checks ma and ten. Nothing is thrown or changed.
        /// </summary>
        public static void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;

            bool found = false;
            DataColumnCollection cols = data.Columns;
            string[] containf = fieldList.Split(";".ToCharArray());
            string[] valuef;
            foreach (string each in containf)
            {
                valuef = each.Split(":".ToCharArray());
                found = false;
                for (int i = 0; i < cols.Count; i++)
                {
                    if (cols[i].ColumnName == valuef[0])
                    {
                        found = true;
                        break;
                    }
                }
                if (!found) Debug.WriteLine(string.Format("Column {0} is invalid.", valuef[0]));
            }
        }

        /// <summary>
        /// The result comes only from TryParse's out value. For null input the default's own text
        /// is parsed; for text that does not parse, the out value is zero. Current culture rules
        /// apply.
        /// </summary>
        public decimal ParseDecimal(object obj, decimal defaultvalue)
        {
            decimal retval = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out retval);
            return retval;
        }

        /// <summary>
        /// Runs the saved query again, swaps the new data into the grid and rebuilds the sort
        /// settings and totals, then tries to keep the active row by index.
        /// </summary>
        private void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            //load lại dữ liệu
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (dsSoth2 == null || ds == null) return;
            
            // Lưu lại vị trí dòng hiện thời
            string filter = dsSoth2.Tables[0].DefaultView.RowFilter;
            DataRecord r = oBrowse.ActiveRecord;
            int index = 0;
            if (r != null) index = r.Index;

            //lưu dòng tổng 
            int j = ds.Tables.Count;
            for (; j < dsSoth2.Tables.Count; j++)
            {
                DataTable dt = dsSoth2.Tables[j];
                dsSoth2.Tables.RemoveAt(j);
                ds.Tables.Add(dt);
            }
            dsSoth2 = ds;

            // The grid now shows the unsorted result again, replacing any order set through
            // OnOption.
            oBrowse.DataGrid.DataSource = dsSoth2.Tables[0].DefaultView;
            
            // Same SortTable setup as in Show, pointed at the reloaded group table.
            _groupList = dsSoth2.Tables[2];
            _tableSort.NameList = new SortTableNameList(_groupList) { CodeColumn = "ma_nh", NameColumn = "ten_nh" };
            _tableSort.DescriptColumn = "ten";
            _tableSort.SumColumns = new string[] { "so_luong", "tien2", "tien_nt2", "thue", "thue_nt","ck","ck_nt","pt","pt_nt", "t_tien", "t_tien_nt", "tien", "tien_nt","lai","lai_nt" };
            _tableSort.TagColumn = "tag";

            //update tinh tong
            this.oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            // The index is checked against the new record count because the reload may return
            // fewer rows.
            if (index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];

            // Totals are recomputed and added again so F7 prints values that match the reloaded
            // data.
            DataTable dtSum = AddSummeries(dsSoth2.Tables[0]);

            dsSoth2.Tables.Add(dtSum);
        }

        /// <summary>
        /// Opens a modal detail browser for the active row, listing the detail rows (result table
        /// 1) that share its ma code.
        /// </summary>
        private void _browser_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null) return;
            DataTable newTable = dsSoth2.Tables[1];
            DataRecord r = oBrowse.DataGrid.ActiveRecord as DataRecord;
            string ma = r.Cells["ma"].Value.ToString();
            string stt = r.Cells["stt"].Value.ToString();
            // Rows with a blank code or blank stt are skipped; OnOption leaves stt empty on rows
            // whose tag is blank.
            if (ma.Trim() == "" || stt.Trim() == "") return;
            //hiển thị chi tiết
            //lấy dòng
            DataTable dt = null;
            var foundRows = newTable.Select("ma='" + ma.Replace("'", "''") + "'");
            if (foundRows.Any()) dt = foundRows.CopyToDataTable();
            else
            {
                // With no matching detail rows, an empty clone keeps the columns so the browser
                // can still build its layout.
                dt = newTable.Clone();
            }

            string mau_bc = dtFilter.Rows[0]["mau"].ToString();
            string sFields = sFieldArrays[1];

            DataView dv = dt.DefaultView;
            // Detail rows are shown by document date, then by two further keys from the detail
            // table.
            dv.Sort = "ngay_ct, stt_ct_nkc, so_ct";

            FormBrowse frmBrowse = new FormBrowse(SysObj, dt.DefaultView, sFields);

            SysFunc.LoadIcon(frmBrowse.frmBrw);

            if (M_LAN.Equals("V")) frmBrowse.frmBrw.Title = "Chi tiết với: " + ma.Trim();
            else frmBrowse.frmBrw.Title = "Detail of " + ma.Trim();

            Debug.WriteLine(sFields);
            // Only logs field names from the detail list that are not columns of the detail table.
            Verify(newTable, sFields);
            frmBrowse.frmBrw.Title = SysFunc.Cat_Dau(frmBrowse.frmBrw.Title);
            frmBrowse.frmBrw.LanguageID = "Soth2_3"; //Language ID 
            frmBrowse.ShowDialog();

                
        }

        /// <summary>
        /// Sums one decimal column over rows where the first two key columns equal the first two
        /// values. For example, strKey "ma;nh1" and valueKey "KH01;A" add up rows with ma KH01 and
        /// nh1 A. Both strings need at least two parts.
        /// </summary>
        private decimal SumFunction(DataTable datatable, string columnname, string strKey, string valueKey)
        {
            decimal retval = 0;

            string[] key = strKey.Split(";".ToCharArray());
            string[] value = valueKey.Split(";".ToCharArray());
            decimal? sum = datatable.AsEnumerable().Where(r => r.Field<string>(key[0]) == value[0] && r.Field<string>(key[1]) == value[1])
                .Sum(x => x.Field<decimal?>(columnname));
            // The nullable Sum skips null cells; the result goes through ParseDecimal, which
            // converts it via its text form.
            if (sum.HasValue) retval = ParseDecimal(sum, 0);
            return retval;
        }

        /// <summary>
        /// Prints what the grid shows now, so sorting or filtering from OnOption carries into the
        /// report.
        /// </summary>
        private void _browser_F7(object sender, EventArgs e)
        {
            // In bao cao
            DataTable dtData = (oBrowse.DataGrid.DataSource as DataView).ToTable();
            dtData.TableName = "Table";
            ReportManager report = new ReportManager(SysObj, ReportID, KindStyleReport, ReportGroup);
            DataSet dsPrint = new DataSet();
            // Copies are used because a DataTable can belong to only one DataSet, and dtInfo and
            // tbSum already belong elsewhere; the report gets the tables in the order header,
            // Table, tbSum.
            dsPrint.Tables.Add(dtInfo.Copy());
            dsPrint.Tables.Add(dtData);
            dsPrint.Tables.Add(dsSoth2.Tables["tbSum"].Copy());
            report.Preview(dsPrint);
        }

        #region summary
        /// <summary>
        /// Custom grid summary named "Sum" that adds a column's numeric values only for records
        /// whose ma cell is non-blank.
        /// </summary>
        private class SumIfSummaryCalculator : SummaryCalculator
        {
            /// <summary>
            /// Running total kept between calls: BeginCalculation resets it, Aggregate adds to it,
            /// and EndCalculation returns it.
            /// </summary>
            private decimal nSum;
            public SumIfSummaryCalculator() { }

            #region Overloaded abstract method overrides

            public override string Description
            {
                get
                {
                    return "Sum";
                }
            }

            public override string DisplayName
            {
                get
                {
                    return "Sum";
                }
            }

            public override string Name
            {
                get
                {
                    return "Sum";
                }
            }

            /// <summary>
            /// Called once per record; a record with a blank code or a value that can't become a
            /// decimal adds nothing.
            /// </summary>
            public override void Aggregate(object dataValue, SummaryResult summaryResult, Record record)
            {
                decimal nValue;
                // Get the code cell value for the summary condition
                string val1 = ((record as DataRecord).Cells["ma"].Value).ToString().Trim();

                // Check the value is defined and the code cell is not empty
                if (ToDecimal(dataValue, out nValue, summaryResult, record) && val1.Length > 0)
                {
                    // Add value to summary value
                    nSum += nValue;
                }
            }

            public override void BeginCalculation(SummaryResult summaryResult)
            {
                // Set summary value to 0 before calculation
                nSum = 0;
            }

            /// <summary>
            /// Accepts numeric types and their nullable forms by checking the underlying type.
            /// </summary>
            public override bool CanProcessDataType(Type dataType)
            {
                // Check the data type available for this summary function
                Type nonNullableType = Infragistics.CoreUtilities.GetUnderlyingType(dataType);
                return Infragistics.Windows.Utilities.IsNumericType(nonNullableType);
            }

            public override object EndCalculation(SummaryResult summaryResult)
            {
                // Return calculated summary value
                return (object)nSum;
            }

            public bool IsNullOrEmpty(object value)
            {
                // Determines whether value is null,DBNull or empty string.
                if (value == null || (System.DBNull.Value == value))
                    return true;
                string str = value as string;
                if (str != null && 0 == str.Length)
                    return true;
                return false;
            }
            #endregion

            /// <summary>
            /// Converts a cell value to decimal. It fails on null, DBNull and empty strings, on
            /// double NaN or infinity and on float NaN or infinity. Other values go through the
            /// Infragistics converter, and the call succeeds only if that returns a decimal.
            /// </summary>
            private bool ToDecimal(object val, out decimal number, SummaryResult summaryResult, Record record)
            {
                number = 0;
                if (IsNullOrEmpty(val)) return false;
                // If the data is decimal return directly.
                if (false == val is decimal)
                {
                    // Assure that the double or float isn't one of our invalid values.
                    //
                    if (val is double && double.IsNaN((double)val))
                    { }
                    else
                    {
                        if (val is double)
                        {
                            if (double.IsNaN((double)val) || double.IsInfinity((double)val))
                                return false;
                        }
                        else if (val is float)
                        {
                            if (float.IsNaN((float)val) || float.IsInfinity((float)val))
                                return false;
                        }

                        // Convert the data value to a decimal.
                        val = Infragistics.CoreUtilities.ConvertDataValue(val, typeof(decimal), null, null);
                    }
                }

                if (val is decimal)
                {
                    number = (decimal)val;
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region Attribute

        DataTable dtcp = new DataTable();      

        SortTable _tableSort = new SortTable();
        /// <summary>
        /// Report style from the filter form; -1 until Show sets it, then passed to ReportManager
        /// when printing.
        /// </summary>
        static int KindStyleReport = -1;
        /// <summary>
        /// Overwritten in Show by the M_MA_NT0 option.
        /// </summary>
        public static string Ma_nt0 = "VND";

        #endregion

        public static string sIp_gia;
        public static string sIp_gia_nt;
        public static string sIp_tien;
        public static string sIp_tien_nt;
        public static string sIp_sl;
        public static string sNum_separator;
        public static string ReportID = "";
        /// <summary>
        /// Passed as the report group to ReportManager; nothing in this class changes it.
        /// </summary>
        public static string ReportGroup = "";
        /// <summary>
        /// Static option row shared between calls to OnOption; it holds group1 to group3, sortby
        /// and the quantity and amount bounds.
        /// </summary>
        public static DataTable DataOption = null;

        #region Data
        // Dataset cua bao cao
        private DataSet dsSoth2;

        // DataRow chứa thông tin command
        private DataRow drCommandInfo;

        // Bảng thông tin tiêu đề báo cáo
        private DataTable dtInfo;
        
        // DataTable chứa thông tin cần lọc
        private DataTable dtFilter;

        // FormBrowse
        private FormBrowse oBrowse;
        /// <summary>
        /// Browse field lists split on "|": index 0 for the main grid and index 1 for the F5 detail
        /// view.
        /// </summary>
        private string[] sFieldArrays;

        // Query Property
        private SqlCommand cmdQuery; 
        #endregion
        
        public StartUp() { }

        /// <summary>
        /// Sets Namespace on this instance, but Show runs on a new StartUp, so that run's instance
        /// fields start empty.
        /// </summary>
        public override void Run()
        {
            Namespace = "Soth2";
            new StartUp().Show(Menu_Id);

        }
        
        public static string Ma_kh;
        public static string Ma_vt;
        public static string Ma_gd;
        public static string Ma_kho;
        public static string Ma_dvcs;
        public static DateTime Ngay_ct1;
        public static DateTime Ngay_ct2;
        private DataTable _groupList;
        private DataTable _dataOption;
    }
}
#endregion

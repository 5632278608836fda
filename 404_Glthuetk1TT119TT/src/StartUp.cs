/*
 * Shows a filter dialog for a period range and unit, runs the stored procedure named in the menu's
 * command info row, and lists the result in a browse grid. In the grid, rows can be tagged,
 * recalculated, edited, exported and printed. Show builds the filter and info tables, runs the
 * query into static fields and wires the key and toolbar handlers. F5 and Ctrl+R rerun that same
 * stored SqlCommand with only @ReCall changed, so they depend on Show having run first. F3 edits
 * one row through a copy and writes it to Ctthuetk1tt119TT via UpdateTax, and F7 folds the rows
 * with stt 1 to 5 into a one-row table for the report.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using System.Windows.Controls;
using System.Windows.Data;
using SmErrorLib;
using System.Windows.Media;
using System.Globalization;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using LorlaNor.SM.FormBrowse;
using SmReport;
using System.Windows.Input;
using System.Threading;
using LorlaNor;

namespace Glthuetk1TT119TT
{
    public class StartUp: StartupBase
    {
        #region Global variables

        /// <summary>
        /// Dataset returned by the stored procedure. Show adds dtFilter to it, and F5 and Ctrl+R
        /// replace it with a fresh result when the rerun returns data.
        /// </summary>
        private static DataSet dsGlthuetk1tt119;
        /// <summary>
        /// Command info row for the menu id. It supplies store_proc, Title/Title2, the browse
        /// layouts, Bar/Bar2 and rep_file to the rest of the class.
        /// </summary>
        private static DataRow drCommandInfo;
        private FormBrowse oBrowse;
        /// <summary>
        /// One-row table of report header values (period start and end, signers, tax code, address
        /// and contacts), copied into the report's data in F7.
        /// </summary>
        private static DataTable dtInfo;
        private static DataTable dtFilter = new DataTable("Filter");
        /// <summary>
        /// First table of the query result and the grid's data source. Each successful F5 or Ctrl+R
        /// points this at a new table.
        /// </summary>
        public static DataTable dtGlthuetk1tt119;
        /// <summary>
        /// Built once in Show and kept, so F5 and Ctrl+R can rerun it with the same period, unit
        /// and filter parameters.
        /// </summary>
        private static SqlCommand cmdQuery;
        /// <summary>
        /// Browse layout split on "|". Only element 0 is used, as the key string passed to
        /// FormBrowse.
        /// </summary>
        private static string[] sFieldArrays;
        public static string M_ma_nt0 = "VND";
        /// <summary>
        /// Sent to the report header as bosunglan. No code here changes it from 0.
        /// </summary>
        public static int nLanbosung = 0;
        public static int M_ROUND = 0;
        public static int M_ROUND_NT = 0;
        private static String M_MST = "";
        /// <summary>
        /// Fallback address text, kept when the registration table cannot be read in Show.
        /// </summary>
        private static String M_DIA_CHI = "Liên hệ với Contoso để biết thêm chi tiết";
        private static String M_DIA_CHI2 = "Liên hệ với Contoso để biết thêm chi tiết";
        private static String M_TINH_THANH = "";
        private static String M_QUAN_HUYEN = "";
        private static String M_PHONE = "";
        private static String M_FAX = "";
        private static String M_EMAIL = "";

        /// <summary>
        /// Period range taken from the filter dialog. Nam2 and Ky2 also pick which period's row
        /// UpdateTax writes.
        /// </summary>
        public static int Nam1;
        public static int Ky1;
        public static int Nam2;
        public static int Ky2;
        public static DateTime M_ngay_ct0;

        public static string K_XML = "";

        /// <summary>
        /// Report form selector. Show resets it to 0 just before choosing the browse layout.
        /// </summary>
        private int nmau_bc = 0;

        /// <summary>
        /// Option strings read in Show from M_IP_GIA, M_IP_GIA_NT, M_IP_TIEN, M_IP_TIEN_NT and
        /// M_IP_SL, exposed as public statics.
        /// </summary>
        public static string Ip_gia;

        public static string Ip_gia_nt;

        public static string Ip_tien;

        public static string Ip_tien_nt;

        public static string Ip_sl;

        #endregion

        #region Startup

        /// <summary>
        /// Entry point: sets the namespace before Show runs for the base class's Menu_Id.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Glthuetk1TT119TT";
            Show(Menu_Id);
        }

        private void Show(string id)
        {
            // Options are read before this row is checked. A null or empty row makes Show return
            // with no window opened.
            drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);

            // Convert.ToInt16 throws if these system variables are not numeric, and there is no
            // try block around these reads.
            M_ROUND = Convert.ToInt16(SysObj.GetSysVar("M_ROUND"));
            M_ROUND_NT = Convert.ToInt16(SysObj.GetSysVar("M_ROUND_NT"));
            M_ngay_ct0 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
            M_ma_nt0 = (String)SysObj.GetOption("M_MA_NT0");

            String ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
            String ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();
            M_MST = SysObj.GetOption("M_MA_THUE").ToString();
            
            try
            {
                // The address lines are taken by position from rows 5 and 6 of the registration
                // table. If either row or its content column is missing, the error only goes to
                // debug output and the fallback text stays.
                DataTable rd = SysObj.GetRegInfo();                
                M_DIA_CHI = rd.Rows[5]["content"].ToString();
                M_DIA_CHI2 = rd.Rows[6]["content"].ToString();                            
            }
            catch(Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }

            M_TINH_THANH = SysObj.GetOption("M_TINH_THANH").ToString();
            M_QUAN_HUYEN = SysObj.GetOption("M_QUAN_HUYEN").ToString();
            M_PHONE = SysObj.GetOption("M_PHONE").ToString();
            M_FAX = SysObj.GetOption("M_FAX").ToString();
            M_EMAIL = SysObj.GetOption("M_EMAIL").ToString();
            K_XML = SysObj.GetOption("K_XML").ToString();

            Ip_gia = (String)SysObj.GetOption("M_IP_GIA");
            Ip_gia_nt = (String)SysObj.GetOption("M_IP_GIA_NT");
            Ip_tien = (String)SysObj.GetOption("M_IP_TIEN");
            Ip_tien_nt = (String)SysObj.GetOption("M_IP_TIEN_NT");
            Ip_sl = (String)SysObj.GetOption("M_IP_SL");            

            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0)
            {
                return;
            }
            else
            {
                // Column order matters here, because dtInfo.Rows.Add later passes its thirteen
                // values positionally in this same order.
                dtInfo = new DataTable("tblInfo");

                dtInfo.Columns.Add(new DataColumn("ngay_ctbd", Type.GetType("System.DateTime")));
                dtInfo.Columns.Add(new DataColumn("ngay_ct", Type.GetType("System.DateTime")));
                dtInfo.Columns.Add("ten_gd");
                dtInfo.Columns.Add("ten_ktt");
                dtInfo.Columns.Add("bosunglan");
                dtInfo.Columns.Add("M_MST");
                dtInfo.Columns.Add("M_DIA_CHI");
                dtInfo.Columns.Add("M_DIA_CHI2");
                dtInfo.Columns.Add("M_TINH_THANH");
                dtInfo.Columns.Add("M_QUAN_HUYEN");
                dtInfo.Columns.Add("M_PHONE");
                dtInfo.Columns.Add("M_FAX");
                dtInfo.Columns.Add("M_EMAIL");



                // A fresh table on every Show call, so the dialog starts from one new row. This
                // also lets it be added to the new result dataset further down.
                dtFilter = new DataTable("Filter");

                dtFilter.Columns.Add("ky1", Type.GetType("System.Int32")); ;
                dtFilter.Columns.Add("nam1", Type.GetType("System.Int32"));
                dtFilter.Columns.Add("ky2", Type.GetType("System.Int32"));
                dtFilter.Columns.Add("nam2", Type.GetType("System.Int32"));
                dtFilter.Columns.Add("mau_bc", Type.GetType("System.Int32"));

                // These defaults apply if reading the system variables fails before assignment.
                // Any exception is logged, and whatever values were assigned up to that point are
                // kept.
                int tumonth = 1;
                int denmonth = 1;
                DateTime tungay = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
                DateTime denngay = tungay;
                try
                {
                    object tumonthtemp = SysObj.GetSysVar("M_THANG1");
                    object denmonthtemp = SysObj.GetSysVar("M_THANG2");
                    
                    // An empty system variable falls back to the current month. For example, in
                    // May, with M_THANG1 = 2 and M_THANG2 empty, the row gets periods 2 and 5.
                    tumonth =  tumonthtemp.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(tumonthtemp);
                    denmonth = denmonthtemp.ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(denmonthtemp); 
                    tungay = new DateTime(DateTime.Now.Year, tumonth, 1);
                    denngay = new DateTime(DateTime.Now.Year, denmonth, 1);
                }
                catch (Exception exp)
                {
                    ErrorLog.CatchMessage(exp);
                }

                // The single filter row is filled positionally as ky1, nam1, ky2, nam2, mau_bc.
                // Both years are the current year and mau_bc starts at 1.
                dtFilter.Rows.Add(tumonth, DateTime.Now.Year, denmonth, DateTime.Now.Year, 1);

                // The dialog is bound to dtFilter and edits its one row in place, so the chosen
                // values are read from that row after it closes.
                Glthuetk1nALoc frm = new Glthuetk1nALoc();

                frm.DisplayLanguage = M_LAN;
                frm.DataContext = dtFilter;
                frm.BindingSysObj = SysObj;
                frm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
                if (M_LAN != "V")
                    frm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

                LorlaNor.SysFunc.LoadIcon(frm);
                // On cancel, the application is shut down only when it runs standalone. Inside
                // ZalnoVel the method just returns, so the host stays open.
                if (!frm.ShowDialog())
                {
                    // neu la process thi khong chay ham Shudown
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) 
                        Application.Current.Shutdown(0);
                    return;
                }

                // The int casts rely on the Int32 columns holding values rather than DBNull when
                // the dialog closes with OK.
                Ky1 = (int)dtFilter.Rows[0]["ky1"];
                Nam1 = (int)dtFilter.Rows[0]["nam1"];
                Ky2 = (int)dtFilter.Rows[0]["ky2"];
                Nam2 = (int)dtFilter.Rows[0]["nam2"];

                // The stored procedure name comes from the command info row. The parameter set
                // below is fixed by the name that procedure expects.
                cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
                cmdQuery.CommandType = CommandType.StoredProcedure;
                cmdQuery.Parameters.Add("@Period1", SqlDbType.Int).Value = Ky1;
                cmdQuery.Parameters.Add("@Year1", SqlDbType.Int).Value = Nam1;
                cmdQuery.Parameters.Add("@Period2", SqlDbType.Int).Value = Ky2;
                cmdQuery.Parameters.Add("@Year2", SqlDbType.Int).Value = Nam2;
                // The unit code is trimmed before it is sent.
                cmdQuery.Parameters.Add("@Ma_Dvcs", SqlDbType.VarChar).Value = frm.txtMaDVCS.Text.Trim();
                // @Advance is added only for a non-empty filter that does not contain "1=1".
                // Otherwise the parameter is not sent at all.
                if ((frm.AdvanceFilter != null && frm.AdvanceFilter.Length > 0) && (frm.AdvanceFilter.IndexOf("1=1") == -1))
                    cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = frm.AdvanceFilter;
                // "*" asks for the full list. F5 later sets this to the comma-joined stt values of
                // the tagged rows, and Ctrl+R sets it back to "*".
                cmdQuery.Parameters.Add("@ReCall", SqlDbType.VarChar).Value = "*";

                dsGlthuetk1tt119 = SysObj.ExcuteReader(cmdQuery);

                // A missing or empty result ends the run the same way as a cancelled filter
                // dialog, shutting down unless the process is the host.
                if (dsGlthuetk1tt119 == null || dsGlthuetk1tt119.Tables.Count == 0)
                {
                    //neu la process thi khong chay ham Shudown
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) 
                        Application.Current.Shutdown(0);

                    return;
                }
    
                dtGlthuetk1tt119 = dsGlthuetk1tt119.Tables[0];
                // This works because dtFilter is new in each Show call. A DataTable that already
                // belongs to another DataSet cannot be added.
                dsGlthuetk1tt119.Tables.Add(dtFilter);
                // Header dates come from the start of the first chosen period and the end of the
                // last one.
                DateTime ngay_ctbd = LorlaNor.NgayTC.StartOfPeriod(Nam1, Ky1);
                DateTime ngay_ct = LorlaNor.NgayTC.EndOfPeriod(Nam2, Ky2);
                dtInfo.Rows.Add(
                    ngay_ctbd,
                    ngay_ct,
                    ten_gd,
                    ten_ktt,
                    nLanbosung,
                    M_MST,
                    M_DIA_CHI,
                    M_DIA_CHI2,
                    M_TINH_THANH,
                    M_QUAN_HUYEN,
                    M_PHONE,
                    M_FAX,
                    M_EMAIL                    
                    );

                // With nmau_bc fixed at 0 here, the first layout is chosen: Vbrowse1 when M_LAN is
                // "V", and Ebrowse1 for any other language.
                nmau_bc = 0;
                if (M_LAN == "V")
                {
                    if (nmau_bc == 0)
                        sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                    else
                        sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                }
                else
                {
                    if (nmau_bc == 0)
                        sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                    else
                        sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                }
                // The first "|"-separated segment of the layout becomes the key string for the
                // grid.
                String keys = sFieldArrays[0];

                // The grid is bound to the table's DefaultView. Refreshes rebind DataSource to the
                // new table's view instead of rebuilding FormBrowse.
                oBrowse = new FormBrowse(SysObj, dtGlthuetk1tt119.DefaultView, keys);
                oBrowse.F3 += new FormBrowse.GridKeyUp_F3(oBrowse_F3);
                oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // Turns the tag column into an editable check box once the field layout exists.
                oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
                // Adds the Ctrl+A, Ctrl+U and Space shortcuts for tagging rows.
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                // The export button is added only when the toolbar defines an element named
                // tbReport.
                object tbReport = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                Debug.WriteLine(tbReport, "tbReport");
                if (tbReport != null)
                {
                    ToolBar toolBar = tbReport as ToolBar;

                    // The export button's click runs the same handler as F4.
                    ToolBarButton exportXml = new ToolBarButton { BorderBrush = Brushes.Transparent, Name = "btnF4", Text = "Xuất XML", ToolTip = "F4", ImagePath = "Images\\AddNew.png" };
                    exportXml.Click += new RoutedEventHandler(exportXml_Click);

                    // Inserting at index 2 shifts the button that was there to index 3, which is
                    // then relabelled. This needs that item to be a ToolBarButton, or the cast
                    // gives null.
                    toolBar.Items.Insert(2, exportXml);
                    (toolBar.Items[3] as ToolBarButton).Text = "Tính";

                    
                }

                LorlaNor.SysFunc.LoadIcon(oBrowse.frmBrw);
                oBrowse.frmBrw.DisplayLanguage = M_LAN;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
                if (M_LAN != "V")
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());
                // Language id for the browse window. It differs from this namespace's own name.
                oBrowse.frmBrw.LanguageID = "Glthuetk1TT156Browse";
                // Modal: Show returns only after the browse window closes.
                oBrowse.ShowDialog();
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Makes the "tag" field of the first layout an editable check box bound as bool. The
        /// result set must contain a tag column.
        /// </summary>
        private void DataGrid_FieldLayoutInitialized(object sender, FieldLayoutInitializedEventArgs e)
        {
            Field fTag = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            fTag.Settings.EditAsType = typeof(bool);
            fTag.Settings.EditorType = typeof(XamCheckEditor);
            fTag.Settings.AllowEdit = true;
        }

        /// <summary>
        /// Ending the cell edit and updating the record first pushes a check box just clicked into
        /// the DataTable, so Select below sees it.
        /// </summary>
        void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();

            int index = oBrowse.DataGrid.ActiveRecord != null ? oBrowse.DataGrid.ActiveRecord.Index : 0;
            var recalls = dtGlthuetk1tt119.Select("tag = true");
            // With no tagged rows, the procedure is not rerun, and the last record becomes active.
            if (!recalls.Any())
            {
                if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                return;
            }
            // Builds the recall list. For example, tagged rows with stt 2 and 5 give ",2,5", and
            // Substring(1) trims that to "2,5".
            string recall = "";
            foreach (DataRow row in recalls)
                recall += "," + row["stt"].ToString();
            recall = recall.Substring(1);
            Debug.WriteLine(recall);
            cmdQuery.Parameters["@ReCall"].Value = recall;
            // Reruns the stored command with only @ReCall changed. A null result leaves the
            // current data and grid as they are.
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (dsGlthuetk1tt119 == null || ds == null)
            {
                if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
                return;
            }
            dsGlthuetk1tt119 = ds;
            dtGlthuetk1tt119 = dsGlthuetk1tt119.Tables[0];
            // The new table replaces the old one everywhere: the dataset, the shared static and
            // the grid's source.
            oBrowse.DataGrid.DataSource = dtGlthuetk1tt119.DefaultView;
            if (oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[oBrowse.DataGrid.Records.Count - 1];
            // Summary definitions are cleared and then rebuilt by UpdateSumaryFields for the new
            // view.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// Modifiers must equal exactly Control or None, so Ctrl+Shift+A or Shift+Space does
        /// nothing here.
        /// </summary>
        void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (Keyboard.IsKeyDown(Key.A)) SelectAll(true);
                if (Keyboard.IsKeyDown(Key.U)) SelectAll(false);
            }
            if (Keyboard.Modifiers == ModifierKeys.None && Keyboard.IsKeyDown(Key.Space))
            {
                SelectEntry();
            }
        }

        /// <summary>
        /// Toggles the active row's tag between true and false. A null or DBNull tag is set to
        /// false, not true, so an untouched row needs two presses to become tagged.
        /// </summary>
        void SelectEntry()
        {
            DataRecord rec = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (rec == null || rec.RecordType != RecordType.DataRecord) return;
            Cell cell = rec.Cells["tag"];
            if (cell.Value != null && !(cell.Value is DBNull))
                cell.Value = !((bool) cell.Value);
            else
                cell.Value = false;
        }

        /// <summary>
        /// Sets the tag on every record, then ends the edit and updates each record so the value
        /// reaches the underlying DataRow.
        /// </summary>
        void SelectAll(bool tag)
        {
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                DataRecord rec = oBrowse.DataGrid.Records[i] as DataRecord;
                rec.Cells["tag"].Value = tag;
                rec.Cells["tag"].EndEditMode();
                rec.Update();
            }
        }

        /// <summary>
        /// Full reload with "*". Because the data is replaced, any tags set in the grid are lost.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int index = 0;
            if (oBrowse.DataGrid.ActiveRecord != null) index = oBrowse.DataGrid.ActiveRecord.Index;
            cmdQuery.Parameters["@ReCall"].Value = "*";
            DataSet ds = SysObj.ExcuteReader(cmdQuery);
            if (dsGlthuetk1tt119 == null || ds == null)
                return;
            dsGlthuetk1tt119 = ds;
            dtGlthuetk1tt119 = dsGlthuetk1tt119.Tables[0];
            oBrowse.DataGrid.DataSource = dtGlthuetk1tt119.DefaultView;
            // The previous active position is restored only while it is still inside the new
            // record count.
            if (index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0) oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }

        /// <summary>
        /// The toolbar's export button just opens the same dialog as F4.
        /// </summary>
        void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }


        /// <summary>
        /// Opens the F4 dialog titled from Bar or Bar2. No data from the grid is passed to it here.
        /// </summary>
        void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk1nAF4 frm = new Glthuetk1nAF4();
            if (M_LAN == "V")
                frm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar"].ToString().Trim());
            else
                frm.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Bar2"].ToString().Trim());                                    
            frm.ShowDialog();
        }

        /// <summary>
        /// Edits the active row through a one-row copy, so the grid row changes only after the
        /// dialog is confirmed.
        /// </summary>
        void oBrowse_F3(object sender, EventArgs e)
        {
            
            
            if (oBrowse.ActiveRecord == null)
                return;

            DataRecord dr = oBrowse.ActiveRecord;
            // Clone copies the schema only, and the active row's values are then added as the
            // copy's single row.
            DataTable dataTable = dtGlthuetk1tt119.Clone();
            
            dataTable.Rows.Add((dr.DataItem as DataRowView).Row.ItemArray);
            Glthuetk1nAF3 frm = new Glthuetk1nAF3();
            if (M_LAN != "V")
            {
                frm.Title = "Edit";
                // In the English view, the copy's chi_tieu holds the chi_tieu2 text. The original
                // chi_tieu is put back before the copy is saved and written back.
                dataTable.Rows[0]["chi_tieu"] = dataTable.Rows[0]["chi_tieu2"];                
            }

            frm.DataContext = dataTable;

            // On cancel, neither the database nor the grid row is touched.
            if (!frm.ShowDialog())
                return;

            if (M_LAN != "V")
                dataTable.Rows[0]["chi_tieu"] = (dr.DataItem as DataRowView).Row["chi_tieu"];

            // The database is written first. Then the edited values are copied over the grid row's
            // ItemArray.
            UpdateTax(dataTable.Rows[0]);

            (dr.DataItem as DataRowView).Row.ItemArray = dataTable.Rows[0].ItemArray;
        }

        /// <summary>
        /// Writes one row's text and amounts to Ctthuetk1tt119TT. The row is matched by Nam2, Ky2
        /// and stt, so it is always the row for the last period of the chosen range.
        /// </summary>
        void UpdateTax(DataRow dataRow)
        {
            CultureInfo originalCulture = Thread.CurrentThread.CurrentCulture;
            // The thread culture is switched to en-US while the command is built and run, and the
            // original is restored afterwards.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            object chi_tieu = dataRow["chi_tieu"];
            object ds = dataRow["ds"];
            object ds_nt = dataRow["ds_nt"];
            object thue = dataRow["thue"];
            object thue_nt = dataRow["thue_nt"];
            object stt = dataRow["stt"];

            // A null or DBNull amount is written as 0 rather than NULL.
            if (ds == null || ds is DBNull) ds = 0;
            if (ds_nt == null || ds_nt is DBNull) ds_nt = 0;
            if (thue == null || thue is DBNull) thue = 0;
            if (thue_nt == null || thue_nt is DBNull) thue_nt = 0;

            string sql = "UPDATE Ctthuetk1tt119TT SET chi_tieu = @chi_tieu, ds = @ds, ds_nt = @ds_nt, thue = @thue, thue_nt = @thue_nt WHERE nam = @nam AND ky = @ky AND stt = @stt";
            SqlCommand command = new SqlCommand(sql);
            command.Parameters.AddWithValue("@chi_tieu", Convert.ToString(chi_tieu));
            command.Parameters.AddWithValue("@ds", ds);
            command.Parameters.AddWithValue("@ds_nt", ds_nt);
            command.Parameters.AddWithValue("@thue", thue);
            command.Parameters.AddWithValue("@thue_nt", thue_nt);
            command.Parameters.AddWithValue("@nam", Nam2);
            command.Parameters.AddWithValue("@ky", Ky2);
            // A C# null is swapped for DBNull.Value, because ADO.NET does not send a parameter
            // whose value is null.
            command.Parameters.AddWithValue("@stt", stt == null ? (object)DBNull.Value : stt);
            
            Debug.WriteLine(sql);
            SysObj.ExcuteNonQuery(command);
            Thread.CurrentThread.CurrentCulture = originalCulture;
        }

        /// <summary>
        /// Previews the report from two tables: a copy of dtInfo and a one-row table of amounts
        /// built from the grid data.
        /// </summary>
        void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rptManager = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());

            DataSet dsSource = new DataSet();
            dsSource.Tables.Add(dtInfo.Copy());
            

            // The eighteen decimal columns receive values positionally from the Rows.Add below,
            // not by matching names to the h variables.
            DataTable dtTemp = new DataTable();
            dtTemp.Columns.Add("21", typeof(decimal));
            dtTemp.Columns.Add("21nt", typeof(decimal));
            dtTemp.Columns.Add("22", typeof(decimal));
            dtTemp.Columns.Add("22nt", typeof(decimal));
            dtTemp.Columns.Add("23", typeof(decimal));
            dtTemp.Columns.Add("23nt", typeof(decimal));
            dtTemp.Columns.Add("24", typeof(decimal));
            dtTemp.Columns.Add("24nt", typeof(decimal));
            dtTemp.Columns.Add("25", typeof(decimal));
            dtTemp.Columns.Add("25nt", typeof(decimal));
            dtTemp.Columns.Add("26", typeof(decimal));
            dtTemp.Columns.Add("26nt", typeof(decimal));
            dtTemp.Columns.Add("27", typeof(decimal));
            dtTemp.Columns.Add("27nt", typeof(decimal));
            dtTemp.Columns.Add("28", typeof(decimal));
            dtTemp.Columns.Add("28nt", typeof(decimal));
            dtTemp.Columns.Add("29", typeof(decimal));
            dtTemp.Columns.Add("29nt", typeof(decimal));

            // Each total stays 0 when no row with its stt exists.
            decimal h21 = new decimal(0);
            decimal h21_nt = new decimal(0);
            decimal h22 = new decimal(0);
            decimal h22_nt = new decimal(0);
            decimal h22_thue = new decimal(0);
            decimal h22_thue_nt = new decimal(0);
            decimal h23 = new decimal(0);
            decimal h23_nt = new decimal(0);
            decimal h23_thue = new decimal(0);
            decimal h23_thue_nt = new decimal(0);
            decimal h24 = new decimal(0);
            decimal h24_nt = new decimal(0);
            decimal h24_thue = new decimal(0);
            decimal h24_thue_nt = new decimal(0);
            decimal h25 = new decimal(0);
            decimal h25_nt = new decimal(0);
            decimal h25_thue = new decimal(0);
            decimal h25_thue_nt = new decimal(0);
            
            
            // Walks the DefaultView and matches trimmed stt values "1" to "5". If an stt appears
            // twice, the later row overwrites the earlier one. For stt 1, only ds and ds_nt are
            // read.
            foreach (DataRowView drv in dtGlthuetk1tt119.DefaultView)
            {
                if (drv["stt"].ToString().Trim().Equals("1"))
                {
                    // Convert.ToDecimal throws on DBNull, so the matched rows need non-null amount
                    // columns here.
                    h21 = Convert.ToDecimal(drv["ds"]);
                    h21_nt = Convert.ToDecimal(drv["ds_nt"]);
                }
                else if (drv["stt"].ToString().Trim().Equals("2"))
                {
                    h22 = Convert.ToDecimal(drv["ds"]);
                    h22_nt = Convert.ToDecimal(drv["ds_nt"]);
                    h22_thue = Convert.ToDecimal(drv["thue"]);
                    h22_thue_nt = Convert.ToDecimal(drv["thue_nt"]);
                }
                else if (drv["stt"].ToString().Trim().Equals("3"))
                {
                    h23 = Convert.ToDecimal(drv["ds"]);
                    h23_nt = Convert.ToDecimal(drv["ds_nt"]);
                    h23_thue = Convert.ToDecimal(drv["thue"]);
                    h23_thue_nt = Convert.ToDecimal(drv["thue_nt"]);
                }
                else if (drv["stt"].ToString().Trim().Equals("4"))
                {
                    h24 = Convert.ToDecimal(drv["ds"]);
                    h24_nt = Convert.ToDecimal(drv["ds_nt"]);
                    h24_thue = Convert.ToDecimal(drv["thue"]);
                    h24_thue_nt = Convert.ToDecimal(drv["thue_nt"]);
                }
                else if (drv["stt"].ToString().Trim().Equals("5"))
                {
                    h25 = Convert.ToDecimal(drv["ds"]);
                    h25_nt = Convert.ToDecimal(drv["ds_nt"]);
                    h25_thue = Convert.ToDecimal(drv["thue"]);
                    h25_thue_nt = Convert.ToDecimal(drv["thue_nt"]);
                }
            }            
            
            // Positional mapping: h21 goes to "21", h21_nt to "21nt", h22 to "22", h22_nt to
            // "22nt", then h22_thue to "23", and so on. Each later value lands one or more columns
            // past its own number.
            dtTemp.Rows.Add(h21, h21_nt, h22, h22_nt, h22_thue, h22_thue_nt, h23, h23_nt, h23_thue, h23_thue_nt, h24, h24_nt, h24_thue, h24_thue_nt, h25, h25_nt, h25_thue, h25_thue_nt);
            dsSource.Tables.Add(dtTemp);

            rptManager.Preview(dsSource);
        }

        #endregion

        #region Functions

        /// <summary>
        /// Returns Vietnamese text when M_LAN is "V", and English for any other value.
        /// </summary>
        public static string FcCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Ngoại tệ";
                else
                    return "Fc";
            }
        }

        /// <summary>
        /// Includes the home currency code. For example, M_ma_nt0 "VND" with English gives "Report
        /// form VND/Fc".
        /// </summary>
        public static string ReportTypeCaption
        {
            get
            {
                if (M_LAN == "V")
                    return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
                else
                    return "Report form " + M_ma_nt0 + "/Fc";
            }
        }

        public static string Bu_tru0
        {
            get
            {
                if (M_LAN == "V")
                    return "Không";
                else
                    return "No";

            }
        }


        public static string Bu_tru1
        {
            get
            {
                if (M_LAN == "V")
                    return "Có";
                else
                    return "Yes";

            }
        }

        /// <summary>
        /// Convert gives false for null, DBNull or a trimmed "2", and true for any other value.
        /// ConvertBack returns the value's text, so a true becomes "True" rather than a code.
        /// </summary>
        [ValueConversion(typeof(String), typeof(Boolean))]
        private class KindConvrter : IValueConverter
        {
            public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
            {
                if (value == null || value is DBNull) return false;
                return (value.ToString().Trim() != "2");
            }

            public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
            {
                if (value == null || value is DBNull) return "0";
                return value.ToString();
            }
        }

        /// <summary>
        /// Checks a ";"-separated list of "name:..." entries against the table's columns, using
        /// only the part before ":". Missing names are written to debug output, and nothing is
        /// thrown or returned.
        /// </summary>
        public static void Verify(DataTable data, string fieldList)
        {
            
            if (data == null || data.Columns.Count == 0) return;
            
            if (fieldList == null || fieldList.Length == 0) return;
            
            DataColumnCollection dataColumns = data.Columns;    
            // For example, "ma_kh:Code;xyz" on a table without xyz logs "Column xyz is invalid."
            // An empty table or an empty list returns without checking anything.
            String[] fields = fieldList.Split(";".ToCharArray());
            
            foreach (String field in fields)
            {
                String[] onefield = field.Split(":".ToCharArray());
                if(!dataColumns.Contains(onefield[0]))
                    Debug.WriteLine(String.Format("Column {0} is invalid.", onefield[0]));
            }
        }
        #endregion
    }
}

/*
 * Runs one report module. The entry point connects to the server, chooses a menu id and calls
 * StartUp.Run, which loads the command row, reads options and shows the search form modally. The
 * search form then calls CallGridVouchers. That method runs the first stored procedure listed in
 * the command's store_proc field, names the four result tables, builds the grid layout from a
 * browse string and shows the browse window. Later calls reuse the saved SqlCommand to refresh the
 * same grid. Keys on the browse window reopen the search form (CTRL_L), rerun the query (CTRL_R),
 * open a detail browse for the selected account (F5) or fill a print dataset (F7).
 * CallGridVouchers must run once with isFirstLoad true before any refresh or key handler, because
 * they read the static fields it sets.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SysLib;

#endregion

namespace ARCD2TG
{
    /// <summary>
    /// Report state lives in static fields so the static key handlers can read the last filter
    /// values and the last result set without holding a reference to the search form's call.
    /// </summary>
    internal class StartUp : StartupBase
    {
        #region 定义参数

        /// <summary>
        /// Replaced by a new DataSet on every query. It holds tbDetail, tbStringBrowse, tbNgayct2
        /// and tbListnhom from the procedure, plus tbInfo added afterwards; F5 and F7 look these
        /// tables up by name.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Created once in Run and kept alive afterwards; CTRL_L hides and reshows this same
        /// instance, so its field values survive between queries.
        /// </summary>
        public static FrmLoc _frmSearch;
        /// <summary>
        /// Created only on the first load; refreshes rebind this same window instead of making a
        /// new one.
        /// </summary>
        public static FormBrowse oBrowse;
        /// <summary>
        /// Replaced by a new detail window on every F5.
        /// </summary>
        public static FormBrowse _formDetail;

        //Data from Samlib
        public static DataRow CommandInfo;

        /// <summary>
        /// Built by splitting the command's parameter text on ';', so "a;b" gives two entries and
        /// text with no ';' gives a single entry.
        /// </summary>
        public static string[] Parameter = null;
        public static string ngay_ct00 = string.Empty;

        /// <summary>
        /// Parsed from the kybc text with int.Parse, so non-numeric input throws and ends in the
        /// catch block of CallGridVouchers.
        /// </summary>
        public static int ky_bc = 1;

        public static string NoCo = "1"
            ; // Kieu bao cao: 1 - Tat ca, 2 - No, 3 - Co

        //Search Condition
        public static string Condition = string.Empty;

        /// <summary>
        /// Stays -1 until the first query. After that, 0 selects the StringBrowse column layout and
        /// any other value selects the NT layouts.
        /// </summary>
        public static int KindStyleReport = -1;

        //Tinh nsdn
        public static string M_ma_nt0;

        /// <summary>
        /// Cast straight to DateTime, so a system variable of any other type throws and is logged
        /// by Run's catch block.
        /// </summary>
        public static DateTime M_NGAY_KY1;

        /// <summary>
        /// Built on the first load and kept. The refresh branch changes only the values of its
        /// named parameters, so it depends on this object already existing.
        /// </summary>
        private static SqlCommand sqlCommand;

        #endregion

        #region"Run()" la ham bat buoc phai co trong Class StartUp
        /// <summary>
        /// The order of steps matters: the command row must load before anything else, because the
        /// title, the procedure names and the parameter list all come from it.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "ARCD2TG";
            try
            {
                //Load COMMANDS INFO from SmLib
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // Without a command row there is no procedure to run, so the method shows the
                // message and stops before creating any form.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(1235, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Inside the ZalnoVel host, control returns to the host instead of ending the
                    // application.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }

                //Get store's parameters name
                Parameter = CommandInfo["parameter"].ToString().Trim().Split(';');

                #region Tinh nsdn
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                 #endregion

                _frmSearch = new FrmLoc();
                // When M_LAN is "V" the title comes from the bar column; for any other language it
                // comes from bar2. Either way it passes through Cat_Dau.
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")
                    ? CommandInfo["bar"].ToString()
                    : CommandInfo["bar2"].ToString());

                // ShowDialog blocks, so the whole report session, including every CallGridVouchers
                // call made from the search form, happens before the next line runs.
                _frmSearch.ShowDialog();

                if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so Run always returns to the Startup
                // handler.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region"CallGirdVouchers: Goi FormBrownseManyTable"
        /// <summary>
        /// Called with isFirstLoad true to create and show the browse window, or false to refresh
        /// it in place. The string arguments go to the procedure unchanged, except that kybc is
        /// also parsed into ky_bc.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object ngayct00, string kieubc, string kybc,
                                            string noco, string AdvFilter, int KindReport)
        {
            try
            {
                #region Set value for variables
                //Ky bc
                ky_bc = int.Parse(kybc);
                // No or Co
                NoCo = noco;
                // An empty value gives an empty string. Any other value must be a DateTime and is
                // written as eight digits, year then month then day; a value of another type
                // throws InvalidCastException, which the catch block logs.
                ngay_ct00 = string.IsNullOrEmpty(ngayct00.ToString())
                                ? ""
                                : string.Format("{0:yyyyMMdd}", ((DateTime)ngayct00));
                //Condition
                Condition = AdvFilter;
                //Kind report...
                KindStyleReport = KindReport;
                #endregion

                DataTable prevTable;
                string stringbrowse;
                FieldLayout flayout;

                // Both branches run the same query and name the tables the same way. Only the
                // first branch creates the window and attaches handlers, so the handlers are wired
                // exactly once.
                if (isFirstLoad)
                {
                    #region Tao DataSource & StringBrowse & oBrowse

                    sqlCommand = new SqlCommand();
                    // store_proc holds procedure names separated by '|'. For "procA|procB" this
                    // runs procA, and F5 runs procB.
                    sqlCommand.CommandText =
                        "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] +
                        " @Kieu_bc,@Ky_bc,@Noco,@Ngay_ct00,@Condition,@Maubc,@mLan";

                    //1.Khai bao cac parameters. 
                    sqlCommand.Parameters.Add("@Kieu_bc", SqlDbType.VarChar).Value = kieubc;
                    sqlCommand.Parameters.Add("@Ky_bc", SqlDbType.VarChar).Value = kybc;
                    sqlCommand.Parameters.Add("@Noco", SqlDbType.VarChar).Value = noco;
                    sqlCommand.Parameters.Add("@Ngay_ct00", SqlDbType.VarChar).Value = ngay_ct00;
                    sqlCommand.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition;
                    sqlCommand.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindReport;
                    sqlCommand.Parameters.Add("@mLan", SqlDbType.Char).Value = M_LAN;

                    // The result must contain at least four tables. Fewer tables make the renames
                    // below throw, and the catch block logs the error.
                    DataSourceReport = SysObj.ExcuteReader(sqlCommand);

                    // The grid is bound to a copy, while the renamed original tbDetail stays in
                    // DataSourceReport for printing.
                    prevTable = DataSourceReport.Tables[0].Copy();
                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    DataSourceReport.Tables[1].TableName = "tbStringBrowse";
                    DataSourceReport.Tables[2].TableName = "tbNgayct2";
                    DataSourceReport.Tables[3].TableName = "tbListnhom";
                    //Tao chuoi stringbrower tuy theo loai bao cao 
                    //Loai 0: Co so tien.  Loai !=: So nguyen te, default sample report 0.
                    stringbrowse = (KindStyleReport == 0)
                                       ? DataSourceReport.Tables["tbStringBrowse"].Rows[0]["StringBrowse"].ToString()
                                       : DataSourceReport.Tables[1].Rows[0]["StringBrowseNT"].ToString();
                    ;

                    // FormBrowse receives the copied table's view together with the browse string,
                    // which describes the columns to show.
                    oBrowse = new FormBrowse(SysObj, prevTable.DefaultView, stringbrowse);

                    oBrowse.F7 += oBrowse_F7;
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.CTRL_R += oBrowse_CTRL_R;
                    oBrowse.CTRL_L += oBrowse_CTRL_L;

                    #region Add PreviewKeyDown event for FormBrowse to catch F5 key.
                    // The window's own PreviewKeyDown is hooked as well, so a plain F5 press
                    // reaches oBrowse_F5 from the window too.
                    oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                    #endregion

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V")
                    ? CommandInfo["bar"].ToString()
                    : CommandInfo["bar2"].ToString());
                    oBrowse.frmBrw.LanguageID = "ARCD2TG_1";

                    #endregion
                }
                else
                {
                    // These parameters were added by name on the first load. @Maubc takes
                    // KindStyleReport, which was set to KindReport at the top of this call, so the
                    // value matches what the first branch would send.
                    sqlCommand.Parameters["@Kieu_bc"].Value = kieubc;
                    sqlCommand.Parameters["@Ky_bc"].Value = kybc;
                    sqlCommand.Parameters["@Noco"].Value = noco;
                    sqlCommand.Parameters["@Ngay_ct00"].Value = ngay_ct00;
                    sqlCommand.Parameters["@Condition"].Value = Condition;
                    sqlCommand.Parameters["@Maubc"].Value = KindStyleReport;
                    sqlCommand.Parameters["@mLan"].Value = M_LAN;

                    DataSourceReport = SysObj.ExcuteReader(sqlCommand);

                    #region Tao DataSource & StringBrowse
                    prevTable = DataSourceReport.Tables[0].Copy();
                    DataSourceReport.Tables[0].TableName = "tbDetail";
                    DataSourceReport.Tables[1].TableName = "tbStringBrowse";
                    DataSourceReport.Tables[2].TableName = "tbNgayct2";
                    DataSourceReport.Tables[3].TableName = "tbListnhom";

                    //Tao chuoi stringbrower tuy theo loai bao cao 
                    //Loai 0: Co so tien.  Loai !=: So nguyen te, default sample report 0.
                    stringbrowse = (KindStyleReport == 0)
                                       ? DataSourceReport.Tables["tbStringBrowse"].Rows[0]["StringBrowse"].ToString()
                                       : DataSourceReport.Tables[1].Rows[0]["StringBrowseNT"].ToString();
                    #endregion

                    // Clearing the layouts first leaves exactly one layout, which the
                    // FieldLayouts[0] access below depends on.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    // The layout is rebuilt from the new browse string, because the column set can
                    // change with KindStyleReport.
                    flayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, stringbrowse, prevTable);
                    oBrowse.DataGrid.FieldLayouts.Add(flayout);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, stringbrowse);

                    // The new data is bound only after the layout and the sum fields exist.
                    oBrowse.DataGrid.DataSource = prevTable.DefaultView;

                    // The old summary definitions are removed so that UpdateSumaryFields builds
                    // them again from the new sum field list instead of adding to the old ones.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }

                #region Add to dataset the criterial

                //Table contains Critetia's infomation
                DataTable dataTable = new DataTable("tbInfo");
                // tbInfo must be added after every query, because DataSourceReport is a new
                // DataSet each time and F7 copies tbInfo by name. It holds one row with the
                // account code and both of its names taken from the search form's lookup row.
                dataTable.Columns.Add("tk");
                dataTable.Columns.Add("ten_tk");
                dataTable.Columns.Add("ten_tk2");
                dataTable.Rows.Add(new object[]
                    {_frmSearch.txtTk.Text.Trim(), _frmSearch.txtTk.RowResult["ten_tk"].ToString().Trim(),_frmSearch.txtTk.RowResult["ten_tk2"].ToString().Trim()});
                DataSourceReport.Tables.Add(dataTable);

                #endregion

                // ShowDialog blocks until the browse closes. Only then does the process shut down,
                // when it is not hosted in ZalnoVel, and the search form close.
                if (isFirstLoad)
                {
                    oBrowse.ShowDialog();

                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();

                    // If CTRL_L ran earlier, its Closing handler cancels this close and only hides
                    // the form.
                    _frmSearch.Close();
                }
            }
                #region Catch...
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            #endregion
        }
        #endregion

        #region oBrowse events
        #region EVENTS F5 - Share to fast report to give additionals information about SP.

        /// <summary>
        /// Sets isFirstLoad to false on the search form before showing it again, so the next query
        /// it starts refreshes this grid instead of opening a second one.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            //1.Hien thi form locngay khi nhan CTRL_L tu Brower.
            _frmSearch.isFirstLoad = false;

            _frmSearch.Visibility = Visibility.Visible;

            //2.Lay Focus va thiet lap cac options cho form locngay.
            _frmSearch.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            _frmSearch.txtTk.IsFocus = true;
                        }), DispatcherPriority.Background);
            // Cancelling the close and hiding the form keeps the instance and its inputs, which
            // CTRL_R and later CTRL_L presses read.
            _frmSearch.Closing += (ss, ee) =>
            {
                //Dont close it
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Reruns the query with the search form's current date, kieubc, kybc and noco text, but
        /// keeps Condition and KindStyleReport from the last call.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false,
                             _frmSearch.TxtStartDateTime.Value,
                             _frmSearch.txtKieuBc.Text.Trim(),
                             _frmSearch.txtSokyBc.Text.Trim(),
                             _frmSearch.txtNoCo.Text.Trim(),
                             Condition,
                             KindStyleReport);
        }

        #endregion

        #region F5 EVENT - Chi tiet phat sinh cua tieu khoan

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only F5 with no modifier key triggers the detail view; Shift+F5 or Ctrl+F5 are
            // ignored here.
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                oBrowse_F5(null, null);
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Only data records carry the tk cell; group and summary rows are skipped.
                if ((oBrowse.ActiveRecord != null) && (oBrowse.ActiveRecord.RecordType == RecordType.DataRecord))
                {
                    //Getting current Column's tk_me value.                     
                    var tk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
                    string ten_tk;
                    if (M_LAN == "V")
                        ten_tk = (oBrowse.ActiveRecord.Cells["ten_tk"].Value.ToString().Trim());
                    else
                        ten_tk = (oBrowse.ActiveRecord.Cells["ten_tk2"].Value.ToString().Trim());
                    
                    // A row with an empty account code opens nothing and does not run the query.
                    if (string.IsNullOrEmpty(tk)) return;

                    var sqlCommand = new SqlCommand();

                    // The second name in store_proc, after the '|', is the detail procedure.
                    sqlCommand.CommandText =
                        "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] +
                        " @StartDate,@EndDate,@Tk,@NoCo,@Condition,@Maubc";

                    //1.Prepare parameters
                    //Bug if get DataInfo's data,we need store a variable.Get it directly is bug
                    sqlCommand.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = ngay_ct00;
                    // The end date comes from the first row of tbNgayct2 returned by the main
                    // query. It is empty when that value is empty and is formatted the same way as
                    // the start date otherwise.
                    sqlCommand.Parameters.Add("@EndDate", SqlDbType.VarChar).Value =
                        string.IsNullOrEmpty(DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"].ToString())
                            ? ""
                            : string.Format("{0:yyyyMMdd}", ((DateTime)DataSourceReport.Tables["tbNgayct2"].Rows[0]["ngayct2"]));
                    sqlCommand.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
                    // NoCo is a string such as "1" placed in an Int parameter, so it is converted
                    // when the command runs; text that is not a number throws, and the catch block
                    // logs it.
                    sqlCommand.Parameters.Add("@NoCo", SqlDbType.Int).Value = NoCo;
                    sqlCommand.Parameters.Add("@Condition", SqlDbType.VarChar).Value = Condition;
                    sqlCommand.Parameters.Add("@Maubc", SqlDbType.Int).Value = KindStyleReport;

                    DataSet dataSet = SysObj.ExcuteReader(sqlCommand);
                    dataSet.Tables[0].TableName = "tbDetail";
                    dataSet.Tables[1].TableName = "tbStringBrowse";

                    DataTable pretable = dataSet.Tables[0].Copy();
                    // The language and the report kind together pick one of four layout columns.
                    // For example, M_LAN "E" with KindStyleReport 1 reads StringBrowseNTEng, and
                    // "V" with 0 reads StringBrowse.
                    var stringbrowse = M_LAN.Equals("V")
                                           ? (KindStyleReport == 0
                                                  ? dataSet.Tables["tbStringBrowse"].Rows[0]["StringBrowse"].ToString()
                                                  : dataSet.Tables["tbStringBrowse"].Rows[0]["StringBrowseNT"].
                                                        ToString())
                                           : (KindStyleReport == 0
                                                  ? dataSet.Tables["tbStringBrowse"].Rows[0]["StringBrowseEng"].
                                                        ToString()
                                                  : dataSet.Tables["tbStringBrowse"].Rows[0]["StringBrowseNTEng"].
                                                        ToString());

                    // A new detail window is built on each press and bound to its own copy of the
                    // detail table.
                    _formDetail = new FormBrowse(SysObj, pretable.DefaultView,stringbrowse);

                    _formDetail.Esc += oBrowse_Esc;

                    _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    // The title shows the account code and its name: ten_tk for "V" and ten_tk2
                    // for any other language, passed through Cat_Dau.
                    _formDetail.frmBrw.Title = (M_LAN.Equals("V")
                                                    ? " Chi tiet ps cua tieu khoan: "
                                                    : "Arise details of sub account: ") + tk +
                                               " - " + SysFunc.Cat_Dau(ten_tk);
                    _formDetail.frmBrw.LanguageID = "ARCD2TG_2";

                    // Modal, so the main browse waits until Esc closes the detail window.
                    _formDetail.ShowDialog();
                }                
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Closes whichever FormBrowse raised Esc. Only the detail window subscribes to this
        /// handler.
        /// </summary>
        private static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }
        #endregion

        #region F7 EVENT - Print report with fastreport.NET

        /// <summary>
        /// Builds the print dataset from the last query. It needs tbInfo, tbDetail and tbListnhom
        /// in DataSourceReport, so it can only work after CallGridVouchers has completed.
        /// </summary>
        private static void oBrowse_F7(object sender, EventArgs e)
        {
            try
            {
            var printForm = new frmPrint();

            // The tables are copied because a DataTable can belong to only one DataSet; adding the
            // originals to DsPrint would throw.
            printForm.DsPrint.Tables.Add(DataSourceReport.Tables["tbInfo"].Copy());
            printForm.DsPrint.Tables.Add(DataSourceReport.Tables["tbDetail"].Copy());
            printForm.DsPrint.Tables.Add(DataSourceReport.Tables["tbListnhom"].Copy());
            // The header, column and sum tables are added with their columns only; this method
            // adds no rows to them.
            var headers = new DataTable("tbHeader");
            headers.Columns.Add("header1");
            headers.Columns.Add("header2");
            headers.Columns.Add("header3");
            headers.Columns.Add("header4");
            headers.Columns.Add("header5");
            printForm.DsPrint.Tables.Add(headers);
            var colTable = new DataTable("tbColumn");
            colTable.Columns.Add("stt");
            colTable.Columns.Add("tk");
            colTable.Columns.Add("ten_tk");
            colTable.Columns.Add("Column1", Type.GetType("System.Decimal"));
            colTable.Columns.Add("Column2", Type.GetType("System.Decimal"));
            colTable.Columns.Add("Column3", Type.GetType("System.Decimal"));
            colTable.Columns.Add("Column4", Type.GetType("System.Decimal"));
            colTable.Columns.Add("Column5", Type.GetType("System.Decimal"));
            printForm.DsPrint.Tables.Add(colTable);

            var sumTable = new DataTable("tbSum");
            sumTable.Columns.Add("sum1");
            sumTable.Columns.Add("sum2");
            sumTable.Columns.Add("sum3");
            sumTable.Columns.Add("sum4");
            sumTable.Columns.Add("sum5");
            printForm.DsPrint.Tables.Add(sumTable);

            //Copy filter table
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref printForm.DsPrint, "tbDetail");
            // Runs after DSCopyWithFilter on the same tbDetail table of the print dataset, which
            // DSCopyWithFilter receives together with the main grid.
            SysFunc.ResetFilter(ref printForm.DsPrint, "tbDetail");

            printForm.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion
        #endregion

        #region Return name of the table we want to view chi tiet phat sinh of sub account. ex: ARD30ASn

        /// <summary>
        /// Returns a browse name from the command row. "V", compared after ToUpper, selects the
        /// Vbrowse columns and any other language selects the Ebrowse columns. A KindReport other
        /// than 1 or 2 returns an empty string.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport)
        {
            string table = string.Empty;
            //Language
            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            table = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            table = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            table = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            table = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return table;
        }

        #endregion
    }

    /// <summary>
    /// Application class that sets up startup by hand instead of through markup.
    /// </summary>
    public class App : Application
    {
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            Startup += Application_Startup;
        }

        /// <summary>
        /// WPF windows need a single-threaded apartment, so Main carries STAThread.
        /// </summary>
        [System.STAThread]
        [System.Diagnostics.DebuggerNonUserCode]
        public static void Main()
        {
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        /// <summary>
        /// Connects to the server before StartUp runs, because Run reads options and the command
        /// row through SysObj.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj); //System Initialization + Make Connection to Server
            // The first command-line argument selects the menu; with no arguments a fixed default
            // id is used.
            StartupBase.Menu_Id = (e.Args.Count() > 0) ? e.Args[0].ToString() : "04.06.50";
            StartUp strart = new StartUp();
            strart.Run();
        }
    }    
}

/*
 * Drives a report screen. The static constructor reads number-format options. Show loads the
 * command row and the TT200Gltctm page definitions, builds the shared dtFilter and dtInfo tables
 * and opens the Gltctm15Loc filter dialog. LoadReport then turns the dialog's values into the
 * stored-procedure command, fills dsGltctm15 and opens or reloads the Gltctm15X view. Refresh
 * later re-runs one page's procedure on a thread-pool thread and merges the rows back on the
 * view's dispatcher. All of this works through static fields, so Show must run before LoadReport,
 * Refresh or the browse handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using System.Windows;
using System.Windows.Input;

using System.Windows.Controls;

using System.Windows.Threading;

using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using SmReport;
using SysLib;

using JalroTra.ControlLib;
using LorlaNor;

namespace Gltctm200
{
  /// <summary>
  /// Run, called through StartupBase, sets Namespace and hands Menu_Id to Show; everything after
  /// that uses the static fields below.
  /// </summary>
  public class StartUp:StartupBase
  {
    const int RF_PROCESSMESSAGE = 0xA123;
    const int RF_PROCESSWAITINGSHOW = 0xA126;
    const int RF_PROCESSWAITING = 0xA125;

    /// <summary>
    /// Result of the command's stored procedure; table 0 is renamed "Dmtk". Refresh finds the other
    /// tables by the trimmed page value, so a table of that name must be present.
    /// </summary>
    public static DataSet dsGltctm15;
    public static DataRow drCommandInfo;
    /// <summary>
    /// One-row header for the report, rebuilt on each LoadReport; it is copied as the first table
    /// of the F7 print set.
    /// </summary>
    public static DataTable dtInfo;
    static DataTable dtGltctm15;
    /// <summary>
    /// DataContext of the filter dialog; row 0 holds its values, and LoadReport, Refresh and the
    /// queries read ngay_ct3, ngay_ct4 and bu_tru straight from that row.
    /// </summary>
    public static DataTable dtFilter = new DataTable("Filter");
    /// <summary>
    /// Built by LoadReport and reused by Refresh and the Ctrl+R handler, so both of those need a
    /// completed LoadReport first.
    /// </summary>
    static SqlCommand cmdQuery;
    /// <summary>
    /// The Vbrowse1 or Ebrowse1 text split on '|'; the F5 handler passes element 1 as the
    /// hidden-field list of the detail browse.
    /// </summary>
    static string[] sFieldArrays;

    /// <summary>
    /// ngay_ct1 and ngay_ct2 come from the dialog; ngay_ct3 and ngay_ct4 fall back to one year
    /// before them when the filter row leaves them empty.
    /// </summary>
    public static DateTime _ngay_ct1, _ngay_ct2,_ngay_ct3,_ngay_ct4;
    /// <summary>
    /// sIp_tien and sIp_tien_nt end with ";#", which the static constructor appends; NumToString
    /// and NumToStringFC use them as format strings.
    /// </summary>
    public static string M_ma_nt0 = "VND", sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl, sNum_separator, sMau_report = "", _ma_dvcs = "", TemplateFields = "";
    public static DateTime M_ngay_ct0;
    public static bool _Bu_tru = false;
    public static FormBrowse oBrowse;
    public static Gltctm15Loc loc;
    public static Gltctm15X view;

    /// <summary>
    /// Groups of grids; Refresh walks them and reloads the first group whose first grid lies inside
    /// a GridLayout named after the page.
    /// </summary>
    public static List<XamDataGrid[]> dgw;
    public static string process_id, host_name;
    public static int mau_bc = 0;
    public static string Kieu_In = "2";
    public static string M_BRW_MAXIMIZE = "0";
    /// <summary>
    /// Its separators are changed in the static constructor to '.', ',' and a '-' date separator.
    /// </summary>
    public static CultureInfo enusCulture = new CultureInfo("en-US");

    /// <summary>
    /// Page definitions ordered by page_order; Refresh picks the one row whose page matches the
    /// requested name.
    /// </summary>
    public static DataTable TT200Gltctm = null;
    public static SqlCommand _cmdGetData;
    static string _ten_gd;
    static string _ten_ktt;

    public override void Run()
    {
      Namespace = "Gltctm200";
      Show(Menu_Id);
    }

    public static string M_Ip_SL
    {
      get { return sIp_sl; }
    }

    public static string M_Ip_Tien
    {
      get { return sIp_tien; }
    }

    public static string M_Ip_Tien_nt
    {
      get { return sIp_tien_nt; }
    }

    /// <summary>
    /// Runs once, before the first use of StartUp: connects SysObj and reads the amount formats.
    /// Any exception is caught and ignored, so these fields stay null if a read fails.
    /// </summary>
    static StartUp()
    {
      try
      {
        SysLib.RemotingClient.InitClientRemoteObject(ref SysObj);

        sIp_sl = (string)SysObj.GetOption("M_IP_SL");
        sIp_tien = (string)SysObj.GetOption("M_IP_TIEN") + ";#";
        sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT") + ";#";

        enusCulture.NumberFormat.NumberDecimalSeparator = ".";
        enusCulture.NumberFormat.NumberGroupSeparator = ",";
        enusCulture.DateTimeFormat.DateSeparator = "-";

      }
      catch (Exception) { }
    }
    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern int SendMessage(IntPtr hwnd, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]int Msg, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Display screen
    /// </summary>
    /// <param name="id">Menu_Id</param>
    void Show(string id)
    {
      // The options are read before the command-row check, so they are loaded even when the menu
      // id has no row; in that case the method returns without opening any window.
      try
      {
        drCommandInfo = SysFunc.GetCommandInfo(SysObj, id);
        sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");

        sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
        sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
        M_BRW_MAXIMIZE = SysObj.GetOption("M_BRW_MAXIMIZE").ToString().Trim();

        M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
        M_ma_nt0 = (string)SysObj.GetOption("M_MA_NT0");

        _ten_gd = SysObj.GetOption("M_TEN_GD").ToString();
        _ten_ktt = SysObj.GetOption("M_TEN_KTT").ToString();

        if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

        // The process id together with the machine name keeps this run's scratch rows apart from
        // other running copies.
        process_id = Process.GetCurrentProcess().Id.ToString();
        host_name = Environment.MachineName;

        // chi_tieu joins the trimmed page_order and the title. For example, page_order "1 " with
        // title "Assets" gives "1. Assets".
        string sql = "SELECT rtrim(page_order) + '. ' +title as chi_tieu,rtrim(page_order) + '. ' +title2 as chi_tieu2, page_order, page, dbf_mau, [order], field, field2, title, title2, [procedure], aolddata, aresult, f2, f3, f4, f8, report FROM TT200Gltctm ORDER BY page_order";

        TT200Gltctm = SysObj.ExcuteReader(new SqlCommand(sql)).Tables[0];

        // Column order matters: LoadReport adds its row by position, so its seven values fill
        // ngay_ct1 through so_trang and the later columns stay null.
        dtInfo = new DataTable("tblInfo");
        dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
        dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
        dtInfo.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3", typeof(DateTime)), new DataColumn("ngay_ct4", typeof(DateTime)) });
        dtInfo.Columns.Add("ten_gd");
        dtInfo.Columns.Add("ten_ktt");
        dtInfo.Columns.Add("so_trang", typeof(int));
        dtInfo.Columns.Add("ngay_gio_in");
        dtInfo.Columns.Add("kieu_in", typeof(int));
        dtInfo.Columns.Add("noi_dung03");
        dtInfo.Columns.Add("noi_dung04");
        dtInfo.Columns.Add("noi_dung05");
        dtInfo.Columns.Add("noi_dung06");
        dtInfo.Columns.Add("noi_dung07");
        dtInfo.Columns.Add("noi_dung08");
        dtInfo.Columns.Add("noi_dung11");
        dtInfo.Columns.Add("noi_dung12");
        dtInfo.Columns.Add("noi_dung16");
        dtInfo.Columns.Add("noi_dung18");
        dtInfo.Columns.Add("noi_dung19");

        dtFilter = new DataTable("Filter");
        dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct1", typeof(DateTime)), new DataColumn("ngay_ct2", typeof(DateTime)) });
        dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("ngay_ct3", typeof(DateTime)), new DataColumn("ngay_ct4", typeof(DateTime)) });
        dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("bu_tru", typeof(bool)) });
        dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("mau_bc", typeof(int)) });
        dtFilter.Columns.AddRange(new DataColumn[] { new DataColumn("chon_mau", typeof(string)) });

        // ngay_ct3 and ngay_ct4 start as null, so LoadReport uses its one-year-back fallback until
        // the user enters them; mau_bc starts at 1 and chon_mau at "Gltctm200".
        dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2, null, null, _Bu_tru, 1, "Gltctm200");


        // When M_LAN is "V" the Vbrowse1 column is used, otherwise Ebrowse1; the same test picks
        // Title or Title2 below.
        if(M_LAN=="V") sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
        else sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

        loc = new Gltctm15Loc();
        loc.DisplayLanguage = M_LAN;
        loc.DataContext = dtFilter;
        loc.BindingSysObj = SysObj;

        // Title is set before LoadIcon and then replaced by Title2 when M_LAN is not "V".
        loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
        LorlaNor.SysFunc.LoadIcon(loc);
        if(M_LAN!="V") loc.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());
        // Cancelling the filter shuts the application down, unless it runs inside ZalnoVel.
        if (!loc.ShowDialog())
        {
          if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown(0);
          return;
        }

        // First load: the view is created and shown modally, so this call returns only after the
        // view closes.
        LoadReport(true);
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Reads the dialog, rebuilds cmdQuery and dtInfo and fills dsGltctm15. With IsFirstLoad true
    /// it creates and opens the view; with false it clears dtInfo and reloads the existing view
    /// through frmGltctm15X_Loaded. It relies on loc, drCommandInfo, dtFilter and dtInfo from Show.
    /// Exceptions before the try block reach the caller, where Show's catch absorbs them.
    /// </summary>
    public static void LoadReport(bool IsFirstLoad)
    {
      // Each date goes through a string and back, so both steps use the current culture's date
      // format.
      _ngay_ct1 = DateTime.Parse(loc.M_NGAY_CT1.ToString());
      _ngay_ct2 = DateTime.Parse(loc.M_NGAY_CT2.ToString());

      var ngay_ct3 = dtFilter.Rows[0]["ngay_ct3"];
      var ngay_ct4 = dtFilter.Rows[0]["ngay_ct4"];

      // AddMonths(-12) gives the same day one year earlier; a start on 29 February becomes 28
      // February.
      if (ngay_ct3 == null || ngay_ct3 is System.DBNull)
        _ngay_ct3 = _ngay_ct1.AddMonths(-12);
      else
        _ngay_ct3 = (DateTime)dtFilter.Rows[0]["ngay_ct3"];

      if (ngay_ct4 == null || ngay_ct4 is System.DBNull)
        _ngay_ct4 = _ngay_ct2.AddMonths(-12);
      else
        _ngay_ct4 = (DateTime)dtFilter.Rows[0]["ngay_ct4"];

      sMau_report = loc.cboChon_mau.Value.ToString().Trim();

      _ma_dvcs = loc.txtMaDVCS.Text.Trim();

      cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
      cmdQuery.CommandType = CommandType.StoredProcedure;

      cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
      cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
      // The raw filter values go to the procedure, so it gets DBNull when the user left them
      // empty; the fallback dates from above reach only dtInfo.
      cmdQuery.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
      cmdQuery.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];

      // The trailing '%' forms a prefix pattern, as in the detail query of the F5 handler: an
      // empty unit code gives "%" alone.
      cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
      cmdQuery.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
      cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;

      cmdQuery.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name;
      cmdQuery.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;

      // int.Parse throws when the combo value is not a whole number, and nothing in this method
      // catches it.
      mau_bc = int.Parse(loc.cbmau_bc.Value.ToString());

      // Clearing on reload keeps dtInfo at exactly one row.
      if (!IsFirstLoad)
        dtInfo.Rows.Clear();
      // The seven values map by position: the two names go to ten_gd and ten_ktt, and 2 lands in
      // so_trang, not kieu_in.
      dtInfo.Rows.Add(new object[] { _ngay_ct1, _ngay_ct2, _ngay_ct3, _ngay_ct4, _ten_gd, _ten_ktt, 2 });

      if (IsFirstLoad)
      {
        view = new Gltctm15X();
        LorlaNor.SysFunc.LoadIcon(view);
        view.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
        if (M_BRW_MAXIMIZE == "1")
          view.WindowState = WindowState.Maximized;
      }
      // Title2 is applied on every load, so a reload keeps the non-"V" title.
      if (M_LAN != "V")
        view.Title = LorlaNor.SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

      try
      {
        dsGltctm15 = new DataSet();

        dsGltctm15 = SysObj.ExcuteReader(cmdQuery);
        // Refresh clears and merges into Tables[0] under this name, keeping the same table
        // instance that the view shows.
        dsGltctm15.Tables[0].TableName = "Dmtk";

        // Queued at background priority on the view's dispatcher; on first load it runs once
        // ShowDialog starts pumping messages.
        view.Dispatcher.BeginInvoke(new Action(() =>
        {
          _cmdGetData = new SqlCommand();
          _cmdGetData.CommandType = CommandType.StoredProcedure;
          _cmdGetData.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
          _cmdGetData.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
          _cmdGetData.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
          _cmdGetData.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
          _cmdGetData.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
          _cmdGetData.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = (_ma_dvcs + "%");
          _cmdGetData.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
          _cmdGetData.Parameters.Add("@Page", SqlDbType.VarChar).Value = "";
          _cmdGetData.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name; ;
          _cmdGetData.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;
        }), DispatcherPriority.Background);

   
        // ShowDialog blocks until the view closes. A reload calls the Loaded handler directly with
        // null arguments to rebind the new data.
        if (IsFirstLoad) view.ShowDialog();
        else view.frmGltctm15X_Loaded(null, null);
      }
      catch (Exception ex)
      {
        ErrorLog.CatchMessage(ex);
      }
    }

    /// <summary>
    /// Reloads one page in the background. The main query is re-run and merged into table 0, the
    /// page's own procedure fills a fresh table that replaces that page's table, and then the
    /// matching grid group is reloaded. Each data step uses Dispatcher.Invoke, which waits, so the
    /// tables are replaced in this order before the grid reload is queued.
    /// </summary>
    public static void Refresh(string pagename)
    {
      // pagename is matched with LIKE against page; zero or several matching rows mean nothing is
      // done.
      DataRow[] _drs = TT200Gltctm.Select("page LIKE '" + pagename + "'");

      if (_drs.Length == 1)
        ThreadPool.QueueUserWorkItem(
        s =>
        {
          try
          {
            // Uses cmdQuery as the last LoadReport built it, so the dates and unit code are those
            // of that load.
            DataSet ds = SysObj.ExcuteReader(cmdQuery);

            view.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
              // Clearing the rows and then merging replaces the contents but keeps the bound table
              // instance; without the clear, the merged rows would be added to the old ones.
              dsGltctm15.Tables[0].Rows.Clear();
              DataTable _dmtk = new DataTable();
              _dmtk = ds.Tables[0];
              ds.Tables.Remove(_dmtk);
              dsGltctm15.Tables[0].Merge(_dmtk);
            }));

            // SqlDataAdapter.Fill opens and closes this connection itself because it starts
            // closed.
            var cnn = new SqlConnection(SysObj.DEFAULT_CONNECTION_STRING);
            SqlCommand cmd = new SqlCommand(string.Format(_drs[0]["procedure"].ToString()), cnn);
            cmd.CommandType = CommandType.StoredProcedure;

            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
            cmd.Parameters.Add("@Ngay_ct3", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct3"];
            cmd.Parameters.Add("@Ngay_ct4", SqlDbType.SmallDateTime).Value = dtFilter.Rows[0]["ngay_ct4"];
            cmd.Parameters.Add("@Mau", SqlDbType.VarChar).Value = sMau_report;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = (_ma_dvcs + "%");
            cmd.Parameters.Add("@Bu_tru", SqlDbType.Bit).Value = dtFilter.Rows[0]["bu_tru"];
            // @Page gets the untrimmed page value, while the table lookup below trims it.
            cmd.Parameters.Add("@Page", SqlDbType.VarChar).Value = _drs[0]["page"].ToString();

            cmd.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name; ;
            cmd.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id;

            SqlDataAdapter ea = new SqlDataAdapter(cmd);

            DataTable dt = new DataTable();
            ea.Fill(dt);

            view.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
              // An unknown table name throws inside Invoke; the exception is passed back to this
              // worker thread and logged by the catch below.
              dsGltctm15.Tables[_drs[0]["page"].ToString().Trim()].Rows.Clear();
              dsGltctm15.Tables[_drs[0]["page"].ToString().Trim()].Merge(dt);
            }));

            // Matches the GridLayout name exactly against pagename, unlike the LIKE lookup above,
            // and reloads only the first match.
            view.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
              foreach (XamDataGrid[] _grids in dgw)
              {
                GridLayout parent = ControlFunction.GetParentControl2(_grids[0],typeof(GridLayout)) as GridLayout;
               
                if (parent.Name == pagename)
                {
                  view.Load(_grids);
                  break;
                }
              }

            }));
          }
          catch (Exception exp)
          {
            ErrorLog.CatchMessage(exp);
          }


        });
    }

    /// <summary>
    /// Attaches a handler that sets bold or normal weight on each shown row from its "bold" column
    /// ("1" means bold), then unhooks itself from Loaded so a later Loaded event adds no second
    /// handler. Records with no presenter, such as rows not in view, are skipped.
    /// </summary>
    void DataGrid_Loaded(object sender, RoutedEventArgs e)
    {
      var grid = (BasicGridView)sender;
      grid.RecordsInViewChanged += (s, args) =>
      {
        for (int i = 0; i < grid.Records.Count; i++)
        {
          DataRecord record = grid.Records[i] as DataRecord;
          if (record != null)
          {
            RecordPresenter r = RecordPresenter.FromRecord(record);
            if (r != null && record.RecordType == RecordType.DataRecord)
              if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1")) { r.FontWeight = FontWeights.Bold; }
              else { r.FontWeight = FontWeights.Normal; }
          }
        }
      };

      grid.Loaded -= DataGrid_Loaded;

    }
    /// <summary>
    /// Removes this run's rows from the ten scratch tables in one batch. Null ids are sent as empty
    /// strings, so a call before Show sets them targets rows with empty keys.
    /// </summary>
    public static void DeleteData()
    {
      string cmdTextDelete =
            "DELETE TT200TmCkkh WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT200TmCkkh0 WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT200TmCktk WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT200TmCktk0 WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT200TmCkvv WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT200TmCkvv0 WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT200TmCt00Tmp WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT200TmCt00Tmp0 WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT200TmpSoDu WHERE computername = @computername AND processid = @processid;" +
            "DELETE TT200TmpSoDu0 WHERE computername = @computername AND processid = @processid;";

      SqlCommand cmdDelete = new SqlCommand(cmdTextDelete);
      cmdDelete.Parameters.Add("@computername", SqlDbType.VarChar).Value = host_name ?? "";
      cmdDelete.Parameters.Add("@processid", SqlDbType.VarChar).Value = process_id ?? "";
      SysObj.ExcuteNonQuery(cmdDelete);
    }
    
    #region ------------ ReLoad: trường hợp tồn tại phiếu trùng Số TK (Ctrl + R) --------------------

    /// <summary>
    /// Re-runs the main query, moves extra tables from the old set into the new one, swaps the set
    /// in, rebinds the browse grid and rebuilds its summaries. The active record is restored by
    /// index only while that index is still in range.
    /// </summary>
    void oBrowse_CTRL_R(object sender, EventArgs e)
    {
      DataSet ds = SysObj.ExcuteReader(cmdQuery);
      // The query has already run at this point; a missing old or new set leaves the browse
      // unchanged.
      if (dsGltctm15 == null || ds == null) return;
      DataTable dt;
      string rowFilter;

      rowFilter = dtGltctm15.DefaultView.RowFilter;
      DataRecord ar;
      ar = oBrowse.ActiveRecord;

      int i = 0;
      if (ar != null) i = ar.Index;

      // Starts at the index equal to the number of tables the new query returned and moves tables
      // from the old set into the new one.
      for (int k = ds.Tables.Count; k < dsGltctm15.Tables.Count; k++)
      {
        dt = dsGltctm15.Tables[k];
        dsGltctm15.Tables.RemoveAt(k);

        ds.Tables.Add(dt);
      }
      dsGltctm15 = ds;
      dtGltctm15 = dsGltctm15.Tables[0];

      oBrowse.DataGrid.DataSource = dtGltctm15.DefaultView;

      oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
      oBrowse.UpdateSumaryFields();

      if (i < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
        oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[i];
    }
    #endregion


    #region ------------ Browser --------------------
    #region ------------ F5 xem chi tiết --------------------
    /// <summary>
    /// Opens a ct00 detail browse for the active row's accounts; rows with a cach_tinh value, or
    /// with both accounts blank, open nothing. A tk_no that is neither blank nor "#" filters debit
    /// lines on ct00.tk with tk_co as the contra account; otherwise credit lines are filtered on
    /// tk_co. A "#" on the other side excludes the accounts OtherAccounts collects.
    /// </summary>
    void _browser_F5(object sender, EventArgs e)
    {if(oBrowse.ActiveRecord==null) return;
      CellCollection cc = oBrowse.ActiveRecord.Cells;

      if (cc["cach_tinh"].Value.ToString().Trim().Length > 0) return;

      string tk_no = cc["tk_no"].Value.ToString().Trim().Replace(" ", "");
      string tk_co = cc["tk_co"].Value.ToString().Trim().Replace(" ", "");

      if (tk_co == "" && tk_no == "") return;

      string _filterCT00 = "";
      string _filterAnotherAccounts;
      if (tk_no.Length > 0 && tk_no != "#")
      {
        _filterCT00 = " AND (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt)) != 0";

        // Quotes are doubled and each comma starts another prefix test, so "111,112" gives
        // (ct00.tk LIKE '111%' OR ct00.tk LIKE '112%').
        _filterCT00 += " AND (ct00.tk LIKE '" + tk_no.Replace("'", "''").Replace(",", "%' OR ct00.tk LIKE '") + "%')";
        if (tk_co.Length > 0 && tk_co != "#")
          _filterCT00 += " AND (ct00.tk_du LIKE '" + tk_co.Replace("'", "''").Replace(",", "%' OR ct00.tk_du LIKE '") + "%')";
        else
          if (tk_co.Length > 0)
          {
            // Reached only when tk_co is "#": contra accounts listed on other rows for the same
            // debit accounts are excluded.
            _filterAnotherAccounts = OtherAccounts(tk_no, "CO");

            if (_filterAnotherAccounts.Length > 0)
              _filterCT00 += " AND NOT (ct00.tk_du LIKE '" + _filterAnotherAccounts.Replace("'", "''").Replace(",", "%' OR ct00.tk_du LIKE '") + "%')";
          }
      }
      else
      {
        // Reached when tk_no is blank or "#". With tk_no "#" and tk_co blank, the pattern becomes
        // ct00.tk LIKE '%', which matches every account.
        _filterCT00 = " AND (ABS(ct00.ps_co) + ABS(ct00.ps_co_nt)) != 0";

        _filterCT00 += " AND (ct00.tk LIKE '" + tk_co.Replace("'", "''").Replace(",", "%' OR ct00.tk LIKE '") + "%')";

        if (tk_no == "#")
        {
          _filterAnotherAccounts = OtherAccounts(tk_co, "NO");

          if (_filterAnotherAccounts.Length > 0)
            _filterCT00 += " AND NOT (ct00.tk_du LIKE '" + _filterAnotherAccounts.Replace("'", "''").Replace(",", "%' OR ct00.tk_du LIKE '") + "%')";
        }
      }

      SqlCommand cmd = new SqlCommand();
      // The dates are written as yyyyMMdd literals, so the query text does not depend on the
      // culture; the unit code goes through the @ma_dvcs parameter.
      cmd.CommandText = "SELECT ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2  FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh " +
                        "WHERE ngay_ct BETWEEN '" + _ngay_ct1.ToString("yyyyMMdd") + "' AND '" + _ngay_ct2.ToString("yyyyMMdd") + "'" + _filterCT00 + " AND ma_dvcs LIKE @ma_dvcs ORDER BY ngay_ct, so_ct";
      cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
      Debug.WriteLine(cmd.CommandText);
      DataSet dSet = SysObj.ExcuteReader(cmd);

      // Needs at least two '|' parts in the browse text; otherwise the index throws.
      string hiddentFields = sFieldArrays[1];
      FormBrowse brw = new FormBrowse(SysObj, dSet.Tables[0].DefaultView, hiddentFields);

      LorlaNor.SysFunc.LoadIcon(brw.frmBrw);
   
      if(M_LAN=="V")brw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Chi tiết các Tk: " + tk_no + "," + tk_co);
      else brw.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau("Detail of account: " + tk_no + "," + tk_co);

      DataTable dtColumn = dsGltctm15.Tables[1];
      // Puts the period-total label in the dien_giai column of the summary row.
      brw.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
      {
        Calculator = new ValueSummaryCalculator { Value = M_LAN=="V"? "Tổng phát sinh trong kỳ:":"Total in period:" },
        Key = "tcPstk",
        StringFormat = "{0}",
        SourceFieldName = "dien_giai"
      });

    brw.frmBrw.LanguageID = "Gltctm200Detail";
    brw.ShowDialog();
     
    }

     
    /// <summary>
    /// Collects, comma-joined, the other-side accounts of rows whose base-side list matches tk. ok
    /// counts base items starting with any prefix of tk, and a row qualifies only when that count
    /// equals the number of prefixes. For example, tk "111,112" with type "CO" and a row with tk_no
    /// "111,112" and tk_co "511" gives ok 2 and adds "511". A row with tk_no "1111,1112" against tk
    /// "111" gives ok 2, not 1, and is left out.
    /// </summary>
    string OtherAccounts(string tk, string type)
    {
      DataRow[] drs;

      // Rows whose other side is "#" or blank are not considered; TRIM is a built-in DataColumn
      // expression function.
      if (type == "CO")
        drs = dtGltctm15.Select("tk_co <> '#' AND TRIM(tk_co) <> ''");
      else
        drs = dtGltctm15.Select("tk_no <> '#' AND TRIM(tk_no) <> ''");

      object tkno, tkco;
      string tkBase, tkOtherAccounts, tkResult;
      int ok = 0;

      tkResult = "";
      foreach (var dr in drs)
      {
        tkno = dr["tk_no"];
        tkco = dr["tk_co"];

        if (tkno == null || tkno is System.DBNull) tkno = "";
        if (tkco == null || tkco is System.DBNull) tkco = "";

        ok = 0;
        if (type == "CO")
        {
          tkBase = tkno.ToString();
          tkOtherAccounts = tkco.ToString();
        }
        else
        {
          tkBase = tkco.ToString();
          tkOtherAccounts = tkno.ToString();
        }

        string[] _TK = tk.Split(",".ToCharArray());

        foreach (string subTK in _TK)
        {
          string[] _listTK = tkBase.Split(",".ToCharArray());

          foreach (string item in _listTK)
          {
            if (item.StartsWith(subTK)) ok++;
          }
        }

        if (ok == _TK.Length)
        {
          tkResult = tkResult + "," + tkOtherAccounts.Trim();
        }
      }

      // With no matching rows the result is ""; otherwise Substring(1) drops the leading comma
      // added by the first join.
      if (tkResult.Length == 0) return "";

      return tkResult.Substring(1);

    }
    #endregion
    #region ------------ F7: In --------------------

    void _browser_F7(object sender, EventArgs e)
    {
      // The report layout file comes from the command row's rep_file column.
      ReportManager rm = new ReportManager(SysObj, drCommandInfo["rep_file"].ToString());
      DataSet ds = new DataSet();
      // A DataTable can belong to only one DataSet, so a copy of dtInfo is added instead of the
      // table itself.
      ds.Tables.Add(dtInfo.Copy());

      SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltctm15, "Table");

      // Only rows with in_ck = 1 are printed, in a table renamed "Table" for the report. With no
      // such rows an empty table of the same columns is printed.
      DataRow[] printRows = dsGltctm15.Tables[0].Select("in_ck = 1");
      ds.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dsGltctm15.Tables[0].Clone());
      ds.Tables[1].TableName = "Table";

      rm.Preview(ds);
    }
    #endregion
    #endregion

    #region------------ ReportType --------------------
    /// <summary>
    /// These captions switch on M_LAN: the "V" text or the English text.
    /// </summary>
    public static string FcCaption
    {
      get
      {
        if (M_LAN=="V")return "Ngoại tệ";
        else return "Fc";
      }
    }

    /// <summary>
    /// For example, with M_ma_nt0 "VND" and M_LAN other than "V" this gives "Report form VND/Fc".
    /// </summary>
    public static string ReportTypeCaption
    {
      get
      {
        if (M_LAN=="V") return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
        else return "Report form "+ M_ma_nt0 +"/Fc";
      }
    }
    public static string Bu_tru0
    {
      get
      {
        if (M_LAN=="V") return "Không";
        else return "No";
      }
    }
    public static string Bu_tru1
    {
      get
      {
        if (M_LAN=="V")return "Có";
        else return "Yes";
      }
    }

    /// <summary>
    /// Null, DBNull and text that does not parse as a decimal under the current culture all become
    /// 0. Negative values are shown as their absolute value in parentheses, so -1500 gives "(" plus
    /// 1500 formatted by M_Ip_Tien plus ")".
    /// </summary>
    public static string NumToString(object value)
    {
      if (value is System.DBNull || value == null) value = 0;

      decimal d = 0;
      if (!decimal.TryParse(value.ToString(), out d)) d = 0;

      if (d < 0) return string.Format("({0})", (-d).ToString(M_Ip_Tien));
      else return string.Format("{0}", d.ToString(M_Ip_Tien));
    }
    /// <summary>
    /// Same as NumToString, but formats with the foreign-currency pattern M_Ip_Tien_nt.
    /// </summary>
    public static string NumToStringFC(object value)
    {
      if (value is System.DBNull || value == null) value = 0;

      decimal d = 0;
      if (!decimal.TryParse(value.ToString(), out d)) d = 0;

      if (d < 0) return string.Format("({0})", (-d).ToString(M_Ip_Tien_nt));
      else return string.Format("{0}", d.ToString(M_Ip_Tien_nt));
    }

    /// <summary>
    /// For each of chi_tieu, chi_tieu2, noi_dung and noi_dung2 present in a table, adds a matching
    /// "_html" column if it is missing and fills every row through AddHtmlChar. Calling it again
    /// overwrites those values and adds no new column. A null set does nothing.
    /// </summary>
    public static void AddHtmlField(DataSet ds)
    {
      if (ds == null) return;

      foreach (DataTable tbl in ds.Tables)
      {
        if (tbl.Columns.Contains("chi_tieu"))
        {
          if (!tbl.Columns.Contains("chi_tieu_html"))
            tbl.Columns.Add("chi_tieu_html");

          foreach (DataRow row in tbl.Rows)
          {
            row["chi_tieu_html"] = AddHtmlChar(row["chi_tieu"].ToString());
          }
        }

        if (tbl.Columns.Contains("chi_tieu2"))
        {
          if (!tbl.Columns.Contains("chi_tieu2_html"))
            tbl.Columns.Add("chi_tieu2_html");

          foreach (DataRow row in tbl.Rows)
          {
            row["chi_tieu2_html"] = AddHtmlChar(row["chi_tieu2"].ToString());
          }
        }
        if (tbl.Columns.Contains("noi_dung"))
        {
          if (!tbl.Columns.Contains("noi_dung_html"))
            tbl.Columns.Add("noi_dung_html");

          foreach (DataRow row in tbl.Rows)
          {
            row["noi_dung_html"] = AddHtmlChar(row["noi_dung"].ToString());
          }
        }
        if (tbl.Columns.Contains("noi_dung2"))
        {
          if (!tbl.Columns.Contains("noi_dung2_html"))
            tbl.Columns.Add("noi_dung2_html");

          foreach (DataRow row in tbl.Rows)
          {
            row["noi_dung2_html"] = AddHtmlChar(row["noi_dung2"].ToString());
          }
        }
      }
    }

    public static string AddHtmlChar(string chi_tieu)
    {
      // Null and "" are returned as they are.
      if (string.IsNullOrEmpty(chi_tieu)) return chi_tieu;

      bool isEmpty = true;

      var resultSet = chi_tieu.ToCharArray().Select(x =>
      {
        // Only the leading run of spaces and non-breaking spaces (char 160) becomes "&nbsp;". The
        // first other character clears isEmpty, so later spaces are kept as they are. For example,
        // "  a b" gives "&nbsp;&nbsp;a b". The flag is captured by the lambda, and the foreach
        // below enumerates the lazy sequence once.
        if ((x == ' ' || x == 160) && isEmpty) /*160 = 0xA0 */
        {
          return "&nbsp;";
        }
        isEmpty = false;
        return x + "";
      });
      string resultText = "";

      foreach (string item in resultSet)
      {
        resultText += item;
      }

      return resultText;
    }
    #endregion

  }
}

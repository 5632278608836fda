using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using System.IO;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using DataAnalysis.Properties;
using System.Windows.Media;
using SysLib;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Net;
using System.Windows.Navigation;
using System.Diagnostics;
using EvreDex.Crypto;
using System.Xml.Linq;
using ValueEditor = Infragistics.Windows.Editors.ValueEditor;
using ExComboBoxDataItem = JalroTra.ExComboBoxDataItem;
using ExTabItem = JalroTra.ExTabItem;

namespace DataAnalysis
{
    public partial class FormMain : JalroTra.Form
    {
        /// <summary>
        /// `InitializeComponent` must run first so the named controls exist. The status bar is
        /// filled at once from the static connection values on `Startup`, while date defaults and
        /// the remote object wait for `Loaded`.
        /// </summary>
        public FormMain()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(FormMain_Loaded);
            InitStatusBar();
        }
        /// <summary>
        /// Shows the server, database and user taken from the static `Startup` fields. The window
        /// does not refresh them afterwards.
        /// </summary>
        public void InitStatusBar()
        {
            stus_server.Text = Startup.dataSource;
            stus_database.Text = Startup.initCatalog;
            stus_user.Text = Startup.userID;
        }
        #region ---------- VARIABLE ----------
        /// <summary>
        /// Holds the portal values that `LoadPortalInfo` decrypts and `btnFEILuu_Click` encrypts
        /// again before writing. `NetworkKey` is filled on load but has no text box here.
        /// </summary>
        string PortalPublicKey;
        string ProxyPublicKey;
        string ProxyPrivateKey;
        string ProxyCode;
        string ClientCode;
        string NetworkKey;
        string desKey;

        public static string pubKey;
        public static string priKey;

        /// <summary>
        /// A shared command field that most handlers overwrite before use, so no command state
        /// carries from one click to the next. Several methods declare a local `cmd` that hides
        /// this field.
        /// </summary>
        SqlCommand cmd = null;
        System.Data.DataTable TableResult = null;
        /// <summary>
        /// Shared between several handlers. `btnloc_datatype_Click` fills it with four tables, and
        /// `Button_Click` later reads `Tables[3]` from it. `btnloc_free_Click`, `btnloc_func_Click`
        /// and `btngetProc_Click` also overwrite it, so running one of them between those two steps
        /// changes what `Button_Click` sees.
        /// </summary>
        DataSet dsResult = null;
        /// <summary>
        /// Date bounds as `yyyyMMdd` text. A filter button sets them after `CheckValid` passes, and
        /// `GetAdvancePS` reads them.
        /// </summary>
        string sdate, edate = null;

        /// <summary>
        /// Keeps `Load_tkhddt` from rebinding the connection list after the first time the portal
        /// tab opens.
        /// </summary>
        bool isPortalLoaded = false;

        System.Data.DataTable dtedmkh;
        System.Data.DataTable dtqshddt;
        System.Data.DataTable dtcommandqs, dbop, dbsys;
        /// <summary>
        /// Caches the Azure flag: -1 means sysvar has not been read yet, and 0 or the parsed value
        /// afterwards. Example: a stored value of '1' gives 1 and true. A null gives 0 and false. A
        /// value such as 'x' fails `TryParse`, which writes 0, so the result is false and is cached
        /// as well.
        /// </summary>
        int _azure = -1;
        public bool IsAzure
        {
            get
            {
                if (_azure >= 0)
                    return _azure == 1;

                string sql = "SELECT value FROM sysvar WHERE name = 'M_DB_AZURE'";
                SqlCommand cmd = new SqlCommand(sql);
                object obj = SysObj.ExcuteScalar(cmd);

                // Storing 0 for a missing value means the lookup runs once per window rather than
                // on every check.
                if (obj == null || obj == DBNull.Value)
                    _azure = 0;
                else
                    int.TryParse(obj.ToString(), out _azure);

                return _azure == 1;
            }
        }

        System.Windows.Input.Key preKey;

        /// <summary>
        /// Used only by `count_process`.
        /// </summary>
        resource rsc = new resource();
        /// <summary>
        /// Pipe-joined procedure and function names. `btnloc_datatype2_Click` builds them from its
        /// result and `Button_Click_2` splits them again for backup and drop commands.
        /// </summary>
        string storeList = string.Empty;
        string functionList = string.Empty;
        /// <summary>
        /// The multi-table result of the UDT-widening procedure. Tables 0, 1, 2, 4 and 6 are read
        /// later, so `Button_Click_2` does nothing until this has been loaded.
        /// </summary>
        DataSet dsModifyUdt = null;

        /// <summary>
        /// Replaced by reference in `FormMain_Loaded` through
        /// `RemotingClient.InitClientRemoteObject`. `IsAzure`, the option loaders and the invoice
        /// tools all call through it, so they work only after `Loaded` has run.
        /// </summary>
        SysLib.SysObject SysObj = new SysLib.SysObject();

        /// <summary>
        /// Set by `btnFilter_Click` and never cleared. `btnConvert_Click` refuses to run until a
        /// filter has loaded `dtcommandqs` at least once.
        /// </summary>
        bool isFilterQs = false;
        #endregion

        #region ---------- METHOD ----------

        private void FormMain_Loaded(object sender, RoutedEventArgs e)
        {
            // Switches the UI thread to the Vietnamese culture. Later date and number formatting
            // on this thread follows that culture.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("Vi-VN");

            System.DateTime ngayHach = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);

            // Defaults the range to the whole current month. `DaysInMonth` gives the last day, for
            // example 30 for a 30-day month and 29 for a leap-year February.
            txtngay_ct1.Value = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, 1);
            txtngay_ct2.Value = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, DateTime.DaysInMonth(System.DateTime.Now.Year, System.DateTime.Now.Month));

            txtngay_ct1.Focus();

            // The stored database version goes into `txtVersion`. Changing that text raises
            // `txtVersion_TextChanged`, which picks the matching datatypes download link.
            cmd = new SqlCommand("select value from sysvar where name like 'M_DATABASE_VERSION'");
            string message = "";
            DataSet ds = Startup.ExcuteReaderDataSet(cmd, out message);
            if (ds.Tables[0].Rows.Count > 0)
            {
                txtVersion.Text = ds.Tables[0].Rows[0][0].ToString();
            }

            // The remote object replaces `SysObj` through the `ref` argument. If that leaves it
            // null, the Azure check is skipped and the user tab stays visible.
            SysLib.RemotingClient.InitClientRemoteObject(ref SysObj);
            if (SysObj == null)
                return;

            // Azure databases hide the connection-key tab. The key and connection methods also
            // return early when `IsAzure` is true.
            if (IsAzure)
                TabUser.Visibility = Visibility.Collapsed;

        }

        #region load count table at tab sd du phat sinh
        /// <summary>
        /// Runs the account balance query and the account transaction query in separate try blocks,
        /// so a bad balance filter still lets the transaction grid load. Only the start date goes
        /// to the balance procedure; the end date limits the transaction query alone.
        /// </summary>
        private void btnloc_tk_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                sdate = string.Format("{0:yyyyMMdd}", txtngay_ct1.Value);
                edate = string.Format("{0:yyyyMMdd}", txtngay_ct2.Value);

                #region Số dư
                try
                {
                    cmd = new SqlCommand("exec GetSDTK @type, @ngay_ct, @advance, @outputInsert");
                    cmd.Parameters.Add("@type", SqlDbType.TinyInt).Value = 0;
                    cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = txtngay_ct1.Value;
                    cmd.Parameters.Add("@advance", SqlDbType.VarChar).Value = GetAdvanceSD("tk");
                    cmd.Parameters.Add("@outputInsert", SqlDbType.VarChar).Value = "";
                    // A null result leaves the grid bound to its previous rows.
                    TableResult = Startup.ExcuteReader(cmd);
                    if (TableResult != null)
                    {
                        grdSD_TK.DataSource = TableResult.DefaultView;
                    }
                }
                catch (SqlException ex)
                {
                    // Only `SqlException` is turned into this message; any other exception leaves
                    // the handler.
                    MessageBox.Show("Điều kiện lọc số dư không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                #endregion

                #region Phát sinh
                try
                {
                    // `GetPs` receives the query in pieces: select list, source table, WHERE text,
                    // grouping and ordering. For account transactions the source is ct00, ordered
                    // by date, account and contra account.
                    cmd = new SqlCommand("exec GetPs @select, @from, @where, @groupby, @orderby");
                    cmd.Parameters.Add("@select", SqlDbType.VarChar).Value = StringSelect("tk");
                    cmd.Parameters.Add("@from", SqlDbType.VarChar).Value = "ct00";
                    cmd.Parameters.Add("@where", SqlDbType.VarChar).Value = GetAdvancePS("tk");
                    cmd.Parameters.Add("@groupby", SqlDbType.VarChar).Value = "";
                    cmd.Parameters.Add("@orderby", SqlDbType.VarChar).Value = "ngay_ct,tk,tk_du";

                    TableResult = Startup.ExcuteReader(cmd);
                    if (TableResult != null)
                    {
                        grdPS_TK.DataSource = TableResult.DefaultView;
                    }
                }
                catch (SqlException ex)
                {
                    MessageBox.Show("Điều kiện lọc phát sinh không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                #endregion
            }
        }
        /// <summary>
        /// The checks run in order, and each one requires `result` to still be true, so at most one
        /// message appears and focus goes to the first bad editor. Example: an empty start date
        /// shows only the start-date message. A start date after the end date fails only the last
        /// check, and equal dates pass.
        /// </summary>
        private bool CheckValid()
        {
            bool result = true;

            //Từ ngày
            if (result && (txtngay_ct1.Value == null || txtngay_ct1.Value.ToString() == ""))
            {
                MessageBox.Show("Từ ngày không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txtngay_ct1.Focus();
            }
            if (result && !txtngay_ct1.IsValueValid)
            {
                MessageBox.Show("Từ ngày không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            //Đến ngày
            if (result && (txtngay_ct2.Value == null || txtngay_ct2.Value.ToString() == ""))
            {
                MessageBox.Show("Đến ngày không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txtngay_ct2.Focus();
            }
            if (result && !txtngay_ct2.IsValueValid)
            {
                MessageBox.Show("Đến ngày không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txtngay_ct2.Focus();
                txtngay_ct2.SelectAll();
            }

            // Reached only when both editors hold valid values, so the casts depend on each editor
            // holding a `DateTime`.
            if (result && (DateTime)txtngay_ct1.Value > (DateTime)txtngay_ct2.Value)
            {
                MessageBox.Show("Chứng từ từ ngày phải nhỏ hơn đến ngày!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                result = false;
                txtngay_ct1.Focus();
                txtngay_ct1.SelectAll();
            }

            return result;
        }

        /// <summary>
        /// Customer version of the account lookup. It returns early on invalid dates and otherwise
        /// runs the customer balance procedure and a ct00 transaction query ordered by date,
        /// account and customer.
        /// </summary>
        private void btnloc_kh_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                sdate = string.Format("{0:yyyyMMdd}", txtngay_ct1.Value);
                edate = string.Format("{0:yyyyMMdd}", txtngay_ct2.Value);
            }
            else return;

            #region Số dư
            try
            {
                cmd = new SqlCommand("exec GetSDKH @type, @ngay_ct, @advance, @outputInsert");
                cmd.Parameters.Add("@type", SqlDbType.TinyInt).Value = 0;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = txtngay_ct1.Value;
                cmd.Parameters.Add("@advance", SqlDbType.VarChar).Value = GetAdvanceSD("kh");
                cmd.Parameters.Add("@outputInsert", SqlDbType.VarChar).Value = "";

                TableResult = Startup.ExcuteReader(cmd);
                if (TableResult != null)
                {
                    grdSD_KH.DataSource = TableResult.DefaultView;
                }
            }
            catch (SqlException ex)
            {
                MessageBox.Show("Điều kiện lọc số dư không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion

            #region Phát sinh
            try
            {
                cmd = new SqlCommand("exec GetPs @select, @from, @where, @groupby, @orderby");
                cmd.Parameters.Add("@select", SqlDbType.VarChar).Value = StringSelect("kh");
                cmd.Parameters.Add("@from", SqlDbType.VarChar).Value = "ct00";
                cmd.Parameters.Add("@where", SqlDbType.VarChar).Value = GetAdvancePS("kh");
                cmd.Parameters.Add("@groupby", SqlDbType.VarChar).Value = "";
                cmd.Parameters.Add("@orderby", SqlDbType.VarChar).Value = "ngay_ct , tk, ma_kh";

                TableResult = Startup.ExcuteReader(cmd);
                if (TableResult != null)
                {
                    grdPS_KH.DataSource = TableResult.DefaultView;
                }
            }
            catch (SqlException ex)
            {
                MessageBox.Show("Điều kiện lọc phát sinh không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion
        }

        /// <summary>
        /// Inventory version. Balances come from `GetSDTonKho`, and transactions come from ct70
        /// ordered by date, warehouse and item.
        /// </summary>
        private void btnloc_vt_Click(object sender, RoutedEventArgs e)
        {
            if (CheckValid())
            {
                sdate = string.Format("{0:yyyyMMdd}", txtngay_ct1.Value);
                edate = string.Format("{0:yyyyMMdd}", txtngay_ct2.Value);
            }
            else return;

            #region Số dư
            try
            {
                cmd = new SqlCommand("exec GetSDTonKho @type, @ngay_ct, @advance, @outputInsert");
                cmd.Parameters.Add("@type", SqlDbType.TinyInt).Value = 0;
                cmd.Parameters.Add("@ngay_ct", SqlDbType.SmallDateTime).Value = txtngay_ct1.Value;
                cmd.Parameters.Add("@advance", SqlDbType.VarChar).Value = GetAdvanceSD("vt");
                cmd.Parameters.Add("@outputInsert", SqlDbType.VarChar).Value = "";

                TableResult = Startup.ExcuteReader(cmd);
                if (TableResult != null)
                {
                    grdSD_VT.DataSource = TableResult.DefaultView;
                }
            }
            catch (SqlException ex)
            {
                MessageBox.Show("Điều kiện lọc số dư không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion

            #region Phát sinh
            try
            {
                cmd = new SqlCommand("exec GetPs @select, @from, @where, @groupby, @orderby");
                cmd.Parameters.Add("@select", SqlDbType.VarChar).Value = StringSelect("vt");
                cmd.Parameters.Add("@from", SqlDbType.VarChar).Value = "ct70";
                cmd.Parameters.Add("@where", SqlDbType.VarChar).Value = GetAdvancePS("vt");
                cmd.Parameters.Add("@groupby", SqlDbType.VarChar).Value = "";
                cmd.Parameters.Add("@orderby", SqlDbType.VarChar).Value = "ngay_ct, ma_kho, ma_vt";

                TableResult = Startup.ExcuteReader(cmd);
                if (TableResult != null)
                {
                    grdPS_VT.DataSource = TableResult.DefaultView;
                }
            }
            catch (SqlException ex)
            {
                MessageBox.Show("Điều kiện lọc phát sinh không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            #endregion
        }

        /// <summary>
        /// Every branch, including an unknown type, returns "*", so `GetPs` always selects all
        /// columns.
        /// </summary>
        private string StringSelect(string type)
        {
            string select = "*";

            switch (type)
            {
                case "tk":
                    break;
                case "kh":
                    break;
                case "vt":
                    break;
            }
            return select;
        }
        /// <summary>
        /// Starts from "1=1" so that a typed condition can always be appended after " AND ".
        /// Example: type "kh" with the text "ma_kh = 'A01'" gives "1=1 AND ma_kh = 'A01'". An empty
        /// box or an unknown type gives "1=1". The trimmed text is appended exactly as typed.
        /// </summary>
        private string GetAdvanceSD(string type)
        {
            string str = "1=1";

            switch (type)
            {
                case "tk":
                    if (!string.IsNullOrEmpty(txtdk_loc_sd_tk.Text.Trim())) str += " AND " + txtdk_loc_sd_tk.Text.Trim();
                    break;
                case "kh":
                    if (!string.IsNullOrEmpty(txtdk_loc_sd_kh.Text.Trim())) str += " AND " + txtdk_loc_sd_kh.Text.Trim();
                    break;
                case "vt":
                    if (!string.IsNullOrEmpty(txtdk_loc_sd_vt.Text.Trim())) str += " AND " + txtdk_loc_sd_vt.Text.Trim();
                    break;
            }
            return str;
        }
        /// <summary>
        /// Adds the shared date bounds before the user condition. Example: for a 30-day month the
        /// text is "1=1 AND ngay_ct &gt;= 'yyyyMM01' AND ngay_ct &lt;= 'yyyyMM30'", followed by "
        /// AND " and the typed condition if there is one. `sdate` and `edate` must be set by the
        /// calling filter first.
        /// </summary>
        private string GetAdvancePS(string type)
        {
            string str = "1=1";
            str += " AND ngay_ct >= '" + sdate + "'";
            str += " AND ngay_ct <= '" + edate + "'";
            switch (type)
            {
                case "tk":
                    if (!string.IsNullOrEmpty(txtdk_loc_ps_tk.Text.Trim())) str += " AND " + txtdk_loc_ps_tk.Text.Trim();
                    break;
                case "kh":
                    if (!string.IsNullOrEmpty(txtdk_loc_ps_kh.Text.Trim())) str += " AND " + txtdk_loc_ps_kh.Text.Trim();
                    break;
                case "vt":
                    if (!string.IsNullOrEmpty(txtdk_loc_ps_vt.Text.Trim())) str += " AND " + txtdk_loc_ps_vt.Text.Trim();
                    break;
            }
            return str;
        }
        #endregion

        /// <summary>
        /// Runs the whole text of the rich text box as one command. Each returned result set gets
        /// its own grid, Excel button and XML button, and the grids are stacked in a new outer grid
        /// with draggable splitters between them.
        /// </summary>
        private void btnloc_free_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string query = GetRTBString(txtloc_free);
                if (string.IsNullOrEmpty(query))
                {
                    MessageBox.Show("Điều kiện lọc không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtloc_free.Focus();
                    return;
                }

                cmd = new SqlCommand(query);
                string message = "";
                // `SaveLogQuery` runs after execution whether or not a data set came back. An
                // `SqlException` from the run skips both logging and display.
                dsResult = Startup.ExcuteReaderDataSet(cmd, out message);

                #region Save Log den Database
                SaveLogQuery();
                #endregion

                if (!string.IsNullOrEmpty(message)) {
                    txtMessage.Text = message;
                }
                if (dsResult != null)
                {
                    // The "open all" button is visible only while there are result grids to pop
                    // out.
                    btnOpenAllWindow.Visibility = Visibility.Visible;

                    TabItem tabResultFree = (TabItem)this.FindName("tabresult_free");

                    // Each run builds a new outer grid that replaces the previous content, so
                    // earlier results are dropped.
                    Grid gridOfGrid = new Grid();
                    gridOfGrid.Name = "gridOfGrid";

                    int resultCount = dsResult.Tables.Count;

                    for (int i = 0; i < resultCount; i++)
                    {
                        #region create gridSplitter
                        // One outer row per result set. Result i goes into row i.
                        gridOfGrid.RowDefinitions.Add(new RowDefinition());
                        #endregion

                        #region create Grid contain XamDataGrid , Button....

                        Grid gridResult = new Grid();
                        gridResult.Name = "GridResult" + i;
                        gridResult.Margin = new Thickness(0, 0, 0, 12);

                        RowDefinition rowDetail = new RowDefinition();
                        // A default `GridLength` is Auto. The data row therefore takes the grid's
                        // own height, which `xamDataGrid_Loaded` sets, and the button row stays a
                        // fixed 25 pixels.
                        rowDetail.Height = new GridLength();

                        RowDefinition rowBtn = new RowDefinition();
                        rowBtn.Height = new GridLength(25);
                        
                        gridResult.RowDefinitions.Add(rowDetail);
                        gridResult.RowDefinitions.Add(rowBtn);

                        // Clipboard operations let users copy cells out of the result. The
                        // `Loaded` handler sizes each grid to about eight records.
                        XamDataGrid _grdResult = new XamDataGrid();
                        _grdResult.FieldLayoutSettings.AllowClipboardOperations = AllowClipboardOperations.All;
                        _grdResult.Name = "GrdResult" + i;
                        _grdResult.Loaded += new RoutedEventHandler(xamDataGrid_Loaded);

                        // `Clone` copies only the schema. Column types can be changed only while a
                        // table has no rows, so the types are changed before any rows are added.
                        DataTable dt = dsResult.Tables[i].Clone();

                        //for export to xml
                        DataTable tbExport = dsResult.Tables[i].Copy();

                        #region Changed datatype for all column (decimal => float), byte[] => string
                        // Decimal columns become double and binary columns become string for
                        // display. Other types stay as they are.
                        for (int item = 0; item < dt.Columns.Count; item++)
                        {
                            if (dt.Columns[item].DataType.Name.ToLower().Equals("decimal"))
                                dt.Columns[item].DataType = typeof(double);
                            else if (dt.Columns[item].DataType.Name.ToLower().Equals("byte[]"))
                                dt.Columns[item].DataType = typeof(string);
                        }
                        #endregion

                        #region Changed value na (decimal => double), byte[] => string
                        // Copies each source row. Byte arrays are converted to text through
                        // `Startup.ConvertArrayByteToString`, and decimals are converted to double
                        // by the typed column when `Rows.Add` stores them. DBNull items pass
                        // through unchanged.
                        foreach (DataRow dtr in dsResult.Tables[i].Rows)
                        {

                            var items = dtr.ItemArray;

                            for (int j = 0; j < items.Length; j++)
                            {
                                object tmp = items[j];
                                if (tmp.GetType().Name.ToLower().Equals("byte[]"))
                                {
                                    items[j] =Startup.ConvertArrayByteToString((byte[])tmp);
                                }
                            }

                            dt.Rows.Add(items);
                        }

                        #endregion

                        _grdResult.DataSource = dt.DefaultView;


                        gridResult.Children.Add(_grdResult);

                        // Each grid gets its own menu whose `DataContext` is that grid, so
                        // `newWindow_Click` can find the grid the menu was opened on.
                        ContextMenu cm = CreateContextMenu();
                        cm.DataContext = _grdResult;

                        _grdResult.ContextMenu = cm;

                        #region Add Button to grid result
                        Grid.SetRow(_grdResult, 0);

                        Button btn = new Button();
                        btn.Content = "Xuất Excel";
                        btn.Width = 100;
                        btn.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        // `_grdResult` is declared inside the loop, so each button's delegate
                        // captures its own grid and exports only that result.
                        btn.Click += new RoutedEventHandler(delegate(object s, RoutedEventArgs a)
                            {
                                Startup.ExportToExcel(_grdResult);
                            });


                        Button btnCopyRa = new Button();
                        btnCopyRa.Content = "Copy ra";
                        btnCopyRa.Width = 100;
                        // A 125-pixel right margin places this 100-pixel button to the left of the
                        // Excel button, with a gap between them.
                        btnCopyRa.Margin = new Thickness(0, 0, 125, 0);
                        btnCopyRa.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        // Exports the untouched copy with its original column types, not the
                        // converted display table.
                        btnCopyRa.Click += new RoutedEventHandler(delegate(object s, RoutedEventArgs a)
                        {
                            Startup.ExportToXML(tbExport);
                        });

                        gridResult.Children.Add(btn);
                        gridResult.Children.Add(btnCopyRa);
                        Grid.SetRow(btn, 1);
                        Grid.SetRow(btnCopyRa, 1);
                        
                        #endregion

                        Grid.SetColumn(gridResult, 0);
                        Grid.SetRow(gridResult, i);

                        gridOfGrid.Children.Add(gridResult);

                        // The last result gets no splitter. Each splitter sits in row i aligned to
                        // the bottom, over the 12-pixel bottom margin of that result, so dragging
                        // it resizes row i against row i+1.
                        if (i < resultCount - 1)
                        {
                            //tách kq
                            GridSplitter gs = new GridSplitter();
                            Grid.SetColumn(gs, 0);
                            Grid.SetRow(gs, i);
                            gs.Background = Brushes.Gray;
                            gs.VerticalAlignment = VerticalAlignment.Bottom;
                            gs.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                            gs.ShowsPreview = true;
                            gs.Height = 5;
                            gridOfGrid.Children.Add(gs);
                        }


                        #endregion
                    }

                    (tabResultFree.Content as ScrollViewer).Content = gridOfGrid;
                }
                else
                    btnOpenAllWindow.Visibility = Visibility.Collapsed;


            }
            catch (SqlException ex)
            {
                MessageBox.Show("Điều kiện lọc không hợp lệ!", "FK.NET", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Writes a log row only when `M_SAVE_LOG` is "1". The query text is read again from the
        /// box, which matches what ran because this is called synchronously. Date (`yyyyMMdd`) and
        /// time (`HH:mm`) go into separate text columns. The user comes from the first `UserInfo`
        /// row; a non-numeric `user_id` makes `int.Parse` throw, and that exception leaves
        /// `btnloc_free_Click`, which catches only `SqlException`.
        /// </summary>
        public void SaveLogQuery()
        {
            if (Startup.M_SAVE_LOG.Equals("1"))
            {
                string query = GetRTBString(txtloc_free);
                
                string date = DateTime.Now.ToString("yyyyMMdd");
                string time = DateTime.Now.ToString("HH:mm");
                string computer_name = System.Environment.MachineName;

                int user_id = int.Parse(SysObj.UserInfo.Rows[0]["user_id"].ToString().Trim());
                string user_name = SysObj.UserInfo.Rows[0]["user_name"].ToString().Trim();

                SqlCommand cmd = new SqlCommand();
                cmd.CommandText = "INSERT INTO querylog(date, time, query, computer_name, user_id, user_name) " +
                    "VALUES (@date, @time, @query, @computer_name, @user_id, @user_name)";

                cmd.Parameters.Add(new SqlParameter("@date", SqlDbType.VarChar)).Value = date;
                cmd.Parameters.Add(new SqlParameter("@time", SqlDbType.VarChar)).Value = time;
                cmd.Parameters.Add(new SqlParameter("@query", SqlDbType.NVarChar)).Value = query;
                cmd.Parameters.Add(new SqlParameter("@computer_name", SqlDbType.VarChar)).Value = computer_name;
                cmd.Parameters.Add(new SqlParameter("@user_id", SqlDbType.Int)).Value = user_id;
                cmd.Parameters.Add(new SqlParameter("@user_name", SqlDbType.VarChar)).Value = user_name;
                // The insert is sent through the reader helper, and its result is ignored.
                Startup.ExcuteReader(cmd);
            }
        }

        /// <summary>
        /// Sizes a result grid to eight records plus 32 pixels. Example: a 20-pixel record gives
        /// 20*8+30+2 = 192 pixels. A grid with no records keeps its natural height.
        /// </summary>
        private void xamDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (((sender as XamDataGrid).Records.Count > 0))
            {
                var recordPre = RecordPresenter.FromRecord((sender as XamDataGrid).Records[0]) as DataRecordPresenter;
                double test = recordPre.ActualHeight;
                (sender as XamDataGrid).Height = (recordPre.ActualHeight * 8 + 30) + 2;
            }
        }

        private void txtloc_free_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// `PreviewKeyDown` fires before the paste takes place, so the reformatting is queued at
        /// Background priority. It then runs after the pasted text is in the document. The whole
        /// text is rebuilt by `SqlFormatProvider`, and the caret moves to the end. Only the left
        /// Ctrl key triggers this.
        /// </summary>
        private void txtloc_free_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //PreviewKeyDown sẽ ko nhận sự kiện ctrl + v

            if ( Keyboard.IsKeyDown(Key.LeftCtrl) && e.Key == Key.V)
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                {
                    string text = GetRTBString((RichTextBox)sender);
                    RichTextBox rtb = (RichTextBox)sender;
                    rtb.Document.Blocks.Clear();
                    SqlFormatProvider.Format(rtb, text);
                    rtb.Selection.Select(rtb.Document.Blocks.LastBlock.ElementEnd, rtb.Document.Blocks.LastBlock.ElementEnd);
                }));
            }
        }

        /// <summary>
        /// F5 in the query box runs the query. Null arguments are passed because the click handler
        /// never reads them.
        /// </summary>
        private void txtloc_free_PreviewKeyDown_1(object sender, KeyEventArgs e)
        {
            if (e.Key.Equals(Key.F5))
            {
                btnloc_free_Click(null, null);
            }
        }

        /// <summary>
        /// Returns the document's plain text from start to end, with paragraphs separated by line
        /// breaks.
        /// </summary>
        private string GetRTBString(RichTextBox rtb) {
            
            System.Windows.Documents.TextRange range = new System.Windows.Documents.TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
            return range.Text;
        }

        /// <summary>
        /// Loads the list of callable functions into the grid. A SQL error is wrapped in a plain
        /// `Exception` and thrown on, so the window does not show it as a message.
        /// </summary>
        private void btnloc_func_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sql = "SELECT * FROM functionList";
                cmd = new SqlCommand(sql);
                string message = "";
                dsResult = Startup.ExcuteReaderDataSet(cmd, out message);
                if (dsResult != null)
                {
                    grdFunList.DataSource = dsResult.Tables[0].DefaultView;
                }
            }
            catch (SqlException ex)
            {
                throw new Exception("Error: " + ex);
            }
        }

        /// <summary>
        /// F5 on the function list opens a modal runner for the active record, using its "function"
        /// and "parameters" cells. An active data record must exist for the casts to work.
        /// </summary>
        private void grdFunList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                string functionName = (grdFunList.ActiveRecord as DataRecord).Cells["function"].Value.ToString();
                string parameters = (grdFunList.ActiveRecord as DataRecord).Cells["parameters"].Value.ToString();

                FormFunction formFun = new FormFunction();
                formFun.FunctionName = functionName;
                formFun.LoadListPrameter(parameters);
                formFun.Title = "Execute - " + formFun.FunctionName;
                formFun.ShowDialog();
            }
        }
        /// <summary>
        /// Holds a single "open in new window" item. A new menu is built for each grid so the
        /// `DataContext` can differ.
        /// </summary>
        public ContextMenu CreateContextMenu()
        {
            //Create ContextMenu
            ContextMenu contextMenu = new ContextMenu();
            //Create menus and add them to the ContextMenu
            MenuItem newWindow = new MenuItem();
            newWindow.Header = "Open in new window";
            newWindow.Click += new RoutedEventHandler(newWindow_Click);
            contextMenu.Items.Add(newWindow);

            return contextMenu;
        }

        private void remove_Click(object sender, RoutedEventArgs e)
        {
            XamDataGrid grd = ((sender as MenuItem).Parent as ContextMenu).DataContext as XamDataGrid;
            grd.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The pop-up grid binds to the same `DataSource` object as the grid the menu belongs to.
        /// It does not copy the rows.
        /// </summary>
        private void newWindow_Click(object sender, RoutedEventArgs e)
        {
            XamDataGrid gridResult = new XamDataGrid();
            gridResult.DataSource = (((sender as MenuItem).Parent as ContextMenu).DataContext as XamDataGrid).DataSource;
            PopupWindow window = new PopupWindow
            {
                mainContent = { Children = { gridResult } }
            };
            window.Show();
        }

        /// <summary>
        /// Autosizes every field in the grid's first field layout to its content.
        /// </summary>
        private void grid_Loaded(object sender, RoutedEventArgs e)
        {
            XamDataGrid gridResult = sender as XamDataGrid;
            
            foreach (Field field in gridResult.FieldLayouts[0].Fields)
            {
                field.PerformAutoSize();
            }
        }

        /// <summary>
        /// Walks the children of each inner result grid and opens one pop-up per `XamDataGrid`,
        /// skipping buttons. Splitters are skipped by `OfType&lt;Grid&gt;`. `newXamGrid` is
        /// declared inside the loop, so each pop-up's Excel button exports its own grid.
        /// </summary>
        private void btnOpenAllWindow_Click(object sender, RoutedEventArgs e)
        {
            TabItem tabResultFree = (TabItem)this.FindName("tabresult_free");

            Grid gridOfGrid = (Grid)(tabResultFree.Content as ScrollViewer).Content;
            
            foreach (UIElement tmp in gridOfGrid.Children.OfType<Grid>().SelectMany(g => g.Children.Cast<UIElement>()))
            {
                if (tmp is XamDataGrid)
                {

                    XamDataGrid newXamGrid = new XamDataGrid();
                    newXamGrid.DataSource = (tmp as XamDataGrid).DataSource;
                    PopupWindow popWd = new PopupWindow();
                    popWd.mainContent.Children.Add(newXamGrid);

                    popWd.btnExcel.Click += new RoutedEventHandler(delegate(object s, RoutedEventArgs a)
                    {
                        Startup.ExportToExcel(newXamGrid);
                    });

                    popWd.Show();
                }
            }

        }

        /// <summary>
        /// Opens the table-list form modally.
        /// </summary>
        private void btnCopyVao_Click(object sender, RoutedEventArgs e)
        {

            FrmListTable frmListTb = new FrmListTable();
            frmListTb.ShowDialog();

        }

        #region test resething resource (8/2014 - 33.1.1)

        /// <summary>
        /// Checks the old and new widths before asking the database for the change scripts.
        /// Character types need plain integers. Numeric needs "precision,scale" with exactly two
        /// integer parts, so "18,2" passes and "18" or "18,2,1" fail. Any other type name skips
        /// validation. The widths go to the procedure as text.
        /// </summary>
        private void btnloc_datatype_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtOldLength.Text.Trim()))
            {
                MessageBox.Show("Không đúng định dạng!");
                txtOldLength.Focus();
                return;
            }

            if (string.IsNullOrEmpty(txtNewLength.Text.Trim()))
            {
                MessageBox.Show("Không đúng định dạng!");
                txtNewLength.Focus();
                return;
            }

            switch (cbDataType.Text)
            {
                case "nvarchar":
                case "varchar":
                case "char":
                case "nchar":
                    {
                        // `ln` is only the target for `TryParse`; the parsed numbers are not used.
                        int ln = 0;
                        if (!int.TryParse(txtOldLength.Text, out ln))
                        {
                            MessageBox.Show("Không đúng định dạng!");
                            txtOldLength.Focus();
                            return;
                        }

                        if (!int.TryParse(txtNewLength.Text, out ln))
                        {
                            MessageBox.Show("Không đúng định dạng!");
                            txtNewLength.Focus();
                            return;
                        }
                    }
                    break;
                case "numeric":
                    {
                        // The comma check comes first so that a value like "18" gets the message
                        // before `Split` returns one part.
                        if (!txtOldLength.Text.Contains(','))
                        {
                            MessageBox.Show("Không đúng định dạng!");
                            txtOldLength.Focus();
                            return;
                        }

                        if (!txtNewLength.Text.Contains(','))
                        {
                            MessageBox.Show("Không đúng định dạng!");
                            txtNewLength.Focus();
                            return;
                        }
                        
                        int ln = 0;

                        string[] lst = txtOldLength.Text.Split(',');
                        if (lst.Length != 2)
                        {
                            MessageBox.Show("Không đúng định dạng!");
                            txtOldLength.Focus();
                            return;
                        }

                        if (!int.TryParse(lst[0], out ln))
                        {
                            MessageBox.Show("Không đúng định dạng!");
                            txtOldLength.Focus();
                            return;
                        }

                        if (!int.TryParse(lst[1], out ln))
                        {
                            MessageBox.Show("Không đúng định dạng!");
                            txtOldLength.Focus();
                            return;
                        }

                        lst = txtNewLength.Text.Split(',');
                        if (lst.Length != 2)
                        {
                            MessageBox.Show("Không đúng định dạng!");
                            txtNewLength.Focus();
                            return;
                        }

                        if (!int.TryParse(lst[0], out ln))
                        {
                            MessageBox.Show("Không đúng định dạng!");
                            txtNewLength.Focus();
                            return;
                        }

                        if (!int.TryParse(lst[1], out ln))
                        {
                            MessageBox.Show("Không đúng định dạng!");
                            txtNewLength.Focus();
                            return;
                        }
                    }
                    break;
            }

            cmd = new SqlCommand("exec [00_Sua_do_rong_cot] @column_type, @old_column_length, @new_column_length");
            cmd.Parameters.Add(new SqlParameter("@column_type", SqlDbType.VarChar)).Value = cbDataType.Text;
            cmd.Parameters.Add(new SqlParameter("@old_column_length", SqlDbType.VarChar)).Value = txtOldLength.Text;
            cmd.Parameters.Add(new SqlParameter("@new_column_length", SqlDbType.VarChar)).Value = txtNewLength.Text;

            string message = "";
            dsResult = Startup.ExcuteReaderDataSet(cmd, out message);

            // Only a four-table result is accepted. The first three tables feed the table, view
            // and procedure grids, and the fourth stays in `dsResult` for `Button_Click` to read
            // procedure text from. Any other shape leaves the grids as they were.
            if(dsResult != null && dsResult.Tables.Count == 4)
            {
                grdTablesList.DataSource = dsResult.Tables[0].DefaultView;
                grdViewsList.DataSource = dsResult.Tables[1].DefaultView;
                grdProcList.DataSource = dsResult.Tables[2].DefaultView;
            }

        }

        /// <summary>
        /// After a confirmation that defaults to No, runs the table alters, then the view alters,
        /// then the procedure scripts, and logs each step in a progress window. Every script runs
        /// as its own command, so an exception stops the rest while the steps already run stay
        /// applied.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("Bạn có chắc muốn điều chỉnh độ rộng kiểu dữ liệu?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    frmExcuteInfo frmex = new frmExcuteInfo();
                    frmex.AddText(".......... UPDATE TABLE ...........");
                    frmex.Show();
                    frmex.Focus();

                    // UPDATE TABLE
                    if (grdTablesList.DataSource != null)
                    {
                        // Walks the grid's `DataView`, so rows run in the view's current sort and
                        // filter order. Each row's "alterField" text is one command.
                        DataView dv = grdTablesList.DataSource as DataView;
                        foreach (var dr in dv)
                        {
                            DataRowView drv = (DataRowView)dr;
                            cmd = new SqlCommand(drv["alterField"].ToString());
                            Startup.ExcuteNonQuery(cmd);

                            frmex.AddText("\r\n" + drv["alterField"].ToString());
                            
                        }
                    }

                    // UPDATE VIEW
                    if (grdViewsList.DataSource != null)
                    {
                        frmex.AddText("\r\n");
                        frmex.AddText("\r\n.......... UPDATE VIEW ...........");

                        DataView dv = grdViewsList.DataSource as DataView;
                        foreach (var dr in dv)
                        {
                            DataRowView drv = (DataRowView)dr;
                            cmd = new SqlCommand(drv["alterField"].ToString());
                            Startup.ExcuteNonQuery(cmd);

                            frmex.AddText("\r\n" + drv["alterField"].ToString());
                        }
                    }

                    // UPDATE STORE
                    if (grdProcList.DataSource != null)
                    {
                        frmex.AddText("\r\n");
                        frmex.AddText("\r\n.......... UPDATE STORE ...........");

                        DataView dv = grdProcList.DataSource as DataView;
                        for (int i = 0; i < dv.Count; i++)
                        {
                            int index = i;
                            // Collects every text row for this procedure from the fourth table. A
                            // row that lacks a newline gets one, so consecutive rows do not run
                            // together.
                            DataRow[] dr = dsResult.Tables[3].Select("Pro_name LIKE '" + dv[index]["Pro_name"].ToString() + "'");
                            string sql = "";

                            foreach (DataRow item in dr)
                            {
                                if (item["Pro_content"].ToString().Contains('\n'))
                                    sql += item["Pro_content"].ToString();
                                else
                                    sql += item["Pro_content"].ToString() + '\n';
                            }

                            // Puts "GO " before each ALTER PROCEDURE and splits on "GO". Piece 0
                            // is the text before the first ALTER and is skipped. Example: "ALTER
                            // PROCEDURE a AS SELECT 1" becomes "" and " ALTER PROCEDURE a AS
                            // SELECT 1", and only the second piece is run.
                            sql = sql.Replace("ALTER PROCEDURE", "GO ALTER PROCEDURE");
                            String[] saArray = sql.Split(new string[] { "GO" }, StringSplitOptions.None);
                            for (int j = 1; j < saArray.Length; j++)
                            {
                                cmd = new SqlCommand(saArray[j]);
                                Startup.ExcuteNonQuery(cmd);
                            }

                            frmex.AddText("\r\n UPDATE Store [" + dv[index]["Pro_name"].ToString() + "]");
                        }
                    }

                    // PROCESS DONE
                    frmex.AddText("\r\n.......... HOÀN TẤT ...........");
                    MessageBox.Show("Hoàn tất");
                }
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining steps and shows only the exception message.
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Loads the chosen workbook through `Startup.GetDataFromExcel` and shows the rows in the
        /// import form. Cancelling the dialog does nothing.
        /// </summary>
        private void btnImportExcel_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();
            openFile.Filter = "excel|*.xls;*.xlsx";
            openFile.Multiselect = false;
            if (openFile.ShowDialog() == true)
            {
                string fileName = openFile.FileName;
                System.Data.DataTable dt = Startup.GetDataFromExcel(fileName);
                FormImportExcel frm = new FormImportExcel(dt);
                frm.ShowDialog();
            }

        }


        /// <summary>
        /// Copies the selected UDT's base type into `txtDataType2` and shows its current width.
        /// Character types show the maximum length, and numeric shows "precision,scale", for
        /// example "18,2". Other types leave the old-width box unchanged.
        /// </summary>
        private void getType()
        {
            var drv = cbDataType2.SelectedItem as DataRowView;
            if (drv == null)
                return;
            txtDataType2.Text = drv["DATA_TYPE"].ToString();
            switch (txtDataType2.Text)
            {
                case "nvarchar":
                case "varchar":
                case "nchar":
                case "char":
                    txtOldLength2.Text = drv["CHARACTER_MAXIMUM_LENGTH"].ToString();
                    break;
                case "numeric":
                    txtOldLength2.Text = drv["NUMERIC_PRECISION"].ToString() + "," + drv["NUMERIC_SCALE"].ToString();
                    break;
            }
        }

        private void cbDataType2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            getType();
        }

        /// <summary>
        /// Fetches a procedure's source lines together with the list of UDT-typed columns. It keeps
        /// the lines that start with "@" or DECLARE, and for each one it builds a suggested rewrite
        /// in a "recommend" column that swaps base types for matching UDTs. The full text, turned
        /// into an ALTER script, goes into `txtProc`.
        /// </summary>
        private void btngetProc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(string.IsNullOrEmpty(cbProc.Text.Trim()))
                {
                    return;
                }

                // The first result holds the procedure's lines. The second pairs each UDT name
                // with column names and a base type, and its `MAX` picks one type for each name
                // pair.
                cmd = new SqlCommand(@"EXEC dbo.[GetStoreContent2] @pro_name; select domain_name as udt_name, column_name, MAX(data_type ) as data_type from information_schema.columns where domain_name not like '' group by domain_name, column_name");
                cmd.Parameters.Add(new SqlParameter("@pro_name", SqlDbType.VarChar)).Value = cbProc.Text;

                string message = "";
                dsResult = Startup.ExcuteReaderDataSet(cmd, out message);

                string text = "";
                string text2 = "";

                // The column is added to the source before cloning so `resultDktl` has it too.
                // `Grid_PreviewKeyDown` reads cell 0 as the line index, cell 1 as the original
                // text and cell 2 as the suggestion, which relies on the line index and text
                // coming first.
                dsResult.Tables[0].Columns.Add("recommend");

                DataTable resultDktl = dsResult.Tables[0].Clone();

                foreach (DataRow drwText in dsResult.Tables[0].Rows)
                {
                    // Each row is appended as one line, so line i of `txtProc` matches the line
                    // index the grid rows carry.
                    string temp = drwText["text"].ToString() + System.Environment.NewLine;
                    text += temp;
                    if (temp.Trim().ToUpper().StartsWith("@") || temp.Trim().ToUpper().StartsWith("DECLARE"))
                    {
                        DataRow row = resultDktl.NewRow();
                        row.ItemArray = drwText.ItemArray;
                        temp = temp.Trim();

                        // Splits the line on commas so that several parameters on one line are
                        // handled separately. This also splits sizes such as numeric(18,2), which
                        // the next loop joins again.
                        string[] lstParam = temp.Split(',');

                        #region Xử lý lại param decimal(4,2)
                        // Joins a piece that has "(" but no ")" with the next piece when that
                        // piece has ")" but no "(". Example: "@a numeric(18", "2)", "@b int"
                        // becomes "@a numeric(18,2)", "@b int". Only one following piece can be
                        // joined.
                        List<string> newLstParam = new List<string>();
                        for (int i = 0; i < lstParam.Length; i++)
                        {
                            if (lstParam[i].Contains("(") && !lstParam[i].Contains(")"))
                            {
                                if (i + 1 < lstParam.Length && lstParam[i + 1].Contains(")") && !lstParam[i + 1].Contains("("))
                                {
                                    newLstParam.Add(lstParam[i].Trim() + "," + lstParam[i + 1].Trim());
                                    i++;
                                }
                                else
                                {
                                    newLstParam.Add(lstParam[i]);
                                }
                            }
                            else
                                newLstParam.Add(lstParam[i]);
                        }
                        #endregion

                        for (int i = 0; i < newLstParam.Count; i++)
                        {
                            string strOld = newLstParam[i].Trim();
                            string strOld_Upper = strOld.ToUpper();

                            #region Thay datetime -> udt_ngay_ct
                            int index = 0;
                            bool isDecimal = false;

                            // Changes SMALLDATETIME to the date UDT in the working text only,
                            // leaving the uppercase copy unchanged. The 13 skipped characters are
                            // the keyword itself, so "@ngay SMALLDATETIME" becomes "@ngay
                            // udt_ngay_ct".
                            if (strOld_Upper.Contains("SMALLDATETIME"))
                            {
                                index = strOld_Upper.IndexOf("SMALLDATETIME");
                                strOld = strOld.Substring(0, index) + "udt_ngay_ct" + strOld.Substring(index + 13);
                            }

                            // Each pass handles the first type keyword still found in the
                            // uppercase copy. It either puts the UDT into both strings or blanks
                            // the keyword in the uppercase copy only, so the same keyword is not
                            // found again on the next pass.
                            while (strOld_Upper.Contains("VARCHAR")
                                || strOld_Upper.Contains("NVARCHAR")
                                || strOld_Upper.Contains("CHAR")
                                || strOld_Upper.Contains("NCHAR")
                                || strOld_Upper.Contains("NUMERIC"))
                            {

                                // Keywords are tried in the order NVARCHAR, VARCHAR, NCHAR, CHAR,
                                // NUMERIC, then SMALLDATETIME and INT, which set `isDecimal`. The
                                // matching `length` value sets where the forward scan starts and
                                // how wide the blanking is.
                                index = strOld_Upper.IndexOf("NVARCHAR");
                                int length = 7;
                                if (index == -1)
                                {
                                    index = strOld_Upper.IndexOf("VARCHAR");
                                    length = 8;
                                    if (index == -1)
                                    {
                                        index = strOld_Upper.IndexOf("NCHAR");
                                        length = 4;
                                        if (index == -1)
                                        {
                                            index = strOld_Upper.IndexOf("CHAR");
                                            length = 5;
                                            if (index == -1)
                                            {
                                                index = strOld_Upper.IndexOf("NUMERIC");
                                                length = 7;
                                                if (index == -1)
                                                {
                                                    isDecimal = true;
                                                    index = strOld_Upper.IndexOf("SMALLDATETIME");
                                                    length = 13;
                                                    if (index == -1)
                                                    {
                                                        index = strOld_Upper.IndexOf("INT");
                                                        length = 3;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                if (index > -1)
                                {
                                    string paramName = "";

                                    int spaceLength = 0;

                                    // Walks back from the keyword to the nearest "@" to collect
                                    // the parameter name. Example: in "@ma_kh VARCHAR(32)" the
                                    // keyword is at index 7, and the walk collects "ma_kh "
                                    // (trimmed length 5).
                                    for (int j = index - 1; j >= 0; j--)
                                    {
                                        if (strOld.Trim()[j] != '@')
                                        {
                                            paramName = strOld.Trim()[j] + paramName;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }

                                    int lengthOfName = paramName.Trim().Length;
                                    //loại bỏ as
                                    paramName = paramName.Replace("as", "");
                                    paramName = paramName.Replace("AS", "");
                                    paramName = paramName.Replace("As", "");
                                    paramName = paramName.Replace("aS", "");

                                    paramName = paramName.Trim();

                                    int lastIndexReplace = strOld.Length;
                                    spaceLength = 0;

                                    // Scans forward from past the name and keyword to find where
                                    // the type ends. It stops after a space, before a comma for
                                    // `isDecimal` types, or after ")" otherwise. Continuing the
                                    // example, the scan starts at 1+5+8+1 = 15, reads "3", "2",
                                    // ")", and sets `lastIndexReplace` to 18.
                                    for (int j = strOld.IndexOf(paramName) + lengthOfName + length + 1; j < strOld.Length; j++)
                                    {
                                        if (strOld[j].Equals(' '))
                                        {
                                            lastIndexReplace = j + 1;
                                            break;
                                        }
                                        else if (strOld[j].Equals(',') && isDecimal)
                                        {
                                            lastIndexReplace = j;
                                            break;
                                        }
                                        else if (strOld[j].Equals(')') && !isDecimal)
                                        {
                                            spaceLength++;
                                            lastIndexReplace = j + 1;
                                            break;
                                        }
                                        spaceLength++;

                                    }

                                    // Looks for a UDT column with exactly this name. If there is
                                    // none, trailing "_" parts are dropped one at a time:
                                    // "ma_kh_cu" is tried as "ma_kh" and then "ma", stopping at
                                    // the first match or when no underscore is left.
                                    var lstRow = dsResult.Tables[1].Select("column_name LIKE '" + paramName + "'");

                                    if (lstRow.Length == 0)
                                    {
                                        string paramName2 = paramName;
                                        while (lstRow.Length == 0 && paramName2.Contains("_"))
                                        {
                                            string[] lstReplace = paramName2.Split('_');
                                            string[] lstNotLast = new string[lstReplace.Length - 1];

                                            System.Array.Copy(lstReplace, lstNotLast, lstReplace.Length - 1);

                                            paramName2 = string.Join("_", lstNotLast);
                                            lstRow = dsResult.Tables[1].Select("column_name LIKE '" + paramName2 + "'");
                                        }
                                    }

                                    if (lstRow.Length > 0)
                                    {
                                        string udt = "";

                                        // A char-based UDT matched by a VARCHAR parameter becomes
                                        // `udt_para_ma_dm`, and any other match takes the found
                                        // UDT name. In the example the text is rebuilt as "@ma_kh"
                                        // + " " + udt + the text after index 18.
                                        udt = lstRow[0]["data_type"].ToString().Equals("char") && strOld_Upper.Contains("VARCHAR") ? "udt_para_ma_dm" : lstRow[0]["udt_name"].ToString();

                                        strOld = strOld.Substring(0, strOld.IndexOf(paramName) + lengthOfName) + " " + udt + strOld.Substring(lastIndexReplace, strOld.Length - lastIndexReplace);
                                        strOld_Upper = strOld_Upper.Substring(0, strOld_Upper.IndexOf(paramName.ToUpper()) + lengthOfName) + " " + udt + strOld_Upper.Substring(lastIndexReplace, strOld_Upper.Length - lastIndexReplace);

                                    }
                                    else {
                                        // With no match, only the uppercase copy is changed, by
                                        // blanking the keyword and its size. The parameter keeps
                                        // its original type, and the loop moves on to any other
                                        // keyword.
                                        strOld_Upper = strOld_Upper.Substring(0, strOld_Upper.IndexOf(paramName.ToUpper()) + lengthOfName + 1) + " " + "".PadLeft(length + spaceLength) + strOld_Upper.Substring(lastIndexReplace, strOld_Upper.Length - lastIndexReplace);
                                    }

                                }

                            }
                            #endregion

                            #region Thay udt_ma, udt tk,...
                            // Any `udt_ma` or `udt_tk` type is unified to `udt_para_ma_dm`. The
                            // first "udt_" name is read up to a space or comma, and every
                            // occurrence of that name is replaced.
                            if (strOld.Contains("udt_ma") || strOld.Contains("udt_tk"))
                            {
                                index = strOld.IndexOf("udt_");
                                string udtName = "";
                                int i2 = index;
                                while(i2<strOld.Length)
                                {
                                    if (strOld[i2] == ' ' || strOld[i2] == ',')
                                        break;
                                    udtName += strOld[i2];
                                    i2 += 1;
                                }
                                strOld = strOld.Replace(udtName, "udt_para_ma_dm");
                            }
                            #endregion

                            newLstParam[i] = strOld;
                        }

                        // Parameters are joined again with bare commas. Pieces that were trimmed
                        // lose their leading spaces.
                        temp = string.Join(",", newLstParam.ToArray());
                        row["recommend"] = temp;

                        resultDktl.Rows.Add(row);
                    }

                }

                // Turns each CREATE spelling into ALTER PROCEDURE so the run step can split the
                // script on that phrase. The two-space and "PROC " variants cover common spacing
                // and short-form headers.
                text = text.Replace("CREATE procedure", "ALTER PROCEDURE");
                text = text.Replace("CREATE PROCEDURE", "ALTER PROCEDURE");
                text = text.Replace("CREATE proc", "ALTER PROCEDURE");
                text = text.Replace("CREATE  PROCEDURE", "ALTER PROCEDURE");
                text = text.Replace("CREATE PROC ", "ALTER PROCEDURE ");
                text = text.Replace("CREATE  PROC ", "ALTER PROCEDURE ");
                txtProc.Text = text;
                // Shows how many lines have suggestions against the total, for example "Số dòng:
                // 12/240".
                txtSodong.Text = "Số dòng: " + resultDktl.DefaultView.Count + "/" + dsResult.Tables[0].Rows.Count;

                grdDeclare1.DataSource = resultDktl.DefaultView;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Runs the possibly edited script from `txtProc` with the same GO split as the
        /// column-widening step, skipping everything before the first ALTER. The first failure
        /// stops the remaining pieces and shows its message.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                string text = txtProc.Text.Replace("ALTER PROCEDURE", "GO ALTER PROCEDURE");
                String[] saArray = text.Split(new string[] { "GO" }, StringSplitOptions.None);
                for (int i = 1; i < saArray.Length; i++)
                {
                    cmd = new SqlCommand(saArray[i]);
                    Startup.ExcuteNonQuery(cmd);
                }

                MessageBox.Show("Hoàn tất");
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// F4 applies the active row's suggestion to the same line of `txtProc`. The line index in
        /// cell 0 is used as a zero-based index into the text split by line, and every occurrence
        /// of the trimmed original text on that line is replaced. It then reselects the line
        /// through the activation handler.
        /// </summary>
        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (grdDeclare1.ActiveRecord != null && e.Key == Key.F4)
            {
                DataRecord dr = grdDeclare1.ActiveRecord as DataRecord;
                int iline = Convert.ToInt32(dr.Cells[0].Value);

                string old = dr.Cells[1].Value.ToString().Trim();
                string @new = dr.Cells[2].Value.ToString().Trim();

                string[] tmp = txtProc.Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                tmp[iline] = tmp[iline].Replace(old, @new);
                txtProc.Text = string.Join(Environment.NewLine, tmp);

                grdDeclare1_CellActivated(sender, null);
            }
        }

        /// <summary>
        /// Scrolls to the record's line. Selecting the line is queued at Background priority so it
        /// runs after the scroll and any text change have been laid out. The event arguments are
        /// not read, so a null from F4 works.
        /// </summary>
        private void grdDeclare1_CellActivated(object sender, CellActivatedEventArgs e)
        {
            if (grdDeclare1.ActiveCell != null)
            {
                DataRecord dr = grdDeclare1.ActiveRecord as DataRecord;
                int _iline = Convert.ToInt32(dr.Cells[0].Value);

                txtProc.ScrollToLine(_iline);

                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    txtProc.SelectionStart = txtProc.GetCharacterIndexFromLineIndex(_iline);
                    txtProc.SelectionLength = txtProc.GetLineLength(_iline);
                    txtProc.Focus();
                }));
            }
        }

        #region Load data for tab 2
        /// <summary>
        /// Checks only the new width; the old width is shown for reference. It then runs the
        /// UDT-widening procedure behind a progress form and binds tables 0, 1, 2 and 6 to grids.
        /// Procedure names from the first column of table 2 and function names from table 6 are
        /// joined with "|" for `Button_Click_2`. Example: procedures "a" and "b" give "a|b".
        /// </summary>
        private void btnloc_datatype2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(txtNewLength2.Text.Trim()))
                {
                    MessageBox.Show("Không đúng định dạng!");
                    txtNewLength2.Focus();
                    return;
                }

                switch (cbDataType2.Text)
                {
                    case "nvarchar":
                    case "varchar":
                    case "char":
                    case "nchar":
                        {
                            int ln = 0;

                            if (!int.TryParse(txtNewLength2.Text, out ln))
                            {
                                MessageBox.Show("Không đúng định dạng!");
                                txtNewLength2.Focus();
                                return;
                            }

                        }
                        break;
                    case "numeric":
                        {
                            if (!txtNewLength2.Text.Contains(','))
                            {
                                MessageBox.Show("Không đúng định dạng!");
                                txtNewLength2.Focus();
                                return;
                            }

                            int ln = 0;

                            string[] lst = txtNewLength2.Text.Split(',');
                            if (lst.Length != 2)
                            {
                                MessageBox.Show("Không đúng định dạng!");
                                txtNewLength2.Focus();
                                return;
                            }

                            if (!int.TryParse(lst[0], out ln))
                            {
                                MessageBox.Show("Không đúng định dạng!");
                                txtNewLength2.Focus();
                                return;
                            }

                            if (!int.TryParse(lst[1], out ln))
                            {
                                MessageBox.Show("Không đúng định dạng!");
                                txtNewLength2.Focus();
                                return;
                            }
                        }
                        break;
                }
                // The waiting form is built with 10 steps and moved forward at fixed points while
                // the result loads.
                LorlaNor.FrmWaiting waitImport = new LorlaNor.FrmWaiting(10);
                waitImport.pgStatus = "Đang xử lý ...";
                waitImport.Show();
                waitImport.Set(5);

                cmd = new SqlCommand("exec [00_Sua_do_rong_UDT] @column_type, @new_column_length");
                cmd.Parameters.Add(new SqlParameter("@column_type", SqlDbType.VarChar)).Value = cbDataType2.Text;
                cmd.Parameters.Add(new SqlParameter("@new_column_length", SqlDbType.VarChar)).Value = txtNewLength2.Text;

                string message = "";
                waitImport.Set(6);
                dsModifyUdt = Startup.ExcuteReaderDataSet(cmd, out message);

                if (dsModifyUdt != null)
                {
                    waitImport.Set(7);
                    grdTablesList2.DataSource = dsModifyUdt.Tables[0].DefaultView;
                    waitImport.Set(8);
                    grdViewsList2.DataSource = dsModifyUdt.Tables[1].DefaultView;
                    waitImport.Set(9);
                    grdProcList2.DataSource = dsModifyUdt.Tables[2].DefaultView;

                    /* Get Store List */
                    List<string> list = new List<string>();

                    DataRowCollection drc = dsModifyUdt.Tables[2].Rows;
                    storeList = string.Empty;

                    foreach (DataRow dr in dsModifyUdt.Tables[2].Rows)
                    {
                        list.Add(dr[0].ToString().Trim());
                    }

                    storeList = string.Join("|", list.ToArray());
                    list.Clear();

                    /* Get Function List */
                    functionList = string.Empty;

                    grdFuncsList2.DataSource = dsModifyUdt.Tables[6].DefaultView;

                    drc = dsModifyUdt.Tables[2].Rows;
                    foreach (DataRow dr in dsModifyUdt.Tables[6].Rows)
                    {
                        list.Add(dr[0].ToString().Trim());
                    }

                    functionList = string.Join("|", list.ToArray());
                }
                // The execute button is enabled even when no result came back, because
                // `Button_Click_2` checks `dsModifyUdt` itself.
                btnTT.IsEnabled = true;
                waitImport.Set(10);
                waitImport.Activate();
                waitImport.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// hàm lấy danh sách các query cần thực thi khi điều chỉnh độ rộng UDT
        /// </summary>
        /// <returns></returns>
        private DataTable getQuery()
        {
            // Builds the ordered list of statements from the query columns of tables 0, 1 and 4,
            // in that order. Rows whose trimmed text is a bare GO, in any case, are left out.
            // "content" starts equal to the query and is what the run form can show; "status" is
            // left empty.
            DataTable dt = new DataTable();
            dt.Columns.Add("query", typeof(string));
            dt.Columns.Add("status", typeof(string));
            dt.Columns.Add("content", typeof(string));
            if (dsModifyUdt.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < dsModifyUdt.Tables[0].Rows.Count; i++)
                {
                    if (!(dsModifyUdt.Tables[0].Rows[i]["query"].ToString().Trim().ToUpper().Equals("GO")))
                    {
                        DataRow row;
                        row = dt.NewRow();
                        row["query"] = dsModifyUdt.Tables[0].Rows[i]["query"].ToString();
                        row["content"] = row["query"];
                        dt.Rows.Add(row);
                    }
                }
            }

            if (dsModifyUdt.Tables[1].Rows.Count > 0)
            {
                for (int i = 0; i < dsModifyUdt.Tables[1].Rows.Count; i++)
                {
                    if (!(dsModifyUdt.Tables[1].Rows[i]["query"].ToString().Trim().ToUpper().Equals("GO")))
                    {
                        DataRow row;
                        row = dt.NewRow();
                        row["query"] = dsModifyUdt.Tables[1].Rows[i]["query"].ToString();
                        row["content"] = row["query"];
                        dt.Rows.Add(row);
                    }
                }
            }

            if (dsModifyUdt.Tables[4].Rows.Count > 0)
            {
                for (int i = 0; i < dsModifyUdt.Tables[4].Rows.Count; i++)
                {
                    if (!(dsModifyUdt.Tables[4].Rows[i]["query"].ToString().Trim().ToUpper().Equals("GO")))
                    {
                        cmd = new SqlCommand(dsModifyUdt.Tables[4].Rows[i]["query"].ToString());

                        DataRow row;
                        row = dt.NewRow();
                        row["query"] = dsModifyUdt.Tables[4].Rows[i]["query"].ToString();
                        row["content"] = row["query"];
                        dt.Rows.Add(row);
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// After confirmation, builds one ordered list of statements and log labels and hands it to
        /// the run form. The list holds drop commands for the procedures and functions it backs up,
        /// the UDT-change queries and a renamed copy of them, the restore scripts read from disk,
        /// and a final marker row.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (dsModifyUdt != null)
            {
                try
                {
                    if (MessageBox.Show("Bạn có chắc muốn điều chỉnh độ rộng kiểu dữ liệu?", "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                    {
                        // Sets the static `Startup.strPath` to the per-type folder under the
                        // current directory. The backup and restore calls read their
                        // StoreProcedure and Functions subfolders from there.
                        Startup.strPath = Directory.GetCurrentDirectory() + "\\Extend_udt\\" + cbDataType2.Text.Trim() + "\\";

                        btnTT.IsEnabled = false;

                        resource R08 = new resource();
                        DataTable logQuery = getQuery();

                        // Appends a copy of each query: all except the last have "<type>_tmp"
                        // changed back to "<type>", and the last has "<type>" changed to
                        // "<type>_tmp". Example: three queries q0, q1 and q2 become q0, q1, q2,
                        // then the three rewritten copies.
                        DataTable tmpQuery = logQuery.Copy();
                        int isize = tmpQuery.Rows.Count;
                        string udt = cbDataType2.Text.Trim();

                        if (isize > 0)
                        {
                            for (int i = 0; i < isize; i++)
                            {
                                DataRow dr = logQuery.NewRow();
                                if (i != isize - 1)
                                    dr["query"] = tmpQuery.Rows[i][0].ToString().Replace(udt + "_tmp", udt);
                                else
                                    dr["query"] = tmpQuery.Rows[i][0].ToString().Replace(udt, udt + "_tmp");

                                dr["content"] = dr["query"];
                                logQuery.Rows.Add(dr);
                            }
                        }

                        #region Store
                        #region backup store

                        string[] temp;
                        int size;

                        string storesBackup = storeList;
                        string[] storesArray = storesBackup.Split('|');
                        size = storesArray.Length;

                        string strExec = string.Empty;
                        List<string> lst = new List<string>();

                        // The list starts with an empty name, so the quoted list always contains
                        // "''". Example: "a|b" gives "'','a','b'".
                        lst.Add(string.Empty);

                        for (int i = 0; i < size; i++)
                        {
                            if (storesArray[i].Trim() != "")
                            {
                                lst.Add(storesArray[i]);

                                #region Thêm câu lệnh xóa sp trước khi backup

                                DataRow dr = logQuery.NewRow();
                                dr["query"] = "IF EXISTS (SELECT 1 FROM sys.objects WHERE name = '" + storesArray[i] + "' AND type = 'P') DROP PROCEDURE [" + storesArray[i] + "]";
                                dr["content"] = "Backup store procedure [" + storesArray[i] + "]";
                                // Each drop is inserted at position 0, so the drops run before
                                // everything else and in reverse name order. Example: for a and b,
                                // the drop for b comes first.
                                logQuery.Rows.InsertAt(dr, 0);

                                #endregion
                            }
                        }
                        strExec = string.Join(",", lst.ToArray<string>().Select<string, string>(x => "'" + x + "'").ToArray());

                        R08.BackupProcedures(strExec);
                        #endregion

                        #region restore store
                        temp = new string[0];
                        // Every file in the procedure backup folder becomes a restore step at the
                        // end of the list, with a newline added.
                        temp = R08.GetFileList(Path.Combine(Startup.strPath, "StoreProcedure"));

                        foreach (string file in temp)
                        {
                            DataRow dr = logQuery.NewRow();
                            dr["query"] = R08.GetStreamText(file) + "\n";
                            dr["content"] = "Restore " + Path.GetFileName(file);
                            logQuery.Rows.Add(dr);
                        }
                        #endregion
                        #endregion

                        #region function
                        #region Backup Function
                        string funcsBackup = functionList;
                        string[] funcsArray = funcsBackup.Split('|');
                        size = funcsArray.Length;
                        // Cleared without the empty first entry, so "f1|f2" gives "'f1','f2'". An
                        // empty list splits into one blank name, which is skipped, and `strExec`
                        // ends up empty.
                        lst.Clear();
                        for (int i = 0; i < size; i++)
                        {

                            if (funcsArray[i].Trim() != "")
                            {
                                lst.Add(funcsArray[i]);

                                #region Thêm câu lệnh xóa sp trước khi backup

                                DataRow dr = logQuery.NewRow();
                                dr["query"] = string.Format("IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[{0}]') AND type in (N'FN', N'IF', N'TF', N'FS', N'FT'))\t"
                                            + "DROP FUNCTION [dbo].[{0}] ", funcsArray[i]);
                                dr["content"] = "Backup function [" + funcsArray[i] + "]";
                                // Function drops also go to the top, so they come before the
                                // procedure drops.
                                logQuery.Rows.InsertAt(dr, 0);

                                #endregion
                            }

                        }
                        strExec = string.Join(",", lst.ToArray<string>().Select<string, string>(x => "'" + x + "'").ToArray());

                        R08.BackupFunctions(strExec);
                        #endregion

                        #region Restore Function
                        temp = new string[0];
                        temp = R08.GetFileList(Path.Combine(Startup.strPath, "Functions"));

                        foreach (string file in temp)
                        {
                            DataRow dr = logQuery.NewRow();
                            dr["query"] = R08.GetStreamText(file) + "\n";
                            dr["content"] = "Restore " + Path.GetFileName(file);
                            logQuery.Rows.Add(dr);
                        }
                        #endregion
                        #endregion

                        #region Thêm câu truy vấn tự insert vào file các thông tin của Udt
                        // This row carries instruction text rather than SQL, with content equal to
                        // it.
                        DataRow drXml = logQuery.NewRow();
                        drXml["query"] = "Create a file DataFieldLength.xml";
                        drXml["content"] = drXml["query"];
                        logQuery.Rows.Add(drXml);
                        #endregion

                        frmExecR08 frmExec = new frmExecR08(logQuery, cbDataType2.Text);
                        frmExec.ShowDialog();

                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        #endregion

        #region Resetting for Azure, tab stop creating (16.04.2015)
        /// <summary>
        /// Turns a flat JSON array of string-valued objects into a string `DataTable` by plain text
        /// splitting. Brackets are removed, objects are split on "},{", and pairs on ",". Column
        /// names come from the first object only. The input therefore needs compact "},{"
        /// separators and no commas or brackets inside values.
        /// </summary>
        private System.Data.DataTable ConvertJSONToDataTable(string uriJsonFile)
        {
            string fileContent = "";

            StringBuilder sb = new StringBuilder();

            using (StreamReader sr = new StreamReader(uriJsonFile))
            {
                String line;

                while ((line = sr.ReadLine()) != null)
                {
                    sb.AppendLine(line);
                }
            }
            fileContent = sb.ToString();


            DataTable dt = new DataTable();

            // Example: [{"a":"1","b":"2"},{"a":"3","b":"4"}] splits into the texts
            // {"a":"1","b":"2" and "a":"3","b":"4"}. The remaining braces are removed in each
            // loop.
            string[] rows = System.Text.RegularExpressions.Regex.Split(fileContent.Replace("[", "").Replace("]", ""), "},{");
            List<string> lstColumnName = new List<string>();

            foreach (string row in rows)
            {
                string[] keyValue = System.Text.RegularExpressions.Regex.Split(row.Replace("{", "").Replace("}", ""), ",");
                foreach (string item in keyValue)
                {
                    string str = item;
                    try
                    {
                        int i = str.IndexOf(":");

                        // Drops the character just before the colon, which is the key's closing
                        // quote, and then the opening quote is removed. So "a":"1" gives the key a
                        // and the value 1. The value is everything after the first colon, so
                        // "t":"x:y" keeps "x:y".
                        string key = str.Substring(0, i - 1);
                        string value = str.Substring(i + 1);

                        if (!lstColumnName.Contains(key))
                        {
                            lstColumnName.Add(key.Replace("\"", ""));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A pair with no colon makes `Substring` throw, which is reported with the
                        // offending text. This happens only while reading column names.
                        throw new Exception(string.Format("Error Parsing Column Name : {0}", str));
                    }

                }

                // Only the first object defines the columns.
                break;
            }

            foreach (string columName in lstColumnName)
            {
                dt.Columns.Add(columName);
            }

            foreach (string row in rows)
            {
                string[] keyValue = System.Text.RegularExpressions.Regex.Split(row.Replace("{", "").Replace("}", ""), ",");
                DataRow dr = dt.NewRow();
                foreach (string item in keyValue)
                {
                    string str = item;
                    try
                    {
                        int i = str.IndexOf(":");

                        string key = str.Substring(0, i - 1).Replace("\"", "");
                        string value = str.Substring(i + 1).Replace("\"", "");
                        // A key that is not a column, or a pair that cannot be parsed, is silently
                        // skipped. That cell stays empty.
                        dr[key] = value;
                    }
                    catch (Exception ex)
                    {

                    }

                }

                dt.Rows.Add(dr);
            }
            return dt;
        }
        /// <summary>
        /// Compares the JSON standard with the live column definitions. The live query writes
        /// missing sizes as the text 'null' so both sides compare as strings. Rows are inner-joined
        /// on table and column, so columns present on one side only are ignored. Any difference in
        /// type, length, precision or scale, trimmed and case-insensitive, is listed.
        /// </summary>
        private void btncheck_datatype_Click(object sender, RoutedEventArgs e)
        {
            if(!string.IsNullOrEmpty(txtlinkfilecheckversion.Text))
            {
                try
            {
                    System.Data.DataTable dt_standard = this.ConvertJSONToDataTable(txtlinkfilecheckversion.Text);
                    cmd = new SqlCommand(string.Format("select table_name,column_name,data_type,case when character_maximum_length IS NULL THEN 'null' ELSE cast(character_maximum_length as varchar(50)) END as character_maximum_length,case when numeric_precision IS NULL THEN 'null' ELSE cast(numeric_precision as varchar(50)) END as numeric_precision,case when numeric_scale IS NULL THEN 'null' ELSE cast(numeric_scale as varchar(50)) END as numeric_scale from information_schema.columns"));
                    string message = "";
                    DataTable dt_current = Startup.ExcuteReaderDataSet(cmd, out message).Tables[0];
                    // Each mismatch keeps the live values as "old" and the JSON values as "new".
                    // Example: a live varchar 16 against a standard 32 gives old 16, new 32, and
                    // "null,null" for both numeric pairs. Both queries are deferred and run when
                    // the grids enumerate them.
                    var datatypeerrors = dt_standard.AsEnumerable().Join(dt_current.AsEnumerable(), standard => new { table_name = standard.Field<string>("table_name"), column_name = standard.Field<string>("column_name") }
                                                                                                , current => new { table_name = current.Field<string>("table_name"), column_name = current.Field<string>("column_name") } 
                                                                                                , (standard, current) => new {standard, current}).Where(a=>a.standard.Field<string>("data_type").Trim().ToLower() != a.current.Field<string>("data_type").Trim().ToLower()
                                                                                                                                                                                             || a.standard.Field<string>("character_maximum_length").Trim().ToLower() != a.current.Field<string>("character_maximum_length").Trim().ToLower()
                                                                                                                                                                                             || a.standard.Field<string>("numeric_precision").Trim().ToLower() != a.current.Field<string>("numeric_precision").Trim().ToLower()
                                                                                                                                                                                             || a.standard.Field<string>("numeric_scale").Trim().ToLower() != a.current.Field<string>("numeric_scale").Trim().ToLower())
                                                                                                                                                    .Select(a=>new { table_name = a.current.Field<string>("table_name")
                                                                                                                                                                     ,column_name = a.current.Field<string>("column_name")
                                                                                                                                                                     ,data_type = a.current.Field<string>("data_type")
                                                                                                                                                                     ,old_character_maximum_length = a.current.Field<string>("character_maximum_length")
                                                                                                                                                                     ,old_numeric = a.current.Field<string>("numeric_precision")+',' + a.current.Field<string>("numeric_scale")
                                                                                                                                                                     ,new_character_maximum_length = a.standard.Field<string>("character_maximum_length")
                                                                                                                                                                     ,new_numeric = a.standard.Field<string>("numeric_precision")+',' + a.standard.Field<string>("numeric_scale")}); 
                    // Grouping on type and on old and new sizes folds identical changes into one
                    // summary row. Example: forty columns going from varchar 16 to 32 show as a
                    // single row.
                    var count_datatypeerrping = datatypeerrors.GroupBy(datatype => new { data_type = datatype.data_type
                                                                                        ,new_character_maximum_length = datatype.new_character_maximum_length
                                                                                        ,new_numeric = datatype.new_numeric
                                                                                        ,old_character_maximum_length = datatype.old_character_maximum_length
                                                                                        ,old_numeric = datatype.old_numeric})
                                                                        .Select(g=>new {data_type = g.Key.data_type
                                                                                        , new_character_maximum_length = g.Key.new_character_maximum_length
                                                                                        , new_numeric = g.Key.new_numeric
                                                                                        , old_character_maximum_length = g.Key.old_character_maximum_length
                                                                                        , old_numeric = g.Key.old_numeric});
                    grdresultCheckdataTypeVersion.DataSource = count_datatypeerrping;
                    grdresultCheckdataTypeVersionDetail.DataSource = datatypeerrors;
                }
                catch(Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Expects a version with three dot-separated parts and uses the middle number to choose
        /// the matching datatypes file link. Example: "11.5.2" selects the file numbered 05. Middle
        /// values other than 3 to 7, or any other shape, leave the link unchanged.
        /// </summary>
        private void txtVersion_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(!string.IsNullOrEmpty(txtVersion.Text.Trim()))
            {
                string[] splittedVersion = txtVersion.Text.Trim().Split('.');
                int flag_server = 0;
                if(splittedVersion.Length==3 && int.TryParse(splittedVersion[1],out flag_server))
                {
                    DataSet ds = new DataSet();
                    System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
                    string link = "";
                    switch (flag_server)
                    {
                        case 3:
                            link = "http://downloads.example/datatypes/datatypes_03.json";
                            break;
                        case 4:
                            link = "http://downloads.example/datatypes/datatypes_04.json";
                            break;
                        case 5:
                            link = "http://downloads.example/datatypes/datatypes_05.json";
                            break;
                        case 6:
                            link = "http://downloads.example/datatypes/datatypes_06.json";
                            break;
                        case 7:
                            link = "http://downloads.example/datatypes/datatypes_07.json";
                            break;
                    }
                    if(!string.IsNullOrEmpty(link))
                    {
                        linkDTVersion.NavigateUri = new Uri(link);
                        linkDTVersion.Inlines.Clear();
                        linkDTVersion.Inlines.Add(link);
                    }
                }
            }
        }

        /// <summary>
        /// Instead of opening the link, downloads the file to a path the user picks. Cancelling the
        /// dialog does nothing, and a failed download shows its message.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog1.Filter = "json|*.json";
            if (saveFileDialog1.ShowDialog() == true)
            {
                using (System.Net.WebClient Client = new System.Net.WebClient())
                {
                    Client.DownloadFile(e.Uri, saveFileDialog1.FileName);
                }
                MessageBox.Show("Hoàn tất!");
            }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The chosen path goes into the box that `btncheck_datatype_Click` reads the standard
        /// from.
        /// </summary>
        private void btnbrowsefile_datatype_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFile = new Microsoft.Win32.OpenFileDialog();
            string filter = "json|*.json";
            openFile.Filter = filter;
            openFile.Multiselect = false;
            if(openFile.ShowDialog()==true)
            {
                txtlinkfilecheckversion.Text = openFile.FileName;
            }
        }
        #endregion

        private void count_process(DataTable dt, string s1, string s2) {
            Action action = () =>
            {
                dt = rsc.layQuery(s1, s2);
            };

            try
            {
                Dispatcher dispatcherObject = System.Windows.Application.Current.Dispatcher;
                dispatcherObject.BeginInvoke(
                    action,
                    System.Windows.Threading.DispatcherPriority.Background);
            }
            catch { }
        }

        #region add & update option (18/10/2017 - 37.17.18)
        /// <summary>
        /// A dependency property, so bindings are notified when edit mode changes. It starts as
        /// false.
        /// </summary>
        public static DependencyProperty IsEditOptionProperty = DependencyProperty.Register("IsEditOptions", typeof(bool), typeof(FormMain), new UIPropertyMetadata(false));
        public bool IsEditOptions
        {
            get { return (bool)GetValue(IsEditOptionProperty); }
            set { SetValue(IsEditOptionProperty, value); }
        }

        #region check database
        /// <summary>
        /// Only on a non-Azure database, creates the fixed-name database when it is missing, then
        /// creates the key table and the key-pair table in it. The table checks run only right
        /// after the database is created, so an existing database is left as it is. The
        /// connection-key methods address these tables through the name in `txtdbname`, so the two
        /// must match.
        /// </summary>
        public void KiemTraDatabase()
        {
            // Kiem tra user thuong
            SqlCommand cmd = new SqlCommand("SELECT value FROM sysvar WHERE name = 'M_DB_AZURE' AND value = '1'");
            DataTable dt1 = SysObj.ExcuteReader(cmd).Tables[0];
            if (dt1.Rows.Count == 0)
            {
                // Kiem tra database neu ko co thi tao moi
                cmd = new SqlCommand("SELECT name FROM sys.databases WHERE name = N'HDDT_FA11'");
                dt1 = SysObj.ExcuteReader(cmd).Tables[0];
                if (dt1.Rows.Count == 0)
                {
                    string sql;
                    //Tao Database
                    cmd = new SqlCommand("CREATE DATABASE [HDDT_FA11]");
                    SysObj.ExcuteNonQuery(cmd);

                    // create edmkh
                    cmd = new SqlCommand("SELECT 1 FROM HDDT_FA11.sys.tables WHERE name = 'edmkh'");
                    dt1 = SysObj.ExcuteReader(cmd).Tables[0];
                    if (dt1.Rows.Count == 0)
                    {
                        //tao bang edmkh
                        sql = "CREATE TABLE [HDDT_FA11].[dbo].[edmkh](";
                        // `ma_kh` and `network_key` are 32 characters wide, which fits the
                        // 32-character keys `btnGetPass_Click` generates.
                        sql += "[ma_kh] [char](32) NOT NULL,";
                        sql += "[network_key] [char](32) NULL,";
                        sql += "[ghi_chu] [nvarchar](128) NULL,";
                        sql += "CONSTRAINT [PK_edmkh] PRIMARY KEY CLUSTERED";
                        sql += "(";
                        sql += "[ma_kh] ASC";
                        sql += ")WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]";
                        sql += ") ON [PRIMARY]";

                        cmd = new SqlCommand(sql);
                        SysObj.ExcuteNonQuery(cmd);
                    }

                    // create hddt_fast
                    cmd = new SqlCommand("SELECT 1 FROM HDDT_FA11.sys.tables WHERE name = 'hddt_fast'");
                    dt1 = SysObj.ExcuteReader(cmd).Tables[0];
                    if (dt1.Rows.Count == 0)
                    {
                        // Stores one key pair in encrypted text form, written by `InsertKey` and
                        // read by `LoadHDDT_Fast`.
                        sql = "CREATE TABLE HDDT_FA11..hddt_fast(publickey varchar(2000), privatekey varchar(2000))";
                        cmd = new SqlCommand(sql);
                        SysObj.ExcuteNonQuery(cmd);
                    }

                }
            }
        }
        #endregion
        /// <summary>
        /// Runs every time the e-invoice tab is selected. The database check comes first so the
        /// later loaders find their tables, followed by options, connection keys and the book list.
        /// </summary>
        void LoadHDDT()
        {
            dtedmkh = new System.Data.DataTable();
            dtqshddt = new System.Data.DataTable();
            dtcommandqs = new System.Data.DataTable();

            // Kiem tra database & Tạo mới
            KiemTraDatabase();

            LoadOptions();
            LoadEdmkh();
            LoadSyvarioDoi();
        }
        #region Options Sysvar
        /// <summary>
        /// One stored-procedure command is reused for two updates: the selected option with type 1,
        /// then the selected sysvar with type 2. Both are written on every save. The cached rows
        /// are updated by combo index, which assumes item i of each combo matches row i of its
        /// table.
        /// </summary>
        void UpdateOptions()
        {
            // Update Options
            cmd = new SqlCommand("HddtOptionSysvar_update");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@name", SqlDbType.VarChar).Value = ((ValueEditor)txtOptions).Text.Trim();
            cmd.Parameters.Add("@value", SqlDbType.VarChar).Value = txtOption.Text.Trim();
            cmd.Parameters.Add("@type", SqlDbType.TinyInt).Value = 1;
            SysObj.ExcuteNonQuery(cmd);
            dbop.Rows[txtOptions.SelectedIndex]["value"] = txtOption.Text.Trim();

            // Update Sysvars
            cmd.Parameters["@name"].Value = ((ValueEditor)txtSysvars).Text.Trim();
            cmd.Parameters["@value"].Value = txtSysvar.Text.Trim();
            cmd.Parameters["@type"].Value = 2;
            SysObj.ExcuteNonQuery(cmd);
            dbsys.Rows[txtSysvars.SelectedIndex]["value"] = txtSysvar.Text.Trim();

            MessageBox.Show("Chương trình thực hiện xong. Vui lòng chạy lại chương trình để đồng bộ!",
                "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// Reads the e-invoice service code for the first unit in `DmdvcsInfo`. It returns 0 when
        /// no row comes back or the value is not numeric.
        /// </summary>
        int partner_inv()
        {
            int dv = 0;
            DataSet ds = new DataSet();
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "EXEC inforConnectService @ma_dvcs";
            cmd.Parameters.Add("@ma_dvcs", SqlDbType.Char).Value = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString().Trim();
            ds = SysObj.ExcuteReader(cmd);

            if(ds.Tables[0].Rows.Count > 0)
            {
                var infor = ds.Tables[0].Rows[0];
                int.TryParse(infor["dich_vu_hddt"].ToString().Trim(), out dv);

            }

            return dv;
        }
        /// <summary>
        /// Rebuilds both combos from the two tables that `HddtOptionSysvar` returns.
        /// `M_TIEN_0_THUE` is listed only when `partner_inv` returns 1, and every other option is
        /// always listed. The first item of each non-empty list is selected.
        /// </summary>
        void LoadOptions()
        {
            // load Options & load Sysvars
            cmd = new SqlCommand("HddtOptionSysvar");
            cmd.CommandType = CommandType.StoredProcedure;
            DataSet ds = SysObj.ExcuteReader(cmd);
            dbop = ds.Tables[0];
            dbsys = ds.Tables[1];
            txtOptions.ItemsProvider.Items.Clear();
            txtSysvars.ItemsProvider.Items.Clear();
            foreach (DataRow dr in dbop.Rows)
            {
                ExComboBoxDataItem item = new ExComboBoxDataItem();
                item.DisplayText = dr["name"].ToString();
                item.Value = dr["name"].ToString();                
                if (dr["name"].ToString().Trim().Equals("M_TIEN_0_THUE"))                    
                {   
                    if (partner_inv().Equals(1))                    
                        txtOptions.ItemsProvider.Items.Add(item);
                    
                }                
                else            
                    txtOptions.ItemsProvider.Items.Add(item);
            }
            foreach (DataRow dr in dbsys.Rows)
            {
                ExComboBoxDataItem item = new ExComboBoxDataItem();
                item.DisplayText = dr["name"].ToString();
                item.Value = dr["name"].ToString();
                txtSysvars.ItemsProvider.Items.Add(item);
            }
            if (dbop.Rows.Count > 0) txtOptions.SelectedIndex = 0;
            if (dbsys.Rows.Count > 0) txtSysvars.SelectedIndex = 0;
        }
        /// <summary>
        /// Reloads the lists, then merges the `M_USER_RELEASED` sysvar row into the cached table so
        /// it can be edited too. Columns missing from the cache are ignored, and the sysvar combo
        /// is rebuilt from the merged rows.
        /// </summary>
        void ExecPressKeyF11()
        {
            LoadOptions();
            string names = "'M_USER_RELEASED'";
            SqlCommand cmd = new SqlCommand("SELECT name,descript,value FROM sysvar WHERE name IN (" + names + ")");
            DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
            if (dt.Rows.Count > 0)
            {
                dbsys.Merge(dt, false, MissingSchemaAction.Ignore);
                txtSysvars.ItemsProvider.Items.Clear();
                foreach (DataRow dr in dbsys.Rows)
                {
                    ExComboBoxDataItem item = new ExComboBoxDataItem();
                    item.DisplayText = dr["name"].ToString();
                    item.Value = dr["name"].ToString();
                    txtSysvars.ItemsProvider.Items.Add(item);
                }
            }
        }
        /// <summary>
        /// Each click flips edit mode, and the label shows the next action. First click:
        /// `IsEditOptions` goes from false to true and the label reads "Lưu". Second click: it
        /// returns to false, the label reads "Sửa" and `UpdateOptions` saves.
        /// </summary>
        private void btnsua_Click(object sender, RoutedEventArgs e)
        {
            btnsua.Content = IsEditOptions ? "Sửa" : "Lưu";
            IsEditOptions = IsEditOptions ? false : true;
            if (!IsEditOptions) // Save
            {
                UpdateOptions();
            }
        }
        /// <summary>
        /// Leaves edit mode and reloads both value boxes from the cached tables through the
        /// selection handlers, which ignore their event arguments. Unsaved edits are therefore
        /// replaced by the last loaded or saved values.
        /// </summary>
        private void btnhuy_Click(object sender, RoutedEventArgs e)
        {
            IsEditOptions = false;
            btnsua.Content = "Sửa";
            txtOptions_SelectedItemChanged(txtOptions, null);
            txtSysvars_SelectedItemChanged(txtSysvars, null);
        }
        /// <summary>
        /// Finds the cached row whose name equals the combo's value and shows its value and
        /// description. With no match, the boxes keep their previous text.
        /// </summary>
        private void txtOptions_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DataRow[] drs = dbop.Select(string.Format("name ='{0}' ", ((ValueEditor)txtOptions).Value));
            if (drs != null && drs.Count() > 0)
            {
                txtOption.Text = drs[0]["value"].ToString().Trim();
                tblOptiosDes.Text = drs[0]["descript"].ToString().Trim();
            }
        }
        private void txtSysvars_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DataRow[] drs = dbsys.Select(string.Format("name ='{0}' ", ((ValueEditor)txtSysvars).Value));
            if (drs != null && drs.Count() > 0)
            {
                txtSysvar.Text = drs[0]["value"].ToString().Trim();
                tblSysvarDes.Text = drs[0]["descript"].ToString().Trim();
            }
        }
        #endregion

        #region Logins
        public static DependencyProperty IsEditMKProperty = DependencyProperty.Register("IsEditMK", typeof(bool), typeof(FormMain), new UIPropertyMetadata(false));
        public bool IsEditMK
        {
            get { return (bool)GetValue(IsEditMKProperty); }
            set { SetValue(IsEditMKProperty, value); }
        }
        public static DependencyProperty IsAddMKProperty = DependencyProperty.Register("IsAddMK", typeof(bool), typeof(FormMain), new UIPropertyMetadata(false));
        public bool IsAddMK
        {
            get { return (bool)GetValue(IsAddMKProperty); }
            set { SetValue(IsAddMKProperty, value); }
        }
        /// <summary>
        /// Lists the connection keys with a row number ordered by code. The database name is
        /// bracket-quoted with "]" doubled, so "a]b" is written as [a]]b]. Activating the first
        /// record fills the edit boxes.
        /// </summary>
        void LoadEdmkh()
        {
            if (IsAzure) return;
            // load grid
            cmd = new SqlCommand(string.Format("SELECT ROW_NUMBER() OVER(ORDER BY ma_kh) AS stt, ma_kh, network_key, ghi_chu FROM [{0}]..edmkh", txtdbname.Text.Trim().Replace("]", "]]")));
            dtedmkh = SysObj.ExcuteReader(cmd).Tables[0];
            GrdInfo.DataSource = dtedmkh.DefaultView;
            if (GrdInfo.Records.Count > 0) GrdInfo.ActiveRecord = GrdInfo.Records[0];
        }
        /// <summary>
        /// Copies the activated row's code, key and note into the edit boxes, and ignores empty
        /// grids and records without data.
        /// </summary>
        private void GrdInfo_RecordActivated(object sender, RecordActivatedEventArgs e)
        {
            var dr = (DataRecord)e.Record;
            if (GrdInfo.Records.Count == 0 || GrdInfo.ActiveRecord == null)
                return;
            if (dr == null)
                return;
            if (dr.DataItem == null)
                return;

            if (e.Record is DataRecord) // do not use the DataRecord.DataItem property to determine if the record is a data record
            {
                txtten_dn.Text = dr.Cells["ma_kh"].Value.ToString().Trim();
                txtpassword.Text = dr.Cells["network_key"].Value.ToString();
                txtghichu.Text = dr.Cells["ghi_chu"].Value.ToString().Trim();
            }
        }
        #region Thao tác database
        /// <summary>
        /// When the button reads "Lưu", it validates and saves. A failed check returns before the
        /// toggle, so edit mode stays on. Otherwise edit mode flips and the label switches between
        /// the save and change-password texts.
        /// </summary>
        private void btnChange_Click(object sender, RoutedEventArgs e)
        {
            if (btnChange.Content.Equals("Lưu"))
            {
                if (CheckMK())
                    UpdateMk();
                else
                    return;
            }
            btnChange.Content = IsEditMK? "Đổi mật khẩu" : "Lưu";
            IsEditMK = IsEditMK? false : true;
        }

        /// <summary>
        /// Updates the key and note for the code in the box. A code with no row updates nothing
        /// without a message. The grid reloads afterwards.
        /// </summary>
        private void UpdateMk()
        {
            if (IsAzure) return;
            cmd = new SqlCommand(string.Format("UPDATE [{0}]..edmkh SET network_key= @network_key, ghi_chu=@ghi_chu WHERE ma_kh=@ma_kh", txtdbname.Text.Trim().Replace("]", "]]")));
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtten_dn.Text.Trim();
            cmd.Parameters.Add("@network_key", SqlDbType.VarChar).Value = txtpassword.Text.Trim();
            cmd.Parameters.Add("@ghi_chu", SqlDbType.VarChar).Value = txtghichu.Text.Trim();
            Startup.ExcuteNonQuery(cmd);
            MessageBox.Show("Chương trình thực hiện xong!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            LoadEdmkh();
        }
        /// <summary>
        /// Clears both edit modes, resets both labels and makes the first record active again.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            IsEditMK = IsAddMK = false;
            btnChange.Content = "Đổi mật khẩu";
            btnAdd.Content = "Thêm tài khoản";
            if (GrdInfo.Records.Count > 0) GrdInfo.ActiveRecord = GrdInfo.Records[0];

        }
        /// <summary>
        /// Follows the same toggle pattern as `btnChange_Click`, but inserts a new key row when
        /// saving.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (btnAdd.Content.Equals("Lưu"))
            {
                if (CheckMK())
                    InsertMk();
                else
                    return;
            }
            btnAdd.Content = IsAddMK ? "Thêm tài khoản" : "Lưu";
            IsAddMK = IsAddMK ? false : true;
        }

        /// <summary>
        /// Requires a code and a key, and moves focus to the generate button when the key is
        /// missing. On Azure no database lookup is made. When adding, an existing code is rejected
        /// and selected for correction.
        /// </summary>
        private bool CheckMK()
        {
            if (string.IsNullOrEmpty(txtten_dn.Text))
            {
                MessageBox.Show("Nhập mã tài khoản!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtten_dn.Focus();
                return false;
            }

            else if (string.IsNullOrEmpty(txtpassword.Text))
            {
                MessageBox.Show("Nhập khóa bảo mật!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                btnGetPass.Focus();
                return false;
            }

            if (IsAzure) return true;

            if (IsAddMK)
            {
                cmd = new SqlCommand(string.Format("SELECT 1 FROM [{0}]..edmkh WHERE ma_kh=@ma_kh", txtdbname.Text.Trim().Replace("]", "]]")));
                cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtten_dn.Text.Trim();
                DataSet ds = SysObj.ExcuteReader(cmd);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    MessageBox.Show("Mã kết nối đã tồn tại!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    txtten_dn.Select(0, txtten_dn.Text.Trim().Length);
                    txtten_dn.Focus();
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Inserts the code, key and note into the key table in the database named by `txtdbname`,
        /// then reloads the grid.
        /// </summary>
        private void InsertMk()
        {
            if (IsAzure) return;
            cmd = new SqlCommand(string.Format("INSERT INTO [{0}]..edmkh(ma_kh,network_key,ghi_chu) VALUES(@ma_kh,@network_key,@ghi_chu)", txtdbname.Text.Trim().Replace("]", "]]")));
            cmd.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = txtten_dn.Text.Trim();
            cmd.Parameters.Add("@network_key", SqlDbType.VarChar).Value = txtpassword.Text.Trim();
            cmd.Parameters.Add("@ghi_chu", SqlDbType.VarChar).Value = txtghichu.Text.Trim();
            Startup.ExcuteNonQuery(cmd);
            MessageBox.Show("Chương trình thực hiện xong!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            LoadEdmkh();
        }
        #endregion

        /// <summary>
        /// Generates a new key by lower-casing a GUID and removing its dashes, which leaves 32 hex
        /// characters, for example "3f2504e04f8941d39a0c0305e82c3301".
        /// </summary>
        private void btnGetPass_Click(object sender, RoutedEventArgs e)
        {
            cmd = new SqlCommand("SELECT LOWER(REPLACE(NEWID(), '-', ''))");
            DataSet ds = SysObj.ExcuteReader(cmd);
            txtpassword.Text = ds.Tables[0].Rows[0][0].ToString();
        }

        private void btncopyPass_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(txtpassword.Text.Trim());
        }
        #endregion

        #region Chuyển đổi quyển

        #region Chuyển đổi Hóa Đơn Điện Tử (25/10/2017 - 37.17.28)
        /// <summary>
        /// Lists only the books whose invoice template is flagged as electronic. Combo item i
        /// corresponds to row i of `dtqshddt`, which `txtma_qs_SelectedItemChanged` relies on.
        /// </summary>
        void LoadSyvarioDoi()
        {
            string sql = "select dmqs.* from dmqs inner join dmmauhd on dmqs.mau_hd =dmmauhd.mau_hd where is_hddt = 1";
            cmd = new SqlCommand(sql);
            dtqshddt = SysObj.ExcuteReader(cmd).Tables[0];
            txtma_qs.ItemsProvider.Items.Clear();
            foreach (DataRow dr in dtqshddt.Rows)
            {
                ExComboBoxDataItem item = new ExComboBoxDataItem();
                item.DisplayText = dr["ma_qs"].ToString();
                item.Value = dr["ma_qs"].ToString();
                txtma_qs.ItemsProvider.Items.Add(item);
            }
            if (dtqshddt.Rows.Count > 0) txtma_qs.SelectedIndex = 0;
        }
        /// <summary>
        /// The procedure returns seven tables. Five feed the invoice grids, table 5 holds the
        /// commands the conversion will run, and table 6 feeds `GrdHoaDon`, whose rows trigger the
        /// gap warning.
        /// </summary>
        void LocSyvarioDoi()
        {
            string sql = "exec SyvarioDoiQuyenHddt @ma_qs";
            cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ((ValueEditor)txtma_qs).Text.Trim();
            DataSet ds = SysObj.ExcuteReader(cmd);

            GrdHDA.DataSource = ds.Tables[0].DefaultView;
            GrdHD1.DataSource = ds.Tables[1].DefaultView;
            GrdHD3.DataSource = ds.Tables[2].DefaultView;
            GrdPXF.DataSource = ds.Tables[3].DefaultView;
            GrdHD7.DataSource = ds.Tables[4].DefaultView;
            dtcommandqs = ds.Tables[5];
            GrdHoaDon.DataSource = ds.Tables[6].DefaultView;
        }
        /// <summary>
        /// An empty book code does nothing. Otherwise it loads the preview and command list and
        /// marks the filter as done.
        /// </summary>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(((ValueEditor)txtma_qs).Text)) return;
            LocSyvarioDoi();
            isFilterQs = true;
        }
        /// <summary>
        /// Ignores indexes outside the cached rows, such as -1 while the combo is being cleared.
        /// </summary>
        private void txtma_qs_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtma_qs.SelectedIndex < 0 || txtma_qs.SelectedIndex >= dtqshddt.Rows.Count) return;
            txtmau_hd.Text = dtqshddt.Rows[txtma_qs.SelectedIndex]["mau_hd"].ToString().Trim();
            txtso_seri.Text = dtqshddt.Rows[txtma_qs.SelectedIndex]["so_seri"].ToString().Trim();
        }
        /// <summary>
        /// Requires a filter first and refuses when all six grids are empty. When `GrdHoaDon` has
        /// rows, the confirmation starts with a warning about non-continuous numbers. The
        /// confirmation defaults to No.
        /// </summary>
        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {  
            if (isFilterQs)
            {
                if (GrdHDA.Records.Count == 0 && GrdHD1.Records.Count == 0 && GrdHD3.Records.Count == 0 && GrdPXF.Records.Count == 0 && GrdHD7.Records.Count == 0 && GrdHoaDon.Records.Count == 0)
                {
                    MessageBox.Show(string.Format("Không có hóa đơn nào thuộc quyển {0} có mẫu là {1}, số seri là {2}!", ((ValueEditor)txtma_qs).Text.Trim(), txtmau_hd.Text.Trim(), txtso_seri.Text.Trim()),
                        "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                string message = string.Empty;

                if (GrdHoaDon.Records.Count > 0) message = "Có số hóa đơn không liên tục. ";

                if (MessageBox.Show(string.Format(message + "Có chắc chắn chuyển hóa đơn điện tử vào quyển {0} có mẫu là {1}, số seri là {2} không?", ((ValueEditor)txtma_qs).Text.Trim(), txtmau_hd.Text.Trim(), txtso_seri.Text.Trim()),
                    "Ledger Suite", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
                SyvarioDoi();
            }
            else MessageBox.Show("Chọn lọc quyển trước khi chuyển!",
                "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        /// <summary>
        /// Runs the first-column command of every row of the cached command table in order,
        /// skipping blank ones, then runs the second procedure for the selected book. Each command
        /// runs separately, so a failure leaves the earlier ones applied. Example: with three
        /// commands the progress reads "Đang thực hiện 1/3" to "3/3".
        /// </summary>
        void SyvarioDoi()
        {
            if (dtcommandqs == null || dtcommandqs.Rows.Count == 0) return;
            int cou = dtcommandqs.Rows.Count;
            LorlaNor.FrmWaiting waitImport = new LorlaNor.FrmWaiting(cou + 1);            
            waitImport.Show();
            for (int i = 0; i < cou; i++)
            {
                waitImport.pgStatus = string.Format("Đang thực hiện {0}/{1}", ( i + 1), cou);
                if (dtcommandqs.Rows[i][0].ToString().Trim() == string.Empty) continue;
                cmd = new SqlCommand(dtcommandqs.Rows[i][0].ToString().Trim());
                SysObj.ExcuteNonQuery(cmd);                     
                waitImport.Set(i + 1);
            }

            cmd = new SqlCommand("SyvarioDoiQuyenHddt2");
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ma_qs", SqlDbType.VarChar).Value = ((ValueEditor)txtma_qs).Text.Trim();
            SysObj.ExcuteNonQuery(cmd);
            
            waitImport.Close();
            waitImport.Set(cou);
            MessageBox.Show("Chương trình thực hiện xong!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }
        #endregion

        #region chuyển trạng thái hóa đơn (29/09/2017 - 37.17.21)
        /// <summary>
        /// Fills the voucher-type combo with types flagged for e-invoices. Each item's value is the
        /// `m_phdbf` table name that `btndoi_Click` updates. The status combo is filled from the
        /// status list.
        /// </summary>
        void load_ct()
        {
            string sql = "select b.ma_ct, b.ten_ct, b.m_phdbf from dmct b where b.sd_hddt_yn = 1 order by ma_ct";
            DataTable dt = SysObj.ExcuteReader(new SqlCommand(sql)).Tables[0];
            txtma_ct.ItemsProvider.Items.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                ExComboBoxDataItem item = new ExComboBoxDataItem();
                item.DisplayText = dr["ma_ct"].ToString() + " - " + dr["ten_ct"].ToString();
                item.Value = dr["m_phdbf"].ToString();
                txtma_ct.ItemsProvider.Items.Add(item);
                if (dt.Rows.Count > 0) txtma_ct.SelectedIndex = 0;
            }

            sql = "select tinh_trang_hddt,ten_tinh_trang from dmtthddt order by tinh_trang_hddt";
            dt = SysObj.ExcuteReader(new SqlCommand(sql)).Tables[0];
            txttrang_thai.ItemsProvider.Items.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                ExComboBoxDataItem item = new ExComboBoxDataItem();
                item.DisplayText = dr["ten_tinh_trang"].ToString();
                item.Value = dr["tinh_trang_hddt"].ToString();
                txttrang_thai.ItemsProvider.Items.Add(item);
                if (dt.Rows.Count > 0) txttrang_thai.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Takes ";"-separated record ids, drops blanks, trims them, doubles any quote and wraps
        /// each in quotes. Example: " A1; ;B'2 " becomes "'A1','B''2'". The table name comes from
        /// the voucher-type value and the status code from the status value, and both are written
        /// into the statement text.
        /// </summary>
        private void btndoi_Click(object sender, RoutedEventArgs e)
        {
            if (txtstt_rec.Text.Trim() == string.Empty)
            {
                MessageBox.Show("Chưa vào số stt_rec!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                txtstt_rec.Focus();
                return;
            }
            if (System.Windows.MessageBox.Show("Có chắc chắn chuyển các hóa đơn này sang trạng thái " +
                    ((ValueEditor)txttrang_thai).Text.Trim().ToLower() + "?", "FK.NET",
                           MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                string strec = txtstt_rec.Text.Trim();
                string[] id = strec.Split(';');
                strec = string.Join(",", id.Where(x => x.Trim() != string.Empty).Select(x => "'" + x.Trim().Replace("'", "''") + "'").ToArray());
                string sql = string.Format("update {0} set tinh_trang_hddt = {1} where stt_rec in ({2})", ((((ValueEditor)txtma_ct).Value)).ToString().Trim(),
                    (((ValueEditor)txttrang_thai).Value).ToString().Trim(), strec);

                SqlCommand cmd = new SqlCommand(sql);
                SysObj.ExcuteNonQuery(cmd);

                MessageBox.Show("Chương trình thực hiện xong!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

        }
        #endregion

        #endregion

        #region Help (2/11/2017 - 37.17.34)
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Process hyperlink = new Process();

        }
        /// <summary>
        /// Opens the link's absolute URI with the shell's default handler and marks the event
        /// handled so WPF does not try to navigate itself.
        /// </summary>
        private void cus_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        #endregion

        #region Mã hóa khóa por

        /// <summary>
        /// Only for a non-Azure database where supplier '4' appears exactly once. In that case it
        /// loads the stored key pair from the database named in `txtdbname` and shows both the
        /// decrypted and stored forms. A count other than 1 disables generation. A stored pair also
        /// disables it, and only the first stored row is shown.
        /// </summary>
        void LoadHDDT_Fast()
        {
            if (IsAzure) return;
            string sql = "SELECT COUNT(ma_ncc) FROM dmncc WHERE ma_ncc = '4'";
            SqlCommand cmd = new SqlCommand(sql);
            string dt = SysObj.ExcuteScalar(cmd).ToString();
            DataSet ds = new DataSet();
            if (dt == "1") {     
                 sql = string.Format("SELECT publickey, privatekey FROM [{0}]..hddt_fast", txtdbname.Text.Trim().Replace("]", "]]"));
                cmd = new SqlCommand(sql);
                ds = SysObj.ExcuteReader(cmd);

                if (ds.Tables[0].Rows.Count > 0)
                {
                    btn_generate.IsEnabled = false;
                    txtpublic_Key.Text = CryptoDES.Decrypt(ds.Tables[0].Rows[0]["publickey"].ToString().Trim());
                    txtprivate_Key.Text = CryptoDES.Decrypt(ds.Tables[0].Rows[0]["privatekey"].ToString().Trim());
                    txtcrypto_public_Key.Text = ds.Tables[0].Rows[0]["publickey"].ToString().Trim();
                    txtcrypto_private_Key.Text = ds.Tables[0].Rows[0]["privatekey"].ToString().Trim();
                }
                else btn_generate.IsEnabled = true;
            }
            else btn_generate.IsEnabled = false;
        }

        /// <summary>
        /// Encrypts both keys with `CryptoDES.Encrypt` before inserting them. It returns without
        /// inserting on Azure.
        /// </summary>
        void InsertKey()
        {
            if (IsAzure) return;
            SqlCommand cmd = new SqlCommand(string.Format("INSERT INTO [{0}]..hddt_fast(publickey, privatekey) VALUES(@publickey,@privatekey)", txtdbname.Text.Trim().Replace("]", "]]")));
            cmd.Parameters.Add("@publickey", SqlDbType.VarChar).Value = CryptoDES.Encrypt(txtpublic_Key.Text.Trim());
            cmd.Parameters.Add("@privatekey", SqlDbType.VarChar).Value = CryptoDES.Encrypt(txtprivate_Key.Text.Trim());
            Startup.ExcuteNonQuery(cmd);
            MessageBox.Show("Chương trình thực hiện xong!", "Ledger Suite", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// After a confirmation, creates a key pair with `Crypto.CreateRSAKeys`, shows the plain
        /// and encrypted forms, and stores the pair. Generation is disabled once all four boxes
        /// hold text. On the next visit to the tab, `LoadHDDT_Fast` keeps it disabled because a
        /// stored row now exists.
        /// </summary>
        private void btn_generate_Click(object sender, RoutedEventArgs e)
        {
            string _public = "";
            string _private = "";
            if(MessageBox.Show("Bạn có chắc chắn tạo khóa không?\nKhóa chỉ tạo 1 lần duy nhất.", "Ledger Suite",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No) return;
            
            Crypto.CreateRSAKeys(ref _public, ref _private);
            txtpublic_Key.Text = _public;
            txtprivate_Key.Text = _private;
            txtcrypto_public_Key.Text = CryptoDES.Encrypt(txtpublic_Key.Text.Trim());
            txtcrypto_private_Key.Text = CryptoDES.Encrypt(txtprivate_Key.Text.Trim());
            InsertKey();
            if (txtpublic_Key.Text != string.Empty && txtprivate_Key.Text != string.Empty && txtcrypto_public_Key.Text != string.Empty && txtcrypto_private_Key.Text != string.Empty)
                btn_generate.IsEnabled = false;
        }

        private void btncopy_public_Key_Click(object sender, RoutedEventArgs e)
        {
            if (txtpublic_Key.Text.Trim() != string.Empty) Clipboard.SetText(txtpublic_Key.Text.Trim());
        }

        private void btncopy_private_Key_Click(object sender, RoutedEventArgs e)
        {
            if (txtprivate_Key.Text.Trim() != string.Empty) Clipboard.SetText(txtprivate_Key.Text.Trim());
        }

        private void btncopy_crypto_public_Key_Click(object sender, RoutedEventArgs e)
        {
            if (txtcrypto_public_Key.Text.Trim() != string.Empty) Clipboard.SetText(txtcrypto_public_Key.Text.Trim());

        }

        private void btncopy_crypto_private_Key_Click(object sender, RoutedEventArgs e)
        {
            if (txtcrypto_private_Key.Text.Trim() != string.Empty) Clipboard.SetText(txtcrypto_private_Key.Text.Trim());

        }

        private void btncopy_crypto_output_Click(object sender, RoutedEventArgs e)
        {
            if (txtcrypto_output.Text.Trim() != string.Empty) Clipboard.SetText(txtcrypto_output.Text.Trim());
        }

        /// <summary>
        /// The checkbox chooses the method: `CryptoDES.Encrypt` when unchecked, `Crypto.Encode`
        /// when checked. Any exception clears the output instead of showing an error.
        /// </summary>
        private void btn_crypto_Click(object sender, RoutedEventArgs e)
        {
            if (txtcrypto_input.Text.Trim() == string.Empty) return;
            try
            {
                if(chk_Crypto.IsChecked == false)
                    txtcrypto_output.Text = CryptoDES.Encrypt(txtcrypto_input.Text.Trim());
                else txtcrypto_output.Text = Crypto.Encode(txtcrypto_input.Text.Trim());
            }
            catch { txtcrypto_output.Text = string.Empty; }
        }

        /// <summary>
        /// Any failure to decrypt leaves the output empty.
        /// </summary>
        private void btn_Decrypto_Click(object sender, RoutedEventArgs e)
        {
            if (txtdecrypt_input.Text.Trim() == string.Empty) return;
            try
            {
                txtdecrypt_output.Text = CryptoDES.Decrypt(txtdecrypt_input.Text.Trim());
            }
            catch { txtdecrypt_output.Text = string.Empty; }
        }

        private void btncopy_decrypto_output_Click(object sender, RoutedEventArgs e)
        {
            if (txtdecrypt_output.Text.Trim() != string.Empty) Clipboard.SetText(txtdecrypt_output.Text.Trim());
        }

        private void btnclear_Crypto_Click(object sender, RoutedEventArgs e)
        {
            txtcrypto_input.Clear();
            txtcrypto_output.Clear();
            txtcrypto_input.Focus();
        }

        private void btnclear_Decrypto_Click(object sender, RoutedEventArgs e)
        {
            txtdecrypt_input.Clear();
            txtdecrypt_output.Clear();
            txtdecrypt_input.Focus();
        }
        #endregion

        #region Portal (28/09/2017 - 37.17.20)
        /// <summary>
        /// Binds the connections for service 4 once per window. Selecting the first one raises
        /// `txtma_kn_SelectedItemChanged`, which seeds and loads that connection's portal values.
        /// </summary>
        void Load_tkhddt()
        {
            if (isPortalLoaded) return;
            string sql = "SELECT ma_kn FROM tkhddt WHERE dich_vu_hddt = 4";
            SqlCommand cmd = new SqlCommand(sql);
            string message = "";
            DataSet ds = Startup.ExcuteReaderDataSet(cmd, out message);
            cboma_kn.ItemsProvider.ItemsSource = ds.Tables[0].DefaultView;
            if (ds.Tables[0].DefaultView.Count > 0) cboma_kn.SelectedIndex = 0;
            isPortalLoaded = true;
        }

        /// <summary>
        /// Reads the name/value rows for the selected connection and returns without changing
        /// anything when there are fewer than six. Five values are decrypted with
        /// `CryptoDES.Decrypt` and shown. `NetworkKey` is kept as stored.
        /// </summary>
        void LoadPortalInfo()
        {
            string sql = "SELECT * FROM feinvoice WHERE ma_kn = @ma_kn";
            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@ma_kn", SqlDbType.VarChar).Value = ((ValueEditor)cboma_kn).Value.ToString();
            string message = "";
            DataSet ds = Startup.ExcuteReaderDataSet(cmd, out message);
            if (ds.Tables[0].Rows.Count < 6) return;

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                switch (dr["name"].ToString())
                {
                    case "PortalPublicKey":
                        PortalPublicKey = dr["value"].ToString().Trim();
                        break;
                    case "ProxyPublicKey":
                        ProxyPublicKey = dr["value"].ToString().Trim();
                        break;
                    case "ProxyPrivateKey":
                        ProxyPrivateKey = dr["value"].ToString().Trim();
                        break;
                    case "ProxyCode":
                        ProxyCode = dr["value"].ToString().Trim();
                        break;
                    case "ClientCode":
                        ClientCode = dr["value"].ToString().Trim();
                        break;
                    case "NetworkKey":
                        NetworkKey = dr["value"].ToString().Trim();
                        break;
                }
            }

            // Decryp Key 5-DES
            PortalPublicKey = CryptoDES.Decrypt(PortalPublicKey);
            ProxyPublicKey = CryptoDES.Decrypt(ProxyPublicKey);
            ProxyPrivateKey = CryptoDES.Decrypt(ProxyPrivateKey);
            ProxyCode = CryptoDES.Decrypt(ProxyCode);
            ClientCode = CryptoDES.Decrypt(ClientCode);

            txtPortalPublicKey.Text = PortalPublicKey;
            txtProxyPublicKey.Text = ProxyPublicKey;
            txtProxyPrivateKey.Text = ProxyPrivateKey;
            txtProxyCode.Text = ProxyCode;
            txtClientCode.Text = ClientCode;
        }

        /// <summary>
        /// Switches the portal fields to edit mode and puts the cursor in the client code.
        /// </summary>
        private void btnFEISua_Click(object sender, RoutedEventArgs e)
        {
            SetFEI(1);
            txtClientCode.Focus();
        }

        /// <summary>
        /// Copies the five boxes back into the fields, encrypts each one, and updates its row by
        /// connection and name. One command is reused, with the name placed into the text and the
        /// value passed as a parameter. `NetworkKey` is not written. The form then returns to view
        /// mode.
        /// </summary>
        private void btnFEILuu_Click(object sender, RoutedEventArgs e)
        {
            PortalPublicKey = txtPortalPublicKey.Text;
            ProxyPublicKey = txtProxyPublicKey.Text;
            ProxyPrivateKey = txtProxyPrivateKey.Text;
            ProxyCode = txtProxyCode.Text;
            ClientCode = txtClientCode.Text;
            
            string sql = "UPDATE feinvoice SET value = @Value WHERE ma_kn = @Ma_kn AND + name = '{0}';";
            SqlCommand cmd = new SqlCommand("");
            cmd.Parameters.Add("@Value", SqlDbType.VarChar).Value = "";
            cmd.Parameters.Add("@Ma_kn", SqlDbType.VarChar).Value = ((ValueEditor)cboma_kn).Value.ToString();
            string message = "";

            cmd.CommandText = string.Format(sql, "PortalPublicKey");
            cmd.Parameters["@Value"].Value = CryptoDES.Encrypt(PortalPublicKey);
            DataSet ds = Startup.ExcuteReaderDataSet(cmd, out message);

            cmd.CommandText = string.Format(sql, "ProxyPublicKey");
            cmd.Parameters["@Value"].Value = CryptoDES.Encrypt(ProxyPublicKey);
            ds = Startup.ExcuteReaderDataSet(cmd, out message);

            cmd.CommandText = string.Format(sql, "ProxyPrivateKey");
            cmd.Parameters["@Value"].Value = CryptoDES.Encrypt(ProxyPrivateKey);
            ds = Startup.ExcuteReaderDataSet(cmd, out message);

            cmd.CommandText = string.Format(sql, "ProxyCode");
            cmd.Parameters["@Value"].Value = CryptoDES.Encrypt(ProxyCode);
            ds = Startup.ExcuteReaderDataSet(cmd, out message);

            cmd.CommandText = string.Format(sql, "ClientCode");
            cmd.Parameters["@Value"].Value = CryptoDES.Encrypt(ClientCode);
            ds = Startup.ExcuteReaderDataSet(cmd, out message);

            SetFEI(0);
        }

        /// <summary>
        /// Discards edits by reloading the stored values, then returns to view mode.
        /// </summary>
        private void btnFEIHuy_Click(object sender, RoutedEventArgs e)
        {
            LoadPortalInfo();
            SetFEI(0);
        }

        /// <summary>
        /// Status 1 is edit mode, and 0 or any other value is view mode. The connection combo is
        /// locked while editing, so the save goes to the connection that was loaded.
        /// </summary>
        void SetFEI(int status)
        {            
            bool isEdit = false;

            switch (status)
            {
                case 0: //cho phép xem
                    isEdit = false;
                    break;
                case 1: //cho phép sửa
                    isEdit = true;
                    break;
            }

            btnFEISua.IsEnabled = !isEdit;
            btnFEILuu.IsEnabled = isEdit;
            btnFEIHuy.IsEnabled = isEdit;

            txtPortalPublicKey.IsEnabled = isEdit;
            txtProxyPublicKey.IsEnabled = isEdit;
            txtProxyPrivateKey.IsEnabled = isEdit;
            txtProxyCode.IsEnabled = isEdit;
            txtClientCode.IsEnabled = isEdit;

            cboma_kn.IsEnabled = !isEdit;
        }

        /// <summary>
        /// Puts a new pair from `Crypto.CreateRSAKeys` into the proxy key boxes, then saves at once
        /// through `btnFEILuu_Click`. Whatever is in the other three boxes is saved too.
        /// </summary>
        private void btnFEIGenKey_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Bạn có chắc chắn tạo khóa không?\nKhóa chỉ tạo 1 lần duy nhất.", "Ledger Suite",
                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No) return;

            string _public = "";
            string _private = "";

            Crypto.CreateRSAKeys(ref _public, ref _private);

            txtProxyPublicKey.Text = _public;
            txtProxyPrivateKey.Text = _private;
            
            btnFEILuu_Click(null, null);
        }

        /// <summary>
        /// Seeds default rows for the new connection when it has none, then loads and shows its
        /// values.
        /// </summary>
        private void txtma_kn_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            InsertFeInvoice();
            LoadPortalInfo();
        }

        /// <summary>
        /// Inserts the six default name/value rows only when the connection has no rows yet, so
        /// existing values are never overwritten.
        /// </summary>
        private void InsertFeInvoice()
        {
            string sql = @"
                            IF NOT EXISTS(SELECT * FROM feinvoice WHERE ma_kn = @Ma_kn)
                            BEGIN

                            INSERT INTO feinvoice(ma_kn, name, value)
	                            VALUES(@Ma_kn, 'PortalPublicKey', 'qVqUM4dU7FVK+EnEslOAZZy3cuRfYfJyQY8oS114OnMxwsKubZ4jlWRzjjiKdmD29jzvbTSrX2nwpCZQ80Hf0UKxNzwd7KEjbaFSHjx6V1Ju4AYRgW+wKM1CVpv6X/RNT8Z4+jsN5+Nlm4zdy6y9Ox7ZoO5ERRVrp5/DCKHnS3tyDGlIiiff60u58EVuJqLQEka0P+I/EtoJgy7D02mz8wY1UhFqqOEAYG2lTqoU1W+HiqNNx8DRxDFzdeLgva+eg7RqNtol4Ek8ep6613YJWqiERAqwgk7NuaCNdtt5h3l0lnx8m2WFZ6e4I3Z9bbwtVFLfhEhOqA4=')

                            INSERT INTO feinvoice(ma_kn, name, value)
	                            VALUES(@Ma_kn, 'ProxyPublicKey', 'qVqUM4dU7FVK+EnEslOAZR7yfwlAKvg8f2cGiwY3A95LCajYJUSlTYpggUl57GlidLPd3Rl+zmGhzs6eBhb+MGiEjN5h91G2wvAzitHNKAVGtZB12JcGNoenTWWZfD93gQ7ljBKZjq3y6MMgxBKCk6iYD7GtSlMsNbl/0syL9SuCPrkTP922acFgzSfHlB30kUsL8TMSR+CgTWnWkkNb1i2DclCK5/9s7xDkgBICAUWKHKteXV4+ULvVYrlX6nmlWTwt3LkXlNw8ep6613YJWqiERAqwgk7NuaCNdtt5h3l0lnx8m2WFZ6e4I3Z9bbwtVFLfhEhOqA4=')

                            INSERT INTO feinvoice(ma_kn, name, value)
	                            VALUES(@Ma_kn, 'ProxyPrivateKey', '<PROXY_PRIVATE_KEY>')

                            INSERT INTO feinvoice(ma_kn, name, value)
	                            VALUES(@Ma_kn, 'ProxyCode', '<PROXY_CODE>')

                            INSERT INTO feinvoice(ma_kn, name, value)
	                            VALUES(@Ma_kn, 'ClientCode', '<CLIENT_CODE>')

                            INSERT INTO feinvoice(ma_kn, name, value)
	                            VALUES(@Ma_kn, 'NetworkKey', '')

                            END";

            SqlCommand cmd = new SqlCommand(sql);
            cmd.Parameters.Add("@Ma_kn", SqlDbType.VarChar).Value = ((ValueEditor)cboma_kn).Value;
            string message = "";
            DataSet ds = Startup.ExcuteReaderDataSet(cmd, out message);
        }
        #endregion

        #region tab datatype
        /// <summary>
        /// Accepts a period as the separator, so "18.2" becomes "18,2" and passes the numeric
        /// check.
        /// </summary>
        private void txtNewLength2_LostFocus(object sender, RoutedEventArgs e)
        {
            txtNewLength2.Text = txtNewLength2.Text.Replace('.', ',');
        }
        #endregion

        /// <summary>
        /// F11 with no modifiers does one of two things. On the user tab inside the e-invoice tab
        /// it toggles the decrypt box; `Hidden` keeps the box's layout space. On the options tab
        /// while `btnhuy` is disabled, it asks before adding the extra sysvar. The key state is
        /// read from `Keyboard`, not from `e.Key`.
        /// </summary>
        private void FrmMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F11) && Keyboard.Modifiers == ModifierKeys.None)
            {
                if (grb_Decrypt.Visibility == Visibility.Hidden && tabhddt.IsSelected && TabUser.IsSelected)
                {
                    grb_Decrypt.Visibility = Visibility.Visible;
                }
                else if (grb_Decrypt.Visibility == Visibility.Visible && tabhddt.IsSelected && TabUser.IsSelected)
                {
                    grb_Decrypt.Visibility = Visibility.Hidden;
                }
                else if (TabOptions.IsSelected && btnhuy.IsEnabled == false)
                {
                    if (MessageBox.Show("Bạn có chắc chắn lấy thêm [sysvar] để chỉnh sửa không!", "Ledger Suite 11",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
                    ExecPressKeyF11();
                }
            }
        }

        /// <summary>
        /// The header follows the checkbox, which also chooses the method in `btn_crypto_Click`.
        /// </summary>
        private void chk_Crypto_Checked(object sender, RoutedEventArgs e)
        {
            grb_Encrypt.Header = "Mã hóa (MD5)";
        }

        private void chk_Crypto_Unchecked(object sender, RoutedEventArgs e)
        {
            grb_Encrypt.Header = "Mã hóa proxy code, client code,... (DES)";
        }

        /// <summary>
        /// `SelectionChanged` is a bubbling routed event, so changes from nested combos and tab
        /// controls also arrive here. The `ExTabItem` cast filters those out. The datatype tab
        /// reloads its lists on every visit. The e-invoice tab runs `LoadHDDT` first so the
        /// database and tables exist before `load_ct` and `LoadHDDT_Fast`.
        /// </summary>
        private void tabdk_loc_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) return;
            ExTabItem tbi = e.AddedItems[0] as ExTabItem;
            if (tbi == null) return;
            if (tbi == tabexpand2)
            {
                LoadUdt();
            }
            else if (tbi == tabhddt)
            {
                LoadHDDT();
                load_ct();
                LoadHDDT_Fast();
            }
        }

        #region Datatype
        /// <summary>
        /// Fills the UDT combo with rows of character or numeric base type, using distinct name and
        /// size rows. `getType` reads the selected row's columns. The procedure combo lists every
        /// procedure by name.
        /// </summary>
        void LoadUdt()
        {
            cmd = new SqlCommand("select distinct DOMAIN_NAME,DATA_TYPE,CHARACTER_MAXIMUM_LENGTH,NUMERIC_PRECISION,NUMERIC_SCALE from INFORMATION_SCHEMA.COLUMNS where ISNULL(DOMAIN_NAME,'') not like '' and DATA_TYPE IN ('char','nchar','varchar','nvarchar','numeric') order by DOMAIN_NAME");
            string message = "";
            DataSet ds = Startup.ExcuteReaderDataSet(cmd, out message);

            cbDataType2.DisplayMemberPath = "DOMAIN_NAME";
            cbDataType2.ItemsSource = ds.Tables[0].DefaultView;

            cmd = new SqlCommand("Select name From sys.procedures order by name");
            DataSet ds2 = Startup.ExcuteReaderDataSet(cmd, out message);

            cbProc.DisplayMemberPath = "name";
            cbProc.ItemsSource = ds2.Tables[0].DefaultView;
        }
        #endregion

        /// <summary>
        /// Reacts only when the portal tab is selected. The connection list is bound once, but the
        /// fields are reset to view mode on every visit.
        /// </summary>
        private void TabInfor_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 0) return;
            ExTabItem tbi = e.AddedItems[0] as ExTabItem;
            if (tbi == null || tbi != TabFEI) return;
            Load_tkhddt();
            SetFEI(0);
        }

        #endregion

        #endregion
    }
}

/*
 * Runs a customer balance report for one account over a date range. Show reads the menu row and
 * format options, asks for criteria in Arcd1Loc, calls the first stored procedure in store_proc
 * and shows table 0 in a FormBrowse grid. Grid keys drive the rest: F5 shows one customer's
 * details from the second procedure, F7 previews a printed report, Ctrl+R reruns the saved query,
 * and F11 groups, sorts and filters through Arcd1F10. All handlers share the dataset, command,
 * criteria form and column lists that Show stores in fields, so Show must finish its setup before
 * any key event fires.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Controls ;
using System.Windows.Documents ;
using System.Windows.Input;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;


using LorlaNor.SM.FormBrowse;
using LorlaNor;
using SmReport;
using JalroTra;
using Current = JalroTra.StartupBase;
namespace Arcd1
{
    public class  StartUp : StartupBase 
    {
        #region variables

        /// <summary>
        /// Result of the report query: table 0 feeds the grid, table 2 the account names, table 3
        /// the group names and table 4 the report totals.
        /// </summary>
        DataSet _dsArcd1;
        /// <summary>
        /// Menu row from GetCommandInfo; its store_proc, browse column lists, bar/bar2 titles and
        /// rep_file drive every later step.
        /// </summary>
        private DataRow _drCommandInfo;
        FormBrowse _browse = null;
        /// <summary>
        /// Cached sort and filter options behind DataOption.
        /// </summary>
        private DataTable _dtOption;
        /// <summary>
        /// One-row header table copied into each printed report: account, date range and the
        /// M_TEN_* option values.
        /// </summary>
        private DataTable _dtInfo;
        /// <summary>
        /// Kept so Ctrl+R can rerun the same query, parameters included, without reopening the
        /// criteria form.
        /// </summary>
        SqlCommand _cmdQuery;
        /// <summary>
        /// Criteria form; its fields stay readable after it closes, and F5 reads them again.
        /// </summary>
        Arcd1Loc _loc;
        /// <summary>
        /// Pipe-split column lists for the chosen language and report form; element 0 drives the
        /// main grid, element 1 the F5 detail grid.
        /// </summary>
        string[] sFieldArrays;
        /// <summary>
        /// Grouping, sorting and sum settings, configured once in Show and reused by each SapXep
        /// run.
        /// </summary>
        private SortTable oOption = new SortTable();
        /// <summary>
        /// Number format strings from the M_IP_* options, passed to decimal.ToString: sIp_tien for
        /// home-currency amounts and sIp_tien_nt for foreign-currency amounts.
        /// </summary>
        public static string sIp_gia, sIp_gia_nt, sIp_tien, sIp_tien_nt, sIp_sl;
        public static string sNum_separator;
        /// <summary>
        /// Report form chosen on the criteria form; 0 selects the *browse1 column lists, and any
        /// other value selects the *browse2 lists.
        /// </summary>
        int nMau_bc = 0;
        private DateTime _ngay_ct1, _ngay_ct2;
        private string _advance = "";
        #endregion

        public override void Run()
        {
            #region Kiem tra
            Current.Namespace = "Arcd1";
            this.Show(Current.Menu_Id);
            #endregion
        }

        void Show(string id)
        {

            // A null or empty row means the menu id has no settings, so the program stops rather
            // than run with no procedure or column names.
            _drCommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, id);
            if (_drCommandInfo == null || _drCommandInfo.ItemArray.Length == 0)
            {
                // In a process named ZalnoVel the method only returns and the application keeps
                // running; otherwise it shuts down. The same rule applies at each exit below.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    App.Current.Shutdown();
                return;
            }
            #region Tạo bảng dữ liệu phụ
            // Created with one empty row so later steps can assign Rows[0] fields directly.
            _dtInfo = new DataTable("tblInfo");
            _dtInfo.Columns.Add(new DataColumn("tk", typeof(string)));
            _dtInfo.Columns.Add(new DataColumn("ten_tk", typeof(string)));
            _dtInfo.Columns.Add(new DataColumn("ten_tk2", typeof(string)));
            _dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            _dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            _dtInfo.Columns.Add(new DataColumn("M_TEN_KTT"));
            _dtInfo.Columns.Add(new DataColumn("M_TEN_KTT2"));
            _dtInfo.Columns.Add(new DataColumn("M_TEN_GD"));
            _dtInfo.Columns.Add(new DataColumn("M_TEN_GD2"));
            _dtInfo.Rows.Add(_dtInfo.NewRow());

            #endregion
            #region Lấy thông tin options
            // A failing GetOption ends this block early and the exception is ignored. The
            // remaining format strings then keep their previous values: null on the first run,
            // which decimal.ToString treats as the general format.
            try
            {
                sNum_separator = (string)SysObj.GetOption("M_NUM_SEPARATOR");

                sIp_gia = (string)SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)SysObj.GetOption("M_IP_SL");

            }
            catch (Exception)
            { }

            // Kept outside the try, so a failure here is not ignored; the App captions read this
            // code.
            App.Ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            #endregion
            #region Hiển thị form load
            _loc = new Arcd1Loc();
            _loc.BindingSysObj = Current.SysObj;
            // The title comes from bar when M_LAN is "V" and from bar2 otherwise; the main grid
            // title follows the same choice.
            _loc.Title = Current.M_LAN.Equals("V") ? LorlaNor.SysFunc.Cat_Dau(_drCommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(_drCommandInfo["bar2"].ToString());
            LorlaNor.SysFunc.LoadIcon(_loc);

            // Cancelling the criteria form ends the run the same way as a missing menu row.
            if (!(bool)_loc.ShowDialog())
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    App.Current.Shutdown();
                return;
            }
            #endregion

            // Both dates go through ToString and then Parse, so each value must print in a form
            // DateTime.Parse accepts under the current culture.
            _ngay_ct1 = DateTime.Parse(_loc.M_NGAY_CT1.ToString());
            _ngay_ct2 = DateTime.Parse(_loc.M_NGAY_CT2.ToString());
            // store_proc holds procedure names separated by '|': index 0 is the summary query used
            // here, and index 1 is the F5 detail query.
            string sLoad = _drCommandInfo["store_proc"].ToString().Split("|".ToCharArray())[0];

            #region Tham số truyền vào thủ tục chạy báo cáo

            _cmdQuery = new SqlCommand(sLoad);
            _cmdQuery.CommandType = CommandType.StoredProcedure;
            // A trailing % is appended to the entered account, so entering 131 sends 131%.
            _cmdQuery.Parameters.Add("@Tk", System.Data.SqlDbType.VarChar).Value = _loc.txtTk.Text.Trim() + "%";
            _cmdQuery.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.SmallDateTime).Value = _ngay_ct1;
            _cmdQuery.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.SmallDateTime).Value = _ngay_ct2;
            // An empty advanced filter, or the literal 1=1, counts as no filter.
            if (_loc.AdvanceFilter != null && _loc.AdvanceFilter.Length != 0 && _loc.AdvanceFilter != "1=1")
                _advance = _loc.AdvanceFilter;
            // Single quotes are doubled so a code containing an apostrophe stays inside the quoted
            // SQL literal built below.
            string ma_kh = _loc.txtMa_kh.Text.Trim().Replace("'", "''");
            string Ma_dvcs = _loc.txtma_dvcs.Text.Trim().Replace("'", "''");
            // The customer code is an exact match when an advanced filter already exists and a
            // prefix match otherwise; the unit code is always a prefix match. Example: no advanced
            // filter, customer KH01 and unit A give ma_kh like 'KH01%' AND ma_dvcs like 'A%'.
            if (ma_kh.Length > 0)
                if (_advance.Length > 0)
                    _advance += " AND ma_kh = '" + ma_kh + "'";
                else
                    _advance += "ma_kh like '" + ma_kh + "%'";
            if (Ma_dvcs.Length > 0)
                if (_advance.Length > 0)
                    _advance += " AND ma_dvcs like '" + Ma_dvcs + "%'";
                else
                    _advance = _advance + "ma_dvcs like '" + Ma_dvcs + "%'";

            // The combined condition becomes a subquery on dmkh, for example " ma_kh IN (SELECT
            // ma_kh FROM dmkh WHERE ma_kh like 'KH01%')". With no condition the parameter is left
            // out.
            if (_advance.Length > 0)
                _cmdQuery.Parameters.Add("@Advance", System.Data.SqlDbType.VarChar).Value = " ma_kh IN (SELECT ma_kh FROM dmkh WHERE " + _advance + ")";

            #endregion

            _dsArcd1 = SysObj.ExcuteReader(_cmdQuery);

            // Past this check the result must hold at least four tables, because tables 2 and 3
            // are read below; F7 also needs table 4.
            if (_dsArcd1 == null || _dsArcd1.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    App.Current.Shutdown();
                return;
            }
            #region thay đổi dữ liệu
            _dtInfo.Rows[0]["ngay_ct1"] = _ngay_ct1;
            _dtInfo.Rows[0]["ngay_ct2"] = _ngay_ct2;
            _dtInfo.Rows[0]["M_TEN_KTT"] = SysObj.GetOption("M_TEN_KTT").ToString();
            _dtInfo.Rows[0]["M_TEN_KTT2"] = SysObj.GetOption("M_TEN_KTT2").ToString();
            _dtInfo.Rows[0]["M_TEN_GD"] = SysObj.GetOption("M_TEN_GD").ToString();
            _dtInfo.Rows[0]["M_TEN_GD2"] = SysObj.GetOption("M_TEN_GD2").ToString();

            // The account and its two names come from the first row of table 2; when that table
            // has no rows these header fields stay empty.
            if (_dsArcd1.Tables[2].Rows.Count > 0)
            {
                _dtInfo.Rows[0]["tk"] = _dsArcd1.Tables[2].Rows[0]["tk"];
                _dtInfo.Rows[0]["ten_tk"] = _dsArcd1.Tables[2].Rows[0]["ten_tk"];
                _dtInfo.Rows[0]["ten_tk2"] = _dsArcd1.Tables[2].Rows[0]["ten_tk2"];
            }


            #region Option
            // Group names come from table 3, keyed by ma_nh. Rows are identified by ma_kh with
            // ten_kh as their text, the twelve balance columns are summed, and tag is the tag
            // column.
            oOption.NameList = new SortTableNameList(_dsArcd1.Tables[3])
            {
                CodeColumn = "ma_nh",
                NameColumn = "ten_nh"
            };

            oOption.CodeColumn = "ma_kh";
            oOption.DescriptColumn = "ten_kh";
            oOption.SumColumns = new string[] { "no_dk", "no_dk_nt", "co_dk", 
                                                         "co_dk_nt","ps_no_nt","ps_no", 
                                                         "ps_co_nt","ps_co","no_ck_nt", 
                                                         "no_ck","co_ck_nt","co_ck" };
            oOption.TagColumn = "tag";
            #endregion

            nMau_bc = (int)(_loc.M_MAU_BC_NT);
            #region Cột mặc định hiển thị
            // Four column lists exist: the V or E prefix follows the language, and suffix 1 or 2
            // follows report form 0 or any other value.
            if (Current.M_LAN.Equals("V"))
            {
                if (nMau_bc == 0)
                    sFieldArrays = _drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = _drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            }
            else
            {
                if (nMau_bc == 0)
                    sFieldArrays = _drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = _drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
            }
            #endregion

            // Element 0 goes to the main grid; element 1 is kept for the F5 detail grid.
            string sCols = sFieldArrays[0];

            #region Hiển thị form duyệt
            _browse = new FormBrowse(
                                SysObj,
                               _dsArcd1.Tables[0].DefaultView/*bảng dữ liệu*/,
                               sCols/*tên cột cho hiển thị lên luới theo từng tình huống*/);

            // All four key handlers read the fields set above, so they are attached only after the
            // data and column lists are ready.
            _browse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            _browse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            _browse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            _browse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);

            // Row styling is attached when the grid loads; see DataGrid_Loaded.
            _browse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);

            #endregion

            #region hien thi lat luoi Report
            // Relabels the sixth item of the tbReport toolbar, which the cast requires to be a
            // ToolBarButton.
            object tbReport = _browse.frmBrw.ToolBar.FindName("tbReport");
            if (tbReport != null)
            {
                System.Windows.Controls.ToolBar tbRep = tbReport as System.Windows.Controls.ToolBar;
                (tbRep.Items[5] as ToolBarButton).Text = Current.M_LAN.Equals("V") ? "Sắp xếp" : "Sort";
            }
            #endregion

            LorlaNor.SysFunc.LoadIcon(_browse.frmBrw);
            _browse.frmBrw.EscToClose = true;
            _browse.frmBrw.Title = Current.M_LAN.Equals("V") ?
                LorlaNor.SysFunc.Cat_Dau(_drCommandInfo["bar"].ToString()) : LorlaNor.SysFunc.Cat_Dau(_drCommandInfo["bar2"].ToString());
            // The account text is appended first, then Cat_Dau is applied to the whole title so
            // the appended part goes through it too.
            _browse.frmBrw.Title += (Current.M_LAN.Equals("V") ? ": Tk " : ": Account ") + _loc.txtTk.Text.Trim();
            _browse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(_browse.frmBrw.Title);
            AddTotalFields();
            _browse.frmBrw.LanguageID = "Arcd1_2";
            // Blocks until the main grid closes; the shutdown check follows.
            _browse.ShowDialog();

            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                App.Current.Shutdown();
            return;
            #endregion
        }

        void AddTotalFields()
        {
        }
        private string ToN0(decimal value)
        {
            // Formats with the home-currency amount format from M_IP_TIEN.
            return value.ToString(sIp_tien);
        }

        private string ToN1(decimal value)
        {
            // Formats with the foreign-currency amount format from M_IP_TIEN_NT.
            return value.ToString(sIp_tien_nt);
        }

        /// <summary>
        /// Null and DBNull become 0. Any other value is unboxed, so it must be a boxed decimal
        /// exactly or the cast throws.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value == null || value == DBNull.Value)
                return 0;
            return (decimal)value;
        }

        #region Browser Events

        #region DataGrid.Loaded
        /// <summary>
        /// Adds a handler that runs each time the visible records change. It walks every data
        /// record that has a presenter and sets bold when the trimmed stt is blank, normal
        /// otherwise. Both branches assign the weight, so a row's style follows its current stt
        /// each time the handler runs.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            grid.RecordsInViewChanged += (s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    Record record = (Record)grid.Records[i];
                    DataRecord drecord = grid.Records[i] as DataRecord;
                    if ((object)drecord != null)
                    {
                        RecordPresenter presenter =
                            RecordPresenter.FromRecord(record);
                        if ((object)presenter != null)
                            if (record.RecordType == RecordType.DataRecord)
                            {

                                if ((drecord.DataItem as DataRowView)["stt"].ToString().Trim() == "")
                                {
                                    presenter.FontWeight = FontWeights.Bold;
                                }
                                else
                                {
                                    presenter.FontWeight = FontWeights.Normal;
                                }
                            }
                    }
                }
            };
            // Unsubscribing stops later Loaded events from adding a second RecordsInViewChanged
            // handler.
            grid.Loaded -= DataGrid_Loaded;
        }
        #endregion

        #region CTRL+R :re.load ban ghi
        /// <summary>
        /// F11 opens the sort dialog; SapXep ignores its arguments.
        /// </summary>
        void oBrowse_F11(object sender, EventArgs e)
        {
            SapXep(null, null);
        }

        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns the stored command with the original criteria; a null result leaves the grid
            // as it is.
            DataSet dsReLoad = SysObj.ExcuteReader(_cmdQuery);
            if (_dsArcd1 == null || dsReLoad == null)
                return;

            DataTable tb;

            DataRecord record = _browse.ActiveRecord;
            int old_pos = 0;

            if (record != null)
                old_pos = record.Index;

            // Tables that the new result lacks are moved over from the old dataset. i stays fixed
            // because RemoveAt shifts the next table down, and a DataTable must leave one DataSet
            // before joining another. Example: old has 5 tables and the reload has 3, so old
            // tables 3 and 4 move over and keep their positions.
            for (int i = dsReLoad.Tables.Count; i < _dsArcd1.Tables.Count; )
            {
                tb = _dsArcd1.Tables[i];
                _dsArcd1.Tables.RemoveAt(i);
                dsReLoad.Tables.Add(tb);
            }

            _dsArcd1 = dsReLoad;
            // Rebinding to the fresh table 0 replaces any grouping, sorting or filtering from
            // SapXep with the raw result.
            _browse.DataGrid.DataSource = _dsArcd1.Tables[0].DefaultView;

            AddTotalFields();

            // The previous active row index is restored only while it is still inside the new
            // record count.
            if (old_pos < _browse.DataGrid.Records.Count && _browse.DataGrid.Records.Count > 0)
                _browse.DataGrid.ActiveRecord = _browse.DataGrid.Records[old_pos];
        }
        #endregion

        #region F5: Chi tiet no truoc va phat sinh no sau
        void _browser_F5(object sender, EventArgs e)
        {
            string sCols = sFieldArrays[1];
            // Runs only for an active DataRecord backed by a DataRowView; otherwise it returns
            // without a message.
            if (_browse.DataGrid.ActiveRecord == null || _browse.DataGrid.ActiveRecord.Index < 0)
                return;
            if (!(_browse.DataGrid.ActiveRecord is DataRecord))
                return;
            DataRowView drv = (_browse.DataGrid.ActiveRecord as DataRecord).DataItem as DataRowView;
            if (drv == null)
                return;
            DataTable dt = null;
            // Starts from 1=1 so the unit condition can always be appended with " and ", for
            // example "1=1 and ma_dvcs like 'A%'". The customer code typed on the criteria form is
            // not added, because @Ma_kh passes the selected row's customer.
            string _advanceF5 = "1=1";
            if (_loc.AdvanceFilter != null && _loc.AdvanceFilter.Length != 0 && _loc.AdvanceFilter != "1=1")
                _advanceF5 = _loc.AdvanceFilter;
            if (!string.IsNullOrEmpty(_loc.txtma_dvcs.Text.Trim()))
                _advanceF5 += " and ma_dvcs like '" + _loc.txtma_dvcs.Text.Trim().Replace("'", "''") + "%'";
            // Second procedure in store_proc; unlike the summary query, the account is sent here
            // without the trailing %.
            string sLoad = _drCommandInfo["store_proc"].ToString().Split(new char[] { '|' })[1];
            SqlCommand cmdDetail = new SqlCommand(sLoad);
            cmdDetail.CommandType = CommandType.StoredProcedure;
            cmdDetail.Parameters.Add("@Tk", System.Data.SqlDbType.VarChar).Value = _loc.txtTk.Text.Trim();
            cmdDetail.Parameters.Add("@Ma_kh", System.Data.SqlDbType.VarChar).Value = drv["ma_kh"].ToString().Trim();
            // Dates are sent as eight-character yyyyMMdd text rather than as date values.
            cmdDetail.Parameters.Add("@Ngay_ct1", System.Data.SqlDbType.Char).Value = String.Format("{0:yyyyMMdd}", _ngay_ct1);
            cmdDetail.Parameters.Add("@Ngay_ct2", System.Data.SqlDbType.Char).Value = String.Format("{0:yyyyMMdd}", _ngay_ct2);
            cmdDetail.Parameters.Add("@Advance", System.Data.SqlDbType.NVarChar).Value = _advanceF5;
            DataSet dtInfo = SysObj.ExcuteReader(cmdDetail);
            // The detail result must hold at least one table; table 0 is shown with the column
            // list sFieldArrays[1].
            dt = dtInfo.Tables[0];
            FormBrowse _browser = new FormBrowse(SysObj,
                                dt.DefaultView/*bảng dữ liệu*/,
                                sCols/*tên cột cho hiển thị lên luới theo từng tình huống*/);
            _browser.frmBrw.ShowInTaskbar = false;
            _browser.frmBrw.EscToClose = true;//bat su kien nut Close
            // The Vietnamese title uses ten_kh; the other language uses ten_kh2.
            if (Current.M_LAN.Equals("V"))
            {
                _browser.frmBrw.Title = "Chi tiết phát sinh công nợ của khách hàng " + drv["ma_kh"].ToString().Trim() + " - " + drv["ten_kh"].ToString().Trim();
            }
            else
            {
                _browser.frmBrw.Title = "Details: " + drv["ma_kh"].ToString().Trim() + " - " + drv["ten_kh2"].ToString().Trim();
            }
            _browser.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(_browser.frmBrw.Title);

            #region Phần tổng cộng
            // Totals come from the selected summary row, not from the detail table. Each column
            // must hold a decimal, since the casts unbox directly.
            decimal no_dk = (decimal)drv["no_dk"];
            decimal co_dk = (decimal)drv["co_dk"];
            decimal ps_no = (decimal)drv["ps_no"];
            decimal ps_co = (decimal)drv["ps_co"];
            decimal no_ck = (decimal)drv["no_ck"];
            decimal co_ck = (decimal)drv["co_ck"];
            decimal no_dk_nt = (decimal)drv["no_dk_nt"];
            decimal co_dk_nt = (decimal)drv["co_dk_nt"];
            decimal ps_no_nt = (decimal)drv["ps_no_nt"];
            decimal ps_co_nt = (decimal)drv["ps_co_nt"];
            decimal no_ck_nt = (decimal)drv["no_ck_nt"];
            decimal co_ck_nt = (decimal)drv["co_ck_nt"];
            string no = "";
            string ck = "";
            // Each label says debit when the debit amount is positive, otherwise credit when the
            // credit amount is positive, otherwise neutral wording. Example: no_dk 0 and co_dk
            // 1500 give "Opening credit balance:".
            if (Current.M_LAN.Equals("V"))
            {
                no = no_dk > 0 ? "Số dư nợ đầu kỳ:" : (co_dk > 0 ? "Số dư có đầu kỳ:" : "Số dư đầu kỳ:");
                ck = no_ck > 0 ? "Số dư nợ cuối kỳ:" : (co_ck > 0 ? "Số dư có cuối kỳ:" : "Số dư cuối kỳ:");
            }
            else
            {
                no = no_dk > 0 ? "Opening debit balance:" : (co_dk > 0 ? "Opening credit balance:" : "Opening balance:");
                ck = no_ck > 0 ? "Closing debit balance:" : (co_ck > 0 ? "Closing credit balance:" : "Closing balance:");
            }
            // Three summary lines go under dien_giai and the four amount columns: opening
            // balances, period movements, then closing balances. Debit and credit balances sit
            // under ps_no and ps_co, with home amounts formatted by sIp_tien and foreign amounts
            // by sIp_tien_nt.
            _browser.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                    new string[] { no,
                                                   no_dk.ToString(sIp_tien),
                                                   co_dk.ToString(sIp_tien),
                                                   no_dk_nt.ToString(sIp_tien_nt),
                                                   co_dk_nt.ToString(sIp_tien_nt)});
            _browser.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                                    new string[] { Current.M_LAN.Equals("V") ? "Tổng phát sinh trong kỳ:" : "Total arising amount:",
                                                   ps_no.ToString(sIp_tien),
                                                   ps_co.ToString(sIp_tien),
                                                   ps_no_nt.ToString(sIp_tien_nt),
                                                   ps_co_nt.ToString(sIp_tien_nt)});
            _browser.AddValueSummary(new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                            new string[] { ck,
                                           no_ck.ToString(sIp_tien),
                                           co_ck.ToString(sIp_tien),
                                           no_ck_nt.ToString(sIp_tien_nt),
                                           co_ck_nt.ToString(sIp_tien_nt)});
            #endregion



            _browser.frmBrw.LanguageID = "Arcd1_3";
            _browser.ShowDialog();
        }
        #endregion

        #region F7: in du lieu ra bao cao
        void _browser_F7(object sender, EventArgs e)
        {
            // Builds the report data from copies, so the grid's own tables stay untouched: the
            // header table, table 0, and table 4 renamed Total. DSCopyWithFilter then receives the
            // main grid and this dataset under the name Table before the preview.
            ReportManager rm = new ReportManager(SysObj, _drCommandInfo["rep_file"].ToString());

            DataSet dsReport = new DataSet();
            dsReport.Tables.Add(_dtInfo.Copy());
            dsReport.Tables.Add(_dsArcd1.Tables[0].Copy());
            dsReport.Tables.Add(_dsArcd1.Tables[4].Copy());
            dsReport.Tables[dsReport.Tables.Count - 1].TableName = "Total";

            LorlaNor.SysFunc.DSCopyWithFilter(_browse.frmBrw.oBrowse, ref dsReport, "Table");
            rm.Preview(dsReport);
        }




        #endregion

        #endregion

        #region Sap Xep
        void SapXep(object sender, KeyEventArgs e)
        {
            // The dialog works on DataOption; GroupFields, SortFields and GetFilter read its first
            // row once the dialog returns true, and cancelling changes nothing.
            Arcd1F10 frmF10 = new Arcd1F10();
            frmF10.DataContext = DataOption;
            LorlaNor.SysFunc.LoadIcon(frmF10);
            frmF10.Title = LorlaNor.SysFunc.Cat_Dau(frmF10.Title);
            if (!(bool)frmF10.ShowDialog())
                return;

            // Works on a copy of table 0, so the query result stays whole and every run starts
            // again from all rows.
            DataTable tbl = _dsArcd1.Tables[0].Copy();
            // An empty filter string selects all rows; if no row matches, the grid is cleared.
            DataRow[] rows = tbl.Select(GetFilter());
            if (rows.Any())
                oOption.OriginalData = rows.CopyToDataTable();
            else
            {
                _browse.DataGrid.DataSource = null;
                return;
            }
            oOption.GroupColumns = GroupFields();
            oOption.SortExpression = SortFields();
            DataTable dtSort = oOption.Sort();
            // Only rows tagged x get stt 1, 2, 3 in sorted order. Other rows keep their stt, and a
            // blank stt is what DataGrid_Loaded shows in bold.
            int stt = 1;
            for (int i = 0; i < dtSort.Rows.Count; i++)
            {
                DataRow dr = dtSort.Rows[i];
                if (dr["tag"].ToString() == "x")
                {
                    dr["stt"] = stt;
                    stt++;
                }
            }
            _browse.DataGrid.DataSource = null;
            _browse.DataGrid.DataSource = dtSort.DefaultView;

        }

        /// <summary>
        /// Built on first read with one row of defaults: no groups ("0"), sort by customer code
        /// ("1"), and every bound 0, which GetFilter treats as no bound. The cached row keeps the
        /// dialog's last choices between F11 presses.
        /// </summary>
        DataTable DataOption
        {
            get
            {
                if (_dtOption != null)
                    return _dtOption;
                _dtOption = new DataTable("F10");
                _dtOption.Columns.Add("group1", typeof(string));
                _dtOption.Columns.Add("group2", typeof(string));
                _dtOption.Columns.Add("group3", typeof(string));
                _dtOption.Columns.Add("sortby", typeof(string));
                _dtOption.Columns.Add("ps_no1", typeof(decimal));
                _dtOption.Columns.Add("ps_no2", typeof(decimal));
                _dtOption.Columns.Add("ps_co1", typeof(decimal));
                _dtOption.Columns.Add("ps_co2", typeof(decimal));
                _dtOption.Columns.Add("no_ck1", typeof(decimal));
                _dtOption.Columns.Add("no_ck2", typeof(decimal));
                _dtOption.Columns.Add("co_ck1", typeof(decimal));
                _dtOption.Columns.Add("co_ck2", typeof(decimal));
                _dtOption.Rows.Add(new object[] { "0", "0", "0", "1", 0, 0, 0, 0, 0, 0, 0, 0 });
                return _dtOption;

            }
            set
            {
                _dtOption = value;
            }
        }

        /// <summary>
        /// Each group value other than "0" becomes the column nh_kh plus that value, and null is
        /// returned when no group is set. Example: group1 "2", group2 "0" and group3 "1" give
        /// nh_kh2 and nh_kh1.
        /// </summary>
        string[] GroupFields()
        {

            string group = "";
            string group1 = DataOption.Rows[0]["group1"].ToString();
            string group2 = DataOption.Rows[0]["group2"].ToString();
            string group3 = DataOption.Rows[0]["group3"].ToString();

            if (group1 != "0")
                group += ";nh_kh" + group1;
            if (group2 != "0")
                group += ";nh_kh" + group2;
            if (group3 != "0")
                group += ";nh_kh" + group3;

            if (group == "")
                return null;
            else
                return group.Substring(1).Split(";".ToCharArray());

        }

        /// <summary>
        /// The order is groups first, then tag when any group is set, then the sortby column;
        /// unknown sortby values fall back to ma_kh. Example: the groups above with sortby "3" give
        /// "nh_kh2,nh_kh1,tag,ps_co", and no groups with sortby "0" give "ten_kh". Substring(1)
        /// drops the leading comma.
        /// </summary>
        string SortFields()
        {
            string sort = "";
            string group1 = DataOption.Rows[0]["group1"].ToString();
            string group2 = DataOption.Rows[0]["group2"].ToString();
            string group3 = DataOption.Rows[0]["group3"].ToString();
            string sortby = DataOption.Rows[0]["sortby"].ToString();

            if (!String.IsNullOrEmpty(group1) && group1 != "0")
                sort += ",nh_kh" + group1;
            if (!String.IsNullOrEmpty(group2) && group2 != "0")
                sort += ",nh_kh" + group2;
            if (!String.IsNullOrEmpty(group3) && group3 != "0")
                sort += ",nh_kh" + group3;

            if (sort != "")
                sort += ",tag";

            switch (sortby)
            {
                case "0":
                    sort += ",ten_kh";

                    break;
                case "1":
                    sort += ",ma_kh";
                    break;
                case "2":
                    sort += ",ps_no";
                    break;
                case "3":
                    sort += ",ps_co";
                    break;
                case "4":
                    sort += ",no_ck";
                    break;
                case "5":
                    sort += ",co_ck";
                    break;
                default:
                    sort += ",ma_kh";
                    break;


            }
            return sort.Substring(1);
        }
        /// <summary>
        /// Builds a DataTable.Select expression from the range bounds. Only positive values take
        /// effect, so 0 leaves that side open. Example: ps_no1 100 and co_ck2 500 give " and ps_no
        /// &gt;= 100 and co_ck &lt;= 500", and Substring(5) drops the leading " and ".
        /// </summary>
        string GetFilter()
        {
            string filter = "";
            double d;
            if (double.TryParse(DataOption.Rows[0]["ps_no1"].ToString(), out d) && d > 0)
                filter += " and ps_no >= " + d.ToString().Trim();
            if (double.TryParse(DataOption.Rows[0]["ps_no2"].ToString(), out d) && d > 0)
                filter += " and ps_no <= " + d.ToString().Trim();
            if (double.TryParse(DataOption.Rows[0]["ps_co1"].ToString(), out d) && d > 0)
                filter += " and ps_co >= " + d.ToString().Trim();
            if (double.TryParse(DataOption.Rows[0]["ps_co2"].ToString(), out d) && d > 0)
                filter += " and ps_co <= " + d.ToString().Trim();
            if (double.TryParse(DataOption.Rows[0]["no_ck1"].ToString(), out d) && d > 0)
                filter += " and no_ck >= " + d.ToString().Trim();
            if (double.TryParse(DataOption.Rows[0]["no_ck2"].ToString(), out d) && d > 0)
                filter += " and no_ck <= " + d.ToString().Trim();
            if (double.TryParse(DataOption.Rows[0]["co_ck1"].ToString(), out d) && d > 0)
                filter += " and co_ck >= " + d.ToString().Trim();
            if (double.TryParse(DataOption.Rows[0]["co_ck2"].ToString(), out d) && d > 0)
                filter += " and co_ck <= " + d.ToString().Trim();
            if (filter.Length > 0)
                return filter.Substring(5);
            else
                return "";
        }

        #endregion

        # region khac
        public static string FcCaption
        {
            get { return (Current.M_LAN == "V") ? "Ngoại tệ" : "Fc"; }
        }

        /// <summary>
        /// COUNT(ma_dvcs) counts the rows in dmdvcs whose ma_dvcs is not null; the scalar result is
        /// parsed from its string form.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand cmdQ = new SqlCommand();
            cmdQ.CommandType = CommandType.Text;
            cmdQ.CommandText = "Select count(ma_dvcs) From dmdvcs";
            int dt = int.Parse(Current.SysObj.ExcuteScalar(cmdQ).ToString());
            return dt;
        }
        #endregion
    }
}

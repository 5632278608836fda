/*
 * Runs a report command, from the filter dialog to a summary grid, a detail grid and a printable
 * report. Run looks up the command's settings row and opens the FrmLoc dialog. CallGridVouchers or
 * QueryData then runs the first stored procedure named in store_proc, fills tbInfo and tbDetail in
 * DataSourceReport, and shows the rows in a FormBrowse grid. Grid keys do the rest: F5 runs the
 * second procedure for the active row's account, F7 previews the report, Ctrl+R queries again from
 * the dialog's values, and Ctrl+L brings the dialog back. All state is in static fields, so Run
 * must set CommandInfo first, and F5 and F7 reuse the dates, filter and mode saved by the last
 * query.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using JalroTra;
using System.Windows;
using System.Diagnostics;
using LorlaNor;
using System.Data;
using System.Data.SqlClient;
using SmErrorLib;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using LorlaNor.SM.FormBrowse;
using SmReport;

namespace COTKTH2_LK
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// The filter dialog made in Run. Ctrl+L shows it again and Ctrl+R reads its controls, so
        /// it must stay alive after the first grid opens; the first-load path closes it once that
        /// grid is closed.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// The summary grid, built once on first load. Later queries rebuild its field layout and
        /// data source in place instead of making a new grid.
        /// </summary>
        public static FormBrowse oBrowse;
        private static FormBrowse _formDetail;
        /// <summary>
        /// Settings row from GetCommandInfo. The fields read here are bar, bar2, store_proc (two
        /// procedure names split by '|'), Vbrowse1, Vbrowse2, Ebrowse1, Ebrowse2 and rep_file.
        /// </summary>
        public static DataRow CommandInfo;
        public static string M_ma_nt0;
        public static DateTime M_ngay_ct0;

        /// <summary>
        /// Handed to the report preview on F7, so the report always shows the tbInfo and tbDetail
        /// of the last query.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        /// <summary>
        /// Tk through NoCo keep the last query's values. The F5 detail query reads them back
        /// instead of reading the dialog again.
        /// </summary>
        private static string Tk = string.Empty;
        private static string Tk_KoGT = string.Empty;
        private static string Group = string.Empty;
        private static string StartDate = string.Empty;
        private static string EndDate = string.Empty;
        /// <summary>
        /// 1 when the query's KindReport is true, 2 when it is false, and -1 until a query has run.
        /// It picks the browse column set and the report layout.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// 1 selects the first label pair and the ps_no side; any other value selects the ps_co
        /// side.
        /// </summary>
        private static int NoCo = 1;
        public static string Condition = string.Empty;
        /// <summary>
        /// One-row header table for the report. Its columns are added only on the first load; later
        /// queries clear the row and add a new one.
        /// </summary>
        private static DataTable tbInfo = new DataTable("tbInfo");
        public static string[] pivotFields;
        /// <summary>
        /// Ctrl+R passes this as the advanced filter to QueryData.
        /// </summary>
        public static string filtermain = string.Empty;

        /// <summary>
        /// A new command is made on each query, so parameters from an earlier run never carry over.
        /// </summary>
        private static SqlCommand cmd;

        public override void Run()
        {
            StartupBase.Namespace = "COTKTH2_LK";
            try
            {
                // Without this row none of the other methods can work, since they all read
                // procedure names, column specs or titles from it.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                if (CommandInfo == null)
                {
                    ExMessageBox.Show(3590, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                    // Outside the ZalnoVel host this process exists only for the report, so it
                    // shuts down. Inside the host it just returns.
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // The cast throws if the system variable is not a DateTime; the catch below logs
                // the error and the dialog is not shown.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                _frmSearch = new FrmLoc();
                // With language "V" the title comes from bar, otherwise from bar2.
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V")) ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                // Modal call. The query methods close _frmSearch after the first grid closes,
                // which lets this call return.
                _frmSearch.ShowDialog();

            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed start leaves no dialog open.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// First-load query: runs the summary procedure, fills the report tables and shows the
        /// summary grid modally. It does the same work as QueryData with isFirstLoad true.
        /// </summary>
        public static void CallGridVouchers(string tk, object tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_bpht, object StartDate, object EndDate, string group, string AdvFilter, object BeginPeriod, bool KindReport)
        {
            try
            {
                Tk = tk;
                Tk_KoGT = tkKoGT;
                KindStyleReport = KindReport ? 1 : 2;
                NoCo = noCo;
                StartUp.Condition = AdvFilter;
                Group = group;

                // Add dữ liệu vào bảng thông tin

                tbInfo.Columns.Add("ngay_ct1", typeof(DateTime));
                tbInfo.Columns.Add("ngay_ct2", typeof(DateTime));
                tbInfo.Columns.Add("tk");
                tbInfo.Columns.Add("ten_tk");
                tbInfo.Columns.Add("NOCO", typeof(int));
                tbInfo.Columns.Add("LabelPS");
                tbInfo.Columns.Add("LabelPSNT");
                tbInfo.Columns.Add("ma_bpht");

                // Values go in the order of the columns above. The label columns start empty and
                // are filled after the query.
                tbInfo.Rows.Add(StartDate, EndDate, tk, ten_tk, noCo, "", "", ma_bpht);

                // Convert Date
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                // An empty date value gives "", otherwise eight digits, year then month then day.
                // These strings are kept because F5 sends them to the detail procedure.
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);

                cmd = new SqlCommand();
                // Only the part of store_proc before the first '|' is used here. For "procA|procB"
                // this runs procA, and F5 runs procB.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Tk,@Tinhgt,@TkKoGT,@Condition,@NoCo,@Ma_bpht,@BeginPeriod,@inGroup";

                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@Tinhgt", SqlDbType.Int).Value = tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                // The filter is prefixed with " AND 1=1 AND ", so the procedure receives it as
                // extra conditions joined with AND.
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter;
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                cmd.Parameters.Add("@BeginPeriod", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(BeginPeriod.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)BeginPeriod));
                cmd.Parameters.Add("@inGroup", SqlDbType.VarChar).Value = Group;

                // Only the first result table is used.
                DataSet ds = SysObj.ExcuteReader(cmd);
                DataTable dtAmounts = ds.Tables[0];
                // A DataTable can belong to only one DataSet. dtAmounts already belongs to ds, so
                // a copy is what goes into DataSourceReport, while the original feeds the grid.
                DataTable tbDetail = dtAmounts.Copy();

                // NoCo 1 sets the first label pair in the report header, and any other value sets
                // the second pair.
                if (NoCo == 1)
                {
                    tbInfo.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ" : "DEBT INCURRED";
                    tbInfo.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ NT" : "FOREIGN CURRENCY DEBT INCURRED";
                }
                else
                {
                    tbInfo.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ" : "ARISING";
                    tbInfo.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ NT" : "FOREIGN CURRENCY ARISING";
                }

                tbDetail.TableName = "tbDetail";
                DataSourceReport.Tables.Add(tbInfo);
                DataSourceReport.Tables.Add(tbDetail);

                // Column spec for the grid, separated by ';'. Each entry begins with a field name
                // followed by ':'.
                string strTableShow = GetTableShow(KindStyleReport);
                string[] arrStrTableShow = strTableShow.Split(';');
                string[] arrStrGroup = group.Split(',');

                for (int i = 0; i < arrStrTableShow.Length; i++)
                {
                    string[] arrItem = arrStrTableShow[i].Split(':');
                    // Entries for ma_dvcs, ten_bpht, ten_bpht2 and ma_bpht stay only if the group
                    // string contains their field name. This is a substring test, so group
                    // "ma_bpht,ma_dvcs" keeps both of those columns and drops ten_bpht.
                    if ((arrStrTableShow[i].StartsWith("ma_dvcs") || arrStrTableShow[i].StartsWith("ten_bpht") || arrStrTableShow[i].StartsWith("ten_bpht2") || arrStrTableShow[i].StartsWith("ma_bpht")) && !group.Contains(arrItem[0]))
                    {
                        arrStrTableShow[i] = "aaa";
                    }
                }
                // Dropped entries become "aaa" and are then left out when the entries are
                // joined. For example, "a;ma_dvcs:x;b" with no ma_dvcs in the group becomes
                // "a;aaa;b" and then "a;b".
                strTableShow = string.Join(";", Array.FindAll(arrStrTableShow, delegate(string s) { return s != "aaa"; }));

                // The grid binds to the DefaultView of dtAmounts, not to the copy in the report
                // set.
                oBrowse = new FormBrowse(SysObj, dtAmounts.DefaultView, strTableShow);
                oBrowse.F5 += oBrowse_F5;
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // The Ctrl+L handler uses the CTRL_R delegate type, which has the same signature.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V")) ? CommandInfo["bar"].ToString() + ": TK " + tk : CommandInfo["bar2"].ToString() + ": Account " + tk);
                oBrowse.frmBrw.LanguageID = "COTKTH2_LKBrowse";
                // Blocks until the user closes the grid. Only after that does the process shut
                // down, outside the host, and the filter dialog close.
                oBrowse.ShowDialog();
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                _frmSearch.Close();

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }



        /// <summary>
        /// Shows the filter dialog again over the grid, so the user can change the filter and rerun
        /// it with Ctrl+R.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            string ltIndex = string.Empty;
            // isFirstLoad on the dialog is set to false before it is shown again.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = System.Windows.Visibility.Visible;
            SysFunc.GetControl(_frmSearch);
            // Saves which group items are checked now, as a comma list of indexes. The Closing
            // handler restores them if the dialog is dismissed.
            ltIndex = _frmSearch.txtNhom.GetListIndex();
            _frmSearch.TxtStartDateTime.Focus();

            // Cancelling Closing keeps the dialog object alive for the next Ctrl+L and Ctrl+R. It
            // is restored through SetControl and the saved indexes, then hidden.
            _frmSearch.Closing += delegate (object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                SysFunc.SetControl(_frmSearch);
                SetListIndex(ltIndex);
                _frmSearch.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        /// <summary>
        /// Unchecks every item in txtNhom, then checks the indexes listed in ltIndex. For example,
        /// "0,2" leaves only items 0 and 2 checked, and a blank list leaves none checked.
        /// </summary>
        private static void SetListIndex(string ltIndex)
        {
            for (int i = 0; i < _frmSearch.txtNhom.Items.Count; i++)
            {
                (_frmSearch.txtNhom.Items[i] as ExComboBoxDataItem).IsChecked = false;
            }

            if (ltIndex.Trim() != string.Empty)
            {
                string[] arrIndexs = ltIndex.Split(new char[] { ',' });
                foreach (string index in arrIndexs)
                {
                    // Each part must parse as a short and be a valid item index, otherwise Parse
                    // or the indexer throws.
                    short i = short.Parse(index);
                    (_frmSearch.txtNhom.Items[i] as ExComboBoxDataItem).IsChecked = true;

                }
            }
        }
        /// <summary>
        /// Runs the summary procedure and shows the result. With isFirstLoad true it builds and
        /// shows the grid modally. With false it refreshes the open grid in place with the new
        /// filter values.
        /// </summary>
        public static void QueryData(bool isFirstLoad, string tk, object Tinhgt, string tkKoGT, int noCo, string ten_tk, string ma_bpht, object StartDate, object EndDate, string group, string AdvFilter, object BeginPeriod, bool KindReport)
        {
            try
            {
                Tk = tk;
                Tk_KoGT = tkKoGT;
                KindStyleReport = KindReport ? 1 : 2;
                NoCo = noCo;
                StartUp.Condition = AdvFilter;
                Group = group;
                // Columns exist after the first load, so later calls only clear the old row. That
                // keeps Rows[0] the single header row the labels are written to.
                if (isFirstLoad)
                {
                    // Add dữ liệu vào bảng thông tin
                    tbInfo.Columns.Add("ngay_ct1", typeof(DateTime));
                    tbInfo.Columns.Add("ngay_ct2", typeof(DateTime));
                    tbInfo.Columns.Add("tk");
                    tbInfo.Columns.Add("ten_tk");
                    tbInfo.Columns.Add("NOCO", typeof(int));
                    tbInfo.Columns.Add("LabelPS");
                    tbInfo.Columns.Add("LabelPSNT");
                    tbInfo.Columns.Add("ma_bpht");
                }
                else
                {
                    tbInfo.Rows.Clear();
                }
                tbInfo.Rows.Add(StartDate, EndDate, tk, ten_tk, noCo, "", "", ma_bpht);

                // Convert Date
                StartUp.StartDate = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                StartUp.EndDate = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);

                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate,@EndDate,@Tk,@Tinhgt,@TkKoGT,@Condition,@NoCo,@Ma_bpht,@BeginPeriod,@inGroup";

                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                cmd.Parameters.Add("@Tk", SqlDbType.VarChar).Value = Tk;
                cmd.Parameters.Add("@Tinhgt", SqlDbType.Int).Value = Tinhgt;
                cmd.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = tkKoGT;
                cmd.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + AdvFilter;
                cmd.Parameters.Add("@NoCo", SqlDbType.Int).Value = noCo;
                cmd.Parameters.Add("@Ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                cmd.Parameters.Add("@BeginPeriod", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(BeginPeriod.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)BeginPeriod));
                cmd.Parameters.Add("@inGroup", SqlDbType.VarChar).Value = Group;

                DataSet ds = SysObj.ExcuteReader(cmd);
                DataTable dtAmounts = ds.Tables[0];

                DataTable tbDetail = dtAmounts.Copy();

                if (NoCo == 1)
                {
                    tbInfo.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ" : "DEBT INCURRED";
                    tbInfo.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH NỢ NT" : "FOREIGN CURRENCY DEBT INCURRED";
                }
                else
                {
                    tbInfo.Rows[0]["LabelPS"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ" : "ARISING";
                    tbInfo.Rows[0]["LabelPSNT"] = M_LAN.Equals("V") ? "PHÁT SINH CÓ NT" : "FOREIGN CURRENCY ARISING";
                }

                tbDetail.TableName = "tbDetail";
                // tbInfo is the same object on every call, and a table cannot be added to a second
                // DataSet or added twice. Clearing first lets it be added again.
                DataSourceReport.Tables.Clear();
                DataSourceReport.Tables.Add(tbInfo);
                DataSourceReport.Tables.Add(tbDetail);

                string strTableShow = GetTableShow(KindStyleReport);
                string[] arrStrTableShow = strTableShow.Split(';');
                string[] arrStrGroup = group.Split(',');

                for (int i = 0; i < arrStrTableShow.Length; i++)
                {
                    string[] arrItem = arrStrTableShow[i].Split(':');
                    if ((arrStrTableShow[i].StartsWith("ma_dvcs") || arrStrTableShow[i].StartsWith("ten_bpht") || arrStrTableShow[i].StartsWith("ten_bpht2") || arrStrTableShow[i].StartsWith("ma_bpht")) && !group.Contains(arrItem[0]))
                    {
                        arrStrTableShow[i] = "aaa";
                    }
                }
                strTableShow = string.Join(";", Array.FindAll(arrStrTableShow, delegate(string s) { return s != "aaa"; }));

                if (isFirstLoad)
                {
                    oBrowse = new FormBrowse(SysObj, dtAmounts.DefaultView, strTableShow);
                    oBrowse.F5 += oBrowse_F5;
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                }

                // The title is updated on every query, since the account can change between runs.
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((M_LAN.Equals("V")) ? CommandInfo["bar"].ToString() + ": TK " + tk : CommandInfo["bar2"].ToString() + ": Account " + tk);

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "COTKTH2_LKBrowse";
                    oBrowse.ShowDialog();
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    _frmSearch.Close();
                }
                else
                {
                    // Refresh path: the layout is rebuilt from the new column spec, because the
                    // mode or group may have changed the columns. Then the grid is rebound, its
                    // summaries are cleared and set up again, and an active record is chosen.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse, strTableShow, dtAmounts);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
                    oBrowse.frmBrw.oBrowse.DataSource = dtAmounts.DefaultView;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reruns the query from the dialog's current values into the open grid. NoCo is kept from
        /// the last query and ten_tk is passed as "".
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindrp = true;
            // A value of "1" sends KindReport false, so KindStyleReport becomes 2. Any other value
            // gives 1.
            if (_frmSearch.cbMauBaoCao2.Value.ToString().Equals("1"))
                kindrp = false;
            QueryData(false, _frmSearch.txtAccount.Text.Trim(), _frmSearch.cbTinhGT.Value, _frmSearch.txtTkKoGT.Text.Trim(), NoCo, "", _frmSearch.txtMaBPHT.Text, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.ingroup, filtermain, _frmSearch.txtCTNgayTruoc.Value, kindrp);
        }

        /// <summary>
        /// Builds one browse column entry ";item:H=header:N0:I0". For an item starting with "B",
        /// the header is the rest of the item: "B12" gives ";B12:H=12:N0:I0". Otherwise characters
        /// 1 to 3 must be "T_B" for a total header, and any other item gives "". An item shorter
        /// than four characters that does not start with "B" makes Substring throw.
        /// </summary>
        private static string ConvertStringBrowse(string item)
        {
            // Field + ":" + Header + ":" + Mask;
            string firstChars = item.Substring(0, 1), value = ";" + item + ":H=";

            switch (firstChars)
            {
                case ("B"):
                    // Both language branches build the same header.
                    if (M_LAN == "V")
                    {
                        value += item.Substring(1) + ":N0:I0";
                    }
                    else
                    {
                        value += item.Substring(1) + ":N0:I0";
                    }
                    break;
                default:
                    firstChars = item.Substring(1, 3);
                    switch (firstChars)
                    {
                        case ("T_B"):
                            if (M_LAN == "V")
                            {
                                value += "Tổng ps" + ":N0:I0";
                            }
                            else
                            {
                                value += "Total amount" + ":N0:I0";
                            }
                            break;
                        default:
                            return "";
                    }
                    break;
            }
            return value;
        }

        /// <summary>
        /// F5 on the summary grid opens a detail grid for the active row's account. Nothing happens
        /// without an active record or on a record that is not a data row, such as a group or
        /// summary row.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                if (oBrowse.ActiveRecord == null)
                    return;
                if (oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                    return;

                string tk = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
                decimal ps_no = 0, ps_co = 0, ps_no_nt = 0, ps_co_nt = 0;
                // Casting a cell to decimal throws if it holds DBNull; the catch below logs the
                // error and no detail grid opens.
                ps_no = (decimal)oBrowse.ActiveRecord.Cells["ps_no"].Value;
                ps_co = (decimal)oBrowse.ActiveRecord.Cells["ps_co"].Value;
                // The _nt cells are read only in mode 2.
                if (KindStyleReport == 2)
                {
                    ps_no_nt = (decimal)oBrowse.ActiveRecord.Cells["ps_no_nt"].Value;
                    ps_co_nt = (decimal)oBrowse.ActiveRecord.Cells["ps_co_nt"].Value;
                }

                SqlCommand cmdDetails = new SqlCommand();
                // Uses the part of store_proc after the first '|'. The dates, excluded accounts,
                // filter and NoCo come from the last query, but the account comes from the row.
                cmdDetails.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @StartDate,@EndDate,@Tk,@TkKoGT,@Condition,@NoCo";

                cmdDetails.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartUp.StartDate;
                cmdDetails.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = StartUp.EndDate;
                cmdDetails.Parameters.Add("@Tk", SqlDbType.VarChar).Value = tk;
                cmdDetails.Parameters.Add("@TkKoGT", SqlDbType.VarChar).Value = Tk_KoGT;
                cmdDetails.Parameters.Add("@Condition", SqlDbType.VarChar).Value = " AND 1=1 AND " + StartUp.Condition;
                cmdDetails.Parameters.Add("@NoCo", SqlDbType.Int).Value = NoCo;

                DataSet ds = SysObj.ExcuteReader(cmdDetails);
                DataTable dtDetail = ds.Tables[0];

                // The detail grid's columns come from the third '|' part of the browse field for
                // the current mode.
                _formDetail = new FormBrowse(SysObj, dtDetail.DefaultView, GetTable4DetailShow(KindStyleReport, NoCo));
                // Esc closes the detail grid's window through the handler below.
                _formDetail.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);

                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = (M_LAN.Equals("V")) ? LorlaNor.SysFunc.Cat_Dau("Chi tiết ps tk " + tk) : "Account details arise: " + tk;
                _formDetail.frmBrw.LanguageID = "COTKTH2_dvcsDetail";

                _formDetail.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Closes the window of whichever FormBrowse raised the event.
        /// </summary>
        static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }

        /// <summary>
        /// Previews the report file named in rep_file with the tables of the last query.
        /// KindStyleReport is passed along, so the layout follows the mode of that query.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            rpt.Preview(DataSourceReport);
        }


        /// <summary>
        /// Returns the whole Vbrowse or Ebrowse field for mode 1 or 2. It returns "" for any other
        /// mode, which gives an empty column spec. The language is read again from the M_LAN option
        /// and uppercased.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string tableShow = string.Empty;
            string lan = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (lan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case (1):
                            tableShow = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case (2):
                            tableShow = CommandInfo["Vbrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case (1):
                            tableShow = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case (2):
                            tableShow = CommandInfo["Ebrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;
            }
            return tableShow;
        }

        /// <summary>
        /// Returns the third '|' part of the Vbrowse or Ebrowse field. For example, "a|b|c" gives
        /// "c", and a field with fewer than three parts throws IndexOutOfRangeException. The NoCo
        /// argument does not affect the result.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport, int NoCo)
        {
            string tableShow = string.Empty;
            // Uppercasing lets "v" pick the V fields as well.
            string lan = M_LAN.ToUpper();
            string[] arrStr;

            switch (lan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case (1):
                            arrStr = CommandInfo["Vbrowse1"].ToString().Split('|');
                            tableShow = arrStr[2];
                            break;
                        case (2):
                            arrStr = CommandInfo["Vbrowse2"].ToString().Split('|');
                            tableShow = arrStr[2];
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case (1):
                            arrStr = CommandInfo["Ebrowse1"].ToString().Split('|');
                            tableShow = arrStr[2];
                            break;
                        case (2):
                            arrStr = CommandInfo["Ebrowse2"].ToString().Split('|');
                            tableShow = arrStr[2];
                            break;
                        default:
                            break;
                    }
                    break;
            }
            return tableShow;
        }

        /// <summary>
        /// Hides the columns for the side not chosen. NoCo 1 hides ps_co, any other value hides
        /// ps_no, and mode 2 also hides the matching _nt column. Each hidden field also gets a cell
        /// max width of 0. The first field layout must exist and hold these fields, otherwise the
        /// indexers throw.
        /// </summary>
        public static void IsVisibilityFields()
        {
            if (KindStyleReport == 1)
            {
                if (NoCo == 1)
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Visibility = System.Windows.Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Visibility = System.Windows.Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Settings.CellMaxWidth = 0;

                }
            }
            else
            {
                if (NoCo == 1)
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Visibility = System.Windows.Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co_nt"].Visibility = System.Windows.Visibility.Hidden;

                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co"].Settings.CellMaxWidth = 0;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_co_nt"].Settings.CellMaxWidth = 0;
                }
                else
                {
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Visibility = System.Windows.Visibility.Hidden;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no_nt"].Visibility = System.Windows.Visibility.Hidden;

                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no"].Settings.CellMaxWidth = 0;
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].Fields["ps_no_nt"].Settings.CellMaxWidth = 0;
                }
            }
        }
    }

    /// <summary>
    /// Sorts strings that start with A, B, C or D before all others. Two such strings are compared
    /// with the prefix letter moved to the end, so the rest of the string decides first. For
    /// example, "A2" and "B1" become "2A" and "1B", so "B1" sorts first. "A10" and "B10" become
    /// "10A" and "10B", so "A10" sorts first. Strings without a prefix are compared with CompareTo
    /// after trimming. An empty string makes Substring throw.
    /// </summary>
    class StringBrowseCompare : IComparer
    {
        private static string[] Prefix = { "A", "B", "C", "D" };
        public int Compare(object x, object y)
        {
            string stringOne = x.ToString().Trim();
            string stringTwo = y.ToString().Trim();

            if (Prefix.Contains(stringOne.Substring(0, 1)) && Prefix.Contains(stringTwo.Substring(0, 1)))
            {
                // đổi
                stringOne = stringOne.Substring(1) + stringOne.Substring(0, 1);
                stringTwo = stringTwo.Substring(1) + stringTwo.Substring(0, 1);
                int sNumber = stringOne.CompareTo(stringTwo);
                return sNumber;
            }
            else if (Prefix.Contains(stringOne.Substring(0, 1)))
                return -1;
            else if (Prefix.Contains(stringTwo.Substring(0, 1)))
                return 1;
            else
                return stringOne.CompareTo(stringTwo);
        }
    }
}

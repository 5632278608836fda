/*
 * Drives a search-then-browse report. Run loads the command settings and shows the FrmLoc search
 * dialog. CallGridVouchers runs the list stored procedure, puts its first result table into
 * DataSourceReport as "tbDetail" and its second into daSum, then opens or refreshes a FormBrowse
 * over it. Key handlers on that browse do the rest: F5 shows detail rows through a second
 * procedure, F7 previews a printed report, CTRL_R reloads with the search form's values, and
 * CTRL_L shows the search form again. All state is held in static fields, so CallGridVouchers must
 * run once with isFirstLoad true before any handler, because that call creates oBrowse and sets
 * KindStyleReport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using JalroTra;
using System.Data;
using LorlaNor;
using SmReport;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;

using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.Editors;

using System.Windows.Threading;

namespace FABCKHBP2
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the "tbDetail" table, which is replaced on every load; F7 also reads a "tbInfo"
        /// table from it.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static string M_IP_TIEN;
        /// <summary>
        /// Stays -1 until the first load sets it to 1 or 2; with -1, GetTableShow matches no case
        /// and returns an empty column list.
        /// </summary>
        static int KindStyleReport = -1;
        static FrmLoc _frmSearch = null;
        /// <summary>
        /// Set to true only after the browse dialog returns, which lets the search form's Closing
        /// handler stop cancelling the close.
        /// </summary>
        static bool browseClosed;
        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse = null;
        public static DateTime M_NGAY_KY1;
        /// <summary>
        /// CommandInfo0 keeps the row for Menu_Id, while CommandInfo may be replaced by the row of
        /// the command named in menu_copy.
        /// </summary>
        static DataRow CommandInfo = null;
        static DataRow CommandInfo0 = null;
        static SqlCommand cmd = null;
        /// <summary>
        /// Second result table of the list procedure; AddValueSummary reads the totals from its
        /// first row.
        /// </summary>
        public static DataTable daSum = null;
        /// <summary>
        /// These are passed unchanged to the list procedure; kieu_xem "2" also changes the browse
        /// column list in GetTableShow.
        /// </summary>
        public static string nhom = "1", thoi_kh_ck = "1", het_kh_ck = "1", kieu_xem = "1";
        public static string[] Parameter = null;
        public override void Run()
        {
            Namespace = "FABCKHBP2";
            try
            {
                // When menu_copy is non-empty, every later read of CommandInfo (procedures,
                // columns, titles, report file) comes from that other command.
                CommandInfo = CommandInfo0 = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                var menu_copy = CommandInfo["menu_copy"].ToString().Trim();
                if (menu_copy != "") CommandInfo = SysFunc.GetCommandInfo(SysObj, menu_copy);
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_NGAY_KY1 = Convert.ToDateTime(SysObj.GetSysVar("M_NGAY_KY1"));
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(80, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "",
                                   MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The process is shut down only when it is not running inside ZalnoVel, so a
                    // hosting process stays open.
                    if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) Application.Current.Shutdown();
                    return;
                }
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // StringSplitOptions.None keeps empty entries, so positions in Parameter match
                // positions in the ';'-separated field.
                Parameter = CommandInfo["parameter"].ToString().Trim().Split(new string[] { ";" }, StringSplitOptions.None);
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }
        /// <summary>
        /// A missing row, or a cell that doesn't parse, leaves that total at 0. Each total is
        /// formatted with the M_IP_TIEN format string and set as the footer value of the matching
        /// grid column.
        /// </summary>
        public static void AddValueSummary()
        {
            decimal gt_kh_1_ky = 0, nguyen_gia = 0, gt_kh_ky = 0, gt_da_kh = 0, gt_cl = 0;
            if (daSum.Rows.Count > 0)
            {

                decimal.TryParse(daSum.Rows[0]["t_gt_kh_1_ky"].ToString(), out gt_kh_1_ky);
                decimal.TryParse(daSum.Rows[0]["t_nguyen_gia"].ToString(), out nguyen_gia);
                decimal.TryParse(daSum.Rows[0]["t_gt_kh_ky"].ToString(), out gt_kh_ky);
                decimal.TryParse(daSum.Rows[0]["t_gt_da_kh"].ToString(), out gt_da_kh);
                decimal.TryParse(daSum.Rows[0]["t_gt_cl"].ToString(), out gt_cl);

            }
            oBrowse.AddValueSummary(new string[] { "gt_kh_1_ky" }, new string[] { gt_kh_1_ky.ToString(M_IP_TIEN) });
            oBrowse.AddValueSummary(new string[] { "nguyen_gia" }, new string[] { nguyen_gia.ToString(M_IP_TIEN) });
            oBrowse.AddValueSummary(new string[] { "gt_kh_ky" }, new string[] { gt_kh_ky.ToString(M_IP_TIEN) });
            oBrowse.AddValueSummary(new string[] { "gt_da_kh" }, new string[] { gt_da_kh.ToString(M_IP_TIEN) });
            oBrowse.AddValueSummary(new string[] { "gt_cl" }, new string[] { gt_cl.ToString(M_IP_TIEN) });
        }
        /// <summary>
        /// Both the first load and later reloads come through here; the isFirstLoad flag picks
        /// between building a new browse and rebinding the existing one.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object nam, object ky1, object ky2, string ma_bpts, string filter, bool KindReport)
        {
            try
            {
                cmd = new SqlCommand();
                // store_proc holds two names split by '|': the first is used here and the second
                // by F5. For example, "A|B" gives "Exec A @nam , ...".
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split(new string[] { "|" }, StringSplitOptions.None)[0] + " @nam , @ky1 , @ky2 , @ma_bpts , @Nhom, @Thoi_kh_ck, @Het_kh_ck, @Kieu_xem, @advance";
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = ky1;
                cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = ky2;
                cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                cmd.Parameters.Add("@Nhom", SqlDbType.VarChar).Value = nhom;
                cmd.Parameters.Add("@Thoi_kh_ck", SqlDbType.VarChar).Value = thoi_kh_ck;
                cmd.Parameters.Add("@Het_kh_ck", SqlDbType.VarChar).Value = het_kh_ck;
                cmd.Parameters.Add("@Kieu_xem", SqlDbType.VarChar).Value = kieu_xem;
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;
                if (isFirstLoad)
                {
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    DataTable dt = ds.Tables[0];
                    // Copy detaches the totals table from ds, so daSum stays usable on its own.
                    daSum = ds.Tables[1].Copy();
                    // A DataTable can belong to only one DataSet, so it must leave ds before it is
                    // added to DataSourceReport.
                    ds.Tables.Remove(dt);
                    dt.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dt);
                    // true gives style 1 (the browse1 column fields) and false gives style 2
                    // (browse2). This is the only place KindStyleReport is set.
                    KindStyleReport = KindReport ? 1 : 2;
                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dt.DefaultView, GetTableShow(KindStyleReport));
                    // The handlers are attached only here, on the first load, so reloads don't
                    // attach them twice.
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    // Rows with ftag "0" are coloured differently, and F5 ignores those same rows.
                    oBrowse.SetRowColorByTag("ftag", "0");
                }
                else
                {
                    // The old table is removed first, because DataSourceReport cannot hold two
                    // tables named "tbDetail".
                    if (DataSourceReport.Tables["tbDetail"] != null) DataSourceReport.Tables.Remove("tbDetail");
                    DataSet ds = SysObj.ExcuteReader(cmd);
                    DataTable dt = ds.Tables[0];
                    daSum = ds.Tables[1].Copy();
                    ds.Tables.Remove(dt);
                    dt.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dt);
                    // The column list is rebuilt on each reload because kieu_xem may have changed,
                    // which changes the ":IV" suffixes.
                    string cols = GetTableShow(KindStyleReport);
                    oBrowse.BrowseFields = cols;
                    // The old layout belongs to the previous table, so it is replaced with one
                    // built from the new table before rebinding.
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, oBrowse.BrowseFields, dt);
                    oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
                    oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;

                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
                // This is queued at Background priority so it runs after the grid has handled the
                // new layout; the server totals from AddValueSummary then go on top of the rebuilt
                // summaries.
                oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate() { oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear(); 
                oBrowse.UpdateSumaryFields(); AddValueSummary(); });
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FXBCKHBP2_1";
                    // ShowDialog blocks until the browse closes. browseClosed must be true before
                    // Close, or the Closing handler would cancel the close and only hide the form.
                    oBrowse.ShowDialog(); browseClosed = true; _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Shows the search form again in reload mode. The focus call is queued so it runs after
        /// the form becomes visible. Each call attaches one more Closing handler.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = System.Windows.Visibility.Visible;
            _frmSearch.Dispatcher.BeginInvoke((Action)delegate()
            {
                _frmSearch.txtnam.Focus();
            }, DispatcherPriority.Background);
            // While the browse is open, closing is cancelled and the form only hidden, so the same
            // search form instance stays usable for later reloads.
            _frmSearch.Closing += (ss, ee) =>
            {
                // Once the browse has closed, the close goes ahead and Run's ShowDialog returns.
                if (browseClosed) return;
                ee.Cancel = true;
                _frmSearch.Visibility = System.Windows.Visibility.Hidden;

            };
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Summary, group and other non-data records are ignored.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return; // Là DataRecord
                DataRecord data_record = oBrowse.ActiveRecord;
                DataRowView row_data = data_record.DataItem as DataRowView;
                if (row_data["ftag"].ToString().Equals("0")) return;
                SqlCommand cmd = new SqlCommand();
                // Uses the second '|' part of store_proc; if there is no '|', this throws and the
                // catch below logs it.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split(new string[] { "|" }, StringSplitOptions.None)[1] + " @nam , @ky1 , @ky2 , @so_the_ts , @advance";

                // The period and filter are read from the search form's current text, not from
                // values saved at load time.
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = _frmSearch.txtnam.Text;
                cmd.Parameters.Add("@ky1", SqlDbType.Int).Value = _frmSearch.txtky1.Text;
                cmd.Parameters.Add("@ky2", SqlDbType.Int).Value = _frmSearch.txtky2.Text;
                cmd.Parameters.Add("@so_the_ts", SqlDbType.Char).Value = row_data["so_the_ts"].ToString();
                cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = _frmSearch.GetFilter();

                LorlaNor.SM.FormBrowse.FormBrowse _formDetail = new LorlaNor.SM.FormBrowse.FormBrowse(
                    SysObj, SysObj.ExcuteReader(cmd).Tables[0].DefaultView, GetTableDetailShow(KindStyleReport));
                _formDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                _formDetail.frmBrw.Title = (M_LAN.Equals("V") ? "TSCD: " : "fixed assets : ") + row_data["so_the_ts"].ToString();
                _formDetail.frmBrw.Dispatcher.BeginInvoke(
                    DispatcherPriority.Background, (Action)delegate()
                    {
                        // Queued at Background priority so the totals are added after the detail
                        // window is set up; the format comes from M_IP_TIEN, for example "{0:" +
                        // format + "}".
                        _formDetail.AddTotalSummary(new string[] { "nguyen_gia1", "gt_kh_ky", "gt_da_kh1", "gt_cl1" },
                        "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);
                    }
                    );
                _formDetail.frmBrw.LanguageID = "FABCKHBP2_2";
                _formDetail.ShowDialog();
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Reloads the browse with the search form's current values; KindReport is false when
        /// cbMauBaoCao2's value is "1" and true otherwise.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool KindReport = true;
            if ((((ValueEditor)_frmSearch.cbMauBaoCao2).Value).ToString().Equals("1")) KindReport = false;
            CallGridVouchers(false, _frmSearch.txtnam.Text, _frmSearch.txtky1.Text, _frmSearch.txtky2.Text, _frmSearch.txtBpTS.Text.Trim(), _frmSearch.GetFilter(), KindReport);
        }
        /// <summary>
        /// Refreshes tbDetail from the grid through DSCopyWithFilter, fills a single tbInfo row
        /// with the period and the column sums, previews the report file from rep_file, then calls
        /// ResetFilter on tbDetail.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oReport = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            decimal nguyen_gia = 0, gt_da_kh = 0, gt_cl = 0, gt_kh_ky = 0;
            DataSourceReport.Tables["tbInfo"].Rows.Clear();
            // With no rows, the sums stay 0 instead of being computed from an empty table.
            if (DataSourceReport.Tables["tbDetail"].Rows.Count > 0)
            {
                nguyen_gia = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(nguyen_gia)", ""));
                gt_da_kh = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_da_kh)", ""));
                gt_cl = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_cl)", ""));
                gt_kh_ky = Convert.ToDecimal(DataSourceReport.Tables["tbDetail"].Compute("Sum(gt_kh_ky)", ""));
            }
            // Single-character periods get a leading zero, so "3" becomes "03" while "12" stays as
            // it is; the values must follow tbInfo's column order.
            DataSourceReport.Tables["tbInfo"].Rows.Add(new object[] {
                _frmSearch.txtnam.Text,
                _frmSearch.txtky1.Text.Trim().Length==1? "0"+_frmSearch.txtky1.Text:_frmSearch.txtky1.Text, 
                _frmSearch.txtky2.Text.Trim().Length == 1 ? "0" + _frmSearch.txtky2.Text : _frmSearch.txtky2.Text,
                nguyen_gia,gt_kh_ky,  gt_da_kh,gt_cl});

            oReport.Preview(DataSourceReport);
            LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        /// <summary>
        /// Picks the V (M_LAN "V") or E field for style 1 or 2 and keeps the part before '|'; any
        /// other style gives an empty string.
        /// </summary>
        public static String GetTableShow(int KindReport)
        {
            String cols = String.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            cols = CommandInfo["Vbrowse1"].ToString().Split(new string[] { "|" }, StringSplitOptions.None)[0];
                            break;
                        case 2:
                            cols = CommandInfo["Vbrowse2"].ToString().Split(new string[] { "|" }, StringSplitOptions.None)[0];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            cols = CommandInfo["Ebrowse1"].ToString().Split(new string[] { "|" }, StringSplitOptions.None)[0];
                            break;
                        case 2:
                            cols = CommandInfo["Ebrowse2"].ToString().Split(new string[] { "|" }, StringSplitOptions.None)[0];
                            break;
                    }
                    break;
            }
            // Entries are ';'-separated. When kieu_xem is "2", an entry such as "nguyen_gia:120"
            // becomes "nguyen_gia:120:IV"; the match is on the untrimmed entry, so one with a
            // leading space is left as it is.
            if (kieu_xem == "2")
            {
                var sp = cols.Split(';');
                cols = string.Join(";", sp.Select(x =>
                {
                    if (x.StartsWith("nguyen_gia:") || x.StartsWith("gt_da_kh:") || x.StartsWith("gt_cl:"))
                        return x.Trim() + ":IV";
                    return x;
                }).ToArray());
            }
            return cols;
        }
        /// <summary>
        /// Same selection as GetTableShow, but it takes the part after '|' for the F5 detail window
        /// and adds no ":IV" suffixes.
        /// </summary>
        public static String GetTableDetailShow(int KindReport)
        {
            String cols = String.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            cols = CommandInfo["Vbrowse1"].ToString().Split(new string[] { "|" }, StringSplitOptions.None)[1];
                            break;
                        case 2:
                            cols = CommandInfo["Vbrowse2"].ToString().Split(new string[] { "|" }, StringSplitOptions.None)[1];
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            cols = CommandInfo["Ebrowse1"].ToString().Split(new string[] { "|" }, StringSplitOptions.None)[1];
                            break;
                        case 2:
                            cols = CommandInfo["Ebrowse2"].ToString().Split(new string[] { "|" }, StringSplitOptions.None)[1];
                            break;
                    }
                    break;
            }
            return cols;
        }

    }
}

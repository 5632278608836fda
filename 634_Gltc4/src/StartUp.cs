/*
 * Runs a report in three steps. A filter dialog collects a date range, a unit prefix and a report
 * form. The stored procedure named in the menu's command row is run with those values. Its first
 * result table is shown in a browse grid sorted by stt and ma_so. The grid's field lists come from
 * the command row's '|'-separated browse strings, picked by language and by the chosen form. On
 * that grid, F5 opens a list of ct00 entries for the active row's accounts, F7 previews the
 * report, and Ctrl+R reruns the stored-procedure command and rebinds the grid. Show fills the
 * shared fields (data set, command, filter and info tables) before it hooks these handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using System.Data;
using System.Data.SqlClient;
using SmReport;
using Gltc4;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Helpers;
using Infragistics.Windows.DataPresenter.Commanding;
using Infragistics.Windows.Controls;
using static JalroTra.XmlEditor;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter.Events;
using System.Linq;
using Infragistics.Windows.Data;
using Infragistics.Windows.Data.ValueEditors;


namespace Gltc4
{
    /// <summary>
    /// Run reaches Show once per instance. A second Show on the same instance would add dtFilter's
    /// columns again, which throws DuplicateNameException.
    /// </summary>
    public class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Accounting currency code used in ReportTypeCaption. It starts as VND and is replaced by
        /// the M_MA_NT0 option when Show runs.
        /// </summary>
        static public string M_ma_nt0 = "VND";	// Ma ngoai te ke toan
        /// <summary>
        /// Unit-code prefix from the dialog. Both the stored procedure and the F5 query match
        /// ma_dvcs against it plus '%', so an empty value matches every unit.
        /// </summary>
        static string _ma_dvcs = "";

        #region Private properties

        /// <summary>
        /// After Show, table 0 holds the report rows and table 1 is dtFilter. Ctrl+R keeps this
        /// order when it swaps in a new result.
        /// </summary>
        private DataSet dsGltc4;
        private DataRow drCommandInfo;
        private FormBrowse oBrowse;
        private DataTable dtInfo;
        private DataTable dtFilter = new DataTable("Filter");
        private DataTable dtGltc4;

        /// <summary>
        /// Kept so Ctrl+R can execute the same command with the same parameter values.
        /// </summary>
        private SqlCommand cmdQuery;
        /// <summary>
        /// The chosen browse string split on '|'. Index 0 is the main grid's field list, 2 the F5
        /// detail field list and 3 TemplateFields.
        /// </summary>
        private String[] sFieldArrays;

        private bool bLuy_ke = false;
        private bool bIsShowAll = false;
        /// <summary>
        /// Report form from the dialog: 0 selects the browse1 layout, any other value selects
        /// browse2.
        /// </summary>
        static int mau = 0;

        private DateTime _ngay_ct1;
        private DateTime _ngay_ct2;
        private DateTime _ngay_ct3;
        private DateTime _ngay_ct4;
        private string sIp_gia;
        private string sIp_gia_nt;
        private string sIp_tien;
        private string sIp_tien_nt;
        private string sIp_sl;
        private string sNum_separator;

        static public DateTime M_ngay_ct0;

        private string sTong_ts = "270";
        private string sTong_nv = "440";

        /// <summary>
        /// Taken from the first browse string for the current language, before the dialog opens and
        /// so before the report form is known.
        /// </summary>
        static public string TemplateFields = "";

        #endregion

        #region Overrides

        /// <summary>
        /// Stores the namespace in the shared base before the menu's report is shown.
        /// </summary>
        public override void Run()
        {
            StartupBase.Namespace = "Gltc4";
            this.Show(StartupBase.Menu_Id);
        }

        #endregion

        /// <param name="id">Id menu</param>
        private void Show(string id)
        {
            // The menu's command row supplies the titles, browse strings, stored-procedure name
            // and report file used by every later step.
            drCommandInfo = SysFunc.GetCommandInfo(StartupBase.SysObj, id);
            M_ma_nt0 = (string)StartupBase.SysObj.GetOption("M_MA_NT0");
            string M_TEN_GD = StartupBase.SysObj.GetOption("M_TEN_GD").ToString();
            string M_TEN_KTT = StartupBase.SysObj.GetOption("M_TEN_KTT").ToString();

            // With no command row the method returns before creating any window, though the
            // options above have already been read.
            if (drCommandInfo == null || drCommandInfo.ItemArray.Length == 0) return;

            // Errors in this block are swallowed, so a failed read or cast leaves that field and
            // every later field in the block unset.
            try
            {
                sNum_separator = (string)StartupBase.SysObj.GetOption("M_NUM_SEPARATOR");
                sIp_gia = (string)StartupBase.SysObj.GetOption("M_IP_GIA");
                sIp_gia_nt = (string)StartupBase.SysObj.GetOption("M_IP_GIA_NT");
                sIp_tien = (string)StartupBase.SysObj.GetOption("M_IP_TIEN");
                sIp_tien_nt = (string)StartupBase.SysObj.GetOption("M_IP_TIEN_NT");
                sIp_sl = (string)StartupBase.SysObj.GetOption("M_IP_SL");
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");


            }
            catch (Exception) { }
            //---- Info -----------------------------
            dtInfo = new DataTable("tblInfo");
            // Header table for the printed report; F7 copies it as the first table of the preview
            // data set.
            dtInfo.Columns.Add(new DataColumn("ngay_ct1", typeof(DateTime)));
            dtInfo.Columns.Add(new DataColumn("ngay_ct2", typeof(DateTime)));
            dtInfo.Columns.Add("ten_gd");
            dtInfo.Columns.Add("ten_ktt");

            //---- Filter ---------------------------
            dtFilter.Columns.AddRange(new DataColumn[]
            {
              new DataColumn("ngay_ct1", typeof(DateTime)),
              new DataColumn("ngay_ct2", typeof(DateTime)),
            });

            dtFilter.Columns.AddRange(new DataColumn[]
            {
               new DataColumn("ngay_ct3", typeof(DateTime)),
               new DataColumn("ngay_ct4", typeof(DateTime)),
            });

            //---
            dtFilter.Columns.AddRange(new DataColumn[]
            {
                new DataColumn("luy_ke", typeof(bool)),
            });

            // mau_bc and chon_mau are seeded by the Rows.Add below.
            dtFilter.Columns.AddRange(new DataColumn[]
            {
                new DataColumn("mau_bc", typeof(int)),
            });

            dtFilter.Columns.AddRange(new DataColumn[]
            {
                new DataColumn("chon_mau", typeof(String)),
            });

            // Values follow column order. Both date fields still hold DateTime.MinValue here,
            // since nothing has assigned them yet. The remaining values are ngay_ct3 and ngay_ct4
            // null, luy_ke false, mau_bc 1 and chon_mau 'Gltc4'.
            dtFilter.Rows.Add(_ngay_ct1, _ngay_ct2, null, null,
                                false, 1, "Gltc4");

            // M_LAN 'V' picks the V-prefixed layouts; any other value picks the E-prefixed ones.
            if (M_LAN == "V")
                sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());

            // The browse string needs at least four '|' segments for this index.
            TemplateFields = sFieldArrays[3];

            // Binding the dialog to dtFilter lets its controls edit the seed row, which is later
            // read for @Mau.
            Gltc4Loc frmPopup = new Gltc4Loc();
            frmPopup.DisplayLanguage = StartupBase.M_LAN;
            frmPopup.DataContext = dtFilter;
            frmPopup.BindingSysObj = StartupBase.SysObj;
            frmPopup.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString());
            SysFunc.LoadIcon(frmPopup);

            if (M_LAN != "V")
                frmPopup.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString());

            // Hiển thị cửa sổ ho vào ...
            try
            {
                // Cancelling the popup ends the application, unless it is hosted in the ZalnoVel
                // process.
                if (!(bool)frmPopup.ShowDialog())
                {
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) App.Current.Shutdown(0);
                    return;
                }
            }
            catch (Exception e1)
            {
                // An exception from the dialog is only shown. Execution then goes on to read the
                // dialog's values.
                MessageBox.Show(e1.Message);
            }

            // Lấy thông số
            _ngay_ct1 = DateTime.Parse(frmPopup.M_NGAY_CT1.ToString());
            // Each date goes through its text form and back through DateTime.Parse, so that text
            // must parse under the current culture.
            _ngay_ct2 = DateTime.Parse(frmPopup.M_NGAY_CT2.ToString());
            _ma_dvcs = frmPopup.txtma_dvcs.Text.Trim();

            //=======================================================
            // Nạp lệnh
            //=======================================================
            cmdQuery = new SqlCommand(drCommandInfo["store_proc"].ToString());
            // Parameter names here must match those the stored procedure declares.
            cmdQuery.CommandType = CommandType.StoredProcedure;

            cmdQuery.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1;
            cmdQuery.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2;
            // The trailing '%' turns the unit code into a prefix: 'A1' becomes 'A1%', and an empty
            // code becomes '%'.
            cmdQuery.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";
            cmdQuery.Parameters.Add("@Mau", SqlDbType.VarChar).Value = dtFilter.Rows[0]["chon_mau"].ToString().Trim();

            // @Advance is added only for a non-empty filter that has no '1=1'; otherwise the
            // procedure receives no such parameter.
            if (frmPopup.AdvanceFilter != null && frmPopup.AdvanceFilter.Length > 0 && frmPopup.AdvanceFilter.IndexOf("1=1") == -1)
                cmdQuery.Parameters.Add("@Advance", SqlDbType.VarChar).Value = frmPopup.AdvanceFilter;

            //=======================================================
            // Tạo DataSet dsGltc4 gắn giá trị chi tiết
            //=======================================================
            dsGltc4 = StartupBase.SysObj.ExcuteReader(cmdQuery);

            // An empty result ends the application the same way a cancelled dialog does, except
            // inside ZalnoVel.
            if (dsGltc4 == null || dsGltc4.Tables.Count == 0)
            {
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) App.Current.Shutdown(0);
                return;
            }

            dtGltc4 = dsGltc4.Tables[0];

            // DataSet.Tables.Add requires that dtFilter belong to no other data set. It becomes
            // table 1 here.
            dsGltc4.Tables.Add(dtFilter);

            // One header row: the chosen period plus the two names read from options.
            dtInfo.Rows.Add(_ngay_ct1, _ngay_ct2, M_TEN_GD, M_TEN_KTT);

            // The browse layout is chosen again after the dialog, so the grid follows the user's
            // form rather than the browse1 default used for TemplateFields.
            mau = (int)frmPopup.M_MAU_BC_NT;
            if (M_LAN == "V")
                if (mau == 0)
                    sFieldArrays = drCommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = drCommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (mau == 0)
                sFieldArrays = drCommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = drCommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());


            string filterString = sFieldArrays[0];

            System.Diagnostics.Debug.WriteLine(filterString);

            // Verify only writes debug messages; missing columns do not stop the grid from
            // opening.
            Verify(dtGltc4, filterString);

            // Rows show ordered by stt, then ma_so, whatever order the procedure returns.
            dtGltc4.DefaultView.Sort = "stt, ma_so";

            oBrowse = new FormBrowse(StartupBase.SysObj, dtGltc4.DefaultView, filterString);
            // Bold styling is attached once the grid first loads.
            oBrowse.DataGrid.Loaded += new RoutedEventHandler(DataGrid_Loaded);

            oBrowse.F5 += new FormBrowse.GridKeyUp_F5(_browser_F5);
            oBrowse.F7 += new FormBrowse.GridKeyUp_F7(_browser_F7);
            oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

            // Hiển thị cửa sổ ho vào ...
            SysFunc.LoadIcon(oBrowse.frmBrw);
            oBrowse.frmBrw.DisplayLanguage = StartupBase.M_LAN;
            // Esc closes the browse window.
            oBrowse.frmBrw.EscToClose = true;

            oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title"].ToString().Trim());
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(drCommandInfo["Title2"].ToString().Trim());

            oBrowse.frmBrw.LanguageID = "Gltc4Browse";

            // Modal call: Show, and then App's startup handler, returns only after the user closes
            // this window.
            oBrowse.ShowDialog();
        }

        /// <summary>
        /// Attaches a handler that sets each visible row's font weight from its bold column, then
        /// detaches itself.
        /// </summary>
        void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (BasicGridView)sender;
            // Presenters exist only for records realized in view, so the weight is reapplied each
            // time the visible set changes. Records without a presenter are skipped until they
            // come into view.
            grid.RecordsInViewChanged += new EventHandler<RecordsInViewChangedEventArgs>((s, args) =>
            {
                for (int i = 0; i < grid.Records.Count; i++)
                {
                    var record = grid.Records[i] as DataRecord;
                    if (record != null)
                    {
                        var pres = RecordPresenter.FromRecord(record);
                        if (pres != null && record.RecordType == RecordType.DataRecord)
                        {
                            if ((record.DataItem as DataRowView)["bold"].ToString().Equals("1"))
                            {
                                pres.FontWeight = FontWeights.Bold;
                            }
                            else
                            {
                                // Resets a presenter that an earlier pass made bold.
                                pres.FontWeight = FontWeights.Normal;
                            }
                        }
                    }
                }
            });

            // Removing with a new delegate works because delegates compare equal by target and
            // method. A later Loaded therefore cannot add a second RecordsInViewChanged handler.
            grid.Loaded -= new RoutedEventHandler(DataGrid_Loaded);
        }

        /// <summary>
        /// Splits the list on ';' and takes the text before ':' as the column name. For example,
        /// 'stt:40;ma_so:60' checks columns stt and ma_so.
        /// </summary>
        private void Verify(DataTable data, String fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return;

            if (fieldList == null || fieldList.Length == 0)
                return;

            DataColumnCollection cols = data.Columns;
            String[] sFields = fieldList.Split(";".ToCharArray());
            String[] fList;
            foreach (String sField in sFields)
            {
                fList = sField.Split(":".ToCharArray());
                if (!cols.Contains(fList[0]))
                    System.Diagnostics.Debug.WriteLine(String.Format("Column {0} is invalid.", fList[0]));
            }
        }

        /// <summary>
        /// Reruns cmdQuery with its original parameters and swaps the new tables into the open
        /// grid, keeping the active row position.
        /// </summary>
        void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            DataSet ds = StartupBase.SysObj.ExcuteReader(cmdQuery);
            // If either data set is missing, the grid keeps its old rows.
            if (dsGltc4 == null || ds == null)
                return;

            String sFilter = dtGltc4.DefaultView.RowFilter;
            DataRecord r = oBrowse.ActiveRecord;
            int index = 0;
            if (r != null)
                index = r.Index;

            DataTable dtTmp;
            // Tables past the count of the new result are moved across so the filter table stays
            // with the data set; removing at i shifts later tables down, so i is not advanced.
            for (int i = ds.Tables.Count; i < dsGltc4.Tables.Count; )
            {
                dtTmp = dsGltc4.Tables[i];
                // A DataTable can belong to only one DataSet, so each table is removed from the
                // old set before it is added to the new one.
                dsGltc4.Tables.RemoveAt(i);
                ds.Tables.Add(dtTmp);
            }

            dsGltc4 = ds;
            // table 0 of the new set becomes the rows that F7 and the next Ctrl+R read.
            dtGltc4 = dsGltc4.Tables[0];

            oBrowse.DataGrid.DataSource = dtGltc4.DefaultView;

            // Summary definitions are cleared, then rebuilt by UpdateSumaryFields for the new
            // rows.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();

            // The saved index is restored only if it is within the new row count; index 12 with 10
            // rows is not restored.
            if (index < oBrowse.DataGrid.Records.Count && oBrowse.DataGrid.Records.Count > 0)
                oBrowse.DataGrid.ActiveRecord = oBrowse.DataGrid.Records[index];
        }

        private static string LikeAny(SqlCommand cmd, string column, string values, string prefix)
        {
            string[] parts = values.Split(',');
            List<string> conds = new List<string>();
            for (int i = 0; i < parts.Length; i++)
            {
                string name = "@" + prefix + i;
                cmd.Parameters.Add(name, SqlDbType.VarChar).Value = parts[i] + "%";
                conds.Add(column + " LIKE " + name);
            }
            return string.Join(" OR ", conds.ToArray());
        }

        /// <summary>
        /// Lists the ct00 entries behind the active report row, filtered by its debit and credit
        /// account prefixes.
        /// </summary>
        void _browser_F5(object sender, EventArgs e)
        {
            if (this.oBrowse.ActiveRecord == null)
                return;

            CellCollection cells = this.oBrowse.ActiveRecord.Cells;
            // Rows with a cach_tinh value, and rows of kind 2, have no entries to list.
            if (cells["cach_tinh"].Value.ToString().Trim().Length > 0)
                return;

            if (cells["kind"].Value.ToString().Trim() == "2")
                return;

            // Spaces are removed so '511, 512' reaches LikeAny as '511,512'.
            String sTk_no = cells["tk_no"].Value.ToString().Trim().Replace(" ", "");
            String sTk_co = cells["tk_co"].Value.ToString().Trim().Replace(" ", "");

            // The unboxing cast requires a decimal value in giam_tru.
            decimal giam_tru = (decimal)cells["giam_tru"].Value;

            // Result-account prefix excluded as a contra account when giam_tru is 1.
            String sTk_kq = StartupBase.SysObj.GetOption("M_TK_KQKD").ToString().Trim();
            String M_cond = "";

            SqlCommand cmd = new SqlCommand();

            // With debit accounts, the base condition is nonzero debits on those accounts. For
            // example, tk_no '131' gives ' (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt) != 0 AND (ct00.tk
            // LIKE @Tk_no0))'.
            if (sTk_no.Length > 0)
            {
                M_cond = " (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt) != 0";
                M_cond = M_cond + " AND (" + LikeAny(cmd, "ct00.tk", sTk_no, "Tk_no") + "))";
                // Both accounts set narrows the debits to contra accounts matching tk_co.
                if (sTk_co.Length > 0)
                    M_cond = " AND " + M_cond + " AND (" + LikeAny(cmd, "ct00.tk_du", sTk_co, "Tk_co") + ")";
                else if (giam_tru == 1)
                {
                    // giam_tru 1 also includes credits on the same accounts whose contra account
                    // is not the result account. Both alternatives are wrapped in one
                    // parenthesised OR.
                    M_cond = " AND (" + M_cond + " OR (ABS(ct00.ps_co) + ABS(ct00.ps_co_nt) != 0";
                    M_cond = M_cond + " AND (" + LikeAny(cmd, "ct00.tk", sTk_no, "Tk_no_gt") + ")";
                    M_cond = M_cond + " AND (ct00.tk_du NOT LIKE @Tk_kq)))";
                    cmd.Parameters.Add("@Tk_kq", SqlDbType.VarChar).Value = sTk_kq + "%";
                }
                else
                    M_cond = " AND " + M_cond;
            }
            else
            {
                // With no debit account, the credit side on tk_co is used instead, mirroring the
                // branch above.
                M_cond = "(ABS(ct00.ps_co) + ABS(ct00.ps_co_nt) != 0";
                M_cond = M_cond + " AND (" + LikeAny(cmd, "ct00.tk", sTk_co, "Tk_co") + "))";
                if (giam_tru == 1)
                {
                    M_cond = " AND (" + M_cond + " OR (ABS(ct00.ps_no) + ABS(ct00.ps_no_nt) != 0";
                    M_cond = M_cond + " AND (" + LikeAny(cmd, "ct00.tk", sTk_co, "Tk_co_gt") + ")";
                    M_cond = M_cond + " AND (ct00.tk_du NOT LIKE @Tk_kq)))";
                    cmd.Parameters.Add("@Tk_kq", SqlDbType.VarChar).Value = sTk_kq + "%";
                }
                else
                    M_cond = " AND " + M_cond;
            }

            // M_cond starts with ' AND ' in every branch, so it appends straight after the date
            // condition.
            cmd.CommandText = "SELECT ct00.* , dmct.ma_ct_in AS ma_ct0, dmkh.ten_kh, dmkh.ten_kh2 " +
                              " FROM ct00 INNER JOIN dmct ON ct00.ma_ct = dmct.ma_ct LEFT JOIN dmkh ON ct00.ma_kh = dmkh.ma_kh" +
                " WHERE ngay_ct BETWEEN @Ngay_ct1 AND @Ngay_ct2" + M_cond +
                " AND ma_dvcs LIKE @Ma_dvcs " +
                " ORDER BY ngay_ct, dmct.stt_ct_nkc, so_ct";
            // .Date drops any time part from the chosen dates.
            cmd.Parameters.Add("@Ngay_ct1", SqlDbType.SmallDateTime).Value = _ngay_ct1.Date;
            cmd.Parameters.Add("@Ngay_ct2", SqlDbType.SmallDateTime).Value = _ngay_ct2.Date;
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = _ma_dvcs + "%";

            System.Diagnostics.Debug.WriteLine(cmd.CommandText);

            DataSet dsDinh_khoan = StartupBase.SysObj.ExcuteReader(cmd);

            String filterString = sFieldArrays[2];

            Verify(dsDinh_khoan.Tables[0], filterString);

            // This local oBrowse hides the field, so the main browse window stays bound to the
            // report rows.
            FormBrowse oBrowse = new FormBrowse(StartupBase.SysObj, dsDinh_khoan.Tables[0].DefaultView, filterString);

            SysFunc.LoadIcon(oBrowse.frmBrw);

            //=======================================================
            // (Tổng phát sinh trong kỳ:)
            //=======================================================
            oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết các tài khoản: " +
                sTk_no + (sTk_no != "" && sTk_co != "" ? "," : "") + sTk_co);

            // Both sides are joined with a comma only when both are present: '131' and '511' give
            // '131,511'.
            if (M_LAN != "V")
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Detail of account: " +
                    sTk_no + (sTk_no != "" && sTk_co != "" ? "," : "") + sTk_co);

            DataTable dtInfoTmp = dsGltc4.Tables[1];

            // Adds a fixed label, not a computed sum, under the dien_giai column.
            oBrowse.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition()
            {
                Calculator = new ValueSummaryCalculator()
                {
                    Value = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total:",
                },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai",
            });

            oBrowse.frmBrw.LanguageID = "Gltc4Detail";
            oBrowse.ShowDialog();

        }

        #region "Hàm"

        /// <summary>
        /// Previews the rep_file report with dtInfo as table 0 and the rows marked in_ck = 1 as
        /// 'Table'.
        /// </summary>
        void _browser_F7(object sender, EventArgs e)
        {
            ReportManager viewer = new ReportManager(StartupBase.SysObj, drCommandInfo["rep_file"].ToString());

            String sFilter = dtGltc4.DefaultView.RowFilter;
            DataSet dsTmp = new DataSet();
            dsTmp.Tables.Add(dtInfo.Copy());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsGltc4, "Table");
            DataRow[] printRows = dtGltc4.Select("in_ck = 1");
            // CopyToDataTable throws on an empty sequence, so an empty clone keeps the schema when
            // no row is marked.
            dsTmp.Tables.Add(printRows.Length > 0 ? printRows.CopyToDataTable() : dtGltc4.Clone());
            // Renamed to match the 'Table' name also passed to DSCopyWithFilter.
            dsTmp.Tables[1].TableName = "Table";

            viewer.Preview(dsTmp);
        }

        /// <summary>
        /// Each caption property returns Vietnamese text when M_LAN is 'V' and English text
        /// otherwise.
        /// </summary>
        static public string FcCaption
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                    return "Ngoại tệ";
                return "Fc";
            }
        }

        /// <summary>
        /// Reads M_ma_nt0, so after Show it names the currency from the M_MA_NT0 option.
        /// </summary>
        static public string ReportTypeCaption
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                    return "Mẫu " + M_ma_nt0 + "/Ngoại tệ";
                return "Report form " + M_ma_nt0 + "/Fc";
            }
        }

        static public string Bu_tru0
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                    return "Không";
                return "No";
            }
        }

        static public string Bu_tru1
        {
            get
            {
                if (StartupBase.M_LAN == "V")
                    return "Có";
                return "Yes";
            }
        }

        #endregion

        #region Styles

        /// <summary>
        /// Maps a kind value to true unless its trimmed text is '2'; null and DBNull give false.
        /// </summary>
        [ValueConversion(typeof(string), typeof(bool))]
        private class KindConvrter : IValueConverter
        {
            #region IValueConverter Members

            public object Convert(object value,
                   Type targetType,
                   object parameter,
                   System.Globalization.CultureInfo culture)
            {
                if (value == null || value is DBNull)
                    return false;

                return value.ToString().Trim() != "2";
            }

            public object ConvertBack(object value,
                   Type targetType,
                   object parameter,
                   System.Globalization.CultureInfo culture)
            {
                // A null or DBNull value converts back to "0".
                if (value == null || value is DBNull)
                    return "0";

                return value.ToString();
            }

            #endregion
        }

        /// <summary>
        /// Climbs the visual tree and returns the first Window found, the object itself if it is
        /// one, or null at the root.
        /// </summary>
        static public DependencyObject GetParent(DependencyObject obj)
        {
            if (obj == null)
                return null;
            if (obj is Window)
                return obj;

            return GetParent(VisualTreeHelper.GetParent(obj));
        }

        /// <summary>
        /// Depth-first search: each child is checked, then its own subtree, before the next
        /// sibling. Returns the first match of type T, or null.
        /// </summary>
        static public T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;

            T childObject = null;

            int numberChildren = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numberChildren; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T childType = child as T;

                if (childType == null)
                {
                    childObject = FindChild<T>(child);

                    if (childObject != null)
                        break;
                }
                else
                {
                    childObject = (T)child;
                    break;
                }
            }
            return childObject;
        }
        #endregion

    }
}

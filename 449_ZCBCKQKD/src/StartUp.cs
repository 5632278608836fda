/*
 * Runs a report module. Run loads the menu's command row and currency options, then blocks on the
 * FrmLoc search dialog. CallGridVouchers executes the command's stored procedure with dates,
 * project, unit and filter values, and shows the rows in a FormBrowse grid. The first call builds
 * the SqlCommand and grid and attaches the F7, CTRL_R, CTRL_L and F5 handlers. Later calls reuse
 * that command and grid, only swapping parameter values, data and layout. All of this runs through
 * shared static fields, so CommandInfo must be loaded by Run, and a first-load call must come
 * before any refresh.
 */
using System;
using System.Windows;
using SmErrorLib;
using LorlaNor;
using JalroTra;
using System.Windows.Input;
using System.Data;
using System.Net.Mail;
using System.Collections.Generic;
using System.Linq;
using LorlaNor.SM.FormBrowse;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using SmReport;

namespace ZCBCKQKD
{
    class StartUp : StartupBase
    {   

        /// <summary>
        /// Result of the main procedure: table 0 holds the detail rows and table 1 the field
        /// definitions that GetTableShow turns into columns.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        private static FrmLoc _frmSearch;
        private static FormBrowse oBrowse;
        public static DataRow CommandInfo;
        /// <summary>
        /// Created by the first-load call and reused with new parameter values on every refresh.
        /// </summary>
        private static SqlCommand cmd;

        public static string M_IP_TIEN, M_IP_TIEN_NT;
        /// <summary>
        /// Set to -1 at the start of every CallGridVouchers; SapXepFrm reads and writes it.
        /// </summary>
        public static int sapxep;

        /// <summary>
        /// A browse string split on '|': part 0 is the column spec GetTableShow expands, part 1
        /// becomes TemplateFields, and part 2 is the field list of the F5 detail grid.
        /// </summary>
        private static string[] sFieldArrays;
        private static FormBrowse.GridKeyUp_F5 _browser_F5;

        /// <summary>
        /// 0 selects the browse1 column set and any other value browse2; it is also passed to
        /// ReportManager.
        /// </summary>
        private static int KindStyleReport = -1;
        private static string filter_ = "";
        public static DataTable tbDetail = new DataTable();
        public static string TemplateFields = "";
        public static string M_MAU_TT_QD = string.Empty;

        public static string Mau = "";

        /// <summary>
        /// Loads the menu's command row and the currency options, then blocks on the search dialog.
        /// When hosted by ZalnoVel the application keeps running; otherwise it shuts down after
        /// the dialog closes.
        /// </summary>
        public override void Run()
        {
            Namespace = "ZCBCKQKD";
            try
            {
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(145, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                        Application.Current.Shutdown();
                    return;
                }

                // Language "V" reads Vbrowse1 and anything else Ebrowse1; the string needs at
                // least two '|' parts, or indexing throws into the catch below.
                if (M_LAN == "V") 
                    sFieldArrays = CommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = CommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                TemplateFields = sFieldArrays[1];

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();

                M_MAU_TT_QD = SysObj.GetOption("M_MAU_TT_QD").ToString();

                _frmSearch = new FrmLoc();
                // The title comes from bar or bar2 depending on the language and is passed through
                // Cat_Dau.
                _frmSearch.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                // Blocks until the search dialog closes; on first load CallGridVouchers closes it
                // after the grid dialog ends.
                _frmSearch.ShowDialog();

                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, string ma_vv, string ma_dvcs, string filter, int KindReport)
        {
            try
            {
                sapxep = -1;

                filter_ = filter;
                KindStyleReport = KindReport;

                if (isFirstLoad)
                {
                    // An empty start or end value becomes ""; otherwise the value must be a
                    // DateTime and becomes an eight-digit yyyyMMdd string, kept for the F5 detail
                    // query.
                    _ngay_ct1 = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    _ngay_ct2 = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);

                    cmd = new SqlCommand();
                    // Only the first '|'-separated name in store_proc is executed; the filter
                    // values go in as parameters.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Mau, @TuNgay, @DenNgay, @ma_vv,  @ma_dvcs, @filter";
                    cmd.Parameters.Add("@Mau", System.Data.SqlDbType.NVarChar).Value = Mau;
                    cmd.Parameters.Add("@TuNgay", System.Data.SqlDbType.VarChar).Value = _ngay_ct1;
                    cmd.Parameters.Add("@DenNgay", System.Data.SqlDbType.VarChar).Value = _ngay_ct2;
                    cmd.Parameters.Add("@Ma_vv", System.Data.SqlDbType.NVarChar).Value = ma_vv;
                    cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.NVarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@filter", System.Data.SqlDbType.NVarChar).Value = filter;

                    dsReport = Sql.ExcuteReader(cmd);
                    dsReport.Tables[0].TableName = "tbDetail";
                    // The copy is detached from dsReport, so the grid's table is not affected when
                    // dsReport's tables are cleared on refresh.
                    tbDetail = dsReport.Tables[0].Copy();

                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, GetTableShow());
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                    // The result grid is read-only.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                }
                else
                {
                    _ngay_ct1 = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    _ngay_ct2 = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    // Values are swapped in place on the command built at first load, so these
                    // names must match the ones added there.
                    cmd.Parameters["@Mau"].Value = Mau;
                    cmd.Parameters["@TuNgay"].Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters["@DenNgay"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters["@Ma_vv"].Value = ma_vv;
                    cmd.Parameters["@ma_dvcs"].Value = ma_dvcs;
                    cmd.Parameters["@filter"].Value = filter;

                    dsReport.Tables.Clear();
                    dsReport = Sql.ExcuteReader(cmd);
                    dsReport.Tables[0].TableName = "tbDetail";
                    tbDetail = dsReport.Tables[0].Copy();
                    string fieldList = GetTableShow();

                    // The layout is rebuilt from a fresh field list, because KindStyleReport and
                    // the rows of table 1 can change which columns exist.
                    oBrowse.DataGrid.FieldLayouts.Clear();
                    FieldLayout fNew = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fieldList, tbDetail);
                    oBrowse.DataGrid.FieldLayouts.Add(fNew);

                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fieldList);
                    oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                    // Summaries are cleared before UpdateSumaryFields builds them again from the
                    // new sum field list.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                // Only the first load shows the grid, blocking until it closes; closing the search
                // form afterwards lets Run's ShowDialog return.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "ZCBCKQKD_1";
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex) { ErrorLog.CatchMessage(ex); }
        }

        /// <summary>
        /// Shows the search form again with its isFirstLoad flag cleared, so that form can refresh
        /// the grid that is already open.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            // Focus is queued at Background priority so it runs after the window has become
            // visible.
            _frmSearch.Dispatcher.BeginInvoke(new Action(() => { _frmSearch.TxtStartDateTime.Focus(); }),
                System.Windows.Threading.DispatcherPriority.Background);
            // Closing is cancelled and the window hidden instead, so the same search form stays
            // available for later reuse.
            _frmSearch.Closing += new System.ComponentModel.CancelEventHandler((ss, ee) =>
            {
                ee.Cancel = true;
                _frmSearch.Visibility = Visibility.Hidden;
            });
        }

        /// <summary>
        /// Returns 0 when the value is null or does not parse as a decimal.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal parsedValue;
            parsedValue = new decimal();
            if (value != null)
                decimal.TryParse(value.ToString(), out parsedValue);
            return parsedValue;
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            (sender as FormBrowse).frmBrw.Close();
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // The report kind comes from the combo value through Convert.ToInt16; the filter is
            // the one stored by the last call.
            int KindReport = Convert.ToInt16(_frmSearch.cbMauBaoCao2.Value);
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value, _frmSearch.txtMaDuAn.Text.Trim(), _frmSearch.txtMaDVCS.Text.Trim(), filter_, KindReport);

        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // The printable set holds tableInfo (the date range) and a copy of tbDetail; the
            // grid's filter is copied onto tbDetail for the preview and reset after it.
            DataSet printableData = new DataSet();
            printableData.Tables.Add(CreateTableInfo());
            printableData.Tables.Add(tbDetail.Copy());
            var rpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);

            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref printableData, "tbDetail");
            rpt.Preview(printableData);
            SysFunc.ResetFilter(ref printableData, "tbDetail");
        }

        /// <summary>
        /// Picks the browse string by language and KindStyleReport. Entries of part 0 that do not
        /// start with "{0}" pass through unchanged. An entry that does is replaced by one entry for
        /// each row of table 1 with a non-blank loai. For example, entry "{0}:100" with field_name
        /// "Tien_NT", chi_tieu "Total", a numeric field_type, kind 0 and language V gives
        /// "tien_nt:100:H=Total:IV:N1:I0".
        /// </summary>
        private static string GetTableShow()
        {
            if (M_LAN.Equals("V"))
                if (KindStyleReport == 0)
                    sFieldArrays = CommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                else
                    sFieldArrays = CommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
            else
                if (KindStyleReport == 0)
                sFieldArrays = CommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
            else
                sFieldArrays = CommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());

            string columnWidths = sFieldArrays[0];
            List<string> fields = new List<string>();
            string fieldstemp = "";
            columnWidths = string.Join(";", columnWidths.Split(';')
                   .Select(x =>
                   {
                       if (!x.StartsWith("{0}"))
                           return x;
                       // If no row of table 1 has a non-blank loai, the "{0}" entry becomes an
                       // empty string.
                       foreach (DataRow g in dsReport.Tables[1].Rows)
                       {
                           if (!g["loai"].ToString().Trim().Equals(""))
                           {
                               fieldstemp = "";
                               fieldstemp += $"{string.Format(x, g["field_name"].ToString().Trim().ToLower())}:H=";
                               if (StartUp.M_LAN == "V")
                                   fieldstemp += $"{g["chi_tieu"].ToString().Trim()}";
                               else
                                   fieldstemp += $"{g["chi_tieu2"].ToString().Trim()}";
                               //Hiển thị
                               if (KindStyleReport == 0)
                                   //nguyen te
                                   if (g["field_name"].ToString().Trim().ToLower().EndsWith("_nt"))
                                       fieldstemp += ":IV";
                               //dinh dang so
                               if (g["field_type"].ToString().Trim().ToLower().StartsWith("numeric")) {
                                   //dinh dang phan nguyen
                                   if (g["field_name"].ToString().Trim().ToLower().EndsWith("_nt"))
                                       fieldstemp += ":N1:I0";
                                   else
                                       fieldstemp += ":N0:I0";
                               }
                               fields.Add(fieldstemp);
                           }
                       }
                       return string.Join(";", fields.ToArray());
                   })
                   .ToArray());
            return columnWidths;
        }

        /// <summary>
        /// The single row's values come from the column defaults set before NewRow; both search
        /// dates must hold DateTime values, or the casts throw.
        /// </summary>
        public static DataTable CreateTableInfo()
        {
            DataTable dtInfo = new DataTable();
            dtInfo.TableName = "tableInfo";

            DataColumn col = new DataColumn("tu_ngay", typeof(DateTime));
            col.DefaultValue = (DateTime)_frmSearch.TxtStartDateTime.Value;
            dtInfo.Columns.Add(col);

            col = new DataColumn("den_ngay", typeof(DateTime));
            col.DefaultValue = (DateTime)_frmSearch.TxtEndDateTime.Value;
            dtInfo.Columns.Add(col);


            DataRow drAdd = dtInfo.NewRow();
            dtInfo.Rows.Add(drAdd);

            return dtInfo;
        }

        /// <summary>
        /// The date strings are set by CallGridVouchers, so the F5 detail uses the dates of the
        /// last main query, not whatever the search form shows now.
        /// </summary>
        private static string _ngay_ct1, _ngay_ct2, _ma_vv = "";
        /// <summary>
        /// Does nothing without an active record. Otherwise it runs the detail procedure for the
        /// row's ma_vv, using a local command and DataSet that hide the static ones.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null)
                return;

            CellCollection cell = oBrowse.ActiveRecord.Cells;
            DataRowView drView = oBrowse.ActiveRecord.DataItem as DataRowView;
            _ma_vv = drView["ma_vv"].ToString().Trim();
            string ac2 = "";
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "Exec ZCBCKQKD_Detail @Mau, @TuNgay, @DenNgay, @ma_vv,  @ma_dvcs";
            cmd.Parameters.Add("@Mau", System.Data.SqlDbType.NVarChar).Value = Mau;
            cmd.Parameters.Add("@TuNgay", System.Data.SqlDbType.VarChar).Value = _ngay_ct1;
            cmd.Parameters.Add("@DenNgay", System.Data.SqlDbType.VarChar).Value = _ngay_ct2;
            cmd.Parameters.Add("@Ma_vv", System.Data.SqlDbType.NVarChar).Value = _ma_vv;
            cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.NVarChar).Value = _frmSearch.txtMaDVCS.Text.Trim();
            DataSet dsReport = Sql.ExcuteReader(cmd);

            // Part 2 comes from whichever browse string GetTableShow loaded last.
            string fieldList = sFieldArrays[2];
            // Verify only writes debug messages; a missing column does not stop the grid from
            // opening.
            Verify(dsReport.Tables[0], fieldList);

            FormBrowse oBrws = new FormBrowse(SysObj, dsReport.Tables[0].DefaultView, fieldList);
            oBrws.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết dự án " + _ma_vv);
            if (M_LAN !="V")
                oBrws.frmBrw.Title = SysFunc.Cat_Dau("Detail of " + _ma_vv +" Project");
            // Adds a fixed label summary under the dien_giai field, in Vietnamese or English
            // depending on the language.
            oBrws.DataGrid.FieldLayouts[0].SummaryDefinitions.Add(new SummaryDefinition
            {
                Calculator = new ValueSummaryCalculator { Value = (M_LAN == "V") ? "Tổng phát sinh trong kỳ:" : "Total:" },
                Key = "tcPstk",
                StringFormat = "{0}",
                SourceFieldName = "dien_giai"
            });
            oBrws.frmBrw.LanguageID = "GltccvvDetail";
            oBrws.ShowDialog();

        }

        /// <summary>
        /// Each ';' entry is split on ':' and its first part is checked as a column name; for
        /// "ma_vv:100:H=x" it checks "ma_vv". Null or empty input makes it return without checking.
        /// </summary>
        private static void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0)
                return;

            if (fieldList == null || fieldList.Length == 0)
                return;

            DataColumnCollection col = data.Columns;

            string[] temp = fieldList.Split(";".ToCharArray());
            string[] item;

            foreach (var f in temp)
            {
                item = f.Split(":".ToCharArray());
                if (!col.Contains(item[0]))
                    Debug.WriteLine("Column " + item[0] + " is invalid.");
            }
        }

    }

}

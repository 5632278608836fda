/*
 * Produces a two-level report with a drill-down. Run reads options and the menu's command row,
 * then shows the filter dialog modally. CallGridReport runs the first procedure named in the
 * command's store_proc field and shows its second result table in a browse grid, keeping the first
 * table as the printed summary. The dates, condition and report kind are kept in static fields so
 * the grid's keys can reuse them: Ctrl+R reruns the query into the same grid, Ctrl+L reshows the
 * hidden filter form, F5 opens a per-item detail grid and F7 prints. CommandInfo must be set by
 * Run before any other member runs.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using SmReport;

namespace INTH7N
{
    /// <summary>
    /// All members are static, so the filter form, the main grid and the detail grid read and write
    /// one shared copy of the report state for the whole process.
    /// </summary>
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Command row for Menu_Id; its bar/bar2, store_proc, Vbrowse1/2, Ebrowse1/2 and rep_file
        /// columns drive titles, queries, grid columns and the printed layout. Null means no row
        /// was found for the menu, and Run then exits without showing anything.
        /// </summary>
        public static DataRow CommandInfo;
        /// <summary>
        /// Result of the main procedure, with table 0 renamed tbtong and table 1 tbDetail; Print
        /// changes it temporarily and restores it from a copy.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Set to 1 when CallGridReport gets kindReport true and to 2 otherwise, and -1 before the
        /// first call; it selects the column set in fieldShow and the layout passed to
        /// ReportManager.
        /// </summary>
        public static int kindStyleReport = -1;
        public static DataSet dsBieuDo = new DataSet();
        public static string Title = "";
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// Read in Run from the system options of the same names.
        /// </summary>
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_IP_GIA;
        public static string M_IP_GIA_NT;
        public static string M_ma_nt0;
        public static string TableList = "v_ct70";
        /// <summary>
        /// Command for the main query; the first load adds parameters to this instance, while each
        /// refresh replaces it with a new SqlCommand so the same parameter names are not added a
        /// second time.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Filter dialog shown by Run; Ctrl+L hides and reshows this same instance instead of
        /// creating a new one.
        /// </summary>
        private static FrmFilter _Form;
        /// <summary>
        /// Main grid, created on the first load and reused by every refresh.
        /// </summary>
        private static FormBrowse oBrowse;
        private static FormBrowse oBrowse_detail;
        public static string M_MA_DVCS = string.Empty;
        public static string Parameter = string.Empty;
        /// <summary>
        /// Last filter values given to CallGridReport; Ctrl+R replays them and the F5 detail query
        /// reuses them.
        /// </summary>
        public static string g_strCondition = string.Empty;
        public static string g_ngay_ct1, g_ngay_ct2, g_ngay_ct3, g_ngay_ct4;
        public static bool g_kindReport;
        /// <summary>
        /// The filter dialog is modal, so Environment.Exit is reached only after it closes, and it
        /// ends the process whether or not the menu was found.
        /// </summary>
        public override void Run()
        {
            Namespace = "INTH7N";
            #region ---- Khai báo tham số ----
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            // With no unit rows M_MA_DVCS stays empty; with several, only the first is used.
            if (SysObj.DmdvcsInfo.Rows.Count > 0)
            {
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0]["ma_dvcs"].ToString();
            }
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();
            #endregion
            #region ---- Lấy thông tin MenuID ----
            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            #endregion ---- Lấy thông tin MenuID ----
            if (CommandInfo != null)
            {
                // M_LAN "V" selects the bar column and any other language bar2.
                Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                _Form = new FrmFilter();
                SysFunc.LoadIcon(_Form);
                _Form.Title=Title;
                _Form.ShowDialog();
            }
            Environment.Exit(0);
        }


        #region ---- Create DataTable ----

        /// <summary>
        /// Builds a one-row table whose values all come from column defaults: the base currency
        /// code and the two dates as text. The dates are cast directly, so tu_ngay and den_ngay
        /// must hold DateTime values, and only the first ten characters of the culture-formatted
        /// string are kept, which is the date part when the culture prints a ten-character
        /// day/month/year date.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            var data = new DataTable();
            data.TableName = "TableInfo";

            var column = new DataColumn("M_ma_nt0", typeof(string)) { DefaultValue = M_ma_nt0 };
            data.Columns.Add(column);

            column = new DataColumn("ngay_ct1", typeof(string)) { DefaultValue = ((DateTime)tu_ngay).ToString().Substring(0, 10) };
            data.Columns.Add(column);

            column = new DataColumn("ngay_ct2", typeof(string)) { DefaultValue = ((DateTime)den_ngay).ToString().Substring(0, 10) };
            data.Columns.Add(column);

            // NewRow fills each column from its DefaultValue, so the single row carries the values
            // with no further assignment.
            DataRow dataRow = data.NewRow();
            data.Rows.Add(dataRow);
            return data;
        }
        #endregion ---- Create DataTable ----

        #region ---- CallReport ----
        /// <summary>
        /// Runs the main report. With isFirstLoad true it creates the grid and its key handlers and
        /// blocks in ShowDialog until the grid closes, then closes the filter form; with false it
        /// reruns the query into the existing grid, so oBrowse must already exist. The dates and
        /// strCondition are passed unchanged as varchar parameters.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, string ngay_ct1, string ngay_ct2, string ngay_ct3, string ngay_ct4, string strCondition, bool kindReport)
        {
            g_ngay_ct1 = ngay_ct1;
            g_ngay_ct2 = ngay_ct2;
            g_ngay_ct3 = ngay_ct3;
            g_ngay_ct4 = ngay_ct4;
            g_kindReport = kindReport;
            g_strCondition = strCondition;
            kindStyleReport = kindReport ? 1 : 2;

            if (isFirstLoad)
            {
                // store_proc holds two procedure names separated by '|': the part before it is the
                // main query and the part after it the F5 detail query. Only the name is
                // concatenated; the filter values go in as parameters.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct1, @ngay_ct2, @ngay_ct3, @ngay_ct4, @condition";

                cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = ngay_ct1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = ngay_ct2;
                cmd.Parameters.Add("@ngay_ct3", SqlDbType.VarChar).Value = ngay_ct3;
                cmd.Parameters.Add("@ngay_ct4", SqlDbType.VarChar).Value = ngay_ct4;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

                dsReport = SysObj.ExcuteReader(cmd);

                // The grid binds to a copy of table 1, so its sorting and filtering leave dsReport
                // itself untouched until Print rebuilds tbDetail from the grid.
                DataTable dtTemp = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                dtTemp.TableName = "tbDetail";
                oBrowse = new FormBrowse(SysObj, dtTemp.DefaultView, fieldShow(kindStyleReport, 0));
                // F7 prints, F5 drills down, Ctrl+R refreshes and Ctrl+L reopens the filter; F5 is
                // also caught through the window's PreviewKeyDown.
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            }
            else
            {
                // kindStyleReport was already updated above, so a refresh can switch between
                // column sets 1 and 2.
                var fieldShow0 = fieldShow(kindStyleReport, 0);

                dsReport.Tables.Clear();

                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct1, @ngay_ct2, @ngay_ct3, @ngay_ct4, @condition";

                cmd.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = ngay_ct1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = ngay_ct2;
                cmd.Parameters.Add("@ngay_ct3", SqlDbType.VarChar).Value = ngay_ct3;
                cmd.Parameters.Add("@ngay_ct4", SqlDbType.VarChar).Value = ngay_ct4;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

                dsReport = SysObj.ExcuteReader(cmd);
                dsReport = SysObj.ExcuteReader(cmd);

                DataTable dtTemp = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                dtTemp.TableName = "tbDetail";

                // The field layout is rebuilt from the new column list and table, because the
                // report kind, and so the columns, can differ from the previous run.
                oBrowse.DataGrid.FieldLayouts.Clear();
                var FLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fieldShow0, dtTemp);
                oBrowse.DataGrid.FieldLayouts.Add(FLayout);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fieldShow0);
                oBrowse.DataGrid.DataSource = dtTemp.DefaultView;
                // The old summary definitions are cleared before UpdateSumaryFields sets them up
                // for the new layout.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                oBrowse.UpdateSumaryFields();

                oBrowse.SetActiveRecord();
                (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = false;
            }

            // Only the first call opens the window; refreshes come from its key handlers while it
            // is already showing.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "INTH7N_1";
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.ShowDialog();
                _Form.Close();
            }
        }



        #region Events
        /// <summary>
        /// Refreshes using the values saved by the previous CallGridReport call.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridReport(false, g_ngay_ct1, g_ngay_ct2, g_ngay_ct3, g_ngay_ct4, g_strCondition, g_kindReport);
        }

        /// <summary>
        /// Sets isFirstLoad to false on the existing filter form and shows it again. Focus is
        /// deferred to Background priority so it runs after the window is visible, and the Closing
        /// handler cancels the close and only hides the form, so the same instance survives for the
        /// next Ctrl+L.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
                _Form.isFirstLoad = false;
                _Form.Visibility = Visibility.Visible;
                _Form.Dispatcher.BeginInvoke(new Action(() => { _Form.txtHDTuNgay.Focus(); }), System.Windows.Threading.DispatcherPriority.Background);
                _Form.Closing += (ss, ee) =>
                {
                    ee.Cancel = true;
                    _Form.Visibility = Visibility.Hidden;
                };
        }

        /// <summary>
        /// Reads the live keyboard state, so F5 is handled only while no Ctrl, Shift or Alt key is
        /// held.
        /// </summary>
        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord)
                {
                    return;
                }

                string ma_vt = string.Empty;
                string ten_vt = string.Empty;
                var dataRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                if (dataRecord == null)
                {
                    return;
                }
                if (dataRecord != null)
                {
                    ma_vt = dataRecord.Cells["ma_vt"].Value.ToString().Trim();
                    if (M_LAN.Equals("V"))
                    {
                        ten_vt = (dataRecord.DataItem as DataRowView)["ten_vt"].ToString().Trim();
                    }
                    else
                    {
                        ten_vt = (dataRecord.DataItem as DataRowView)["ten_vt2"].ToString().Trim();
                    }
                }
                DataSet dsReportDT = new DataSet();

                SqlCommand cmdDetail = new SqlCommand();
                // The name after '|' in store_proc is the detail procedure; a store_proc without
                // '|' makes this index throw, which lands in the catch below.
                cmdDetail.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @ngay_ct1, @ngay_ct2,@ngay_ct3, @ngay_ct4, @condition, @ma_vt";

                cmdDetail.Parameters.Add("@ngay_ct1", SqlDbType.VarChar).Value = g_ngay_ct1;
                cmdDetail.Parameters.Add("@ngay_ct2", SqlDbType.VarChar).Value = g_ngay_ct2;
                cmdDetail.Parameters.Add("@ngay_ct3", SqlDbType.VarChar).Value = g_ngay_ct3;
                cmdDetail.Parameters.Add("@ngay_ct4", SqlDbType.VarChar).Value = g_ngay_ct4;
                cmdDetail.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = g_strCondition;
                cmdDetail.Parameters.Add("@ma_vt", SqlDbType.VarChar, 50).Value = ma_vt.Trim();

                dsReportDT = SysObj.ExcuteReader(cmdDetail);
                // isDetail 1 takes the second segment of the browse setting, so the detail columns
                // differ from the main grid's.
                oBrowse_detail = new FormBrowse(SysObj, dsReportDT.Tables[0].DefaultView, fieldShow(kindStyleReport, 1));
                oBrowse_detail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                var tieuDe = "Chi tiet phat sinh cua: ";
                // The title prefix is Vietnamese by default and English only when M_LAN is "E".
                if (M_LAN.Equals("E")) tieuDe = "Details of: ";
                oBrowse_detail.frmBrw.Title = tieuDe + ma_vt + " - " + SysFunc.Cat_Dau(ten_vt.Trim());
                oBrowse_detail.frmBrw.LanguageID = "INTH7N_2";
                oBrowse_detail.ShowDialog();
            }
            catch (Exception exception)
            {
                ErrorLog.CatchMessage(exception);
            }
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        #endregion

        #region Function

        /// <summary>
        /// Copies dsReport, removes the row at index 1 of tbtong, replaces tbDetail with the grid's
        /// currently filtered rows, and previews it using the rep_file layout and kindStyleReport.
        /// The copy is then restored, so the next print or refresh starts from the full result.
        /// tbtong needs at least two rows, or RemoveAt throws.
        /// </summary>
        private static void Print()
        {
            DataSet dsReport_TEMP = new DataSet();
            dsReport_TEMP = dsReport.Copy();
            dsReport.Tables["tbtong"].Rows.RemoveAt(1);
            SmReport.ReportManager rpManager = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), kindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            rpManager.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
            dsReport.Clear();
            dsReport = dsReport_TEMP.Copy();
        }

        /// <summary>
        /// Picks the grid column list from CommandInfo. M_LAN "V" uses Vbrowse1/Vbrowse2 and any
        /// other language Ebrowse1/Ebrowse2; kindReport 1 or 2 picks the setting, and isDetail 0
        /// takes the segment before '|', any other value the one after. For example, kindReport 2
        /// and isDetail 1 under "V" return the second part of Vbrowse2. Any other kindReport
        /// returns the empty string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string fieldShow = string.Empty;
            string[] temp = new string[2];
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            temp = CommandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldShow = temp[0];
                            }
                            else
                            {
                                // A setting without '|' has one segment only, so asking for the
                                // detail part throws IndexOutOfRangeException.
                                fieldShow = temp[1];
                            }
                            break;

                        case 2:
                            temp = CommandInfo["Vbrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldShow = temp[0];
                            }
                            else
                            {
                                fieldShow = temp[1];
                            }
                            break;
                    }
                    break;

                default:
                    switch (kindReport)
                    {
                        case 1:
                            temp = CommandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldShow = temp[0];
                            }
                            else
                            {
                                fieldShow = temp[1];
                            }
                            break;

                        case 2:
                            temp = CommandInfo["Ebrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldShow = temp[0];
                            }
                            else
                            {
                                fieldShow = temp[1];
                            }
                            break;
                    }
                    break;
            }
            return fieldShow;
        }


        #region ---- private function ----

        /// <summary>
        /// Returns 0 for null and for text that decimal.TryParse rejects under the current culture,
        /// because TryParse sets the out value to zero on failure.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal dec = 0;
            if (value != null) decimal.TryParse(value.ToString(), out dec);
            return dec;
        }
        #endregion ---- private function ----

        #endregion

        #endregion
    }
}

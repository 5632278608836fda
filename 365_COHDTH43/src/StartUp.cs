/*
 * Runs a two-level order report in a WPF module. Run loads system options and the menu's command
 * row, then shows the filter form modally. CallGridReport runs the stored procedure named in that
 * row and shows its second result set in a browse grid. Later calls reuse the same static command
 * and grid. Keys on the grid open a per-row detail grid (F5), a print preview (F7), a rerun with
 * the saved filters (Ctrl+R), and the filter form again (Ctrl+L). All state is static, so Run must
 * fill commandInfo first, and a first-load call must come before any rerun, because a rerun looks
 * up parameters and the grid that only a first load creates.
 */
namespace COHDTH43
{
    using Infragistics.Windows.DataPresenter;
    using LorlaNor;
    using LorlaNor.SM.FormBrowse;
    using SmReport;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Windows;
    using System.Windows.Input;

    internal class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Holds the last result: table 0 renamed tbtong, table 1 renamed tbDetail, and a tableInfo
        /// heading table appended. F7 prints it, and F5 reads tbDetail by row position.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Date texts placed into the heading strings that CreateTableInfo builds.
        /// </summary>
        public static string hdTuNgay_ = "  -  -  ";
        public static string hdDenNgay_ = "  -  -  ";
        public static string ctTuNgay_ = "  -  -  ";
        public static string ctDenNgay_ = "  -  -  ";
        public static string tableList = "v_COHDTH43";
        /// <summary>
        /// oBrowse is the main grid, made once on first load. oBrowse_ct is a new detail grid made
        /// on each F5.
        /// </summary>
        public static FormBrowse oBrowse;
        public static FormBrowse oBrowse_ct;
        /// <summary>
        /// Created in Run. Ctrl+L shows it again, and Ctrl+R reads its report-style box and group
        /// values.
        /// </summary>
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Menu row that supplies store_proc, bar/bar2 titles, rep_file and the Vbrowse/Ebrowse
        /// column layouts.
        /// </summary>
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        public static DateTime M_NGAY_CT1;
        public static DateTime M_NGAY_CT1_;
        public static DateTime M_NGAY_CT2_;
        public static string M_MA_DVCS;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_IP_SL;
        public static string M_ma_nt0;
        /// <summary>
        /// Shared by every run: a first load adds the parameters, and reruns only change their
        /// values by name.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// The g_ fields keep the last run's arguments, so F5 and Ctrl+R can repeat them without
        /// the filter form.
        /// </summary>
        public static object g_hdTuNg;
        public static object g_hdDenNg;
        public static object g_ctTuNg;
        public static object g_ctDenNg;
        /// <summary>
        /// Stays -1 until CallGridReport sets it to 1 or 2. fieldShow returns an empty string for
        /// any other value.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string g_strCondition = string.Empty;
        public static string g_strFilter = string.Empty;
        public static string g_InGroup = string.Empty;
        public static string g_ps_ck = "*";

        // Methods
        public override void Run()
        {
            // Set before any other step.
            JalroTra.StartupBase.Namespace = "COHDTH43";
            try
            {
                M_ma_nt0 = JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_SL = JalroTra.StartupBase.SysObj.GetOption("M_IP_SL").ToString();
                M_IP_TIEN_NT = JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // Unboxing cast: a system variable that is not a DateTime throws here, and the
                // catch below logs it.
                M_NGAY_KY1 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_CT1 = (DateTime)JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_CT1");
                // First column of the first DmdvcsInfo row. This throws if that table has no rows.
                M_MA_DVCS = JalroTra.StartupBase.SysObj.DmdvcsInfo.Rows[0][0].ToString();
                commandInfo = SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
                // If there is no command row for the menu id, nothing is shown and Run just
                // returns.
                if (commandInfo != null)
                {
                    // ShowDialog blocks until the form closes. The title uses bar when M_LAN is
                    // "V", otherwise bar2.
                    _frmLoc = new FrmLoc();
                    (_frmLoc).Title = SysFunc.Cat_Dau(JalroTra.StartupBase.M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    (_frmLoc).ShowDialog();
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and not rethrown, so the host keeps running.
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }
        }

        /// <summary>
        /// kindReport true selects layout style 1 and false selects style 2. Each date argument
        /// must be a DateTime or something whose ToString is empty. A null date throws on ToString.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, object hdTuNg, object hdDenNg, object ctTuNg, object ctDenNg, string strCondition, string strFilter, bool kindReport, string ps_ck, string ingroup, string OutGroup)
        {
            g_hdTuNg = hdTuNg;
            g_hdDenNg = hdDenNg;
            g_ctTuNg = ctTuNg;
            g_ctDenNg = ctDenNg;
            g_strCondition = strCondition;
            g_strFilter = strFilter;
            g_InGroup = ingroup;
            g_ps_ck = ps_ck;
            kindStyleReport = kindReport ? 1 : 2;
            // The grid is bound to a copy of result set 1, kept apart from dsReport, which is sent
            // to the printer.
            DataTable table = new DataTable();
            if (isFirstLoad)
            {
                // The procedure name comes from the command row. The parameter names here,
                // including @dhDenNg, must match the rerun branch and the F5 command.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @hdTuNg, @dhDenNg, @ctTuNg, @ctDenNg, @condition, @filter, @ps_ck, @InGroup, @OutGroup";
                // A second run in the same session finds the first run's parameters still here.
                cmd.Parameters.Clear();
                // An empty text gives "". Otherwise the value is cast to DateTime and written as
                // eight digits (year, month, day). A non-empty value that is not a DateTime throws
                // InvalidCastException.
                cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(hdTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)hdTuNg));
                cmd.Parameters.Add("@dhDenNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(hdDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)hdDenNg));
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg));
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg));
                // 0xfa0 is 4000, the declared size of the condition and filter texts.
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 0xfa0).Value = strCondition;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 0xfa0).Value = strFilter;
                cmd.Parameters.Add("@ps_ck", SqlDbType.VarChar).Value = ps_ck;
                cmd.Parameters.Add("@InGroup", SqlDbType.VarChar).Value = ingroup;
                cmd.Parameters.Add("@OutGroup", SqlDbType.VarChar).Value = OutGroup;
                // At least two result sets are expected. Tables[1] throws if the procedure returns
                // fewer.
                dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
                // The copy is made before the renaming, so the copy also gets the tbDetail name on
                // its own line.
                table = dsReport.Tables[1].Copy();
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                table.TableName = "tbDetail";
                // A copy of the heading table is added as a third table, for the report to read.
                dsReport.Tables.Add(CreateTableInfo().Copy());
                // Part 0 of the browse layout string sets the columns of the main grid.
                oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, table.DefaultView, fieldShow(kindStyleReport, 0));
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(COHDTH43.StartUp.oBrowse_F7);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(COHDTH43.StartUp.oBrowse_F5);
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(COHDTH43.StartUp.frmBrw_PreviewKeyDown);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(COHDTH43.StartUp.oBrowse_CTRL_R);
                // Ctrl+L is attached through the Ctrl+R delegate type, but it has its own handler.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(COHDTH43.StartUp.oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                (oBrowse.frmBrw).Title = SysFunc.Cat_Dau(JalroTra.StartupBase.M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                // Rows whose ftag equals "1" get the Black colour.
                oBrowse.SetRowColorByTag("ftag", "1", System.Windows.Media.Colors.Black, true);
            }
            else
            {
                // Indexing by name needs the parameters a first load added. Without them the
                // lookup throws.
                cmd.Parameters["@hdTuNg"].Value = (string.IsNullOrEmpty(hdTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)hdTuNg));
                cmd.Parameters["@dhDenNg"].Value = (string.IsNullOrEmpty(hdDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)hdDenNg));
                cmd.Parameters["@ctTuNg"].Value = (string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg));
                cmd.Parameters["@ctDenNg"].Value = (string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg));
                cmd.Parameters["@condition"].Value = strCondition;
                cmd.Parameters["@filter"].Value = strFilter;
                cmd.Parameters["@ps_ck"].Value = ps_ck;
                cmd.Parameters["@InGroup"].Value = ingroup;
                cmd.Parameters["@OutGroup"].Value = OutGroup;
                // The old DataSet is emptied before dsReport points at the new result.
                dsReport.Tables.Clear();
                dsReport = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
                table = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[0].TableName = "tbtong";
                table.TableName = "tbDetail";
                // The layout string is computed once and used for both the field layout and the
                // sum fields.
                string xmlColumnStyle = fieldShow(kindStyleReport, 0);
                dsReport.Tables.Add(CreateTableInfo().Copy());
                (oBrowse.DataGrid.FieldLayouts).Clear();
                FieldLayout item = SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, xmlColumnStyle, table);
                oBrowse.DataGrid.FieldLayouts.Add(item);
                SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, xmlColumnStyle);
                oBrowse.DataGrid.DataSource = table.DefaultView;
                (oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions).Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            // Only a first load opens the grid modally. The filter form is closed only after the
            // grid dialog returns.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "COHDTH43_1";
                oBrowse.ShowDialog();
                (_frmLoc).Close();
            }
        }

        /// <summary>
        /// Puts the filter form back in rerun mode and shows it again, with the cursor in the first
        /// order-date box.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.txtHDTuNgay.Focus();
            // A handler is added on every press. Once added, each close of the form, including the
            // Close after the grid dialog ends, is cancelled and the form is only hidden.
            _frmLoc.Closing += new CancelEventHandler((object ss, CancelEventArgs ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            });
        }

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F5 with Ctrl, Shift or Alt held is ignored here. The handler is called with null
            // sender and args, which it does not use.
            if (Keyboard.IsKeyDown(Key.F5) && (Keyboard.Modifiers == ModifierKeys.None))
            {
                oBrowse_F5(null, null);
            }
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                // Group, summary and other non-data records, or no selection, end the handler
                // without doing anything.
                if ((oBrowse.ActiveRecord == null) || (oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord))
                {
                    return;
                }
                string strValue = string.Empty;
                string maVt = "";
                string maKho = "";
                string maVv = "";
                string maKh = "";
                Infragistics.Windows.DataPresenter.DataRecord activeRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;
                if (activeRecord == null)
                {
                    return;
                }
                if (activeRecord != null)
                {
                    DataRowView dataItem = activeRecord.DataItem as DataRowView;
                    // With no order number on the row, the keys come from the stored detail table
                    // at the row's position in the bound table rather than from the grid cells.
                    if (string.IsNullOrEmpty(dataItem["so_ct"].ToString().Trim()))
                    {
                        // The row's position in the bound copy picks the same position in
                        // tbDetail. This holds only while the copy keeps the rows in their order.
                        // Sorting the grid does not change the position, because the position
                        // comes from the table and not from the view.
                        int index = dataItem.Row.Table.Rows.IndexOf(dataItem.Row);
                        strValue = dsReport.Tables["tbDetail"].Rows[index]["ma_hd"].ToString().Trim();
                        maVt = dsReport.Tables["tbDetail"].Rows[index]["ma_vt"].ToString().Trim();
                        maKho = dsReport.Tables["tbDetail"].Rows[index]["ma_kho"].ToString().Trim();
                        maVv = dsReport.Tables["tbDetail"].Rows[index]["ma_vv"].ToString().Trim();
                        maKh = dsReport.Tables["tbDetail"].Rows[index]["ma_kh"].ToString().Trim();
                    }
                    else
                    {
                        strValue = dataItem["so_ct"].ToString().Trim();
                        // With an order number present, the item, warehouse, job and customer keys
                        // are read from the grid cells.
                        maVt = activeRecord.Cells["ma_vt"].Value.ToString().Trim();
                        maKho = activeRecord.Cells["ma_kho"].Value.ToString().Trim();
                        maVv = activeRecord.Cells["ma_vv"].Value.ToString().Trim();
                        maKh = activeRecord.Cells["ma_kh"].Value.ToString().Trim();
                    }
                }
                DataSet dataSet = new DataSet();
                SqlCommand command = new SqlCommand();
                // Fixed detail procedure. Unlike the main call, it gets no @ps_ck or @OutGroup.
                command.CommandText = "Exec COHDTH43_detail @ma_hd, @ma_vt,@ma_kho,@ma_vv,@ma_kh,@hdTuNg, @dhDenNg, @ctTuNg, @ctDenNg,  @condition, @filter,@InGroup";
                command.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = strValue;
                command.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = maVt;
                command.Parameters.Add("@ma_kho", SqlDbType.VarChar).Value = maKho;
                command.Parameters.Add("@ma_vv", SqlDbType.VarChar).Value = maVv;
                command.Parameters.Add("@ma_kh", SqlDbType.VarChar).Value = maKh;
                // Dates and filters come from the g_ fields, so the detail always matches the last
                // main run.
                command.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(g_hdTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_hdTuNg));
                command.Parameters.Add("@dhDenNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(g_hdDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_hdDenNg));
                command.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(g_ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_ctTuNg));
                command.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = (string.IsNullOrEmpty(g_ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_ctDenNg));
                command.Parameters.Add("@condition", SqlDbType.VarChar, 0xfa0).Value = g_strCondition;
                command.Parameters.Add("@filter", SqlDbType.VarChar, 0xfa0).Value = g_strFilter;
                command.Parameters.Add("@InGroup", SqlDbType.VarChar, 0xfa0).Value = g_InGroup;
                dataSet = JalroTra.StartupBase.SysObj.ExcuteReader(command);
                // Shows the detail procedure's second result set, using part 1 of the same browse
                // layout string.
                oBrowse_ct = new FormBrowse(JalroTra.StartupBase.SysObj, dataSet.Tables[1].DefaultView, fieldShow(kindStyleReport, 1));
                oBrowse_ct.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                (oBrowse_ct.frmBrw).Title = (JalroTra.StartupBase.M_LAN.Equals("V") ? "Chi tiet thuc hien don hang: " : "Detailed performance of the order: ") + strValue;
                oBrowse_ct.frmBrw.LanguageID = "COHDTH43_2";
                oBrowse_ct.ShowDialog();
            }
            catch (Exception exception)
            {
                SmErrorLib.ErrorLog.CatchMessage(exception);
            }
        }

        /// <summary>
        /// Returns 0 for null or for text that does not parse as a decimal in the current culture.
        /// For example, "abc" gives 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0M;
            if (value != null)
            {
                decimal.TryParse(value.ToString(), out result);
            }
            return result;
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from rep_file, and the style is the last run's 1 or 2.
            ReportManager manager = new ReportManager(JalroTra.StartupBase.SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            // Called with the current grid before Preview. ResetFilter is called with the same
            // table name after it, so the pair stays around the Preview call.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            manager.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        /// <summary>
        /// Reruns with the saved dates, condition, filter and ps_ck. The report style and the
        /// in/out groups are read fresh from the filter form.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;
            // The box value's text must be "True" or "False", in any case, or bool.Parse throws.
            // This handler has no catch.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }
            CallGridReport(false, g_hdTuNg, g_hdDenNg, g_ctTuNg, g_ctDenNg, g_strCondition, g_strFilter, kindReport, g_ps_ck, _frmLoc.InGroup, _frmLoc.OutGroup);
        }

        /// <summary>
        /// Picks the column layout text from the command row. M_LAN "V" selects the V column, and
        /// any other language selects E. For example, kind 2 in English reads Ebrowse2. The text is
        /// split on '|'. isDetail 0 takes the part before the bar, and any other value takes the
        /// part after it. So "A|B" gives "A" for the main grid and "B" for the detail. Text with no
        /// '|' throws when the detail part is asked for. Kinds other than 1 or 2 return "".
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string result = string.Empty;
            string[] strArray = new string[2];
            // The language comes from the M_LAN option here, while Run's titles use the
            // StartupBase M_LAN field.
            string strValue = JalroTra.StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
            string prefix = (strValue == "V") ? "V" : "E";
            switch (kindReport)
            {
                case 1:
                    strArray = commandInfo[prefix + "browse1"].ToString().Split(new char[] { '|' });
                    result = (isDetail == 0) ? strArray[0] : strArray[1];
                    break;

                case 2:
                    strArray = commandInfo[prefix + "browse2"].ToString().Split(new char[] { '|' });
                    result = (isDetail == 0) ? strArray[0] : strArray[1];
                    break;
            }
            return result;
        }

        /// <summary>
        /// Builds a one-row table, tableInfo, with four string columns: Vietnamese and English
        /// headings for the order-date range and the arising-date range. For example, with the
        /// default texts the first column reads "ĐƠN HÀNG TỪ NGÀY:   -  -   ĐẾN NGÀY:   -  -  ".
        /// Callers add a copy to dsReport.
        /// </summary>
        public static DataTable CreateTableInfo()
        {
            DataTable table = new DataTable();
            table.TableName = "tableInfo";
            string hdText = "ĐƠN HÀNG TỪ NGÀY: " + hdTuNgay_ + " ĐẾN NGÀY: " + hdDenNgay_;
            string ctText = "PHÁT SINH TỪ NGÀY: " + ctTuNgay_ + " ĐẾN NGÀY: " + ctDenNgay_;
            string hdTextEng = " ORDER DATE: " + hdTuNgay_ + " TO DATE: " + hdDenNgay_;
            string ctTextEng = " ARISING FROM: " + ctTuNgay_ + " TO DATE: " + ctDenNgay_;
            DataColumn column = new DataColumn("hdNgDenNg", typeof(string));
            column.DefaultValue = hdText;
            table.Columns.Add(column);
            column = new DataColumn("ctNgDenNg", typeof(string));
            column.DefaultValue = ctText;
            table.Columns.Add(column);
            column = new DataColumn("hdNgDenNg_Eng", typeof(string));
            column.DefaultValue = hdTextEng;
            table.Columns.Add(column);
            column = new DataColumn("ctNgDenNg_Eng", typeof(string));
            column.DefaultValue = ctTextEng;
            table.Columns.Add(column);
            // NewRow fills each column with its DefaultValue, so this single row carries all four
            // heading texts.
            DataRow row = table.NewRow();
            table.Rows.Add(row);
            return table;
        }
    }
}

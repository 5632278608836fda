/*
 * Reads display formats, the base currency and the opening-period date from system settings, then
 * shows a filter dialog titled from the menu command. CallReport runs the command's stored
 * procedure with the filter values and shows the returned rows in a grid browser with per-group
 * subtotals and a grand-total line. Keys on that browser drive everything else: Ctrl+R reruns the
 * query into the same browser, F5 opens a detail browse for the active item, F7 previews the
 * report on the filtered rows, and F11 regroups the rows. All state lives in static fields, so Run
 * must set CommandInfo and _Form before any other method is used.
 */
using System.Data.SqlClient;
using JalroTra;
using System.Data;
using LorlaNor;
using System;
using SmErrorLib;
using System.Windows.Media;
using LorlaNor.SM.FormBrowse;
using System.Windows.Input;
using SmReport;
using System.Windows;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter;


namespace INTH1N
{
    public class StartUp : StartupBase
    {

        //Add dataset
        public static DataSet dsSoth1 = new DataSet();
        /// <summary>
        /// Report template index set by CallReport and reused by refresh, detail and print;
        /// GetTableShow handles only the values 0 and 1.
        /// </summary>
        private static int KindStyleReport = -1;
        /// <summary>
        /// Menu command row; the code reads its bar, bar2, store_proc, rep_file, Vbrowse1/2 and
        /// Ebrowse1/2 columns.
        /// </summary>
        public static DataRow CommandInfo;
        public static string Title = "";
        public static string TableList = "v_INTH1N";
        /// <summary>
        /// Kept static so the Ctrl+R refresh re-executes the text and parameters built on first
        /// load.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Item group catalogue passed to InsertListGroup; it stays null until the F11 handler
        /// loads it.
        /// </summary>
        public static DataTable DtGroupInfo = null;
        /// <summary>
        /// Last options chosen in the grouping dialog, handed back to that dialog the next time it
        /// opens.
        /// </summary>
        public static DataTable GroupSelected = null;
        //Tham số:
        public static DateTime M_ngay_ct0;
         
         //Hien thi
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_IP_SL, M_IP_GIA, M_IP_GIA_NT;
        /// <summary>
        /// Base currency code, copied into TableInfo for the report.
        /// </summary>
        public static string M_ma_nt0;
        private static FrmFilter _Form;


        private static FormBrowse oBrowse;
        private static string strstore;
        /// <summary>
        /// Semicolon-separated columns that InsertListGroup sums for each group row.
        /// </summary>
        private static string SumFields = "so_luong;tien;tien_nt";

        public override void Run()
        {
            // The namespace is set before anything else reads from the base class.
            JalroTra.StartupBase.Namespace = "INTH1N";
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            // The opening-period system variable is cast directly, so it must hold a DateTime.
            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
            M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
            M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
            M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);

            if (CommandInfo != null)
            {
                // Language "V" takes the bar column, any other language takes bar2; Cat_Dau is
                // applied either way.
                Title = M_LAN.Equals("V") ? SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) : SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                _Form = new FrmFilter();
                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // ShowDialog blocks here until the filter dialog closes, so the result browse
                // opens while this call is still running.
                _Form.ShowDialog();

            }
        }
        /// <summary>
        /// Builds a one-row table carrying the base currency and the date range, which is appended
        /// to the result set for the report.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay)
        {
            DataTable dt = new DataTable();
            dt.TableName = "TableInfo";
            DataColumn dc = new DataColumn("M_ma_nt0", typeof(string));
            dc.DefaultValue = M_ma_nt0;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct1", typeof(DateTime));
            dc.DefaultValue = tu_ngay;
            dt.Columns.Add(dc);

            dc = new DataColumn("ngay_ct2", typeof(DateTime));
            dc.DefaultValue = den_ngay;
            dt.Columns.Add(dc);

            // NewRow fills each column from its DefaultValue, so the single row holds the three
            // values set above.
            DataRow dr1 = dt.NewRow();
            dt.Rows.Add(dr1);

            return dt;
        }
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string advance, int mau_bc)
        {
            strstore = CommandInfo["store_proc"].ToString();


            // An empty date gives an empty string; otherwise the date is formatted as eight
            // digits, year, month, day.
            string ngay1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)tu_ngay);
            string ngay2 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)den_ngay);
            KindStyleReport = mau_bc;
            string tablelst = GetTableShow(mau_bc, false);

            try
            {
                if (isFirstLoad)
                {
                    // EXEC @store calls the procedure whose name is in @store. A fourth argument,
                    // 1, is appended only when the customer box is not blank.
                    cmd.CommandText = string.Format("EXEC @store @ngay_ct1, @ngay_ct2, @advance{0}", string.IsNullOrEmpty(_Form.txtma_kh.Text.Trim()) ? "" : ",1");
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = ngay1;
                    cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = ngay2;
                    cmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;
                    dsSoth1 = SysObj.ExcuteReader(cmd);
                    if (dsSoth1 != null && dsSoth1.Tables.Count > 0)
                    {
                        // The procedure must return the totals table first and the detail rows
                        // second.
                        dsSoth1.Tables[0].TableName = "TableTongDorsarel";
                        dsSoth1.Tables[1].TableName = "TableCT";

                        dsSoth1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay).Copy());

                        // Inserts group rows by nh_vt with no extra grouping levels, sorted by
                        // ma_vt.
                        SysFunc.InsertListGroup(dsSoth1.Tables["TableCT"], DtGroupInfo, "nh_vt", "", "ten_vt;ten_vt2", "ma_vt", SumFields);

                        oBrowse = new FormBrowse(SysObj, dsSoth1.Tables["TableCT"].DefaultView, tablelst);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);

                        // Also opens the detail when F5 is held with no modifiers while the browse
                        // window has focus.
                        oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);

                        oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        // Rows with ftag = 1, the same tag the F11 handler treats as group rows,
                        // get their own colour.
                        oBrowse.SetRowColorByTag("ftag", "1", Color.FromRgb(0, 0, 0), true);
                        oBrowse.frmBrw.Title = Title;

                    }
                }
                else
                {
                    // Refresh path: clears the old rows, then replaces the whole DataSet.
                    if (dsSoth1 == null) return;
                    dsSoth1.Tables["TableTongDorsarel"].Rows.Clear();
                    dsSoth1.Tables["TableCT"].Rows.Clear();
                    // Runs cmd exactly as first load built it, so the query keeps the earlier
                    // dates and filter; the new dates reach only TableInfo.
                    dsSoth1 = SysObj.ExcuteReader(cmd);
                    if (dsSoth1 != null && dsSoth1.Tables.Count > 0)
                    {
                        dsSoth1.Tables[0].TableName = "TableTongDorsarel";
                        dsSoth1.Tables[1].TableName = "TableCT";

                        dsSoth1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay).Copy());
                        oBrowse.frmBrw.oBrowse.DataSource = dsSoth1.Tables["TableCT"].DefaultView;

                        // Clears the summaries before UpdateSumaryFields rebuilds them for the new
                        // source.
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();

                        
                    }

                        // Regroups with an empty group list and ma_vt order, as on first load, so
                        // a grouping chosen through F11 is not kept after a refresh.
                        SysFunc.InsertListGroup(dsSoth1.Tables["TableCT"], DtGroupInfo, "nh_vt", "", "ten_vt;ten_vt2", "ma_vt", SumFields);
                }

                // Writes the grand-total line from the first totals row: the label in the name
                // column for the current language, then quantity and amounts in the configured
                // formats.
                oBrowse.AddValueSummary(
                       new string[] { M_LAN.Equals("V") ? "ten_vttmp" : "ten_vttmp2", "so_luong", "tien", "tien_nt" },
                        new string[] { M_LAN.Equals("V") ? "Tổng cộng:" : "Total:",
                                         DecimalTryParse(dsSoth1.Tables["TableTongDorsarel"].Rows[0]["t_sl"]).ToString(M_IP_SL), 
                                         DecimalTryParse(dsSoth1.Tables["TableTongDorsarel"].Rows[0]["t_tien"]).ToString(M_IP_TIEN), 
                                         DecimalTryParse(dsSoth1.Tables["TableTongDorsarel"].Rows[0]["t_tien_nt"]).ToString(M_IP_TIEN_NT)});

                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "INTH1N_1";
                    // Modal; the filter form is closed only after the browse closes.
                    oBrowse.ShowDialog();

                    _Form.Close();
                }
        }
    
        catch (Exception exp)
        {
            // Any failure during load or refresh is passed to the error log instead of being
            // raised.
            ErrorLog.CatchMessage(exp);
        }



        }
       

        /// <summary>
        /// Refresh reads the current filter dates and advance condition and keeps the last
        /// template.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.GetStringAdvance(), KindStyleReport);
        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            Detail();
        }

        /// <summary>
        /// Shows the detail rows of the active item using the second layout from GetTableShow and
        /// the procedure named store_proc plus "_Detail".
        /// </summary>
        private static void Detail()
        {
            string tablelst = GetTableShow(KindStyleReport, true);
            string advance = _Form.GetStringAdvance();
            string so_id = "";
            string ten_vt = "";
            // Nothing happens when no row is active.
            if (oBrowse.ActiveRecord == null) return;

            if (oBrowse.ActiveRecord.Cells["ma_vt"].Value != null) so_id = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim();
            ten_vt = M_LAN.Equals("V") ? oBrowse.ActiveRecord.Cells["ten_vttmp"].Value.ToString().Trim() : oBrowse.ActiveRecord.Cells["ten_vttmp2"].Value.ToString().Trim();

            // Single quotes are doubled before the code is put into the condition, so O'B becomes
            // O''B.
            if (so_id != "") advance += (" AND ma_vt = '" + so_id.Replace("'", "''") + "'");

            try
            {
                SqlCommand cmdDetail = new SqlCommand();
                cmdDetail.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance";
                cmdDetail.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore + "_Detail";
                cmdDetail.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = string.IsNullOrEmpty(_Form.txtngay_ct1.Value.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_Form.txtngay_ct1.Value);
                cmdDetail.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = string.IsNullOrEmpty(_Form.txtngay_ct2.Value.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)_Form.txtngay_ct2.Value);
                cmdDetail.Parameters.Add("@advance", SqlDbType.NVarChar).Value = advance;

                DataSet dsDetail = SysObj.ExcuteReader(cmdDetail);
                if (dsDetail != null && dsDetail.Tables.Count > 0)
                {
                    // The detail procedure also returns totals in table 0 and rows in table 1.
                    FormBrowse _Brw = new FormBrowse(SysObj, dsDetail.Tables[1].DefaultView, tablelst);
                    _Brw.frmBrw.EscToClose = true;
                    _Brw.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    // The title combines a language-specific prefix with the item code and name.
                    _Brw.frmBrw.Title = SysFunc.Cat_Dau((M_LAN.Equals("V") ? "Chi tiet p.sinh cua " : "Details arising of ") + so_id + " - " + ten_vt);
                    _Brw.AddValueSummary(
                            new string[] { "so_luong", "tien", "tien_nt" },
                            new string[] { DecimalTryParse(dsDetail.Tables[0].Rows[0]["t_sl"]).ToString(M_IP_SL), 
                                            DecimalTryParse(dsDetail.Tables[0].Rows[0]["t_tien"]).ToString(M_IP_TIEN), 
                                            DecimalTryParse(dsDetail.Tables[0].Rows[0]["t_tien_nt"]).ToString(M_IP_TIEN_NT)});
                    _Brw.frmBrw.LanguageID = "INTH1N_2";
                    _Brw.ShowDialog();



                }

            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
        }

        private static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Checks the live keyboard state instead of e.Key, and only when no modifier is
            // pressed.
            if (System.Windows.Input.Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
                Detail();
        }


        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        /// <summary>
        /// Previews the report on the rows currently passing the grid filter: DSCopyWithFilter
        /// narrows TableCT, the preview runs, and ResetFilter restores it.
        /// </summary>
        private static void Print()
        {

            ReportManager rm = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsSoth1, "TableCT");
            rm.Preview(dsSoth1);
            LorlaNor.SysFunc.ResetFilter(ref dsSoth1, "TableCT");
        }
        /// <summary>
        /// Lets the user choose up to three grouping levels and a sort order, then rebuilds the
        /// group rows of TableCT.
        /// </summary>
        private static void oBrowse_F11(object sender, EventArgs e)
        {
            INTH1NF10 frm = new INTH1NF10(GroupSelected);
            frm.DisplayLanguage = StartupBase.M_LAN;
            LorlaNor.SysFunc.LoadIcon(frm);
            frm.Title = LorlaNor.SysFunc.Cat_Dau(frm.Title);
            try
            {
               

                if (frm.ShowDialog())
                {
                    GroupSelected = frm.DataOption.Copy();
                    

                    // The group catalogue is loaded from dmnhvt once and then reused.
                    if (DtGroupInfo==null)
                    {
                        SqlCommand cmdGroup = new SqlCommand("Select loai_nh, ma_nh, ten_nh, ten_nh2 from dmnhvt");
                        DtGroupInfo = SysObj.ExcuteReader(cmdGroup).Tables[0];
                    }

                    string group_fld = "";
                    string sortby = "";
                    int group1, group2, group3, n_sortby = 0;


                    // A value that does not parse leaves 0, which is treated as no grouping for
                    // that level.
                    int.TryParse(frm.DataOption.Rows[0]["group1"].ToString(), out group1);
                    int.TryParse(frm.DataOption.Rows[0]["group2"].ToString(), out group2);
                    int.TryParse(frm.DataOption.Rows[0]["group3"].ToString(), out group3);
                    int.TryParse(frm.DataOption.Rows[0]["sortby"].ToString(), out n_sortby);

                    // For example, group1 = 2, group2 = 0 and group3 = 3 give "2;3".
                    if (group1 != 0) group_fld += (group_fld == "" ? "" : ";") + frm.DataOption.Rows[0]["group1"].ToString();

                    if (group2 != 0) group_fld += (group_fld == "" ? "" : ";") + frm.DataOption.Rows[0]["group2"].ToString();

                    if (group3 != 0) group_fld += (group_fld == "" ? "" : ";") + frm.DataOption.Rows[0]["group3"].ToString();

                   
                    // 0 sorts by the name column of the current language, 1 sorts by ma_vt, and
                    // any other value leaves the sort empty.
                    switch (n_sortby)
                    {
                        case 0:
                            sortby = M_LAN == "V" ? "ten_vt" : "ten_vt2";
                            break;
                        case 1:
                            sortby = "ma_vt";
                            break;

                    }
                    SysFunc.InsertListGroup(dsSoth1.Tables["TableCT"], DtGroupInfo, "nh_vt", group_fld, "ten_vttmp;ten_vttmp2", sortby, SumFields);
                    // Copies the computed names of the group rows into the visible name columns.
                    DataRow[] r = dsSoth1.Tables["TableCT"].Select("ftag = 1");
                    foreach (DataRow row in r)
                    {
                        row["ten_vt"] = row["ten_vttmp"];
                        row["ten_vt2"] = row["ten_vttmp2"];
                    }

                   
                }
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }

        }
        /// <summary>
        /// Picks the browse layout column by language and template; its value is split on '|', with
        /// the first part for the main browse and the second for the detail. For example, "A|B"
        /// gives A for the main browse and B for the detail.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string tableview = string.Empty;
            string[] strTable = null;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            strTable = CommandInfo["Vbrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            strTable = CommandInfo["Vbrowse2"].ToString().Split('|');
                            break;
                    }

                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            strTable = CommandInfo["Ebrowse1"].ToString().Split('|');
                            break;
                        case 1:
                            strTable = CommandInfo["Ebrowse2"].ToString().Split('|');
                            break;

                    }
                    break;
            }
            if (isDetail == false) { tableview = strTable[0]; } else { tableview = strTable[1]; }
            return tableview;
        }
        
        /// <summary>
        /// Returns 0 when the value is null or its text does not parse as a decimal; for example,
        /// DBNull gives an empty string and so 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal num = new decimal(0);
            if (value != null) decimal.TryParse(value.ToString(), out num);
            return num;
        }

       



    }
}

/*
 * Runs a voucher-summary report from a filter dialog, a main browse grid, a drill-down grid and a
 * print dialog, all sharing static fields. Run reads options and system variables, loads the
 * menu's command row and opens the filter dialog. CallReport, reached directly or through
 * QueryData with isFirstLoad true, runs the stored procedure named in that row, names the returned
 * tables, appends TbInfo, fills the no_co_browse text and opens the browse. Key handlers on the
 * browse then reload through the saved command, mark or unmark rows in the tag column, drill into
 * one row's tbReport lines or print the marked rows. Every handler reads cmd, dsGlgsso2, oBrowse
 * or _Form, so CallReport must have run first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Input;

namespace GLGSSO2A
{
    public class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Menu command row that supplies store_proc, title, title2 and the Vbrowse/Ebrowse layout
        /// strings; when it is null, Run opens nothing.
        /// </summary>
        public static System.Data.DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        public static int M_THANG1;
        public static int M_THANG2;
        /// <summary>
        /// Kept after CallReport so a non-first QueryData can rerun the same procedure with the
        /// same parameter values.
        /// </summary>
        private static SqlCommand cmd;
        private static FrmFilter _Form;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowseDetail;
        /// <summary>
        /// Set by Detail from the active browse row and reused in the detail window titles.
        /// </summary>
        private static string _so_lo;
        public static string M_FAST_VER = "";
        /// <summary>
        /// Copied from the filter's report type; 1 puts the foreign-currency columns in the detail
        /// layout ahead of the base ones, any other value shows only the base columns.
        /// </summary>
        public static int loaiBC = 0;
        /// <summary>
        /// Handlers reach tables both by name and by position, so the order matters: 0 tbBrowse, 1
        /// tbDetailF5, 2 tbReport, 3 tbListnhom, then TbInfo appended last.
        /// </summary>
        public static System.Data.DataSet dsGlgsso2 = new System.Data.DataSet();
        public static string TableList = "v_GLGSSO2A";
        public static string Title = "";
        /// <summary>
        /// GetTableShow reads the browse1 layouts while this is 0 and the browse2 layouts for any
        /// other value.
        /// </summary>
        public static byte ReportKindStyle = 0;

        public override void Run()
        {
            Namespace = "GLGSSO2A";
            //Tham số chung
            M_ma_nt0 = (JalroTra.StartupBase.SysObj.GetOption("M_MA_NT0")).ToString();
            M_IP_TIEN = (JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN")).ToString();
            M_IP_TIEN_NT = (JalroTra.StartupBase.SysObj.GetOption("M_IP_TIEN_NT")).ToString();

            //Tham số riêng
            M_FAST_VER = (JalroTra.StartupBase.SysObj.GetSysVar("M_FAST_VER")).ToString();
            // Convert.ToDateTime throws if the system variable holds text that is not a date.
            M_ngay_ct0 = Convert.ToDateTime(JalroTra.StartupBase.SysObj.GetSysVar("M_NGAY_KY1"));
            // An empty variable falls back to the current month; any other value goes through
            // Convert.ToInt16, which throws on non-numeric text.
            M_THANG1 = (JalroTra.StartupBase.SysObj.GetSysVar("M_THANG1")).ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_THANG1"));
            M_THANG2 = (JalroTra.StartupBase.SysObj.GetSysVar("M_THANG2")).ToString() == "" ? DateTime.Now.Month : Convert.ToInt16(JalroTra.StartupBase.SysObj.GetSysVar("M_THANG2"));

            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(JalroTra.StartupBase.SysObj, JalroTra.StartupBase.Menu_Id);
            if (CommandInfo != null)
            {
                // Both titles pass through Cat_Dau; for any language other than "V", title2
                // replaces title.
                Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                if (JalroTra.StartupBase.M_LAN != "V")
                    Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                _Form = new FrmFilter();
                LorlaNor.SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                // Blocks until the filter dialog closes; CallReport, started from that dialog,
                // closes it after the browse returns.
                _Form.ShowDialog();
            }
        }
        //Run
        public static void CallReport(object tu_ngay, object den_ngay, string so_ct1, string so_ct2, string ma_dvcs, int _LoaiBC)
        {
            // Builds an optional so_lo range condition, runs the procedure, prepares the tables,
            // then shows the browse modally. The dataset and cmd it leaves in static fields are
            // what QueryData, Detail and Print work on afterwards.
            string _sql = CommandInfo["store_proc"].ToString();
            string tableShow = GetTableShow(0);
            loaiBC = _LoaiBC;            

            string sAdvance = "";
            System.Data.DataTable tbCt00 = LordeVik.ListFunc.GetSqlTableFieldList(JalroTra.StartupBase.SysObj, "ct00");
            // Bounds are left-padded to the so_lo column width in ct00 so they compare as
            // equal-length strings; with width 6, "12" becomes "    12", which sorts after "
            // 9" as a number would.
            int so_ctLenght = LordeVik.ListFunc.GetLengthColumn(tbCt00, "so_lo");
            // An empty bound adds nothing; with both bounds empty, sAdvance stays "" and the
            // procedure gets an empty condition.
            if (!string.IsNullOrEmpty(so_ct1.Trim()))
            {
                sAdvance += "c.so_lo >= '" + so_ct1.Replace("'", "''").Trim().PadLeft(so_ctLenght) + "'";
            }
            if (!string.IsNullOrEmpty(so_ct2.Trim()))
            {
                // " AND " joins only when the lower bound was already written, so an upper bound
                // alone starts the condition.
                if (!string.IsNullOrEmpty(sAdvance.Trim())) sAdvance += " AND ";
                sAdvance += "c.so_lo <= '" + so_ct2.Replace("'", "''").Trim().PadLeft(so_ctLenght) + "'";
            }

            // T-SQL EXEC with a variable runs the module whose name the variable holds, so the
            // procedure name comes from the command row and is bound as @store.
            cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @Ma_dvcs,@Advance");
            cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = _sql;
            cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = tu_ngay;
            cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = den_ngay;
            // A trailing "%" is appended, so " ABC " is sent as "ABC%" and an empty unit code as
            // "%".
            cmd.Parameters.Add("@Ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs.Trim() + "%";
            cmd.Parameters.Add("@Advance", SqlDbType.VarChar).Value = sAdvance;

            dsGlgsso2 = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
            // Naming by position needs at least two result sets; when there are more than two, the
            // next line also needs a fourth.
            dsGlgsso2.Tables[0].TableName = "tbBrowse";
            dsGlgsso2.Tables[1].TableName = "tbDetailF5";

            if (dsGlgsso2.Tables.Count > 2)
            {
                dsGlgsso2.Tables[2].TableName = "tbReport";
                dsGlgsso2.Tables[3].TableName = "tbListnhom";
            }
            
            // TbInfo holds a single row with the amount formats and the date range; the title,
            // so_lo and account name columns start as empty strings.
            DataTable TbInfo = new DataTable("TbInfo");
            TbInfo.Columns.Add("M_IP_TIEN_NT0", typeof(string));
            TbInfo.Columns.Add("M_IP_TIEN_NT", typeof(string));
            TbInfo.Columns.Add("ngay_ct1", typeof(DateTime));
            TbInfo.Columns.Add("ngay_ct2", typeof(DateTime));
            TbInfo.Columns.Add("title", typeof(string));
            TbInfo.Columns.Add("title2", typeof(string));
            TbInfo.Columns.Add("so_lo", typeof(string));
            TbInfo.Columns.Add("ten_tk", typeof(string));
            TbInfo.Columns.Add("ten_tk2", typeof(string));
            // Values follow the column order added above: two formats, two dates, then five empty
            // strings.
            TbInfo.Rows.Add(new object[] { M_IP_TIEN, M_IP_TIEN_NT, tu_ngay,den_ngay,"","","","","" });
            dsGlgsso2.Tables.Add(TbInfo);
            
            //Set text
            foreach (System.Data.DataRowView v in dsGlgsso2.Tables["tbBrowse"].DefaultView)
            {
                // "1" maps to debit, "2" to credit and every other value, "3" included, to both;
                // the text is written back into the row through the view.
                switch (v["no_co"].ToString().Trim())
                {
                    case "1":
                        v["no_co_browse"] = JalroTra.StartupBase.M_LAN == "V" ? "Nợ" : "Debit";
                        break;
                    case "2":
                        v["no_co_browse"] = JalroTra.StartupBase.M_LAN == "V" ? "Có" : "Credit";
                        break;
                    default:
                        v["no_co_browse"] = JalroTra.StartupBase.M_LAN == "V" ? "Nợ và có" : "Debit and credit";
                        break;
                }



            }

            // The browse binds the tbBrowse view with layout part 0 from GetTableShow.
            oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, dsGlgsso2.Tables["tbBrowse"].DefaultView, tableShow);
            oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
            oBrowse.F5 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F5(oBrowse_F5);
            oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
            // Form-level keys cover Ctrl+P, F5, Ctrl+A and Ctrl+U; the grid-level handler added
            // two lines below covers Space.
            oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
            oBrowse.DataGrid.FieldLayoutInitialized += new EventHandler<Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs>(DataGrid_FieldLayoutInitialized);
            oBrowse.frmBrw.oBrowse.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(oBrowse_PreviewKeyDown);
            
            oBrowse.frmBrw.EscToClose = true;
            // Grid editing is turned off here; DataGrid_FieldLayoutInitialized turns it back on
            // for the tag column only.
            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowse.frmBrw.Title = Title;
            oBrowse.frmBrw.LanguageID = "GLGSSO2ABrowse";
            // Blocks until the user closes the browse; the lines after it run only then.
            oBrowse.ShowDialog();
            // The filter form closes only after the browse dialog returns. Outside the ZalnoVel
            // host, closing the browse also ends the application.
            _Form.Close();
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// On first load this delegates to CallReport. Otherwise it reruns the saved cmd, so the
        /// dates, numbers, unit and report type passed in are ignored, and it keeps the earlier
        /// TbInfo row. Exceptions are passed to ErrorLog.CatchMessage and not rethrown.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object tu_ngay, object den_ngay, string so_ct1, string so_ct2, string ma_dvcs, int _LoaiBC)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallReport(tu_ngay, den_ngay, so_ct1, so_ct2, ma_dvcs, _LoaiBC);
                }
                else
                {
                    // The copy must be taken before the next line replaces dsGlgsso2, or TbInfo
                    // and its dates would be lost.
                    DataTable TbInfo = dsGlgsso2.Tables["TbInfo"].Copy();
                    // Needs cmd from an earlier CallReport; reloading yields a new dataset, so
                    // every tag mark and every tbReport view setting starts fresh.
                    dsGlgsso2 = JalroTra.StartupBase.SysObj.ExcuteReader(cmd);
                    dsGlgsso2.Tables[0].TableName = "tbBrowse";
                    dsGlgsso2.Tables[1].TableName = "tbDetailF5";

                    if (dsGlgsso2.Tables.Count > 2)
                    {
                        dsGlgsso2.Tables[2].TableName = "tbReport";
                        dsGlgsso2.Tables[3].TableName = "tbListnhom";
                    }

                    dsGlgsso2.Tables.Add(TbInfo);
                    //Set text
                    foreach (System.Data.DataRowView v in dsGlgsso2.Tables["tbBrowse"].DefaultView)
                    {
                        switch (v["no_co"].ToString().Trim())
                        {
                            case "1":
                                v["no_co_browse"] = JalroTra.StartupBase.M_LAN == "V" ? "Nợ" : "Debit";
                                break;
                            case "2":
                                v["no_co_browse"] = JalroTra.StartupBase.M_LAN == "V" ? "Có" : "Credit";
                                break;
                            default:
                                v["no_co_browse"] = JalroTra.StartupBase.M_LAN == "V" ? "Nợ và có" : "Debit and credit";
                                break;
                        }

                    }

                    // The existing browse window is kept and only its data source is swapped to
                    // the new tbBrowse view.
                    oBrowse.frmBrw.oBrowse.DataSource = dsGlgsso2.Tables[0].DefaultView;
                    // Summaries are cleared first so UpdateSumaryFields rebuilds them against the
                    // new source instead of adding to the old ones.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
     
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // The filter form's current values are passed along, but with isFirstLoad false
            // QueryData reruns the saved command and uses none of them.
            QueryData(false, _Form.ngay_ct1, _Form.ngay_ct2, _Form.txtTu_so_CTGS.Text.Trim(), _Form.txtDen_so_CTGS.Text.Trim(), _Form.txtMaDVCS.Text.Trim(), _Form.cbmau_bc.SelectedIndex);
        }
        

        #region ' *** Handler area *** '
        private static void oBrowse_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space flips tag between 0 and 1 on the active record; any nonzero value becomes 0.
            // DataItemIndex, the record's position in the bound view, is used here as the Rows
            // index.
            if (Keyboard.IsKeyDown(Key.Space))
            {
                if (oBrowse.ActiveRecord == null) return;
                int ActRowIndex = oBrowse.ActiveRecord.DataItemIndex;

                if (ActRowIndex != -1)
                {
                    dsGlgsso2.Tables[0].Rows[ActRowIndex]["tag"] = Convert.ToInt16(dsGlgsso2.Tables[0].Rows[ActRowIndex]["tag"]) == 0 ? 1 : 0;
                }
            }


        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            Detail();
        }

        /// <summary>
        /// Reads the active row's keys, limits tbReport to that row's stt_ctgs and appends one
        /// column per tbListnhom name whose sum for that row is nonzero. It then numbers the
        /// visible lines and shows them modally. The ActiveRecord check only covers having no
        /// active record.
        /// </summary>
        private static void Detail()
        {
            if (oBrowse.ActiveRecord == null) return;
            int ActRowIndex = oBrowse.ActiveRecord.DataItemIndex;
            //detail
            string stt_ctgs = dsGlgsso2.Tables["tbBrowse"].Rows[ActRowIndex]["stt_ctgs"].ToString().Trim();
            string no_co = dsGlgsso2.Tables["tbBrowse"].Rows[ActRowIndex]["no_co"].ToString().Trim();
            _so_lo = dsGlgsso2.Tables["tbBrowse"].Rows[ActRowIndex]["so_lo"].ToString().Trim();
            string ngay_lo = Convert.ToDateTime(dsGlgsso2.Tables["tbBrowse"].Rows[ActRowIndex]["ngay_lo"]).ToString("dd-MM-yyyy");


            // A row without stt_ctgs returns before any view is touched.
            if (stt_ctgs.Length == 0) return;
            // Row 0, column 0 of tbListnhom is a semicolon list of tbReport column names, one for
            // each possible amount column.
            string[] ListValue = dsGlgsso2.Tables["tbListnhom"].Rows[0][0].ToString().Split(';');
            string Dulieunhom = dsGlgsso2.Tables["tbListnhom"].Rows[0][1].ToString();
            string[] ListHeader = Dulieunhom.Split(';');

            //detail 
            dsGlgsso2.Tables[2].DefaultView.Sort = "stt_ctgs,ngay_ct,so_ct";
            // This sort and filter stay on the shared tbReport view after the detail window
            // closes; the next drill-down sets them again and Print clears the filter.
            dsGlgsso2.Tables[2].DefaultView.RowFilter = "stt_ctgs = '" + stt_ctgs.Trim() + "'";            

            string tableShow = GetTableShow(1);
            #region Tab dung cho excel
            string tabshow = "";
            string tab_nt = "";
            #endregion
            #region Tab dung cho report
            string tab = ""; string tab1 = "";
            #endregion
            string Name_Header12 = "";
            for (int i = 0; i < ListValue.Length; i++)
            {
                tabshow = tab_nt = "";
                // Brackets are stripped, so "[C111]" becomes the plain column name "C111" for
                // Compute and for the layout.
                ListValue[i] = ListValue[i].Replace("[", "").Replace("]", "").Trim();
                Name_Header12 = ListValue[i];
                // Columns whose total for this stt_ctgs is zero are left out of the detail layout.
                if ((decimal)dsGlgsso2.Tables[2].Compute("sum(" + Name_Header12 + ")", "stt_ctgs = '" + stt_ctgs + "'" ) == 0)
                    continue;
                // Labels are built the same way in both branches. T_N and T_C are the credit and
                // debit totals. Other names starting with "C" are debit accounts and all remaining
                // names are credit accounts, with the prefix cut off: "C111" gives "Debit account
                // 111" and "N_nt331" gives "FC Credit account 331". Names with _nt go to tab_nt,
                // the rest to tabshow.
                if (no_co == "3")
                {
                    switch (Name_Header12)
                    {
                        case "T_N":
                            tabshow = JalroTra.StartupBase.M_LAN == "V" ? "Tổng có " : "Creadit Total ";
                            break;
                        case "T_N_nt":
                            tab_nt = JalroTra.StartupBase.M_LAN == "V" ? "Tổng có n.tệ " : "FC Creadit Total ";
                            break;
                        case "T_C":
                            tabshow = JalroTra.StartupBase.M_LAN == "V" ? "Tổng nợ " : "Debit Total ";
                            break;
                        case "T_C_nt":
                            tab_nt = JalroTra.StartupBase.M_LAN == "V" ? "Tổng nợ n.tệ " : "FC Debit Total ";
                            break;
                        default:
                            if (Name_Header12.StartsWith("C"))
                            {
                                if (Name_Header12.StartsWith("C_nt")) tab_nt = (JalroTra.StartupBase.M_LAN == "V" ? "Nợ tk n.tệ " : "FC Debit account ") + Name_Header12.Substring(4);
                                else tabshow = (JalroTra.StartupBase.M_LAN == "V" ? "Nợ tk " : "Debit account ") + Name_Header12.Substring(1);
                            }
                            else
                            {
                                if (Name_Header12.StartsWith("N_nt")) tab_nt = (JalroTra.StartupBase.M_LAN == "V" ? "Có tk n.tệ " : "FC Credit account ") + Name_Header12.Substring(4);
                                else tabshow = (JalroTra.StartupBase.M_LAN == "V" ? "Có tk " : "Credit account ") + Name_Header12.Substring(1);
                            }

                            break;
                    }
                }
                else
                {
                    switch (Name_Header12)
                    {
                        case "T_N":
                            tabshow = JalroTra.StartupBase.M_LAN == "V" ? "Tổng có " : "Credit Total ";
                            break;
                        case "T_N_nt":
                            tab_nt = JalroTra.StartupBase.M_LAN == "V" ? "Tổng có n.tệ " : "FC Credit Total ";
                            break;
                        case "T_C":
                            tabshow = JalroTra.StartupBase.M_LAN == "V" ? "Tổng nợ " : "Debit Total ";
                            break;
                        case "T_C_nt":
                            tab_nt = JalroTra.StartupBase.M_LAN == "V" ? "Tổng nợ n.tệ " : "FC Debit Total ";
                            break;
                        default:
                            if (Name_Header12.StartsWith("C"))
                            {
                                if (Name_Header12.StartsWith("C_nt")) tab_nt = (JalroTra.StartupBase.M_LAN == "V" ? "Nợ tk n.tệ " : "FC Debit account ") + Name_Header12.Substring(4);
                                else tabshow = (JalroTra.StartupBase.M_LAN == "V" ? "Nợ tk " : "Debit account ") + Name_Header12.Substring(1);
                            }
                            else
                            {
                                if (Name_Header12.StartsWith("N_nt")) tab_nt = (JalroTra.StartupBase.M_LAN == "V" ? "Có tk n.tệ " : "FC Credit account ") + Name_Header12.Substring(4);
                                else tabshow = (JalroTra.StartupBase.M_LAN == "V" ? "Có tk " : "Credit account ") + Name_Header12.Substring(1);
                            }

                            break;
                    }
                }
                if (tabshow != "")
                {
                    // Each segment starts with ";", so the text appends straight onto the layout
                    // string from GetTableShow.
                    tab += ";" + ListValue[i] + ":100:N0:I0:S:H=" + tabshow;
                }
                                


                if (tab_nt != "")
                {
                    tab1 += ";" + ListValue[i] + ":100:N0:I0:S:H=" + tab_nt;
                }
            }

            if (loaiBC == 1)
            {                
                // TrimEnd removes only trailing semicolons, so the leading ";" of each segment
                // still joins it to the base layout. Foreign-currency columns appear only in this
                // branch.
                tableShow = tableShow + tab1.TrimEnd(';') + tab.TrimEnd(';');
            }
            else
            {                
                tableShow = tableShow + tab.TrimEnd(';');                
            }
            // stt is renumbered 1, 2, 3… in the filtered and sorted order, so numbering restarts
            // on every drill-down.
            int i1 = 1;
            foreach (DataRowView dv in dsGlgsso2.Tables[2].DefaultView)
            {
                dv["stt"] = i1++;
            }

            // The detail grid binds the filtered tbReport view with layout part 1 and opens
            // modally over the browse.
            oBrowseDetail = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, dsGlgsso2.Tables[2].DefaultView, tableShow);
            oBrowseDetail.frmBrw.EscToClose = true;
            oBrowseDetail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowseDetail.frmBrw.Title = "Bang tong hop chung tu goc cua CTGS so " + _so_lo;
            if (JalroTra.StartupBase.M_LAN != "V") oBrowseDetail.frmBrw.Title = "Detail of " + _so_lo;
            oBrowseDetail.frmBrw.LanguageID = "GLGSSO2ADetail";
            oBrowseDetail.ShowDialog();
        }

        private static void oBrowseDetail_F5(object sender, EventArgs e)
        {
            if (oBrowseDetail.ActiveRecord == null) return;
            int ActRowIndex = oBrowseDetail.ActiveRecord.Index;
            string tk_no = dsGlgsso2.Tables[1].DefaultView[ActRowIndex]["tk_no"].ToString().Trim();
            string tk_co = dsGlgsso2.Tables[1].DefaultView[ActRowIndex]["tk_co"].ToString().Trim();
            string tableShow = GetTableShow(2);
            System.Data.DataTable _DetailF5 = dsGlgsso2.Tables[1].Clone();
            _DetailF5.Rows.Add(dsGlgsso2.Tables[1].DefaultView[ActRowIndex].Row.ItemArray);
            LorlaNor.SM.FormBrowse.FormBrowse oBrowseDetailF5 = new LorlaNor.SM.FormBrowse.FormBrowse(JalroTra.StartupBase.SysObj, _DetailF5.DefaultView, tableShow);
            oBrowseDetailF5.frmBrw.EscToClose = true;
            oBrowseDetailF5.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
            oBrowseDetailF5.frmBrw.Title = "Bang tong hop chung tu goc cua CTGS so " + _so_lo + ", Tk no/co = " + tk_no + "/" + tk_co;
            if (JalroTra.StartupBase.M_LAN != "V") oBrowseDetailF5.frmBrw.Title = "Detail of " + _so_lo + ", Account = " + tk_no + "/" + tk_co;
            oBrowseDetailF5.frmBrw.LanguageID = "GLGSSO2ADetailF5";
            oBrowseDetailF5.ShowDialog();
        }
        #endregion

        private static void DataGrid_FieldLayoutInitialized(object sender, Infragistics.Windows.DataPresenter.Events.FieldLayoutInitializedEventArgs e)
        {
            // Runs on each field layout initialization but always configures layout 0: tag is
            // shown as a check box and stays editable while the rest of the grid is read-only.
            Infragistics.Windows.DataPresenter.Field field = oBrowse.DataGrid.FieldLayouts[0].Fields["tag"];
            field.Settings.EditAsType = typeof(bool);
            field.Settings.EditorType = typeof(Infragistics.Windows.Editors.XamCheckEditor);
            field.Settings.AllowEdit = true;
        }

        private static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the current key state rather than e.Key, and each check is
            // separate, so one event can trigger more than one branch.
            if (Keyboard.IsKeyDown(Key.P) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                Print();
            }            
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                Detail();
            }
            if (Keyboard.IsKeyDown(Key.A) && Keyboard.Modifiers == ModifierKeys.Control)
            {                
                if (dsGlgsso2.Tables[0].Rows.Count > 0)
                {
                    // Ctrl+A sets every row's tag to 1; AcceptChanges then commits the rows so
                    // they no longer count as modified.
                    for (int i = 0; i < dsGlgsso2.Tables[0].Rows.Count; i++)
                    {
                        dsGlgsso2.Tables[0].Rows[i]["tag"] = 1;
                    }
                    dsGlgsso2.Tables[0].AcceptChanges();
                }
            }

            if (Keyboard.IsKeyDown(Key.U) && Keyboard.Modifiers == ModifierKeys.Control)
            {                

                if (dsGlgsso2.Tables[0].Rows.Count > 0)
                {
                    for (int i = 0; i < dsGlgsso2.Tables[0].Rows.Count; i++)
                    {
                        dsGlgsso2.Tables[0].Rows[i]["tag"] = 0;
                    }
                    dsGlgsso2.Tables[0].AcceptChanges();
                }
            }
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }
        
        /// <summary>
        /// Prints the marked rows. It refuses when nothing is tagged, then copies the report tables
        /// into FrmPrint's dataset along with three empty layout tables and the grid rows as
        /// tbDetail. After the modal print dialog returns, all marks are cleared.
        /// </summary>
        private static void Print()
        {
            if (oBrowse.DataGrid.ActiveRecord != null && oBrowse.DataGrid.ActiveRecord.RecordType == Infragistics.Windows.DataPresenter.RecordType.DataRecord)
            {
                // Only a data record with more than two cells gets its second cell activated, so
                // Cells[1] always exists here.
                if ((oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells.Count > 2)
                    oBrowse.DataGrid.ActiveCell = (oBrowse.DataGrid.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord).Cells[1];
            }
            var Somark = from tb in dsGlgsso2.Tables[0].AsEnumerable()
                         where Convert.ToInt16(tb["tag"]) == 1
                         select tb["tag"];

            // With no row tagged, message 1240 is shown and nothing is changed, not even the
            // tbReport view.
            if (Somark.Count() == 0)
            {
                JalroTra.ExMessageBox.Show(1240, JalroTra.StartupBase.SysObj, "Phải đánh dấu trước khi in!", "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                return;
            }
            FrmPrint oReport = new FrmPrint();
            // Undoes any drill-down filter left on the shared tbReport view so printing covers all
            // rows.
            dsGlgsso2.Tables[2].DefaultView.Sort = "stt_ctgs,ngay_ct,so_ct";
            dsGlgsso2.Tables[2].DefaultView.RowFilter = "";
            // DataTable.Copy copies structure and rows, so later changes to dsGlgsso2 do not reach
            // the print dataset.
            oReport.DsPrint.Tables.Add(dsGlgsso2.Tables["tbBrowse"].Copy());
            // ToTable follows the view, whose sort is reset and drill-down filter cleared just
            // above, so the source rows of every voucher are copied for printing.
            oReport.DsPrint.Tables.Add(dsGlgsso2.Tables["tbReport"].DefaultView.ToTable());
            oReport.DsPrint.Tables.Add(dsGlgsso2.Tables["tbListnhom"].Copy());            
            oReport.DsPrint.Tables.Add(dsGlgsso2.Tables["TbInfo"].Copy());

            // tbHeader, tbColumn and tbSum are added with columns but no rows.
            System.Data.DataTable tbHeader = new System.Data.DataTable("tbHeader");
            tbHeader.Columns.Add("header1");
            tbHeader.Columns.Add("header2");
            tbHeader.Columns.Add("header3");
            tbHeader.Columns.Add("header4");
            tbHeader.Columns.Add("header5");
            tbHeader.Columns.Add("header6");
            oReport.DsPrint.Tables.Add(tbHeader);

            System.Data.DataTable tbColumn = new System.Data.DataTable("tbColumn");
            tbColumn.Columns.Add("stt",typeof(int));            
            tbColumn.Columns.Add("ngay_ct",typeof(DateTime));
            tbColumn.Columns.Add("so_ct");
            tbColumn.Columns.Add("dien_giai");
            tbColumn.Columns.Add("Column1",typeof(decimal));
            tbColumn.Columns.Add("Column2",typeof(decimal));
            tbColumn.Columns.Add("Column3",typeof(decimal));
            tbColumn.Columns.Add("Column4",typeof(decimal));
            tbColumn.Columns.Add("Column5",typeof(decimal));
            tbColumn.Columns.Add("Column6",typeof(decimal));
            oReport.DsPrint.Tables.Add(tbColumn);


            System.Data.DataTable tbSum = new System.Data.DataTable("tbSum");
            tbSum.Columns.Add("sum1");
            tbSum.Columns.Add("sum2");
            tbSum.Columns.Add("sum3");
            tbSum.Columns.Add("sum4");
            tbSum.Columns.Add("sum5");
            tbSum.Columns.Add("sum6");
            oReport.DsPrint.Tables.Add(tbSum);


            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref oReport.DsPrint, "tbDetail");

            LorlaNor.SysFunc.ResetFilter(ref oReport.DsPrint, "tbDetail");
            oReport.ShowDialog();
            // Called directly once the modal dialog returns, so the marks are cleared whether or
            // not anything was printed.
            oReport_Closed(oReport, null);
        }

        private static void oReport_Closed(object sender, EventArgs e)
        {
            // Resets tag to 0 on every row and commits, leaving tbBrowse with no pending changes.
            if (dsGlgsso2.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < dsGlgsso2.Tables[0].Rows.Count; i++)
                {
                    dsGlgsso2.Tables[0].Rows[i]["tag"] = 0;
                }
                dsGlgsso2.Tables[0].AcceptChanges();
            }
        }

        /// <summary>
        /// Picks the V or E layout column by language and the 1 or 2 variant by ReportKindStyle,
        /// then splits it on "|". Part 0 is the browse, part 1 the detail and part 2 the single-row
        /// detail. Any other BrowseType returns "", and a layout with fewer parts throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static string GetTableShow(int BrowseType)
        {
            string TableShow = "";            
            string[] ListTableBrowse = null;
            switch (JalroTra.StartupBase.M_LAN)
            {
                case "V":
                    ListTableBrowse = CommandInfo[ReportKindStyle == 0 ? "Vbrowse1" : "Vbrowse2"].ToString().Split('|');
                    break;
                default:
                    ListTableBrowse = CommandInfo[ReportKindStyle == 0 ? "Ebrowse1" : "Ebrowse2"].ToString().Split('|');
                    break;
            }
            switch (BrowseType)
            {
                case 0: TableShow = ListTableBrowse[0]; break;
                case 1: TableShow = ListTableBrowse[1]; break;
                case 2: TableShow = ListTableBrowse[2]; break;
            }
            return TableShow;
        }        


    }
}

/*
 * Runs an account report screen. Run reads the amount formats and the menu's command row, then
 * shows a filter dialog. CallReport runs the first stored procedure named in that row and keeps
 * its last result table in dsGlso1 as tableDetail, and a one-row parameter table in dsReport as
 * tableInfo. It then opens a grid browser whose keys reload (Ctrl+R), reopen the filter (Ctrl+L),
 * drill into an account (F5), filter rows (F11), print tagged rows (F7) and toggle tags. All state
 * is static and shared, so the first CallReport call, with isFirstLoad true, must come before any
 * reload or key handler.
 */
using System;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;

using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;

using JalroTra;
using LorlaNor;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;


namespace GLSO1FC
{
	public class StartUp : StartupBase
	{
		/// <summary>
		/// Set by Print to the trimmed tk values of the tagged rows, joined with semicolons.
		/// </summary>
		public static string selected = "";
        /// <summary>
        /// Holds tableDetail, the browser's data source; added on first load and replaced on each
        /// successful reload.
        /// </summary>
        public static DataSet dsGlso1 = new DataSet();
		/// <summary>
		/// Shared command whose parameters are added once on first load. Reloads only change their
		/// values by name, and F5 reads its dates and unit from them.
		/// </summary>
		public static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Raw result of the last stored procedure run; it owns the tables that are copied into
        /// dsGlso1.
        /// </summary>
        static DataSet dstmp = new DataSet();
        /// <summary>
        /// Report template index (0 or 1) from the last CallReport, reused by F5 and Ctrl+R; -1
        /// until the first call.
        /// </summary>
        public static int KindStyleReport = -1;
        public static string TableList = "v_glso1";
        public static string Title = "";    
  
		/// <summary>
		/// Command row for this menu; supplies bar/bar2, store_proc and the Vbrowse/Ebrowse field
		/// lists.
		/// </summary>
		public static DataRow CommandInfo;
        /// <summary>
        /// Holds tableInfo, the one-row table of report parameters built by CreateTableInfo.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Copied into tableInfo's ngay_mo_so column at the time CreateTableInfo runs.
        /// </summary>
        public static string ngay_mo_so = "";
        public static string LoaiSc = "0";
        public static string LoaiBC = "0";
        /// <summary>
        /// Format strings for local-currency and foreign-currency amounts, read in Run and used in
        /// the F5 summary rows.
        /// </summary>
        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        public static string M_ma_nt0;
        /// <summary>
        /// Filter dialog shown by Run; Ctrl+L reuses it, and Ctrl+R reads its fields.
        /// </summary>
        static FrmFilter _Form;
        /// <summary>
        /// Main grid browser, created on first load and used by every key handler.
        /// </summary>
        static FormBrowse oBrowse;
		/// <summary>
		/// Does nothing when no command row exists for Menu_Id. Otherwise the title is bar, or bar2
		/// when M_LAN is not "V", and the filter dialog is shown modally.
		/// </summary>
		public override void Run()
		{
            StartupBase.Namespace = "GLSO1FC";
            // These options must be read before CreateTableInfo and F5 use them as column defaults
            // and number formats.
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
            M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
            M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
			CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

			if(CommandInfo != null)
			{
                Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (M_LAN != "V")
                    Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
				_Form = new FrmFilter();
                _Form.Title = Title;
                _Form.ShowDialog();
				
				
			}
		}

        /// <summary>
        /// Builds a single-row table whose values all come from column DefaultValue settings. The
        /// row is added only after every column exists, so each default lands in it.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2)
        {
            DataTable dt = new DataTable();
            dt.TableName = "tableInfo";
            // Both the Vietnamese and the English range captions are stored, formatted dd-MM-yyyy,
            // so the report can use either.
            string ngay_den_ngay = "TỪ NGÀY: " + string.Format("{0:dd-MM-yyyy}", tu_ngay) + " ĐẾN NGÀY: " + string.Format("{0:dd-MM-yyyy}", den_ngay);
            string ngay_den_ngay_eng = "DATE: " + string.Format("{0:dd-MM-yyyy}", tu_ngay) + " TO DATE: " + string.Format("{0:dd-MM-yyyy}", den_ngay);

            DataColumn cl_temp;
            cl_temp = new DataColumn("M_ma_nt0", typeof(string));
            cl_temp.DefaultValue = M_ma_nt0;
            dt.Columns.Add(cl_temp);
            cl_temp = new DataColumn("M_IP_TIEN", typeof(string));
            cl_temp.DefaultValue = M_IP_TIEN;
            dt.Columns.Add(cl_temp);
            cl_temp = new DataColumn("M_IP_TIEN_NT", typeof(string));
            cl_temp.DefaultValue = M_IP_TIEN_NT;
            dt.Columns.Add(cl_temp);

            // Typed as DateTime, so tu_ngay and den_ngay must convert to a date or adding the
            // column fails.
            cl_temp = new DataColumn("ngay_ct1", typeof(DateTime));
            cl_temp.DefaultValue = tu_ngay;
            dt.Columns.Add(cl_temp);
            cl_temp = new DataColumn("ngay_ct2", typeof(DateTime));
            cl_temp.DefaultValue = den_ngay;
            dt.Columns.Add(cl_temp);
            cl_temp = new DataColumn("tk", typeof(string));
            cl_temp.DefaultValue = tk;
            dt.Columns.Add(cl_temp);
            cl_temp = new DataColumn("ten_tk", typeof(string));
            cl_temp.DefaultValue = ten_tk;
            dt.Columns.Add(cl_temp);
            cl_temp = new DataColumn("ten_tk2", typeof(string));
            cl_temp.DefaultValue = ten_tk2;
            dt.Columns.Add(cl_temp);
            cl_temp = new DataColumn("ngay_den_ngay", typeof(string));
            cl_temp.DefaultValue = ngay_den_ngay;
            dt.Columns.Add(cl_temp);
            cl_temp = new DataColumn("ngay_den_ngay_eng", typeof(string));
            cl_temp.DefaultValue = ngay_den_ngay_eng;
            dt.Columns.Add(cl_temp);
            cl_temp = new DataColumn("ngay_mo_so", typeof(string));
            cl_temp.DefaultValue = ngay_mo_so;
            dt.Columns.Add(cl_temp);

            DataRow dr = dt.NewRow();
            dt.Rows.Add(dr);
            return dt;
        }

        /// <summary>
        /// store_proc is '|'-separated: part 0 is the report procedure used here and part 1 is the
        /// detail procedure used by F5. For "procA|procB", procA runs here.
        /// </summary>
        public static void CallReport(bool isFirstLoad, string tk, string ma_dvcs, string ten_tk, string ten_tk2, object tu_ngay, object den_ngay, int mau_bc, object gop_tk, string tk_sc, string bac_tk, string condition)
        {
            string storeProc = CommandInfo["store_proc"].ToString();
            string tempStoreProc = storeProc.Split('|')[0];
            string tableShow = GetTableShow(mau_bc);
            string tempTableShow = tableShow.Split('|')[0];
            KindStyleReport = mau_bc;
            try
            {
                if (isFirstLoad)
                {
                    // T-SQL EXEC accepts a variable holding a procedure name, so @store carries
                    // the procedure name as a value.
                    cmd.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @Ma_dvcs, @Tk_sc, @Bac_tk, @condition";
                    cmd.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = tempStoreProc;
                    cmd.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = tk;
                    // Dates are sent as yyyyMMdd strings, not as date parameters.
                    cmd.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", tu_ngay); ;
                    cmd.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.VarChar).Value = string.Format("{0:yyyyMMdd}", den_ngay); ;
                    cmd.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs;
                    cmd.Parameters.Add("@Tk_sc", System.Data.SqlDbType.VarChar).Value = tk_sc;
                    cmd.Parameters.Add("@Bac_tk", System.Data.SqlDbType.VarChar).Value = bac_tk;
                    cmd.Parameters.Add("@condition", System.Data.SqlDbType.VarChar).Value = condition;

                    // Only the last table of the result is used; any earlier tables are ignored.
                    dstmp = SysObj.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[dstmp.Tables.Count - 1].TableName = "tableDetail";
                        // Copy is needed because the table still belongs to dstmp, and a DataTable
                        // can belong to only one DataSet.
                        dsGlso1.Tables.Add(dstmp.Tables["tableDetail"].Copy());
                        dsReport.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());
                        // The grid binds to the DefaultView, so the RowFilter set by F11 applies
                        // to it directly.
                        oBrowse = new FormBrowse(SysObj, dsGlso1.Tables["tableDetail"].DefaultView, tempTableShow);
                        oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                        oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                        oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);
                        oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                        oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                        oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                        oBrowse.frmBrw.Deactivated +=new System.EventHandler(frmBrw_Deactivated);
                        oBrowse.frmBrw.Title = Title;
                    }
                }
                else
                {
                    // Reload path: the parameters already exist, so only their values are
                    // replaced.
                    if (dsGlso1 == null || dstmp == null) return;
                    cmd.Parameters["@tk"].Value = tk;
                    cmd.Parameters["@ngay_ct1"].Value = string.Format("{0:yyyyMMdd}", tu_ngay);
                    cmd.Parameters["@ngay_ct2"].Value = string.Format("{0:yyyyMMdd}", den_ngay);
                    cmd.Parameters["@Ma_dvcs"].Value = ma_dvcs;
                    cmd.Parameters["@Tk_sc"].Value = tk_sc;
                    cmd.Parameters["@Bac_tk"].Value = bac_tk;
                    cmd.Parameters["@condition"].Value = condition;
                    // The previous result may lack "tableDetail" after an earlier failed reload,
                    // so it is removed only when present.
                    if (dstmp.Tables.Contains("tableDetail"))
                        dstmp.Tables.Remove("tableDetail");
                    
                    // If this run returns no tables, dsGlso1 and dsReport keep the previous data.
                    dstmp = SysObj.ExcuteReader(cmd);
                    if (dstmp != null && dstmp.Tables.Count > 0)
                    {
                        dstmp.Tables[dstmp.Tables.Count - 1].TableName = "tableDetail";
                        // The old tables are removed before the new ones are added, because adding
                        // a second table with the same name throws.
                        dsGlso1.Tables.Remove("tableDetail");
                        dsReport.Tables.Remove("tableInfo");
                        dsReport.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());
                        dsGlso1.Tables.Add(dstmp.Tables["tableDetail"].Copy());

                        // Rebinds the grid to the new view, then clears and rebuilds its summaries
                        // for the new rows.
                        oBrowse.frmBrw.oBrowse.DataSource = dsGlso1.Tables["tableDetail"].DefaultView;
                        oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                        oBrowse.UpdateSumaryFields();
                        oBrowse.SetActiveRecord();

                    }
                }


                // For languages other than "V", N/C sides become Dr/Cr in place. Each check runs
                // after the one before it, so "N" becomes "Dr" and then fails the "C" test. Rows
                // that are already converted are left as they are when a failed reload repeats
                // this loop.
                if (!M_LAN.Equals("V"))
                {
                    for (int i = 0; i < dsGlso1.Tables["tableDetail"].Rows.Count; i++)
                    {
                        if (dsGlso1.Tables["tableDetail"].Rows[i]["no_co1"].ToString().Trim().Equals("N"))
                            dsGlso1.Tables["tableDetail"].Rows[i]["no_co1"] = "Dr";

                        if (dsGlso1.Tables["tableDetail"].Rows[i]["no_co1"].ToString().Trim().Equals("C"))
                            dsGlso1.Tables["tableDetail"].Rows[i]["no_co1"] = "Cr";

                        if (dsGlso1.Tables["tableDetail"].Rows[i]["no_co2"].ToString().Trim().Equals("N"))
                            dsGlso1.Tables["tableDetail"].Rows[i]["no_co2"] = "Dr";

                        if (dsGlso1.Tables["tableDetail"].Rows[i]["no_co2"].ToString().Trim().Equals("C"))
                            dsGlso1.Tables["tableDetail"].Rows[i]["no_co2"] = "Cr";
                    }
                }
                // On first load the browser is shown modally, and the filter dialog is closed only
                // after the browser closes.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "GLSO1FC_2";
                    oBrowse.ShowDialog();
                    _Form.Close();
                }

            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so callers continue after a failed load.
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Shows the filter dialog again in reload mode. Its Closing handler cancels the close and
        /// hides it instead, so the same instance and its values stay available to Ctrl+R.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.txtngay_ct1.Focus();
            _Form.Closing += delegate(object ss, CancelEventArgs ee)
            {
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        static CancelEventHandler d = null;

        /// <summary>
        /// Commits any pending cell edit. If the active cell is the tag column, focus moves to that
        /// row's tk cell. Print calls this with null arguments, which is safe because they are
        /// unused.
        /// </summary>
        static void frmBrw_Deactivated(object sender, System.EventArgs e)
        {

            oBrowse.DataGrid.ExecuteCommand(DataPresenterCommands.EndEditModeAndAcceptChanges);
            if (oBrowse.DataGrid.ActiveCell != null)
            {
                Cell r = oBrowse.DataGrid.ActiveCell;
                if (r.Field.Name == "tag")
                {
                    Record rc = r.Record;
                    if (rc is DataRecord)
                        oBrowse.DataGrid.ActiveCell = (rc as DataRecord).Cells["tk"];
                }
            }
        }

        /// <summary>
        /// Builds a RowFilter from the dialog; each checked option reassigns temp, so the last one
        /// checked wins. For example, rdoBac with "2" and rdoTkCt gives "bac_tk &lt;=2 AND loai_tk
        /// = 1", and an empty result clears the filter.
        /// </summary>
        static void oBrowse_F11(object sender, System.EventArgs e)
        {
            GLSO1FCF10 f = new GLSO1FCF10();
            if (StartupBase.M_LAN != "V") f.Title = "Filter";
            SysFunc.LoadIcon(f);
            string temp = "";
            if (f.ShowDialog() == true)
            {
                temp = "";
                if ((bool)f.rdoSc.IsChecked && f.txtSc.Text.Trim() == "1")
                {
                    temp = "tk_sc=" + f.txtSc.Text;
                }
                if ((bool)f.rdoTk.IsChecked)
                {
                    // Single quotes are doubled for the RowFilter literal, so O'B becomes O''B,
                    // and the trailing % makes it a prefix match.
                    temp = "tk LIKE '" + f.txtTk.Text.Trim().Replace("'", "''") + "%'";
                }
                if ((bool)f.rdoBac.IsChecked)
                {
                    temp = "bac_tk <=" + f.txtBac.Text;
                    if (f.rdoTkCt.IsChecked == true)
                        temp += " AND loai_tk = 1";
                }

                (oBrowse.DataGrid.DataSource as DataView).RowFilter = temp;
            }

        }

        /// <summary>
        /// Ctrl+A tags all rows, Ctrl+U untags them, and Space with no modifier toggles the active
        /// row.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (e.Key == System.Windows.Input.Key.A)
                    SelectAll(true);
                if (e.Key == System.Windows.Input.Key.U)
                    SelectAll(false);
            }
            // F5 is tested through the keyboard state and runs only without modifiers.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.F5) && System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None)
            {
                oBrowse_F5 (null,null);
            }
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.None && e.Key == System.Windows.Input.Key.Space)
                SelectEntry(); 
        }

        /// <summary>
        /// Runs the detail procedure for the active row's account and shows it in a second browser,
        /// with three summary rows for opening balance, period totals and closing balance.
        /// </summary>
        static void oBrowse_F5(object sender, System.EventArgs e)
        {
           if (oBrowse.ActiveRecord == null) return;
            string storeProc = CommandInfo["store_proc"].ToString();
            string tempStoreProc = storeProc.Split('|')[1];
            string tableShow = GetTableShow(KindStyleReport);
            string tempTableShow = tableShow.Split('|')[1];
            
            // The underlying data row supplies no_co_nt1 and no_co_nt2, which are not grid cells
            // read below.
            DataRowView dr = (DataRowView)oBrowse.ActiveRecord.DataItem;
            try
            {
                SqlCommand cmd1 = new SqlCommand();
                cmd1.CommandText = "EXEC @store @tk, @ngay_ct1, @ngay_ct2, @Ma_dvcs, @LoaiBC";
                cmd1.Parameters.Add("@store", System.Data.SqlDbType.VarChar).Value = tempStoreProc;
                cmd1.Parameters.Add("@tk", System.Data.SqlDbType.VarChar).Value = oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();
                // Reuses the dates and unit from the last report run, so the detail covers the
                // same period.
                cmd1.Parameters.Add("@ngay_ct1", System.Data.SqlDbType.VarChar).Value = cmd.Parameters["@ngay_ct1"].Value;
                cmd1.Parameters.Add("@ngay_ct2", System.Data.SqlDbType.VarChar).Value = cmd.Parameters["@ngay_ct2"].Value;
                cmd1.Parameters.Add("@Ma_dvcs", System.Data.SqlDbType.VarChar).Value = cmd.Parameters["@ma_dvcs"].Value;
                cmd1.Parameters.Add("@LoaiBC", System.Data.SqlDbType.Int).Value = LoaiBC;
               DataSet ds1 = SysObj.ExcuteReader(cmd1);
               FormBrowse f = new FormBrowse(SysObj, ds1.Tables[ds1.Tables.Count - 1].DefaultView, tempTableShow);

               f.frmBrw.Title = (M_LAN == "V" ? "Chi tiet phat sinh cua tk " : "Detail of arising: Acc ") + oBrowse.ActiveRecord.Cells["tk"].Value.ToString().Trim();

               string StrDauKySoDuNo = M_LAN == "V"? "Số dư đầu kỳ:" : "Opening balance:";
               string StrPsTrongKy = M_LAN == "V" ? "Tổng phát sinh trong kỳ:" : "Total arising amount:";
               string StrCuoiKySoDuNo = M_LAN == "V" ? "Số dư cuối kỳ:" : "Closing balance:";

               decimal du_dau = DecimalTryParse(oBrowse.ActiveRecord.Cells["du_dau"].Value);
               decimal du_dau_nt = DecimalTryParse(oBrowse.ActiveRecord.Cells["du_dau_nt"].Value);
               string no_co1 = oBrowse.ActiveRecord.Cells["no_co1"].Value.ToString();
               string no_co_nt1 = dr["no_co_nt1"].ToString();
               // Both N/C and Dr/Cr are accepted, because rows are converted to Dr/Cr for
               // languages other than "V".
               switch (no_co1)
               {
                   case "N":
                   case "Dr":
                       StrDauKySoDuNo = M_LAN == "V" ? "Số dư nợ đầu kỳ:" : "Opening debit balance:";
                       break;
                   case "C":
                   case "Cr":
                       StrDauKySoDuNo = M_LAN == "V" ? "Số dư có đầu kỳ:" : "Opening credit balance:";
                       break;
                   default:
                       StrDauKySoDuNo = M_LAN == "V" ? "Số dư đầu kỳ:" : "Opening balance:";
                       break;
               }
               decimal du_cuoi = DecimalTryParse(oBrowse.ActiveRecord.Cells["du_cuoi"].Value);
               decimal du_cuoi_nt = DecimalTryParse(oBrowse.ActiveRecord.Cells["du_cuoi_nt"].Value);
               string no_co2 = oBrowse.ActiveRecord.Cells["no_co2"].Value.ToString();
               string no_co_nt2 = dr["no_co_nt2"].ToString();
               switch (no_co2)
               {
                   case "N":
                   case "Dr":
                       StrCuoiKySoDuNo = M_LAN == "V" ? "Số dư nợ cuối kỳ:" : "Closing debit balance:";
                       break;
                   case "C":
                   case "Cr":
                       StrCuoiKySoDuNo = M_LAN == "V" ? "Số dư có cuối kỳ:" : "Closing credit balance:";
                       break;
                   default:
                       StrCuoiKySoDuNo = M_LAN == "V" ? "Số dư cuối kỳ:" : "Closing balance:";
                       break;
               }
               decimal ps_no = DecimalTryParse(oBrowse.ActiveRecord.Cells["ps_no"].Value);
               decimal ps_co = DecimalTryParse(oBrowse.ActiveRecord.Cells["ps_co"].Value);
               decimal ps_no_nt = DecimalTryParse(oBrowse.ActiveRecord.Cells["ps_no_nt"].Value);
               decimal ps_co_nt = DecimalTryParse(oBrowse.ActiveRecord.Cells["ps_co_nt"].Value);


               // Each balance is placed in the debit or the credit column by its side, and the
               // other column gets zero. For example, no_co1 "C" with du_dau 500 puts 0 under
               // ps_no and 500 under ps_co, both formatted with M_IP_TIEN.
               f.AddValueSummary(
                   new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                   new string[] { StrDauKySoDuNo, (no_co1 == "N" || no_co1 == "Dr" ? du_dau : 0m).ToString(M_IP_TIEN), (no_co1 == "C" || no_co1 == "Cr" ? du_dau : 0m).ToString(M_IP_TIEN), (no_co_nt1 == "N" || no_co_nt1 == "Dr" ? du_dau_nt : 0m).ToString(M_IP_TIEN_NT), (no_co_nt1 == "C" || no_co_nt1 == "Cr" ? du_dau_nt : 0m).ToString(M_IP_TIEN_NT) });
               f.AddValueSummary(
                   new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                   new string[] { StrPsTrongKy, ps_no.ToString(M_IP_TIEN), ps_co.ToString(M_IP_TIEN), ps_no_nt.ToString(M_IP_TIEN_NT), ps_co_nt.ToString(M_IP_TIEN_NT) });
               f.AddValueSummary(
                   new string[] { "dien_giai", "ps_no", "ps_co", "ps_no_nt", "ps_co_nt" },
                   new string[] { StrCuoiKySoDuNo, (no_co2 == "N" || no_co2 == "Dr" ? du_cuoi : 0m).ToString(M_IP_TIEN), (no_co2 == "C" || no_co2 == "Cr" ? du_cuoi : 0m).ToString(M_IP_TIEN), (no_co_nt2 == "N" || no_co_nt2 == "Dr" ? du_cuoi_nt : 0m).ToString(M_IP_TIEN_NT), (no_co_nt2 == "C" || no_co_nt2 == "Cr" ? du_cuoi_nt : 0m).ToString(M_IP_TIEN_NT) });

               System.Diagnostics.Debug.WriteLine(tempTableShow);

               // Verify only writes debug messages for listed fields that are missing from the
               // detail table.
               Verify(ds1.Tables[ds1.Tables.Count - 1], tempTableShow);
               f.frmBrw.LanguageID = "GLSO1FC_3";
               f.ShowDialog();
           }
           catch (Exception ex)
           {
               ErrorLog.CatchMessage(ex);
           }
        }

        /// <summary>
        /// Reloads with the filter dialog's current values and the last template index. Re-running
        /// the account lookup refreshes the account names; they stay empty if the lookup finds no
        /// row.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            
            string filters = _Form.getfilter();
            string tenTk="";
            string tenTk2="";
            _Form.txttk.SearchInit();
            if (_Form.txttk.RowResult != null)
            {
                tenTk = _Form.txttk.RowResult["ten_tk"].ToString();
                tenTk2 = _Form.txttk.RowResult["ten_tk2"].ToString();                
            }

            CallReport(false, _Form.txttk.Text.Trim(), _Form.txtMaDVCS.Text, tenTk, tenTk2, _Form.txtngay_ct1.Value,
                _Form.txtngay_ct2.Value, KindStyleReport, 0, _Form.txttk_sc.Text, _Form.txtBac_tk.Text, filters);

        }
        static void oBrowse_F7(object sender, System.EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Commits edits first so that tags just clicked are counted. For example, tagged rows 111
        /// and 112 give "111;112". A warning appears if none are tagged, and all tags are cleared
        /// afterwards.
        /// </summary>
        static void Print()
        {
            frmBrw_Deactivated(null, null);
            if (oBrowse.DataGrid.ActiveCell != null)
                oBrowse.DataGrid.ActiveCell.EndEditMode();
            if (oBrowse.DataGrid.ActiveRecord != null)
                (oBrowse.DataGrid.ActiveRecord as DataRecord).Update();
            dsGlso1.Tables["tableDetail"].AcceptChanges();
            selected = "";
            for (int i = 0; i < dsGlso1.Tables["tableDetail"].Rows.Count; i++)
            {
                // The tag is compared through bool.ToString, so only a true value matches "True".
                if (dsGlso1.Tables["tableDetail"].Rows[i]["tag"].ToString() == "True")
                    selected += (selected == "" ? "" : ";") + dsGlso1.Tables["tableDetail"].Rows[i]["tk"].ToString().Trim();
            }
            if (selected == "")
            {
                ExMessageBox.Show(1090, SysObj, "Phải đánh dấu chọn trước khi in!", "Thong bao", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                FrmPrint inbc = new FrmPrint();
                inbc.Title = M_LAN.Equals("V") ? "Danh muc mau bao cao" : "Report from list";
                inbc.ShowDialog();
            }
            SelectAll(false);
        }

        /// <summary>
        /// A null or DBNull tag becomes false on the first Space; only later presses toggle true
        /// and false.
        /// </summary>
        static void SelectEntry()
        {
            DataRecord r = oBrowse.DataGrid.ActiveRecord as DataRecord;
            if (r == null || r.RecordType != RecordType.DataRecord) return;
            Cell c = r.Cells["tag"];
            if (c.Value == null || (c.Value is DBNull)) c.Value = false;
            else c.Value = (((bool)c.Value) == true ? false : true);
        }

        /// <summary>
        /// Sets every top-level grid record's tag and commits each one, so the change reaches the
        /// DataTable.
        /// </summary>
        static void SelectAll(bool tag)
        {
            DataRecord r;
            for (int i = 0; i < oBrowse.DataGrid.Records.Count; i++)
            {
                r = oBrowse.DataGrid.Records[i] as DataRecord;
                r.Cells["tag"].Value = tag;
                r.Cells["tag"].EndEditMode();
                r.Update();                
            }
        }

        /// <summary>
        /// Picks the field list by language and template index; any index other than 0 or 1 returns
        /// an empty string.
        /// </summary>
        static string GetTableShow(int mau_bc)
        {
            string temp = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc) // vi
                    {
                        case 0:
                            temp = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            temp = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc) // eng
                    {
                        case 0:
                            temp = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            temp = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return temp;
        }
        /// <summary>
        /// Returns 0 for null, DBNull (whose text is empty) or any text that fails to parse in the
        /// current culture.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal val = 0;
            if (value != null) decimal.TryParse(value.ToString(), out val);
            return val;
        }
        /// <summary>
        /// Returns 0 for null or DBNull; other values go through Convert.ToDecimal, which throws if
        /// they cannot convert.
        /// </summary>
        public static decimal ToDec(object value)
        {
            if (value == null || value == DBNull.Value) return 0;
            else return Convert.ToDecimal(value);
        }
        /// <summary>
        /// Returns the count of non-null ma_dvcs values in dmdvcs.
        /// </summary>
        public static int GetCountDVCS()
        {
        	SqlCommand cmd = new SqlCommand();
        	cmd.CommandType = CommandType.Text;
        	cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";
        	int a = int.Parse(SysObj.ExcuteScalar(cmd).ToString());
        	return a;
        }
        /// <summary>
        /// fieldList entries are separated by ';', and only the part before ':' is checked,
        /// case-sensitively. For "tk:Account;ps_no:Debit", tk and ps_no are checked.
        /// </summary>
        public static void Verify(DataTable data, string fieldList)
        {
            if (data == null || data.Columns.Count == 0) return;
            if (fieldList == null || fieldList.Length == 0) return;
            bool ok = false;
            DataColumnCollection cols = data.Columns;
            string[] ss = fieldList.Split(";".ToCharArray());
            string[] fx;
            foreach (string s in ss)
            {
                fx = s.Split(":".ToCharArray());
                ok = false;
                for (int i = 0; i < cols.Count; i++)
                {
                    if (cols[i].ColumnName == fx[0])
                    {
                        ok = true;
                        break;
                    }
                }
                if (!ok)
                    System.Diagnostics.Debug.WriteLine(string.Format("Column {0} is invalid.", fx[0]));
            }
        }
	}
}

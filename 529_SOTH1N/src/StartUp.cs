/*
 * Runs a grouped summary report driven by a command row looked up from the menu id. Run loads
 * options and that row, then shows the FormLoc filter dialog. The first QueryData call goes to
 * CallGridVouchers, which builds the shared static cmd, runs the summary procedure and opens a
 * dynamic browse grid. F5 drills into the active row, CTRL_R reruns the summary with the filter
 * dialog's current values, CTRL_L reopens that dialog and LoadTemplate swaps columns. These
 * handlers all read cmd, oBrowse, CommandInfo and _frmLoc, so CallGridVouchers must have run
 * before any of them fires.
 */
namespace SOTH1N
{
    using SmReport;
    using LorlaNor;
    using Infragistics.Windows.DataPresenter;
    using JalroTra;
    using LorlaNor.SM.FormBrowse;
    using LorlaNor.SM.FormBrowseDynamic;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Infragistics.Windows.Editors;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Data.Common;
    using System.Data.SqlTypes;
    using SmErrorLib;

    class StartUp : StartupBase
    {
        /// <summary>
        /// Reused by every F7 preview: the grid's filtered rows are copied into its "tbDetail"
        /// table and the filter is reset after each preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static string sqlTableView = "v_SOTH1N", SqlTableKey = "stt_rec", SqlTableObjectName = "ten_kh";
        static SqlCommand cmd1 = new SqlCommand();
        /// <summary>
        /// Holds the last summary query; F5 reads its dates, condition and group parameters, and
        /// LoadTemplate reruns it with new select and join values, so it must stay in step with
        /// what the grid shows.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static string TableName = "ct70";
        public static DataTable dtInfo;
        static FormBrowseDynamic oBrowse;

        /// <summary>
        /// Command row for Menu_Id; the columns read here are bar, bar2, store_proc, VBrowse1,
        /// EBrowse1 and rep_file.
        /// </summary>
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;

        /// <summary>
        /// Kept after the first dialog so CTRL_R can read its current filter values and CTRL_L can
        /// show it again.
        /// </summary>
        static FormLoc _frmLoc;

        public override void Run()
        {
            Namespace = "SOTH1N";

            try
            {
                // Any failure while loading options, the command row or the filter dialog is
                // reported in a message box and Run returns.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");


                // With no command row for the menu id, no dialog is shown and Run ends without
                // doing anything else.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc() { Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString()) };
                    // The title comes from bar, or from bar2 when M_LAN is not "V"; Cat_Dau is
                    // applied to both.
                    if (M_LAN != "V") _frmLoc.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    // Blocks until the filter dialog closes.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Picks one dynamicreport row for SOTH1N.exe in the current language. A row matched to
        /// this user's dmbcuser entry sorts first, because unmatched rows get ISNULL(b.id, -1) =
        /// -1; default rows come next. It returns that row's select_cols, and an empty result makes
        /// Rows[0] throw.
        /// </summary>
        public static string Load_Fields()
        {
            string user_name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            string M_LAN = StartUp.M_LAN;
            string select_cols = "";

            string query = @"select TOP 1 a.* 
from dynamicreport a
	LEFT JOIN dmbcuser b
		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name where a.[procedure] LIKE 'SOTH1N.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            SqlCommand _cmdFilter = new SqlCommand(query);
            _cmdFilter.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = user_name;
            _cmdFilter.Parameters.Add("@lan", SqlDbType.NVarChar).Value = M_LAN;
            DataTable _dt = SysObj.ExcuteReader(_cmdFilter).Tables[0];

            select_cols = _dt.Rows[0]["select_cols"].ToString();
            return select_cols;
        }
        /// <summary>
        /// Same row selection as Load_Fields, but it returns the browse column, which holds the
        /// grid's field list.
        /// </summary>
        public static string Load_BrowseFields()
        {
            string select_cols = "";
            string M_LAN = StartUp.M_LAN;
            string user_name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            string queryb2 = @"select TOP 1 a.* 
from dynamicreport a
	LEFT JOIN dmbcuser b
		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name where a.[procedure] LIKE 'SOTH1N.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            SqlCommand _cmd = new SqlCommand(queryb2);
            _cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = user_name;
            _cmd.Parameters.Add("@lan", SqlDbType.NVarChar).Value = M_LAN;
            DataTable _dt = SysObj.ExcuteReader(_cmd).Tables[0];

            select_cols = _dt.Rows[0]["browse"].ToString();
            return select_cols;
        }
        public static void CallGridVouchers(object StartDate, object EndDate, string filter, string outgroup, string ingroup, string ma_vt)
        {
            try
            {
                oBrowse = new FormBrowseDynamic(SysObj, "SOTH1N.exe", sqlTableView);
                DataSet ds;

                string StoreProc = CommandInfo["store_proc"].ToString();
                // store_proc is split on '|': segment 0 is the summary procedure run here, and
                // segment 1 is the detail procedure that F5 runs.
                string[] adStoreProc = StoreProc.Split('|');

                cmd = new SqlCommand();
                // The procedure name is placed in the command text, while the filter values go in
                // as parameters in the fixed order the procedure expects.
                cmd.CommandText = "Exec " + adStoreProc[0] + " @StartDate, @EndDate, @Condition,@OutGroup,@InGroup,@ma_vt, @Select, @Join";
                // A date whose text is empty is sent as ""; otherwise it is cast to DateTime and
                // sent as eight digits, year then month then day.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@OutGroup", SqlDbType.NVarChar).Value = outgroup;
                cmd.Parameters.Add("@InGroup", SqlDbType.NVarChar).Value = ingroup;
                cmd.Parameters.Add("@ma_vt", SqlDbType.NVarChar).Value = ma_vt;
                cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = Load_Fields();
                cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = oBrowse.JoinClause;

                ds = SysObj.ExcuteReader(cmd);
                if (ds != null && ds.Tables.Count > 0)
                {
                    // The procedure is expected to return a summary table first and the rows shown
                    // in the grid second.
                    ds.Tables[0].TableName = "TableTongDorsarel";
                    ds.Tables[1].TableName = "TableCT";
                }

                if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                {
                    if (M_LAN.Equals("V"))
                        oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Split('|')[0].Trim();
                    else
                        oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Split('|')[0].Trim();
                }

                oBrowse.BrowseFields = Load_BrowseFields();

                oBrowse.ObrowseView = ds.Tables["TableCT"].DefaultView;

                oBrowse.frmBrw.oBrowse.DataSource = ds.Tables["TableCT"].DefaultView;

                // LabelClickAction is set at background priority after Loaded, so it runs once the
                // grid has been built.
                oBrowse.frmBrw.Loaded += (s, e) =>
                {
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                    {
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.SortByOneFieldOnly;
                    }));
                };

                // These handlers rely on the static oBrowse and cmd set above.
                oBrowse.F5 += oBrowse_F5;
                oBrowse.F7 += oBrowse_F7;
                oBrowse.frmBrw.PreviewKeyDown += frmBrw_PreviewKeyDown;
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;
                oBrowse.LoadTemplate += oBrowse_LoadTemplate;

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "SOTH1N_1";

                // Blocks while the browse is open; closing it shuts down the application.
                oBrowse.ShowDialog();
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one, so wrapped errors report
                // their underlying cause.
                MessageBox.Show((ex.InnerException ?? ex).Message);
            }
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            // Previews the rep_file report using only the rows currently visible in the grid, then
            // clears the copied filter for the next preview.
            ReportManager report = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            report.Preview(DataSourceReport);
            LorlaNor.SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }
        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers.Equals(ModifierKeys.None)) //Case Keyboard.Modifiers.Equals(ModifierKeys.None) to indicate non entry from other key combinations like; (Ctrl + F5)
            {
                oBrowse_F5(null, null);
            }
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
            // F5 with no active record does nothing.
            if (oBrowse.ActiveRecord == null)
            {
                return;
            }
            try
            {
                // Builds the drill-down condition from the summary filter plus one equality per
                // group column. For example, @InGroup "a,b" with row values x and y appends " AND
                // a LIKE 'x' AND b LIKE 'y'", with quotes inside values doubled.
                var ifAdvance = cmd.Parameters["@Condition"].Value.ToString();
                var Nhom = cmd.Parameters["@InGroup"].Value.ToString();
                string[] manhom = Nhom.Split(',');
                DataRowView selectedRow = oBrowse.ActiveRecord.DataItem as DataRowView;
                foreach (string column in manhom)
                {
                    ifAdvance += " AND " + column + " LIKE '" + selectedRow[column.Trim()].ToString().Trim().Replace("'", "''") + "'";
                }

                string StoreProc = CommandInfo["store_proc"].ToString();
                string[] adStoreProc = StoreProc.Split('|');
                SqlCommand Details;
                Details = new SqlCommand();
                // EXEC @store runs the procedure whose name is the value of @store, here segment 1
                // of store_proc.
                Details.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance";
                Details.Parameters.Add("@store", SqlDbType.VarChar).Value = adStoreProc[1];
                // Reuses the summary's date strings, so the detail covers the same period.
                Details.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = cmd.Parameters["@StartDate"].Value;
                Details.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = cmd.Parameters["@EndDate"].Value;
                Details.Parameters.Add("@advance", SqlDbType.NVarChar).Value = ifAdvance;

                DataSet ds = SysObj.ExcuteReader(Details);

                string VBrowse_tag_ = "";

                // Ktra_mau true selects segment 1 of VBrowse1 or EBrowse1 as the field list, and
                // false selects segment 2.
                if (!Ktra_mau())
                {
                    if (M_LAN.Equals("V"))
                    {
                        VBrowse_tag_ = CommandInfo["VBrowse1"].ToString().Split('|')[2].Trim();
                    }
                    else
                    {
                        VBrowse_tag_ = CommandInfo["EBrowse1"].ToString().Split('|')[2].Trim();
                    }
                }
                else
                {
                    if (M_LAN.Equals("V"))
                    {
                        VBrowse_tag_ = CommandInfo["VBrowse1"].ToString().Split('|')[1].Trim();
                    }
                    else
                    {
                        VBrowse_tag_ = CommandInfo["EBrowse1"].ToString().Split('|')[1].Trim();
                    }
                }

                // The detail grid shows the second table returned by the detail procedure.
                FormBrowse form = new FormBrowse(SysObj, ds.Tables[1].DefaultView, VBrowse_tag_);
                form.frmBrw.EscToClose = true;
                form.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                form.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Chi tiet p.sinh" : "Details arising");
                form.frmBrw.LanguageID = "SOTH1N_2";

                form.ShowDialog();
            }
            catch(Exception ex)
            {
                // Errors from the drill-down go to ErrorLog rather than a message box.
                ErrorLog.CatchMessage(ex);
            }
        }
        /// <summary>
        /// Reads mau from the same user and language row as Load_Fields: 1 gives false, 0 gives
        /// true, and any other integer also gives true. A non-integer or empty value makes
        /// int.Parse throw.
        /// </summary>
        public static bool Ktra_mau()
        {
            bool flag = true;

            string user_name = SysObj.UserInfo.Rows[0]["user_name"].ToString();
            string M_LAN = StartUp.M_LAN;
            string queryb2 = @"select TOP 1 a.* 
from dynamicreport a
	LEFT JOIN dmbcuser b
		ON a.[procedure] = b.ma_file
			AND a.id = b.id
			AND b.user_name LIKE @user_name where a.[procedure] LIKE 'SOTH1N.exe' AND a.lan = @lan ORDER BY ISNULL(b.id, -1) DESC, [default] DESC";
            SqlCommand _cmd = new SqlCommand(queryb2);
            _cmd.Parameters.Add("@user_name", SqlDbType.NVarChar).Value = user_name;
            _cmd.Parameters.Add("@lan", SqlDbType.NVarChar).Value = M_LAN;
            DataTable _dt = SysObj.ExcuteReader(_cmd).Tables[0];

            string mau_file = _dt.Rows[0]["ten_dstruong"].ToString();
            int mau_dotable = int.Parse(_dt.Rows[0]["mau"].ToString());

            if (mau_dotable == 1) return false;
            else
            if(mau_dotable == 0) return true;

            return flag;
        }
        /// <summary>
        /// Reruns the last summary with a template's select and join but the same dates and
        /// filters, then rebuilds the grid layout from vbrowse over the second result table.
        /// </summary>
        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            cmd.Parameters["@Select"].Value = select;
            cmd.Parameters["@Join"].Value = join;
            DataSet dsTable = SysObj.ExcuteReader(cmd);
            DataTable dtTable = dsTable.Tables[1];
            // The detail table is taken out of its DataSet before it becomes the grid's data
            // source.
            dsTable.Tables.Remove(dtTable);

            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, dtTable);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);
            oBrowse.frmBrw.oBrowse.DataSource = dtTable.DefaultView;

            // Summary definitions from the previous layout are dropped before the summary fields
            // are updated.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

            oBrowse.SetActiveRecord();
            oBrowse.UpdateSumaryFields();
        }
        /// <summary>
        /// On first load it hands off to CallGridVouchers. Later calls rebuild cmd with
        /// oBrowse.SelectedFields instead of Load_Fields, so columns chosen through a template are
        /// kept, and they require oBrowse to exist already.
        /// </summary>
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter,string outgroup,string ingroup, string ma_vt)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, outgroup, ingroup, ma_vt);
                }
                else
                {
                    string StoreProc = CommandInfo["store_proc"].ToString();
                    string[] aStoreProc = StoreProc.Split('|');
                    cmd = new SqlCommand();
                    cmd.CommandText = "Exec " + aStoreProc[0] + " @StartDate, @EndDate, @Condition,@OutGroup,@InGroup,@ma_vt, @Select, @Join";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@OutGroup", SqlDbType.NVarChar).Value = outgroup;
                    cmd.Parameters.Add("@InGroup", SqlDbType.NVarChar).Value = ingroup;
                    cmd.Parameters.Add("@ma_vt", SqlDbType.NVarChar).Value = ma_vt;
                    cmd.Parameters.Add("@Select", SqlDbType.NVarChar).Value = oBrowse.SelectedFields;
                    cmd.Parameters.Add("@Join", SqlDbType.NVarChar).Value = oBrowse.JoinClause;

                    DataSet ds = SysObj.ExcuteReader(cmd);
                    // Expects two result tables, as CallGridVouchers does, and replaces only the
                    // grid's view while keeping its layout.
                    ds.Tables[0].TableName = "TableTongDorsarel";
                    ds.Tables[1].TableName = "TableCT";
                    oBrowse.ObrowseView = ds.Tables["TableCT"].DefaultView;
                    oBrowse.SetActiveRecord();

                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                    oBrowse.UpdateSumaryFields();

                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button).IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// Reads the filter dialog's current values and reruns the summary. When index "0" is
        /// selected in txtNhom, ingroup is item 0's value alone and outgroup stays empty. Otherwise
        /// each of items 1..n goes to ingroup if selected and to outgroup if not, joined by commas
        /// with the trailing comma removed. For example, four items with only "2" selected give
        /// ingroup = value2 and outgroup = value1,value3.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();


            string indexngnhom = _frmLoc.txtNhom.GetListIndex();
            string[] connhom = indexngnhom.Split(',');
            string outgroup = "";
            string ingroup = "";
            string ma_vt = "";

            if (!string.IsNullOrEmpty(_frmLoc.txtMaVT.Text))
                ma_vt = _frmLoc.txtMaVT.Text.ToString();

            if (connhom.Contains("0"))
            {
                ingroup = (_frmLoc.txtNhom.Items[0] as JalroTra.ExComboBoxDataItem).Value.ToString();
            }
            else
            {
                for (int i = 1; i < _frmLoc.txtNhom.Items.Count; i++)
                {
                    if (connhom.Contains(i.ToString()))
                    {
                        ingroup += (_frmLoc.txtNhom.Items[i] as JalroTra.ExComboBoxDataItem).Value.ToString() + ",";
                    }
                    else
                    {
                        outgroup += (_frmLoc.txtNhom.Items[i] as JalroTra.ExComboBoxDataItem).Value.ToString() + ",";
                    }
                }
                if (!string.IsNullOrEmpty(ingroup)) ingroup = ingroup.Substring(0, ingroup.Length - 1);
                if (!string.IsNullOrEmpty(outgroup)) outgroup = outgroup.Substring(0, outgroup.Length - 1);
            }

            // false keeps the existing browse open and refreshes it in place.
            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, outgroup, ingroup, ma_vt);
        }
        /// <summary>
        /// Shows the filter dialog again. Closing it is cancelled and the dialog is hidden instead,
        /// so the same instance and its values stay available to CTRL_R.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;

            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new Action(delegate
            {
                // Focus is set at background priority so it runs after the window has become
                // visible.
                _frmLoc.TxtStartDateTime.Focus();
            }), DispatcherPriority.Background);
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }
    }
}

/*
 * Runs a filter-then-browse report session. Run loads the command record for Menu_Id and shows
 * FrmLoc modally. FrmLoc's OK calls CallGridVouchers, which runs the command's stored procedure
 * with the built filter and, on first load, opens the browse grid modally inside that call. From
 * the grid, Ctrl+R reruns the query into the same grid, Ctrl+L reshows the hidden filter form, and
 * F7 previews the report. All state is shared through static fields, so CommandInfo must be loaded
 * by Run before anything else is called.
 */
using System;
using System.Data;
using System.Windows;
using System.Data.SqlClient;
using System.Windows.Media;
using JalroTra;
using System.Windows.Controls;

namespace ZCCOTDBK2
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Filter form for the whole session; it is hidden rather than closed between searches so
        /// it can be reshown.
        /// </summary>
        private static FrmLoc _frmSearch;
        /// <summary>
        /// Set true once the browse dialog returns; until then the Closing handler added in
        /// oBrowse_CTRL_L cancels closing of the filter form.
        /// </summary>
        private static bool browseClosed;
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// One-row table of the two date bounds, filled by FrmLoc and copied into every result set.
        /// </summary>
        public static DataTable tbInfo = new DataTable("tbInfo");
        public static DataRow CommandInfo;
        private static SqlCommand cmd;
        public static DataSet dsReport = new DataSet();
        public static String ma_td1, Ma_dvcs;
        public static string Trang_thai="";
        public static String M_ma_nt0;
        public override void Run()
        {
            StartupBase.Namespace = GetType().Namespace;
            try
            {
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                // Without a command record nothing can be built, so the user is told and the
                // process exits.
                if (CommandInfo == null)
                {
                    ExMessageBox.Show(140, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "",
                                                   MessageBoxButton.OK, MessageBoxImage.Information);
                    Environment.Exit(0);
                    return;
                }
                // The command's parameter text becomes the default status filter shown in FrmLoc.
                Trang_thai = CommandInfo["parameter"].ToString().Trim();
                _frmSearch = new FrmLoc();
                browseClosed = false;
                _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                if (M_LAN != "V") _frmSearch.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                // This blocks for the whole session, because the browse grid is opened modally
                // from inside FrmLoc's OK handler.
                _frmSearch.ShowDialog();
            }
            catch (Exception ex)
            {

                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
            // The process exits whether the session ended normally or through a logged exception.
            Environment.Exit(0);
        }

        public static void CallGridVouchers(Boolean isFirstLoad, String filter)
        {
            try
            {
                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // store_proc may hold several names separated by '|', and only the first is
                    // run; for example "p1|p2" gives "Exec p1 @Filter".
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @Filter";
                    cmd.Parameters.Add("@Filter", SqlDbType.VarChar).Value = filter;

                    dsReport = SysObj.ExcuteReader(cmd);
                    // The name tbDetail is what the F7 filter copy and reset look up.
                    dsReport.Tables[0].TableName = "tbDetail";
                    // A copy is added because the static tbInfo is reused across refreshes and a
                    // DataTable can belong to only one DataSet.
                    dsReport.Tables.Add(tbInfo.Copy());

                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dsReport.Tables[0].DefaultView, GetTableShow(false));
                    oBrowse.frmBrw.ShowInTaskbar = true;

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V") oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());

                    oBrowse.frmBrw.LanguageID = "ZCCOTDBK2_1"; // truyen trình tu cot muon hien thi
                }
                else
                {
                    // A refresh depends on cmd and oBrowse having been built by an earlier first
                    // load.
                    cmd.Parameters["@Filter"].Value = filter;

                    dsReport = SysObj.ExcuteReader(cmd);
                    dsReport.Tables[0].TableName = "tbDetail";
                    dsReport.Tables.Add(tbInfo.Copy());

                    string tableShow = GetTableShow(false);

                    // The field layout and sum fields are rebuilt against the new table before it
                    // becomes the grid's data source.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    var fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow, dsReport.Tables[0]);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow);
                    oBrowse.DataGrid.DataSource = dsReport.Tables[0].DefaultView;

                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();

                }

                // Rows whose tag column equals "0" are drawn in black bold text; this runs after
                // every load.
                SetRowColorByTag(oBrowse, "tag", "0", System.Windows.Media.Color.FromRgb(0, 0, 0));

                if (isFirstLoad)
                {
                    // The browse dialog blocks here, then browseClosed lets the filter form close,
                    // which returns control to Run.
                    oBrowse.ShowDialog();
                    browseClosed = true;
                    _frmSearch.Close();
                }
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // With isFirstLoad false, the next OK refreshes this grid and does not add the tbInfo
            // columns again.
            _frmSearch.isFirstLoad = false;
            _frmSearch.Visibility = Visibility.Visible;
            _frmSearch.txtMa_vv.IsFocus = true;
            // While the browse is open, closing the filter form only hides it.
            _frmSearch.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _frmSearch.Visibility = Visibility.Hidden; };
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, _frmSearch.GetFilter());
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager repManager = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), 0);
            // The report receives only the rows left by the grid's current filter; the filter on
            // tbDetail is reset after the preview.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            repManager.Preview(dsReport);
            LorlaNor.SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        /// <summary>
        /// Adds to the cell-area style a MultiDataTrigger whose conditions pair the
        /// semicolon-separated column names and values by index, all of which must match. For
        /// example, "tag;x" with "0;1" needs tag = "0" and x = "1". The number of conditions
        /// follows the value list.
        /// </summary>
        private static void SetRowColorByTag(LorlaNor.SM.FormBrowse.FormBrowse frmBrw, string ColumnTag, string ArrValue, Color color)
        {
            System.Windows.Style oldStyle = frmBrw.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle;
            System.Windows.Style newStyle = new System.Windows.Style(typeof(Infragistics.Windows.DataPresenter.DataRecordCellArea));

            // Each call bases the new style on the current one, or on the Office2k7Blue theme
            // style when none is set yet.
            if (oldStyle == null)
            {
                newStyle.BasedOn = Infragistics.Windows.Themes.DataPresenterResourceSet<Infragistics.Windows.Themes.DataPresenterOffice2k7Blue.Locator>.DataRecordCellArea;
            }
            else
            {
                newStyle.BasedOn = oldStyle;
            }

            string[] lstColumn = ColumnTag.Split(';');
            string[] lstValue = ArrValue.Split(';');

            System.Windows.MultiDataTrigger mdt = new System.Windows.MultiDataTrigger();
            for (int i = 0; i < lstValue.Length; i++)
            {
                // The path is resolved from the cell area itself to the record's data item column.
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Record.DataItem." + lstColumn[i]);
                binding.RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.Self);
                System.Windows.Condition condition = new System.Windows.Condition(binding, lstValue[i]);
                mdt.Conditions.Add(condition);
            }
            var setter = new System.Windows.Setter(System.Windows.Controls.Control.ForegroundProperty, new SolidColorBrush(color));
            mdt.Setters.Add(setter);

            setter = new System.Windows.Setter(System.Windows.Controls.Control.FontWeightProperty, System.Windows.FontWeights.Bold);
            mdt.Setters.Add(setter);

            newStyle.Triggers.Add(mdt);

            try
            {
                frmBrw.frmBrw.oBrowse.FieldLayoutSettings.DataRecordCellAreaStyle = newStyle;
            }
            catch (Exception ex) { SmErrorLib.ErrorLog.CatchMessage(ex); }
        }



        /// <summary>
        /// Picks Vbrowse1 when the M_LAN option is "V" in any case, otherwise Ebrowse1. It splits
        /// the text on '|' and returns part 0, or part 1 when detail is true; for example "X|Y"
        /// with detail false gives "X".
        /// </summary>
        public static string GetTableShow(bool detail)
        {
            string result = string.Empty;
            string language = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (language)
            {
                case "V":
                    result = detail ? CommandInfo["Vbrowse1"].ToString().Split('|')[1] : CommandInfo["Vbrowse1"].ToString().Split('|')[0];
                    break;
                default:
                    result = detail ? CommandInfo["Ebrowse1"].ToString().Split('|')[1] : CommandInfo["Ebrowse1"].ToString().Split('|')[0];
                    break;
            }

            return result;
        }

    }
}

/*
 * Runs a filter-then-browse workflow: Run reads system options and the menu's command row, shows
 * the FormLoc filter dialog, and ends the process when that dialog closes. CallGridVouchers builds
 * one SqlCommand that runs the first stored procedure listed in the command row, loads its result
 * into a dynamic browse grid, and wires the grid's key events. Later refreshes from QueryData and
 * from template changes reuse that same command and change only its parameters. All shared state
 * lives in static fields, so CallGridVouchers must run before QueryData(false) or LoadTemplate.
 * Ctrl+L reopens the filter form, Ctrl+R queries again with its values, and F7 previews a report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

// Load dynamic
using System.Data.SqlClient;
using System.Reflection;

// Load shared
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowseDynamic;

namespace INBK1NX_2
{
    class StartUp : StartupBase
    {
        #region Public attributes
        /// <summary>
        /// Built in Run with only StartDate and EndDate text columns; the shown code adds no rows
        /// to it.
        /// </summary>
        public static DataTable dtInfo;
        static FormBrowseDynamic oBrowse;
      
        /// <summary>
        /// Replaced on every query with a copy of the grid's rows, and read by the F7 report
        /// preview.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DataRow CommandInfo;
        public static string sqlTableView = "v_ct70";
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        static SqlCommand cmd1 = new SqlCommand();
        /// <summary>
        /// Built once by CallGridVouchers and then reused by QueryData and oBrowse_LoadTemplate,
        /// which look up its parameters by name.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static string TableName = "ct70";
        #endregion

        static FormLoc _frmLoc = null;

        public override void Run()
        {
            // Set first so the base class sees this module's namespace before any option or
            // command lookup.
            Namespace = "INBK1NX_2";

            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                DateTime dtStart = DateTime.Now;
                // When this is null, no form is shown and control falls through to
                // Environment.Exit.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");


                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    // Any language value other than "V" replaces the title taken from "bar" with
                    // the one from "bar2".
                    if (M_LAN != "V") _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    DateTime dtFinish = DateTime.Now;

                    _frmLoc.ShowDialog();
                 }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Runs after the dialog closes or after an error message, so the process always ends
            // here.
            Environment.Exit(0);
        }

        public static void CallGridVouchers(Object StartDate, Object EndDate, string filter, string filteradv, string MaVT)
        {
            try
            {
                oBrowse = new FormBrowseDynamic(SysObj, "INBK1NX_2.exe", sqlTableView);
                // Language-specific browse fields from the command row are used only when the
                // browse has no field list of its own.
                if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                {
                    if (StartupBase.M_LAN.Equals("V"))
                    {
                        oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Trim();
                    }
                    else
                    {
                        oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Trim();
                    }
                }
                // The field list is read after the language fallback above, so the first query
                // returns the columns the grid layout shows.
                string strRetFieldList = LorlaNor.SysFunc.GetFieldFromStrBrowse(oBrowse.BrowseFields);

                // The procedure list is split on '|' and only the first entry is executed; for
                // "A|B" that is A.
                string[] arrCommands = CommandInfo["store_proc"].ToString().Split('|');
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + arrCommands[0] + " @StartDate, @EndDate, @Condition, @Conditionadv, @SelectFields";
                // An empty StartDate sends ""; any other value is cast to DateTime and sent as
                // eight digits, year then month then day.
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty((string)StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty((string)EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", System.Data.SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@Conditionadv", System.Data.SqlDbType.NVarChar).Value = filteradv;
                cmd.Parameters.Add("@SelectFields", System.Data.SqlDbType.NVarChar).Value = strRetFieldList;

                DataSet ds = Sql.ExcuteReader(cmd);
                DataTable dt = ds.Tables[0];
                // Datatable browse khi vao form
                dt.TableName = "tbPh";
                // The table is detached from the result set; the grid keeps the original while
                // DataSourceReport gets a separate copy.
                ds.Tables.Remove(dt);
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dt.Copy());

               
                oBrowse.ObrowseView = dt.DefaultView;
                oBrowse.frmBrw.Loaded += (s, e) =>
                {
                    // Background priority queues the sort setting to run after the Loaded handlers
                    // and any higher-priority work already pending.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = Infragistics.Windows.DataPresenter.LabelClickAction.SortByOneFieldOnly;
                    }));
                };

                oBrowse.CTRL_R += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // Ctrl+L reuses the CTRL_R delegate type because both handlers take the same
                // arguments.
                oBrowse.CTRL_L += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.F7 += new FormBrowseDynamic.GridKeyUp_F7(oBrowse_F7);
                oBrowse.LoadTemplate += new FormBrowseDynamic.GridLoadTemplate(oBrowse_LoadTemplate);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;


                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "INBK1NX_2_1";
                oBrowse.ShowDialog();
                // Closing the browse dialog ends the application.
                System.Windows.Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // Shows the inner exception's message when there is one, otherwise the exception's
                // own.
                MessageBox.Show((ex.InnerException ?? ex).Message);
            }
        }

        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            // Starts from the rows the grid already shows, so switching templates needs no query
            // when the columns exist.
            DataTable dt = (oBrowse.frmBrw.oBrowse.DataSource as DataView).Table;
            string[] arrFields = LorlaNor.BrowseHelper.GetFieldList(vbrowse);
            string strRetFieldList = string.Join(",", arrFields);
            cmd.Parameters["@SelectFields"].Value = strRetFieldList; ;
            // Queries again only if some field in the new template is missing from the current
            // table; the dates and filters stay those of the last query.
            if (!arrFields.All(a => dt.Columns.Contains(a)))
            {
                DataSet ds = Sql.ExcuteReader(cmd);
                dt = ds.Tables[0];
                ds.Tables.Remove(dt);
            }
            oBrowse.InitFormBrowse();
            oBrowse.ObrowseView = dt.DefaultView;
            oBrowse.SetActiveRecord();
        }

        /// <summary>
        /// isFirstLoad builds the grid and command from scratch; otherwise only the parameters of
        /// the existing command are updated.
        /// </summary>
        public static void QueryData(bool isFirstLoad, Object StartDate, Object EndDate, string filter, string filteradv, string MaVT)
        {
            try
            {
                if (isFirstLoad)
                {
                    CallGridVouchers(StartDate, EndDate, filter, filteradv, MaVT);
                    return;
                }

                string[] arrCommands = CommandInfo["store_proc"].ToString().Split('|');
                // @SelectFields is left as last set, so a template chosen earlier keeps its column
                // list.
                cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty((string)StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty((string)EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters["@Condition"].Value = filter;cmd.Parameters["@Conditionadv"].Value = filteradv;
                DataSet ds = Sql.ExcuteReader(cmd);
                DataTable dt = ds.Tables[0];
                // Datatable browse khi vao form
                dt.TableName = "tbPh";
                ds.Tables.Remove(dt);
                DataSourceReport = new DataSet();
                DataSourceReport.Tables.Add(dt.Copy());

                oBrowse.ObrowseView = dt.DefaultView;
                
                //xoa tinh tong        
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                // Summaries are rebuilt on a layout whose summary definitions were just cleared.
                oBrowse.UpdateSumaryFields();
                
                // hien thi dong chon dong dau tien
                oBrowse.SetActiveRecord();
            }
            catch (Exception ex)
            {
                // Errors here are logged through ErrorLog, while CallGridVouchers shows them in a
                // message box.
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            string filter = _frmLoc.GetFilter();
            string filteradv = "";
            _frmLoc.GridSearch._GenerateSQLString();
            // Only the first generated advanced filter string is used; it stays "" when the array
            // is null or that entry is empty.
            if (_frmLoc.GridSearch.arrStrFilter != null)
            {
                if (!string.IsNullOrEmpty(_frmLoc.GridSearch.arrStrFilter[0])) filteradv = _frmLoc.GridSearch.arrStrFilter[0];
            }

            QueryData(false,_frmLoc.TxtStartDateTime.Value,_frmLoc.TxtEndDateTime.Value, filter,filteradv, _frmLoc.txtMaVT.Text.Trim());
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager oReport = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString()  );

            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");
            oReport.Preview(DataSourceReport);
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks the filter form as reopened from the grid before it is shown again.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            LorlaNor.SysFunc.GetControl(_frmLoc);            

            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.TxtStartDateTime.Focus();
                
                
            }), System.Windows.Threading.DispatcherPriority.Background);


            
          

            // Closing is cancelled and the form is hidden instead, so _frmLoc stays alive for
            // later Ctrl+R and Ctrl+L calls.
            _frmLoc.Closing += (ss, ee) =>
            {
               
                ee.Cancel = true;
                // SetControl runs before the form is hidden, pairing with the GetControl call made
                // when it was shown.
                LorlaNor.SysFunc.SetControl(_frmLoc);
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            // The application is shut down only when not hosted in ZalnoVel.
            if (!System.Diagnostics.Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                System.Windows.Application.Current.Shutdown();
        }
    }
}

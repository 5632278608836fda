/*
 * Builds a grouped summary report from a stored procedure and lets the user drill into its rows.
 * Run loads system options and the menu's configuration row, then shows the filter form modally.
 * QueryData opens the summary grid through CallGridVouchers on first load and later refreshes the
 * open grid. The static cmd holds the last summary query, and the F5, template and refresh
 * handlers reread its parameters, so a query must be built before they run. CommandInfo, oBrowse
 * and _frmLoc are static state shared by all handlers.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using Infragistics.Windows.DataPresenter;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;
using System.Windows.Controls;

using JalroTra;
using LorlaNor.SM;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FormBrowseDynamic;
using SmReport;
using SmErrorLib;


namespace INBK1X_3
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Environment.Exit at the end runs whether or not loading failed, so the process ends once
        /// the filter form closes; an exception before that is only shown in a message box.
        /// </summary>
        public override void Run()
        {
            Namespace = "INBK1X_3";
            try
            { 
                #region Load các thông số hệ thống

                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // CommandInfo is the configuration row for Menu_Id; later code reads its bar,
                // bar2, store_proc, VBrowse1, EBrowse1 and rep_file columns, so all of them must
                // exist.
                CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);                               
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");                

                // dtInfo is a table named TbInfo with two string columns for the chosen date
                // range.
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate");
                dtInfo.Columns.Add("EndDate");

                #endregion
                // With no configuration row for the menu nothing is shown and the process exits.
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    // The title comes from bar and is replaced by bar2 for any language code other
                    // than V.
                    if (M_LAN != "V") _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    
                    // Run does not continue until the filter form closes.
                    _frmLoc.ShowDialog();
                }
                
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            System.Environment.Exit(0); // Thoat ra khoi moi truong .Net
        }
         #region
        /// <summary>
        /// DataSourceReport is reused by every F7 press as the target of the grid copy.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static string sqlTableView = "v_ct70";
        public static string SqlTableKey = "stt_rec";
        public static string SqlTableObjectName = "ten_kh";
        public static DataTable dtInfo;

        #endregion

        #region Lap bao cao theo nhóm

        /// <summary>
        /// cmd is replaced on every summary query and read back by oBrowse_F5 and
        /// oBrowse_LoadTemplate, which reuse its dates, condition and group list.
        /// </summary>
        static SqlCommand cmd1 = new SqlCommand();
        static SqlCommand cmd = new SqlCommand();

        /// <summary>
        /// Opens the summary grid modally and shuts the application down when it closes. store_proc
        /// holds two names split by '|': the first is the summary procedure run here, the second
        /// the detail procedure used by oBrowse_F5.
        /// </summary>
        public static void CallGridVouchers(object StartDate, object EndDate, string filter, string outgroup, string ingroup, string ma_vt)
        {
            try
            {
                oBrowse = new FormBrowseDynamic(SysObj, "INBK1X_3.exe", sqlTableView);

                string store_proc = CommandInfo["store_proc"].ToString();
                string[] Arr = store_proc.Split('|');

                cmd = new SqlCommand();
                // The procedure name is joined into the text; all other values travel as
                // parameters whose names oBrowse_F5 reads back.
                cmd.CommandText = "Exec " + Arr[0] + " @StartDate, @EndDate, @Condition,@OutGroup,@InGroup, @ma_vt";
                // Dates are sent as yyyyMMdd text; a value whose text is empty becomes an empty
                // string, and any other value must be a DateTime or the cast throws.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                cmd.Parameters.Add("@OutGroup", SqlDbType.NVarChar).Value = outgroup;
                cmd.Parameters.Add("@InGroup", SqlDbType.NVarChar).Value = ingroup;
                cmd.Parameters.Add("@ma_vt", SqlDbType.NVarChar).Value = ma_vt;

                DataSet Ds = Sql.ExcuteReader(cmd);
                // Only the first result table is used; removing it from Ds detaches it, since a
                // DataTable can belong to only one DataSet at a time.
                DataTable DATA = Ds.Tables[0];
                Ds.Tables.Remove(DATA);

                // When the browse has no field list yet, the part of VBrowse1 or EBrowse1 before
                // '|' is used; the part after it is the detail layout in oBrowse_F5.
                if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                {
                    if (M_LAN.Equals("V"))
                        oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Split('|')[0].Trim();
                    else
                        oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Split('|')[0].Trim();
                }

                oBrowse.ObrowseView = DATA.DefaultView;

                oBrowse.frmBrw.Loaded += (s, e) =>
                {
                    // Queued at Background priority so the sort setting is applied after the grid
                    // finishes loading.
                    oBrowse.frmBrw.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.SortByOneFieldOnly;
                    }));
                };

                // F5 opens the detail of the active row, Ctrl+R requeries with the filter form's
                // values, Ctrl+L reshows the filter form, F7 previews the report and LoadTemplate
                // rebuilds the columns.
                oBrowse.F5 += new FormBrowseDynamic.GridKeyUp_F5(oBrowse_F5);
                oBrowse.CTRL_R += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.F7 += new FormBrowseDynamic.GridKeyUp_F7(oBrowse_F7);
                // F5 pressed without modifiers is also caught in PreviewKeyDown and routed to the
                // same detail handler.
                oBrowse.frmBrw.PreviewKeyDown += new KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.LoadTemplate += new FormBrowseDynamic.GridLoadTemplate(oBrowse_LoadTemplate);
              
                
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                oBrowse.frmBrw.LanguageID = "INBK1X_3_1";

                oBrowse.ShowDialog();
                Application.Current.Shutdown();
            }
            catch (Exception exp)
            {
                MessageBox.Show((exp.InnerException ?? exp).Message);
            }
        }

        static void frmBrw_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }
        }


        static void oBrowse_F5(object sender, EventArgs e)
        {
            // Without a selected summary row there is nothing to drill into.
            if (oBrowse.ActiveRecord == null) return;
            try
            {
                // The detail filter starts from the summary's own condition and narrows it to the
                // active row's group values.
                string filter = cmd.Parameters["@Condition"].Value.ToString();


                #region grouping

                string ingroups = cmd.Parameters["@InGroup"].Value.ToString();

                char[] charSeparators = new char[] { ',' };
                string[] arr = ingroups.Split(charSeparators, StringSplitOptions.None);

                DataRowView row = oBrowse.ActiveRecord.DataItem as DataRowView;
                // Each group column adds a LIKE on the row's value with single quotes doubled,
                // e.g. @InGroup "ma_kho,ma_vt" with values K1 and A'B gives " AND ma_kho LIKE 'K1'
                // AND ma_vt LIKE 'A''B'". An empty @InGroup yields one empty column name, the row
                // lookup throws and the error is logged.
                foreach (string item in arr)
                {
                    filter += " AND " + item + " LIKE '" + row[item.Trim()].ToString().Trim().Replace("'", "''") + "'";
                }

                #endregion

                #region khai bao store
                string store_proc = CommandInfo["store_proc"].ToString();
                string[] Arr = store_proc.Split('|');
                SqlCommand detailCmd = new SqlCommand();
                // EXEC @store runs the procedure whose name is held in @store, here the second
                // part of store_proc; the dates are the summary's yyyyMMdd strings.
                detailCmd.CommandText = "EXEC @store @ngay_ct1, @ngay_ct2, @advance";
                detailCmd.Parameters.Add("@store", SqlDbType.VarChar).Value = Arr[1];
                detailCmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = cmd.Parameters["@StartDate"].Value;
                detailCmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = cmd.Parameters["@EndDate"].Value;
                detailCmd.Parameters.Add("@advance", SqlDbType.NVarChar).Value = filter;

                DataSet Ds = JalroTra.StartupBase.SysObj.ExcuteReader(detailCmd);

                // The detail column list is the part of VBrowse1 or EBrowse1 after '|'; a value
                // without '|' makes the index throw, which is logged below.
                string browse = "";
                if (M_LAN.Equals("V"))
                    browse = CommandInfo["VBrowse1"].ToString().Split('|')[1].Trim();
                else
                    browse = CommandInfo["EBrowse1"].ToString().Split('|')[1].Trim();

                FormBrowse frm = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, Ds.Tables[0].DefaultView, browse);

                // The detail window closes on Esc and is read-only.
                frm.frmBrw.EscToClose = true;
                frm.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                frm.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? "Chi tiet p.sinh" : "Details arising");
                frm.frmBrw.LanguageID = "INBK1X_3_2";

                frm.ShowDialog();
                #endregion
            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }
          
            
        }

        /// <summary>
        /// Builds the report from rep_file and fills DataSourceReport from the grid under the table
        /// name tbPh through DSCopyWithFilter before previewing it.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager rptManager = new ReportManager(SysObj, CommandInfo["rep_file"].ToString());
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbPh");

            rptManager.Preview(DataSourceReport);
        }

        /// <summary>
        /// Reruns the last summary query in cmd and rebuilds the grid's field layout from vbrowse,
        /// so the columns match the fresh data.
        /// </summary>
        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            DataSet Ds = Sql.ExcuteReader(cmd);
            DataTable DATA = Ds.Tables[0];
            Ds.Tables.Remove(DATA);

            #region Tao FieldLayout mới

            // Layouts are cleared first so the new one is the only one, at index 0, which the
            // summary clearing below relies on.
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
            FieldLayout _newFieldLayout = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, DATA);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(_newFieldLayout);

            #endregion

            oBrowse.frmBrw.oBrowse.DataSource = DATA.DefaultView;
            // Summaries are cleared, the active record is set again, and UpdateSumaryFields then
            // recomputes the totals for the new data.
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.SetActiveRecord();
            oBrowse.UpdateSumaryFields();
        }

        #endregion

        #region ============== F5 ==============


        //Hàm trả về Dữ liệu
        public static void QueryData(bool isFirstLoad, object StartDate, object EndDate, string filter, string outgroup, string ingroup, string ma_vt)
        {
            // isFirstLoad opens the grid through CallGridVouchers; otherwise the grid must already
            // be open, and only its data is replaced.
            try
            {
                if (isFirstLoad)
                    CallGridVouchers(StartDate, EndDate, filter, outgroup, ingroup, ma_vt);
                else
                {
                    string[] Arr = CommandInfo["store_proc"].ToString().Split('|');

                    cmd = new SqlCommand();
                    // Command text and parameter names must stay identical to CallGridVouchers,
                    // since oBrowse_F5 and oBrowse_LoadTemplate read this cmd by those names.
                    cmd.CommandText = "Exec " + Arr[0] + " @StartDate, @EndDate, @Condition,@OutGroup,@InGroup, @ma_vt";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    cmd.Parameters.Add("@OutGroup", SqlDbType.NVarChar).Value = outgroup;
                    cmd.Parameters.Add("@InGroup", SqlDbType.NVarChar).Value = ingroup;
                    cmd.Parameters.Add("@ma_vt", SqlDbType.NVarChar).Value = ma_vt;

                    DataSet Ds = Sql.ExcuteReader(cmd);
                    DataTable DATA = Ds.Tables[0];
                    Ds.Tables.Remove(DATA);
                    // The new view replaces the old one in the same window, and summaries are
                    // rebuilt for it.
                    oBrowse.ObrowseView = DATA.DefaultView;

                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                    //Vô hiệu nút Edit trên thanh Toolbar.
                    (oBrowse.frmBrw.ToolBar.FindName("btnEdit") as Button).IsEnabled = false;
                }

            }
            catch (Exception exp)
            {
                ErrorLog.CatchMessage(exp);
            }

        }
        //Khoi tao cac gia tri
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Rebuilds the summary query from the filter form's current values and refreshes the
            // open grid.
            string filter = _frmLoc.GetFilter();

            // txtNhom returns the selected item indexes as comma-separated text.
            string strIndex = _frmLoc.txtNhom.GetListIndex();
            string[] values = strIndex.Split(',');

            string outgroups = "";
            string ingroups = "";

            string ma_vt = "";
            if (!string.IsNullOrEmpty(_frmLoc.txtMaVT.Text))
                ma_vt = _frmLoc.txtMaVT.Text.ToString();

            // Selecting index 0 sends only item 0's value as the group list and leaves the
            // excluded list empty.
            if (values.Contains("0"))
            {
                ingroups = ((_frmLoc.txtNhom.Items[0] as ExComboBoxDataItem).Value).ToString();
            }
            else
            {
                // Otherwise each item from index 1 goes to the included or excluded list; e.g.
                // four items with "1,3" selected give ingroups "v1,v3" and outgroups "v2" once
                // trailing commas are removed below.
                for (int i = 1; i < _frmLoc.txtNhom.Items.Count; i++)
                {
                    if (values.Contains(i.ToString()))
                    {
                        ingroups += ((_frmLoc.txtNhom.Items[i] as ExComboBoxDataItem).Value).ToString() + ",";
                    }
                    else
                    {
                        outgroups += ((_frmLoc.txtNhom.Items[i] as ExComboBoxDataItem).Value).ToString() + ",";
                    }
                }
                if (!string.IsNullOrEmpty(ingroups)) ingroups = ingroups.Substring(0, ingroups.Length - 1);
                if (!string.IsNullOrEmpty(outgroups)) outgroups = outgroups.Substring(0, outgroups.Length - 1);
            }

            QueryData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, filter, outgroups, ingroups, ma_vt);
        }



        #endregion

        #region Các xư kiện trên oBrowse
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Reshows the filter form created in Run with isFirstLoad false; the start date gets
            // focus at Background priority, after the form has rendered.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke((Action)(() => { _frmLoc.TxtStartDateTime.Focus(); })
                      , DispatcherPriority.Background);

            // Closing is cancelled and the form hidden instead, so _frmLoc stays alive for Ctrl+R,
            // which reads its fields.
            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            };
        }


        static void oBrowse_Esc(object sender, EventArgs e)
        {
            oBrowse.frmBrw.Close();
            // When hosted in a process named ZalnoVel only the window closes and the host keeps
            // running.
            if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                Application.Current.Shutdown();
        }
        #endregion


        #region Biến
        public static string TableName = "ct70";
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static DataRow CommandInfo;
        /// <summary>
        /// oBrowse is replaced by each CallGridVouchers call and used by every key handler, so they
        /// only work while a summary grid exists.
        /// </summary>
        private static FormBrowseDynamic oBrowse;
        /// <summary>
        /// _frmLoc is created once in Run and kept hidden rather than closed.
        /// </summary>
        private static FormLoc _frmLoc;
        #endregion

    }
}

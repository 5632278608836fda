/*
 * Runs a voucher report for one menu entry. Run loads the menu row and opens the filter form
 * modally. The form's OK button calls CallGridVouchers, which executes the menu's stored
 * procedure, stores the first result table in dsReport as tbMain, and shows it in a modal browse
 * window. Inside that window, Ctrl+L reopens the filter form and Ctrl+R reruns the query in place.
 * F7 previews the printed report, and closing the browse window may run a page-update procedure.
 * All of this shares static state (commandInfo, dsReport, oBrowse, _frmLoc, browseClosed), so Run
 * must set commandInfo before any load, and the first load must create oBrowse before any refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using JalroTra;
using System.Data.SqlClient;
using System.Data;

using SmReport;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;
namespace Covvso2
{
    /// <summary>
    /// Every member is static because the browse key handlers are static delegates that must reach
    /// the same form, data set and grid.
    /// </summary>
    class StartUp : JalroTra.StartupBase
    {
        /// <summary>
        /// Holds tbMain, the query result, and tbInfo, the filter header added by the filter form;
        /// the report preview receives the whole set.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static string sqlTableView = "v_Covvso2";
        public static string SqlTableKey = "stt_rec";
        /// <summary>
        /// Stays -1 until the first load; fieldShow returns an empty column list for any value
        /// other than 0 or 1.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string TableList = "v_Covvso2";
        /// <summary>
        /// Created on the first load and reused by every refresh.
        /// </summary>
        private static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static SmReport.ReportManager oReport = null;
        /// <summary>
        /// Replaced on every load so the parameter list holds only
        /// these four entries.
        /// </summary>
        private static System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
        /// <summary>
        /// The menu row supplies store_proc, rep_file, the bar and bar2 titles, parameter and the
        /// column lists Vbrowse1, Vbrowse2, Ebrowse1 and Ebrowse2.
        /// </summary>
        private static System.Data.DataRow commandInfo;
        /// <summary>
        /// A value starting with FAST moves the total label from the ngay_lct column to the so_ct
        /// column.
        /// </summary>
        public static string Parameter = "";
        public static FrmCovvso2 _frmLoc;
        /// <summary>
        /// Stays false while the browse window is open; the Closing handlers added by Ctrl+L let
        /// the filter form really close only once it is true.
        /// </summary>
        private static bool browseClosed;
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        /// <summary>
        /// Reads the base currency option and the menu row; when no row is found nothing is shown.
        /// Any exception here is shown in a message box.
        /// </summary>
        public override void Run()
        {
            Namespace = "Covvso2";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                    _frmLoc = new FrmCovvso2();
                    browseClosed = false;
                    // A second run in the same session would find the first run's tables.
                    dsReport = new DataSet();

                    // An M_LAN of V picks the bar title; any other value picks bar2.
                    if (M_LAN == "V")
                        _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    else
                        _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());

                    Parameter = commandInfo["parameter"].ToString().Trim();
                    // Modal, so Run returns only after the filter form closes, which
                    // CallGridVouchers does once the browse window ends.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
		
		/// <summary>
		/// With isFirstLoad true, builds the browse window and blocks until it closes. Otherwise it
		/// reruns the same procedure and swaps tbMain, the field layout and the sums in the open
		/// grid. LoaiBoCT is accepted but not sent to the procedure.
		/// </summary>
		public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, int LoaiBC, int StyleReport, int LoaiBoCT, string ma_dvcs )
        {
            kindStyleReport = StyleReport;
            if (isFirstLoad)
            {
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @LoaiBC, @ma_dvcs";
                // An empty value is sent as an empty string; any other value must be a DateTime
                // and is formatted as yyyyMMdd.
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@LoaiBC", System.Data.SqlDbType.Int).Value = LoaiBC;				
                cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs;	

                // The table is removed from outSet before being added to dsReport, because a
                // DataTable can belong to only one DataSet at a time.
                DataSet outSet = SysObj.ExcuteReader(cmd);
                DataTable outTable = outSet.Tables[0];
                outSet.Tables.Remove(outTable);
                outTable.TableName = "tbMain";
                dsReport.Tables.Add(outTable);
				
                // The grid shows the table's DefaultView, with columns taken from fieldShow for
                // the chosen style.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, outTable.DefaultView, fieldShow(kindStyleReport));
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                // After the browse window closes, frmBrw_Closed checks whether to run the
                // page-update procedure.
                oBrowse.frmBrw.Closed += new EventHandler(frmBrw_Closed);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());

                if (M_LAN != "V")
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
            }
            else
            { 
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @LoaiBC, @ma_dvcs";
                cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", System.Data.SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@LoaiBC", System.Data.SqlDbType.Int).Value = LoaiBC;
                cmd.Parameters.Add("@ma_dvcs", System.Data.SqlDbType.VarChar).Value = ma_dvcs;	

                string strFieldShow = fieldShow(kindStyleReport);

                // The old tbMain must go first; a DataSet rejects a second table with the same
                // name.
                if (dsReport.Tables.Contains("tbMain"))
                    dsReport.Tables.Remove("tbMain");
				
                DataSet outSet = SysObj.ExcuteReader(cmd);
                DataTable outTable = outSet.Tables[0];
                outSet.Tables.Remove(outTable);
                outTable.TableName = "tbMain";
				
                // Layout and sum fields are rebuilt from the column list, since the style or the
                // result columns may differ from the previous load.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, strFieldShow, outTable);
                oBrowse.DataGrid.FieldLayouts.Add(fl);
                LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, oBrowse.DataGrid as JalroTra.BasicGridView, strFieldShow);

                oBrowse.DataGrid.DataSource = outTable.DefaultView;
                dsReport.Tables.Add(outTable);

                // Old summary definitions are cleared so the summaries added below start from an
                // empty list on each refresh.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            // Without FAST, rows whose tag column is 0 get a row color and the total label sits
            // under ngay_lct; with FAST it sits under so_ct.
            if (!Parameter.StartsWith("FAST"))
            {
                oBrowse.SetRowColorByTag("tag", "0");
                if (M_LAN == "V")
                    oBrowse.AddValueSummary(new string[] { "ngay_lct" }, new string[] { "Tổng cộng:" });
                else
                    oBrowse.AddValueSummary(new string[] { "ngay_lct" }, new string[] { "Total:" });
            
            }
            else
            {
                if(M_LAN =="V")
                    oBrowse.AddValueSummary(new string[] { "so_ct" }, new string[] { "Tổng cộng:" });
                else
                    oBrowse.AddValueSummary(new string[] { "so_ct" }, new string[] { "Total:" });
            }
            // The format comes from an option; for example, an option value of N2 gives {0:N2}.
            oBrowse.AddTotalSummary(new string[] { "ps_no_nt", "ps_co_nt" }, "{0:" + SysObj.GetOption("M_IP_TIEN_NT").ToString() + "}", SummaryCalculator.Sum);
            oBrowse.AddTotalSummary(new string[] { "ps_no", "ps_co" }, "{0:" + SysObj.GetOption("M_IP_TIEN").ToString() + "}", SummaryCalculator.Sum);

            // Blocks until the browse window closes, then closes the filter form.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "Covvso2Browse";
                oBrowse.ShowDialog();
                // Set before Close so the hiding handlers added by Ctrl+L let this close go
                // through.
                browseClosed = true;
                _frmLoc.Close();
            }
        }

        /// <summary>
        /// Shows the filter form again, non-modally, with isFirstLoad false, so its OK button
        /// refreshes this grid instead of opening a second browse window.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        { 
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            // Focus is queued at Background priority so it runs after the form has become visible.
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtStartDateTime.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);

            // Until the browse window closes, Cancel, or any other close, only hides the form, so
            // its values stay readable for Ctrl+R. Each Ctrl+L press adds one more such handler.
            _frmLoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Reruns the query with the values still held by the hidden filter form. tbInfo is rebuilt
        /// only by that form's OK button, not here, and both int.Parse calls throw on non-numeric
        /// values.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallGridVouchers(false, _frmLoc.txtStartDateTime.Value, _frmLoc.txtEndDateTime.Value, int.Parse(_frmLoc.txtLoaibc.Value.ToString()), int.Parse(_frmLoc.cbmau_bc.Value.ToString()), _frmLoc.bo_nkcd, _frmLoc.txtMaDVCS.Text  );
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Copies the grid's filtered rows into tbMain and adds an int pageIndex column the first
        /// time only. It then previews the whole data set and calls ResetFilter on tbMain.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            oReport = new ReportManager(StartupBase.SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbMain");
            if (!dsReport.Tables["tbMain"].Columns.Contains("pageIndex"))
                dsReport.Tables["tbMain"].Columns.Add("pageIndex", typeof(int));
            oReport.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbMain");
        }

        /// <summary>
        /// Acts only after an F7 preview has created oReport and report type 0 is selected. If the
        /// active row in the report window names either listed template, it runs
        /// Covvso2_UpdatePageRow.
        /// </summary>
        private static void frmBrw_Closed(object sender, EventArgs e)
        {
            if (oReport != null)
            { 
                DataRecord dr = oReport._frm.CtrReport.XGReport.ActiveRecord as DataRecord;
                if (dr != null && _frmLoc.cbLoaiBaoCao.Value.ToString().Trim().Equals("0"))
                {
                    string strReport = string.Empty;
                    strReport = dr.Cells["report"].Value.ToString();
                    if (strReport.Trim().ToString().Equals("Covvso2_X_TT48") || strReport.Trim().ToString().Equals("Covvso2_X_BCTC15"))
                    { 
                        SqlCommand cmdP = new SqlCommand("Exec [Covvso2_UpdatePageRow]");
                        SysObj.ExcuteNonQuery(cmdP);
                    }
                }
            }
        }


        /// <summary>
        /// Kind_0: khong chi tiet; 
        /// kind_1: chi tiet
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string strColShow = string.Empty;
            string strLAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (strLAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            strColShow = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            strColShow = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            strColShow = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            strColShow = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            return strColShow;
        }
    }
}

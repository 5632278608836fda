/*
 * Runs the report. Run looks up the menu's command row and shows FormLoc modally, and accepting
 * FormLoc calls CallReport. CallReport keeps its arguments in static fields, closes any open
 * browse and executes the stored procedure named in the command row. It shows the result either as
 * a master/detail FormBrowse2 (layout "2") or as a single FormBrowse. In a browse window, CTRL_R
 * reruns CallReport with the saved arguments and CTRL_L shows the hidden filter form again; all of
 * this state is static and shared with FormLoc.
 */
using System;
using System.Data;
using System.Windows;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using LorlaNor.SM.FormBrowse2;
using SmErrorLib;
using System.Data.SqlClient;

namespace COSXLSX.BKPBSLSX
{
    class StartUp : StartupBase
    {
        public static string Title = "";
        private static SqlCommand cmd = new SqlCommand();
        public static string M_ma_nt0;
        public static DataSet ds = new DataSet();
        // Tạo Browse
        private static FormBrowse2 oBrowse2;
        private static FormBrowse oBrowse;
        public static DataTable dtInfo;
        private static DataRow CommandInfo;
        public static DateTime ngayKy1;
        public static DateTime StartDate;
        public static int nam, ky;
        /// <summary>
        /// View name that FormLoc gives to its GridSearch for building filter conditions.
        /// </summary>
        public static string sqlTableView = "v_Cosxlsx-bkpbslsx";
        private static int KindStyleReport = -1;

        #region Link viewer

        /// <summary>
        /// The filter form is created only when SysFunc.GetCommandInfo returns a row for Menu_Id.
        /// Its title is bar (for "V") or bar2, passed through Cat_Dau. ShowDialog blocks here until
        /// CallReport closes the form after a browse returns, and any exception is shown in a
        /// message box.
        /// </summary>
        public override void Run()
        {
            Namespace = "COSXLSX.BKPBSLSX";

            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (CommandInfo != null)
                {
                    _frmLoc = new FormLoc();
                    // Reset so the Closing handlers added by CTRL_L keep the form hidden rather
                    // than closed while a browse is open.
                    browseClosed = false;
                    LorlaNor.SysFunc.LoadIcon(_frmLoc);
                    Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.Title = Title;

                    _frmLoc.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private static FormLoc _frmLoc;
        private static bool browseClosed;
        
        #endregion
        #region CallReport
        private static string strstore;
        private static bool g_kindReport;
        /// <summary>
        /// Last arguments given to CallReport; the CTRL_R handlers replay them to refresh the
        /// report.
        /// </summary>
        private static string g_filter, g_ma_ytcp, g_kieu_th, g_ma_bpht, g_so_lsx, g_ma_sp, g_kieu_trinh_bay, g_ma_dvcs;
        public static void CallReport(bool isFirstLoad, string ma_ytcp, string kieu_th, string ma_bpht, string so_lsx, string ma_sp, string kieu_trinh_bay, string ma_dvcs, string filter, bool kindReport)
        {
            g_filter = filter;
            g_kindReport = kindReport;
            g_ma_ytcp = ma_ytcp;
            g_kieu_th = kieu_th;
            g_ma_bpht = ma_bpht;
            g_so_lsx = so_lsx;
            g_ma_sp = ma_sp ;
            g_kieu_trinh_bay = kieu_trinh_bay;
            g_ma_dvcs = ma_dvcs;
            // store_proc holds the name of the procedure run below.
            strstore = CommandInfo["store_proc"].ToString() ;
            // Open browse windows are closed and all references and results are dropped before a
            // new run, so a rerun replaces the open browse instead of stacking another.
            if (oBrowse != null) oBrowse.frmBrw.Close();
            if (oBrowse2 != null) oBrowse2.frmBrw.Close();
            isFirstLoad = true;
            oBrowse = null;
            oBrowse2 = null;
            ds = null;
            cmd = new SqlCommand();
           
            try
            {
                if (isFirstLoad)
                {
                    // EXEC @store runs the procedure whose name is in the @store variable. The
                    // remaining values are positional, so their order here must match the
                    // procedure's parameter list.
                    cmd.CommandText = "EXEC @store @nam, @thang, @ma_ytcp, @kieu_tap_hop, @ma_bpht, @so_lsx, @ma_sp, @kieu_trinh_bay, @ma_dvcs";
                    cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = strstore;
                    cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                    cmd.Parameters.Add("@thang", SqlDbType.Int).Value = ky;
                    cmd.Parameters.Add("@ma_ytcp", SqlDbType.VarChar).Value = ma_ytcp;
                    cmd.Parameters.Add("@kieu_tap_hop", SqlDbType.Char).Value = kieu_th;
                    cmd.Parameters.Add("@ma_bpht", SqlDbType.VarChar).Value = ma_bpht;
                    cmd.Parameters.Add("@so_lsx", SqlDbType.VarChar).Value = so_lsx;
                    cmd.Parameters.Add("@ma_sp", SqlDbType.VarChar).Value = ma_sp;
                    cmd.Parameters.Add("@kieu_trinh_bay", SqlDbType.Char).Value = kieu_trinh_bay;
                    cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                  ds = SysObj.ExcuteReader(cmd);
                  // Caption sets come from VBrowse1, or from EBrowse1 when the language is not
                  // "V", and are split on '|'. Part 0 is the single-grid caption, and parts 1 and
                  // 2 are the master and detail captions. Fewer than three parts throws
                  // IndexOutOfRangeException, which the catch below logs.
                  string lstGridCaption = CommandInfo["VBrowse1"].ToString().Trim();
                  string[] arrstrGridCaption = lstGridCaption.Split('|');
                  if (JalroTra.StartupBase.M_LAN != "V")
                  { 
                      lstGridCaption = CommandInfo["EBrowse1"].ToString().Trim();
                      arrstrGridCaption = lstGridCaption.Split('|');
                  }

                  string arrGridCaptionDetail = "";
                  string arrGridCaptionColor = "";
                  string arrGridCaptionColorD = "";
                  arrGridCaptionDetail = arrstrGridCaption[0];
                  arrGridCaptionColor = arrstrGridCaption[1];
                  arrGridCaptionColorD = arrstrGridCaption[2];
                    #region kieu trinh bay
                  if (kieu_trinh_bay.Trim().Equals("2"))
                    {
                        // Layout "2" needs two result tables: table 0 is copied as the master and
                        // table 1 as the detail. The field list ma_ytcp;ma_bpht_th;so_lsx_th is
                        // passed to FormBrowse2 along with them.
                        DataTable dtMain = ds.Tables[0].Copy();
                        dtMain.TableName = "tbMain";
                       
                        DataTable dtDetail = ds.Tables[1].Copy();
                        dtDetail.TableName = "tbDetail";
                        oBrowse2 = new FormBrowse2(SysObj,
                                           dtMain.DefaultView,
                                           dtDetail.DefaultView,
                                           arrGridCaptionColor, arrGridCaptionColorD,
                                           "ma_ytcp;ma_bpht_th;so_lsx_th");

                        oBrowse2.CTRL_R += oBrowse2_CTRL_R;
                        oBrowse2.CTRL_L += oBrowse2_CTRL_L;
                        oBrowse2.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                        oBrowse2.frmBrw.Title = Title;
                    }
                  #endregion
                    #region kieu_trinh_bay khac 2
                    if (!kieu_trinh_bay.Trim().Equals("2"))
                    {
                        // Single grid built from table 0, with rows colored through
                        // SetRowColorByTag on ftag "0".
                        if (ds != null && ds.Tables.Count > 0)
                        {
                            oBrowse = new FormBrowse(SysObj,
                                ds.Tables[0].DefaultView,
                                arrGridCaptionDetail);
                            oBrowse.CTRL_R += oBrowse_CTRL_R;
                            oBrowse.CTRL_L += oBrowse_CTRL_L;
                            oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                            oBrowse.frmBrw.Title = Title;

                            oBrowse.SetRowColorByTag("ftag", "0");
                        }
                    } 
                    #endregion
                }
                
                // The browse is shown modally. Once it returns, browseClosed is set so the filter
                // form's Closing handlers let it close, and _frmLoc.Close ends the ShowDialog in
                // Run.
                if (isFirstLoad)
                {
                    if (kieu_trinh_bay.Trim().Equals("2"))
                    {
                        oBrowse2.frmBrw.LanguageID = "COSXLSX.BKPBSLSX_1";
                        oBrowse2.ShowDialog();
                    }
                    else
                    {
                        oBrowse.frmBrw.LanguageID = "COSXLSX.BKPBSLSX_11";
                        oBrowse.ShowDialog();
                    }
                        browseClosed = true;
                        _frmLoc.Close();

                }

            }
            catch (Exception ex)
            {
                // Errors from the query, the captions or building the browse are logged through
                // ErrorLog instead of reaching FormLoc.
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        /// <summary>
        /// Brings the hidden filter form back with focus on the year; a new accept there runs
        /// CallReport again. It also adds a Closing handler that, while browseClosed is false,
        /// cancels the close and hides the form instead. Each press adds another such handler.
        /// </summary>
        private static void oBrowse2_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.txtNam.Focus();
            _frmLoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Same behaviour as oBrowse2_CTRL_L, for the single-grid browse.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.txtNam.Focus();
            _frmLoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }
        
        /// <summary>
        /// Returns the caption string for mau_bc 0 or 1, from Vbrowse1/Vbrowse2 for "V" and from
        /// Ebrowse1/Ebrowse2 otherwise. Any other mau_bc gives an empty string.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool isDetail)
        {
            string mau = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (mau_bc)
                    {
                        case 0:
                            mau = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            mau = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (mau_bc)
                    {
                        case 0:
                            mau = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            mau = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return mau;
        }


        /// <summary>
        /// Refresh: reruns the report with the arguments saved by the last CallReport, and with the
        /// year and period still held in nam and ky.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, g_ma_ytcp, g_kieu_th, g_ma_bpht, g_so_lsx, g_ma_sp, g_kieu_trinh_bay, g_ma_dvcs, g_filter, g_kindReport);
        }
        private static void oBrowse2_CTRL_R(object sender, EventArgs e)
        {
            CallReport(false, g_ma_ytcp, g_kieu_th, g_ma_bpht, g_so_lsx, g_ma_sp, g_kieu_trinh_bay, g_ma_dvcs, g_filter, g_kindReport);
        }
        /// <summary>
        /// Returns 0 when the value is null or its text does not parse as a decimal.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null) decimal.TryParse(value.ToString(), out result);
            return result;
        }

    }


}

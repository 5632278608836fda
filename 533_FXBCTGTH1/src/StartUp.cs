/*
 * This is the module's entry point. Run reads three system settings, loads the menu's command row
 * and opens FrmLoc modally. CallGridReport runs the command row's stored procedure with a year, a
 * period range and a condition, and stores those arguments in static fields. It then either builds
 * a FormBrowse grid over the procedure's second result table or rebinds the grid that is already
 * open. Grid key events come back here: F7 opens FrmIn over a copy of the results, CTRL_R reruns
 * the last query with the current cbMau_bc choice, and CTRL_L shows FrmLoc again.
 */
using JalroTra;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using System;
using System.Windows.Controls;
using LorlaNor;
using System.Data;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using System.Windows;
using Infragistics.Windows.Editors;
using SmErrorLib;
using System.Windows.Threading;

namespace FXBCTGTH1
{
    /// <summary>
    /// Define class StartUp
    /// </summary>
    class StartUp : StartupBase
    {
        /// <summary>
        /// Data to print report
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataTable tb_detail = new DataTable();
        public static string tableList = "v_ctdmcc";
        /// <summary>
        /// Command to store procedure
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static DataTable tbInfo = new DataTable();

        /// <summary>
        /// Form browse
        /// </summary>
        public static FormBrowse oBrowse;
        public static FormBrowse oBrowse_ct;

        public static FrmLoc _frmLoc;

        /// <summary>
        /// Stays -1 until the first CallGridReport, then becomes 1 when kindReport is true and 2
        /// when it is false.
        /// </summary>
        public static int kindStyleReport = -1;
        /// <summary>
        /// Set in Run. Later code reads its store_proc, bar, bar2, rep_file and browse column-list
        /// columns, so every use assumes Run found the row.
        /// </summary>
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;

        private static SqlCommand cmd_detail;

        public static string M_IP_TIEN;
        public static string M_ma_nt0;

        // bien search
        public static int g_nam = 0, g_tuky = 0, g_denky = 0;
        /// <summary>
        /// These g_ fields keep the last query's arguments so CTRL_R can rerun it. g_ma_bpsd and
        /// g_nh_cc are not CallGridReport parameters; their current values, empty by default, go to
        /// the procedure on each call.
        /// </summary>
        public static string g_strCondition = string.Empty;
        public static string g_ma_bpsd = string.Empty;
        public static string g_nh_cc = string.Empty;
        

        /// <summary>
        /// Initial StartUp and chossing Menu_Id
        /// </summary>
        public override void Run()
        {
            Namespace = "FXBCTGTH1";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                // The cast assumes the variable holds a DateTime; any other type throws and ends
                // in the catch below.
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // A null command row leaves Run without opening any form.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    // Open form.
                    _frmLoc = new FrmLoc();
                    _frmLoc.Title = (M_LAN.Equals("V")) ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    // ShowDialog blocks, so Run returns only after FrmLoc closes.
                    _frmLoc.ShowDialog();

                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }


        /// <summary>
        /// When isFirstLoad is true, this creates the browse window and shows it modally. When it
        /// is false, it reuses oBrowse, so at least one first-load call must come before it.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, int nam, int tuky, int denky, string strCondition, bool kindReport)
        {
            g_nam = nam;
            g_tuky = tuky;
            g_denky = denky;
            g_strCondition = strCondition;

            cmd = new SqlCommand();
            // The procedure name from commandInfo is spliced into the text. The six arguments are
            // passed as typed parameters in this positional order, which must match the
            // procedure's signature.
            cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @nam, @tuky, @denky, @ma_bpsd, @nh_cc, @condition";
            cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
            cmd.Parameters.Add("@tuky", SqlDbType.Int).Value = tuky;
            cmd.Parameters.Add("@denky", SqlDbType.Int).Value = denky;
            cmd.Parameters.Add("@ma_bpsd", SqlDbType.VarChar, 50).Value = g_ma_bpsd;
            cmd.Parameters.Add("@nh_cc", SqlDbType.VarChar, 50).Value = g_nh_cc;
            cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

            dsReport = new DataSet();
            dsReport = SysObj.ExcuteReader(cmd);

            // The procedure must return at least two result sets, and the first needs at least one
            // row with vbrowse and ebrowse columns. Otherwise the indexing here or below throws,
            // and nothing in this method catches it.
            dsReport.Tables[0].TableName = "dien_giai";
            dsReport.Tables[1].TableName = "tbDetail";

            // The grid binds these copies, while dsReport itself is what F7 copies for printing.
            DataTable dt = dsReport.Tables[0].Copy(); dt.TableName = "dien_giai";
            DataTable tbDetail = dsReport.Tables[1].Copy(); tbDetail.TableName = "tbDetail";

            kindStyleReport = (kindReport == true) ? 1 : 2;

            string strBrowse = string.Empty;
            // The layout string is chosen by language and passed to FormBrowse on first load, or
            // to CreateFieldLayout and CreateSumFieldList on refresh.
            if (M_LAN == "V") strBrowse = dt.Rows[0]["vbrowse"].ToString(); else strBrowse = dt.Rows[0]["ebrowse"].ToString();

            if (isFirstLoad)
            {
                oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, strBrowse);

                oBrowse.Esc +=new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 +=new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R +=new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L +=new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.SetRowColorByTag("bold", "1");

                oBrowse.frmBrw.Title = (M_LAN.Equals("V")) ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
            }
            else
            {
                DataTable tbTongDorsarel = dsReport.Tables[0].Copy(); tbTongDorsarel.TableName = "tbTongDorsarel";

                // On refresh, the old field layout is dropped and rebuilt from the new strBrowse
                // before rebinding. Summary definitions are cleared and recomputed for the new
                // rows.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout oFieldLayoutAdd = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, strBrowse, tbDetail);
                oBrowse.DataGrid.FieldLayouts.Add(oFieldLayoutAdd);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, strBrowse);

                oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            if (isFirstLoad)
            {
                // ShowDialog blocks until the browse window closes, and only then is FrmLoc
                // closed. Once CTRL_L has attached its Closing handler, this Close only hides
                // FrmLoc.
                oBrowse.frmBrw.LanguageID = "FXBCTGTH1_1";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }
        }

        /// <summary>
        /// Shows FrmLoc again by making it visible rather than opening a new dialog. The focus call
        /// is queued at Background priority so it runs after the form is visible and laid out.
        /// </summary>
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new Action(delegate
            {
                _frmLoc.txtNam.Focus();
            }), DispatcherPriority.Background, null);

            // Each CTRL_L press adds one more of these handlers. All of them cancel the close and
            // hide the form instead, so from then on FrmLoc stays alive for reuse.
            _frmLoc.Closing += new System.ComponentModel.CancelEventHandler(delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;

            });

        }


        /// <summary>
        /// Returns 0 for null or for text that does not parse under the current culture. For
        /// example, "abc" gives 0 and "12" gives 12.
        /// </summary>
        private static decimal DecimalTryParse(Object value)
        {
            decimal d = 0M;
            if (value != null) decimal.TryParse(value.ToString(), out d);
            return d;
        }
        
        public static void oBrowse_Esc(object sender, EventArgs e)
        { }

        /// <summary>
        /// FrmIn gets a copy because it overwrites the title and detail fields of row 0 while
        /// printing. This keeps dsReport intact for the next F7.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            FrmIn frm = new FrmIn();
            frm.dsPrint = dsReport.Copy();
            frm.ShowDialog();
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;
            // bool.Parse accepts only True or False in any letter case; other text throws
            // FormatException, and a null Value throws at ToString. Example: "False" makes
            // kindReport false, which leads to kindStyleReport 2.
            if (bool.Parse(_frmLoc.cbMau_bc.Value.ToString()) == false)
            {
                kindReport = false;
            }
            // Reruns with the stored year, periods and condition, with isFirstLoad false, so the
            // open grid is rebound in place.
            CallGridReport(false, g_nam, g_tuky, g_denky, g_strCondition, kindReport);
        }


        /// <summary>
        /// Picks a column list from the command row: language V reads Vbrowse1 or Vbrowse2, and any
        /// other language reads the E columns. Kind 1 splits at '|' and returns the part before it
        /// when isDetail is 0, otherwise the part after it. Kind 2 returns the whole column, and
        /// any other kind returns an empty string. Example: "a|b" with isDetail 1 gives "b", while
        /// a value with no '|' makes index 1 throw.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string fieldPrint = string.Empty;
            string[] fieldPrintAddArr = new string[] { };
            string strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (strLan)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            fieldPrintAddArr = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldPrint = fieldPrintAddArr[0];
                            }
                            else
                            {
                                fieldPrint = fieldPrintAddArr[1];
                            }
                            break;
                        case 2:
                            fieldPrint = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            fieldPrintAddArr = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldPrint = fieldPrintAddArr[0];
                            }
                            else
                            {
                                fieldPrint = fieldPrintAddArr[1];
                            }
                            break;
                        case 2:
                            fieldPrint = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return fieldPrint;
        }
    }
}

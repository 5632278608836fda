/*
 * Runs a report module. Run reads system options, loads the menu's command record and shows the
 * FrmLoc filter dialog. CallGridReport runs the record's stored procedure with year, period and
 * condition parameters and shows the detail table in a FormBrowse grid. The period values, the
 * latest DataSet and both forms sit in static fields so the grid's key handlers can reach them:
 * CTRL_R reruns the query in place, CTRL_L brings the filter dialog back and F7 passes a copy of
 * the data to a print form. The first call must pass isFirstLoad true, because a refresh reuses
 * the oBrowse it creates.
 */
using System;
using System.Windows;
using JalroTra;
using LorlaNor;
using SmErrorLib;

using System.Data;
using System.Data.SqlClient;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Editors.Events;
using Intra = Infragistics.Windows.Editors;

namespace FABCTGTH1
{
    internal class StartUp : StartupBase
    {
        
        /// <summary>
        /// Holds the latest query result. Each CallGridReport call replaces it, and F7 prints a
        /// copy of it.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataTable tb_detail = new DataTable();
        public static string tableList = "dmts";
        public static FormBrowse oBrowse, oBrowse_ct;
        public static FrmLoc _frmLoc;
        /// <summary>
        /// False from Run until the grid dialog returns. While it is false, the Closing handler
        /// added by CTRL_L hides FrmLoc instead of closing it.
        /// </summary>
        static bool browseClosed;
        /// <summary>
        /// Shared command used on the first load. A refresh replaces it with a new instance.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        public static DataTable tbInfo = new DataTable();
        public static DataRow commandInfo;
        /// <summary>
        /// Stays -1 until the first load, which sets it to 1 when kindReport is true and 2
        /// otherwise. A refresh leaves it unchanged.
        /// </summary>
        public static int kindStyleReport = -1;
        /// <summary>
        /// The last year, from-period, to-period and condition, stored so CTRL_R can rerun the
        /// query with the same inputs.
        /// </summary>
        public static int g_nam = 0, g_tuky = 0, g_denky = 0;
        public static string g_strCondition = string.Empty;
        public static string g_ma_bpsd = string.Empty;
        public static string g_nh_ts = string.Empty;
         public static DateTime M_NGAY_KY1;
        static SqlCommand cmd_detail;
        public static string M_IP_TIEN;
        public static string M_ma_nt0;
        public override void Run()
        {
            
            Namespace = "FABCTGTH1";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // When no command record is found for Menu_Id, no form is shown and Run simply
                // returns.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // Vietnamese ("V") uses the bar column for the title, and any other language
                    // uses bar2.
                    _frmLoc.Title = (M_LAN.Equals("V")) ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());   
                    _frmLoc.ShowDialog();
                    
                }
            }
            catch (Exception e)
            {
                // Failures reading options, loading the command or inside the dialog are logged
                // here and not rethrown.
                ErrorLog.CatchMessage(e);
            }
        }
       
        public static void CallGridReport(bool isFirstLoad, int nam, int tuky, int denky, string strCondition, bool kindReport)
        {
            g_nam = nam;
            g_tuky = tuky;
            g_denky = denky;
            g_strCondition = strCondition;
            if (isFirstLoad)
            {
                // Only the procedure name is joined into the text. The values are bound as typed
                // parameters, and the condition is capped at 4000 characters.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @nam, @tuky, @denky, @ma_bpsd, @nh_ts, @condition";
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@tuky",SqlDbType.Int).Value = tuky;
                cmd.Parameters.Add("@denky",SqlDbType.Int).Value = denky;
                cmd.Parameters.Add("@ma_bpsd", SqlDbType.VarChar, 50).Value = g_ma_bpsd;
                cmd.Parameters.Add("@nh_ts", SqlDbType.VarChar, 50).Value = g_nh_ts;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

                dsReport = SysObj.ExcuteReader( cmd);

                // The grid binds to these copies, so renaming or replacing dsReport does not
                // affect the bound rows.
                DataTable dtTable = dsReport.Tables[0].Copy();
                DataTable dtTableDetail = dsReport.Tables[1].Copy();

                dsReport.Tables[1].TableName = "tbDetail";
                dtTableDetail.TableName = "tbDetail";

                dsReport.Tables[0].TableName = "dien_giai";
                kindStyleReport = kindReport ? 1 : 2;

                // Reads the browse field list from the first row of the header table, so the
                // procedure must return at least one row there.
                string strBrowse = "";
                if (M_LAN == "V")
                    strBrowse = dtTable.Rows[0]["vbrowse"].ToString();
                else
                    strBrowse = dtTable.Rows[0]["ebrowse"].ToString();
               
                oBrowse = new FormBrowse(SysObj, dtTableDetail.DefaultView, strBrowse);
                
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                // CTRL_L is wired with the CTRL_R delegate type, which only requires the same
                // sender and EventArgs signature.
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                // Rows are highlighted through the grid's tag rule keyed on "bold" with the value
                // "1".
                oBrowse.SetRowColorByTag("bold", "1");
                oBrowse.frmBrw.Title = (M_LAN.Equals("V")) ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());   
                
            }
            else
            {

                // A new command is built so the six parameters are not added a second time to the
                // command used on the first load.
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @nam, @tuky, @denky, @ma_bpsd, @nh_ts, @condition";
                cmd.Parameters.Add("@nam", SqlDbType.Int).Value = nam;
                cmd.Parameters.Add("@tuky", SqlDbType.Int).Value = tuky;
                cmd.Parameters.Add("@denky", SqlDbType.Int).Value = denky;
                cmd.Parameters.Add("@ma_bpsd", SqlDbType.VarChar, 50).Value = g_ma_bpsd;
                cmd.Parameters.Add("@nh_ts", SqlDbType.VarChar, 50).Value = g_nh_ts;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

                dsReport = new DataSet();
                dsReport = SysObj.ExcuteReader(cmd);
                DataTable dtTable = dsReport.Tables[0].Copy();
                // The header table is renamed again further down, so it ends as dien_giai, the
                // same name the first load gives it.
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                dtTable.TableName = "tbTongDorsarel";
                DataTable dtTableDetail = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail";
                dtTableDetail.TableName = "tbDetail";

                dsReport.Tables[0].TableName = "dien_giai";


                string strBrowse = "";
                if (M_LAN == "V")
                    strBrowse = dsReport.Tables[0].Rows[0]["vbrowse"].ToString();
                else
                    strBrowse = dsReport.Tables[0].Rows[0]["ebrowse"].ToString();
                oBrowse.BrowseFields = strBrowse;

                // The field layout is rebuilt from the newly read browse string before rebinding,
                // so the columns follow the fresh result.
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, strBrowse, dtTableDetail));

                (oBrowse.frmBrw.oBrowse).DataSource = dtTableDetail.DefaultView;

                //xoa footer cap 1
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                // The level-one summaries were cleared just above, so the summary fields are
                // rebuilt here and the active record is set again.
                oBrowse.UpdateSumaryFields();

                oBrowse.SetActiveRecord();
            }
       
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "FABCTGTH1_1";
                // Blocks until the user closes the grid. Only after that does browseClosed become
                // true and FrmLoc get closed.
                oBrowse.ShowDialog();
                browseClosed = true;
                // This runs only after the grid dialog returns. If CTRL_L was used, browseClosed
                // makes its Closing handler let the close through.
                _frmLoc.Close();
            }
            
        }
        /// <summary>
        /// Reopens the filter dialog over the grid so the user can pick new values. The focus call
        /// is queued at Background priority so it runs after the visibility change is processed.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new Action(() => { _frmLoc.txtNam.Focus(); }),
                                          System.Windows.Threading.DispatcherPriority.Background);
            // Each press adds another Closing handler. While the grid is open, every close attempt
            // is cancelled and the dialog is only hidden.
            _frmLoc.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; _frmLoc.Visibility = Visibility.Hidden; };

        }
      
        /// <summary>
        /// Returns 0 for null or text that does not parse. For example, "abc" gives 0.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal decimalResult = 0;
            if (value != null)
                Decimal.TryParse(value.ToString(), out decimalResult);
            return decimalResult;
        }
      
        public static void oBrowse_Esc(object sender, EventArgs e)
        {

        }
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            FrmIn frm = new FrmIn();
            // A copy is passed so the print form cannot change the DataSet behind the grid.
            frm.dsPrint = dsReport.Copy();
            frm.ShowDialog();

        }
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;
            // Boolean.Parse accepts only "True" or "False" (case-insensitive) and throws on any
            // other value.
            if (Boolean.Parse(_frmLoc.cbMau_bc.Value.ToString()) == false)
            {
                kindReport = false;
            }
            // Reruns the query with the stored period and condition. Passing false refreshes the
            // existing grid.
            CallGridReport( false, g_nam, g_tuky, g_denky, g_strCondition, kindReport);

        }    
        public static string fieldShow(int kindReport, int isDetail)
        {
            string fieldShow = string.Empty;
            string[] splitText = new string[2];
            // The language comes from the M_LAN option in upper case. "V" selects the Vbrowse
            // columns, and any other value selects Ebrowse.
            string language = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (language)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:              //Bao cao dien giai thanh tung dong
                            // Expects "header|detail". For "a;b|c;d", an isDetail of 0 gives "a;b"
                            // and any other value gives "c;d". Text without '|' throws on the
                            // detail index.
                            splitText = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldShow = splitText[0];
                            }
                            else
                            {
                                fieldShow = splitText[1];
                            }
                            break;
                        case 2:              //Bao cao dien giai thanh Rich text
                            fieldShow = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:   //Bao cao dien giai thanh tung dong
                            splitText = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldShow = splitText[0];
                            }
                            else
                            {
                                fieldShow = splitText[1];
                            }
                            break;
                        case 2:    // Bao cao dien giai thanh Rich text
                            fieldShow = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            // Returns an empty string when kindReport is neither 1 nor 2.
            return fieldShow;
        }
    }
}

/*
 * Runs a report module: startup connects the shared system object, takes the menu id from the
 * first command-line argument, and StartUp.Run loads options and the command row, then shows the
 * filter form modally. When the filter is confirmed, CallGridARSD1DKA runs the stored procedure
 * named in the command row with an end date, a filter and a condition. It moves the first result
 * table into dsReport as tbDetail and shows it in a FormBrowse grid. The first call builds and
 * opens the browse dialog, while later calls reuse the shared command, browse and dataset and only
 * swap in new data and a new field layout. F7 previews dsReport as a report, CTRL+R reloads with
 * the filter form's values, and CTRL+L brings the filter form back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using LorlaNor;
using System.Data.SqlClient;
using System.Data.OleDb;
using SmReport;
using LorlaNor.SM.FormBrowse;
using System.Windows.Media.Effects;
using JalroTra;
using Infragistics.Windows.Editors;
using LorlaNor.SM.SMFormBrowse;
using Infragistics.Windows.DataPresenter;
using System.Data;



namespace ARSD1DKA
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Must run before StartUp.Run, which reads options and system variables through
            // SysObj.
            SysLib.RemotingClient.InitClientRemoteObject(ref JalroTra.StartupBase.SysObj);

            // The first command-line argument is used as the menu id, otherwise a fixed default;
            // the menu id selects the command row read in Run.
            JalroTra.StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "04.04.41";


            StartUp startUp = new StartUp();
            startUp.Run(); 
        }

    }


    /// <summary>
    /// Keeps all shared state in static fields, so the filter form and the browse key handlers work
    /// on the same command, dataset and grid across reloads.
    /// </summary>
    class StartUp : JalroTra.StartupBase
    {
        public static FormBrowse oBrowse = null;
        public static FrmARSD1DKA _frmARSD1DKA = null;
        /// <summary>
        /// Set only after the first browse dialog returns; the Closing handler added in
        /// oBrowse_CTRL_L checks it, so until then closing the filter form only hides it.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Command row for the menu id; it supplies the stored procedure name, report file, titles
        /// (bar/bar2) and grid field lists.
        /// </summary>
        public static DataRow commandInfo = null;

        /// <summary>
        /// 1 or 2, set from the report-style flag; picks the field list in fieldShow and is passed
        /// to the report manager.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string tableList = "v_cdkh";

        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
       
        /// <summary>
        /// Reused on every load: the procedure text is set on first load, and later loads only
        /// replace its parameters.
        /// </summary>
        readonly static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Holds tbInfo, built by the filter form, and tbDetail; it is passed whole to the report
        /// preview.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataTable tbDetail = null;
        
        public override void Run()
        {
            StartupBase.Namespace = "ARSD1DKA";
            try
            {
                M_ma_nt0 = StartupBase.SysObj.GetOption("M_MA_NT0").ToString();
                M_ngay_ct0 = (DateTime)StartupBase.SysObj.GetSysVar("M_NGAY_KY1");

                commandInfo = LorlaNor.SysFunc.GetCommandInfo(StartupBase.SysObj, StartupBase.Menu_Id);
                // Without a command row for the menu id no form is shown and Run simply returns.
                if (commandInfo != null)
                {
                    StartupBase.M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString();
                    
                    _frmARSD1DKA = new FrmARSD1DKA();

                    _frmARSD1DKA.Title = LorlaNor.SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    // Blocks until the filter form closes; the browse dialog is opened from inside
                    // this modal loop by CallGridARSD1DKA.
                    _frmARSD1DKA.ShowDialog();
                }
                
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }


        #region CallGridARSD1DKA

        /// <summary>
        /// Loads report rows and either opens the browse (isFirstLoad) or refreshes the open one;
        /// kindReport true gives style 1, false gives style 2.
        /// </summary>
        public static void CallGridARSD1DKA(bool isFirstLoad, String Tk, object EndDate, string strFilter,
                                            string strCondition, bool kindReport)
        {
            StartUp.kindStyleReport = kindReport ? 1 : 2;
       

            if (isFirstLoad)
            {
                StartUp.cmd.CommandText = "Exec " + StartUp.commandInfo["store_proc"] + " @EndDate, @Filter, @Condition";
                // Empty date text becomes an empty string; otherwise the value is cast to DateTime
                // and formatted as yyyyMMdd, so a value with text that is not a DateTime throws
                // here.
                StartUp.cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                StartUp.cmd.Parameters.Add("@Filter",SqlDbType.NVarChar).Value = strFilter;
                StartUp.cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;

                DataSet dsReader = JalroTra.StartupBase.SysObj.ExcuteReader(StartUp.cmd);

                // The result table is removed from the reader's dataset before being added to
                // dsReport, because a DataTable can belong to only one DataSet at a time.
                StartUp.tbDetail = dsReader.Tables[0];
                dsReader.Tables.Remove(StartUp.tbDetail);
                StartUp.tbDetail.TableName = "tbDetail";

                StartUp.dsReport.Tables.Add(StartUp.tbDetail);
                  
                // The grid binds to the table's DefaultView, with columns taken from the field
                // list for the current style.
                StartUp.oBrowse = new FormBrowse(JalroTra.StartupBase.SysObj, StartUp.tbDetail.DefaultView ,StartUp.fieldShow(StartUp.kindStyleReport));

                StartUp.oBrowse.Esc += new FormBrowse.GridKeyUp_Esc((oBrowse_Esc));
                StartUp.oBrowse.F7 += new FormBrowse.GridKeyUp_F7((oBrowse_F7));
                StartUp.oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R((oBrowse_CTRL_R));
                // CTRL+L is declared with the CTRL_R delegate type but wired to its own handler.
                StartUp.oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R((oBrowse_CTRL_L));

                StartUp.oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                StartUp.oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((StartupBase.M_LAN.Equals("V") ? StartUp.commandInfo["bar"].ToString() : StartUp.commandInfo["bar2"].ToString())
                                                                    + ": Tk " + Tk.ToString().Trim() + " - " + _frmARSD1DKA.tblTen_tk.Text.Trim());

                // Rows whose ftag column equals "1" are colored through SetRowColorByTag.
                StartUp.oBrowse.SetRowColorByTag("ftag", "1", Color.FromRgb((byte)0,(byte)0,(byte)0), true);
                
            }
            else
            {
                // The command text stays from the first load, so only the parameters are rebuilt;
                // clearing first keeps each parameter name from being added twice.
                StartUp.cmd.Parameters.Clear();

                StartUp.cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                StartUp.cmd.Parameters.Add("@Filter",SqlDbType.NVarChar).Value = strFilter;
                StartUp.cmd.Parameters.Add("@Condition",SqlDbType.NVarChar).Value = strCondition;
                

                // The old tbDetail must leave dsReport before the new table with the same name is
                // added further down.
                if (StartUp.dsReport.Tables.Contains("tbDetail"))
                {
                    StartUp.dsReport.Tables.Remove("tbDetail");
                }

                DataSet dsReader = JalroTra.StartupBase.SysObj.ExcuteReader(StartUp.cmd);
                StartUp.tbDetail = dsReader.Tables[0];

                dsReader.Tables.Remove(StartUp.tbDetail);
                StartUp.tbDetail.TableName = "tbDetail";
               

                String fieldShow = StartUp.fieldShow(StartUp.kindStyleReport);

                StartUp.oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau((StartupBase.M_LAN.Equals("V") ? StartUp.commandInfo["bar"].ToString() : StartUp.commandInfo["bar2"].ToString())
                                                                   + ": Tk " + Tk.ToString().Trim() + " - " + _frmARSD1DKA.tblTen_tk.Text.Trim());

                #region Tạo lại FormBrowse
                // Field layout and summary list are rebuilt because the report style, and with it
                // the column list, may differ from when the grid was made.
                StartUp.oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout _newFLD = LorlaNor.SysFunc.CreateFieldLayout(JalroTra.StartupBase.SysObj, StartUp.oBrowse.DataGrid as BasicGridView, fieldShow, StartUp.tbDetail);
                StartUp.oBrowse.DataGrid.FieldLayouts.Add(_newFLD);               
                LorlaNor.SysFunc.CreateSumFieldList(JalroTra.StartupBase.SysObj, StartUp.oBrowse.DataGrid as BasicGridView, fieldShow);
                
                #endregion

                StartUp.oBrowse.DataGrid.DataSource = StartUp.tbDetail.DefaultView;
                StartUp.dsReport.Tables.Add(StartUp.tbDetail);
                // Summary definitions of the first layout are cleared before UpdateSumaryFields
                // recomputes the sums for the new layout.
                StartUp.oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                StartUp.oBrowse.UpdateSumaryFields();
                StartUp.oBrowse.SetActiveRecord();
                (StartUp.oBrowse.frmBrw.ToolBar.FindName("btnEdit") as System.Windows.Controls.Button).IsEnabled = false;
            }


            #region Gán LanguageID

            // Only the first call opens the browse; ShowDialog blocks until it is left, then
            // browseClosed lets the filter form really close, which ends the ShowDialog in Run.
            if (isFirstLoad)
            {
                StartUp.oBrowse.frmBrw.LanguageID = "ARSD1DKA_1";
                StartUp.oBrowse.ShowDialog();
                browseClosed = true;
                StartUp._frmARSD1DKA.Close();
            }


            #endregion
        }

        /// <summary>
        /// Returns to the filter form: later confirmations take the refresh path, the account box
        /// gets focus once layout runs via a background dispatch, and closing the form only hides
        /// it until browseClosed is set.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            StartUp._frmARSD1DKA.isFirstLoad = false;
            StartUp._frmARSD1DKA.Visibility = Visibility.Visible;
            StartUp._frmARSD1DKA.Dispatcher.BeginInvoke(new Action(() => { StartUp._frmARSD1DKA.txtTaiKhoan.IsFocus = true; }), System.Windows.Threading.DispatcherPriority.Background);
            StartUp._frmARSD1DKA.Closing += (ss, ee) => { if (browseClosed) return; ee.Cancel = true; StartUp._frmARSD1DKA.Visibility = Visibility.Hidden; };
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;
            
            // The report-style value is parsed as a bool; false selects style 2.
            if (!bool.Parse(StartUp._frmARSD1DKA.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }

            // Reloads with the filter form's current values without showing the form.
            StartUp.CallGridARSD1DKA(false, StartUp._frmARSD1DKA.txtTaiKhoan.Text.ToString(), 
                StartUp._frmARSD1DKA.txtDenNgay.Value,StartUp._frmARSD1DKA.getFilter(), StartUp._frmARSD1DKA.getCondition(), kindReport);

        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
           
        }


        public static void oBrowse_F7(object sender, EventArgs e)
        {

           // Report file comes from the command row, and the style number is passed along with it.
           SmReport.ReportManager _rpt = new SmReport.ReportManager(JalroTra.StartupBase.SysObj, StartUp.commandInfo["rep_file"].ToString(), StartUp.kindStyleReport);

            // DSCopyWithFilter is applied to tbDetail from the grid before the preview, and
            // ResetFilter runs on the same table once Preview returns.
            LorlaNor.SysFunc.DSCopyWithFilter(StartUp.oBrowse.frmBrw.oBrowse, ref StartUp.dsReport, "tbDetail");
            
            _rpt.Preview(StartUp.dsReport);

            LorlaNor.SysFunc.ResetFilter(ref StartUp.dsReport, "tbDetail");

        }

        /// <summary>
        /// Picks the grid field list from the command row: language V gives Vbrowse1 or Vbrowse2,
        /// any other gives Ebrowse1 or Ebrowse2, by style 1 or 2; any other style returns an empty
        /// string. The language option is re-read and upper-cased here, unlike the other language
        /// checks.
        /// </summary>
        public static String fieldShow(int kindReport)
        {
            String fieldShow = String.Empty;
            String M_LAN = StartupBase.SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            fieldShow = StartUp.commandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            fieldShow = StartUp.commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            fieldShow = StartUp.commandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            fieldShow = StartUp.commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            return fieldShow;
        }

        #region GetCountDVCS
        /// <summary>
        /// lấy số dvcs
        /// </summary>
        /// <returns></returns>
        public static int GetCountDVCS()
        {
            // Uses its own command rather than the shared one, so the report procedure's
            // parameters are left as they are.
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = CommandType.Text;

            cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";

            // The scalar is parsed through its text; the filter form compares the count with 1 to
            // decide whether the unit field is editable.
            int kq = Int32.Parse(JalroTra.StartupBase.SysObj.ExcuteScalar(cmd).ToString());

            return kq;
        }

        #endregion

        #endregion CallGridARSD1DKA


    }
}

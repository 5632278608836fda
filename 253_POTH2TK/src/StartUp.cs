/*
 * Runs a report screen whose query and layout come from a command record. App startup connects the
 * remoting object, takes the menu id from the first command-line argument, and runs StartUp.
 * StartUp loads the command row and shows the filter form modally. CallReport runs the stored
 * procedure named in that row, stores its two result sets plus an info row in the shared static
 * dsglso1, and shows a browse grid. Grid keys drill into detail rows (F5), preview the printed
 * report (Ctrl+P, F7), reopen the filter (Ctrl+L) or refresh in place (Ctrl+R). Every refresh or
 * key path uses oBrowse and _Form, so CallReport must first run with isFirstLoad true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Data;
using System.Data.SqlClient;
using SmReport;
using JalroTra;
using System.Diagnostics;
using Infragistics.Windows.DataPresenter;
using LorlaNor.SM.FormBrowse;
using LorlaNor;

namespace POTH2TK
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// The remoting object must be set in StartupBase.SysObj before StartUp uses it. Without
        /// arguments the menu id defaults to "05.13.05". Run blocks, so Shutdown is reached only
        /// after the report flow returns.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            SysLib.RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            StartupBase.Menu_Id = e.Args.Count() > 0 ? e.Args[0].ToString() : "05.13.05";
            StartUp oStart = new StartUp();
            oStart.Run();
            this.Shutdown();
        }
    }

    public class StartUp : StartupBase
    {
       
        /// <summary>
        /// Holds the tables "tableInfo", "tbDetail" and "tableDetail" that ReportManager.Preview
        /// reads. A refresh removes them by these names and adds them again, so the names must stay
        /// fixed.
        /// </summary>
        public static System.Data.DataSet dsglso1 = new System.Data.DataSet();
        public static DataRow CommandInfo;
        public static DateTime M_ngay_ct0;
        

        public static string M_IP_TIEN;
        public static string M_IP_TIEN_NT;
        /// <summary>
        /// Stays -1 until CallReport first runs. After that it holds the report template index used
        /// by the refresh layout and by ReportManager.
        /// </summary>
        static int KindStyleReport = -1;
        public static string M_ma_nt0, no_co;
        /// <summary>
        /// The main grid window, created once on first load and reused by every refresh and key
        /// handler.
        /// </summary>
        static FormBrowse oBrowse;
        public static int _maubc;
        public static string Title = "";
        public static string TableList = "v_GLTH2";
        public static string Tk = "331";
        static FrmFilter _Form;
        static SqlCommand cmd;
        /// <summary>
        /// When the command row is found, the title comes from "title" when M_LAN is "V" and from
        /// "title2" otherwise. The filter dialog is modal, so Environment.Exit(0) ends the process
        /// only once the dialog has closed.
        /// </summary>
        public override void Run()
        {
            Namespace = "POTH2TK";

            CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
            
            if (CommandInfo == null)
            {
                ExMessageBox.Show(2535, SysObj, "Chưa khai báo command hoặc command ngầm định sai!", "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // When hosted inside ZalnoVel, the host is left running.
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel")) App.Current.Shutdown();
            }
            else
            {

                // The command's "parameter" column replaces the default account code.
                Tk = CommandInfo["parameter"].ToString();
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // A direct cast, so this throws if the system variable is not a DateTime.
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                Title = SysFunc.Cat_Dau(CommandInfo["title"].ToString());
                if (M_LAN != "V") Title = SysFunc.Cat_Dau(CommandInfo["title2"].ToString());
                _Form = new FrmFilter();

                SysFunc.LoadIcon(_Form);
                _Form.Title = Title;
                _Form.ShowDialog();
                Environment.Exit(0);
            }

        }

        #region Show Report
        /// <summary>
        /// Builds a one-row table named "tableInfo" for the printed report. The four caption
        /// columns are always empty strings. Dates become dd-MM-yyyy text, or empty text when their
        /// string form is empty. A null date argument throws on ToString.
        /// </summary>
        public static DataTable CreateTableInfo(object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2)
        {
            DataTable tblInfo = new DataTable("tableInfo");
            tblInfo.Columns.Add("tk");
            tblInfo.Columns.Add("ten_tk");
            tblInfo.Columns.Add("ten_tk2");
            tblInfo.Columns.Add("ngay_ct1");
            tblInfo.Columns.Add("ngay_ct2");
            tblInfo.Columns.Add("CaptionMa");
            tblInfo.Columns.Add("CaptionMa2");
            tblInfo.Columns.Add("CaptionTen");
            tblInfo.Columns.Add("CaptionTen2");
            string CaptionMa, CaptionMa2, CaptionTen, CaptionTen2;
            CaptionMa = CaptionMa2 = CaptionTen = CaptionTen2 = string.Empty;
  
            var tu_ngay1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : String.Format("{0:dd-MM-yyyy}", tu_ngay);
            var den_ngay1 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : String.Format("{0:dd-MM-yyyy}", den_ngay);
            tblInfo.Rows.Add(tk, ten_tk, ten_tk2, tu_ngay1, den_ngay1, CaptionMa, CaptionMa2, CaptionTen, CaptionTen2);
            return tblInfo;
        }
        /// <summary>
        /// The stored procedure must return at least two result sets. The first feeds the grid as
        /// tbDetail and the second feeds the F5 drill-down as tableDetail. On first load the grid
        /// is built and shown modally. On refresh the existing grid gets new data, layout and sums.
        /// </summary>
        public static void CallReport(bool isFirstLoad, object tu_ngay, object den_ngay, string tk, string ten_tk, string ten_tk2, string condition, int mau_bc)
        {
            // A "*" in no_co is turned into "0" before either branch runs.
            if (no_co == "*") no_co = "0";
            if (isFirstLoad == true)
            {
                // _maubc is set only on first load. The F5 detail layout reads it later.
                _maubc = Convert.ToInt16(_Form.cbmau_bc.Value);
                string sql = CommandInfo["store_proc"].ToString();
                string tableShow = GetTableShow(mau_bc, false);

                var tu_ngay1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : String.Format("{0:yyyyMMdd}", tu_ngay);
                var den_ngay1 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : String.Format("{0:yyyyMMdd}", den_ngay);

                KindStyleReport = mau_bc;

                // The procedure name is passed as the @store variable, so EXEC runs whatever
                // procedure name the command row holds. Dates are sent as yyyyMMdd text, or as
                // empty text when no date was given.
                cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @tk, @condition");
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = sql;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = tu_ngay1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = den_ngay1;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = condition;

                // The grid binds to dtt itself, while dsglso1 receives copies. This means
                // report-side filtering and resetting do not touch the grid's tables.
                DataSet dss = SysObj.ExcuteReader(cmd);
                System.Data.DataTable dtt = dss.Tables[0];
                dtt.TableName = "tbDetail";
                System.Data.DataTable dtt1 = dss.Tables[1];
                dtt1.TableName = "tableDetail";

                dsglso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());
                
                dsglso1.Tables.Add(dtt.Copy());
                dsglso1.Tables.Add(dtt1.Copy());

                // The browse form takes the first "|" part of the layout string. Key handlers are
                // wired once here and stay attached for all later refreshes.
                oBrowse = new FormBrowse(SysObj, dtt.DefaultView, tableShow);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);

                oBrowse.frmBrw.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(frmBrw_PreviewKeyDown);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                // Vietnamese mode shows "Tk" with ten_tk. Other languages show "Account" with
                // ten_tk2.
                oBrowse.frmBrw.Title = Title + SysFunc.Cat_Dau((M_LAN == "V" ? ": Tk " + tk + " - " + ten_tk : ": Account " + tk + " - " + ten_tk2));
            }
            else
            {
                
                // DataTableCollection.Remove throws if a name is absent, so this branch needs a
                // prior first load.
                dsglso1.Tables.Remove("tableInfo");
                dsglso1.Tables.Remove("tbDetail");
                dsglso1.Tables.Remove("tableDetail");
                string sql = CommandInfo["store_proc"].ToString();
                string tableShow = GetTableShow(mau_bc, false);

                var tu_ngay1 = string.IsNullOrEmpty(tu_ngay.ToString()) ? "" : String.Format("{0:yyyyMMdd}", tu_ngay);
                var den_ngay1 = string.IsNullOrEmpty(den_ngay.ToString()) ? "" : String.Format("{0:yyyyMMdd}", den_ngay);

                KindStyleReport = mau_bc;

                cmd = new SqlCommand("EXEC @store @ngay_ct1, @ngay_ct2, @tk, @condition");
                cmd.Parameters.Add("@store", SqlDbType.VarChar).Value = sql;
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.Char).Value = tu_ngay1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.Char).Value = den_ngay1;
                cmd.Parameters.Add("@tk", SqlDbType.VarChar).Value = tk;
                // The refresh path reads the condition from the form again and ignores the
                // condition argument.
                cmd.Parameters.Add("@condition", SqlDbType.VarChar).Value = _Form.GetStringCondition();

                DataSet dss = SysObj.ExcuteReader(cmd);
                System.Data.DataTable dtt = dss.Tables[0];
                dtt.TableName = "tbDetail";
                System.Data.DataTable dtt1 = dss.Tables[1];
                dtt1.TableName = "tableDetail";

               
                dsglso1.Tables.Add(CreateTableInfo(tu_ngay, den_ngay, tk, ten_tk, ten_tk2).Copy());
                dsglso1.Tables.Add(dtt.Copy());
                dsglso1.Tables.Add(dtt1.Copy());

                string tableShow1 = GetTableShow(KindStyleReport, false);
                // The field layout is cleared and rebuilt from the new table's columns. Summary
                // definitions are then cleared and recomputed, so sums match the new template.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout oFieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, tableShow1, dtt);
                oBrowse.DataGrid.FieldLayouts.Add(oFieldLayout);

                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, tableShow1);
                oBrowse.frmBrw.Title = Title + SysFunc.Cat_Dau((M_LAN == "V" ? ": Tk " + tk + " - " + ten_tk : ": Account " + tk + " - " + ten_tk2));
                oBrowse.frmBrw.oBrowse.DataSource = dtt.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();

                ((Button)oBrowse.frmBrw.ToolBar.FindName("btnEdit")).IsEnabled = false;
            }
            // ShowDialog blocks, so the filter form is closed only after the browse window is
            // closed.
            if(isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "POTH2TKBrowse";
                oBrowse.ShowDialog();
                _Form.Close();
            }
        }
        /// <summary>
        /// Only a data row with a non-null tk_no opens a detail window, filled from the tableDetail
        /// rows that share that tk_no. CopyToDataTable throws when no detail rows match.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
            System.Data.DataRowView rowview;
            rowview = (System.Data.DataRowView) oBrowse.ActiveRecord.DataItem;
            if (rowview["tk_no"] != System.DBNull.Value)
            {
                DataRow[] dr = dsglso1.Tables["tableDetail"].Select("tk_no='" + rowview["tk_no"].ToString() + "'");
                DataView view = dr.CopyToDataTable().DefaultView;

                // "#" acts as a sentinel so the first row gets a number. Consecutive rows with the
                // same stt_rec share one number, shown only on the first of them. For example,
                // stt_rec A, A, B gives stt 1, blank, 2.
                string value = "#";
                int STT = 1;
                for(int i=0;i<view.Count;i++)
                {
                    if(value == view[i]["stt_rec"].ToString())
                    {
                        view[i]["stt"] = DBNull.Value;
                    }
                    else
                    {
                        view[i]["stt"] = STT++;
                        value = view[i]["stt_rec"].ToString();
                    }
                }
                // This local oBrowse hides the static one and uses the second "|" part of the
                // layout, which is the detail layout.
                FormBrowse oBrowse = new FormBrowse(SysObj, view, GetTableShow(_maubc, true));
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Chi tiết ps của " + rowview["tk_no"].ToString().Trim() + " - " + rowview["ten_tk_no"].ToString().Trim());
                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau("Detail of " + rowview["tk_no"].ToString().Trim() + " - " + rowview["ten_tk_no2"].ToString().Trim());
                
                oBrowse.frmBrw.LanguageID = "POTH2TKDetail";
                oBrowse.ShowDialog();
            }
        }
        /// <summary>
        /// Shows the filter again as a non-first load and focuses the account box at Background
        /// priority, after the form is laid out. The Closing handler cancels the close and hides
        /// the form, so it survives for later refreshes. Each Ctrl+L adds one more such handler.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.Dispatcher.BeginInvoke(new Action(() => { _Form.txttk.IsFocus = true; }), System.Windows.Threading.DispatcherPriority.Background);
            _Form.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }
        /// <summary>
        /// Reruns CallReport from the form's current values. The English account name comes from
        /// the account box's RowResult, which throws if no account row is selected.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int mau_bc = Convert.ToInt16(_Form.cbmau_bc.Value);
            string condition = _Form.GetStringCondition();
            CallReport(false, _Form.txtngay_ct1.Value, _Form.txtngay_ct2.Value, _Form.txttk.Text, _Form.tblten_tk.Text, _Form.txttk.RowResult["ten_tk2"].ToString(), condition, mau_bc);
        }
        /// <summary>
        /// The live keyboard state is checked, not e.Key. Ctrl+P previews the whole dsglso1 without
        /// the grid's filter, and an unmodified F5 runs the same drill-down as the F5 event.
        /// </summary>
        static void frmBrw_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.P) && Keyboard.Modifiers == ModifierKeys.Control)
            {
                SmReport.ReportManager oRpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
                oRpt.Preview(dsglso1);
            }
            if (Keyboard.IsKeyDown(Key.F5) && Keyboard.Modifiers == ModifierKeys.None)
            {
                oBrowse_F5(null, null);
            }
        }

        static void oBrowse_Esc(object sender, EventArgs e)
        {
            ((Window)((FormBrowse)sender).frmBrw).Close();
        }

        /// <summary>
        /// The report is limited to the rows the grid currently shows. The filtered rows are copied
        /// into tbDetail, previewed, and then the filter is reset so later previews see every row.
        /// </summary>
        static void oBrowse_F7(object sender, EventArgs e)
        {
            SmReport.ReportManager oRpt = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, "");
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsglso1, "tbDetail");
            oRpt.Preview(dsglso1);
            SysFunc.ResetFilter(ref dsglso1, "tbDetail");
        }
        /// <summary>
        /// Picks "Vbrowse1/2" in Vietnamese mode or "Ebrowse1/2" otherwise, by template 0 or 1, and
        /// splits the value on "|". For example, "A|B" gives "A" for the main grid and "B" for the
        /// detail grid. Any other template leaves the array null and throws, and a detail request
        /// on a value without "|" throws IndexOutOfRangeException.
        /// </summary>
        private static string GetTableShow(int mau_bc, bool detail)
        {
            string[] tableShow = null; ;
            switch (M_LAN)
            {
                case "V":
                    {
                        switch (mau_bc)
                        {
                            case 0:
                                tableShow = CommandInfo["Vbrowse1"].ToString().Split("|".ToCharArray());
                                break;
                            case 1:
                                tableShow = CommandInfo["Vbrowse2"].ToString().Split("|".ToCharArray());
                                break;
                        }
                    }
                    break;
                default:
                    {
                        switch (mau_bc)
                        {
                            case 0:
                                tableShow = CommandInfo["Ebrowse1"].ToString().Split("|".ToCharArray());
                                break;
                            case 1:
                                tableShow = CommandInfo["Ebrowse2"].ToString().Split("|".ToCharArray());
                                break;
                        }
                    }
                    break;
            }
            return detail ? tableShow[1] : tableShow[0];
        }
        #endregion

        /// <summary>
        /// Returns 0 for null or unparseable input. Parsing uses the current culture, so whether
        /// "1,5" reads as 1.5 or 15 depends on the culture settings.
        /// </summary>
        private static double DoubleTryParse(object value)
        {
            double result = 0;
            if (value != null)
                double.TryParse(value.ToString(), out result);
            return result;
        }
    }
}

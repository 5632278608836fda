/*
 * Starts a report module. The WPF startup handler connects the remoting client, takes the menu id
 * from the first command-line argument and hands control to StartUp.Run. Run loads the menu's
 * command row and then either shows the filter form FrmLoc or, when a second parameter is present,
 * fills that form itself from a stored entry. Both paths end in CallGridInbchsd, which runs the
 * menu's stored procedure and shows the rows in a FormBrowse grid whose F7, Ctrl+R and Ctrl+L keys
 * preview, re-query and reopen the filter. Static fields shared with FrmLoc hold dsReport, tbInfo,
 * the command row and both forms.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using SmReport4;
using DalnoLio;
using LorlaNor;
using FormBrowse = LorlaNor.SM.FormBrowse;
using ToolBarButton = JalroTra.ToolBarButton;
using SysLib;
using Sql = DalnoLio.Sql;
using SmErrorLib;
using Infragistics.Windows.Editors;
using System.Data.SqlClient;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;

namespace Inbchsd
{
    public partial class App : Application
    {

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Fills StartupBase.SysObj before anything reads options or the company unit from it.
            RemotingClient.InitClientRemoteObject(ref StartupBase.SysObj);
            // With no arguments the module falls back to the fixed menu id "08.05.03".
            if (e.Args.Count() > 0)
                StartupBase.Menu_Id = e.Args[0].ToString();
            else
                StartupBase.Menu_Id = "08.05.03";
            StartUp oStartUp = new StartUp();
            oStartUp.Run();
            // Reached when Run returns early because no command row exists for the menu id; the
            // other paths end in Environment.Exit inside Run.
            Current.Shutdown();
        }
    }

    class StartUp : StartupBase
    {
        public static FormBrowse.FormBrowse oBrowse;
        public static FrmLoc _FrmLoc;
        /// <summary>
        /// Set only once the first browse window has closed; the Closing handler added by Ctrl+L
        /// checks it to choose between hiding and really closing the filter form.
        /// </summary>
        private static bool browseClosed;
        public static DataRow commandInfo;
        public static string M_QL_LOT_CK = "0";
        public override void Run()
        {
            StartupBase.Namespace = this.GetType().Namespace;
            try
            {
#region [METHOR INIT]         
                M_QL_LOT_CK = StartupBase.SysObj.GetOption("M_QL_LOT_CK").ToString().Trim(); 
                
                commandInfo = SysFunc.GetCommandInfo(StartupBase.Menu_Id);
                if (commandInfo == null)
                    return;
                _FrmLoc = new FrmLoc();
                browseClosed = false;
                _FrmLoc.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                // More than one parameter selects the unattended path in ShowBc; otherwise the
                // user works through the modal filter form, whose OK handler opens the browse
                // grid.
                if (Parameters != null && Parameters.Length > 1)
                {
                    ShowBc();
                }
                else
                    _FrmLoc.ShowDialog();
#endregion
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
            // Ends the process after the dialogs close, whether or not an error was caught.
            System.Environment.Exit(0);
        }
        /// <summary>
        /// View report menu Auto
        /// </summary>
        void ShowBc()
        {
            // Parameters[1] names a row in dmcbnv whose content is read as a ';'-separated list
            // with the day count as its second item, e.g. "x;30" gives 30. A missing row or fewer
            // than two items ends the method with nothing shown.
            string name = Parameters[1].ToString();
            SqlCommand cmd = new SqlCommand("SELECT content FROM dmcbnv WHERE name = @Name");
            cmd.Parameters.Add("@Name", SqlDbType.VarChar).Value = name;
            object content = Sql.ExcuteScalar(cmd, true);
            if (content == null || content == DBNull.Value)
                return;
            string[] arr = content.ToString().Split(';');
            if (arr.Length < 2)
                return;
            int songay = Sys.Data.TryToInt(arr[1]);

            // Sets the filter controls directly instead of showing the form, so getCondition sees
            // only the current unit and empty warehouse, material and lot fields.
            _FrmLoc.TxtSo_ngay.Value = songay;
            _FrmLoc.txtNgay.Value = DateTime.Today;
            _FrmLoc.txtMaDVCS.Text = StartupBase.SysObj.M_ma_dvcs.Trim();
            _FrmLoc.txtMaKho.Text = "";
            _FrmLoc.txtMaVT.Text = "";
            _FrmLoc.txtma_lot.Text = "";
            DataTable tbInfo = new DataTable("tbInfo");
            tbInfo.Columns.Add("DateTime");
            tbInfo.Columns.Add("Ma_Kho");
            tbInfo.Columns.Add("Ten_Kho");
            // Header row for the report with today's date and blank warehouse columns; TakeInfo
            // moves it out of dsReport before the query replaces that data set.
            tbInfo.Rows.Add(DateTime.Today.ToString("dd-MM-yyyy"), string.Empty, string.Empty);
            dsReport.Tables.Add(tbInfo);

            CallGridInbchsd(true, _FrmLoc.txtNgay.Value, _FrmLoc.getCondition());


        }

        /// <summary>
        /// Shared with FrmLoc: it holds the header table between the filter's OK and the query, and
        /// the procedure results afterwards.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Used as is only on the first load; a refresh replaces it with a new command.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataTable tbDetail = null;
        /// <summary>
        /// Header table set aside by TakeInfo and attached to dsReport again only during an F7
        /// preview.
        /// </summary>
        private static DataTable tbInfo = null;
        /// <summary>
        /// Runs commandInfo["store_proc"] with the end date, the WHERE fragment and the day count.
        /// It then either builds and shows the browse window (first load) or rebinds the existing
        /// grid; on first load the call blocks in ShowDialog until the browse window is closed.
        /// </summary>
        public static void CallGridInbchsd(bool isFirstLoad,object EndDate, string strCondition)
        {
            // The range headers depend on the day count, so the field list is rebuilt on every
            // call.
            string fieldShow = StartUp.fieldShow((int)_FrmLoc.TxtSo_ngay.nValue);
            if (isFirstLoad)
            {
                cmd.CommandText = "Exec " + commandInfo["store_proc"]+ " @EndDate, @Condition, @So_ngay"; ;
                cmd.Parameters.Add("@EndDate", SqlDbType.SmallDateTime).Value = EndDate;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                cmd.Parameters.Add("@So_ngay", SqlDbType.Int).Value = _FrmLoc.TxtSo_ngay.Value;
                // Must run before ExcuteReader replaces dsReport, or the header table added by the
                // caller would be lost.
                TakeInfo();
                dsReport = Sql.ExcuteReader(cmd);
                tbDetail = dsReport.Tables[0];
                tbDetail.TableName = "tbDetail";
                oBrowse = new FormBrowse.FormBrowse(tbDetail.DefaultView, fieldShow);
                oBrowse.F7 += new FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                // The edit and detail buttons are hidden only when the toolbar and each button are
                // found by name; a missing one is skipped.
                System.Windows.Controls.ToolBar toolbar = (oBrowse.frmBrw.ToolBar as FrameworkElement).FindName("tbReport") as System.Windows.Controls.ToolBar;
                if (toolbar != null)
                {
                    ToolBarButton btnEdit = toolbar.FindName("btnEdit") as ToolBarButton;
                    if (btnEdit != null)
                        btnEdit.Visibility = Visibility.Collapsed;
                    ToolBarButton btnDetail = toolbar.FindName("btnDetail") as ToolBarButton;
                    if (btnDetail != null)
                        btnDetail.Visibility = Visibility.Collapsed;
                }

            }
            else
            {
                // Starts from a fresh command so the three parameters are not added a second time
                // on top of those from the first load.
                cmd = new SqlCommand();
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @EndDate, @Condition, @So_ngay;";
                cmd.Parameters.Add("@EndDate", SqlDbType.SmallDateTime).Value = EndDate;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = strCondition;
                cmd.Parameters.Add("@So_ngay", SqlDbType.Int).Value = _FrmLoc.TxtSo_ngay.Value;
                TakeInfo();
                dsReport = Sql.ExcuteReader(cmd);
                tbDetail = dsReport.Tables[0];
                tbDetail.TableName = "tbDetail";

                // Layouts and sum fields are rebuilt rather than reused because a new day count
                // changes the range headers.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout f1 = SysFunc.CreateFieldLayout(oBrowse.DataGrid as BasicGridView, fieldShow, tbDetail);
                oBrowse.DataGrid.FieldLayouts.Add(f1);
                //Add sum
                SysFunc.CreateSumFieldList(oBrowse.DataGrid as BasicGridView, fieldShow);
                oBrowse.DataGrid.DataSource = tbDetail.DefaultView;
                oBrowse.SetActiveRecord();

            }
            oBrowse.frmBrw.Title = StartupBase.M_LAN.Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
            // The report date is appended to the title in dd-MM-yyyy form, with the label chosen
            // by M_LAN.
            oBrowse.frmBrw.Title += SysFunc.Cat_Dau(StartupBase.M_LAN.Equals("V") ? ", ngay bao cao: " : ", report date: ") + string.Format("{0:dd-MM-yyyy}", EndDate);

            oBrowse.SetRowColorByTag("tag", "0");

            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "InbchsdBrw";
                // ShowDialog blocks until the browse window closes; the filter form is then
                // closed even if Ctrl+L attached the Closing handler.
                oBrowse.ShowDialog();

                browseClosed = true;
                _FrmLoc.Close();
            }
        }
        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {

            // Makes the next OK in FrmLoc refresh the open grid instead of building a second
            // browse window.
            _FrmLoc.isFirstLoad = false;
            _FrmLoc.Visibility = Visibility.Visible;
            // Focus is queued at Background priority so it is applied after the window has become
            // visible.
            _FrmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _FrmLoc.txtNgay.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background);
            // While the browse window is still open, closing the filter form is cancelled and the
            // form is hidden instead.
            _FrmLoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _FrmLoc.Visibility = Visibility.Hidden;
            };

        }
        /// <summary>
        /// method call great table when press Ctrl+R
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
                // Re-runs the query with the filter form's current values without showing the
                // form.
                CallGridInbchsd(false, _FrmLoc.txtNgay.Value, _FrmLoc.getCondition());
  
        }

        /// <summary>
        /// Methor Report inventory
        /// </summary>

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // The command row's rep_file column names the report layout.
            ReportManager reportManager = new ReportManager(commandInfo["rep_file"].ToString());
            // tbInfo is attached only for this preview and detached in finally even if Preview
            // throws, so between previews dsReport holds just the query results.
            bool added = tbInfo != null && !dsReport.Tables.Contains("tbInfo");
            if (added)
                dsReport.Tables.Add(tbInfo);
            try
            {
                reportManager.Preview(dsReport);
            }
            finally
            {
                if (added)
                    dsReport.Tables.Remove(tbInfo);
            }
        }

        private static void TakeInfo()
        {
            // A header table left in dsReport by the caller is detached and kept; when none is
            // present the previous tbInfo stays.
            DataTable info = dsReport.Tables["tbInfo"];
            if (info != null)
            {
                dsReport.Tables.Remove(info);
                tbInfo = info;
            }
        }

        /// <summary>
        /// build grid field list with shelf-life range headers
        /// </summary>
        public static string fieldShow(int songay)
        {
            
            // Picks Vbrowse1 for M_LAN "V" and Ebrowse1 otherwise, while the header language below
            // follows IsVie.
            string fieldShow = string.Empty;
            switch (StartupBase.M_LAN)
            {
                case "V":
                    fieldShow = commandInfo["Vbrowse1"].ToString();
                    break;

                default:
                    fieldShow = commandInfo["Ebrowse1"].ToString();
                    break;
            }
            // Replacement entries in the grid field-spec format, with {1} and {2} as the range
            // bounds.
            string V_header = "{0}:130:h=Còn hsd {1} -  {2} ngày:N:I0";
            string V_header2 = "{0}:130:h=Còn hsd > {1} ngày:N:I0";
            if (!StartupBase.IsVie)
            {
                V_header = "{0}:130:h={1} - {2} days left:N:I0";
                V_header2= "{0}:130:h=More than {1} days left:N:I0";
            }
            // Entries named con_hsd1 to con_hsd4 are replaced whole, dropping any width or format
            // they had, and all others pass through unchanged. With songay 30 the headers read 1 -
            // 30, 31 - 60, 61 - 90 and more than 90 days.
            string[] fieldArr = fieldShow.Split(';');
            fieldArr = fieldArr.Select(x =>
            {
                string[] arrfield = x.Split(':');
                string strField;
                switch (arrfield[0])
                {
                    case "con_hsd1":
                        strField = string.Format(V_header, arrfield[0],  1, songay);
                        break;
                    case "con_hsd2":
                        strField = string.Format(V_header, arrfield[0],  songay + 1, 2 * songay);
                        break;
                    case "con_hsd3":
                        strField = string.Format(V_header, arrfield[0],  2 * songay + 1, 3 * songay);
                        break;
                    case "con_hsd4":
                        strField = string.Format(V_header2, arrfield[0],  3 * songay );
                        break;
                    default:
                        strField = x;
                        break;
                }

                return strField;
            }).ToArray();

            fieldShow = string.Join(";", fieldArr);
            return fieldShow;

        }
    }
}

/*
 * Runs a report program: Run looks up the menu command row, builds a one-row year and period
 * filter table and shows the filter form modally. CallReport fetches the data. On its first call
 * it builds a stored-procedure command, stores its first result as tbDetail in the shared
 * DataSourceReport, wires the browse grid's key and template handlers, and shows the browse window
 * modally, shutting the application down when it closes. Later calls reuse the same command with
 * new values and replace tbDetail. Because cmd, oBrowse and _Form are set only by the first-load
 * call, it must run before any reload, print or template load.
 */
using System;
using System.Windows;
using System.Data;
using LorlaNor;
using JalroTra;
using LorlaNor.SM.FormBrowseDynamic;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Controls;
using System.Windows.Media.Effects;
using Infragistics.Windows.Editors;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Controls.Events;
using System.Windows.Controls;
using System.Data.SqlClient;
using System.Diagnostics;
using Infragistics.Windows.Controls.Argument;
using SmErrorLib;

namespace FABCTSTH5
{
    public class StartUp : StartupBase
    {
        /// <summary>
        /// Holds tbDetail and tbInfo together, and is handed whole to the report manager when
        /// printing.
        /// </summary>
        public static DataSet DataSourceReport = new DataSet();
        public static DataSet dsGlbk2 = new DataSet();
        public static DataRow CommandInfo;
        /// <summary>
        /// Stays -1 until the first CallReport stores mau_bc here; reloads and printing reuse that
        /// first value.
        /// </summary>
        static int KindStyleReport = -1;
        /// <summary>
        /// Captured once when the class is first used; it seeds the filter's year, while the period
        /// comes from a system variable.
        /// </summary>
        static int nYear = System.DateTime.Now.Year;
        static int nKy = System.DateTime.Now.Month;
        public static string Title = "";
        public static DateTime M_ngay_ct0;
        public static string M_IP_TIEN, M_IP_TIEN_NT, M_ma_nt0;
        public static string TableList = "v_dmts";
        private static FrmFilter _Form;

        static LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic oBrowse;
        /// <summary>
        /// Replaced on first load; reloads and template loads execute this same instance, so it
        /// keeps the most recent parameter values.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();

        public override void Run()
        {
            Namespace = "FABCTSTH5";
            // This row supplies the procedure name, report file, window titles and browse field
            // lists used throughout the class.
            CommandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
            // Without a command row nothing can run. The process is shut down only when it is not
            // hosted by ZalnoVel.
            if (CommandInfo == null)
            {
                ExMessageBox.Show(270, SysObj, "Chưa khai báo command hoặc command ngầm định sai!");
                if (!Process.GetCurrentProcess().ProcessName.Equals("ZalnoVel"))
                    Application.Current.Shutdown();
                return;
            }

            M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
            M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
  
            // A single-row table given to the filter form as its DataContext, with columns nam and
            // ky.
            DataTable dtFilter = new DataTable("Filter");
            dtFilter.Columns.Add("nam", typeof(int));
            dtFilter.Columns.Add("ky", typeof(int));
            DataRow r1 = dtFilter.NewRow();
            r1["nam"] = nYear;
            // The period comes from the system variable M_THANG1, not from the current month.
            r1["ky"] = SysObj.GetSysVar("M_THANG1");
            dtFilter.Rows.Add(r1);

            if (CommandInfo != null)
            {
                _Form = new FrmFilter();
                SysFunc.LoadIcon(_Form);
                _Form.DataContext = dtFilter;
                // When the language is V the title comes from bar, otherwise from bar2, and either
                // value passes through Cat_Dau first.
                _Form.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());

                // Modal, so Run returns only after the filter form closes.
                _Form.ShowDialog();
            }
        }

        /// <summary>
        /// Create DataTable with Year and Period 
        /// </summary>
        public static DataTable CreateTableInfo(object nam, object ky, object dau_cuoi)
        {
            // Values are set as column defaults, so the single empty row added below picks them
            // up. For example, ky "7" and nam "98" give "07 NĂM 0098" and "07 YEAR 0098".
            // int.Parse throws if either argument is not numeric text.
            DataTable tbInfo = new DataTable();
            tbInfo.TableName = "tbInfo";
            //VN
            DataColumn dcNamKy = new DataColumn("NamKy");
            dcNamKy.DefaultValue = int.Parse(ky.ToString()).ToString("00") + " NĂM " + int.Parse(nam.ToString()).ToString("0000");
            tbInfo.Columns.Add(dcNamKy);
            //English
            dcNamKy = new DataColumn("NamKy_Eng");
            dcNamKy.DefaultValue = int.Parse(ky.ToString()).ToString("00") + " YEAR " + int.Parse(nam.ToString()).ToString("0000");
            tbInfo.Columns.Add(dcNamKy);

            DataColumn dcDau_cuoi = new DataColumn("Dau_cuoi", typeof(string));
            dcDau_cuoi.DefaultValue = dau_cuoi;
            tbInfo.Columns.Add(dcDau_cuoi);

            DataRow dr = tbInfo.NewRow();
            tbInfo.Rows.Add(dr);
            return tbInfo;
        }
        /// <summary>
        /// Call sub-report 
        /// </summary>
        public static void CallReport(bool isFirstLoad, object Nam, object Ky, object Dau_Cuoi, string ma_bpts, string DkLoc, int mau_bc)
        {
            // Any exception is passed to ErrorLog.CatchMessage and swallowed; if it happens on
            // first load, the browse window is never shown and the shutdown below is not reached.
            try
            {
                DataTable dtTable;
                DataSet dsDetail;

                if (isFirstLoad)
                {
                    oBrowse = new FormBrowseDynamic(SysObj, "FABCTSTH5.exe", "FABCTSTH5");
                    cmd = new SqlCommand();
                    // Only the procedure name is concatenated into the text. Values travel as
                    // parameters, and their order must match the procedure's positional arguments.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString() + " @nNam,@nKy,@nDau_Cuoi,@ma_bpts,@sDkLoc";
                    cmd.Parameters.Add("@nNam", SqlDbType.Int).Value = Nam;
                    cmd.Parameters.Add("@nKy", SqlDbType.Int).Value = Ky;
                    cmd.Parameters.Add("@nDau_Cuoi", SqlDbType.Int).Value = Dau_Cuoi;
                    cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar).Value = ma_bpts;
                    cmd.Parameters.Add("@sDkLoc", SqlDbType.NVarChar).Value = DkLoc;

                    dsDetail = SysObj.ExcuteReader(cmd);
                    dtTable = dsDetail.Tables[0];
                    // A DataTable can belong to only one DataSet, so it must leave dsDetail before
                    // DataSourceReport can take it.
                    dsDetail.Tables.Remove(dtTable);
                    dtTable.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dtTable);

                    DataSourceReport.Tables.Add(CreateTableInfo(Nam, Ky, Dau_Cuoi).Copy());
                    KindStyleReport = mau_bc;
                    // When no browse fields are set yet, VBrowse1 or EBrowse1 is used, depending
                    // on the language.
                    if (string.IsNullOrEmpty(oBrowse.BrowseFields))
                    {
                        if (M_LAN.Equals("V"))
                            oBrowse.BrowseFields = CommandInfo["VBrowse1"].ToString().Trim();
                        else
                            oBrowse.BrowseFields = CommandInfo["EBrowse1"].ToString().Trim();
                    }
                    oBrowse.ObrowseView = dtTable.DefaultView;
                    // The sort setting is deferred to Background priority so it is applied after
                    // the grid finishes its own loading work.
                    oBrowse.frmBrw.Loaded += delegate(object s, RoutedEventArgs e)
                    {
                        oBrowse.frmBrw.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (System.Action)delegate()
                        {
                            oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction=LabelClickAction.SortByOneFieldOnly;
                        });
                    };

                    oBrowse.F7 += new FormBrowseDynamic.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    // CTRL_L is wired through the GridKeyUp_CTRL_R delegate type, which has the
                    // same signature.
                    oBrowse.CTRL_L += new FormBrowseDynamic.GridKeyUp_CTRL_R(oBrowse_CTRL_L);                   
                    oBrowse.LoadTemplate += new FormBrowseDynamic.GridLoadTemplate(oBrowse_LoadTemplate);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    ToolBar tb = oBrowse.frmBrw.ToolBar.FindName("tbReport") as ToolBar;
                    if (tb != null)
                    {
                        ToolBarButton tb1 = new ToolBarButton() { Text = M_LAN.Equals("V") ? "Màn hình lọc" : "Filter Windows", Name = "btnSelect", ImagePath = @"Images\Search.png",BorderBrush=null };
                        // The filter form is made visible again rather than shown modally.
                        // Cancelling Closing and hiding the form keeps the same instance alive for
                        // later reloads.
                        tb1.Click += delegate(object s, RoutedEventArgs e)
                        {
                            _Form.isFirstLoad = false;
                            _Form.Visibility = Visibility.Visible;
                            _Form.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
                            {
                                ee.Cancel = true;
                                _Form.Visibility = Visibility.Hidden;
                            };
                        };
                    }
                }
                else
                {
                    // Parameters are looked up by name and only their values change, so this
                    // branch depends on the first-load branch having built cmd.
                    cmd.Parameters["@nNam"].Value = Nam;
                    cmd.Parameters["@nKy"].Value = Ky;
                    cmd.Parameters["@nDau_Cuoi"].Value = Dau_Cuoi;
                    cmd.Parameters["@ma_bpts"].Value = ma_bpts;
                    cmd.Parameters["@sDkLoc"].Value = DkLoc;

                    // The old tbDetail is removed first because a DataSet throws when a second
                    // table with the same name is added.
                    if (DataSourceReport.Tables.Contains("tbDetail"))
                        DataSourceReport.Tables.Remove("tbDetail");

                    dsDetail = SysObj.ExcuteReader(cmd);
                    dtTable = dsDetail.Tables[0];
                    dsDetail.Tables.Remove(dtTable);
                    dtTable.TableName = "tbDetail";
                    oBrowse.frmBrw.oBrowse.DataSource = dtTable.DefaultView;
                    DataSourceReport.Tables.Add(dtTable);
                    // Summaries are cleared and then rebuilt so totals reflect the newly loaded
                    // rows.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();

                }

                // ShowDialog blocks until the browse window closes. After that the filter form is
                // closed and the whole application shuts down.
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "FABCTSTH5_1";
                    oBrowse.ShowDialog();
                    _Form.Close();
                    Application.Current.Shutdown();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }



        /// <summary>
        /// Reopens the hidden filter form with focus in the year box. The reload itself happens
        /// later, through CTRL_R or the form.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _Form.isFirstLoad = false;
            _Form.Visibility = Visibility.Visible;
            _Form.txtNam.Focus();


            _Form.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                ee.Cancel = true;
                _Form.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Re-executes the last command and rebuilds the grid's single field layout from the
        /// vbrowse field list. The fresh rows go only to the grid; DataSourceReport's tbDetail is
        /// left as it was.
        /// </summary>
        static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
            DataSet dsDetail = SysObj.ExcuteReader(cmd);
            DataTable dtTable = dsDetail.Tables[0];
            dsDetail.Tables.Remove(dtTable);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();

            FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, vbrowse, dtTable);
            oBrowse.frmBrw.oBrowse.FieldLayouts.Add(fl);

            oBrowse.frmBrw.oBrowse.DataSource = dtTable.DefaultView;
            oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
            oBrowse.UpdateSumaryFields();
        }
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reloads using the filter form's current values, trimming the asset-department text,
            // together with the report style stored on first load.
            CallReport(false, _Form.txtNam.Value, _Form.txtKy.Value, _Form.txtDaukyCuoiky.Value,_Form.txtBpTS.Text.Trim(), _Form.GetStringCondition(), KindStyleReport);
        }

        static void oBrowse_F7(object sender, EventArgs e)
        {
            Print();
        }

        /// <summary>
        /// Opens a report manager on the command row's rep_file with the stored style.
        /// DSCopyWithFilter and ResetFilter bracket the preview on the same tbDetail table.
        /// </summary>
        private static void Print()
        {
            SmReport.ReportManager rptManager = new SmReport.ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport);
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            rptManager.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }



        /// <summary>
        /// The language option is re-read on every call and upper-cased, so "v" counts as V. For
        /// example, KindReport 1 under V returns Vbrowse2, while any language other than V uses the
        /// Ebrowse columns. Values other than 0 and 1 return an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string val = string.Empty;
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            val = CommandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            val = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            val = CommandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            val = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return val;
        }
        /// <summary>
        /// Returns 0 for null or for text that Decimal.TryParse rejects under the current culture.
        /// </summary>
        private static Decimal DecimalTryParse(object value)
        {
            Decimal result = 0;
            if (value != null)
                Decimal.TryParse(value.ToString(), out result);
            return result;
        }
    }
}

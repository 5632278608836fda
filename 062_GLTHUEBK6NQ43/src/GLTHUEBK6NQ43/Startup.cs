/*
 * Runs a tax report: rows from a stored procedure go into a shared DataSet and are shown in a
 * browse grid with preview, refresh, filter and XML-export actions. Run builds the one-row tbInfo
 * table, resolves the menu's command info and shows the filter form FrmGLTHUEBK2A modally.
 * CallGridGLTHUEBK2A with isFirstLoad true creates the command, tbDetail and the browse, and later
 * calls re-query into the same grid. All state lives in static fields shared by the handlers, so a
 * first-load call must come before any refresh, preview or export.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using JalroTra;
using Button = System.Windows.Controls.Button;

namespace GLTHUEBK6NQ43
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds tbInfo and tbDetail, which both the preview and the XML export read.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static DataTable dtInfo;
        public static String tableList = "ct70";
        /// <summary>
        /// Shared across loads: its parameters are added once on first load, and refreshes only
        /// reset their values.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        /// <summary>
        /// Stays -1 until CallGridGLTHUEBK2A records the report kind, which refresh and preview
        /// then reuse.
        /// </summary>
        public static int kindStyleReport = -1;
        /// <summary>
        /// Folder for exported XML, read from the K_XML option in Run; the export form joins its
        /// file name to it.
        /// </summary>
        public static String K_XML = "";
        public static FrmGLTHUEBK2A _frmGLTHUEBK2A;

        /// <summary>
        /// These four values are sent to the stored procedure on every load.
        /// </summary>
        public static String Pp_tinh_thue = "1";
        public static String Loai_bc = "1";
        public static String Ma_dvcs = "";
        public static Decimal Thue_suat = 0;

        public static DataRow commandInfo;
        public static DateTime M_ngay_ct0;
        /// <summary>
        /// ngay_ct1 and ngay_ct2 are set only by the first-load branch; the export form derives its
        /// period code and year from them.
        /// </summary>
        public static DateTime ngay_ct1;
        public static DateTime ngay_ct2;
        private static String title = "";
        private static System.Windows.Controls.ToolBar tb;

        public override void Run()
        {
            Namespace = "GLTHUEBK6NQ43";
            try
            {
                M_ngay_ct0 = (DateTime) SysObj.GetSysVar("M_NGAY_KY1");

                dtInfo = new System.Data.DataTable();
                dtInfo.TableName = "tbInfo";
                dtInfo.Columns.Add("StartDate", typeof (DateTime));
                dtInfo.Columns.Add("EndDate", typeof (DateTime));
                dtInfo.Columns.Add("M_MA_THUE", typeof (string));
                dtInfo.Columns.Add("M_MA_NT0", typeof (string));

                // One row matching the four columns: two default DateTime values, the tax code
                // option and an empty string.
                dtInfo.Rows.Add(new object[] {new DateTime(), new DateTime(), JalroTra.Sys.Option.M_MA_THUE, ""});
                K_XML = SysObj.GetOption("K_XML").ToString();
                commandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                // Without command info no form is shown and Run simply returns.
                if (commandInfo != null)
                {
                    if (M_LAN == "V")
                        title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    else
                        title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());

                    _frmGLTHUEBK2A = new FrmGLTHUEBK2A();
                    _frmGLTHUEBK2A.Title = title;
                    _frmGLTHUEBK2A.ShowDialog();

                    // Terminates the process with code 0 once the filter form's ShowDialog
                    // returns.
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        //Binding default value(for firstly loading form)
        public static void CallGridGLTHUEBK2A(bool isFirstLoad, object StartDate, object EndDate, int kindReport)
        {
          
            kindStyleReport = kindReport;
            string fileName = fieldShow(kindStyleReport);
            // For report type "2" the fields nh_vt1, nh_vt2 and nh_vt3 get the ":IV" marker in the
            // field spec.
            if (Loai_bc == "2")
            {
                String[] x = "nh_vt1;nh_vt2;nh_vt3".Split(';');
                fileName = SetInvisbleFields(fileName, x);
            }

            DataSet ds;
            if (isFirstLoad)
            {
                ngay_ct1 = Convert.ToDateTime(StartDate);
                ngay_ct2 = Convert.ToDateTime(EndDate);

                // The procedure name comes from the command info, and all six values go in as
                // parameters.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] +
                                  " @StartDate, @EndDate, @Thue_suat, @Pp_tinh_thue, @Loai_bc, @Ma_dvcs";
                // A date whose ToString is empty is sent as an empty string; any other value is
                // cast to DateTime and formatted as the eight digits yyyyMMdd.
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value =
                    string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime) StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value =
                    string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime) EndDate);
                cmd.Parameters.Add("@Thue_suat", SqlDbType.Decimal).Value = Thue_suat;
                cmd.Parameters.Add("@Pp_tinh_thue", SqlDbType.VarChar).Value = Pp_tinh_thue;
                cmd.Parameters.Add("@Loai_bc", SqlDbType.VarChar).Value = Loai_bc;
                cmd.Parameters.Add("@Ma_dvcs", SqlDbType.NVarChar).Value = Ma_dvcs;

                ds = Sql.ExcuteReader(cmd);
                DataTable dt = ds.Tables[0];

                // A DataTable can belong to only one DataSet, so it is detached from the query
                // result before it is added to dsReport.
                ds.Tables.Remove(dt);
                dt.TableName = "tbDetail";

                dsReport.Tables.Add(dtInfo);
                dsReport.Tables.Add(dt);

                // The browse is bound to the table's DefaultView and laid out from the chosen
                // field spec. Its key events map F7 to preview, Ctrl+R to refresh, Ctrl+L to the
                // filter form and F4 to export.
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dt.DefaultView, fileName);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);

                oBrowse.frmBrw.Title = title;
                oBrowse.SetRowColorByTag2("bold", "1");

                var thanhCN = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                (oBrowse.frmBrw.ToolBar.FindName("btnDetail") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;
                (oBrowse.frmBrw.ToolBar.FindName("btnOption") as System.Windows.Controls.Button).Visibility = Visibility.Collapsed;

                if (thanhCN != null)
                {
                    tb = thanhCN as System.Windows.Controls.ToolBar;

                    ToolBarButton btnXML = new ToolBarButton();
                    btnXML.Name = "btnF4";
                    btnXML.Text = "Xuất XML";
                    btnXML.ToolTip = "F4";
                    btnXML.ImagePath = @"Images\Export.png";
                    btnXML.BorderBrush = Brushes.Transparent;
                    btnXML.Click += btnXuatXML_Click;
                    // The export button goes in at index 2 of the report toolbar and runs the same
                    // export as F4.
                    tb.Items.Insert(2, btnXML);

                    ToolBarButton option = tb.FindName("btnOption") as ToolBarButton;
                    option.Text = "Sắp xếp";
                }
            }
            else
            {
                cmd.Parameters["@StartDate"].Value = string.IsNullOrEmpty(StartDate.ToString())? "" : string.Format("{0:yyyyMMdd}", (DateTime) StartDate);
                cmd.Parameters["@EndDate"].Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime) EndDate);
                cmd.Parameters["@Thue_suat"].Value = Thue_suat;
                cmd.Parameters["@Pp_tinh_thue"].Value = Pp_tinh_thue;
                cmd.Parameters["@Loai_bc"].Value = Loai_bc;
                cmd.Parameters["@Ma_dvcs"].Value = Ma_dvcs;

                // The old detail table is removed first, because a DataSet cannot hold two tables
                // with the same name.
                if (dsReport.Tables.Contains("tbDetail"))
                    dsReport.Tables.Remove("tbDetail");

                ds = Sql.ExcuteReader(cmd);
                DataTable dt = ds.Tables[0];

                ds.Tables.Remove(dt);
                dt.TableName = "tbDetail";
                dsReport.Tables.Add(dt);

                // Summaries and field layouts are cleared and rebuilt from the field spec against
                // the new table, then the grid is rebound to its view.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fileName, dt);
                oBrowse.DataGrid.FieldLayouts.Add(fl);

                LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fileName);
                oBrowse.frmBrw.oBrowse.DataSource = dt.DefaultView;

                oBrowse.SetActiveRecord();
            }
            // Only the first load opens the browse, modally; when it closes, the filter form is
            // closed too.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "GLTHUEBK6NQ43Browse";
                oBrowse.ShowDialog();
                _frmGLTHUEBK2A.Close();
            }
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
             // Marks the filter form as no longer the first load and shows the existing instance
             // again.
             _frmGLTHUEBK2A.isFirstLoad = false;
            _frmGLTHUEBK2A.Visibility = Visibility.Visible;
            // Focus is deferred to Background priority so it is applied after the window has
            // become visible.
            _frmGLTHUEBK2A.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmGLTHUEBK2A.txtYear2.Focus();
            }),
                System.Windows.Threading.DispatcherPriority.Background);

            // From here on, closing the filter form is cancelled and the form is only hidden so it
            // can be reopened; each Ctrl+L adds one more such handler.
            _frmGLTHUEBK2A.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmGLTHUEBK2A.Visibility = Visibility.Hidden;
            };
        }

        private static void btnXuatXML_Click(object sender, RoutedEventArgs e)
        {
            XuatXML();
        }
        
        private static void oBrowse_F4(object sender, EventArgs e)
        {
            XuatXML();
        }

        private static void XuatXML()
        {
            // A new export form per call, which reads the dates, K_XML and dsReport from the
            // static fields.
            var f = new FrmGLTHUEBK2AF4();
            f.Title = title;
            LorlaNor.SysFunc.LoadIcon(f);
            f.ShowDialog();
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // Previews the rep_file report for the current report kind over both tables in
            // dsReport.
            ReportManager rm = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            rm.Preview(dsReport);
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Re-queries with the current values of txtTuNgay and txtDenNgay and keeps the report
            // kind.
            CallGridGLTHUEBK2A(false, _frmGLTHUEBK2A.txtTuNgay.Value, _frmGLTHUEBK2A.txtDenNgay.Value, kindStyleReport);
        }

        /// <summary>
        /// The language and report kind pick the field spec column: "V" uses Vbrowse1 or Vbrowse2
        /// and any other language uses Ebrowse1 or Ebrowse2, for kinds 0 and 1; any other kind
        /// returns an empty string.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            var fileName = string.Empty;

            switch (JalroTra.StartupBase.M_LAN)
            {
                case "V":
                {
                    switch (kindReport)
                    {
                        case 0:
                            fileName = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            fileName = commandInfo["Vbrowse2"].ToString();
                            break;
                        }
                        break;
                    }
                default:
                    switch (kindReport)
                    {
                        case 0:
                            fileName = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            fileName = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;

            }
            return fileName;
        }

        /// <summary>
        /// Each ';'-separated entry whose text before the first ':' exactly equals a hidden name
        /// gets ":IV" appended, and other or empty entries pass through unchanged. E.g.
        /// "ma_vt:100;nh_vt1:80" with nh_vt1 hidden gives "ma_vt:100;nh_vt1:80:IV".
        /// </summary>
        public static string SetInvisbleFields(string fieldbrowse, string[] hiddenFields)
        {
            // With no names to hide, the spec is returned as is.
            if (!hiddenFields.Any())return fieldbrowse;
            var fields = fieldbrowse.Split(';').ToArray();
            fields = fields.Select(x => {
                           if (x == "")return x;
                           var properties = x.Split(':');
                           return hiddenFields.Any(a => a == properties[0]) ? x + ":IV" : x;
                           }).ToArray();
            return string.Join(";", fields);
        }
    }
}

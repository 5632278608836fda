/*
 * Runs a report from a menu command. Run looks up the command row for Menu_Id, shows the filter
 * form modally, and exits the process afterwards. The filter form calls CallGridVouchers, which
 * runs the command's stored procedure with the filter values and keeps its three result sets in
 * the shared dsReport as tbMain, tbGroup and tbTotal. The first call builds and shows the browse
 * grid and wires its keys: Ctrl+R reruns the query, Ctrl+L reopens the filter form, F7 previews
 * the printed report, and a template load requeries when chosen columns are missing. The static
 * cmd is reused across these calls, so parameter values carry from one to the next.
 */
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using DalnoLio;
using LorlaNor;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Threading;
using System.Windows;
using LorlaNor.SM.FormBrowseDynamic;
using SM = LorlaNor.SM;
using SmReport4;

namespace GLSO2COL
{
    class StartUp : StartupBase
    {
        #region Global Vars

        /// <summary>
        /// Created on the first load and reused by every later requery and handler.
        /// </summary>
        private static SM.FormBrowseDynamic.FormBrowseDynamic oBrowse;
        /// <summary>
        /// Shared with the filter form, which adds tbInfo; this class swaps in tbMain, tbGroup and
        /// tbTotal after each query, and F7 reads all four.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// Set in Run and read for store_proc, the titles and rep_file, so the other methods rely
        /// on Run having found a row.
        /// </summary>
        private static DataRow commandInfo;
        public static int kindStyleReport = -1;
        private static ReportManager oReport = null;

        private static SqlCommand cmd = new SqlCommand();
        public static FrmGLSO2COL _frmLoc;
        public static string Parameter = "";
        #endregion
        /// <summary>
        /// Merged into every select list through AddIfNotExist, so each result keeps stt_rec and
        /// ma_ct even when the user's layout leaves them out.
        /// </summary>
        static string[] LeastFields = "stt_rec,ma_ct".Split(',');
        public override void Run()
        {
            Namespace = "GLSO2COL";
            try
            {
                // When no row is found the form is never shown and the process exits below.
                commandInfo = SysFunc.GetCommandInfo(Menu_Id);
                if (commandInfo != null)
                {
                    Parameter = commandInfo["parameter"].ToString().Trim();
                    _frmLoc = new FrmGLSO2COL();
                    _frmLoc.Title = SysFunc.Cat_Dau(commandInfo[IsVie ? "bar" : "bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
               

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            // Reached both after the dialog closes and after an error message, so the process ends
            // either way.
            Environment.Exit(0);
        }

        /// <summary>
        /// With isFirstLoad true it builds the grid and blocks in its ShowDialog; with false it
        /// only requeries and refreshes the existing grid, then returns.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, int LoaiBC, int LoaiBoCT, string ma_dvcs)
        {
            if (isFirstLoad)
            {
                oBrowse = new SM.FormBrowseDynamic.FormBrowseDynamic("GLSO2COL.exe", "v_GLSO2COL");
                string SelectCol = LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic.AddIfNotExist(oBrowse.SelectedFields, LeastFields);
                cmd.CommandText= "Exec " + commandInfo["store_proc"]?.ToString() + " @StartDate, @EndDate, @LoaiBC, @LoaiBoCT, @ma_dvcs, @SelectCol";
                // An empty date is sent as an empty string; otherwise the value is cast to
                // DateTime and formatted yyyyMMdd, e.g. 5 March 2024 becomes "20240305".
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value =
                 string.IsNullOrEmpty(StartDate.ToString()) ? "" : $"{(DateTime)StartDate:yyyyMMdd}";
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value =
                    string.IsNullOrEmpty(EndDate.ToString()) ? "" : $"{(DateTime)EndDate:yyyyMMdd}";
                cmd.Parameters.Add("@LoaiBC", SqlDbType.Int).Value =  LoaiBC;
                cmd.Parameters.Add("@LoaiBoCT", SqlDbType.Int).Value = LoaiBoCT;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                cmd.Parameters.Add("@SelectCol", SqlDbType.VarChar).Value = SelectCol;

                // The procedure must return at least three result sets, read in order as detail
                // rows, group rows and totals.
                DataSet ds = Sql.ExcuteReader(cmd);
                DataTable table = ds.Tables[0];
                DataTable tableGroup = ds.Tables[1];
                DataTable tableTotal = ds.Tables[2];
                table.TableName = "tbMain";
                tableGroup.TableName = "tbGroup";
                tableTotal.TableName = "tbTotal";
                // Clearing ds detaches the tables, since a DataTable can belong to only one
                // DataSet and they are added to dsReport next.
                ds.Tables.Clear();
                dsReport.Tables.Add(table);
                dsReport.Tables.Add(tableGroup);
                dsReport.Tables.Add(tableTotal);

                oBrowse.F7 += oBrowse_F7;
                oBrowse.CTRL_R += oBrowse_CTRL_R;
                oBrowse.CTRL_L += oBrowse_CTRL_L;
                oBrowse.LoadTemplate += oBrowse_LoadTemplate;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                // Any language other than "V" switches the title to the bar2 column.
                if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo["bar2"].ToString());

                oBrowse.ObrowseView = table.DefaultView;
                oBrowse.InitFormBrowse();
            }
            else
            {
                string SelectCol = LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic.AddIfNotExist(oBrowse.SelectedFields, LeastFields);
                //LoadTable
                cmd.Parameters.Clear();
                // The parameters were cleared just above, so each name is added once with the new
                // filter values.
                cmd.CommandText = "Exec " + commandInfo["store_proc"]?.ToString() + " @StartDate, @EndDate, @LoaiBC, @LoaiBoCT, @ma_dvcs, @SelectCol";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value =
                 string.IsNullOrEmpty(StartDate.ToString()) ? "" : $"{(DateTime)StartDate:yyyyMMdd}";
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value =
                    string.IsNullOrEmpty(EndDate.ToString()) ? "" : $"{(DateTime)EndDate:yyyyMMdd}";
                cmd.Parameters.Add("@LoaiBC", SqlDbType.Int).Value = LoaiBC;
                cmd.Parameters.Add("@LoaiBoCT", SqlDbType.Int).Value = LoaiBoCT;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                cmd.Parameters.Add("@SelectCol", SqlDbType.VarChar).Value = SelectCol;


                // The old results are removed first because table names in a DataSet must be
                // unique.
                if (dsReport.Tables.Contains("tbMain")) dsReport.Tables.Remove("tbMain");
                if (dsReport.Tables.Contains("tbGroup")) dsReport.Tables.Remove("tbGroup");
                if (dsReport.Tables.Contains("tbTotal")) dsReport.Tables.Remove("tbTotal");

                DataSet ds = Sql.ExcuteReader(cmd);
                DataTable table = ds.Tables[0];
                DataTable tableGroup = ds.Tables[1];
                DataTable tableTotal = ds.Tables[2];
                ds.Tables.Remove(table); ds.Tables.Remove(tableGroup); ds.Tables.Remove(tableTotal);
                table.TableName = "tbMain";
                tableGroup.TableName = "tbGroup";
                tableTotal.TableName = "tbTotal";
                dsReport.Tables.Add(table);
                dsReport.Tables.Add(tableGroup);
                dsReport.Tables.Add(tableTotal);

                //UpdateTable
                oBrowse.frmBrw.oBrowse.DataSource = table.DefaultView;

                // The summary definitions from the previous result are dropped before
                // UpdateSumaryFields runs against the new data.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                oBrowse.UpdateSumaryFields();


                //Set Focus
                oBrowse.SetActiveRecord();
            }
            // Only on the first load is the grid shown; ShowDialog blocks until the user closes
            // it, then the filter form is closed.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "GLSO2COLBrowse";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }


        }

        private static void oBrowse_LoadTemplate(string vbrowse, string select, string join)
        {
          
            DataView tbview = (oBrowse.frmBrw.oBrowse.DataSource is DataView) ? oBrowse.frmBrw.oBrowse.DataSource as DataView : null;
            DataTable tbLocal = tbview.Table;
            string strUpperCase = select;
            string[] lstFields = strUpperCase.Split(',');
           
            cmd.Parameters["@SelectCol"].Value =  LorlaNor.SM.FormBrowseDynamic.FormBrowseDynamic.AddIfNotExist(strUpperCase, LeastFields);


            if ((tbview != null && lstFields.Any(a => !tbview.Table.Columns.Contains(a))))
            {
                //LoadTable
               
                if (dsReport.Tables.Contains("tbMain")) dsReport.Tables.Remove("tbMain");
                if (dsReport.Tables.Contains("tbGroup")) dsReport.Tables.Remove("tbGroup");
                if (dsReport.Tables.Contains("tbTotal")) dsReport.Tables.Remove("tbTotal");

                DataSet ds = Sql.ExcuteReader(cmd);
                DataTable table = ds.Tables[0];
                DataTable tableGroup = ds.Tables[1];
                DataTable tableTotal = ds.Tables[2];

                ds.Tables.Remove(table); ds.Tables.Remove(tableGroup); ds.Tables.Remove(tableTotal);
                table.TableName = "tbMain";
                tableGroup.TableName = "tbGroup";
                tableTotal.TableName = "tbTotal";
                dsReport.Tables.Add(table);
                dsReport.Tables.Add(tableGroup);
                dsReport.Tables.Add(tableTotal);


                // The browse is reinitialized before the new view is assigned.
                oBrowse.InitFormBrowse();
                oBrowse.ObrowseView = table.DefaultView;
            }
        }

        /// <summary>
        /// Clearing isFirstLoad makes the form's OK button refresh the existing grid instead of
        /// building a new one. Focus is queued at Background priority so it runs after the form is
        /// shown. The Closing handler cancels the close and hides the form, keeping it and its
        /// values for the next Ctrl+L.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new Action(() => { _frmLoc.txtStartDateTime.Focus(); }), DispatcherPriority.Background);

            _frmLoc.Closing += (ss, ee) =>
            {
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // Reruns with the filter form's current values; txtLoaibc must hold an integer for
            // int.Parse.
            CallGridVouchers(false, _frmLoc.txtStartDateTime.Value, _frmLoc.txtEndDateTime.Value, int.Parse(_frmLoc.txtLoaibc.Value.ToString()), _frmLoc.bo_nkcd, _frmLoc.txtMaDVCS.Text);
        }

        /// <summary>
        /// Builds the data set for the printed report from dsReport, which must already hold tbInfo
        /// from the filter form. Copies of tbGroup, tbInfo and tbTotal are used so dsReport keeps
        /// its own tables and the copies can join the new DataSet.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            oReport = new ReportManager(commandInfo["rep_file"].ToString(), kindStyleReport);
             DataSet ds = new DataSet();

             DataTable dtMain = dsReport.Tables["tbMain"];
             DataTable dtGroup = dsReport.Tables["tbGroup"].Copy();
             DataTable dtInfo = dsReport.Tables["tbInfo"].Copy();
             DataTable dtTotal = dsReport.Tables["tbTotal"].Copy();

             // Merge with MissingSchemaAction.Ignore keeps only the group table's columns, so
             // pageIndex and tk are added here to carry those values from the detail rows.
             if (!dtGroup.Columns.Contains("pageIndex")) dtGroup.Columns.Add("pageIndex", typeof(int));
             if (!dtGroup.Columns.Contains("tk")) dtGroup.Columns.Add("tk");
             dtGroup.Merge(dtMain, false, MissingSchemaAction.Ignore);
             // The merged rows take the detail table's name, tbMain, for the report.
             dtGroup.TableName = dtMain.TableName;
             dtGroup.DefaultView.Sort = "id,fsort,tag";
             // ToTable gives a new table in the id, fsort, tag order, which the report receives
             // instead of the unsorted merge.
             ds.Tables.Add(dtGroup.DefaultView.ToTable());

             ds.Tables.Add(dtTotal);

             ds.Tables.Add(dtInfo);
             // Clearing the working copy does not touch the sorted table already added.
             dtGroup.Clear();
             oReport.Preview(ds);
        }
       
    }
}

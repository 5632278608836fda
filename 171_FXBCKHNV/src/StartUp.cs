/*
 * Runs a report. Run reads three system options, looks up the command row for Menu_Id and shows
 * the filter form FrmLoc modally. CallGridReport runs the command row's stored procedure, names
 * the result tables, adds the khNV and SumKhNV columns and shows the detail rows in a FormBrowse
 * grid with a totals summary. In the grid, F7 fills those added columns and previews the report,
 * and CTRL+R reruns the saved command. All of these share static fields, so Run must set
 * commandInfo, and a first-load call must build cmd and oBrowse, before the handlers or a reload
 * can work.
 */
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using System;
using Infragistics.Windows.DataPresenter;
using SmReport;

namespace FXBCKHNV
{
    class StartUp : StartupBase
    {
        #region VARIABLE

        /// <summary>
        /// Holds the result of the latest CallGridReport; F7 fills and previews this set, not the
        /// grid's copy.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static FormBrowse oBrowse;
        public static DataTable tb_detail = new DataTable();
        public static string tableList = "dmcc";
        /// <summary>
        /// Kept across calls so a reload can run it again with its first-load text and parameters.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static DataTable tbInfo = new DataTable();
        public static int kindStyleReport = -1;
        public static DataTable tbTongDorsarel = new DataTable();
        public static FrmLoc _frmLoc;
        /// <summary>
        /// g_nam through g_strCondition keep the last arguments so CTRL+R can pass them back to
        /// CallGridReport.
        /// </summary>
        public static int g_nam = 0;
        public static int g_tuky = 0;
        public static int g_denky = 0;
        public static string g_strCondition = string.Empty;
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        public static string M_IP_TIEN;
        public static string M_ma_nt0;
        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "FXBCKHNV";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // With no command row for Menu_Id, nothing is shown and Run returns quietly.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    JalroTra.StartupBase.M_LAN = SysObj.GetOption("M_LAN").ToString();
                    _frmLoc = new FrmLoc();

                    // Language option V picks the bar column for the title and any other value
                    // picks bar2; Cat_Dau is applied to either.
                    _frmLoc.Title = SysFunc.Cat_Dau(commandInfo[(M_LAN.Equals("V")) ? "bar" : "bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Failures from the option reads, the lookup or the form are logged here and not
                // rethrown.
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CallGridReport(bool isFirstLoad, int nam, int tuky, int denky, string strCondition,string ma_bpcc, bool kindReport)
        {
            g_nam = nam;
            g_tuky = tuky;
            g_denky = denky;
            g_strCondition = strCondition;
            // Only this branch sets cmd's text and parameters. The other branch reruns cmd as it
            // stands, so it needs an earlier call with isFirstLoad true.
            if (isFirstLoad)
            {
                // The procedure name comes from the command row, and the six arguments are bound
                // by name, all as text.
                cmd.CommandText = "Exec "+commandInfo["store_proc"]+" @nam, @tuky, @denky, @condition,@ma_bpcc,@M_LAN";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@nam", SqlDbType.VarChar, 4).Value = nam.ToString().Trim();
                cmd.Parameters.Add("@tuky", SqlDbType.VarChar, 2).Value = tuky.ToString().Trim();
                cmd.Parameters.Add("@denky", SqlDbType.VarChar, 2).Value = denky.ToString().Trim();
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;
                cmd.Parameters.Add("@ma_bpcc", SqlDbType.VarChar).Value = ma_bpcc;
                cmd.Parameters.Add("@M_LAN", SqlDbType.Char, 1).Value = StartupBase.M_LAN;
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                // Copied before the Sum columns are added, so the static table holds only the
                // procedure's total columns, which the summary loop below walks.
                tbTongDorsarel = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbTongDorsarel";
                tbTongDorsarel.TableName = "tbTongDorsarel";
                // This copy is also taken before the khNV columns exist and is what the grid
                // shows, while dsReport keeps the extended table for the report.
                DataTable table = dsReport.Tables[2].Copy();
                dsReport.Tables[2].TableName = "tbDetail";
                table.TableName = "tbDetail";
                dsReport.Tables["tbDetail"].Columns.Add("khNV1", typeof(decimal));
                dsReport.Tables["tbDetail"].Columns.Add("khNV2", typeof(decimal));
                dsReport.Tables["tbDetail"].Columns.Add("khNV3", typeof(decimal));
                dsReport.Tables["tbDetail"].Columns.Add("khNV4", typeof(decimal));
                dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV1", typeof(decimal));
                dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV2", typeof(decimal));
                dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV3", typeof(decimal));
                dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV4", typeof(decimal));
                // The first column of the first row of result 0 carries the grid's field list, so
                // that result must have a row.
                string strFields = dsReport.Tables[0].Rows[0][0].ToString();
                tbInfo = new DataTable();
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("TuKy", typeof(String));
                tbInfo.Columns.Add("DenKy", typeof(String));
                // Periods are padded to two digits, so tuky 3 becomes "03"; nam is stored as
                // given.
                tbInfo.Rows.Add(nam, string.Format("{0:00}", tuky), string.Format("{0:00}", denky));
                tbInfo.TableName = "tbInfo";
                dsReport.Tables.Add(tbInfo);
                // Only a first load sets this, and reloads keep the earlier value.
                kindStyleReport = (kindReport == true) ? 1 : 2;
                oBrowse = new FormBrowse(StartupBase.SysObj, table.DefaultView, strFields);
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = (JalroTra.StartupBase.M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString()));
                oBrowse.SetRowColorByTag("ftage", "0");
             
                string szCode = string.Empty;
                string szValue = string.Empty;
                foreach (System.Data.DataColumn dr in tbTongDorsarel.Columns)
                {
                    szCode = szCode + ";" + dr;
                    // Each total must unbox as decimal or the cast throws; it is formatted with
                    // the M_IP_TIEN option as the format string.
                    szValue = szValue + ";" + ((decimal)tbTongDorsarel.Rows[0][dr.Caption]).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                }

                // Substring(1) drops the leading separator: columns A and B give ";A;B", then
                // "A;B", then two codes. With no columns Substring(1) throws, and names and values
                // must not contain ";".
                oBrowse.AddValueSummary(szCode.Substring(1).Split(';'), szValue.Substring(1).Split(';'));
              
            }
            else
            {
                dsReport = StartupBase.SysObj.ExcuteReader(cmd);
                dsReport.Tables[1].TableName = "tbTongDorsarel";
                // This local copy hides the static tbTongDorsarel, so the summary below reads the
                // fresh totals.
                DataTable tbTongDorsarel = dsReport.Tables[1].Copy();
                dsReport.Tables[2].TableName = "tbDetail";
                DataTable table = dsReport.Tables[2].Copy();
                dsReport.Tables["tbDetail"].Columns.Add("khNV1", typeof(decimal));
                dsReport.Tables["tbDetail"].Columns.Add("khNV2", typeof(decimal));
                dsReport.Tables["tbDetail"].Columns.Add("khNV3", typeof(decimal));
                dsReport.Tables["tbDetail"].Columns.Add("khNV4", typeof(decimal));
                dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV1", typeof(decimal));
                dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV2", typeof(decimal));
                dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV3", typeof(decimal));
                dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV4", typeof(decimal));
                // Reloads don't rebuild tbInfo, so the first-load header is reused; it is copied
                // because a DataTable can belong to only one DataSet and tbInfo still sits in the
                // earlier set.
                dsReport.Tables.Add(tbInfo.Copy());
                string strFields = dsReport.Tables[0].Rows[0][0].ToString();

                oBrowse.BrowseFields = strFields;

                // The old layout is dropped and a new one is built from the new field list and
                // data before the view is bound, then old summaries are cleared and recomputed.
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                
                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(SysFunc.CreateFieldLayout(StartupBase.SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, strFields, table));
                oBrowse.frmBrw.oBrowse.DataSource = table.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();

                string szCode = string.Empty;
                string szValue = string.Empty;
                foreach (System.Data.DataColumn dr in tbTongDorsarel.Columns)
                {
                    // Built the same way as on first load, but joined and split on commas.
                    szCode = szCode + "," + dr;
                    szValue = szValue + "," + ((decimal)tbTongDorsarel.Rows[0][dr.Caption]).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                }

                oBrowse.AddValueSummary(szCode.Substring(1).Split(','), szValue.Substring(1).Split(','));
              
            }
            // ShowDialog blocks until the grid closes and reloads run inside it, so only the first
            // load shows the grid and then closes the filter form.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "FXBCKHNV_1";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
            
        }
        public static void oBrowse_F7(object sender,EventArgs e)
        {
            // The report file comes from the command row's rep_file column.
            ReportManager repManager = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), 1);
            int iCountColDetail = dsReport.Tables["tbDetail"].Columns.Count;
            int iCountColTotal = dsReport.Tables["tbTongDorsarel"].Columns.Count;
            int i = 16;//so thu tu dong bat dau so sanh
            int j = 2;
            // The four khNV columns are the last in tbDetail, so range counts detail columns past
            // sixteen query columns, capped at four. For example, 22 columns give range 2: columns
            // 16 and 17 go into 18 and 19, and total columns 2 and 3 go into the first two SumKhNV
            // columns.
            int range = iCountColDetail - 20;
            if (range >0)
            {
                int iCountDetail = dsReport.Tables["tbDetail"].Rows.Count;
                range = (range > 4) ? 4 : range;
                // The totals copy sits inside this row loop, so it repeats for each detail row,
                // and with no detail rows the SumKhNV columns stay empty.
                for (int iLoop = 0; iLoop < iCountDetail; iLoop++)
                {
                
                        for (int k = 0; k < range; k++)
                        {
                            dsReport.Tables["tbDetail"].Rows[iLoop][iCountColDetail - 4 + k] = (i >= iCountColDetail) ? (Decimal)(0) : (Decimal)dsReport.Tables["tbDetail"].Rows[iLoop][i + k];
                            dsReport.Tables["tbTongDorsarel"].Rows[0][iCountColTotal - 4 + k] = (i >= iCountColDetail) ? (Decimal)(0) : (Decimal)dsReport.Tables["tbTongDorsarel"].Rows[0][j + k];
                        }
                    
                    
                }
            }
           
            repManager.Preview(dsReport);
          
              // Runs after the preview, on the tbDetail table of dsReport.
              SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;
            // cbMau_bc's value text must parse as True or False or bool.Parse throws; false passes
            // kindReport false.
            if (bool.Parse(_frmLoc.cbMau_bc.Value.ToString()) == false)
            {
                kindReport = false;
            }
            // Reloads with the saved period values and the current txtMaBPSD text.
            CallGridReport(false, g_nam, g_tuky, g_denky, g_strCondition, _frmLoc.txtMaBPSD.Text, kindReport); 
        }
        #endregion
       
    }
}

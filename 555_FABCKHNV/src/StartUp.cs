/*
 * Runs a grid report and its print version. Run reads system options and the menu's command row,
 * then opens the FrmLoc filter dialog. CallGridReport runs the command's stored procedure, splits
 * its result sets into a column list, a one-row totals table and a detail table, and shows the
 * detail rows in a FormBrowse grid with the totals as summaries. F7 fills heading and period
 * columns in dsReport before previewing the report, and Ctrl+R reruns the load. All state lives in
 * static fields, so a first load must run before F7 or Ctrl+R, which reuse cmd, oBrowse, dsReport
 * and tbInfo.
 */
using System;
using System.Data;
using System.Data.SqlClient;

using JalroTra;

using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;

using Infragistics.Windows.DataPresenter;

using SmReport;

namespace FABCKHNV 
{
    internal class StartUp : StartupBase
    {
        public static FormBrowse oBrowse;
        public static DataSet dsReport = new DataSet();
        public static DataTable tb_detail = new DataTable();
        public static string tableList = "dmts";
        /// <summary>
        /// Command built once on first load; reloads execute it again with the parameter values
        /// bound then.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();

        public static DataTable tbInfo = new DataTable();

        // 1 -> không hiển thị data bên file ạnh sữa biểu 
        // 2 -> có hiển thị 
        public static int kindStyleReport = -1;

        public static DataTable tbTongDorsarel = new DataTable();
        /// <summary>
        /// First grid field index that F7 reads a fund-source name from.
        /// </summary>
        public const int id_begin_col=7;
        public static FrmLoc _frmLoc;

        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        public static string M_IP_TIEN;
        public static string M_ma_nt0;

        #region params to bind and construct report

        /// <summary>
        /// Arguments of the last CallGridReport call, kept so Ctrl+R can repeat it.
        /// </summary>
        public static Int32 g_nam = 0;
        public static Int32 g_tuky = 0;
        public static Int32 g_denky = 0;
        public static string g_strCondition = string.Empty;
        #endregion

        #region Run me at the beginning

        /// <summary>
        /// Namespace is set first, before any other step. Any exception is passed to
        /// ErrorLog.CatchMessage instead of being rethrown, and no dialog opens when no command row
        /// exists for Menu_Id.
        /// </summary>
        public override void Run()
        {
            Namespace = "FABCKHNV";
            try
            {
                // Đọc biến hệ thống của Britevex.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_NGAY_KY1 = (DateTime)(SysObj.GetSysVar("M_NGAY_KY1"));

                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    //Đọc thông tin ngôn ngữ 
                    M_LAN = SysObj.GetOption("M_LAN").ToString();
                    _frmLoc = new FrmLoc();
                    // The "bar" column gives the title when M_LAN is "V"; any other language uses
                    // "bar2".
                    _frmLoc.Title = SysFunc.Cat_Dau(commandInfo[ M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                   
                    _frmLoc.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        #endregion

        #region call sql and binding datatoo grid

        /// <summary>
        /// With isFirstLoad true it binds cmd's parameters, builds tbInfo and opens the grid
        /// modally. With false it re-executes the existing cmd and rebinds the open grid. In this
        /// case the nam, tuky, denky, strCondition and ma_bpts arguments only update the g_ fields.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad,int nam , int tuky , int denky , string strCondition, string ma_bpts,bool kindReport)
        {
            g_nam = nam;
            g_tuky = tuky;
            g_denky = denky;
            g_strCondition = strCondition;

            string colList = "";
            DataTable tbDetail;
            if (isFirstLoad)
            {
                #region Prepare SQL
                // The procedure name comes from the command row's store_proc column, and all six
                // values are passed as named parameters of string type.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @nam, @tuky, @denky, @condition,@ma_bpts,@M_LAN";
                SqlParameter param = cmd.Parameters.Add("@nam", SqlDbType.VarChar, 4);
                param.Value = nam.ToString().Trim();
                param = cmd.Parameters.Add("@tuky", SqlDbType.VarChar, 2);
                param.Value = tuky.ToString().Trim();
                param = cmd.Parameters.Add("@denky", SqlDbType.VarChar, 2);
                param.Value = denky.ToString().Trim();

                param = cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000);
                param.Value = strCondition;

                param = cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar);
                param.Value = ma_bpts;

                param = cmd.Parameters.Add("@M_LAN", SqlDbType.Char, 1);
                param.Value = M_LAN;

                #endregion
                // The result must hold at least three tables. Table 0 holds the column list in its
                // first cell, table 1 is the totals row and table 2 the detail rows.
                dsReport = SysObj.ExcuteReader(cmd);
                // The copies feed the grid, while the originals stay in dsReport under fixed names
                // that later code and the report look up.
                tbTongDorsarel =  dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbTongDorsarel";
                tbTongDorsarel.TableName = "tbTongDorsarel";
                tbDetail =  dsReport.Tables[2].Copy();
                dsReport.Tables[2].TableName = "tbDetail";
                tbDetail.TableName = "tbDetail";

            
                colList = dsReport.Tables[0].Rows[0][0].ToString();

                //Bind param in to dataset
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("TuKy");
                tbInfo.Columns.Add("DenKy");
                // Periods are padded to two digits, so tuky 3 becomes "03" and 12 stays "12".
                tbInfo.Rows.Add(nam, (tuky.ToString().Length < 2 ? "0" + tuky.ToString() : tuky.ToString()), (denky.ToString().Length < 2 ? "0" + denky.ToString() : denky.ToString()));
                tbInfo.TableName = "tbInfo";

                dsReport.Tables.Add(tbInfo);

               

                // Truyền tham số phong cách file XML về 
                kindStyleReport = kindReport ? 1 : 2;
                              
                /*Lần đầu load công để load theo col truyền vào không thì css xml đều duy nhất giống nhau*/
                oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, colList);
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);                
                
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = StartupBase.M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                oBrowse.SetRowColorByTag("ftage", "0");
                string summaries = string.Empty;
                string values = string.Empty;
                // Builds parallel name and value lists. Totals columns A and B holding 1500 and 20
                // give ";A;B" and ";1500;20", and Substring(1) drops the leading ';' before
                // splitting. Each cell must be decimal, because DBNull fails the cast. An empty
                // column set makes Substring(1) throw.
                foreach (DataColumn col in tbTongDorsarel.Columns)
                {
                    summaries += ";" + col;
                    values += ";" + ((decimal)tbTongDorsarel.Rows[0][col.Caption]).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                }
                oBrowse.AddValueSummary(summaries.Substring(1).Split(';'), values.Substring(1).Split(';'));
            }
            else
            {
                // The new result replaces dsReport, so the previous tables no longer belong to it.
                dsReport = SysObj.ExcuteReader(cmd);

                DataTable tbTongDorsarel2 = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbTongDorsarel";
                tbTongDorsarel2.TableName = "tbTongDorsarel";

                tbDetail = dsReport.Tables[2].Copy();
                dsReport.Tables[2].TableName = "tbDetail";
                tbDetail.TableName = "tbDetail";


                colList = dsReport.Tables[0].Rows[0][0].ToString();
                // A copy is added because tbInfo already belongs to the first DataSet, and a
                // DataTable can belong to only one.
                dsReport.Tables.Add(tbInfo.Copy()); 
                oBrowse.BrowseFields = colList;

                // The layout is rebuilt from the new column list before the data source changes,
                // so the fields match the new detail table.
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();
                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView, colList, tbDetail));
                oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;

                // Old summary definitions are removed so the new totals do not stack on the
                // previous ones.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();

                oBrowse.UpdateSumaryFields();

                string summaries = string.Empty;
                string values = string.Empty;

                foreach (DataColumn col in tbTongDorsarel2.Columns)
                {
                    summaries += ";" + col;
                    values += ";" + ((decimal)tbTongDorsarel2.Rows[0][col.Caption]).ToString(SysObj.GetOption("M_IP_TIEN").ToString());
                }
                oBrowse.AddValueSummary(summaries.Substring(1).Split(';'), values.Substring(1).Split(';'));
            }

            #region Cấu hình các cột ẩn 

            // F7 writes headings to ordinals 1–4 and 5–8 of row 0. These line up with these eight
            // columns when table 0 arrives with a single column.
            dsReport.Tables[0].Columns.Add("KhNv1");
            dsReport.Tables[0].Columns.Add("KhNv2");
            dsReport.Tables[0].Columns.Add("KhNv3");
            dsReport.Tables[0].Columns.Add("KhNv4");

            dsReport.Tables[0].Columns.Add("KhNv1A");
            dsReport.Tables[0].Columns.Add("KhNv2A");
            dsReport.Tables[0].Columns.Add("KhNv3A");
            dsReport.Tables[0].Columns.Add("KhNv4A");
          


            // These four decimal columns must stay last, since F7 addresses them as column count
            // minus 4 plus the period index.
            dsReport.Tables["tbDetail"].Columns.Add("khNV1", typeof(decimal));
            dsReport.Tables["tbDetail"].Columns.Add("khNV2", typeof(decimal));
            dsReport.Tables["tbDetail"].Columns.Add("khNV3", typeof(decimal));
            dsReport.Tables["tbDetail"].Columns.Add("khNV4", typeof(decimal));

            // Added untyped, so they take the totals that F7 copies in.
            dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV1");
            dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV2");
            dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV3");
            dsReport.Tables["tbTongDorsarel"].Columns.Add("SumKhNV4");

            #endregion

            // ShowDialog blocks until the grid closes, and only then is the filter dialog closed.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "FABCKHNV_1";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }
        }

        #endregion

        #region Esc

        /// <summary>
        /// Escape is wired to the grid but does nothing here.
        /// </summary>
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        #endregion

        #region F7 -> Print Report

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager reportManager = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), 1);
            
            FieldCollection allfiels = oBrowse.DataGrid.FieldLayouts[0].Fields;
            // bắt đầu trên đầu cột > 
            int i;
            // Reads grid fields 7 to 10 and stops at "gt_da_kh1". A field named "ab01" at index 7
            // drops its first two characters and writes "NGUỒN VỐN 01" to heading cell 1 and
            // "CAPITAL 01" to cell 5.
            for (i = id_begin_col; i < 11; i++)
            {
                string fieldName = allfiels[i].Name;
                if (fieldName == "gt_da_kh1") { 
                    //từ này -> thấy chỉ hiển thị thông tin ngồn vốn ( cột)
                    break;
                }
                fieldName = fieldName.Substring(2);

                dsReport.Tables[0].Rows[0][i-6] = "NGUỒN VỐN " + fieldName;
                dsReport.Tables[0].Rows[0][i-6+4] = "CAPITAL " + fieldName;
            }
        
            // Ghi toàn bộ col còn lại = ""
            for (; i < 11; i++)
            {
                   // Continues from where the first loop stopped and blanks every heading pair
                   // that got no field name.
                   dsReport.Tables[0].Rows[0][i - 6] = dsReport.Tables[0].Rows[0][i - 6 + 4]  ="";
            }
            
            // Despite the name, this is the detail table's column count, which includes the four
            // added columns.
            int rowcount = dsReport.Tables["tbDetail"].Columns.Count;
            int rowcountsum = dsReport.Tables["tbTongDorsarel"].Columns.Count;
            int startcolID = 16;
            int startcolIDSum = 2;
            // A detail table with 22 columns gives 2 period columns to copy, and any count above 4
            // is capped at 4.
            int totalColKy = rowcount-20;
            //Rebinding dử liệu từ từng cột gt_da ->>>>>>> cột khnv (chi tiết )
            //chỉ lấy cột kỳ mấy -> static 4 là max kỳ cho phép
            if (totalColKy > 0) {
                int totalColKyToBind = totalColKy > 4 ? 4 : totalColKy;
                int totalDetailRowCount = dsReport.Tables["tbDetail"].Rows.Count;
                // For each detail row, period values start at column 16 and totals start at column
                // 2.
                for (int k = 0; k < totalDetailRowCount; k++)
                { 
                    // dòng <netail >
                for (int j = 0; j < totalColKyToBind; j++){
                    // Null cells are carried over as DBNull.
                    decimal? rowDetailValue = dsReport.Tables["tbDetail"].Rows[k][startcolID + j] == DBNull.Value ? (decimal?)null : decimal.Parse( dsReport.Tables["tbDetail"].Rows[k][startcolID + j ].ToString());

                    // The totals cell is parsed from its text, so a DBNull total would fail to
                    // parse.
                    decimal? rowSumValue = decimal.Parse( dsReport.Tables["tbTongDorsarel"].Rows[0][startcolIDSum + j ].ToString());

                    // Each detail value goes into one of the last four columns, and empty source
                    // cells stay DBNull.
                    dsReport.Tables["tbDetail"].Rows[k][rowcount - 4 + j] = startcolID < rowcount && rowDetailValue.HasValue ? (object)rowDetailValue.Value : DBNull.Value;
                    dsReport.Tables["tbTongDorsarel"].Rows[0][rowcountsum - 4 + j] = startcolID < rowcount? rowSumValue:  null;

                }
                }
            
            }
            
            // Previews after the copies, so the report sees the filled headings and period
            // columns.
            reportManager.Preview(dsReport);
            
            SysFunc.ResetFilter(ref dsReport,"tbDetail");
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // The sample option is parsed from its text, so a value other than "True" or "False"
            // throws.
            bool kindReport = true;
            // option
            if (!Boolean.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                // Nếu option ko đúng dạng esl 
                kindReport = false;
            
            }
            // Repeats the last load with the stored year, periods and condition, and reads the
            // current department text from the filter dialog.
            CallGridReport(false, g_nam, g_tuky, g_denky, g_strCondition,_frmLoc.txtMaBPSD.Text,kindReport);
        }

        #endregion
    }

}

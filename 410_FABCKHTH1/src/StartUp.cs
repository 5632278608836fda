/*
 * Drives the report. Run reads global options and the command row for Menu_Id, then shows FrmLoc
 * modally. When CallGridReport is called with isFirstLoad true, it runs the stored procedure named
 * in that row, opens a modal browse grid on a copy of the detail, and keeps its arguments and
 * command in static fields. F7 on that grid opens FrmIn on the same dsReport, and CTRL+R reruns
 * the kept command and rebinds the grid. All fields are static, so this state is shared for the
 * whole process.
 */
using System;
using System.Data.SqlClient;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using Infragistics.Windows.DataPresenter;
using System.Windows;
using System.Data;
using SmErrorLib;
using Infragistics.Windows.Editors;

namespace FABCKHTH1
{
    class StartUp : StartupBase
    {
        #region Public Members

        public static DataSet dsReport = new DataSet();
        public static string tableList = "v_FABCKHTH1";
        /// <summary>
        /// The first load sets this command's text and parameters, and each reload executes it
        /// again unchanged.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();

        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse_ct;
        /// <summary>
        /// Supplies store_proc, bar, bar2, rep_file and the browse strings. It must be set before
        /// CallGridReport, fieldShow or FrmIn run.
        /// </summary>
        public static DataRow commandInfo;
        public static DataTable tbInfo = new DataTable();

        public static FrmLoc _frmLoc;
        public static int kindStyleReport = -1;
        public static DateTime M_NGAY_KY1;
        public static string M_IP_TIEN;
        public static string M_ma_nt0;
        /// <summary>
        /// Last arguments passed to CallGridReport; the CTRL+R handler passes them back on reload.
        /// </summary>
        public static int g_nam = 0;
        public static int g_tuky = 0;
        public static int g_denky = 0;
        public static string g_strCondition = string.Empty;
        public static string g_ma_bpts = string.Empty;
        #endregion 

        #region Run

        /// <summary>
        /// Errors while reading options or showing FrmLoc are logged through ErrorLog, not thrown.
        /// FrmLoc appears only when a command row exists for Menu_Id.
        /// </summary>
        public override void Run()
        {
            Namespace = "FABCKHTH1";

            // Get global options:
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    _frmLoc.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// When isFirstLoad is true, this builds the command and opens a new browse window. When
        /// it is false, it re-runs the kept command and rebinds the open grid. kindReport true gives
        /// style 1 and false gives style 2.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, int nam, int tuky, int denky, string ma_bpts, string strCondition, bool kindReport)
        {
            g_nam = nam;
            g_tuky = tuky;
            g_denky = denky;
            g_strCondition = strCondition;
            g_ma_bpts = ma_bpts;
            string vBrowse = string.Empty;
            #region if (isFirstLoad)
            if (isFirstLoad)
            {
                // The procedure name is concatenated from the command row, and the numbers are
                // sent as trimmed text in VarChar parameters of length 4, 2 and 2.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @nam, @tuky, @denky, @ma_bpts, @condition";
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@nam", SqlDbType.VarChar, 4).Value = nam.ToString().Trim();
                cmd.Parameters.Add("@tuky", SqlDbType.VarChar, 2).Value = tuky.ToString().Trim();
                cmd.Parameters.Add("@denky", SqlDbType.VarChar, 2).Value = denky.ToString().Trim();
                cmd.Parameters.Add("@ma_bpts", SqlDbType.VarChar, 50).Value = ma_bpts;
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

                // The result needs at least two tables, with detail first and browse-field strings
                // second.
                dsReport = SysObj.ExcuteReader(cmd);
                DataTable tbDetail = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbDetail";
                tbDetail.TableName = "tbDetail";

                DataTable tbStringBrowse = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbStringBrowse";
                tbStringBrowse.TableName = "tbStringBrowse";

                // With no detail rows vBrowse stays empty, and the browse is created with that
                // empty field list.
                if (tbDetail.Rows.Count > 0)
                {
                    vBrowse = M_LAN.Equals("V") ? tbStringBrowse.Rows[0]["VBrowse"].ToString() : tbStringBrowse.Rows[0]["EBrowse"].ToString();
                }
                // Kept statically so that a reload can add a copy of it to the new result.
                tbInfo = new DataTable();
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("TuKy");
                tbInfo.Columns.Add("DenKy");
                tbInfo.Rows.Add(nam, tuky, denky);
                tbInfo.TableName = "tbInfo";
                dsReport.Tables.Add(tbInfo);
                kindStyleReport = kindReport ? 1 : 2;

                

                // Bound to a copy of the detail, so FrmIn's column removals on dsReport do not
                // reach this grid.
                oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, vBrowse);
                
                    oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    
                
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                oBrowse.SetRowColorByTag("ftage", "1");
            }
            #endregion

            else // load lai du lieu
            {
                // Reruns cmd with the parameters set at first load; this call's arguments only
                // update the g_ fields. The result needs at least five tables for the tbTong
                // rename, and its browse table needs a row.
                dsReport = SysObj.ExcuteReader(cmd);
                DataTable tbDetail = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbDetail";
                tbDetail.TableName = "tbDetail";

                dsReport.Tables[4].TableName = "tbTong";
                DataTable tbStringBrowse = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbStringBrowse";
                tbStringBrowse.TableName = "tbStringBrowse";
                // A DataTable can belong to only one DataSet, so the kept tbInfo is added as a
                // copy.
                dsReport.Tables.Add(tbInfo.Copy());

                vBrowse = oBrowse.BrowseFields = M_LAN.Equals("V") ? tbStringBrowse.Rows[0]["VBrowse"].ToString() : tbStringBrowse.Rows[0]["EBrowse"].ToString();
                // Rebuilding the layout from vBrowse lets the grid show the new result's fields
                // before it is rebound.
                oBrowse.frmBrw.oBrowse.FieldLayouts.Clear();

                oBrowse.frmBrw.oBrowse.FieldLayouts.Add(SysFunc.CreateFieldLayout(SysObj, oBrowse.frmBrw.oBrowse as BasicGridView,
                    vBrowse, tbDetail));
                oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }
            #region  if (isFirstLoad)
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "FABCKHTH1_1";

                // Blocks until the browse closes, and only then is FrmLoc closed.
                oBrowse.ShowDialog();
                _frmLoc.Close();
            } 
            #endregion
        }
        /// <summary>
        /// Returns 0 for null or for text that decimal.TryParse rejects; for example, "abc" gives
        /// 0.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal outval = 0;
            if (value != null) decimal.TryParse(value.ToString(), out outval);
            return outval;
        }
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            FrmIn frmIn = new FrmIn();
            frmIn.dsPrint = dsReport;
            frmIn.ShowDialog();
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool tmpKindReport = true;
            // cbMau_bc's value must be text that bool.Parse accepts, such as "True" or "False", or
            // this throws.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                tmpKindReport = false;
            }
            else { tmpKindReport = true; }
            CallGridReport(false, g_nam, g_tuky, g_denky, g_ma_bpts, g_strCondition, tmpKindReport);
        }

        ///<summary>
        /// Field show based on group
        ///Input:=> kindReport (1:Grid1,2:Grid2)
        /// Output: fields show of grid-> string
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            // If the upper-cased language is "V", Vbrowse1 or Vbrowse2 is read; any other language
            // reads Ebrowse1 or Ebrowse2. A kindReport other than 1 or 2 returns an empty string.
            string  retFields=string.Empty;
            string language=SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (language)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1: retFields= commandInfo["Vbrowse1"].ToString(); break;
                        case 2: retFields= commandInfo["Vbrowse2"].ToString(); break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1: retFields= commandInfo["Ebrowse1"].ToString(); break;
                        case 2: retFields= commandInfo["Ebrowse2"].ToString(); break;
                    }
                    break;
            }
            return retFields;
        }
        #endregion
    }
}

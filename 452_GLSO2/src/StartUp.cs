/*
 * Runs the report: Run loads the menu command row, shows the filter form modally and exits the
 * process when the form returns. CallGridVouchers executes the command's stored procedure with the
 * filter values and expects three result sets. It renames them tbMain, tbGroup and tbTotal and
 * keeps them in the shared dsReport beside the tbInfo table that the form adds. On first load it
 * builds and shows the browse grid; later calls reuse that grid and only swap its data. The grid's
 * events drive the rest: CTRL_L reopens the filter, CTRL_R reruns the query, F7 prints, and
 * closing the grid may run an update procedure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;

namespace GLSO2
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// One command object is reused across runs; the refresh branch clears its parameters
        /// before adding them again.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// Shared between the form and this class: it holds tbInfo from the form and the three
        /// result tables, and oBrowse_F7 reads all four by name.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static FrmGLSO2 _frmLoc;

        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse();
        public static string sqlTableView = "v_GLSO2";
        /// <summary>
        /// The menu command row; it supplies store_proc, rep_file, parameter, the title columns bar
        /// and bar2, and the browse field lists. It stays null until Run loads it.
        /// </summary>
        static DataRow commandInfo;
        public static string SqlTableKey = "stt_rec";
        /// <summary>
        /// The style passed on first load; it selects the browse field list and is handed to the
        /// report manager. It is -1 until set.
        /// </summary>
        public static int kindStyleReport = -1;

        /// <summary>
        /// Set to 1 or 0 by the form's chkBo_trangdong handlers and written into tbInfo on confirm.
        /// </summary>
        public static int in_stt_dong = 0;

        /// <summary>
        /// The trimmed parameter column of the command row; its FAST prefix chooses the summary
        /// label column in CallGridVouchers and is also checked by the form's constructor.
        /// </summary>
        public static string Parameter = "";
        public static string TableList = "v_GLSO2";
        /// <summary>
        /// Created on each F7, so frmBrw_Closed does nothing if no report was previewed.
        /// </summary>
        static SmReport.ReportManager oReport = null;

        public override void Run()
        {
            StartupBase.Namespace = "GLSO2";

            try
            {
                // When no command row is found, no form is shown and the process exits.
                commandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    _frmLoc = new FrmGLSO2();
                    // An M_LAN of V picks column bar; any other value picks bar2.
                    if (M_LAN == "V")
                    {
                        _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                    }
                    else
                    {
                        _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    }
                    Parameter = commandInfo["parameter"].ToString().Trim();
                    
                    // This call blocks; on first load the form's confirm shows the browse grid
                    // from inside it, so the whole session runs before the exit below.
                    _frmLoc.ShowDialog();

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // The process exits both on normal return and after an exception.
            Environment.Exit(0);
        }

        /// <summary>
        /// Both branches build the same five-parameter Exec call; a non-empty date goes in as a
        /// yyyyMMdd string, so the fifth of January becomes a value ending in 0105, and an empty
        /// value goes in as an empty string. The procedure must return main rows, group rows and
        /// totals in that order.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object StartDate, object EndDate, int LoaiBC, int StyleReport, int LoaiBoCT, string ma_dvcs)
        {
            if (isFirstLoad)
            {
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @LoaiBC, @LoaiBoCT, @ma_dvcs";
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@LoaiBC", SqlDbType.Int).Value = LoaiBC;
                cmd.Parameters.Add("@LoaiBoCT", SqlDbType.Int).Value = LoaiBoCT;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                var dsOut = Sql.ExcuteReader(cmd);
                var tbMain = dsOut.Tables[0];
                var tbGroup = dsOut.Tables[1];
                var tbTotal = dsOut.Tables[2];

                // Each table is detached from dsOut first because a DataTable can belong to only
                // one DataSet.
                dsOut.Tables.Remove(tbMain);
                dsOut.Tables.Remove(tbGroup);
                dsOut.Tables.Remove(tbTotal);
                tbMain.TableName = "tbMain";
                tbGroup.TableName = "tbGroup";
                tbTotal.TableName = "tbTotal";

                // dsReport already holds tbInfo from the form; the results join it under the fixed
                // names that oBrowse_F7 reads.
                dsReport.Tables.Add(tbMain);
                dsReport.Tables.Add(tbGroup);
                dsReport.Tables.Add(tbTotal);

                // The style is stored only on first load, so refresh calls keep the field list and
                // print style from that load.
                kindStyleReport = StyleReport;
                oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, tbMain.DefaultView, fieldShow(kindStyleReport));
                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.Closed += frmBrw_Closed;
                oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());
                if (M_LAN != "V")
                {
                    oBrowse.frmBrw.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                }

                // Marks rows whose tag column equals 1.
                oBrowse.SetRowColorByTag("tag", "1");
            }
            else
            {
                // The command is reused, so its parameters are cleared before the same names are
                // added again.
                cmd.Parameters.Clear();
                cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @StartDate, @EndDate, @LoaiBC, @LoaiBoCT, @ma_dvcs";
                // ReSharper disable PossibleNullReferenceException
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(StartDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)StartDate);
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = string.IsNullOrEmpty(EndDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EndDate);
                cmd.Parameters.Add("@LoaiBC", SqlDbType.Int).Value = LoaiBC;
                cmd.Parameters.Add("@LoaiBoCT", SqlDbType.Int).Value = LoaiBoCT;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;
                // ReSharper restore PossibleNullReferenceException

                if (dsReport.Tables.Contains("tbMain"))
                    dsReport.Tables.Remove("tbMain");
                if(dsReport.Tables.Contains("tbGroup"))
                    dsReport.Tables.Remove("tbGroup");
                if (dsReport.Tables.Contains("tbTotal"))
                    dsReport.Tables.Remove("tbTotal");

                // The old tbMain, tbGroup and tbTotal were removed just above because a DataSet
                // rejects a second table with the same name.
                var dsOut = Sql.ExcuteReader(cmd);
                var tbMain = dsOut.Tables[0];
                var tbGroup = dsOut.Tables[1];
                var tbTotal = dsOut.Tables[2];
                dsOut.Tables.Remove(tbMain);
                dsOut.Tables.Remove(tbGroup);
                dsOut.Tables.Remove(tbTotal);

                tbMain.TableName = "tbMain";
                tbGroup.TableName = "tbGroup";
                tbTotal.TableName = "tbTotal";

                dsReport.Tables.Add(tbMain);
                dsReport.Tables.Add(tbGroup);
                dsReport.Tables.Add(tbTotal);

                // The existing grid is rebound and its summaries cleared, so the summaries added
                // below are not doubled on each refresh.
                oBrowse.frmBrw.oBrowse.DataSource = tbMain.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }

            // Without a FAST parameter, rows tagged 0 are also marked and the label goes under
            // ngay_lct; with FAST it goes under so_ct. The label text follows M_LAN.
            if (!Parameter.StartsWith("FAST"))
            {
                oBrowse.SetRowColorByTag("tag", "0");
                if (M_LAN == "V")
                {
                    oBrowse.AddValueSummary(new[] { "ngay_lct" }, new[] { "Tổng cộng:" });
                }
                else
                {
                    oBrowse.AddValueSummary(new[] { "ngay_lct" }, new[] { "Total:" });
                }
            }
            else
            {
                if (M_LAN == "V")
                {
                    oBrowse.AddValueSummary(new[] { "so_ct" }, new[] { "Tổng cộng:" });
                }
                else
                {
                    oBrowse.AddValueSummary(new[] { "so_ct" }, new[] { "Total:" });
                }
            }

            // Sums are formatted with the option patterns; a pattern of #,##0 gives the format
            // string {0:#,##0}.
            oBrowse.AddTotalSummary(new[] { "ps_no_nt", "ps_co_nt" }, "{0:" + JalroTra.Sys.Option.M_IP_TIEN_NT + "}", SummaryCalculator.Sum);
            oBrowse.AddTotalSummary(new[] { "ps_no", "ps_co" }, "{0:" + JalroTra.Sys.Option.M_IP_TIEN + "}", SummaryCalculator.Sum);

            // The grid dialog is shown only once; later calls refresh it in place. When it closes,
            // the current filter form is closed too.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "GLSO2Browse";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }
        }

        /// <summary>
        /// Builds a new filter form, restores the report type and both checkboxes saved on the last
        /// confirm, and marks it as not the first load so its confirm refreshes this grid.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc = new FrmGLSO2();
            _frmLoc.isFirstLoad = false;
            _frmLoc.txtLoaibc.Text = JalroTra.Sys.App.Properties.GetString("Loaibc");
            _frmLoc.chkBo_nkcd.IsChecked = JalroTra.Sys.App.Properties.GetBoolean("Bo_nkcd");
            _frmLoc.chkBo_trangdong.IsChecked = JalroTra.Sys.App.Properties.GetBoolean("trangdong");
            if (M_LAN == "V")
            {
                _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar"].ToString());
            }
            else
            {
                _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
            }
            _frmLoc.ShowDialog();
        }

        /// <summary>
        /// Reruns the query with the values left on the last filter form. A cbmau_bc value of 2
        /// gives 2 and any other value gives 1; that number is passed as the style argument,
        /// bo_nkcd as LoaiBoCT, and cbLoaiBaoCao as the report type.
        /// </summary>
        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            int LoaiBoCT = 1;
            if(_frmLoc.cbmau_bc.Value.ToString().Equals("2"))
            {
                LoaiBoCT = 2;
            }
            CallGridVouchers(false, _frmLoc.txtStartDateTime.Value, _frmLoc.txtEndDateTime.Value, int.Parse(_frmLoc.cbLoaiBaoCao.Value.ToString()), LoaiBoCT, _frmLoc.bo_nkcd, _frmLoc.txtMaDVCS.Text);
        }

        /// <summary>
        /// Builds a separate DataSet for printing: the main rows are copied, the group rows are
        /// merged into the copy, and the combined rows are sorted by id, then fsort, then tag.
        /// </summary>
        public static void oBrowse_F7(object sender, EventArgs e)
        {
            oReport = new SmReport.ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            var ds = new DataSet();
            var tb1 = dsReport.Tables["tbMain"].Copy();
            var tb2 = dsReport.Tables["tbGroup"];

            var info = dsReport.Tables["tbInfo"].Copy();
            var tbTotal = dsReport.Tables["tbTotal"].Copy();

            // An empty int column named pageIndex is added when the main table lacks one.
            if (!tb1.Columns.Contains("pageIndex"))
            {
                tb1.Columns.Add("pageIndex",typeof(int));
            }

            // MissingSchemaAction.Ignore drops any group-row columns that the main table does not
            // have.
            tb1.Merge(tb2, false, MissingSchemaAction.Ignore);
            tb1.DefaultView.Sort = "id,fsort,tag";

            // ToTable turns the sorted view into a new table, so tb1 can be cleared afterwards
            // without affecting the printed data.
            ds.Tables.Add(tb1.DefaultView.ToTable());
            // tbTotal and info are copies because the originals still belong to dsReport.
            ds.Tables.Add(tbTotal);
            
            ds.Tables.Add(info);

            tb1.Clear();

            // Forces a full collection of all generations before the preview opens.
            GC.Collect(2);
            oReport.Preview(ds);
        }

        /// <summary>
        /// After a preview, GLSO2_UpdatePageRow runs with no parameters only when the report form
        /// has an active row, cbLoaiBaoCao is 0 and that row's report value is one of the two named
        /// layouts.
        /// </summary>
        static void frmBrw_Closed(object sender, EventArgs e)
        {
            if(oReport != null)
            {
                var rowReport = oReport._frm.CtrReport.XGReport.ActiveRecord as DataRecord;
                if(rowReport != null)
                {
                    if (_frmLoc.cbLoaiBaoCao.Value.ToString().Trim().Equals("0"))
                    {
                        String reportName = String.Empty;
                        reportName = (rowReport.Cells["report"].Value).ToString();
                        if (reportName.Trim().ToString().Equals("GLSO2_X_TT48") || reportName.Trim().ToString().Equals("GLSO2_X_BCTC15"))
                        {
                            var cmdpr1 = new SqlCommand("Exec [GLSO2_UpdatePageRow]");
                            Sql.ExcuteNonQuery(cmdpr1);
                        }      
                    }
                }    
            }
            
        }

        /// <summary>
        /// Chooses the browse column list by language and style: V with 0 gives Vbrowse1 and V with
        /// 1 gives Vbrowse2; any other language gives Ebrowse1 or Ebrowse2; any other style returns
        /// an empty string.
        /// </summary>
        public static string fieldShow(int kindReport)
        {
            string strField = string.Empty;
            switch (M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 0:
                            strField = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 1:
                            strField = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 0:
                            strField = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 1:
                            strField = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            return strField;
        }
    }
}

/*
 * Reads system options and the menu's command record, shows the FrmLoc filter dialog, and builds a
 * report browse grid from the command's stored procedure. All state lives in static fields: Run
 * fills commandInfo and ListParameter, and CallGridReport needs both. The first CallGridReport
 * call (isFirstLoad true) builds the SqlCommand parameters, the tbInfo and tbMaSoThue tables and
 * the browse window. Later calls re-execute that same command and rebind the grid. The browse key
 * handlers then export XML through a dialog, preview the report from dsReport, or refresh through
 * CallGridReport.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows;

using JalroTra;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using SmReport;

namespace TNCNBK05_TT92
{
    class StartUp : StartupBase
    {
        #region Variable

        public static DataSet dsReport = new DataSet();
        public static string tableList = "ctcn30";
        /// <summary>
        /// Shared by every CallGridReport call; its parameters are set only on the first load, so a
        /// refresh re-executes the command with the first load's parameter values.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        public static DataTable tbInfo = new DataTable();
        public static DataTable tbMaSoThue = new DataTable();
        public static string M_VERSION_HTKK = "";
        public static int kindStyleReport = -1;
        public static int nLanbosung = 0;

        public static string parameter = "";
        public static string rep_file = "";
        public static string Title = "";
        public static FrmLoc _frmLoc;
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        public static DataTable tbDetail;
        public static string M_IP_TIEN;
        public static string M_ma_nt0;
        public static string[] ListParameter;
        public static string K_XML = "";
        /// <summary>
        /// Dates from the last CallGridReport call, passed back in unchanged by the Ctrl+R refresh.
        /// </summary>
        public static DateTime g_ngay1, g_ngay2;
        #endregion Variable

        public override void Run()
        {
            Namespace = "TNCNBK05_TT92";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_VERSION_HTKK = (string)SysObj.GetOption("M_VERSION_HTKK");
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                K_XML = SysObj.GetOption("K_XML").ToString();

                // When no command record is found, nothing is shown and Run returns silently.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);


                if (commandInfo != null)
                {
                    // Language "V" takes the caption from column bar, any other language from
                    // bar2.
                    Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    parameter = commandInfo["parameter"].ToString().Trim();
                    rep_file = commandInfo["rep_file"].ToString().Trim();

                    // CallGridReport reads the first four parts, parsing the third and fourth as
                    // integers; "X;Y;5;7" gives @ma_tn "X", @thue_suatTP "Y", @hdld_ck 5 and
                    // @total_ck 7. Fewer than four parts, or non-numeric third and fourth parts,
                    // throw there rather than inside this try block.
                    ListParameter = parameter.Split(';');
                    _frmLoc = new FrmLoc();
                    _frmLoc.Title = Title;
                    // Blocks until the filter form closes; CallGridReport closes it itself after
                    // the browse dialog returns.
                    _frmLoc.ShowDialog();

                }
            }

            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }

        }

        /// <summary>
        /// Both branches name table 0 tbTongDorsarel, take the detail table, and append info and
        /// tax-code tables to dsReport. On a refresh, nam, tu_thang and den_thang only change the
        /// tbInfo row, because the command keeps its first-load parameters.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, int nam, int tu_thang, int den_thang, DateTime ngay1, DateTime ngay2, string ma_ns, string ma_bpns, string ma_dvcs, bool kindReport)
        {
            g_ngay1 = ngay1;
            g_ngay2 = ngay2;
            if (isFirstLoad)
            {
                cmd.CommandText = commandInfo["store_proc"].ToString();
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@ma_tn", SqlDbType.VarChar).Value = ListParameter[0];
                cmd.Parameters.Add("@thue_suatTP", SqlDbType.VarChar).Value = ListParameter[1];
                cmd.Parameters.Add("@hdld_ck", SqlDbType.Int).Value = int.Parse(ListParameter[2]);
                cmd.Parameters.Add("@total_ck", SqlDbType.Int).Value = int.Parse(ListParameter[3]);
                cmd.Parameters.Add("@ngay_ct1", SqlDbType.SmallDateTime).Value = ngay1;
                cmd.Parameters.Add("@ngay_ct2", SqlDbType.SmallDateTime).Value = ngay2;
                cmd.Parameters.Add("@ma_ns", SqlDbType.VarChar).Value = ma_ns;
                cmd.Parameters.Add("@ma_bpns", SqlDbType.VarChar).Value = ma_bpns;
                cmd.Parameters.Add("@ma_dvcs", SqlDbType.VarChar).Value = ma_dvcs;

                dsReport = SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                // Menu 60.04.37 takes its detail rows from the third result table; every other
                // menu takes them from the second.
                if (Menu_Id != "60.04.37")
                {
                    // The grid binds to this copy, while dsReport keeps its own table, renamed
                    // tbDetail, for the report preview.
                    tbDetail = dsReport.Tables[1].Copy();
                    dsReport.Tables[1].TableName = "tbDetail";
                }
                else
                {
                    tbDetail = dsReport.Tables[2].Copy();
                    dsReport.Tables[2].TableName = "tbDetail";
                }
                tbDetail.TableName = "tbDetail";
                // tbInfo is recreated on each first load, so these columns are added to an empty
                // table.
                tbInfo = new DataTable();
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("TuKy");
                tbInfo.Columns.Add("DenKy");
                tbInfo.Rows.Add(nam, tu_thang, den_thang);
                tbInfo.TableName = "tbInfo";
                dsReport.Tables.Add(tbInfo);
                
                // The tax code loses hyphens and spaces, then gets one char column per remaining
                // character in a single row; "0123-456 789" becomes "0123456789", giving columns
                // So0 to So9.
                string ma_thue = SysObj.GetOption("M_MA_THUE").ToString();
                ma_thue = ma_thue.Replace("-", "");
                ma_thue = ma_thue.Replace(" ", "");
                tbMaSoThue = new DataTable();
                tbMaSoThue.TableName = "masothue";
                string[] row = new string[ma_thue.Length];
                for (int c = 0; c < ma_thue.Length; c++)
                {
                    tbMaSoThue.Columns.Add("So" + c, System.Type.GetType("System.Char"));
                    row[c] = ma_thue[c].ToString();
                }
                tbMaSoThue.Rows.Add(row);
                dsReport.Tables.Add(tbMaSoThue);

                // True selects the Vbrowse1/Ebrowse1 column list in fieldShow, false selects
                // Vbrowse2/Ebrowse2.
                kindStyleReport = kindReport ? 1 : 2;
                oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, fieldShow(kindStyleReport, 0));
                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F4 += new FormBrowse.GridKeyUp_F4(oBrowse_F4);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

                /* Add button export xml */
                object findName = oBrowse.frmBrw.ToolBar.FindName("tbReport");
                // When the report toolbar is found, the XML button is inserted at index 2. The
                // buttons then at indexes 1 and 3 are hidden, and index 3 holds what was at index
                // 2 before the insert.
                if (findName != null)
                {
                    System.Windows.Controls.ToolBar toolBar = findName as System.Windows.Controls.ToolBar;
                    ToolBarButton btnF4 = new ToolBarButton();
                    btnF4.BorderBrush = System.Windows.Media.Brushes.Transparent;
                    btnF4.Name = "btnF4";
                    btnF4.Text = "Xuất XML";
                    btnF4.ToolTip = "F4";
                    btnF4.ImagePath = "Images\\AddNew.png";
                    btnF4.Click += exportXml_Click;
                    toolBar.Items.Insert(2, btnF4);

                    /* Cats visibility */
                    ((ToolBarButton)toolBar.Items[1]).Visibility = System.Windows.Visibility.Collapsed;
                    ((ToolBarButton)toolBar.Items[3]).Visibility = System.Windows.Visibility.Collapsed;
                }

                // The grid is read-only; rows can only be browsed, exported or previewed.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(commandInfo[M_LAN.Equals("V") ? "bar" : "bar2"].ToString());
                oBrowse.SetRowColorByTag("ftag","0");      
            }
            else
            {
                // Refresh path: assumes a first load already created oBrowse, cmd's parameters,
                // tbInfo's columns and tbMaSoThue.
                dsReport = SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbTongDorsarel";
                if (Menu_Id != "60.04.37")
                {
                    tbDetail = dsReport.Tables[1].Copy();
                    dsReport.Tables[1].TableName = "tbDetail";
                }
                else
                {
                    tbDetail = dsReport.Tables[2].Copy();
                    dsReport.Tables[2].TableName = "tbDetail";
                }
                tbDetail.TableName = "tbDetail";
                tbInfo.Rows.Clear();
                tbInfo.Rows.Add(nam, tu_thang, den_thang);
                // Copies are added because the original tbInfo and tbMaSoThue already belong to
                // the first load's DataSet, and a DataTable can belong to only one DataSet.
                dsReport.Tables.Add(tbInfo.Copy());
                dsReport.Tables.Add(tbMaSoThue.Copy());
                
                // Summary definitions are cleared before UpdateSumaryFields so the rebound view
                // gets its summaries rebuilt.
                oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }
            // Only the first load opens the modal browse window; ShowDialog blocks until it
            // closes, and then the filter form is closed too.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "TNCNBK05_TT12_1";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }
        }

        /// <summary>
        /// Returns 0 for null or for text decimal.TryParse rejects; parsing uses the current
        /// culture, so "12.5" gives 12.5 under a culture that uses a dot as the decimal separator.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal retVal = 0;
            if (value != null) decimal.TryParse(value.ToString(), out retVal);
            return retVal;
        }

        #region Browse Events
        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The toolbar button added in CallGridReport reuses the F4 handler, passing null sender
        /// and args.
        /// </summary>
        public static void exportXml_Click(object sender, RoutedEventArgs e)
        {
            oBrowse_F4(null, null);
        }

        public static void oBrowse_F4(object sender, EventArgs e)
        {
            Glthuetk1nAF4 oF4 = new Glthuetk1nAF4();

            // Language "V" titles the dialog from Bar, others from Bar2, trimmed before Cat_Dau.
            if (M_LAN == "V") oF4.Title = SysFunc.Cat_Dau(commandInfo["Bar"].ToString().Trim());
            else oF4.Title = SysFunc.Cat_Dau(commandInfo["Bar2"].ToString().Trim());
            oF4.ShowDialog();
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report file comes from the command record's rep_file column.
            ReportManager report_manager = new ReportManager(SysObj, commandInfo["rep_file"].ToString());
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            // Outside menu 60.04.37 the preview shows only detail rows whose ftag is 1.
            if (Menu_Id != "60.04.37")
            {
                dsReport.Tables["tbDetail"].DefaultView.RowFilter = "ftag = 1";
            }
            report_manager.Preview(dsReport);

            // "1 = 1" matches every row, undoing the ftag filter after the preview closes.
            dsReport.Tables["tbDetail"].DefaultView.RowFilter = "1 = 1";
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        /// <summary>
        /// Re-reads year, periods and codes from the still-open filter form; empty or non-numeric
        /// year or period text makes int.Parse throw.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool mau_bc = true;
            // Any cbMau_bc value that parses as false selects report kind 2; true keeps kind 1.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                mau_bc = false;
            }
            StartUp.CallGridReport(false, int.Parse(_frmLoc.txtNam.Text.Trim()), int.Parse(_frmLoc.txtTuKy.Text.Trim()), int.Parse(_frmLoc.txtDenKy.Text.Trim()), g_ngay1, g_ngay2, _frmLoc.txtMa_ns.Text.Trim(), _frmLoc.txtMa_bpns.Text.Trim(), _frmLoc.txtMaDVCS.Text.Trim(), mau_bc);
        }

        /// <summary>
        /// Picks the column list from the command record by language and kind: "V" uses the V
        /// columns, any other language the E columns. A kind other than 1 or 2 returns an empty
        /// string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string s_show = string.Empty;
            // The language is read from the M_LAN option here and upper-cased, while Run compares
            // the M_LAN property as it stands.
            string lan = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (lan)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            s_show = commandInfo["Vbrowse1"].ToString();
                            break;
                        case 2:
                            s_show = commandInfo["Vbrowse2"].ToString();
                            break;
                        default:
                            break;
                    }
                    break;

                default:
                    switch (kindReport)
                    {
                        case 1:
                            s_show = commandInfo["Ebrowse1"].ToString();
                            break;
                        case 2:
                            s_show = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return s_show;
        }
        #endregion
    }
}

/*
 * Runs a report screen. Run reads the base currency option and this menu's command row, then shows
 * the filter form FrmLoc modally. CallGridReport saves the period and condition in static fields,
 * builds a one-row info table, executes the stored procedure named in the command row, and either
 * opens the browse grid or refreshes it in place. In the grid, Ctrl+L shows the filter form again,
 * Ctrl+R reruns the query with the saved values, and F7 totals tagged rows and previews the
 * printed report. All state is static, and commandInfo must be loaded by Run before the other
 * methods read it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using SmReport;
using SysLib;
using Controls = JalroTra;

namespace Fxthtg
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds tbDetail and tbInfo after each query, plus tblTC once F7 has run; each
        /// CallGridReport replaces it.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static string tableList = "v_fxbctang";
        public static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        private static SqlCommand cmd = new SqlCommand();
        public static DataTable tbInfo = new DataTable();
        public static int kindStyleReport = -1;
        public static string[] Parameters = null;
        /// <summary>
        /// The g_ values keep the last request so Ctrl+R can rerun it without the filter form.
        /// </summary>
        public static int g_nam = 0;
        public static int g_tuky = 0;
        public static int g_denky = 0;
        public static string g_ma_bp = "";
        public static string g_ma_tg_ts = "";
        public static string g_Nhom = "0";
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Set only after the browse dialog returns; until then the Closing handler added on Ctrl+L
        /// hides the filter form instead of closing it.
        /// </summary>
        private static bool browseClosed;
        public static DataRow commandInfo;
        public static string M_ma_nt0;
        public static string g_strCondition = string.Empty;
        public static string g_kieu_bc = "";

        public override void Run()
        {
            JalroTra.StartupBase.Namespace = "Fxthtg";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    Parameters = commandInfo["parameter"].ToString().Trim().Split(';');
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // The title uses the "bar" column when the language is "V", otherwise "bar2",
                    // and the same rule titles the browse window.
                    _frmLoc.Title = (M_LAN.ToString().Equals("V")) ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        public static void CallGridReport(bool isFirstLoad, int nam, int tuky, int denky, string strCondition, bool kindReport)
        {
            g_nam = nam;
            g_tuky = tuky;
            g_denky = denky;
            g_strCondition = strCondition;

            // Rebuilt on every call as one row of period and report type, and added to dsReport
            // for the printed report.
            tbInfo = new DataTable();
            tbInfo.Columns.Add("Nam");
            tbInfo.Columns.Add("TuKy");
            tbInfo.Columns.Add("DenKy");
            tbInfo.Columns.Add("loai");
            tbInfo.Rows.Add(new object[] { nam, tuky, denky, g_kieu_bc });

            tbInfo.TableName = "tbInfo";

            cmd = new SqlCommand();
            // Only the procedure name comes from the command row; the values are bound by
            // parameter name, so their Add order does not matter.
            cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @Loai, @nam, @tuky, @denky,@ma_bp, @Ma_tg_ts, @Nhom, @condition";
            cmd.Parameters.Add("@nam", SqlDbType.VarChar, 4).Value = nam.ToString().Trim();
            cmd.Parameters.Add("@tuky", SqlDbType.VarChar, 2).Value = tuky.ToString().Trim();
            cmd.Parameters.Add("@denky", SqlDbType.VarChar, 2).Value = denky.ToString().Trim();
            cmd.Parameters.Add("@ma_bp", SqlDbType.VarChar).Value = g_ma_bp;
            cmd.Parameters.Add("@ma_tg_ts", SqlDbType.VarChar).Value = g_ma_tg_ts;
            cmd.Parameters.Add("@Nhom", SqlDbType.VarChar).Value = g_Nhom;
            cmd.Parameters.Add("@Loai", SqlDbType.VarChar).Value = g_kieu_bc;
            cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;


            // true selects layout 1 and false selects layout 2, so fieldShow reads the browse1 or
            // browse2 column.
            kindStyleReport = (kindReport == true) ? 1 : 2;
            string fieldShowbrw = fieldShow(kindStyleReport, 0);

            // Links the "ma" column to a different lookup list per group. For example, "1" turns
            // "ma:100:h" into "ma:dm=dmtgcc:100:h". Any other value, such as the default "0",
            // leaves the spec unchanged.
            switch (g_Nhom)
            {
                case "1":
                    fieldShowbrw = fieldShowbrw.Replace("ma:100:h", "ma:dm=dmtgcc:100:h");
                    break;
                case "2":
                    fieldShowbrw = fieldShowbrw.Replace("ma:100:h", "ma:dm=dmplcc:100:h");
                    break;
                case "3":
                    fieldShowbrw = fieldShowbrw.Replace("ma:100:h", "ma:dm=dmbpts:100:h");
                    break;
                case "4":
                    fieldShowbrw = fieldShowbrw.Replace("ma:100:h", "ma:dm=dmnhomcc:100:h");
                    break;
                case "5":
                    fieldShowbrw = fieldShowbrw.Replace("ma:100:h", "ma:dm=dmtk:100:h");
                    break;
            }
            if (isFirstLoad)
            {
                dsReport = SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbDetail";

                // The grid binds to a copy, so the rows in dsReport's tbDetail stay a separate
                // table.
                DataTable tbReport = dsReport.Tables[0].Copy();
                dsReport.Tables.Add(tbInfo);
                oBrowse = new FormBrowse(SysObj, tbReport.DefaultView, fieldShowbrw);

                oBrowse.F7 += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = (M_LAN.ToString().Equals("V")) ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString());

                // Row colouring keys on the "tag" column, the same column F7 uses to pick rows for
                // its totals.
                oBrowse.SetRowColorByTag("tag", "0");

            }
            else
            {
                dsReport = new DataSet();
                dsReport = SysObj.ExcuteReader(cmd);
                dsReport.Tables[0].TableName = "tbDetail";
                DataTable tbReport = dsReport.Tables[0].Copy();
                dsReport.Tables.Add(tbInfo.Copy());
                // The layout is rebuilt because Ctrl+R may switch between layouts 1 and 2. The
                // summaries are then cleared and recomputed for the new data.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fd = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fieldShowbrw, tbReport);
                oBrowse.DataGrid.FieldLayouts.Add(fd);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fieldShowbrw);

                oBrowse.DataGrid.DataSource = tbReport.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();

            }

            if (isFirstLoad)
            {
                ((Form)oBrowse.frmBrw).LanguageID = "Fxthtg_1";
                // Blocks until the user closes the grid. Setting browseClosed first lets
                // _frmLoc.Close get past the Closing handler.
                oBrowse.ShowDialog();
                browseClosed = true;

                _frmLoc.Close();
            }
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {

            // Marks the next filter submission as a refresh, so CallGridReport reuses the open
            // grid.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            // Focus is queued at Background priority so it runs after the form has become visible
            // again.
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtNam.Focus();
            }), System.Windows.Threading.DispatcherPriority.Background, null);
            _frmLoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Collapsed;
            };
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report layout file name comes from the command row's rep_file column.
            SmReport.ReportManager report = new SmReport.ReportManager(SysObj, commandInfo["rep_file"].ToString(), 1);

            // tbDetail is prepared from the grid before totalling, and ResetFilter is called on
            // the same table after the preview.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");

            DataTable tbReport = dsReport.Tables["tbDetail"];
            var lstReport = tbReport.Rows.Cast<DataRow>();

            // Only rows tagged "1" are summed. For example, tagged rows with nguyen_gia 100 and
            // 250 give tong2 = 350, while rows tagged "0" add nothing.
            decimal tong2 = lstReport.Where(a => a["tag"].ToString() == "1").Sum(x => Parsedecimal(x["nguyen_gia"], 0));
            decimal tong3 = lstReport.Where(a => a["tag"].ToString() == "1").Sum(x => Parsedecimal(x["gt_da_kh"], 0));
            decimal tong4 = lstReport.Where(a => a["tag"].ToString() == "1").Sum(x => Parsedecimal(x["gt_cl"], 0));

            DataRow dtHeader = null;
            DataTable dtTotal = new DataTable("tblTC");
            dtTotal.Columns.Add("nguyen_gia", typeof(decimal));
            dtTotal.Columns.Add("gt_da_kh", typeof(decimal));
            dtTotal.Columns.Add("gt_cl", typeof(decimal));

            dtHeader = dtTotal.NewRow();
            dtTotal.Rows.Add(dtHeader);

            // If an earlier F7 on this dataset already added tblTC, its first row is reused and
            // the new table is dropped. This keeps a single totals table. A fresh query replaces
            // dsReport, so tblTC is then built again.
            if (dsReport.Tables.Contains("tblTC"))
            {
                dtTotal = dsReport.Tables["tblTC"];
                dtHeader = dtTotal.Rows[0];
            }
            else
            {
                dsReport.Tables.Add(dtTotal);
            }
            dtHeader["nguyen_gia"] = tong2;
            dtHeader["gt_da_kh"] = tong3;
            dtHeader["gt_cl"] = tong4;

            report.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");

        }

        /// <summary>
        /// Returns the parsed decimal. A null object parses the text of the default instead.
        /// </summary>
        public static decimal Parsedecimal(object obj, decimal defaultvalue)
        {
            decimal value = defaultvalue;
            decimal.TryParse(obj != null ? obj.ToString() : defaultvalue.ToString(), out value);
            return value;
        }


        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;

            // bool.Parse accepts only "True" or "False" text (any case), and any other value
            // throws.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
                kindReport = false;
            CallGridReport(false, g_nam, g_tuky, g_denky, g_strCondition, kindReport);
        }


        /// <summary>
        /// Returns the column spec for the grid. "V" language uses the V columns, and any other
        /// language uses the E columns. For kind 1, the browse1 text is split on '|', and isDetail
        /// 0 takes the first part while any other value takes the second. Kind 2 returns browse2
        /// whole, and any other kind returns an empty string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string show = string.Empty;
            string[] values = new string[2];

            string Mlan = SysObj.GetOption("M_LAN").ToString().ToUpper();

            switch (Mlan)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            values = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                                show = values[0];
                            else
                                show = values[1];
                            break;
                        case 2:
                            show = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            values = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                                show = values[0];
                            else
                                show = values[1];
                            break;
                        case 2:
                            show = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }

            return show;
        }
    }

}

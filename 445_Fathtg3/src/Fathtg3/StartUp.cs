/*
 * Runs a report chosen by menu id. Run reads system options and the command row for Menu_Id, then
 * shows a FrmLoc dialog. CallGridReport runs the command's stored procedure with the period,
 * grouping and condition values and keeps the result in static fields. On its first call it opens
 * a FormBrowse grid whose key events are wired to the handlers here; later calls reuse that grid
 * and rebuild its layout. The state lives in static fields, so CallGridReport must run once with
 * isFirstLoad true before a reload or any handler touches oBrowse.
 */
using System;
using System.Linq;
using JalroTra;
using LorlaNor;
using SysLib;
using System.Data;
using System.Data.SqlClient;
using JalroTra;
using SmErrorLib;
using LorlaNor.SM.FormBrowse;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using System.Windows.Threading;
using System.ComponentModel;
using SmReport;
using System.Windows;

namespace Fathtg3
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the latest stored-procedure result, with its first table renamed tbDetail and the
        /// tbInfo period row added; the F5 and F7 handlers read from it.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static string tableList = "v_fabctang";
        public static FormBrowse oBrowse;
        public static FormBrowse oBrowse_ct;
        
        static SqlCommand cmd = new SqlCommand();
        public static DataTable tbInfo = new DataTable();
        /// <summary>
        /// Set by CallGridReport to 1 when kindReport is true and 2 when false; it stays -1 until
        /// the first call, and fieldShow returns an empty spec for that value.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string[] Parameters = null;

        public static FrmLoc _frmLoc;
        /// <summary>
        /// Stays false while the grid is open, so the Closing handler added by oBrowse_CTRL_L
        /// cancels closing. It is set true after the grid dialog returns so that _frmLoc.Close can
        /// go through.
        /// </summary>
        private static bool browseClosed;
        public static int g_nam = 0;
        public static int g_tuky = 0;
        public static int g_denky = 0;

        public static string g_ma_bp = "";
        public static string g_ma_tg_ts = "";

        /// <summary>
        /// A semicolon-separated list of group codes; fieldShow hides columns for codes not listed
        /// here and puts the total label on the largest code.
        /// </summary>
        public static string g_Nhom = "0";
        public static string g_strCondition = string.Empty;
        public static string g_kieu_bc = "";
        /// <summary>
        /// Candidate group codes that fieldShow checks against g_Nhom; it has to be set before
        /// fieldShow runs, because fieldShow enumerates it.
        /// </summary>
        public static string[] g_list = null;

        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        public static string M_IP_TIEN, M_ma_nt0;
     
        public override void Run()
        {
            Namespace = "Fathtg3";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");

                // When no command row is found for Menu_Id, the dialog is not shown and Run just
                // returns.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);

                if (commandInfo != null)
                {
                    Parameters = commandInfo["parameter"].ToString().Trim().Split(';');
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // M_LAN "V" takes the title from the bar column and any other value takes it
                    // from bar2.
                    _frmLoc.Title = (M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString()));
                    // Run returns only when this dialog closes. On first load that happens after
                    // the grid closes in CallGridReport.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Saves the period and condition for later reloads, runs the stored procedure, then either
        /// builds and shows the grid (first load) or rebinds the existing grid.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad,int nam, int tuky, int denky, string strCondition,bool kindReport)
        {
            #region Init Report
            g_nam = nam;
            g_tuky = tuky;
            g_denky = denky;
            g_strCondition = strCondition;

            cmd = new SqlCommand();
            // The parameters are bound by name, so the order in which they are added below does
            // not matter.
            cmd.CommandText = "Exec " + commandInfo["store_proc"] + " @Loai, @nam, @tuky, @denky,@ma_bp, @Ma_tg_ts, @Nhom, @condition";
            // The period values are sent as text: nam 2024 becomes "2024" in a 4-character
            // VarChar, and tuky 3 becomes "3" in a 2-character VarChar.
            cmd.Parameters.Add("@nam", System.Data.SqlDbType.VarChar, 4).Value = nam.ToString().Trim();
            cmd.Parameters.Add("@tuky", System.Data.SqlDbType.VarChar, 2).Value = tuky.ToString().Trim();
            cmd.Parameters.Add("@denky", System.Data.SqlDbType.VarChar, 2).Value =  denky.ToString().Trim();
            cmd.Parameters.Add("@ma_bp", System.Data.SqlDbType.VarChar).Value = g_ma_bp;
            cmd.Parameters.Add("@ma_tg_ts", System.Data.SqlDbType.VarChar).Value = g_ma_tg_ts;
            cmd.Parameters.Add("@Nhom", System.Data.SqlDbType.VarChar).Value = g_Nhom;

            cmd.Parameters.Add("@Loai", System.Data.SqlDbType.VarChar).Value = g_kieu_bc;
            cmd.Parameters.Add("@condition", System.Data.SqlDbType.VarChar, 4000).Value = strCondition;

            kindStyleReport = (kindReport  ? 1 : 2);
            // isDetail 0 selects the main-grid column spec. For kind 1 that is the part of the
            // browse1 column before '|'.
            string fieldHidden = fieldShow(kindStyleReport, 0);

            DataTable tbData;
            #endregion

            if (isFirstLoad)
            {
                dsReport = SysObj.ExcuteReader(cmd);
                // The grid is bound to a separate copy, so filtering in the grid does not change
                // dsReport's tbDetail, which F7 fills from the grid itself.
                tbData = dsReport.Tables[0].Copy();

                dsReport.Tables[0].TableName = "tbDetail";
                tbData.TableName = "tbDetail";

                // The columns are added only on first load; later loads just replace the single
                // row.
                tbInfo.Columns.Add("Nam");
                tbInfo.Columns.Add("TuKy");
                tbInfo.Columns.Add("DenKy");
                tbInfo.Columns.Add("loai");
                tbInfo.Rows.Add(nam, tuky, denky, g_kieu_bc);
                tbInfo.TableName = "tbInfo";

                // The table itself is attached only here. Reloads attach a copy, because a
                // DataTable can belong to only one DataSet and the original is still in the
                // earlier dataset.
                dsReport.Tables.Add(tbInfo);
                oBrowse = new FormBrowse(SysObj, tbData.DefaultView, fieldHidden);

                oBrowse.Esc += new FormBrowse.GridKeyUp_Esc(oBrowse_Esc);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = (M_LAN.ToString().Equals("V") ? SysFunc.Cat_Dau(commandInfo["bar"].ToString()) : SysFunc.Cat_Dau(commandInfo["bar2"].ToString()));
                oBrowse.frmBrw.oBrowse.FieldSettings.LabelClickAction = LabelClickAction.SortByOneFieldOnly;

                oBrowse.SetRowColorByTag("tag", "0");
            }
            else
            {
                // The new dataset replaces the old one, so F5 and F7 see only the latest result.
                dsReport = new DataSet();
                dsReport = SysObj.ExcuteReader(cmd);
                tbData = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbDetail";
                tbData.TableName = "tbDetail";
                tbInfo.Rows.Clear();
                tbInfo.Rows.Add(nam, tuky, denky, g_kieu_bc);
                dsReport.Tables.Add(tbInfo.Copy());

                // The field layout is rebuilt from the new data and spec, because the report kind,
                // and so the columns, may have changed since the last load.
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout oretrieveFieldLayout = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fieldHidden, tbData);
                oBrowse.DataGrid.FieldLayouts.Add(oretrieveFieldLayout);
                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fieldHidden);

                oBrowse.DataGrid.DataSource = tbData.DefaultView;

                // Existing summary definitions are cleared before UpdateSumaryFields builds them
                // again for the new layout.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();

                oBrowse.SetActiveRecord();
            }

            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "Fathtg3_1";
                // Blocks until the grid closes. The flag is then set so the Closing handler lets
                // _frmLoc close, which in turn lets Run return.
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }
        }

        /// <summary>
        /// Shows the hidden filter form again with isFirstLoad false. The focus call is queued at
        /// Background priority so it runs after the form becomes visible.
        /// </summary>
        static void  oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;

            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.Dispatcher.BeginInvoke(new Action(() =>
            {
                _frmLoc.txtNam.Focus();
            }), DispatcherPriority.Background);

            // While the grid is open, closing is cancelled and the form hidden, so the same filter
            // form and its inputs are kept for the next reload.
            _frmLoc.Closing += new CancelEventHandler((object ss, CancelEventArgs ee) =>
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = System.Windows.Visibility.Hidden;
            });
        }

        /// <summary>
        /// Opens a detail grid for the active record's so_the_ts, taken from the tbDetailF5 table,
        /// sorted by ma_nv. If there is no active record, the filter uses an empty value. When no
        /// rows match, nothing is shown.
        /// </summary>
        static void oBrowse_F5(object sender, EventArgs e)
        {
            string tmpso_the_ts = string.Empty;
            DataRecord currentRow = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
            if (currentRow != null)
            {
                tmpso_the_ts = currentRow.Cells["so_the_ts"].Value.ToString();
            }
            
            // The filter and sort are applied to a copy, so dsReport's table views stay as they
            // were for F7 and later F5 calls.
            DataSet tmpdsReport = dsReport.Copy();
            tmpdsReport.Tables["tbDetailF5"].DefaultView.RowFilter = string.Format("so_the_ts = '{0}'", tmpso_the_ts);
            tmpdsReport.Tables["tbDetailF5"].DefaultView.Sort = "ma_nv ASC";
            if (tmpdsReport.Tables["tbDetailF5"].DefaultView.Count > 0)
            {
                // isDetail 1 picks the detail part of the browse spec; for kind 2 that is the same
                // spec as the main grid.
                oBrowse_ct = new FormBrowse(SysObj,tmpdsReport.Tables["tbDetailF5"].DefaultView, fieldShow(kindStyleReport,1));
                oBrowse_ct.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse_ct.frmBrw.Title = (M_LAN.ToString().Equals("V") ? "TSCD: " : "Fixed assets: ") + tmpso_the_ts;
                oBrowse_ct.frmBrw.LanguageID = "Fathtg3_2";
                oBrowse_ct.ShowDialog();
            }
        }

        /// <summary>
        /// Returns 0 for null or text that does not parse under the current culture; for example
        /// "abc" gives 0.
        /// </summary>
        static decimal DecimalTryParse(object value)
        {
            decimal decimalValue = 0M;
            if (value != null) Decimal.TryParse(value.ToString(), out decimalValue);
            return decimalValue;
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
            
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            ReportManager oReport = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), 1);
            // The preview is placed between DSCopyWithFilter and ResetFilter on tbDetail, so the
            // grid's filter applies only during this preview.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            oReport.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindBC = true;
            // The checkbox value's text must parse as a bool ("True"/"False", in any case); true
            // selects kind 1 and false selects kind 2.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindBC = false;
            }

            // The reload reuses the period and condition saved by the last CallGridReport call.
            CallGridReport(false, g_nam, g_tuky, g_denky, g_strCondition, kindBC);
        }

        /// <summary>
        /// Builds the semicolon-separated column spec. The source is Vbrowse* for language V and
        /// Ebrowse* for any other language. Kind 1 columns hold two parts split by '|': the main
        /// spec first, then the detail spec.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string fileds = string.Empty;
            string[] vreports = new string[2];
            string lan = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (lan)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            vreports = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fileds = vreports[0];
                            }
                            else
                            {
                                fileds = vreports[1];
                            }
                            break;
                        case 2:
                            fileds = commandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            vreports = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fileds = vreports[0];
                            }
                            else
                            {
                                fileds = vreports[1];
                            }
                            break;
                        case 2:
                            fileds = commandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }


            // This suffix is added to the group field that receives the total label. This branch
            // reads StartupBase.M_LAN, while the branch above reads the option through GetOption
            // and upper-cases it.
            var tc = ":S=Tổng cộng&HC";
            if(StartupBase.M_LAN != "V") tc = ":S=Total&HC";

            // Each entry is "name" or "name:options"; only the text before the first ':' is
            // matched.
            var fieldss = fileds.Split(';');
            var nhoms = g_Nhom.Split(';');
            // Codes in g_list that are not in g_Nhom have their three fields marked ":IV".
            // Example: g_list {"1","2","3"} and g_Nhom "1;3" give {"2"}, so loai_ts, ten_loai and
            // ten_loai2 get ":IV".
            var fileds2 = g_list.Where(x => !nhoms.Any(a => a == x)).ToArray();

            for (int j = 0; j < fileds2.Length; j++)
            {
                var f = fileds2[j];
                for (int i = 0; i < fieldss.Length; i++)
                {
                    var ss = fieldss[i];
                    var name = ss.Split(':')[0];
                    if (IsTrue(f, name))
                        ss += ":IV";
                    fieldss[i] = ss;
                }
            }

            // Max compares strings, not numbers: "1;3" gives "3", but "2;10" gives "2".
            var nhomtc = nhoms.Max();

            fileds = string.Join(";", fieldss.Select(x => {
                    // Fields starting with "ten" never get the total label, so for code "3" only
                    // ma_bpts receives the suffix.
                    if (x.StartsWith("ten"))
                        return x;
                    else if (IsTrue(nhomtc, x.Split(':')[0]))
                        return x + tc;
                    else
                        return x;
                }).ToArray());

            return fileds;
        }

        /// <summary>
        /// Maps each group code "1" to "9" to a code field and two "ten" fields; any other code,
        /// including "0", matches nothing.
        /// </summary>
        static bool IsTrue(string nhom, string name)
        {
            if (nhom == "1")
            {
                if (name == "ma_tg_ts" || name == "ten_tg_ts" || name == "ten_tg_ts2")
                    return true;
            }
            if (nhom == "2")
            {
                if (name == "loai_ts" || name == "ten_loai" || name == "ten_loai2")
                    return true;
            }
            if (nhom == "3")
            {
                if (name == "ma_bpts" || name == "ten_bpts" || name == "ten_bpts2")
                    return true;
            }
            if (nhom == "4")
            {
                if (name == "nh_ts" || name == "ten_nh_ts" || name == "ten_nh_ts2")
                    return true;
            }
            if (nhom == "5")
            {
                if (name == "tk_cp" || name == "ten_tk_cp" || name == "ten_tk_cp2")
                    return true;
            }
            if (nhom == "6")
            {
                if (name == "ma_dvcs" || name == "ten_dvcs" || name == "ten_dvcs2")
                    return true;
            }
            if (nhom == "7")
            {
                if (name == "nh_ts1" || name == "ten_nh1" || name == "ten_nh21")
                    return true;
            }
            if (nhom == "8")
            {
                if (name == "nh_ts2" || name == "ten_nh2" || name == "ten_nh22")
                    return true;
            }
            if (nhom == "9")
            {
                if (name == "nh_ts3" || name == "ten_nh3" || name == "ten_nh23")
                    return true;
            }
            return false;
        }
    }
}

/*
 * Runs a report screen through static shared state. Run loads options and the command row for
 * Menu_Id, then shows the filter form FrmLoc modally. CallGridReport runs the stored procedure. On
 * the first load it builds and shows the FormBrowse grid. On later loads it rebinds that same
 * grid. The grid's hotkeys lead back into this class: CTRL_L reopens the filter form, CTRL_R
 * reruns the query with the saved g_ values, and F7 previews the report from dsReport. Run must
 * set commandInfo, and a first load must create oBrowse, before any refresh or hotkey works.
 */
using System;
using System.Data;
using System.Windows;
using SmErrorLib;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using JalroTra;
using System.Windows.Media.Animation;
using SmReport;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Linq;
using System.Windows.Controls;
using SysLib;

namespace COTKTH2_TG
{
    class StartUp : StartupBase
    {
        public static FormBrowse oBrowse;
        public static FormBrowse oBrowse_ct;
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Set false before the filter form is shown and true once the grid dialog returns; the
        /// Closing handler added in oBrowse_CTRL_L reads it to choose between hiding the filter
        /// form and letting it close.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Row returned by SysFunc.GetCommandInfo for Menu_Id; it supplies the titles bar/bar2,
        /// store_proc, rep_file and the browse strings read in fieldShow.
        /// </summary>
        public static DataRow commandInfo;
        /// <summary>
        /// Replaced on every CallGridReport; holds table 0 (dien_giai, with the browse layout
        /// columns) and table 1 (tbDetail, the rows), and F7 previews it whole.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static string tableList = "ct00";
        public static DateTime M_NGAY_KY1;
        private static FormBrowse oBrowse_detail;
        public static string M_IP_TIEN;
        public static string M_IP_SL;
        public static string M_IP_TIEN_NT;
        public static string M_MA_DVCS;
        public static string M_ma_nt0;
        public static DateTime g_ngay_ct;

        /// <summary>
        /// These g_ fields keep the last CallGridReport arguments so oBrowse_CTRL_R can rerun the
        /// same query.
        /// </summary>
        private static string g_group = string.Empty;
        public static string g_kieu_bc = string.Empty;
        public static string g_tk = string.Empty;
        public static string g_tk_gt = string.Empty;
        public static string g_key = string.Empty;
        public static string g_key_gt = string.Empty;
        public static int g_so_ky_bc = 0;

        public override void Run()
        {
            Namespace = "COTKTH2_TG"; 
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0][0].ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                // A null row means no filter form is shown and Run returns without error.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                    // When M_LAN is "V" the title comes from column bar, otherwise from bar2, and
                    // passes through SysFunc.Cat_Dau.
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    // Blocks until the filter form closes. On a first load that happens only after
                    // the grid dialog closes.
                    _frmLoc.ShowDialog();
                }
              
            }
            catch (Exception ex)
            {
                // Any failure while reading options or the command row is logged, and Run ends
                // without showing a form.
                ErrorLog.CatchMessage(ex);
            }
        }

        private static SqlCommand cmd = new SqlCommand();
        public static int kindStyleReport = -1;
        public static string Ten_tk = "";
        public static int NoCo = 0;
        #region _CALL_REPORT_ _CALL_GRID_
        /// <summary>
        /// isFirstLoad chooses between creating and showing a new grid and refreshing the existing
        /// one. kindReport true selects the vbrowse/ebrowse layout column, false selects
        /// vbrowse2/ebrowse2.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, object ngay_ct, string kieu_bc, int so_ky_bc, string tk, object tinhgt, string tk_gt, string key, string key_gt, string group, bool kindReport)
        {
            // ngay_ct must be a boxed DateTime, because this cast throws for any other value.
            g_ngay_ct = (DateTime)ngay_ct;
            g_kieu_bc = kieu_bc;
            g_tk = tk;
            g_tk_gt = tk_gt;
            g_key = key;
            g_key_gt = key_gt;
            g_so_ky_bc = so_ky_bc;
            g_group = group;
            cmd = new SqlCommand();
            // The procedure name is the text before the first '|' in store_proc. The ten
            // parameters are passed by position in this order.
            cmd.CommandText = "Exec " + commandInfo["store_proc"].ToString().Split('|')[0] + " @ngay_ct, @kieu_bc, @so_ky_bc, @tk,@tinhgt, @tk_gt, @key, @key_gt, @no_co,@inGroup";
            // The date is sent as an eight-digit yyyyMMdd string rather than as a DateTime.
            cmd.Parameters.Add("@ngay_Ct", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ngay_ct.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay_ct);
            cmd.Parameters.Add("@kieu_bc", SqlDbType.VarChar, 4000).Value = kieu_bc;
            cmd.Parameters.Add("@so_ky_bc", SqlDbType.Int).Value = so_ky_bc;
            cmd.Parameters.Add("@tk", SqlDbType.VarChar, 4000).Value = tk;
            cmd.Parameters.Add("@tinhgt", SqlDbType.Int).Value = tinhgt;
            cmd.Parameters.Add("@tk_gt", SqlDbType.VarChar, 4000).Value = tk_gt;
            cmd.Parameters.Add("@key", SqlDbType.VarChar, 4000).Value = key;
            cmd.Parameters.Add("@key_gt", SqlDbType.VarChar, 4000).Value = key_gt;
            cmd.Parameters.Add("@no_co", SqlDbType.VarChar, 4000).Value = NoCo;
            cmd.Parameters.Add("@inGroup", SqlDbType.VarChar, 4000).Value = group;
            var c = "";
            if (isFirstLoad)
            {
                // The result must hold at least two tables, and the first needs a row, because its
                // row 0 supplies the column layout string.
                dsReport = SysObj.ExcuteReader(cmd);
                var tbInfo = dsReport.Tables[0].Copy();
                if (M_LAN == "V")
                {
                    if (kindReport)
                        c = tbInfo.Rows[0]["vbrowse"].ToString(); else c = tbInfo.Rows[0]["vbrowse2"].ToString();
                }
                else
                {
                    if (kindReport)
                        c = tbInfo.Rows[0]["ebrowse"].ToString(); else c = tbInfo.Rows[0]["ebrowse2"].ToString();
                }
                // The layout is a ';'-separated list of entries, each beginning with a field name
                // followed by ':'.
                var browseInfo = c.Split(new[] { ';' });
                var selectedGroup = group.Split(new[] { ',' });

                for (int i = 0; i < browseInfo.Length; i++)
                {
                    var info_ssd = browseInfo[i].Split(new[] { ':' });
                    // Entries starting with these prefixes are kept only if group contains their
                    // field name as a substring. For example, with group "ma_dvcs" and c
                    // "ma_dvcs:..;ma_bpht:..;x:..", the ma_bpht entry becomes "aaa" and is
                    // removed, leaving "ma_dvcs:..;x:..".
                    if ((browseInfo[i].StartsWith("ma_dvcs") || browseInfo[i].StartsWith("ten_bpht") || browseInfo[i].StartsWith("ten_bpht2") || browseInfo[i].StartsWith("ma_bpht")) && !group.Contains(info_ssd[0]))
                    {
                        {
                            browseInfo[i] = "aaa";
                        }
                    }

                }

                c = string.Join(";", Array.FindAll(browseInfo, delegate(string s) { return s != "aaa"; }));
                // The tables are named before F7 hands dsReport to ReportManager, so the report
                // sees tbDetail and dien_giai.
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[0].TableName = "dien_giai";
                var tbDetail = dsReport.Tables[1].Copy();
                // The grid shows a copy of tbDetail, so the report still previews dsReport's own
                // table.
                oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, c);
                // Handlers are attached only here, on the first load. Refreshes reuse this
                // oBrowse, so the handlers are not added again.
                oBrowse.F7 += (oBrowse_F7);
                oBrowse.CTRL_R += (oBrowse_CTRL_R);
                oBrowse.CTRL_L += (oBrowse_CTRL_L);
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
            }
            else
            {
                // The old tables are dropped before the set is replaced with the new result.
                dsReport.Tables.Clear();
                dsReport = SysObj.ExcuteReader(cmd);
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[0].TableName = "dien_giai";
                var tbInfo = dsReport.Tables[0].Copy();
                if (M_LAN == "V")
                {
                    if (kindReport)
                        c = tbInfo.Rows[0]["vbrowse"].ToString(); else c = tbInfo.Rows[0]["vbrowse2"].ToString();
                }
                else
                {
                    if (kindReport)
                        c = tbInfo.Rows[0]["ebrowse"].ToString(); else c = tbInfo.Rows[0]["ebrowse2"].ToString();
                }

                var browseInfo = c.Split(new[] { ';' });
                var selectedGroup = group.Split(new[] { ',' });

                for (int i = 0; i < browseInfo.Length; i++)
                {
                    var info_ssd = browseInfo[i].Split(new[] { ':' });
                    if ((browseInfo[i].StartsWith("ma_dvcs") || browseInfo[i].StartsWith("ten_bpht") || browseInfo[i].StartsWith("ten_bpht2") || browseInfo[i].StartsWith("ma_bpht")) && !group.Contains(info_ssd[0]))
                    {
                        {
                            browseInfo[i] = "aaa";
                        }
                    }

                }
                c = string.Join(";", Array.FindAll(browseInfo, delegate(string s) { return s != "aaa"; }));

                var tbDetail = dsReport.Tables[1].Copy();

                // The field layout is rebuilt from the filtered layout string and the new table,
                // because c changes with kindReport and group.
                oBrowse.DataGrid.FieldLayouts.Clear();
                var fieldLayout = SysFunc.CreateFieldLayout(SysObj,
                     oBrowse.DataGrid as BasicGridView, c, tbDetail);
                oBrowse.DataGrid.FieldLayouts.Add(fieldLayout);

                SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, c);
                oBrowse.DataGrid.DataSource = tbDetail.DefaultView;

                // Old summary definitions are cleared before the sums are updated and the active
                // record is set on the rebound grid.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
            }
            // ShowDialog blocks until the grid is closed. Only after that is the filter form
            // closed.
            if (isFirstLoad)
            {
                // LanguageID is set before ShowDialog, which blocks until the user closes the
                // grid.
                oBrowse.frmBrw.LanguageID = "COTKTH2_GT_1";
                oBrowse.ShowDialog();
                // browseClosed must be set before Close, otherwise a Closing handler from
                // oBrowse_CTRL_L would cancel the close and only hide the form.
                browseClosed = true;
                _frmLoc.Close();
            }
        }

        /// <summary>
        /// Reopens the filter form for the existing grid. isFirstLoad is false, so the next run
        /// refreshes the grid instead of creating a new one. Closing the form then hides it instead
        /// of disposing it, while the grid is open.
        /// </summary>
        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            _frmLoc.txtKieuBc.Focus();
            // The handler reads browseClosed when the form closes, not when the handler is added.
            _frmLoc.Closing += (ss, ee) =>
            {
                if (browseClosed) return;
                // Cancelling keeps the filter form alive so the next CTRL_L can show it again.
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        static void oBrowse_F5(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Returns 0 for null and for text that does not parse, because TryParse leaves result at
        /// zero on failure. Parsing uses the current culture.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            var result = 0.0M;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);

            return result;
        }


        public static void oBrowse_Esc(object sender, EventArgs e)
        {
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // Builds the report from rep_file, then previews the full dsReport from the last
            // query.
            ReportManager r = new ReportManager(SysObj, commandInfo["rep_file"].ToString(), 1);
            r.Preview(dsReport);
        }

        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            var kindReport = true;
            // cbMau_bc's value must read as "True" or "False", or bool.Parse throws. True selects
            // the vbrowse/ebrowse layout.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }
            // Reuses the saved arguments except tinhgt, which is read live from cbTinhGT.
            // isFirstLoad false refreshes the open grid instead of creating a new one.
            CallGridReport(false, g_ngay_ct, g_kieu_bc, g_so_ky_bc, g_tk, _frmLoc.cbTinhGT.Value, g_tk_gt, g_key, g_key_gt, g_group, kindReport);
        }

        /// <summary>
        /// Chooses Vbrowse1/Vbrowse2 or Ebrowse1/Ebrowse2 by the M_LAN option, read fresh from
        /// SysObj and upper-cased, and by kindReport 1 or 2, then splits the value on '|'. isDetail
        /// 1 returns part 0, 2 returns part 1 and 0 returns part 2; for "a|b|c" with isDetail 0 the
        /// result is "c". Any other kindReport or isDetail returns an empty string, and fewer than
        /// three parts makes the index throw.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string r = String.Empty;
            var info = new string[2];

            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1:
                            info = commandInfo["Vbrowse1"].ToString().Split(new[] { '|' });
                            if (isDetail == 0)
                            {
                                r = info[2];
                            }
                            if (isDetail == 1)
                            {
                                r = info[0];
                            }
                            if (isDetail == 2)
                            {
                                r = info[1];
                            }
                            break;
                        case 2:
                            info = commandInfo["Vbrowse2"].ToString().Split(new[] { '|' });
                            if (isDetail == 0)
                            {
                                r = info[2];
                            }
                            if (isDetail == 1)
                            {
                                r = info[0];
                            }
                            if (isDetail == 2)
                            {
                                r = info[1];
                            }
                            break;
                    }

                    break;
                default:
                    switch (kindReport)
                    {
                        case 1:
                            info = commandInfo["Ebrowse1"].ToString().Split(new[] { '|' });
                            if (isDetail == 0)
                            {
                                r = info[2];
                            }
                            if (isDetail == 1)
                            {
                                r = info[0];
                            }
                            if (isDetail == 2)
                            {
                                r = info[1];
                            }
                            break;
                        case 2:
                            info = commandInfo["Ebrowse2"].ToString().Split(new[] { '|' });
                            if (isDetail == 0)
                            {
                                r = info[2];
                            }
                            if (isDetail == 1)
                            {
                                r = info[0];
                            }
                            if (isDetail == 2)
                            {
                                r = info[1];
                            }
                            break;
                    }

                    break;
            }
            return r;
        }

        public static string title_ky1 = "";
        public static string title_ky2 = "";
        /// <summary>
        /// Builds a one-row table named tableInfo holding two period titles and an account title,
        /// and stores the period titles in title_ky1 and title_ky2.
        /// </summary>
        public static DataTable CreateTableInfo(object ngay11, object ngay12, object ngay21, object ngay22)
        {
            DataTable dtinfo = new DataTable();
            dtinfo.TableName = "tableInfo";
            // Each side of the " - " is empty when its argument prints as empty, and otherwise is
            // the date as dd/MM/yyyy. The '/' in the format takes the culture's date separator, so
            // any '-' it produces is turned back into '/'. With ngay11 empty, the title starts " -
            // ". A null argument makes ToString throw.
            title_ky1 = (string.IsNullOrEmpty(ngay11.ToString()) ? "" : string.Format("{0:dd/MM/yyyy}", (DateTime)ngay11).Replace("-", "/")) + " - " + (string.IsNullOrEmpty(ngay12.ToString()) ? "" : string.Format("{0:dd/MM/yyyy}", (DateTime)ngay12).Replace("-", "/"));
            title_ky2 = (string.IsNullOrEmpty(ngay21.ToString()) ? "" : string.Format("{0:dd/MM/yyyy}", (DateTime)ngay21).Replace("-", "/")) + " - " + (string.IsNullOrEmpty(ngay22.ToString()) ? "" : string.Format("{0:dd/MM/yyyy}", (DateTime)ngay22).Replace("-", "/"));
            // The account title uses the text in Ten_tk, prefixed according to the M_LAN language.
            var title_tk = (M_LAN.Equals("V") ? "TÀI KHOẢN: " : "ACCOUNT: ") + Ten_tk;

            DataColumn col = new DataColumn("title_ky1", typeof(string));
            col.DefaultValue = title_ky1;
            dtinfo.Columns.Add(col);

            col = new DataColumn("title_ky2", typeof(string));
            col.DefaultValue = title_ky2;
            dtinfo.Columns.Add(col);

            col = new DataColumn("title_TK", typeof(string));
            col.DefaultValue = title_tk;
            dtinfo.Columns.Add(col);

            // NewRow fills each column from its DefaultValue, so the one row carries all three
            // titles without explicit assignment.
            DataRow dr = dtinfo.NewRow();

            dtinfo.Rows.Add(dr);

            return dtinfo;
        }
        #endregion
    }
}

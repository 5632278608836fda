/*
 * Runs a date-and-document-type filtered listing as a standalone program. Run reads user and
 * system settings and then shows the filter window; the filter window's code is not shown, but
 * LoadData is public and its Ctrl+R handler calls LoadData. LoadData runs the configured stored
 * procedure once per document code and merges the results into one table, tbDetail. On the first
 * call it opens a browse window that keeps the process alive. Later calls, made from Ctrl+R, reuse
 * the saved command and browse window and rebind the grid. The static fields hold the state these
 * calls share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows;
using FA11Einvoice;
using Infragistics.Windows.DataPresenter;
using JalroTra;
using SmErrorLib;
using LorlaNor;
using CALMEVIA;

namespace SOHDCDK
{
    class StartUp : StartupBase
    {
        public static DataSet DataSourceReport = new DataSet();
        public static DataTable dtInfo;
        public static String M_DVCS = "";
        static SqlCommand cmd = new SqlCommand();

        public static string strLan = string.Empty;
        public static string _Para = string.Empty;

        static LorlaNor.SM.FormBrowse.FormBrowse oBrowse;
        static DataRow CommandInfo;

        public static DateTime M_ngay_ct0;
        public static String  M_ma_nt0;
        public static int M_USER_ID;
        /// <summary>
        /// The process always ends with Environment.Exit(0) after the filter dialog closes or an
        /// error is shown. Any work after that must happen inside the dialog.
        /// </summary>
        public override void Run()
        {
            Namespace = "SOHDCDK";
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                // Convert.ToInt16 limits user ids to the Int16 range before they are widened to
                // int.
                M_USER_ID = Convert.ToInt16(SysObj.UserInfo.Rows[0]["user_id"].ToString());
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                strLan = SysObj.GetOption("M_LAN").ToString().ToUpper();

                // One-row table whose start and end dates are both set to today.
                dtInfo = new DataTable();
                dtInfo.TableName = "TbInfo";
                dtInfo.Columns.Add("StartDate", typeof(System.DateTime));
                dtInfo.Columns.Add("EndDate", typeof(System.DateTime));
                dtInfo.Rows.Add(new object[] { DateTime.Now.Date, DateTime.Now.Date });

                // With no command row for the menu there is no filter window, so the program exits
                // at once.
                if (CommandInfo != null)
                {
                    _Para = CommandInfo["parameter"].ToString();
                    _frmLoc = new FormLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            Environment.Exit(0);
        }

        /// <summary>
        /// The filter and document codes decide the result. KindReport picks the column set.
        /// </summary>
        public static void LoadData(bool isFirstLoad, object StartDate, object EndDate, string filter, string ma_ct, int KindReport)
        {
            try
            {
                DataTable dtx = null;
                // An empty code list falls back to the default list held by InvEnv.
                if (ma_ct == "") ma_ct = InvEnv.DS_MA_CT_SDHD;

                if (isFirstLoad)
                {
                    cmd = new SqlCommand();
                    // The procedure name comes from the command row and is concatenated into the
                    // text. Only the code and the filter are passed as parameters.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"] + " @ma_ct, @PhFilter";
                    cmd.Parameters.Add("@ma_ct", SqlDbType.Char).Value = ma_ct;
                    cmd.Parameters.Add("@PhFilter", SqlDbType.NVarChar, 4000).Value = filter;

                    // ma_ct is a comma-separated list. Each code except PXD, PXV and PXE runs the
                    // procedure once, and each result is merged into dtx. For example,
                    // "HDA,PXD,HDB" gives two calls.
                    string[] dsplit = ma_ct.Split(new char[] { ',' });
                    foreach(String dspl in dsplit)
                    {
                        if (dspl.Equals("PXD") || dspl.Equals("PXV") || dspl.Equals("PXE")) continue;
                        cmd.Parameters["@ma_ct"].Value = dspl;
                        DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                        if (dtx == null) dtx = dt.Copy(); else dtx = CALMEVIA.CALMEVIA.MergeDataTable(dtx, dt);
                    }             
                    dtx.TableName = "tbDetail";
                    DataSourceReport.Tables.Add(dtx);

                    DataSourceReport.Tables["tbDetail"].DefaultView.Sort = "ngay_ct,so_ct";
                    dtx.DefaultView.Sort = "ngay_ct,so_ct";
                    // The rows are numbered in view order after sorting by date and then number.
                    // Three rows sorted by ngay_ct and so_ct get stt values 1, 2 and 3.
                    for (int i = 0; i < dtx.Rows.Count; i++)
                    {
                        dtx.DefaultView[i]["stt"] = i + 1;
                    }
                    // Accepting the changes keeps the stt assignments from showing as pending row
                    // edits.
                    dtx.AcceptChanges();

                    oBrowse = new LorlaNor.SM.FormBrowse.FormBrowse(SysObj, dtx.DefaultView, GetTableShow(KindReport));
                    // Ctrl+R reloads with the current filter. Ctrl+L reopens the filter window.
                    oBrowse.CTRL_R += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                    oBrowse.CTRL_L += new LorlaNor.SM.FormBrowse.FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? CommandInfo["bar"].ToString() : CommandInfo["bar2"].ToString());
                }
                else
                {
                    // The old table is removed first, because a DataSet cannot hold two tables
                    // with the same name.
                    DataSourceReport.Tables.Remove("tbDetail");
                    // This reuses the command built on the first load, so a reload requires that
                    // first load to have run. Only the filter value is replaced here, and the code
                    // is set per loop pass.
                    cmd.Parameters["@PhFilter"].Value = filter;

                    string[] dsplit = ma_ct.Split(new char[] { ',' });
                    foreach (String dspl in dsplit)
                    {
                        if (dspl.Equals("PXD") || dspl.Equals("PXV") || dspl.Equals("PXE")) continue;
                        cmd.Parameters["@ma_ct"].Value = dspl;
                        DataTable dt = SysObj.ExcuteReader(cmd).Tables[0];
                        if (dtx == null) dtx = dt.Copy(); else dtx = CALMEVIA.CALMEVIA.MergeDataTable(dtx, dt);
                    }
                    dtx.TableName = "tbDetail";

                    // The layout and the sum fields are rebuilt because KindReport may switch to a
                    // different column set.
                    oBrowse.DataGrid.FieldLayouts.Clear();

                    FieldLayout fl = SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindReport), dtx);
                    oBrowse.DataGrid.FieldLayouts.Add(fl);
                    SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, GetTableShow(KindReport));

                    oBrowse.DataGrid.DataSource = dtx.DefaultView;

                    dtx.DefaultView.Sort = "ngay_ct,so_ct";
                    for (int i = 0; i < dtx.Rows.Count; i++)
                    {
                        dtx.DefaultView[i]["stt"] = i + 1;
                    }
                    dtx.AcceptChanges();
                    oBrowse.frmBrw.oBrowse.DataSource = dtx.DefaultView;
                    DataSourceReport.Tables.Add(dtx);

                    DataSourceReport.Tables["tbDetail"].DefaultView.Sort = "ngay_ct,so_ct";
                    // The old summaries are cleared before UpdateSumaryFields so the totals are
                    // not added twice.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();
                    oBrowse.SetActiveRecord();
                }
                if (isFirstLoad)
                {
                    oBrowse.frmBrw.LanguageID = "SOHDCDK_2";
                    // This is modal. When the browse window closes, the application shuts down.
                    oBrowse.ShowDialog();
                    System.Windows.Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// A language of "V" selects the Vbrowse columns, and any other language selects the
        /// Ebrowse columns. Kind 0 passes through EditMaNTFields, and kind 1 is returned as is. Any
        /// other kind returns an empty string.
        /// </summary>
        public static string GetTableShow(int KindReport)
        {
            string value = string.Empty;
            switch (strLan)
            {
                case "V":
                    switch (KindReport)
                    {
                        case 0:
                            value = EditMaNTFields(CommandInfo["Vbrowse1"].ToString());
                            break;
                        case 1:
                            value = CommandInfo["Vbrowse2"].ToString();
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 0:
                            value = EditMaNTFields(CommandInfo["Ebrowse1"].ToString());
                            break;
                        case 1:
                            value = CommandInfo["Ebrowse2"].ToString();
                            break;
                    }
                    break;
            }
            return value;
        }

        /// <summary>
        /// Entries are separated by ';', and the text before the first ':' is the field name. For
        /// ma_nt and t_tt_nt, ":IV" is appended. For example, "ma_nt:80;so_ct:100" becomes
        /// "ma_nt:80:IV;so_ct:100". Empty entries are kept, so a trailing ';' survives the join.
        /// </summary>
        public static string EditMaNTFields(string values)
        {
            var fields = values.Split(';').ToArray();
            fields = fields.Select(x => {
                if (x == "") return x;
                var properties = x.Split(':');
                if (hiddenMaNTFields.Any(a=>a == properties[0]))
                    return x + ":IV";
                else
                    return x;
            }).ToArray();
            return string.Join(";", fields);
        }

        static String[] hiddenMaNTFields = new[] { "ma_nt", "t_tt_nt" };

        static FormLoc _frmLoc;

        static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // The filter, codes and report kind are read from the filter window, which stays alive
            // after its first ShowDialog.
            string value = _frmLoc.GetFilter();
            LoadData(false, _frmLoc.TxtStartDateTime.Value, _frmLoc.TxtEndDateTime.Value, value, _frmLoc.ma_ct_filter, int.Parse(_frmLoc.cbMauBaoCao2.Value.ToString()));
        }

        static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // The filter window is shown again without a modal dialog. Clearing isFirstLoad marks
            // the calls that follow as reloads.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = System.Windows.Visibility.Visible;
            _frmLoc.TxtStartDateTime.Focus();
            // Cancelling Closing and hiding the window instead keeps the same instance alive for
            // later Ctrl+R and Ctrl+L presses.
            _frmLoc.Closing += (ss, ee) => { ee.Cancel = true; _frmLoc.Visibility = System.Windows.Visibility.Hidden; };
        }
    }
}

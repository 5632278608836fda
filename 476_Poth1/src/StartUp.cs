/*
 * Loads command settings and system options, shows a search dialog, and then lists the rows
 * returned by a stored procedure in a read-only grid with group rows inserted. All state lives in
 * static fields. Run fills CommandInfo, the rounding and format options and the search form.
 * CallGridVouchers with isFirstLoad true runs the query, builds the grid, wires its key handlers
 * and stores the command, dates and condition that later calls reuse. F5 opens a per-material
 * detail grid from a second procedure, F7 previews a report, F11 regroups and resorts the rows,
 * and CTRL_R reloads them; GetTableShow and GetTable4DetailShow pick grid layouts from
 * pipe-separated command fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.SqlClient;
using LorlaNor;
using SmReport;
using LorlaNor.SM.FormBrowse;
using SmErrorLib;
using JalroTra;


namespace Poth1
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Created in Run and read again by CTRL_R for the report choices, so Run must have shown
        /// it before any grid handler fires.
        /// </summary>
        static FrmLoc _frmSearch = null;
        private static FormBrowse oBrowse;
        /// <summary>
        /// Set on first load to 1 or 2 from the KReport flag and kept for F5 and F7; -1 until then,
        /// which makes both layout lookups return an empty string.
        /// </summary>
        private static int KindStyleReport = -1;
        private static string KindPrint = "";
        /// <summary>
        /// Kept as the yyyyMMdd text sent on first load, so the F5 detail query uses the same
        /// period as the main list.
        /// </summary>
        private static string StartDate = string.Empty;
        private static string EndDate = string.Empty;
        private static string Condition = string.Empty;

        /// <summary>
        /// Holds one copy of the grid data under the name "tbDetail"; that copy is replaced on
        /// every load and is what F7 previews.
        /// </summary>
        public static System.Data.DataSet DataSourceReport = new DataSet();
        public static DataRow CommandInfo;
        /// <summary>
        /// Filled in Run from the system variables and options and exposed publicly; nothing else
        /// in this class reads it.
        /// </summary>
        public static DateTime M_ngay_ct0;
        public static string M_ma_nt0;
        public static int m_Tinh_dc = 1;

        /// <summary>
        /// Display format options, inserted into the detail grid's summary patterns in F5.
        /// </summary>
        private static string M_IP_SL = string.Empty;
        private static string M_IP_GIA = string.Empty;
        private static string M_IP_GIA_NT = string.Empty;
        private static string M_IP_TIEN = string.Empty;
        private static string M_IP_TIEN_NT = string.Empty;
        /// <summary>
        /// Decimal places used by F5 when it rounds average prices, read in Run from system
        /// variables.
        /// </summary>
        private static int M_ROUND_GIA = 0;
        private static int M_ROUND_GIA_NT = 0;

        /// <summary>
        /// Group catalogue loaded once from dmnhvt by F11 and then cached; it stays null until the
        /// first F11, and the first load passes null to InsertListGroup.
        /// </summary>
        public static System.Data.DataTable DtGroupInfo = null;
        /// <summary>
        /// The grouping options from the last confirmed F11 dialog, passed back into the next
        /// Poth1F10 that F11 creates.
        /// </summary>
        public static System.Data.DataTable GroupSelected = null;

        /// <summary>
        /// Built once on first load with its three parameters; later reloads run this same command
        /// again.
        /// </summary>
        private static SqlCommand cmd;
        private static DataTable tbDetail;
        /// <summary>
        /// Semicolon-separated columns handed as the last argument to every InsertListGroup call in
        /// this class.
        /// </summary>
        private static string SumFields = "so_luong;tien;tien_nt;tien0;tien_nt0;thue;thue_nt;cp;cp_nt;nk;nk_nt";
        public static string TableList = "v_POTH1";
        public override void Run()
        {
            StartupBase.Namespace = "Poth1";
            try
            {
                // CommandInfo supplies the title bars, the procedure names in store_proc, the
                // layout fields and rep_file used by every other method.
                CommandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                M_ngay_ct0 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();

                M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
                M_IP_GIA = SysObj.GetOption("M_IP_GIA").ToString();
                M_IP_GIA_NT = SysObj.GetOption("M_IP_GIA_NT").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                // Convert.ToInt16 throws on non-numeric text; the catch below logs it, and the
                // search form is then never shown.
                M_ROUND_GIA = Convert.ToInt16(SysObj.GetSysVar("M_ROUND_GIA").ToString());
                M_ROUND_GIA_NT = Convert.ToInt16(SysObj.GetSysVar("M_ROUND_GIA_NT").ToString());

                // With no command row for this menu nothing is displayed and Run simply returns.
                if (CommandInfo != null)
                {
                    _frmSearch = new FrmLoc();
                    _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    // Any language code other than exactly "V" uses the second title column, bar2.
                    if (M_LAN != "V")  _frmSearch.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());
                    // Modal, so Run returns only once the search form closes.
                    _frmSearch.ShowDialog();


                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// With isFirstLoad true this builds and shows the grid and blocks until it closes. With
        /// false it reruns the saved command into the existing grid, and SDate, EDate, filter,
        /// KReport, KPrint and loai_pn are not read, so a reload keeps the period and condition of
        /// the first load.
        /// </summary>
        public static void CallGridVouchers(bool isFirstLoad, object SDate, object EDate,
            string filter, bool KReport, string KPrint, string loai_pn)
        {
            try
            {
                if (isFirstLoad)
                {
                    // An empty date value becomes an empty string; otherwise the value is cast to
                    // DateTime and written as eight digits, year first.
                    StartDate = string.IsNullOrEmpty(SDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)SDate);
                    EndDate = string.IsNullOrEmpty(EDate.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)EDate);

                    Condition = filter;
                    cmd = new SqlCommand();
                    // store_proc holds pipe-separated procedure names; part 0 feeds this list and
                    // part 1 feeds the F5 detail, so the field needs at least two parts.
                    cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[0] + " @StartDate , @EndDate , @Condition";
                    cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                    cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                    cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = filter;
                    // Copied so that the grid owns a standalone table that can be renamed and
                    // regrouped.
                    tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tbDetail.TableName = "tbDetail";
                    // KReport true maps to layout set 1 (Vbrowse1 or Ebrowse1), false to set 2
                    // (Vbrowse2 or Ebrowse2).
                    KindStyleReport = KReport ? 1 : 2;
                    KindPrint = KPrint;

                    oBrowse = new FormBrowse(SysObj, tbDetail.DefaultView, GetTableShow(KindStyleReport, KindPrint));
                    

                    // The handlers read the static fields set above, so they are attached only
                    // after tbDetail, cmd and KindStyleReport are filled.
                    oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);

                    oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);

                    oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

                    oBrowse.F11 += new FormBrowse.GridKeyUp_F11(oBrowse_F11);

                    // Makes the grid read-only.
                    oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar"].ToString());
                    if (M_LAN != "V") oBrowse.frmBrw.Title = SysFunc.Cat_Dau(CommandInfo["bar2"].ToString());


                    // The first grouping uses an empty group list and sorts by ma_vt; F11 redoes
                    // this with the user's own groups and sort field.
                    SysFunc.InsertListGroup(tbDetail, DtGroupInfo,"nh_vt", "", "ten_vt;ten_vt2", "ma_vt", SumFields); 
                    

                    // Rows whose ftag column equals "1" get a black color.
                    oBrowse.SetRowColorByTag("ftag", "1", System.Windows.Media.Color.FromRgb(0, 0, 0), true);

                    // DataSet.Tables.Add throws on a duplicate table name, so any earlier
                    // "tbDetail" is removed before the fresh copy goes in.
                    if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");
                    DataSourceReport.Tables.Add(tbDetail.Copy());

                }
                else
                {
                    // The report copy is removed first and replaced only after the new rows are
                    // read and grouped, so the report matches the grid.
                    if (DataSourceReport.Tables.Contains("tbDetail")) DataSourceReport.Tables.Remove("tbDetail");

                    // Reuses the command from first load with its original parameter values.
                    tbDetail = SysObj.ExcuteReader(cmd).Tables[0].Copy();
                    tbDetail.TableName = "tbDetail";
                    oBrowse.frmBrw.oBrowse.DataSource = tbDetail.DefaultView;
                    SysFunc.InsertListGroup(tbDetail, DtGroupInfo, "nh_vt", "","ten_vt;ten_vt2","ma_vt", SumFields); 

                    // The grid's summary definitions are cleared before UpdateSumaryFields runs on
                    // the new data source.
                    oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                    oBrowse.UpdateSumaryFields();

                    DataSourceReport.Tables.Add(tbDetail.Copy());
                }
                if (tbDetail.Rows.Count > 0)
                {
                }
                if (isFirstLoad)
                {
                    ((JalroTra.Form)(oBrowse.frmBrw)).LanguageID = "Poth1Browse";
                    // Modal; the search form is closed only after the browse window closes.
                    oBrowse.ShowDialog();
                    _frmSearch.Close();
                }
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// cbmau_bc equal to "1" turns isPreview off, which would mean layout set 2. Because this
        /// call passes isFirstLoad false, these arguments are not read and the saved command is
        /// simply rerun.
        /// </summary>
        private static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool isPreview = true;
            if (_frmSearch.cbmau_bc.Value.ToString().Equals("1")) isPreview = false;
            CallGridVouchers(false, _frmSearch.TxtStartDateTime.Value, _frmSearch.TxtEndDateTime.Value,
                                    _frmSearch.GetFilter(), isPreview, _frmSearch.cbMauBaoCao.Value.ToString(),
                                    FrmLoc.loai_pn);

        }

        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                
                // Only data records are handled; any other record type, or no selection, returns
                // without opening the detail.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord) return;

                string mavt = string.Empty;
                decimal GiaNT = 0, GiaVND = 0, GiatbNT = 0, GiatbVND = 0;

                mavt = oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim().Replace("'", "''");
                decimal sum_sl = tbDetail.Select("ma_vt = '" + mavt + "'").Sum(p => p.Field<decimal>("so_luong"));
                decimal sum_nt = tbDetail.Select("ma_vt = '" + mavt + "'").Sum(p => p.Field<decimal>("tien_nt"));
                decimal sum_nt0 = tbDetail.Select("ma_vt = '" + mavt + "'").Sum(p => p.Field<decimal>("tien_nt0"));
                decimal sum_vnd = tbDetail.Select("ma_vt = '" + mavt + "'").Sum(p => p.Field<decimal>("tien"));
                decimal sum_vnd0 = tbDetail.Select("ma_vt = '" + mavt + "'").Sum(p => p.Field<decimal>("tien0"));

                if (sum_sl != 0)
                {
                    GiaVND = SysFunc.Round(sum_vnd / sum_sl, M_ROUND_GIA);
                    GiatbVND = SysFunc.Round(sum_vnd0 / sum_sl, M_ROUND_GIA);

                    GiaNT = SysFunc.Round(sum_nt / sum_sl, M_ROUND_GIA_NT);
                    GiatbNT = SysFunc.Round(sum_nt0 / sum_sl, M_ROUND_GIA_NT);
                }


                SqlCommand cmd = new SqlCommand();
                // Runs the second procedure in store_proc for the chosen material with the period
                // and condition saved on first load.
                cmd.CommandText = "Exec " + CommandInfo["store_proc"].ToString().Split('|')[1] + " @mavt, @StartDate , @EndDate , @Condition";
                cmd.Parameters.Add("@mavt", SqlDbType.VarChar).Value = oBrowse.ActiveRecord.Cells["ma_vt"].Value;
                cmd.Parameters.Add("@StartDate", SqlDbType.VarChar).Value = StartDate;
                cmd.Parameters.Add("@EndDate", SqlDbType.VarChar).Value = EndDate;
                cmd.Parameters.Add("@Condition", SqlDbType.NVarChar).Value = Condition;


                // The detail layout comes from parts 3 to 5 of the same browse field that gave the
                // main grid parts 0 to 2.
                FormBrowse oBrowse2 = new FormBrowse(SysObj, SysObj.ExcuteReader(cmd).Tables[0].DefaultView, GetTable4DetailShow(KindStyleReport, KindPrint));
                oBrowse2.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                // Cells[2] is taken by position, so the title depends on the column order of the
                // main grid's layout.
                if (M_LAN == "V") oBrowse2.frmBrw.Title = SysFunc.Cat_Dau("Phát sinh chi tiết của vật tư " + oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells[2].Value.ToString().Trim());
                else oBrowse2.frmBrw.Title = SysFunc.Cat_Dau("Detail of " + oBrowse.ActiveRecord.Cells["ma_vt"].Value.ToString().Trim() + " - " + oBrowse.ActiveRecord.Cells[2].Value.ToString().Trim());


                // Puts a fixed label in the so_ct column of the summary row, in Vietnamese when
                // M_LAN is "V".
                oBrowse2.AddValueSummary(new string[] { "so_ct" }, new string[] { M_LAN == "V" ? "Tổng cộng:" : "Total:" });
                // Format patterns are built from option strings; for instance an option holding
                // "N2" gives "{0:N2}".
                oBrowse2.AddTotalSummary(new string[] { "sl_nhap" }, "{0:" + M_IP_SL + "}", Infragistics.Windows.DataPresenter.SummaryCalculator.Sum);
                oBrowse2.AddTotalSummary(new string[] { "tien_nt"
                                                      , "tien_nt0"
                                                      , "cp_nt"
                                                      , "thue_nt" }, "{0:" + M_IP_TIEN_NT + "}", Infragistics.Windows.DataPresenter.SummaryCalculator.Sum);
                oBrowse2.AddTotalSummary(new string[] { "tien"
                                                      , "cp"
                                                      , "thue"
                                                      , "tien0" }, "{0:" + M_IP_TIEN + "}", Infragistics.Windows.DataPresenter.SummaryCalculator.Sum);

                ((JalroTra.Form)(oBrowse2.frmBrw)).LanguageID = "Poth1Detail";
                oBrowse2.ShowDialog();
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        private static void oBrowse_F7(object sender, EventArgs e)
        {
            // Uses the report file from rep_file with the layout kind and print choice saved on
            // first load.
            ReportManager oReport = new ReportManager(SysObj, CommandInfo["rep_file"].ToString(), KindStyleReport, KindPrint);
            // The grid and DataSourceReport are passed to DSCopyWithFilter before the preview and
            // to ResetFilter after it, so the report reflects the grid's current view.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref DataSourceReport, "tbDetail");
            oReport.Preview(DataSourceReport);
            SysFunc.ResetFilter(ref DataSourceReport, "tbDetail");
        }

        private static void oBrowse_F11(object sender, EventArgs e)
        {
            Poth1F10 f = new Poth1F10(GroupSelected);
            f.DisplayLanguage = M_LAN;
            SysFunc.LoadIcon(f);
            f.Title = SysFunc.Cat_Dau(f.Title);
            try
            {
                // Returns without change unless the dialog is confirmed.
                if (!f.ShowDialog()) return;

                GroupSelected = f.DataOption.Copy();
                System.Data.SqlClient.SqlCommand cmd;
                // The group catalogue is read only on the first confirmed F11 and reused
                // afterwards.
                if (DtGroupInfo == null)
                {
                    cmd = new System.Data.SqlClient.SqlCommand("Select loai_nh, ma_nh, ten_nh, ten_nh2 from dmnhvt");
                    DtGroupInfo = SysObj.ExcuteReader(cmd).Tables[0];
                }

                string groupList = "";
                string sortField = "";
                int group1, group2, group3;
                int sortBy = 0;
                // TryParse leaves 0 for empty or non-numeric text, so such entries are dropped
                // from the group list just like an explicit 0.
                int.TryParse(f.DataOption.Rows[0]["group1"].ToString(), out group1);
                int.TryParse(f.DataOption.Rows[0]["group2"].ToString(), out group2);
                int.TryParse(f.DataOption.Rows[0]["group3"].ToString(), out group3);
                int.TryParse(f.DataOption.Rows[0]["sortby"].ToString(), out sortBy);

                // Nonzero group values are joined with ";" in group1, group2, group3 order; group1
                // "2", group2 "0" and group3 "1" give "2;1".
                if (group1 != 0) groupList = groupList + (groupList == "" ? "" : ";") + f.DataOption.Rows[0]["group1"].ToString();
                if (group2 != 0) groupList = groupList + (groupList == "" ? "" : ";") + f.DataOption.Rows[0]["group2"].ToString();
                if (group3 != 0) groupList = groupList + (groupList == "" ? "" : ";") + f.DataOption.Rows[0]["group3"].ToString();

                // 0 sorts by the name column matching the language, 1 by ma_vt; any other value
                // leaves sortField empty.
                switch (sortBy)
                {
                    case 0:
                        sortField = M_LAN == "V" ? "ten_vt" : "ten_vt2";
                        break;
                    case 1:
                        sortField = "ma_vt";
                        break;
                }

                // Regroups the grid's tbDetail in place; the DataSourceReport copy is not touched
                // here.
                LorlaNor.SysFunc.InsertListGroup(tbDetail, DtGroupInfo, "nh_vt", groupList, "ten_vt;ten_vt2", sortField, SumFields); 
            }
            catch (Exception ex)
            {
                ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Picks the main grid layout from a pipe-separated command field chosen by language
        /// (Vbrowse for V, case-insensitive, Ebrowse otherwise) and KindReport. KindPrint "1", "2"
        /// or "3" selects part 0, 1 or 2; English with KindReport 2 and KindPrint "3" gives part 2
        /// of Ebrowse2. Any other KindReport or KindPrint returns an empty string, and the chosen
        /// field needs at least three parts.
        /// </summary>
        public static string GetTableShow(int KindReport, string KindPrint)
        {
            string ResultTable = string.Empty;
            string[] show;

            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            show = CommandInfo["Vbrowse1"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case "1":
                                    ResultTable = show[0];
                                    break;
                                case "2":
                                    ResultTable = show[1];
                                    break;
                                case "3":
                                    ResultTable = show[2];
                                    break;
                            }
                            break;
                        case 2:
                            show = CommandInfo["Vbrowse2"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case "1":
                                    ResultTable = show[0];
                                    break;
                                case "2":
                                    ResultTable = show[1];
                                    break;
                                case "3":
                                    ResultTable = show[2];
                                    break;
                            }
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            show = CommandInfo["Ebrowse1"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case "1":
                                    ResultTable = show[0];
                                    break;
                                case "2":
                                    ResultTable = show[1];
                                    break;
                                case "3":
                                    ResultTable = show[2];
                                    break;
                            }
                            break;
                        case 2:
                            show = CommandInfo["Ebrowse2"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case "1":
                                    ResultTable = show[0];
                                    break;
                                case "2":
                                    ResultTable = show[1];
                                    break;
                                case "3":
                                    ResultTable = show[2];
                                    break;
                            }
                            break;
                    }
                    break;
            }


            return ResultTable;
        }


        /// <summary>
        /// Mirrors GetTableShow for the F5 detail grid but reads parts 3, 4 and 5, so the browse
        /// fields need six parts: English with KindReport 1 and KindPrint "2" gives part 4 of
        /// Ebrowse1. Unmatched KindReport or KindPrint values return an empty string.
        /// </summary>
        public static string GetTable4DetailShow(int KindReport, string KindPrint)
        {
            string ResultTable = string.Empty;
            string[] show;

            switch (M_LAN.ToUpper())
            {
                case "V":
                    switch (KindReport)
                    {
                        case 1:
                            show = CommandInfo["Vbrowse1"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case "1":
                                    ResultTable = show[3];
                                    break;
                                case "2":
                                    ResultTable = show[4];
                                    break;
                                case "3":
                                    ResultTable = show[5];
                                    break;
                            }
                            break;
                        case 2:
                            show = CommandInfo["Vbrowse2"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case "1":
                                    ResultTable = show[3];
                                    break;
                                case "2":
                                    ResultTable = show[4];
                                    break;
                                case "3":
                                    ResultTable = show[5];
                                    break;
                            }
                            break;
                    }
                    break;
                default:
                    switch (KindReport)
                    {
                        case 1:
                            show = CommandInfo["Ebrowse1"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case "1":
                                    ResultTable = show[3];
                                    break;
                                case "2":
                                    ResultTable = show[4];
                                    break;
                                case "3":
                                    ResultTable = show[5];
                                    break;
                            }
                            break;
                        case 2:
                            show = CommandInfo["Ebrowse2"].ToString().Split('|');
                            switch (KindPrint)
                            {
                                case "1":
                                    ResultTable = show[3];
                                    break;
                                case "2":
                                    ResultTable = show[4];
                                    break;
                                case "3":
                                    ResultTable = show[5];
                                    break;
                            }
                            break;
                    }
                    break;
            }


            return ResultTable;
        }


        /// <summary>
        /// Counts rows of dmdvcs with a non-null ma_dvcs, because SQL COUNT on a column skips
        /// nulls.
        /// </summary>
        public static int GetCountDVCS()
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandType = System.Data.CommandType.Text;
            cmd.CommandText = "Select count(ma_dvcs) From dmdvcs";
            // The scalar is parsed through its text, so a non-integer result throws here.
            int iso_count = int.Parse(SysObj.ExcuteScalar(cmd).ToString());
            return iso_count;
        }
    }
}

/*
 * Runs a report of contracts and their lines. Run reads system options and the menu's command row,
 * then opens a filter dialog. CallGridReport runs the command's stored procedure with four date
 * bounds, a condition, a filter and ps_ck, and shows the detail table in a browse grid, with
 * totals taken from the first result table. The grid's keys call back into the class: F5 opens a
 * per-line detail grid, F7 previews a printed report built from dsReport, and Ctrl+R reruns the
 * query. All state lives in static fields, so a call to CallGridReport with isFirstLoad true must
 * build cmd and oBrowse before the reload path or any key handler runs.
 */
using JalroTra;
using System;
using System.Data;
using System.Windows;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.DataPresenter;
using LorlaNor;
using LorlaNor.SM.FormBrowse;
using System.Data.SqlClient;
using System.ComponentModel;
using Infragistics.Windows.Controls;
namespace COHDTH42
{
    class StartUp : StartupBase
    {
        /// <summary>
        /// Holds the last result set: table 0 renamed tbtong (the totals row), table 1 renamed
        /// tbDetail, and a one-row tableInfo appended by CreateTableInfo. F7 passes this DataSet to
        /// the report preview.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        /// <summary>
        /// These four display strings start as a blank dash mask, and CreateTableInfo reads them
        /// each time it builds the header row.
        /// </summary>
        public static string hdTuNgay_ = "  -  -  ";
        public static string hdDenNgay_ = "  -  -  ";
        public static string ctTuNgay_ = "  -  -  ";
        public static string ctDenNgay_ = "  -  -  ";
        public static string tableList = "v_COHDTH42";
        /// <summary>
        /// Shared by every load: parameters are added only on the first load, and a reload
        /// re-executes this same command with the parameter values set then.
        /// </summary>
        static SqlCommand cmd = new SqlCommand();

        public static FormBrowse oBrowse;
        public static FormBrowse oBrowse_ct;
        public static FrmLoc _frmLoc = null;
        public static DataRow commandInfo = null;
        /// <summary>
        /// Holds 1 or 2 once a first load has run; it stays -1 before that. fieldShow and the
        /// totals branch both read it.
        /// </summary>
        public static int kindStyleReport = -1;
        public static string g_strCondition = string.Empty;
        public static string g_strFilter = string.Empty;

        public static DateTime M_NGAY_KY1, M_NGAY_CT1;
        public static string M_MA_DVCS, M_IP_TIEN, M_IP_TIEN_NT, M_IP_SL, M_ma_nt0;
        /// <summary>
        /// Holds the last arguments given to CallGridReport, so that F5 and Ctrl+R can reuse them
        /// without asking the filter dialog again.
        /// </summary>
        public static object g_hdTuNg = null, g_hdDenNg = null, g_ctTuNg = null, g_ctDenNg = null;
        public static int g_ps_ck = 1;
        public override void Run()
        {
            Namespace = "COHDTH42";
            try
            {

                // Any failure here, such as a missing option, a non-DateTime system variable or an
                // empty unit table, is caught below and logged, and then no dialog opens.
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                M_NGAY_CT1 = (DateTime)SysObj.GetSysVar("M_NGAY_CT1");
                // Reads the first column of the first row of the unit table.
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0][0].ToString();


                // When no command row is found, nothing is shown and Run returns quietly.
                commandInfo = SysFunc.GetCommandInfo(SysObj, Menu_Id);
                //set form  title
                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    _frmLoc.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }
        public static void CallGridReport(bool isFirstLoad
           , object hdTuNg, object hdDenNg, object ctTuNg, object ctDenNg, string strCondition, string strFilter, bool kindReport, int ps_ck)
        {
            // The arguments are stored before any query runs, so the key handlers see the latest
            // values even on a reload.
            g_hdTuNg = hdTuNg; g_hdDenNg = hdDenNg; g_ctTuNg = ctTuNg; g_ctDenNg = ctDenNg;
            g_strCondition = strCondition; g_strFilter = strFilter; g_ps_ck = ps_ck;
            DataTable tbTotal = new DataTable();

            if (isFirstLoad)
            {

                // The procedure name comes from the command row, and the arguments are positional.
                // The second is named @dhDenNg, and that name must match the parameter added for
                // it below.
                cmd.CommandText = "Exec " + commandInfo["store_proc"] +
                     " @hdTuNg, @dhDenNg, @ctTuNg, @ctDenNg, @condition, @filter, @ps_ck"
                     ;



                // An object whose ToString is empty is sent as ""; otherwise it is cast to
                // DateTime and formatted, so 5 March 2024 becomes "20240305". A null argument
                // throws on ToString, and a non-DateTime non-empty value throws on the cast.
                // Neither is caught in this method.
                cmd.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(hdTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)hdTuNg);
                cmd.Parameters.Add("@dhDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(hdDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)hdDenNg);
                cmd.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctTuNg);
                cmd.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ctDenNg);
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;
                cmd.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = strFilter;
                cmd.Parameters.Add("@ps_ck", SqlDbType.Int).Value = ps_ck;
                dsReport = SysObj.ExcuteReader(cmd);
                // The grid binds to this copy, while dsReport keeps table 1 as tbDetail for
                // printing. The copy is taken before the rename, and a
                // table already in one DataSet cannot be bound into another, so the copy is
                // needed.
                tbTotal = dsReport.Tables[1].Copy();
                // F7's filter copy and reset both look up the detail table by the name tbDetail.
                dsReport.Tables[0].TableName = "tbtong";
                dsReport.Tables[1].TableName = "tbDetail";
                tbTotal.TableName = "tbDetail";
                // The appended tableInfo supplies the date-range headers for the printed report.
                dsReport.Tables.Add(CreateTableInfo().Copy());

                kindStyleReport = kindReport ? 1 : 2;
                // The grid's column list comes from fieldShow with isDetail 0, meaning the
                // main-grid half of the command row's browse string.
                oBrowse = new FormBrowse(SysObj, tbTotal.DefaultView
               , fieldShow(kindStyleReport, 0));
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);

                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse.frmBrw.Title = SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString()
                    : commandInfo["bar2"].ToString());

                // Rows whose ftag column equals "1" get a distinct row colour.
                oBrowse.SetRowColorByTag("ftag", "1");
                
            }
            else
            {
                // On a reload, kindStyleReport keeps its first-load value, so the columns and the
                // totals branch below stay as first chosen. The summary definitions are cleared
                // before UpdateSumaryFields, and AddValueSummary below sets them again.
                dsReport.Tables.Clear();
                dsReport = SysObj.ExcuteReader(cmd);
                tbTotal = dsReport.Tables[1].Copy();
                dsReport.Tables[1].TableName = "tbDetail";
                dsReport.Tables[0].TableName = "tbtong";
                tbTotal.TableName = "tbDetail";

                dsReport.Tables.Add(CreateTableInfo().Copy());
                oBrowse.frmBrw.oBrowse.DataSource = tbTotal.DefaultView;
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
            }

            string lblTong_ = "Tổng cộng:";
            if (M_LAN.Equals("E")) lblTong_ = "Total:";
            // The label goes under ma_vt and each total is read from row 0 of tbtong. An empty
            // totals table throws IndexOutOfRangeException here. Quantities use the M_IP_SL mask
            // and amounts use M_IP_TIEN.
            if (kindStyleReport == 1)
            {
                oBrowse.AddValueSummary(new string[] { "ma_vt", "sl_xuat", "tien", "sl_cl", "sl_kh", "tien_kh", "tien_cl" },
                                    new string[] { lblTong_, DecimalTryParse(dsReport.Tables[0].Rows[0]["sl_xuat"]).ToString(M_IP_SL), 
                                                      DecimalTryParse( dsReport.Tables[0].Rows[0]["tien"]).ToString(M_IP_TIEN), 
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["sl_cl"]).ToString(M_IP_SL), 
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["sl_kh"]).ToString(M_IP_SL), 
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["tien_kh"]).ToString(M_IP_TIEN),  
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["tien_cl"]).ToString(M_IP_TIEN) });
            }
            else
            {

                // Style 2 adds foreign-currency columns, formatted with M_IP_TIEN_NT, in front of
                // the base-currency amounts.
                oBrowse.AddValueSummary(new string[] { "ma_vt", "sl_xuat", "tien_nt", "sl_cl", "sl_kh", "tien_kh_nt", "tien_cl_nt","tien","tien_kh","tien_cl" },
                                    new string[] { lblTong_,  DecimalTryParse(dsReport.Tables[0].Rows[0]["sl_xuat"]).ToString(M_IP_SL), 
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["tien_nt"]).ToString(M_IP_TIEN_NT), 
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["sl_cl"]).ToString(M_IP_SL), 
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["sl_kh"]).ToString(M_IP_SL), 
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["tien_kh_nt"]).ToString(M_IP_TIEN_NT),  
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["tien_cl_nt"]).ToString(M_IP_TIEN_NT),
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["tien"]).ToString(M_IP_TIEN), 
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["tien_kh"]).ToString(M_IP_TIEN),
                                                      DecimalTryParse(dsReport.Tables[0].Rows[0]["tien_cl"]).ToString(M_IP_TIEN) });
            }
            // Only the first load opens the grid. ShowDialog blocks until the grid closes, and the
            // filter dialog is closed after that. A reload just refreshes the grid that is already
            // open.
            if (isFirstLoad)
            {
                oBrowse.frmBrw.LanguageID = "COHDTH42_1";
                oBrowse.ShowDialog();
                _frmLoc.Close();
            }
        }
        private static void oBrowse_F5(Object sender, EventArgs e)
        {
            try
            {
                // Group and summary records are ignored, since only data records carry so_ct and a
                // bound row.
                if (oBrowse.ActiveRecord == null || oBrowse.ActiveRecord.RecordType != RecordType.DataRecord) return;
                string ma_hd = string.Empty, ma_vt = "", so_ct = string.Empty;
                DataRecord recordRV = oBrowse.frmBrw.oBrowse.ActiveRecord as DataRecord;
                if (recordRV == null) return;
                if (recordRV != null)
                {
                    // An empty so_ct marks a contract line. Its ma_hd and ma_vt are taken from
                    // the data row bound to the record, whatever the grid's sort or filter.
                    // Otherwise so_ct is used as the contract number and
                    // ma_vt stays empty.
                    if (string.IsNullOrEmpty(recordRV.Cells["so_ct"].Value.ToString().Trim()))
                    {
                        DataRowView drv = (DataRowView)recordRV.DataItem;
                        ma_hd = drv.Row["ma_hd"].ToString().Trim();
                        ma_vt = drv.Row["ma_vt"].ToString().Trim();
                    }
                    else
                    {
                        ma_hd = recordRV.Cells["so_ct"].Value.ToString().Trim();
                    }
                }

                // Runs the fixed procedure COHDTH42_detail with the chosen contract and item plus
                // the saved dates, condition and filter. Unlike the main query, it gets no ps_ck.
                DataSet dssum = new DataSet();


                SqlCommand cmdsum = new SqlCommand();


                cmdsum.CommandText = "Exec COHDTH42_detail " +
                     " @ma_hd, @ma_vt,@hdTuNg, @dhDenNg, @ctTuNg, @ctDenNg,  @condition, @filter";
                cmdsum.Parameters.Add("@ma_hd", SqlDbType.VarChar).Value = ma_hd;
                cmdsum.Parameters.Add("@ma_vt", SqlDbType.VarChar).Value = ma_vt;
                cmdsum.Parameters.Add("@hdTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(g_hdTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_hdTuNg);
                cmdsum.Parameters.Add("@dhDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(g_hdDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_hdDenNg);
                cmdsum.Parameters.Add("@ctTuNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(g_ctTuNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_ctTuNg);
                cmdsum.Parameters.Add("@ctDenNg", SqlDbType.VarChar).Value = string.IsNullOrEmpty(g_ctDenNg.ToString()) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_ctDenNg);

                cmdsum.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = g_strCondition;
                cmdsum.Parameters.Add("@filter", SqlDbType.VarChar, 4000).Value = g_strFilter;
                dssum = SysObj.ExcuteReader(cmdsum);
                // Table 1 of the detail result is shown, using the detail half of the browse
                // string (isDetail 1).
                oBrowse_ct = new FormBrowse(SysObj, dssum.Tables[1].DefaultView
                    , fieldShow(kindStyleReport, 1));

                oBrowse_ct.frmBrw.oBrowse.FieldSettings.AllowEdit = false;
                oBrowse_ct.frmBrw.Title = (M_LAN.Equals("V") ? "Chi tiet thuc hien don hang: " : "Detailed performance of the contract: ") + ma_hd;
                oBrowse_ct.frmBrw.LanguageID = "COHDTH42_2";
                oBrowse_ct.ShowDialog();

            }
            catch (Exception er)
            {
                SmErrorLib.ErrorLog.CatchMessage(er);
            }
        }

        /// <summary>
        /// Returns 0 for null, DBNull (whose ToString is ""), or any text that decimal.TryParse
        /// rejects under the current culture. So a bad value shows as a zero total and raises no
        /// error.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal decParse = 0;
            if (value != null) decimal.TryParse(value.ToString(), out decParse);
            return decParse;
        }
        public static void oBrowse_Esc(Object sender, EventArgs e)
        {
        }
        public static void oBrowse_F7(object sender, EventArgs e)
        {

            // The report file comes from the command row, and the style number is passed on so the
            // report can choose its layout.
            SmReport.ReportManager rviewer = new SmReport.ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport);
            // DSCopyWithFilter is given the grid and the tbDetail table before the preview, and
            // ResetFilter is called on the same table after it. So each preview starts from the
            // state ResetFilter leaves.
            SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            rviewer.Preview(dsReport);
            SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            // The style checkbox on the filter dialog decides the report kind. bool.Parse accepts
            // only "True" or "False" in any case, and it throws FormatException, uncaught here,
            // for anything else.
            bool kindReport = true;
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }

            CallGridReport(false, g_hdTuNg, g_hdDenNg, g_ctTuNg, g_ctDenNg, g_strCondition, g_strFilter, kindReport, g_ps_ck);
        }
        /// <summary>
        /// Chooses the column list from the command row. A uppercased language option of "V" reads
        /// the V-prefixed columns, and anything else reads the E-prefixed ones. Kind 1 uses browse1
        /// and kind 2 uses browse2, and each holds a "grid|detail" pair split on '|'. For example,
        /// "a,b|c,d" gives "a,b" for isDetail 0 and "c,d" for any other value. A string with no '|'
        /// throws when the detail half is asked for. Any kind other than 1 or 2 returns an empty
        /// string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string fieldResult = string.Empty;
            string[] fieldList = new string[2];
            // This local value hides the inherited M_LAN and is read fresh from the options on
            // each call.
            string M_LAN = SysObj.GetOption("M_LAN").ToString().ToUpper();
            switch (M_LAN)
            {
                case "V":
                    switch (kindReport)
                    {
                        case 1://line
                            fieldList = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldResult = fieldList[0];
                            }
                            else
                            {
                                fieldResult = fieldList[1];
                            }
                            break;
                        case 2://tan suat
                            fieldList = commandInfo["Vbrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldResult = fieldList[0];
                            }
                            else
                            {
                                fieldResult = fieldList[1];
                            }
                            break;
                    }
                    break;
                default://English Version
                    switch (kindReport)
                    {
                        case 1://line
                            fieldList = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldResult = fieldList[0];
                            }
                            else
                            {
                                fieldResult = fieldList[1];
                            }
                            break;
                        case 2://tan suat
                            fieldList = commandInfo["Ebrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                fieldResult = fieldList[0];
                            }
                            else
                            {
                                fieldResult = fieldList[1];
                            }
                            break;
                    }
                    break;
            }

            return fieldResult;
        }

        /// <summary>
        /// Builds a one-row table whose four string columns carry the Vietnamese and English
        /// date-range headers as column defaults. NewRow fills each field from those defaults, so
        /// the one added row holds the header text built from the four date strings at call time.
        /// </summary>
        public static DataTable CreateTableInfo()
        {

            DataTable _tableInfo = new DataTable();
            _tableInfo.TableName = "tableInfo";
            string hdNgDenNg = "ĐƠN HÀNG TỪ NGÀY: " + hdTuNgay_ + " ĐẾN NGÀY: " + hdDenNgay_;
            string ctNgDenNg = "PHÁT SINH TỪ NGÀY: " + ctTuNgay_ + " ĐẾN NGÀY: " + ctDenNgay_;
            string hdNgDenNg_Eng = " CONTRACT DATE: " + hdTuNgay_ + " TO DATE: " + hdDenNgay_;
            string ctNgDenNg_Eng = " ARISING FROM: " + ctTuNgay_ + " TO DATE: " + ctDenNgay_;
            DataColumn _colInfo = new DataColumn("hdNgDenNg", typeof(string));
            _colInfo.DefaultValue = hdNgDenNg;
            _tableInfo.Columns.Add(_colInfo);
            _colInfo = new DataColumn("ctNgDenNg", typeof(string));
            _colInfo.DefaultValue = ctNgDenNg;
            _tableInfo.Columns.Add(_colInfo);
            _colInfo = new DataColumn("hdNgDenNg_Eng", typeof(string));
            _colInfo.DefaultValue = hdNgDenNg_Eng;
            _tableInfo.Columns.Add(_colInfo);
            _colInfo = new DataColumn("ctNgDenNg_Eng", typeof(string));
            _colInfo.DefaultValue = ctNgDenNg_Eng;
            _tableInfo.Columns.Add(_colInfo);

            // The row must be added, because without it the report would find no header values in
            // tableInfo.
            DataRow dtrInfo = _tableInfo.NewRow();
            _tableInfo.Rows.Add(dtrInfo);
            return _tableInfo;
        }

    }
}

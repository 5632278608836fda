/*
 * Drives a two-period account report. Run reads system options and the menu's command row, takes
 * the account and NoCo from that row's parameter, and shows the filter form FrmLoc. CallGridReport
 * gets the dates and condition and runs the first stored procedure named in store_proc. It keeps
 * the result plus a one-row title table in dsReport, then either opens a new grid or rebuilds the
 * one already open. Static fields keep the last dates, condition and report kind so the grid
 * handlers can reuse them: F5 runs the second procedure for the selected account, F7 previews the
 * report, CTRL_R refreshes and CTRL_L shows the filter form again. fieldShow picks the grid's
 * column layout string by language, report kind and NoCo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Data.SqlClient;

using Infragistics.Windows.DataPresenter;
using JalroTra;
using LorlaNor.SM.FormBrowse;

namespace APCD2SS
{
    internal class StartUp : StartupBase
    {
        /// <summary>
        /// Main grid: created on the first load and reused, with its layout rebuilt, on each later
        /// refresh.
        /// </summary>
        public static FormBrowse oBrowse;
        public static FrmLoc _frmLoc;
        /// <summary>
        /// Set to true only after the main grid dialog returns; the Closing handler added in
        /// oBrowse_CTRL_L lets the filter form really close only when this is true.
        /// </summary>
        private static bool browseClosed;
        /// <summary>
        /// Command row for Menu_Id; this class reads its parameter, bar/bar2, store_proc (two
        /// procedure names split by '|'), rep_file and Vbrowse1/2, Ebrowse1/2 fields.
        /// </summary>
        public static DataRow commandInfo;
        public static DateTime M_NGAY_KY1;
        /// <summary>
        /// Holds tbDetail plus tableInfo after each load; oBrowse_F7 previews from it.
        /// </summary>
        public static DataSet dsReport = new DataSet();
        public static string tableList = "v_ct00";
        /// <summary>
        /// Shared command: CommandText is set only on the first load, and later refreshes clear and
        /// re-add its parameters.
        /// </summary>
        private static SqlCommand cmd = new SqlCommand();
        /// <summary>
        /// 1 or 2 once CallGridReport has run (true maps to 1), -1 before; selects the
        /// Vbrowse1/Ebrowse1 or Vbrowse2/Ebrowse2 layouts and is passed to the report manager.
        /// </summary>
        public static int kindStyleReport = -1;
        private static FormBrowse oBrowse_detail;
        public static int NoCo = 2;
        /// <summary>
        /// Period titles written by CreateTableInfo; they replace the ps_replace1/ps_replace2
        /// placeholders in the layout string.
        /// </summary>
        public static string title_ky1 = "", title_ky2 = "";
        public static string Tk = "511", M_IP_TIEN, M_IP_SL, M_IP_TIEN_NT, M_MA_DVCS, M_ma_nt0;

        public override void Run()
        {
            Namespace = GetType().Namespace;
            try
            {
                M_ma_nt0 = SysObj.GetOption("M_MA_NT0").ToString();
                M_MA_DVCS = SysObj.DmdvcsInfo.Rows[0][0].ToString();
                M_IP_TIEN = SysObj.GetOption("M_IP_TIEN").ToString();
                M_IP_SL = SysObj.GetOption("M_IP_SL").ToString();
                M_IP_TIEN_NT = SysObj.GetOption("M_IP_TIEN_NT").ToString();
                M_NGAY_KY1 = (DateTime)SysObj.GetSysVar("M_NGAY_KY1");
                commandInfo = LorlaNor.SysFunc.GetCommandInfo(SysObj, Menu_Id);
                
                // The parameter is split on ';', e.g. "131;1" gives Tk = "131" and NoCo = 1; an
                // empty parameter yields one empty element, so Tk becomes "". A non-numeric second
                // field makes int.Parse throw, which the catch below logs.
                string[] arrTemp = commandInfo["parameter"].ToString().Split(';');
                if (arrTemp.Length > 0) { Tk = arrTemp[0]; }
                if (arrTemp.Length > 1) { NoCo = int.Parse(arrTemp[1]); }

                if (commandInfo != null)
                {
                    _frmLoc = new FrmLoc();
                    browseClosed = false;
                
                    // Vietnamese ("V") uses the bar caption and any other language uses bar2.
                    _frmLoc.Title = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());
                    // Blocks until the filter form closes; CallGridReport closes it after the
                    // first grid dialog returns.
                    _frmLoc.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);                
            }
        }

        /// <summary>
        /// Last values given to CallGridReport, reused by oBrowse_F5 for the detail query and by
        /// oBrowse_CTRL_R to refresh.
        /// </summary>
        public static string g_strCondition = string.Empty;
        public static DateTime g_ngay11, g_ngay12, g_ngay21, g_ngay22;
         
        /// <summary>
        /// isFirstLoad true builds and shows a new grid; false rebinds the existing oBrowse. Each
        /// date object must be a boxed DateTime, or the casts below throw InvalidCastException.
        /// </summary>
        public static void CallGridReport(bool isFirstLoad, object ngay11, object ngay12, object ngay21, object ngay22, string strCondition, bool kindReport)
        {
            // A default DateTime marks a date as not given: such a date is sent as an empty
            // string, and any other date as eight digits in yyyyMMdd form.
            DateTime tempDT = new DateTime();
            g_ngay11 = (DateTime)ngay11;
            g_ngay12 = (DateTime)ngay12;
            g_ngay21 = (DateTime)ngay21;
            g_ngay22 = (DateTime)ngay22;
            g_strCondition = strCondition;
            kindStyleReport = (kindReport == true ? 1 : 2);
            if (isFirstLoad == true)
            {

                
                // Uses the name before the '|' in store_proc; the five parameters below are bound
                // by name to this call.
                cmd.CommandText = "Exec " + commandInfo["store_proc"].ToString().Split('|')[0] + " @ngay11, @ngay12, @ngay21, @ngay22, @condition";

                cmd.Parameters.Add("@ngay11", SqlDbType.VarChar).Value = ngay11.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay11);
                cmd.Parameters.Add("@ngay12", SqlDbType.VarChar).Value = ngay12.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay12);
                cmd.Parameters.Add("@ngay21", SqlDbType.VarChar).Value = ngay21.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay21);
                cmd.Parameters.Add("@ngay22", SqlDbType.VarChar).Value = ngay22.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay22);
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;

                dsReport = SysObj.ExcuteReader(cmd);
                // The grid gets a copy of the first result table, while dsReport keeps the
                // original under the same name tbDetail, which F7 filters and previews.
                DataTable dtReport = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbDetail";

                dtReport.TableName = "tbDetail";

                // CreateTableInfo also sets title_ky1/title_ky2, so it must run before the
                // placeholder replacement two lines down.
                dsReport.Tables.Add(CreateTableInfo(ngay11, ngay12, ngay21, ngay22).Copy());
                
                string fsField = fieldShow(kindStyleReport, NoCo);
                fsField = fsField.Replace("ps_replace1", title_ky1).Replace("ps_replace2", title_ky2);
                oBrowse = new FormBrowse(SysObj, dtReport.DefaultView, fsField);

                // The key handlers are attached once, only on the first load, because later
                // refreshes reuse this grid.
                oBrowse.F7 += new FormBrowse.GridKeyUp_F7(oBrowse_F7);
                oBrowse.F5 += new FormBrowse.GridKeyUp_F5(oBrowse_F5);
                 
                oBrowse.CTRL_R += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_R);
                
                oBrowse.CTRL_L += new FormBrowse.GridKeyUp_CTRL_R(oBrowse_CTRL_L);

                // The result grid is read-only.
                oBrowse.frmBrw.oBrowse.FieldSettings.AllowEdit   = false;
                
                oBrowse.frmBrw.Title    = LorlaNor.SysFunc.Cat_Dau(M_LAN.Equals("V") ? commandInfo["bar"].ToString() : commandInfo["bar2"].ToString());

            }
            else
            {

                // The same command object is reused, so the earlier parameters are removed before
                // the same five are added again; CommandText still holds the first load's
                // procedure.
                cmd.Parameters.Clear();
                cmd.Parameters.Add("@ngay11", SqlDbType.VarChar).Value = ngay11.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay11);
                cmd.Parameters.Add("@ngay12", SqlDbType.VarChar).Value = ngay12.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay12);
                cmd.Parameters.Add("@ngay21", SqlDbType.VarChar).Value = ngay21.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay21);
                cmd.Parameters.Add("@ngay22", SqlDbType.VarChar).Value = ngay22.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)ngay22);
                cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = strCondition;
                
                // The old tables are cleared before dsReport is replaced with the new result.
                dsReport.Tables.Clear();
                dsReport = SysObj.ExcuteReader(cmd);
                DataTable dtReport = dsReport.Tables[0].Copy();
                dsReport.Tables[0].TableName = "tbDetail";

                dtReport.TableName = "tbDetail";

                dsReport.Tables.Add(CreateTableInfo(ngay11, ngay12, ngay21, ngay22).Copy());
                                
                string fsField = fieldShow(kindStyleReport, NoCo);
                fsField = fsField.Replace("ps_replace1", title_ky1).Replace("ps_replace2", title_ky2);

                // The layout is rebuilt from the new layout string and table because the period
                // titles in the column headers change with the dates; old sort fields and layouts
                // are cleared first.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SortedFields.Clear();
                oBrowse.DataGrid.FieldLayouts.Clear();
                FieldLayout fl = LorlaNor.SysFunc.CreateFieldLayout(SysObj, oBrowse.DataGrid as BasicGridView, fsField, dtReport);
                oBrowse.DataGrid.FieldLayouts.Add(fl);
                LorlaNor.SysFunc.CreateSumFieldList(SysObj, oBrowse.DataGrid as BasicGridView, fsField);

                // Rebinding to the new copy replaces the grid's rows.
                oBrowse.DataGrid.DataSource = dtReport.DefaultView;

                // Summary definitions are cleared and recomputed for the new data, the active
                // record is reset and the edit button is disabled.
                oBrowse.frmBrw.oBrowse.FieldLayouts[0].SummaryDefinitions.Clear();
                oBrowse.UpdateSumaryFields();
                oBrowse.SetActiveRecord();
                ((Button)oBrowse.frmBrw.ToolBar.FindName("btnEdit")).IsEnabled = false;

            }
            // ShowDialog blocks until the user closes the grid; browseClosed is set before
            // _frmLoc.Close so a Closing handler added by CTRL_L lets the form close instead of
            // hiding it.
            if (isFirstLoad == true)
            {
                oBrowse.frmBrw.LanguageID = "APCD2SS_1";
                oBrowse.ShowDialog();
                browseClosed = true;
                _frmLoc.Close();
            }
        }

        /// <summary>
        /// Drill-down for the selected row: reads tk and the account name (ten_tk for Vietnamese,
        /// ten_tk2 otherwise), then opens a second read-only grid from the procedure after the '|'
        /// in store_proc.
        /// </summary>
        private static void oBrowse_F5(object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // Returns silently when no record is active or the active record is not a data
                    // row, such as a summary or group row.
                    if (oBrowse.ActiveRecord == null)
                        return;
                    if (oBrowse.ActiveRecord.RecordType != Infragistics.Windows.DataPresenter.RecordType.DataRecord)
                        return;

                    // This local Tk shadows the static Tk read from the command parameter.
                    string Tk = string.Empty, ten_Tk = string.Empty;
                    Infragistics.Windows.DataPresenter.DataRecord dataRecord = oBrowse.frmBrw.oBrowse.ActiveRecord as Infragistics.Windows.DataPresenter.DataRecord;

                    if (dataRecord == null) return;
                    if (dataRecord != null)
                    {
                        Tk = dataRecord.Cells["tk"].Value.ToString().Trim();
                        ten_Tk = M_LAN.Equals("V") ? dataRecord.Cells["ten_tk"].Value.ToString().Trim() : dataRecord.Cells["ten_tk2"].Value.ToString().Trim();
                    }
                    DateTime tempDT = new DateTime();
                    DataSet dsRport_detail = new DataSet();
                    SqlCommand cmd = new SqlCommand();
                    // Runs with the dates and condition stored by the last CallGridReport, plus
                    // the account and NoCo; @No_co is a one-character parameter, so NoCo 2 is sent
                    // as "2".
                    cmd.CommandText = "Exec " + commandInfo["store_proc"].ToString().Split('|')[1] +" @ngay11, @ngay12, @ngay21, @ngay22, @Tk, @condition, @No_co";
 
                    cmd.Parameters.Add("@ngay11", SqlDbType.VarChar).Value = g_ngay11.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_ngay11);
                    cmd.Parameters.Add("@ngay12", SqlDbType.VarChar).Value = g_ngay12.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_ngay12);
                    cmd.Parameters.Add("@ngay21", SqlDbType.VarChar).Value = g_ngay21.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_ngay21);
                    cmd.Parameters.Add("@ngay22", SqlDbType.VarChar).Value = g_ngay22.Equals(tempDT) ? "" : string.Format("{0:yyyyMMdd}", (DateTime)g_ngay22);
                    cmd.Parameters.Add("@Tk", SqlDbType.VarChar, 4000).Value = Tk;
                    cmd.Parameters.Add("@condition", SqlDbType.VarChar, 4000).Value = g_strCondition;
                    cmd.Parameters.Add("@No_co", SqlDbType.Char, 1).Value = NoCo;

                    dsRport_detail = SysObj.ExcuteReader(cmd);
                    // isDetail 0 makes fieldShow return element 2 or 3 of the layout list,
                    // depending on NoCo.
                    oBrowse_detail = new FormBrowse(SysObj, dsRport_detail.Tables[0].DefaultView, fieldShow(kindStyleReport, 0));

                    oBrowse_detail.frmBrw.oBrowse.FieldSettings.AllowEdit = false;

                    // "E" gets the English caption; any other language keeps the first caption.
                    string title = "Chi tiet ps cua tieu khoan: ";
                    if (M_LAN.Equals("E"))
                        title = "Details arising\u00A0of sub account: ";
                    oBrowse_detail.frmBrw.Title = title + Tk + " - " + LorlaNor.SysFunc.Cat_Dau(ten_Tk);
                    // The detail grid uses its own LanguageID, separate from the main grid's
                    // APCD2SS_1.
                    oBrowse_detail.frmBrw.LanguageID = "APCD2SS_2";
                    oBrowse_detail.ShowDialog();
                }
                catch (Exception exx)
                {
                    SmErrorLib.ErrorLog.CatchMessage(exx);
                }
            }
            catch (Exception ex)
            {
                SmErrorLib.ErrorLog.CatchMessage(ex);
            }
        }

        /// <summary>
        /// Returns 0 for null or for text that decimal.TryParse rejects under the current culture,
        /// e.g. "abc" gives 0 and "12" gives 12.
        /// </summary>
        private static decimal DecimalTryParse(object value)
        {
            decimal result = 0;
            if (value != null)
                decimal.TryParse(value.ToString(), out result);
            return result;
        }

        public static void oBrowse_Esc(object sender, EventArgs e)
        {
            
        }

        public static void oBrowse_F7(object sender, EventArgs e)
        {
            // The report manager gets the report file from rep_file, the current report kind and
            // NoCo as text.
            SmReport.ReportManager reportManager = new SmReport.ReportManager(SysObj, commandInfo["rep_file"].ToString(), kindStyleReport, NoCo.ToString());
             
            // Passes the main grid and dsReport (by ref) to DSCopyWithFilter for tbDetail before
            // the preview, then passes dsReport to ResetFilter for the same table afterwards.
            LorlaNor.SysFunc.DSCopyWithFilter(oBrowse.frmBrw.oBrowse, ref dsReport, "tbDetail");
            reportManager.Preview(dsReport);
            LorlaNor.SysFunc.ResetFilter(ref dsReport, "tbDetail");
        }

        private static void oBrowse_CTRL_L(object sender, EventArgs e)
        {
            // Marks the filter form as a re-filter rather than a first load and shows the hidden
            // instance again.
            _frmLoc.isFirstLoad = false;
            _frmLoc.Visibility = Visibility.Visible;
            // Focus on the account box is queued at Background priority, so it runs after the form
            // has been shown and laid out.
            _frmLoc.Dispatcher.BeginInvoke(new Action(delegate
            {
                
                _frmLoc.txtTaiKhoan.IsFocus = true;
            }), System.Windows.Threading.DispatcherPriority.Background);


            // While the grid is open, closing is cancelled and the form hidden, so the same instance
            // keeps the user's entries for the next re-filter.
            _frmLoc.Closing += delegate(object ss, System.ComponentModel.CancelEventArgs ee)
            {
                if (browseClosed) return;
                ee.Cancel = true;
                _frmLoc.Visibility = Visibility.Hidden;
            };
        }

        /// <summary>
        /// Reruns the report with the stored dates and condition, so only the report kind can
        /// change.
        /// </summary>
        public static void oBrowse_CTRL_R(object sender, EventArgs e)
        {
            bool kindReport = true;
            // The report kind comes from the filter form's cbMau_bc value: "True" gives kind 1 and
            // "False" gives kind 2; bool.Parse throws for any other text.
            if (!bool.Parse(_frmLoc.cbMau_bc.Value.ToString()))
            {
                kindReport = false;
            }
            CallGridReport(false, g_ngay11, g_ngay12, g_ngay21, g_ngay22, g_strCondition, kindReport);
        }
         
        /// <summary>
        /// Gets the layout from the M_LAN option, upper-cased ("V" reads Vbrowse1/2, any other
        /// reads Ebrowse1/2), with kindReport 1 or 2 choosing the list. The list is split on '|':
        /// isDetail 1 takes element 0, isDetail 2 takes element 1, and isDetail 0 takes element 2
        /// when NoCo is 1, otherwise element 3. Example: "a|b|c|d" with kind 1, isDetail 0 and NoCo
        /// 2 gives "d". Any other kindReport or isDetail returns an empty string.
        /// </summary>
        public static string fieldShow(int kindReport, int isDetail)
        {
            string result = string.Empty;
            // This placeholder array is replaced by the Split result in each case that uses it.
            string[] arrayField = new string[2];
            switch (SysObj.GetOption("M_LAN").ToString().ToUpper())
            {
                case "V":

                    switch (kindReport)
                    {
                        case 1:
                            arrayField = commandInfo["Vbrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                if (NoCo == 1)
                                    result = arrayField[2];//grid tong hop Ket syvario
                                else
                                    result = arrayField[3];//Grid tong hop Ket syvario
                            }
                            if (isDetail == 1)
                            {
                                result = arrayField[0];//grid toan tinh
                            }
                            if(isDetail == 2)
                            {
                                result = arrayField[1];//grid chi tiet
                            }
                            break;
                        case 2:
                            arrayField = commandInfo["Vbrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                if (NoCo == 1)
                                    result = arrayField[2];//grid tong hop Khong ket syvario
                                else
                                    result = arrayField[3];//Grid tong hop Khong ket syvario
                            }
                            if (isDetail == 1)
                            {
                                result = arrayField[0];//grid toan tinh
                            }
                            if (isDetail == 2)
                            {
                                result = arrayField[1];//grid chi tiet
                            }
                            break;

                    }
                    break;

                default:

                    switch (kindReport)
                    {
                        case 1:
                            arrayField = commandInfo["Ebrowse1"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                if (NoCo == 1)
                                    result = arrayField[2];
                                else
                                    result = arrayField[3];
                            }
                            if (isDetail == 1)
                            {
                                result = arrayField[0];
                            }
                            if (isDetail == 2)
                            {
                                result = arrayField[1];
                            }
                            break;
                        case 2:
                            arrayField = commandInfo["Ebrowse2"].ToString().Split('|');
                            if (isDetail == 0)
                            {
                                if (NoCo == 1)//Grid tong hop khong ket syvario
                                    result = arrayField[2];
                                else
                                    result = arrayField[3];//Grid tong hop khong ket syvario
                            }
                            if (isDetail == 1)
                            {
                                result = arrayField[0];
                            }
                            if (isDetail == 2)
                            {
                                result = arrayField[1];
                            }
                            break;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Builds the one-row tableInfo table the report reads its headings from, and as a side
        /// effect sets the static period titles. A date equal to default DateTime leaves its side
        /// blank, e.g. no start date gives " -&gt; " followed by the end date.
        /// </summary>
        public static DataTable CreateTableInfo(object ngay11, object ngay12, object ngay21, object ngay22)
        {
            DateTime tempDT = new DateTime();
            DataTable dt = new DataTable();
            dt.TableName = "tableInfo";
            if (StartupBase.M_LAN == "V")
            {
                title_ky1 = (ngay11.Equals(tempDT) ? "" : string.Format("Ps {0:dd/MM/yyyy}", ngay11)) + " -> " + (ngay12.Equals(tempDT) ? "" : string.Format("{0:dd/MM/yyyy}", ngay12));
                title_ky2 = (ngay21.Equals(tempDT) ? "" : string.Format("Ps {0:dd/MM/yyyy}", ngay21)) + " -> " + (ngay22.Equals(tempDT) ? "" : string.Format("{0:dd/MM/yyyy}", ngay22));
            }
            else
            {
                title_ky1 = (ngay11.Equals(tempDT) ? "" : string.Format("Arise {0:dd/MM/yyyy}", ngay11)) + " -> " + (ngay12.Equals(tempDT) ? "" : string.Format("{0:dd/MM/yyyy}", ngay12));
                title_ky2 = (ngay21.Equals(tempDT) ? "" : string.Format("Arise {0:dd/MM/yyyy}", ngay21)) + " -> " + (ngay22.Equals(tempDT) ? "" : string.Format("{0:dd/MM/yyyy}", ngay22));
            }
            // Both account titles are built whatever the language, from the filter form's account
            // text and the ten_tk/ten_tk2 fields of its RowResult, trimmed and upper-cased.
            string title_tk = "TÀI KHOẢN: " + _frmLoc.txtTaiKhoan.Text.Trim().ToUpper() + " - " + _frmLoc.txtTaiKhoan.RowResult["ten_tk"].ToString().Trim().ToUpper();
            string title_tk2 = "ACCOUNT: " + _frmLoc.txtTaiKhoan.Text.Trim().ToUpper() + " - " + _frmLoc.txtTaiKhoan.RowResult["ten_tk2"].ToString().Trim().ToUpper();
            // Each title becomes the column's default value, so the single row added below carries
            // all four titles without setting any cell.
            DataColumn dc = new DataColumn("title_ky1", typeof(string));
            dc.DefaultValue = title_ky1;
            dt.Columns.Add(dc);
            dc = new DataColumn("title_ky2", typeof(string));
            dc.DefaultValue = title_ky2;
            dt.Columns.Add(dc);
            dc = new DataColumn("title_TK", typeof(string));
            dc.DefaultValue = title_tk;
            dt.Columns.Add(dc);
            dc = new DataColumn("title_TK2", typeof(string));
            dc.DefaultValue = title_tk2;
            dt.Columns.Add(dc);
            // NewRow fills each cell from its column default, so the one row holds the titles.
            DataRow drow = dt.NewRow();
            dt.Rows.Add(drow);
            return dt;
        }
        
    }
}
